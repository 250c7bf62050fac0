/*
 * Runs an object in its own application domain and, when a daily restart time is set, unloads and
 * recreates that domain every day at that time. SetRunner must be called first, since it records
 * the type that Start recreates. The first timer fires once at the next occurrence of the chosen
 * time. Its handler then replaces it with a timer that repeats every 24 hours. Each firing calls
 * Recycle, which unloads the domain and calls Start again.
 */
using System;
using System.Diagnostics;
using System.Reflection;
using System.Threading;
using System.Timers;

namespace Draverix.SystemFrameworks.Remoting
{
    public class RecyclableAppDomain
    {
	string nameAppDomain;
	AppDomain appDomain;
	int hour;
	int minute;
	System.Timers.Timer timer;
	long mainInterval;
	bool firstTime;
	object objRunner;
	Type typeOfRunner;
	bool restartSet = false;
	public UnhandledExceptionEventHandler unhandledExceptionHandler;

	public RecyclableAppDomain(string nameAppDomain)
	{
	    if (nameAppDomain == null)
	    {
		throw new ArgumentNullException("Null app domain name");
	    }
	    this.nameAppDomain = nameAppDomain;
	}

	/// <summary>
	/// The handler is attached only in CreateDomain, so it must be set before SetRunner or Start to
	/// reach the new domain.
	/// </summary>
	public void SetExceptionHandler(UnhandledExceptionEventHandler handler)
	{
	    this.unhandledExceptionHandler = handler;
	}

	/// <summary>
	/// Set the hour and the minute to restart the AppDomain
	/// </summary>
	/// <param name="hour"></param>
	/// <param name="minute"></param>
	public void SetDailyRestart(int hour, int minute)
	{
	    if (hour < 0 || hour > 23 || minute < 0 || minute > 59)
	    {
		throw new ArgumentException("Invalid values for hour & minute");
	    }
	    this.hour = hour;
	    this.minute = minute;
	    this.restartSet = true;
	}

	/// <summary>
	/// Set the class that will be run in the AppDomain
	/// </summary>
	/// <param name="typeToCreate"></param>
	/// <returns></returns>
	public object SetRunner(Type typeToCreate)
	{
	    CreateDomain();
	    typeOfRunner = typeToCreate;
	    // The instance is created inside the new domain by assembly and type name; Unwrap yields
	    // the reference that Start later casts to IRunable.
	    System.Runtime.Remoting.ObjectHandle handle = appDomain.CreateInstance(typeToCreate.Assembly.FullName, typeToCreate.FullName);
	    objRunner = handle.Unwrap();
	    return objRunner;
	}

	public object GetInstance()
	{
	    return objRunner;
	}

	/// <summary>
	/// Starts the runner on the new AppDomain
	/// </summary>
	public void Start()
	{
	    if (restartSet)
	    {
		SetRunner(this.typeOfRunner);
		// After the first run the timer already exists, so a recycle does not schedule a second
		// one.
		if (timer == null)
		{
		    SetTimer();
		}
		((IRunable)objRunner).Run(null);
	    }
	    else
	    {
		SetRunner(typeOfRunner);
		((IRunable)objRunner).Run(null);
	    }
	}

	public void Stop()
	{
	    Unload();
	}

	#region Handling the life cycle of AppDomain

	private void CreateDomain()
	{
	    appDomain = AppDomain.CreateDomain(nameAppDomain);
	    appDomain.UnhandledException += unhandledExceptionHandler;	    
	}
	private void Unload()
	{
	    AppDomain.Unload(appDomain);
	}
	private void Recycle()
	{
	    Trace.WriteLine("Recycling server");
	    Unload();
	    Trace.WriteLine("Restarting server");
	    Start();
	    Trace.WriteLine("Restarting server succesful");
	    Trace.WriteLine(
		String.Format("Recycling after {0} minutes ", TimeSpan.FromMilliseconds(mainInterval).TotalMinutes.ToString()));
	}
	#endregion

	#region Timer functionality
	/// <summary>
	/// Sets the recycle time.
	/// </summary>
	private void SetTimer()
	{
	    timer = new System.Timers.Timer();
	    // The cast to long comes first, so the product, 86,400,000 ms, is computed in long
	    // arithmetic.
	    mainInterval = (long)24 * 60 * 60 * 1000;// 24 hours
	    firstTime = true;

	    DateTime dtNow = DateTime.Now;
	    DateTime dtRecycleTime = new DateTime(dtNow.Year, dtNow.Month, dtNow.Day, hour, minute, 0, 0);
	    // With the clock at 14:30 and a restart at 02:15, today's 02:15 has passed, so tomorrow's
	    // is used and the first interval is 11 h 45 min, or 42,300,000 ms.
	    if (dtNow > dtRecycleTime)
	    {
		dtRecycleTime = dtRecycleTime.AddDays(1);
	    }
	    TimeSpan spanRecycle = dtRecycleTime.Subtract(dtNow);
	    timer.Interval = spanRecycle.TotalMilliseconds;
	    timer.AutoReset = false;
	    timer.Enabled = true;
	    timer.Elapsed += new ElapsedEventHandler(TimerFunction);

	    Trace.WriteLine(
		String.Format("Timer set - Recycling after {0} minutes ", spanRecycle.TotalMinutes.ToString()));
	}

	/// <summary>
	/// Delegate method called by the timer when it elapses the time.
	/// </summary>
	/// <param name="args"></param>
	private void TimerFunction(object o, ElapsedEventArgs args)
	{
	    try
	    {
		if (firstTime)
		{
		    firstTime = false;

		    // reset the timer to trigger every 24 hours
		    timer = new System.Timers.Timer();
		    timer.Interval = mainInterval;
		    timer.AutoReset = true;
		    timer.Enabled = true;
		    timer.Elapsed += new ElapsedEventHandler(TimerFunction);
		}

		Recycle();
	    }
	    catch (Exception e)
	    {
		Trace.WriteLine(e.Message + ":" + e.StackTrace);
		throw;
	    }
	}
	#endregion
    }
}
