/*
 * Lists the kinds of view that a graphics display can be set to.
 */
namespace IXRARIX.UI.Graphics
{
    public enum GraphicMode
    {
        Model,
        Results,
        Design,
        ReportView,
        MemberGraph,
        NodeGraph,
        InfluenceDiagram
    }
}
