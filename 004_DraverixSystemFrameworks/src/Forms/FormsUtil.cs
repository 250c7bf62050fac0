/*
 * Reports design mode by checking the current thread's AppDomain: the friendly name
 * "DefaultDomain" gives true, and any other name gives false.
 */
using System;
using System.Threading;

namespace Draverix.SystemFrameworks.Forms
{
	/// <summary>
	/// Summary description for FormsUtil.
	/// </summary>
	public class FormsUtil
	{
		public FormsUtil()
		{
		}

		public static bool FormIsInDesignMode()
		{
			AppDomain domain = Thread.GetDomain();

			if(domain.FriendlyName != "DefaultDomain")
				return false;

			return true;
		}
	}
}
