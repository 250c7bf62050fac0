/*
 * Adds, updates and deletes single recipient rows and lists all of them by creating a new
 * AlertaDestinatarDAL or AlertaDestinatarQuery per call. Unlike Alerta, it opens no MyDbContext
 * and raises no Changed event. Add returns the int that Insert returns.
 */
using Draverix.DataAccess.InterProj.BaseNonQueries;
using Draverix.DataAccess.InterProj.Queries;

using Draverix.InterProj.Common.Data.Queries.Row;
using Draverix.InterProj.Common.Data.Tables;

namespace Draverix.BusinessRules.Alerts
{
	public class AlertaDestinatar
	{
		public AlertaDestinatar()
		{
		}

        public int Add(AlertaDestinatarData alertaDestinatarData)
        {
            return new AlertaDestinatarDAL().Insert(alertaDestinatarData);
        }

        public void Modify(AlertaDestinatarData alertaDestinatarData)
        {
            new AlertaDestinatarDAL().Update(alertaDestinatarData);
        }

        public void Delete(int alertaDestinatarId)
        {
            new AlertaDestinatarDAL().Delete(alertaDestinatarId);
        }

        public static AlertaDestinatarQueryDataRow[] GetAllAlertsDestinatar()
        {
            return (new AlertaDestinatarQuery()).GetAlertaDestinatarQueryRowsAll();
        }
	}
}
