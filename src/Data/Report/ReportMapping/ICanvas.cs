using System.Linq;

namespace IXRARIX.Data.Report.ReportMapping
{
	/// <summary>
	/// The Canvas interface for an arbitrary font size multimap algorithm.
	/// </summary>
	/// <see cref="IImageInfo"/>
	/// <seealso cref="IMappedImageInfo"/>
	/// <seealso cref="ISprite"/>
	/// <seealso cref="IMapper{S}"/>
	public interface ICanvas
	{
		/// <summary>
		/// The value of an unlimited, but not infinite, size (x-or-y).
		/// This is distinct from the width and height of the canvas.
		/// </summary>
		int UnlimitedSize { get; }

		/// <summary>
		/// Set the canvas to contain width units in x and height units in y.
		/// </summary>
		/// <remarks>
		/// This method may be invoked any number of times.
		/// </remarks>
		/// <param name="canvasWidth">The canvasWidth value.</param>
		/// <param name="canvasHeight">The canvasHeight value.</param>
		void SetCanvasDimensions(int canvasWidth, int canvasHeight);

		/// <summary>
		/// Add a rectangle of rectangleWidth in x and rectangleHeight in y,
		/// and determine if possible the X, Y map coordinates for the
		/// bottom left corner of the rectangle.
		/// </summary>
		/// <param name="rectangleWidth">The width to assign the rectangle.</param>
		/// <param name="rectangleHeight">The height to assign the rectangle.</param>
		/// <param name="rectangleXOffset">If the rectangle was added to the Canvas,
		/// the X-map value at which the left-bottom corner is found.
		/// This value is undefined if the invoke returns false.</param>
		/// <param name="rectangleYOffset">If the rectangle was added to the Canvas,
		/// the Y-map value at which the left-bottom corner is found.
		/// This value is undefined if the invoke returns false.</param>
		/// <param name="lowestFreeHeightDeficit">If the rectangle was not added,
		/// how much would have to be added to rectangleHeight to have the rectangle fit?</param>
		bool AddRectangle(int rectangleWidth, int rectangleHeight, out int rectangleXOffset, out int rectangleYOffset, out int lowestFreeHeightDeficit);


		/// <summary>
		/// Retrieves the canvas cumulative statistics.
		/// </summary>
		/// <param name="canvasStats">The current canvas statistics.</param>
		void GetStatistics(ICanvasStats canvasStats);
	}

	/// <summary>
	/// Custom setter-getter for working with Canvas sprite generation statistics.
	/// </summary>
	public interface ICanvasStats
	{
		/// <summary>
		/// Gets or sets the rectangle add attempts.
		/// </summary>
		/// <value>
		/// The rectangle add attempts.
		/// </value>
		int RectangleAddAttempts { get; set; }

		/// <summary>
		/// Gets or sets the nbr cells generated.
		/// </summary>
		/// <value>
		/// The nbr cells generated.
		/// </value>
		int NbrCellsGenerated { get; set; }

		/// <summary>
		/// Gets or sets the lowest free height deficit.
		/// </summary>
		/// <value>
		/// The lowest free height deficit.
		/// </value>
		int LowestFreeHeightDeficit { get; set; }
	}
}
