/*
 * Six groups used to classify report tables, such as model or results.
 */
namespace IXRARIX.Data.Report
{
	public enum TableGroup { Model, Loads, Project, Results, Design, Graphic };
}
