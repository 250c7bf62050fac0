/*
 * Signature for handlers run before a proxy call, receiving the sender and the before-call event
 * data.
 */
namespace Draverix.Common.Data
{
	public delegate void BeforeProxyInterceptor(object sender, BeforeInterceptorEventArgs args);
}
