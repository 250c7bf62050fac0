using System;
using System.Collections;
using System.Collections.Specialized;
using System.Data;
using System.Diagnostics;
using System.Text;
using System.Threading;
using Draverix.Common.Data;
using Draverix.DataAccess.SQLStatements.Queries;
using Draverix.InterProj.Common;
using Draverix.InterProj.Common.Data.Queries.Row;
using Draverix.SystemFrameworks;
using Draverix.SystemFrameworks.ErrorManagement;
using Draverix.SystemFrameworks.Threading;

namespace Draverix.BusinessRules.Alerts
{
	/// <summary>
	/// Holds the configured alerts per business operation and fills their texts from the affected
	/// rows before sending them.
	/// </summary>
	public class Alerter
	{
		private static readonly object lockObject = new object();
		private static HybridDictionary alertsByOperationId;
		private static RecurringAlertsHelper recurringAlertsHelper;
		private static bool useRecurringAlerts;

		/// <summary>
		/// Only the first call loads anything; later calls return at once, so the recurring-alerts
		/// flag cannot be changed after that.
		/// </summary>
		public static void Initialize(bool useRecurringAlerts)
		{
			lock (lockObject)
			{
				if (alertsByOperationId != null)
					return;

				Alerter.useRecurringAlerts = useRecurringAlerts;

				LoadAlerts();
				// Every change to the alert configuration reloads the whole map under the same
				// lock.
				Alerta.Changed += OnAlertaChanged;
			}
		}

		public static bool Enabled
		{
			get { return alertsByOperationId != null; }
		}

		private Alerter()
		{
		}

		private static HybridDictionary AlertsByOperationId
		{
			get
			{
				lock (lockObject)
				{
					return alertsByOperationId;
				}
			}
		}

		/// <summary>
		/// Builds a fresh map and swaps it in at the end, so readers see either the old map or the
		/// complete new one.
		/// </summary>
		private static void LoadAlerts()
		{
			HybridDictionary newAlertsByOperationId = new HybridDictionary();

			// Incarcam toate alertele
			FullAlertaRow[] allAlerts = Alerta.GetAllAlertsDetails();

			int i = 0;
			// Alerts tied to an operation must come first in the list: the loop stops at the first
			// alert without one, and the rest are taken as timed alerts starting at index i.
			for (; i < allAlerts.Length; i++)
			{
				FullAlertaRow alert = allAlerts[i];
				if (alert.HasIdPOperation)
				{
					ArrayList alerts =
						(ArrayList)newAlertsByOperationId[alert.IdPOperation];
					if (alerts == null)
					{
						alerts = new ArrayList();
						newAlertsByOperationId[alert.IdPOperation] = alerts;
					}

					alerts.Add(alert);
				}
				else
					break;
			}

			// Verificam alertele cu interval de timp si pregatim
			// mecanismul de verificare
			if (useRecurringAlerts)
			{
				// The old helper's timers are disposed before a new one is made, so a reload never
				// leaves two timers sending the same alerts.
				if (recurringAlertsHelper != null)
				{
					recurringAlertsHelper.Dispose();
					recurringAlertsHelper = null;
				}

				// With no alert past index i, no helper is created.
				if (i < allAlerts.Length)
					recurringAlertsHelper = new RecurringAlertsHelper(allAlerts, i);
			}

			#region Stabilim transactionalitatea

			// Keys are copied first because the loop replaces values in the same dictionary.
			int[] operations = new int[newAlertsByOperationId.Keys.Count];
			newAlertsByOperationId.Keys.CopyTo(operations, 0);
			foreach (int idOperation in operations)
			{
				ArrayList alertsAL = (ArrayList)newAlertsByOperationId[idOperation];
				FullAlertaRow[] operationAlerts =
					new FullAlertaRow[alertsAL.Count];

				bool transactional = false;
				for (int j = 0; j < alertsAL.Count; j++)
				{
					FullAlertaRow alert = (FullAlertaRow)alertsAL[j];
					operationAlerts[j] = alert;
					if (alert.Transactional)
						transactional = true;
				}

				// Daca o operatie e transactionala toate alertele largite
				// trebuie sa fie transactionale
				if (transactional)
				{
					foreach (FullAlertaRow alert in operationAlerts)
						alert.Transactional = true;
				}

				// Each list becomes an array here, and GetAlerts casts the stored value to that
				// array type.
				newAlertsByOperationId[idOperation] = operationAlerts;
			}

			#endregion

			// Stored only after all lists are turned into arrays, so GetAlerts never sees an
			// ArrayList.
			alertsByOperationId = newAlertsByOperationId;
		}

		#region Helper classes

		/// <summary>
		/// Runs one-time alerts (MinutesInterval 0), which must come before the recurring ones in
		/// the array, and then the recurring alerts on one shared timer.
		/// </summary>
		private sealed class RecurringAlertsHelper : IDisposable
		{
			private const long MilllisecondsFactor = 60000;
			/// <summary>
			/// Caps the timer period in minutes.
			/// </summary>
			private const int MaxMinutesInterval = 69120;

			private readonly FullAlertaRow[] recurringAlerts;
			private Queue onceAlerts;
			private readonly Timer timer;
			private Timer onceTimer;
			private readonly object thisLock = new object();

			/// <summary>
			/// allAlertsIndex must point inside the array; the alert at that index is read before
			/// any bounds check.
			/// </summary>
			public RecurringAlertsHelper(FullAlertaRow[] allAlerts, int allAlertsIndex)
			{
				// Cautam alertele "one time only".
				// Ele au MinuteInterval = 0.
				if (allAlerts[allAlertsIndex].MinutesInterval == 0)
				{
					// Cele cu NextRunDate < DateTime.UtcNow e posibil sa fie deja
					// trimise. E necesar sa comparam textul alertei cel putin.
					// Stocam aici alertele pe care le putem trimite,
					// pana verificam daca au fost trimise sau nu.
					onceAlerts = new Queue();
					while (allAlertsIndex < allAlerts.Length &&
						allAlerts[allAlertsIndex].MinutesInterval == 0)
						onceAlerts.Enqueue(allAlerts[allAlertsIndex++]);

					onceTimer = new Timer(OnOnceTimerElapsed, null,
						Timeout.Infinite, Timeout.Infinite);
					// Called directly so alerts already due are sent now, and the timer is then
					// set for the next one.
					OnOnceTimerElapsed(null);

					if (allAlertsIndex == allAlerts.Length)
						return;
				}

				// Gasim cel mai mare divizor comun al intervalelor de timp
				int minutes = 0;
				// Checking every GCD of the intervals hits each alert's own interval: for
				// intervals 15 and 40 the GCD is 5, so the timer fires every 5 minutes.
				recurringAlerts = new FullAlertaRow[allAlerts.Length - allAlertsIndex];
				for (int i = 0; allAlertsIndex < allAlerts.Length; i++)
				{
					recurringAlerts[i] = allAlerts[allAlertsIndex++];
					minutes = MathHelper.GreatestCommonDivisor(
						recurringAlerts[i].MinutesInterval, minutes);
				}

				// A GCD below 1 means every remaining interval is zero or negative, so no period
				// can be set.
				if (minutes < 1)
					throw new ArgumentException(
						"Cannot compute the interval for the recurring alerts.");

				if (minutes > MaxMinutesInterval)
					minutes = MaxMinutesInterval;

				// Incarcam mecansmul de verificare 
				timer = new Timer(OnTimerElapsed, null,
					0, minutes * MilllisecondsFactor);
			}

			private void OnOnceTimerElapsed(object state)
			{
				lock (thisLock)
				{
					// Toate alertele one time only au fost trimise
					if (onceAlerts == null)
						return;

					TimeSpan onceSpan = TimeSpan.Zero;
					while (onceAlerts.Count > 0)
					{
						// Verificam daca e timpul sa trimitem alerta.
						// Datele sunt stocate UTC
						FullAlertaRow alert = (FullAlertaRow)onceAlerts.Peek();
						// Only the head is checked, so the queue must be in NextRunDate order; a
						// later alert waits until the earlier ones are due.
						onceSpan = alert.NextRunDate - DateTime.UtcNow;

						if (onceSpan > TimeSpan.Zero)
							break;

						onceAlerts.Dequeue();
						try
						{
							SendAlert(alert.Text, alert);
						}
						catch (Exception expt)
						{
							// Published rather than thrown, as in the recurring callback: an exception
							// escaping a timer callback would end the process.
							ErrorManager.Publish(expt);
						}
					}

					// Daca acum toate alertele one time only au fost transmise
					// se renunta la helper-ul ad-hoc
					if (onceAlerts.Count == 0)
					{
						DisposeOneTimeAlerts();
						return;
					}

					// One-shot timer set to fire when the head alert falls due.
					onceTimer.Change(onceSpan, Timeout.InfiniteTimeSpan);
				}
			}

			private void DisposeOneTimeAlerts()
			{
				onceTimer.Dispose();
				onceTimer = null;
				onceAlerts = null;
			}

			private void OnTimerElapsed(object state)
			{
				// Economisim CPU si putem verifica daca o verificare trebuie facuta
				// mai des sau alertele programate se autosuprapun.
				// Alertele s-ar putea suprapune datorita erorilor de sincornizare, 
				// lentorii infrastructurii, alertelor multianagerizate care cornesc
				// in acelasi timp.
				if (!Monitor.TryEnter(thisLock))
				{
					ErrorManager.Publish(
						new Exception("CheckRecurringAlerts taking too long. " +
						"Alerts count : " + this.recurringAlerts.Length));

					return;
				}

				try
				{
					CheckRecurringAlerts();
				}
				catch (Exception expt)
				{
					// Errors are published rather than thrown, because an exception escaping a
					// timer callback would end the process.
					ErrorManager.Publish(expt);
				}
				finally
				{
					Monitor.Exit(thisLock);
				}
			}

			private void CheckRecurringAlerts()
			{
				Trace.WriteLine("BEGIN CheckRecurringAlerts");

				// Aproximarea minutelor e suficienta deoarece utilizatorul
				// poate selecta doar minute si nu batai de clapa. In plus,
				// daca recurring alerts nu se declanseaza la timp ca free-sincronization
				// mechanism se recalculeaza NextRunDate.
				DateTime utcNow = DateTime.UtcNow;
				// Seconds are dropped so an alert due at 10:05:00 still runs on a tick that
				// arrives at 10:05:40.
				utcNow = new DateTime(
					utcNow.Year, utcNow.Month, utcNow.Day,
					utcNow.Hour, utcNow.Minute, 0);

				for (int i = 0; i < recurringAlerts.Length; i++)
				{
					FullAlertaRow alert = recurringAlerts[i];

					if (alert.NextRunDate <= utcNow)
					{
						// The next run is counted from the current minute, not from the old
						// NextRunDate, so missed runs are not sent again.
						alert.NextRunDate = utcNow.AddMinutes(alert.MinutesInterval);
						SendAlert(alert.Text, alert);
					}
				}

				Trace.WriteLine("END CheckRecurringAlerts");
			}

			[Conditional("DEBUG")]
			private void DebugCheckRecurringAlerts()
			{
				// Localele au pierdut milesimi si seconde ceea ce
				// este neacceptabil
				DateTime utcNow = DateTime.UtcNow;
				utcNow = new DateTime(
					utcNow.Year, utcNow.Month, utcNow.Day,
					utcNow.Hour, utcNow.Minute, utcNow.Second);

				System.Diagnostics.Debug.Assert(utcNow.Millisecond == 0);
				System.Diagnostics.Debug.WriteLine("DebugCheckRecurringAlerts " +
					"truncatedNow: " + utcNow);

				for (int i = 0; i < recurringAlerts.Length; i++)
				{
					FullAlertaRow alert = recurringAlerts[i];

					System.Diagnostics.Debug.WriteLine("DebugCheckRecurringAlerts alert " +
						alert.Nume + " current NextRunDate: " + alert.NextRunDate);
					System.Diagnostics.Debug.Assert(alert.NextRunDate.Millisecond == 0);
					if (alert.NextRunDate <= utcNow)
					{
						alert.NextRunDate = utcNow.AddSeconds(alert.MinutesInterval);
						System.Diagnostics.Debug.Assert(alert.NextRunDate.Millisecond == 0);
						System.Diagnostics.Debug.WriteLine("DebugCheckRecurringAlerts alert " +
							alert.Nume + " future NextRunDate: " + alert.NextRunDate);
						SendAlert(alert.Text, alert);
					}
				}
			}

			public void SendAlert(string text, FullAlertaRow alert)
			{
				AlertInfo alertInfo = new AlertInfo(text, alert);
				// Long-running alerts go through the low-priority queue so the timer thread is not
				// held up while they send.
				if (alert.LongRunning)
					Alerter.AlertsQueue.Instance.Enqueue(alertInfo);
				else
					Alerta.SendAlert(alertInfo);
			}

			public void Dispose()
			{
				lock (thisLock)
				{
					if (onceAlerts != null)
						DisposeOneTimeAlerts();

					if (timer != null)
						timer.Dispose();
				}
			}
		}
		#endregion

		#region Long Run alerts queue

		/// <summary>
		/// A single worker queue for long-running alerts; it holds at most 100 waiting items.
		/// </summary>
		private sealed class AlertsQueue : GenericQueue
		{
			public static readonly AlertsQueue Instance = new AlertsQueue();

			private AlertsQueue()
				: base("Alerts", true, QueuePriority.Low, 1)
			{
				maximumWaitingItems = 100;
			}

			protected override void ProcessQueueItem(object item)
			{
				Alerta.SendAlert((AlertInfo)item);
			}
		}

		#endregion

		public static void CheckAlerts(BaseQueryRows query,
			FullAlertaRow[] alerts, MethodInfo methodInfo)
		{
			for (int i = 0; i < alerts.Length; i++)
				CheckAlert(query, new AlertInfo(string.Empty, alerts[i], methodInfo));
		}

		public static void CheckAlerts(BaseQueryRows query,
			FullAlertaRow[] alerts, MethodInfo methodInfo, CallDetails callDetails)
		{
			for (int i = 0; i < alerts.Length; i++)
				CheckAlert(query, new AlertInfo(
					string.Empty, alerts[i], methodInfo, callDetails.Entity, callDetails.EntityId));
		}

		public static void CheckAlert(BaseQueryRows query, AlertInfo alertInfo)
		{
			// The alert's filter goes on the shared query object, so one query must not be used
			// for two alerts at the same time.
			query.Filter = alertInfo.Row.FilterObject;

			GenericDataTable rows = query.GetAllRowsByColumnValueIn(
				"IdPK", alertInfo.MethodInfo.PrimaryKeys);

			if (rows.Rows.Count == 0)
				return;

			// alert for each object (row)
			StringBuilder sb = new StringBuilder();
			for (int i = 0; i < rows.Rows.Count; i++)
			{
				// The builder is reset for each row, and each row is sent in an AlertInfo of its own.
				sb.Length = 0;
				sb.Append(alertInfo.Row.Text);

				DataRow row = rows.Rows[i];
				for (int j = 0; j < rows.Columns.Count; j++)
				{
					object value = row[rows.Columns[j].ColumnName];
					if (value == DBNull.Value)
						value = string.Empty;
					// Each placeholder is the column caption in brackets; a DBNull value becomes
					// an empty string.
					sb.Replace("[" + rows.Columns[j].Caption + "]", value.ToString());
				}

				BeginSendAlert(new AlertInfo(sb.ToString(), alertInfo.Row, alertInfo.MethodInfo,
					alertInfo.Entity, alertInfo.EntityId));
			}
		}

		public static void BeginSendAlert(AlertInfo alertInfo)
		{
			// Transactional alerts are sent on the caller's thread so they stay inside its
			// transaction; the others go to the thread pool.
			if (alertInfo.Row.Transactional)
				Alerta.SendAlert(alertInfo);
			else
				ThreadPool.QueueUserWorkItem(new WaitCallback(SendAlertInternal),
					alertInfo);
		}

		private static void SendAlertInternal(object parameter)
		{
			try
			{
				Alerta.SendAlert((AlertInfo)parameter);
			}
			catch (Exception expt)
			{
				ErrorManager.Publish(expt);
			}
		}

		/// <summary>
		/// Returns null for an operation without alerts; fails if Initialize was never called.
		/// </summary>
		public static FullAlertaRow[] GetAlerts(int idOperation)
		{
			return (FullAlertaRow[])AlertsByOperationId[idOperation];
		}

		#region Event Handlers

		private static void OnAlertaChanged(object sender, EventArgs e)
		{
			lock (lockObject)
			{
				LoadAlerts();
			}
		}
		#endregion
	}
}
