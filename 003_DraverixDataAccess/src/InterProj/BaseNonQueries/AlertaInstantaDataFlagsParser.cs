/*
 * Turns an alert-instance data object's two bit masks, one for assigned fields and one for fields
 * flagged null, into parallel arrays of property names and values. The constructor does all the
 * work: it lists the names of every flag set in either mask and maps each through
 * AlertaInstantaMetadata to its class member name. It then walks the fields in a fixed order to
 * fill the matching value slots. Both arrays are readonly and filled once per instance.
 */
using System.Diagnostics;
using Draverix.Common.Data;
using Draverix.DataAccess.Transactions;
using Draverix.InterProj.Common.Data.Tables;
using Draverix.InterProj.Common.Data.Tables.Metadata;

namespace Draverix.DataAccess.InterProj.BaseNonQueries {
    public class AlertaInstantaDataFlagsParser {
        /// <summary>
        /// Member names of the flagged fields, one per flag set in either mask; entry i pairs with
        /// FlaggedFieldValues[i].
        /// </summary>
        public readonly string[] FlaggedFieldNames;
        public readonly object[] FlaggedFieldValues;
        private AlertaInstantaData currentInstance = null;

        /// <summary>
        /// Private, so no parser can exist without a data object to read.
        /// </summary>
        private AlertaInstantaDataFlagsParser() { /* Prevent instantiation */ }

        public AlertaInstantaDataFlagsParser(AlertaInstantaData alertainstantaData) {
            Debug.Assert(alertainstantaData != null);
            AlertaInstantaMetadata meta = new AlertaInstantaMetadata();
            currentInstance = alertainstantaData;

            int flaggedFieldCount;

            // Union of both masks, so a field flagged only as null still gets a name and a value
            // slot.
            AlertaInstantaData.FieldNamesMask unifiedFieldMask =
                (AlertaInstantaData.FieldNamesMask) 0;
            unifiedFieldMask |= alertainstantaData.fieldNamesMask;
            unifiedFieldMask |= alertainstantaData.nullFieldNamesMask;

            // Format "F" writes the set flags as comma-separated names, for example "IdPK, Text";
            // Split leaves a leading space on every name after the first, which the Trim below
            // removes.
            FlaggedFieldNames =
                unifiedFieldMask.ToString("F").Split(',');

            // Example: assigned IdPK and Text plus null-flagged Data give three names and three
            // slots, filled below with IdPK's value, Text's value and null.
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
            // The tests below run in a fixed order, so a value lands beside its name only while
            // this order matches the ascending flag values that the "F" format lists. IdPK is read
            // from fieldNamesMask alone.
            if ((AlertaInstantaData.FieldNamesMask.IdPK & currentInstance.fieldNamesMask) != 0)
            {
                FlaggedFieldValues[iterator] = currentInstance.IdPK;
                iterator++;
            }
            // For IdAlerta and Data the null mask wins: a field present in both masks stores null,
            // not its property value.
            if ((AlertaInstantaData.FieldNamesMask.IdAlerta & currentInstance.nullFieldNamesMask) != 0)
            {
                FlaggedFieldValues[iterator] = null;
                iterator++;
            }
            else if ((AlertaInstantaData.FieldNamesMask.IdAlerta & currentInstance.fieldNamesMask) != 0)
            {
                FlaggedFieldValues[iterator] = currentInstance.IdAlerta;
                iterator++;
            }
            
            // Text and NumeAlerta store the property value when the flag is in either mask, so a
            // null-flagged entry carries whatever the property holds.
            if ((AlertaInstantaData.FieldNamesMask.Text & (currentInstance.fieldNamesMask | currentInstance.nullFieldNamesMask)) != 0)
            {
                FlaggedFieldValues[iterator] = currentInstance.Text;
                iterator++;
            }
            if ((AlertaInstantaData.FieldNamesMask.Data & currentInstance.nullFieldNamesMask) != 0)
            {
                FlaggedFieldValues[iterator] = null;
                iterator++;
            }
            else if ((AlertaInstantaData.FieldNamesMask.Data & currentInstance.fieldNamesMask) != 0)
            {
                FlaggedFieldValues[iterator] = currentInstance.Data;
                iterator++;
            }
            
            if ((AlertaInstantaData.FieldNamesMask.NumeAlerta & (currentInstance.fieldNamesMask | currentInstance.nullFieldNamesMask)) != 0)
            {
                FlaggedFieldValues[iterator] = currentInstance.NumeAlerta;
                iterator++;
            }
                                    
        }
    }
}
