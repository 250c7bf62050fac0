// Stand-in for the remote bug tracker that ErrorManager.Report calls, written from that caller: a .NET
// Remoting server of IBugTracker that keeps every report it receives and prints it.
using System;
using System.Collections;
using System.Collections.Specialized;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Tcp;

using Draverix.SystemFrameworks.ErrorManagement;

namespace BugTracker
{
	/// <summary>
	/// The tracker: keeps the error text of each report and its additional values.
	/// </summary>
	public class BugTracker : MarshalByRefObject, IBugTracker
	{
		/// <summary>The object's name in the URL: tcp://host:port/BugTracker.rem.</summary>
		public const string ObjectUri = "BugTracker.rem";

		private TcpChannel channel;
		private ArrayList errors = ArrayList.Synchronized(new ArrayList());
		private ArrayList additionalValues = ArrayList.Synchronized(new ArrayList());

		public void Report(string error, NameValueCollection additionalValues)
		{
			errors.Add(error);
			this.additionalValues.Add(additionalValues);
			Console.WriteLine("Report received, {0} characters.", error == null ? 0 : error.Length);
		}

		/// <summary>The error texts received, oldest first.</summary>
		public ArrayList Errors
		{
			get { return errors; }
		}

		/// <summary>The additional values received with each error, oldest first.</summary>
		public ArrayList AdditionalValues
		{
			get { return additionalValues; }
		}

		/// <summary>The tracker lives as long as its server.</summary>
		public override object InitializeLifetimeService()
		{
			return null;
		}

		/// <summary>
		/// Serves a new tracker on a TCP channel of the port, on loopback.
		/// </summary>
		public static BugTracker Start(int port)
		{
			Hashtable properties = new Hashtable();
			properties["name"] = "BugTracker";
			properties["port"] = port;
			properties["bindTo"] = "127.0.0.1";
			BugTracker tracker = new BugTracker();
			tracker.channel = new TcpChannel(properties, null, null);
			ChannelServices.RegisterChannel(tracker.channel, false);
			RemotingServices.Marshal(tracker, ObjectUri, typeof(IBugTracker));
			return tracker;
		}

		/// <summary>
		/// Stops serving the tracker.
		/// </summary>
		public void Stop()
		{
			RemotingServices.Disconnect(this);
			ChannelServices.UnregisterChannel(channel);
		}

		/// <summary>
		/// BugTracker [port]: serves until its input ends.
		/// </summary>
		public static void Main(string[] args)
		{
			int port = args.Length > 0 ? Int32.Parse(args[0]) : 14340;
			Start(port);
			Console.WriteLine("Bug tracker at tcp://127.0.0.1:{0}/{1}", port, ObjectUri);
			while (Console.ReadLine() != null)
			{
			}
		}
	}
}
