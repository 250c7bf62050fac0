/*
 * Exposes FiltruGridBaseDAL's behavior under the FiltruGridDAL name without adding or overriding
 * any members.
 */
using Draverix.Common.Data;
using Draverix.DataAccess.SQLStatements.NonQuery;
using Draverix.DataAccess.Transactions;
using Draverix.ERP.Common.Data;
using Draverix.ERP.Common.Data.Tables;
using Draverix.ERP.Common.Data.Tables.Metadata;

namespace Draverix.DataAccess.ERP.BaseNonQueries
{
	public class FiltruGridDAL : Draverix.DataAccess.ERP.BaseNonQueries.FiltruGridBaseDAL
	{
	}
}
