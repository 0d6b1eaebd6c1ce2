/*
 * Draws one plate element in WPF in two forms: a flat face for line view and a slab of the plate's
 * thickness for picture view, each for three or four corner nodes. Brushes, line materials, a unit
 * line mesh and per-shape triangle index tables are static and shared by all plate visuals. They
 * are built lazily on first use and rebuilt whenever preferences change. Update compares a
 * snapshot of the corners and thickness with the plate data and, on any difference, clears both
 * model groups and marks the transform unset. RefreshGeometry then sets the transform, and
 * SetupVisuals rebuilds each group that no longer holds its model by cloning the shared index
 * table and writing this plate's positions into the clone.
 */
using System; 
using System.Collections.Generic;
using System.Linq;
using System.Windows.Media;
using System.Windows.Media.Media3D;
using IXRARIX.ConcreteBending.Data;
using IXRARIX.ConcreteBending.Data.Structure;
using IXRARIX.ConcreteBending.Management;
using IXRARIX.Core.Geometry;
using IXRARIX.Core.Interfaces;
using IXRARIX.Core.Units;
using IXRARIX.Core.Utility;
using IXRARIX.UI.Graphics;
using IXRARIX.UI.Utilities;
using static IXRARIX.UI.Graphics.BaseGraphics;
using Plate = IXRARIX.ConcreteBending.Data.Structure.Plate;
using Point3D = System.Windows.Media.Media3D.Point3D;
using Vector3D = IXRARIX.Core.Geometry.Vector3D;
using CorePoint3D = IXRARIX.Core.Geometry.Point3D;

namespace IXRARIX.ConcreteBending.Graphics
{
    /// <summary>
    /// Instance fields hold a snapshot of the plate's corners and thickness, which Update checks
    /// against the live plate before the geometry is rebuilt.
    /// </summary>
    public class PlateVisual : CBBaseVisual3D
    {
        public static int plateSize;
        public static Color plateColor;
        /// <summary>
        /// One PreferenceData shared by all plate visuals; the Preferences getter overwrites its
        /// brushes with the colour of whichever plate asked last.
        /// </summary>
        protected static PreferenceData platePreferences;

        // Static Materials
        protected static DiffuseMaterial lineMaterial       = null;
        protected static DiffuseMaterial hazyLineMaterial   = null;
        /// <summary>
        /// Cache of one brush per plate material colour, so plates that share a colour reuse a
        /// brush rather than allocating a new one each time.
        /// </summary>
        private static List<SolidColorBrush> plateMaterials = new List<SolidColorBrush>();

        // Static Meshes
        private static MeshGeometry3D triangleMesh          = null;
        private static MeshGeometry3D quadrilateralMesh     = null;
        private static MeshGeometry3D trianglePlaneMesh     = null;
        private static MeshGeometry3D quadrilateralPlaneMesh= null;
        private static MeshGeometry3D boxLineMesh           = null;

        /// <summary>
        /// Unit-length line from the origin along Z, rebuilt with the other statics; its width
        /// comes from platePreferences, so that must be built first.
        /// </summary>
        protected static MeshGeometry3D PlateUnitLine = null;

        private Plate mPlate;
        /// <summary>
        /// A null n4 marks a triangle; SetupVisuals and Update both depend on that.
        /// </summary>
        protected IPoint3D n1, n2, n3, n4;
        protected double mThickness;
        private GraphicObjectLayer mLayer;


        /// <summary>
        /// Subscribing in the static constructor means every preference change after the type is
        /// first touched rebuilds the shared statics.
        /// </summary>
        static PlateVisual()
        {
            PreferencesChangedEvent += OnPreferencesChange;
        }

        private static void OnPreferencesChange(object sender, EventArgs args)
        {
            UpdateStaticObjects();
        }

        /// <summary>
        /// Runs on each preference change, and lazily from InitializeClass and Preferences while
        /// lineMaterial is still null, so that null check stands for "statics not built yet".
        /// </summary>
        public static void UpdateStaticObjects()
        {
            plateSize = GraphicSizes.PlateThickness;
            plateColor = ColorUtility.ToMediaColor(ProgramColors.MeshedPlateColorPreference.ColorValue);

            // Must come before the Line call below, which reads platePreferences.PixelSize.
            platePreferences = new PreferenceData(plateSize,
                                                  new SolidColorBrush(plateColor)
                                                , new SolidColorBrush(plateColor),
                                                  0.8);

            lineMaterial = new DiffuseMaterial(Brushes.Black);
            lineMaterial.Freeze();
            // 25% opaque black, the variant used for the transparent line-view quality.
            hazyLineMaterial = new DiffuseMaterial(new SolidColorBrush(Colors.Black) {Opacity = 0.25});
            hazyLineMaterial.Freeze();
            PlateUnitLine = Line(
                new Point3D(0, 0, 0),
                new Point3D(0, 0, 1),
                platePreferences.PixelSize,
                4,
                false,
                false
            );
            // Positions, indices and mesh are all frozen so the one line mesh can be used by many
            // visuals.
            PlateUnitLine.Positions.Freeze();
            PlateUnitLine.TriangleIndices.Freeze();
            PlateUnitLine.Freeze();
        }

        public PlateVisual(Plate p, VisualObjectType type, GraphicObjectLayer myLayer) : base(p, type, myLayer)
        {
            mPlate = p;
            mLayer = myLayer;
            mAssignBackMaterial = true;

            // Line view and picture view share this one VisualTransform object, so a centroid set
            // through either field is seen by both.
            lineViewTransform = new VisualTransform(VisualTransform.ETTransformType.OFFSET_TRANSFORM | VisualTransform.ETTransformType.SELECTION_SHRINK_TRANSFORM);
            pictureViewTransform = lineViewTransform;
            lineViewVisuals = new Model3DGroup();
            pictureViewVisuals = new Model3DGroup();
            mAssignBackMaterial = true;
        }

        /// <summary>
        /// Each shared index table is built only once and checked on its own; only indices are
        /// stored here, and SetupVisuals adds positions to per-plate clones.
        /// </summary>
        protected override void InitializeClass()
        {
            if (lineMaterial == null)
            {
                UpdateStaticObjects();
            }

            if (triangleMesh == null)
            {
                triangleMesh = new MeshGeometry3D();

                // Indexes the 24 positions SetupVisuals writes for a triangular slab: the six
                // corners a5,a6,a7,a1,a2,a3 repeated four times. 0,1,2 is the top and 3,5,4 the
                // bottom, wound the other way so it faces out. Each side takes two triangles from
                // another copy, e.g. 7,6,9 and 9,10,7 map to a6,a5,a1 and a1,a2,a6 along edge
                // n1–n2, so faces share no vertices.
                triangleMesh.TriangleIndices = new Int32Collection
                                               {
                                                   0, 1, 2,
                                                   7, 6, 9,
                                                   9, 10, 7,
                                                   14, 13, 16,
                                                   16, 17, 14,
                                                   18, 20, 23,
                                                   23, 21, 18,
                                                   3, 5, 4
                                               };
                triangleMesh.TriangleIndices.Freeze();
            }

            if (quadrilateralMesh == null)
            {
                quadrilateralMesh = new MeshGeometry3D();
                // Indexes 24 positions: a5–a8 then a1–a4, three times over. 0,1,3 and 1,2,3 form
                // the top, split along the a6–a8 diagonal; 5,4,7 and 6,5,7 form the bottom with
                // reversed winding. Each side uses a later copy: 9,8,12 and 12,13,9 are a6,a5,a1
                // and a1,a2,a6 on edge n1–n2. The corners must therefore be ordered around the
                // perimeter.
                quadrilateralMesh.TriangleIndices = new Int32Collection
                                                    {
                                                        0, 1, 3,
                                                        1, 2, 3,
                                                        9, 8, 12,
                                                        12, 13, 9,
                                                        18, 17, 21,
                                                        21, 22, 18,
                                                        11, 10, 14,
                                                        14, 15, 11,
                                                        16, 19, 23,
                                                        23, 20, 16,
                                                        5, 4, 7,
                                                        6, 5, 7
                                                    };
                quadrilateralMesh.TriangleIndices.Freeze();
            }

            if (trianglePlaneMesh == null)
            {
                // The same triangle twice over positions a1,a2,a3,a1,a2,a3, with 3,5,4 reversed so
                // the flat face is visible from both sides.
                trianglePlaneMesh = new MeshGeometry3D
                                    {
                                        TriangleIndices = new Int32Collection
                                                          {
                                                              0, 1, 2,
                                                              3, 5, 4
                                                          }
                                    };
                trianglePlaneMesh.TriangleIndices.Freeze();
            }

            if (quadrilateralPlaneMesh == null)
            {
                // Front face 0,1,3 and 1,2,3 over a1–a4, back face 5,4,7 and 6,5,7 over the
                // repeated a1–a4 with opposite winding.
                quadrilateralPlaneMesh = new MeshGeometry3D {
                                            TriangleIndices = new Int32Collection
                                                              {
                                                                  0, 1, 3,
                                                                  1, 2, 3,
                                                                  5, 4, 7,
                                                                  6, 5, 7
                                                              }
                                                        };
                quadrilateralPlaneMesh.TriangleIndices.Freeze();
            }

            if (boxLineMesh == null)
            {
                boxLineMesh = new MeshGeometry3D {
                                TriangleIndices = new Int32Collection
                                                  {
                                                      1, 0, 5,
                                                      0, 4, 5,
                                                      10, 9, 14,
                                                      9, 13, 14,
                                                      3, 2, 7,
                                                      2, 6, 7,
                                                      8, 11, 12,
                                                      11, 15, 12
                                                  }
                                    };
                boxLineMesh.TriangleIndices.Freeze();
            }
        }

        /// <summary>
        /// Before returning the shared preferences, swaps its brush to the plate's material colour.
        /// Example: the preference colour is grey and the plate is red; the first red plate creates
        /// a red brush, copying the current brush's opacity, and caches it. A later red plate finds
        /// that brush in the cache. When the current brush already has the plate's colour, the
        /// lookup is skipped.
        /// </summary>
        protected override PreferenceData Preferences
        {
            get
            {
                if (lineMaterial == null)
                {
                    UpdateStaticObjects();
                }

                if (mPlate != null)
                {
                    var curColor = ColorUtility.ToMediaColor(mPlate.Material.Color);
                    if (platePreferences.NormalBrush.Color != curColor)
                    {
                        var m = plateMaterials.Find(b => b.Color == curColor);
                        if (m == null)
                        {
                            m = new SolidColorBrush(curColor)
                                {
                                    Opacity = platePreferences.NormalBrush.Opacity
                                };
                            plateMaterials.Add(m);
                        }

                        platePreferences.NormalBrush = m;
                        platePreferences.MaterialBrush = platePreferences.NormalBrush;
                    }
                }

                return platePreferences;
            }
        }

        protected void SetupVisuals()
        {
            // A fourth node that is the same object as n1 is also drawn as a triangle.
            bool b3Sided = (n4 == null || n4 == n1);

            // Rebuilds only when there is no plane yet or the group has been cleared by Update or
            // SetTransformation; otherwise the existing model is kept.
            if ((lineViewPlane == null) || (!lineViewVisuals.Children.Contains(lineViewPlane)))
            {
                var a1 = new Point3D(n1.X, n1.Y, n1.Z);
                var a2 = new Point3D(n2.X, n2.Y, n2.Z);
                var a3 = new Point3D(n3.X, n3.Y, n3.Z);
                var a4 = new Point3D();

                if (!b3Sided)
                {
                    a4 = new Point3D(n4.X, n4.Y, n4.Z);
                }

                MeshGeometry3D mesh = new MeshGeometry3D();

                if (!b3Sided)
                {
                    // Corners are listed twice to match the eight indices of the two-sided face
                    // table; for a triangle a4 stays unused.
                    mesh = quadrilateralPlaneMesh.Clone();
                    mesh.Positions = new Point3DCollection(new Point3D[] {
                            a1, a2,
                            a3, a4,
                            a1, a2, a3, a4
                    });
                    mesh.Positions.Freeze();
                }
                else
                {
                    mesh = trianglePlaneMesh.Clone();
                    mesh.Positions = new Point3DCollection(new Point3D[] {
                            a1, a2,
                            a3, a1, a2, a3
                    });
                    mesh.Positions.Freeze();
                }

                lineViewPlane = new GeometryModel3D();
                lineViewPlane.Geometry = mesh;
                lineViewPlane.Material = Material;
                lineViewVisuals.Children.Clear();
                lineViewVisuals.Children.Add(lineViewPlane);
                lineViewVisuals.Transform = lineViewTransform.Transform;
                // RefreshGeometry sets the transform before calling this method, so the assertion
                // holds on that path.
                Debugging.AssertCondition(CurrentTransform.HasBeenSet, "Bad Transform");
            }

            if ((pictureViewObject == null) || (!pictureViewVisuals.Children.Contains(pictureViewObject)))
            {
                // The cross product of the two edges from n1 is the plate normal; it is normalized
                // so the offsets below are exactly half the thickness.
                var v1 = new Vector3D(n2, n1, true);
                var v2 = new Vector3D(n3, n1, true);
                var v3 = v1.Cross(v2);
                v3.Normalize();
                var v4 = v3.Cross(v1);

                // Example: thickness 0.3 with a normal of (0,0,1) gives ox = oy = 0 and oz = 0.15,
                // so a1–a4 sit 0.15 to one side of the nodes and a5–a8 0.15 to the other.
                var ox = mThickness / 2 * v3.X;
                var oy = mThickness / 2 * v3.Y;
                var oz = mThickness / 2 * v3.Z;

                var a1 = new Point3D(n1.X - ox, n1.Y - oy, n1.Z - oz);
                var a2 = new Point3D(n2.X - ox, n2.Y - oy, n2.Z - oz);
                var a3 = new Point3D(n3.X - ox, n3.Y - oy, n3.Z - oz);
                var a4 = new Point3D();

                if (!b3Sided)
                {
                    a4 = new Point3D(n4.X - ox, n4.Y - oy, n4.Z - oz);
                }

                var a5 = new Point3D(n1.X + ox, n1.Y + oy, n1.Z + oz);
                var a6 = new Point3D(n2.X + ox, n2.Y + oy, n2.Z + oz);
                var a7 = new Point3D(n3.X + ox, n3.Y + oy, n3.Z + oz);
                var a8 = new Point3D();

                if (!b3Sided)
                {
                    a8 = new Point3D(n4.X + ox, n4.Y + oy, n4.Z + oz);
                }

                MeshGeometry3D mesh;
                if (!b3Sided)
                {
                    mesh = quadrilateralMesh.Clone();
                    // The top corners a5–a8 and bottom corners a1–a4 are repeated three times,
                    // giving the 24 positions the quadrilateral index table expects.
                    mesh.Positions = new Point3DCollection(new Point3D[] {
                            a5, a6,
                            a7, a8,
                            a1, a2,
                            a3, a4,
                            a5, a6,
                            a7, a8,
                            a1, a2,
                            a3, a4,
                            a5, a6,
                            a7, a8,
                            a1, a2,
                            a3, a4
                    });
                    mesh.Positions.Freeze();
                }
                else
                {
                    mesh = triangleMesh.Clone();
                    // The six prism corners are repeated four times, giving the 24 positions the
                    // triangle index table expects.
                    mesh.Positions = new Point3DCollection(new Point3D[] {
                            a5, a6,
                            a7, a1,
                            a2, a3,
                            a5, a6,
                            a7, a1,
                            a2, a3,
                            a5, a6,
                            a7, a1,
                            a2, a3,
                            a5, a6,
                            a7, a1,
                            a2, a3
                    });
                    mesh.Positions.Freeze();
                }
                pictureViewObject = new GeometryModel3D();
                pictureViewObject.Geometry = mesh;
                pictureViewObject.Material = Material;
                pictureViewVisuals.Children.Clear();
                pictureViewVisuals.Children.Add(pictureViewObject);
                Debugging.AssertCondition(CurrentTransform.HasBeenSet, "Bad Transform");
                pictureViewVisuals.Transform = pictureViewTransform.Transform;
            }
        }

        public override void RemoveVisual()
        {
            base.RemoveVisual();
        }

        /// <summary>
        /// Builds at most one label at the plate centroid, oriented along LocalX; its paragraph
        /// holds whichever of the two property strings are non-empty. When both are empty, the list
        /// comes back empty.
        /// </summary>
        public override List<GraphicText> Text
        {
            get
            {
                List<GraphicText> result = new List<GraphicText>();
                GetPlatePropertyBuffers(out var buf1, out var buf2);

                if ((buf1.Length > 0) || (buf2.Length > 0))
                {
                    GraphicText t = new GraphicText();
                    t.Vector = mPlate.LocalX;
                    var pt = new Point3D(mPlate.Centroid.X, mPlate.Centroid.Y, mPlate.Centroid.Z);

                    t.LineSpacing = 0.0f;
                    t.Location3D = pt;

                    if ((buf1.Length > 0) && (buf2.Length > 0))
                    {
                        t.Paragraph = new[] {buf1, buf2};
                        result.Add(t);
                    }
                    else if (buf1.Length > 0)
                    {
                        t.Paragraph = new[] {buf1};
                        result.Add(t);
                    }
                    else if (buf2.Length > 0)
                    {
                        t.Paragraph = new[] {buf2};
                        result.Add(t);
                    }
                }

                return result;
            }
        }

        private void GetPlatePropertyBuffers(out string buf1, out string buf2)
        {
            buf1 = "";
            buf2 = "";
        }

        private void CreateLines(Point3D p1, Point3D p2, Point3D p3, Point3D p4, bool isTri, ref Model3DGroup lines)
        {
            var points = new List<Point3D>();
            points.Add(p1);
            points.Add(p2);
            points.Add(p3);

            if (!isTri)
            {
                points.Add(p4);
            }

            if (DrawingQuality != GraphicObjectLayer.DrawingQualityType.TRANSPARENT_LINE_VIEW_QUALITY)
            {
                CreateLines(points, PlateUnitLine, lineMaterial, ref lines);
                return;
            }

            CreateLines(points, PlateUnitLine, hazyLineMaterial, ref lines);
        }

        /// <summary>
        /// The transform must be set first: SetupVisuals asserts it and copies it onto the model
        /// groups. Snap points are updated after the base refresh.
        /// </summary>
        protected override void RefreshGeometry()
        {
            if (!CurrentTransform.HasBeenSet)
            {
                SetTransformation();
            }

            SetupVisuals();

            base.RefreshGeometry();
            UpdateSnapPoints();
        }

        public override void UpdateSelection()
        {
            base.UpdateSelection();
        }

        /// <summary>
        /// Re-entry guard: while a transformation is in progress, a nested call returns at once.
        /// </summary>
        bool transforming;

        protected override void SetTransformation(ETGraphicChangeType type = ETGraphicChangeType.Everything)
        {
            if (transforming)
            {
                return;
            }

            transforming = true;

            Transform.Freeze();
            // Both fields refer to the same VisualTransform, so either branch moves the centroid
            // that both views use.
            if (DrawingQuality == GraphicObjectLayer.DrawingQualityType.PICTURE_VIEW_QUALITY)
            {
                pictureViewTransform.Centroid = new System.Windows.Media.Media3D.Vector3D(mPlate.Centroid.X, mPlate.Centroid.Y, mPlate.Centroid.Z);
            }
            else
            {
                lineViewTransform.Centroid = new System.Windows.Media.Media3D.Vector3D(mPlate.Centroid.X, mPlate.Centroid.Y, mPlate.Centroid.Z);
            }

            base.SetTransformation(type);
            // Relies on the numeric order of ETGraphicChangeType; change types outside Geometry to
            // Decorations keep the existing models.
            if (type >= ETGraphicChangeType.Geometry && type <= ETGraphicChangeType.Decorations)
            {
                // Wipe the visuals so that they are regenerated
                lineViewVisuals.Children.Clear();
                pictureViewVisuals.Children.Clear();
            }

            transforming = false;
        }

        protected override void AssignMaterials()
        {
            base.AssignMaterials();
        }

        public override void Update()
        {
            bool bNodesChanged = false;
            // For PlateResultVisual instances the check is skipped, so this method never refreshes
            // their snapshot.
            if (!(this is PlateResultVisual))
            {
                // The plate changed between triangle and quadrilateral, so the cached corners no
                // longer match the node count.
                if ((mPlate.IsATriangle && n4 != null) || (!mPlate.IsATriangle && n4 == null))
                {
                    // Number of visuals has changed, so visuals don't match data
                    bNodesChanged = true;
                }
                else
                {
                    var refNodes = mPlate.ReferencedNodes.ToList();
                    // A corner counts as changed if it is null or its squared distance to the
                    // current node is not zero. The fourth corner is compared only when both sides
                    // have one. A thickness difference also forces a rebuild.
                    if ((n1 == null || !n1.DistanceSquaredTo(refNodes[0]).IsZero())
                     || (n2 == null || !n2.DistanceSquaredTo(refNodes[1]).IsZero())
                     || (n3 == null || !n3.DistanceSquaredTo(refNodes[2]).IsZero())
                     || ((n4 != null && refNodes[3] != null && !n4.DistanceSquaredTo(refNodes[3]).IsZero())
                      || !DoubleUtility.Equals(mThickness, mPlate.Thickness))
                    )
                    {
                        bNodesChanged = true;
                    }
                }
            }

            if (bNodesChanged)
            {
                // Stores new point objects built from the current nodes, and the thickness, for
                // the next comparison.
                var points = mPlate.ReferencedNodes.ToList();
                n1 = new CorePoint3D(points[0]);
                n2 = new CorePoint3D(points[1]);
                n3 = new CorePoint3D(points[2]);
                n4 = null;
            
                mThickness = mPlate.Thickness;

                // With three nodes n4 stays null, which SetupVisuals reads as a triangle.
                if (points.Count == 4)
                {
                    n4 = new CorePoint3D(points[3]);
                }
                pictureViewVisuals.Children.Clear();
                lineViewVisuals.Children.Clear();
                // Clearing this makes the next RefreshGeometry call SetTransformation before
                // SetupVisuals rebuilds both groups.
                CurrentTransform.HasBeenSet = false;
            }

            base.Update();
        }
        /// <summary>
        /// Five lines: the plate name, then thickness, material short name, weight and area, with
        /// each quantity formatted by Unit.show in its unit category.
        /// </summary>
        public override string FlyOverText
            => $"Plate: {dataObject.Name}" +
               $"\n Thickness: {Unit.show(ETUnit.LENGTH_SMALL_UNIT, mPlate.Thickness, ETUnitFormat.NICE_UNIT, -1, ETShowUnit.SHOW_UNIT)}" +
               $"\n Material: {mPlate.Material.ShortName}" +
               $"\n Weight: {Unit.show(ETUnit.FORCE_UNIT, mPlate.Weight, ETUnitFormat.NICE_UNIT, -1, ETShowUnit.SHOW_UNIT)}" +
               $"\n Area: {Unit.show(ETUnit.AREA_LARGE_UNIT, mPlate.Area, ETUnitFormat.NICE_UNIT, -1, ETShowUnit.SHOW_UNIT)}";

        /// <summary>
        /// With all corners null, the next Update sees a change for either shape and rebuilds the
        /// plate, except for PlateResultVisual.
        /// </summary>
        public void ResetNodes()
        {
            n1 = null;
            n2 = null;
            n3 = null;
            n4 = null;
        }
    }
}
