using System.Web.SessionState;

namespace Draverix.SystemFrameworks.Web
{
    /// <summary>
    /// A trace handler that enables session state. Web app can then
    /// output any data from session state in the trace info like this:
    /// 
    /// <%# Session["SomeKey"] %>
    /// </summary>
    public class SessionTraceHandler : System.Web.Handlers.TraceHandler, IRequiresSessionState
    {
    }
}
