using System.Data;
using System.Collections;

using Draverix.Common.Data;

namespace Draverix.ERP.Common.BusinessFacade.General
{
	/// <summary>
	/// Acest interfata trebuie implementata de catre orice Data Manager
	/// care se foloseste in atasarea unui control server GridCtrl.
	/// </summary>
	public interface IBrowseManager
	{
		QueryMetadata Metadata
		{
			get;
			set;
		}

		string PKColumn
		{
			get;
			set;
		}

		DataTable GetData();			
				
		/// <summary>
		/// Rows arrive untyped in an ArrayList. The second overload also forwards customData.
		/// </summary>
		void DeleteRows(ArrayList rowsToDelete);

		void DeleteRows(ArrayList rowsToDelete, object customData);
	}

	/// <summary>
	/// Holds a grid's paging, ordering and foreign-key state. OrderType is a free string, not a
	/// SqlOrderByType.
	/// </summary>
	public interface IGridData
	{
		object FKValue
		{
			get;
			set;
		}

		int CurrentPage
		{
			get;
			set;
		}

		int RecordCount
		{
			get;
			set;
		}

		int PageSize
		{
			get;
			set;
		}

		string OrderColumn
		{
			get;
			set;
		}

		string OrderType
		{
			get;
			set;
		}

		Filter Filter
		{
			get;
			set;
		}	
	}
}
