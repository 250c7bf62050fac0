using System.Runtime.Remoting.Channels;
using System.Collections;
using System.Runtime.Remoting;

namespace Draverix.SystemFrameworks.Remoting.Cookie
{
	/// <summary>
	/// Remoting cookie server channel sink provider
	/// </summary>
	public class CookieServerChannelSinkProvider : IServerChannelSinkProvider
	{
		/// <summary>
		/// Set through Next. CreateSink needs it to be non-null.
		/// </summary>
		private IServerChannelSinkProvider next = null;

		/// <summary>
		/// Constructor
		/// </summary>
		/// <see cref="System.Runtime.Remoting.Channels.IServerChannelSinkProvider"/>
		public CookieServerChannelSinkProvider(IDictionary properties, ICollection providerData)
		{}

		/// <summary>
		/// No data required
		/// </summary>
		/// <param name="channelData"></param>
		/// <see cref="System.Runtime.Remoting.Channels.IServerChannelSinkProvider"/>
		public void GetChannelData(IChannelDataStore channelData)
		{}

		/// <summary>
		/// Create the remoting's cookie chanel sink server
		/// </summary>
		/// <param name="channel"></param>
		/// <returns></returns>
		/// <see cref="System.Runtime.Remoting.Channels.IServerChannelSinkProvider"/>
		public IServerChannelSink CreateSink(IChannelReceiver channel)
		{
			// The next provider's sink becomes the inner sink of the cookie sink. The
			// configuration properties passed to the constructor are ignored.
			IServerChannelSink nextSink = next.CreateSink(channel);
			return new CookieServerChannelSink(nextSink);
		}


		/// <summary>
		/// Returns the next provider in the provider chain
		/// </summary>
		/// <see cref="System.Runtime.Remoting.Channels.IServerChannelSinkProvider"/>
		public IServerChannelSinkProvider Next
		{
			get { return next;}
			set { next = value;}
		}
	}
}
