/*
 * Converts a generated-report data object's assigned-field mask and null-field mask into two
 * parallel arrays: the class member names of every flagged field and the value to store for each.
 * Everything happens in the constructor, which unions the masks and turns the set flags into names
 * through the enum's "F" format and RaportGeneratMetadata. It then tests each of the ten fields in
 * a fixed order to fill the value slots one by one. The running index advances only when a field
 * is flagged, so the slots stay packed with no gaps for unflagged fields.
 */
using System.Diagnostics;
using Draverix.Common.Data;
using Draverix.DataAccess.Transactions;
using Draverix.InterProj.Common.Data.Tables;
using Draverix.InterProj.Common.Data.Tables.Metadata;

namespace Draverix.DataAccess.InterProj.BaseNonQueries {
    public class RaportGeneratDataFlagsParser {
        /// <summary>
        /// Filled with flag names first and then overwritten in place by member names, so the array
        /// is reused rather than copied.
        /// </summary>
        public readonly string[] FlaggedFieldNames;
        /// <summary>
        /// Sized to the number of flag names; entry i is the value for FlaggedFieldNames[i], with
        /// null for fields flagged null.
        /// </summary>
        public readonly object[] FlaggedFieldValues;
        /// <summary>
        /// The data object passed in, read by every mask test in the constructor.
        /// </summary>
        private RaportGeneratData currentInstance = null;

        private RaportGeneratDataFlagsParser() { /* Prevent instantiation */ }

        /// <summary>
        /// Expects a non-null data object; the Debug.Assert check runs only in builds with DEBUG
        /// defined.
        /// </summary>
        public RaportGeneratDataFlagsParser(RaportGeneratData raportgeneratData) {
            Debug.Assert(raportgeneratData != null);
            RaportGeneratMetadata meta = new RaportGeneratMetadata();
            currentInstance = raportgeneratData;

            int flaggedFieldCount;

            RaportGeneratData.FieldNamesMask unifiedFieldMask =
                (RaportGeneratData.FieldNamesMask) 0;
            // Or-ing both masks gives one flag per field that will appear in the output, whether
            // it carries a value or an explicit null.
            unifiedFieldMask |= raportgeneratData.fieldNamesMask;
            unifiedFieldMask |= raportgeneratData.nullFieldNamesMask;

            // With Titlu assigned and Stare flagged null, the "F" format gives both names
            // comma-separated, and every name after the first keeps a leading space that the loop
            // below trims.
            FlaggedFieldNames =
                unifiedFieldMask.ToString("F").Split(',');

            // One value slot per name, so the value walk below must store exactly one value for
            // each flagged field.
            flaggedFieldCount =
                FlaggedFieldNames.Length;

            FlaggedFieldValues =
                new object[flaggedFieldCount];

            // First use FlaggedFieldNames to store all the class bound property names; FlaggedFieldValues will store the associated field values.

            for (int i = 0; i < flaggedFieldCount; i++)
                // When storing the names, the fields have to be properly bound (converted) to the names of the underlying class property.
                FlaggedFieldNames[i] =
                    meta[FlaggedFieldNames[i].Trim()].MemberName;
            
            // Use the mask fields to assign their corresponding values to the FlaggedFieldValues array.
            int iterator = 0;
            // The order of these tests has to follow the ascending flag values in which the "F"
            // format lists names; adding a field means inserting its test at the matching
            // position. IdPK is only tested against fieldNamesMask.
            if ((RaportGeneratData.FieldNamesMask.IdPK & currentInstance.fieldNamesMask) != 0)
            {
                FlaggedFieldValues[iterator] = currentInstance.IdPK;
                iterator++;
            }
            // IdRaport, IdUser, IdSite, DataStartGenerare and Stare check the null mask first, so
            // a field present in both masks stores null rather than its property value.
            if ((RaportGeneratData.FieldNamesMask.IdRaport & currentInstance.nullFieldNamesMask) != 0)
            {
                FlaggedFieldValues[iterator] = null;
                iterator++;
            }
            else if ((RaportGeneratData.FieldNamesMask.IdRaport & currentInstance.fieldNamesMask) != 0)
            {
                FlaggedFieldValues[iterator] = currentInstance.IdRaport;
                iterator++;
            }
            
            // Titlu, NumeFisier, Setari and RuntimeXML take the property value when flagged in
            // either mask, so a null-flagged entry stores whatever the property currently holds.
            if ((RaportGeneratData.FieldNamesMask.Titlu & (currentInstance.fieldNamesMask | currentInstance.nullFieldNamesMask)) != 0)
            {
                FlaggedFieldValues[iterator] = currentInstance.Titlu;
                iterator++;
            }
            if ((RaportGeneratData.FieldNamesMask.IdUser & currentInstance.nullFieldNamesMask) != 0)
            {
                FlaggedFieldValues[iterator] = null;
                iterator++;
            }
            else if ((RaportGeneratData.FieldNamesMask.IdUser & currentInstance.fieldNamesMask) != 0)
            {
                FlaggedFieldValues[iterator] = currentInstance.IdUser;
                iterator++;
            }
            if ((RaportGeneratData.FieldNamesMask.IdSite & currentInstance.nullFieldNamesMask) != 0)
            {
                FlaggedFieldValues[iterator] = null;
                iterator++;
            }
            else if ((RaportGeneratData.FieldNamesMask.IdSite & currentInstance.fieldNamesMask) != 0)
            {
                FlaggedFieldValues[iterator] = currentInstance.IdSite;
                iterator++;
            }
            if ((RaportGeneratData.FieldNamesMask.DataStartGenerare & currentInstance.nullFieldNamesMask) != 0)
            {
                FlaggedFieldValues[iterator] = null;
                iterator++;
            }
            else if ((RaportGeneratData.FieldNamesMask.DataStartGenerare & currentInstance.fieldNamesMask) != 0)
            {
                FlaggedFieldValues[iterator] = currentInstance.DataStartGenerare;
                iterator++;
            }
            // Example: with only Titlu assigned and Stare null-flagged, Titlu's value went to slot
            // 0 above and this branch puts null in slot 1.
            if ((RaportGeneratData.FieldNamesMask.Stare & currentInstance.nullFieldNamesMask) != 0)
            {
                FlaggedFieldValues[iterator] = null;
                iterator++;
            }
            else if ((RaportGeneratData.FieldNamesMask.Stare & currentInstance.fieldNamesMask) != 0)
            {
                FlaggedFieldValues[iterator] = currentInstance.Stare;
                iterator++;
            }
            
            if ((RaportGeneratData.FieldNamesMask.NumeFisier & (currentInstance.fieldNamesMask | currentInstance.nullFieldNamesMask)) != 0)
            {
                FlaggedFieldValues[iterator] = currentInstance.NumeFisier;
                iterator++;
            }
            if ((RaportGeneratData.FieldNamesMask.Setari & (currentInstance.fieldNamesMask | currentInstance.nullFieldNamesMask)) != 0)
            {
                FlaggedFieldValues[iterator] = currentInstance.Setari;
                iterator++;
            }
            if ((RaportGeneratData.FieldNamesMask.RuntimeXML & (currentInstance.fieldNamesMask | currentInstance.nullFieldNamesMask)) != 0)
            {
                FlaggedFieldValues[iterator] = currentInstance.RuntimeXML;
                iterator++;
            }
                                    
        }
    }
}
