/*
 * Adapts an Oracle data reader for callers that expect boolean, 64-bit or byte values by reading
 * each such column as a decimal and converting it; nonzero means true.
 */
using System;
using System.Data;

namespace Draverix.DataAccess.SQLStatements.Queries.Oracle {
	public sealed class OracleDataReaderWrapper : DataReaderWrapper {
        public OracleDataReaderWrapper(IDataReader reader)
			: base(reader) {

		}


		public sealed override bool GetBoolean(int i) {
			return reader.GetDecimal(i)!=0;
		}

		public sealed override long GetInt64(int i) {
			return Convert.ToInt64((reader.GetDecimal(i)));
		}

		public sealed override byte GetByte(int i) {
			return Convert.ToByte((reader.GetDecimal(i)));
		}

	}
}
