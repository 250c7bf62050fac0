/*
 * Checks InterceptionProxy, which wraps the manager returned by Entity.GetManager while the
 * interception marker is set and raises the static BeforeCall and AfterCall events around each
 * call. The handlers write one string per event into apeluri, built from Operations' description
 * of the call, so the tests can compare order and content exactly. Each test adds its handlers and
 * sets the marker, then clears the marker and removes the handlers in finally. The events are
 * static and would otherwise fire in other tests.
 */
using System;
using System.Collections;
using System.Runtime.Remoting;
using NullableTypes;
using Draverix.BusinessRules;
using Draverix.Common.Data;
using Draverix.Exemplu.Common.Data;
using Xunit;

namespace Draverix.Tests.BusinessRules
{
	/// <summary>
	/// J7: with the interception marker set, the calls to ProdusBR go through InterceptionProxy, and
	/// Operations describes each call from the POperation rows of IProdusManager.
	/// </summary>
	public class InterceptionTests
	{
		/// <summary>
		/// An argument that the proxy clears before and after the call.
		/// </summary>
		private class Curatabil : IClearable
		{
			/// <summary>
			/// Counts how many times the proxy called Clear.
			/// </summary>
			public int Curatari;

			public void Clear(object state)
			{
				this.Curatari++;
			}
		}

		private readonly ArrayList apeluri = new ArrayList();

		private void Inainte(object sender, BeforeInterceptorEventArgs args)
		{
			// The interface and method names come from the call message and the server type. The
			// op value is the alert operation id for that pair.
			CallDetails details = Operations.GetCallDetails(args.MethodCallMessage, args.ServerType);
			this.apeluri.Add("before " + details.InterfaceName + "." + details.MethodName + " delete=" + Operations.IsDelete(args.MethodCallMessage)
				+ " query=" + Operations.IsAQuery(details.InterfaceName, details.MethodName)
				+ " op=" + Operations.GetOperationIdForAlerts(details.InterfaceName, details.MethodName));
		}

		private void Dupa(object sender, AfterInterceptorEventArgs args)
		{
			// The ids are taken from both the call and the return message. Only the first id is
			// written, and an empty string is written when there is none.
			object[] ids = Operations.GetEntityIds(args.MethodCallMessage, args.MethodReturnMessage);
			this.apeluri.Add("after " + args.MethodCallMessage.MethodName + " ids=" + (ids.Length == 0 ? "" : ids[0].ToString()));
		}

		private void Arunca(object sender, BeforeInterceptorEventArgs args)
		{
			throw new InvalidOperationException("J7");
		}

		[Fact]
		public void InterceptionStaysOnAfterAHandlerThrows()
		{
			InterceptionProxy.BeforeCall += new BeforeProxyInterceptor(this.Arunca);
			InterceptionProxy.SetInterceptionMarker();
			try
			{
				// The handler's exception reaches the caller unchanged, and the next GetManager
				// still returns the proxy, so a throwing handler does not switch interception off.
				Assert.Throws<InvalidOperationException>(delegate { Entity.GetManager(typeof(Produs)).GetEntityByPK(1); });
				Assert.IsType<InterceptionProxy>(RemotingServices.GetRealProxy(Entity.GetManager(typeof(Produs))));
			}
			finally
			{
				InterceptionProxy.ClearInterceptionMarker();
				// Removing with a new delegate works because delegates over the same target and
				// method are equal.
				InterceptionProxy.BeforeCall -= new BeforeProxyInterceptor(this.Arunca);
			}
		}

		[Fact]
		public void ManagerCallsAreInterceptedAndDescribed()
		{
			InterceptionProxy.BeforeCall += new BeforeProxyInterceptor(this.Inainte);
			InterceptionProxy.AfterCall += new AfterProxyInterceptor(this.Dupa);
			InterceptionProxy.SetInterceptionMarker();
			try
			{
				IEntityManager manager = Entity.GetManager(typeof(Produs));
				Assert.IsType<InterceptionProxy>(RemotingServices.GetRealProxy(manager));

				Produs produs = new Produs();
				produs.Nume = new NullableString("J7-" + Guid.NewGuid().ToString("N").Substring(0, 8));
				int id = manager.Save(produs).EntityId;
				Curatabil curatabil = new Curatabil();
				object customData = curatabil;
				manager.GetData(new BrowseGridData(), ref customData);
				Entity.GetManager(typeof(Produs)).Delete(id);

				// Before the call, after it, and as the ref argument that comes back.
				Assert.Equal(3, curatabil.Curatari);
				// The manager's Save is described as IProdusManager.Add with alert operation 9011,
				// while the after entry shows the method name Save.
				Assert.Equal("before IProdusManager.Add delete=False query=False op=9011", this.apeluri[0]);
				Assert.Equal("after Save ids=" + id, this.apeluri[1]);
				// Index 3 is the after entry for GetData and is not checked.
				Assert.Equal("before IProdusManager.GetData delete=False query=False op=0", this.apeluri[2]);
				// Delete is flagged as a delete and has alert operation 0, yet GetOperationId
				// returns 9013. The alert operation and the operation id are separate lookups.
				Assert.Equal("before IProdusManager.Delete delete=True query=False op=0", this.apeluri[4]);
				Assert.Equal("after Delete ids=" + id, this.apeluri[5]);
				Assert.Equal(9013, Operations.GetOperationId("IProdusManager", "Delete"));
				// The proxy clears the manager before each call, so it no longer holds the saved entity.
				Assert.Null(((IEntity)manager).GetData());
			}
			finally
			{
				InterceptionProxy.ClearInterceptionMarker();
				InterceptionProxy.BeforeCall -= new BeforeProxyInterceptor(this.Inainte);
				InterceptionProxy.AfterCall -= new AfterProxyInterceptor(this.Dupa);
			}
		}
	}
}
