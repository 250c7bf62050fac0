using System.Data;

namespace Draverix.DataAccess
{
	/// <summary>
	/// Small helpers shared by the DAL classes for ending transactions and readers.
	/// </summary>
	public sealed class DALUtil
	{
		private DALUtil()
		{
		}

		public static void Commit(IDbTransaction transaction)
		{
			transaction.Commit();
		}

		public static void Rollback(IDbTransaction transaction)
		{
			transaction.Rollback();
		}

		/// <summary>
		/// Closes the reader; a null reader is left alone.
		/// </summary>
		public static void Close(IDataReader reader)
		{
			if (reader != null)
			{
				reader.Close();
			}
		}
	}
}
