/*
 * Builds, for one alert recipient, the column names and values to write. The set and null masks
 * are merged, the merged flags are formatted into names and mapped through
 * AlertaDestinatarMetadata, and then each field is checked in turn to fill the next value slot.
 */
using System.Diagnostics;
using Draverix.InterProj.Common.Data.Tables;
using Draverix.InterProj.Common.Data.Tables.Metadata;

namespace Draverix.DataAccess.InterProj.BaseNonQueries
{
	/// <summary>
	/// Turns an alert recipient into parallel name and value arrays holding only fields that were
	/// set or marked null; the values are filled in the enum bit order, the same order as the
	/// names.
	/// </summary>
	public class AlertaDestinatarDataFlagsParser
	{
		public readonly string[] FlaggedFieldNames;
		public readonly object[] FlaggedFieldValues;
		private AlertaDestinatarData currentInstance = null;

		private AlertaDestinatarDataFlagsParser() { /* Prevent instantiation */ }

		public AlertaDestinatarDataFlagsParser(AlertaDestinatarData alertadestinatarData)
		{
			Debug.Assert(alertadestinatarData != null);
			AlertaDestinatarMetadata meta = new AlertaDestinatarMetadata();
			currentInstance = alertadestinatarData;

			// A field counts when it was set or marked null, so a field marked null appears even
			// if its setter was never called.
			AlertaDestinatarMetadata.FieldNames unifiedFieldMask =
				currentInstance.fieldNamesMask | currentInstance.nullFieldNamesMask;

			// Flags formatting gives comma-separated names such as "IdPK, IdAlerta", and the space
			// after each comma is why every name is trimmed below.
			FlaggedFieldNames = unifiedFieldMask.ToString("F").Split(',');
			FlaggedFieldValues = new object[FlaggedFieldNames.Length];

			for (int i = 0; i < FlaggedFieldNames.Length; i++)
				FlaggedFieldNames[i] = meta[FlaggedFieldNames[i].Trim()].MemberName;

			int iterator = 0;
			if ((AlertaDestinatarMetadata.FieldNames.IdPK & currentInstance.fieldNamesMask) != 0)
			{
				FlaggedFieldValues[iterator] = currentInstance.IdPK;
				iterator++;
			}
			// The null mask is checked first, so a field that is both set and marked null is
			// written as null. Example: set mask IdPK|IdAlerta with null mask IdUserOrGroup gives
			// the values [IdPK, IdAlerta, null].
			if ((AlertaDestinatarMetadata.FieldNames.IdAlerta & currentInstance.nullFieldNamesMask) != 0)
			{
				FlaggedFieldValues[iterator] = null;
				iterator++;
			}
			else if ((AlertaDestinatarMetadata.FieldNames.IdAlerta & currentInstance.fieldNamesMask) != 0)
			{
				FlaggedFieldValues[iterator] = currentInstance.IdAlerta;
				iterator++;
			}
			if ((AlertaDestinatarMetadata.FieldNames.IdUserOrGroup & currentInstance.nullFieldNamesMask) != 0)
			{
				FlaggedFieldValues[iterator] = null;
				iterator++;
			}
			else if ((AlertaDestinatarMetadata.FieldNames.IdUserOrGroup & currentInstance.fieldNamesMask) != 0)
			{
				FlaggedFieldValues[iterator] = currentInstance.IdUserOrGroup;
				iterator++;
			}
		}
	}
}
