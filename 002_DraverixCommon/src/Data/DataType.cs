/*
 * Gives each column data type a fixed code from 0 to 25; the names after ProviderDataType are
 * aliases reusing those codes, so Int32, Integer and Number are all 3 and NVarChar is 11.
 */
using System;

namespace Draverix.Common.Data
{
	public enum DataType
	{
		Boolean = 0,
		TinyInt = 1,
		SmallInt = 2,
		Int = 3,
		BigInt = 4,
		Single = 5,
		Double = 6,
		Decimal = 7,
		String = 8,
		VarString = 9,
		WString = 10,
		VarWString = 11,
		Date = 12,
		DateTime = 13,
		Blob = 14,
		Clob = 15,
		Nclob = 16,
		Guid = 17,
		None = 18,
		Text = 19,
		Char = 20,
		RichText = 21,
		Memo = 22,
		Xml = 23,
		Enum = 24,
		ProviderDataType = 25,
		Byte = TinyInt,
		Int16 = SmallInt,
		Int32 = Int,
		Integer = Int,
		Number = Int,
		Int64 = BigInt,
		Image = Blob,
		CharacterLargeObject = Clob,
		NText = Nclob,
		StringFixedLength = String,
		AnsiString = VarString,
		VarChar = VarString,
		NChar = WString,
		NVarChar = VarWString
	}
}
