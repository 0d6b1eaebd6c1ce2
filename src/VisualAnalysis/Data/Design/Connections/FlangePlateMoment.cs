/*
 * Defines the welded and bolted flange-plate moment connection types, which reuse the ShearTab
 * design rules but narrow the accepted beam sections, end releases, support sections and support
 * orientation. The private constructor means the two static instances are the only ones, shared by
 * every caller.
 */
using System.Linq;
using IXRARIX.Core.Utility;
using IXRARIX.Data.Shapes;
using IXRARIX.VisualAnalysis.Data.Structure;
using IXRARIX.Core.Engineering;

namespace IXRARIX.VisualAnalysis.Data.Design.Connections {

internal class FlangePlateMoment : ShearTab {
    
    private static readonly FlangePlateMoment wfpInstance;
    private static readonly FlangePlateMoment bfpInstance;
    
    private readonly string name;

    public static FlangePlateMoment WFPInstance => wfpInstance;
    public static FlangePlateMoment BFPInstance => bfpInstance;
    
    static FlangePlateMoment() {
        wfpInstance = new FlangePlateMoment(true);
        bfpInstance = new FlangePlateMoment(false);
    }

    private FlangePlateMoment(bool weldedFP) {
        this.name = weldedFP ? "Welded Flange Plate" : "Bolted Flange Plate";
    }
    
    public override string Name => this.name;
    
    /// <summary>
    /// Follows the null-means-valid convention, returning an error string only for sections that
    /// are not I-shaped.
    /// </summary>
    protected override string ValidSectionType(ISection section) {
        return section is I_IShape ? null : "Invalid section for " + this.Name + " design.";
    }

    /// <summary>
    /// MemberEnd is 1 or 2, so subtracting one gives release index 0 at the start and 1 at the end;
    /// both DY and RZ must be unreleased there.
    /// </summary>
    protected override bool ValidReleases(Connection connection) {
        return IXRARIX.Core.Utility.MoreLinq.Enumerate<GlobalDOF>(new GlobalDOF[] {
                GlobalDOF.DY,
                GlobalDOF.RZ
            }).All(dof => !connection.Member.IsReleased(connection.MemberEnd-1,dof));
    }

    protected override bool IsValidSupportSection(ISection section) {
        return section is I_IShape || section is IChannel ||  section is IRectangularTube;
    }

    protected override bool IsValidSupportOrientation(Member support, Member beam) {
        // Both the inherited orientation rule and the column-alignment test must pass.
        return base.IsValidSupportOrientation(support, beam) && FramingCxn.HasColumnAlignment(support, beam);
    }

}
}
