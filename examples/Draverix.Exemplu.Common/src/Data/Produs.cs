using System;
using System.Collections.Generic;
using NullableTypes;
using Draverix.Common.Data;
using Draverix.Exemplu.Common.Data.Metadata;

namespace Draverix.Exemplu.Common.Data
{
	/// <summary>
	/// A product of the example project: one row of the Produs table. Each property setter flags
	/// its field in the mask, and only flagged fields are written on save.
	/// </summary>
	[Serializable]
	public class Produs : Entity
	{
		/// <summary>
		/// One bit per field; the names are the ProdusMetadata member names. Bit 0 is the IdPK bit
		/// that Entity reserves.
		/// </summary>
		[Flags]
		private enum FieldNamesMask : ulong
		{
			IdPK = 1,
			Nume = 2,
			Pret = 4,
			DataIntrare = 8,
			IdCategorie = 16
		}

		private ulong flaggedFieldsMask;
		private NullableInt32 idPK;
		private NullableInt32 version;
		private NullableString nume;
		private NullableDecimal pret;
		private NullableDateTime dataIntrare;
		private NullableInt32 idCategorie;

		public Produs()
		{
		}

		/// <summary>
		/// A produs read from the database: the row is read by member name, and only the IdPK bit
		/// is flagged, as after Refresh.
		/// </summary>
		public Produs(IDataRow row)
		{
			this.idPK = new NullableInt32(Convert.ToInt32(row[ProdusMetadata.IdPK]));
			this.version = new NullableInt32(Convert.ToInt32(row[ProdusMetadata.Version]));
			this.nume = new NullableString(Convert.ToString(row[ProdusMetadata.Nume]));
			this.pret = Convert.IsDBNull(row[ProdusMetadata.Pret]) ? NullableDecimal.Null : new NullableDecimal(Convert.ToDecimal(row[ProdusMetadata.Pret]));
			this.dataIntrare = Convert.IsDBNull(row[ProdusMetadata.DataIntrare]) ? NullableDateTime.Null : new NullableDateTime(Convert.ToDateTime(row[ProdusMetadata.DataIntrare]));
			this.idCategorie = Convert.IsDBNull(row[ProdusMetadata.IdCategorie]) ? NullableInt32.Null : new NullableInt32(Convert.ToInt32(row[ProdusMetadata.IdCategorie]));
			this.flaggedFieldsMask = (ulong)FieldNamesMask.IdPK;
		}

		public override NullableInt32 IdPK
		{
			get { return this.idPK; }
			set
			{
				this.idPK = value;
				this.flaggedFieldsMask |= (ulong)FieldNamesMask.IdPK;
			}
		}

		/// <summary>
		/// The row version (column nVersion); GenericDal writes it itself, so it has no flag.
		/// </summary>
		public override NullableInt32 Version
		{
			get { return this.version; }
			set { this.version = value; }
		}

		public override bool HasVersion
		{
			get { return true; }
		}

		public NullableString Nume
		{
			get { return this.nume; }
			set
			{
				this.nume = value;
				this.flaggedFieldsMask |= (ulong)FieldNamesMask.Nume;
			}
		}

		public NullableDecimal Pret
		{
			get { return this.pret; }
			set
			{
				this.pret = value;
				this.flaggedFieldsMask |= (ulong)FieldNamesMask.Pret;
			}
		}

		public NullableDateTime DataIntrare
		{
			get { return this.dataIntrare; }
			set
			{
				this.dataIntrare = value;
				this.flaggedFieldsMask |= (ulong)FieldNamesMask.DataIntrare;
			}
		}

		/// <summary>
		/// The product's category (table CategorieProdus), or null.
		/// </summary>
		public NullableInt32 IdCategorie
		{
			get { return this.idCategorie; }
			set
			{
				this.idCategorie = value;
				this.flaggedFieldsMask |= (ulong)FieldNamesMask.IdCategorie;
			}
		}

		public override string[] GetFlaggedFieldNames()
		{
			List<string> names = new List<string>();
			foreach (FieldNamesMask field in Enum.GetValues(typeof(FieldNamesMask)))
			{
				if ((this.flaggedFieldsMask & (ulong)field) != 0)
				{
					names.Add(field.ToString());
				}
			}
			return names.ToArray();
		}

		protected override ulong FlaggedFieldsMask
		{
			get { return this.flaggedFieldsMask; }
			set { this.flaggedFieldsMask = value; }
		}

		protected override ulong AllFieldMask
		{
			get
			{
				return (ulong)(FieldNamesMask.IdPK | FieldNamesMask.Nume | FieldNamesMask.Pret
					| FieldNamesMask.DataIntrare | FieldNamesMask.IdCategorie);
			}
		}
	}
}
