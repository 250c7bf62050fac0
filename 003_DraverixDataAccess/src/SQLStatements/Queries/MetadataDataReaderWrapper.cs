using System.Data;

using Draverix.Common.Data;

namespace Draverix.DataAccess.SQLStatements.Queries
{
	/// <summary>
	/// Reader handed out for a query with metadata. Callers look columns up by the metadata
	/// ColumnName, so the provider reader is passed through as it is.
	/// </summary>
	public class MetadataDataReaderWrapper : DataReaderWrapper
	{
		public MetadataDataReaderWrapper(IDataReader reader, QueryMetadata metadata)
			: base(reader)
		{
		}
	}
}
