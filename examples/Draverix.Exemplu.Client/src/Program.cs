using System;
using System.Runtime.Remoting;
using NullableTypes;
using Draverix.Common.Data;
using Draverix.Exemplu.Common.Data;
using Draverix.Exemplu.Common.Data.Metadata;

namespace Draverix.Exemplu.Client
{
	/// <summary>
	/// Saves, reads, updates and deletes Produs entities through Draverix.Server, and prints what
	/// came back at each step.
	/// </summary>
	public class Program
	{
		public static void Main()
		{
			// The channel comes from the config file; the managers are registered at BusinessServerURL.
			RemotingConfiguration.Configure(AppDomain.CurrentDomain.SetupInformation.ConfigurationFile, false);
			Entity.RegisterRemoteClients();

			// The name column is unique, so each run names its products anew.
			string stamp = DateTime.Now.ToString("yyyyMMddHHmmss");

			Produs creion = new Produs();
			creion.Nume = new NullableString("Creion " + stamp);
			creion.Pret = new NullableDecimal(2.50m);
			creion.DataIntrare = new NullableDateTime(DateTime.Today);
			creion.IdCategorie = new NullableInt32(1);
			creion.Save();
			Print("Inserted", creion);

			Produs caiet = new Produs();
			caiet.Nume = new NullableString("Caiet " + stamp);
			caiet.Pret = new NullableDecimal(7.25m);
			caiet.Save();
			Print("Inserted", caiet);

			// An empty string is written as NULL, which the NOT NULL name column refuses.
			Produs faraNume = new Produs();
			faraNume.Nume = new NullableString(String.Empty);
			try
			{
				faraNume.Save();
				Print("Inserted", faraNume);
			}
			catch (Exception ex)
			{
				Console.WriteLine("Insert with an empty Nume failed: {0}: {1}", ex.GetType().FullName, ex.Message);
			}

			Produs citit = (Produs)Entity.Get(typeof(Produs), creion.EntityId);
			Print("Read by key", citit);
			Print("Read by Nume", (Produs)Entity.Get(typeof(Produs), ProdusMetadata.Nume, caiet.Nume.ToString()));

			citit.Pret = new NullableDecimal(3.10m);
			citit.Save();
			Print("Updated", citit);

			caiet.Delete();
			Console.WriteLine("Deleted IdPK={0}; read by key again: {1}", caiet.EntityId,
				Entity.Get(typeof(Produs), ProdusMetadata.IdPK, caiet.EntityId, false) == null ? "not found" : "found");
		}

		private static void Print(string step, Produs produs)
		{
			Console.WriteLine("{0}: IdPK={1} Version={2} Nume={3} Pret={4} DataIntrare={5} IdCategorie={6}",
				step, produs.IdPK, produs.Version, produs.Nume, produs.Pret, produs.DataIntrare, produs.IdCategorie);
		}
	}
}
