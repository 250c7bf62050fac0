using Draverix.Common.Data;
using Draverix.SystemFrameworks.Collections;

namespace Draverix.ERP.Common.BusinessFacade.General
{
	/// <summary>
	/// Acest interfata trebuie implementata de catre orice Entity Manager care
	/// intoarce filtre pentru campurile Lookup (dupa id).
	/// </summary>
	public interface ILookupFilterProvider
	{
		/// <summary>
		/// Returns object, so callers must know the filter shape that implementations produce.
		/// </summary>
		object GetLookupFilter(QueryMemberDefinition lookupMember);
	}

	
}
