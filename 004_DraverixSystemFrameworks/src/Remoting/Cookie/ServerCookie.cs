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
			IContextStorage context = ContextStorageFactory.GetContext(ContextStorageFactory.ContextType.Thread);
			object aCockieId = context.Get(CookieConstants.COOKIE_STRING);

			if (aCockieId == null)
			{
				throw new InvalidOperationException("Cookie Id not found in the context");
			}
			if (aCockieId is System.Guid && currentCookieLocation == CookieLocation.Client || aCockieId is System.Collections.Hashtable && currentCookieLocation == CookieLocation.Server)
			{
				throw new InvalidOperationException("The CookieLocation configuration aren't in sync with the cookie type");
			}
		
			ServerCookie realCookie;

			if (currentCookieLocation == CookieLocation.Client)
			{
				 realCookie = new ServerCookie();
				realCookie.realCookie = (Hashtable) aCockieId;
			} 
			else 
			{ 
				if (!cookies.ContainsKey(aCockieId))
				{
					throw new InvalidOperationException("Cookie not found for Cookie Id " + aCockieId.ToString());
				}
				CookieInformation ci = (CookieInformation) cookies[aCockieId]; 

				realCookie = new ServerCookie();
				realCookie.realCookie = ci.RealCookie;
			}

			return realCookie;
		}

		/// <summary>
		/// Creates a new server cookie
		/// </summary>
		/// <returns></returns>
		public static ServerCookie Create()
		{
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
				aCookieId = Guid.NewGuid();
				if (!cookies.ContainsKey(aCookieId))
				{
					break;
				}
			}

			CookieInformation ci = new CookieInformation();
			ci.DateCreated = DateTime.Now;
			ci.RealCookie = new Hashtable();
			cookies.Add(aCookieId, ci);
			context.Set(CookieConstants.COOKIE_STRING, aCookieId);

			
			ServerCookie realCookie;
			realCookie = new ServerCookie();
			realCookie.realCookie = ci.RealCookie;

			return realCookie;
		}

		/// <summary>
		/// Indexer. Represents the items in the cookie.
		/// </summary>
		public object this[object key]
		{
			get
			{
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
