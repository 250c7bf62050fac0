/*
 * Exposes RaportGeneratBaseDAL's behavior under the RaportGeneratDAL name without adding or
 * overriding any members.
 */
using Draverix.Common.Data;
using Draverix.DataAccess.SQLStatements.NonQuery;
using Draverix.DataAccess.Transactions;

using Draverix.InterProj.Common.Data;
using Draverix.InterProj.Common.Data.Tables;
using Draverix.InterProj.Common.Data.Tables.Metadata;

namespace Draverix.DataAccess.InterProj.BaseNonQueries
{
	public class RaportGeneratDAL : Draverix.DataAccess.InterProj.BaseNonQueries.RaportGeneratBaseDAL
	{
	}
}
