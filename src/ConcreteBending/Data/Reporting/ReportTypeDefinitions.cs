namespace IXRARIX.ConcreteBending.Data.Reporting
{
  using System;

  using IXRARIX.Data.Report;

  /// <summary>
  /// Registry of the types the report system can create and persist; a table type that is missing
  /// here cannot be chosen by name.
  /// </summary>
  public class ReportTypeDefinitions
  {
    /// <summary>
    /// Filter option types, with ReportTable first as the common base.
    /// </summary>
    internal static readonly Type[] FilterTypes = new Type[]
    {
      typeof(ReportTable),
      typeof(LoadCaseFilterOption),
      typeof(PointSupportFilterOption),
      typeof(ClippingSurfaceFilterOption),
      typeof(ComponentFilterOption),
      typeof(ComponentGroupFilterOption),
      typeof(SteelMaterialFilterOption)
    };

    /// <summary>
    /// Every selectable table type. Adding a new table class means adding it here;
    /// PointSupportFilterTable appears twice, so consumers see it repeated unless they remove
    /// duplicates.
    /// </summary>
    public static Type[] TableTypes = new Type[]
    {
      typeof(AreaQuantityFilterTable),
      typeof(AreaQuantityFilterAndTotalsTable),
      typeof(AreaQuantityTable),
      typeof(AreaQuantityTotalsTable),
      typeof(ClippingSurfaceFilterTable),
      typeof(ComponentFilterTable),
      typeof(ComponentGroupFilterTable),
      typeof(DisplacementFilterTable),
      typeof(ForceResultFilterTable),
      typeof(FreeBodyDiagramFilterTable),
      typeof(LoadCaseFilterTable),
      typeof(MaterialStressStrainPointTable),
      typeof(PlatePropertiesTable),
      typeof(PointSupportFilterTable),
      typeof(PointSupportTable),
      typeof(PointSupportFilterTable),
      typeof(PostTensionPropertyCheckTable),
      typeof(PostTensionPropertyTable),
      typeof(ReactionFilterTable),
      typeof(RebarAreaFilterTable),
      typeof(RebarAreaFilterAndTotalsTable),
      typeof(RebarAreaTable),
      typeof(RebarAreaTotalsTable),
      typeof(RebarLengthWeightFilterTable),
      typeof(RebarLengthWeightFilterAndTotalsTable),
      typeof(RebarLengthWeightTable),
      typeof(RebarLengthWeightTotalsTable),
      typeof(SteelMaterialFilterTable),
      typeof(StressResultByPositionFilterTable),
      typeof(StressResultFilterTable),
      typeof(StateAndLocationFilterTable),
      typeof(TendonAreaFilterTable),
      typeof(TendonAreaFilterAndTotalsTable),
      typeof(TendonAreaTable),
      typeof(TendonAreaTotalsTable),
      typeof(TensionResultFilterTable),
      typeof(TendonLengthFilterTable),
      typeof(TendonLengthFilterAndTotalsTable),
      typeof(TendonLengthTable),
      typeof(TendonLengthTotalsTable),
      typeof(TransferResultFilterTable),
      typeof(TableOfContentsTable),
      typeof(ClipboardGraphics)
    };
  }
}
