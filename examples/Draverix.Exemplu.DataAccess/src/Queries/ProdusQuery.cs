using Draverix.Common.Data;
using Draverix.Common.Util;
using Draverix.DataAccess.SQLStatements.Queries;
using Draverix.Exemplu.Common.Data;

namespace Draverix.Exemplu.DataAccess.Queries
{
	/// <summary>
	/// Reads Produs rows; GenericQuery builds the SQL from ProdusMetadata.
	/// </summary>
	public class ProdusQuery : GenericQuery
	{
		public ProdusQuery() : base(TypeCache.GetMetadata(typeof(Produs)))
		{
		}

		protected override Entity Transform(IDataRow currentRow)
		{
			return new Produs(currentRow);
		}
	}
}
