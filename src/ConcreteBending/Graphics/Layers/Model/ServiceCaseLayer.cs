/*
 * Groups the loads of one load case into three child layers, for point, beam and area loads, and
 * decides when the whole group is drawn. GetLoadLayer routes a load to its child by load type.
 * ClearLayers empties all three children and unsubscribes their handlers, and
 * UpdateChildVisibility re-applies the model filter to them. Visible depends on the active view
 * type and matches the stored load case ID against the model filter's case, the results dependency
 * or the design check.
 */
using System.Linq;
using IXRARIX.UI.Graphics;
using IXRARIX.ConcreteBending.Data.Loads;
using IXRARIX.ConcreteBending.Management;
using IXRARIX.ConcreteBending.Filters;
using IXRARIX.ConcreteBending.Data.Structure;

namespace IXRARIX.ConcreteBending.Graphics.Layers.Model
{
    public class ServiceCaseLayer : GraphicObjectLayer
    {
        public readonly int LoadCaseID;                     // Load Case ID
        private readonly LoadPointLoadLayer mLoadPointLoadLayer;
        private readonly BeamLoadLayer mBeamLoadLayer;
        private readonly AreaLoadLayer mAreaLoadLayer;
        private readonly ModelLayers mModelLayersParent;

        public ServiceCaseLayer(LoadCase sc, ModelLayers parent)
            : base(sc.Name, ModelFilter.Filter, "true", parent)
        {
            // Only the ID is stored, so Visible matches by ID and looks the case up again in the
            // project's service cases.
            LoadCaseID = sc.ID;
            mModelLayersParent = parent;
            mLoadPointLoadLayer = new LoadPointLoadLayer(sc, this);
            mBeamLoadLayer = new BeamLoadLayer(sc, this);
            mAreaLoadLayer = new AreaLoadLayer(sc, this);
        }

        public void ClearLayers()
        {
            // Each of the three child layers is cleared and unsubscribed in the same two steps.
            mLoadPointLoadLayer.Children.Clear();
            mLoadPointLoadLayer.UnsubscribeAllHandlers();

            mBeamLoadLayer.Children.Clear();
            mBeamLoadLayer.UnsubscribeAllHandlers();

            mAreaLoadLayer.Children.Clear();
            mAreaLoadLayer.UnsubscribeAllHandlers();
        }

        /// <summary>
        /// Returns null when a load has no layer, for example a member load whose element source is
        /// not a beam, so callers must handle null.
        /// </summary>
        public GraphicObjectLayer GetLoadLayer(Load p)
        {
            // The type tests run in order: PointLoad, then MemberLoad on a beam element, then
            // AreaLoad. For example, a MemberLoad on a non-beam element returns null and never
            // reaches the AreaLoad test.
            if (p is PointLoad)
                return mLoadPointLoadLayer;
            else if (p is MemberLoad)
                if ((p as MemberLoad).Element.Source == MemberSource.Beam)
                    return mBeamLoadLayer;
                else
                    return null;
            else if (p is AreaLoad)
                return mAreaLoadLayer;
            else
                return null;
        }

        public override bool Visible
        {
            get
            {
                // In the model view, the group shows only when it is the filter's visible service
                // case and loads are on. For example, with VisibleServiceCase.ID 3, only the layer
                // whose LoadCaseID is 3 returns true.
                if (BaseGraphics.ActiveViewType == GraphicMode.Model)
                {
                    return (ModelFilter.Filter.VisibleServiceCase != null &&
                        LoadCaseID == ModelFilter.Filter.VisibleServiceCase.ID) && ModelFilter.Filter.ShowLoads;
                }
                else if (BaseGraphics.ActiveViewType == GraphicMode.Results)
                {
                    // In the results view, the layer shows when the visible result case depends on
                    // this service case, found by ID. A missing result case, hidden loads or an
                    // unknown ID all give false.
                    if (ResultFilter.Filter.VisibleResultCase != null && ResultFilter.Filter.ShowLoads)
                    {
                        LoadCase serviceCase = CB.Controller.Project.ServiceCases.
                            FirstOrDefault(sc => sc.ID == LoadCaseID);
                        if (serviceCase != null)
                            return ResultFilter.Filter.VisibleResultCase.DependsOn(serviceCase);
                    }
                    return false;
                }
                else if (BaseGraphics.ActiveViewType == GraphicMode.Design && DesignFilter.Filter.ShowLoads)
                {
                    // The design view defers to ModelLayers.DrawForDesign, which receives null if
                    // no service case has this ID. The design view with ShowLoads off falls to the
                    // final false.
                    return ModelLayers.DrawForDesign(CB.Controller.Project.ServiceCases.FirstOrDefault(sc => sc.ID == LoadCaseID));
                }
                else
                    return false;
            }
        }

        public void UpdateChildVisibility()
        {
            // All three children are filtered by ModelFilter.Filter, whichever view type is
            // active.
            mLoadPointLoadLayer.UpdateFilterVisiblity(ModelFilter.Filter);
            mBeamLoadLayer.UpdateFilterVisiblity(ModelFilter.Filter);
            mAreaLoadLayer.UpdateFilterVisiblity(ModelFilter.Filter);
        }

        public void UpdateAreaLoadVisuals()
        {
            // Only visible area load visuals are updated, and each must be a CBBaseVisual3D, or
            // the cast throws InvalidCastException.
            foreach (BaseVisual3D visual in mAreaLoadLayer.VisibleVisualObjects())
            {
                ((CBBaseVisual3D)visual).Update();
            }
        }
    }
}
