using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Media.Media3D;
using Ab3d.Visuals;
using Ab3d.Meshes;
using IXRARIX.Core.Geometry;
using IXRARIX.Core.Interfaces;
using IXRARIX.Core.Engineering;
using IXRARIX.UI.Filters;
using IXRARIX.Core.Units;
using IXRARIX.Data;
using IXRARIX.Core.Utility;
using Ab3d.Utilities;
using System.Xml.Linq;
using System.Windows.Controls;
using Ab3d.DirectX;
using IXRARIX.UI.Controls;
using Point3D = System.Windows.Media.Media3D.Point3D;
using Vector3D = System.Windows.Media.Media3D.Vector3D;
using Quaternion = System.Windows.Media.Media3D.Quaternion;
using CorePoint3D = IXRARIX.Core.Geometry.Point3D;
using CoreVector3D = IXRARIX.Core.Geometry.Vector3D;

namespace IXRARIX.UI.Graphics
{
    /// <summary>
    /// Subclasses supply InitializeClass, Preferences, Filter, ActiveViewType, DrawingBrush,
    /// AssignMaterial and the other abstract members. The constructor calls InitializeClass before
    /// it assigns any other field, and the refresh paths below read Filter, Preferences and
    /// DrawingBrush freely, so those members must be usable as soon as InitializeClass has
    /// returned.
    /// </summary>
    public abstract class BaseVisual3D : ModelVisual3D, IVisual
    {
        #region static fields

        #region static constants
        
        /// <summary>
        /// These colours are only read by UpdateStaticObjects. Changing them has no visible effect
        /// until that method runs again, either directly or through the preferences-changed event
        /// hooked in the static constructor.
        /// </summary>
        public static Color selectedMaterialColor;
        public static Color highlightedColor;

        /// <summary>
        /// AdornerPixelSize is an int, so the pyramid offset built from it in UpdateStaticObjects
        /// uses integer division; a size of 10 gives an offset of -3, not -3.33.
        /// </summary>
        public static Color adornerColor;
        public static int AdornerPixelSize;

        /// <summary>
        /// Arrow length and line thickness are in pixel units. The meshes are built at this size
        /// and later multiplied by BaseGraphics.PixelSize through the transforms made in
        /// CreateArrowTransformWOTranslate, so they keep a constant on-screen size.
        /// </summary>
        public static int loadArrowPixelLength;
        public static int loadArrowPixelLineThickness;
        public static int maximumLoadArrowCount = 7;

        /// <summary>
        /// Thickness of the shared UnitLine mesh; like the arrow sizes, it only takes effect when
        /// UpdateStaticObjects rebuilds that mesh.
        /// </summary>
        public static int lineThickness = 3;
        protected static double FramingCxnShiftFactor = 6.0;
        #endregion

        #region core public fields (supporting stuff)

        public const double smallestArrowLengthScale = 0.3; // 30% of the scaled arrow size as controlled by the user

        /// <summary>
        /// Registry of every visual that joined a non-instanced layer through AddToLayer. The
        /// static bulk operations (ClearAllVisuals, CreateVisualGeometry, UpdateVisualMaterial,
        /// UpdateFilterVisibilities, UpdatePixelSizeTransform, HighlightedVisual) iterate only this
        /// list, and RemoveVisual takes an instance back out.
        /// </summary>
        private static List<BaseVisual3D> CurrentObjectList = new List<BaseVisual3D>();

        /// <summary>
        /// A null selectedMaterialBrush is the sign that UpdateStaticObjects has never run; both
        /// the BaseVisual3D constructor and every PreferenceData constructor test it before reading
        /// the static brushes.
        /// </summary>
        protected static SolidColorBrush selectedMaterialBrush = null;
        protected static SolidColorBrush highlightedMaterial = null;
        public static SolidColorBrush AdornerBrush = null;

        /// <summary>
        /// Drives DrawingQuality, which in turn chooses the content group, the current transform
        /// and whether the transparent material path is taken.
        /// </summary>
        protected VisualObjectType mObjectType;

        /// <summary>
        /// Frozen so that one instance can sit in many Transform3DGroups at once. It is the
        /// selection transform of unselected objects and also an inert placeholder inside line
        /// transforms.
        /// </summary>
        protected static ScaleTransform3D IdentityScaleTransform = 
            new ScaleTransform3D(1.0,1.0,1.0).Tee(st => st.Freeze());

        /// <summary>
        /// Shared instances returned by GetVector; a caller that mutates the returned vector
        /// changes the value every later caller receives.
        /// </summary>
        protected static CoreVector3D xVector = new CoreVector3D(1.0, 0.0, 0.0);
        protected static CoreVector3D yVector = new CoreVector3D(0.0, 1.0, 0.0);
        protected static CoreVector3D zVector = new CoreVector3D(0.0, 0.0, 1.0);

        protected static CoreVector3D negXVector = new CoreVector3D(-1.0, 0.0, 0.0);
        protected static CoreVector3D negYVector = new CoreVector3D(0.0, -1.0, 0.0);
        protected static CoreVector3D negZVector = new CoreVector3D(0.0, 0.0, -1.0);

        /// <summary>
        /// Gray box at 35% opacity used as the Content of every SnapPoint. It is frozen so that all
        /// snap points can share it.
        /// </summary>
        protected static GeometryModel3D InvisibleAdorner = null;
        /// <summary>
        /// Pyramid adorner drawn with AdornerBrush; unlike the other shared models it is not
        /// frozen.
        /// </summary>
        public static GeometryModel3D ShapeAdorner = null;

        /// <summary>
        /// Both lines run one unit along +Z from the origin. CreateLineTransform and its variants
        /// stretch them by the segment length, rotate them onto the segment and scale their
        /// thickness by the pixel size.
        /// </summary>
        protected static MeshGeometry3D UnitLine = null;
        protected static MeshGeometry3D LoadUnitLine = null;

        /// <summary>
        /// Normal-size load glyphs built in local space along the Z axis; the load helpers pick one
        /// per arrow by the sign of the value and by DrawLoadsAway.
        /// </summary>
        protected static MeshGeometry3D PosMomentArc = null;
        protected static MeshGeometry3D NegMomentArc = null;
        protected static MeshGeometry3D PosLoadArrow = null;
        protected static MeshGeometry3D NegLoadArrow = null;
        protected static MeshGeometry3D DownNegLoadArrow = null;
        protected static MeshGeometry3D UpPosLoadArrow = null;

        /// <summary>
        /// Same shapes as the normal glyphs, with 1.25 times the length and 1.5 times the line
        /// thickness.
        /// </summary>
        protected static MeshGeometry3D EnlargedPosMomentArc = null;
        protected static MeshGeometry3D EnlargedNegMomentArc = null;
        protected static MeshGeometry3D EnlargedPosLoadArrow = null;
        protected static MeshGeometry3D EnlargedNegLoadArrow = null;

        /// <summary>
        /// Tiled clones of the DesignContourBar brushes, set by UpdateStaticBrushes; they stay null
        /// until that bar has created its brushes.
        /// </summary>
        protected static DrawingBrush ungroupedBrush;
        protected static DrawingBrush errorBrush;

        #endregion
        #endregion

        #region member fields

        /// <summary>
        /// Line-view parts; lineViewVisuals becomes Content when DrawingQuality is a line-view
        /// quality.
        /// </summary>
        protected GeometryModel3D lineViewLines;
        protected GeometryModel3D lineViewPlane;
        protected Model3DGroup lineViewVisuals;
        protected VisualTransform lineViewTransform;

        /// <summary>
        /// Current material. SetMaterial replaces it, and AssignMaterials pushes it onto all parts
        /// only when the reference actually changed.
        /// </summary>
        protected DiffuseMaterial myMaterial;

        /// <summary>
        /// Picture-view parts; pictureViewVisuals becomes Content when DrawingQuality is a
        /// picture-view quality.
        /// </summary>
        protected GeometryModel3D pictureViewLines;
        protected GeometryModel3D pictureViewObject;
        protected Model3DGroup pictureViewVisuals;
        protected VisualTransform pictureViewTransform;

        /// <summary>
        /// Set even for layers with instanced geometry, so RemoveFromLayers can still route removal
        /// through RemoveInstancedVisual.
        /// </summary>
        protected GraphicObjectLayer myLayer;
        protected BaseData dataObject;

        /// <summary>
        /// Child visuals that follow this one: they are added to and removed from the same layer,
        /// and Update, SetTransformation, UpdateSelection and RemoveVisual recurse into them.
        /// </summary>
        private List<BaseVisual3D> visualChildren = new List<BaseVisual3D>();
        /// <summary>
        /// Extra transforms owned by this visual; RemoveVisual clears each of them through
        /// VisualTransform.ClearTransform.
        /// </summary>
        protected List<VisualTransform> additionalVisualTransforms = new List<VisualTransform>();

        /// <summary>
        /// Each pixel dictionary maps a model to the position, inside its Transform3DGroup, of the
        /// child that UpdatePixelSizeTransform must replace when the pixel size changes. The XY map
        /// gets a scale of (p, p, 1), the Y map (1, p, 1), the Z map (1, 1, p) and the All map (p,
        /// p, p). Registration uses Dictionary.Add, so a model registered twice throws; clear its
        /// entries with ClearPixelTransformations(model) before rebuilding its transform.
        /// </summary>
        private Dictionary<GeometryModel3D, int> mPixelXYTransformations
              = new Dictionary<GeometryModel3D, int>();
        private Dictionary<GeometryModel3D, int> mPixelYTransformations
              = new Dictionary<GeometryModel3D, int>();
        private Dictionary<GeometryModel3D, int> mPixelZTransformations
              = new Dictionary<GeometryModel3D, int>();
        private Dictionary<GeometryModel3D, int> mPixelAllTransformations
              = new Dictionary<GeometryModel3D, int>();
        /// <summary>
        /// Offset entries hold the child index, the offset in pixels and its direction, so the
        /// translation can be recomputed as pixels times the current pixel size.
        /// </summary>
        private Dictionary<GeometryModel3D, Tuple<int, double, Vector3D>> mPixelOffsetTransformations
              = new Dictionary<GeometryModel3D, Tuple<int, double, Vector3D>>();
        /// <summary>
        /// Sloped entries hold both end points, the offset direction and the start and end pixel
        /// offsets, because a sloped line is rebuilt whole by CreateSlopedLineTransform instead of
        /// having one slot patched.
        /// </summary>
        private Dictionary<GeometryModel3D, Tuple<Point3D, Point3D, Vector3D, double, double>> mPixelSlopedTransformations
              = new Dictionary<GeometryModel3D, Tuple<Point3D, Point3D, Vector3D, double, double>>();

        /// <summary>
        /// When set, SetMaterial uses this brush instead of DrawingBrush for unselected objects,
        /// and for selected non-model objects in highlight view mode.
        /// </summary>
        protected Brush mGradientBrush = null;
        /// <summary>
        /// Affects only lineViewPlane: when true the plane's back face gets the same material,
        /// otherwise its BackMaterial is cleared.
        /// </summary>
        protected bool mAssignBackMaterial = false;


        #endregion

        #region constructor, destructor and form

        /// <summary>
        /// Runs once per AppDomain before the first use of the type, so every later preferences
        /// change rebuilds the shared meshes and brushes.
        /// </summary>
        static BaseVisual3D()
        {
            BaseGraphics.PreferencesChangedEvent += OnPreferencesChange;
        }

        /// <summary>
        /// Event handler; the sender and arguments are ignored and everything static is rebuilt.
        /// </summary>
        private static void OnPreferencesChange(object sender, EventArgs args)
        {
            UpdateStaticObjects();
        }

        /// <summary>
        /// Rebuilds all shared brushes, meshes and adorners from the current static settings. The
        /// fields are replaced with new objects rather than mutated, so models that already
        /// reference the previous meshes keep them until their geometry is rebuilt.
        /// </summary>
        public static void UpdateStaticObjects()
        {
            // A new brush is created each time so an older, possibly frozen brush held by existing
            // PreferenceData values is not touched.
            selectedMaterialBrush = new SolidColorBrush(selectedMaterialColor);
            selectedMaterialBrush.Opacity = 0.8;
            highlightedMaterial = new SolidColorBrush(highlightedColor);

            // Must be built before ShapeAdorner below, whose material wraps this brush.
            AdornerBrush = new SolidColorBrush(adornerColor);

            // A unit length along +Z lets CreateLineTransform set the true length with a single Z
            // scale equal to the segment length.
            UnitLine = Line(new Point3D(0.0, 0.0, 0.0), new Point3D(0.0, 0.0, 1.0), lineThickness);
            // Freezing the collections and the mesh lets one mesh be shared by many
            // GeometryModel3D instances without change tracking.
            UnitLine.Positions.Freeze();
            UnitLine.TriangleIndices.Freeze();
            UnitLine.Freeze();


            // Load lines use the load-arrow thickness so that bounding lines match the arrow
            // shafts.
            LoadUnitLine = Line(new Point3D(0.0, 0.0, 0.0), new Point3D(0.0, 0.0, 1.0),
                                        loadArrowPixelLineThickness);
            LoadUnitLine.Positions.Freeze();
            LoadUnitLine.TriangleIndices.Freeze();
            LoadUnitLine.Freeze();

            // Moment arcs differ only in their normal: +Z for positive moments, -Z for negative
            // ones, which mirrors the direction of the arc.
            PosMomentArc = ArcArrow(new Vector3D(0.0, 0.0, 1.0), loadArrowPixelLength,
                                                 loadArrowPixelLineThickness);
            PosMomentArc.Freeze();

            NegMomentArc = ArcArrow(new Vector3D(0.0, 0.0, -1.0), loadArrowPixelLength,
                                                 loadArrowPixelLineThickness);
            NegMomentArc.Freeze();

            // Not reversed: the shaft runs from the origin to (0, 0, length) with the head at the
            // far end.
            PosLoadArrow = Arrow(new Vector3D(0.0, 0.0, 1.0), loadArrowPixelLength,
                                                 loadArrowPixelLineThickness);
            PosLoadArrow.Freeze();

            // Reversed: the lathe runs from (0, 0, length) back to the origin, so the head sits at
            // the origin and the arrow points at the load line.
            NegLoadArrow = Arrow(new Vector3D(0.0, 0.0, 1.0), loadArrowPixelLength,
                                                 loadArrowPixelLineThickness, true);
            NegLoadArrow.Freeze();

            // Direction -Z and not reversed: the shaft runs from the origin to (0, 0, -length)
            // with the head at that end.
            DownNegLoadArrow = Arrow(new Vector3D(0.0, 0.0, -1.0), loadArrowPixelLength,
                                                        loadArrowPixelLineThickness);
            DownNegLoadArrow.Freeze();

            // Direction -Z and reversed: the shaft starts at (0, 0, -length) and the head ends at
            // the origin.
            UpPosLoadArrow = Arrow(new Vector3D(0.0, 0.0, -1.0), loadArrowPixelLength,
                                                        loadArrowPixelLineThickness, true);
            UpPosLoadArrow.Freeze();

            // Enlarged variants: with an arrow length of 40 and thickness of 2 they are built 50
            // long and 3 thick.
            EnlargedPosMomentArc = ArcArrow(new Vector3D(0.0, 0.0, 1.0), loadArrowPixelLength * 1.25,
                                                             loadArrowPixelLineThickness * 1.5);
            EnlargedPosMomentArc.Freeze();

            EnlargedNegMomentArc = ArcArrow(new Vector3D(0.0, 0.0, -1.0), loadArrowPixelLength * 1.25,
                                                             loadArrowPixelLineThickness * 1.5);
            EnlargedNegMomentArc.Freeze();

            EnlargedPosLoadArrow = Arrow(new Vector3D(0.0, 0.0, 1.0), loadArrowPixelLength * 1.25,
                                                             loadArrowPixelLineThickness * 1.5);
            EnlargedPosLoadArrow.Freeze();

            EnlargedNegLoadArrow = Arrow(new Vector3D(0.0, 0.0, 1.0), loadArrowPixelLength * 1.25,
                                                             loadArrowPixelLineThickness * 1.5, true);
            EnlargedNegLoadArrow.Freeze();

            // The pyramid is shifted down by a third of the adorner size, computed with integer
            // division as noted on AdornerPixelSize.
            var pm = new PyramidMesh3D(new Point3D(0.0, -AdornerPixelSize / 3, 0.0), 
                                       new Size3D(AdornerPixelSize, AdornerPixelSize, AdornerPixelSize));

            ShapeAdorner = new GeometryModel3D();
            ShapeAdorner.Geometry = pm.Geometry;
            ShapeAdorner.Material = new DiffuseMaterial(AdornerBrush);

            // A box of the adorner size with one segment per side; the resulting model is frozen
            // below so every SnapPoint can share it.
            double siz = AdornerPixelSize;
            var cm = new BoxMesh3D(new Point3D(), new Size3D(siz, siz, siz), 1, 1, 1);

            InvisibleAdorner = new GeometryModel3D();
            InvisibleAdorner.Geometry = cm.Geometry;
            InvisibleAdorner.Geometry.Freeze();
            // The material and the model are frozen separately; a frozen GeometryModel3D requires
            // its material and geometry to be frozen or freezable.
            var invisibleMaterial = new DiffuseMaterial(new SolidColorBrush(Colors.Gray) { Opacity = 0.35 });
            invisibleMaterial.Freeze();
            InvisibleAdorner.Material = invisibleMaterial;
            InvisibleAdorner.Freeze();

            //
            // Static brushes
            //

            if (DesignContourBar.UngroupedBrush != null)
            {
                // Skipped while DesignContourBar has no ungrouped brush, because
                // UpdateStaticBrushes clones both of its brushes and would fail on null.
                UpdateStaticBrushes();
            }

            return;
        }

        /// <summary>
        /// Clones so that changing tile settings leaves the source brushes untouched. A relative
        /// viewport of 0.5 by 0.5 repeats the pattern twice in each direction across every model's
        /// bounding box.
        /// </summary>
        public static void UpdateStaticBrushes()
        {
            ungroupedBrush = DesignContourBar.UngroupedBrush.Clone();
            ungroupedBrush.TileMode = TileMode.Tile;
            ungroupedBrush.Viewport = new System.Windows.Rect(new Size(0.5, 0.5));
            ungroupedBrush.ViewportUnits = BrushMappingMode.RelativeToBoundingBox;

            errorBrush = DesignContourBar.ErrorBrush.Clone();
            errorBrush.TileMode = TileMode.Tile;
            errorBrush.Viewport = new System.Windows.Rect(new Size(0.5, 0.5));
            errorBrush.ViewportUnits = BrushMappingMode.RelativeToBoundingBox;
        }

        /// <summary>
        /// The order matters: InitializeClass runs first, before dataObject, Content or the type
        /// are set, so overrides must not rely on them. Visuals in layers with instanced geometry
        /// only remember the layer; they never join that layer's Children or CurrentObjectList, so
        /// static bulk updates skip them.
        /// </summary>
        public BaseVisual3D(BaseData o, VisualObjectType type, GraphicObjectLayer layer)
        {
            // Field initializers, including mySelectionTransform and mWireFrame, have already run
            // by this point even though they are declared at the end of the class.
            InitializeClass();

            dataObject = o;
            Content = new GeometryModel3D();
            mObjectType = type;

            // Lazily builds the shared meshes and brushes for the first visual created.
            if (selectedMaterialBrush == null)
            {
                UpdateStaticObjects();
            }

            // Preferences is abstract and is read here, after InitializeClass, so a subclass can
            // prepare it there.
            myMaterial = GetMaterial(Preferences.NormalBrush);

            // gUID is a static counter, so muID is 1 for the first visual, 2 for the second and so
            // on, never reused within the process.
            gUID++;
            muID = gUID;

            pictureViewVisuals = new Model3DGroup();
            lineViewVisuals = new Model3DGroup();
            // Only normal layers get the visual and its children added to their Children here.
            if (layer != null && !layer.HasInstancedGeometry)
            {
                AddToLayer(layer);
            }
            else
            {
                // Instanced layers handle display themselves; the reference is kept for
                // RemoveFromLayers.
                myLayer = layer;
            }

            return;
        }

        /// <summary>
        /// Tears the visual down children first, then drops it from the registry, clears its line,
        /// picture and extra transforms, deletes snap points, detaches from layers and finally
        /// tells the data object to reset its visual reference.
        /// </summary>
        public virtual void RemoveVisual()
        {
            // Children are removed recursively, so each child also clears its own transforms and
            // snap points.
            foreach (BaseVisual3D b in visualChildren)
            {
                b.RemoveVisual();
            }
            // Removing a visual that is not in the list is a no-op, so this is valid for visuals
            // in instanced layers too.
            CurrentObjectList.Remove(this);
            VisualTransform.ClearTransform(lineViewTransform);
            VisualTransform.ClearTransform(pictureViewTransform);
            foreach (VisualTransform t in additionalVisualTransforms)
            {
                VisualTransform.ClearTransform(t);
            }
            // SnapSnapPoints returns a new list, so deleting through it does not modify the
            // collection being enumerated.
            foreach (SnapPoint sp in SnapSnapPoints)
            {
                sp.Delete();
            }
            // Layer removal happens after the transforms are cleared; RemoveFromLayers is virtual,
            // so subclasses can widen what is detached.
            RemoveFromLayers();
            // Called last; dataObject must be non-null here.
            dataObject.ResetVisual();
            return;
        }

        #endregion

        #region properties

        /// <summary>
        /// Base visuals have no text; subclasses return labels, such as those built by GetArrowText
        /// and GetArcText.
        /// </summary>
        public virtual List<GraphicText> Text
        {
            get { return null; }
        }

        /// <summary>
        /// Pushes myMaterial onto every part that exists. Solid parts (pictureViewObject and
        /// lineViewPlane) get it directly, while line models and group members go through the
        /// abstract AssignMaterial, which lets a subclass choose a different material for them.
        /// </summary>
        protected virtual void AssignMaterials()
        {
            // Assign materials to all of the visuals

            if (pictureViewObject != null)
            {
                // The picture-view solid always takes myMaterial itself, unlike the line models.
                pictureViewObject.Material = myMaterial;
            }
            if (pictureViewLines != null)
            {
                AssignMaterial(pictureViewLines);
            }
            if(pictureViewVisuals != null)
            {
                foreach (Model3D m3 in pictureViewVisuals.Children)
                {
                    AssignMaterial(m3);
                }
            }

            // Line-view models use AssignMaterial, the same as the picture-view line models above.
            if (lineViewLines != null)
            {
                AssignMaterial(lineViewLines);
            }
            if (lineViewVisuals != null && lineViewVisuals.Children.Count > 0)
            {
                foreach (Model3D m3 in lineViewVisuals.Children)
                {
                    AssignMaterial(m3);
                }
            }
            // The plane's back face depends on mAssignBackMaterial; clearing it otherwise leaves
            // the back face with no material.
            if (lineViewPlane != null)
            {
                lineViewPlane.Material = myMaterial;
                if (mAssignBackMaterial)
                {
                    lineViewPlane.BackMaterial = myMaterial;
                }
                else
                {
                    lineViewPlane.BackMaterial = null;
                }
            }

            // Content is usually one of the two view groups already handled above, so their
            // children receive AssignMaterial again here; when Content is a single model it is
            // handled directly.
            if (Content != null)
            {
                //
                // If this is a model 3d group, assign all of the children
                //
                if (Content is Model3DGroup)
                {
                    foreach (Model3D mc in (Content as Model3DGroup).Children)
                    {
                        AssignMaterial(mc);
                    }
                }
                else
                {
                    AssignMaterial(Content);
                }
            }

        }

        /// <summary>
        /// Exposes the backing list itself, so a subclass that assigns a new list replaces what
        /// recursion and layer handling see.
        /// </summary>
        protected List<BaseVisual3D> VisualChildren { get { return visualChildren; } set { visualChildren = value; } }

        public BaseData DataObject { get { return dataObject; } }
        public VisualObjectType ObjectType { get { return mObjectType; } set { mObjectType = value; } }
        /// <summary>
        /// Only PICTURE_VIEW_QUALITY picks the picture-view transform; transparent picture view,
        /// line views and invisible quality all return lineViewTransform.
        /// </summary>
        public VisualTransform CurrentTransform
        {
            get
            {
                // DrawingQuality is recomputed on every read, so this result can change between
                // calls when the view or the filter changes.
                switch (DrawingQuality)
                {
                    case GraphicObjectLayer.DrawingQualityType.PICTURE_VIEW_QUALITY:
                        return pictureViewTransform;

                    default:
                        return lineViewTransform;
                }
            }
        }

        public Material Material { get { return myMaterial; } }

        #endregion

        #region visual creation

        /// <summary>
        /// Quality declared by the subclass itself; the load helpers use it to decide whether to
        /// draw the extra line along the member.
        /// </summary>
        public abstract GraphicQuality ModelDrawingQuality { get; }

        /// <summary>
        /// True only in the two transparent qualities, which DrawingQuality gives to model objects
        /// outside the Model and Design views.
        /// </summary>
        public bool IsTransparent
        {
            get
            {
                return this.DrawingQuality == GraphicObjectLayer.DrawingQualityType.TRANSPARENT_LINE_VIEW_QUALITY || this.DrawingQuality == GraphicObjectLayer.DrawingQualityType.TRANSPARENT_PICTURE_VIEW_QUALITY;
            }
        }

        /// <summary>
        /// Reads the cached material state, so it reflects the last SetMaterial call, not the
        /// current brushes.
        /// </summary>
        public bool IsHighlighted
        {
            get
            {   
                return materialState == CurrentMaterialState.HighlightMaterial;
            }
        }

        /// <summary>
        /// Model objects are drawn transparent outside the model and design views. Result and design
        /// objects are always opaque. Unknown types are invisible.
        /// </summary>
        protected GraphicObjectLayer.DrawingQualityType DrawingQuality
        {
            get
            {
                // Evaluated on each access from mObjectType, ActiveViewType and Filter;
                // RefreshGeometry, SetMaterial and UpdateSelection read it several times, so those
                // members must not change during one call.
                switch (mObjectType)
                {
                    // For example, a model object in the Results view with a picture-view filter
                    // gets TRANSPARENT_PICTURE_VIEW_QUALITY, and SetMaterial then gives it the
                    // hazy brush.
                    case VisualObjectType.MODEL_OBJECT:
                        {
                            if (ActiveViewType == GraphicMode.Model || ActiveViewType == GraphicMode.Design)
                            {
                                if (this.Filter.DrawingQuality == GraphicQuality.PICTURE_VIEW)
                                {
                                    return GraphicObjectLayer.DrawingQualityType.PICTURE_VIEW_QUALITY;
                                }
                                return GraphicObjectLayer.DrawingQualityType.LINE_VIEW_QUALITY;
                            }
                            else
                            {
                                if (this.Filter.DrawingQuality == GraphicQuality.PICTURE_VIEW)
                                {
                                    return GraphicObjectLayer.DrawingQualityType.TRANSPARENT_PICTURE_VIEW_QUALITY;
                                }
                                return GraphicObjectLayer.DrawingQualityType.TRANSPARENT_LINE_VIEW_QUALITY;
                            }
                        }
                    // Result and design objects ignore the active view; only the filter's quality
                    // chooses between picture and line view.
                    case VisualObjectType.RESULT_OBJECT:
                        {
                            if (Filter.DrawingQuality == GraphicQuality.PICTURE_VIEW)
                            {
                                return GraphicObjectLayer.DrawingQualityType.PICTURE_VIEW_QUALITY;
                            }
                            return GraphicObjectLayer.DrawingQualityType.LINE_VIEW_QUALITY;
                        }
                    case VisualObjectType.DESIGN_OBJECT:
                        {
                            if (Filter.DrawingQuality == GraphicQuality.PICTURE_VIEW)
                            {
                                return GraphicObjectLayer.DrawingQualityType.PICTURE_VIEW_QUALITY;
                            }
                            return GraphicObjectLayer.DrawingQualityType.LINE_VIEW_QUALITY;
                        }
                    // Any other type value is invisible quality, so RefreshGeometry leaves Content
                    // and the wire frame untouched.
                    default:
                        return GraphicObjectLayer.DrawingQualityType.INVISIBLE_QUALITY;
                }
            }
        }

        /// <summary>
        /// Returns Content.Bounds when it is not empty; otherwise, for a group, it walks every
        /// GeometryModel3D underneath and unions their bounds.
        /// </summary>
        public Rect3D Bounds
        {
            get
            {
                //
                // have to deal with 3D group first
                //
                if (Content.Bounds.IsEmpty)
                {
                    //
                    // get the bounds by going thru the bounds of 
                    // all of the geometry models
                    //
                    if (Content is Model3DGroup)
                    {
                        // Starts from a default Rect3D and unions each non-empty child bound into
                        // it.
                        Rect3D r = new Rect3D();
                        GetGeometryModelBounds(Content as Model3DGroup, ref r);

                        return r;
                    }
                    else
                    {
                        return Rect3D.Empty;
                    }
                }
                else
                {
                    return Content.Bounds;
                }


            }
        }

        /// <summary>
        /// Recurses through nested groups; models with empty bounds are skipped so they cannot
        /// widen the result.
        /// </summary>
        private void GetGeometryModelBounds(Model3DGroup group, ref Rect3D rect)
        {
            foreach (Model3D child in group.Children)
            {
                if (child is GeometryModel3D)
                {
                    GeometryModel3D cm = child as GeometryModel3D;
                    if (!cm.Bounds.IsEmpty)
                    {
                        // GeometryModel3D.Bounds already includes the model's own Transform, so
                        // transformed positions are what get unioned.
                        rect.Union(cm.Bounds);
                    }
                }
                else if (child is Model3DGroup)
                {
                    GetGeometryModelBounds(child as Model3DGroup, ref rect);
                }
            }
        }

        /// <summary>
        /// Flattens the vertices of Content and of every ModelVisual3D child into one collection,
        /// in the same order TriangleIndices uses, so the two can form a single mesh.
        /// </summary>
        public Point3DCollection Positions
        {
            get
            {
                Point3DCollection p3 = new Point3DCollection();
                GetGeometryModelPositions(Content, ref p3);
                // Children include SnapPoint visuals, whose adorner box vertices are collected as
                // well. Transforms set on child visuals are not applied.
                foreach (Visual3D v in Children)
                {
                    if (v is ModelVisual3D)
                    {
                        GetGeometryModelPositions((v as ModelVisual3D).Content, ref p3);
                    }
                }
                return p3;
            }
        }

        /// <summary>
        /// Applies only each GeometryModel3D's own Transform; transforms on enclosing Model3DGroups
        /// are not applied, and non-mesh geometries are skipped.
        /// </summary>
        private void GetGeometryModelPositions(Model3D model, ref Point3DCollection coll)
        {
            if (model is Model3DGroup)
            {
                foreach (Model3D child in (model as Model3DGroup).Children)
                {
                    if (child is GeometryModel3D)
                    {
                        GeometryModel3D cm = child as GeometryModel3D;
                        if (cm.Geometry is MeshGeometry3D)
                        {
                            var mg = cm.Geometry as MeshGeometry3D;
                            foreach (Point3D pt in mg.Positions)
                            {
                                // Every vertex goes through the model's transform, so pixel and
                                // rotation transforms are baked into the returned coordinates.
                                Point3D t = cm.Transform.Transform(pt);
                                coll.Add(t);
                            }
                        }
                    }
                    else if (child is Model3DGroup)
                    {
                        GetGeometryModelPositions(child, ref coll);
                    }
                }
            }
            else if (model is GeometryModel3D)
            {
                GeometryModel3D cm = model as GeometryModel3D;
                if (cm.Geometry is MeshGeometry3D)
                {
                    var mg = cm.Geometry as MeshGeometry3D;
                    foreach (Point3D pt in mg.Positions)
                    {
                        Point3D t = cm.Transform.Transform(pt);
                        coll.Add(t);
                    }
                }
            }
        }
        /// <summary>
        /// Running vertex offset shared between TriangleIndices and GetGeometryModelIndices; it is
        /// reset at the start of each TriangleIndices read.
        /// </summary>
        int triangleCounter = 0;

        /// <summary>
        /// Rebuilds indices over the same traversal as Positions, shifting each mesh's indices by
        /// the number of vertices already emitted.
        /// </summary>
        public Int32Collection TriangleIndices
        {
            get
            {

                // Without this reset a second read would keep offsetting from the previous total.
                triangleCounter = 0;
                Int32Collection i3 = new Int32Collection();
                GetGeometryModelIndices(Content, ref i3);
                foreach (Visual3D v in Children)
                {
                    if (v is ModelVisual3D)
                    {
                        GetGeometryModelIndices((v as ModelVisual3D).Content, ref i3);
                    }
                }
                return i3;
            }
        }

        /// <summary>
        /// Mirrors GetGeometryModelPositions branch for branch; if the two traversals ever differ,
        /// the indices stop matching the positions.
        /// </summary>
        private void GetGeometryModelIndices(Model3D model, ref Int32Collection coll)
        {
            if (model is Model3DGroup)
            {
                foreach (Model3D child in (model as Model3DGroup).Children)
                {
                    if (child is GeometryModel3D)
                    {
                        GeometryModel3D cm = child as GeometryModel3D;
                        if (cm.Geometry is MeshGeometry3D)
                        {
                            var mg = cm.Geometry as MeshGeometry3D;
                            foreach (int pt in mg.TriangleIndices)
                            {
                                // For example, if the first mesh had 4 positions, index 0 of the
                                // second mesh becomes 4, pointing at its first vertex in the
                                // flattened Positions.
                                coll.Add(pt + triangleCounter);
                            }
                            // Advances by the vertex count, not the index count, because indices
                            // address vertices.
                            triangleCounter += mg.Positions.Count;
                        }
                    }
                    else if (child is Model3DGroup)
                    {
                        GetGeometryModelIndices(child, ref coll);
                    }
                }
            }
            else if (model is GeometryModel3D)
            {
                GeometryModel3D cm = model as GeometryModel3D;
                if (cm.Geometry is MeshGeometry3D)
                {
                    var mg = cm.Geometry as MeshGeometry3D;
                    foreach (int pt in mg.TriangleIndices)
                    {
                        coll.Add(pt + triangleCounter);
                    }
                    triangleCounter += mg.Positions.Count;
                }
            }
        }


        /// <summary>
        /// Installs a replacement brush; resetting the state to UnAssigned keeps SetMaterial from
        /// skipping a branch because the previous state already matched.
        /// </summary>
        public void ReplaceNormalBrush(Brush brush)
        {
            mGradientBrush = brush;
            // Without this reset an object already in GradientMaterial state would keep its old
            // gradient material.
            materialState = CurrentMaterialState.UnAssigned;
            SetMaterial();
        }

        /// <summary>
        /// Detaches registered visuals from each distinct layer they used, empties the registry and
        /// finally clears every VisualTransform through the static ClearTransforms.
        /// </summary>
        public static void ClearAllVisuals()
        {
            // Distinct prevents a layer shared by many visuals from being cleared repeatedly.
            foreach (var v in CurrentObjectList.Select(ob => ob.myLayer).Distinct())
            {
                ClearChildren(v);
            }
            // The registry is emptied directly, so RemoveVisual is not run per visual and their
            // data objects are not reset here.
            CurrentObjectList.Clear();
            while (CurrentObjectList.Count > 0)
            {
                var temp = CurrentObjectList[0];
                if (temp == null)
                {
                    CurrentObjectList.RemoveAt(0);
                    continue;
                }

                temp.RemoveVisual();
            }

            // Runs after the layers are cleared, releasing all transforms at once rather than per
            // visual.
            VisualTransform.ClearTransforms();
        }

        /// <summary>
        /// Recurses into nested GraphicObjectLayers first, then removes only the BaseVisual3D
        /// children of this layer; the nested layers themselves stay attached.
        /// </summary>
        private static void ClearChildren(GraphicObjectLayer layer)
        {
            // Only recursion happens here, so layer.Children is not modified during this
            // enumeration.
            foreach (Visual3D child in layer.Children)
            {
                if (child is GraphicObjectLayer)
                {
                    // Get rid of the graphics and layers directly included in this layer
                    ClearChildren((GraphicObjectLayer)child);
                }
            }

            // Don't break through layer abstractions, which are eligible to be ripped
            // off by a "parent" layer and attached to another all typically for instancing,
            // instead, delete contained children and layers recursively
            foreach (var bVisual in layer.Children.Where(c => c is BaseVisual3D).ToList())
            {
                // The removal runs over a ToList snapshot, because removing from Children while
                // enumerating it directly would throw.
                layer.Children.Remove(bVisual);
            }
        }

        /// <summary>
        /// Counts only registered visuals, not those in instanced layers.
        /// </summary>
        public static int VisualCount()
        {
            return CurrentObjectList.Count;
        }

        /// <summary>
        /// For every registered visual of the given type, rebuilds geometry and transforms and then
        /// reselects material and selection scaling.
        /// </summary>
        public static void CreateVisualGeometry(VisualObjectType type)
        {
            // Iterates a copy so that the registry may change during the calls.
            foreach (BaseVisual3D ob in CurrentObjectList.ToList())
            {
                if (ob.ObjectType == type)
                {
                    ob.RefreshGeometry();
                    // Forces UpdateSelection's SetMaterial call to choose a material again even if
                    // the state already matches.
                    ob.materialState = CurrentMaterialState.UnAssigned;
                    ob.UpdateSelection();
                }
            }
        }

        /// <summary>
        /// Like CreateVisualGeometry but without the geometry rebuild, for changes that only affect
        /// brushes.
        /// </summary>
        public static void UpdateVisualMaterial(VisualObjectType type)
        {
            foreach (BaseVisual3D ob in CurrentObjectList.ToList())
            {
                if (ob.ObjectType == type)
                {
                    ob.materialState = CurrentMaterialState.UnAssigned;
                    ob.UpdateSelection();
                }
            }
        }

        /// <summary>
        /// Iterates an array copy of the registry so visibility updates may add or remove visuals
        /// safely during the loop.
        /// </summary>
        public static void UpdateFilterVisibilities()
        {
            foreach (BaseVisual3D v in CurrentObjectList.ToArray())
            {
                v.UpdateFilterVisibility();
            }
        }

        /// <summary>
        /// SetMaterial applies visibility: when FilterVisible is false it collapses the visual with
        /// the zero transform and returns.
        /// </summary>
        public virtual void UpdateFilterVisibility()
        {
            this.SetMaterial();
        }

        /// <summary>
        /// The full refresh: rejoin the layer if needed, mark the transform stale, rebuild geometry
        /// and transforms, pick the material and repeat for every child.
        /// </summary>
        public virtual void Update()
        {
            // Restores layer membership for a visual that was removed from its layer but not
            // destroyed.
            AddIfNotInLayer();
            // Set the changed flags so that geometry and transforms are recomputed
            if (CurrentTransform != null)
            {
                // Clearing HasBeenSet is what makes RefreshGeometry call SetTransformation;
                // without it transforms would only be rebuilt on first use.
                CurrentTransform.HasBeenSet = false;
            }

            // Must come before SetMaterial so the content group being given materials is the one
            // that will be shown.
            RefreshGeometry();
            SetMaterial();

            // Children are updated after the parent, so they see the parent's new Content and
            // transform.
            foreach (BaseVisual3D bv in visualChildren)
            {
                bv.Update();
            }

        }

        /// <summary>
        /// Puts the group that matches DrawingQuality into Content, shows the wire frame only in
        /// picture view when it has at least two positions, and rebuilds transforms when the
        /// current one is marked stale.
        /// </summary>
        protected virtual void RefreshGeometry()
        {
            // Picture and transparent picture qualities share the picture-view group; transparency
            // comes from the material, not from the geometry.
            if (DrawingQuality == GraphicObjectLayer.DrawingQualityType.PICTURE_VIEW_QUALITY ||
                DrawingQuality == GraphicObjectLayer.DrawingQualityType.TRANSPARENT_PICTURE_VIEW_QUALITY)
            {
                Debugging.AssertCondition(pictureViewVisuals != null, "picture view visuals do not exist");
                // Content is only reassigned when it changes, which avoids needless scene graph
                // updates.
                if (Content != pictureViewVisuals)
                {
                    Content = pictureViewVisuals;
                }
                // MultiLineVisual3D positions come in pairs, so fewer than two positions means
                // nothing to draw.
                if (mWireFrame.Positions != null && mWireFrame.Positions.Count() > 1)
                {
                    if (!Children.Contains(mWireFrame))
                    {
                        Children.Add(mWireFrame);
                    }
                    mWireFrame.IsVisible = true;
                }
                else
                {
                    mWireFrame.IsVisible = false;
                }
            }
            else if (DrawingQuality == GraphicObjectLayer.DrawingQualityType.LINE_VIEW_QUALITY ||
                     DrawingQuality == GraphicObjectLayer.DrawingQualityType.TRANSPARENT_LINE_VIEW_QUALITY)
            {
                Debugging.AssertCondition(lineViewVisuals != null, "line view visuals do not exist");
                if (Content != lineViewVisuals)
                {
                    Content = lineViewVisuals;
                }
                // In line views the wire frame is hidden and detached, so it does not remain in
                // the visual tree.
                if (mWireFrame.IsVisible || Children.Contains(mWireFrame))
                {
                    mWireFrame.IsVisible = false;
                    if (Children.Contains(mWireFrame))
                    {
                        Children.Remove(mWireFrame);
                    }
                }
            }

            // The null-conditional makes a missing CurrentTransform count as not stale, so
            // SetTransformation, which needs a non-null transform, is skipped.
            if (CurrentTransform?.HasBeenSet == false)
            {
                SetTransformation(ETGraphicChangeType.Everything);
            }
        }

        /// <summary>
        /// Everything re-enters itself as PixelSize and then as Selection, and each of those calls
        /// also recurses into the children; children therefore receive Everything, PixelSize and
        /// Selection calls in turn. In the shown code only the Selection branch changes this
        /// visual's own transforms.
        /// </summary>
        protected virtual void SetTransformation(ETGraphicChangeType type = ETGraphicChangeType.Everything)
        {
            // PixelSize is not handled directly here; the pixel-dependent slots are updated
            // globally by UpdatePixelSizeTransform.
            if (type == ETGraphicChangeType.Everything)
            {
                SetTransformation(ETGraphicChangeType.PixelSize);
                SetTransformation(ETGraphicChangeType.Selection);
            }
            else if (type == ETGraphicChangeType.Selection)
            {
                // Both view transforms are updated, so switching views later already shows the
                // right selection state; both must be non-null.
                lineViewTransform.UpdateSelection(dataObject.IsSelected);
                pictureViewTransform.UpdateSelection(dataObject.IsSelected);
            }

            // Every type of call reaches all descendants.
            foreach (BaseVisual3D bv in visualChildren)
            {
                bv.SetTransformation(type);
            }
            // Marks the transform fresh so the next RefreshGeometry skips this work;
            // CurrentTransform must be non-null here.
            CurrentTransform.HasBeenSet = true;
        }

        /// <summary>
        /// Updates the current transform's selection state and picks mySelectionTransform from the
        /// transform's flags, then reapplies material and recurses into children.
        /// </summary>
        public virtual void UpdateSelection()
        {
            // Transparent objects keep their previous selection transform, because in those
            // qualities they show neither selection scaling nor selection colour.
            if (CurrentTransform != null &&
                DrawingQuality != GraphicObjectLayer.DrawingQualityType.TRANSPARENT_LINE_VIEW_QUALITY &&
                DrawingQuality != GraphicObjectLayer.DrawingQualityType.TRANSPARENT_PICTURE_VIEW_QUALITY)
            {
                CurrentTransform.UpdateSelection(dataObject.IsSelected);
                // The flags are tested in priority order: big XY expander, small XY expander, all
                // expander, then shrink. An unselected object always reverts to
                // IdentityScaleTransform, while a transform with none of these flags leaves
                // mySelectionTransform unchanged.
                if ((CurrentTransform.Type & VisualTransform.ETTransformType.BIG_SELECTION_XY_EXPANDER) > 0)
                {
                    if (dataObject.IsSelected)
                    {
                        mySelectionTransform = VisualTransform.BigSelectionXYTransform;
                    }
                    else
                    {
                        mySelectionTransform = IdentityScaleTransform;
                    }
                }
                else if ((CurrentTransform.Type & VisualTransform.ETTransformType.SMALL_SELECTION_XY_EXPANDER) > 0)
                {
                    if (dataObject.IsSelected)
                    {
                        mySelectionTransform = VisualTransform.SmallSelectionXYTransform;
                    }
                    else
                    {
                        mySelectionTransform = IdentityScaleTransform;
                    }
                }
                else if ((CurrentTransform.Type & VisualTransform.ETTransformType.SELECTION_ALL_EXPANDER) > 0)
                {
                    if (dataObject.IsSelected)
                    {
                        mySelectionTransform = VisualTransform.SelectionAllTransform;
                    }
                    else
                    {
                        mySelectionTransform = IdentityScaleTransform;
                    }
                }
                else if ((CurrentTransform.Type & VisualTransform.ETTransformType.SELECTION_SHRINK_TRANSFORM) > 0)
                {
                    if (dataObject.IsSelected)
                    {
                        mySelectionTransform = VisualTransform.ShrinkAllTransform;
                    }
                    else
                    {
                        mySelectionTransform = IdentityScaleTransform;
                    }
                }
            }

            // SetMaterial runs even for transparent objects, so filter visibility and the hazy
            // material are still applied.
            SetMaterial();

            foreach (BaseVisual3D bv in VisualChildren)
            {
                bv.UpdateSelection();
            }
        }

        /// <summary>
        /// Replaces all snap points with points spread evenly along the edges of a closed outline,
        /// or along the single edge when p has two points. With pointCount 2, ratioIncrement is
        /// 1/3, so each edge gets points at a third and two thirds of its length, never at its
        /// ends.
        /// </summary>
        protected void CreateSnapPoints(List<Point3D> p, double pointCount)
        {
            // Deleting first releases each snap point's VisualTransform; the Children are not
            // modified in this loop.
            foreach (Visual3D v in Children)
            {
                if (v is SnapPoint)
                {
                    ((SnapPoint)v).Delete();
                }
            }
            // Removal walks backwards so the indices still to be visited stay valid.
            for (int i = Children.Count - 1; i >= 0; --i)
            {
                if (Children[i] is SnapPoint)
                {
                    Children.RemoveAt(i);
                }
            }

            // Counts below one mean no snap points, so the old ones stay removed.
            if (pointCount < 1.0)
            {
                return;
            }

            var snapLocations = new List<Point3D>();
            // pointCount is a double and the inner loop runs while j is less than it, so 1.5 gives
            // two points at 0.4 and 0.8 of the edge.
            double ratioIncrement = 1.0 / (pointCount + 1.0);
            int count = p.Count;
            for (int i = 0; i < count; ++i)
            {
                // A two-point outline is open; skipping i = 1 avoids a second point set on the
                // same segment traversed backwards.
                if (count == 2 && i == 1)
                {
                    continue; //open shape (beam and bar)
                }

                // Each edge runs from p[i] to the point before it, with p[0] pairing with the last
                // point to close the outline.
                Point3D start = p[i];
                Point3D end;
                if (i == 0)
                {
                    // For a two-point outline this is the only edge, from p[0] to p[1].
                    end = p[count - 1];
                }
                else
                {
                    end = p[i - 1];
                }

                // Converted to the core geometry type because PointAtRatio lives there.
                var line = new Line3D(new CorePoint3D(start.X, start.Y, start.Z), new CorePoint3D(end.X, end.Y, end.Z));
                double ratio = 0.0;
                // Ratios accumulate from zero, so the last point on each edge sits at pointCount
                // times ratioIncrement, short of the edge's end.
                for (int j = 0; j < pointCount; ++j)
                {
                    ratio += ratioIncrement;
                    var pt = line.PointAtRatio(ratio);
                    snapLocations.Add(new Point3D(pt.X, pt.Y, pt.Z));
                }
            }
            InsertSnapPoints(snapLocations);
        }

        /// <summary>
        /// Each point becomes a child SnapPoint visual; nothing is deduplicated, so shared corners
        /// or repeated input give repeated points.
        /// </summary>
        protected void InsertSnapPoints(List<Point3D> points)
        {
            foreach (Point3D pt in points)
            {
                var sp = new SnapPoint(pt);
                Children.Add(sp);
            }
        }

        /// <summary>
        /// Builds a fresh list of coordinates on every read by scanning Children.
        /// </summary>
        public List<Point3D> SnapPoints
        {
            get
            {
                var points = new List<Point3D>();
                foreach (Visual3D v in Children)
                {
                    if (v is SnapPoint)
                    {
                        points.Add(((SnapPoint)v).Point);
                    }
                }
                return points;
            }
        }

        /// <summary>
        /// Returns the SnapPoint objects themselves, a new list on every read, so callers may
        /// delete them while iterating.
        /// </summary>
        public List<SnapPoint> SnapSnapPoints
        {
            get
            {
                var points = new List<SnapPoint>();
                foreach (Visual3D v in Children)
                {
                    if (v is SnapPoint)
                    {
                        points.Add((SnapPoint)v);
                    }
                }
                return points;
            }
        }

        /// <summary>
        /// Same snap points exposed through IPoint3D, which SnapPoint implements via its X, Y and Z
        /// properties.
        /// </summary>
        public List<IPoint3D> SnapPointLocations
        {
            get
            {
                var points = new List<IPoint3D>();
                foreach (Visual3D v in Children)
                {
                    if (v is SnapPoint)
                    {
                        points.Add((SnapPoint)v);
                    }
                }
                return points;
            }
        }

        /// <summary>
        /// Dictionary.Add throws if the model is already registered in this map.
        /// </summary>
        protected void RegisterYTransformation(GeometryModel3D model, int index)
        {
            mPixelYTransformations.Add(model, index);
        }

        protected void RegisterZTransformation(GeometryModel3D model, int index)
        {
            mPixelZTransformations.Add(model, index);
        }

        protected void RegisterAllTransformation(GeometryModel3D model, int index)
        {
            mPixelAllTransformations.Add(model, index);
        }

        /// <summary>
        /// Forgets every pixel registration of this visual; call it before rebuilding all
        /// transforms so the Add calls do not throw on existing keys.
        /// </summary>
        protected void ClearPixelTransformations()
        {
            mPixelXYTransformations.Clear();
            mPixelYTransformations.Clear();
            mPixelZTransformations.Clear();
            mPixelAllTransformations.Clear();
            mPixelOffsetTransformations.Clear();
            mPixelSlopedTransformations.Clear();
        }

        /// <summary>
        /// Removes one model from every map; a null model is ignored, and models that are not
        /// registered are skipped.
        /// </summary>
        protected void ClearPixelTransformations(GeometryModel3D gm)
        {
            if (gm == null)
            {
                return;
            }
            if (mPixelXYTransformations.ContainsKey(gm))
            {
                mPixelXYTransformations.Remove(gm);
            }
            if (mPixelYTransformations.ContainsKey(gm))
            {
                mPixelYTransformations.Remove(gm);
            }
            if (mPixelZTransformations.ContainsKey(gm))
            {
                mPixelZTransformations.Remove(gm);
            }
            if (mPixelAllTransformations.ContainsKey(gm))
            {
                mPixelAllTransformations.Remove(gm);
            }
            if (mPixelOffsetTransformations.ContainsKey(gm))
            {
                mPixelOffsetTransformations.Remove(gm);
            }
            if (mPixelSlopedTransformations.ContainsKey(gm))
            {
                mPixelSlopedTransformations.Remove(gm);
            }
        }

        #region virtual functions for the child classes

        /// <summary>
        /// Called first in the constructor, before any field from the constructor arguments is
        /// assigned.
        /// </summary>
        protected abstract void InitializeClass();

        /// <summary>
        /// Read during construction and on every material change; it supplies the normal, selected,
        /// highlighted and hazy brushes.
        /// </summary>
        protected abstract PreferenceData Preferences
        { get; }

        public abstract bool FilterVisible
        { get; }

        public abstract bool CurrentlyVisible
        { get; }

        public abstract GraphicMode ActiveViewType
        { get; }

        public abstract void UpdateSnapPoints();

        protected abstract bool HaveSnapPoints
        { get; }

        /// <summary>
        /// Number of arrows along a load of the given length; the load helpers raise any result
        /// below two to two, so both ends can get an arrow.
        /// </summary>
        public abstract int loadArrowCount(double loadLength, double loadArrowLength);
        public abstract bool DrawLoadsAway
        { get; }
        protected abstract double DisplacementAmplificationFactor { get; }
        /// <summary>
        /// Used by AssignMaterials for line models and group members, letting subclasses give them
        /// a different material from the solid parts.
        /// </summary>
        protected abstract void AssignMaterial(Model3D m3);

        public abstract IBaseFilter Filter
        { get; }

        protected abstract Brush DrawingBrush
        { get; }

        /// <summary>
        /// Projects a world point to the text canvas; GetArcText compares two projections to choose
        /// a reading direction.
        /// </summary>
        protected abstract Point GetTextCanvasPoint(Point3D pt);

        #endregion

        #region resizing and highlighting of visuals

        /// <summary>
        /// Used to filter the registry in UpdatePixelSizeTransform.
        /// </summary>
        bool HasPixelTransforms
        {
            get
            {
                return mPixelXYTransformations.Count + mPixelYTransformations.Count
                        + mPixelZTransformations.Count + mPixelAllTransformations.Count
                        + mPixelSlopedTransformations.Count > 0;
            }
        }

        /// <summary>
        /// Updates the global VisualTransform pixel size, then for every registered visual with
        /// pixel registrations replaces each registered slot with a new frozen transform. For
        /// example, pixelSize 0.02 turns an XY slot into a scale of (0.02, 0.02, 1) and an All slot
        /// into (0.02, 0.02, 0.02).
        /// </summary>
        public static void UpdatePixelSizeTransform(double pixelSize)
        {
            // The global update comes first so transforms owned by VisualTransform are current
            // before per-visual slots change.
            VisualTransform.UpdatePixelSizeTransform(pixelSize);
            // Visuals in instanced layers never join CurrentObjectList, so they are not visited
            // here.
            foreach (BaseVisual3D bv in CurrentObjectList.Where(bv => bv.HasPixelTransforms))
            {
                foreach (var xyKvp in bv.mPixelXYTransformations)
                {
                    int index = xyKvp.Value;
                    // A slot is rewritten only when the model's Transform is still a
                    // Transform3DGroup and the index is in range; otherwise the entry is ignored.
                    // The outer group must not be frozen, which is why the builders below freeze
                    // only their children.
                    if (xyKvp.Key.Transform is Transform3DGroup)
                    {
                        var t = xyKvp.Key.Transform as Transform3DGroup;
                        // Indices come from the builders: CreateOffsetLineTransform and
                        // CreateLineTransform register 0, and CreateScaledArrowTransform raises
                        // the index each time it inserts a transform in front.
                        if (index >= 0 && index < t.Children.Count)
                        {
                            var st = new ScaleTransform3D(pixelSize, pixelSize, 1.0);
                            st.Freeze();
                            t.Children[index] = st;
                        }
                    }
                }  
                foreach (var yKvp in bv.mPixelYTransformations)
                {
                    int index = yKvp.Value;
                    if (yKvp.Key.Transform is Transform3DGroup)
                    {
                        var t = yKvp.Key.Transform as Transform3DGroup;
                        if (index >= 0 && index < t.Children.Count)
                        {
                            var st = new ScaleTransform3D(1.0, pixelSize, 1.0);
                            st.Freeze();
                            t.Children[index] = st;
                        }
                    }
                }  
                foreach (var zKvp in bv.mPixelZTransformations)
                {
                    int index = zKvp.Value;
                    if (zKvp.Key.Transform is Transform3DGroup)
                    {
                        var t = zKvp.Key.Transform as Transform3DGroup;
                        if (index >= 0 && index < t.Children.Count)
                        {
                            var st = new ScaleTransform3D(1.0, 1.0, pixelSize);
                            st.Freeze();
                            t.Children[index] = st;
                        }
                    }
                } 
                foreach (var allKvp in bv.mPixelAllTransformations)
                {
                    int index = allKvp.Value;
                    if (allKvp.Key.Transform is Transform3DGroup)
                    {
                        var t = allKvp.Key.Transform as Transform3DGroup;
                        if (index >= 0 && index < t.Children.Count)
                        {
                            var st = new ScaleTransform3D(pixelSize, pixelSize, pixelSize);
                            st.Freeze();
                            t.Children[index] = st;
                        }
                    }
                }
                // Offset entries become a translation along the stored direction; for 20 pixels at
                // a pixel size of 0.01 the translation is 0.2 units.
                foreach (var offsetKvp in bv.mPixelOffsetTransformations)
                {
                    var t3 = offsetKvp.Value;
                    int index = t3.Item1;
                    double pixelAmount = t3.Item2;
                    Vector3D direction = t3.Item3;
                    if (offsetKvp.Key.Transform is Transform3DGroup)
                    {
                        var t = offsetKvp.Key.Transform as Transform3DGroup;
                        if (index >= 0 && index < t.Children.Count)
                        {
                            // The amount is computed from BaseGraphics.PixelSize, not from the
                            // pixelSize argument, so it matches the argument only if that property
                            // already holds the new value.
                            double value = pixelAmount * BaseGraphics.PixelSize;
                            var st = new TranslateTransform3D(value * direction.X,
                                                              value * direction.Y,
                                                              value * direction.Z);
                            st.Freeze();
                            t.Children[index] = st;
                        }
                    }
                }
                // Sloped lines are rebuilt whole, and CreateSlopedLineTransform also reads
                // BaseGraphics.PixelSize.
                foreach (var slopedKvp in bv.mPixelSlopedTransformations)
                {
                    var t5 = slopedKvp.Value;
                    var gm = slopedKvp.Key;
                    var p1 = t5.Item1;
                    var p2 = t5.Item2;
                    var direction = t5.Item3;
                    double pixelStart = t5.Item4;
                    double pixelEnd = t5.Item5;
                    // Passing false stops the model from being added to
                    // mPixelSlopedTransformations again while that dictionary is being enumerated,
                    // which would throw.
                    bv.CreateSlopedLineTransform(gm, p1, p2, direction, pixelStart, pixelEnd, false);
                }
            }
        }

        /// <summary>
        /// A layer counts as visible only when it and every ancestor up to the root have Visible
        /// set; a null layer is invisible.
        /// </summary>
        protected static bool IsLayerVisible(GraphicObjectLayer layer)
        {
            if (layer == null)
            {
                return false;
            }
            if (!layer.Visible)
                return false;
            if (layer.Visible && (layer.Parent == null))
                return true;
            return IsLayerVisible(layer.Parent);
        }
        #endregion

        #endregion
        
        #region belongs in MODEL_3D.cs

        #region layer stuff

        /// <summary>
        /// Registers the visual and adds it and its current children to the layer's Children. WPF
        /// throws if a visual already has another parent, which is why AddIfNotInLayer checks
        /// membership first.
        /// </summary>
        private void AddToLayer(GraphicObjectLayer layer)
        {
            CurrentObjectList.Add(this);
            // Children added to visualChildren after this call are not added to the layer by this
            // method.
            layer.Children.Add(this);
            foreach (BaseVisual3D bv in VisualChildren)
            {
                layer.Children.Add(bv);
            }
            myLayer = layer;
            return;
        }

        /// <summary>
        /// Detaches from the remembered layer only; it does not remove the visual from
        /// CurrentObjectList, which RemoveVisual does separately.
        /// </summary>
        public virtual void RemoveFromLayers()
        {
            if (myLayer != null)
            {
                // Instanced layers do not hold the visual in Children, so they are asked to drop
                // its instance instead.
                if (myLayer.HasInstancedGeometry)
                {
                    myLayer.RemoveInstancedVisual(this);
                }
                else
                {
                    myLayer.Children.Remove(this);
                }

                foreach (BaseVisual3D bv in VisualChildren)
                {
                    myLayer.Children.Remove(bv);
                }
            }
        }

        /// <summary>
        /// Rejoins the layer only when the layer is normal, the visual is not already a child of it
        /// and the visual is not registered; a visual still registered but detached stays detached.
        /// </summary>
        protected void AddIfNotInLayer()
        {
            // The registry check prevents a second registration of a visual whose layer membership
            // was changed elsewhere.
            if (myLayer != null && !myLayer.HasInstancedGeometry && !myLayer.Children.Contains(this) && !CurrentObjectList.Contains(this))
            {
                AddToLayer(myLayer);
            }
        }



        #endregion

        #region materials

        /// <summary>
        /// Returns a frozen material per brush from one of three static caches, chosen by brush
        /// type. Cached brushes are frozen on first use, so a brush passed here can no longer be
        /// modified afterwards.
        /// </summary>
        protected DiffuseMaterial GetMaterial(Brush brush)
        {
            Debugging.CheckCondition(brush != null);
            if (brush == null)
            {
                return null;
            }
            // The solid colour cache compares brushes with EqualSolidColorBrush, whose Equals
            // looks at colour and opacity.
            var solidBrush = brush as SolidColorBrush;
            if (solidBrush != null)
            {
                return GetOrAdd(solidBrush, solidMaterialCaches);
            }

            var imageBrush = brush as ImageBrush;
            if (imageBrush != null)
            {
                return GetOrAdd(imageBrush, gradientMaterialCaches);
            }

            var drawingBrush = brush as DrawingBrush;
            if (drawingBrush != null)
            {
                return GetOrAdd(drawingBrush, drawingBrushMaterialCaches);
            }

            // Other brush types, such as gradient brushes, get a new frozen material each call and
            // are not cached, so SetMaterial sees a new reference every time.
            Debugging.CheckCondition(false);
            var mat = new DiffuseMaterial(brush);
            mat.Freeze();
            return mat;
        }

        /// <summary>
        /// Freezes the brush before wrapping it so that the cached material can never change.
        /// Freeze throws for a brush that cannot be frozen.
        /// </summary>
        private static DiffuseMaterial GetOrAdd<T>(T brush, Dictionary<T, DiffuseMaterial> cache) where T : Brush
        {
            DiffuseMaterial material;
            if(cache.TryGetValue(brush, out material))
            {
                return material;
            }
            // The brush is frozen here even when the caller still holds it, so the caller sees the
            // frozen instance too.
            brush.Freeze();
            var mat = new DiffuseMaterial(brush);
            mat.Freeze();
            cache.Add(brush, mat);
            return mat;
        }

        /// <summary>
        /// Returns the first registered visual that is in highlight state, whose wire frame uses
        /// the highlight colour, or that has a line child drawn in that colour; null when none
        /// match.
        /// </summary>
        public static BaseVisual3D HighlightedVisual
        {
            get
            {
                return CurrentObjectList.FirstOrDefault(ob => ob.materialState == CurrentMaterialState.HighlightMaterial
                                                || ob.mWireFrame.LineColor == highlightedColor
                                                || ob.Children.Any(c => c
                                                        is BaseLineVisual3D
                                                        && ((BaseLineVisual3D)c).LineColor == highlightedColor));
            }
        }

        /// <summary>
        /// Centre of Bounds, returned only when the box is non-empty and has positive size along at
        /// least two axes. A 10 by 5 by 0 plate gives its centre, while a line along X has one
        /// dimension and yields null.
        /// </summary>
        public virtual IPoint3D GraphicCenter
        {
            get
            {
                var boundingBox = this.Bounds;

                // Counts axes with positive size; an empty Rect3D has negative infinite sizes and
                // counts zero.
                var nDims = 0;

                if (boundingBox.SizeX > 0) nDims++;
                if (boundingBox.SizeY > 0) nDims++;
                if (boundingBox.SizeZ > 0) nDims++;

                // The non-short-circuit & still evaluates both sides, but both are plain reads.
                if (!boundingBox.IsEmpty & nDims > 1)
                {
                    return new CorePoint3D(boundingBox.X + boundingBox.SizeX / 2,
                                           boundingBox.Y + boundingBox.SizeY / 2,
                                           boundingBox.Z + boundingBox.SizeZ / 2);
                }
                Debugging.CheckCondition(false);
                return null;
            }
        }

        // materialState
        protected enum CurrentMaterialState { UnAssigned, ZeroTransform, SelectedMaterial, 
            /// <summary>
            /// ZeroTransform marks a visual collapsed by MakeInvisible; UnAssigned forces the next
            /// SetMaterial to pick a material.
            /// </summary>
            GradientMaterial, NormalMaterial, HazyMaterial, HighlightMaterial };
        /// <summary>
        /// Cached state that lets SetMaterial skip work when the wanted material is already
        /// applied; the bulk updaters and ReplaceNormalBrush reset it to UnAssigned.
        /// </summary>
        protected CurrentMaterialState materialState = CurrentMaterialState.UnAssigned;

        /// <summary>
        /// Chooses the material from visibility, quality, selection, filter highlight view mode,
        /// the highlight flag and mGradientBrush, then reassigns materials only if the reference
        /// changed. Because GetMaterial caches by brush, asking again for the same brush returns
        /// the same instance and causes no reassignment.
        /// </summary>
        public virtual void SetMaterial(bool highlight = false)
        {
            // Hidden objects are collapsed with the zero transform instead of being removed from
            // the scene.
            if (!FilterVisible)
            {
                MakeInvisible();
                return;
            }

            // Special case when explicitly set to show it.
            if (Transform != Transform3D.Identity)
            {
                // Undoes a collapse left by MakeInvisible, so a visual becoming filter visible
                // again reappears.
                Transform = Transform3D.Identity;
            }

            // A repeated highlight request on an already highlighted visual changes nothing.
            if (highlight && materialState == CurrentMaterialState.HighlightMaterial)
            {
                return;
            }

            // Remembered so AssignMaterials runs only when a branch below swaps the material
            // reference.
            var originalMaterial = myMaterial;

            // Opaque qualities use the selection and highlight rules below; transparent qualities
            // always get the hazy brush.
            if (DrawingQuality != GraphicObjectLayer.DrawingQualityType.TRANSPARENT_LINE_VIEW_QUALITY &&
                DrawingQuality != GraphicObjectLayer.DrawingQualityType.TRANSPARENT_PICTURE_VIEW_QUALITY)
            {
                // Selected objects outside highlight view mode use the selected brush; in
                // highlight view mode they keep their normal or gradient look instead.
                if (dataObject.IsSelected)
                {
                    // In highlight view mode unselected objects turn hazy, so selected ones stand
                    // out by keeping their usual colours.
                    if (!Filter.HighLightViewMode)
                    {
                        // selected highlighting only applies to design mode
                        if (materialState != CurrentMaterialState.SelectedMaterial)
                        {
                            var newMaterial = GetMaterial(Preferences.SelectedBrush);
                            if (myMaterial != newMaterial)
                            {
                                myMaterial = newMaterial;
                            }
                            materialState = CurrentMaterialState.SelectedMaterial;
                        }
                    }
                    else
                    {
                        // Gradient colouring of selected objects applies only to result and design
                        // objects; model objects fall back to DrawingBrush.
                        if (mObjectType != VisualObjectType.MODEL_OBJECT &&
                            mGradientBrush != null &&
                            materialState != CurrentMaterialState.GradientMaterial)

                        {
                            var newMaterial = GetMaterial(mGradientBrush);
                            if (myMaterial != newMaterial)
                            {
                                myMaterial = newMaterial;
                            }
                            materialState = CurrentMaterialState.GradientMaterial;
                        }
                        else if (materialState != CurrentMaterialState.NormalMaterial &&
                                materialState != CurrentMaterialState.SelectedMaterial)
                        {
                            var newMaterial = GetMaterial(DrawingBrush);
                            if (myMaterial != newMaterial)
                            {
                                myMaterial = newMaterial;
                            }
                            materialState = CurrentMaterialState.NormalMaterial;
                        }
                    }
                }
                else 
                {
                    // The second selection test is always true in this branch; highlight view mode
                    // alone sends unselected objects to the hazy brush, ahead of any highlight
                    // request.
                    if (Filter.HighLightViewMode && !DataObject.IsSelected)
                    {
                        if (materialState != CurrentMaterialState.HazyMaterial)
                        {
                            var newMaterial = GetMaterial(Preferences.HazyBrush);
                            if (myMaterial != newMaterial)
                            {
                                myMaterial = newMaterial;
                            }
                            materialState = CurrentMaterialState.HazyMaterial;
                        }
                    }
                    else if (highlight && materialState != CurrentMaterialState.HighlightMaterial)
                    {
                        // Hover highlight for unselected objects when not in highlight view mode.
                        var newMaterial = GetMaterial(Preferences.HighlightedBrush);
                        if (myMaterial != newMaterial)
                        {
                            myMaterial = newMaterial;
                        }
                        materialState = CurrentMaterialState.HighlightMaterial;
                    }
                    else if (!highlight)
                    {
                        // A gradient brush, once set, wins over DrawingBrush; when the state is
                        // already GradientMaterial nothing changes.
                        if (mGradientBrush != null && materialState != CurrentMaterialState.GradientMaterial)
                        {
                            var newMaterial = GetMaterial(mGradientBrush);
                            if (myMaterial != newMaterial)
                            {
                                myMaterial = newMaterial;
                            }
                            materialState = CurrentMaterialState.GradientMaterial;
                        }
                        else if (mGradientBrush == null)
                        {
                            var newMaterial = GetMaterial(DrawingBrush);
                            if (myMaterial != newMaterial)
                            {
                                myMaterial = newMaterial;
                            }
                            materialState = CurrentMaterialState.NormalMaterial;
                        }
                    }
                    else if (materialState != CurrentMaterialState.NormalMaterial)
                    {
                        if (myMaterial.Brush != DrawingBrush)
                        {
                            myMaterial = GetMaterial(DrawingBrush);
                        }
                        materialState = CurrentMaterialState.NormalMaterial;
                    }
                }
            }
            // transparent material
            else 
            { 
                // Transparent qualities ignore selection and highlight and always show the hazy
                // brush, whose opacity is 0.25 in every PreferenceData constructor.
                if (materialState != CurrentMaterialState.HazyMaterial)
                {
                    var newMaterial = GetMaterial(Preferences.HazyBrush);
                    if (myMaterial != newMaterial)
                    {
                        myMaterial = newMaterial;
                    }
                    materialState = CurrentMaterialState.HazyMaterial;
                }
            }
            // Reference comparison works because materials come from the caches; uncached brush
            // types make this true on every call.
            if (myMaterial != originalMaterial)
            {
                AssignMaterials();
            }
            return;
        }

        /// <summary>
        /// Collapses the visual by scaling it to a thousandth; SetMaterial later restores the
        /// identity transform when the object is visible again.
        /// </summary>
        public void MakeInvisible()
        {
            // Skips the assignment if zeroTransform is already set, avoiding a needless property
            // change.
            if (Transform != zeroTransform)
            {
                Transform = zeroTransform;
            }
            materialState = CurrentMaterialState.ZeroTransform;
        }

        /// <summary>
        /// True only while the visual is collapsed by MakeInvisible.
        /// </summary>
        public bool IsMaterialInvisible
        {
            get
            {
                return materialState == CurrentMaterialState.ZeroTransform;
            }
        }

        #endregion

        #region polygon extrusion methods

        /// <summary>
        /// Builds a lathe arrow: a shaft of radius thickness/2 up to a fraction of the length, then
        /// a head of four times that radius. For thickness 2 and length 40, the head radius is 4,
        /// coneHeight is 0.85·4/tan(30°), about 5.89, and the head starts at 1 - 5.89/40, about
        /// 0.853 of the length.
        /// </summary>
        public static MeshGeometry3D Arrow(Vector3D direction, double length, double thickness, bool reverse = false, int sectionCount = 3)
        {
            // sectionCount is not the number of profile sections, which is always three here; it
            // is passed to LatheMesh3D as the number of sides around the axis, so the default 3
            // gives a triangular cross section.
            LatheSection[] sections = new LatheSection[3];
            double angle = 60;
            double coneRadius = thickness / 2;
            double largeRadius = coneRadius * 4;
            Point3D start, end;

            // Reversing swaps the lathe ends, so the head sits at the origin instead of at
            // direction·length.
            if (!reverse)
            {
                start = new Point3D(0, 0, 0);
                end = new Point3D(direction.X * length, direction.Y * length, direction.Z * length);
            }
            else
            {
                end = new Point3D(0, 0, 0);
                start = new Point3D(direction.X * length, direction.Y * length, direction.Z * length);
            }

            // The angle expression halves 60 degrees into 30 degrees in radians.
            double coneHeight = 0.85 * largeRadius / Math.Tan(angle * Math.PI / (2.0 * 180.0));
            double arrowLength = length;
            double height = 1.0 - coneHeight / arrowLength;
            // The profile is a constant-radius shaft up to height, then a step out to the head
            // radius at the same height.
            sections[0] = new LatheSection(0, coneRadius, true);
            sections[1] = new LatheSection(height, coneRadius, true);
            sections[2] = new LatheSection(height, largeRadius, true);

            // The caps are closed on both ends and no texture coordinates are made.
            var lm3d = new LatheMesh3D(start, end, sections, sectionCount, true, true, false);
            var arrow = lm3d.Geometry;
            arrow.Freeze();

            return arrow;
        }

        /// <summary>
        /// Profile offsets run symmetrically from -1 to 1 with the head radius at ±height, giving a
        /// head toward each end of a shape that extends one length on each side of the origin.
        /// </summary>
        public static MeshGeometry3D DoubleArrow(Vector3D direction, double length, double thickness)
        {
            LatheSection[] sections = new LatheSection[6];
            int sectionCount = 6;
            double angle = 60;
            double coneRadius = thickness / 2;
            double largeRadius = coneRadius * 4;
            Point3D start, end;
            start = new Point3D(0, 0, 0);
            end = new Point3D(direction.X * length, direction.Y * length, direction.Z * length);
            double coneHeight = 0.85 * largeRadius / Math.Tan(angle * Math.PI / (2.0 * 180.0));
            double height = 1 - (coneHeight / length);

            // With six sides around the axis, double arrows look rounder than the triangular
            // single arrows.
            sections[0] = new LatheSection(-1, coneRadius, true);
            sections[1] = new LatheSection(-height, largeRadius, true);
            sections[2] = new LatheSection(-height, coneRadius, true);
            sections[3] = new LatheSection(height, coneRadius, true);
            sections[4] = new LatheSection(height, largeRadius, true);
            sections[5] = new LatheSection(1, coneRadius, true);

            var lm3d = new LatheMesh3D(start, end, sections, sectionCount, true, true, false);
            var arrow = lm3d.Geometry;
            arrow.Freeze();

            return arrow;
        }

        /// <summary>
        /// Like Arrow, but the lathe runs from -direction·length to the origin, so the head ends at
        /// the origin and the shaft lies on the opposite side.
        /// </summary>
        public static MeshGeometry3D BottomArrow(Vector3D direction, double length, double thickness)
        {
            LatheSection[] sections = new LatheSection[3];
            int sectionCount = 3;
            double angle = 60;
            double coneRadius = thickness / 2;
            double largeRadius = coneRadius * 4;
            Point3D start, end;
            // The same geometry as a reversed Arrow built along the negated direction.
            end = new Point3D(0, 0, 0);
            start = new Point3D(-direction.X * length, -direction.Y * length, -direction.Z * length);
            double coneHeight = 0.85 * largeRadius / Math.Tan(angle * Math.PI / (2.0 * 180.0));
            double height = 1 - (coneHeight / length);

            sections[0] = new LatheSection(0, coneRadius, true);
            sections[1] = new LatheSection(height, coneRadius, true);
            sections[2] = new LatheSection(height, largeRadius, true);

            var lm3d = new LatheMesh3D(start, end, sections, sectionCount, true, true, false);
            var arrow = lm3d.Geometry;
            arrow.Freeze();

            return arrow;
        }

        /// <summary>
        /// Builds a half-circle arrow of diameter length in the XY plane from straight tube pieces
        /// and then turns it into the plane perpendicular to normal. The body uses 7 of 8 spans of
        /// π/8 each, and the eighth span is a tapering head; with swapArrowEnds the body shifts one
        /// span forward and the head sits at startAngle.
        /// </summary>
        public static MeshGeometry3D ArcArrow(Vector3D normal, double length, double thickness, bool swapArrowEnds = false, double startAngle = Math.PI / 2)
        {
            var ret = new MeshGeometry3D();

            // Body profile of constant radius thickness/2, with open ends so consecutive pieces
            // simply touch.
            LatheSection[] sections = new LatheSection[2];
            sections[0] = new LatheSection(0, thickness / 2, true);
            sections[1] = new LatheSection(1, thickness / 2, true);
            int bodySectionCount = 8;
            double radius = length / 2.0;
            // Normals close to ±Y start the arc at angle 0 instead of π/2.
            if (Math.Abs(normal.Y) > 0.99)
            {
                startAngle -= Math.PI / 2;
            }
            // The arc always covers π radians from its start.
            double endAngle = startAngle + Math.PI;
            double angle = startAngle;
            // With length 40 the radius is 20 and each span is 22.5 degrees, a chord of about 7.8
            // units.
            double angleSpan = Math.PI / bodySectionCount;
            // Shifting by one span leaves room for the head at the start when the ends are
            // swapped.
            if (swapArrowEnds) angle += angleSpan;
            // Seven pieces, so without swapping the body stops at startAngle + 7π/8 and the head
            // spans the last eighth.
            for (int i = 0; i < bodySectionCount - 1; ++i)
            {
                double x1 = radius * Math.Cos(angle);
                double y1 = radius * Math.Sin(angle);
                double z1 = 0;
                Point3D p1 = new Point3D(x1, y1, z1);
                angle += angleSpan;
                double x2 = radius * Math.Cos(angle);
                double y2 = radius * Math.Sin(angle);
                double z2 = 0;
                Point3D p2 = new Point3D(x2, y2, z2);
                MergeMeshGeometries(new LatheMesh3D(p1, p2, sections, 3, false, false, false).Geometry, ref ret);
            }

            // The head profile runs from four times the body radius to the body radius, so it
            // narrows toward its second end.
            sections = new LatheSection[2];
            double angleRadians = 60;
            double radialThickness = thickness / 2;
            double largeRadius = radialThickness * 4;
            double coneHeight = 3.0 * largeRadius / Math.Tan(angleRadians * Math.PI / (2.0 * 180.0));
            sections[0] = new LatheSection(0, largeRadius, true);
            sections[1] = new LatheSection(1, radialThickness, true);
            // Swapped: the narrow end is at startAngle and the wide end one span later, pointing
            // the head back toward the start.
            if (swapArrowEnds)
            {
                sections[0] = new LatheSection(0, radialThickness, true);
                sections[1] = new LatheSection(1, largeRadius, true);
                angle = startAngle;
            }
            // Without swapping, the head's wide end starts where the body stopped, and its narrow
            // end lands at endAngle.
            double x1b = radius * Math.Cos(angle);
            double y1b = radius * Math.Sin(angle);
            double z1b = 0;
            Point3D p1b = new Point3D(x1b, y1b, z1b);
            double x2b = radius * Math.Cos(endAngle);
            double y2b = radius * Math.Sin(endAngle);
            if (swapArrowEnds)
            {
                angle += angleSpan;
                x2b = radius * Math.Cos(angle);
                y2b = radius * Math.Sin(angle);
            }
            double z2b = 0;
            Point3D p2b = new Point3D(x2b, y2b, z2b);

            // The head piece has closed ends, unlike the body pieces.
            MergeMeshGeometries(new LatheMesh3D(p1b, p2b, sections,3, true, true, false).Geometry, ref ret);

            CoreVector3D yLocal, xLocal;
            // The first out value is stored in yLocal and the second in xLocal; the mapping below
            // uses them in that order.
            GetArcAxes(new CoreVector3D(normal.X, normal.Y, normal.Z), out yLocal, out xLocal);
            for (var i = 0; i < ret.Positions.Count; ++i)
            {
                var pt = ret.Positions[i];
                // Generated X runs along yLocal, Y along xLocal and Z along normal; since every
                // generated point has Z 0, the arc lies in a plane spanned by the two axes.
                var newPt = new Point3D(
                    pt.X * yLocal.X + pt.Y * xLocal.X + pt.Z * normal.X,
                    pt.X * yLocal.Y + pt.Y * xLocal.Y + pt.Z * normal.Y,
                    pt.X * yLocal.Z + pt.Y * xLocal.Z + pt.Z * normal.Z);

                ret.Positions[i] = newPt;
            }

            ret.Freeze();

            return ret;
        }

        /// <summary>
        /// Chooses a helper axis that is not parallel to the normalised normal: -X when Z
        /// dominates, -Z when Y dominates, else -Y. yV is then the Cross of normal with that helper
        /// and xV the Cross of yV with normal, giving two axes for placing arcs and arc text.
        /// </summary>
        protected static void GetArcAxes(IVector3D nor, out CoreVector3D xV, out CoreVector3D yV)
        {
            var normal = new CoreVector3D(nor);
            normal.Normalize();

            CoreVector3D temp;
            // The ≥ and > tests break ties toward the -X helper for Z-dominant normals and
            // otherwise fall to -Y.
            if (Math.Abs(normal.Z) >= Math.Abs(normal.Y) && Math.Abs(normal.Z) > Math.Abs(normal.X))
                temp = new CoreVector3D(-1.0, 0.0, 0.0);
            else if (Math.Abs(normal.Y) > Math.Abs(normal.Z) && Math.Abs(normal.Y) > Math.Abs(normal.X))
                temp = new CoreVector3D(0.0, 0.0, -1.0);
            else
                temp = new CoreVector3D(0.0, -1.0, 0.0);

            // The outputs are not normalised here.
            yV = CoreVector3D.Cross(normal, temp);
            xV = CoreVector3D.Cross(yV, normal);
        }

        /// <summary>
        /// Builds a helix of 4 turns from 20 straight tube pieces, advancing along X while circling
        /// in the YZ plane with radius length/10 times diameterFactor. For length 1: radius 0.1,
        /// steps of 0.05 along X and 72 degrees around. Zero or negative length returns an empty
        /// mesh.
        /// </summary>
        protected static MeshGeometry3D TranslationalSpring(double length, double thickness, double diameterFactor = 1, Transform3D transform = null)
        {
            var ret = new MeshGeometry3D();
            if (length <= 0.0)
            {
                return ret;
            }

            double startAngle = 0.0;

            // The angle step is 2π·4/20, so the 20 pieces complete exactly 4 turns.
            int nLoops = 4;
            double nSegments = 20.0;
            double segmentLength = length / nSegments;
            double radius = (length / 10.0)*diameterFactor;
            double angleDelta = 2.0 * Math.PI * nLoops / nSegments;

            double x1 = 0, y1 = 0, z1 = 0;
            double x2 = 0, y2 = 0, z2 = 0;

            Point3D p1 = new Point3D(x1, y1, z2);

            //
            // using a for loop to avoid accumulating error in numerical expressions
            //
            for (int i = 0; i < nSegments; ++i)
            {
                // x2 takes the X distance reached before this step's increment, so the first point
                // is at X 0 and the last at 19/20 of the length.
                x2 = z1;
                y2 = radius * Math.Sin(startAngle);
                z2 = radius * Math.Cos(startAngle);
                Point3D p2 = new Point3D(x2, y2, z2);

                if (transform != null && transform != Transform3D.Identity)
                {
                    p2 = transform.Transform(p2);
                }

                z1 += segmentLength;
                startAngle -= angleDelta;
                MergeMeshGeometries(Line(p1, p2, thickness), ref ret);
                p1 = p2;
            }
            ret.Freeze();

            return ret;
        }

        /// <summary>
        /// Builds a flat spiral in the XZ plane of 3 turns from 40 pieces, its radius growing
        /// evenly from length/120 to length/3. For length 3 the radius rises by 0.025 per piece up
        /// to 1, turning 27 degrees each step.
        /// </summary>
        protected static MeshGeometry3D RotationalSpring(double length, double thickness)
        {
            double startAngle = 0.0;

            var ret = new MeshGeometry3D();
            if (length <= 0.0)
            {
                return ret;
            }

            // radiusDelta first holds the final radius only to compute the per-piece increment,
            // then is reset to zero and grows.
            int nLoops = 3;
            double radiusDelta = length / (3.0);
            double nSegments = 40.0;

            double angleDelta = 2.0 * Math.PI * nLoops / nSegments;
            double radiusIncrement = radiusDelta / nSegments;

            double x1 = 0, y1 = 0, z1 = 0;
            double x2 = 0, y2 = 0, z2 = 0;

            // Reset so the spiral starts at the origin and widens outward.
            radiusDelta = 0.0;
            Point3D p1 = new Point3D(x1, y1, z2);

            // Each piece joins the previous point to the next spiral point.
            for (int i = 0; i < nSegments; ++i)
            {
                radiusDelta += radiusIncrement;

                startAngle += angleDelta;
                y2 = 0.0;
                z2 = radiusDelta * Math.Sin(startAngle);
                x2 = radiusDelta * Math.Cos(startAngle);
                Point3D p2 = new Point3D(x2, y2, z2);
                MergeMeshGeometries(Line(p1, p2, thickness), ref ret);
                p1 = p2;
            }
            ret.Freeze();

            return ret;
        }

        /// <summary>
        /// Builds the standard arrow transform, then, for a positive scaleLength, inserts a length
        /// scale at the front so it acts in the arrow's local frame before the pixel scale. Arcs
        /// scale in XY, their plane, and straight arrows along Z, their axis; a zero scaleLength
        /// keeps the unit size.
        /// </summary>
        protected void CreateScaledArrowTransform(GeometryModel3D model, Point3D p1,
                                        Vector3D direction,  double scaleLength,
                                        bool isArc = false, double translateAmount = 0.0)
        {
            // Registers the model in mPixelAllTransformations at index 0, so the model must not be
            // registered there already.
            CreateUnitArrowTransform(model, p1, direction, isArc);
            if(scaleLength > 0.0)
            {
               
                //
                // Insert scaling
                //
                ScaleTransform3D st;
                // For an arc of value 2.5 this gives a scale of (2.5, 2.5, 1), widening the arc
                // without thickening it along the normal.
                if (isArc)
                {
                    st = new ScaleTransform3D(scaleLength, scaleLength, 1.0);
                }
                else
                {
                    st = new ScaleTransform3D(1.0, 1.0, scaleLength);
                }
                st.Freeze();
                (model.Transform as Transform3DGroup).Children.Insert(0, st);
                // The insert at 0 shifts the pixel scale to index 1; the registered index must
                // follow it or UpdatePixelSizeTransform would overwrite the length scale.
                mPixelAllTransformations[model]++;

                // The translation is inserted after the length scale and before the pixel scale,
                // so translateAmount is in pixel units.
                if (!DoubleUtility.IsZero(translateAmount))
                {
                    var t = new TranslateTransform3D(direction * translateAmount);
                    t.Freeze();
                    (model.Transform as Transform3DGroup).Children.Insert(1, t);
                    mPixelAllTransformations[model]++;
                }
            }

            return;
        }

        /// <summary>
        /// Builds a per-model group that reuses the children of a shared transform and ends with a
        /// translation to (x, y, z). The shared children are frozen, so many groups can hold them;
        /// the new group is not, so its pixel slot can still be replaced.
        /// </summary>
        protected void TranslateArrowTransform(GeometryModel3D model, double x, double y, double z, Transform3DGroup allButTranslate)
        {
            TranslateTransform3D t = new TranslateTransform3D(x, y, z);
            t.Freeze();
            // A fresh group per model means UpdatePixelSizeTransform's replacement at index 0
            // affects only this model.
            Transform3DGroup g = new Transform3DGroup();
            foreach (Transform3D tr in allButTranslate.Children)
            {
                g.Children.Add(tr);
            }
            g.Children.Add(t);
            model.Transform = g;
            // Index 0 is the uniform pixel scale that CreateArrowTransformWOTranslate always
            // places first.
            mPixelAllTransformations.Add(model, 0);
            return;
        }

        /// <summary>
        /// Uniform pixel scale followed, when arrowScale is not 1, by a scale along the axes tied
        /// to the degree of freedom.
        /// </summary>
        protected Transform3DGroup CreateArrowTransformWOTranslate(double arrowScale, GlobalDOF dof)
        {
            Transform3DGroup trans = new Transform3DGroup();

            ScaleTransform3D st = new ScaleTransform3D(BaseGraphics.PixelSize, BaseGraphics.PixelSize, BaseGraphics.PixelSize);
            st.Freeze();
            trans.Children.Add(st);

            if (arrowScale != 1)
            {
                double xs = 1;
                double ys = 1;
                double zs = 1;
                // A translation scales only its own axis; for example DX with arrowScale 2 gives
                // (2, 1, 1).
                switch (dof)
                {
                    case GlobalDOF.DX:
                        xs = arrowScale;
                        break;

                    case GlobalDOF.DY:
                        ys = arrowScale;
                        break;

                    case GlobalDOF.DZ:
                        zs = arrowScale;
                        break;

                    // Rotations scale the plane perpendicular to their axis, where the arc lies;
                    // RZ with 2 gives (2, 2, 1).
                    case GlobalDOF.RX:
                        ys = zs = arrowScale;
                        break;

                    case GlobalDOF.RY:
                        xs = zs = arrowScale;
                        break;

                    case GlobalDOF.RZ:
                        xs = ys = arrowScale;
                        break;
                }

                ScaleTransform3D st1 = new ScaleTransform3D(xs, ys, zs);
                st1.Freeze();
                trans.Children.Add(st1);
            }
            return trans;
        }

        /// <summary>
        /// Pixel scale, optional length scale (Z for arrows, XY for moments), then a frozen group
        /// of the current selection transform and a rotation from +Z onto direction; callers append
        /// the translation.
        /// </summary>
        private Transform3DGroup CreateArrowTransformWOTranslate(Vector3D direction, double arrowScale = 1.0, bool isMoment = false)
        {
            Transform3DGroup trans = new Transform3DGroup();

            ScaleTransform3D st = new ScaleTransform3D(BaseGraphics.PixelSize, BaseGraphics.PixelSize, BaseGraphics.PixelSize);
            st.Freeze();
            trans.Children.Add(st);

            // An arrowScale of 1 adds no scale, so every transform built this way still has the
            // pixel scale at index 0.
            if (arrowScale != 1.0)
            {
                ScaleTransform3D st1;
                st1 = new ScaleTransform3D(1.0, 1.0, arrowScale);
                if (isMoment)
                {
                    st1 = new ScaleTransform3D(arrowScale, arrowScale, 1.0);
                }
                st1.Freeze();
                trans.Children.Add(st1);
            }

            // mySelectionTransform is captured at build time, so a later selection change affects
            // arrows only after they are rebuilt.
            Transform3DGroup trans1 = new Transform3DGroup();
            trans1.Children.Add(this.mySelectionTransform);

            CoreVector3D v1 = new CoreVector3D(0.0, 0.0, 1.0);
            CoreVector3D v2 = new CoreVector3D(direction.X, direction.Y, direction.Z);
            v2.Normalize();
            double d = v1.Dot(v2);
            CoreVector3D cross = new CoreVector3D();

            // Direction nearly opposite to +Z: the half-angle formula below would divide by nearly
            // zero, so a 180-degree rotation is used instead, with w 0 and the axis from crossing
            // +X with +Z.
            if (d < -0.99999)
            {
                cross = (new CoreVector3D(1.0, 0.0, 0.0)).Cross(v1);
                QuaternionRotation3D q = new QuaternionRotation3D(new Quaternion(cross.X, cross.Y, cross.Z, 0.0));
                trans1.Children.Add(new RotateTransform3D(q));
            }
            else
            {
                // With d = cos θ, s equals 2·cos(θ/2), so w is cos(θ/2), and dividing the cross
                // vector, of length sin θ, by s leaves sin(θ/2): a unit quaternion rotating by θ.
                // For direction +X, d is 0, s is √2 and w about 0.707, a 90-degree turn.
                cross = v1.Cross(v2);
                double s = Math.Sqrt((1.0 + d) * 2);
                double invs = 1 / s;
                QuaternionRotation3D q = new QuaternionRotation3D(new Quaternion(cross.X * invs, cross.Y * invs, cross.Z * invs, s / 2.0));
                trans1.Children.Add(new RotateTransform3D(q));
            }


            trans1.Freeze();
            trans.Children.Add(trans1);
            return trans;
        }

        /// <summary>
        /// Full arrow transform placed at p1. The model's pixel slot is registered at index 0;
        /// callers that insert transforms in front must raise that index, as
        /// CreateScaledArrowTransform does.
        /// </summary>
        protected void CreateUnitArrowTransform(GeometryModel3D model, Point3D p1,
                                                  Vector3D direction, bool isArc = false,
                                                   double arrowLengthScale = 1.0)
        {
            Transform3DGroup trans = CreateArrowTransformWOTranslate(direction, arrowLengthScale, isArc);

            // end with the translate.
            TranslateTransform3D t = new TranslateTransform3D(new Vector3D { X = p1.X, Y = p1.Y, Z = p1.Z });
            t.Freeze();
            // The translation comes last so that scaling and rotation happen about the arrow's own
            // origin.
            trans.Children.Add(t);
            model.Transform = trans;
            // Throws if the model is already in mPixelAllTransformations.
            mPixelAllTransformations.Add(model, 0);
            return;
        }

        public static MeshGeometry3D Box(Point3D center, Size3D size, double thickness)
        {
            var cube = new BoxMesh3D(center, size, 1, 1, 1);

            return cube.Geometry;
        }

        /// <summary>
        /// A tube from start to end of radius thickness/2 with sideCount sides; ends stay open
        /// unless closeEnds is set, and texture coordinates are made only on request.
        /// </summary>
        public static MeshGeometry3D Line(Point3D start, Point3D end, double thickness, int sideCount = 4, bool closeEnds = false, bool createTextures = false)
        {
            LatheSection[] sections = new LatheSection[2];
            sections[0] = new LatheSection(0, thickness / 2, false);
            sections[1] = new LatheSection(1, thickness / 2, false);
            return new LatheMesh3D(start, end, sections, 
                sideCount, closeEnds, closeEnds, createTextures).Geometry;
        }

        /// <summary>
        /// Builds a closed ring of tube pieces around center. It returns an empty mesh for
        /// non-positive radius or thickness, for fewer than three sections, or for axes that are
        /// not perpendicular.
        /// </summary>
        public static MeshGeometry3D Circle(Point3D center, Vector3D normalAxis, Vector3D upAxis,
                                    double radius, double thickness, int nSections )
        {
            double startAngle = 0.0;

            var ret = new MeshGeometry3D();
            // nSections must exceed 2, since fewer sides cannot form a ring.
            if (radius <= 0.0 || thickness <=0.0 || nSections <=2)
            {
                return ret;
            }
            // A non-zero dot product means the axes are not perpendicular; this asserts and
            // returns empty.
            if (!DoubleUtility.IsZero(Vector3D.DotProduct(normalAxis, upAxis)))
            {
                Debugging.AssertCondition(false, "normal and up axes must be perpendicular");
                return ret;
            }

            // A zero cross product means one of the axes is zero, so no plane can be formed.
            var localX = Vector3D.CrossProduct(upAxis, normalAxis);
            if (localX.Length <= 0.0)
            {
                return ret;
            }
            // Normalising only the local copies is enough, because Vector3D is a struct passed by
            // value.
            if (!DoubleUtility.Equals(localX.Length, 1.0))
            {
                upAxis.Normalize();
                normalAxis.Normalize();
                localX.Normalize();
            }

            // For 36 sections each step is 10 degrees.
            double angleDelta = 2.0 * Math.PI / nSections;

            double z2, y2, x2;
            double z1 = center.Z;
            double x1 = center.X + radius;
            double y1 = center.Y;
            // Each point is built in XY around center, then its coordinates become its dot
            // products with localX, upAxis and normalAxis; center is part of the mapped point, so
            // it is mapped too.
            var p1 = new Point3D(localX.X * x1 + localX.Y * y1 + localX.Z * z1,
                                 upAxis.X * x1 + upAxis.Y * y1 + upAxis.Z * z1,
                                 normalAxis.X * x1 + normalAxis.Y * y1 + normalAxis.Z * z1);

            for (int i = 0; i <= nSections; ++i)
            {
                startAngle += angleDelta;
                y2 = center.Y + radius * Math.Sin(startAngle);
                x2 = center.X + radius * Math.Cos(startAngle);
                var p2 = new Point3D(localX.X * x2 + localX.Y * y2 + localX.Z * z1,
                                     upAxis.X * x2 + upAxis.Y * y2 + upAxis.Z * z1,
                                     normalAxis.X * x2 + normalAxis.Y * y2 + normalAxis.Z * z1);

                MergeMeshGeometries(Line(p1, p2, thickness), ref ret);
                p1 = p2;
            }
            ret.Freeze();

            return ret;
        }

        /// <summary>
        /// Builds a line transform in five parts: pixel thickness scale, length scale, rotation
        /// from +Z, translation to p1 and, when pixelOffset is non-zero, a pixel offset
        /// translation. Index 0 is registered in the XY map and index 4 in the offset map; the
        /// outer group is left unfrozen so those slots can be replaced.
        /// </summary>
        protected void CreateOffsetLineTransform(GeometryModel3D model, Point3D p1, 
                                                 Point3D p2, double pixelOffset, Vector3D offsetDir)
        {
            Transform3DGroup trans = new Transform3DGroup();

            Vector3D lengthDir = new Vector3D();
            lengthDir.X = p2.X - p1.X; lengthDir.Y = p2.Y - p1.Y; lengthDir.Z = p2.Z - p1.Z;
            Debugging.AssertCondition((lengthDir.Length > 0), "zero length graphic member?");

            Vector3D offset = new Vector3D();
            offset.X = p1.X; offset.Y = p1.Y; offset.Z = p1.Z;

            //Scale factor in the thickness direction
            ScaleTransform3D st = new ScaleTransform3D(BaseGraphics.PixelSize, BaseGraphics.PixelSize, 1.0);
            st.Freeze();
            trans.Children.Add(st);
            // Registration with Add requires that the model is not already in
            // mPixelXYTransformations.
            mPixelXYTransformations.Add(model, 0);

            //Scale factor in the length direction
            trans.Children.Add(new ScaleTransform3D(1.0, 1.0, lengthDir.Length));

            // Angle rotation
            CoreVector3D inDir = new CoreVector3D(0.0, 0.0, 1.0);
            CoreVector3D outDir = new CoreVector3D(lengthDir.X, lengthDir.Y, lengthDir.Z);
            outDir.Normalize();
            double d = inDir.Dot(outDir);
            CoreVector3D cross = new CoreVector3D();
            RotateTransform3D rot;
            QuaternionRotation3D q = new QuaternionRotation3D();
            // The antiparallel case uses the same 180-degree rotation as
            // CreateArrowTransformWOTranslate.
            if (d < -0.99999)
            {
                // special case, rotation not uniquely defined
                cross = (new CoreVector3D(1.0, 0.0, 0.0)).Cross(inDir);
                q = new QuaternionRotation3D(new Quaternion(cross.X, cross.Y, cross.Z, 0.0));
            }
            else
            {
                cross = inDir.Cross(outDir);
                double s = Math.Sqrt((1.0 + d) * 2);
                double invs = 1 / s;
                q = new QuaternionRotation3D(new Quaternion(cross.X * invs, cross.Y * invs, cross.Z * invs, s / 2.0));
            }
            rot = new RotateTransform3D(q);
            trans.Children.Add(rot);

            //Start point translation
            trans.Children.Add(new TranslateTransform3D(offset));

            //offset translation
            if (!DoubleUtility.IsZero(pixelOffset) && offsetDir.Length > 0.0)
            {
                // For 20 pixels at a pixel size of 0.01, the line moves 0.2 units along offsetDir.
                double offsetValue = pixelOffset * BaseGraphics.PixelSize;
                var t = new TranslateTransform3D(offsetValue * offsetDir.X,
                                                 offsetValue * offsetDir.Y,
                                                 offsetValue * offsetDir.Z);
                t.Freeze();
                trans.Children.Add(t);
                // Index 4 is this translation's position: after the two scales, the rotation and
                // the start translation.
                mPixelOffsetTransformations.Add(model, new Tuple<int,double, Vector3D>(4, pixelOffset, offsetDir));
            }

            // Assigned last so the model never shows a half-built group.
            model.Transform = trans;

            return;       
        }


        /// <summary>
        /// Adds one stretched unit-line model per edge of a closed outline through pts, or a single
        /// segment for two points. Three points give edges 0-1, 1-2 and 2-0. Each model gets the
        /// Material current at call time, and the UnitLine parameter hides the static field of the
        /// same name.
        /// </summary>
        protected void CreateLines(List<Point3D> pts, MeshGeometry3D UnitLine,
                                            ref Model3DGroup lines)
        {
            // Loop through the points and create the lines

            for(int i = 0; i < pts.Count();++i)
            { 
                // Breaking at i = 1 for two points avoids drawing the same segment backwards.
                if(pts.Count() == 2 && i == 1)break; //open shape (beam and bar)
                Point3D p1, p2;

                p1 = pts[i];
                int j = i + 1;
                if (j == pts.Count())
                { j = 0; }
                p2 = pts[j];

                GeometryModel3D model = new GeometryModel3D();
                model.Geometry = UnitLine;
                CreateLineTransform(model, p1, p2);
                // Material is myMaterial at this moment; later changes reach these models only
                // through AssignMaterials.
                model.Material = Material;
                lines.Children.Add(model);
            }
            return;
        }

        /// <summary>
        /// Same as the overload above but with an explicit material, for lines that must not follow
        /// myMaterial.
        /// </summary>
        protected void CreateLines(List<Point3D> pts, MeshGeometry3D UnitLine, DiffuseMaterial material,
                                            ref Model3DGroup lines)
        {
            // Loop through the points and create the lines

            for (int i = 0; i < pts.Count(); ++i)
            {
                if (pts.Count() == 2 && i == 1) break; //open shape (beam and bar)
                Point3D p1, p2;

                p1 = pts[i];
                int j = i + 1;
                if (j == pts.Count())
                { j = 0; }
                p2 = pts[j];

                GeometryModel3D model = new GeometryModel3D();
                model.Geometry = UnitLine;
                CreateLineTransform(model, p1, p2);
                model.Material = material;
                lines.Children.Add(model);
            }
            return;
        }

        /// <summary>
        /// Pixel thickness scale times scale at index 0, registered in the XY map, followed by one
        /// frozen inner group holding the length scale, the identity placeholder, the rotation from
        /// +Z and the translation to p1.
        /// </summary>
        protected void CreateLineTransform(GeometryModel3D model,
                                                          Point3D p1, Point3D p2, double scale = 1.0)
        {
            Transform3DGroup trans = new Transform3DGroup();

            Vector3D lengthDir = new Vector3D();
            lengthDir.X = p2.X - p1.X; lengthDir.Y = p2.Y - p1.Y; lengthDir.Z = p2.Z - p1.Z;
            Debugging.AssertCondition((lengthDir.Length > 0), "zero length graphic member?");

            Vector3D offset = new Vector3D();
            offset.X = p1.X; offset.Y = p1.Y; offset.Z = p1.Z;

            //Scale factor in the thickness direction
            ScaleTransform3D st = new ScaleTransform3D(BaseGraphics.PixelSize * scale, BaseGraphics.PixelSize*scale, 1.0);
            st.Freeze();
            // Kept outside the frozen inner group so UpdatePixelSizeTransform can replace it.
            trans.Children.Add(st);

            // Freezing the inner part lets its transforms be shared and rendered without change
            // tracking; only the outer group changes.
            Transform3DGroup trans1 = new Transform3DGroup();
            trans1.Children.Add(new ScaleTransform3D(1.0, 1.0, lengthDir.Length));
            // Shared frozen identity placeholder; it has no effect on the result.
            trans1.Children.Add(IdentityScaleTransform);

            // Angle rotation
            CoreVector3D inDir = new CoreVector3D(0.0, 0.0, 1.0);
            CoreVector3D outDir = new CoreVector3D(lengthDir.X, lengthDir.Y, lengthDir.Z);
            outDir.Normalize();
            double d = inDir.Dot(outDir);
            CoreVector3D cross = new CoreVector3D();
            RotateTransform3D rot;
            QuaternionRotation3D q = new QuaternionRotation3D();
            if (d < -0.99999)
            {
                // special case, rotation not uniquely defined
                cross = (new CoreVector3D(1.0, 0.0, 0.0)).Cross(inDir);
                q = new QuaternionRotation3D(new Quaternion(cross.X, cross.Y, cross.Z, 0.0));
            }
            else
            {
                cross = inDir.Cross(outDir);
                double s = Math.Sqrt((1.0 + d) * 2);
                double invs = 1 / s;
                q = new QuaternionRotation3D(new Quaternion(cross.X * invs, cross.Y * invs, cross.Z * invs, s / 2.0));
            }
            rot = new RotateTransform3D(q);
            trans1.Children.Add(rot);
            // Registered at index 0, the outer thickness scale; a model already in the XY map
            // throws here.
            mPixelXYTransformations.Add(model, 0);
            trans1.Children.Add(new TranslateTransform3D(offset));
            // Freezing the group also freezes the unfrozen length scale, rotation and translation
            // inside it.
            trans1.Freeze();
            trans.Children.Add(trans1);

            model.Transform = trans;

            return;
        }

        /// <summary>
        /// Builds the transform of a line drawn offset from p1–p2 by an amount that varies linearly
        /// from pixelStart to pixelEnd pixels along offsetDirection, the shape described in the
        /// comment below. Unless createTransformationArrays is false, the model is registered so
        /// UpdatePixelSizeTransform can rebuild it.
        /// </summary>
        protected void CreateSlopedLineTransform(GeometryModel3D model, Point3D p1, Point3D p2,
                                                  Vector3D offsetDirection, double pixelStart, double pixelEnd,
                                                  bool createTransformationArrays = true)
        {
            Vector3D lengthDir = new Vector3D();
            lengthDir.X = p2.X - p1.X; lengthDir.Y = p2.Y - p1.Y; lengthDir.Z = p2.Z - p1.Z;
            double length = lengthDir.Length;
            Debugging.AssertCondition((lengthDir.Length > 0), "zero length graphic sloped member?");

            // A zero-length line gets an empty group, so it renders untransformed, instead of
            // dividing by zero below.
            if (length <= 0.0)
            {
                model.Transform = new Transform3DGroup();
                return;
            }

            // Equal start and end offsets are a plain offset line, handled and registered by
            // CreateOffsetLineTransform.
            if (DoubleUtility.Equals(pixelStart, pixelEnd))
            {
                CreateOffsetLineTransform(model, p1, p2, pixelStart, offsetDirection);
                return;
            }

            // Without a direction there is nothing to tilt toward, so the model gets an empty
            // group.
            if (offsetDirection.Length <= 0.0)
            {
                model.Transform = new Transform3DGroup();
                return;
            }
            // offsetDirection is a struct, so this normalises the local copy; the normalised value
            // is what gets stored for later rebuilds.
            offsetDirection.Normalize();

            //
            // The strategy here is to float a triangle vertically over the line.
            // the triangle is right angled covering the most basic situation.  The base of the
            // triangle is the line being drawn, the height the pixel offset at the end, and
            // the hairpin length being calculated.
            // The triangle angle is determined by the sine/cosine of the projection vector with
            // the actual line.  This determines how much of the pixel offset is actually
            // perpendicular along the line.
            //
            // we want to get something like the tooth of a saw using the triangle
            // so the general transformation is:
            // 1.  Make a triangle using the angle of the offset with the line
            // 2.  Offset the base of the triangle from the line according to the offsetPixelStart
            // 3.  Rotate the triangle so that the high side follows the offset direction
            // 4.  Move the base of the triangle to p1 to complete and save the transformation
            //

            //How far does the offset vector project onto the line?
            double projectAngle = Vector3D.DotProduct(offsetDirection, lengthDir) / length;

            //What is the normal (and independent) length of the offset?
            double normalOffsetRatio = Math.Sqrt(1.0 - projectAngle * projectAngle);
            // Offset growth in world units. Example: length 10, a perpendicular direction
            // (projectAngle 0), pixelStart 0, pixelEnd 50 and PixelSize 0.02 give pixelOffset 1,
            // normalOffset 1, constantOffset 10 and beta = -atan2(1, 10), about -5.71 degrees.
            double pixelOffset = (pixelEnd - pixelStart) * BaseGraphics.PixelSize;

            // alpha is the angle between the offset direction and the line itself
            // calculate beta with
            // b = atan(normalOffset / (lineLength + pixelOffset * projectAngle))

            double normalOffset = pixelOffset * normalOffsetRatio;

            // to make this look natural, intepret in the line the line is longer by the part parallel
            // to the offsetDirection
            double constantOffset = length + pixelOffset * projectAngle;

            // Negative, so the rotation about the cross axis lifts the far end toward
            // offsetDirection.
            double beta = -Math.Atan2(normalOffset, constantOffset);

            // In the example the hypotenuse is about 10.05, a triangleRatio near 1.005, so the
            // rotated line still reaches the far end's offset.
            double hypotenuse = Math.Sqrt(normalOffset * normalOffset + constantOffset * constantOffset);
            double triangleRatio = hypotenuse / length;

            // Children: pixel thickness scale, length scale, rotation onto the line, optional tilt
            // and start offset, then the translation to p1.
            Transform3DGroup slopedTransform = new Transform3DGroup();
            //Scale factor in the thickness direction
            ScaleTransform3D st = new ScaleTransform3D(BaseGraphics.PixelSize, BaseGraphics.PixelSize, 1.0);
            st.Freeze();
            slopedTransform.Children.Add(st);

            //Scale factor in the length direction
            ScaleTransform3D stLength = new ScaleTransform3D(1.0, 1.0, length * triangleRatio);
            stLength.Freeze();
            slopedTransform.Children.Add(stLength);

            // Angle rotation
            CoreVector3D zAxis = new CoreVector3D(0.0, 0.0, 1.0);
            CoreVector3D inLineAxis = new CoreVector3D(lengthDir.X, lengthDir.Y, lengthDir.Z);
            inLineAxis.Normalize();
            // Aligns local +Z with the line before the tilt and the move to p1.
            var rotAxisAngle = VisualTransform.SingleAxisRotation(zAxis, inLineAxis);
            rotAxisAngle.Freeze();
            slopedTransform.Children.Add(rotAxisAngle);

            // offsetDirection is not parallel to the line
            if (!DoubleUtility.Equals(Math.Abs(Vector3D.DotProduct(offsetDirection, lengthDir)),
                                    offsetDirection.Length * lengthDir.Length))
            {
                // Only non-parallel offsets get the tilt and start offset. A parallel direction
                // has no defined cross axis; its line is then not tilted and, since the
                // registration below also sits in this branch, not registered for pixel updates.
                Vector3D cross = Vector3D.CrossProduct(offsetDirection, lengthDir);
                cross.Normalize();
                Transform3DGroup t2 = new Transform3DGroup();

                //rotate to follow the offset direction
                RotateTransform3D rotate = new RotateTransform3D(new AxisAngleRotation3D(cross, beta * 180.0 / Math.PI));
                t2.Children.Add(rotate);

                //translate by the starting pixel offset along the direction
                double pixelAmount = pixelStart * BaseGraphics.PixelSize;
                var translate = new TranslateTransform3D(pixelAmount * offsetDirection.X,
                                                         pixelAmount * offsetDirection.Y,
                                                         pixelAmount * offsetDirection.Z);
                translate.Freeze();

                t2.Children.Add(translate);
                t2.Freeze();
                slopedTransform.Children.Add(t2);

                // UpdatePixelSizeTransform passes false, so rebuilding never registers the model
                // twice.
                if (createTransformationArrays)
                {
                    this.mPixelSlopedTransformations.Add(model,
                                                        new Tuple<Point3D, Point3D, Vector3D, double, double>(p1, p2, offsetDirection, pixelStart, pixelEnd));
                }
            }

            //translate a point1
            var trans = new TranslateTransform3D(new Vector3D { X = p1.X, Y = p1.Y, Z = p1.Z });
            trans.Freeze();
            // The translation to p1 comes last, so scaling and rotation act about the line's
            // start.
            slopedTransform.Children.Add(trans);

            model.Transform = slopedTransform;
            return;
        }

        /// <summary>
        /// Draws a linearly varying line load from p1 to p2: a sloped bounding line offset by the
        /// arrow lengths, an optional line along the member in picture view, and evenly spaced
        /// arrows whose size follows the value from startValue to endValue. Zero-length spans draw
        /// nothing.
        /// </summary>
        protected void CreateLinearLineLoad(Point3D p1, Point3D p2, bool lastArrow,
                    double startValue, double endValue, Vector3D loadDirection,
                     ref Model3DGroup group, double loadArrowMagnifier, bool isMoment = false,
                     bool createBoundingLines = true, double translateAmount = 0.0,
                     bool forcePictureView = false)
        {
            double dx = p2.X - p1.X;
            double dy = p2.Y - p1.Y;
            double dz = p2.Z - p1.Z;
            double totalLength = Math.Sqrt(dx * dx + dy * dy + dz * dz);
            if (totalLength <= 0.0)
            {
                return;
            }
            double diff = endValue - startValue;

            // Example: an arrow length of 40 pixels and magnifier 1 give 40 pixels per unit of
            // load value.
            double scaledLoadArrowPixelLength = loadArrowPixelLength * loadArrowMagnifier;

            if (!isMoment & createBoundingLines)
            {
                GeometryModel3D model = new GeometryModel3D { Geometry = LoadUnitLine };
                // translateAmount is turned into load-value units so it can be added to each end
                // value; with translateAmount 0, start 0.5 and end 1, the bounding line runs from
                // 20 to 40 pixels off the member.
                double normalizedTwoMagnifier = translateAmount / scaledLoadArrowPixelLength;

                var direction = loadDirection;
                // When loads are not drawn away from the member, the bounding line flips to the
                // other side, matching the flipped arrow geometry chosen below.
                if (!DrawLoadsAway)
                {
                    direction = -direction;
                }
                // Equal end values fall through to CreateOffsetLineTransform inside
                // CreateSlopedLineTransform.
                CreateSlopedLineTransform(model, p1, p2, direction,
                    (normalizedTwoMagnifier + startValue) * scaledLoadArrowPixelLength,
                    (normalizedTwoMagnifier + endValue) * scaledLoadArrowPixelLength);

                model.Material = Material;
                group.Children.Add(model);

                // Uses equal start and end offsets, so this line is a plain offset line along
                // loadDirection, not flipped.
                if (ModelDrawingQuality == GraphicQuality.PICTURE_VIEW | forcePictureView)
                {
                    // picture view also draws the line along the member
                    GeometryModel3D model2 = new GeometryModel3D {Geometry = LoadUnitLine};
                    CreateSlopedLineTransform(model2, p1, p2, loadDirection, translateAmount,
                                                       translateAmount);
                    model2.Material = Material;
                    group.Children.Add(model2);
                }
            }

            // At least two divisions, so both ends get an arrow and the step divisor below is
            // never zero.
            int nDivisions = loadArrowCount(totalLength, scaledLoadArrowPixelLength);
            if (nDivisions < 2)
            {
                nDivisions = 2;
            }

            // The steps divide the span into nDivisions - 1 gaps; for 3 divisions, start 0 and end
            // 1 the arrows carry 0, 0.5 and 1 at the start, middle and end.
            dx = dx / ((double)nDivisions - 1);
            dy = dy / ((double)nDivisions - 1);
            dz = dz / ((double)nDivisions - 1);
            diff = diff / ((double)nDivisions - 1);

            double x1 = p1.X, y1 = p1.Y, z1 = p1.Z;
            double arrowValue = startValue;

            //The individual load arrows are drawn at the same magnification as any line load displays
            for (int i = 0; i < nDivisions; ++i)
            {
                // The last arrow is drawn only when lastArrow is true, so adjacent spans can share
                // an end point without doubling the arrow there.
                if (i != nDivisions - 1 || lastArrow)
                {
                    // Zero-valued arrows are skipped, but the position and value still advance
                    // below, keeping later arrows in place.
                    if (DoubleUtility.NotZero(arrowValue))
                    {
                        GeometryModel3D model = new GeometryModel3D();
                        if (isMoment)
                        {
                            // Moment arcs scale by |value| alone; force arrows below also include
                            // the magnifier.
                            model.Geometry = arrowValue < 0.0 ? NegMomentArc : PosMomentArc;
                            CreateScaledArrowTransform(model, new Point3D(x1, y1, z1), loadDirection,
                                                       Math.Abs(arrowValue), true, 0.0);
                        }
                        else
                        {
                            // The arrow glyph depends on both the sign and DrawLoadsAway, so
                            // arrows always point along the load while sitting on the
                            // bounding-line side.
                            if (!DrawLoadsAway)
                            {
                                model.Geometry = arrowValue < 0.0 ? NegLoadArrow : UpPosLoadArrow;
                            }
                            else
                                model.Geometry = arrowValue < 0.0 ? DownNegLoadArrow : PosLoadArrow;

                            // Straight arrows get translateAmount so they line up with the shifted
                            // bounding line.
                            CreateScaledArrowTransform(model, new Point3D(x1, y1, z1), loadDirection,
                                                       Math.Abs(arrowValue * loadArrowMagnifier), false, translateAmount);
                        }
                        model.Material = Material;
                        group.Children.Add(model);
                    }
                    x1 += dx;
                    y1 += dy;
                    z1 += dz;
                    arrowValue += diff;
                }
            }
        }

        /// <summary>
        /// Draws a uniform line load as identically shaped arrows spaced along p1–p2, plus bounding
        /// lines, and returns the shared transform so callers can reuse it for more spans. A
        /// zero-length span returns allButTranslate unchanged, which can be null.
        /// </summary>
        protected Transform3DGroup CreateUniformLineLoad(Point3D p1, Point3D p2, bool lastArrow, bool isNegative,
               Vector3D loadDirection, ref Model3DGroup group, double loadArrowMagnifier,
              bool isMoment = false, Transform3DGroup allButTranslate = null, bool createBoundingLines = true)
        {
            double dx = p2.X - p1.X;
            double dy = p2.Y - p1.Y;
            double dz = p2.Z - p1.Z;
            double totalLength = Math.Sqrt(dx * dx + dy * dy + dz * dz);
            if (totalLength <= 0.0)
            {
                // Nothing is drawn and no transform is created for a degenerate span.
                return allButTranslate;
            }

            // The bounding line sits a full arrow length away, since every arrow has the same
            // size.
            double useScaling = loadArrowPixelLength * loadArrowMagnifier;

            // Flipping both the sign and the direction keeps the arrows pointing the same way
            // while moving them to the other side.
            if (!DrawLoadsAway && !isMoment)
            {
                isNegative = !isNegative;
                loadDirection = -loadDirection;
            }
            if (!isMoment & createBoundingLines)
            {
                //Create the translated line to show the straight line that bounds the translated arrow thrusts
                GeometryModel3D model = new GeometryModel3D();
                model.Geometry = LoadUnitLine;
                // The offset is in pixels and is registered for pixel-size updates inside
                // CreateOffsetLineTransform.
                CreateOffsetLineTransform(model, p1, p2, useScaling, loadDirection);
                model.Material = Material;
                group.Children.Add(model);

                if (ModelDrawingQuality == GraphicQuality.PICTURE_VIEW)
                {
                    // picture view also draws the line along the member
                    GeometryModel3D model2 = new GeometryModel3D();
                    model2.Geometry = LoadUnitLine;
                    CreateLineTransform(model2, p1, p2);
                    model2.Material = Material;
                    group.Children.Add(model2);
                }
            }

            // As in the linear case, at least two arrows are placed, one at each end.
            int nDivisions = loadArrowCount(totalLength, useScaling);
            if (nDivisions < 2)
            {
                nDivisions = 2;
            }

            dx = dx / ((double)nDivisions - 1);
            dy = dy / ((double)nDivisions - 1);
            dz = dz / ((double)nDivisions - 1);

            double x1 = p1.X, y1 = p1.Y, z1 = p1.Z;
            for (int i = 0; i < nDivisions; ++i)
            {
                if (i != nDivisions - 1 || lastArrow)
                {
                    GeometryModel3D model = new GeometryModel3D();
                    // Built once on the first arrow from the possibly flipped direction; a
                    // transform passed in is used as given, so it must match this direction and
                    // magnifier.
                    if (allButTranslate == null)
                    {
                        allButTranslate = CreateArrowTransformWOTranslate(loadDirection,
                                                loadArrowMagnifier, isMoment);
                    }
                    if (isMoment)
                    {
                        model.Geometry = isNegative ? NegMomentArc : PosMomentArc;
                        TranslateArrowTransform(model, x1, y1, z1, allButTranslate);
                    }
                    else
                    {
                        model.Geometry = isNegative ? NegLoadArrow : PosLoadArrow;

                        TranslateArrowTransform(model, x1, y1, z1, allButTranslate);
                    }
                    model.Material = Material;
                    group.Children.Add(model);
                    x1 += dx;
                    y1 += dy;
                    z1 += dz;
                }
            }
            // Returned so the next span can reuse the same frozen rotation and scale.
            return allButTranslate;
        }


        /// <summary>
        /// Joins consecutive points, including last back to first, with triangular tubes; the mesh
        /// is left unfrozen.
        /// </summary>
        protected static MeshGeometry3D Polygon(List<Point3D> pts, double thickness)
        {
            var ret = new MeshGeometry3D();
            LatheSection[] sections = new LatheSection[2];
            sections[0] = new LatheSection(0, thickness / 2, true);
            sections[1] = new LatheSection(1, thickness / 2, true);


            // Each edge is a separate three-sided lathe, merged into one mesh.
            for (int i = 0; i < pts.Count(); ++i)
            {
                Point3D p1 = pts[i];
                Point3D p2;
                if (i < pts.Count - 1)
                {
                    p2 = pts[i + 1];
                }
                else
                {
                    p2 = pts[0];
                }
                MergeMeshGeometries(new LatheMesh3D(p1, p2, sections,
                                                3, false, false, false).Geometry, ref ret);
            }
            return ret;
        }

        /// <summary>
        /// Thin wrapper that returns the triangulator's indices for a simple polygon.
        /// </summary>
        public static void CreateTriangulatedPolygon(IList<Point> positions,
                                                     out List<int> triangleIndices)
        {
            var triangulator = new Triangulator(positions);
            triangleIndices = triangulator.CreateTriangleIndices();
        }

        /// <summary>
        /// Treats positions as a curve over the X axis and splits it wherever Y changes sign or
        /// touches zero. Each piece is closed against the axis and triangulated separately, and all
        /// pieces are appended with their indices offset. positions must not be empty.
        /// </summary>
        public static void CreateComplexTriangulatedPolygon(IList<Point> positions,
                                                            out List<Point> trianglePoints,
                                                            out List<int> triangleIndices)
        {
            triangleIndices = new List<int>();
            trianglePoints = new List<Point>();
            List<Point> piecePoints = new List<Point>();

            // A curve not starting at the origin is closed by first adding the origin to the first
            // piece.
            if (Math.Abs(positions[0].X) > 0.0001 || Math.Abs(positions[0].Y) > 0.0001)
            {
                piecePoints.Add(new Point(0.0, 0.0));
            }

            // Math.Sign gives -1, 0 or 1; the sign of the current piece is tracked so a crossing
            // can be detected.
            int signY = Math.Sign(positions[0].Y);

            piecePoints.Add(positions[0]);
            for (int i = 1; i < positions.Count; ++i)
            {
                // A point on the axis, or a sign change, ends the current piece.
                if (Math.Sign(positions[i].Y) != signY || DoubleUtility.IsZero(positions[i].Y))
                {
                    double newX = 0;
                    if (DoubleUtility.IsZero(positions[i].Y))
                    {
                        piecePoints.Add(positions[i]);
                        newX = positions[i].X;
                    }
                    else
                    {
                        var x1 = positions[i - 1].X;
                        var y1 = positions[i - 1].Y;
                        var x2 = positions[i].X;
                        var y2 = positions[i].Y;

                        // Linear interpolation to the axis crossing; for (2, 3) to (4, -1) this
                        // gives 2 - 3·2/(-4) = 3.5.
                        newX = x1 - y1 * (x2 - x1) / (y2 - y1);
                        piecePoints.Add(new Point(newX, 0.0));
                    }
                    // Pieces with fewer than three points have no area and are dropped.
                    if (piecePoints.Count > 2)
                    {
                        List<int> indices;
                        CreateTriangulatedPolygon(piecePoints, out indices);

                        int pointOffset = trianglePoints.Count;
                        foreach (Point pt in piecePoints)
                        {
                            trianglePoints.Add(pt);
                        }
                        foreach (int i0 in indices)
                        {
                            triangleIndices.Add(i0 + pointOffset);
                        }
                    }
                    // The next piece starts at the crossing on the axis.
                    piecePoints.Clear();
                    piecePoints.Add(new Point(newX, 0.0));
                    // After an on-axis point the next input point starts the new piece; the extra
                    // increment keeps the loop from adding it a second time.
                    if (DoubleUtility.IsZero(positions[i].Y))
                    {
                        i++;
                    }
                    if (i < positions.Count)
                    {
                        signY = Math.Sign(positions[i].Y);
                        piecePoints.Add(positions[i]);
                    }
                }
                else
                {
                    piecePoints.Add(positions[i]);
                }
            }

            // Closes the final piece down to the axis unless it already ends within 0.01 of it.
            if (!DoubleUtility.IsZeroWithTolerance(positions.Last().Y, 1.0e-2))
            {
                piecePoints.Add(new Point(positions.Last().X, 0.0));               
            }

            // The final piece goes through the same triangulation and offsetting as the others.
            if (piecePoints.Count > 2)
            {
                List<int> indices;
                CreateTriangulatedPolygon(piecePoints, out indices);

                int pointOffset = trianglePoints.Count;
                foreach (Point pt in piecePoints)
                {
                    trianglePoints.Add(pt);
                }
                foreach (int i0 in indices)
                {
                    triangleIndices.Add(i0 + pointOffset);
                }
            }
        }

        /// <summary>
        /// Builds wire frame line pairs for an extruded section: every shape point is rotated into
        /// the member frame and placed at both p1 and p2. Lines join consecutive points at each
        /// end, close each shape back to its first point and, depending on reduceExtrusions, run
        /// lengthwise from p1 to p2.
        /// </summary>
        public void AddWireFrame(List<List<Point>> positions, Point3D p1, Point3D p2, IVector3D ylocal, bool reduceExtrusions, int extrusionCount = 4, bool clearPositions = true)
        {
            // Clears child visuals only; the Positions are replaced at the end of the method.
            mWireFrame.Children.Clear();

            // Built from the line direction and then the beta-angle rotation about ylocal, so the
            // section is turned the same way the member is.
            var transform = new Transform3DGroup();
            var startTransform = VisualTransform.LineRotationTransform(p1, p2);
            transform.Children.Add(startTransform);
            transform.Children.Add(VisualTransform.BetaAngleRotationTransform(p1, p2, ylocal, startTransform));
            var wireFramePositions = new Point3DCollection();
            // With clearPositions false, new lines are appended to those already present.
            if (!clearPositions)
            {
                wireFramePositions = new Point3DCollection(mWireFrame.Positions);
            }

            foreach (var shape in positions)
            {
                Point3D initialPoint = new Point3D();
                Point3D initialShapePoint = new Point3D();
                // Counting starts at extrusionCount, so with reduction on and the default of 4,
                // lengthwise lines appear at points 4, 8 and so on.
                int currExtrusion = extrusionCount;
                var lastPoint = initialPoint;
                var lastShapePoint = initialShapePoint;
                foreach (var point in shape)
                {
                    currExtrusion++;
                    // The shape point is rotated once for each end and then moved to p1 or p2.
                    Point3D shapePoint1 = transform.Transform(new Point3D(point.X, point.Y, 0.0));
                    shapePoint1.X += p1.X;
                    shapePoint1.Y += p1.Y;
                    shapePoint1.Z += p1.Z;
                    Point3D shapePoint2 = transform.Transform(new Point3D(point.X, point.Y, 0.0));
                    shapePoint2.X += p2.X;
                    shapePoint2.Y += p2.Y;
                    shapePoint2.Z += p2.Z;
                    // Without reduction every point gets a lengthwise line.
                    if (!reduceExtrusions || currExtrusion == extrusionCount)
                    {
                        wireFramePositions.Add(shapePoint1);
                        wireFramePositions.Add(shapePoint2);
                    }
                    if (currExtrusion >= extrusionCount)
                    {
                        currExtrusion = 0;
                    }

                    // Points are compared by value, and each pair of positions below forms one
                    // line segment.
                    if (point != shape.First())
                    {
                        wireFramePositions.Add(lastPoint);
                        wireFramePositions.Add(shapePoint1);
                        wireFramePositions.Add(lastShapePoint);
                        wireFramePositions.Add(shapePoint2);
                    }
                    // Closing lines at both ends run from the first point to the last.
                    if (point == shape.Last())
                    {
                        wireFramePositions.Add(initialPoint);
                        wireFramePositions.Add(shapePoint1);
                        wireFramePositions.Add(initialShapePoint);
                        wireFramePositions.Add(shapePoint2);
                    }
                    else if (point == shape.First())
                    {
                       initialPoint = shapePoint1;
                        initialShapePoint = shapePoint2;
                    }

                    lastPoint = shapePoint1;
                    lastShapePoint = shapePoint2;

                }
            }

            // Black lines half a unit thick; RefreshGeometry shows them only in picture view.
            mWireFrame.LineColor = Colors.Black;
            mWireFrame.LineThickness = 0.5;
            mWireFrame.Positions = wireFramePositions;
            // Sets an attribute for the DirectX renderer asking it to cache these lines in its
            // regular render texture.
            mWireFrame.SetDXAttribute(DXAttributeType.ShouldCacheInRegularRenderTexture, 1.0);
        }


        /// <summary>
        /// Extrudes each outer shape into side walls, adding caps per shape only when there are no
        /// holes. Holes become inward-facing walls, and with holes and createEnds both caps come
        /// from a joint triangulation of each shape with all holes. Texture coordinates of the caps
        /// are measured from the minimum X and Y over the outer shapes.
        /// </summary>
        public static MeshGeometry3D CreateExtrudedMeshGeometry(
                List<List<Point>> positions, List<List<Point>> holes, bool createEnds,
                double extrudeLength, bool extrudeTrueLength = false, double zOffset = 0.0)
        {
            var mesh = new MeshGeometry3D();
            // The minimum is collected across all outer shapes so their cap textures line up.
            double xMin = double.MaxValue, yMin = double.MaxValue;
            foreach (var posList in positions)
            {
                foreach (var point in posList)
                {
                    xMin = Math.Min(xMin, point.X);
                    yMin = Math.Min(yMin, point.Y);
                }
                var t = new Triangulator(posList);
                List<int> tris = null;
                // Fixed index lists are used for triangles and quads; the quad split into 0-1-3
                // and 1-2-3 assumes a convex quad.
                if (posList.Count == 3)
                {
                    //the definition with tris  {0, 1, 2} is more apt to have normals pointing outward, this is relevenat when
                    //makeing a channel with a lip to determine if the channel is facing inward or outward
                    tris = new List<int> { 0, 1, 2 };
                }
                else if (posList.Count == 4)
                {
                    // Any other count goes to the triangulator.
                    tris = new List<int> { 0, 1, 3, 1, 2, 3 };
                }
                else
                {
                    tris = t.CreateTriangleIndices();
                }
                if (tris != null && tris.Count > 0)
                {
                    // Passing the winding as flipNormals keeps walls outward for both clockwise
                    // and counterclockwise input.
                    var isClockwise = t.IsClockwise;
                    // Caps are made here only for shapes without holes; shapes with holes get
                    // their caps below.
                    MergeMeshGeometries(CreateExtrudedMeshGeometry(posList, tris, isClockwise, createEnds && holes.Count() == 0, extrudeLength, extrudeTrueLength, zOffset), ref mesh);
                }
            }
            foreach (var posList in holes)
            {
                var t = new Triangulator(posList);
                List<int> tris = null;
                if (posList.Count == 3)
                {
                    tris = new List<int> { 0, 1, 2 };
                }
                else if (posList.Count == 4)
                {
                    tris = new List<int> { 0, 1, 3, 1, 2, 3 };
                }
                else
                {
                    tris = t.CreateTriangleIndices();
                }
                if (tris != null && tris.Count > 0)
                {
                    // Inverted winding makes hole walls face into the hole, which is outward from
                    // the solid.
                    var isClockwise = !t.IsClockwise;
                    MergeMeshGeometries(CreateExtrudedMeshGeometry(posList, tris, isClockwise, false, extrudeLength, extrudeTrueLength, zOffset), ref mesh);
                }
            }
            // Caps with holes need a triangulation of the outer shape and the holes together, so
            // they are made separately.
            if (createEnds && holes.Any())
            {
                foreach (var shape in positions)
                {
                    var newShape = new List<Point>();
                    var tris = new List<int>();
                    // Skips a shape whose triangulation gives no triangle.
                    IXRARIX.UI.Graphics.Meshing.Triangulator.Triangulate(shape, holes, out newShape, out tris);
                    if (newShape.Count < 3 || tris.Count < 1)
                    {
                        continue;
                    }
                    var points3D = new Point3DCollection(newShape.Count);
                    var points2D = new PointCollection(newShape.Count);

                    foreach (var point in newShape)
                    {
                        points3D.Add(new Point3D(point.X, point.Y, 0.0));
                        var x = point.X - xMin;
                        var y = point.Y - yMin;
                        points2D.Add(new Point(x, y));
                    }

                    // Winding is read from the first triangle only and applied to all of them.
                    var poly = IXRARIX.Core.Geometry.Polygon3D.TryConstructPolygon3D(new List<IPoint3D>
                                                    {
                                                        new CorePoint3D(newShape[tris[0]].X, newShape[tris[0]].Y, 0),
                                                        new CorePoint3D(newShape[tris[1]].X, newShape[tris[1]].Y, 0),
                                                        new CorePoint3D(newShape[tris[2]].X, newShape[tris[2]].Y, 0)
                                                    }, null);
                    bool isClockwiseOrdering = false;
                    if (poly != null)
                    {
                        isClockwiseOrdering = poly.HasClockwiseOrdering;
                    }
                    var count = tris.Count / 3;
                    {
                        var triIndices = new Int32Collection(tris);
                        // The bottom cap swaps the second and third index of every triangle unless
                        // the ordering is clockwise, making it face -Z.
                        if (!isClockwiseOrdering)
                        {
                            int offset = 0;
                            for (int i = 0; i < count; ++i)
                            {
                                int temp = triIndices[offset + 1];
                                triIndices[offset + 1] = triIndices[offset + 2];
                                triIndices[offset + 2] = temp;
                                offset += 3;
                            }
                        }

                        var newMesh = new MeshGeometry3D();
                        newMesh.TriangleIndices = triIndices;
                        newMesh.Positions = points3D;
                        newMesh.TextureCoordinates = points2D;
                        // Normals are added only when the mesh already has them, so
                        // MergeMeshGeometries does not drop the existing set.
                        if (mesh.Normals.Count > 0)
                        {
                            var normals = new Vector3DCollection(newMesh.Positions.Count);
                            for (int i = 0; i < newMesh.Positions.Count; ++i)
                            {
                                normals.Add(new Vector3D(0, 0, -1));
                            }
                            newMesh.Normals = normals;
                        }
                        MergeMeshGeometries(newMesh, ref mesh);
                    }

                    // The top cap sits at Z 1 unless the true length is asked for.
                    double length = extrudeTrueLength ? extrudeLength : 1.0;
                    var otherPoints3D = new Point3DCollection(newShape.Count);
                    var otherPoints2D = new PointCollection(newShape.Count);

                    foreach (var point in newShape)
                    {
                        otherPoints3D.Add(new Point3D(point.X, point.Y, length));
                        var x = point.X - xMin;
                        var y = point.Y - yMin;
                        otherPoints2D.Add(new Point(x, y));
                    }
                    var otherTris = new Int32Collection(tris);
                    {
                        // The top cap swaps in the opposite case to the bottom, so the two caps
                        // face away from each other.
                        if (isClockwiseOrdering)
                        {
                            int offset = 0;
                            for (int i = 0; i < count; ++i)
                            {
                                int temp = otherTris[offset + 1];
                                otherTris[offset + 1] = otherTris[offset + 2];
                                otherTris[offset + 2] = temp;
                                offset += 3;
                            }
                        }

                        var otherMesh = new MeshGeometry3D();
                        otherMesh.TriangleIndices = otherTris;
                        otherMesh.Positions = otherPoints3D;
                        otherMesh.TextureCoordinates = otherPoints2D;
                        if (mesh.Normals.Count > 0)
                        {
                            var normals = new Vector3DCollection(otherMesh.Positions.Count);
                            for (int i = 0; i < otherMesh.Positions.Count; ++i)
                            {
                                normals.Add(new Vector3D(0, 0, 1));
                            }
                            otherMesh.Normals = normals;
                        }
                        MergeMeshGeometries(otherMesh, ref mesh);
                    }
                }
            }

            return mesh;
        }


        /// <summary>
        /// Extrudes one polygon along +Z using its triangle indices for the caps. With createEnds
        /// the vertices are laid out in four rings of n: bottom cap, wall bottom, wall top, top
        /// cap; without caps only the two wall rings. Walls are built only on boundary edges, found
        /// by dropping edges used by two triangles.
        /// </summary>
        public static MeshGeometry3D CreateExtrudedMeshGeometry(IList<Point> positions, IList<int> triangleIndices, bool flipNormals, bool createEnds,
                                                                double extrudeLength, bool extrudeTrueLength = false, double zOffset = 0)
        {
            var mesh = new MeshGeometry3D();
            int pointsCount = positions.Count;
            int temp;
            var newTriangleIndices = new Int32Collection();
            var newPositions = new Point3DCollection(pointsCount * 2);
            var normals = new Vector3DCollection();
            var textureCoordinates = new PointCollection(pointsCount * 2);

            var startPoints = new Point3D[pointsCount];
            var extrudeDirections = new Vector3D[pointsCount];
            var distances = new double[pointsCount];

            double xMin = double.MaxValue, yMin = double.MaxValue;

            // With extrudeTrueLength the solid is centred on zOffset; a length of 4 puts the
            // bottom at -2 and the top at 2.
            double offset = 0;
            if (extrudeTrueLength)
            {
                offset -= extrudeLength / 2;
            }

            offset += zOffset;

            for (temp = 0; temp < pointsCount; ++temp)
            {
                startPoints[temp] = new Point3D(positions[temp].X, positions[temp].Y, offset);
                xMin = Math.Min(xMin, positions[temp].X);
                yMin = Math.Min(yMin, positions[temp].Y);
            }

            // Each wall normal is the average of the perpendiculars (dy, -dx) of the two edges
            // meeting at the point, left unnormalised.
            for (int i = 0; i < pointsCount; ++i)
            {
                int prevIndex = i - 1;
                if (prevIndex < 0) prevIndex = pointsCount - 1;
                int nextIndex = i + 1;
                if (nextIndex >= pointsCount) nextIndex = 0;

                double dx1 = startPoints[i].X - startPoints[prevIndex].X;
                double dy1 = startPoints[i].Y - startPoints[prevIndex].Y;
                double dx2 = startPoints[nextIndex].X - startPoints[i].X;
                double dy2 = startPoints[nextIndex].Y - startPoints[i].Y;

                // For a counterclockwise unit square, point (0, 0) gets (-0.5, -0.5), facing
                // outward.
                extrudeDirections[i] = new Vector3D((dy1 + dy2) / 2, -(dx1 + dx2) / 2, 0);


                // Distances accumulate along the outline from point 0 and become the V texture
                // coordinate of the walls.
                if (i == 0)
                    distances[i] = 0;
                else
                    distances[i] = distances[i - 1] + Math.Sqrt(dx1 * dx1 + dy1 * dy1);
            }
            // The bottom cap ring comes first, so its vertices are indices 0 to n-1.
            if (createEnds)
            {
                AddTriangleIndices(newTriangleIndices, triangleIndices, 0, flipNormals);

                for (int i = 0; i < pointsCount; ++i)
                {
                    newPositions.Add(startPoints[i]);
                    normals.Add(new Vector3D(0, 0, -1));
                    var x = positions[i].X - xMin;
                    var y = positions[i].Y - yMin;
                    textureCoordinates.Add(new Point(x, y));
                }
            }

            // Without the true length the extrusion is one unit, for callers that scale along Z
            // afterwards.
            var length = 1.0;
            if (extrudeTrueLength)
            {
                length = extrudeLength;
            }

            var direction = new Vector3D(0, 0, length);

            for (int i = 0; i < pointsCount; ++i)
            {
                newPositions.Add(startPoints[i]);
                normals.Add(extrudeDirections[i]);
                textureCoordinates.Add(new Point(0, distances[i]));
            }

            // The top wall ring starts at n or 2n, depending on caps.
            for (int i = 0; i < pointsCount; ++i)
            {
                newPositions.Add(startPoints[i] + direction);
                normals.Add(extrudeDirections[i]);
                textureCoordinates.Add(new Point(extrudeLength, distances[i]));
            }

            // Edges are collected from every triangle so that shared, interior edges can be
            // recognised.
            var sides = new List<TriangleSide>();

            int offset1 = 0;
            for (int i = 0; i < triangleIndices.Count / 3; ++i)
            {
                sides.Add(new TriangleSide(triangleIndices[offset1], triangleIndices[offset1 + 1]));
                sides.Add(new TriangleSide(triangleIndices[offset1 + 1], triangleIndices[offset1 + 2]));
                sides.Add(new TriangleSide(triangleIndices[offset1 + 2], triangleIndices[offset1]));

                offset1 += 3;
            }

            // offset2 and offset3 are the start indices of the bottom and top wall rings.
            var offset2 = 0;
            if (createEnds)
            {
                offset2 = pointsCount;
            }
            var offset3 = pointsCount;
            if(createEnds)
            {
                offset3 = 2*pointsCount;
            }
            // TriangleSide treats (a, b) and (b, a) as equal, so an interior diagonal appears in a
            // group of two and is skipped. For the quad split 0-1-3 and 1-2-3, edge 1-3 drops out
            // and the four outer edges remain.
            foreach (var grouping in sides.GroupBy(side => side))
            {
                // Edges shared by two triangles lie inside the polygon and must not become walls.
                if (grouping.Count() > 1)
                {
                    continue;
                }

                var side = grouping.Key;
                int index1 = side.Start + offset2;
                int index2 = side.End + offset2;
                int index3 = side.Start + offset3;
                int index4 = side.End + offset3;

                // Each boundary edge becomes two triangles; flipNormals reverses their winding.
                if (flipNormals)
                {
                    newTriangleIndices.Add(index1);
                    newTriangleIndices.Add(index2);
                    newTriangleIndices.Add(index4);

                    newTriangleIndices.Add(index4);
                    newTriangleIndices.Add(index3);
                    newTriangleIndices.Add(index1);
                }
                else
                {
                    newTriangleIndices.Add(index1);
                    newTriangleIndices.Add(index4);
                    newTriangleIndices.Add(index2);

                    newTriangleIndices.Add(index4);
                    newTriangleIndices.Add(index1);
                    newTriangleIndices.Add(index3);
                }
            }
            // The top cap uses the opposite winding from the bottom, so it faces +Z.
            if (createEnds)
            {
                var offset4 = 3*pointsCount;
                
                AddTriangleIndices(newTriangleIndices, triangleIndices, offset4, !flipNormals);

                for (int i = 0; i < pointsCount; ++i)
                {
                    // The top cap copies the wall top ring, which lies at index i + 2n when caps
                    // are on.
                    newPositions.Add(newPositions[i+2*pointsCount]);
                    normals.Add(new Vector3D(0, 0, 1));
                    var x = positions[i].X - xMin;
                    var y = positions[i].Y - yMin;
                    textureCoordinates.Add(new Point(x, y));
                }
            }

            mesh.TriangleIndices = newTriangleIndices;
            mesh.Positions = newPositions;
            mesh.TextureCoordinates = textureCoordinates;
            // Normals are set only if any were made; this method always makes wall normals, so the
            // guard never skips them.
            if(normals.Count > 0)
                mesh.Normals = normals;

            return mesh;
        }

        /// <summary>
        /// Builds a solid through several cross sections, each placed at its normalised length
        /// fraction, so the Z of the result runs from 0 to 1. Every section must have the same
        /// point count and the same number of holes, and at least two sections are needed;
        /// otherwise an empty mesh is returned.
        /// </summary>
        public static MeshGeometry3D CreateTaperedExtrudedMeshGeometry(List<List<Point>> positions, List<List<Point>> holePositions, 
                                                                        List<double> _lengthFractions, bool createEnds, double extrudedLength)
        {
            Debugging.AssertCondition(positions.Count == _lengthFractions.Count, "positions count is not valid");
            Debugging.AssertCondition(positions.Count >= 2, "positions count cannot be less than 2");

            // Read before the count checks, so positions must not be empty.
            int vertexCount = positions[0].Count;
            var retGeometry = new MeshGeometry3D();
            if (positions.Count < 2)
            {
                return retGeometry;
            }
            if (positions.Count != _lengthFractions.Count)
            {
                return retGeometry;
            }

            foreach (var ptList in positions)
            {
                Debugging.CheckCondition(ptList.Count == vertexCount);
                if (ptList.Count != vertexCount)
                {
                    return retGeometry;
                }
            }

            var newTriangleIndices = new Int32Collection();
            var newPositions = new Point3DCollection();
            var normals = new Vector3DCollection();

            // Holes are stored flat in section order: section i owns holes i·h to i·h + h - 1.
            int holesPerPosition = holePositions.Count()/positions.Count;
            // Fractions are rescaled to 0–1, for example 2, 5 and 8 become 0, 0.5 and 1; a
            // non-increasing range returns empty.
            var lengthRange = _lengthFractions[_lengthFractions.Count - 1] - _lengthFractions[0];
            if (lengthRange <= 0.0)
            {
                return retGeometry;
            }
            // Only the rescaled list is used for Z from here on.
            var lengthFractions = new List<double>();
            foreach(double f in _lengthFractions)
            {
                lengthFractions.Add((f - _lengthFractions[0])/lengthRange);
            }

            //
            // Create the base (1st) Mesh
            //
            var ps = new List<List<Point>>();
            ps.Add(positions[0]);
            var hps = new List<List<Point>>();
            for(int i = 0; i < holesPerPosition; ++i)
            {
                hps.Add(holePositions[i]);
            }

            // Extruded without caps; the bottom ring becomes the first section's vertices.
            var originalMesh = CreateExtrudedMeshGeometry(ps, hps, false, extrudedLength, false, 0.0);

            //
            // set aside the base indices (shape at zero) and the end indices
            //
            var baseIndices = new List<int>();
            var endIndices = new List<int>();
            // Vertices at Z 0 form the base set and all others the end set; the remap below uses
            // these index lists for every section.
            for (int i = 0; i < originalMesh.Positions.Count; ++i)
            {
                var z = originalMesh.Positions[i];
                if (DoubleUtility.IsZero(z.Z))
                {
                    //
                    // shift the original shape to the _lengthFractions[0] level
                    //
                    Point3D p = z;
                    p.Z = lengthFractions[0];

                    newPositions.Add(p);
                    baseIndices.Add(i);
                    if (originalMesh.Normals.Count - 1 >= i)
                    {
                        normals.Add(originalMesh.Normals[i]);
                    }
                }
                else
                {
                    endIndices.Add(i);
                }
            }

            // indexOffset is the start of the previous ring in the output; each step adds one ring
            // of basePointCount vertices.
            int indexOffset = 0;
            int basePointCount = newPositions.Count();

            //
            // Each following shape contributes its end positions at its length fraction
            //
            for (int i = 1; i < positions.Count; ++i)
            {
                // Each later section contributes only its top ring, moved to its fraction.
                var newZ = lengthFractions[i];
                ps.Clear();
                ps.Add(positions[i]);
                hps.Clear();
                for (int j = 0; j < holesPerPosition; ++j)
                {
                    hps.Add(holePositions[j + i * holesPerPosition]);
                }
                originalMesh = CreateExtrudedMeshGeometry(ps, hps, false, extrudedLength, false, 0.0);

                for (int zi = 0; zi < originalMesh.Positions.Count; ++zi)
                {
                    var z = originalMesh.Positions[zi];
                    // The top ring is exactly 1, since it was made by adding (0, 0, 1) to Z 0.
                    if (z.Z == 1.0)
                    {
                        Point3D p = z;
                        p.Z = newZ;
                        newPositions.Add(p);
                        if (originalMesh.Normals.Count - 1 >= zi)
                        {
                            normals.Add(originalMesh.Normals[zi]);
                        }
                    }
                }

                // The wall triangles of this section's own extrusion are remapped: base indices to
                // the previous ring and end indices to the new ring, joining the two sections.
                // This depends on every section producing the same vertex order as the first.
                foreach (int ti in originalMesh.TriangleIndices)
                {
                    if (baseIndices.Contains(ti))
                    {
                        newTriangleIndices.Add(baseIndices.IndexOf(ti) + indexOffset);
                    }
                    else if (endIndices.Contains(ti))
                    {
                        newTriangleIndices.Add(endIndices.IndexOf(ti) + baseIndices.Count() + indexOffset);
                    }
                }
                // The next section joins onto this one's ring.
                indexOffset += basePointCount;
            }

            //end cap faces
            if (createEnds)
            {  
                // With createEnds the first and last sections are extruded again with caps, and
                // only their cap vertices and triangles are kept.
                ps.Clear();
                ps.Add(positions[0]);
                hps.Clear();
                for (int i = 0; i < holesPerPosition; ++i)
                {
                    hps.Add(holePositions[i]);
                }
                // Cap vertices are picked out by Z 0 and a -Z normal, which only cap vertices
                // have.
                originalMesh = CreateExtrudedMeshGeometry(ps, hps, true, extrudedLength, false, 0.0);
                var meshPointsCount = newPositions.Count();
                endIndices.Clear();
                for (int i = 0; i < originalMesh.Positions.Count; ++i)
                {
                    var pos = originalMesh.Positions[i];
                    if (DoubleUtility.IsZero(pos.Z))
                    {
                        
                        // A triangle is kept only when all three of its vertices are bottom cap
                        // vertices.
                        if (DoubleUtility.Equals(originalMesh.Normals[i].Z, -1.0))
                        {
                            pos.Z = lengthFractions[0];
                            newPositions.Add(pos);
                            normals.Add(originalMesh.Normals[i]);
                            endIndices.Add(i);
                        }
                    }
                }
                int triangleIndexCount = 0;
                // The cap triangles are remapped to the vertices just appended.
                for(int i = 0; i<(originalMesh.TriangleIndices.Count()/3); ++i)
                {
                    if(endIndices.Contains(originalMesh.TriangleIndices[triangleIndexCount]) &&
                        endIndices.Contains(originalMesh.TriangleIndices[triangleIndexCount+1]) &&
                        endIndices.Contains(originalMesh.TriangleIndices[triangleIndexCount+2]))
                    {
                        newTriangleIndices.Add(endIndices.IndexOf(originalMesh.TriangleIndices[triangleIndexCount]) + meshPointsCount);
                        newTriangleIndices.Add(endIndices.IndexOf(originalMesh.TriangleIndices[triangleIndexCount + 1]) + meshPointsCount);
                        newTriangleIndices.Add(endIndices.IndexOf(originalMesh.TriangleIndices[triangleIndexCount + 2]) + meshPointsCount);
                    }
                    triangleIndexCount += 3;
                }

                // The top cap comes from the last section with that section's holes, placed at
                // fraction 1.
                ps.Clear();
                ps.Add(positions[positions.Count - 1]);
                hps.Clear();
                for (int i = 0; i < holesPerPosition; ++i)
                {
                    hps.Add(holePositions[i + holesPerPosition*(positions.Count - 1)]);
                }
                originalMesh = CreateExtrudedMeshGeometry(ps, hps, true, extrudedLength, false, 0.0);

                meshPointsCount = newPositions.Count();
                endIndices.Clear();
                for (int i = 0; i < originalMesh.Positions.Count; ++i)
                {
                    var pos = originalMesh.Positions[i];
                    // Top cap vertices are picked by Z exactly 1 and a +Z normal.
                    if (pos.Z == 1.0)
                    {
                        if (originalMesh.Normals[i].Z == 1.0)
                        {
                            pos.Z = lengthFractions[lengthFractions.Count - 1];
                            newPositions.Add(pos);
                            normals.Add(originalMesh.Normals[i]);
                            endIndices.Add(i);
                        }
                    }
                }
                triangleIndexCount = 0;
                for (int i = 0; i < (originalMesh.TriangleIndices.Count() / 3); ++i)
                {
                    if (endIndices.Contains(originalMesh.TriangleIndices[triangleIndexCount]) &&
                        endIndices.Contains(originalMesh.TriangleIndices[triangleIndexCount + 1]) &&
                        endIndices.Contains(originalMesh.TriangleIndices[triangleIndexCount + 2]))
                    {
                        newTriangleIndices.Add(endIndices.IndexOf(originalMesh.TriangleIndices[triangleIndexCount]) + meshPointsCount);
                        newTriangleIndices.Add(endIndices.IndexOf(originalMesh.TriangleIndices[triangleIndexCount + 1]) + meshPointsCount);
                        newTriangleIndices.Add(endIndices.IndexOf(originalMesh.TriangleIndices[triangleIndexCount + 2]) + meshPointsCount);
                    }
                    triangleIndexCount += 3;
                }
            }


            // Normals are assigned even when empty; a count that differs from the positions is
            // then left to WPF to handle.
            retGeometry.Positions = newPositions;
            retGeometry.TriangleIndices = newTriangleIndices;
            retGeometry.Normals = normals;

            return retGeometry;
        }

        /// <summary>
        /// Appends indices shifted by indicesOffset; with flipNormals each triangle's second and
        /// third index are swapped, reversing its facing.
        /// </summary>
        private static void AddTriangleIndices(Int32Collection meshTriangleIndices, IList<int> originalTriangleIndices, int indicesOffset, bool flipNormals)
        {
            // The flip path steps by three and assumes the count is a multiple of three.
            if (flipNormals)
            {
                for (int i = 0; i < originalTriangleIndices.Count; i += 3)
                {
                    meshTriangleIndices.Add(originalTriangleIndices[i] + indicesOffset);
                    meshTriangleIndices.Add(originalTriangleIndices[i + 2] + indicesOffset);
                    meshTriangleIndices.Add(originalTriangleIndices[i + 1] + indicesOffset);
                }
            }
            else
            {
                for (int i = 0; i < originalTriangleIndices.Count; i++)
                {
                    meshTriangleIndices.Add(originalTriangleIndices[i] + indicesOffset);
                }
            }
        }
        /// <summary>
        /// Combines newGeometry into combinedGeometry
        /// </summary>
        /// <param name="newGeometry">new geometry to be added into combined</param>
        /// <param name="combinedGeometry">Old geometry that will be expanded</param>
        public static void MergeMeshGeometries(MeshGeometry3D newGeometry, ref MeshGeometry3D combinedGeometry)
        {
            // New indices are shifted by the existing vertex count: if combined has 8 positions,
            // new index 0 becomes 8. Normals and texture coordinates are kept only while every
            // merged piece supplies a full set; once a piece lacks them they are cleared, and
            // later merges cannot restore them because existing is then non-zero.
            var existing = combinedGeometry.Positions.Count;

            foreach (Point3D tempP2 in newGeometry.Positions)
            {
                combinedGeometry.Positions.Add(tempP2);
            }
            foreach (int tempP2 in newGeometry.TriangleIndices)
            {
                combinedGeometry.TriangleIndices.Add(tempP2 + existing);
            }

            // combinedGeometry must not be frozen, as its collections are added to in place.
            var hasAnyNormals = combinedGeometry.Normals.Count > 0;
            Debugging.AssertCondition(!hasAnyNormals || (newGeometry.Positions.Count == newGeometry.Normals.Count),
                "Normals dont match positions in merge");
            // Normals start when the first piece that has them goes into an empty mesh, and
            // continue while each piece's normal count matches its positions.
            if ((existing == 0 && newGeometry.Normals.Count > 0) || (hasAnyNormals && newGeometry.Positions.Count == newGeometry.Normals.Count && newGeometry.Normals.Count > 0))

            {
                foreach (Vector3D tempN0 in newGeometry.Normals)
                {
                    combinedGeometry.Normals.Add(tempN0);
                }
            }
            else if (hasAnyNormals)
            {
                // A mismatch clears the combined normals, letting WPF compute them for the whole
                // mesh.
                combinedGeometry.Normals.Clear();
            }
            // Texture coordinates follow the same rule as the normals.
            var hasAnyTextures = combinedGeometry.TextureCoordinates.Count > 0;
            Debugging.AssertCondition(!hasAnyTextures || (newGeometry.Positions.Count == newGeometry.TextureCoordinates.Count),
                "Textures dont match positions in merge");
            if (existing == 0 && newGeometry.TextureCoordinates.Count > 0 || (hasAnyTextures && newGeometry.Positions.Count == newGeometry.TextureCoordinates.Count && newGeometry.TextureCoordinates.Count > 0))

            {
                foreach (Point tempN0 in newGeometry.TextureCoordinates)
                {
                    combinedGeometry.TextureCoordinates.Add(tempN0);
                }
            }
            else if (hasAnyTextures)
            {
                combinedGeometry.TextureCoordinates.Clear();
            }
        }

        /// <summary>
        /// Adds a quad from four points as triangles (pt2, pt4, pt1) and (pt3, pt4, pt2),
        /// optionally with corner texture coordinates from (0, 0) to (0, 1).
        /// </summary>
        public static void InsertSide(MeshGeometry3D geo, Point3D pt1, Point3D pt2, Point3D pt3,
                                            Point3D pt4, bool createTextureCoordinates = false)
        {
            int startIndex = geo.Positions.Count;
            geo.Positions.Add(pt1);
            geo.Positions.Add(pt2);
            geo.Positions.Add(pt3);
            if (createTextureCoordinates)
            {
                if (geo.TextureCoordinates == null)
                {
                    geo.TextureCoordinates = new PointCollection();
                }
                geo.TextureCoordinates.Add(new Point(0.0, 0.0));
                geo.TextureCoordinates.Add(new Point(1.0, 0.0));
                geo.TextureCoordinates.Add(new Point(1.0, 1.0));
            }
            geo.Positions.Add(pt4);
            if (createTextureCoordinates)
            {
                geo.TextureCoordinates.Add(new Point(0.0, 1.0));
            }

            // The winding is fixed by this order; swapping points changes which side faces out.
            geo.TriangleIndices.Add(startIndex + 1);
            geo.TriangleIndices.Add(startIndex + 3);
            geo.TriangleIndices.Add(startIndex);
            geo.TriangleIndices.Add(startIndex + 2);
            geo.TriangleIndices.Add(startIndex + 3);
            geo.TriangleIndices.Add(startIndex + 1);
        }

        /// <summary>
        /// Adds one triangle in the order pt2, pt3, pt1, which keeps the same orientation as pt1,
        /// pt2, pt3.
        /// </summary>
        public static void InsertSide(MeshGeometry3D geo, Point3D pt1, Point3D pt2, Point3D pt3)
        {
            int startIndex = geo.Positions.Count;
            geo.Positions.Add(pt1);
            geo.Positions.Add(pt2);
            geo.Positions.Add(pt3);
            geo.TriangleIndices.Add(startIndex + 1);
            geo.TriangleIndices.Add(startIndex + 2);
            geo.TriangleIndices.Add(startIndex);
        }

        /// <summary>
        /// Model objects allow fly-by text in the Model, Design and Results views, results only in
        /// Results and design objects only in Design.
        /// </summary>
        public virtual bool CanHaveFlyBy
        { get
            {
                if ((ObjectType == VisualObjectType.MODEL_OBJECT && (ActiveViewType == GraphicMode.Model || ActiveViewType == GraphicMode.Design || ActiveViewType == GraphicMode.Results)) 
                    || (ObjectType == VisualObjectType.RESULT_OBJECT && ActiveViewType == GraphicMode.Results) || (ObjectType == VisualObjectType.DESIGN_OBJECT && ActiveViewType == GraphicMode.Design))
                {
                    return true;
                }
                return false;
            }
        }

        public virtual string FlyOverText { get { return null; } }

        /// <summary>
        /// Fills two text buffers alternately, each up to size characters, adding a leading space
        /// per item. If the preferred buffer has no room the other is tried without switching
        /// turns, and an item that fits neither is dropped. With size 10 and an empty buf1, "abc"
        /// fits because 0 + 3 + 2 ≤ 10, giving " abc" and handing the next item to buf2.
        /// </summary>
        protected void addToBuffers(ref string buf1, ref string buf2, int size, ref int fillNumber, string str)
        {
            if (string.IsNullOrWhiteSpace(str))
            {
                return;
            }

            // fillNumber names the buffer to try first; it flips only when that buffer takes the
            // item.
            if (fillNumber == 1)
            {
                // The +2 leaves room for the separating space plus one spare character.
                if ((buf1.Length + str.Length + 2) <= size)
                {
                    buf1 = buf1 + " ";
                    buf1 = buf1 + str;
                    fillNumber = 2;
                }
                else if ((buf2.Length + str.Length + 2) <= size)
                {
                    buf2 = buf2 + " ";
                    buf2 = buf2 + str;
                }
            }
            else
            {
                if ((buf2.Length + str.Length + 2) <= size)
                {
                    buf2 = buf2 + " ";
                    buf2 = buf2 + str;
                    fillNumber = 1;
                }
                else if ((buf1.Length + str.Length + 2) <= size)
                {
                    buf1 = buf1 + " ";
                    buf1 = buf1 + str;
                }
            }
            return;
        }

        /// <summary>
        /// Character sizes are read from BaseGraphics on each access, so they follow font or zoom
        /// changes there.
        /// </summary>
        protected static double TextHeight
        {
            get
            {
                return BaseGraphics.SingleCharacterHeight;
            }
        }
        protected static double TextWidth { get { return BaseGraphics.SingleCharacterWidth; } }

        /// <summary>
        /// Makes a label at the arrow's tail, pushed along vect past the arrow: by arrow length
        /// plus one text height in pixels, or, when pointsInward, by an estimated text width. For a
        /// 40 pixel arrow, a 12 pixel text height and a pixel size of 0.01, the label moves 0.52
        /// units.
        /// </summary>
        protected GraphicText GetArrowText(IVector3D vect, Point3D tail, double arrowPixelLength, 
            double? value, string label, ETUnit unit, bool pointsInward = false, string line2 = null )
        {
            string line1 = label;

            if(value.HasValue)
            {
                // The formatted value with its unit is appended straight after the label text.
                line1 += Unit.show(unit, value.Value, ETUnitFormat.NICE_UNIT, -1, ETShowUnit.SHOW_UNIT);
            }

            var gt = new GraphicText();
            if (line2 == null)
            {
                gt.Paragraph = new string[1] { line1 };
            }
            else
            {
                gt.Paragraph = new string[2] { line1, line2 };
            }
            gt.Location3D = tail;
            gt.AbsoluteDirection = vect;
            // The offset is built in pixels and converted to world units by the pixel size.
            double offset = arrowPixelLength;
            offset += TextHeight;

            offset *= BaseGraphics.PixelSize;
            gt.Vector = vect;

            // Outward arrows put the label beyond the arrow's tip.
            if(!pointsInward)
            {
                gt.Location3D.X += offset * vect.X;
                gt.Location3D.Y += offset * vect.Y;
                gt.Location3D.Z += offset * vect.Z;
            }
            else
            {
                // it is known the layout for x is width of text
                double offset1 = TextWidth * (line1.Length);
                // Width is estimated as character count times character width, enlarged by a
                // quarter, to clear the text.
                offset1 *= BaseGraphics.PixelSize * 1.25;
                gt.Location3D.X += offset1 * vect.X;
                gt.Location3D.Y += offset1 * vect.Y;
                gt.Location3D.Z += offset1 * vect.Z;
            }

            return gt;
        }        

        /// <summary>
        /// Places a rotation label half an arrow length from tip along the rotation axis, on the
        /// side given by the value's sign, and sets a reading direction. A null value compares as
        /// not negative, so it takes the positive branch; other degrees of freedom leave the
        /// location and vector unchanged.
        /// </summary>
        protected GraphicText GetArcText(GlobalDOF dir, Point3D tip, double arrowPixelLength, double? value,
                                            string label, ETUnit unit)
        {
            string line1 = label;

            if (value.HasValue)
            {
                line1 += Unit.show(unit, value.Value, ETUnitFormat.NICE_UNIT, -1, ETShowUnit.SHOW_UNIT);
            }

            var gt = new GraphicText();
            gt.Paragraph = new string[1] { line1 };
            gt.Location3D = tip;
            // Half the arrow length in world units is the shift applied below.
            double offset = arrowPixelLength * BaseGraphics.PixelSize; 
            Point p1;
            double lineDirection;

            switch (dir)
            {
                case GlobalDOF.RX:
                    // For RX the label moves along Z and reads along ±Z.
                    if(value < 0)
                    {
                        gt.Location3D.Z -= offset/2.0;
                        gt.Vector = new CoreVector3D(0.0, 0.0, -1.0);
                    }
                    else
                    {
                        gt.Location3D.Z += offset/2.0;
                        gt.Vector = new CoreVector3D(0.0, 0.0, 1.0);
                    }
                    break;

                case GlobalDOF.RY:
                    if (value < 0)
                    {
                        gt.Location3D.X -= offset/2.0;
                        gt.Vector = new CoreVector3D(1.0, 0.0, 0.0);
                    }
                    else
                    {
                        gt.Location3D.X += offset/2.0;
                        gt.Vector = new CoreVector3D(-1.0, 0.0, 0.0);
                    }
                    break;

                case GlobalDOF.RZ:
                    if (value < 0)
                    {
                        gt.Location3D.Y -= offset/2.0;
                    }
                    else
                    {
                        gt.Location3D.Y += offset/2.0;
                    }
                    // For RZ the direction follows the screen: if world +X projects to the left,
                    // the label reads along -X so it is not upside down.
                    lineDirection = 1;
                    p1 = GetTextCanvasPoint(new Point3D(0.0, 0.0, 0.0));
                    Point p2 = GetTextCanvasPoint(new Point3D(1.0, 0.0, 0.0)); 
                    if(p2.X < p1.X)
                    {
                        lineDirection = -1;
                    }
                    gt.Vector = new CoreVector3D(lineDirection, 0.0, 0.0);
                    break;
            }

            return gt;
         }

        /// <summary>
        /// Keeps the label at tip and reads along the first axis that GetArcAxes gives for the
        /// normal; the local names hide the static xVector and yVector fields.
        /// </summary>
        protected GraphicText GetArcText(IVector3D normal, Point3D tip, double arrowPixelLength, double? value,
                                            string label, ETUnit unit)
        {
            string line1 = label;

            if (value.HasValue)
            {
                line1 += Unit.show(unit, value.Value, ETUnitFormat.NICE_UNIT, -1, ETShowUnit.SHOW_UNIT);
            }

            var gt = new GraphicText();
            gt.Paragraph = new string[1] { line1 };
            gt.Location3D = tip;

            CoreVector3D xVector, yVector;
            // Uses the same axes as ArcArrow, so the text follows the arc's plane.
            GetArcAxes(normal, out xVector, out yVector);
            gt.Vector = xVector;
            return gt;
        }

        /// <summary>
        /// Returns the shared unit vector for the axis of a degree of freedom, negated for negative
        /// values; zero counts as positive. Rotational degrees map to the same axes as
        /// translations, and an invalid value asserts and returns null.
        /// </summary>
        protected CoreVector3D GetVector(GlobalDOF dir, double value)
        {
            switch (dir)
            {
                case GlobalDOF.DX:
                    if (value < 0.0) return negXVector;
                    else return xVector;
                case GlobalDOF.DY:
                    if (value < 0.0) return negYVector;
                    else return yVector;
                case GlobalDOF.DZ:
                    if (value < 0.0) return negZVector;
                    else return zVector;

                // A rotation about X returns the X axis, the moment vector, not a direction in the
                // rotation plane.
                case GlobalDOF.RX:
                    if (value < 0.0) return negXVector;
                    else return xVector;
                case GlobalDOF.RY:
                    if (value < 0.0) return negYVector;
                    else return yVector;
                case GlobalDOF.RZ:
                    if (value < 0.0) return negZVector;
                    else return zVector;

                default:
                    Debugging.AssertCondition(false, "Bad direction in GetArrow");
                    return null;
            }
        }
        #endregion

        #endregion

        #region Preferences

        /// <summary>
        /// Serves as a container of static properties for GraphicObjectLayer
        /// </summary>
        public struct PreferenceData
        {
            /// <summary>
            /// Stored with the brushes, for use by the objects that receive this data.
            /// </summary>
            public double PixelSize;
            public SolidColorBrush NormalBrush;
            public SolidColorBrush SelectedBrush;
            public SolidColorBrush HighlightedBrush;
            public SolidColorBrush LineBrush;
            public SolidColorBrush HazyBrush;
            public SolidColorBrush MaterialBrush;

            /// <summary>
            /// Ensures the static brushes exist, then freezes the brushes. The normal and line
            /// brushes passed in are frozen themselves, not copies, so callers cannot change them
            /// afterwards; the static selected and highlighted brushes are frozen here too.
            /// </summary>
            public PreferenceData(double pixelSize, SolidColorBrush normalColor, SolidColorBrush lineColor)
            {
                // PreferenceData may be built before any visual exists, so the statics are created
                // here if needed.
                if (selectedMaterialBrush == null)
                {
                    BaseVisual3D.UpdateStaticObjects();
                }

                this.PixelSize = pixelSize;
                this.NormalBrush = normalColor;
                this.SelectedBrush = selectedMaterialBrush;
                this.HighlightedBrush = highlightedMaterial;
                this.LineBrush = lineColor;
                // The hazy brush is a clone at 25% opacity, so the caller's normal brush keeps its
                // opacity.
                this.HazyBrush = normalColor.Clone();
                this.HazyBrush.Opacity = 0.25;

                // Freezing lets GetMaterial cache these brushes directly.
                this.NormalBrush.Freeze();
                this.SelectedBrush.Freeze();
                this.HighlightedBrush.Freeze();
                this.LineBrush.Freeze();
                this.HazyBrush.Freeze();
                this.MaterialBrush = null;
            }

            /// <summary>
            /// Clones every brush before applying opacity, so the caller's brushes and the statics
            /// stay untouched; the selected brush keeps its own 0.8 opacity.
            /// </summary>
            public PreferenceData(double pixelSize, SolidColorBrush normalColor, SolidColorBrush lineColor, double opacity)
            {
                if (selectedMaterialBrush == null)
                {
                    BaseVisual3D.UpdateStaticObjects();
                }

                this.PixelSize = pixelSize;
                this.NormalBrush = normalColor.Clone();
                this.NormalBrush.Opacity = opacity;
                this.SelectedBrush = selectedMaterialBrush.Clone();
                this.HighlightedBrush = highlightedMaterial.Clone();
                this.HighlightedBrush.Opacity = opacity;
                this.LineBrush = lineColor.Clone();
                this.LineBrush.Opacity = opacity;
                this.HazyBrush = normalColor.Clone();
                this.HazyBrush.Opacity = 0.25;

                this.NormalBrush.Freeze();
                this.SelectedBrush.Freeze() ;
                this.HighlightedBrush.Freeze();
                this.LineBrush.Freeze();
                this.HazyBrush.Freeze();
                this.MaterialBrush = null;
            }

            /// <summary>
            /// Like the opacity overload but with a caller-supplied highlight brush; a
            /// highlightOpacity of zero or less means the shared opacity is used.
            /// </summary>
            public PreferenceData(double pixelSize, SolidColorBrush normalColor, 
                                  SolidColorBrush lineColor, double opacity, SolidColorBrush highlight,
                                  double highlightOpacity = 0.0)
            {
                if (selectedMaterialBrush == null)
                {
                    BaseVisual3D.UpdateStaticObjects();
                }

                this.PixelSize = pixelSize;
                this.NormalBrush = normalColor.Clone();
                this.NormalBrush.Opacity = opacity;
                this.SelectedBrush = selectedMaterialBrush.Clone();
                this.HighlightedBrush = highlight.Clone();
                // Example: opacity 0.5 with highlightOpacity 0 leaves the highlight at 0.5, while
                // 0.9 gives 0.9.
                if (highlightOpacity > 0.0)
                {
                    this.HighlightedBrush.Opacity = highlightOpacity;
                }
                else
                {
                    this.HighlightedBrush.Opacity = opacity;
                }
                this.LineBrush = lineColor.Clone();
                this.LineBrush.Opacity = opacity;
                this.HazyBrush = normalColor.Clone();
                this.HazyBrush.Opacity = 0.25;

                this.NormalBrush.Freeze();
                this.SelectedBrush.Freeze();
                this.HighlightedBrush.Freeze();
                this.LineBrush.Freeze();
                this.HazyBrush.Freeze();
                this.MaterialBrush = null;
            }

            /// <summary>
            /// Uses all four brushes as given, not cloned, and freezes them, so the caller's
            /// instances become frozen.
            /// </summary>
            public PreferenceData(double pixelSize, SolidColorBrush normalColor, SolidColorBrush lineColor, 
                                  SolidColorBrush selectedColor, SolidColorBrush highlightedColor)
            {
                if (selectedMaterialBrush == null)
                {
                    BaseVisual3D.UpdateStaticObjects();
                }

                this.PixelSize = pixelSize;
                this.NormalBrush = normalColor;
                this.SelectedBrush = selectedColor;
                this.HighlightedBrush = highlightedColor;
                this.LineBrush = lineColor;
                this.HazyBrush = normalColor.Clone();
                this.HazyBrush.Opacity = 0.25;

                this.NormalBrush.Freeze();
                this.SelectedBrush.Freeze();
                this.HighlightedBrush.Freeze();
                this.LineBrush.Freeze();
                this.HazyBrush.Freeze();
                this.MaterialBrush = null;
            }
        }
        #endregion

        /// <summary>
        /// enumerates the models that are processed
        /// </summary>
        public enum VisualObjectType
        {
            /// <summary>
            /// Order matters only through the checks in DrawingQuality; any value outside these
            /// three falls to invisible quality.
            /// </summary>
            MODEL_OBJECT,
            RESULT_OBJECT,
            DESIGN_OBJECT
        };

        /// <summary>
        /// lists the particular states the graphic can change in
        /// </summary>
        public enum ETGraphicChangeType
        {
            /// <summary>
            /// SetTransformation handles Selection and Everything directly; PixelSize only recurses
            /// into children, and the other values pass through the recursion unchanged.
            /// </summary>
            Selection,
            PixelSize,
            Position,
            Shape,
            Everything,
            // Geometry to Decorations is one range: changes in it rebuild the visual groups.
            Geometry,
            Color,
            Properties,
            FreezePoint,
            Decorations,
            VisualSetDirty,
            OffsetChange,
            TransformationChange
        }

        #region member fields

        /// <summary>
        /// Shared scale to a thousandth used by MakeInvisible; SetMaterial compares Transform
        /// against Identity to undo it.
        /// </summary>
        protected static ScaleTransform3D zeroTransform = new ScaleTransform3D(0.001, 0.001, 0.001);
        /// <summary>
        /// Incremented in each constructor, so muID values rise in creation order.
        /// </summary>
        private static int gUID = 0;
        protected int muID;
        /// <summary>
        /// Per-instance wire frame, filled by AddWireFrame and attached as a child only in picture
        /// view by RefreshGeometry.
        /// </summary>
        protected MultiLineVisual3D mWireFrame = new MultiLineVisual3D();

        #endregion

        #region snappoints

        /// <summary>
        /// A child visual at a fixed point, drawn with the shared InvisibleAdorner box, that
        /// implements IPoint3D through its stored coordinates. Changing Point after construction
        /// does not move the transform.
        /// </summary>
        public class SnapPoint : System.Windows.Media.Media3D.ModelVisual3D, IPoint3D
        {
            public Point3D Point;
            private VisualTransform mTransform;

            public SnapPoint(Point3D pt)
            {
                Point = pt;
                Create();
                return;
            }
            /// <summary>
            /// Content is the shared frozen box, so snap points add no geometry of their own.
            /// </summary>
            private void Create()
            {
                Content = BaseVisual3D.InvisibleAdorner; 
                // Built with the PIXEL_ALL_TRANFORM and OFFSET_TRANSFORM flags and positioned at
                // Point; its Transform becomes this visual's transform.
                mTransform = new VisualTransform(VisualTransform.ETTransformType.PIXEL_ALL_TRANFORM
                                                | VisualTransform.ETTransformType.OFFSET_TRANSFORM);
                mTransform.UpdatePosition(Point.X, Point.Y, Point.Z);
                Transform = mTransform.Transform;
            }

            /// <summary>
            /// Only releases the VisualTransform; removing the visual from its parent is up to the
            /// caller, as CreateSnapPoints does.
            /// </summary>
            public void Delete()
            {
                VisualTransform.ClearTransform(mTransform);
                return;
            }

            public double X { get { return Point.X; } }

            public double Y { get { return Point.Y; } }

            public double Z { get { return Point.Z; } }
        }

        #endregion

        #region materials caching

        /// <summary>
        /// Singleton comparer for the solid colour material cache.
        /// </summary>
        private class EqualSolidColorBrush : IEqualityComparer<SolidColorBrush>
        {
            private static readonly EqualSolidColorBrush _instance = new EqualSolidColorBrush();
            public static EqualSolidColorBrush Instance
            {
                get
                {

                    return _instance;
                }
            }
            private EqualSolidColorBrush()
            {

            }

            /// <summary>
            /// Two brushes are equal when they are the same instance or have the same Color and
            /// Opacity.
            /// </summary>
            public bool Equals(SolidColorBrush x, SolidColorBrush y)
            {
                if (ReferenceEquals(x, y))
                {
                    return true;
                }
                if (x == null || y == null)
                {
                    return false;
                }
                // Other brush properties, such as Transform, are ignored.
                return x.Color == y.Color && x.Opacity == y.Opacity;
            }

            public int GetHashCode(SolidColorBrush obj)
            {
                if (obj == null)
                {
                    return 0;
                }
                return obj.GetHashCode();
            }
        }

        /// <summary>
        /// Static caches shared by all visuals; entries are never removed, and each key brush is
        /// frozen when added.
        /// </summary>
        public static Dictionary<SolidColorBrush, DiffuseMaterial> solidMaterialCaches = new Dictionary<SolidColorBrush, DiffuseMaterial>(EqualSolidColorBrush.Instance);
        public static Dictionary<ImageBrush, DiffuseMaterial> gradientMaterialCaches = new Dictionary<ImageBrush, DiffuseMaterial>();
        public static Dictionary<DrawingBrush, DiffuseMaterial> drawingBrushMaterialCaches = new Dictionary<DrawingBrush, DiffuseMaterial>();

        #endregion

        /// <summary>
        /// Undirected triangle edge used to find boundary edges in CreateExtrudedMeshGeometry.
        /// </summary>
        private class TriangleSide
        {
            public readonly int Start;
            public readonly int End;
            private readonly int mHash;

            public TriangleSide(int start, int end)
            {
                Start = start;
                End = end;
                // start + end is symmetric, so (a, b) and (b, a) hash alike, which GroupBy needs
                // to put them in one group.
                mHash = start + end;
            }

            /// <summary>
            /// Equal in either direction, matching the symmetric hash.
            /// </summary>
            public override bool Equals(object obj)
            {
                var other = obj as TriangleSide;
                return other != null &&
                       ((Start == other.Start && End == other.End) || (Start == other.End && End == other.Start));
            }

            public override int GetHashCode()
            {
                return mHash;
            }
        }

        /// <summary>
        /// Set by UpdateSelection and read when arrow transforms are built; it starts as the shared
        /// identity scale, assigned before any constructor body runs.
        /// </summary>
        protected Transform3D mySelectionTransform = IdentityScaleTransform;
    }
}
