using System.Web.SessionState;

namespace Draverix.SystemFrameworks.Web
{
    /// <summary>
    /// Enables session state for an HTTP handler that does not
    /// implement IRequiresSessionState already, assuming you
    /// know it doesn't interfere with multithreading.
    /// </summary>
    public class SessionHttpHandlerWrapper : System.Web.IHttpHandler, IRequiresSessionState
    {
        private readonly System.Web.IHttpHandler target;

        /// <summary>
        /// target is not checked. A null target fails on the first request or the first IsReusable
        /// read.
        /// </summary>
        public SessionHttpHandlerWrapper(System.Web.IHttpHandler target)
        {
            this.target = target;
        }

        public void ProcessRequest(System.Web.HttpContext context)
        {
            target.ProcessRequest(context);
        }

        public bool IsReusable
        {
            // Pooling follows the wrapped handler: the wrapper is reusable exactly when the target
            // is.
            get { return target.IsReusable; }
        }
    }
}
