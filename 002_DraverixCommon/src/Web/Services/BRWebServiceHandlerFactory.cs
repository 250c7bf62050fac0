/*
 * Builds web service handlers whose service class is found from the request URL: the project and
 * entity names in the URL select a manager type through TypeCache. The base factory's non-public
 * CoreGetHandler is then invoked through reflection to build the handler. The result is wrapped so
 * that each request first clears the interception marker.
 */
using System;
using System.Reflection;
using System.Web;
using System.Web.Services;
using System.Web.Services.Protocols;

using Draverix.SystemFrameworks.Web;
using Draverix.Common.Util;
using Draverix.Common.Data;

namespace Draverix.Common.Web.Services
{
	/// <summary>
	/// Listing IHttpHandlerFactory again makes the interface map to the new GetHandler below, which
	/// hides rather than overrides the base method.
	/// </summary>
	sealed public class BRWebServiceHandlerFactory : WebServiceHandlerFactory, IHttpHandlerFactory
	{
		private const BindingFlags InstanceNonPublic = BindingFlags.Instance | BindingFlags.NonPublic;

		private static readonly MethodInfo coreGetHandler = typeof(WebServiceHandlerFactory).GetMethod("CoreGetHandler", 
			InstanceNonPublic,
			null,
			new Type [] {typeof(Type), typeof(HttpContext), typeof(HttpRequest), typeof(HttpResponse)},
			null); 
			     
		public new IHttpHandler GetHandler(HttpContext context, string requestType, string url, string pathTranslated)
		{
			new System.Web.AspNetHostingPermission(System.Web.AspNetHostingPermissionLevel.Minimal).Demand();
			Type type = GetType(url);
			IHttpHandler handler = (IHttpHandler)coreGetHandler.Invoke(this, new object[] {type, context, context.Request, context.Response});
			return new NoInterceptHttpHandlerWrapper(handler);
		}

		private Type GetType(string url)
		{
			try
			{
				// For /a/Proj.Ent.asmx the dot search starts at index 10, finds the dot at 7, and
				// yields entity Ent and project Proj, the text after the previous slash; any
				// failure, including an unknown entity, becomes an ApplicationException naming the
				// URL.
				int ichLastDot = url.LastIndexOf(".", url.Length - 6);
				string entityName = url.Substring(ichLastDot + 1, url.Length - ichLastDot - 6);
				int ichLastSlash = url.LastIndexOf("/", ichLastDot - 1) + 1;
				string projectName = url.Substring(ichLastSlash, ichLastDot - ichLastSlash);

				EntityInfo entityInfo = TypeCache.GetEntityInfo(EntityInfo.GetEntityFullTypeName(projectName, entityName));
				return entityInfo.ManagerType;
			}
			catch ( Exception x )
			{
				throw new ApplicationException("Invalid URL: " + url, x);
			}
			
		}
	}

	sealed public class NoInterceptHttpHandlerWrapper : SessionHttpHandlerWrapper, IHttpHandler
	{
		public NoInterceptHttpHandlerWrapper(IHttpHandler target) : base (target)
		{
		}

		public new void ProcessRequest(HttpContext context)
		{
			InterceptionProxy.ClearInterceptionMarker();
			base.ProcessRequest (context);
		}
	}
}
