using System;
using System.Reflection;
using Draverix.BusinessRules.Entities;
using Draverix.Common.Data;
using Draverix.DataAccess.SQLStatements.Queries;
using Draverix.SystemFrameworks.ErrorManagement;
using Draverix.SystemFrameworks.Reflection;
using Draverix.DataAccess;

namespace Draverix.BusinessRules.Helpers
{
	/// <summary>
	/// This class contains the helper methods for reflection based on the
    /// reflection helper of system frameworks. New methods that can be
    /// used on the Business Layer can be added in this class.
	/// For more info on class methods please read the API documentation.
	/// </summary>
	public class ReflectionBusinessHelper
	{
		#region GetNextIdPK

		/// <summary>
		/// Gets the next available row id. This throws a warning because ti **requires** the Name of the Entity
		/// it could be the table name but some constant which will not match the real table name may be provided.
		/// Be carefull about this, use the right name. If you don't the function will crash.
		/// </summary>
		/// <param name="baseEnt">The BaseEntity object on which the row to be saved/created belongs to.
        /// This object must have a DALType inherited from BaseDAL.
        /// This type must have a field inherited from TableMetadata.</param>
		/// <returns>Returns the next available ID for this particular Entity type and table.</returns>
		public static int GetNextIdPK(BaseEntity baseEnt)
		{
			Type daType = baseEnt.DALType;
			// The DALs keep their metadata in private fields of their base DAL class, so the
			// fields of the DAL type and of each of its base types are searched.
			for (Type t = daType; t != null; t = t.BaseType)
			foreach (FieldInfo fi in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
			{
				// The first field whose type derives from TableMetadata supplies the table
				// name; the order of the fields is whatever reflection returns.
				if (fi.FieldType.IsSubclassOf(typeof(TableMetadata)))
				{
					// A fresh DAL instance is created only to read that field's value.
					TableMetadata tm = (TableMetadata)fi.GetValue(ObjectFactory.CreateObject(daType));
					// Each call moves the sequence forward, so an id obtained and never used is
					// skipped.
					return DataAccess.SequenceManager.Next(tm.TableName);
				}
			}
			throw new ApplicationException("Nu s-a putut gasi IDPK urmator din diverse motive");
		}
		#endregion GetNextIdPK

		#region GetQueryMetadata

		/// <summary>
		/// Gets the QueryMetadata from a BaseQuery where CASTable has QueryType. Usefull for getting
		/// the corresponding query metadata from a BaseEntity using the QueryType property of the entity. 
		/// </summary>
		/// <param name="baseEnt">The entity for whicht to return the QueryMetadata object.</param>
		/// <returns>The QueryMetadata object for the queryType bound to the entity.</returns>
		public static QueryMetadata GetQueryMetadata(BaseEntity baseEnt)
		{
			Type queryType = baseEnt.QueryType;
			// A QueryType equal to BaseQuery itself also fails, because IsSubclassOf excludes the
			// type itself.
			if (!queryType.IsSubclassOf(typeof(BaseQuery)))
				throw new ApplicationException(queryType.FullName + " nu este subclasa a BaseQuery");

			return ((BaseQuery)(ObjectFactory.CreateObject(queryType))).QueryMetadataProperty;
		}

		#endregion GetQueryMetadata 
	}
}
