/*
 * Builds the WPF 3D visuals for one designed concrete plate, colours them by a design result, and
 * produces its label and fly-over text. SetupVisuals either draws the plate straight from its
 * three or four nodes, as a flat face or as a solid of the plate's thickness, or, when
 * PlateNeedsSplit decides the result points do not match the nodes or the plate crosses column
 * lines, draws extruded convex-hull pieces instead. Every model it builds gets one result value
 * per vertex in mTextureValues, and SetTexture later turns those values into texture coordinates
 * against a colour bar's gradient brush. Mesh templates, materials, preferences and per-boundary
 * steel caches are static, so all instances share them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using IXRARIX.UI.Graphics;
using System.Windows.Media.Media3D;
using IXRARIX.Data.UI;
using IXRARIX.UI.Controls;
using IXRARIX.ConcreteBending.Data.Design;
using IXRARIX.ConcreteBending.Data.Design.Plates;
using IXRARIX.ConcreteBending.Data.Reporting;
using IXRARIX.ConcreteBending.Data.Structure;
using IXRARIX.ConcreteBending.Management;
using IXRARIX.ConcreteBending.Filters;
using IXRARIX.ConcreteBending.Data;
using IXRARIX.Core.Geometry;
using IXRARIX.Core.Interfaces;
using IXRARIX.Core.Units;
using IXRARIX.Core.Utility;
using IXRARIX.Design.Plates.Concrete;
using IXRARIX.UI.Utilities;
using System.Windows;
using Point3D = System.Windows.Media.Media3D.Point3D;
using Vector3D = System.Windows.Media.Media3D.Vector3D;

namespace IXRARIX.ConcreteBending.Graphics
{
    /// <summary>
    /// A plate visual whose geometry depends on the current DesignFilter settings and drawing
    /// quality, so a change to either only shows once the visuals are cleared and RefreshGeometry
    /// calls SetupVisuals again.
    /// </summary>
    public class PlateDesignVisual : CBBaseVisual3D
    {
        /// <summary>
        /// Set from GraphicSizes.PlateThickness each time UpdateStaticObjects runs, and also passed
        /// as the first argument of platePreferences.
        /// </summary>
        public static int plateSize;
        public static System.Windows.Media.Color plateColor;
        /// <summary>
        /// One preference object shared by every plate; the Preferences getter swaps its
        /// NormalBrush in place, so the colour it carries is that of the last plate whose colour
        /// differed.
        /// </summary>
        protected static BaseVisual3D.PreferenceData platePreferences;
        protected static DiffuseMaterial lineMaterial;
        protected static DiffuseMaterial hazyLineMaterial;
        private static List<System.Windows.Media.SolidColorBrush> plateMaterials;
        /// <summary>
        /// These four templates hold triangle indices and texture coordinates but no positions;
        /// SetupVisuals clones one and supplies positions for each plate, so the index order here
        /// must match the position order written there.
        /// </summary>
        private static MeshGeometry3D triangleMesh;
        private static MeshGeometry3D quadrilateralMesh;
        private static MeshGeometry3D trianglePlaneMesh;
        private static MeshGeometry3D quadrilateralPlaneMesh;
        private static MeshGeometry3D boxLineMesh;
        /// <summary>
        /// A frozen line mesh built by UpdateStaticObjects from the current pixel size, and rebuilt
        /// whenever preferences change.
        /// </summary>
        protected static MeshGeometry3D PlateUnitLine;
        protected DesignPlate mDesignPlate;
        protected Plate mPlate;
        /// <summary>
        /// Corner points of the plate as drawn, after optional shrinking; n4 stays null for a
        /// three-node plate.
        /// </summary>
        protected IPoint3D n1;
        protected IPoint3D n2;
        protected IPoint3D n3;
        protected IPoint3D n4;
        protected double mThickness;
        private GraphicObjectLayer mLayer;
        /// <summary>
        /// True when the plate's local Z axis points downward; the layer flag is then inverted
        /// wherever the top/bottom choice is made from the filter.
        /// </summary>
        private bool mReverseLocalZ;

        /// <summary>
        /// For each model built by SetupVisuals, one (result value, vertex position) pair per mesh
        /// position in the same order, so SetTexture can emit exactly one texture coordinate per
        /// vertex.
        /// </summary>
        private Dictionary<GeometryModel3D, List<Tuple<double, Point3D>>> mTextureValues;

        /// <summary>
        /// Value put in place of the converted steel quantity in GetSuggestedBarValueForTexture
        /// when the plate's design failed.
        /// </summary>
        public const double FAILED_AS = 120.0;
        /// <summary>
        /// Lazily filled caches mapping each slab area or column-line box to its largest provided
        /// steel; they live for the whole process until ResetBoundaryInformation sets them back to
        /// null.
        /// </summary>
        private static Dictionary<IXRARIX.ConcreteBending.Data.Structure.Area, Tuple<double, double>> BoundaryAreaResults;
        private static Dictionary<IPolygon3D, Tuple<double, double>> ColumnLineResults;

        /// <summary>
        /// Wired to BaseGraphics.PreferencesChangedEvent in the static constructor, so a preference
        /// change rebuilds the sizes, colours, materials and unit line used by every plate.
        /// </summary>
        private static void OnPreferencesChange(object sender, EventArgs args)
        {
            PlateDesignVisual.UpdateStaticObjects();
        }

        static PlateDesignVisual()
        {
            // Null fields mark "not built yet": InitializeClass and the Preferences getter test
            // for null and build on first use.
            PlateDesignVisual.lineMaterial = null;
            PlateDesignVisual.hazyLineMaterial = null;
            PlateDesignVisual.plateMaterials = new List<System.Windows.Media.SolidColorBrush>();
            PlateDesignVisual.triangleMesh = null;
            PlateDesignVisual.quadrilateralMesh = null;
            PlateDesignVisual.trianglePlaneMesh = null;
            PlateDesignVisual.quadrilateralPlaneMesh = null;
            PlateDesignVisual.boxLineMesh = null;
            PlateDesignVisual.PlateUnitLine = null;

            PlateDesignVisual.BoundaryAreaResults = null;
            PlateDesignVisual.ColumnLineResults = null;
            // A static subscription that is never removed, so every preference change for the rest
            // of the process reaches UpdateStaticObjects.
            BaseGraphics.PreferencesChangedEvent += PlateDesignVisual.OnPreferencesChange;
        }
        
        /// <summary>
        /// Rebuilds the shared look of all plates from the current preferences; it leaves the mesh
        /// templates alone, since those do not depend on preferences.
        /// </summary>
        public static void UpdateStaticObjects()
        {
            PlateDesignVisual.plateSize = GraphicSizes.PlateThickness;
            PlateDesignVisual.plateColor = ColorUtility.ToMediaColor(ProgramColors.MeshedPlateColorPreference.ColorValue);
            // The same colour is used for both brushes here; the Preferences getter later replaces
            // NormalBrush with the plate material colour.
            PlateDesignVisual.platePreferences = new BaseVisual3D.PreferenceData(plateSize, new System.Windows.Media.SolidColorBrush(plateColor), new System.Windows.Media.SolidColorBrush(plateColor), 1.0);
            PlateDesignVisual.lineMaterial = new DiffuseMaterial(System.Windows.Media.Brushes.Black);
            // Freezing makes these WPF resources read-only, so one instance can be shared by every
            // model without being copied.
            lineMaterial.Freeze();
            PlateDesignVisual.hazyLineMaterial = new DiffuseMaterial(new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.Black) { Opacity = 0.25 });
            hazyLineMaterial.Freeze();
            // A unit-length segment along Z at the current pixel size; its positions, indices and
            // the mesh itself are all frozen so the single mesh can be shared.
            PlateDesignVisual.PlateUnitLine = BaseVisual3D.Line(new Point3D(0.0, 0.0, 0.0), new Point3D(0.0, 0.0, 1.0), PlateDesignVisual.platePreferences.PixelSize, 4, false);
            PlateDesignVisual.PlateUnitLine.Positions.Freeze();
            PlateDesignVisual.PlateUnitLine.TriangleIndices.Freeze();
            PlateDesignVisual.PlateUnitLine.Freeze();
        }

        /// <summary>
        /// The plate must carry its Plate; mPlate is read from it at once and used throughout.
        /// </summary>
        public PlateDesignVisual(DesignPlate p, BaseVisual3D.VisualObjectType type, GraphicObjectLayer myLayer)
            : base(p, type, myLayer)
        {
            this.mDesignPlate = p;
            this.mPlate = this.mDesignPlate.Plate;
            // A negative Z component of LocalZ means the plate faces down, which flips the
            // top/bottom layer choice later.
            this.mReverseLocalZ = (this.mPlate.LocalZ.Z < 0.0);
            // Debugging.CheckCondition is handed the expectation that plates face up; the flag is
            // still honoured below when it does not hold.
            Debugging.CheckCondition(!this.mReverseLocalZ);
            this.mLayer = myLayer;

            // Both views use one transform object, so setting Centroid on either one in
            // SetTransformation moves both views.
            this.lineViewTransform = new VisualTransform(VisualTransform.ETTransformType.OFFSET_TRANSFORM | IXRARIX.UI.Graphics.VisualTransform.ETTransformType.SELECTION_SHRINK_TRANSFORM);
            this.pictureViewTransform = this.lineViewTransform;
            this.lineViewVisuals = new Model3DGroup();
            this.pictureViewVisuals = new Model3DGroup();
        }
        
        /// <summary>
        /// Builds the shared templates on first use; the null checks make repeated calls cheap and
        /// leave existing templates untouched.
        /// </summary>
        protected override void InitializeClass()
        {
            // lineMaterial stands in for the whole preference set: when it is null,
            // UpdateStaticObjects has not run yet.
            if (PlateDesignVisual.lineMaterial == null)
            {
                PlateDesignVisual.UpdateStaticObjects();
            }

            if (PlateDesignVisual.triangleMesh == null)
            {
                PlateDesignVisual.triangleMesh = new MeshGeometry3D();
                // Solid triangular plate: these indices address the 24-position layout (four
                // copies of the six offset and opposite corners) that SetupVisuals assigns to the
                // triangle clone.
                PlateDesignVisual.triangleMesh.TriangleIndices = new System.Windows.Media.Int32Collection(new int[] { 0, 1, 2, 7, 6, 9, 9, 10, 7, 14, 13, 16, 16, 17, 14, 18, 20, 23, 23, 21, 18, 3, 5, 4 });
                PlateDesignVisual.triangleMesh.TriangleIndices.Freeze();
                // These placeholder coordinates only fix the count at one per position; SetTexture
                // clears them and writes a result value for each vertex.
                PlateDesignVisual.triangleMesh.TextureCoordinates = new System.Windows.Media.PointCollection() { new System.Windows.Point(0.0, 0.0), new System.Windows.Point(0.0, 1.0), new System.Windows.Point(1.0, 1.0), new System.Windows.Point(0.0, 0.0), new System.Windows.Point(0.0, 1.0), new System.Windows.Point(1.0, 1.0), new System.Windows.Point(0.0, 0.0), new System.Windows.Point(0.0, 0.0), new System.Windows.Point(0.0, 0.0), new System.Windows.Point(0.0, 0.0), new System.Windows.Point(0.0, 0.0), new System.Windows.Point(0.0, 0.0), new System.Windows.Point(0.0, 0.0), new System.Windows.Point(0.0, 0.0), new System.Windows.Point(0.0, 0.0), new System.Windows.Point(0.0, 0.0), new System.Windows.Point(0.0, 0.0), new System.Windows.Point(0.0, 0.0), new System.Windows.Point(0.0, 0.0), new System.Windows.Point(0.0, 0.0), new System.Windows.Point(0.0, 0.0), new System.Windows.Point(0.0, 0.0), new System.Windows.Point(0.0, 0.0), new System.Windows.Point(0.0, 0.0) };
                PlateDesignVisual.triangleMesh.TextureCoordinates.Freeze();
            }

            if (PlateDesignVisual.quadrilateralMesh == null)
            {
                PlateDesignVisual.quadrilateralMesh = new MeshGeometry3D();
                // Solid four-sided plate: these indices address the 24-position layout (three
                // copies of the four offset corners followed by the four opposite corners) that
                // SetupVisuals assigns.
                PlateDesignVisual.quadrilateralMesh.TriangleIndices = new System.Windows.Media.Int32Collection(new int[] { 0, 1, 3, 1, 2, 3, 9, 8, 12, 12, 13, 9, 18, 17, 21, 21, 22, 18, 11, 10, 14, 14, 15, 11, 16, 19, 23, 23, 20, 16, 5, 4, 7, 6, 5, 7 });
                PlateDesignVisual.quadrilateralMesh.TriangleIndices.Freeze();
                PlateDesignVisual.quadrilateralMesh.TextureCoordinates = new System.Windows.Media.PointCollection() { new System.Windows.Point(0.0, 0.0), new System.Windows.Point(0.0, 1.0), new System.Windows.Point(1.0, 1.0), new System.Windows.Point(1.0, 0.0), new System.Windows.Point(0.0, 0.0), new System.Windows.Point(0.0, 1.0), new System.Windows.Point(1.0, 1.0), new System.Windows.Point(1.0, 0.0), new System.Windows.Point(0.0, 0.0), new System.Windows.Point(0.0, 0.0), new System.Windows.Point(0.0, 0.0), new System.Windows.Point(0.0, 0.0), new System.Windows.Point(0.0, 0.0), new System.Windows.Point(0.0, 0.0), new System.Windows.Point(0.0, 0.0), new System.Windows.Point(0.0, 0.0), new System.Windows.Point(0.0, 0.0), new System.Windows.Point(0.0, 0.0), new System.Windows.Point(0.0, 0.0), new System.Windows.Point(0.0, 0.0), new System.Windows.Point(0.0, 0.0), new System.Windows.Point(0.0, 0.0), new System.Windows.Point(0.0, 0.0), new System.Windows.Point(0.0, 0.0) };
                PlateDesignVisual.quadrilateralMesh.TextureCoordinates.Freeze();
            }

            if (PlateDesignVisual.trianglePlaneMesh == null)
            {
                PlateDesignVisual.trianglePlaneMesh = new MeshGeometry3D();
                // Flat triangle used in line view: six positions, the three corners written twice,
                // with the second triangle wound the other way so the face shows from both sides.
                PlateDesignVisual.trianglePlaneMesh.TriangleIndices = new System.Windows.Media.Int32Collection(new int[] { 0, 1, 2, 3, 5, 4 });
                PlateDesignVisual.trianglePlaneMesh.TriangleIndices.Freeze();
                PlateDesignVisual.trianglePlaneMesh.TextureCoordinates = new System.Windows.Media.PointCollection() { new System.Windows.Point(0.0, 0.0), new System.Windows.Point(0.0, 1.0), new System.Windows.Point(1.0, 1.0), new System.Windows.Point(0.0, 0.0), new System.Windows.Point(0.0, 1.0), new System.Windows.Point(1.0, 1.0) };
                PlateDesignVisual.trianglePlaneMesh.TextureCoordinates.Freeze();
            }

            if (PlateDesignVisual.quadrilateralPlaneMesh == null)
            {
                PlateDesignVisual.quadrilateralPlaneMesh = new MeshGeometry3D();
                // Flat quadrilateral for line view: eight positions (the four corners twice), the
                // first two triangles wound one way and the last two the other way.
                PlateDesignVisual.quadrilateralPlaneMesh.TriangleIndices = new System.Windows.Media.Int32Collection(new int[] { 0, 1, 3, 1, 2, 3, 5, 4, 7, 6, 5, 7 });
                PlateDesignVisual.quadrilateralPlaneMesh.TriangleIndices.Freeze();
                PlateDesignVisual.quadrilateralPlaneMesh.TextureCoordinates = new System.Windows.Media.PointCollection() { new System.Windows.Point(0.0, 0.0), new System.Windows.Point(0.0, 1.0), new System.Windows.Point(1.0, 1.0), new System.Windows.Point(1.0, 0.0), new System.Windows.Point(0.0, 0.0), new System.Windows.Point(0.0, 1.0), new System.Windows.Point(1.0, 1.0), new System.Windows.Point(1.0, 0.0) };
                PlateDesignVisual.quadrilateralPlaneMesh.TextureCoordinates.Freeze();
            }

            if (PlateDesignVisual.boxLineMesh == null)
            {
                PlateDesignVisual.boxLineMesh = new MeshGeometry3D();
                // Box edges mesh that carries indices only; nothing in this class assigns it
                // positions or uses it after building it.
                PlateDesignVisual.boxLineMesh.TriangleIndices = new System.Windows.Media.Int32Collection(new int[] { 1, 0, 5, 0, 4, 5, 10, 9, 14, 9, 13, 14, 3, 2, 7, 2, 6, 7, 8, 11, 12, 11, 15, 12 });
                PlateDesignVisual.boxLineMesh.TriangleIndices.Freeze();
            }
        }

        /// <summary>
        /// Returns the shared preferences, initialising them if needed and recolouring the normal
        /// brush to this plate's material colour when that colour differs.
        /// </summary>
        protected override BaseVisual3D.PreferenceData Preferences
        {
            get
            {
                if (PlateDesignVisual.lineMaterial == null)
                {
                    PlateDesignVisual.UpdateStaticObjects();
                }

                if (this.mDesignPlate != null && this.mPlate != null)
                {
                    System.Windows.Media.Color newColor = ColorUtility.ToMediaColor(this.mPlate.Material.Color);
                    // A new brush is made only on a change of colour, so consecutive plates of the
                    // same material reuse one brush.
                    if (PlateDesignVisual.platePreferences.NormalBrush.Color != newColor)
                    {
                        PlateDesignVisual.platePreferences.NormalBrush = new System.Windows.Media.SolidColorBrush(newColor);
                    }
                }
                return PlateDesignVisual.platePreferences;
            }
        }

        /// <summary>
        /// Rebuilds this plate's models and their per-vertex result values for the current filter
        /// and drawing quality; RefreshGeometry calls it once the visuals have been cleared.
        /// </summary>
        protected void SetupVisuals()
        {
            // mTextureValues and both model groups start empty on every rebuild, so values left
            // from earlier models never reach SetTexture.
            this.mTextureValues = new Dictionary<GeometryModel3D, List<Tuple<double, Point3D>>>();
            this.lineViewVisuals.Children.Clear();
            this.pictureViewVisuals.Children.Clear();
            this.lineViewPlane = new GeometryModel3D();
            this.pictureViewObject = new GeometryModel3D();

            // Whole-plate path: the result points sit on the plate's own nodes, so the plate can
            // be drawn from its corners and coloured by per-corner values.
            if (!this.PlateNeedsSplit())
            {
                // The first three nodes are always used; a fourth node turns the plate into a
                // quadrilateral.
                List<Node> referencedNodes = this.mPlate.ReferencedNodes.ToList<Node>();
                this.n1 = new IXRARIX.Core.Geometry.Point3D(referencedNodes[0]);
                this.n2 = new IXRARIX.Core.Geometry.Point3D(referencedNodes[1]);
                this.n3 = new IXRARIX.Core.Geometry.Point3D(referencedNodes[2]);
                this.n4 = null;
                this.mThickness = mPlate.Thickness;

                if (referencedNodes.Count == 4)
                {
                    this.n4 = new IXRARIX.Core.Geometry.Point3D(referencedNodes[3]);
                }

                // Pulls each corner 20% of the way toward the centroid so neighbouring plates draw
                // with visible gaps. For example, corner (10,0,0) with centroid (5,5,0) becomes
                // (10*0.8+5*0.2, 0*0.8+5*0.2, 0) = (9,1,0).
                if (Filters.DesignFilter.Filter.ShrinkPlates)
                {
                    IPoint3D centroid = mPlate.Centroid;
                    this.n1 = new IXRARIX.Core.Geometry.Point3D(this.n1.X * 0.8 + centroid.X * 0.2, this.n1.Y * 0.8 + centroid.Y * 0.2, this.n1.Z * 0.8 + centroid.Z * 0.2);
                    this.n2 = new IXRARIX.Core.Geometry.Point3D(this.n2.X * 0.8 + centroid.X * 0.2, this.n2.Y * 0.8 + centroid.Y * 0.2, this.n2.Z * 0.8 + centroid.Z * 0.2);
                    this.n3 = new IXRARIX.Core.Geometry.Point3D(this.n3.X * 0.8 + centroid.X * 0.2, this.n3.Y * 0.8 + centroid.Y * 0.2, this.n3.Z * 0.8 + centroid.Z * 0.2);
                    if (referencedNodes.Count == 4)
                    {
                        this.n4 = new IXRARIX.Core.Geometry.Point3D(this.n4.X * 0.8 + centroid.X * 0.2, this.n4.Y * 0.8 + centroid.Y * 0.2, this.n4.Z * 0.8 + centroid.Z * 0.2);
                    }
                }

                // The plate is drawn as a triangle when there is no fourth node or the fourth
                // coincides with the first, as tested by ==.
                bool flag = this.n4 == null || this.n4 == this.n1;

                // lineViewPlane was replaced and the children cleared at the start of this method,
                // so the drawing quality alone picks which of the two blocks below runs.
                if (lineViewPlane == null || !lineViewVisuals.Children.Contains(this.lineViewPlane))
                {
                    if (this.DrawingQuality != GraphicObjectLayer.DrawingQualityType.PICTURE_VIEW_QUALITY)
                    {
                        System.Windows.Media.Media3D.Point3D p1 = new System.Windows.Media.Media3D.Point3D(this.n1.X, this.n1.Y, this.n1.Z);
                        System.Windows.Media.Media3D.Point3D p2 = new System.Windows.Media.Media3D.Point3D(this.n2.X, this.n2.Y, this.n2.Z);
                        System.Windows.Media.Media3D.Point3D p3 = new System.Windows.Media.Media3D.Point3D(this.n3.X, this.n3.Y, this.n3.Z);
                        System.Windows.Media.Media3D.Point3D p4 = new System.Windows.Media.Media3D.Point3D();

                        if (!flag)
                        {
                            p4 = new System.Windows.Media.Media3D.Point3D(this.n4.X, this.n4.Y, this.n4.Z);
                        }

                        // Cloning the frozen template gives a copy this plate can change; its
                        // Positions list is then frozen again before use.
                        MeshGeometry3D newPlaneMesh = new MeshGeometry3D();
                        if (!flag)
                        {
                            newPlaneMesh = PlateDesignVisual.quadrilateralPlaneMesh.Clone();
                            // The corners are listed twice to match the eight-position
                            // quadrilateralPlaneMesh template.
                            newPlaneMesh.Positions = new System.Windows.Media.Media3D.Point3DCollection(new System.Windows.Media.Media3D.Point3D[] { p1, p2, p3, p4, p1, p2, p3, p4 });
                            newPlaneMesh.Positions.Freeze();
                        }
                        else
                        {
                            newPlaneMesh = PlateDesignVisual.trianglePlaneMesh.Clone();
                            newPlaneMesh.Positions = new System.Windows.Media.Media3D.Point3DCollection(new System.Windows.Media.Media3D.Point3D[] { p1, p2, p3, p1, p2, p3 });
                            newPlaneMesh.Positions.Freeze();
                        }

                        this.lineViewPlane = new GeometryModel3D()
                        {
                            Geometry = newPlaneMesh,
                            Material = Material
                        };

                        this.lineViewVisuals.Children.Clear();
                        this.lineViewVisuals.Children.Add(this.lineViewPlane);
                        this.lineViewVisuals.Transform = this.lineViewTransform.Transform;

                        // The per-vertex values are read from the frozen positions in the order
                        // the template expects, so index k in the value list belongs to vertex k.
                        Debugging.AssertCondition(CurrentTransform.HasBeenSet, "Bad Transform");
                        List<Tuple<double, System.Windows.Media.Media3D.Point3D>> textureValues = GetFullPlateTextures(newPlaneMesh.Positions);
                
                        this.mTextureValues.Add(this.lineViewPlane, textureValues);
                    }
                }

                // Picture view draws a solid slab: each corner is moved half the thickness along
                // the plate normal to either side.
                if ((this.pictureViewObject == null || !this.pictureViewVisuals.Children.Contains(this.pictureViewObject))
                  && this.DrawingQuality == GraphicObjectLayer.DrawingQualityType.PICTURE_VIEW_QUALITY)
                {
                    IXRARIX.Core.Geometry.Vector3D vector2 = new IXRARIX.Core.Geometry.Vector3D(this.n2, this.n1, true);
                    IXRARIX.Core.Geometry.Vector3D vector3 = new IXRARIX.Core.Geometry.Vector3D(this.n3, this.n1, true);
                    // The normal comes from the cross product of two edge-based vectors from n1,
                    // and is normalised so the offsets below equal half the thickness. For
                    // example, a thickness of 8 on a horizontal plate gives a normal of (0,0,±1)
                    // and offsets of 4 on each side.
                    IXRARIX.Core.Geometry.Vector3D vector4 = vector2.Cross(vector3);
                    vector4.Normalize();
                    IXRARIX.Core.Geometry.Vector3D vector5 = vector4.Cross(vector2);
                    double num1 = this.mThickness / 2.0 * vector4.X;
                    double num2 = this.mThickness / 2.0 * vector4.Y;
                    double num3 = this.mThickness / 2.0 * vector4.Z;
                    System.Windows.Media.Media3D.Point3D p1_1 = new System.Windows.Media.Media3D.Point3D(this.n1.X - num1, this.n1.Y - num2, this.n1.Z - num3);
                    System.Windows.Media.Media3D.Point3D p2_1 = new System.Windows.Media.Media3D.Point3D(this.n2.X - num1, this.n2.Y - num2, this.n2.Z - num3);
                    System.Windows.Media.Media3D.Point3D p3_1 = new System.Windows.Media.Media3D.Point3D(this.n3.X - num1, this.n3.Y - num2, this.n3.Z - num3);
                    System.Windows.Media.Media3D.Point3D p4_1 = new System.Windows.Media.Media3D.Point3D();

                    if (!flag)
                    {
                        p4_1 = new System.Windows.Media.Media3D.Point3D(this.n4.X - num1, this.n4.Y - num2, this.n4.Z - num3);
                    }

                    System.Windows.Media.Media3D.Point3D p1_2 = new System.Windows.Media.Media3D.Point3D(this.n1.X + num1, this.n1.Y + num2, this.n1.Z + num3);
                    System.Windows.Media.Media3D.Point3D p2_2 = new System.Windows.Media.Media3D.Point3D(this.n2.X + num1, this.n2.Y + num2, this.n2.Z + num3);
                    System.Windows.Media.Media3D.Point3D p3_2 = new System.Windows.Media.Media3D.Point3D(this.n3.X + num1, this.n3.Y + num2, this.n3.Z + num3);
                    System.Windows.Media.Media3D.Point3D p4_2 = new System.Windows.Media.Media3D.Point3D();

                    if (!flag)
                    {
                        p4_2 = new System.Windows.Media.Media3D.Point3D(this.n4.X + num1, this.n4.Y + num2, this.n4.Z + num3);
                    }

                    MeshGeometry3D newMesh;
                    if (!flag)
                    {
                        newMesh = PlateDesignVisual.quadrilateralMesh.Clone();
                        // Three copies of the offset-side and opposite-side corners, so the faces
                        // indexed by quadrilateralMesh each get their own vertices and per-vertex
                        // values.
                        newMesh.Positions = new System.Windows.Media.Media3D.Point3DCollection(new System.Windows.Media.Media3D.Point3D[] { p1_2, p2_2, p3_2, p4_2, p1_1, p2_1, p3_1, p4_1, p1_2, p2_2, p3_2, p4_2, p1_1, p2_1, p3_1, p4_1, p1_2, p2_2, p3_2, p4_2, p1_1, p2_1, p3_1, p4_1 });
                        newMesh.Positions.Freeze();
                    }
                    else
                    {
                        newMesh = PlateDesignVisual.triangleMesh.Clone();
                        // Four copies of the six corners, matching the 24 positions triangleMesh
                        // indexes.
                        newMesh.Positions = new System.Windows.Media.Media3D.Point3DCollection(new System.Windows.Media.Media3D.Point3D[] { p1_2,
                            p2_2,
                            p3_2,
                            p1_1,
                            p2_1,
                            p3_1,
                            p1_2,
                            p2_2,
                            p3_2,
                            p1_1,
                            p2_1,
                            p3_1,
                            p1_2,
                            p2_2,
                            p3_2,
                            p1_1,
                            p2_1,
                            p3_1,
                            p1_2,
                            p2_2,
                            p3_2,
                            p1_1,
                            p2_1,
                            p3_1 });
                        newMesh.Positions.Freeze();
                    }

                    this.pictureViewObject = new GeometryModel3D()
                    {
                        Geometry = newMesh,
                        Material = this.Material
                    };
                    this.pictureViewVisuals.Children.Clear();
                    this.pictureViewVisuals.Children.Add(this.pictureViewObject);

                    // The transform is applied after the assert; a transform that was never set
                    // leaves the model with a default transform.
                    Debugging.AssertCondition(this.CurrentTransform.HasBeenSet, "Bad Transform");

                    this.pictureViewVisuals.Transform = this.pictureViewTransform.Transform;

                    // As in line view, every one of the 24 positions gets a value, so SetTexture
                    // writes 24 texture coordinates.
                    List<Tuple<double, Point3D>> full = GetFullPlateTextures(newMesh.Positions);
                    this.mTextureValues.Add(this.pictureViewObject, full);
                }
            }
            else
            {
                // Split path: the result points do not line up with the nodes, or the plate
                // crosses column lines, so the coloured region is rebuilt from a convex hull of
                // the result points.
                List<IPoint3D> pointsBoundary = new List<IPoint3D>();
                PlateDesign check = this.mDesignPlate.Check;
                DesignViewResult plateResultType = DesignFilter.Filter.PlateResultType;

                // The hull comes from the plate corners for suggested steel, and from the stored
                // result locations for shear factors and required steel. For a result type not
                // listed, the list stays empty and the method returns below.
                switch (plateResultType)
                {
                    case DesignViewResult.SteelSuggested:
                        pointsBoundary = this.mPlate.CornerPoints.ToList<IPoint3D>();
                        break;
                    case DesignViewResult.ShearFactor:
                        pointsBoundary = check.ShearFactors.Select(sc => sc.Item1).ToList<IPoint3D>();
                        break;
                    case DesignViewResult.SteelRequired:
                        pointsBoundary =
                            check.AsRequired(IsPositiveMoment, IsXReinforcing)
                            .Select(a => a.Item1)
                            .ToList<IPoint3D>();
                        break;
                }

                // Fewer than three points cannot enclose an area; returning here leaves this plate
                // with no models and an empty mTextureValues.
                if (pointsBoundary.Count() < 3)
                {
                    return;
                }

                // Only X and Y enter the hull, so the pieces below are built in plan and lose the
                // plate's own Z.
                Convex2DHull convex2DHull = new Convex2DHull(0.0);
                foreach (IPoint3D pointBoundary in pointsBoundary)
                {
                    convex2DHull.AddPoint(pointBoundary.X, pointBoundary.Y);
                }

                Polygon3D polygon = convex2DHull.TryGetHull();
                if (polygon == null)
                {
                    return;
                }

                List<Polygon3D> polygonIntersections = new List<Polygon3D>();
                // By column lines, a hull that spans more than one column-line box is clipped
                // against each intersecting box, so every piece falls inside one box and can be
                // coloured by that box's value.
                switch (DesignFilter.Filter.PlatePatternBoundary)
                {
                    case ReinforcingPatternBoundary.BySlab:
                    case ReinforcingPatternBoundary.ByPlates:
                        polygonIntersections.Add(polygon);
                        break;
                    case ReinforcingPatternBoundary.ByColumnLines:
                        if (!CrossesColumnLines(polygon.CornerPoints))
                        {
                            polygonIntersections.Add(polygon);
                            break;
                        }
                        foreach (IPolygon3D polygon3D in CB.Controller.Project.ColumnLines.IntersectingBoxes(polygon))
                        {
                            List<Polygon3D> polygon3DList;
                            // A box adds pieces only when the clipper reports success and returns
                            // at least one polygon; boxes that miss the hull add nothing.
                            if (Polygon3DClipper.Default.Intersect(polygon3D, polygon, out polygon3DList) && polygon3DList != null && polygon3DList.Count > 0)
                                polygonIntersections.AddRange(polygon3DList);
                        }
                        break;
                }

                this.ClearPixelTransformations();
                this.lineViewVisuals.Children.Clear();

                double pixelSize = BaseGraphics.PixelSize;
                // Line view extrudes the pieces by 1.0, while picture view uses the plate
                // thickness.
                double height = 1.0;

                if (this.DrawingQuality == GraphicObjectLayer.DrawingQualityType.PICTURE_VIEW_QUALITY)
                {
                    height = this.mPlate.Thickness;
                }

                double unitArea = 0.0;
                foreach (Polygon3D polygon3D in polygonIntersections)
                {
                    List<Point> p1 = new List<Point>();
                    // Corner order is reversed in place before the 2D outline is made, which sets
                    // the winding the extrusion receives.
                    polygon3D.ReverseCorners();

                    foreach (IXRARIX.Core.Geometry.Point3D cornerPoint in polygon3D.CornerPoints)
                    {
                        p1.Add(new Point(cornerPoint.X, cornerPoint.Y));
                    }
                    unitArea += polygon3D.Area;
                    
                    MeshGeometry3D mesh = BaseVisual3D.CreateExtrudedMeshGeometry(new List<List<Point>>()
          {
            p1
          }, new List<List<Point>>(), true, height, true, 0.0);
                    GeometryModel3D geometryModel3D = new GeometryModel3D();
                    geometryModel3D.Geometry = mesh;
                    // lineViewLines ends up holding the last piece; every piece is added to
                    // lineViewVisuals and gets its own value list.
                    this.lineViewLines = geometryModel3D;
                    this.lineViewLines.Transform = this.lineViewTransform.Transform;
                    this.lineViewVisuals.Children.Add(geometryModel3D);
                    List<Tuple<double, Point3D>> textureValues = GetInsidePlateTextures(mesh.Positions, polygon3D);
                    
                    this.mTextureValues.Add(geometryModel3D, textureValues);
                }
                // In split mode both views share one model group, so picture view shows the same
                // extruded pieces.
                this.pictureViewVisuals = this.lineViewVisuals;
            }
        }

        /// <summary>
        /// Decides between the whole-plate and split paths. The whole plate is kept only when there
        /// are exactly as many result points as corners (3 or 4) and each point lies on a plate
        /// node within DoubleUtility.Tolerance, or, for suggested steel, when the plate does not
        /// cross column lines.
        /// </summary>
        private bool PlateNeedsSplit()
        {
            int num = 4;
            if (this.mPlate.IsATriangle)
            {
                num = 3;
            }

            PlateDesign check = ((DesignPlate)(object)DataObject).Check;
            // The layer flag is inverted for downward-facing plates, so "top" in the filter means
            // the visually upper face.
            bool isTop = DesignFilter.Filter.PlateReinforcingLayer == DesignFilter.ETReinforcingLayer.Top;

            if (this.mReverseLocalZ) 
            {
                isTop = !isTop; 
            }

            bool isXDirection = DesignFilter.Filter.PlateReinforcingDirection == DesignFilter.ETReinforcingDirection.X;

            switch (DesignFilter.Filter.PlateResultType)
            {
                case DesignViewResult.SteelSuggested:
                    // Suggested steel is one value for the whole plate, so it is split only when
                    // column-line boundaries cut through it.
                    return DesignFilter.Filter.PlatePatternBoundary == ReinforcingPatternBoundary.ByColumnLines && this.CrossesColumnLines(this.mPlate.CornerPoints);
                case DesignViewResult.SteelRequired:
                    if (DesignFilter.Filter.PlatePatternBoundary == ReinforcingPatternBoundary.ByColumnLines)
                    {
                        return this.CrossesColumnLines(this.mPlate.CornerPoints);
                    }
                    IEnumerable<Tuple<IPoint3D, double>> source1 = check.AsRequired(isTop, isXDirection);
                    // Example: a four-node plate with three required-steel points, or four points
                    // where one sits away from every node, returns true and is drawn split.
                    if (source1.Count<Tuple<IPoint3D, double>>() < 3) { return true; }
                    if (source1.Count<Tuple<IPoint3D, double>>() != num) { return true; }
                    foreach (Tuple<IPoint3D, double> tuple in source1)
                    {
                        if (this.mPlate.ReferencedNodes.NoneAt(tuple.Item1, DoubleUtility.Tolerance))
                        {
                            return true;
                        }
                    }
                    return false;
                case DesignViewResult.ShearFactor:
                    IEnumerable<Tuple<IPoint3D, double>> source2 = check.ShearFactors;
                    if (source2.Count<Tuple<IPoint3D, double>>() < 3)
                        return true;
                    if (source2.Count<Tuple<IPoint3D, double>>() != num)
                        return true;
                    foreach (Tuple<IPoint3D, double> tuple in source2)
                    {
                        if (this.mPlate.ReferencedNodes.NoneAt(tuple.Item1, DoubleUtility.Tolerance))
                        {
                            return true;
                        }
                    }
                    return false;
                default:
                    // Any other result type always takes the split path.
                    return true;
            }
        }

        /// <summary>
        /// Reduces the current result to one number for the plate: the largest shear factor, the
        /// largest required steel converted per unit width, or the provided bar area converted per
        /// unit width. 99.0 is returned when there is no check or the check has an error.
        /// </summary>
        private double PlateMaximumUnityValue()
        {
            PlateDesign check = ((DesignPlate)(object)this.DataObject).Check;
            if (check != null)
            {
                if (check.HasError)
                    return 99.0;
                double num;
                if (DesignFilter.Filter.PlateResultType == DesignViewResult.ShearFactor)
                {
                    num = 0.0;
                    // With no shear factors at all, 0.0 is returned rather than calling Max on an
                    // empty sequence.
                    if (check.ShearFactors.Any<Tuple<IPoint3D, double>>())
                        num = check.ShearFactors.Max(f => f.Item2);
                    return num;
                }

                num = 0.0;
                bool isTop = DesignFilter.Filter.PlateReinforcingLayer == DesignFilter.ETReinforcingLayer.Top;

                if (this.mReverseLocalZ)
                {
                    isTop = !isTop;
                }

                bool isXDirection = DesignFilter.Filter.PlateReinforcingDirection == DesignFilter.ETReinforcingDirection.X;
                if (DesignFilter.Filter.PlateResultType == DesignViewResult.SteelRequired)
                {
                    num = check.AsRequired(isTop, isXDirection).Max(cr => cr.Item2);
                    num = CB.Controller.Project.Criteria.ConcreteCriteria.QuantityPerUnitWidth(num);
                }
                else
                {
                    // With no bar set for this layer and direction, 10.0 goes into the
                    // per-unit-width conversion.
                    SlabRebarSet slabRebarSet = check.MomentSteel(isTop, isXDirection);
                    if (slabRebarSet != null)
                        num = slabRebarSet != null ? slabRebarSet.AreaPerInch : 10.0;
                    else
                        num = 10.0;
                    num = CB.Controller.Project.Criteria.ConcreteCriteria.QuantityPerUnitWidth(num);
                }
                return num;
            }
            return 99.0;
        }

        /// <summary>
        /// Turns the stored per-vertex values into texture coordinates along the chosen gradient.
        /// Steel results use the vertical bar's range and brush; any other result uses the
        /// unity-check bar. Returns one list per model, in vertex order, and hands back the brush
        /// to paint with.
        /// </summary>
        private Dictionary<GeometryModel3D, List<double>> PlateTextureValues(DesignContourBar unityCheckColorBar, VerticalColorContourBar verticalColorBar, out System.Windows.Media.Brush brush)
        {
            Plate mPlate = ((DesignPlate)(object)this.DataObject).Plate;
            double start = verticalColorBar.RangeStart;
            double end = verticalColorBar.RangeEnd;
            brush = verticalColorBar.CurrentGradientBrush();
            bool flag = false;
            // flag marks unity-style results, whose raw values are clamped to the unity bar's
            // scale rather than mapped into a range.
            if (DesignFilter.Filter.PlateResultType != DesignViewResult.SteelSuggested && DesignFilter.Filter.PlateResultType != DesignViewResult.SteelRequired)
            {
                start = unityCheckColorBar.RangeStart;
                end = unityCheckColorBar.RangeEnd;
                brush = unityCheckColorBar.CurrentGradientBrush();
                flag = true;
            }

            Dictionary<GeometryModel3D, List<double>> dictionary = new Dictionary<GeometryModel3D, List<double>>();
            // num1 is the width of the colour range; mapping into the range happens only for
            // required steel and only when the width is positive, so a zero-width range leaves
            // values unmapped.
            double num1 = end - start;
            bool flag2 = false;
            List<double> textures = new List<double>();
            foreach (GeometryModel3D key in this.mTextureValues.Keys)
            {
                textures = new List<double>();
                foreach (Tuple<double, Point3D> tuple in this.mTextureValues[key])
                {
                    double value  = tuple.Item1;
                    Point3D point = tuple.Item2;

                    if (flag)
                    {
                        // Unity values above FailedValue are pinned to RedValue, negative values
                        // become 0, and anything below ZeroValue moves to half of ZeroValue so it
                        // stays off the very start of the gradient.
                        if (value > DesignContourBar.FailedValue)
                        {
                            value = DesignContourBar.RedValue;
                        }
                        else if (value < 0.0)
                        {
                            value = 0.0;
                        }

                        if (value < DesignContourBar.ZeroValue)
                        {
                            value = DesignContourBar.ZeroValue / 2.0;
                        }
                    }
                    else if (DesignFilter.Filter.PlateResultType == DesignViewResult.SteelRequired && num1 > 0.0)
                    {
                        // Maps into 0..1 across the bar's range. For example, start 0, end 2 and a
                        // value of 0.5 give (0.5-0)/2 = 0.25.
                        value = (value - start) / num1;
                    }
                    // Non-positive results are lifted to 0.01 so they take the first colour of the
                    // gradient.
                    if (value <= 0.0) 
                    { 
                        value = 0.01; 
                    }
                    // Values at or past RedStartValue are pinned to RedValue, and flag2 records
                    // that at least one vertex reached that point.
                    if (value >= DesignContourBar.RedStartValue)
                    {
                        value = DesignContourBar.RedValue;
                        flag2 = true;
                    }
                    textures.Add(value);
                }
                dictionary.Add(key, textures);
            }
            // For unity results, one vertex at or past RedStartValue switches the whole plate to
            // DesignContourBar.FailedBrush.
            if (flag2 && flag)
            {
                brush = DesignContourBar.FailedBrush;
            }
            return dictionary;
        }

        /// <summary>
        /// Applies the values from PlateTextureValues: every listed mesh's texture coordinates are
        /// replaced with (value, 0.5), one per vertex, and the returned brush becomes the normal
        /// brush.
        /// </summary>
        public void SetTexture(DesignContourBar unityCheckColorBar, VerticalColorContourBar verticalColorBar)
        {
            System.Windows.Media.Brush brush;
            Dictionary<GeometryModel3D, List<double>> dictionary = this.PlateTextureValues(unityCheckColorBar, verticalColorBar, out brush);
            if (dictionary.Count<KeyValuePair<GeometryModel3D, List<double>>>() > 0)
            {
                foreach (GeometryModel3D key in dictionary.Keys)
                {
                    MeshGeometry3D geometry = (MeshGeometry3D)key.Geometry;
                    // The count written equals the count of stored values, which SetupVisuals made
                    // equal to the number of positions.
                    geometry.TextureCoordinates.Clear();
                    foreach (double num in dictionary[key])
                    {
                        geometry.TextureCoordinates.Add(new System.Windows.Point(num, 0.5));
                    }
                }
            }
            if (brush != null)
                this.ReplaceNormalBrush(brush);
        }

        /// <summary>
        /// Produces at most one label, placed at the plate centroid, with one paragraph per
        /// non-empty buffer; when both buffers are empty the list is empty.
        /// </summary>
        public override List<GraphicText> Text
        {
            get
            {
                List<GraphicText> graphicTextList = new List<GraphicText>();
                string buf1;
                string buf2;
                this.GetPlatePropertyBuffers(out buf1, out buf2);
                if (buf1.Length > 0 || buf2.Length > 0)
                {
                    GraphicText graphicText = new GraphicText();
                    Point3D point3D = new Point3D(this.mDesignPlate.Plate.Centroid.X, this.mDesignPlate.Plate.Centroid.Y, this.mDesignPlate.Plate.Centroid.Z);
                    graphicText.LineSpacing = 0.0;
                    graphicText.Location3D = point3D;
                    if (buf1.Length > 0 && buf2.Length > 0)
                    {
                        graphicText.Paragraph = new string[2];
                        graphicText.Paragraph[0] = buf1;
                        graphicText.Paragraph[1] = buf2;
                        graphicTextList.Add(graphicText);
                    }
                    else if (buf1.Length > 0)
                    {
                        graphicText.Paragraph = new string[1];
                        graphicText.Paragraph[0] = buf1;
                        graphicTextList.Add(graphicText);
                    }
                    else if (buf2.Length > 0)
                    {
                        graphicText.Paragraph = new string[1];
                        graphicText.Paragraph[0] = buf2;
                        graphicTextList.Add(graphicText);
                    }
                }
                return graphicTextList;
            }
        }

        /// <summary>
        /// Makes sure a transform exists, then rebuilds the models when the one needed for the
        /// current drawing quality is missing or is no longer in its group, before handing over to
        /// the base refresh.
        /// </summary>
        protected override void RefreshGeometry()
        {
            if (!this.CurrentTransform.HasBeenSet)
            {
                this.SetTransformation(BaseVisual3D.ETGraphicChangeType.Everything);
            }

            // Line view tests lineViewPlane and picture view tests pictureViewObject; after
            // SetTransformation clears the groups, the test fails and SetupVisuals runs again.
            if ((this.lineViewPlane == null || !this.lineViewVisuals.Children.Contains(this.lineViewPlane)) 
                && this.DrawingQuality != GraphicObjectLayer.DrawingQualityType.PICTURE_VIEW_QUALITY
                || (this.pictureViewObject == null || !this.pictureViewVisuals.Children.Contains(this.pictureViewObject))
                && this.DrawingQuality == GraphicObjectLayer.DrawingQualityType.PICTURE_VIEW_QUALITY)
            {
                this.SetupVisuals();
            }
            base.RefreshGeometry();
        }

        /// <summary>
        /// Re-entrancy guard: base.SetTransformation may lead back here, and the flag makes the
        /// nested call return at once.
        /// </summary>
        private bool transforming;

        protected override void SetTransformation(BaseVisual3D.ETGraphicChangeType type = BaseVisual3D.ETGraphicChangeType.Everything)
        {
            if (this.transforming)
            {
                return;
            }
            
            this.transforming = true;
            // The transform is frozen before any state is changed, so the instance handed to the
            // views cannot be altered afterward.
            this.Transform.Freeze();

            if (this.DrawingQuality == GraphicObjectLayer.DrawingQualityType.PICTURE_VIEW_QUALITY)
            {
                // Only the transform for the active view receives the centroid; since both fields
                // hold one object, either assignment moves both views.
                this.pictureViewTransform.Centroid = new Vector3D(this.mDesignPlate.Plate.Centroid.X, this.mDesignPlate.Plate.Centroid.Y, this.mDesignPlate.Plate.Centroid.Z);
            }
            else
            {
                this.lineViewTransform.Centroid = new Vector3D(this.mDesignPlate.Plate.Centroid.X, this.mDesignPlate.Plate.Centroid.Y, this.mDesignPlate.Plate.Centroid.Z);
            }
            base.SetTransformation(type);

            // These change types clear both model groups, which makes the next RefreshGeometry
            // rebuild the models with the new transform.
            if (type == BaseVisual3D.ETGraphicChangeType.VisualSetDirty || type == BaseVisual3D.ETGraphicChangeType.OffsetChange || type == BaseVisual3D.ETGraphicChangeType.TransformationChange)
            {
                this.lineViewVisuals.Children.Clear();
                this.pictureViewVisuals.Children.Clear();
            }
            this.transforming = false;
        }

        /// <summary>
        /// Fills up to two text buffers: the plate name when the filter asks for it, then one
        /// result summary. addToBuffers receives a limit of 256 for these entries, and
        /// fillBufNumber tracks the buffer being filled across calls. overrideFilter forces the
        /// result summary even when the filter hides unity values.
        /// </summary>
        private void GetPlatePropertyBuffers(out string buf1, out string buf2, bool overrideFilter = false)
        {
            buf1 = "";
            buf2 = "";
            int fillBufNumber = 1;
            DesignFilter filter = DesignFilter.Filter;
            ETShowUnit units = ETShowUnit.SHOW_UNIT;
            string pre;
            if (filter.ShowPlateName)
            {
                string name = this.mDesignPlate.Plate.Name;
                this.addToBuffers(ref buf1, ref buf2, 256, ref fillBufNumber, name);
            }

            if (filter.ShowPlateUnityValue | overrideFilter)
            {
                PlateDesign check = this.mDesignPlate.Check;
                bool isX = DesignFilter.Filter.PlateReinforcingDirection == DesignFilter.ETReinforcingDirection.X;
                if (check != null)
                {
                    // In one-layer projects the top layer is always summarised and the filter's
                    // layer choice is ignored.
                    if (CB.Controller.Project.UseOneLayer)
                    {
                        if (DesignFilter.Filter.PlateResultType == DesignViewResult.SteelRequired)
                        {
                            pre = PrintAsRequiredRange(check, true, isX);
                            this.addToBuffers(ref buf1, ref buf2, 256, ref fillBufNumber, pre);
                            return;
                        }

                        if (DesignFilter.Filter.PlateResultType == DesignViewResult.ShearFactor)
                        {
                            this.ShearUnity(ref buf1, ref buf2, ref fillBufNumber, units, check);
                            return;
                        }

                        this.AddPlateDesignSteelTip(ref buf1, ref buf2, ref fillBufNumber, check, isX, true);
                        return;
                    }

                    
                    // Otherwise the filter's layer is used, inverted for downward-facing plates in
                    // the same way as in PlateNeedsSplit.
                    bool isTop = DesignFilter.Filter.PlateReinforcingLayer == DesignFilter.ETReinforcingLayer.Top;

                    if (this.mReverseLocalZ)
                    {
                        isTop = !isTop;
                    }

                    if (DesignFilter.Filter.PlateResultType == DesignViewResult.SteelRequired)
                    {
                        pre = PrintAsRequiredRange(check, isTop, isX);
                        this.addToBuffers(ref buf1, ref buf2, 256, ref fillBufNumber, pre);
                        return;
                    }

                    if (DesignFilter.Filter.PlateResultType == DesignViewResult.ShearFactor)
                    {
                        this.ShearUnity(ref buf1, ref buf2, ref fillBufNumber, units, check);
                        return;
                    }

                    this.AddPlateDesignSteelTip(ref buf1, ref buf2, ref fillBufNumber, check, isX, isTop);
                }
            }
        }

        /// <summary>
        /// Writes the minimum-to-maximum range of the plate's shear factors as unitless numbers, or
        /// "N.A." when there are none. For example, factors 0.4 and 0.9 give a range written as 0.4
        /// -&gt; 0.9 in Unit.show's formatting.
        /// </summary>
        private void ShearUnity(
          ref string buf1,
          ref string buf2,
          ref int fillBufNumber,
          ETShowUnit units,
          PlateDesign check)
        {
            string pre = "Shear Unity: N.A.";
            if (check.ShearFactors.Any<Tuple<IPoint3D, double>>())
            {
                double num1 = check.ShearFactors.Min(f => f.Item2);
                double num2 = check.ShearFactors.Max(f => f.Item2);
                pre = "Shear Unity: " + Unit.show(ETUnit.UNITLESS_UNIT, num1, ETUnitFormat.NICE_UNIT, -1, units) + " -> " + Unit.show(ETUnit.UNITLESS_UNIT, num2, ETUnitFormat.NICE_UNIT, -1, units);
            }
            this.addToBuffers(ref buf1, ref buf2, 256, ref fillBufNumber, pre);
        }

        /// <summary>
        /// Describes the chosen bar set with its area per unit width and the largest required
        /// steel, or an error message when the check failed. It passes int.MaxValue as the limit so
        /// the multi-line message goes in whole.
        /// </summary>
        private void AddPlateDesignSteelTip(
          ref string buf1,
          ref string buf2,
          ref int fillBufNumber,
          PlateDesign check,
          bool isXDirection,
          bool positiveMoment)
        {
            string pre = "Not checked";
            if (check != null)
            {
                if (check.HasError || check.DesignFailed)
                {
                    // When the check has no error object, a fixed message asks for more bar
                    // patterns or a thicker slab.
                    pre = check.Error?.FullMessage ?? "None of the available bar patterns are adequate.\nPlease include additional bar patterns or increase the concrete thickness.";
                }
                else
                {
                    ConcreteParameters concreteCriteria = CB.Controller.Project.Criteria.ConcreteCriteria;
                    SlabRebarSet slabRebarSet = check.MomentSteel(positiveMoment, isXDirection);
                    pre = slabRebarSet.Text(true) + "(" + concreteCriteria.ShowQuanityPerUnitWidth(slabRebarSet.AreaPerInch) + ")";
                    // MaxOrZero is used so a plate with no required-steel points reports a value
                    // from 0 rather than failing on an empty sequence.
                    double val = check.AsRequired(positiveMoment, isXDirection).MaxOrZero(x => x.Item2);
                    pre = pre + "\nAs Required = " + (concreteCriteria.ShowQuanityPerUnitWidth(val));
                }
            }
            this.addToBuffers(ref buf1, ref buf2, int.MaxValue, ref fillBufNumber, pre);
            // Leading spaces are trimmed from both buffers after the call to addToBuffers.
            buf1 = buf1.TrimStart(' ');
            buf2 = buf2.TrimStart(' ');
        }

        /// <summary>
        /// Builds "As Reqd. X: min -&gt; max" or the Y form from the smallest and largest required
        /// steel of the chosen layer and direction.
        /// </summary>
        private static string PrintAsRequiredRange(PlateDesign check, bool isTop, bool isX)
        {
            return PrintAsRequiredRange(isX, AsRequired(check, isTop, isX, MoreLinq.MinOrValue), AsRequired(check, isTop, isX, MoreLinq.MaxOrValue));
        }

        /// <summary>
        /// Null pairs are skipped, and the remaining areas go to the chosen extreme function with
        /// 10 as its second argument.
        /// </summary>
        private static double AsRequired(PlateDesign check, bool isTop, bool isX, Func<IEnumerable<double>, double, double> extreme)
        {
            return check.AsRequired(isTop, isX).Where(pair => pair != null).Select(pair => pair.Item2).Map(areas => extreme(areas, 10));
        }

        private static string PrintAsRequiredRange(bool isX, double asMin, double asMax)
        {
            return (isX ? "X" : "Y").Map(direction => "As Reqd. " + direction + ": " + PrintAsRequired(asMin) + " -> " + PrintAsRequired(asMax));
        }

        /// <summary>
        /// Converts an area to a quantity per unit width and formats it in the small-area unit with
        /// the unit symbol.
        /// </summary>
        private static string PrintAsRequired(double asRequired)
        {
            return CB.Controller.Project.Criteria.ConcreteCriteria.QuantityPerUnitWidth(asRequired).Map(area => Unit.show(ETUnit.AREA_SMALL_UNIT, area, ETUnitFormat.NICE_UNIT, -1, ETShowUnit.SHOW_UNIT));
        }

        /// <summary>
        /// Hover text always includes the result summary (overrideFilter is true), with the two
        /// buffers joined by a line break when the second is not empty.
        /// </summary>
        public override string FlyOverText
        {
            get
            {
                if (this.mDesignPlate.Check != null)
                {
                    string buf1;
                    string buf2;
                    this.GetPlatePropertyBuffers(out buf1, out buf2, true);
                    if (!string.IsNullOrEmpty(buf2))
                        return buf1 + "\n" + buf2;
                    return buf1;
                }
                return "Not Checked";
            }
        }

        /// <summary>
        /// Maps a provided steel area to a gradient position by matching it to the design bar
        /// steps. The steps split 0..1 into equal bands; the matching step's band centre is used,
        /// then inverted. For example, with 4 steps and a match at index 1, the band width is 0.25,
        /// so 0.25+0.125 = 0.375 and the return is 0.625. With no step within 0.01 the result is
        /// 1-0.99 = 0.01.
        /// </summary>
        private double GetSuggestedBarValueForTexture(double value)
        {
            value = CB.Controller.Project.Criteria.ConcreteCriteria.QuantityPerUnitWidth(value);

            // A failed design replaces the converted quantity with FAILED_AS before the steps are
            // matched.
            if (this.mDesignPlate.Check?.DesignFailed ?? false)
            {
                value = FAILED_AS;
            }

            // The steps are read from the application's main window, so this runs only when the
            // current main window is a MainWindow.
            IEnumerable<double> designBarSteps = ((MainWindow)System.Windows.Application.Current.MainWindow).TabbedWindowFrame.GraphicController.DesignBarSteps;
            if (designBarSteps != null && designBarSteps.Count() > 0 && designBarSteps.Any(s => s.EqualsWithTolerance(value, 0.01)))
            {
                double num = DoubleUtility.Nearest(designBarSteps, value);
                int index = designBarSteps.ToList().IndexOf(num);
                double num2 = 1.0 / designBarSteps.Count();
                value = index * num2 + num2 / 2.0;
            }
            else
            {
                value = 0.99;
            }
            return 1.0 - value;
        }

        /// <summary>
        /// Gives each position of a whole-plate mesh its raw result value, in order. Boundary-based
        /// steel values are the same for every vertex, while required steel and shear factors by
        /// plates are taken per vertex by matching location, with 0 where no result point matches.
        /// </summary>
        private List<Tuple<double, Point3D>> GetFullPlateTextures(IEnumerable<Point3D> pts)
        {
            List<Tuple<double, Point3D>> tuples = new List<Tuple<double, Point3D>>();
            PlateDesign check = this.mDesignPlate.Check;
            IEnumerable<Tuple<IPoint3D, double>> shearFactors = check.ShearFactors;
            IEnumerable<Tuple<IPoint3D, double>> tuples1 =
                  check.AsRequired(IsPositiveMoment, IsXReinforcing);

            foreach (Point3D pt in pts)
            {
                double value = 0;
                // The lookup point is built from X and Y only, through the two-argument
                // constructor.
                IPoint3D ipt = new IXRARIX.Core.Geometry.Point3D(pt.X, pt.Y);
                switch (DesignFilter.Filter.PlateResultType)
                {
                    case DesignViewResult.SteelSuggested:
                        switch (DesignFilter.Filter.PlatePatternBoundary)
                        {
                            case ReinforcingPatternBoundary.BySlab:
                                // The boundary value is computed from all positions at once, so
                                // every vertex receives the same value.
                                value = this.GetBoundaryAsValue(pts);
                                value = this.GetSuggestedBarValueForTexture(value);
                                break;
                            case ReinforcingPatternBoundary.ByColumnLines:
                                value = this.GetColumnLineAsValue(this.mPlate.Centroid);
                                value = this.GetSuggestedBarValueForTexture(value);
                                break;
                            case ReinforcingPatternBoundary.ByPlates:
                                // With no bar set for this layer and direction, 10.0 stands in for
                                // the bar area before the step mapping.
                                SlabRebarSet slabRebarSet = check.MomentSteel(IsPositiveMoment, IsXReinforcing);
                                if (slabRebarSet != null)
                                    value = slabRebarSet != null ? slabRebarSet.AreaPerInch : 10.0;
                                else
                                    value = 10.0;
                                value = this.GetSuggestedBarValueForTexture(value);
                                break;
                        }
                        break;
                    case DesignViewResult.SteelRequired:
                        switch (DesignFilter.Filter.PlatePatternBoundary)
                        {
                            case ReinforcingPatternBoundary.BySlab:
                                value = this.GetBoundaryAsValue(pts);
                                value = CB.Controller.Project.Criteria.ConcreteCriteria.QuantityPerUnitWidth(value);
                                break;
                            case ReinforcingPatternBoundary.ByColumnLines:
                                value = this.GetColumnLineAsValue(this.mPlate.Centroid);
                                value = CB.Controller.Project.Criteria.ConcreteCriteria.QuantityPerUnitWidth(value);
                                break;
                            case ReinforcingPatternBoundary.ByPlates:
                                // Several results at one location reduce to their largest value;
                                // with no match the value stays 0 and is still converted.
                                IEnumerable<Tuple<IPoint3D, double>> source = tuples1.Where(s => s.Item1.IsSameLocation(ipt));
                                if (source.Any())
                                    value = source.Select(ss => ss.Item2).Max();
                                value = CB.Controller.Project.Criteria.ConcreteCriteria.QuantityPerUnitWidth(value);
                                break;
                        }
                        break;
                    case DesignViewResult.ShearFactor:
                        // Shear factors are stored unconverted, since they are unitless.
                        IEnumerable<Tuple<IPoint3D, double>> source1 = shearFactors.Where(s => s.Item1.IsSameLocation(ipt));
                        if (source1.Any())
                            value = source1.Select(ss => ss.Item2).Max();
                        break;
                }
                tuples.Add(new Tuple<double, Point3D>(value, pt));
            }
            return tuples;
        }

        /// <summary>
        /// Same as GetFullPlateTextures for one split piece, except that the column-line value is
        /// looked up at the piece's centroid instead of the plate's, and lookup points take Z = 0.
        /// </summary>
        private List<Tuple<double, Point3D>> GetInsidePlateTextures(IEnumerable<Point3D> pts, IPolygon3D poly)
        {
            List<Tuple<double, Point3D>> tuples = new List<Tuple<double, Point3D>>();
            PlateDesign check = this.mDesignPlate.Check;
            IEnumerable<Tuple<IPoint3D, double>> shearFactors = check.ShearFactors;
            IEnumerable<Tuple<IPoint3D, double>> tuples1 =
                  check.AsRequired(IsPositiveMoment, IsXReinforcing);

            foreach (Point3D pt in pts)
            {
                double value = 0;
                var ipt = new IXRARIX.Core.Geometry.Point3D(pt.X, pt.Y, 0.0);
                switch (DesignFilter.Filter.PlateResultType)
                {
                    case DesignViewResult.SteelSuggested:
                        switch (DesignFilter.Filter.PlatePatternBoundary)
                        {
                            case ReinforcingPatternBoundary.BySlab:
                                value = this.GetBoundaryAsValue(pts);
                                value = this.GetSuggestedBarValueForTexture(value);
                                break;
                            case ReinforcingPatternBoundary.ByColumnLines:
                                value = this.GetColumnLineAsValue(poly.Centroid);
                                value = this.GetSuggestedBarValueForTexture(value);
                                break;
                            case ReinforcingPatternBoundary.ByPlates:
                                SlabRebarSet slabRebarSet = check.MomentSteel(IsPositiveMoment, IsXReinforcing);
                                if (slabRebarSet != null)
                                    value = slabRebarSet != null ? slabRebarSet.AreaPerInch : 10.0;
                                else
                                    value = 10.0;
                                value = this.GetSuggestedBarValueForTexture(value);
                                break;
                        }
                        break;
                    case DesignViewResult.SteelRequired:
                        switch (DesignFilter.Filter.PlatePatternBoundary)
                        {
                            case ReinforcingPatternBoundary.BySlab:
                                value = this.GetBoundaryAsValue(pts);
                                value = CB.Controller.Project.Criteria.ConcreteCriteria.QuantityPerUnitWidth(value);
                                break;
                            case ReinforcingPatternBoundary.ByColumnLines:
                                value = this.GetColumnLineAsValue(poly.Centroid);
                                value = CB.Controller.Project.Criteria.ConcreteCriteria.QuantityPerUnitWidth(value);
                                break;
                            case ReinforcingPatternBoundary.ByPlates:
                                IEnumerable<Tuple<IPoint3D, double>> source = tuples1.Where(s => s.Item1.IsSameLocation(ipt));
                                if (source.Any())
                                    value = source.Select(ss => ss.Item2).Max();
                                value = CB.Controller.Project.Criteria.ConcreteCriteria.QuantityPerUnitWidth(value);
                                break;
                        }
                        break;
                    case DesignViewResult.ShearFactor:
                        IEnumerable<Tuple<IPoint3D, double>> source1 = shearFactors.Where(s => s.Item1.IsSameLocation(ipt));
                        if (source1.Any())
                            value = source1.Select(ss => ss.Item2).Max();
                        break;
                }
                tuples.Add(new Tuple<double, Point3D>(value, pt));
            }
            return tuples;
        }

        /// <summary>
        /// Averages the cached steel of the slab areas that hold the given positions. If one area
        /// holds every position, only the first such area counts. For example, counts [4,2] over 4
        /// positions use only the first area, while [3,2] average both. Suggested steel reads Item1
        /// and required steel reads Item2. When no area holds any position, the division is 0/0 and
        /// gives NaN.
        /// </summary>
        private double GetBoundaryAsValue(IEnumerable<Point3D> pts)
        {
            // Filled on first use from every area that is not a hole, and reused by all plates
            // until ResetBoundaryInformation runs.
            if (BoundaryAreaResults == null)
                BoundaryAreaResults = RegionAreaOfSteel<IXRARIX.ConcreteBending.Data.Structure.Area>(Areas(), b => b.OutsideBoundary);
            Debugging.AssertCondition(BoundaryAreaResults != null && BoundaryAreaResults.Count<KeyValuePair<IXRARIX.ConcreteBending.Data.Structure.Area, Tuple<double, double>>>() > 0, "Bad boundary results ");
            List<IXRARIX.ConcreteBending.Data.Structure.Area> areaList1 = new List<IXRARIX.ConcreteBending.Data.Structure.Area>();
            List<int> intList = new List<int>();
            foreach (Point3D pt in pts)
            {
                foreach (IXRARIX.ConcreteBending.Data.Structure.Area area in CB.Controller.Project.BoundariesAt(pt.X, pt.Y))
                {
                    if (areaList1.Contains(area))
                    {
                        // areaList1 and intList are parallel lists: each position found inside an
                        // area adds one to that area's count, and repeated positions are counted
                        // again.
                        intList[areaList1.IndexOf(area)]++;
                    }
                    else
                    {
                        areaList1.Add(area);
                        intList.Add(1);
                    }
                }
            }
            List<IXRARIX.ConcreteBending.Data.Structure.Area> areaList2 = new List<IXRARIX.ConcreteBending.Data.Structure.Area>();
            // The comparison uses pts.Count(), which includes repeated positions, so an area
            // counts as "holding all" only if every listed position fell inside it.
            if (intList.Any(ac => ac == pts.Count()))
            {
                areaList2.Add(areaList1[intList.IndexOf(pts.Count())]);
            }
            else
            {
                areaList2 = areaList1;
            }
            double num = 0.0;
            foreach (IXRARIX.ConcreteBending.Data.Structure.Area key in areaList2)
            {
                if (BoundaryAreaResults.ContainsKey(key))
                {
                    Tuple<double, double> tuple = BoundaryAreaResults[key];
                    if (DesignFilter.Filter.PlateResultType == DesignViewResult.SteelSuggested)
                    {
                        num += tuple.Item1;
                    }
                    else if (DesignFilter.Filter.PlateResultType == DesignViewResult.SteelRequired)
                    {
                        num += tuple.Item2;
                    }
                }
            }
            return num / areaList2.Count();
        }

        /// <summary>
        /// Returns the cached steel of the first column-line box that contains the given point:
        /// Item1 for suggested steel, Item2 for required steel, and 0.0 when no box matches or for
        /// any other result type.
        /// </summary>
        private double GetColumnLineAsValue(IPoint3D centroid)
        {
            if (ColumnLineResults == null)
                ColumnLineResults = RegionAreaOfSteel(ColumnLineBoxes(), clb => clb);
            Debugging.AssertCondition(ColumnLineResults != null && ColumnLineResults.Count<KeyValuePair<IPolygon3D, Tuple<double, double>>>() > 0, "Bad column line results ");
            KeyValuePair<IPolygon3D, Tuple<double, double>> keyValuePair = ColumnLineResults.FirstOrDefault(res => res.Key.IsPointContained(centroid));
            // FirstOrDefault on a dictionary yields a pair with a null Value when nothing matches,
            // which is what this test catches.
            if (keyValuePair.Value != null)
            {
                Tuple<double, double> tuple = keyValuePair.Value;
                if (DesignFilter.Filter.PlateResultType == DesignViewResult.SteelSuggested)
                {
                    return tuple.Item1;
                }
                if (DesignFilter.Filter.PlateResultType == DesignViewResult.SteelRequired)
                {
                    return tuple.Item2;
                }
            }
            return 0.0;
        }

        /// <summary>
        /// Read straight from the filter, without the downward-facing inversion that the instance
        /// methods apply.
        /// </summary>
        public static bool IsXReinforcing
        {
            get
            {
                return DesignFilter.Filter.PlateReinforcingDirection == DesignFilter.ETReinforcingDirection.X;
            }
        }

        /// <summary>
        /// True when the filter selects the top layer; used as the layer argument for AsRequired
        /// and MomentSteel without the mReverseLocalZ inversion.
        /// </summary>
        public static bool IsPositiveMoment
        {
            get
            {
                return DesignFilter.Filter.PlateReinforcingLayer == DesignFilter.ETReinforcingLayer.Top;
            }
        }

        /// <summary>
        /// Drops both static caches so the next boundary or column-line lookup rebuilds them from
        /// the current project.
        /// </summary>
        public static void ResetBoundaryInformation()
        {
            BoundaryAreaResults = null;
            ColumnLineResults = null;
        }

        /// <summary>
        /// For each boundary, finds the largest provided steel among design plates overlapping it.
        /// Boundaries with nothing above zero are left out, and each kept key maps to (area
        /// provided, 0.0). For example, two overlapping plates providing 0.2 and 0.31 give (0.31,
        /// 0.0).
        /// </summary>
        private static Dictionary<T, Tuple<double, double>> RegionAreaOfSteel<T>(IEnumerable<T> boundaries, Func<T, IPolygon3D> transform)
        {
            return boundaries
                .Select(boundary => new { Key = boundary, AreaProvided = IntersectedPlates(transform(boundary)).MaxOrZero(plate => AreaProvided(plate)) })
                .Where(pair => pair.AreaProvided > 0.0)
                .Aggregate(new Dictionary<T, Tuple<double, double>>(), (dictionary, box) => dictionary.AddExpression(box.Key, Tuple.Create(box.AreaProvided, 0.0)));
        }

        /// <summary>
        /// Only the boxes of the named column-line boxes are used; null boxes are filtered out.
        /// </summary>
        private static IEnumerable<IPolygon3D> ColumnLineBoxes()
        {
            return CB.Controller.Project.ColumnLines.NamedBoxes().Select(pair => pair.Item2).Where(boundary => boundary != null);
        }

        private static IEnumerable<IXRARIX.ConcreteBending.Data.Structure.Area> Areas()
        {
            return CB.Controller.Project.Areas.Where(a => !a.IsHole);
        }

        private static IEnumerable<DesignPlate> IntersectedPlates(IPolygon3D boundary)
        {
            return CB.Controller.Project.Design.DesignPlates.Where(plate => plate.Plate.Overlaps(boundary));
        }

        /// <summary>
        /// Uses the shared filter layer and direction; a plate with no bar set counts as 10.0.
        /// </summary>
        private static double AreaProvided(DesignPlate plate)
        {
            return plate.Check.MomentSteel(IsPositiveMoment, IsXReinforcing)?.AreaPerInch ?? 10.0;
        }

        /// <summary>
        /// Finds, for each point, the column-line bounding box around it, and reports a crossing as
        /// soon as one box's first corner differs in location from the first point's box. An empty
        /// or single-point input returns false. For example, corners that all fall in one box
        /// return false, and one corner in a neighbouring box returns true.
        /// </summary>
        private bool CrossesColumnLines(IEnumerable<IPoint3D> poly)
        {
            ColumnLines columnLines = CB.Controller.Project.ColumnLines;
            IPoint3D firstCorner = null;
            foreach (IPoint3D point in poly)
            {
                IPolygon3D box = columnLines.BoundingBox(point);
                if (firstCorner == null)
                {
                    firstCorner = box.Corner(0);
                }
                else if (!firstCorner.IsSameLocation(box.Corner(0)))
                {
                    return true;
                }
            }
            return false;
        }
    }
}
