/*
 * Draws one designed concrete beam in the 3D view, with a thin centerline in line-view modes and a
 * full cross-section solid in picture view. A shared line mesh and shared preferences are static
 * and rebuilt together whenever global graphic preferences change. Position changes move both
 * transforms between the member's end points, and shape changes rebuild the solid. The label text,
 * the hover text and the texture values all rest on one unity figure, chosen by the design
 * filter's unity type.
 */
using System.Collections.Generic;
using System.Linq;

using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Media3D;

using IXRARIX.Core.Utility;

using IXRARIX.Core.Geometry;

using IXRARIX.Core.Units;
using IXRARIX.Design.Members.Results;
using IXRARIX.Design.Results;
using IXRARIX.UI.Graphics;
using IXRARIX.UI.Utilities;
using IXRARIX.ConcreteBending.Data;
using IXRARIX.ConcreteBending.Data.Design.Beams;
using IXRARIX.ConcreteBending.Data.Structure;
using IXRARIX.ConcreteBending.Filters;
using IXRARIX.ConcreteBending.Management;

using Point3D = System.Windows.Media.Media3D.Point3D;
using Vector3D = System.Windows.Media.Media3D.Vector3D;

namespace IXRARIX.ConcreteBending.Graphics
{
    public class MemberDesignVisual : CBBaseVisual3D
    {
        /// <summary>
        /// Thickness and colour of the centerline. Both are copied from the program settings by
        /// UpdateStaticObjects and shared by every instance.
        /// </summary>
        public static int memberSize;
        public static Color memberColor;
        /// <summary>
        /// Unit-length centerline mesh along local Z from 0 to 1, shared by all instances and
        /// stretched per member by the line-view transform. It is null until UpdateStaticObjects
        /// first runs.
        /// </summary>
        protected static MeshGeometry3D MemberLine = null;

        protected Vector3D extrudeVector;

        protected DesignMember mDesignMember;
        /// <summary>
        /// Preferences shared by every instance. This first value is built from the fields'
        /// defaults and is replaced once UpdateStaticObjects runs.
        /// </summary>
        public static BaseVisual3D.PreferenceData memberPreferences = new BaseVisual3D.PreferenceData(
            memberSize,
            Brushes.DimGray,
            new SolidColorBrush(memberColor),
            0.8);

        static MemberDesignVisual()
        {
            // The handler is static, so one subscription serves all instances and lasts for the
            // life of the program.
            BaseGraphics.PreferencesChangedEvent += OnPreferencesChange;
        }

        private static void OnPreferencesChange(object sender, System.EventArgs args)
        {
            UpdateStaticObjects();
        }

        /// <summary>
        /// Rebuilds every shared static in one pass so that the size, the colour, the preferences
        /// and the mesh stay consistent with one another.
        /// </summary>
        public static void UpdateStaticObjects()
        {
            memberSize = GraphicSizes.MemberThickness;
            memberColor = IXRARIX.UI.Utilities.ColorUtility.ToMediaColor(ProgramColors.BeamColor.ColorValue);
            memberPreferences = new BaseVisual3D.PreferenceData(
                memberSize,
                Brushes.DimGray,
                new SolidColorBrush(memberColor),
                0.8);
            

            MemberLine = IXRARIX.UI.Graphics.BaseVisual3D.Line(
                new Point3D(0, 0, 0), new Point3D(0, 0, 1), memberSize, 4, true, false);
            // The mesh is built for sharing, so its collections are frozen. The texture coordinate
            // collection is assigned afterwards and is only frozen by the Freeze of the whole mesh
            // below.
            MemberLine.Positions.Freeze();
            MemberLine.TriangleIndices.Freeze();
            // Texture coordinates are generated only when they are missing or do not match the
            // vertex count one to one.
            if (MemberLine.TextureCoordinates == null ||
                MemberLine.TextureCoordinates.Count != MemberLine.Positions.Count)
            {
                MemberLine.TextureCoordinates = new PointCollection();
                // Half the vertex count sets the step, so V climbs from 0 to 1 over half the
                // vertices and then wraps. For six positions the count is 3 and the step 0.5,
                // which gives V values 0, 0.5, 1, 0, 0.5, 1, while U takes each vertex's Z of 0 or
                // 1.
                double count = MemberLine.Positions.Count / 2.0;
                double y = 0.0;
                foreach (Point3D p in MemberLine.Positions)
                {
                    //get the texture coordinate from the Z location
                    Point pp = new Point(p.Z, y);
                    //increment the Y location
                    y += 1.0 / (count - 1);
                    //keep the Y location from being larger than 1
                    if (y > 1)
                    {
                        y = 0;
                    }
                    MemberLine.TextureCoordinates.Add(pp);
                }
            }

            MemberLine.Freeze();

        }

        /// <summary>
        /// Stores the member before Construct, because the cross-section setup reads it.
        /// </summary>
        public MemberDesignVisual(DesignMember m, BaseVisual3D.VisualObjectType type, GraphicObjectLayer myLayer) : base(m, type, myLayer)
        {
            mDesignMember = m;
            Construct();
        }
        private void Construct()
        {
            // Line view maps the unit mesh between the member's end points at a pixel-sized
            // thickness, with an enlarged area for selection. Picture view maps the shape mesh
            // along the member.
            lineViewTransform = new VisualTransform(VisualTransform.ETTransformType.PIXEL_XY_TRANSFORM |
                                                    VisualTransform.ETTransformType.LINE_TRANSFORM |
                                                    VisualTransform.ETTransformType.OFFSET_TRANSFORM |
                                                    VisualTransform.ETTransformType.BIG_SELECTION_XY_EXPANDER);

            pictureViewTransform = new VisualTransform(VisualTransform.ETTransformType.SHAPE_LINE_TRANSFORM |
                                                       VisualTransform.ETTransformType.OFFSET_TRANSFORM);

            // This must run after pictureViewTransform is assigned, because the solid takes its
            // Transform.
            SetupCrossSection();
        }

        protected override void InitializeClass()
        {
            // The first instance to initialise builds the shared statics if no preferences event
            // has done so yet.
            if (MemberLine == null)
            {
                UpdateStaticObjects();
            }
        }

        /// <summary>
        /// On every read, the shared normal brush is matched to the project's concrete colour. A
        /// new brush is made only when the colour differs, and the change affects every instance,
        /// because the preferences are static.
        /// </summary>
        protected override BaseVisual3D.PreferenceData Preferences
        {
            get
            {
                if (mDesignMember != null)
                {
                    var c = CB.Controller.Project.Model.Concrete.Color.ToMediaColor();
                    if (memberPreferences.NormalBrush.Color != c)
                    {
                        memberPreferences.NormalBrush = new SolidColorBrush(c);
                    }
                }
                return memberPreferences;
            }
        }
        

        private void SetupCrossSection()
        {
            Vector3D vectSemidef = new Vector3D();
            vectSemidef.X = mDesignMember.Member.X;
            vectSemidef.Y = mDesignMember.Member.Y;
            vectSemidef.Z = mDesignMember.Member.Z;
            // Member X, Y and Z form the member's direction, and a zero-length vector means the
            // member has no extent to draw.
            Debugging.AssertCondition((vectSemidef.Length > 0), "zero length graphic member?");

            if (pictureViewObject == null)
            {
                // The model object is reused across calls. Only its geometry, material and
                // transform are replaced.
                pictureViewObject = new GeometryModel3D();
            }

            // The mesh includes end caps, so the solid is closed at both ends.
            MeshGeometry3D shape = MemberShapeController.GetOutlineInformation(mDesignMember.Member).MeshGeometryWithEnds;

            pictureViewObject.Geometry = shape;
            pictureViewObject.Material = Material;
            pictureViewObject.Transform = pictureViewTransform.Transform;
            // Clearing first keeps the solid as the only child of the picture-view group.
            pictureViewVisuals.Children.Clear();
            pictureViewVisuals.Children.Add(pictureViewObject);
        }

        private bool refreshing = false;
        protected override void RefreshGeometry()
        {
            // While this flag is set, Shape changes skip rebuilding the cross section, so a
            // rebuild cannot start while the geometry is being refreshed.
            refreshing = true;
            if (DrawingQuality == GraphicObjectLayer.DrawingQualityType.LINE_VIEW_QUALITY ||
                 DrawingQuality == GraphicObjectLayer.DrawingQualityType.TRANSPARENT_LINE_VIEW_QUALITY)
            {
                // In both line-view qualities, the centerline is rebuilt from the shared mesh and
                // placed by the line-view transform. Other qualities keep their existing line-view
                // children.
                lineViewVisuals.Children.Clear();
                GeometryModel3D centerLineRep = new GeometryModel3D();
                // The material is refreshed before it is copied onto the new model.
                SetMaterial(false);
                centerLineRep.Material = Material;
                centerLineRep.Geometry = MemberLine;
                centerLineRep.Transform = lineViewTransform.Transform;
                lineViewVisuals.Children.Add(centerLineRep);
            }
            base.RefreshGeometry();
            refreshing = false;
        }

        protected override void SetTransformation(BaseVisual3D.ETGraphicChangeType type = BaseVisual3D.ETGraphicChangeType.Everything)
        {
            // Freeze is called on every call, including the nested Shape and Position calls made
            // below.
            Transform.Freeze();
            base.SetTransformation(type);
            // Everything is handled by running Shape and then Position through this same method,
            // so each of those also reaches the base class.
            if (type == BaseVisual3D.ETGraphicChangeType.Everything)
            {
                SetTransformation(BaseVisual3D.ETGraphicChangeType.Shape);
                SetTransformation(BaseVisual3D.ETGraphicChangeType.Position);
            }
            else
            {
                switch (type)
                {
                    case BaseVisual3D.ETGraphicChangeType.Position:
                        {
                            Member m = mDesignMember.Member;

                            // Both transforms get the same end points, the same section
                            // orientation and the same shrink setting, so the centerline and the
                            // solid stay aligned.
                            lineViewTransform.UpdateLineLocation(MemberCenterLineLocation(m, 0), MemberCenterLineLocation(m, 1),
                                                                 BeamVisual.SectionToMemberLocalY(m), false, ModelFilter.Filter.ShowBeamShrink, 1.0);
                            pictureViewTransform.UpdateLineLocation(MemberCenterLineLocation(m, 0), MemberCenterLineLocation(m, 1),
                                                                    BeamVisual.SectionToMemberLocalY(m), false, ModelFilter.Filter.ShowBeamShrink, 1.0);
                            break;
                        }
                    case BaseVisual3D.ETGraphicChangeType.Shape:
                        // The solid is rebuilt only when it is visible in picture view, and not
                        // during RefreshGeometry.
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
            base.Update();
        }
        /// <summary>
        /// The same unity value is given for both ends of the member.
        /// </summary>
        public double[] MemberTextureValues()
        {
            double unity = GetUnity();
            return new double[] { unity, unity };
        }

        public override List<GraphicText> Text
        {
            get
            {
                string buf1, buf2;
                GetMemberPropertyBuffers(out buf1, out buf2);

                // The two buffers built below become the member's label text.
                return MemberText(mDesignMember.Member, buf1, buf2);
            }
        }

        void GetMemberPropertyBuffers(out string buf1, out string buf2)
        {
            buf1 = "";
            buf2 = "";
            // This counter goes to addToBuffers together with the 256 limit on every call.
            int lines = 1;

            DesignFilter filter = DesignFilter.Filter;

            // member name
            if (filter.ShowMemberName)
            {
                string name = mDesignMember.Member.Name;
                addToBuffers(ref buf1, ref buf2, 256, ref lines, name);
            }

            // member material
            if (filter.ShowBeamMaterial)
            {
                addToBuffers(ref buf1, ref buf2, 256, ref lines, CB.Controller.Project.Model.Concrete.ShortName);
            }

            // Shows width by adjusted depth in small length units. The depth is adjusted using the
            // model's thickness for this member.
            if (filter.ShowModeledShape)
            {
                var w = Unit.show(ETUnit.LENGTH_SMALL_UNIT, mDesignMember.Member.Width, ETUnitFormat.NICE_UNIT, -1, ETShowUnit.SHOW_UNIT);
                var d = Unit.show(ETUnit.LENGTH_SMALL_UNIT, mDesignMember.Member.AdjustedDepth(CB.Controller.Project.Model.Thickness(mDesignMember.Member)), ETUnitFormat.NICE_UNIT, -1, ETShowUnit.SHOW_UNIT);

                string s = w + " x " + d;
                addToBuffers(ref buf1, ref buf2, 256, ref lines, s);
            }


            // Nothing is added when the member has no check yet. A member with errors shows only
            // "(Errors)", even if it also has warnings.
            if (filter.ShowBeamUnityValue)
            {
                MemberCheck check = mDesignMember.Check;
                if (check != null)
                {
                    string s = GetUnityDisplay();
                    addToBuffers(ref buf1, ref buf2, 256, ref lines, s);
                    if (check.Errors.Any())
                    {
                        addToBuffers(ref buf1, ref buf2, 256, ref lines, "(Errors)");
                    }
                    else if (check.Warnings.Any())
                    {
                        addToBuffers(ref buf1, ref buf2, 256, ref lines, "(Warnings)");
                    }
                }
            }
        }

        public override void UpdateSelection()
        {
            base.UpdateSelection();
        }

        public override string FlyOverText
        {
            get
            {
                // The hover text always starts with the beam's name. After it comes either the
                // unity line with the check's errors and then its warnings, one per line, or a
                // not-yet-calculated note.
                string s = "Beam: " + dataObject.Name + "\n";
                if (mDesignMember.Check != null)
                {
                    s += string.Join(System.Environment.NewLine, MoreLinq.cons(GetUnityDisplay(), mDesignMember.Check.Errors).Concat(mDesignMember.Check.Warnings));
                }
                else
                {
                    s += "Unity Value: Not yet calculated.";
                }
                return s;
            }
        }

        /// <summary>
        /// With no unity type set in the filter, the member's worst unity over all checks is
        /// returned. With a type set, only the worst check of that type counts. Either path returns
        /// 0 when there is no check or no matching result.
        /// </summary>
        public double GetUnity()
        {
            var ct = DesignFilter.Filter.GBUnityType;
            if (ct == null)
                return mDesignMember.Check?.WorstUnity ?? 0;

            CheckUnity val = mDesignMember.Check?.WorstCheckByType((CheckType)ct)?.Unity;
            if (val == null)
            {
                return 0;
            }
            return (double)val;
        }
        private string GetUnityDisplay()
        {
            // The unity is formatted without units to two decimal places and prefixed by the
            // filter's display label.
            return $"{DesignFilter.Filter.BeamUnityDisplay} Unity: {Unit.show(ETUnit.UNITLESS_UNIT, GetUnity(), ETUnitFormat.NICE_UNIT, 2, ETShowUnit.NO_UNIT)}";
        }

    }
}
