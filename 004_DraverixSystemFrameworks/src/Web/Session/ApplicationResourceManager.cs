/*
 * Picks the ResourceManager for the current request from application state: a manager stored under
 * "RM" wins. Otherwise the first path segment below the application root, in upper case, selects
 * one stored under "RM_" plus that segment. GetString looks a key up in the chosen manager.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Resources;
using System.Web;

namespace Draverix.SystemFrameworks.Web.Session
{
    public class ApplicationResourceManager
    {
        public ApplicationResourceManager()
        {
        }

        public static ResourceManager GetResourceManager()
        {
            ResourceManager rm = null;

            HttpContext ctx =
                System.Web.HttpContext.Current;

            if (ctx == null)
            {
                throw new InvalidOperationException("You aren't in a http request");
            }

            if (ctx.Application["RM"] != null)
            {
                // a general RM, for all applications
                rm = (ResourceManager)ctx.Application["RM"];
            }
            else
            {
                // Both paths are upper-cased so keys match whatever the request casing; e.g.
                // application "/Shop" and file "/Shop/Admin/Edit.aspx" leave "ADMIN/EDIT.ASPX"
                // after the removal, hence key "RM_ADMIN".
                string strCurrentApplication = ctx.Request.ApplicationPath.ToUpper();
                string strFullPath = ctx.Request.CurrentExecutionFilePath.ToUpper();
                // The + 1 also drops the slash after the application path, which ends in it only
                // at the site root ("/").
                strFullPath = strFullPath.Remove(0, (strCurrentApplication.TrimEnd('/').Length + 1));
                string strFirstSubApplication = null;
                int nIndex = strFullPath.IndexOf("/");
                // A file directly under the root leaves no slash, so its whole name, such as
                // "DEFAULT.ASPX", becomes the segment.
                if (nIndex == -1)
                {
                    strFirstSubApplication = strFullPath;
                }
                else
                {
                    strFirstSubApplication = strFullPath.Substring(0, nIndex);
                }

                // Gives null when nothing is stored under that key, leaving GetString with no
                // manager to use.
                rm = (ResourceManager)ctx.Application["RM_" + strFirstSubApplication];
            }

            return rm;
        }

        public static string GetString(string stringToTranslate)
        {
            ResourceManager rm = ApplicationResourceManager.GetResourceManager();
            return rm.GetString(stringToTranslate);            
        }
    }
}
