using System;
using System.Threading;
using Draverix.SystemFrameworks.Remoting;

namespace Draverix.Server
{
	/// <summary>
	/// The back end's program: runs ServerRunner in a RecyclableAppDomain that restarts daily at the
	/// time of the appSettings key DailyRestart ("HH:mm"), and serves until the process is killed.
	/// </summary>
	public class Program
	{
		public static void Main()
		{
			TimeSpan dailyRestart = TimeSpan.Parse(ApplicationConfiguration.AppSettings.GetValue("DailyRestart"));

			RecyclableAppDomain server = new RecyclableAppDomain("Draverix.Server");
			server.SetDailyRestart(dailyRestart.Hours, dailyRestart.Minutes);
			server.SetRunner(typeof(ServerRunner));
			server.Start();

			Thread.Sleep(Timeout.Infinite);
		}
	}
}
