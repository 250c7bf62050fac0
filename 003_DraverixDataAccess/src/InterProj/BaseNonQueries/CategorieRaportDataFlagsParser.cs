namespace Draverix.DataAccess.InterProj.BaseNonQueries
{
	using Draverix.InterProj.Common.Data.Tables;
	using Draverix.InterProj.Common.Data.Tables.Metadata;
	using System;
    using System.Diagnostics;
    using Draverix.DataAccess.SQLStatements.NonQuery;
    using Draverix.DataAccess.SQLStatements.Queries;

	/// <summary>
	/// This class parses the CategorieRaportData object and fetches the flaggedfield names and the flaggedfieldvalues in two string arrays
	/// based on the the values in the bitmask
	/// </summary>
	public class CategorieRaportDataFlagsParser
	{
		/// <summary>
		/// Stores the names of the table columns that will correspond to the flagged fields in the CategorieRaportData object
		/// </summary>
		public readonly string[] FlaggedFieldNames;

		/// <summary>
		/// Stores the values of the CategorieRaportData object fields that are flagged in the bitmask
		/// </summary>
		public readonly object[] FlaggedFieldValues;

		private CategorieRaportData currentInstance = null;

		private CategorieRaportDataFlagsParser()
		{
			//no instance creation , not even the inner class level
		}

		/// <summary>
		/// counstructor that creates a new instance of this class 
		/// </summary>
		/// <param name ="categorieraportData">CategorieRaportData object to be parsed</param>
		public CategorieRaportDataFlagsParser(CategorieRaportData categorieraportData)
		{
			Debug.Assert(categorieraportData != null);

			CategorieRaportMetadata meta = new CategorieRaportMetadata();
			this.currentInstance = categorieraportData;
			//store the names of the flagged fields names in the FlaggedFieldNames string array 
			//Match it with the column names from the Metadata object

			FlaggedFieldNames = (this.currentInstance.fieldNamesMask | this.currentInstance.nullFieldNamesMask).ToString("F").Split(',');
					
			int len = FlaggedFieldNames.Length;
			FlaggedFieldValues = new object[len];
			for (int i = 0; i < len; i++) 
			{
				// Entries after the first keep a leading space from the ", " separator, so they
				// are trimmed before the metadata lookup; the name is then replaced by the member
				// name.
				FlaggedFieldNames[i] = meta[FlaggedFieldNames[i].Trim()].MemberName;		
			}

			//store the values of the flagged fields names in the FlaggedFieldValues object array 
			// set the flagged field values in a String array in sync with the order of the flagged field names
			
			int idx = 0;

			// Values must be filled in the same order as the names above. Only fieldNamesMask is
			// tested here, so a field set only in nullFieldNamesMask leaves its slot null.
			if((CategorieRaportData.FieldNamesMask.IdPK & currentInstance.fieldNamesMask) != 0) 
			{
				FlaggedFieldValues[idx++] = currentInstance.IdPK;
			}
			
			if((CategorieRaportData.FieldNamesMask.NumeCategorie & currentInstance.fieldNamesMask) != 0) 
			{
				FlaggedFieldValues[idx++] = currentInstance.NumeCategorie;
			}
					}
	}
}
