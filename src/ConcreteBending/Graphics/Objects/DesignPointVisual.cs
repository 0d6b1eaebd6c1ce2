using IXRARIX.ConcreteBending.Data.Design;
using IXRARIX.ConcreteBending.Management;
using static IXRARIX.ConcreteBending.Management.CB;
using IXRARIX.Core.Interfaces;
using IXRARIX.UI.Graphics;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Media3D;
using static IXRARIX.UI.Graphics.VisualTransform;

namespace IXRARIX.ConcreteBending.Graphics.Objects
{
    /// <summary>
    /// A Design Point visual represents a UserDesignLocationPoint together with its current settings.
    /// </summary>
    public class DesignPointVisual : CBBaseVisual3D
    {
        #region Private Members

        /// <summary>
        /// These statics are shared by every instance and rebuilt whenever the preferences change.
        /// </summary>
        private static int DesignPointSize;
        private static MeshGeometry3D DesignLine;
        private static PreferenceData Prefs;

        private readonly DesignPoint mPoint;
        private bool refreshing;

        #endregion Private Members

        /// <summary>
        /// Constructor sets up the event triggers.  Need to dispose off these.
        /// </summary>
        static DesignPointVisual()
        {
            // The handler is attached once for the type and is never removed.
            IXRARIX.UI.Graphics.BaseGraphics.PreferencesChangedEvent += (s, e) => StaticUpdate();
        }

        #region Preferences

        /// <summary>
        /// Updates the static variables.
        /// </summary>
        private static void StaticUpdate()
        {
            DesignPointSize = GraphicSizes.MemberThickness;

            // A unit-length line along Z, scaled and placed later by the line-view transform.
            // Freezing it lets every instance share the one mesh.
            DesignLine = Line(new Point3D(0, 0, 0), new Point3D(0, 0, 1), DesignPointSize);
            DesignLine.Positions.Freeze();
            DesignLine.TriangleIndices.Freeze();
            DesignLine.Freeze();
            Prefs = new PreferenceData(DesignPointSize, Brushes.Gray, new SolidColorBrush(Colors.Gray), 0.8);
        }

        #endregion Preferences

        /// <summary>
        /// Initializes a new instance of the <see cref="DesignPointVisual"/> class.
        /// </summary>
        /// <param name="dp">The user designated design point object to represent.</param>
        /// <param name="myLayer">The layer this visual will be on.</param>
        public DesignPointVisual(DesignPoint dp, GraphicObjectLayer myLayer) : 
            base(dp, BaseVisual3D.VisualObjectType.DESIGN_OBJECT, myLayer)
        {
            mPoint = dp;
            dataObject = dp;

            lineViewTransform = new VisualTransform(ETTransformType.PIXEL_XY_TRANSFORM | ETTransformType.LINE_TRANSFORM | ETTransformType.OFFSET_TRANSFORM | ETTransformType.BIG_SELECTION_XY_EXPANDER);
            pictureViewTransform = new VisualTransform(ETTransformType.SHAPE_LINE_TRANSFORM | ETTransformType.OFFSET_TRANSFORM);

            SetupCrossSection();
        }

        /// <summary>
        /// The underlying LoadPointVisual or PointSupportVisual (only used for length as defined by user and type of load).
        /// </summary>
        private CBBaseVisual3D ModelVisual => (mPoint?.Item as IXRARIX.Data.BaseData).Visual as CBBaseVisual3D;

        #region Overriding CBBaseVisual3D

        /// <summary>
        /// Gets the static preferences (used for all instanciated classes).
        /// </summary>
        protected override PreferenceData Preferences
        {
            get
            {
                // DesignLine is built lazily on first use, so preferences can be read before
                // InitializeClass has run.
                if (DesignLine == null)
                    StaticUpdate();
                return Prefs;
            }
        }

        /// <summary>
        /// Sets up the graphical objects and any static/class level variables.
        /// </summary>
        protected override void InitializeClass()
        {
            StaticUpdate();
        }

        /// <summary>
        /// Creates the 3D shape.
        /// </summary>
        private void SetupCrossSection()
        {
            // The visual sits at the item's plan position with Z = 0; the height comes from the
            // transforms.
            modelOffset.X = mPoint.Item.X;
            modelOffset.Y = mPoint.Item.Y;
            modelOffset.Z = 0;

            if (pictureViewObject == null)
                pictureViewObject = new GeometryModel3D();

            var CrossSection = new List<List<Point>>();
            var l = new List<Point>();
            foreach (var p in mPoint.Item.LocalSection)
                l.Add(new Point(p.X, p.Y));
            CrossSection.Add(l);

            // The cross-section outline is extruded to PointLength, with no holes.
            MeshGeometry3D meshGeom = CreateExtrudedMeshGeometry(CrossSection, new List<List<Point>>(), true, PointLength, false, 0);
            pictureViewObject.Geometry = meshGeom;
            pictureViewObject.Material = Material;
            pictureViewObject.Transform = pictureViewTransform.Transform;

            pictureViewVisuals.Children.Clear();
            pictureViewVisuals.Children.Add(pictureViewObject);

            ClearPixelTransformations();
        }

        /// <summary>
        /// The length of the underlying load point.
        /// </summary>
        private double PointLength
        {
            get
            {
                if (ModelVisual is LoadPointVisual v)
                    return v.VisualLength;

                if (ModelVisual is PointSupportVisual p)
                    return p.PointSupportLength;

                // When the item has neither a load point visual nor a point support visual, a
                // length of 24 is used.
                return 24.0;
            }
        }

        /// <summary>
        /// Perform any actual work necessary to display object as expected.  
        /// </summary>
        /// <remarks>This is dependant of the preferences and could be for both
        /// Line and Picture view expected.</remarks>
        protected override void RefreshGeometry()
        {
            // The flag stops SetTransformation from rebuilding the cross-section while
            // base.RefreshGeometry runs.
            refreshing = true;
            if (DrawingQuality == GraphicObjectLayer.DrawingQualityType.LINE_VIEW_QUALITY
                || DrawingQuality == GraphicObjectLayer.DrawingQualityType.TRANSPARENT_LINE_VIEW_QUALITY)
            {
                // Add line view
                var newGeom = new GeometryModel3D();

                SetMaterial(false/*Highlighted*/);
                lineViewVisuals.Children.Clear();
                newGeom.Material = Material;
                newGeom.Geometry = DesignLine;
                newGeom.Transform = lineViewTransform.Transform;
                lineViewVisuals.Children.Add(newGeom);
            }

            base.RefreshGeometry();
            refreshing = false;
        }

        /// <summary>
        /// Sets the position, shape etc. properties.
        /// </summary>
        /// <param name="type"><c>ETGraphicChangeType</c> is type of Graphic Change (shape, position, etc.).</param>
        protected override void SetTransformation(ETGraphicChangeType type = ETGraphicChangeType.Everything)
        {
            Transform.Freeze();

            base.SetTransformation(type);

            // Everything is split into a shape update and then a position update, each of which
            // also runs the base transformation.
            if (type == ETGraphicChangeType.Everything)
            {
                SetTransformation(ETGraphicChangeType.Shape);
                SetTransformation(ETGraphicChangeType.Position);
                return;
            }
            switch (type)
            {
                case ETGraphicChangeType.Position:
                    {
                        // Lines
                        var direction = Core.Geometry.Vector3D.GlobalY;
                        EndPoints(false, out Point3D one, out Point3D two);
                        lineViewTransform.UpdateLineLocation(one, two, direction);
                        pictureViewTransform.UpdateLineLocation(one, two, direction);
                        break;
                    }
                case ETGraphicChangeType.Shape:
                    {
                        // Shape
                        if (DrawingQuality == GraphicObjectLayer.DrawingQualityType.PICTURE_VIEW_QUALITY && !refreshing)
                            SetupCrossSection();
                        break;
                    }
            }
        }

        /// <summary>
        /// Retrieve ends of underlying load point and scale based on preferences.
        /// </summary>
        /// <param name="pointOne">First end.</param>
        /// <param name="pointTwo">Second end.</param>
        /// <param name="forcePictureView">Indicator for whether to scale while forcing the
        /// picture view to be used.</param>
        private void EndPoints(bool forcePictureView, out Point3D pointOne, out Point3D pointTwo)
        {
            if (ModelVisual is LoadPointVisual v)
            {
                v.EndPoints(out pointOne, out pointTwo, out Point3D newPointOne, out Point3D newPointTwo, forcePictureView);
                return;
            }
            if (ModelVisual is PointSupportVisual p)
            {
                p.EndPoints(out pointOne, out pointTwo, forcePictureView);
                return;
            }

            // The fallback ends lie 24 below and 24 above the offset point.
            pointOne = new Point3D(modelOffset.X, modelOffset.Y,  -24);
            pointTwo = new Point3D(modelOffset.X, modelOffset.Y,   24);
        }

        /// <summary>
        /// Gets the actual text display items to display.
        /// </summary>        
        public override List<GraphicText> Text => new List<GraphicText>();

        /// <summary>
        /// What to display on FlyOver.  Gets the fly over text to display when using the Picking tool for arbitrary selections
        /// and overlaps.
        /// </summary>
        public override string FlyOverText => mPoint.Name;

        #endregion Overriding CBBaseVisual3D
    }
}
