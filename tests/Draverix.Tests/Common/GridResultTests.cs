/*
 * Checks that grid settings saved for a call (filter, page, sort and search) are applied by the
 * query run in that call, including a query run on the server side of a .NET Remoting call over
 * TCP. It also checks that call data set in a child thread does not reach the parent. Pagina
 * builds the settings for one group, and AdaugaRanduri inserts three rows into that group, two of
 * them with names starting "Alf". Each test clears the saved context in finally, so the next test
 * starts empty.
 */
using System;
using System.Collections;
using System.Net;
using System.Net.Sockets;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Tcp;
using System.Threading;

using Draverix.Common.Data;
using Draverix.Tests.DataAccess;
using Xunit;

namespace Draverix.Tests.Common
{
	/// <summary>
	/// A server object that runs a query in the call and sends its table back.
	/// </summary>
	public class J26Server : MarshalByRefObject
	{
		/// <summary>
		/// Runs on the server for every remote call; registered as SingleCall, a new instance
		/// serves each call.
		/// </summary>
		public GenericDataTable Citeste()
		{
			return new TestArticolQuery().GetAllRows();
		}
	}

	/// <summary>
	/// J26: grid paging, sort and search handed to the query of a call, and the result sent back.
	/// </summary>
	public class GridResultTests
	{
		/// <summary>
		/// One row per page, page 1, sorted by Cod descending, searching Nume for "Alf" within
		/// group grup. The tests expect two matches and J?-A on the page.
		/// </summary>
		private static DataFromGridToDAL Pagina(string grup)
		{
			DataFromGridToDAL grid = new DataFromGridToDAL();
			grid.Filter = new Filter(new TestArticolQueryMetadata().MemberDefinitions[TestArticolQueryMetadata.Grup], grup);
			grid.PageSize = 1;
			grid.CurrentPage = 1;
			grid.SortField = TestArticolQueryMetadata.Cod;
			grid.SortOrder = "DESC";
			grid.SearchField = TestArticolQueryMetadata.Nume;
			grid.SearchString = "Alf";
			return grid;
		}

		private static void AdaugaRanduri(string grup)
		{
			TestArticolQuery.Adauga(grup, grup + "-A", "Alfa", 1);
			TestArticolQuery.Adauga(grup, grup + "-B", "Beta", 2);
			TestArticolQuery.Adauga(grup, grup + "-C", "Alfa2", 3);
		}

		[Fact]
		public void QueryResultCrossesRemotingWithTheGridContext()
		{
			AdaugaRanduri("J26R");
			// Port 0 lets the system choose a free port. The listener is stopped right away so
			// that the TCP channel can bind that port.
			TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
			probe.Start();
			int port = ((IPEndPoint)probe.LocalEndpoint).Port;
			probe.Stop();
			Hashtable properties = new Hashtable();
			properties["name"] = "J26";
			properties["port"] = port;
			properties["bindTo"] = "127.0.0.1";
			TcpChannel channel = new TcpChannel(properties, null, null);
			ChannelServices.RegisterChannel(channel, false);
			RemotingConfiguration.RegisterWellKnownServiceType(typeof(J26Server), "J26Server.rem", WellKnownObjectMode.SingleCall);
			try
			{
				J26Server server = (J26Server)Activator.GetObject(typeof(J26Server), "tcp://127.0.0.1:" + port + "/J26Server.rem");
				// Save stores the settings for the current call before the remote call. The
				// server's query is expected to apply them: one row on the page, out of two that
				// match.
				Pagina("J26R").Save();
				GenericDataTable table = server.Citeste();
				Assert.Equal(1, table.Rows.Count);
				Assert.Equal(2, table.AllRowsCount);
				Assert.Equal("J26R-A", table.Rows[0][TestArticolQueryMetadata.Cod]);
				Assert.IsType<TestArticolQueryMetadata>(table.Metadata);
				Assert.Equal(1, table.PrimaryKey.Length);
			}
			finally
			{
				// Clearing the context and unregistering the channel lets later tests register
				// their own.
				DataFromGridToDAL.Clear();
				ChannelServices.UnregisterChannel(channel);
			}
		}

		private static void SeteazaInFir()
		{
			ObjectWrapper.Set("fir");
		}

		[Fact]
		public void CallDataSetInAChildThreadStaysThere()
		{
			// A Set in the child thread must not change what this call sees, so Get still returns
			// "apel" after the join.
			ObjectWrapper.Set("apel");
			try
			{
				Thread fir = new Thread(new ThreadStart(SeteazaInFir));
				fir.Start();
				fir.Join();
				Assert.Equal("apel", ObjectWrapper.Get());
			}
			finally
			{
				ObjectWrapper.Clear();
			}
		}

		[Fact]
		public void GridContextIsFoundByMetadataAndSurvivesSuspend()
		{
			AdaugaRanduri("J26G");
			TestArticolQuery query = new TestArticolQuery();
			// Two contexts are added, the first under another metadata instance and the second
			// under the query's own QueryMetadataProperty. The page the query returns shows that
			// it looks up its context by that metadata.
			GridContext.Add(new TestArticolQueryMetadata(), new DataFromGridToDAL());
			GridContext.Add(query.QueryMetadataProperty, Pagina("J26G"));
			try
			{
				// While suspended, Get returns null. After Resume, the query uses the saved page
				// again.
				DataFromGridToDAL.SuspendGridToDalContext();
				Assert.Null(GridContext.Get(query.QueryMetadataProperty));
				DataFromGridToDAL.ResumeGridToDalContext();
				GenericDataTable table = query.GetAllRows();
				Assert.Equal(1, table.Rows.Count);
				Assert.Equal("J26G-A", table.Rows[0][TestArticolQueryMetadata.Cod]);
			}
			finally
			{
				DataFromGridToDAL.Clear();
			}
		}
	}
}
