/*
 * Holds constants and static strings shared by the data-access classes: an increment size of 20,
 * the name, starting value and SQL Server and Oracle types of the version column, the primary key
 * column name, and the prefix and names used for user parameters.
 */
using System.Data;
using System.Data.OracleClient;
using Draverix.DataAccess.SQLStatements;
using Draverix.DataAccess.Transactions;

namespace Draverix.DataAccess
{
	/// <summary>
	/// This class stores constants shared between other DAL classes/widgets.
	/// </summary>
	public class DALConstants
    {
        #region Constants

        public const int INCREMENTSIZE = 20;
        public const int INITIAL_VALUE_FOR_VERSIONCOLUMN = 1;
        public const string COLUMN_IDPK_NAME = "IdPK";
        public const string COLUMN_VERSION_NAME = "nVersion";
        public const SqlDbType SQLSRV_COLUMN_VERSION_TYPE = SqlDbType.Int;
        public const OracleType ORACLE_COLUMN_VERSION_TYPE = OracleType.Number;

        #endregion

        #region Constructors

        public DALConstants()
        {
        }

        #endregion

		/// <summary>
		/// These are static fields, not constants, so any code can reassign them at run time and
		/// every later reader sees the new value.
		/// </summary>
		public static string SQL_USER_PARAMETER_PREFIX = "@@";
		public static string MONTH_PARAMETER = "Month";
		public static string YEAR_PARAMETER = "Year";
		public static string DAY_PARAMETER = "Day";
		public static string MTIPDOCUMENT_PARAMETER = "IdMTipDocument";
		public static string NUMEVIEW_MTIPDOCUMENT_PARAMETER = "NumeView";
    }
}
