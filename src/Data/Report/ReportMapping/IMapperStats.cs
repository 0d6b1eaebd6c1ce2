namespace IXRARIX.Data.Report.ReportMapping
{
	/// <summary>
	/// Custom setter-getter for working with mapper algorithm generation statistics.
	/// </summary>
	public interface IMapperStats
	{
		/// <summary>
		/// Gets or sets the candidate sprite fails.
		/// </summary>
		/// <value>
		/// The candidate sprite fails.
		/// </value>
		int CandidateSpriteFails { get; set; }

		/// <summary>
		/// Gets or sets the candidate sprites generated.
		/// </summary>
		/// <value>
		/// The candidate sprites generated.
		/// </value>
		int CandidateSpritesGenerated { get; set; }

		/// <summary>
		/// Gets or sets the canvas rectangle add attempts.
		/// </summary>
		/// <value>
		/// The canvas rectangle add attempts.
		/// </value>
		int CanvasRectangleAddAttempts { get; set; }

		/// <summary>
		/// Gets or sets the canvas nbr cells generated.
		/// </summary>
		/// <value>
		/// The canvas nbr cells generated.
		/// </value>
		int CanvasNbrCellsGenerated { get; set; }
	}
}
