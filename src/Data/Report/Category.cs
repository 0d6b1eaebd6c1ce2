/*
 * Three report category values: project, customer and IXRARIX types.
 */
namespace IXRARIX.Data.Report
{
	public enum Category { ProjectType, CustomerType, IXRARIXType };
}
