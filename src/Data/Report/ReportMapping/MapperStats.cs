namespace IXRARIX.Data.Report.ReportMapping
{
	/// <summary>
	/// The statistics that a mapper gathers while it tries candidate sprites.
	/// </summary>
	public class MapperStats : IMapperStats
	{
		public int CandidateSpriteFails { get; set; }
		public int CandidateSpritesGenerated { get; set; }
		public int CanvasRectangleAddAttempts { get; set; }
		public int CanvasNbrCellsGenerated { get; set; }
	}
}
