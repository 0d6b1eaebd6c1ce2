/*
 * Holds the two fixed type lists that reporting reads. FilterTypes names nineteen model, load,
 * result and design types, headed by ReportTable. TableTypes names forty-nine selectable table
 * classes. Tables from the model, load, project, result and design table namespaces sit beside the
 * table of contents and clipboard graphics tables of this namespace, while GraphicTable itself is
 * not listed. Static initializers fill both arrays before the class is first used, and no code
 * here changes them afterwards.
 */
namespace IXRARIX.ConcreteBending.Data.Reporting
{
  using System;

  using IXRARIX.ConcreteBending.Data.Design.Beams;
  using IXRARIX.ConcreteBending.Data.Design.Plates;
  using IXRARIX.ConcreteBending.Data.Loads;
  using IXRARIX.ConcreteBending.Data.Reporting.DesignTables;
  using IXRARIX.ConcreteBending.Data.Reporting.LoadTables;
  using IXRARIX.ConcreteBending.Data.Reporting.ModelTables;
  using IXRARIX.ConcreteBending.Data.Reporting.ProjectTables;
  using IXRARIX.ConcreteBending.Data.Reporting.ResultTables;
  using IXRARIX.ConcreteBending.Data.Results;
  using IXRARIX.ConcreteBending.Data.Structure;
  using IXRARIX.Data.Report;

  /// <summary>
  /// The class has only static members and carries no instance state. FilterTypes is internal and
  /// readonly, so the array can't be replaced, though its elements can be set like those of any
  /// array. TableTypes is public and not readonly, so any code can assign a different array to it.
  /// A new table type is offered only once it has an entry in TableTypes.
  /// </summary>
  public class ReportTypeDefinitions
  {
    /// <summary>
    /// The types a report filters by, with ReportTable first as the common base.
    /// </summary>
    internal static readonly Type[] FilterTypes = new Type[]
    {
      typeof(ReportTable),
      typeof(Area),
      typeof(Vertex),
      typeof(Member),
      typeof(Beam),
      typeof(Column),
      typeof(PointSupport),
      typeof(LoadPoint),
      typeof(AreaLoad),
      typeof(MemberLoad),
      typeof(PointLoad),
      typeof(PlateResult),
      typeof(MemberResult),
      typeof(PointSupportResult),
      typeof(LineSupportResult),
      typeof(DesignPlate),
      typeof(DesignMember),
      typeof(Plate),
      typeof(LineSupport)
    };

    /// <summary>
    /// Every selectable table type. Adding a new table class means adding it here.
    /// </summary>
    public static Type[] TableTypes = new Type[]
    {
      typeof(ModelSummaryTable),
      typeof(AreaTable),
      typeof(VertexTable),
      typeof(BeamTable),
      typeof(LineSupportTable),
      typeof(PointSupportTable),
      typeof(LoadPointTable),
      typeof(ProjectSettingsTable),
      typeof(ServiceCaseTable),
      typeof(FactoredCombinationTable),
      typeof(ResultCaseTable),
      typeof(WarningsTable),
      typeof(MemberMeshingError),
      typeof(UniformAreaLoadTable),
      typeof(LinearAreaLoadTable),
      typeof(BeamLoadTable),
      typeof(PointLoadTable),
      typeof(AnalysisLogTable),
      typeof(StaticsCheckTable),
      typeof(PlateGlobalForcesTable),
      typeof(PlateLocalDisplacementsTable),
      typeof(BeamForcesTable),
      typeof(BeamDisplacementsTable),
      typeof(PointSupportResultTable),
      typeof(LineSupportResultTable),
      typeof(AreaFlexureDesignTable),
      typeof(ColumnLineFlexureDesignTable),
      typeof(DesignSettingsTable),
      typeof(DesignSummaryTable),
      typeof(TopXFlexureDesignTable),
      typeof(TopYFlexureDesignTable),
      typeof(BottomXFlexureDesignTable),
      typeof(BottomYFlexureDesignTable),
      typeof(SingleXFlexureDesignTable),
      typeof(SingleYFlexureDesignTable),
      typeof(ShearDesignTable),
      typeof(PunchingShearDesignTable),
      typeof(PlateDesignErrors),
      typeof(BeamDesignParametersTable),
      typeof(BeamDesignSummaryTable),
      typeof(BeamLimitStateSummaryTable),
      typeof(BeamFlexureStrengthTable),
      typeof(BeamShearStrengthTable),
      typeof(BeamTorsionStrengthTable),
      typeof(BeamMinSteelTable),
      typeof(BeamTransverseMinSteelAreaTable),
      typeof(BeamTransverseMinSteelSpacingTable),
      typeof(TableOfContentsTable),
      typeof(ClipboardGraphics)
    };
  }
}
