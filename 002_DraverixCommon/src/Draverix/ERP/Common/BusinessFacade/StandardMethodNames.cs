/*
 * Names the standard business-facade operations as string constants and gathers all nine into
 * AllMethods when the class is first used.
 */
using System;
using System.Collections.Specialized;

namespace Draverix.ERP.Common.BusinessFacade
{
	public class StandardMethodNames
	{
		#region String Constants

		public const string ADD				= "Add";
		public const string MODIFY			= "Modify";
		public const string DELETE_ROWS		= "DeleteRows";
		public const string VALIDATE		= "Validate";
		public const string INVALIDATE		= "Invalidate";
		public const string CANCEL			= "Anuleaza";
		public const string PRINT			= "Print";
		public const string CLOSE_DOCUMENTS = "InchideDocumente";
		public const string OPEN_DOCUMENTS 	= "DeschideDocumente";

		#endregion

		static StandardMethodNames()
		{
			AllMethods = new StringCollection();
			AllMethods.Add(ADD);
			AllMethods.Add(MODIFY);
			AllMethods.Add(DELETE_ROWS);
			AllMethods.Add(VALIDATE);
			AllMethods.Add(INVALIDATE);
			AllMethods.Add(CANCEL);
			AllMethods.Add(PRINT);
			// Open is added before Close, the reverse of the declaration order, so code walking
			// AllMethods sees them in this order.
			AllMethods.Add(OPEN_DOCUMENTS);
			AllMethods.Add(CLOSE_DOCUMENTS);
		}

		/// <summary>
		/// Field initializers run before the static constructor body, so this null assignment
		/// happens first and the filled collection stays in place.
		/// </summary>
		public static StringCollection AllMethods = null;

	}
}
