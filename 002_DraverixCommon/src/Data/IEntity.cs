using System;
using System.Runtime.Remoting.Messaging;
using System.Xml.Serialization;
using System.ComponentModel;

namespace Draverix.Common.Data
{
	/// <summary>
	/// This base interface should be implemented by all entities.
	/// </summary>
    public interface IEntity : ICloneable
	{
		/// <summary>
		/// There is no setter. Each implementation decides whether the entity exists.
		/// </summary>
		bool Existent
		{
			get;
		}


		/// <summary>
		/// Constants.MissingId (-1) is the shared value for an id meaning "not selected" or "not
		/// existing".
		/// </summary>
		int EntityId {get; set;}
		 
		/// <summary>
		/// saves the entity
		/// </summary>
		/// <returns></returns>
		[Description ("Save the entity")]
		DbEntityInfo Save();

		/// <summary>
		/// deletes the entity
		/// </summary>
		[Description ("Delete the entity")]
		void Delete();
	
		/// <summary>
		/// returns the dataset which will be used to fill a grid
		/// </summary>
		/// <returns></returns>
		[Description ("Get the entities of this type from the database as a list")]
		GenericDataTable GetData(BrowseGridData gridData, ref object customData);

		/// <summary>
		/// Gets the data of the entity.
		/// This might be the entity itself.
		/// </summary>
		/// <returns></returns>
		[Description ("Gets the data of the entity. This might be the entity itself.")]
		object GetData();
	}
}
