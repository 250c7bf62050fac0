/*
 * Adds only an empty public parameterless constructor to CategorieRaportBaseDAL, so all other
 * members of CategorieRaportDAL come from that base class.
 */
using Draverix.InterProj.Common.Data.Tables;
using Draverix.InterProj.Common.Data.Tables.Metadata;
using Draverix.DataAccess.SQLStatements.NonQuery;
using Draverix.DataAccess.SQLStatements.Queries;
using Draverix.DataAccess.Transactions;

namespace Draverix.DataAccess.InterProj.BaseNonQueries
{
	public class CategorieRaportDAL : CategorieRaportBaseDAL
	{
		#region Constructors
		public CategorieRaportDAL()
		{
		}
		#endregion
	}
}
