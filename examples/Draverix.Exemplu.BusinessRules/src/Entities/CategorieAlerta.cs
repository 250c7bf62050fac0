using System;
using Draverix.BusinessRules.Entities;
using Draverix.Common.Data;
using Draverix.DataAccess.InterProj.BaseNonQueries;
using Draverix.DataAccess.SQLStatements.NonQuery;
using Draverix.Exemplu.Common.Data.Queries.Row;
using Draverix.Exemplu.DataAccess.Queries;
using Draverix.InterProj.Common.Data.Tables;

namespace Draverix.Exemplu.BusinessRules.Entities
{
	/// <summary>
	/// A category of alerts (table AlertaCategorie) as a BaseEntity: read through CategorieAlertaQuery,
	/// written through AlertaCategorieDAL. The name is trimmed before each save and must not be empty.
	/// </summary>
	public class CategorieAlerta : BaseEntity
	{
		public CategorieAlerta()
		{
		}

		public CategorieAlerta(int id) : base(id)
		{
		}

		public CategorieAlerta(QueryRow row) : base(row)
		{
		}

		public override Type RowType
		{
			get { return typeof(CategorieAlertaQueryRow); }
		}

		public override Type DALType
		{
			get { return typeof(AlertaCategorieDAL); }
		}

		public override Type QueryType
		{
			get { return typeof(CategorieAlertaQuery); }
		}

		/// <summary>
		/// The row of the category, loaded from the database on first use.
		/// </summary>
		public CategorieAlertaQueryRow Data
		{
			get { return (CategorieAlertaQueryRow)this.RawQueryRow; }
		}

		protected override void OnBeforeSave()
		{
			if (!this.Data.Nume.IsNull)
			{
				this.Data.Nume = this.Data.Nume.ToString().Trim();
			}
		}

		protected override void Validate()
		{
			if (this.Data.Nume.IsNull || this.Data.Nume.ToString().Length == 0)
			{
				throw new ApplicationException("Numele categoriei este obligatoriu.");
			}
		}

		protected override void CreateDALInternals(ref BaseDAL dal, ref BaseData row)
		{
			dal = new AlertaCategorieDAL();
		}

		protected override void SaveInDAL(BaseDAL dal, BaseData row)
		{
			AlertaCategorieData data = new AlertaCategorieData();
			data.Nume = this.Data.Nume.ToString();
			if (this.Existent)
			{
				data.DBOperationType = DBOperationType.Update;
				data.IdPK = this.EntityId;
				((AlertaCategorieDAL)dal).Update(data);
			}
			else
			{
				data.DBOperationType = DBOperationType.Insert;
				((AlertaCategorieDAL)dal).Insert(data);
				this.EntityId = data.IdPK;
			}
		}
	}
}
