using System;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Channels;
using Draverix.BusinessRules.Alerts;
using Draverix.BusinessRules.Entities;
using Draverix.SystemFrameworks.Remoting;

namespace Draverix.Server
{
	/// <summary>
	/// Sets the back end going inside its AppDomain: the managers of the FacadeAssemblies, the
	/// remoting channels of the config file, and the alerts.
	/// </summary>
	public class ServerRunner : MarshalByRefObject, IRunable
	{
		public void Run(object o)
		{
			// The managers must be registered before the channels start to listen.
			EntityBR.RegisterRemoteServers();
			RemotingConfiguration.Configure(AppDomain.CurrentDomain.SetupInformation.ConfigurationFile, false);
			Alerter.Initialize(true);

			foreach (IChannel channel in ChannelServices.RegisteredChannels)
			{
				IChannelReceiver receiver = channel as IChannelReceiver;
				if (receiver != null)
				{
					foreach (string url in ((ChannelDataStore)receiver.ChannelData).ChannelUris)
					{
						Console.WriteLine("Draverix.Server listens on " + url);
					}
				}
			}
		}
	}
}
