/*
 * Alert data-access class whose only member is an empty constructor, so every behaviour it has
 * comes from AlertaBaseDAL.
 */
using Draverix.DataAccess.SQLStatements.NonQuery;
using Draverix.DataAccess.Transactions;
using Draverix.InterProj.Common.Data.Tables;
using Draverix.InterProj.Common.Data.Tables.Metadata;

namespace Draverix.DataAccess.InterProj.BaseNonQueries
{
	public class AlertaDAL : AlertaBaseDAL
	{
		public AlertaDAL()
		{
		}
	}
}
