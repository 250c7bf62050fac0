/*
 * Contract for browse managers that return grid data together with its query metadata, or the
 * metadata alone, with custom data passed by reference.
 */
using Draverix.Common.Data;

using Draverix.SystemFrameworks.Collections;

namespace Draverix.ERP.Common.BusinessFacade.General
{
	public interface IInternalBrowseManager
	{
		GenericDataTable GetData (BrowseGridData browseGridData, ref object customData, out QueryMetadata metadata);

		QueryMetadata GetMetadata (BrowseGridData browseGridData, object customData);

		object CustomData
		{
			set;
			get;
		}
	}
}
