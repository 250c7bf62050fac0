using System;
using System.Diagnostics;
using System.IO;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Http;
using NullableTypes;
using Draverix.BusinessRules.Entities;
using Draverix.Common.Data;
using Draverix.Exemplu.Common.Data;
using Draverix.Exemplu.Common.Data.Metadata;
using Xunit;

namespace Draverix.Tests.BusinessRules
{
	/// <summary>
	/// J2, J1 and J3 through the example entity Produs: its CRUD in process, then the server program
	/// (its runner in a RecyclableAppDomain) and the same CRUD from a client AppDomain through it.
	/// </summary>
	public class ServerTests
	{
		[Fact]
		public void EntityCrudInProcess()
		{
			string nume = "J2-" + Guid.NewGuid().ToString("N").Substring(0, 8);
			Produs produs = EntityTests.Salveaza(nume, 4m, DateTime.Today);
			Assert.True(produs.EntityId > 0);
			Assert.Equal(1, produs.Version.Value);

			produs.Pret = new NullableDecimal(5m);
			produs.Save();
			Assert.Equal(2, produs.Version.Value);
			Produs citit = (Produs)Entity.Get(typeof(Produs), produs.EntityId);
			Assert.Equal(5m, citit.Pret.ObjectValue);
			Assert.Equal(produs.EntityId, ((Produs)Entity.Get(typeof(Produs), ProdusMetadata.Nume, nume)).EntityId);
			citit.Pret = new NullableDecimal(1m);
			citit.Refresh();
			Assert.Equal(5m, citit.Pret.ObjectValue);
			Assert.Equal(1, Entity.GetAllRows(typeof(Produs)).TheDataTable.Select(ProdusMetadata.Nume + " = '" + nume + "'").Length);

			produs.Delete();
			Assert.Null(Entity.Get(typeof(Produs), ProdusMetadata.IdPK, produs.EntityId, false));

			// A manager that holds one product and deletes another no longer holds the first.
			IEntityManager manager = Entity.GetManager(typeof(Produs));
			Produs altul = EntityTests.Salveaza(nume + "-b", 1m, DateTime.Today);
			manager.Save(EntityTests.Salveaza(nume + "-a", 1m, DateTime.Today));
			manager.Delete(altul.EntityId);
			Assert.False(((EntityBR)manager).IsLoaded);
		}

		[Fact]
		public void EntityClonesAndBindsByName()
		{
			Produs produs = new Produs();
			produs.AdditionalValues.Add("Extra", 1);
			Produs copie = (Produs)produs.Clone();
			copie.AdditionalValues["Extra"] = 2;
			Assert.Equal(1, produs.AdditionalValues["Extra"]);
			Assert.Empty(produs.GetFlaggedAdditionalFieldNames());

			BindTarget nume = ((IBindedEntity)produs).GetBindTarget(ProdusMetadata.Nume);
			nume.SetPropertyByName(ProdusMetadata.Pret, "3");
			Assert.Equal(3m, produs.Pret.ObjectValue);
		}

		[Fact]
		public void ServerServesEntityCrudRemotely()
		{
			ThroughServer(14391, new CrossAppDomainDelegate(CrudThroughServer), null);
		}

		/// <summary>
		/// Runs the program from a copy of the test output, its config moved from port 8090 to the
		/// given one, and the work in a client AppDomain whose managers are remote; the work reads
		/// its argument with AppDomain.GetData("argument") and leaves its result in "result".
		/// </summary>
		internal static object ThroughServer(int port, CrossAppDomainDelegate work, string argument)
		{
			string director = Path.Combine(Path.GetTempPath(), "J1-" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(director);
			foreach (string fisier in Directory.GetFiles(AppDomain.CurrentDomain.BaseDirectory))
			{
				File.Copy(fisier, Path.Combine(director, Path.GetFileName(fisier)), true);
			}
			string config = Path.Combine(director, "Draverix.Server.exe.config");
			File.WriteAllText(config, File.ReadAllText(config).Replace("port=\"8090\"", "port=\"" + port + "\""));
			ProcessStartInfo start = new ProcessStartInfo("mono", "Draverix.Server.exe");
			start.WorkingDirectory = director;
			start.UseShellExecute = false;
			start.RedirectStandardOutput = true;
			Process server = Process.Start(start);
			AppDomain client = null;
			try
			{
				string linie = server.StandardOutput.ReadLine();
				Assert.Equal("Draverix.Server listens on http://127.0.0.1:" + port, linie);
				client = AppDomain.CreateDomain("J3 client", null, AppDomain.CurrentDomain.SetupInformation);
				client.SetData("url", "http://127.0.0.1:" + port + "/");
				client.SetData("argument", argument);
				client.DoCallBack(new CrossAppDomainDelegate(RegisterClient));
				client.DoCallBack(work);
				return client.GetData("result");
			}
			finally
			{
				if (client != null)
				{
					AppDomain.Unload(client);
				}
				server.Kill();
				server.WaitForExit();
				Directory.Delete(director, true);
			}
		}

		private static void RegisterClient()
		{
			ChannelServices.RegisterChannel(new HttpClientChannel("J3", new BinaryClientFormatterSinkProvider()), false);
			Entity.RegisterRemoteClients((string)AppDomain.CurrentDomain.GetData("url"));
		}

		/// <summary>
		/// Runs in the client AppDomain: the managers are remote there, so each call carries the
		/// entity id out of band; the update and the delete must hit only their own row.
		/// </summary>
		private static void CrudThroughServer()
		{
			Assert.IsType<RemotingProxy>(RemotingServices.GetRealProxy(Entity.GetManager(typeof(Produs))));

			string nume = "J3-" + Guid.NewGuid().ToString("N").Substring(0, 8);
			Produs produs = EntityTests.Salveaza(nume, 4m, DateTime.Today);
			Produs vecin = EntityTests.Salveaza(nume + "-vecin", 4m, DateTime.Today);
			Assert.Equal(1, produs.Version.Value);

			produs.Pret = new NullableDecimal(9m);
			produs.Save();
			Assert.Equal(2, produs.Version.Value);
			Assert.Equal(9m, ((Produs)Entity.Get(typeof(Produs), produs.EntityId)).Pret.ObjectValue);
			Assert.Equal(produs.EntityId, ((Produs)Entity.Get(typeof(Produs), ProdusMetadata.Nume, nume)).EntityId);
			Assert.Equal(4m, ((Produs)Entity.Get(typeof(Produs), vecin.EntityId)).Pret.ObjectValue);

			produs.Delete();
			Assert.Null(Entity.Get(typeof(Produs), ProdusMetadata.IdPK, produs.EntityId, false));
			Assert.NotNull(Entity.Get(typeof(Produs), vecin.EntityId));
		}
	}
}
