namespace IXRARIX.VisualAnalysis.Data.Reporting
{
    // The kinds of data a VA report table can hold. A table names the kinds it shows among its
    // types, and VAReportManager.IsDirty asks TableContains for them to tell which tables a
    // change makes stale.
    public interface VAMesh { }
    public interface VAUnity { }
    public interface VAMemberChecks { }
    public interface VAModelChecks { }
    public interface VAResultChecks { }
    public interface VAModelResultChecks { }
    public interface VAAreaLoads { }
    public interface VAAreaLoad { }
    public interface AnalysisTable { }
    public interface ProfileStatisticsTable { }
    public interface ModifiableDesign { }
    public interface ModifiableDesignResult { }
    public interface DesignReport { }
    public interface PlateDesignReport { }
    public interface ExistingDesign { }
}
