using System;
using System.Collections;
using System.Threading;
using System.Runtime.Remoting.Messaging;
using System.Runtime.Remoting; 
using Draverix.SystemFrameworks.Remoting.Cookie;
using Draverix.SystemFrameworks.Threading;

namespace Draverix.SystemFrameworks.Remoting.Cookie
{
	/// <summary>
	/// This class represents the cookie to be used on the server side.
	/// </summary>
	/// <remarks>
	/// You can only create a cookie on the server side, not on the client side.
	/// </remarks>
	public class ServerCookie
	{
		/// <summary>
		/// Starts as Client. In Client mode the context holds the cookie Hashtable itself and
		/// Create throws. In Server mode the context holds a Guid that keys the static cookies
		/// table.
		/// </summary>
		private static CookieLocation currentCookieLocation = CookieLocation.Client;
		private static Hashtable cookies = new Hashtable();

		private Hashtable realCookie;
		
		
		private ServerCookie()
		{
			// Do nothing
		}
		
		/// <summary>
		/// Gets the existing cookie represented in the runtime context.
		/// </summary>
		/// <returns></returns>
		public static ServerCookie GetCookie()
		{
			// Throws unless an earlier step has put a cookie value under COOKIE_STRING in this
			// thread's context.
			IContextStorage context = ContextStorageFactory.GetContext(ContextStorageFactory.ContextType.Thread);
			object aCookieId = context.Get(CookieConstants.COOKIE_STRING);

			if (aCookieId == null)
			{
				throw new InvalidOperationException("Cookie Id not found in the context");
			}
			// && binds tighter than ||. A value whose type belongs to the other mode is rejected.
			// In Client mode any other type passes this check and fails at the cast below.
			if (aCookieId is System.Guid && currentCookieLocation == CookieLocation.Client || aCookieId is System.Collections.Hashtable && currentCookieLocation == CookieLocation.Server)
			{
				throw new InvalidOperationException("The CookieLocation configuration aren't in sync with the cookie type");
			}
		
			ServerCookie cookie;

			if (currentCookieLocation == CookieLocation.Client)
			{
				 cookie = new ServerCookie();
				cookie.realCookie = (Hashtable) aCookieId;
			} 
			else 
			{ 
				if (!cookies.ContainsKey(aCookieId))
				{
					throw new InvalidOperationException("Cookie not found for Cookie Id " + aCookieId.ToString());
				}
				// Each call returns a new wrapper over the same stored Hashtable, so all wrappers
				// see the same items.
				CookieInformation ci = (CookieInformation) cookies[aCookieId]; 

				cookie = new ServerCookie();
				cookie.realCookie = ci.RealCookie;
			}

			return cookie;
		}

		/// <summary>
		/// Creates a new server cookie
		/// </summary>
		/// <returns></returns>
		public static ServerCookie Create()
		{
			// Fails if this thread's context already carries a cookie id. A thread gets at most
			// one cookie.
			if (currentCookieLocation == CookieLocation.Client)
			{
				throw new InvalidOperationException("You can't create a cookie if you are in client mode");
			}

			IContextStorage context = ContextStorageFactory.GetContext(ContextStorageFactory.ContextType.Thread);

			object aCookieId = context.Get(CookieConstants.COOKIE_STRING);

			if (aCookieId != null)
			{
				throw new InvalidOperationException("Cookie Id already in the context");
			}

			// assure that this is a unique GUID
			while (true)
			{
				// Draws again until the Guid is not already a key in the table.
				aCookieId = Guid.NewGuid();
				if (!cookies.ContainsKey(aCookieId))
				{
					break;
				}
			}

			CookieInformation ci = new CookieInformation();
			ci.DateCreated = DateTime.Now;
			ci.RealCookie = new Hashtable();
			// The table entry is added before the id is published in the context, so GetCookie on
			// this thread finds it at once.
			cookies.Add(aCookieId, ci);
			context.Set(CookieConstants.COOKIE_STRING, aCookieId);

			
			ServerCookie cookie;
			cookie = new ServerCookie();
			cookie.realCookie = ci.RealCookie;

			return cookie;
		}

		/// <summary>
		/// Indexer. Represents the items in the cookie.
		/// </summary>
		public object this[object key]
		{
			get
			{
				// Read-only access. A missing key returns null.
				return realCookie[key];
			}
		}

		private enum CookieLocation
		{
			Client,
			Server
		};


		private class CookieInformation
		{
			internal Hashtable RealCookie;
			internal DateTime DateCreated;
		}
	}
}
