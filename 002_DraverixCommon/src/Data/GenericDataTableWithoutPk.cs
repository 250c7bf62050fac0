/*
 * A GenericDataTable subclass that leaves the table without a primary key, by overriding
 * SetPrimaryKey with an empty body. CreateEmptyDataTable builds one from QueryMetadata, adding a
 * typed, captioned column for each member marked LoadFromDatabase. Hidden members are tagged
 * through an extended property.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.Runtime.Serialization;
using Draverix.SystemFrameworks.Exceptions;

namespace Draverix.Common.Data
{
    /// <summary>
    /// Just like GenericDataTable, but the primary key is not set. Used when retrieving data from multiple tables.
    /// </summary>
    [Serializable]
    [DesignerCategory("Code")]
    public class GenericDataTableWithoutPk: GenericDataTable
    {
        public GenericDataTableWithoutPk():
            base()
        {}

        public GenericDataTableWithoutPk(QueryMetadata qm):
            base(qm)
        {
            // base(qm) has already run by the time this check executes, so the base constructor
            // receives the argument unchecked.
            if (qm == null)
                throw new ArgumentNullException("qm parameter must be not null.");
            this.qm = qm;
        }
        private GenericDataTableWithoutPk(SerializationInfo info, StreamingContext context):
            base(info, context)
        {}

        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData (info, context);
        }
        protected override void SetPrimaryKey()
        {
           // nu seta primary key
        }

        /// <summary>
        /// Creates a GenericDataTableWithoutPk table without setting the primary key.
        /// </summary>
        /// <param name="qm"></param>
        /// <returns></returns>
        public static GenericDataTable CreateEmptyDataTable(QueryMetadata qm)
        {
            GenericDataTableWithoutPk gdt = new GenericDataTableWithoutPk(qm);

            DataColumn dc;
            // Members with LoadFromDatabase false get no column at all.
            foreach (QueryMemberDefinition md in qm.MemberDefinitions)
            {
                if (md.LoadFromDatabase)
                {
                    // Columns.Add throws on a repeated name, so the loaded members' names must be
                    // distinct.
                    dc = gdt.Columns.Add(md.MemberName, md.SystemType);
                    dc.Caption = md.ColumnCaption;
                    if (!md.Visible)
                    {
                        // Only hidden columns get the entry, with the string "False"; visible
                        // columns carry none.
                        dc.ExtendedProperties.Add(Constants.COLUMN_VISIBILITY, bool.FalseString);
                    }
                }
            }
            return gdt;
        }
    }
}
