using System.Collections;
using System.Runtime.Remoting.Channels;

namespace Draverix.SystemFrameworks.Remoting
{
	/// <summary>
	/// Puts a ServerChannelSink in the server channel's sink chain; it goes after the formatter
	/// in the remoting configuration, since the sink reads the deserialized message.
	/// </summary>
	public class ServerChannelSinkProvider : IServerChannelSinkProvider
	{
		private IServerChannelSinkProvider next = null;

		public ServerChannelSinkProvider(IDictionary properties, ICollection providerData)
		{}

		public void GetChannelData(IChannelDataStore channelData)
		{}

		public IServerChannelSink CreateSink(IChannelReceiver channel)
		{
			return new ServerChannelSink(next.CreateSink(channel));
		}

		public IServerChannelSinkProvider Next
		{
			get { return next;}
			set { next = value;}
		}
	}
}
