/*
 * Draws a plate's analysis results in a 3D view: its corners moved by scaled displacements, a
 * color gradient driven by one value per corner, and a hover text listing result ranges.
 * RefreshGeometry computes the displaced and optionally shrunk corners, rebuilds the base plate
 * geometry, then reapplies stored corner values when both they and a gradient brush exist.
 * SetTexture writes those values as texture coordinates into the picture-view or line-view mesh,
 * and keeps a copy only when it is given a brush. FlyOverText asks GetResultRange for the minimum
 * and maximum of each result type the ResultFilter allows.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using IXRARIX.ConcreteBending.Data.Results;
using IXRARIX.ConcreteBending.Data.Structure;
using IXRARIX.Core.Geometry;
using IXRARIX.ConcreteBending.Data.Analysis;
using System.Windows.Media;
using System.Windows.Media.Media3D;
using System.Windows;
using IXRARIX.UI.Graphics;
using System.Windows.Controls;
using IXRARIX.ConcreteBending.Properties;
using Ab3d.Models;
using System.Windows.Media.TextFormatting;
using IXRARIX.Core.Interfaces;
using Ab3d.Controls;
using IXRARIX.UI.Utilities;
using Ab3d.Utilities;
using IXRARIX.Core.Engineering.Results;
using IXRARIX.Core.Utility;
using IXRARIX.Core.Units;
using static IXRARIX.ConcreteBending.Filters.ResultFilter;
using IXRARIX.ConcreteBending.Filters;
using Point3D = IXRARIX.Core.Geometry.Point3D;
namespace IXRARIX.ConcreteBending.Graphics
{
    /// <summary>
    /// Summary:
    ///     Visual for the plate result visualization.
    /// </summary>
    public class PlateResultVisual : PlateVisual
    {
        /// <summary>
        /// Result that supplies corner displacements and force series; UpdateResult replaces it.
        /// </summary>
        PlateResult mResult;
        
        /// <summary>
        /// Copy of the last corner values passed together with a brush, or null until then;
        /// RefreshGeometry reuses it so a rebuilt mesh keeps its coloring.
        /// </summary>
        double[] mTextures;
        protected override PreferenceData Preferences
        {
            // Builds the static objects lazily when lineMaterial is missing, and creates a new
            // half-transparent brush only when the plate material's color differs from the current
            // one, so repeated reads reuse the brush.
            get
            {
                if (lineMaterial == null)
                {
                    UpdateStaticObjects();
                }
                if (mPlate != null)
                {
                    var tColor = ColorUtility.ToMediaColor(mPlate.Material.Color);
                    if (platePreferences.NormalBrush.Color != tColor)
                    {
                        platePreferences.NormalBrush = new SolidColorBrush(tColor);
                        platePreferences.NormalBrush.Opacity = 0.5;
                    }
                }
                return platePreferences;
            }
        }
        
        protected Plate mPlate;
        
        public string PlateName
        {
            get
            {
                return mPlate.Name;
            }
        }
        

        /// <summary>
        /// Set the plate result
        /// </summary>
        public PlateResultVisual(PlateResult pr, GraphicObjectLayer layer)
            : base(pr.ModelObject, VisualObjectType.RESULT_OBJECT, layer)
        {
            mResult = pr;
            mPlate = pr.ModelObject;
            dataObject = pr;
        }

        public override void UpdateResult(Result r)
        {
            // A result of another type leaves mResult null; this only swaps the data and does not
            // redraw, so geometry changes on the next RefreshGeometry.
            mResult = r as PlateResult;
            dataObject = mResult;
        }

        protected override void RefreshGeometry()
        {
            var tNodes = mPlate.ReferencedNodes.ToList();
            if (mPlate.HasClockwiseOrdering)
            {
                n1 = tNodes[2];
                n2 = tNodes[1];
                n3 = tNodes[0];
                n4 = null;
                if (tNodes.Count == 4)
                {
                    n4 = tNodes[3];
                }
            }
            else
            {
                n1 = tNodes[0];
                n2 = tNodes[1];
                n3 = tNodes[2];
                n4 = null;
                if (tNodes.Count == 4)
                {
                    n4 = tNodes[3];
                }
            }
            // Triangles use three corners and quads four; every per-corner loop and array size
            // below follows this count.
            int cornderCount = 4;
            if (mPlate.IsATriangle)
            {
                cornderCount = 3;
            }
            List<Point3D> newPts = new List<Point3D>();
            
            double amp = DisplacementAmplificationFactor;
            
            // Each corner's X and Y are the node position plus the global displacement times the
            // amplification; Z is the scaled displacement alone. For example, X = 2.0, GlobalX =
            // 0.001 and amp = 100 give 2.1.
            for (int i = 0; i < cornderCount; i++)
            {
                var result = mResult.Result(i);

                newPts.Add(new Point3D(tNodes[i].X + result[PlateDisplacement.GlobalX] * amp, tNodes[i].Y + result[PlateDisplacement.GlobalY] * amp, result[PlateDisplacement.GlobalZ] * amp));
            }

            // A clockwise plate is drawn starting from its third corner, so the first and third
            // points trade places; this matches the swap of corner values in SetTexture.
            n1 = mPlate.HasClockwiseOrdering ? newPts[2] : newPts[0];
            n2 = newPts[1];
            n3 = mPlate.HasClockwiseOrdering ? newPts[0] : newPts[2];
            if (cornderCount == 4)
            {
                n4 = newPts[3];
            }
            else
            {
                n4 = null;
            }

            // Shrink mode moves each corner 20% of the way toward the centroid of the undisplaced
            // plate, so neighbouring plates show a gap: a corner at X = 10 with the centroid at X
            // = 0 ends at X = 8.
            if (ResultFilter.Filter.ShowSlabShrink)
            {
                IPoint3D centroid = mPlate.Centroid;
                n1 = new Point3D(n1.X * 0.8 + centroid.X * 0.2, n1.Y * 0.8 + centroid.Y * 0.2, n1.Z * 0.8 + centroid.Z * 0.2);
                n2 = new Point3D(n2.X * 0.8 + centroid.X * 0.2, n2.Y * 0.8 + centroid.Y * 0.2, n2.Z * 0.8 + centroid.Z * 0.2);
                n3 = new Point3D(n3.X * 0.8 + centroid.X * 0.2, n3.Y * 0.8 + centroid.Y * 0.2, n3.Z * 0.8 + centroid.Z * 0.2);
                if (tNodes.Count == 4)
                {
                    n4 = new Point3D(n4.X * 0.8 + centroid.X * 0.2, n4.Y * 0.8 + centroid.Y * 0.2, n4.Z * 0.8 + centroid.Z * 0.2);
                }
            }

            // Both child collections are emptied before the base class rebuilds, so the rebuild
            // starts from empty collections.
            pictureViewVisuals.Children.Clear();
            lineViewVisuals.Children.Clear();

            base.RefreshGeometry();

            // Called without a brush, so the stored values are not overwritten and the current
            // brush stays.
            if (mTextures != null && mGradientBrush != null)
            {
                SetTexture(mTextures);
            }
        }

        /// <summary>
        /// Each value becomes the U coordinate of its corner with V fixed at 0.5, so a horizontal
        /// gradient brush maps values in 0 to 1 to colors. An array whose length differs from the
        /// corner count is ignored, and the method also returns silently when the target mesh is
        /// not built yet.
        /// </summary>
        public void SetTexture(double[] values, Brush brush = null)
        {
            int cornderCount = 4;
            if (mPlate.IsATriangle)
            {
                cornderCount = 3;
            }
            if (values.Length != cornderCount)
            {
                return;
            }

            if (brush != null)
            {
                mTextures = new double[cornderCount];
                for (int i = 0; i < cornderCount; i++)
                {
                    mTextures[i] = values[i];
                }
            }

            // The values come in node order; a clockwise plate is drawn from its third node, so
            // the first and third values trade places to stay with their corners.
            if (mPlate.HasClockwiseOrdering)
            {
                // Cloned so the caller's array keeps its order; the stored copy above was already
                // taken in node order.
                values = (double[])values.Clone();
                (values[0], values[2]) = (values[2], values[0]);
            }

            // Picture view has a solid mesh; line view uses the separate lineViewPlane mesh.
            if (DrawingQuality == GraphicObjectLayer.DrawingQualityType.PICTURE_VIEW_QUALITY)
            {
                if (pictureViewVisuals.Children.Count < 1)
                {
                    return;
                }
                if (pictureViewObject.Geometry == null)
                {
                    return;
                }
                
                MeshGeometry3D tCylinderMesh = (MeshGeometry3D)pictureViewObject.Geometry;
                if (tCylinderMesh == null)
                {
                    return;
                }
                

                var t0 = new Point(values[0], 0.5);
                var t1 = new Point(values[1], 0.5);
                var t2 = new Point(values[2], 0.5);
                Point t3;

                if (cornderCount == 4) // plate
                {
                    t3 = new Point(values[3], 0.5);
                    // The corner pattern is repeated so that mesh position k gets the value of
                    // corner k mod the corner count; both lists hold 24 entries, six rounds of
                    // four corners or eight rounds of three.
                    tCylinderMesh.TextureCoordinates = new PointCollection(new Point[] { t0, t1, t2, t3, t0, t1, t2, t3, t0, t1, t2, t3, t0, t1, t2, t3, t0, t1, t2, t3, t0, t1, t2, t3 });
                }
                else //triangle
                {
                    tCylinderMesh.TextureCoordinates = new PointCollection(new Point[] { t0, t1, t2, t0, t1, t2, t0, t1, t2, t0, t1, t2, t0, t1, t2, t0, t1, t2, t0, t1, t2, t0, t1, t2 });
                }
            }
            else ///////////////////////////////////////// line style 
            {
                if (lineViewPlane.Geometry == null)
                {
                    return;
                }
                MeshGeometry3D tCylinderMesh1 = (MeshGeometry3D)lineViewPlane.Geometry;
                
                if (tCylinderMesh1 == null)
                {
                    return;
                }
                // The line-view plane is expected to hold two positions per corner (8 for a quad,
                // 6 for a triangle), and the two loops below give both sets the same values in
                // corner order; any other count leaves the coordinates unchanged.
                if (tCylinderMesh1.Positions.Count != cornderCount * 2)
                {
                    return;
                }

                tCylinderMesh1.TextureCoordinates = new PointCollection();
                for (int i = 0; i < cornderCount; i++)
                {
                    var t = new Point(values[i], 0.5);
                    tCylinderMesh1.TextureCoordinates.Add(t);
                }
                for (int i = 0; i < cornderCount; i++)
                {
                    var t = new Point(values[i], 0.5);
                    tCylinderMesh1.TextureCoordinates.Add(t);
                }
            }


            // The brush is replaced only after the coordinates are in place.
            if (brush != null)
            {
                ReplaceNormalBrush(brush);
            }


        }


        public override string FlyOverText
        {
            get
            {
                // Starts with the result's name, then adds one line per result type: all types
                // when the filter is None, otherwise only the selected one. A type whose minimum
                // and maximum are both zero is left out, equal bounds show one value, and
                // otherwise the line reads "min --> max", for example "MX: -3 --> 5" with units.
                string tResult = "Plate: " + mResult.Name;
                foreach (SlabResultType resultType in Enum.GetValues(typeof(SlabResultType)))
                {
                    if (resultType == SlabResultType.None)
                    {
                        continue;
                    }
                    bool proceed = false;
                    if (ResultFilter.Filter.SlabResult == SlabResultType.None)
                    {
                        proceed = true;
                    }
                    else
                    {
                        proceed = ResultFilter.Filter.SlabResult == resultType;
                    }
                    if (proceed)
                    {
                        // The display name is found by reverse lookup: the position of the type
                        // among the converter's values gives the key at the same position, which
                        // relies on Keys and Values enumerating in matching order.
                        int idx = ResultFilter.mSlabResultConverter.Values.ToList().IndexOf(resultType);
                        string desc = ResultFilter.mSlabResultConverter.Keys.ToList()[idx];
                        ETUnit type;
                        var t = GetResultRange(resultType, out type);
                        if (DoubleUtility.IsZero(t[0]) && DoubleUtility.IsZero(t[1]))
                        {
                            continue;
                        }
                        if (DoubleUtility.Equals(t[0], t[1]))
                        {
                            tResult = tResult + "\n " + desc + ": " + Unit.show(type, t[0], ETUnitFormat.NICE_UNIT, -1, ETShowUnit.SHOW_UNIT);
                        }
                        else
                        {
                            tResult = tResult + "\n " + desc + ": " + Unit.show(type, t[0], ETUnitFormat.NICE_UNIT, -1, ETShowUnit.SHOW_UNIT) + " --> " + Unit.show(type, t[1], ETUnitFormat.NICE_UNIT, -1, ETShowUnit.SHOW_UNIT);

                        }
                    }
                }
                return tResult;
            }
        }

        private double[] GetResultRange(SlabResultType rt, out ETUnit unit)
        {
            // Maps the result type to its data series and display unit: dz reads local Z
            // displacements, and the moment and shear types read global forces. Any other type,
            // including None, throws.
            var result = mResult;
            unit = ETUnit.UNITLESS_UNIT;
            IReadOnlyList<double> data;
            switch (rt)
            {
                case SlabResultType.dz:
                    data = result.Displacements(PlateDisplacement.LocalZ);
                    unit = ETUnit.LENGTH_LARGE_UNIT;
                    break;
                case SlabResultType.MX:
                    data = result.Forces(PlateGlobalForce.MomentX);
                    unit = ETUnit.LINEAR_MOMENT_UNIT;
                    break;
                case SlabResultType.MY:
                    data = result.Forces(PlateGlobalForce.MomentY);
                    unit = ETUnit.LINEAR_MOMENT_UNIT;
                    break;
                case SlabResultType.VX:
                    data = result.Forces(PlateGlobalForce.ShearX);
                    unit = ETUnit.LINEAR_FORCE_UNIT;
                    break;
                case SlabResultType.VY:
                    data = result.Forces(PlateGlobalForce.ShearY);
                    unit = ETUnit.LINEAR_FORCE_UNIT;
                    break;
                case SlabResultType.MXY:
                    data = result.Forces(PlateGlobalForce.MomentXY);
                    unit = ETUnit.LINEAR_MOMENT_UNIT;
                    break;
                default:
                    throw new IXRARIXException("Add new VAResultFilter.PlateResultType?");
            }

            // Starts at the opposite extremes so the first value sets both bounds; data {-3, 5, 2}
            // gives [-3, 5]. An empty series returns [double.MaxValue, double.MinValue] unchanged.
            double[] range = new double[2] { double.MaxValue, double.MinValue };
            foreach (var r in data)
            {
                range[0] = Math.Min(range[0], r);
                range[1] = Math.Max(range[1], r);
            }
            return range;
        }
    }
}
