/*
 * Checks whether a connection can be designed as a base plate and returns the first failing reason
 * as a message, or null when every check passes. IsValid chains three checks with null-coalescing,
 * so the later checks, which scan the model's members and springs, run only when the earlier ones
 * pass. The checks are: steel material with a supported section shape, no other member at the
 * connection node, and translational restraint along the member's local x axis, either as a
 * support or as a parallel spring.
 */
namespace IXRARIX.VisualAnalysis.Data.Design.Connections
{
    using Core.Engineering;
    using Core.Interfaces;
    using Core.Utility;
    using IXRARIX.Data.Shapes;
    using Data.Structure;
    using System.Linq;

    internal class BasePlate
    {
        public static string IsValid(Connection connection, IReadonlyModel model)
        {
            return IsValidBasePlateMember(connection.Member) ??
                   IsTheOnlyMember(connection, model) ??
                   SupportedInColumnDirection(connection, model);
        }

        private static string IsValidBasePlateMember(Member member)
        {
           return !(member.Material is IXRARIX.Data.Materials.Steel) ? "Invalid material for base plate design" : IsValidBasePlateSection(member.Section.BaseShape);
        }

        private static string IsValidBasePlateSection(ISection section)
        {
            return (section is I_IShape || section is IRectangularTube || section is IPipe || section is ICircle || section is IRectangle) ? null : "Invalid section for base plate design.";
        }

        /// <summary>
        /// Every member except this one is scanned. If the model holds only this member, All over
        /// an empty sequence is true and the check passes.
        /// </summary>
        private static string IsTheOnlyMember(Connection connection, IReadonlyModel model)
        {
            bool isTheOnlyMember =
                model.Members
                     .Where(m => (m != connection.Member))
                     .All(m => m.Node1 != connection.Node && m.Node2 != connection.Node);

            return !isTheOnlyMember ? "Invalid connection: Base plates are limited to having a single member connection." : null;
        }

        private static string SupportedInColumnDirection(Connection connection, IReadonlyModel model)
        {
            Node node = connection.Node;
            IVector3D memberDir = connection.Member.LocalX;

            return node.IsSupportedIn(memberDir, DOFType.Translation) || SpringSupported(node, memberDir, model)
                ? null
                : "Member end does not have adequate support for base plate design.";
        }

        /// <summary>
        /// The spring must act on this exact node, and its direction only needs to be parallel to
        /// the member axis within the .05 tolerance passed to IsParallel.
        /// </summary>
        private static bool SpringSupported(Node node, IVector3D memberDir, IReadonlyModel model)
        {
            return model.Springs.Any(spring => spring.SpringType == DOFType.Translation
                                              && spring.Node == node
                                              && spring.Direction.IsParallel(memberDir, .05));
        }
    }
}
