/*
 * Sends alerts through Alerta and checks where they arrive: in the inbox rows that
 * AlertaInstantaQuery reads, and in the messages held by the SMTP server fixture shared by the
 * "Smtp" collection. The alert row names AlertaTestEvents by assembly and type name, and that
 * class acts as the hook. Its static lists keep every fired text and every error message across
 * tests. The first test stores a definition with two recipients, sends four texts while changing
 * the row's Tip and Nume, checks the results, and deletes the definition in finally. The second
 * test checks that a hook failure is logged and reported, and thrown only when the row is
 * transactional.
 */
using System;
using System.Collections;
using System.IO;

using Draverix.BusinessRules.Alerts;
using Draverix.DataAccess.InterProj.Queries;
using Draverix.InterProj.Common.Data.Queries.Row;
using Draverix.InterProj.Common.Data.Tables;
using Draverix.SystemFrameworks.ApplicationConfiguration;
using Draverix.Tests.SystemFrameworks;
using Xunit;

namespace Draverix.Tests.BusinessRules
{
	/// <summary>
	/// The IAlertaEvents hook that the J9 alert names (FullAssemblyName Draverix.Tests): it cancels a
	/// text that starts with "anuleaza", fails on one that starts with "eroare" (and again in
	/// OnAlertaError on "eroare in timer"), and keeps what it sees.
	/// </summary>
	public class AlertaTestEvents : IAlertaEvents
	{
		/// <summary>
		/// The lists are static and synchronized, so every hook instance that Alerta creates adds
		/// to the same list. Entries are never removed, so the asserts use texts made unique by a
		/// marker and Contains, never counts.
		/// </summary>
		public static readonly ArrayList Fired = ArrayList.Synchronized(new ArrayList());
		public static readonly ArrayList Errors = ArrayList.Synchronized(new ArrayList());

		public void OnAlertaFiring(AlertInfo alertInfo)
		{
			// This check runs before CancelAlert is set, so a failing text never reaches the
			// cancel decision.
			if (alertInfo.Text.StartsWith("eroare"))
			{
				throw new ApplicationException(alertInfo.Text);
			}
			// The flag is assigned on every call, so any text without the "anuleaza" prefix leaves
			// CancelAlert false.
			alertInfo.CancelAlert = alertInfo.Text.StartsWith("anuleaza");
		}

		public void OnAlertaFired(string text, FullAlertaRow alertRow)
		{
			Fired.Add(text);
		}

		public void OnAlertaError(AlertaStatus status, Exception exception)
		{
			// The message is recorded before the rethrow check, so a "eroare in timer" failure is
			// still listed in Errors.
			Errors.Add(exception.Message);
			if (exception.Message.StartsWith("eroare in timer"))
			{
				throw new ApplicationException("OnAlertaError: " + exception.Message);
			}
		}
	}

	/// <summary>
	/// J9: Alerta.SendAlert stores the alert in the inbox of its recipients (Tip bit 1) and e-mails
	/// them (bit 2) through the SMTP server of the collection "Smtp"; the alert's hook may cancel it.
	/// </summary>
	[Collection("Smtp")]
	public class AlertSendTests
	{
		private SmtpServer server;

		public AlertSendTests(SmtpServer server)
		{
			this.server = server;
		}

		[Fact]
		public void SendAlertStoresMailsOrBothAndTheHookCancelsOrObserves()
		{
			// A fresh GUID in every name and text keeps this run's inbox rows, mails and hook
			// entries apart from those of earlier runs.
			string marker = Guid.NewGuid().ToString();
			AlertaData alertaData = AlertDefinitionTests.NewAlerta("J9 " + marker, "3", 901);
			alertaData.FullAssemblyName = "Draverix.Tests";
			alertaData.FullTypeName = typeof(AlertaTestEvents).FullName;
			// The recipients returned by Add are kept so that finally can pass them to
			// DeleteAlerta.
			AlertaDestinatarData[] destinatari = new Alerta().Add(alertaData, AlertDefinitionTests.NewDestinatari(801, 802), -1);
			try
			{
				// SendAlert gets the row as read back from the stored definitions, found by the
				// IdPK of the definition that was just added.
				FullAlertaRow row = AlertDefinitionTests.FindFull(Alerta.GetAllAlertsDetails(), alertaData.IdPK);
				AlertaInstantaQuery inbox = new AlertaInstantaQuery();
				// This is the baseline. Only inbox rows above this id for user 802 are counted
				// later, so rows left from before do not count.
				int idInainte = inbox.GetMaxAlertIdForUser(802);

				Alerta.SendAlert(new AlertInfo("ambele " + marker, row));
				// The first send uses the stored Tip "3", so it stores and mails. From here on
				// only the in-memory row changes, and each new Nume gives each send its own name
				// to look its mail up by.
				row.Tip = AlertType.SaveInDB;
				row.Nume = "J9 inbox " + marker;
				Alerta.SendAlert(new AlertInfo("inbox " + marker, row));
				row.Tip = AlertType.SendEmail;
				row.Nume = "J9 mail " + marker;
				Alerta.SendAlert(new AlertInfo("mail " + marker, row));
				// This text is sent with SendEmail, but the hook cancels it, so it must yield no
				// mail and no Fired entry.
				Alerta.SendAlert(new AlertInfo("anuleaza " + marker, row));

				ArrayList stored = AlertDefinitionTests.Texts(inbox.GetAlertaInstantaByUserGreaterThan(802, idInainte));
				// Only "ambele" and "inbox" are stored. The mail-only send and the cancelled send
				// add no inbox row.
				Assert.Equal(2, stored.Count);
				Assert.True(stored.Contains("ambele " + marker) && stored.Contains("inbox " + marker));
				string both = server.Message("J9 " + marker);
				// One message, found under the first name, carries both recipients' addresses and
				// the text.
				Assert.True(both.Contains("ana@draverix.test") && both.Contains("ion@draverix.test") && both.Contains("ambele " + marker));
				Assert.Null(server.Message("J9 inbox " + marker));
				Assert.Contains("mail " + marker, server.Message("J9 mail " + marker));
				// The mail text reached OnAlertaFired and the cancelled text did not, so a cancel
				// stops the send before the fired hook.
				Assert.True(AlertaTestEvents.Fired.Contains("mail " + marker) && !AlertaTestEvents.Fired.Contains("anuleaza " + marker));
			}
			finally
			{
				// The definition and its recipients are deleted even when an assert fails.
				new Alerta().DeleteAlerta(alertaData, destinatari);
			}
		}

		[Fact]
		public void AnErrorIsPublishedAndThrownOnlyForTransactionalAlerts()
		{
			string marker = Guid.NewGuid().ToString();
			// The row is built in memory and never stored, so only the hook's failure path is
			// exercised.
			FullAlertaRow row = new FullAlertaRow();
			row.Nume = "J9 eroare " + marker;
			row.Tip = AlertType.SaveInDB;
			row.FullAssemblyName = "Draverix.Tests";
			row.FullTypeName = typeof(AlertaTestEvents).FullName;

			// Without Transactional, SendAlert returns normally even though the hook throws. The
			// error goes to the configured error output file and to OnAlertaError.
			Alerta.SendAlert(new AlertInfo("eroare " + marker, row));
			Assert.Contains("eroare " + marker, File.ReadAllText(AppSettings.ErrorSettings.OutputFile));
			Assert.True(AlertaTestEvents.Errors.Contains("eroare " + marker));

			row.Transactional = true;
			// With Transactional set, the hook's ApplicationException reaches the caller with its
			// message unchanged.
			ApplicationException error = Assert.Throws<ApplicationException>(delegate { Alerta.SendAlert(new AlertInfo("eroare tranzactionala " + marker, row)); });
			Assert.Equal("eroare tranzactionala " + marker, error.Message);
		}
	}
}
