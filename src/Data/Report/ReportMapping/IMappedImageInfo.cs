namespace IXRARIX.Data.Report.ReportMapping
{
	/// <summary>
	/// Value interface containing the x and y position and the image info.
	/// </summary>
	public interface IMappedImageInfo
	{
		/// <summary>
		/// Gets the x position.
		/// </summary>
		/// <value>
		/// The x.
		/// </value>
		int X { get; }

		/// <summary>
		/// Gets the y position.
		/// </summary>
		/// <value>
		/// The y.
		/// </value>
		int Y { get; }

		/// <summary>
		/// Gets the image info.
		/// </summary>
		/// <value>
		/// The image info.
		/// </value>
		IImageInfo ImageInfo { get; }
	}
}
