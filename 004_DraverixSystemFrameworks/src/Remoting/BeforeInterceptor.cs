using System.Runtime.Remoting.Messaging;

namespace Draverix.SystemFrameworks.Remoting
{
	/// <summary>
	/// A BeforeInterceptor is a delegate that points at functions of the type:
	///	void (IMethodCallMessage requestMessage)
	/// </summary>
	public delegate void BeforeInterceptor( IMethodCallMessage requestMessage );
}
