/*
 * Carries out alert definitions and their firings. SendAlert takes a fired alert, lets an optional
 * handler type named by the alert row cancel it, stores an instance record, emails it, or both
 * depending on the Tip flags, and reports success or failure back to that handler. Add, Modify and
 * the delete methods maintain the alert and its recipient rows through the DAL classes. Add,
 * Modify and DeleteAlerta run inside a MyDbContext and commit at the end. Every change raises the
 * static Changed event.
 */
using System;

using Draverix.Common;
using Draverix.DataAccess.Transactions;
using Draverix.SystemFrameworks.Remoting;
using Draverix.SystemFrameworks.Email;
using Draverix.SystemFrameworks.ErrorManagement;

using Draverix.DataAccess.InterProj.BaseNonQueries;
using Draverix.DataAccess.InterProj.Queries;

using Draverix.InterProj.Common;
using Draverix.InterProj.Common.Data.Queries.Row;
using Draverix.InterProj.Common.Data.Tables;

namespace Draverix.BusinessRules.Alerts
{
	public class Alerta
	{	

		public Alerta()
		{
		}

		#region Evenimente
		/// <summary>
		/// Eveniment declansat la adaugarea, stergerea, modificarea unei alerte.
		/// </summary>
		public static event EventHandler Changed;

		/// <summary>
		/// Declanseaza evenimentul Changed.
		/// </summary>
		protected virtual void OnAlertaChanged()
		{
			// Changed is static, so every subscriber hears changes made through any Alerta
			// instance, with that instance as sender; the null check skips raising when nobody
			// subscribed.
			if (Changed != null)
				Changed(this, EventArgs.Empty);
		}

        /// <summary>
        /// Lets callers raise Changed when no alert row changed here.
        /// </summary>
        public void NotifWhenFilterChanged()
        {
            this.OnAlertaChanged();
        }
        #endregion

        /// <summary>
        /// Runs in this order: handler creation, OnAlertaFiring, optional cancel, DB save, email,
        /// then OnAlertaFired; any exception jumps to the catch with the steps done so far recorded
        /// in status.
        /// </summary>
        public static void SendAlert(AlertInfo alertInfo)
        {
            // Status gains Saved and Sent only after each step returns; if the save succeeds and
            // the email throws, OnAlertaError receives Error | Saved.
            AlertaStatus status = AlertaStatus.Error;

            IAlertaEvents alertEvents = null;
            try
            {
                // A handler is created only when the row names a type; if creating it throws,
                // alertEvents stays null and OnAlertaError is not called.
                if (alertInfo.Row.FullTypeName != null)
                    alertEvents = (IAlertaEvents)System.Activator.CreateInstance(alertInfo.Row.FullAssemblyName, alertInfo.Row.FullTypeName).Unwrap();

                if (alertEvents != null)
                {
                    alertEvents.OnAlertaFiring(alertInfo);
                    // The handler can set CancelAlert in OnAlertaFiring to skip saving, emailing
                    // and OnAlertaFired.
                    if (alertInfo.CancelAlert)
                        return;
                }

                // Tip is tested bitwise, so one alert can both save and email.
                if ((alertInfo.Row.Tip & AlertType.SaveInDB) != 0)
                {
                    Alerta.SaveAlertInDB(alertInfo.Text, alertInfo.Row);
                    status |= AlertaStatus.Saved;
                }

                if ((alertInfo.Row.Tip & AlertType.SendEmail) != 0)
                {
                    Alerta.SendEmail(alertInfo.Text, alertInfo.Row);
                    status |= AlertaStatus.Sent;
                }

                if (alertEvents != null)
                {
                    alertEvents.OnAlertaFired(alertInfo.Text, alertInfo.Row);
                }
            }
            catch (System.Exception exc)
            {
                // The error is always published; it reaches the caller only for transactional
                // alerts and is swallowed otherwise.
                ErrorManager.Publish(exc);
                if (alertEvents != null)
                {
                    alertEvents.OnAlertaError(status, exc);
                }

                if (alertInfo.Row.Transactional)
                    throw;
            }
        }

        public static void SendEmail(string text, Draverix.InterProj.Common.Data.Queries.Row.FullAlertaRow alertRow)
        {
            Email.SendTextEmail(alertRow.DestinationEmailsString, alertRow.Nume, text);
        }

        public static void SaveAlertInDB(string text, Draverix.InterProj.Common.Data.Queries.Row.FullAlertaRow alertRow)
        {
            // The instance record takes the current local time and a copy of the alert name, so it
            // keeps the name as it was when the alert fired.
            AlertaInstantaData instantaData = new AlertaInstantaData();
            instantaData.Data = DateTime.Now;
            instantaData.IdAlerta = alertRow.IdPK;
            instantaData.Text = text;
            instantaData.NumeAlerta = alertRow.Nume;
            new AlertaInstantaDAL().Insert(instantaData);
        }
        
        public AlertaDestinatarData[] Add(AlertaData alertadata, AlertaDestinatarData[] alertaDestinatardata, int idAlerta)
        {
            return Add(alertadata, alertaDestinatardata, idAlerta, null);
        }

        public AlertaDestinatarData[] Add(AlertaData alertadata, AlertaDestinatarData[] alertaDestinatardata, int idAlerta, object state)
        {
            using (MyDbContext dbcontext = MyDbContext.GetDbContext())
            {
                // A new alert is inserted only when idAlerta is MissingId, and state is serialized
                // only in that case; otherwise the recipients are attached to the existing alert
                // idAlerta.
                if (idAlerta == Constants.MissingId)
                {
                    if (state != null)
                        alertadata.ParametersXML = SerializableHelper.SoapSerialize(state);
                    new AlertaDAL().Insert(alertadata);
                }

                for (int i = 0; i < alertaDestinatardata.Length; i++)
                {
                    // The IdPK read from alertadata after its insert becomes each recipient's
                    // foreign key.
                    if (idAlerta == Constants.MissingId)
                        alertaDestinatardata[i].IdAlerta = alertadata.IdPK;
                    else alertaDestinatardata[i].IdAlerta = idAlerta;
                    new AlertaDestinatarDAL().Insert(alertaDestinatardata[i]);
                }
                // Commit is reached only after every insert returns, and Changed is raised only
                // after it.
                dbcontext.Commit();
                this.OnAlertaChanged();
                return alertaDestinatardata;
            }
        }

        public void Modify(AlertaData alertadata, AlertaDestinatarData[] alertaDestinatardata)
        {
            Modify(alertadata, alertaDestinatardata, null);
        }

        public void Modify(AlertaData alertadata, AlertaDestinatarData[] alertaDestinatardata, object state)
        {
            using (MyDbContext dbcontext = MyDbContext.GetDbContext())
            {
                // A null state leaves ParametersXML as the caller set it.
                if (state != null)
                {
                    alertadata.ParametersXML = SerializableHelper.SoapSerialize(state);
                }
                new AlertaDAL().Update(alertadata);

                for (int i = 0; i < alertaDestinatardata.Length; i++)
                {
                    // Recipients with a positive IdPK are updated and others inserted as given, so
                    // new ones must already carry IdAlerta; recipients left out of the array are
                    // not deleted.
                    if (alertaDestinatardata[i].IdPK > 0)
                    {
                        new AlertaDestinatarDAL().Update(alertaDestinatardata[i]);
                    }
                    else
                    {
                        new AlertaDestinatarDAL().Insert(alertaDestinatardata[i]);
                    }
                }
                dbcontext.Commit();
                this.OnAlertaChanged();
            }
        }

        public void Delete(int alertaId)
        {
            Alerta alerta = new Alerta();
            // The alert is read before it is deleted because its filter id is needed afterwards.
            AlertaQueryDataRow alertaQueryRow = alerta.GetAlertaById(alertaId);
            int idFiltru;
            if (alertaQueryRow.HasFiltru)
            {
                idFiltru = alertaQueryRow.IdFiltru;
            }
            else
            {
                idFiltru = Constants.MissingId;
            }
            new AlertaDAL().Delete(alertaId);
            // The filter grid row is deleted only for a positive id.
            if (idFiltru > 0)
            {
                new Draverix.DataAccess.ERP.BaseNonQueries.FiltruGridDAL().Delete(idFiltru);
            }
            this.OnAlertaChanged();
        }

        public void DeleteFromTable(int alertaId)
        {
            Alerta alerta = new Alerta();
            // Same as Delete, but the alert is read through GetAlertaByIdFromTable.
            AlertaQueryDataRow alertaQueryRow = alerta.GetAlertaByIdFromTable(alertaId);
            int idFiltru;
            if (alertaQueryRow.HasFiltru)
            {
                idFiltru = alertaQueryRow.IdFiltru;
            }
            else
            {
                idFiltru = Constants.MissingId;
            }
            new AlertaDAL().Delete(alertaId);
            if (idFiltru > 0)
            {
                new Draverix.DataAccess.ERP.BaseNonQueries.FiltruGridDAL().Delete(idFiltru);
            }
            this.OnAlertaChanged();
        }

        public void DeleteAlerta(AlertaData alertadata, AlertaDestinatarData[] alertaDestinatardata)
        {
            using (MyDbContext dbcontext = MyDbContext.GetDbContext())
            {
                // Recipient rows are deleted before the alert itself.
                for (int i = 0; i < alertaDestinatardata.Length; i++)
                {
                    new AlertaDestinatarDAL().Delete(alertaDestinatardata[i].IdPK);
                }
                // An IdPK of 0 marks an alert that was never saved, so only its recipients are
                // removed.
                if (alertadata.IdPK != 0)
                    this.Delete(alertadata.IdPK);
                dbcontext.Commit();
                // Delete has already raised Changed for a saved alert.
                if (alertadata.IdPK == 0)
                    this.OnAlertaChanged();
            }
        }

        public AlertaQueryDataRow GetAlertaById(int idAlerta)
        {
            return new AlertaQuery().GetAlertaById(idAlerta);
        }

        public int GetIdAlertaByOperationAndEntity(int idPEntity, int idPOperation)
        {
            return new AlertaQuery().GetIdAlertaByOperationAndEntity(idPEntity, idPOperation);
        }

        public AlertaQueryDataRow GetAlertaByIdFromTable(int idAlerta)
        {
            return new AlertaQuery().GetAlertaByIdFromTable(idAlerta);
        }

        /// <summary>
        /// These lookups create a new AlertaQuery on each call and return its rows unchanged.
        /// </summary>
        public static AlertaQueryDataRow[] GetAllAlerts()
        {
            return new AlertaQuery().GetAlertaQueryRowsAll();
        }

        public static FullAlertaRow[] GetAllAlertsDetails()
        {
            return new AlertaQuery().GetAlertaDetailsQueryRowsAll();
        }

        public static FullAlertaRow[] GetMissedAlerts()
        {
            return new AlertaQuery().GetMissedAlerts();
        }

    }
}
