/*
 * Keeps a tree of WPF 3D layers in which each layer shows or hides itself in its parent's Children
 * according to a boolean property read by reflection from a bound filter object, re-read whenever
 * that filter raises PropertyChanged. Construct binds the filter and then calls UpdateVisibility,
 * which asks the parent to add or remove this layer; mAllChildLayers remembers registered children
 * even while they are out of Children, so the recursive clearing and instance scaling also reach
 * hidden layers. A layer can also hold one instanced mesh visual; instanceKeys maps each
 * BaseVisual3D drawn through it to its slot in the shared InstancesData array, and the add, remove
 * and hit-test methods keep that mapping in step. Selection queries project object bounds through
 * a view matrix to screen coordinates and test them against a rectangle or an 11-sided circle
 * polygon, falling back to triangle-edge crossings for partial overlap.
 */
using Ab3d.DirectX;
using IXRARIX.Core;
using IXRARIX.Core.Geometry;
using IXRARIX.Core.Interfaces;
using IXRARIX.Core.Utility;
using IXRARIX.Data;
using IXRARIX.UI.Filters;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Media3D;
using Point = System.Windows.Point;
using Point3D = System.Windows.Media.Media3D.Point3D;

namespace IXRARIX.UI.Graphics
{
    /// <summary>
    /// This class contains a child-parent relationship graph
    /// Each Layer will have a filter Ui-Entity (shown on the left pane - lighting plan, reflected_ceiling plan; grids... )
    ///     Each Layer may have one or more geometry sets that are visible (shown in the child list below each Ui entity
    ///         Each Geometry Set maintains a filter that may hide it while the parent remains visible
    ///             Each Geometry Set stores all its visible material objects into a ModelVisual3D as a [List] of Visual3D objects
    /// </summary>
    public class GraphicObjectLayer : ModelVisual3D
    {
        //static vars
        static int gLayerCounter = -1;

        //Properties

        protected int mLayerID;
        /// <summary>
        /// Display name given at construction; nothing in this class reads it back.
        /// </summary>
        protected string mName;

        /// <summary>
        /// Name of the bool property on mFilter that drives mVisible; it is set only when Construct
        /// finds that property, so it stays null for the literal "true"/"false" cases.
        /// </summary>
        string mFilterVisibilityProperty = null;
        /// <summary>
        /// Filter property whose change makes the direct BaseVisual3D children re-run SetMaterial;
        /// the constructor defaults it to the empty string.
        /// </summary>
        string mFilterNameProperty = null;

        /// <summary>
        /// Logical parent whose Children this layer enters or leaves; a root layer has none, so
        /// UpdateVisibility does nothing for it.
        /// </summary>
        GraphicObjectLayer mParent = null;
        /// <summary>
        /// The one instanced visual of this layer, built by AddInstancedGeometry or by a subclass's
        /// MakeInstanceGeometry; every instanced visual of the layer is a slot in its
        /// InstancesData.
        /// </summary>
        Ab3d.Visuals.InstancedMeshGeometryVisual3D mInstanceGeometry;
        /// <summary>
        /// Last known visibility, compared with freshly read filter values so the parent is only
        /// asked to change Children when the value actually flips.
        /// </summary>
        bool mVisible = true;

        /// <summary>
        /// Kept so the handler can be detached later and so UpdateChildVisibility can hand it to a
        /// child layer as an IBaseFilter.
        /// </summary>
        IXRARIX.Data.UIObject mFilter = null;
        /// <summary>
        /// True only while visiblePropertyChanged is attached to mFilter, so UnsubscribeAllHandlers
        /// never removes a handler that was not added.
        /// </summary>
        bool mSubscribedToFilterPropertyChange = false;

        /// <summary>
        /// List of all the child objects that belong to the filter - can be more than visible
        ///     A filter may have items associated with a filter that is hidden
        ///         (if the filter is hidden, none of the contents will be visible)
        /// </summary>
        protected List<GraphicObjectLayer> mAllChildLayers = new List<GraphicObjectLayer>();
        
        // generic helper instanced rendering logic to track what instance data used by what visual
        private Dictionary<BaseVisual3D, int> instanceKeys = new Dictionary<BaseVisual3D, int>();
        /// <summary>
        /// Plain flag behind HasInstancedGeometry; the instancing methods in this class neither
        /// read nor set it.
        /// </summary>
        private bool mHasInstanceGeometry;

        /// <summary>
        /// Each member has an explicit number from 0 to 4, so a stored int maps to the same quality
        /// even if members are reordered.
        /// </summary>
        public enum DrawingQualityType
        {
            PICTURE_VIEW_QUALITY = 0,
            LINE_VIEW_QUALITY = 1,
            TRANSPARENT_LINE_VIEW_QUALITY = 2,
            TRANSPARENT_PICTURE_VIEW_QUALITY = 3,
            INVISIBLE_QUALITY = 4,
        }

        /// <summary>
        /// Constructor paired with a filter
        /// </summary>
        /// <param name="_name"></param>
        /// <param name="_filter"></param>
        /// <param name="_visibilityProperty"></param>
        /// <param name="_parent"></param>
        public GraphicObjectLayer(string _name, UIObject _filter, string _visibilityProperty, GraphicObjectLayer _parent, string _nameFilterProperty = "")
        {
            // The counter is static and shared by every layer; it starts at -1, so the first layer
            // gets ID 0 and later ones count up in creation order.
            gLayerCounter++;
            this.mLayerID = gLayerCounter;
            this.mName = _name;
            // Construct holds the filter binding so that SwapParents can repeat it on an existing
            // layer.
            Construct(_filter, _visibilityProperty, _parent, _nameFilterProperty);
        }

        /// <summary>
        /// Passed constructor for 'filter' constructors
        /// </summary>
        /// <param name="_filter"></param>
        /// <param name="_visibilityProperty"></param>
        /// <param name="_parent"></param>
        private void Construct(IXRARIX.Data.UIObject _filter, string _visibilityProperty, GraphicObjectLayer _parent, string _nameFilterProperty)
        {
            // The parent must be set before the UpdateVisibility call at the end, because that
            // call is what inserts this layer into the parent.
            mParent = _parent;

            mFilter = _filter;
            this.mSubscribedToFilterPropertyChange = false;
            // The literal strings "true" and "false" fix visibility without subscribing to the
            // filter; any other string is looked up as a property name on _filter.
            if (_visibilityProperty == "true")
            {
                mVisible = true;
            }
            else if (_visibilityProperty == "false")
            {
                mVisible = false;
            }
            else if (ReflectionUtility.HasProperty(_visibilityProperty, _filter.GetType()))
            {
                mVisible = ReflectionUtility.GetBool(_visibilityProperty, _filter.GetType(), _filter);
                // From here on, changes to that property arrive in visiblePropertyChanged.
                _filter.PropertyChanged += visiblePropertyChanged;
                this.mSubscribedToFilterPropertyChange = true;
                this.mFilterVisibilityProperty = _visibilityProperty;
            }

            // Stored in every branch, so the material refresh on name changes works even when
            // visibility is a literal.
            this.mFilterNameProperty = _nameFilterProperty;
            // A hidden layer is not added to the parent's mAllChildLayers here, because
            // RemoveVisibleChildLayer ignores layers it does not know; it is registered only once
            // it becomes visible or AddChildLayer is called directly.
            this.UpdateVisibility();     //makes it visible based on filter
        }

        /// <summary>
        /// Moves this layer under another parent with a new filter binding: it detaches the old
        /// handler, leaves the old parent's visible and registered lists, retypes its direct
        /// BaseVisual3D children, re-runs Construct and then calls AddChildLayer, which registers
        /// the layer with the new parent even if it starts hidden.
        /// </summary>
        public void SwapParents(GraphicObjectLayer newParent, IXRARIX.Data.UIObject newFilter, string newVisibiltyProperty, string newNameFilterProperty, BaseVisual3D.VisualObjectType newTYpe)
        {
            // Nothing changes if any argument is null or the visibility property is empty.
            if (newParent == null || newFilter == null || newVisibiltyProperty == null || newVisibiltyProperty.Length < 1)
            {
                return;
            }

            //sanity
            if (newParent == this.mParent)
            {
                return;
            }
            
            // remove subscibptions
            this.UnsubscribeAllHandlers();
            
            // remove layer from old parent
            if(this.mParent != null)
            {
                // This takes the layer out of the old parent's visible Children and out of the old
                // parent's mAllChildLayers list.
                mParent.RemoveVisibleChildLayer(this);
                mParent.mAllChildLayers.Remove(this);
            }

            //Clear the visible children marked type as well
            foreach (Visual3D v in this.Children)
            {
                if (v is BaseVisual3D bv3d)
                {
                    // Only direct BaseVisual3D children are retyped; visuals inside nested child
                    // layers keep their old ObjectType.
                    bv3d.ObjectType = newTYpe;
                }
            }

            //Now make the new associations and construct the filter
            this.Construct(newFilter, newVisibiltyProperty, newParent, newNameFilterProperty);

            //Close out by adding to new parent as well
            this.mParent.AddChildLayer(this);
        }

        /// <summary>
        /// Reads the bound property name from a filter passed in rather than from mFilter;
        /// UpdateChildVisibility uses it with the parent's filter.
        /// </summary>
        public void UpdateFilterVisiblity(IBaseFilter filter)
        {
            bool newVisibility = ReflectionUtility.GetBool(this.mFilterVisibilityProperty, filter.GetType(), filter);

            // Only a real change triggers UpdateVisibility, so repeated calls with the same value
            // leave the parent's Children alone.
            if (newVisibility != this.mVisible)
            {
                this.mVisible = newVisibility;
                this.UpdateVisibility();
            }
        }


        /// <summary>
        /// Handles two kinds of filter change: the visibility property, which may move this layer
        /// in or out of its parent, and the name property, which refreshes materials.
        /// </summary>
        protected virtual void visiblePropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // An empty PropertyName means, by INotifyPropertyChanged convention, that any property
            // may have changed, so the visibility is re-read whenever a visibility property is
            // bound.
            if (e.PropertyName == this.mFilterVisibilityProperty || (e.PropertyName == "" && this.mFilterVisibilityProperty != null)) //handle not sure cases (Oct 25 2017)
            {
                IXRARIX.Data.UIObject o = sender as IXRARIX.Data.UIObject;
                if(sender != null)
                {
                    // The value is read from the sender, which is the filter this layer subscribed
                    // to.
                    bool newVisibility = ReflectionUtility.GetBool(this.mFilterVisibilityProperty, o.GetType(), o);
                    if (newVisibility != this.mVisible)
                    {
                        this.mVisible = newVisibility;
                        this.UpdateVisibility();
                    }
                }                
            }
            else if(e.PropertyName == this.mFilterNameProperty)
            {
                // Also reached for an empty PropertyName when no visibility property is bound and
                // the name property is the empty default. Only direct BaseVisual3D children are
                // refreshed here; nested layers are not, unlike in UpdateMaterials.
                foreach (Visual3D v in this.Children)
                {
                    if (v is BaseVisual3D bv3d)
                    {
                        bv3d.SetMaterial();
                    }
                }
            }
        }

        /// <summary>
        /// Recurses only through child layers currently in Children, so hidden layers kept in
        /// mAllChildLayers are not refreshed until they are shown and refreshed again.
        /// </summary>
        public virtual void UpdateMaterials()
        {
            foreach (Visual3D v in this.Children)
            {
                if (v is BaseVisual3D bv3d)
                {
                    bv3d.SetMaterial();
                }
                else if (v is GraphicObjectLayer gol)
                {
                    gol.UpdateMaterials();
                }
            }
        }

        /// <summary>
        /// Returns the logical parent even while this layer is hidden and absent from that parent's
        /// Children.
        /// </summary>
        public GraphicObjectLayer Parent
        {
            get
            {
                return mParent;
            }
        }

        /// <summary>
        /// Recursively remove all 3d visual children, and set the content to null
        /// </summary>
        public void RemoveAllVisuals()
        {
            // Recursion uses mAllChildLayers, so registered hidden layers are cleared too.
            foreach (GraphicObjectLayer l in mAllChildLayers)
            {
                l.RemoveAllVisuals();
            }

            // Works on a copied list of the BaseVisual3D children, so the loop does not enumerate
            // Children itself while RemoveVisual runs; child layers stay attached.
            List<Visual3D> children = this.Children.Where(ch => ch is BaseVisual3D).ToList();
            foreach (Visual3D v in children)
            {
                ((BaseVisual3D)v).RemoveVisual();
            }

            // Clears this layer's own Model3D content, which is separate from its Children.
            base.Content = null;
        }

        /// <summary>
        /// Exposes the flag only; setting it does not create or remove the instanced visual.
        /// </summary>
        public bool HasInstancedGeometry
        {
            get
            {
                return this.mHasInstanceGeometry;
            }
            set
            {
                this.mHasInstanceGeometry = value;
            }
        }

        /// <summary>
        /// Replaces mInstanceGeometry with a new visual for the mesh that has no instance data yet;
        /// hit-test visibility is turned on so WPF ray hits can reach HitTest.
        /// </summary>
        public void AddInstancedGeometry(MeshGeometry3D mesh)
        {
            this.mInstanceGeometry = new Ab3d.Visuals.InstancedMeshGeometryVisual3D(mesh);
            this.mInstanceGeometry.IsWpfHitTestVisible = true;
            this.Children.Add(this.mInstanceGeometry);
        }

        /// <summary>
        /// Appends one instance and records its slot for visual, so later change, remove and
        /// hit-test calls can find it.
        /// </summary>
        public void AddInstancedVisual(Point3D position, Color color, BaseVisual3D visual)
        {
            // The base MakeInstanceGeometry does nothing, so without AddInstancedGeometry or an
            // override mInstanceGeometry is still null after this call.
            if(this.mInstanceGeometry == null)
            {
                MakeInstanceGeometry();
            }

            // Re-adds the instance visual after RemoveInstancedVisual took it out of Children when
            // the last instance was removed.
            if(!this.Children.Contains(this.mInstanceGeometry))
            {
                this.Children.Add(this.mInstanceGeometry);
            }

            var instances = this.mInstanceGeometry.InstancesData;
            InstanceData newInstance = new InstanceData(position, color);
            // InstancesData is null for a new instance visual and after the last instance is
            // removed.
            if (instances == null)
            {
                instances = new []{ newInstance };
            } 
            else
            {
                // Append builds a new array each time; assigning it back below replaces the whole
                // instance set.
                instances = instances.Append(newInstance).ToArray();
            }

            this.mInstanceGeometry.InstancesData = instances;
            // The new slot is the last index; with two existing instances the new one gets index
            // 2. Dictionary.Add throws if the same visual is added twice.
            this.instanceKeys.Add(visual, instances.Count() - 1);
        }

        /// <summary>
        /// Updates one recorded instance in place; a visual with no recorded slot is ignored.
        /// </summary>
        public void ChangeInstancedVisual(BaseVisual3D visual, Point3D position, Color color)
        {
            if(this.instanceKeys.Keys.Contains(visual))
            {
                int index = this.instanceKeys[visual];
                this.mInstanceGeometry.InstancesData[index].SetPosition(position);
                // WPF colors use bytes from 0 to 255 and Color4 uses floats from 0 to 1, so each
                // channel is divided by 255; R = 51 becomes 0.2.
                this.mInstanceGeometry.InstancesData[index].DiffuseColor = new SharpDX.Color4(color.R / 255f, color.G / 255f, color.B / 255f, color.A / 255f);
                // Refreshes only the one instance at index rather than the whole buffer.
                this.mInstanceGeometry.Update(index, 1, true);
            }
        }

        /// <summary>
        /// Removes one instance, shifts later slots down by one and renumbers instanceKeys to
        /// match; a visual with no slot is ignored.
        /// </summary>
        public void RemoveInstancedVisual(BaseVisual3D visual)
        {
            if (this.instanceKeys.Keys.Contains(visual))
            {

                int index = this.instanceKeys[visual];

                int instanceCount = this.mInstanceGeometry.InstancesData.Count();
                // instanceCount now holds the size after removal.
                instanceCount--;

                // Example: with three instances, removing index 1 gives a two-slot array [old0,
                // old2], and the key that held 2 now holds 1.
                if (instanceCount > 0)
                {
                    //Go through all of the instances and make a new array from the old minus the item being deleted
                    InstanceData[] newInstances = new InstanceData[instanceCount];
                    // The loop runs over the old length and skips i == index, so later items move
                    // down one place.
                    for (int i = 0; i < (instanceCount + 1); i++)
                    {
                        if (i < index)
                        {
                            newInstances[i] = this.mInstanceGeometry.InstancesData[i];
                        }
                        else if (i > index)
                        {
                            newInstances[i - 1] = this.mInstanceGeometry.InstancesData[i];
                        }
                    }

                    // The removed key goes first so the renumbering below cannot shift it.
                    this.instanceKeys.Remove(visual);

                    // Walks by position and only assigns values to existing keys, so the key set
                    // does not change during the loop.
                    for (int i = 0; i < this.instanceKeys.Count; i++)
                    {
                        var kvp = this.instanceKeys.ElementAt(i);
                        if (kvp.Value > index)
                        {
                            this.instanceKeys[kvp.Key] = this.instanceKeys[kvp.Key] - 1;
                        }
                    }

                    // The new array replaces the data, and Update rebuilds every instance.
                    this.mInstanceGeometry.InstancesData = newInstances;
                    this.mInstanceGeometry.Update();
                }
                else
                {
                    // The last instance is gone: data and keys are cleared and the visual leaves
                    // Children, but mInstanceGeometry is kept for AddInstancedVisual to re-add.
                    this.mInstanceGeometry.InstancesData = null;
                    this.instanceKeys.Clear();
                    if (this.Children.Contains(this.mInstanceGeometry))
                    {
                        this.Children.Remove(this.mInstanceGeometry);
                    }
                }
            }
        }

        /// <summary>
        /// Optionally overridden by child classes to make their default instance geometry
        /// </summary>
        protected virtual void MakeInstanceGeometry()
        {
        }

        /// <summary>
        /// Checks if the hit test returns a child object from this layer's instance geometry
        /// </summary>
        public BaseVisual3D HitTest(Ab3d.Visuals.InstancedMeshGeometryVisual3D geometry, RayMeshGeometry3DHitTestResult r)
        {
            // Only hits on this layer's own instance visual are resolved; any other geometry gives
            // null.
            if (this.mInstanceGeometry == geometry)
            {
                // The library maps the hit against mesh bounds and instance data to an instance
                // index; a negative result means no instance matched.
                int hitInstanceIndex = InstanceData.GetHitInstanceIndex(r.ModelHit.Bounds, geometry.MeshGeometry3D.Bounds, geometry.InstancesData, false);
                if (hitInstanceIndex >= 0 && instanceKeys.Values.Contains(hitInstanceIndex))
                {
                    // Reverse lookup by slot, a linear search over instanceKeys.
                    return this.instanceKeys.FirstOrDefault(pair => pair.Value == hitInstanceIndex).Key;
                }
            }

            return null;
        }

        /// <summary>
        /// Virtual, and UpdateVisibility, AddChildLayer and VisibleVisualObjects all read this
        /// property rather than mVisible, so an override changes how the tree shows and hides
        /// layers.
        /// </summary>
        public virtual bool Visible
        {
            get
            {
                return this.mVisible;
            }
        }

        /// <summary>
        /// Collects BaseVisual3D children depth-first, descending only into child layers currently
        /// in Children; a hidden layer contributes nothing, even from its visible descendants.
        /// </summary>
        public List<BaseVisual3D> VisibleVisualObjects()
        {
            List<BaseVisual3D> visual = new List<BaseVisual3D>();
            if (this.Visible)
            {
                foreach (Visual3D child in this.Children)
                {
                    if (child is GraphicObjectLayer childLayer)
                    {
                        visual.AddRange(childLayer.VisibleVisualObjects());
                    }
                    else if (child is BaseVisual3D child3d)
                    {
                        visual.Add(child3d);
                    }
                }
            }

            return visual;
        }

        /// <summary>
        /// Moves this layer in or out of the parent's Children to match Visible; a root layer has
        /// nothing to do.
        /// </summary>
        protected void UpdateVisibility()
        {
            if (!this.Visible)
            {
                if (mParent != null)
                {
                    // Ignored unless the parent already lists this layer in mAllChildLayers.
                    mParent.RemoveVisibleChildLayer(this);
                }
            }
            else
            {
                if (mParent != null)
                {
                    // Registers the layer with the parent as well as showing it.
                    mParent.AddChildLayer(this);
                }
            }
        }

        /// <summary>
        /// checks for a child layer, and if found (and it has children), forces an update on the filter visibility and all of the children in that child layer
        /// - used primarily for showing ceiling when it is created, where the parent ceiling filter remains on, but now there are children for it
        /// </summary>
        /// <param name="visibleFilter"></param>
        public void UpdateChildVisibility(string visibleFilter)
        {
            // Picks the first registered child bound to the given property name.
            GraphicObjectLayer glayer = mAllChildLayers.FirstOrDefault(l => l.mFilterVisibilityProperty == visibleFilter);
            // Nothing happens for a child with no visuals yet.
            if (glayer != null && glayer.Children.Count() > 0)
            {
                // If mFilter is not an IBaseFilter, the child's own visibility is left as is and
                // only its visuals are refreshed.
                if (mFilter is IXRARIX.UI.Filters.IBaseFilter filter)
                {
                    glayer.UpdateFilterVisiblity(filter);
                }

                // Each BaseVisual3D in the child re-checks its own filter visibility; other visual
                // types are skipped by the null-conditional call.
                foreach (Visual3D visual in glayer.Children)
                {
                    (visual as BaseVisual3D)?.UpdateFilterVisibility();
                }
            }
        }

        /// <summary>
        /// Virtual so subclasses can also detach their own handlers; SwapParents calls it before
        /// binding a new filter.
        /// </summary>
        public virtual void UnsubscribeAllHandlers()
        {
            if (this.mSubscribedToFilterPropertyChange)
            {
                // mFilter is the object Construct subscribed to, so the same handler is removed
                // from the same source.
                mFilter.PropertyChanged -= visiblePropertyChanged;
            }

            // Reset so a second call does not try to unsubscribe again.
            this.mSubscribedToFilterPropertyChange = false;
        }

        /// <summary>
        /// Registers the layer once and then makes Children match its Visible value, so it can be
        /// called again to refresh a layer already known.
        /// </summary>
        public void AddChildLayer(GraphicObjectLayer layer)
        {
            if (!mAllChildLayers.Contains(layer))
            {
                mAllChildLayers.Add(layer);
            }

            //if its visisble, see if it needs to be added
            if (layer.Visible && !this.Children.Contains(layer))
            {
                this.Children.Add(layer);
            }
            else if (!layer.Visible && this.Children.Contains(layer))
            {
                this.Children.Remove(layer);
            }
        }

        /// <summary>
        /// Hides a registered child but keeps it in mAllChildLayers so it can be shown again;
        /// layers this parent does not know are ignored.
        /// </summary>
        public void RemoveVisibleChildLayer(GraphicObjectLayer layer)
        {
            if (!mAllChildLayers.Contains(layer))
            {
                return;
            }

            if (this.Children.Contains(layer))
            {
                this.Children.Remove(layer);
            }
        }

        /// <summary>
        /// Sets the diagonal scale terms of every instance's world matrix to pixelSize, leaving the
        /// translation row alone, then repeats for all registered child layers; with pixelSize 0.5
        /// a mesh one unit wide draws half a unit wide.
        /// </summary>
        public void UpdateInstancedChildren(double pixelSize)
        {
            if(this.mInstanceGeometry != null && this.mInstanceGeometry.InstancesData != null)
            {
                for (int i = 0; i < this.mInstanceGeometry.InstancesData.Count(); i++)
                {
                    this.mInstanceGeometry.InstancesData[i].World.M11 =
                    this.mInstanceGeometry.InstancesData[i].World.M22 =
                    this.mInstanceGeometry.InstancesData[i].World.M33 = (float)pixelSize;
                }

                // One full Update after all the matrices have been changed.
                this.mInstanceGeometry.Update();   
            }

            // Recursion uses mAllChildLayers, so hidden layers are rescaled too.
            foreach(GraphicObjectLayer graphicObjectLayer in this.mAllChildLayers)
            {
                graphicObjectLayer.UpdateInstancedChildren(pixelSize);
            }
        }

        /// <summary>
        /// Unions the view-transformed bounds of the visible visuals in the registered child
        /// layers, skipping data rejected by filter, and returns false when nothing contributed.
        /// </summary>
        public bool GetVisibleExtents(Transform3D viewTransform, Func<IBaseData, bool> filter, out Point3D min, out Point3D max)
        {
            // Only objects with an ID of 0 or more count as real data; null data or negative IDs
            // are never passed to the filter.
            static bool IsValidData(BaseData obj) => obj?.ID > -1;

            static IEnumerable<double> Sizes(Rect3D rect) => MoreLinq.Enumerate(new[] { rect.SizeX, rect.SizeY, rect.SizeZ });
            // Rect3D.Empty has infinite sizes, so it fails IsValid along with NaN and zero-sized
            // rectangles.
            static bool IsInfinite(Rect3D rect) => Sizes(rect).Any(double.IsInfinity);
            static bool IsNaN(Rect3D rect) => Sizes(rect).Any(double.IsNaN);
            static bool IsZero(Rect3D rect) => Sizes(rect).All(DoubleUtility.IsZero);
            static bool IsValid(Rect3D rect) => !IsInfinite(rect) && !IsNaN(rect) && !IsZero(rect);

            static Rect3D? ValidOrNull(Rect3D bounds)
            {
                if (IsValid(bounds))
                {
                    return bounds;
                }

                return null;
            }

            // A visual whose valid data is rejected by the filter gives no bounds; one without
            // valid data is always measured.
            static Rect3D? GetBounds(BaseVisual3D vis, Transform3D trans, Func<IBaseData, bool> filter)
            {
                if (vis == null)
                {
                    return null;
                }

                if (IsValidData(vis.DataObject) && !filter(vis.DataObject))
                {
                    return null;
                }

                // When the visual's own Bounds is unusable, the bounds of its WPF descendants are
                // tried instead.
                Rect3D? obj = ValidOrNull(vis.Bounds);
                if (!obj.HasValue)
                {
                    return ValidOrNull(VisualTreeHelper.GetDescendantBounds(vis));
                }

                return obj;
            }

            static bool HasValue(Rect3D? b) => b.HasValue;
            // Rect3D is a struct, so Union changes the local copy a, which is then returned as the
            // running total.
            static Rect3D Accumulate(Rect3D a, Rect3D b) { a.Union(b); return a; }

            // Aggregation starts from Rect3D.Empty, and a union with Empty yields the other
            // rectangle, so the first valid bounds become the seed.
            var bounds = this.mAllChildLayers
                .SelectMany(l => l.VisibleVisualObjects())
                .Select(vis => GetBounds(vis, viewTransform, filter))
                .Where(HasValue)
                .Select(b => viewTransform.TransformBounds(b.Value))
                .Aggregate(Rect3D.Empty, Accumulate);

            // min is the low corner and max is the low corner plus the sizes; when nothing was
            // found the rectangle is empty and min and max have no meaning.
            min = bounds.Location;
            max = bounds.Location;

            max.X += bounds.SizeX;
            max.Y += bounds.SizeY;
            max.Z += bounds.SizeZ;

            return !bounds.IsEmpty;
        }

        /// <summary>
        /// The function checks whether the object exist in the subset of objects. 
        /// In case it exists it does not process the object, in case it does not exist 
        /// it calls the interior routine to verify if the object falls in the given boundaries.
        /// </summary>
        public void GetInsideObjects(Matrix3D viewTransform, bool crossingSelection, Rect selectionBox, out List<BaseData> objects)
        {
            // Only visuals of registered child layers are examined, not the BaseVisual3D children
            // of this layer itself.
            objects = new List<BaseData>();

            foreach (Visual3D v3d in this.mAllChildLayers.SelectMany(l => l.VisibleVisualObjects()))
            {
                if (v3d is BaseVisual3D)
                {
                    // The private overload adds matches to objects and skips data objects already
                    // in the list.
                    this.GetInsideObjects(viewTransform, crossingSelection, selectionBox, v3d, ref objects);
                }
            }
        }

        /// <summary>
        /// Circle variant of the rectangle selection: the circle is approximated by a polygon for
        /// crossing tests, while full containment uses an exact distance test.
        /// </summary>
        public void GetInsideObjects(Matrix3D viewTransform, Point center, double radius, out List<BaseData> objects)
        {
            objects = new List<BaseData>();

            List<IXRARIX.Core.Geometry.Point3D> points = new List<IXRARIX.Core.Geometry.Point3D>();
            // The circle becomes an 11-sided polygon with vertex i at angle 2π·i/11; vertex 0 is
            // at (center.X + radius, center.Y).
            int segments = 11;
            for (int i = 0; i < segments; i++)
            {
                double theta = 2 * Math.PI * i / segments;
                points.Add(new IXRARIX.Core.Geometry.Point3D(center.X + radius * Math.Cos(theta), center.Y + radius * Math.Sin(theta)));
            }

            Polygon3D circlePoly = new Polygon3D(points);
            foreach (Visual3D v3d in this.mAllChildLayers.SelectMany(l => l.VisibleVisualObjects()))
            {
                if (v3d is BaseVisual3D)
                {
                    this.GetInsideObjects(viewTransform, center, radius, v3d, circlePoly, ref objects);
                }
            }
        }

        /// <summary>
        /// The function checks whether the given point (considered to be in the 2D plane) is inside the given rectangle.
        /// </summary>
        /// <returns>true point is inside, false otherwise</returns>
        private bool IsInside(Point p, Rect r)
        {
            // Edges count as inside; WPF Rect has Top equal to Y and Bottom equal to Y + Height.
            if (p.X >= r.Left && p.X <= r.Right && p.Y >= r.Top && p.Y <= r.Bottom)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        private bool IsInside(Point p, Point center, double radius)
        {
            var x = p.X - center.X;
            var y = p.Y - center.Y;
            // The boundary counts as inside: with center (0,0) and radius 5 the point (3,4) is at
            // distance 5 and passes.
            return (Math.Sqrt(x * x + y * y) <= radius);
        }

        /// <summary>
        /// The function checks whether the object falls within the given boundaries, by using the 
        /// transformation matrix. In case it does not fall in the boundaries, it considers also the case
        /// when it crosses the boundary.
        /// </summary>
        private void GetInsideObjects(Matrix3D viewTransform, Point center, double radius, Visual3D v3d, Polygon3D circlePoly, ref List<BaseData> objects)
        {
            if (v3d is BaseVisual3D bv3d)
            {
                // Set when any child is a single line, so the crossing test can also try meshes
                // built from those lines.
                bool freeFormed = false;
                //Retrieve bounds of all children. (a simple call to v3d.Bounds does not seem to work for the data tester...)
                Rect3D bounds = bv3d.Bounds;
                // A zero-sized bounding box is replaced with Empty so that only the child line
                // points define the bounds.
                if (bounds.Size.X == 0 && bounds.Size.Y == 0 && bounds.SizeZ == 0)
                {
                    bounds = Rect3D.Empty;
                }

                foreach (Visual3D child in bv3d.Children)
                {
                    if (child is BaseLineVisual3D lineVisual)
                    {
                        // Line endpoints widen the bounds, since the visual's own Bounds may not
                        // include them.
                        bounds.Union(lineVisual.StartPosition);
                        bounds.Union(lineVisual.EndPosition);
                        freeFormed = true;
                    }
                    else if (child is BaseMultiLineVisual3D multiLineVisual3D)
                    {
                        foreach (Point3D pos in multiLineVisual3D.Positions)
                        {
                            bounds.Union(pos);
                        }
                    }
                }

                // Visuals with no extent at all are skipped.
                if (bounds.SizeX > 0 || bounds.SizeY > 0 || bounds.SizeZ > 0)
                {
                    // Data already selected through another visual is not added twice, and hidden
                    // visuals are skipped.
                    if (!objects.Contains(bv3d.DataObject) && bv3d.CurrentlyVisible)
                    {
                        //Switch to screen x, y coordinates
                        Point3D p1 = viewTransform.Transform(new Point3D(bounds.X, bounds.Y, bounds.Z));
                        // Only the two opposite corners of the 3D box are projected, and X and Y
                        // are used as screen coordinates.
                        Point3D p2 = viewTransform.Transform(new Point3D(bounds.X + bounds.SizeX, bounds.Y + bounds.SizeY, bounds.Z + bounds.SizeZ));
                        // Rect built from two points orders the corners itself, whatever the
                        // direction of the projection.
                        Rect screenRect = new Rect(new Point(p1.X, p1.Y), new Point(p2.X, p2.Y));

                        // Corners in the order max/max, min/max, min/min, max/min, so entry 2 is
                        // the low corner and entry 0 the high corner.
                        List<IXRARIX.Core.Geometry.Point3D> objectPoints = new List<IXRARIX.Core.Geometry.Point3D>() {
                            new IXRARIX.Core.Geometry.Point3D(Math.Max(p1.X, p2.X), Math.Max(p1.Y, p2.Y)),
                            new IXRARIX.Core.Geometry.Point3D(Math.Min(p1.X, p2.X), Math.Max(p1.Y, p2.Y)),
                            new IXRARIX.Core.Geometry.Point3D(Math.Min(p1.X, p2.X), Math.Min(p1.Y, p2.Y)),
                            new IXRARIX.Core.Geometry.Point3D(Math.Max(p1.X, p2.X), Math.Min(p1.Y, p2.Y)),
                        };
                        // The comparisons are strict, so a box that does not overlap the circle
                        // polygon's bounding box, or only touches it, is dropped.
                        if (!(objectPoints[2].X < circlePoly.Bounds.MaximumPoint.X && objectPoints[2].Y < circlePoly.Bounds.MaximumPoint.Y && objectPoints[0].X > circlePoly.Bounds.MinimumPoint.X && objectPoints[0].Y > circlePoly.Bounds.MinimumPoint.Y))
                        {
                            return;
                        }

                        // All four screen corners inside the true circle means full containment.
                        if (IsInside(screenRect.TopLeft, center, radius) && IsInside(screenRect.TopRight, center, radius) && IsInside(screenRect.BottomLeft, center, radius) && IsInside(screenRect.BottomRight, center, radius))
                        {
                            objects.Add(bv3d.DataObject);
                        }
                        else
                        {
                            // When no polygon can be built from the corners, the projected box is
                            // treated as the single segment p1 to p2 and checked against the
                            // circle boundary.
                            Polygon3D objectPoly = Polygon3D.TryConstructPolygon3D(objectPoints);
                            bool edgeIntCP = false;
                            if (objectPoly == null)
                            {
                                Line3D objectEdge = new Line3D(new IXRARIX.Core.Geometry.Point3D(p1.X, p1.Y, 0), new IXRARIX.Core.Geometry.Point3D(p2.X, p2.Y, 0));
                                var edgeInt = circlePoly.GetAllBoundaryCrossings(objectEdge);
                                edgeIntCP = edgeInt != null && edgeInt.Count > 0;
                            }

                            // Partial overlap is confirmed at triangle level before the data
                            // object is added.
                            if (edgeIntCP || (objectPoly != null && objectPoly.Intersects(circlePoly)))
                            {
                                if (doesCrossingSelectionWork(bv3d.Positions, bv3d.TriangleIndices, circlePoly, viewTransform))
                                {
                                    objects.Add(bv3d.DataObject);
                                }
                                else if (freeFormed)
                                {
                                    // Meshes built from each line child's endpoints are merged and
                                    // tested like triangles.
                                    var pts = new MeshGeometry3D();
                                    foreach (Visual3D child in bv3d.Children)
                                    {
                                        if (child is BaseLineVisual3D lineVisual)
                                        {
                                            var g = BaseVisual3D.Line(lineVisual.StartPosition, lineVisual.EndPosition, 2, 4, false, false);
                                            BaseVisual3D.MergeMeshGeometries(g, ref pts);
                                        }
                                    }

                                    if (doesCrossingSelectionWork(pts.Positions, pts.TriangleIndices, circlePoly, viewTransform))
                                    {
                                        objects.Add(bv3d.DataObject);
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }
        /// <summary>
        /// The function does the actual checking if the visual object falls within the selection.
        /// </summary>
        /// <param name="crossingSelection"></param>
        private void GetInsideObjects(Matrix3D viewTransform, bool crossingSelection, Rect selectionBox, Visual3D v3d, ref List<BaseData> objects)
        {
            if (v3d is BaseVisual3D bv3d)
            {
                // Data objects with ID 0 or below skip the current-visual check.
                if (bv3d.DataObject == null || (bv3d.DataObject.ID > 0 && bv3d.DataObject.Visual != v3d))  //if thas a valid SiD, but this isnt its current visual, do not process
                {
                    return;
                }

                bool freeFormed = false;

                //Retrieve bounds of all children. (a simple call to v3d.Bounds does not seem to work for the data tester...)
                Rect3D bounds = bv3d.Bounds;
                // Same bounds gathering as in the circle variant: zero size becomes Empty, then
                // line and multi-line points are added.
                if (bounds.Size.X == 0 && bounds.Size.Y == 0 && bounds.SizeZ == 0)
                {
                    bounds = Rect3D.Empty;
                }

                foreach (Visual3D child in bv3d.Children)
                {
                    if (child is BaseLineVisual3D lineVisual)
                    {
                        bounds.Union(lineVisual.StartPosition);
                        bounds.Union(lineVisual.EndPosition);
                        freeFormed = true;
                    }
                    else if (child is BaseMultiLineVisual3D multiLineVisual3D)
                    {
                        foreach (Point3D pos in multiLineVisual3D.Positions)
                        {
                            bounds.Union(pos);
                        }
                    }
                }

                // Visuals with no extent are skipped.
                if (bounds.SizeX > 0 || bounds.SizeY > 0 || bounds.SizeZ > 0)
                {
                    if (!objects.Contains(bv3d.DataObject) && bv3d.CurrentlyVisible)
                    {
                        //Switch to screen x, y coordinates
                        Point3D p1 = viewTransform.Transform(new Point3D(bounds.X, bounds.Y, bounds.Z));
                        Point3D p2 = viewTransform.Transform(new Point3D(bounds.X + bounds.SizeX, bounds.Y + bounds.SizeY, bounds.Z + bounds.SizeZ));
                        Rect screenRect = new Rect(new Point(p1.X, p1.Y), new Point(p2.X, p2.Y));

                        // Window selection: all four screen corners inside the box.
                        if (IsInside(screenRect.TopLeft, selectionBox) && IsInside(screenRect.TopRight, selectionBox) && IsInside(screenRect.BottomLeft, selectionBox) && IsInside(screenRect.BottomRight, selectionBox))
                        {
                            objects.Add(bv3d.DataObject);
                        }
                        else if (crossingSelection && selectionBox.IntersectsWith(screenRect))
                        {
                            // Reached only in crossing mode when the screen boxes overlap; a mesh
                            // triangle edge must actually cross a box edge.
                            if (doesCrossingSelectionWork(bv3d.Positions, bv3d.TriangleIndices, selectionBox, viewTransform))
                            {
                                objects.Add(bv3d.DataObject);
                            }
                            else if (freeFormed)
                            {
                                // Line children are turned into meshes so that thin lines, which
                                // may have no triangles of their own, can still cross the box.
                                var pts = new MeshGeometry3D();
                                foreach (Visual3D child in bv3d.Children)
                                {
                                    if (child is BaseLineVisual3D lineVisual)
                                    {
                                        var g = BaseVisual3D.Line(lineVisual.StartPosition, lineVisual.EndPosition, 2, 4, false, false);
                                        BaseVisual3D.MergeMeshGeometries(g, ref pts);
                                    }
                                }

                                if (doesCrossingSelectionWork(pts.Positions, pts.TriangleIndices, selectionBox, viewTransform))
                                {
                                    objects.Add(bv3d.DataObject);
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// True once any triangle edge, projected to screen X and Y, crosses the circle polygon's
        /// boundary; a triangle fully inside without touching the boundary does not count.
        /// </summary>
        private static bool doesCrossingSelectionWork(Point3DCollection pos, Int32Collection ind, Polygon3D circlePoly, Matrix3D viewTransform)
        {
            var posArr = pos.ToArray();
            var indArr = ind.ToArray();

            // Matrix3D.Transform on an array transforms the copied points in place, so the source
            // collection is unchanged.
            viewTransform.Transform(posArr);

            int n = 0;
            // Indices are read three at a time; leftover indices beyond a whole triangle are
            // ignored.
            for (int j = 0; j < (indArr.Count() / 3); j++)
            {
                int p1 = indArr[n];
                int p2 = indArr[n + 1];
                int p3 = indArr[n + 2];

                n += 3;

                //Retrieve the triangle edges in the x, y screen coordinates in 2D while ignoring the Z coordinate
                IXRARIX.Core.Geometry.Point3D screen_p1 = new IXRARIX.Core.Geometry.Point3D(posArr[p1].X, posArr[p1].Y);
                IXRARIX.Core.Geometry.Point3D screen_p2 = new IXRARIX.Core.Geometry.Point3D(posArr[p2].X, posArr[p2].Y);
                IXRARIX.Core.Geometry.Point3D screen_p3 = new IXRARIX.Core.Geometry.Point3D(posArr[p3].X, posArr[p3].Y);
                Line3D edge1 = new Line3D(screen_p1, screen_p2);
                Line3D edge2 = new Line3D(screen_p2, screen_p3);
                Line3D edge3 = new Line3D(screen_p3, screen_p1);

                // now check each edge for intersecaitons with the circle
                var results = circlePoly.GetAllBoundaryCrossings(edge1);
                // Edges are tried in order, and the next is checked only if the previous one found
                // no crossing.
                if (results == null || results.Count < 1)
                {
                    results = circlePoly.GetAllBoundaryCrossings(edge2);
                }
                if (results == null || results.Count < 1)
                {
                    results = circlePoly.GetAllBoundaryCrossings(edge3);
                }

                if (results != null && results.Count > 0)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// True once any projected triangle edge meets any of the four selection box edges.
        /// </summary>
        private static bool doesCrossingSelectionWork(Point3DCollection pos, Int32Collection ind, Rect selectionBox, Matrix3D viewTransform)
        {
            var posArr = pos.ToArray();
            var indArr = ind.ToArray();

            viewTransform.Transform(posArr);

            int n = 0;

            // edges of the selection box in the x, y screen coordinates
            IXRARIX.Core.Geometry.Point3D bottomLeft = new IXRARIX.Core.Geometry.Point3D(selectionBox.BottomLeft.X, selectionBox.BottomLeft.Y);
            IXRARIX.Core.Geometry.Point3D topLeft = new IXRARIX.Core.Geometry.Point3D(selectionBox.TopLeft.X, selectionBox.TopLeft.Y);
            IXRARIX.Core.Geometry.Point3D topRight = new IXRARIX.Core.Geometry.Point3D(selectionBox.TopRight.X, selectionBox.TopRight.Y);
            IXRARIX.Core.Geometry.Point3D bottomRight = new IXRARIX.Core.Geometry.Point3D(selectionBox.BottomRight.X, selectionBox.BottomRight.Y);
            Line3D[] boxEdges = new Line3D[]
            {
                new Line3D(bottomLeft, topLeft),
                new Line3D(topLeft, topRight),
                new Line3D(topRight, bottomRight),
                new Line3D(bottomRight, bottomLeft),
            };

            // Indices are read three at a time; leftover indices beyond a whole triangle are
            // ignored.
            for (int j = 0; j < (indArr.Count() / 3); j++)
            {
                // indices of triangle values relating to position
                int p1 = indArr[n];
                int p2 = indArr[n + 1];
                int p3 = indArr[n + 2];

                n += 3;

                //Retrieve the triangle edges in the x, y screen coordinates in 2D while ignoring the Z coordinate
                IXRARIX.Core.Geometry.Point3D screen_p1 = new IXRARIX.Core.Geometry.Point3D(posArr[p1].X, posArr[p1].Y);
                IXRARIX.Core.Geometry.Point3D screen_p2 = new IXRARIX.Core.Geometry.Point3D(posArr[p2].X, posArr[p2].Y);
                IXRARIX.Core.Geometry.Point3D screen_p3 = new IXRARIX.Core.Geometry.Point3D(posArr[p3].X, posArr[p3].Y);
                Line3D[] triangleEdges = new Line3D[]
                {
                    new Line3D(screen_p1, screen_p2),
                    new Line3D(screen_p2, screen_p3),
                    new Line3D(screen_p3, screen_p1),
                };

                // check each edge of the selection box for intersections with each triangle edge
                foreach (Line3D boxEdge in boxEdges)
                {
                    foreach (Line3D triangleEdge in triangleEdges)
                    {
                        // A non-null result means the two segments meet; the first match ends the
                        // search.
                        if (ILine3DExtensions.SegmentIntersection(boxEdge, triangleEdge, true, null) != null)
                        {
                            return true;
                        }
                    }
                }
            }

            return false;
        }
    }
}
