/*
 * Collects, for one AlertaCategorieData instance, the member names of every field flagged as set
 * or as null, plus the values of the set fields. The constructor does all the work: it merges both
 * masks, turns the combined flag names into metadata member names, then fills a value array of the
 * same length, so both public arrays are ready once construction ends.
 */
using System;
using System.Diagnostics;
using Draverix.Common.Data;
using Draverix.InterProj.Common.Data.Tables;
using Draverix.InterProj.Common.Data.Tables.Metadata;

namespace Draverix.DataAccess.InterProj.BaseNonQueries
{
    public class AlertaCategorieDataFlagsParser
    {
        public readonly string[] FlaggedFieldNames;
        public readonly object[] FlaggedFieldValues;
        private AlertaCategorieData currentInstance = null;

        //prevent to use the default constructor
        private AlertaCategorieDataFlagsParser() { }

        public AlertaCategorieDataFlagsParser(AlertaCategorieData alertacategorieData)
        {
            Debug.Assert(alertacategorieData != null);

            AlertaCategorieMetadata meta = new AlertaCategorieMetadata();

            this.currentInstance = alertacategorieData;

            AlertaCategorieData.FieldNamesMask fieldsMask = AlertaCategorieData.FieldNamesMask.None;
            fieldsMask |= alertacategorieData.fieldNamesMask;
            fieldsMask |= alertacategorieData.nullFieldNamesMask;
            // The flag names come back comma-separated: for example, IdPK|Nume gives "IdPK, Nume",
            // which splits into "IdPK" and " Nume". The Trim below drops that leading space before
            // the metadata lookup.
            FlaggedFieldNames = fieldsMask.ToString("F").Split(new char[] { ',' });
            int flaggedFieldCount = FlaggedFieldNames.Length;
            FlaggedFieldValues = new object[flaggedFieldCount];
            int i = 0;
            for (; i < flaggedFieldCount; i++)
            {
                FlaggedFieldNames[i] = meta[FlaggedFieldNames[i].Trim()].MemberName;
            }

            // Values come only from fieldNamesMask, in IdPK then Nume order, so slots for fields
            // flagged only in nullFieldNamesMask stay null.
            i = 0;
            if ((AlertaCategorieData.FieldNamesMask.IdPK & currentInstance.fieldNamesMask) != 0)
            {
                FlaggedFieldValues[i] = currentInstance.IdPK;
                i++;
            }
            if ((AlertaCategorieData.FieldNamesMask.Nume & currentInstance.fieldNamesMask) != 0)
            {
                FlaggedFieldValues[i] = currentInstance.Nume;
                i++;
            }
        }
    }//class
}
