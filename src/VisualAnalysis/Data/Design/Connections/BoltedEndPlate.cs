/*
 * Applies the bolted end plate rules on top of the shared framing connection checks, through
 * overrides that the base class calls. The beam must be an I-shape with no releases at the
 * connected end. The supporting member must be an I-shape in strong-axis orientation, with a
 * flange at least as wide as the beam's. A single shared instance is exposed through Instance.
 * Support finds the common support for a group of connections, and HaveSameSupportSections turns a
 * missing one into a user-facing message.
 */
namespace IXRARIX.VisualAnalysis.Data.Design.Connections
{
    using Core.Engineering;
    using Core.Utility;
    using IXRARIX.Data.Shapes;
    using Data.Structure;
    using System.Collections.Generic;
    using System.Linq;

    internal class BoltedEndPlate : FramingCxn
    {
        private static readonly BoltedEndPlate mInstance =
            new BoltedEndPlate();

        public static BoltedEndPlate Instance
        {
            get { return mInstance; }
        }

        private BoltedEndPlate() { }

        public Member Support(
            IReadOnlyList<Connection> cxns,
            IReadonlyModel model)
        {
            // Candidates from all connections are pooled, so a column that serves several
            // connections can appear more than once. If their base shapes are not all equal under
            // EqualSections, the group has no common support and null is returned. With no
            // candidates at all, FirstOrDefault also gives null.
            return
                cxns
                .SelectMany(c => model.Members.Where(m => IsValidSupport(c, m, model)))
                .Execute()
                .Map(
                    supports =>
                        supports
                        .Select(m => m.Section.BaseShape)
                        .Varies(EqualSections.Instance)
                            ? null
                            : supports.FirstOrDefault());
        }

        public string HaveSameSupportSections(
            IReadOnlyList<Connection> cxns,
            IReadonlyModel model)
        {
            if (Support(cxns, model) != null)
                return null;

            return
                "No valid support members were found for the "
                + Name + " connections. All connections "
                + "within a group must have the same column "
                + "support shape (I-shape), have strong "
                + "beam/column orientation, and have a "
                + "column flange width greater than or equal "
                + "to the beam flange width.";
        }

        public override string Name
        {
            get { return "Bolted End Plate"; }
        }

        protected override string ValidSectionType(ISection section)
        {
            return section is I_IShape
                ? null
                : "Invalid section for " + Name + " design.";
        }

        /// <summary>
        /// Every degree of freedom produced by Enumerate(GlobalDOF.DY, GlobalDOF.RZ) must be
        /// unreleased at the connected end. MemberEnd is reduced by one before it is passed to
        /// IsReleased.
        /// </summary>
        protected override bool ValidReleases(Connection connection)
        {
            return
                MoreLinq
                .Enumerate(GlobalDOF.DY, GlobalDOF.RZ)
                .All(dof => !connection.Member.IsReleased(connection.MemberEnd - 1, dof));
        }

        protected override bool IsValidSupportSection(ISection section)
        {
            return section is I_IShape;
        }

        protected override bool IsValidSupportOrientation(Member support, Member beam)
        {
            return base.IsValidSupportOrientation(support, beam) &&
                HasStrongColumnAlignment(support, beam) &&
                ColumnFlangeCanFitBeam(support, beam);
        }

        /// <summary>
        /// Both shapes must be I-shapes, and equal widths pass. For example, a column width of 10
        /// against a beam width of 8 passes, while 8 against 10 fails.
        /// </summary>
        private bool ColumnFlangeCanFitBeam(Member support, Member beam)
        {
            var colIShape = support.Section.BaseShape as I_IShape;
            var beamIShape = beam.Section.BaseShape as I_IShape;
            return colIShape != null &&
                   beamIShape != null &&
                   colIShape.Width >= beamIShape.Width;
        }
    }
}
