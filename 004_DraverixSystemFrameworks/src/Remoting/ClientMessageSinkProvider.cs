using System.Collections;
using System.Runtime.Remoting.Channels;

namespace Draverix.SystemFrameworks.Remoting
{
	/// <summary>
	/// Puts a ClientMessageSink in the client channel's sink chain; it goes before the formatter
	/// in the remoting configuration, since the sink takes the message before it is serialized.
	/// </summary>
	public class ClientMessageSinkProvider : IClientChannelSinkProvider
	{
		private IClientChannelSinkProvider next = null;

		public ClientMessageSinkProvider(IDictionary properties, ICollection providerData)
		{}

		public IClientChannelSink CreateSink(IChannelSender channel, string url, object remoteChannelData)
		{
			return new ClientMessageSink(next.CreateSink(channel, url, remoteChannelData));
		}

		public IClientChannelSinkProvider Next
		{
			get { return next;}
			set { next = value;}
		}
	}
}
