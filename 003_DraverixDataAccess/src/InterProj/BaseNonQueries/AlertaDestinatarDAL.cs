/*
 * Concrete subclass of AlertaDestinatarBaseDAL that adds only a public parameterless constructor,
 * so every behaviour it has comes from that base class.
 */
using Draverix.Common.Data;
using Draverix.DataAccess;
using Draverix.DataAccess.SQLStatements;
using Draverix.DataAccess.SQLStatements.NonQuery;
using Draverix.DataAccess.Transactions;
using Draverix.DataAccess.InterProj.BaseNonQueries;
using Draverix.InterProj.Common.Data.Tables.Metadata;
using Draverix.InterProj.Common.Data.Tables;
 

namespace Draverix.DataAccess.InterProj.BaseNonQueries
{
	public class AlertaDestinatarDAL : AlertaDestinatarBaseDAL
	{
		/// <summary>
		/// Default constructor.
		/// </summary>
		public AlertaDestinatarDAL(){}
	}
}
