/*
 * Gives a fixed lookup from each DataType to its DbType and CLR type, shared by every subclass
 * through static methods, while each subclass supplies its own provider-specific type through
 * GetProviderSpecificType. The static constructor builds the table once, before any static member
 * is first used. Both lookups then index the table by the enum's integer value, so they need no
 * instance.
 */
using System;
using System.Data;
using System.Data.Common;

namespace Draverix.Common.Data
{
    public abstract class DataTypeMap
    {
        /// <summary>
        /// No corresponding DbType.
        /// </summary>
        public const DbType NoDbType = (DbType)(-1);

        /// <summary>
        /// Contians the default mapping between framework data types.
        /// </summary>
        private static readonly DataTypeDescription[] dataTypeList;

        /// <summary>
        /// The cast turns the enum into an array index, so the entry at position n must describe
        /// the DataType whose integer value is n. The table has 26 entries, so a value below 0 or
        /// above 25 throws IndexOutOfRangeException.
        /// </summary>
        public static Type GetSystemType(DataType type)
        {
            return dataTypeList[(int)type].SystemType;
        }

        /// <summary>
        /// Decimal sits eighth (index 7), so GetDbType(DataType.Decimal) returns DbType.Decimal
        /// only when that enum member's value is 7. For Blob, Clob, Nclob and Text the result is
        /// NoDbType, so a caller can compare against NoDbType to detect types with no standard
        /// mapping.
        /// </summary>
        public static DbType GetDbType(DataType dataType)
        {
            return dataTypeList[(int)dataType].DbType;
        }

        /// <summary>
        /// Implemented by each provider-specific subclass; the shared table does not depend on it,
        /// and the static lookups never call it.
        /// </summary>
        public abstract object GetProviderSpecificType(DataType dataType);

        /// <summary>
        /// Runs once, before the first call to GetSystemType or GetDbType, so dataTypeList is never
        /// null there. Several DataTypes share one DbType, for example String and Char both map to
        /// AnsiStringFixedLength, so a DbType cannot be mapped back to a single DataType.
        /// </summary>
        static DataTypeMap()
        {
            // Order here is the lookup key. Decimal
            // carries a 1..38 range and the four string types 1..8000; entries without sizes get 0
            // and 0. Blob, Clob and Nclob map to NoDbType (-1), which is not a defined DbType
            // member.
            dataTypeList = new DataTypeDescription[]
                {
                    new DataTypeDescription(DataType.Boolean, DbType.Boolean, typeof(bool),
                        "Boolean"),
                    
                    new DataTypeDescription(DataType.TinyInt, DbType.Byte, typeof(byte),
                        "TinyInt"),
                    
                    new DataTypeDescription(DataType.SmallInt, DbType.Int16, typeof(short),
                        "SmallInt"),

                    new DataTypeDescription(DataType.Int, DbType.Int32, typeof(int),
                        "Int"),
                    
                    new DataTypeDescription(DataType.BigInt, DbType.Int64, typeof(long),
                        "BigInt"),

                    new DataTypeDescription(DataType.Single, DbType.Single, typeof(float),
                        "Single"),
                    
                    new DataTypeDescription(DataType.Double, DbType.Double, typeof(double),
                        "Double"),

                    new DataTypeDescription(DataType.Decimal, DbType.Decimal, typeof(decimal),
                        "Decimal", 1, 38),

                    new DataTypeDescription(DataType.String, DbType.AnsiStringFixedLength, typeof(string),
                        "String", 1, 8000),

                    new DataTypeDescription(DataType.VarString, DbType.AnsiString, typeof(string),
                        "VariableString", 1, 8000),

                    new DataTypeDescription(DataType.WString, DbType.StringFixedLength, typeof(string),
                        "UnicodeString", 1, 8000),

                    new DataTypeDescription(DataType.VarWString, DbType.String, typeof(string),
                        "VariableUnicodeString", 1, 8000),

                    new DataTypeDescription(DataType.Date, DbType.Date, typeof(DateTime),
                        "Date"),

                    new DataTypeDescription(DataType.DateTime, DbType.DateTime, typeof(DateTime),
                        "DateTime"),

                    new DataTypeDescription(DataType.Blob, NoDbType, typeof(byte[]),
                        "Blob"),

                    new DataTypeDescription(DataType.Clob, NoDbType, typeof(string),
                        "Clob/Text"),

                    new DataTypeDescription(DataType.Nclob, NoDbType, typeof(string),
                        "NClob/NText"),

                    new DataTypeDescription(DataType.Guid, DbType.Guid, typeof(Guid),
                        "uniqueidentifier"),

                    new DataTypeDescription(DataType.None, DbType.Object, typeof(object),
                        "None"),

                    new DataTypeDescription(DataType.Text, NoDbType, typeof(string),
                        "Text"),

                    new DataTypeDescription(DataType.Char, DbType.AnsiStringFixedLength, typeof(string),
                        "Char", 1, 8000),

                    new DataTypeDescription(DataType.RichText, DbType.String, typeof(string),
                        "RichText"),

                    new DataTypeDescription(DataType.Memo, DbType.String, typeof(string),
                        "Memo"),

                    new DataTypeDescription(DataType.Xml, DbType.Xml, typeof(string),
                        "Xml"),

                    new DataTypeDescription(DataType.Enum, DbType.String, typeof(string),
                        "Enum"),

                    new DataTypeDescription(DataType.ProviderDataType, DbType.Object, typeof(object),
                        "ProviderDataType")
            };
        }
    }
}
