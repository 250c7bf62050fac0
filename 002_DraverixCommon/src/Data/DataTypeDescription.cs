using System;
using System.Data;

namespace Draverix.Common.Data
{
    /// <summary>
    /// Contains information about a data type.
    /// </summary>
    public class DataTypeDescription
    {   
        /// <summary>
        /// Types without a size range get 0 for both minimum and maximum.
        /// </summary>
        public DataTypeDescription(DataType type, DbType dbType,
            Type systemType, string description) :
            this(type, dbType, systemType, description, 0, 0)
        {
        }

        public DataTypeDescription(DataType type, DbType dbType,
            Type systemType, string description, int minSize, int maxSize) 
        {
            this.dbType = dbType;
            this.systemType = systemType;
            this.type = type;
            this.description = description;
            this.minSize = minSize;
            this.maxSize = maxSize;
        }

        #region Properties

        /// <summary>
        /// The corresponding standard DbType.
        /// </summary>
        public DbType DbType { get { return dbType; } }

        /// <summary>
        /// The corresponding .NET Type.
        /// </summary>
        public Type SystemType { get { return systemType; } }

        /// <summary>
        /// Gets the interal data type.
        /// </summary>
        public DataType Type { get { return this.type; } }


        /// <summary>
        /// Gets a value that represents the name of the data type.
        /// </summary>
        public string Description { get { return this.description; } }

        /// <summary>
        /// Gets a value that represents the minimum size in bytes
        /// that the data type has.
        /// </summary>
        /// <value>The minimum size.</value>
        public int MinSize { get { return minSize; } }

        /// <summary>
        /// Gets a value that represents the maximum size in bytes
        /// that the data type has.
        /// </summary>
        /// <value>The maximum size.</value>
        public int MaxSize { get { return maxSize; } }

        #endregion

        /// <summary>
        /// Assigned only in the constructor and exposed without setters, so a description never
        /// changes after construction.
        /// </summary>
        private Type systemType;
        private DataType type;
        private string description;
        private int minSize;
        private int maxSize;
        /// <summary>
        /// May hold DataTypeMap.NoDbType (-1) for types with no standard DbType.
        /// </summary>
        private DbType dbType;
    }
}
