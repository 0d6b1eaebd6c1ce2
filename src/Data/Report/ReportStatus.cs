/*
 * Five values describing a report's save state or style origin.
 */
namespace IXRARIX.Data.Report
{
	public enum ReportStatus { Unsaved, ProjectReport, CustomerStyle, IXRARIXStyle, SystemReport };
}
