/*
 * Turns an AlertaData record's two field masks into parallel arrays of member names and values for
 * the fields that are set or marked null. The constructor merges both masks and splits the flags
 * enum's text form into names. It maps each name to its member name through AlertaMetadata, then
 * fills the values in a fixed field order. Names and values line up by index only if the enum's
 * flag order matches the order of the checks.
 */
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
    public class AlertaDataFlagsParser
    {
        /// <summary>
        /// Member names of the flagged fields, in the order given by the enum's text form.
        /// </summary>
        public readonly string[] FlaggedFieldNames;
        /// <summary>
        /// Values matched to FlaggedFieldNames by index.
        /// </summary>
        public readonly object[] FlaggedFieldValues;
        private Draverix.InterProj.Common.Data.Tables.AlertaData currentInstance = null;

        #region Constructors

        /// <summary>
        /// Private so that callers cannot create a parser without a record, which would leave both
        /// readonly arrays null.
        /// </summary>
        private AlertaDataFlagsParser()
        {
        }

        public AlertaDataFlagsParser(Draverix.InterProj.Common.Data.Tables.AlertaData alertaData)
        {
            System.Diagnostics.Debug.Assert(alertaData != null) ;

            AlertaMetadata _metadata = new AlertaMetadata();

            currentInstance = alertaData;

            int flaggedFieldCount, j;

            // Combining the masks makes a field count once, whether it was set, nulled or both.
            Draverix.InterProj.Common.Data.Tables.AlertaData.FieldNamesMask changedFields = (AlertaData.FieldNamesMask)0;
            changedFields |= alertaData.fieldNamesMask;
            changedFields |= alertaData.nullFieldNamesMask;
            FlaggedFieldNames = changedFields.ToString("F").Split(',');
            flaggedFieldCount = FlaggedFieldNames.Length;
            FlaggedFieldValues = new object[flaggedFieldCount];

            j = 0;
            while (j < flaggedFieldCount)
            {
                // Trim is needed because the "F" format separates names with ", ", so every name
                // after the first starts with a space once split on ','.
                FlaggedFieldNames[j] = _metadata[FlaggedFieldNames[j].Trim()].MemberName;
                j++;
            }

			// j walks FlaggedFieldValues and advances only when a field is flagged, so values are
			// packed in check order with no gaps.
			j = 0;
			// IdPK is read only from the set mask, not the null mask.
			if ((currentInstance.fieldNamesMask & AlertaData.FieldNamesMask.IdPK) != 0 )
			{
				FlaggedFieldValues[j] = currentInstance.IdPK;
				j++;
			}
			// Nume takes the property value whether it was set or nulled; Text, FullTypeName,
			// FullAssemblyName and ParametersXML follow the same rule.
			if (((currentInstance.fieldNamesMask | currentInstance.nullFieldNamesMask) & AlertaData.FieldNamesMask.Nume) != 0 )
			{
				FlaggedFieldValues[j] = currentInstance.Nume;
				j++;
			}
			// A null flag takes precedence over a set flag: if Tip is in both masks, the slot gets
			// null. The same holds for Autor, IdPOperation, IdFiltru, MinutesInterval, StartDate
			// and IdAlertaCategorie.
			if ((currentInstance.nullFieldNamesMask & AlertaData.FieldNamesMask.Tip) != 0 )
			{
				FlaggedFieldValues[j] = null;
				j++;
			}
			else
			if ((currentInstance.fieldNamesMask & AlertaData.FieldNamesMask.Tip) != 0 )
			{
				FlaggedFieldValues[j] = currentInstance.Tip;
				j++;
			}
			if ((currentInstance.nullFieldNamesMask & AlertaData.FieldNamesMask.Autor) != 0 )
			{
				FlaggedFieldValues[j] = null;
				j++;
			}
			else
			if ((currentInstance.fieldNamesMask & AlertaData.FieldNamesMask.Autor) != 0 )
			{
				FlaggedFieldValues[j] = currentInstance.Autor;
				j++;
			}
			if (((currentInstance.fieldNamesMask | currentInstance.nullFieldNamesMask) & AlertaData.FieldNamesMask.Text) != 0 )
			{
				FlaggedFieldValues[j] = currentInstance.Text;
				j++;
			}
			if ((currentInstance.nullFieldNamesMask & AlertaData.FieldNamesMask.IdPOperation) != 0 )
			{
				FlaggedFieldValues[j] = null;
				j++;
			}
			else
			if ((currentInstance.fieldNamesMask & AlertaData.FieldNamesMask.IdPOperation) != 0 )
			{
				FlaggedFieldValues[j] = currentInstance.IdPOperation;
				j++;
			}
			if ((currentInstance.nullFieldNamesMask & AlertaData.FieldNamesMask.IdFiltru) != 0 )
			{
				FlaggedFieldValues[j] = null;
				j++;
			}
			else
			if ((currentInstance.fieldNamesMask & AlertaData.FieldNamesMask.IdFiltru) != 0 )
			{
				FlaggedFieldValues[j] = currentInstance.IdFiltru;
				j++;
			}
			if ((currentInstance.nullFieldNamesMask & AlertaData.FieldNamesMask.MinutesInterval) != 0 )
			{
				FlaggedFieldValues[j] = null;
				j++;
			}
			else
			if ((currentInstance.fieldNamesMask & AlertaData.FieldNamesMask.MinutesInterval) != 0 )
			{
				FlaggedFieldValues[j] = currentInstance.MinutesInterval;
				j++;
			}
			if ((currentInstance.nullFieldNamesMask & AlertaData.FieldNamesMask.StartDate) != 0 )
			{
				FlaggedFieldValues[j] = null;
				j++;
			}
			else
			if ((currentInstance.fieldNamesMask & AlertaData.FieldNamesMask.StartDate) != 0 )
			{
				FlaggedFieldValues[j] = currentInstance.StartDate;
				j++;
			}
			if (((currentInstance.fieldNamesMask | currentInstance.nullFieldNamesMask) & AlertaData.FieldNamesMask.FullTypeName) != 0 )
			{
				FlaggedFieldValues[j] = currentInstance.FullTypeName;
				j++;
			}
			if (((currentInstance.fieldNamesMask | currentInstance.nullFieldNamesMask) & AlertaData.FieldNamesMask.FullAssemblyName) != 0 )
			{
				FlaggedFieldValues[j] = currentInstance.FullAssemblyName;
				j++;
			}
			if (((currentInstance.fieldNamesMask | currentInstance.nullFieldNamesMask) & AlertaData.FieldNamesMask.ParametersXML) != 0 )
			{
				FlaggedFieldValues[j] = currentInstance.ParametersXML;
				j++;
			}
			if ((currentInstance.nullFieldNamesMask & AlertaData.FieldNamesMask.IdAlertaCategorie) != 0 )
			{
				FlaggedFieldValues[j] = null;
				j++;
			}
			else
			if ((currentInstance.fieldNamesMask & AlertaData.FieldNamesMask.IdAlertaCategorie) != 0 )
			{
				FlaggedFieldValues[j] = currentInstance.IdAlertaCategorie;
				j++;
			}
		}

        #endregion Constructors
    }
}
