/*
 * Concrete AlertaCategorieDAL that inherits everything from AlertaCategorieBaseDAL and adds only a
 * public parameterless constructor.
 */
using System.Data.SqlClient;

using Draverix.Common.Data;

using Draverix.InterProj.Common.Data.Tables;
using Draverix.InterProj.Common.Data.Tables.Metadata;


namespace Draverix.DataAccess.InterProj.BaseNonQueries
{
public class AlertaCategorieDAL : AlertaCategorieBaseDAL
{
	public AlertaCategorieDAL()
	{
	}
}
}
