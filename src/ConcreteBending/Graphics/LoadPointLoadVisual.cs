/*
 * Draws a point load as arrow meshes for its force components and arc-arrow meshes for its moment
 * components, and builds its label and fly-over text. The ten meshes, sizes, color and preferences
 * are static and shared by every instance. They are built lazily on first use and rebuilt whenever
 * the program's graphic preferences change. RefreshGeometry picks a positive or negative mesh by
 * the sign of each non-zero component. SetTransformation then places the result at a position
 * raised above the load's point. Label lines exist only for Fz, Mx and My, and are stacked higher
 * as more lines are added.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Media;
using System.Windows.Media.Media3D;
using IXRARIX.ConcreteBending.Data;
using IXRARIX.ConcreteBending.Data.Loads;
using IXRARIX.ConcreteBending.Data.Structure;
using static IXRARIX.ConcreteBending.Filters.ModelFilter;
using IXRARIX.ConcreteBending.Filters;
using IXRARIX.ConcreteBending.Management;
using IXRARIX.UI.Graphics;
using IXRARIX.UI.Utilities;
using IXRARIX.Core.Engineering;
using IXRARIX.Core.Utility;
using IXRARIX.Core.Units;

namespace IXRARIX.ConcreteBending.Graphics
{
	/// <summary>
	///     Represents visual properties of a LoadPointLoad object
	/// </summary>
	public class LoadPointLoadVisual : CBBaseVisual3D
	{
		#region Fields

        // Size of the load vectors
        public static int loadPointLoadArrowPixelLineThickness;
        /// <summary>
        /// Pixel sizes read from GraphicSizes in UpdateStaticObjects; the line thickness is halved
        /// with integer division before it goes to Arrow/ArcArrow, so a thickness of 5 gives 2.
        /// </summary>
        public static int loadPointLoadArrowPixelLength;
        // Color of the load vectors
        public static Color loadColor;
        // Reference to the data
        private PointLoad mLoad; 

        /// <summary>
        ///     Preferences of a point load.
        /// </summary>
        public static PreferenceData loadPointLoadPreferences = new PreferenceData(2, new SolidColorBrush(loadColor), new SolidColorBrush(loadColor));
        // Arrow geometries
        public static MeshGeometry3D XLoadArrow = null;
        /// <summary>
        /// Positive-direction meshes are chosen when a component is zero or above. The Neg* meshes
        /// are chosen for negative components. All stay null until UpdateStaticObjects runs, and
        /// XLoadArrow being null is the test used to trigger that.
        /// </summary>
        public static MeshGeometry3D YLoadArrow = null;
        public static MeshGeometry3D ZLoadArrow = null;
        public static MeshGeometry3D XLoadArcArrow = null;
        public static MeshGeometry3D YLoadArcArrow = null;
        public static MeshGeometry3D NegXLoadArrow = null;
        public static MeshGeometry3D NegYLoadArrow = null;
        public static MeshGeometry3D NegZLoadArrow = null;
        public static MeshGeometry3D NegXLoadArcArrow = null;
        public static MeshGeometry3D NegYLoadArcArrow = null;
        #endregion

        #region Constructor
        /// <summary>
        /// Subscribes once per type rather than per instance, so one preference change rebuilds the
        /// shared meshes for every point load. The static handler holds no reference to any
        /// instance.
        /// </summary>
        static LoadPointLoadVisual()
        {
            BaseGraphics.PreferencesChangedEvent +=
        new System.EventHandler(OnPreferencesChange);
        }

        /// <summary>
		///     Create a new instance of a <see cref="LoadPointLoadVisual" />.
		/// </summary>
		/// <param name="load">Reference to the data object the visual <see cref="Graphics.LoadPointLoadVisual" /> represents.</param>
		/// <param name="layer">Graphic layer of the visual.</param>
        public LoadPointLoadVisual(PointLoad load, GraphicObjectLayer layer)
            : base(load, VisualObjectType.MODEL_OBJECT, layer)
        {
            mLoad = load;
            // Both views use the same transform object, so a pixel, selection or offset change
            // applies identically to line and picture views.
            lineViewTransform = new VisualTransform(VisualTransform.ETTransformType.PIXEL_ALL_TRANFORM | VisualTransform.ETTransformType.SELECTION_ALL_EXPANDER | VisualTransform.ETTransformType.OFFSET_TRANSFORM);
            pictureViewTransform = lineViewTransform;
        }
		#endregion

		#region Methods

        private static void OnPreferencesChange(object sender, EventArgs args)
        {
            UpdateStaticObjects();
        }

        /// <summary>
        /// Update static variables
        /// </summary>
        public static void UpdateStaticObjects()
        {
            // Each assignment replaces the shared static, so visuals refreshed afterwards pick up
            // the new meshes, color and sizes.
            loadPointLoadArrowPixelLineThickness = GraphicSizes.LoadPointLoadThickness;
            loadPointLoadArrowPixelLength = GraphicSizes.LoadPointLoadLength;
            loadColor = ProgramColors.LoadPointLoadColorPreference.ColorValue.ToMediaColor();
            // A new brush pair is built from the color just read, replacing the one created at
            // type initialization.
            loadPointLoadPreferences = new PreferenceData(2, new SolidColorBrush(loadColor), new SolidColorBrush(loadColor));
            XLoadArrow = Arrow(new Vector3D(1, 0, 0), loadPointLoadArrowPixelLength, loadPointLoadArrowPixelLineThickness / 2, false, 3);
            YLoadArrow = Arrow(new Vector3D(0, 1, 0), loadPointLoadArrowPixelLength, loadPointLoadArrowPixelLineThickness / 2, false, 3);
            ZLoadArrow = Arrow(new Vector3D(0, 0, 1), loadPointLoadArrowPixelLength, loadPointLoadArrowPixelLineThickness / 2, false, 3);
            XLoadArcArrow = ArcArrow(new Vector3D(-1, 0, 0), loadPointLoadArrowPixelLength, loadPointLoadArrowPixelLineThickness / 2, true, 0);
            YLoadArcArrow = ArcArrow(new Vector3D(0, 1, 0), loadPointLoadArrowPixelLength, loadPointLoadArrowPixelLineThickness / 2, false, Math.PI);
            NegXLoadArrow = Arrow(new Vector3D(-1, 0, 0), loadPointLoadArrowPixelLength, loadPointLoadArrowPixelLineThickness / 2, false, 3);
            NegYLoadArrow = Arrow(new Vector3D(0, -1, 0), loadPointLoadArrowPixelLength, loadPointLoadArrowPixelLineThickness / 2, false, 3);
            NegZLoadArrow = Arrow(new Vector3D(0, 0, 1), loadPointLoadArrowPixelLength, loadPointLoadArrowPixelLineThickness / 2, true, 3);
            NegXLoadArcArrow = ArcArrow(new Vector3D(-1, 0, 0), loadPointLoadArrowPixelLength, loadPointLoadArrowPixelLineThickness / 2, false, 0);
            NegYLoadArcArrow = ArcArrow(new Vector3D(0, 1, 0), loadPointLoadArrowPixelLength, loadPointLoadArrowPixelLineThickness / 2, true, Math.PI);
        }

		/// <summary>
		///     Initialize the class
		/// </summary>
        protected override void InitializeClass()
        {
            // XLoadArrow serves as the marker for all the statics, since UpdateStaticObjects
            // assigns every one of them in a single pass.
            if (XLoadArrow == null)
            {
                UpdateStaticObjects();
            }
        }

        /// <summary>
		///     Determine whether the visual is visible.
		/// </summary>
        public bool IsVisible
        {
            get
            {
                bool vis = false;
                // The result is false when no service case is visible, and otherwise true only if
                // that case contains this load.
                LoadCase loadCase = ModelFilter.Filter.VisibleServiceCase;
                if (loadCase != null)
                {
                    vis = loadCase.ContainsLoad(mLoad);
                }
                return vis;
            }
        }

        /// <summary>
        /// Preferences
        /// </summary>
        protected override PreferenceData Preferences
        {
            get
            {
                // The same lazy build as InitializeClass, so Preferences is usable even if it is
                // read before the class has been initialized.
                if (XLoadArrow == null)
                {
                    UpdateStaticObjects();
                }
                return loadPointLoadPreferences;
            }
        }

        /// <summary>
		///     Refresh the geometry of the visual.
		/// </summary>
		protected override void RefreshGeometry()
		{
            // Clear all geometry
			lineViewVisuals.Children.Clear();
            // The first part is created up front and used only if Fx is non-zero. Each later
            // component creates its own part, because a GeometryModel3D can be added to the
            // children collection only once.
            GeometryModel3D part = new GeometryModel3D();

            // Components for which DoubleUtility.NotZero is false get no arrow. A load with every
            // component zero therefore leaves the group empty but still transformed.
            if (DoubleUtility.NotZero(mLoad.Fx))
            {
                if (mLoad.Fx >= 0)
                {
                    part.Geometry = XLoadArrow;
                }
                else
                {
                    part.Geometry = NegXLoadArrow;
                }
                part.Material = Material;
                // Freezing makes the shared static mesh unmodifiable, which lets the same instance
                // be used by every point-load visual. A mesh that is already frozen is unaffected.
                part.Geometry.Freeze();
                lineViewVisuals.Children.Add(part);
            }

            if (DoubleUtility.NotZero(mLoad.Fy))
            {
                part = new GeometryModel3D();
                if (mLoad.Fy >= 0)
                {
                    part.Geometry = YLoadArrow;
                } else
                {
                    part.Geometry = NegYLoadArrow;
                }
                part.Material = Material;
                part.Geometry.Freeze();                
                lineViewVisuals.Children.Add(part);
            }

            if (DoubleUtility.NotZero(mLoad.Fz))
            {
                part = new GeometryModel3D();
                if (mLoad.Fz >= 0)
                {
                    part.Geometry = ZLoadArrow;
                }
                else
                {
                    part.Geometry = NegZLoadArrow;
                }
                part.Material = Material;
                part.Geometry.Freeze();
                lineViewVisuals.Children.Add(part);
            }

            if (DoubleUtility.NotZero(mLoad.Mx))
            {
                part = new GeometryModel3D();
                // For moments the sign picks the arc direction: Mx of +5 uses XLoadArcArrow and Mx
                // of -5 uses NegXLoadArcArrow.
                if (mLoad.Mx >= 0)
                {
                    part.Geometry = XLoadArcArrow;
                }
                else
                {
                    part.Geometry = NegXLoadArcArrow;
                }
                part.Material = Material;
                part.Geometry.Freeze();
                lineViewVisuals.Children.Add(part);
            }

            if (DoubleUtility.NotZero(mLoad.My))
            {
                part = new GeometryModel3D();
                if (mLoad.My >= 0)
                {
                    part.Geometry = YLoadArcArrow;
                }
                else
                {
                    part.Geometry = NegYLoadArcArrow;
                }
                part.Material = Material;
                part.Geometry.Freeze();
                lineViewVisuals.Children.Add(part);
            }

			lineViewVisuals.Transform = lineViewTransform.Transform;
            // The picture view reuses the same group as the line view, so both qualities show
            // identical arrows.
            pictureViewVisuals = lineViewVisuals;
			SetTransformation(ETGraphicChangeType.Everything);
			base.RefreshGeometry();
		}

        /// <summary>
		/// Set transformation.
		/// </summary>
		/// <param name="type">Type of graphic change</param>
		protected override void SetTransformation(ETGraphicChangeType type = ETGraphicChangeType.Everything)
        {
            base.SetTransformation(type);
            // Only Position and Everything changes move the visual; other change types keep the
            // base behaviour alone.
            if (type == ETGraphicChangeType.Position || type == ETGraphicChangeType.Everything)
            {
                CurrentTransform.UpdatePosition(location.X, location.Y, location.Z);
            }
        }

        /// <summary>
        /// Return text about the visual.
        /// </summary>
        public override List<GraphicText> Text
        {
            get
            {
                List<GraphicText> nodeText = new List<GraphicText>();
                if (ModelFilter.Filter.ShowLoadValues
                    && GetLoadingText().HasText)
                {
                    nodeText.Add(GetLoadingText());
                }
                return nodeText;
            }
        }

        private Point3D location
        {
            get
            {
                // The label anchor is raised above the load point: by the load-point visual's
                // length in picture-quality views, or by a fixed 0.5 otherwise. With no load
                // point, the origin is used.
                LoadPoint loadingPoint = mLoad.Element;
                Point3D location = loadingPoint != null ? loadingPoint.ToMediaPoint3D() : new Point3D();
                if (loadingPoint != null && (DrawingQuality == GraphicObjectLayer.DrawingQualityType.PICTURE_VIEW_QUALITY
                   || DrawingQuality == GraphicObjectLayer.DrawingQualityType.TRANSPARENT_PICTURE_VIEW_QUALITY))
                {
                    // The cast requires the load point's Visual to be a LoadPointVisual; any other
                    // visual type raises InvalidCastException here.
                    location.Z += ((LoadPointVisual)(loadingPoint.Visual)).VisualLength;
                }
                else if (loadingPoint != null)
                {
                    location.Z += 0.5;
                }
                return location;
            }
        }

        /// <summary>
        /// Load text
        /// </summary>
        private GraphicText GetLoadingText()
        {
            // One GraphicText is gathered per labelled component from GetArrowText or GetArcText.
            // Only the first paragraph line of each is kept, and they are merged into one
            // multi-line label. Fx and Fy are drawn in RefreshGeometry but add no line here.
            List<GraphicText> texts = new List<GraphicText>();

            if (DoubleUtility.NotZero(mLoad.Fz))
            {
                texts.Add(GetArrowText(GetVector(GlobalDOF.DZ, mLoad.Fz), location, loadPointLoadArrowPixelLength, mLoad.Fz, "Axial", ETUnit.FORCE_UNIT));
            }

            if (DoubleUtility.NotZero(mLoad.Mx))
            {
                texts.Add(GetArcText(GlobalDOF.RX, location, loadPointLoadArrowPixelLength, mLoad.Mx, "Moment X", ETUnit.MOMENT_UNIT));
            }

            if (DoubleUtility.NotZero(mLoad.My))
            {
                texts.Add(GetArcText(GlobalDOF.RY, location, loadPointLoadArrowPixelLength, mLoad.My, "Moment Y", ETUnit.MOMENT_UNIT));
            }
            // When no component qualifies, the returned GraphicText has no paragraph assigned
            // here; Text relies on HasText to skip it.
            GraphicText nodeText = new GraphicText();
            if (texts.Count() > 0)
            {
                Point3D loc = location;
                nodeText.LineSpacing = Preferences.PixelSize * BaseGraphics.PixelSize;
                nodeText.Paragraph = new string[texts.Count];
                for(int i = 0; i < texts.Count; i++)
                {
                    nodeText.Paragraph[i] = texts[i].Paragraph[0];
                }
                nodeText.Location3D = location;
                // The label is lifted by the arrow length in world units plus two line spacings
                // per line. For example, a 30-pixel arrow at PixelSize 0.01 with 0.02 spacing and
                // 3 lines gives 0.3 + 0.12 = 0.42 above the anchor.
                nodeText.Location3D.Z += loadPointLoadArrowPixelLength * BaseGraphics.PixelSize +
                                         nodeText.LineSpacing * texts.Count * 2;
            }            

            return nodeText;
        }

        /// <summary>
		///     Return fly-over text.
		/// </summary>
        public override string FlyOverText
        {
            get
            {
                GraphicText gt = GetLoadingText();
                string str = null;
                // With no label lines the result is null. Otherwise it is a header naming the
                // load's parent, followed by one indented line per label line.
                if (gt.Paragraph.Count() > 0)
                {
                    str = "Service Case: " + mLoad.Parent.Name;
                    foreach (string s in gt.Paragraph)
                    {
                        str += "\n " + s;
                    }
                }
                return str;
            }
        }
        #endregion
    }
}
