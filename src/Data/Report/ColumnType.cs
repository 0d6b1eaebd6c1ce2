namespace IXRARIX.Data.Report
{
	/// <summary>
	/// The type of data in a table column
	/// </summary>
	public enum ColumnType { Physical, Integer, Text };
}
