using System;
using Draverix.Common.Data;
using Draverix.DataAccess.Transactions;
using Draverix.DataAccess.SQLStatements;
using Draverix.DataAccess.SQLStatements.NonQuery;
using Draverix.InterProj.Common.Data.Tables;
using Draverix.InterProj.Common.Data.Tables.Metadata;
using Draverix.DataAccess.SQLStatements.Queries.SQLServer;
using Draverix.DataAccess.SQLStatements.Queries;

namespace Draverix.DataAccess.InterProj.BaseNonQueries
{
    /// <summary>
    /// Turns the set and null masks of an AlertaData row into parallel arrays of column member
    /// names and values for Insert and Update commands.
    /// </summary>
    public class AlertaDataFlagsParser
    {
        public readonly string[] FlaggedFieldNames;
        public readonly object[] FlaggedFieldValues;
        private Draverix.InterProj.Common.Data.Tables.AlertaData currentInstance = null;

        #region Constructors

        private AlertaDataFlagsParser()
        {
        }

        public AlertaDataFlagsParser(Draverix.InterProj.Common.Data.Tables.AlertaData alertaData)
        {
            System.Diagnostics.Debug.Assert(alertaData != null) ;

            AlertaMetadata _metadata = new AlertaMetadata();

            currentInstance = alertaData;

            int flaggedFieldCount, j;

            // Both masks are combined into one set. A field flagged in either one gets exactly one
            // name slot.
            Draverix.InterProj.Common.Data.Tables.AlertaData.FieldNamesMask changedFields = (AlertaData.FieldNamesMask)0;
            changedFields |= alertaData.fieldNamesMask;
            changedFields |= alertaData.nullFieldNamesMask;
            // The "F" format lists set flags in ascending bit order. For example, bits 1, 2 and 8
            // give "IdPK, Nume, Autor". The value checks below must follow that same order, or
            // names and values fall out of step.
            FlaggedFieldNames = changedFields.ToString("F").Split(',');
            flaggedFieldCount = FlaggedFieldNames.Length;
            FlaggedFieldValues = new object[flaggedFieldCount];

            j = 0;
            while (j < flaggedFieldCount)
            {
                // Enum flag names are turned into metadata member names. Trim removes the space
                // left after each comma by Split.
                FlaggedFieldNames[j] = _metadata[FlaggedFieldNames[j].Trim()].MemberName;
                j++;
            }

			j = 0;
			if (((long)currentInstance.fieldNamesMask & 1L) != 0 )
			{
				FlaggedFieldValues[j] = currentInstance.IdPK;
				j++;
			}
			if ((((long)currentInstance.fieldNamesMask | (long)currentInstance.nullFieldNamesMask) & 2L) != 0 )
			{
				FlaggedFieldValues[j] = currentInstance.Nume;
				j++;
			}
			// A null flag takes priority over the value flag. The slot gets null even when the
			// field's value bit is also set.
			if (((long)currentInstance.nullFieldNamesMask & 4L) != 0 )
			{
				FlaggedFieldValues[j] = null;
				j++;
			}
			else
			if (((long)currentInstance.fieldNamesMask & 4L) != 0 )
			{
				FlaggedFieldValues[j] = currentInstance.Tip;
				j++;
			}
			if (((long)currentInstance.nullFieldNamesMask & 8L) != 0 )
			{
				FlaggedFieldValues[j] = null;
				j++;
			}
			else
			if (((long)currentInstance.fieldNamesMask & 8L) != 0 )
			{
				FlaggedFieldValues[j] = currentInstance.Autor;
				j++;
			}
			if ((((long)currentInstance.fieldNamesMask | (long)currentInstance.nullFieldNamesMask) & 16L) != 0 )
			{
				FlaggedFieldValues[j] = currentInstance.Text;
				j++;
			}
			if (((long)currentInstance.nullFieldNamesMask & 32L) != 0 )
			{
				FlaggedFieldValues[j] = null;
				j++;
			}
			else
			if (((long)currentInstance.fieldNamesMask & 32L) != 0 )
			{
				FlaggedFieldValues[j] = currentInstance.IdPOperation;
				j++;
			}
			if (((long)currentInstance.nullFieldNamesMask & 64L) != 0 )
			{
				FlaggedFieldValues[j] = null;
				j++;
			}
			else
			if (((long)currentInstance.fieldNamesMask & 64L) != 0 )
			{
				FlaggedFieldValues[j] = currentInstance.IdFiltru;
				j++;
			}
			if (((long)currentInstance.nullFieldNamesMask & 128L) != 0 )
			{
				FlaggedFieldValues[j] = null;
				j++;
			}
			else
			if (((long)currentInstance.fieldNamesMask & 128L) != 0 )
			{
				FlaggedFieldValues[j] = currentInstance.MinutesInterval;
				j++;
			}
			if (((long)currentInstance.nullFieldNamesMask & 256L) != 0 )
			{
				FlaggedFieldValues[j] = null;
				j++;
			}
			else
			if (((long)currentInstance.fieldNamesMask & 256L) != 0 )
			{
				FlaggedFieldValues[j] = currentInstance.StartDate;
				j++;
			}
			if ((((long)currentInstance.fieldNamesMask | (long)currentInstance.nullFieldNamesMask) & 512L) != 0 )
			{
				FlaggedFieldValues[j] = currentInstance.FullTypeName;
				j++;
			}
			if ((((long)currentInstance.fieldNamesMask | (long)currentInstance.nullFieldNamesMask) & 1024L) != 0 )
			{
				FlaggedFieldValues[j] = currentInstance.FullAssemblyName;
				j++;
			}
			if ((((long)currentInstance.fieldNamesMask | (long)currentInstance.nullFieldNamesMask) & 2048L) != 0 )
			{
				FlaggedFieldValues[j] = currentInstance.ParametersXML;
				j++;
			}
			if (((long)currentInstance.nullFieldNamesMask & 4096L) != 0 )
			{
				FlaggedFieldValues[j] = null;
				j++;
			}
			else
			if (((long)currentInstance.fieldNamesMask & 4096L) != 0 )
			{
				FlaggedFieldValues[j] = currentInstance.IdAlertaCategorie;
				j++;
			}
		}

        #endregion Constructors
    }
}
