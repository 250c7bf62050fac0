/*
 * Output formats for a report; rotPdf is the zero value and the default chosen by
 * ReportRuntimeSettings.
 */
namespace Draverix.Common.Report
{
	public enum ReportOutputType
	{
	   rotPdf, rotText , rotXls,rotXlsRawData,rotAnalizaXls,rotChart
	}

}
