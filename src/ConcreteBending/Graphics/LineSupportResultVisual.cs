/*
 * Draws a line-support result in the concrete bending 3D view and supplies its reaction text. The
 * class builds a shared, frozen unit line mesh and a shared preference set from the current
 * graphic sizes and colors, and rebuilds both whenever graphic preferences change. Each instance
 * uses the unit line in line views and an outline mesh built at wall height in picture views, and
 * the two view transforms place both between the member's end points. Labels and fly-over text
 * format the result's vertical force and moment through the unit system.
 */
using System;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Media3D;
using System.Collections.Generic;
using System.Linq;
using IXRARIX.Core.Utility;
using IXRARIX.UI.Graphics;
using IXRARIX.UI.Utilities;
using IXRARIX.Core.Interfaces;
using IXRARIX.Core.Units;
using IXRARIX.ConcreteBending.Data.Structure;
using IXRARIX.ConcreteBending.Data.Results;

namespace IXRARIX.ConcreteBending.Graphics
{
    /// <summary>
    /// One instance per line-support result; the member geometry comes from the result's model
    /// object, and the displayed values come from the result itself.
    /// </summary>
    public class LineSupportResultVisual : CBBaseVisual3D
    {
        public static int memberSize;
        public static Color memberColor;
        protected Vector3D extrudeVector;
        protected Member mMember;
        protected LineSupportResult mResult;
        public static BaseVisual3D.PreferenceData memberPreferences;
        /// <summary>
        /// Shared by every instance; a null value means the static objects have not been built yet,
        /// which lazy initialization checks in several places.
        /// </summary>
        static protected MeshGeometry3D MemberLine = null;

        private double wallHeight = 0;

        // PRIVATE METHODS
        private static void OnPreferencesChange(Object sender, EventArgs args)
        { 
            UpdateStaticObjects();
        }

        /// <summary>
        /// When this runs, memberSize and memberColor still hold their default values, so this
        /// preference set is only a placeholder until UpdateStaticObjects replaces it.
        /// </summary>
        static LineSupportResultVisual()
        {
            memberPreferences = new BaseVisual3D.PreferenceData(memberSize, Brushes.DimGray,
                new SolidColorBrush(memberColor), 0.8);
            MemberLine = null;
            // Subscribing here means that every later preferences change rebuilds the shared size,
            // color, brushes and line mesh once for all instances.
            BaseGraphics.PreferencesChangedEvent += new EventHandler(OnPreferencesChange);
        }

        /// <summary>
        /// Reads the current thickness and line-support color, then rebuilds the shared preferences
        /// and the unit line. The line runs from (0,0,0) to (0,0,1), and the line-view transform
        /// stretches it between the member's ends.
        /// </summary>
        public static void UpdateStaticObjects()
        {
            memberSize = Management.GraphicSizes.MemberThickness;
            memberColor = ColorUtility.ToMediaColor(Data.ProgramColors.LineSupport.ColorValue);
            memberPreferences = new BaseVisual3D.PreferenceData(memberSize, Brushes.DimGray,
                new SolidColorBrush(memberColor), 0.8);
            MemberLine = BaseVisual3D.Line(new Point3D(0, 0, 0),
                new Point3D(0, 0, 1), memberSize, 4, false, false);
            // Freezing the positions, the indices and the mesh makes the geometry read-only, so
            // one mesh can be shared by every model that uses it.
            MemberLine.Positions.Freeze();
            MemberLine.TriangleIndices.Freeze();
            MemberLine.Freeze();
        }

        public LineSupportResultVisual(LineSupportResult nr, GraphicObjectLayer layer)
            : base(nr, VisualObjectType.RESULT_OBJECT, layer)
        {
            mResult = nr;
            mMember = nr.ModelObject;
            // Construct needs mResult and mMember to be set first, because the cross-section setup
            // reads the member.
            Construct();
        }

        protected override void InitializeClass()
        {
            if (MemberLine == null)
            {
                UpdateStaticObjects();
            }
        }

        private void Construct()
        {
            // The line view is sized in pixels and gets a small selection expander, while the
            // picture view below uses the real shape; both are offset transforms.
            lineViewTransform = new VisualTransform(VisualTransform.ETTransformType.PIXEL_XY_TRANSFORM |
                VisualTransform.ETTransformType.LINE_TRANSFORM |
                VisualTransform.ETTransformType.SMALL_SELECTION_XY_EXPANDER | VisualTransform.ETTransformType.OFFSET_TRANSFORM);

            pictureViewTransform = new VisualTransform(VisualTransform.ETTransformType.SHAPE_LINE_TRANSFORM |
                VisualTransform.ETTransformType.OFFSET_TRANSFORM);

            SetupCrossSection();
        }

        // PROPERTIES

        protected override PreferenceData Preferences
        {
            // memberPreferences is static, so instances drawn at different qualities compete for
            // its color. The brushes are rebuilt only when the wanted color differs from the
            // current normal brush, which avoids replacing them on every read.
            get
            {
                // Ensure static objects are initialized
                if (MemberLine == null)
                {
                    UpdateStaticObjects();
                }

                if (mMember != null)

                {
                    // Determine color in rendered views based on the member size  
                    Color defColor;
                    // Picture views take the project's concrete material color, and every other
                    // quality uses the line-support preference color.
                    if (this.DrawingQuality == GraphicObjectLayer.DrawingQualityType.PICTURE_VIEW_QUALITY)
                    {
                        defColor = ColorUtility.ToMediaColor(ConcreteMaterial.Color);
                    }
                    else
                    {
                        defColor = memberColor;
                    }

                    // Check to see if color is the same in both graphic representations
                    // Reset if it isn't
                    if (memberPreferences.NormalBrush.Color != defColor)
                    {
                        memberPreferences.NormalBrush = new SolidColorBrush(defColor);
                        memberPreferences.NormalBrush.Opacity = 0.8;
                        // The material brush is replaced only when it is missing or its color no
                        // longer matches the concrete, but its opacity is reset to 0.8 either way.
                        if (memberPreferences.MaterialBrush == null || memberPreferences.MaterialBrush.Color !=
                            ColorUtility.ToMediaColor(ConcreteMaterial.Color))
                        {
                            memberPreferences.MaterialBrush = new SolidColorBrush(ColorUtility.ToMediaColor(ConcreteMaterial.Color));
                        }
                        memberPreferences.MaterialBrush.Opacity = 0.8;

                        // The line brush becomes the same object as the normal brush, so both
                        // always show the same color.
                        memberPreferences.LineBrush = memberPreferences.NormalBrush;
                    }
                }

                return memberPreferences;
            }
        }

        private IXRARIX.Data.Materials.Concrete ConcreteMaterial
        {
            get { return Management.CB.Controller.Project.Model.Concrete; }
        }

        private void SetupCrossSection()
        {
            // Set Up Position
            double X=mMember.MidPoint().X;
            double Y = mMember.MidPoint().Y;

            // Parameter 0 gives the start of the center line, so the model offset anchors the
            // shape at the member's first end.
            Point3D p = MemberCenterLineLocation(mMember, 0, false);

            modelOffset.X = p.X; modelOffset.Y = p.Y; modelOffset.Z = p.Z;

            if(pictureViewObject==null)
                pictureViewObject = new GeometryModel3D();

            // Initialize the geometry model
            Member tempMem = new Member(mMember);
            tempMem.Height = this.WallHeight;
            
            var outlineInformation = MemberShapeController.GetOutlineInformation(tempMem);
            
            pictureViewObject.Geometry = outlineInformation.MeshGeometryWithEnds;

            pictureViewObject.Material = Material;

            pictureViewObject.Transform = pictureViewTransform.Transform;

            // This method runs again on every Update and on Shape changes, so the old model is
            // removed first; otherwise the outlines would pile up.
            pictureViewVisuals.Children.Clear();

            pictureViewVisuals.Children.Add(pictureViewObject);

            ClearPixelTransformations();
        }

        // METHODS

        bool refreshing;
        /// <summary>
        /// The refreshing flag is true for the whole refresh, and while it is set a Shape change in
        /// SetTransformation does not rebuild the cross section.
        /// </summary>
        protected override void RefreshGeometry()
        {
            refreshing = true;
            // Generate the line view geometry
            if (DrawingQuality == GraphicObjectLayer.DrawingQualityType.LINE_VIEW_QUALITY
                || DrawingQuality == GraphicObjectLayer.DrawingQualityType.TRANSPARENT_LINE_VIEW_QUALITY)
            {
                GeometryModel3D mod = new GeometryModel3D();
                SetMaterial(false);

                // Each refresh makes a new model that shares the frozen unit line; clearing the
                // children first keeps only one line model in the view.
                lineViewVisuals.Children.Clear();

                mod.Material = Material;
                mod.Geometry = MemberLine;
                mod.Transform = lineViewTransform.Transform;

                lineViewVisuals.Children.Add(mod);
            }

            base.RefreshGeometry();
            UpdateSnapPoints();
            refreshing = false;
        }

        /// <summary>
        /// An Everything change calls base.SetTransformation with Everything and then calls this
        /// method again for Shape and Position. Those calls pass through the base and the freeze
        /// again, each with its own type.
        /// </summary>
        protected override void SetTransformation(ETGraphicChangeType type = ETGraphicChangeType.Everything)
        {
            // Freeze the transform
            Transform.Freeze();

            base.SetTransformation(type);
            
            if (type.Equals(ETGraphicChangeType.Everything))
            {
                SetTransformation(ETGraphicChangeType.Shape);
                SetTransformation(ETGraphicChangeType.Position);
            }
            else
            {
                switch (type)
                {
                    case ETGraphicChangeType.Position:
                            // Both transforms get the same end points (parameters 0 and 1), the
                            // same section Y axis and the same line-support shrink setting, so the
                            // line view and picture view stay aligned.
                            lineViewTransform.UpdateLineLocation(MemberCenterLineLocation(mMember, 0, false),
                                MemberCenterLineLocation(mMember, 1, false), SectionToMemberLocalY(mMember), false,
                                IXRARIX.ConcreteBending.Filters.ModelFilter.Filter.ShowLineSupportShrink, 1.0);

                            pictureViewTransform.UpdateLineLocation(MemberCenterLineLocation(mMember, 0, false),
                                MemberCenterLineLocation(mMember, 1, false), SectionToMemberLocalY(mMember), false,
                                IXRARIX.ConcreteBending.Filters.ModelFilter.Filter.ShowLineSupportShrink, 1.0);

                        break;
                    case ETGraphicChangeType.Shape:
                        // Redraw the graphic as the thickness changes
                        if (DrawingQuality == GraphicObjectLayer.DrawingQualityType.PICTURE_VIEW_QUALITY && !refreshing)
                        {
                            SetupCrossSection();
                        }
                        break;
                }
            }
        }

        public override void Update()
        {
            SetupCrossSection();

            base.Update();
        }

        /// <summary>
        /// Adds the largest area mesh thickness to wallHeight. For example, areas 0.20 and 0.25
        /// thick with wallHeight 0 give 0.25.
        /// </summary>
        private double WallHeight
        {
            get
            {
                // Get wall height from global wall information
                double maxHeight = Management.CB.Controller.Project.Areas.MaxOrZero(a => a.Mesh.Thickness);

                return wallHeight + maxHeight;
            }
        }

        // Text must be defined from within visuals
        public override List<GraphicText> Text
        {
            get
            {
                List<GraphicText> text = new List<GraphicText>();

                // Retrieve the return from member property buffer
                string buffer1;
                string buffer2;
                GetMemberPropertyBuffers(out buffer1, out buffer2);

                // When both buffers are empty, no label is made and an empty list is returned.
                if (buffer1.Length > 0 || buffer2.Length > 0)
                {
                    // Setup text for line section
                    GraphicText res1 = new GraphicText();

                    // Setup model
                    res1.Vector = mMember;

                    // Calculate location of text
                    Point3D p1 = MemberCenterLineLocation(mMember, 0, false);
                    Point3D p2 = MemberCenterLineLocation(mMember, 1, false);

                    // midpoint between two nodes
                    Point3D p3 =
                        new Point3D((p1.X + p2.X) / 2, (p1.Y + p2.Y) / 2, (p1.Z + p2.Z) / 2);

                    // Set up line spacing
                    if (this.Filter.DrawingQuality == IXRARIX.UI.Filters.GraphicQuality.PICTURE_VIEW)
                        res1.LineSpacing = mMember.Width * 1.5;
                    else
                        res1.LineSpacing = (Preferences.PixelSize * BaseGraphics.PixelSize * 2.0);

                    // Set up location
                    res1.Location3D = p3;

                    // Append the buffers
                    if (buffer1.Length > 0 && buffer2.Length > 0)
                    {
                        res1.Paragraph = new string[2];
                        res1.Paragraph[0] = buffer1;
                        res1.Paragraph[1] = buffer2;
                        text.Add(res1);
                    }
                    else if (buffer1.Length > 0)
                    {
                        res1.Paragraph = new string[1];
                        res1.Paragraph[0] = buffer1;
                        text.Add(res1);
                    }
                    else if (buffer2.Length > 0)
                    {
                        res1.Paragraph = new string[1];
                        res1.Paragraph[0] = buffer2;
                        text.Add(res1);
                    }
                }

                return text;
            }
        }

        /// <summary>
        /// Both buffers start empty and values are added in a fixed order, force and then moment,
        /// each only when its result-filter flag is set. If both flags are off, Text shows nothing.
        /// </summary>
        private void GetMemberPropertyBuffers(out string buf1, out string buf2)
        {
            buf1 = "";
            buf2 = "";
            int lineCount = 1;

            IXRARIX.ConcreteBending.Filters.ResultFilter f = IXRARIX.ConcreteBending.Filters.ResultFilter.Filter;
            ETShowUnit units = ETShowUnit.SHOW_UNIT;

            // forceZ;        
            if (f.ShowLineSupportFZReaction)
            {
                string value = Unit.show(ETUnit.FORCE_UNIT, mResult.ForceZ, ETUnitFormat.NICE_UNIT, -1, units);
                addToBuffers(ref buf1, ref buf2, 256, ref lineCount, value);
            }

            // moment;                 
            if (f.ShowLineSupportMomentReaction)
            {
                string value = Unit.show(ETUnit.MOMENT_UNIT, mResult.Moment, ETUnitFormat.NICE_UNIT, -1, units);
                addToBuffers(ref buf1, ref buf2, 256, ref lineCount, value);
            }
        }

        public override void UpdateSelection()
        {
            // The position is updated first so the base selection update works on transforms
            // placed at the current member ends.
            SetTransformation(ETGraphicChangeType.Position);
            base.UpdateSelection();
        }

        /// <summary>
        /// Swaps in the new result for both the typed field and the base data object, but neither
        /// geometry nor transforms are refreshed here.
        /// </summary>
        public override void UpdateResult(Result r)
        {
            mResult = r as LineSupportResult;
            dataObject = r;
        }

        // Retrieves the section Y axis in member local coordinates
        public static IVector3D SectionToMemberLocalY(Member member)
        {
            // Uses the beam visual's calculation, so line supports and beams get their section
            // axis from the member's two nodes in the same way.
            return BeamVisual.CalculateSectionToMemberLocalY(member, member.Node1, member.Node2);
        }

        public override string FlyOverText
        {
            // Unlike Text, the fly-over always shows both force and moment, whatever the
            // result-filter flags say.
            get
            {
                string bf = "Line Support: " + dataObject.Name + "\n";

                //forceZ
                string sfz = Unit.show(ETUnit.FORCE_UNIT, mResult.ForceZ, ETUnitFormat.NICE_UNIT, -1, ETShowUnit.SHOW_UNIT);
                bf = bf + "FZ: " + sfz + "\n";

                //moment;
                string sm = Unit.show(ETUnit.MOMENT_UNIT, mResult.Moment, ETUnitFormat.NICE_UNIT, -1, ETShowUnit.SHOW_UNIT);
                bf = bf + "M: " + sm + "\n";

                return bf;
            }
        }
    }
}
