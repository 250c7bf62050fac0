using Draverix.SystemFrameworks.Collections;

namespace Draverix.ERP.Common.BusinessFacade
{
	public interface IValidableDocument
	{
		bool IsValid(int id);

		string GetState(int id);
	
		/// <summary>
		/// ids and versions are parallel lists: the version at each index belongs to the id at the
		/// same index.
		/// </summary>
		void Validate(IntArrayList ids, IntArrayList versions);

		void Validate(int id, int version);

		/// <summary>
		/// Marks the specified documents as invalid. If another document is existent,
		/// the result of this function is an exception.
		/// </summary>
		/// <param name = "ids">
		/// The voucher IDs.
		/// </param>
		/// <param name = "versions">
		/// The document versions.
		/// </param>
		void Invalidate(IntArrayList ids, IntArrayList versions);
	}
}
