using System.ComponentModel;

namespace Draverix.Common.Data
{
	/// <summary>
	/// Applies CRUD operations on the entity passed as the parameter..
	/// </summary>
	/// <remarks>
	/// It's about CRUD. Use entity.GetData to recover a list of entities.
	/// </remarks>
	public interface IEntityManager
	{
		/// <summary>
		/// A single entry point for both insert and update. The implementation chooses which one
		/// applies.
		/// </summary>
		[Description ("Save (update/insert) this entity into the database.")]
		DbEntityInfo Save (Entity entity);

		[Description ("Delete the entity with the specified primary key value.")]
		void Delete (int entityId);

		/// <summary>
		/// Only the batch overload can forward customData.
		/// </summary>
		[Description ("Delete the entities with the specified primary key values.")]
		void Delete (int[] entityIds, object customData);

		[Description("Get the entity with the specified primary key value.")]
		Entity GetEntityByPK(int entityId);

		/// <summary>
		/// When throwDALRecordNotFound is false, the outcome for a missing row is left to the
		/// implementation.
		/// </summary>
		[Description("Get the entity with the specified filter.")]
		Entity GetEntityByColumnValue(string memberName, object columnValue, bool throwDALRecordNotFound);

		[Description("Get the entity with the specified filter.")]
		Entity GetEntityByColumnValues(bool throwDALRecordNotFound, params object[] parameters);

		/// <summary>
		/// customData is passed by ref, so the manager can replace it for the caller.
		/// </summary>
		[Description ("Get the entity rows from the database.")]
		GenericDataTable GetData(BrowseGridData gridData, ref object customData);
 
		[Description ("Get all the entity rows from the database.")]
		GenericDataTable GetAllRows();
	}
}
