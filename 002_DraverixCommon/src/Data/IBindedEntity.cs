using System;

namespace Draverix.Common.Data
{
	/// <summary>
	/// An entity backed by QueryMetadata. ICloneable is listed again here even though IEntity
	/// already extends it.
	/// </summary>
	public interface IBindedEntity : IEntity, ICloneable
	{
		QueryMetadata QueryMetadataEntity { get; }

		bool DisableBaseQueryFilter { get; set; }

		/// <summary>
		/// Reinitializes current format values of this entity
		/// </summary>
		void RefreshEntity();

		/// <summary>
		/// Gets the binded member from the entity
		/// It's the inverse function of GetValue from BindTarget
		/// </summary>
		/// <param name="name"></param>
		/// <returns></returns>
		BindTarget GetBindTarget(String name); 
	}
}
