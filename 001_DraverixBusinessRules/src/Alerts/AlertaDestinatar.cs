using Draverix.DataAccess.InterProj.BaseNonQueries;
using Draverix.DataAccess.InterProj.Queries;

using Draverix.InterProj.Common.Data.Queries.Row;
using Draverix.InterProj.Common.Data.Tables;

namespace Draverix.BusinessRules.Alerts
{
	/// <summary>
	/// Single-row recipient operations; each runs in whatever transaction the caller already has
	/// and raises no Changed event.
	/// </summary>
	public class AlertaDestinatar
	{
		public AlertaDestinatar()
		{
		}

        public int Add(AlertaDestinatarData alertaData)
        {
            // Returns the value produced by the DAL insert.
            return new AlertaDestinatarDAL().Insert(alertaData);
        }

        public void Modify(AlertaDestinatarData alertaData)
        {
            new AlertaDestinatarDAL().Update(alertaData);
        }

        public void Delete(int alertaId)
        {
            // Despite the parameter name, this deletes a recipient row by its own key.
            new AlertaDestinatarDAL().Delete(alertaId);
        }

        public static AlertaDestinatarQueryDataRow[] GetAllAlertsDestinatar()
        {
            return (new AlertaDestinatarQuery()).GetAlertaDestinatarQueryRowsAll();
        }
	}
}
