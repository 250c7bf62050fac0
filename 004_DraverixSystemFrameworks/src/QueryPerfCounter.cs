using System;
using System.Runtime.InteropServices;
using System.Diagnostics;
/// <summary>
/// This class is intended for profiling. At first use it indicates high-resolution time precision.
/// If high resolution counter is not supported - exception is thrown.
/// Based on this components it calculates processor time spent for specific code piece in milliseconds.
/// </summary>
public class QueryPerfCounter
{
	private long start = 0;
	private long stop = 0;
	
	//QPU time
	private long frequency = 0;
	[DllImport("KERNEL32")]
	private static extern bool QueryPerformanceCounter(out long lpPerformanceCount) ;
	[DllImport("Kernel32.dll")]
	private static extern bool QueryPerformanceFrequency(out long lpFrequency) ;

	private int iterations = 1;

	public QueryPerfCounter()
	{
		// Instance below is a static field, so this exception reaches callers as a
		// TypeInitializationException on first use of the class.
		if(QueryPerformanceFrequency(out frequency) == false)
		{
			// high-resolution performance counter is not supported due to respective hardware
			throw new ApplicationException("Frequency not supported.");
		}
	}

	public QueryPerfCounter(Function function) : this(function, 1)
	{
	}

	/// <summary>
	/// All iterations run inside one timed span, and Milliseconds reports the average per call. For
	/// example, 3000 ticks at a frequency of 1,000,000 over 3 iterations gives 1 ms.
	/// </summary>
	public QueryPerfCounter(Function function, int iterations) : this()
	{
		this.iterations = iterations;

		Start();
		for(int idx = 1; idx <= iterations; ++ idx)
		{
			function();
		}
		Stop();
	}

	public double Milliseconds
	{
		get
		{
			// convert to milliseconds:
			// duration (ticks) * 1000 / frequency (ticks/sec) / iterations
			return (stop - start) * 1000.0 / frequency / iterations;
		}
	}

	public void Start()
	{
		// start the stop clock
		QueryPerformanceCounter(out start);
	}

	public void Stop()
	{
		// stop the stop clock
		QueryPerformanceCounter(out stop);

		// Every Stop also writes the duration to Trace.
		Trace.WriteLine("Duration in milliseconds: " + Milliseconds);
	}

	// note this:   "instance" is initialized when class type is loaded;
	// so its construction is by definition thread-safe
	public static QueryPerfCounter Instance = new QueryPerfCounter();
}
