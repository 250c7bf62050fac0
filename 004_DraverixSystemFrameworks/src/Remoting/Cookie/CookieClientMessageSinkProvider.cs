using System.Runtime.Remoting.Channels;
using System.Collections;


namespace Draverix.SystemFrameworks.Remoting.Cookie
{
	/// <summary>
	/// Client provider that wraps the sink built by the next provider in a CookieClientMessageSink.
	/// </summary>
	public class CookieClientMessageSinkProvider : IClientChannelSinkProvider
	{
		private IClientChannelSinkProvider next = null;

		/// <summary>
		/// Constructor
		/// </summary>
		/// <see cref="System.Runtime.Remoting.Channels.IClientChannelSinkProvider"/>
		public CookieClientMessageSinkProvider(IDictionary properties, ICollection providerData)
		{}

		/// <summary>
		/// Create the remoting's cookie chanel sink 
		/// </summary>
		/// <param name="channel"></param>
		/// <returns></returns>
		/// <see cref="System.Runtime.Remoting.Channels.IClientChannelSinkProvider"/>
		public IClientChannelSink CreateSink(IChannelSender channel, string url, object remoteChannelData)
		{
			// Next must be set before this call. A null Next throws here.
			IClientChannelSink nextSink = next.CreateSink(channel, url, remoteChannelData);
			return new CookieClientMessageSink(nextSink);
		}

		/// <summary>
		/// Returns the next provider in the provider chain
		/// </summary>
		/// <see cref="System.Runtime.Remoting.Channels.IClientChannelSinkProvider"/>
		public IClientChannelSinkProvider Next
		{
			get { return next;}
			set { next = value;}
		}
	}
}
