/*
 * Draws a concrete beam member in 3D and supplies its label and hover text. In line views a
 * shared, frozen unit-length prism mesh (MemberLine) is placed by lineViewTransform between the
 * member's end points. In picture view the beam is drawn from its section outline, with end caps
 * and a wireframe, through pictureViewTransform. The static meshes and the shared
 * memberPreferences are rebuilt from the program sizes and colours when preferences change.
 * SetTransformation moves both transforms on a Position change and rebuilds the section on a Shape
 * change. Text is built from the ModelFilter flags and the project's concrete material.
 */
using System;
using System.Collections.Generic;

using IXRARIX.ConcreteBending.Data;
using IXRARIX.ConcreteBending.Data.Structure;
using IXRARIX.Core.Interfaces;
using IXRARIX.UI.Utilities;
using IXRARIX.UI.Graphics;
using System.Windows.Media.Media3D;
using System.Windows.Media;
using System.Windows;
using IXRARIX.Core.Units;
using IXRARIX.ConcreteBending.Management;
using IXRARIX.ConcreteBending.Filters;

namespace IXRARIX.ConcreteBending.Graphics
{
    public class BeamVisual : CBBaseVisual3D
    {
        /// <summary>
        /// Line thickness read from GraphicSizes.MemberThickness by UpdateStaticObjects; it sets
        /// the width of both shared meshes.
        /// </summary>
        public static int memberSize;
        public static Color memberColor;
        protected double maxMemberDimension;
        protected Vector3D extrudeVector;
        protected static System.Windows.Media.SolidColorBrush mRigidLinkBrush = null;
        protected Member mMember;
        /// <summary>
        /// The field initializer reads memberSize and memberColor before UpdateStaticObjects has
        /// set them. UpdateStaticObjects replaces this instance, and the Preferences getter changes
        /// it in place, so every BeamVisual shares one object.
        /// </summary>
        public static PreferenceData memberPreferences = new PreferenceData(memberSize, Brushes.DimGray, new System.Windows.Media.SolidColorBrush(memberColor), 0.8);
        /// <summary>
        /// Unit-length mesh from (0,0,0) to (0,0,1), shared by all beams and frozen. Each visual
        /// stretches and places it through lineViewTransform rather than building its own mesh.
        /// </summary>
        protected static MeshGeometry3D MemberLine = null;
        /// <summary>
        /// Like MemberLine but twice as thick.
        /// </summary>
        protected static MeshGeometry3D RigidLine = null;

        /// <summary>
        /// The handler is registered once per type, so a preferences change rebuilds the shared
        /// meshes and brushes for all beams at once.
        /// </summary>
        static BeamVisual()
        {
            BaseGraphics.PreferencesChangedEvent += OnPreferencesChange;
        }
        public static void UpdateStaticObjects()
        {
            memberSize = GraphicSizes.MemberThickness;
            memberColor = ProgramColors.BeamColor.ColorValue.ToMediaColor();
            memberPreferences = new PreferenceData(memberSize, Brushes.DimGray,
                new System.Windows.Media.SolidColorBrush(memberColor), .7);
            MemberLine = Line(new System.Windows.Media.Media3D.Point3D(0, 0, 0),
                 new System.Windows.Media.Media3D.Point3D(0, 0, 1), memberSize, 4, false);
            // Freezing the positions, the indices and then the mesh makes the shared geometry
            // read-only, so it can be reused by many GeometryModel3D instances.
            MemberLine.Positions.Freeze();
            MemberLine.TriangleIndices.Freeze();
            MemberLine.Freeze();

            RigidLine = Line(new System.Windows.Media.Media3D.Point3D(0, 0, 0),
                 new System.Windows.Media.Media3D.Point3D(0, 0, 1), memberSize * 2, 4, false);
            RigidLine.Positions.Freeze();
            RigidLine.TriangleIndices.Freeze();
            RigidLine.Freeze();

        }
        private static void OnPreferencesChange(object sender, EventArgs args)
        {
            UpdateStaticObjects();
        }
        public BeamVisual(Member m, VisualObjectType type, GraphicObjectLayer myLayer) :
            base(m, type, myLayer)
        {
            mMember = m;
            // Kept for the derived size of the visual; it is not updated if Width or Height change
            // later.
            maxMemberDimension = Math.Max(m.Width, m.Height);
            Construct();
        }
        protected override void InitializeClass()
        {
            if (MemberLine == null)
            {
                UpdateStaticObjects();
            }
        }

        void Construct()
        {
            // Line view flags combine a pixel-width prism, placement along the member line, an
            // enlarged pick area when selected, and the model offset.
            lineViewTransform = new VisualTransform(
                    VisualTransform.ETTransformType.PIXEL_XY_TRANSFORM |
                    VisualTransform.ETTransformType.LINE_TRANSFORM |
                    VisualTransform.ETTransformType.SMALL_SELECTION_XY_EXPANDER |
                    VisualTransform.ETTransformType.OFFSET_TRANSFORM);

            // Picture view only needs the member's shape placed along its line plus the offset;
            // the section itself is real geometry.
            pictureViewTransform = new VisualTransform(
                VisualTransform.ETTransformType.SHAPE_LINE_TRANSFORM |
                VisualTransform.ETTransformType.OFFSET_TRANSFORM);
        }
        /// <summary>
        /// Picks a colour for the current drawing quality and rewrites the shared memberPreferences
        /// whenever it differs. Switching one beam between picture view (concrete colour) and other
        /// views (beam colour) therefore changes the brushes seen by every beam.
        /// </summary>
        protected override PreferenceData Preferences
        {
            get
            {
                if (MemberLine == null)
                {
                    UpdateStaticObjects();
                }

                if (mMember != null)
                {
                    Color memberColor;

                    if (DrawingQuality == GraphicObjectLayer.DrawingQualityType.PICTURE_VIEW_QUALITY)
                    {
                        memberColor = ConcreteMaterial.Color.ToMediaColor();
                    }
                    else
                    {
                        memberColor = BeamVisual.memberColor;
                    }
                    // The local memberColor shadows the static field here; the comparison uses the
                    // colour chosen just above.
                    if (memberPreferences.NormalBrush.Color != memberColor)
                    {
                        BeamVisual.memberPreferences.NormalBrush = new System.Windows.Media.SolidColorBrush(memberColor);
                        BeamVisual.memberPreferences.NormalBrush.Opacity = .7;
                        // The material brush is recreated only when missing or out of step with
                        // the concrete colour, so an unchanged concrete colour keeps the same
                        // brush object.
                        if (memberPreferences.MaterialBrush == null ||
                            memberPreferences.MaterialBrush.Color != ConcreteMaterial.Color.ToMediaColor())
                        {
                            memberPreferences.MaterialBrush = new System.Windows.Media.SolidColorBrush(ConcreteMaterial.Color.ToMediaColor());
                        }
                        memberPreferences.MaterialBrush.Opacity = .7;
                        memberPreferences.LineBrush = memberPreferences.NormalBrush;
                    }
                }
                return memberPreferences;
            }
        }
        /// <summary>
        /// Builds the picture-view geometry from the member's section outline with ends, and reuses
        /// pictureViewObject if it already exists. The hole points are appended to the outline
        /// points so the wireframe traces the holes too. The ends always come from EndPositions in
        /// picture-view mode, so the Z offset for dropped or raised beams applies even if the
        /// current quality is different.
        /// </summary>
        private void SetupCrossSection()
        {
            if (pictureViewObject == null)
            {
                pictureViewObject = new GeometryModel3D();
            }
            MemberShapeController.ShapeOutlineData outlineData = MemberShapeController.GetOutlineInformation(mMember);

            pictureViewObject.Geometry = outlineData.MeshGeometryWithEnds;
            pictureViewObject.Material = Material;
            pictureViewObject.Transform = pictureViewTransform.Transform;
            pictureViewVisuals.Children.Clear();
            pictureViewVisuals.Children.Add(pictureViewObject);

            outlineData.OutlinePoints.AddRange(outlineData.HolePoints);
            IVector3D localY = SectionToMemberLocalY(mMember);
            Point3D ep0, ep1;
            EndPositions(out ep0, out ep1, true);
            AddWireFrame(outlineData.OutlinePoints, ep0, ep1, localY, false, 4, true);
            ClearPixelTransformations();
        }
        /// <summary>
        /// True only while RefreshGeometry runs. It stops a Shape transformation triggered during
        /// the refresh from rebuilding the cross section a second time.
        /// </summary>
        bool refreshing = false;

        protected override void RefreshGeometry()
        {
            refreshing = true;
            // In both line qualities a new model wraps the shared MemberLine, and SetMaterial runs
            // first so Material is current when it is assigned.
            if (DrawingQuality == GraphicObjectLayer.DrawingQualityType.LINE_VIEW_QUALITY ||
                DrawingQuality == GraphicObjectLayer.DrawingQualityType.TRANSPARENT_LINE_VIEW_QUALITY)
            {
                GeometryModel3D lineViewObject = new GeometryModel3D();
                SetMaterial();
                lineViewVisuals.Children.Clear();
                lineViewObject.Material = Material;
                lineViewObject.Geometry = MemberLine;
                lineViewObject.Transform = lineViewTransform.Transform;
                lineViewVisuals.Children.Add(lineViewObject);
            }

            base.RefreshGeometry();
            UpdateSnapPoints();
            refreshing = false;
        }

        /// <summary>
        /// Returns the two centre-line ends. In picture view, or when forced, the ends move along
        /// Z: a dropped beam at Z = 3.0 ends up at 3.5, and a raised one at 2.5. Any other offset
        /// type leaves them unchanged.
        /// </summary>
        void EndPositions(out Point3D loc0, out Point3D loc1, bool forcePictureView)
        {
            loc0 = MemberCenterLineLocation(mMember, 0, forcePictureView);
            loc1 = MemberCenterLineLocation(mMember, 1, forcePictureView);
            if (forcePictureView || DrawingQuality == GraphicObjectLayer.DrawingQualityType.PICTURE_VIEW_QUALITY)
            {
                if (mMember.BeamOffsetType == BeamOffset.DropppedBelowConcreteModel)
                {
                    loc0.Z += 0.5;
                    loc1.Z += 0.5;
                }
                else if (mMember.BeamOffsetType == BeamOffset.RaisedAboveConcreteModel)
                {
                    loc0.Z -= 0.5;
                    loc1.Z -= 0.5;
                }
            }
        }

        /// <summary>
        /// Everything first runs the base, then recurses once for Shape and once for Position, and
        /// returns. Each recursive call freezes Transform and calls the base again with its own
        /// type.
        /// </summary>
        protected override void SetTransformation(ETGraphicChangeType type =
            ETGraphicChangeType.Everything)
        {
            Transform.Freeze();
            base.SetTransformation(type);
            if (type == ETGraphicChangeType.Everything)
            {
                SetTransformation(ETGraphicChangeType.Shape);
                SetTransformation(ETGraphicChangeType.Position);
                return;
            }

            switch (type)
            {
                case ETGraphicChangeType.Position:
                    Point3D ep0, ep1;
                    EndPositions(out ep0, out ep1, false);
                    // Both transforms are given the same ends and local Y axis, so line and
                    // picture geometry line up. Beam shrink follows the model filter.
                    lineViewTransform.UpdateLineLocation(ep0, ep1, SectionToMemberLocalY(mMember), false, 
                        ModelFilter.Filter.ShowBeamShrink,1.0);
                    pictureViewTransform.UpdateLineLocation(ep0, ep1, SectionToMemberLocalY(mMember), false, 
                        ModelFilter.Filter.ShowBeamShrink, 1.0);
                    break;
                case ETGraphicChangeType.Shape:
                    if (DrawingQuality == GraphicObjectLayer.DrawingQualityType.PICTURE_VIEW_QUALITY && !refreshing)
                    {
                        SetupCrossSection();
                    }
                    break;
            }
        }

        public override void Update()
        {
            // The section is rebuilt before the base update whatever the drawing quality.
            SetupCrossSection();
            base.Update();
        }

        public override List<UI.Graphics.GraphicText> Text
        {
            get
            {
                string buf1, buf2;
                GetMemberPropertyBuffers(out buf1, out buf2);
                return MemberText(mMember, buf1, buf2);
            }
        }
        /// <summary>
        /// Appends the parts of the label in a fixed order, each only if its ModelFilter flag is
        /// on: name, section size, material, length, weight. addToBuffers splits them between buf1
        /// and buf2 with a limit of 256, using whichText to track the current buffer.
        /// </summary>
        void GetMemberPropertyBuffers(out string buf1, out string buf2)
        {
            int whichText = 1;
            buf1 = "";
            buf2 = "";
            ModelFilter mf = ModelFilter.Filter;
            ResultFilter rf = ResultFilter.Filter;


            if (mf.ShowBeamName)
            {
                string buf = mMember.Name;
                addToBuffers(ref buf1, ref buf2, 256, ref whichText, buf);
            }
            if (mf.ShowBeamShape)
            {
                string b = Unit.show(IXRARIX.Core.Units.ETUnit.LENGTH_SMALL_UNIT,
                    mMember.Width, IXRARIX.Core.Units.ETUnitFormat.NICE_UNIT,
                    -1, IXRARIX.Core.Units.ETShowUnit.SHOW_UNIT);
                // The depth shown is the member's adjusted depth for the model thickness at this
                // member, not its raw Height.
                string h = Unit.show(IXRARIX.Core.Units.ETUnit.LENGTH_SMALL_UNIT,
                   mMember.AdjustedDepth(IXRARIX.ConcreteBending.Management.CB.Controller.Project.Model.Thickness(mMember)), IXRARIX.Core.Units.ETUnitFormat.NICE_UNIT,
                   -1, IXRARIX.Core.Units.ETShowUnit.SHOW_UNIT);
                string type = b + " x " + h;
                addToBuffers(ref buf1, ref buf2, 256, ref whichText, type);

            }
            if (mf.ShowBeamMaterial)
            {
                addToBuffers(ref buf1, ref buf2, 256, ref whichText, ConcreteMaterial.ShortName);
            }
            if (mf.ShowBeamLength)
            {
                string b = Unit.show(IXRARIX.Core.Units.ETUnit.LENGTH_LARGE_UNIT,
                    mMember.Length, IXRARIX.Core.Units.ETUnitFormat.NICE_UNIT,
                    -1, IXRARIX.Core.Units.ETShowUnit.SHOW_UNIT);
                addToBuffers(ref buf1, ref buf2, 256, ref whichText, b);
            }
            if (mf.ShowBeamWeight)
            {
                string b = Unit.show(IXRARIX.Core.Units.ETUnit.FORCE_UNIT,
                    mMember.Weight(Gamma), IXRARIX.Core.Units.ETUnitFormat.NICE_UNIT,
                    -1, IXRARIX.Core.Units.ETShowUnit.SHOW_UNIT);
                addToBuffers(ref buf1, ref buf2, 256, ref whichText, b);
            }
        }

        /// <summary>
        /// Repositions both transforms before the base updates the selection state, so selection
        /// feedback uses the current end points.
        /// </summary>
        public override void UpdateSelection()
        {
            SetTransformation(ETGraphicChangeType.Position);
            base.UpdateSelection();
        }

        public static IVector3D SectionToMemberLocalY(Member member)
        {
            return CalculateSectionToMemberLocalY(member, member.Node1, member.Node2);

        }
        /// <summary>
        /// Turns the member by Beta minus pi and builds its 3x3 transformation matrix from the two
        /// node points. Row 1 of that matrix is the local Y axis that is returned. For example,
        /// Beta = pi gives a roll angle of 0.
        /// </summary>
        public static IVector3D CalculateSectionToMemberLocalY(Data.Structure.Member member,
            IPoint3D p1, IPoint3D p2)
        {
            double b = member.Beta - Math.PI;
            double[,] r = new double[3, 3];
            IXRARIX.FEA.Model.Member.MemberTransformationMatrix(p1, p2, b, r);
            return new IXRARIX.Core.Geometry.Vector3D(r[1, 0], r[1, 1], r[1, 2]);
        }
        /// <summary>
        /// Return text for fly over
        /// </summary>
        public override string FlyOverText
        {
            get
            {
                //base call should not be made
                string s = "Beam: " + dataObject.Name + "\n";
                string b = Unit.show(
                   IXRARIX.Core.Units.ETUnit.LENGTH_SMALL_UNIT,
                   mMember.Width,
                  IXRARIX.Core.Units.ETUnitFormat.NICE_UNIT,
                   -1, IXRARIX.Core.Units.ETShowUnit.SHOW_UNIT);
                string h = Unit.show(
                   IXRARIX.Core.Units.ETUnit.LENGTH_SMALL_UNIT,
                   mMember.AdjustedDepth(IXRARIX.ConcreteBending.Management.CB.Controller.Project.Model.Thickness(mMember)),
                  IXRARIX.Core.Units.ETUnitFormat.NICE_UNIT,
                   -1, IXRARIX.Core.Units.ETShowUnit.SHOW_UNIT);
                string buf1 = b + " x " + h;

                // Unlike the label, the hover text lists type, material, weight and length every
                // time, whatever the filter flags.
                return s + " Type: " + buf1 + "\n Material: " + ConcreteMaterial.ShortName + "\n Weight: " +
                  Unit.show(
                      IXRARIX.Core.Units.ETUnit.FORCE_UNIT,
                      mMember.Weight(Gamma),
                     IXRARIX.Core.Units.ETUnitFormat.NICE_UNIT,
                      -1, IXRARIX.Core.Units.ETShowUnit.SHOW_UNIT) + "\n Length: " +
                    Unit.show(
                      IXRARIX.Core.Units.ETUnit.LENGTH_LARGE_UNIT,
                      mMember.Length,
                     IXRARIX.Core.Units.ETUnitFormat.NICE_UNIT,
                      -1, IXRARIX.Core.Units.ETShowUnit.SHOW_UNIT);
            }
        }

        /// <summary>
        /// Every beam uses the single concrete of the open project's model, so the colour, short
        /// name and unit weight (Gamma) are the same for all of them.
        /// </summary>
        IXRARIX.Data.Materials.Concrete ConcreteMaterial { get { return CB.Controller.Project.Model.Concrete; } }
        double Gamma  { get { return ConcreteMaterial.Gamma;} }
    }
}
