using System;

namespace Draverix.InterProj.Common.Data.Tables
{
	/// <summary>
	/// One row of the CategorieRaport table (a report category), as the DAL writes it. Each property
	/// setter flags its field in fieldNamesMask, and only flagged fields are written; a field flagged
	/// in nullFieldNamesMask is written as null.
	/// </summary>
	[Serializable]
	public class CategorieRaportData
	{
		/// <summary>
		/// One bit per field, in column order. The names are the CategorieRaportMetadata member names.
		/// </summary>
		[Flags]
		public enum FieldNamesMask
		{
			IdPK = 1,
			NumeCategorie = 2
		}

		public FieldNamesMask fieldNamesMask;
		public FieldNamesMask nullFieldNamesMask;

		private int idPK;
		private string numeCategorie;

		public int IdPK
		{
			get { return this.idPK; }
			set
			{
				this.idPK = value;
				this.fieldNamesMask |= FieldNamesMask.IdPK;
			}
		}

		public string NumeCategorie
		{
			get { return this.numeCategorie; }
			set
			{
				this.numeCategorie = value;
				this.fieldNamesMask |= FieldNamesMask.NumeCategorie;
			}
		}
	}
}
