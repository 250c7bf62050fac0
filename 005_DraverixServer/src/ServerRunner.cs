using System;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Messaging;
using Draverix.BusinessRules;
using Draverix.BusinessRules.Alerts;
using Draverix.BusinessRules.Entities;
using Draverix.Common.Util;
using Draverix.DataAccess.SQLStatements.Queries;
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
			// The alerts are loaded and joined to the remote calls before the channels start to listen.
			// The call's details are built before EntityBR's BeforeCall handler takes the out-of-band
			// parameters out of the call context, and before a Save of a new entity gives it a key.
			Alerter.Initialize(true);
			ServerChannelSink.BeforeCall += new BeforeInterceptor(OnBeforeCall);
			ServerChannelSink.AfterCall += new AfterInterceptor(OnAfterCall);
			// The managers must be registered before the channels start to listen.
			EntityBR.RegisterRemoteServers();
			RemotingConfiguration.Configure(AppDomain.CurrentDomain.SetupInformation.ConfigurationFile, false);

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

		private static void OnBeforeCall(IMethodCallMessage methodCall)
		{
			Operations.GetCallDetails(methodCall);
		}

		/// <summary>
		/// Fires the alerts of the call's operation for the rows that the call touched; a call that
		/// failed fires nothing.
		/// </summary>
		private static void OnAfterCall(IMethodCallMessage methodCall, IMethodReturnMessage methodReturn)
		{
			CallDetails details = Operations.GetCallDetails(methodCall);
			// The details stay on the server: they are not sent back in the call's context.
			methodCall.LogicalCallContext.FreeNamedDataSlot("CallDetailsKey");
			if (details.Alerts != null && methodReturn.Exception == null)
			{
				BaseQueryRows query = (BaseQueryRows)Activator.CreateInstance(EntityInfo.GetQueryType(details.ServerType.FullName));
				Alerter.CheckAlerts(query, details.Alerts, new MethodInfo(Operations.GetEntityIds(methodCall, methodReturn)), details);
			}
		}
	}
}
