/*
 * Signature for handlers run after a proxy call, receiving the sender and the after-call event
 * data.
 */
namespace Draverix.Common.Data
{
	public delegate void AfterProxyInterceptor(object sender, AfterInterceptorEventArgs args);
}
