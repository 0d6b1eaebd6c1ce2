namespace IXRARIX.Data.Report.ReportMapping
{
	/// <summary>
	/// .NET independent interface, defining the dimensions that determine the map area an
	/// image requires.
	/// </summary>
	public interface IImageInfo
	{
		/// <summary>
		/// Gets the width of the image, in x units.
		/// </summary>
		/// <value>
		/// The width of the image, in x units.
		/// </value>
		int Width { get; }

		/// <summary>
		/// Gets the height of the image, in y units.
		/// </summary>
		/// <value>
		/// The height of the image, in y units.
		/// </value>
		int Height { get; }
	}
}
