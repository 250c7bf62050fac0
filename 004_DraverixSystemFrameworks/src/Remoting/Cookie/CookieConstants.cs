namespace Draverix.SystemFrameworks.Remoting.Cookie
{
	/// <summary>
	/// Public file that holds the cookie constants
	/// </summary>
	public class CookieConstants
	{
		/// <summary>
		/// Key under which the cookie id or cookie table is stored in the thread context.
		/// </summary>
		public static string COOKIE_STRING = "__NET.REMOTING.COOKIE.ID__";

		/// <summary>
		/// Constructor
		/// </summary>
		public CookieConstants() 
		{}
	}
}
