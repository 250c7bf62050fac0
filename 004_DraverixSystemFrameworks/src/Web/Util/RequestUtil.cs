/*
 * Helpers for the current web request: a browser-name check and a builder of paths relative to the
 * executing page.
 */
using System;
using System.Text;
using System.Web;
using System.Xml.Serialization;

namespace Draverix.SystemFrameworks.Web.Util
{
	public class RequestUtil 
	{
		public RequestUtil()
		{
		}

        public static bool IsUpLevelBrowser(string strBrowser)
        {
            // Exact, case-sensitive match, so "ie" or "IE6" returns false.
            if (strBrowser == "IE") return true;
            else return false;
        }

        public static string GetRelativePathForCurrentRequest(string relativePath)
        {
            HttpRequest request = HttpContext.Current.Request;
            string path = request.CurrentExecutionFilePath.ToUpper();
            string root = request.ApplicationPath.ToUpper();

            // Strips the application root and its slash. For example, root /App and path
            // /App/Admin/Users/List.aspx leave ADMIN/USERS/LIST.ASPX, whose two slashes give
            // ../../ plus relativePath. For root /, TrimEnd leaves an empty string, so only the
            // leading slash is removed.
            string fileName = path.Remove(0, root.TrimEnd('/').Length + 1);
            int noOfLevels = 0;
            for (int k = 0; k < fileName.Length; k++)
            {
                if (fileName[k] == '/')
                {
                    noOfLevels++;
                }
            }

            StringBuilder sb = new StringBuilder( noOfLevels * 3 + relativePath.Length);

            for (int k = 0; k < noOfLevels; k++)
            {
                sb.Append("../");
            }

            sb.Append(relativePath);

            return sb.ToString();
        }

    }
}
