/*
 * Builds two parallel arrays from a FiltruGridData instance: the member names of every field
 * flagged as set or as null, and the value to write for each. The names come from the union of
 * both masks, formatted as flag names and mapped through FiltruGridMetadata. The values are then
 * filled by testing each field's flag in a fixed order. Index i of FlaggedFieldValues belongs to
 * index i of FlaggedFieldNames only while that order matches the order of the formatted flag
 * names.
 */
using System;
using System.Data.SqlClient;

using Draverix.Common.Data;

using Draverix.ERP.Common.Data.Tables;
using Draverix.ERP.Common.Data.Tables.Metadata;


namespace Draverix.DataAccess.ERP.BaseNonQueries
{
public class FiltruGridDataFlagsParser
{

/// <summary>
/// Member names, not flag names: the constructor replaces each formatted flag name with the
/// metadata entry's MemberName.
/// </summary>
public readonly string[] FlaggedFieldNames;
public readonly object[] FlaggedFieldValues;

/// <summary>
/// Same instance as the constructor argument; the value loop reads its masks and properties.
/// </summary>
private FiltruGridData currentInstance = null;

/// <summary>
/// Private so a parser cannot be created without a FiltruGridData to read.
/// </summary>
private FiltruGridDataFlagsParser()
{
}

public FiltruGridDataFlagsParser(FiltruGridData filtrugridData)
{
	System.Diagnostics.Debug.Assert(!(filtrugridData == null));
	
	FiltruGridMetadata filtrugridMetaData = new FiltruGridMetadata();
	 currentInstance = filtrugridData;
	
	int flaggedFieldCount, parserIndex;
		FiltruGridData.FieldNamesMask fieldNamesMask = (FiltruGridData.FieldNamesMask)0;
	fieldNamesMask |= filtrugridData.fieldNamesMask;
	fieldNamesMask |= filtrugridData.nullFieldNamesMask;
	// Format "F" writes the set flags as names joined by ", ", so splitting on ',' gives one entry
	// per flagged field.
	FlaggedFieldNames = fieldNamesMask.ToString("F").Split(',');
	flaggedFieldCount = FlaggedFieldNames.Length;
	//Parse the Flaged field names
	FlaggedFieldValues = new object[flaggedFieldCount];
	parserIndex = 0;
	while (parserIndex < flaggedFieldCount)
	{
		// Trim is needed because every piece after the first keeps the leading space from the ", "
		// separator, e.g. "IdPK, NumeGrid" splits to "IdPK" and " NumeGrid".
		FlaggedFieldNames[parserIndex] = 
				filtrugridMetaData[FlaggedFieldNames[parserIndex].Trim()].MemberName;
		++parserIndex;
	}
	
		
	//Parse the Flaged field values
	parserIndex = 0;
	if ((currentInstance.fieldNamesMask & FiltruGridData.FieldNamesMask.IdPK) != 0)
	{
		FlaggedFieldValues[parserIndex] = currentInstance.IdPK;
		++parserIndex;
	}
	if (((currentInstance.fieldNamesMask | currentInstance.nullFieldNamesMask) & FiltruGridData.FieldNamesMask.NumeGrid) != 0)
	{
		FlaggedFieldValues[parserIndex] = currentInstance.NumeGrid;
		++parserIndex;
	}
	if (((currentInstance.fieldNamesMask | currentInstance.nullFieldNamesMask) & FiltruGridData.FieldNamesMask.NumeFiltru) != 0)
	{
		FlaggedFieldValues[parserIndex] = currentInstance.NumeFiltru;
		++parserIndex;
	}
	// For Tip and IdUser the null flag wins: null is stored even when the field is also flagged as
	// set.
	if ((currentInstance.nullFieldNamesMask & FiltruGridData.FieldNamesMask.Tip) != 0)
	{
		FlaggedFieldValues[parserIndex] = null;
		++parserIndex;
	}
	else
	{
		if ((currentInstance.fieldNamesMask & FiltruGridData.FieldNamesMask.Tip) != 0)
		{
			FlaggedFieldValues[parserIndex] = currentInstance.Tip;
			++parserIndex;
		}
	}
	if (((currentInstance.fieldNamesMask | currentInstance.nullFieldNamesMask) & FiltruGridData.FieldNamesMask.Filtru) != 0)
	{
		FlaggedFieldValues[parserIndex] = currentInstance.Filtru;
		++parserIndex;
	}
	if ((currentInstance.nullFieldNamesMask & FiltruGridData.FieldNamesMask.IdUser) != 0)
	{
		FlaggedFieldValues[parserIndex] = null;
		++parserIndex;
	}
	else
	{
		if ((currentInstance.fieldNamesMask & FiltruGridData.FieldNamesMask.IdUser) != 0)
		{
			FlaggedFieldValues[parserIndex] = currentInstance.IdUser;
			++parserIndex;
		}
	}
	


}

}
}
