using System.Collections;

namespace Draverix.Common.Report
{
	/// <summary>
	/// These are the runtime settings of a report in the present context,
	/// In the report you can refer to a particular IReport object.
	/// </summary>
	public interface IReport
	{
		Hashtable ReportParams
		{
			get;
			set;
		}
		/// <summary>
		/// Returns a bool rather than throwing, so callers must check it.
		/// </summary>
		bool SetMyDetail(int idMisReport);

		void GoToReport(string reportName);
		void GoToReport(string reportName,bool autogenerate);
		void AddParameter(string name, object value);
	}
}
