/*
 * Draws a point support's analysis result as a 3D visual, with label and hover text listing its
 * nonzero reactions. Line views show a vertical line and picture views an extruded cross-section,
 * both placed at the support's plan position and lifted by its amplified vertical displacement.
 * Static state shared by all instances (colour, preferences, unit line mesh) is rebuilt by
 * UpdateStaticObjects on every preference change, and on each instance's first call to
 * InitializeClass or Preferences. RefreshGeometry builds the section, rebuilds the line model in
 * line views, then calls SetTransformation(Everything), which recurses into the Shape and Position
 * steps. Text and FlyOverText read reactions through GetResultRange.
 */
using System.Collections.Generic;
using System.Linq;

using IXRARIX.ConcreteBending.Data;
using IXRARIX.ConcreteBending.Data.Results;
using IXRARIX.ConcreteBending.Data.Structure;
using IXRARIX.ConcreteBending.Graphics;
using IXRARIX.ConcreteBending.Management;


using IXRARIX.Core.Engineering;
using IXRARIX.Core.Geometry;
using IXRARIX.Core.Interfaces;
using IXRARIX.Core.Units;
using IXRARIX.Core.Utility;

using IXRARIX.UI.Graphics;
using IXRARIX.UI.Utilities;

using System;
using System.Windows.Media;
using System.Windows.Media.Media3D;
using System.Windows.Shapes;
using Point = System.Windows.Point;
using Point3D = System.Windows.Media.Media3D.Point3D;
using Vector3D = IXRARIX.Core.Geometry.Vector3D;

namespace IXRARIX.ConcreteBending.Graphics
{
    public class PointSupportResultVisual : CBBaseVisual3D
    {
        #region fields

        /// <summary>
        /// Unit-length line mesh from the origin to (0,0,1), shared by every instance; each line
        /// view draws a clone, and lineViewTransform stretches and places it.
        /// </summary>
        protected static MeshGeometry3D PointSupportLine;
        private static double pointSupportSize;

        public static Color reactionColor;
        private static PreferenceData reactionPreferences;

        /// <summary>
        /// mResult is replaced by UpdateResult, but mPointSupport is only taken once in the
        /// constructor, so geometry keeps the original support's position and section.
        /// </summary>
        private PointSupportResult mResult;
        private PointSupport mPointSupport;
        /// <summary>
        /// SetTexture is reapplied at the end of RefreshGeometry only when this and mGradientBrush
        /// are both non-null.
        /// </summary>
        private double[] mTextures;

        private double mExtremeValue;
        private ETUnit mExtremeUnit;

        /// <summary>
        /// Per instance, so every new visual runs UpdateStaticObjects once more on its first
        /// InitializeClass or Preferences access.
        /// </summary>
        private bool firstTime = true;
        /// <summary>
        /// True only while RefreshGeometry runs; it stops SetTransformation(Shape) from rebuilding
        /// the cross-section that the refresh has just built.
        /// </summary>
        private bool refreshing;
        #endregion


        #region -------------------------------------------------- Constructors --------------------------------------------------
        /// <summary>
        /// The static constructor subscribes once per type, so static objects follow every later
        /// preference change.
        /// </summary>
        static PointSupportResultVisual()
        {
            BaseGraphics.PreferencesChangedEvent += OnPreferencesChange;
        }

        /// <summary>
        /// Rebuilds colour, preferences and line mesh from current settings; the mesh positions and
        /// indices are frozen so the shared mesh can no longer be modified.
        /// </summary>
        public static void UpdateStaticObjects()
        {
            reactionColor = ColorUtility.ToMediaColor(ProgramColors.PointSupportColorPreference.ColorValue);
            reactionPreferences = new PreferenceData(2.5, new SolidColorBrush(reactionColor), new SolidColorBrush(reactionColor));

            pointSupportSize = GraphicSizes.MemberThickness;
            PointSupportLine = Line(new Point3D(0, 0, 0), new Point3D(0, 0, 1), pointSupportSize, 4);
            PointSupportLine.Positions.Freeze();
            PointSupportLine.TriangleIndices.Freeze();
        }

        private static void OnPreferencesChange(object sender, EventArgs args)
        {
            UpdateStaticObjects();
        }

        /// <summary>
        /// Both transforms are positioned later by UpdateLineLocation in
        /// SetTransformation(Position); the picture transform is also applied to the extruded
        /// section.
        /// </summary>
        public PointSupportResultVisual(PointSupportResult nr, GraphicObjectLayer layer)
            : base(nr, VisualObjectType.RESULT_OBJECT, layer)
        {
            mResult = nr;
            mPointSupport = nr.ModelObject;
            lineViewTransform = new VisualTransform(
                VisualTransform.ETTransformType.PIXEL_XY_TRANSFORM |
                VisualTransform.ETTransformType.LINE_TRANSFORM |
                VisualTransform.ETTransformType.OFFSET_TRANSFORM |
                VisualTransform.ETTransformType.MEDIUM_SELECTION_XY_EXPANDER);

            pictureViewTransform = new VisualTransform(
                VisualTransform.ETTransformType.SHAPE_LINE_TRANSFORM |
                VisualTransform.ETTransformType.OFFSET_TRANSFORM);
        }
        #endregion


        #region -------------------------------------------------- Virtual Functions --------------------------------------------------

        public string PointSupportName
        {
            get { return mResult.PointSupportName; }
        }

        /// <summary>
        /// The as cast yields null when r is not a PointSupportResult, and later reads of mResult,
        /// such as in FlyOverText, would then throw.
        /// </summary>
        public override void UpdateResult(Result r)
        {
            mResult = r as PointSupportResult;
            dataObject = r;
        }


        protected override PreferenceData Preferences{ get
            {
                if (firstTime) UpdateStaticObjects();
                firstTime = false;
                return reactionPreferences;
            }}

        /// <summary>
        /// Returns {min, max} of the reaction for one DOF, with its unit written to unit. Only DZ,
        /// RX and RY are handled, and each holds one value, so min equals max, e.g. ForceZ = -12.5
        /// gives {-12.5, -12.5}.
        /// </summary>
        private double[] GetResultRange(GlobalDOF rt, out ETUnit unit)
        {
            PointSupportResult r = mResult;
            IReadOnlyList<double> rs = null;
            unit = ETUnit.UNITLESS_UNIT;
            switch (rt)
            {
                case GlobalDOF.DZ:
                    rs = new List<double> { r.ForceZ };
                    unit = ETUnit.FORCE_UNIT;
                    break;
                case GlobalDOF.RX:
                    rs = new List<double> { r.MomentX };
                    unit = ETUnit.MOMENT_UNIT;
                    break;
                case GlobalDOF.RY:
                    rs = new List<double> { r.MomentY };
                    unit = ETUnit.MOMENT_UNIT;
                    break;
            }

            // Seeded with the extremes so the first value replaces both entries.
            double[] result = { double.MaxValue, double.MinValue };
            foreach (double d in rs)
            {
                result[0] = Math.Min(result[0], d);
                result[1] = Math.Max(result[1], d);
            }
            return result;
        }

        protected override void InitializeClass()
        {
            if (firstTime) UpdateStaticObjects();
            firstTime = false;
        }
        /// <summary>
        /// Sets modelOffset to the support's plan X and Y, and to Z equal to the DZ displacement
        /// times the amplification factor, e.g. -0.02 × 500 gives Z = -10. The x and y terms are
        /// zero, so plan position never shifts. It then extrudes the support's local section as one
        /// outline with no holes into the reused pictureViewObject.
        /// </summary>
        private void SetupCrossSection()
        {
            modelOffset.X = mPointSupport.X;
            modelOffset.Y = mPointSupport.Y;
            modelOffset.Z = 0;

            double scale = DisplacementAmplificationFactor;
            double x = 0;
            double y = 0;
            double h = mResult.Displacement(GlobalDOF.DZ);
            modelOffset.X += x * scale;
            modelOffset.Y += y * scale;
            modelOffset.Z += h * scale;

            if (pictureViewObject == null)
            {
                pictureViewObject = new GeometryModel3D();
            }

            List<List<Point>> localOutline = new List<List<Point>>();
            List<Point> tempLocalOutline = new List<Point>();
            foreach (var v in mPointSupport.LocalSection)
            {
                tempLocalOutline.Add(new Point(v.X, v.Y));
            }
            localOutline.Add(tempLocalOutline);

            MeshGeometry3D t_Mesh3D = CreateExtrudedMeshGeometry(localOutline, new List<List<Point>>(), true, 24, false);

            pictureViewObject.Geometry = t_Mesh3D;
            pictureViewObject.Material = Material;
            pictureViewObject.Transform = pictureViewTransform.Transform;

            // set up group for the detailed drawing quality
            pictureViewVisuals.Children.Clear();
            // Cleared first so repeated refreshes leave exactly one model in the group.
            pictureViewVisuals.Children.Add(pictureViewObject);

            ClearPixelTransformations();
        }
        protected override void RefreshGeometry()
        {
            // Set before SetupCrossSection and cleared at the end, so the nested
            // SetTransformation(Shape) call skips a second rebuild.
            refreshing = true;

            SetupCrossSection();

            // refresh the line object
            if (DrawingQuality == GraphicObjectLayer.DrawingQualityType.LINE_VIEW_QUALITY || DrawingQuality == GraphicObjectLayer.DrawingQualityType.TRANSPARENT_LINE_VIEW_QUALITY)
            {
                // A new model each refresh, with a clone of the shared frozen mesh;
                // SetMaterial(false) runs first so Material is current when assigned.
                GeometryModel3D lineViewObject = new GeometryModel3D();
                SetMaterial(false);
                lineViewVisuals.Children.Clear();
                lineViewObject.Material = Material;
                lineViewObject.Geometry = PointSupportLine.Clone();
                lineViewObject.Transform = lineViewTransform.Transform;

                lineViewVisuals.Children.Add(lineViewObject);
            }

            base.RefreshGeometry();

            SetTransformation(ETGraphicChangeType.Everything); // displaces to where model is supposed to be
            if (mTextures != null && mGradientBrush != null)
            {
                // Applied after the transformation so the texture lands on the freshly built
                // geometry.
                SetTexture(mTextures);
            }
            refreshing = false;
        }


        /// <summary>
        /// In line views the support is drawn 12 long; in solid views it is 24 plus the thickest
        /// area mesh, so it shows through the slab. With no areas the thickness counts as zero.
        /// </summary>
        double PointSupportLength
        {
            get
            {
                if (DrawingQuality == GraphicObjectLayer.DrawingQualityType.LINE_VIEW_QUALITY || DrawingQuality == GraphicObjectLayer.DrawingQualityType.TRANSPARENT_LINE_VIEW_QUALITY)
                    return 12;
                else
                {
                    var t = ConcreteBending.Management.CB.Controller.Project.Areas.MaxOrZero(a => a.Mesh.Thickness);
                    return 24 + t;
                }

            }
        }


        /// <summary>
        /// Everything runs the base step and then recurses into Shape and Position, and each nested
        /// call also freezes Transform and runs the base step for its own type.
        /// </summary>
        protected override void SetTransformation(ETGraphicChangeType type = ETGraphicChangeType.Everything)
        {
            Transform.Freeze();
            base.SetTransformation(type);
            if (type == ETGraphicChangeType.Everything)
            {
                SetTransformation(ETGraphicChangeType.Shape);
                SetTransformation(ETGraphicChangeType.Position);
            }
            else if (type == ETGraphicChangeType.Position)
            {
                // The line is centred on modelOffset and spans PointSupportLength, e.g. length 12
                // at Z = -10 runs from Z = -4 to Z = -16. The Y axis is the reference up
                // direction.
                Point3D P0 = new Point3D(modelOffset.X, modelOffset.Y, modelOffset.Z + PointSupportLength / 2);
                Point3D P1 = new Point3D(modelOffset.X, modelOffset.Y, modelOffset.Z - PointSupportLength / 2);
                Vector3D modelUp = new Vector3D(0, 1.0, 0);
                lineViewTransform.UpdateLineLocation(P0, P1, modelUp, false, false);
                pictureViewTransform.UpdateLineLocation(P0, P1, modelUp, false, false);
            }
            else if (type == ETGraphicChangeType.Shape)
            {
                // Only picture views have a section to rebuild, and not during RefreshGeometry,
                // which builds it itself.
                if (DrawingQuality == GraphicObjectLayer.DrawingQualityType.PICTURE_VIEW_QUALITY && !refreshing)
                {
                    SetupCrossSection();
                }
            }
        }

        public void SetTexture(double[] values, Brush brush = null)
        {
        }

        public void SetExtreme(double max, ETUnit unit)
        {
            mExtremeUnit = unit;
            mExtremeValue = max;
        }


        #endregion
        /// <summary>
        /// Returns an empty list when point support labels are filtered out; otherwise it returns
        /// one label with a line per nonzero reaction.
        /// </summary>
        public override List<GraphicText> Text
        {
            get
            {
                List<GraphicText> list = new List<GraphicText>();
                if (ConcreteBending.Filters.ResultFilter.Filter.ShowPointSupportLabels)
                {
                    GraphicText text = new GraphicText();
                    var paragraphs = new List<string>();

                    double thickness = 0;
                    // In picture view over a boundary, the label is raised by half the slab
                    // thickness, e.g. thickness 10 puts it at Z = 11; otherwise Z = 6. The label
                    // uses the support's undisplaced plan position.
                    if (ConcreteBending.Management.CB.Controller.Project.HasBoundaryAt(modelOffset.X, modelOffset.Y))
                    {
                        if (DrawingQuality == GraphicObjectLayer.DrawingQualityType.PICTURE_VIEW_QUALITY)
                        {
                            thickness = ConcreteBending.Management.CB.Controller.Project.BoundaryAt(modelOffset.X, modelOffset.Y).Mesh.Thickness;
                        }
                    }


                    text.Location3D = new Point3D(mPointSupport.X, mPointSupport.Y, thickness / 2 + 6);

                    var dofs = new List<GlobalDOF> { GlobalDOF.DZ, GlobalDOF.RX, GlobalDOF.RY };
                    var names = new List<string> { "FZ", "MX", "MY" };

                    int i = 0;
                    foreach (GlobalDOF rt in dofs)
                    {
                        ETUnit unit;
                        var range = GetResultRange(rt, out unit);
                        // The name index advances before the zero check, so names stay paired with
                        // dofs when a reaction is skipped.
                        string name = names[i];
                        ++i;
                        if (range[0].IsZero() && range[1].IsZero())
                        { continue;}

                        // Shows only range[0], since each range holds one value.
                        string temp = name + " " + Unit.show(unit, range[0], ETUnitFormat.NICE_UNIT, -1, ETShowUnit.SHOW_UNIT);
                        if (temp != null && temp.Length > 0)
                            paragraphs.Add(temp);

                        
                    }
                    text.Paragraph = paragraphs.ToArray();
                    list.Add(text);
                }
                return list;
            }
        }

        /// <summary>
        /// Starts with the result name, then adds one line per nonzero reaction: a single value
        /// when min equals max, otherwise "min --&gt; max".
        /// </summary>
        public override string FlyOverText
        {
            get
            {
                string text = "Point Support: " + mResult.Name;

                var dofs = new List<GlobalDOF> { GlobalDOF.DZ, GlobalDOF.RX, GlobalDOF.RY };
                var names = new List<string> { "Force Z", "Moment X", "Moment Y" };
                int i = 0;

                foreach (GlobalDOF rt in dofs)
                {
                    ETUnit unit;
                    var name = names[i];
                    ++i;
                    var range = GetResultRange(rt, out unit);
                    if (range[0].IsZero() && range[1].IsZero()) continue;
                    if (DoubleUtility.Equals(range[0], range[1])) text += "\n " + name + ": " + Unit.show(unit, range[0], ETUnitFormat.NICE_UNIT, -1, ETShowUnit.SHOW_UNIT);
                    else text += "\n " + name + ": " + Unit.show(unit, range[0], ETUnitFormat.NICE_UNIT, -1, ETShowUnit.SHOW_UNIT) +
                        " --> " + Unit.show(unit, range[1], ETUnitFormat.NICE_UNIT, -1, ETShowUnit.SHOW_UNIT);
                }

                return text;
            }
        }
    }
}
