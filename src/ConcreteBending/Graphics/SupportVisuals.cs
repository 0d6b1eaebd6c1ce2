/*
 * Draws two kinds of objects for a concrete-bending model in WPF 3D. PointSupportVisual shows a
 * point support as a vertical column extruded from its section in picture view, or as a shared
 * line mesh in line view. MemberLoadVisual draws each nonzero resultant of a member load as a
 * uniform line load along the member. Both classes keep their colors and PreferenceData in static
 * fields, which UpdateStaticObjects rebuilds whenever BaseGraphics raises PreferencesChangedEvent.
 * Each overrides RefreshGeometry, SetTransformation, Text and FlyOverText of CBBaseVisual3D, and
 * its labels come from ModelFilter flags or its fly-over text.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Media3D;
using System;
using IXRARIX.ConcreteBending.Filters;
using IXRARIX.ConcreteBending.Data;
using IXRARIX.ConcreteBending.Data.Structure;
using IXRARIX.Core.Geometry;
using IXRARIX.Core.Interfaces;
using IXRARIX.Core.Utility;
using IXRARIX.UI.Graphics;
using IXRARIX.ConcreteBending.Management;
using IXRARIX.ConcreteBending.Data.Loads;
using IXRARIX.Core.Engineering;
using IXRARIX.Core.Units;
using IXRARIX.UI.Utilities;

namespace IXRARIX.ConcreteBending.Graphics
{
    /// <summary>
    /// Keeps modelOffset at the support's plan position, and sizes the column from
    /// PointSupportLength so it always spans the thickest area in the project.
    /// </summary>
    public class PointSupportVisual : CBBaseVisual3D
    {
        /// <summary>
        /// Set to three times GraphicSizes.MemberThickness in UpdateStaticObjects. Until then it
        /// holds the int default of 0.
        /// </summary>
        public static int pointSupportSize;
      
        public static Color pointSupportColor;

        protected double maxMemberDimension;
        protected System.Windows.Media.Media3D.Vector3D extrudeVector;
        protected PointSupport mPointSupport;
		public static PreferenceData pointSupportPreferences;
        /// <summary>
        /// A single frozen mesh running from the origin to (0,0,1), shared by every point-support
        /// instance and placed by lineViewTransform. Null means the static objects have not been
        /// built yet, which InitializeClass and Preferences both check.
        /// </summary>
        protected static MeshGeometry3D PointSupportLine = null;
        /// <summary>
        /// True only while RefreshGeometry runs. It keeps a Shape transformation from calling
        /// SetupCrossSection in the middle of a refresh.
        /// </summary>
        private bool refreshing;



        private static void OnPreferencesChange(object sender, EventArgs args)
        {
            PointSupportVisual.UpdateStaticObjects();
        }



        /// <summary>
        /// Rebuilds the size, color, preferences and line mesh from the current program
        /// preferences. The mesh is frozen so the one read-only instance can be shared by all
        /// visuals.
        /// </summary>
        public static void UpdateStaticObjects()
        {
            pointSupportSize = GraphicSizes.MemberThickness * 3;
            pointSupportColor = ColorUtility.ToMediaColor(ProgramColors.PointSupportColorPreference.ColorValue);

            pointSupportPreferences = new PreferenceData(pointSupportSize, Brushes.DimGray, new SolidColorBrush(pointSupportColor), 0.8);
            PointSupportLine = Line(new System.Windows.Media.Media3D.Point3D(0.0, 0.0, 0.0), new System.Windows.Media.Media3D.Point3D(0.0, 0.0, 1.0), pointSupportSize, 16, true, false);
            PointSupportLine.Positions.Freeze();
            PointSupportLine.TriangleIndices.Freeze();
            PointSupportLine.Freeze();
        }

        /// <summary>
        /// Runs before UpdateStaticObjects has set the size and color, so this first PreferenceData
        /// is built from a size of 0 and the default Color. The event subscription then keeps the
        /// statics in step with later preference changes.
        /// </summary>
        static PointSupportVisual()
        {
            pointSupportPreferences = new PreferenceData(pointSupportSize, Brushes.DimGray, new SolidColorBrush(pointSupportColor), 0.8);

            BaseGraphics.PreferencesChangedEvent += PointSupportVisual.OnPreferencesChange;
        }





        /// <summary>
        /// LongestSide is stored because Text uses it for label line spacing in picture view.
        /// </summary>
        public PointSupportVisual(PointSupport p, VisualObjectType type, GraphicObjectLayer myLayer) :
            base(p, type, myLayer)
        {
            this.mPointSupport = p;
            this.maxMemberDimension = p.LongestSide;
            Construct();
        }

        protected override void InitializeClass()
        {
            if (PointSupportLine == null)
            {
                PointSupportVisual.UpdateStaticObjects();
            }
        }
        private void Construct()
        {
            // The line view and the picture view each get their own transform. The line view
            // combines pixel scaling, line placement, offset and a selection expander, while the
            // picture view uses only shape-line placement and offset.
            lineViewTransform = new VisualTransform(
                VisualTransform.ETTransformType.PIXEL_XY_TRANSFORM |
                VisualTransform.ETTransformType.LINE_TRANSFORM |
                VisualTransform.ETTransformType.OFFSET_TRANSFORM |
                VisualTransform.ETTransformType.MEDIUM_SELECTION_XY_EXPANDER);

            pictureViewTransform = new VisualTransform(
                VisualTransform.ETTransformType.SHAPE_LINE_TRANSFORM |
                VisualTransform.ETTransformType.OFFSET_TRANSFORM);
        }

        /// <summary>
        /// Builds the statics if they are missing. If the shared NormalBrush no longer matches
        /// pointSupportColor, it replaces NormalBrush and LineBrush with a new brush. Because the
        /// PreferenceData is static, this change is seen by every point-support visual. While
        /// mPointSupport is still null, the preferences are returned unchanged.
        /// </summary>
        protected override PreferenceData Preferences
        {
            get
            {
                if (PointSupportLine == null)
                    UpdateStaticObjects();
                if (mPointSupport != null)
                {
                    Color c = PointSupportVisual.pointSupportColor;
                    if (!PointSupportVisual.pointSupportPreferences.NormalBrush.Color.Equals(c))
                    {
                        PointSupportVisual.pointSupportPreferences.NormalBrush = new SolidColorBrush(c);
                        PointSupportVisual.pointSupportPreferences.LineBrush = PointSupportVisual.pointSupportPreferences.NormalBrush;
                    }
                }
                return PointSupportVisual.pointSupportPreferences;
            }
        }

        /// <summary>
        /// Moves modelOffset to the support's X and Y at Z = 0.5. It then extrudes the support's
        /// local section by PointSupportLength into the single picture-view model and adds a
        /// wireframe between the picture-view end points.
        /// </summary>
        private void SetupCrossSection()
        {
            modelOffset.X = mPointSupport.X;
            modelOffset.Y = mPointSupport.Y;
            modelOffset.Z = 0.5;

            if (pictureViewObject == null)
            {
                pictureViewObject = new GeometryModel3D();
            }

            
            List<List<System.Windows.Point>> positiveLocalSection = new List<List<System.Windows.Point>>();
            List<System.Windows.Point> positivePointSet = new List<System.Windows.Point>();
            // Only X and Y of each section point are kept, because the section is a plan outline
            // that the extrusion supplies height to.
            foreach (IPoint3D p in mPointSupport.LocalSection)
                positivePointSet.Add(new System.Windows.Point(p.X, p.Y));
            positiveLocalSection.Add(positivePointSet);


                Model3DGroup horizontalSet = new Model3DGroup();
                MeshGeometry3D pictureViewGroup;
                pictureViewGroup = CreateExtrudedMeshGeometry(positiveLocalSection, new List<List<System.Windows.Point>>(), true, PointSupportLength, false, 0);
                pictureViewObject.Geometry = pictureViewGroup;
                pictureViewObject.Material = Material;
                pictureViewObject.Transform = pictureViewTransform.Transform;

                // Clearing first means repeated calls replace the column instead of stacking
                // copies.
                pictureViewVisuals.Children.Clear();
                pictureViewVisuals.Children.Add(pictureViewObject);

            System.Windows.Media.Media3D.Point3D p1, p2;
            // Passing true keeps p1 at the full half-length above modelOffset, so the wireframe
            // matches the extruded column whatever the drawing quality.
            EndPoints(out p1, out p2, true);
            AddWireFrame(new List<List<System.Windows.Point>>() { positivePointSet }, p1, p2, this.localY, mPointSupport.Shape == PointSupportShape.Circle, 4, true);
            ClearPixelTransformations();
        }


        /// <summary>
        /// In either line-view quality, a new model is made that reuses the shared frozen line
        /// mesh. The base refresh then runs and snap points are updated, with refreshing set across
        /// the whole span.
        /// </summary>
        protected override void RefreshGeometry()
        {
            refreshing = true;

            if ((DrawingQuality == GraphicObjectLayer.DrawingQualityType.LINE_VIEW_QUALITY) ||
                (DrawingQuality == GraphicObjectLayer.DrawingQualityType.TRANSPARENT_LINE_VIEW_QUALITY))
            {
                GeometryModel3D lineViewGroup = new GeometryModel3D();
                SetMaterial(false);
                lineViewVisuals.Children.Clear();
                lineViewGroup.Material = Material;
                lineViewGroup.Geometry = PointSupportLine;
                lineViewGroup.Transform = lineViewTransform.Transform;
                lineViewVisuals.Children.Add(lineViewGroup);
            }

            base.RefreshGeometry();
            UpdateSnapPoints();

            refreshing = false;
        }

        private IXRARIX.Core.Geometry.Vector3D localY
        {
            get { return new IXRARIX.Core.Geometry.Vector3D(0, 1, 0); }
        }
        /// <summary>
        /// Puts p1 and p2 half of PointSupportLength above and below modelOffset.Z. For example,
        /// with a thickest area of 10 the length is 34, so with Z = 0.5 this gives p1.Z = 17.5 and
        /// p2.Z = -16.5.
        /// </summary>
        public void EndPoints(out System.Windows.Media.Media3D.Point3D p1, out System.Windows.Media.Media3D.Point3D p2, bool forcePictureView)
        {
            
                {
                    double zOffset = 0;

                    if (IXRARIX.ConcreteBending.Management.CB.Controller.Project.HasBoundaryAt(modelOffset.X, modelOffset.Y))
                    {
                        Area b = IXRARIX.ConcreteBending.Management.CB.Controller.Project.BoundaryAt(modelOffset.X, modelOffset.Y);
                        double thickness = b.Mesh.Thickness;
                        zOffset = thickness / 2;
                    }
                    p1 = new System.Windows.Media.Media3D.Point3D(modelOffset.X, modelOffset.Y, modelOffset.Z + PointSupportLength / 2);
                    p2 = new System.Windows.Media.Media3D.Point3D(modelOffset.X, modelOffset.Y, modelOffset.Z - PointSupportLength / 2);
                }

                // Picture-view callers stop here. In line views p1.Z is pulled down to 0.5, so the
                // line runs from the model plane down to p2.
                if (forcePictureView)
                    return;
                if ((DrawingQuality == GraphicObjectLayer.DrawingQualityType.LINE_VIEW_QUALITY) ||
                    (DrawingQuality == GraphicObjectLayer.DrawingQualityType.TRANSPARENT_LINE_VIEW_QUALITY))
                    p1.Z = 0.5;

        }







        /// <summary>
        /// A call with Everything first runs the base handling and then calls itself for Shape and
        /// for Position. Position recomputes the end points and moves both transforms along the
        /// local Y axis. Shape rebuilds the cross-section only in picture view and only outside a
        /// refresh.
        /// </summary>
        protected override void SetTransformation(ETGraphicChangeType type = ETGraphicChangeType.Everything)
        {
            Transform.Freeze();   
            base.SetTransformation(type);

            if (type == ETGraphicChangeType.Everything)
            {
                this.SetTransformation(ETGraphicChangeType.Shape);
                this.SetTransformation(ETGraphicChangeType.Position);
            }
            else if (type == ETGraphicChangeType.Position)
            {
                System.Windows.Media.Media3D.Point3D p1, p2;
                EndPoints(out p1, out p2, false);
                lineViewTransform.UpdateLineLocation(p1, p2, localY, false, false, 1);
                pictureViewTransform.UpdateLineLocation(p1, p2, localY, false, false, 1);
            }
            else if (type == ETGraphicChangeType.Shape)
            {
                if (DrawingQuality == GraphicObjectLayer.DrawingQualityType.PICTURE_VIEW_QUALITY && !refreshing)
                    SetupCrossSection();
            }

        }



        /// <summary>
        /// Rebuilds the cross-section before the base update, whatever the drawing quality.
        /// </summary>
        public override void Update()
        {
            SetupCrossSection();
            base.Update();

        }

        /// <summary>
        /// Returns no label when both property buffers are empty. Otherwise it places one label,
        /// pointing down along -Z, halfway between the support point and a point PointSupportLength
        /// below it. For a support at Z = 0 with length 34, the label sits at Z = -17.
        /// </summary>
        public override List<GraphicText> Text
        {
            get
            {
                List<GraphicText> graphicText = new List<GraphicText>();


                string buf1, buf2;
                GetMemberPropertyBuffers(out buf1, out buf2);
                if ((buf1.Length > 0) || (buf2.Length > 0))
                {
                    GraphicText g = new GraphicText();
                    g.Vector = new IXRARIX.Core.Geometry.Vector3D(0, 0, -1);
                    System.Windows.Media.Media3D.Point3D lp1 = mPointSupport.ToMediaPoint3D();
                    System.Windows.Media.Media3D.Point3D lp2 = new System.Windows.Media.Media3D.Point3D(lp1.X, lp1.Y, lp1.Z);
                    lp2.Z -= PointSupportLength;
                    System.Windows.Media.Media3D.Point3D lp = new System.Windows.Media.Media3D.Point3D((lp1.X + lp2.X) / 2, (lp1.Y + lp2.Y) / 2, (lp1.Z + lp2.Z) / 2);
                    // In picture view the spacing follows the support's size (1.5 times the
                    // longest side). In other views it is two on-screen sizes, from the pixel-size
                    // preference times BaseGraphics.PixelSize.
                    if (Filter.DrawingQuality == IXRARIX.UI.Filters.GraphicQuality.PICTURE_VIEW)
                        g.LineSpacing = maxMemberDimension * 1.5;
                    else
                        g.LineSpacing = this.Preferences.PixelSize * BaseGraphics.PixelSize * 2;
                    g.Location3D = lp;
                    // The paragraph holds one line for each nonempty buffer, so it has either one
                    // or two entries.
                    if ((buf1.Length > 0) && (buf2.Length > 0))
                    {
                        g.Paragraph = new string[2];
                        g.Paragraph[0] = buf1;
                        g.Paragraph[1] = buf2;
                        graphicText.Add(g);

                    }
                    else if (buf1.Length > 0)
                    {
                        g.Paragraph = new string[1];
                        g.Paragraph[0] = buf1;
                        graphicText.Add(g);

                    }
                    else if (buf2.Length > 0)
                    {
                        g.Paragraph = new string[1];
                        g.Paragraph[0] = buf2;
                        graphicText.Add(g);

                    }
                    
                }
                return graphicText;
            }
        }

        public double PointSupportLength
        {
            get
            {
                // When the project has no areas the thickest area counts as 0. The length is 24
                // plus the thickest area mesh, so with a 10 unit slab the support is drawn 34 long.
                var maxBoundaryThickness = IXRARIX.ConcreteBending.Management.CB.Controller.Project.Areas.MaxOrZero(a => a.Mesh.Thickness);
                return 24 + maxBoundaryThickness;
            }

        }

        /// <summary>
        /// Both buffers start empty with charactersAdded at 1, and each shown property is passed to
        /// addToBuffers with a limit of 256. The name is offered before the shape name when both
        /// filter flags are on.
        /// </summary>
        private void GetMemberPropertyBuffers(out string buf1, out string buf2)
        {
            buf1 = "";
            buf2 = "";
            int charactersAdded = 1;
            ModelFilter filter = ModelFilter.Filter;
            if (filter.ShowPointSupportName)
            {
                string name = mPointSupport.Name;
                this.addToBuffers(ref buf1, ref buf2, 256, ref charactersAdded, name);
            }
            if (filter.ShowPointSupportShape)
                this.addToBuffers(ref buf1, ref buf2, 256, ref charactersAdded, mPointSupport.Shape.Name());
        }

        /// <summary>
        /// Repositions both transforms before the base selection update, so the selection draws at
        /// the current end points.
        /// </summary>
        public override void UpdateSelection()
        {
            SetTransformation(ETGraphicChangeType.Position);
            base.UpdateSelection();
        }

        /// <summary>
        /// Always starts with the support's name. A circle then adds its radius, a rectangle adds a
        /// single Size taken from Width, and any other shape adds Width and Height on separate
        /// lines, all shown in the small length unit.
        /// </summary>
        public override string FlyOverText
        {
            get
            {
                ETShowUnit unit = ETShowUnit.SHOW_UNIT;
                string text = "Point Support: " + dataObject.Name + "\n";
                if (mPointSupport.Shape == PointSupportShape.Circle)
                    text += " Radius = " + Unit.show(ETUnit.LENGTH_SMALL_UNIT, mPointSupport.Radius, ETUnitFormat.NICE_UNIT, -1, unit);
                else if (mPointSupport.Shape == PointSupportShape.Rectangle)
                    text += " Size = " + Unit.show(ETUnit.LENGTH_SMALL_UNIT, mPointSupport.Width, ETUnitFormat.NICE_UNIT, -1, unit);
                else
                    text += " Width = " + Unit.show(ETUnit.LENGTH_SMALL_UNIT, mPointSupport.Width, ETUnitFormat.NICE_UNIT, -1, unit) +
                    "\n Height = " + Unit.show(ETUnit.LENGTH_SMALL_UNIT, mPointSupport.Height, ETUnitFormat.NICE_UNIT, -1, unit);
                return text;
            }
        }
    }



    /// <summary>
    /// Builds all its geometry in world coordinates in RefreshGeometry and shares one visual
    /// collection and one transform between the line and picture views.
    /// </summary>
    public class MemberLoadVisual : CBBaseVisual3D
    {

        private static Color loadColor;
        private static Color loadSelectionColor;
        private static Color loadHighlightColor;
        /// <summary>
        /// Makes sure the statics are built once, on the first InitializeClass. After that, changes
        /// arrive through the preferences event.
        /// </summary>
        private static bool haveBeenInitialized = false;
        private MemberLoad mLoad;
        private double maxMemberDimension;
        /// <summary>
        /// The anchor for the load-value label. CreateGeometry leaves it at the member midpoint,
        /// raised by the arrow length.
        /// </summary>
        private System.Windows.Media.Media3D.Point3D loadPoint1;
        private Member mMember;



        public static PreferenceData loadPreferences;

        private static void OnPreferencesChange(object sender, EventArgs args)
        {
            MemberLoadVisual.UpdateStaticObjects();
        }

        /// <summary>
        /// The colors still hold their default values here, so this PreferenceData is a placeholder
        /// until UpdateStaticObjects runs.
        /// </summary>
        static MemberLoadVisual()
        {
            loadPreferences = new PreferenceData(2, new SolidColorBrush(loadColor), new SolidColorBrush(loadColor), new SolidColorBrush(loadSelectionColor), new SolidColorBrush(loadHighlightColor));

            BaseGraphics.PreferencesChangedEvent += MemberLoadVisual.OnPreferencesChange;
        }

        public static void UpdateStaticObjects()
        {
            loadColor = ProgramColors.MemberLoadColorPreference.ColorValue.ToMediaColor();
            loadSelectionColor = ProgramColors.MemberLoadSelectionColorPreference.ColorValue.ToMediaColor();
            loadHighlightColor =ProgramColors.HighlightedColorPreference.ColorValue.ToMediaColor();


            loadPreferences = new PreferenceData(2, new SolidColorBrush(loadColor), new SolidColorBrush(loadColor), new SolidColorBrush(loadSelectionColor), new SolidColorBrush(loadHighlightColor));
        }
        /// <summary>
        /// One pixel transform is built and assigned to both views, so either view moves with the
        /// same transform.
        /// </summary>
        public MemberLoadVisual(MemberLoad load, GraphicObjectLayer layer) :
            base(load, VisualObjectType.MODEL_OBJECT, layer)
        {
            this.mLoad = load;
            this.mMember = load.Element;
            this.lineViewTransform = new VisualTransform(VisualTransform.ETTransformType.PIXEL_ALL_TRANFORM);
            this.pictureViewTransform = this.lineViewTransform;
        }

        protected override void InitializeClass()
        {
            if (!haveBeenInitialized)
                MemberLoadVisual.UpdateStaticObjects();

            haveBeenInitialized = true;
        }

        protected override PreferenceData Preferences
        {
            get { return MemberLoadVisual.loadPreferences; }
        }





        /// <summary>
        /// A null result from IsValid is treated as valid. In that case each nonzero resultant
        /// among DX, DY, DZ, RX and RY adds its own line load to lineViewVisuals, and an invalid
        /// load leaves the visuals empty. The picture view is then pointed at the same collection.
        /// </summary>
        protected override void RefreshGeometry()
        {
            lineViewVisuals.Children.Clear();
            if (mLoad.IsValid() == null)
            {
                this.maxMemberDimension = Math.Max(mLoad.Element.Width, mLoad.Element.Height);

                if (DoubleUtility.NotZero(mLoad.Resultant(GlobalDOF.DX)))
                    CreateGeometry(GlobalDOF.DX, mLoad.Resultant(GlobalDOF.DX));

                if (DoubleUtility.NotZero(mLoad.Resultant(GlobalDOF.DY)))
                    CreateGeometry(GlobalDOF.DY, mLoad.Resultant(GlobalDOF.DY));

                if (DoubleUtility.NotZero(mLoad.Resultant(GlobalDOF.DZ)))
                    CreateGeometry(GlobalDOF.DZ, mLoad.Resultant(GlobalDOF.DZ));

                if (DoubleUtility.NotZero(mLoad.Resultant(GlobalDOF.RX)))
                    CreateGeometry(GlobalDOF.RX, mLoad.Resultant(GlobalDOF.RX));

                if (DoubleUtility.NotZero(mLoad.Resultant(GlobalDOF.RY)))
                    CreateGeometry(GlobalDOF.RY, mLoad.Resultant(GlobalDOF.RY));
            }
            pictureViewVisuals = lineViewVisuals;
            base.RefreshGeometry();
        }

        /// <summary>
        /// A negative magnitude reverses the arrows.
        /// </summary>
        private void CreateGeometry(GlobalDOF dir, double mag)
        {
            const double scrX = 0.0;
            const double scrY = 0.0;
            bool reverse = mag < 0;


            double ht = mLoad.Element.Height;
            Node sn = mLoad.Element.Node1;
            Node en = mLoad.Element.Node2;
            double thickness = IXRARIX.ConcreteBending.Management.CB.Controller.Project.Model.Thickness(mLoad.Element.MidPoint().X, mLoad.Element.MidPoint().Y);
            double zOffset = 0;
            // Only the picture-view qualities lift the load above the model. A dropped beam sits
            // at thickness/2. A centered or raised beam, or a member that is not a beam, sits at
            // ht + thickness/2, and 1 is added in every case. For example, thickness 10 and height
            // 20 give 20 + 5 + 1 = 26. In line views zOffset stays 0.
            if ((DrawingQuality == GraphicObjectLayer.DrawingQualityType.PICTURE_VIEW_QUALITY) ||
                (DrawingQuality == GraphicObjectLayer.DrawingQualityType.TRANSPARENT_PICTURE_VIEW_QUALITY))
            {
                if (mLoad.Element.Source == MemberSource.Beam)
                {

                    {
                        switch (mLoad.Element.BeamOffsetType)
                        {
                            case BeamOffset.DropppedBelowConcreteModel:
                                zOffset = thickness / 2;
                                break;
                            case BeamOffset.CenteredOnConcreteModel:
                                zOffset = ht + thickness / 2;
                                break;
                            case BeamOffset.RaisedAboveConcreteModel:
                                zOffset = ht + thickness / 2;
                                break;
                        }

                    }
                }
                else
                    zOffset = ht + thickness / 2;
                zOffset += 1;
            }



            double xoff = 0;
            double yoff = 0;





            // All screen and extra offsets are zero, so the load line runs between the member's
            // node plan positions at height zOffset.
            double locX = scrX + xoff;
            double locY = scrY + yoff;
            double locZ = zOffset;
            System.Windows.Media.Media3D.Point3D p1 = new System.Windows.Media.Media3D.Point3D(sn.X + locX, sn.Y + locY, locZ);
            this.loadPoint1 = p1;
            System.Windows.Media.Media3D.Point3D p2 = new System.Windows.Media.Media3D.Point3D(en.X + locX, en.Y + locY, locZ);

            System.Windows.Media.Media3D.Vector3D memberX = new System.Windows.Media.Media3D.Vector3D(mLoad.Element.LocalX.X, mLoad.Element.LocalX.Y, mLoad.Element.LocalX.Z);
            System.Windows.Media.Media3D.Vector3D memberY = new System.Windows.Media.Media3D.Vector3D(mLoad.Element.LocalY.X, mLoad.Element.LocalY.Y, mLoad.Element.LocalY.Z);
            System.Windows.Media.Media3D.Vector3D memberZ = new System.Windows.Media.Media3D.Vector3D(mLoad.Element.LocalZ.X, mLoad.Element.LocalZ.Y, mLoad.Element.LocalZ.Z);


            ClearPixelTransformations();



            





            // DX and RX draw along the global X axis, DY and RY along Y, and DZ along Z. RX and RY
            // are drawn as moments.
            bool isMoment = dir == GlobalDOF.RX || dir == GlobalDOF.RY;
            System.Windows.Media.Media3D.Vector3D gDirection = new System.Windows.Media.Media3D.Vector3D(1, 0, 0);
            if (dir == GlobalDOF.DY || dir == GlobalDOF.RY)
                gDirection = new System.Windows.Media.Media3D.Vector3D(0, 1, 0);
            else if (dir == GlobalDOF.DZ)
                gDirection = new System.Windows.Media.Media3D.Vector3D(0, 0, 1);

            CreateUniformLineLoad(p1, p2, true, reverse, gDirection, ref lineViewVisuals, 1, isMoment, null, true);


            // Replaces the start-point anchor with the midpoint raised by loadArrowPixelLength
            // converted to model units. Every resultant uses the same p1 and p2, so this anchor is
            // the same whichever resultant is drawn last.
            this.loadPoint1 = new System.Windows.Media.Media3D.Point3D((p1.X + p2.X) / 2,
                (p1.Y + p2.Y) / 2, (p1.Z + p2.Z) / 2 + loadArrowPixelLength * BaseGraphics.PixelSize);

            
        }



        /// <summary>
        /// Left empty, so transformation changes do nothing to member loads, including not running
        /// the base handling.
        /// </summary>
        protected override void SetTransformation(ETGraphicChangeType type = ETGraphicChangeType.Everything)
        {
        }




        /// <summary>
        /// Load values are labelled only when the ShowLoadValues filter is on. Otherwise an empty
        /// list is returned.
        /// </summary>
        public override List<GraphicText> Text
        {
            get
            {
                List<GraphicText> graphicText = new List<GraphicText>();
                if (ModelFilter.Filter.ShowLoadValues == true)
                    graphicText = GetLoadingText();
                return graphicText;
            }
        }

        /// <summary>
        /// Each line of the fly-over text becomes one paragraph line. The label is raised by line
        /// count × character height × pixel size, so a three-line text rises by three character
        /// heights in model units.
        /// </summary>
        private List<GraphicText> GetLoadingText()
        {

            List<GraphicText> graphicText = new List<GraphicText>();
            if (mLoad.IsValid() != null)
                return graphicText;
            string f1 = FlyOverText;
            GraphicText g = new GraphicText();
            g.Paragraph = f1.Split('\n');
            g.Location3D = this.loadPoint1;
            double vertSpacing = g.Paragraph.Length * BaseGraphics.SingleCharacterHeight * BaseGraphics.PixelSize;
            g.Location3D.Z += vertSpacing;
            
            graphicText.Add(g);


            return graphicText; ;
        }









        /// <summary>
        /// Returns null for an invalid load. Otherwise it names the load's parent service case and
        /// lists only nonzero DZ, RX and RY. DX and DY add no line here, though RefreshGeometry
        /// draws them.
        /// </summary>
        public override string FlyOverText
        {
            get
            {
                string text = null;
                if (mLoad.IsValid() == null)
                {
                    text = "Load Service Case: " + mLoad.Parent.Name;
                    if (DoubleUtility.NotZero(mLoad.Resultant(GlobalDOF.DZ)))
                        text += "\n Axial Fz: " + IXRARIX.Core.Units.Unit.show(ETUnit.FORCE_UNIT, mLoad.Resultant(GlobalDOF.DZ), ETUnitFormat.NICE_UNIT, -1, ETShowUnit.SHOW_UNIT);
                    if (DoubleUtility.NotZero(mLoad.Resultant(GlobalDOF.RX)))
                        text += "\n Moment X: " + IXRARIX.Core.Units.Unit.show(ETUnit.MOMENT_UNIT, mLoad.Resultant(GlobalDOF.RX), ETUnitFormat.NICE_UNIT, -1, ETShowUnit.SHOW_UNIT);
                    if (DoubleUtility.NotZero(mLoad.Resultant(GlobalDOF.RY)))
                        text += "\n Moment Y: " + IXRARIX.Core.Units.Unit.show(ETUnit.MOMENT_UNIT, mLoad.Resultant(GlobalDOF.RY), ETUnitFormat.NICE_UNIT, -1, ETShowUnit.SHOW_UNIT);
                }
                return text;
            }
        }
    }


}
