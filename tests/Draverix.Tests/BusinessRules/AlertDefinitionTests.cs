/*
 * Checks the alert business rules against the database. The first test takes one alert through
 * Add, the readers, Modify and DeleteAlerta, then runs Delete on a second alert and
 * DeleteFromTable on a missed one, counting the Changed events raised by its own Alerta along the
 * way. The second test checks that Add hands back recipient keys that read back correctly and that
 * DeleteAlerta raises Changed once. A fresh Guid in each name keeps rows of repeated runs apart.
 * The internal static builders and finders are shared with other tests.
 */
using System;
using System.Collections;
using System.Data;

using Draverix.BusinessRules.Alerts;
using Draverix.Common.Data;
using Draverix.DataAccess.ERP.BaseNonQueries;
using Draverix.DataAccess.InterProj.Queries;
using Draverix.DataAccess.SQLStatements.Queries;
using Draverix.ERP.Common.Data.Tables;
using Draverix.InterProj.Common.Data.Queries.Row;
using Draverix.InterProj.Common.Data.Tables;
using Draverix.SystemFrameworks.Exceptions.DAL;
using Draverix.SystemFrameworks.Remoting;
using Xunit;

namespace Draverix.Tests.BusinessRules
{
	/// <summary>
	/// J8: alert definitions with their recipients, filter and saved state, through Alerta (001). The
	/// alerts of these tests belong to operation 801 (tests/Draverix.Tests/sql/Tests.sql) or have no
	/// operation and never store or send anything (Tip 0), so a running Alerter leaves no trace of them.
	/// </summary>
	public class AlertDefinitionTests
	{
		private Alerta alerta = new Alerta();
		/// <summary>
		/// A running total across the whole first test. The checks 1, 2, 3, 5, 7 follow from one
		/// event for each of Add, Modify, DeleteAlerta, then Add plus Delete, then Add plus
		/// DeleteFromTable.
		/// </summary>
		private int changes;

		[Fact]
		public void AlertsAreDefinedChangedAndDeletedWithRecipientsFilterAndState()
		{
			string marker = Guid.NewGuid().ToString();
			// Hooked before try and unhooked in finally, so a failing assertion leaves no handler
			// on the shared event for other tests.
			Alerta.Changed += new EventHandler(OnChanged);
			try
			{
				int idFiltru = InsertFiltru("J8 filtru " + marker);
				AlertaData alertaData = NewAlerta("J8 " + marker, "3", 801);
				alertaData.IdFiltru = idFiltru.ToString();
				Hashtable state = new Hashtable();
				state["Prag"] = 100;
				// The Hashtable given here comes back SOAP-serialized in ParameterXML of
				// GetAllAlertsDetails, where Prag is checked to be 100.
				AlertaDestinatarData[] destinatari = alerta.Add(alertaData, NewDestinatari(801, 802), -1, state);
				Assert.Equal(1, changes);

				AlertaQueryDataRow citita = alerta.GetAlertaById(alertaData.IdPK);
				Assert.True(citita.Nume == "J8 " + marker && citita.IdPEntity == 801 && citita.NumeEntitate == "AlertaTest" && citita.NumeOperatie == "J8 Adaugare");
				// Tip "3" reads back as SaveInDB | SendEmail.
				Assert.True(citita.HasFiltru && citita.IdFiltru == idFiltru && citita.NumeFiltru == "J8 filtru " + marker && citita.Tip == (AlertType.SaveInDB | AlertType.SendEmail));
				AlertaQueryDataRow dinTabela = alerta.GetAlertaByIdFromTable(alertaData.IdPK);
				Assert.True(dinTabela.Autor == 801 && dinTabela.IdPOperation == 801 && dinTabela.IdFiltru == idFiltru);
				Assert.Equal(alertaData.IdPK, alerta.GetIdAlertaByOperationAndEntity(801, 801));
				Assert.NotNull(Find(Alerta.GetAllAlerts(), alertaData.IdPK));
				FullAlertaRow completa = FindFull(Alerta.GetAllAlertsDetails(), alertaData.IdPK);
				Assert.Equal(100, ((Hashtable)SerializableHelper.SoapDeserialize(completa.ParameterXML))["Prag"]);
				Assert.True(completa.HasIdPOperation && completa.DestinationEmailsString.IndexOf("ana@draverix.test") >= 0 && completa.DestinationEmailsString.IndexOf("ion@draverix.test") >= 0);
				Assert.Equal(2, CountDestinatari(AlertaDestinatar.GetAllAlertsDestinatar(), alertaData.IdPK));
				Alerte detalii = new AlertaQuery().GetAlertaDetails();
				// Both views are filtered on IdAlerta: one alert row and the two recipients.
				Assert.Equal(1, detalii.Tables["V_Alerta"].Select("IdAlerta = " + alertaData.IdPK).Length);
				Assert.Equal(2, detalii.Tables["V_AlertaDestinatar"].Select("IdAlerta = " + alertaData.IdPK).Length);

				AlertaData modificare = new AlertaData();
				modificare.DBOperationType = DBOperationType.Update;
				modificare.IdPK = alertaData.IdPK;
				modificare.Text = "J8 modificat";
				// Only the second recipient and one new recipient go to Modify. The first
				// recipient stays, so three rows remain afterwards: 801, the changed 803 and the
				// new 802.
				destinatari[1].DBOperationType = DBOperationType.Update;
				destinatari[1].IdUserOrGroup = 803;
				AlertaDestinatarData nou = NewDestinatari(802)[0];
				nou.IdAlerta = alertaData.IdPK;
				// A plain string now replaces the Hashtable state, and it is read back as such two
				// lines below.
				alerta.Modify(modificare, new AlertaDestinatarData[] { destinatari[1], nou }, "stare noua");
				Assert.Equal(2, changes);
				Assert.Equal("J8 modificat", alerta.GetAlertaById(alertaData.IdPK).Text);
				Assert.Equal("stare noua", SerializableHelper.SoapDeserialize(FindFull(Alerta.GetAllAlertsDetails(), alertaData.IdPK).ParameterXML));
				GenericDataTable dupaModificare = new AlertaDestinatarQuery().GetAlertaDestinatarByAlertaId(alertaData.IdPK);
				Assert.Equal(3, dupaModificare.Rows.Count);
				// Rows.Find needs a primary key on TheDataTable; here rows are found by their
				// IdPK.
				Assert.Equal(803, dupaModificare.TheDataTable.Rows.Find(destinatari[1].IdPK)["IdUserOrGroup"]);

				// The delete list is built from the keys just read back, with only IdPK set on
				// each item.
				AlertaDestinatarData[] toti = new AlertaDestinatarData[3];
				for (int i = 0; i < 3; i++)
				{
					toti[i] = new AlertaDestinatarData();
					toti[i].IdPK = (int)dupaModificare.Rows[i]["IdPK"];
				}
				alerta.DeleteAlerta(alertaData, toti);
				Assert.Equal(3, changes);
				Assert.Throws<DALRecordNotFound>(delegate { alerta.GetAlertaByIdFromTable(alertaData.IdPK); });
				Assert.Equal(0, new AlertaDestinatarQuery().GetAlertaDestinatarByAlertaId(alertaData.IdPK).Rows.Count);
				// DeleteAlerta also removes the alert's FiltruGrid row.
				Assert.Equal(0, CountFiltre(idFiltru));

				int idFiltru2 = InsertFiltru("J8 filtru 2 " + marker);
				AlertaData faraDestinatari = NewAlerta("J8 fara destinatari " + marker, "0", 801);
				faraDestinatari.IdFiltru = idFiltru2.ToString();
				// The overload without state. Delete by key then removes this alert's filter as
				// well.
				alerta.Add(faraDestinatari, new AlertaDestinatarData[0], -1);
				alerta.Delete(faraDestinatari.IdPK);
				Assert.Equal(5, changes);
				Assert.Equal(0, CountFiltre(idFiltru2));

				// Operation 0 leaves IdPOperation unset. A start an hour back with a zero interval
				// makes the alert show up in GetMissedAlerts.
				AlertaData ratata = NewAlerta("J8 ratata " + marker, "0", 0);
				ratata.MinutesInterval = 0;
				ratata.StartDate = DateTime.Now.AddHours(-1);
				alerta.Add(ratata, new AlertaDestinatarData[0], -1);
				Assert.NotNull(FindFull(Alerta.GetMissedAlerts(), ratata.IdPK));
				alerta.DeleteFromTable(ratata.IdPK);
				Assert.Equal(7, changes);
				Assert.Null(FindFull(Alerta.GetAllAlertsDetails(), ratata.IdPK));
			}
			finally
			{
				Alerta.Changed -= new EventHandler(OnChanged);
			}
		}

		#region Faults found
		/// <summary>
		/// The recipients' DAL never read back the keys the database gave them, so Add returned them
		/// with IdPK 0 and a Modify of those recipients inserted copies; DeleteAlerta raised Changed twice.
		/// </summary>
		[Fact]
		public void AddReturnsTheRecipientKeysAndDeleteAlertaRaisesChangedOnce()
		{
			AlertaData alertaData = NewAlerta("J8 chei " + Guid.NewGuid().ToString(), "0", 801);
			AlertaDestinatarData[] destinatari = alerta.Add(alertaData, NewDestinatari(801, 802), -1);
			Assert.Equal(801, new AlertaDestinatarQuery().GetAlertaDestinatarById(destinatari[0].IdPK).IdUserOrGroup);
			Assert.Equal(802, new AlertaDestinatarQuery().GetAlertaDestinatarById(destinatari[1].IdPK).IdUserOrGroup);

			// Subscribed only after Add, so the expected count of 1 covers DeleteAlerta alone.
			Alerta.Changed += new EventHandler(OnChanged);
			try
			{
				alerta.DeleteAlerta(alertaData, destinatari);
			}
			finally
			{
				Alerta.Changed -= new EventHandler(OnChanged);
			}
			Assert.Equal(1, changes);
		}
		#endregion

		private void OnChanged(object sender, EventArgs e)
		{
			// Changed is static: only the changes made through this test's instance are counted.
			if (sender == alerta)
			{
				changes++;
			}
		}

		internal static AlertaData NewAlerta(string nume, string tip, int idPOperation)
		{
			AlertaData alertaData = new AlertaData();
			alertaData.DBOperationType = DBOperationType.Insert;
			alertaData.Nume = nume;
			alertaData.Tip = tip;
			// Autor is set as text and reads back from the table as the number 801.
			alertaData.Autor = "801";
			alertaData.Text = nume;
			// Zero leaves IdPOperation unassigned instead of storing 0.
			if (idPOperation != 0)
			{
				alertaData.IdPOperation = idPOperation;
			}
			return alertaData;
		}

		internal static AlertaDestinatarData[] NewDestinatari(params int[] idUsers)
		{
			AlertaDestinatarData[] destinatari = new AlertaDestinatarData[idUsers.Length];
			for (int i = 0; i < idUsers.Length; i++)
			{
				destinatari[i] = new AlertaDestinatarData();
				destinatari[i].DBOperationType = DBOperationType.Insert;
				destinatari[i].IdUserOrGroup = idUsers[i];
			}
			return destinatari;
		}

		internal static int InsertFiltru(string nume)
		{
			FiltruGridData filtru = new FiltruGridData();
			filtru.DBOperationType = DBOperationType.Insert;
			filtru.IsIdPKAutogenerated = true;
			filtru.NumeGrid = "AlertaTest";
			filtru.NumeFiltru = nume;
			filtru.Filtru = Filter.Serialize(new Filter(new FilterCondition[0]));
			filtru.IdUser = 801;
			new FiltruGridDAL().Insert(filtru);
			// The key is read from the object after Insert, so this relies on Insert filling IdPK
			// when IsIdPKAutogenerated is true.
			return filtru.IdPK;
		}

		internal static FullAlertaRow FindFull(FullAlertaRow[] alerte, int idAlerta)
		{
			foreach (FullAlertaRow alerta in alerte)
			{
				if (alerta.IdPK == idAlerta)
				{
					return alerta;
				}
			}
			return null;
		}

		/// <summary>
		/// The Text column of an inbox result.
		/// </summary>
		internal static ArrayList Texts(GenericDataTable inbox)
		{
			ArrayList texts = new ArrayList();
			foreach (DataRow row in inbox.Rows)
			{
				texts.Add(row["Text"]);
			}
			return texts;
		}

		private static AlertaQueryDataRow Find(AlertaQueryDataRow[] alerte, int idAlerta)
		{
			foreach (AlertaQueryDataRow alerta in alerte)
			{
				if (alerta.IdPK == idAlerta)
				{
					return alerta;
				}
			}
			return null;
		}

		private static int CountDestinatari(AlertaDestinatarQueryDataRow[] destinatari, int idAlerta)
		{
			int count = 0;
			foreach (AlertaDestinatarQueryDataRow destinatar in destinatari)
			{
				// Only recipients whose name starts with "J8 " are counted, so users 801 and 802
				// give the 2 expected.
				if (destinatar.IdAlerta == idAlerta && destinatar.NumeUserOrGroup.StartsWith("J8 "))
				{
					count++;
				}
			}
			return count;
		}

		private static int CountFiltre(int idFiltru)
		{
			// COUNT(*) is unboxed as int; the key is numeric and is joined straight into the text.
			using (QueryRunner runner = new QueryRunner("SELECT COUNT(*) FROM FiltruGrid WHERE IdFiltruGrid = " + idFiltru))
			{
				return (int)runner.ExecuteScalar();
			}
		}
	}
}
