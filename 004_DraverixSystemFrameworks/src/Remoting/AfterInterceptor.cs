using System.Runtime.Remoting.Messaging;

namespace Draverix.SystemFrameworks.Remoting
{
	/// <summary>
	/// An AfterInterceptor is a delegate that points at functions of the type:
	///	void (IMethodCallMessage requestMessage, IMethodReturnMessage returnMessage)
	/// </summary>
	public delegate void AfterInterceptor( IMethodCallMessage requestMessage, IMethodReturnMessage returnMessage ); 
}
