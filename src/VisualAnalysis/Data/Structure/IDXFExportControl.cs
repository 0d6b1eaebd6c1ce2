/*
 * Describes the DXF export dialog. SetInitialCounts passes the total and selected counts of nodes,
 * members and plates, and CollectInput returns a bool. The remaining properties give the choices
 * made: which items to export, their layer names, a unit factor and a Y/Z swap.
 */
namespace IXRARIX.VisualAnalysis.Data.Structure
{
    public interface IDXFExportControl
    {
        void SetInitialCounts(int nodes, int members, int plates,
            int selNodes, int selMember, int selPlates);
        bool CollectInput();
        bool UseSelectedItems { get; }
        bool ExportNodes { get; }
        bool ExportMembers { get; }
        bool ExportPlates { get; }
        string NodeLayer { get; }
        string MemberLayer { get; }
        string PlateLayer { get; }
        double UnitFactor { get; }
        bool SwapYandZ { get; }
    }
}
