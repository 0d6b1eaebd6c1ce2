/*
 * Draws a small navigation cube with labelled faces, optional axis letters and a north arrow,
 * turns it to follow a main camera, and turns that camera when a cube part is clicked. CreateModel
 * must run first: it stores the viewport and materials, adds the shared corner, edge and face
 * models to the cube group and then calls SetupFaceText. SetupFaceText rebuilds the visible
 * content and the table that maps each cube part to a target camera orientation. SetCubeCamera
 * rotates the whole visual to match a camera direction. CheckMouseMove hit-tests the viewport and
 * highlights the part under the pointer, and CheckMouseDown reads that highlight to animate the
 * given camera toward the stored heading, attitude and bank.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ab3d.Animation;
using Ab3d.Cameras;
using Ab3d.Meshes;
using Ab3d.Utilities;
using IXRARIX.Core.Interfaces;
using IXRARIX.Core.Properties;
using IXRARIX.Data.UI;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Media3D;
using Point3D = System.Windows.Media.Media3D.Point3D;
using Vector3D = System.Windows.Media.Media3D.Vector3D;

namespace IXRARIX.UI.Graphics.Objects
{
    /// <summary>
    /// The visual's transform is a group with two slots: slot 0 scales the unit cube up or
    /// collapses it, and slot 1 holds the rotation set by SetCubeCamera. Corner, edge and face
    /// models, their materials, the axis colours and the north and axis-letter flags are static.
    /// Every instance therefore shares them, so a highlight or a CreateModel call on one instance
    /// changes what all the others draw.
    /// </summary>
    public class ViewCube : ModelVisual3D
    {
        #region Constructors and Destructors

        /// <summary>
        /// The scale of 40 turns the cube, whose corners sit at ±0.5, into a 40-unit object. Both
        /// slots start as identity so that Visibility and SetCubeCamera can later replace them by
        /// index without reordering the group.
        /// </summary>
        public ViewCube()
        {
            mCubeObjects = new Dictionary<GeometryModel3D, ViewCubeCameraPosition>();
            mModelGroup = new Model3DGroup();
            mCube = new Model3DGroup();

            mScaleTransform = new ScaleTransform3D(40, 40, 40);

            mTransformGroup = new Transform3DGroup();
            // Slot 0 holds the scale and is written by Visibility and CreateModel.
            mTransformGroup.Children.Add(Transform3D.Identity);
            // Slot 1 holds the rotation and is written by SetCubeCamera.
            mTransformGroup.Children.Add(Transform3D.Identity);

            Transform = mTransformGroup;
        }

        #endregion

        #region Public Properties

        /// <summary>
        /// Set only by CreateModel. CheckMouseMove reads the pointer position relative to it and
        /// hit-tests it, so CreateModel must run before any mouse call.
        /// </summary>
        public Viewport3D Viewport { get; private set; }

        /// <summary>
        /// Write-only. Hiding swaps slot 0 for a zero scale, which shrinks every child to a point
        /// rather than changing WPF visibility of the element. Showing puts back the shared 40-unit
        /// scale.
        /// </summary>
        public Visibility Visibility
        {
            set
            {
                mTransformGroup.Children[0] = value == Visibility.Visible
                    ? mScaleTransform
                    : new ScaleTransform3D(0, 0, 0);
            }
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Order matters here. The camera-target table is built before the parts are added, then
        /// the scale is applied, and SetupFaceText runs last. It replaces the model group filled
        /// just above with a fresh one that carries the labels. The text, needCube and needAxes
        /// arguments pass straight through to SetupFaceText.
        /// </summary>
        public void CreateModel(
            Viewport3D viewport,
            Cartesian verticalDirection,
            NorthAxis northAxis,
            SolidColorBrush surfaceColor,
            SolidColorBrush highlightColor,
            Color xColor,
            Color yColor,
            Color zColor,
            bool useNorth = false,
            string topFaceText = "Top",
            string botFaceText = "Bottom",
            bool needCube = true,
            bool needAxes = true)
        {
            Viewport = viewport;
            // Both materials are static, so the most recent CreateModel call on any instance
            // decides the surface and highlight colours for all of them.
            SurfaceMaterial = new DiffuseMaterial(surfaceColor);
            HighLightMaterial = new DiffuseMaterial(highlightColor);
            // The face models are built during type initialization, before SurfaceMaterial has any
            // value, so their material is set here. UnHighlightAllObjects later restores faces to
            // this same material.
            Faces.Values.ToList().ForEach(s => s.Material = SurfaceMaterial);
            XColor = xColor;
            YColor = yColor;
            ZColor = zColor;
            UseNorth = useNorth;

            // Builds mCubeObjects so that the parts added below can be matched to camera targets.
            // SetupFaceText builds it again with the same arguments.
            UpdateCubeCamera(verticalDirection, northAxis);
            // These are the same static model objects for every instance. Corners go in first,
            // then edges, then faces.
            Corners.Values.ToList().ForEach(c => mCube.Children.Add(c));
            Sides.Values.ToList().ForEach(l => mCube.Children.Add(l));
            Faces.Values.ToList().ForEach(s => mCube.Children.Add(s));

            // Puts the 40-unit scale back in slot 0, undoing any earlier hide done through
            // Visibility.
            mTransformGroup.Children[0] = mScaleTransform;

            // This group is discarded by SetupFaceText below, which adds mCube to a new group of
            // its own.
            mModelGroup.Children.Add(mCube);
            Content = mModelGroup;

            SetupFaceText(verticalDirection, northAxis, topFaceText, botFaceText, needCube, needAxes);
        }

        /// <summary>
        /// Replaces the visual's content with a new group holding, as requested, the cube, the face
        /// labels, the coordinate axes with their letters, and the north arrow. Calling it again
        /// rebuilds everything except the shared cube parts.
        /// </summary>
        public void SetupFaceText(Cartesian verticalDirection, NorthAxis northAxis, string topFaceText = "Top",
            string botFaceText = "Bottom", bool needCube = true, bool needAxes = true)
        {
            // Rebuilds the camera-target table from scratch. The new position objects start with
            // IsHighlighted false.
            UpdateCubeCamera(verticalDirection, northAxis);

            // A static flag read by UpdateAxisLetters. When it is false, later SetCubeCamera calls
            // leave the letters untouched.
            UseAxisLetters = needAxes;

            // A new group is needed because the label, axis and arrow models added below would
            // otherwise pile up on top of those from the previous call.
            mModelGroup = new Model3DGroup();
            Content = mModelGroup;

            // Without the cube, none of the face labels and no north arrow are added; only the
            // axes and their letters can remain.
            if (needCube)
            {
                mModelGroup.Children.Add(mCube);
            }
            
            var xDir = new Vector3D();
            var yDir = new Vector3D();
            // The vertical axis becomes yDir, and xDir is a second axis at right angles to it.
            // Together they give the label planes and, through their cross product, the third
            // axis.
            switch (verticalDirection)
            {
                case Cartesian.Y:
                    yDir = new Vector3D(0, 1, 0);
                    xDir = new Vector3D(1, 0, 0);
                    break;
                case Cartesian.X:
                    yDir = new Vector3D(1, 0, 0);
                    xDir = new Vector3D(0, 0, 1);
                    break;
                case Cartesian.Z:
                    yDir = new Vector3D(0, 0, 1);
                    xDir = new Vector3D(1, 0, 0);
                    break;
                default:
                    throw new ArgumentOutOfRangeException(nameof(verticalDirection),
                        string.Format(Resources.AddedANewEnumValue, nameof(Cartesian)));
            }

            // norm = xDir × yDir is perpendicular to both. It is (0,0,1) when Y is vertical,
            // (0,1,0) when X is vertical and (0,-1,0) when Z is vertical. The "Front" and "Back"
            // labels sit on the faces along it.
            var norm = Vector3D.CrossProduct(xDir, yDir);
            // Corners lie at ±0.5, so 0.55 puts each label 0.05 outside its face, just in front of
            // the surface it names.
            const double placementFactor = 0.55;
            
            // There are six label anchors, one per face: ±norm, ±yDir and ±xDir, each scaled by
            // 0.55. With Y vertical, topFace is (0,0,0.55) and textUp is (0,0.55,0).
            var topFace = new Point3D(norm.X * placementFactor, norm.Y * placementFactor, norm.Z * placementFactor);

            var botFace = new Point3D(-norm.X * placementFactor, -norm.Y * placementFactor, -norm.Z * placementFactor);

            var textUp = new Point3D(yDir.X * placementFactor, yDir.Y * placementFactor, yDir.Z * placementFactor);

            var textDown = new Point3D(-yDir.X * placementFactor, -yDir.Y * placementFactor, -yDir.Z * placementFactor);

            var textRight = new Point3D(xDir.X * placementFactor, xDir.Y * placementFactor, xDir.Z * placementFactor);

            var textLeft = new Point3D(-xDir.X * placementFactor, -xDir.Y * placementFactor, -xDir.Z * placementFactor);

            if (needCube)
                
            {
                // Each label gets a baseline and an up vector that lie in its face. Text reverses
                // the baseline when needed so that the text's front side faces away from the cube.
                // The value 0.33 is the font size in cube units.
                mModelGroup.Children.Add(Text("Front", TextBrush, 2.5, 0.33, topFace, xDir, yDir));
                mModelGroup.Children.Add(Text("Back", TextBrush, 2.5, 0.33, botFace, -xDir, yDir));
                mModelGroup.Children.Add(Text("Right", TextBrush, 2.5, 0.33, textRight, -norm, yDir));
                mModelGroup.Children.Add(Text("Left", TextBrush, 2.5, 0.33, textLeft, -norm, yDir));
                // The bottom label uses norm as its up vector, while the four side labels use
                // yDir.
                mModelGroup.Children.Add(Text(botFaceText, TextBrush, 2.5, 0.33, textDown, -xDir, norm));  
            }

            

            // The top label and the north arrow both align to this vector, so the text on the top
            // face has its up pointing north.
            var northReference = NorthDirection(northAxis);
            
            // This is the baseline of the top label, perpendicular to both the vertical and north.
            // With Y vertical and north +Z, (0,1,0) × (0,0,1) = (1,0,0). A north axis parallel to
            // the vertical gives a zero vector here.
            var northDirectionXReference = Vector3D.CrossProduct(yDir, northReference);

            // The arrow is 0.8 long and passes through the top label anchor. It runs from 0.4
            // behind it along north (this point) to 0.4 ahead (northStart), where the head is
            // drawn. With Y vertical and north +Z, it goes from (0,0.55,-0.4) to (0,0.55,0.4).
            var north = new Point3D(textUp.X, textUp.Y, textUp.Z);
            north.X -= 0.4 * northReference.X;
            north.Y -= 0.4 * northReference.Y;
            north.Z -= 0.4 * northReference.Z;

            var northStart = new Point3D(textUp.X, textUp.Y, textUp.Z);
            northStart.X += 0.4 * northReference.X;
            northStart.Y += 0.4 * northReference.Y;
            northStart.Z += 0.4 * northReference.Z;

            if (needCube)
                mModelGroup.Children.Add(Text(topFaceText, TextBrush, 2.5, 0.33, textUp, northDirectionXReference, northReference));

            // Axes and letters are added only when needAxes is true, which matches the
            // UseAxisLetters flag set above.
            if (needAxes)
            {
                var coordinateAxisSystem = new UnitCoordinateAxisSystem(1.4, 0.14, false, XColor, YColor, ZColor, this, 3, 0, 0, 0);
                mModelGroup.Children.Add(coordinateAxisSystem.ModelGroup);

                // Places the letters for a view looking along (0,0,-1) with Y up, so they are
                // readable before any SetCubeCamera call.
                UpdateAxisLetters(new Vector3D(0, 0, -1), new Vector3D(0, 1, 0));
            }

            // UseNorth is static and set by CreateModel. The arrow appears only when the latest
            // CreateModel asked for it and the cube is shown.
            if (UseNorth && needCube)
            {
                var arrow = Arrow(north, northStart, 0.105, TextBrush, yDir);
                mModelGroup.Children.Add(arrow);
            }
        }

        /// <summary>
        /// Builds an orthonormal frame from the camera: wt points back toward the viewer, u = up ×
        /// wt is screen right, and v = wt × u is the true up, perpendicular to both. The matrix has
        /// u, v and wt as its columns, so under WPF's row-vector convention a point p maps to (p·u,
        /// p·v, p·wt). Example: look (0,0,-1) and up (0,1,0) give wt (0,0,1), u (1,0,0), v (0,1,0)
        /// and the identity matrix. upDirection must not be parallel to lookDirection, or u has
        /// zero length.
        /// </summary>
        public void SetCubeCamera(Vector3D lookDirection, Vector3D upDirection)
        {
            var wt = -lookDirection;
            wt.Normalize();
            var u = Vector3D.CrossProduct(upDirection, wt);
            u.Normalize();
            var v = Vector3D.CrossProduct(wt, u);

            var rotationTransform = new MatrixTransform3D(new Matrix3D(u.X, v.X, wt.X, 0, u.Y, v.Y, wt.Y, 0, u.Z, v.Z,
                wt.Z, 0, 0, 0, 0, 1));

            // Replaces only slot 1 and leaves the visibility scale in slot 0 as it is. The group
            // applies the scale first and the rotation second.
            mTransformGroup.Children[1] = rotationTransform;

            // The letters are rebuilt from the same vectors so they keep facing the viewer after
            // the rotation.
            UpdateAxisLetters(lookDirection, upDirection);
        }

        /// <summary>
        /// Picks the camera-target table for the chosen vertical axis. In each table, the view onto
        /// the top face uses north as its up vector, so that view puts north at the top of the
        /// screen.
        /// </summary>
        private void UpdateCubeCamera(Cartesian verticalDirection, NorthAxis northAxis)
        {
            var north = NorthDirection(northAxis);
            switch (verticalDirection)
            {
                case Cartesian.X:

                    mCubeObjects = GetXCube(north);

                    break;

                case Cartesian.Y:

                    mCubeObjects = GetYCube(north);

                    break;

                case Cartesian.Z:

                    mCubeObjects = GetZCube(north);

                    break;

                default:

                    throw new ArgumentOutOfRangeException(nameof(verticalDirection),
                        string.Format(Resources.AddedANewEnumValue, nameof(Cartesian)));
            }
        }

        /// <summary>
        /// Maps each of the six NorthAxis values to a unit vector along that axis. Any other value
        /// throws.
        /// </summary>
        private static Vector3D NorthDirection(NorthAxis north)
        {
            switch (north)
            {
                case NorthAxis.PlusX:
                    return new Vector3D(1, 0, 0);
                case NorthAxis.MinusX:
                    return new Vector3D(-1, 0, 0);
                case NorthAxis.PlusY:
                    return new Vector3D(0, 1, 0);
                case NorthAxis.MinusY:
                    return new Vector3D(0, -1, 0);
                case NorthAxis.PlusZ:
                    return new Vector3D(0, 0, 1);
                case NorthAxis.MinusZ:
                    return new Vector3D(0, 0, -1);
                default:
                    throw new ArgumentOutOfRangeException(nameof(north),
                        string.Format(Resources.AddedANewEnumValue, nameof(NorthAxis)));
            }
        }

        #endregion

        #region Private Properties

        /// <summary>
        /// Maps each shared part model from Corners, Sides and Faces to the camera target it stands
        /// for. HitTestResultCall looks hit models up in it. UpdateCubeCamera replaces it.
        /// </summary>
        private IReadOnlyDictionary<GeometryModel3D, ViewCubeCameraPosition> mCubeObjects;
        /// <summary>
        /// Root of the visual's content. SetupFaceText replaces it, and UpdateAxisLetters adds the
        /// letters to whichever group is current.
        /// </summary>
        private Model3DGroup mModelGroup;
        /// <summary>
        /// Static and unset until CreateModel, so it is null before the first call and shared by
        /// all instances after it.
        /// </summary>
        private static DiffuseMaterial SurfaceMaterial;
        private static DiffuseMaterial HighLightMaterial;
        /// <summary>
        /// Base colours: gray for corners and dark gray for edges. UnHighlightAllObjects restores
        /// these.
        /// </summary>
        private static readonly DiffuseMaterial CornerMaterial = new DiffuseMaterial(Brushes.Gray);
        private static readonly DiffuseMaterial LineMaterial = new DiffuseMaterial(Brushes.DarkGray);

        /// <summary>
        /// Holds the 26 shared part models (8 corners, 12 edges, 6 faces) added by CreateModel.
        /// SetupFaceText includes it in the content only when needCube is true.
        /// </summary>
        private readonly Model3DGroup mCube;
        /// <summary>
        /// Created on first use, then emptied and refilled on each UpdateAxisLetters call. The same
        /// group object holds the three letters for the life of the instance.
        /// </summary>
        private Model3DGroup mAxisLetters;
        private readonly ScaleTransform3D mScaleTransform;
        private readonly Transform3DGroup mTransformGroup;

        private static readonly SolidColorBrush TextBrush = new SolidColorBrush(Colors.Black);
        /// <summary>
        /// Axis colours, static and set by CreateModel. They are read by both the axes model and
        /// the letters.
        /// </summary>
        private static Color XColor;
        private static Color YColor;
        private static Color ZColor;

        /// <summary>
        /// Static, so one CreateModel call decides whether any instance draws the north arrow in
        /// later SetupFaceText calls.
        /// </summary>
        private static bool UseNorth = false;
        /// <summary>
        /// Static and set by SetupFaceText. It gates every UpdateAxisLetters call.
        /// </summary>
        private static bool UseAxisLetters = true;

        #endregion

        #region Properties

        /// <summary>
        /// Stored by CheckMouseDown and then read and animated by StartRotation and StartAnimation.
        /// It is null until the first accepted click.
        /// </summary>
        private TargetPositionCamera mTargetPositionCamera;

        /// <summary>
        /// Written by HitTestResultCall with the part found by the hit test, and overwritten by
        /// CheckMouseDown with the highlighted part.
        /// </summary>
        private ViewCubeCameraPosition mHitObject;

        #endregion

        #region Private Methods

        /// <summary>
        /// Rebuilds the three coloured axis letters. Each letter sits 1.05 out along its own axis
        /// and -0.55 on the other two. Its baseline is look × up; with wt = -look and u = up × wt
        /// from SetCubeCamera, that baseline is parallel to u, which the rotation maps to screen x.
        /// The default call with (0,0,-1) and (0,1,0) gives baseline (1,0,0).
        /// </summary>
        private void UpdateAxisLetters(Vector3D lookDirection, Vector3D upDirection)
        {
            if (!UseAxisLetters)
            {
                return;
            }

            // The letters group is reused rather than recreated, so the Contains check below can
            // tell whether it is already part of the current model group.
            if (mAxisLetters == null)
            {
                mAxisLetters = new Model3DGroup();
            }
            else
            {
                mAxisLetters.Children.Clear();
            }

            // SetupFaceText swaps in a new mModelGroup, so the existing letters group must be
            // added again after each rebuild.
            if (!mModelGroup.Children.Contains(mAxisLetters))
            {
                mModelGroup.Children.Add(mAxisLetters);
            }

            var normal = Vector3D.CrossProduct(lookDirection, upDirection);

            // pointZAway false skips Text's outward flip, so each letter is oriented only by the
            // camera vectors.
            var xAxisText = Text("X", new SolidColorBrush(XColor), 2.5, 0.33, new Point3D(1.05, -0.55, -0.55), normal,
                upDirection, false);
            
            var yAxisText = Text("Y", new SolidColorBrush(YColor), 2.5, 0.33, new Point3D(-0.55, 1.05, -0.55), normal,
                upDirection, false);

            var zAxisText = Text("Z", new SolidColorBrush(ZColor), 2.5, 0.33, new Point3D(-0.55, -0.55, 1.05), normal,
                upDirection, false);

            mAxisLetters.Children.Add(yAxisText);
            mAxisLetters.Children.Add(xAxisText);
            mAxisLetters.Children.Add(zAxisText);
        }

        /// <summary>
        /// Camera targets when X is vertical. Each look vector is the part's own position negated,
        /// so the camera looks at the part from outside the cube. Corner 1 at (0.5,0.5,0.5) is seen
        /// along (-1,-1,-1), and the +X face is seen along (-1,0,0). ViewCubeCameraPosition turns
        /// each look and up pair into heading, attitude and bank once. The +X face uses north as
        /// its up.
        /// </summary>
        private static IReadOnlyDictionary<GeometryModel3D, ViewCubeCameraPosition> GetXCube(Vector3D topFaceUp)
        {
            return new Dictionary<GeometryModel3D, ViewCubeCameraPosition>
            {
                [Faces[CubeFace.PlusX]] = new ViewCubeCameraPosition("+X Face", new Vector3D(-1, 0, 0), topFaceUp),
                [Faces[CubeFace.PlusY]] =
                    new ViewCubeCameraPosition("+Y Face", new Vector3D(0, -1, 0), new Vector3D(1, 0, 0)),
                [Faces[CubeFace.PlusZ]] =
                    new ViewCubeCameraPosition("+Z Face", new Vector3D(0, 0, -1), new Vector3D(1, 0, 0)),
                [Faces[CubeFace.MinusX]] = new ViewCubeCameraPosition("-X Face", new Vector3D(1, 0, 0),
                    new Vector3D(0, 1, 0)),
                [Faces[CubeFace.MinusY]] =
                    new ViewCubeCameraPosition("-Y Face", new Vector3D(0, 1, 0), new Vector3D(1, 0, 0)),
                [Faces[CubeFace.MinusZ]] =
                    new ViewCubeCameraPosition("-Z Face", new Vector3D(0, 0, 1), new Vector3D(1, 0, 0)),

                [Corners[CubeCorner.One]] =
                    new ViewCubeCameraPosition("Corner 1", new Vector3D(-1, -1, -1), new Vector3D(1, -1, -1)),
                [Corners[CubeCorner.Two]] =
                    new ViewCubeCameraPosition("Corner 2", new Vector3D(-1, 1, -1), new Vector3D(1, 1, -1)),
                [Corners[CubeCorner.Three]] =
                    new ViewCubeCameraPosition("Corner 3", new Vector3D(-1, 1, 1), new Vector3D(1, 1, 1)),
                [Corners[CubeCorner.Four]] =
                    new ViewCubeCameraPosition("Corner 4", new Vector3D(-1, -1, 1), new Vector3D(1, -1, 1)),
                [Corners[CubeCorner.Five]] =
                    new ViewCubeCameraPosition("Corner 5", new Vector3D(1, -1, 1), new Vector3D(1, 0, 0)),
                [Corners[CubeCorner.Six]] =
                    new ViewCubeCameraPosition("Corner 6", new Vector3D(1, 1, 1), new Vector3D(1, 0, 0)),
                [Corners[CubeCorner.Seven]] =
                    new ViewCubeCameraPosition("Corner 7", new Vector3D(1, 1, -1), new Vector3D(1, 0, 0)),
                [Corners[CubeCorner.Eight]] =
                    new ViewCubeCameraPosition("Corner 8", new Vector3D(1, -1, -1), new Vector3D(1, 0, 0)),
                [Sides[CubeSide.OneTwo]] =
                    new ViewCubeCameraPosition("Line 1_2", new Vector3D(-1, 0, -1), new Vector3D(1, 0, -1)),
                [Sides[CubeSide.TwoSeven]] =
                    new ViewCubeCameraPosition("Line 2_7", new Vector3D(0, 1, -1), new Vector3D(1, 0, 0)),
                [Sides[CubeSide.SevenEight]] =
                    new ViewCubeCameraPosition("Line 7_8", new Vector3D(1, 0, -1), new Vector3D(1, 0, 1)),
                [Sides[CubeSide.OneEight]] =
                    new ViewCubeCameraPosition("Line 1_8", new Vector3D(0, -1, -1), new Vector3D(1, 0, 0)),
                [Sides[CubeSide.ThreeFour]] =
                    new ViewCubeCameraPosition("Line 3_4", new Vector3D(-1, 0, 1), new Vector3D(1, 0, 1)),
                [Sides[CubeSide.FourFive]] =
                    new ViewCubeCameraPosition("Line 4_5", new Vector3D(0, -1, 1), new Vector3D(1, 0, 0)),
                [Sides[CubeSide.FiveSix]] =
                    new ViewCubeCameraPosition("Line 5_6", new Vector3D(1, 0, 1), new Vector3D(1, 0, -1)),
                [Sides[CubeSide.ThreeSix]] =
                    new ViewCubeCameraPosition("Line 3_6", new Vector3D(0, 1, 1), new Vector3D(1, 0, 0)),
                [Sides[CubeSide.FourOne]] =
                    new ViewCubeCameraPosition("Line 4_1", new Vector3D(-1, -1, 0), new Vector3D(1, -1, 0)),
                [Sides[CubeSide.TwoThree]] =
                    new ViewCubeCameraPosition("Line 2_3", new Vector3D(-1, 1, 0), new Vector3D(1, 1, 0)),
                [Sides[CubeSide.SixSeven]] =
                    new ViewCubeCameraPosition("Line 6_7", new Vector3D(1, 1, 0), new Vector3D(1, -1, 0)),
                [Sides[CubeSide.EightFive]] =
                    new ViewCubeCameraPosition("Line 8_5", new Vector3D(1, -1, 0), new Vector3D(1, 1, 0))
            };
        }

        /// <summary>
        /// Same layout for Y vertical. Most up vectors are (0,1,0). The +Y face uses north, the -Y
        /// face uses (0,0,1), and several edges use tilted ups such as (0,1,1).
        /// </summary>
        private static IReadOnlyDictionary<GeometryModel3D, ViewCubeCameraPosition> GetYCube(Vector3D topFaceUp)
        {
            return new Dictionary<GeometryModel3D, ViewCubeCameraPosition>
            {
                [Faces[CubeFace.PlusX]] =
                    new ViewCubeCameraPosition("+X Face", new Vector3D(-1, 0, 0), new Vector3D(0, 1, 0)),
                [Faces[CubeFace.PlusY]] = new ViewCubeCameraPosition("+Y Face", new Vector3D(0, -1, 0), topFaceUp),
                [Faces[CubeFace.PlusZ]] =
                    new ViewCubeCameraPosition("+Z Face", new Vector3D(0, 0, -1), new Vector3D(0, 1, 0)),
                [Faces[CubeFace.MinusX]] =
                    new ViewCubeCameraPosition("-X Face", new Vector3D(1, 0, 0), new Vector3D(0, 1, 0)),
                [Faces[CubeFace.MinusY]] =
                    new ViewCubeCameraPosition("-Y Face", new Vector3D(0, 1, 0), new Vector3D(0, 0, 1)),
                [Faces[CubeFace.MinusZ]] =
                    new ViewCubeCameraPosition("-Z Face", new Vector3D(0, 0, 1), new Vector3D(0, 1, 0)),
                [Corners[CubeCorner.One]] =
                    new ViewCubeCameraPosition("Corner 1", new Vector3D(-1, -1, -1), new Vector3D(0, 1, 0)),
                [Corners[CubeCorner.Two]] =
                    new ViewCubeCameraPosition("Corner 2", new Vector3D(-1, 1, -1), new Vector3D(0, 1, 0)),
                [Corners[CubeCorner.Three]] =
                    new ViewCubeCameraPosition("Corner 3", new Vector3D(-1, 1, 1), new Vector3D(0, 1, 0)),
                [Corners[CubeCorner.Four]] =
                    new ViewCubeCameraPosition("Corner 4", new Vector3D(-1, -1, 1), new Vector3D(0, 1, 0)),
                [Corners[CubeCorner.Five]] =
                    new ViewCubeCameraPosition("Corner 5", new Vector3D(1, -1, 1), new Vector3D(0, 1, 0)),
                [Corners[CubeCorner.Six]] =
                    new ViewCubeCameraPosition("Corner 6", new Vector3D(1, 1, 1), new Vector3D(0, 1, 0)),
                [Corners[CubeCorner.Seven]] =
                    new ViewCubeCameraPosition("Corner 7", new Vector3D(1, 1, -1), new Vector3D(0, 1, 0)),
                [Corners[CubeCorner.Eight]] =
                    new ViewCubeCameraPosition("Corner 8", new Vector3D(1, -1, -1), new Vector3D(0, 1, 0)),
                [Sides[CubeSide.OneTwo]] =
                    new ViewCubeCameraPosition("Line 1_2", new Vector3D(-1, 0, -1), new Vector3D(0, 1, 0)),
                [Sides[CubeSide.TwoSeven]] =
                    new ViewCubeCameraPosition("Line 2_7", new Vector3D(0, 1, -1), new Vector3D(0, 1, 1)),
                [Sides[CubeSide.SevenEight]] =
                    new ViewCubeCameraPosition("Line 7_8", new Vector3D(1, 0, -1), new Vector3D(0, 1, 0)),
                [Sides[CubeSide.OneEight]] =
                    new ViewCubeCameraPosition("Line 1_8", new Vector3D(0, -1, -1), new Vector3D(0, 1, -1)),
                [Sides[CubeSide.ThreeFour]] =
                    new ViewCubeCameraPosition("Line 3_4", new Vector3D(-1, 0, 1), new Vector3D(0, 1, 0)),
                [Sides[CubeSide.FourFive]] =
                    new ViewCubeCameraPosition("Line 4_5", new Vector3D(0, -1, 1), new Vector3D(0, 1, 1)),
                [Sides[CubeSide.FiveSix]] =
                    new ViewCubeCameraPosition("Line 5_6", new Vector3D(1, 0, 1), new Vector3D(0, 1, 0)),
                [Sides[CubeSide.ThreeSix]] =
                    new ViewCubeCameraPosition("Line 3_6", new Vector3D(0, 1, 1), new Vector3D(0, 1, -1)),
                [Sides[CubeSide.FourOne]] =
                    new ViewCubeCameraPosition("Line 4_1", new Vector3D(-1, -1, 0), new Vector3D(-1, 1, 0)),
                [Sides[CubeSide.TwoThree]] =
                    new ViewCubeCameraPosition("Line 2_3", new Vector3D(-1, 1, 0), new Vector3D(1, 1, 0)),
                [Sides[CubeSide.SixSeven]] =
                    new ViewCubeCameraPosition("Line 6_7", new Vector3D(1, 1, 0), new Vector3D(-1, 1, 0)),
                [Sides[CubeSide.EightFive]] =
                    new ViewCubeCameraPosition("Line 8_5", new Vector3D(1, -1, 0), new Vector3D(1, 1, 0))
            };
        }

        /// <summary>
        /// Same layout for Z vertical. Side views mostly use (0,0,1) as up. The +Z face uses north
        /// and the -Z face uses (0,-1,0).
        /// </summary>
        private static IReadOnlyDictionary<GeometryModel3D, ViewCubeCameraPosition> GetZCube(Vector3D topFaceUp)
        {
            return new Dictionary<GeometryModel3D, ViewCubeCameraPosition>
            {
                [Faces[CubeFace.PlusX]] =
                    new ViewCubeCameraPosition("+X Face", new Vector3D(-1, 0, 0), new Vector3D(0, 0, 1)),
                [Faces[CubeFace.PlusY]] =
                    new ViewCubeCameraPosition("+Y Face", new Vector3D(0, -1, 0), new Vector3D(0, 0, 1)),
                [Faces[CubeFace.PlusZ]] = new ViewCubeCameraPosition("+Z Face", new Vector3D(0, 0, -1), topFaceUp),
                [Faces[CubeFace.MinusX]] =
                    new ViewCubeCameraPosition("-X Face", new Vector3D(1, 0, 0), new Vector3D(0, 0, 1)),
                [Faces[CubeFace.MinusY]] =
                    new ViewCubeCameraPosition("-Y Face", new Vector3D(0, 1, 0), new Vector3D(0, 0, 1)),
                [Faces[CubeFace.MinusZ]] =
                    new ViewCubeCameraPosition("-Z Face", new Vector3D(0, 0, 1), new Vector3D(0, -1, 0)),
                [Corners[CubeCorner.One]] =
                    new ViewCubeCameraPosition("Corner 1", new Vector3D(-1, -1, -1), new Vector3D(-1, -1, 1)),
                [Corners[CubeCorner.Two]] =
                    new ViewCubeCameraPosition("Corner 2", new Vector3D(-1, 1, -1), new Vector3D(-1, 1, 1)),
                [Corners[CubeCorner.Three]] =
                    new ViewCubeCameraPosition("Corner 3", new Vector3D(-1, 1, 1), new Vector3D(0, 0, 1)),
                [Corners[CubeCorner.Four]] =
                    new ViewCubeCameraPosition("Corner 4", new Vector3D(-1, -1, 1), new Vector3D(0, 0, 1)),
                [Corners[CubeCorner.Five]] =
                    new ViewCubeCameraPosition("Corner 5", new Vector3D(1, -1, 1), new Vector3D(0, 0, 1)),
                [Corners[CubeCorner.Six]] =
                    new ViewCubeCameraPosition("Corner 6", new Vector3D(1, 1, 1), new Vector3D(0, 0, 1)),
                [Corners[CubeCorner.Seven]] =
                    new ViewCubeCameraPosition("Corner 7", new Vector3D(1, 1, -1), new Vector3D(1, 1, 1)),
                [Corners[CubeCorner.Eight]] =
                    new ViewCubeCameraPosition("Corner 8", new Vector3D(1, -1, -1), new Vector3D(1, -1, 1)),
                [Sides[CubeSide.OneTwo]] =
                    new ViewCubeCameraPosition("Line 1_2", new Vector3D(-1, 0, -1), new Vector3D(-1, 0, 1)),
                [Sides[CubeSide.TwoSeven]] =
                    new ViewCubeCameraPosition("Line 2_7", new Vector3D(0, 1, -1), new Vector3D(0, 1, 1)),
                [Sides[CubeSide.SevenEight]] =
                    new ViewCubeCameraPosition("Line 7_8", new Vector3D(1, 0, -1), new Vector3D(1, 0, 1)),
                [Sides[CubeSide.OneEight]] =
                    new ViewCubeCameraPosition("Line 1_8", new Vector3D(0, -1, -1), new Vector3D(0, -1, 1)),
                [Sides[CubeSide.ThreeFour]] =
                    new ViewCubeCameraPosition("Line 3_4", new Vector3D(-1, 0, 1), new Vector3D(1, 0, 1)),
                [Sides[CubeSide.FourFive]] =
                    new ViewCubeCameraPosition("Line 4_5", new Vector3D(0, -1, 1), new Vector3D(0, 1, 1)),
                [Sides[CubeSide.FiveSix]] =
                    new ViewCubeCameraPosition("Line 5_6", new Vector3D(1, 0, 1), new Vector3D(-1, 0, 1)),
                [Sides[CubeSide.ThreeSix]] =
                    new ViewCubeCameraPosition("Line 3_6", new Vector3D(0, 1, 1), new Vector3D(0, -1, 1)),
                [Sides[CubeSide.FourOne]] =
                    new ViewCubeCameraPosition("Line 4_1", new Vector3D(-1, -1, 0), new Vector3D(0, 0, 1)),
                [Sides[CubeSide.TwoThree]] =
                    new ViewCubeCameraPosition("Line 2_3", new Vector3D(-1, 1, 0), new Vector3D(0, 0, 1)),
                [Sides[CubeSide.SixSeven]] =
                    new ViewCubeCameraPosition("Line 6_7", new Vector3D(1, 1, 0), new Vector3D(0, 0, 1)),
                [Sides[CubeSide.EightFive]] =
                    new ViewCubeCameraPosition("Line 8_5", new Vector3D(1, -1, 0), new Vector3D(0, 0, 1))
            };
        }

        /// <summary>
        /// A sphere of radius 0.07 and 10 segments at the given corner, using the shared gray
        /// corner material.
        /// </summary>
        private static GeometryModel3D Corner(Point3D location)
        {
            return new GeometryModel3D
            {
                Geometry = new SphereMesh3D(location, 0.07, 10).Geometry,
                Material = CornerMaterial
            };
        }

        /// <summary>
        /// Builds a flat quad from two triangles, a-b-c and c-d-a. Positions are listed per
        /// triangle (six of them, with c and a repeated) and indexed 0 to 5 in order, so each
        /// vertex carries the one normal given. The order of a, b, c sets which side is the front.
        /// For the +X face, (b−a)×(c−a) = (1,0,0), which matches its normal.
        /// </summary>
        private static GeometryModel3D Surface(Point3D a, Point3D b, Point3D c, Point3D d, Vector3D normal)
        {
            var myMeshGeometry3D = new MeshGeometry3D();

            myMeshGeometry3D.Positions.Add(a);
            myMeshGeometry3D.Positions.Add(b);
            myMeshGeometry3D.Positions.Add(c);
            myMeshGeometry3D.Positions.Add(c);
            myMeshGeometry3D.Positions.Add(d);
            myMeshGeometry3D.Positions.Add(a);

            myMeshGeometry3D.TriangleIndices.Add(0);
            myMeshGeometry3D.TriangleIndices.Add(1);
            myMeshGeometry3D.TriangleIndices.Add(2);
            myMeshGeometry3D.TriangleIndices.Add(3);
            myMeshGeometry3D.TriangleIndices.Add(4);
            myMeshGeometry3D.TriangleIndices.Add(5);

            myMeshGeometry3D.Normals.Add(normal);
            myMeshGeometry3D.Normals.Add(normal);
            myMeshGeometry3D.Normals.Add(normal);
            myMeshGeometry3D.Normals.Add(normal);
            myMeshGeometry3D.Normals.Add(normal);
            myMeshGeometry3D.Normals.Add(normal);

            return new GeometryModel3D
            {
                Geometry = myMeshGeometry3D,
                Material = SurfaceMaterial
            };
        }

        /// <summary>
        /// An edge rod with the shared dark gray line material.
        /// </summary>
        private static GeometryModel3D Line(Point3D start, Point3D end, double thickness)
        {
            return Line(start, end, thickness, LineMaterial);
        }

        /// <summary>
        /// Sweeps a profile from start to end. Two sections, at 0 and at 1, both with radius
        /// thickness/2, make a straight rod, and 3 segments give it a triangular cross-section.
        /// Cube edges and arrow strokes both use this.
        /// </summary>
        private static GeometryModel3D Line(Point3D start, Point3D end, double thickness, Material material)
        {
            var lathe = new LatheMesh3D(start, end,
                new[] {new LatheSection(0, thickness / 2, true), new LatheSection(1, thickness / 2, true)}, 3);

            return new GeometryModel3D
            {
                Geometry = lathe.Geometry,
                Material = material
            };
        }

        /// <summary>
        /// Builds a flat text model centred at center. The matrix rows are direction, up and right
        /// = direction × up, so the text's local x maps to direction, y to up and z to right. With
        /// pointZAway, if right points toward the cube centre (a negative dot product with center),
        /// direction is reversed so that right points outward. Example: "Left" at (-0.55,0,0) with
        /// direction (0,0,-1) and up (0,1,0) gives right (1,0,0) and a dot of -0.55. Direction then
        /// becomes (0,0,1) and right becomes (-1,0,0).
        /// </summary>
        protected Model3D Text(string text, SolidColorBrush brush, double thickness, double height, Point3D center,
            Vector3D direction, Vector3D up, bool pointZAway = true)
        {
            var model = new PlanarText
            {
                FontFamily = new FontFamily("Times New Roman"),
                FontSize = height,
                Material = new DiffuseMaterial(brush),
                Text = text
            };

            var right = Vector3D.CrossProduct(direction, up);

            if (Vector3D.DotProduct(right, new Vector3D(center.X, center.Y, center.Z)) < 0 & pointZAway)
            {
                direction = -direction;
                right = Vector3D.CrossProduct(direction, up);
            }


            var dirMatrix = new Matrix3D(direction.X, direction.Y, direction.Z, 0, up.X, up.Y, up.Z, 0, right.X, right.Y,
                right.Z, 0, 0, 0, 0, 1);


            // Measures the same string in the same font and size, so the text can be offset by
            // half its width and half its height.
            var formatted = MakeFormatted(text, model.FontFamily, height, brush);

            var group = new Transform3DGroup();
            // The group applies its children in order: centre the text on its local origin, rotate
            // it into place, then move it to center.
            var fix = new TranslateTransform3D(-formatted.Width / 2, formatted.Height / 2, 0);
            var rotator = new MatrixTransform3D(dirMatrix);
            var forward = new TranslateTransform3D(center.X, center.Y, center.Z);
            group.Children.Add(fix);

            
            group.Children.Add(rotator);
            group.Children.Add(forward);

            model.Content.Transform = group;

            return model.Content;
        }

        /// <summary>
        /// Used only for measuring, with a fixed en-US culture, left-to-right flow and a
        /// pixels-per-dip value of 1.
        /// </summary>
        static FormattedText MakeFormatted(string text, FontFamily family, double size, SolidColorBrush brush)
        {
            return new FormattedText(text, System.Globalization.CultureInfo.GetCultureInfo("en-us"),
                FlowDirection.LeftToRight, new Typeface(family.ToString()), size, brush, 1);
        }

        /// <summary>
        /// Draws a shaft from start to end plus two head strokes. Each stroke starts at a base
        /// point three quarters along the shaft, offset sideways along direction × up, and ends at
        /// end. up must not be parallel to the shaft, or the sideways vector is zero.
        /// </summary>
        protected Model3DGroup Arrow(Point3D start, Point3D end, double thickness, SolidColorBrush brush, Vector3D up)
        {
            var deltaX = end.X - start.X;
            var deltaY = end.Y - start.Y;
            var deltaZ = end.Z - start.Z;

            var size = Math.Sqrt(deltaX * deltaX + deltaY * deltaY + deltaZ * deltaZ);

            // how big will arrowheads be?
            const double relativeSize = 0.217;
            // For the 0.8-long north arrow, the offset is 0.8 × 0.217 ≈ 0.174 on each side of the
            // base point, which lies 0.6 from start.
            var arrowHeadSize = size * relativeSize;

            // Calculate directions
            var direction = new Vector3D(deltaX, deltaY, deltaZ);
            direction.Normalize();
            up.Normalize();

            var right = Vector3D.CrossProduct(direction, up);

            var material = new DiffuseMaterial(brush);
            var line = Line(start, end, thickness, material);

            var mg = new Model3DGroup {Children = {line}};

            var arrowBase = new Point3D(start.X + 0.75 * deltaX, start.Y + 0.75 * deltaY, start.Z + 0.75 * deltaZ);
            var arrow1 = Line(new Point3D(arrowBase.X + arrowHeadSize * right.X, arrowBase.Y + arrowHeadSize * right.Y,
                arrowBase.Z + arrowHeadSize * right.Z), end, thickness, material);
            mg.Children.Add(arrow1);

            var arrow2 = Line(new Point3D(arrowBase.X - arrowHeadSize * right.X, arrowBase.Y - arrowHeadSize * right.Y,
                arrowBase.Z - arrowHeadSize * right.Z), end, thickness, material);
            mg.Children.Add(arrow2);
            return mg;
        }

        /// <summary>
        /// Acts only for orthographic cameras; any other camera leaves the current highlight as it
        /// is. Each call runs a new hit test and keeps at most one part highlighted. If nothing is
        /// hit, all highlights are cleared; if a different part is hit, the old highlight is
        /// cleared first; if the same part is hit, it is highlighted again.
        /// </summary>
        public void CheckMouseMove(MouseEventArgs e, ProjectionCamera camera)
        {
            if (camera == null || !(camera is OrthographicCamera))
            {
                return;
            }

            // Cleared first because the result callback never runs when nothing at all is under
            // the point, and a stale hit from an earlier call must not survive.
            mHitObject = null;

            var point = e.GetPosition(Viewport);

            VisualTreeHelper.HitTest(Viewport, HitTestFilterCall, HitTestResultCall,
                new PointHitTestParameters(point));

            if (mHitObject == null)
            {
                UnHighlightAllObjects();
                return;
            }

            // Staying on the same part skips the clearing step and only re-applies the highlight.
            if (HighlightedObject() != mHitObject)
            {
                UnHighlightAllObjects();
            }
            
            HighlightObject(mHitObject);
        }

        /// <summary>
        /// Uses the highlight left by the last CheckMouseMove instead of hit-testing the click, so
        /// a click counts only after the pointer has moved over a part. Returns true when a
        /// rotation was started. Returns false when the camera or its current camera is null, or
        /// when nothing is highlighted.
        /// </summary>
        public bool CheckMouseDown(MouseButtonEventArgs e, TargetPositionCamera camera)
        {
            if (camera?.CurrentCamera == null)
            {
                return false;
            }
            
            // Stored for StartRotation and StartAnimation, which read the camera's angles and
            // animate it.
            mTargetPositionCamera = camera;

            mHitObject = HighlightedObject();

            if (mHitObject == null)
            {
                return false;
            }

            StartRotation(mHitObject.Heading, mHitObject.Attitude, mHitObject.Bank, 1500);
            return true;
        }

        /// <summary>
        /// Taken from the camera in StartRotation. StartAnimation stops it, clears it and restarts
        /// it.
        /// </summary>
        private AnimationController _animationController;

        /// <summary>
        /// Lets the hit test enter every visual, including labels, arrow and axes; the result
        /// callback filters out anything that is not a cube part.
        /// </summary>
        private static HitTestFilterBehavior HitTestFilterCall(DependencyObject o)
        {
            return HitTestFilterBehavior.Continue;
        }

        /// <summary>
        /// Called once per hit, in the order WPF reports them. A hit on anything other than a cube
        /// part resets mHitObject and continues. The first cube part stops the test, so that part
        /// wins even when a label or the arrow lies in front of it along the ray.
        /// </summary>
        private HitTestResultBehavior HitTestResultCall(HitTestResult result)
        {
            mHitObject = null;

            // Only mesh hits carry ModelHit. The Contains check keeps other models away from the
            // indexer below, which would throw on a missing key.
            if ((result as RayMeshGeometry3DHitTestResult)?.ModelHit != null &&
                mCubeObjects.Keys.Contains(((RayMeshGeometry3DHitTestResult) result).ModelHit))
            {
                mHitObject = mCubeObjects[(GeometryModel3D) ((RayMeshGeometry3DHitTestResult) result).ModelHit];
                return HitTestResultBehavior.Stop;
            }

            return HitTestResultBehavior.Continue;
        }
        
        /// <summary>
        /// A NaN target keeps the camera's current value for that angle. A bank of zero, when the
        /// camera is not already banked, takes the simpler RotateTo path. Any other case builds a
        /// two-key rotation track, because RotateTo only takes heading and attitude.
        /// </summary>
        private void StartRotation(double targetHeading, double targetAttitude, double targetBank, double milliseconds)
        {
            var originalHeading = mTargetPositionCamera.Heading;
            var originalAttitude = mTargetPositionCamera.Attitude;
            var originalBank = mTargetPositionCamera.Bank;

            if (double.IsNaN(targetHeading))
            {
                targetHeading = originalHeading;
            }

            if (double.IsNaN(targetAttitude))
            {
                targetAttitude = originalAttitude;
            }

            if (double.IsNaN(targetBank))
            {
                targetBank = originalBank;
            }

            // When neither the start nor the target is banked, heading and attitude are enough.
            // RotateTo then runs over 1000 ms with quadratic easing.
            if (targetBank == 0 && originalBank == 0)
            {
                mTargetPositionCamera.RotateTo(targetHeading, targetAttitude, 1000,
                    EasingFunctions.QuadraticEaseInOutFunction);
                return;
            }

            // Find closest path
            var heading1 = GetClosestPathStartAngle(originalHeading, targetHeading);
            // Each start angle is shifted so the tween between the two keys turns by at most 180
            // degrees. A heading going from 350 to 10 starts from -10.
            var attitude1 = GetClosestPathStartAngle(originalAttitude, targetAttitude);
            var bank1 = GetClosestPathStartAngle(originalBank, targetBank);

          
            var cameraAnimationNode = new CameraAnimationNode(mTargetPositionCamera);
            
            // Key 0 holds the current pose, re-expressed through the closest-path start angles.
            cameraAnimationNode.RotationTrack.Keys.Add(new CameraRotationKeyFrame(0, heading1, attitude1, bank1));

            if (double.IsNaN(targetHeading))
            {
                targetHeading = mTargetPositionCamera.Heading;
            }
            
            if (double.IsNaN(targetAttitude))
            {
                targetAttitude = mTargetPositionCamera.Heading;
            }

            if (double.IsNaN(targetBank))
            {
                targetBank = mTargetPositionCamera.Bank;
            }

            // The key time converts milliseconds to sixtieths of a second, so 1500 ms puts this
            // key at 90.
            cameraAnimationNode.RotationTrack.Keys.Add(new CameraRotationKeyFrame(milliseconds / 1000.0 * 60.0,
                targetHeading,
                targetAttitude, targetBank));

            cameraAnimationNode.RotationTrack.SetEasingFunctionToAllKeys(EasingFunctions.SinusoidalEaseInOutFunction);

            _animationController = mTargetPositionCamera.AnimationController;

            // The animation plays once and stays at the target pose.
            _animationController.AutoRepeat = false;
            _animationController.AutoReverse = false;

            StartAnimation(cameraAnimationNode);
        }

        /// <summary>
        /// Any running animation is stopped first, and the controller's nodes are cleared, so only
        /// the new rotation drives the camera.
        /// </summary>
        private void StartAnimation(AnimationNodeBase animationNode)
        {
            if (_animationController.IsAnimating)
            {
                _animationController.StopAnimation();
            }

            mTargetPositionCamera.NormalizeAngles();

            _animationController.AnimationNodes.Clear();
            _animationController.AnimationNodes.Add(animationNode);

            _animationController.StartAnimation();
        }

        /// <summary>
        /// C#'s % keeps the sign of the dividend, so a negative remainder gets 360 added: -30 gives
        /// 330 and 725 gives 5. The result lies in [0, 360).
        /// </summary>
        public static double NormalizeAngleTo360(double angleInDegrees)
        {
            var result = angleInDegrees % 360.0;
            
            if (result < 0)
            {
                result += 360.0;
            }

            return result;
        }

        /// <summary>
        /// Same reduction, then values above 180 drop by 360, giving a range of (-180, 180]. For
        /// example, 190 gives -170, 180 stays 180, and -180 gives 180.
        /// </summary>
        public static double NormalizeAngleTo180(double angleInDegrees)
        {
            var result = angleInDegrees % 360.0;
            
            if (result < 0)
            {
                result += 360.0;
            }
            
            if (result > 180.0)
            {
                result -= 360;
            }
            
            return result;
        }

        /// <summary>
        /// True when the shorter turn from start to end increases the angle. From 350 to 10 the
        /// start becomes -10, which is below 10, so the result is true. From 10 to 350 the start
        /// becomes 370, so the result is false.
        /// </summary>
        public static bool IsClockwiseRotation(double startAngle, double endAngle)
        {
            return (GetClosestPathStartAngle(startAngle, endAngle) < endAngle);
        }

        /// <summary>
        /// Returns startAngle shifted by a multiple of 360 so that it lies within 180 of endAngle;
        /// endAngle itself is left as it is. Inputs already within 180 of each other come back
        /// unchanged. Example: start 10 and end 350 give a forward gap of 340 and a backward gap of
        /// 20, so the result is 350 + 20 = 370.
        /// </summary>
        public static double GetClosestPathStartAngle(double startAngle, double endAngle)
        {
            if (Math.Abs(endAngle - startAngle) <= 180)
            {
                return startAngle;
            }
            
            var normalStart = NormalizeAngleTo360(startAngle);
            var normalEnd = NormalizeAngleTo360(endAngle);
            
            // Makes normalEnd at least normalStart, so distFromStart is the forward gap in [0,
            // 360).
            if (normalEnd < normalStart)
            {
                normalEnd += 360.0;
            }
            
            var distFromStart = normalEnd - normalStart;
            
            if (distFromStart < 0)
            {
                distFromStart += 360;
            }
            
            // normalStart - normalEnd is zero or negative here. Adding 360 turns a negative value
            // into the backward gap, so the two gaps sum to 360.
            var distFromEnd = normalStart - normalEnd;
            
            if (distFromEnd < 0)
            {
                distFromEnd += 360;
            }
            
            // Both branches give a value equal to startAngle modulo 360. The branch taken is
            // whichever gap is smaller.
            return distFromStart <= distFromEnd ? (endAngle - distFromStart) : (endAngle + distFromEnd);
        }

        /// <summary>
        /// Faces and edges switch to the highlight material. Corners also get a 1.5 scale transform
        /// built around their bounds' Location. Parts are matched by Name, and the loop stops at
        /// the first match. The flag set at the end is what HighlightedObject reads. A null
        /// argument does nothing.
        /// </summary>
        private void HighlightObject(ViewCubeCameraPosition obj)
        {
            if (obj != null && (obj.Name.Contains("Line") || obj.Name.Contains("Face")))
            {
                foreach (var item in mCubeObjects.Keys)
                {
                    if (mCubeObjects[item].Name == obj.Name)
                    {
                        item.Material = HighLightMaterial;
                        break;
                    }
                }
            }
            else if (obj != null && obj.Name.Contains("Corner"))
            {
                foreach (var item in mCubeObjects.Keys)
                {
                    if (mCubeObjects[item].Name == obj.Name)
                    {
                        var location = item.Geometry.Bounds.Location;

                        var group = new Transform3DGroup();
                        var translateToOrigin = new TranslateTransform3D(-location.X, -location.Y, -location.Z);
                        group.Children.Add(translateToOrigin);
                        var scale = new ScaleTransform3D(1.5, 1.5, 1.5);
                        group.Children.Add(scale);
                        var translateToPosition = new TranslateTransform3D(location.X, location.Y, location.Z);
                        group.Children.Add(translateToPosition);

                        item.Transform = group;
                        item.Material = HighLightMaterial;
                        break;
                    }
                }
            }

            if (obj != null)
                obj.IsHighlighted = true;
        }

        /// <summary>
        /// In the shown flow, CheckMouseMove clears the other flags before flagging a new part, so
        /// at most one part is flagged. Returns null when none is.
        /// </summary>
        private ViewCubeCameraPosition HighlightedObject()
        {
            return mCubeObjects.Values.FirstOrDefault(obj => obj.IsHighlighted);
        }

        /// <summary>
        /// Resets every part: corners and faces get their base material and an identity transform,
        /// edges get only their material, and every flag is cleared. Because the models are static,
        /// this also resets what other instances show.
        /// </summary>
        private void UnHighlightAllObjects()
        {
            foreach (var item in mCubeObjects.Keys)
            {
                if (mCubeObjects[item].Name.Contains("Corner"))
                {
                    item.Transform = Transform3D.Identity;
                    item.Material = CornerMaterial;
                }

                if (mCubeObjects[item].Name.Contains("Face"))
                {
                    item.Transform = Transform3D.Identity;
                    item.Material = SurfaceMaterial;
                }
                else if (mCubeObjects[item].Name.Contains("Line"))
                {
                    item.Material = LineMaterial;
                }

                mCubeObjects[item].IsHighlighted = false;
            }
        }

        #endregion

        #region Classes

        /// <summary>
        /// The camera target for one cube part, plus a mutable highlight flag. The angles are
        /// derived once from the table's look and up vectors, so where a click turns the camera is
        /// changed by editing those vectors.
        /// </summary>
        private class ViewCubeCameraPosition
        {
            public string Name { get; }

            public bool IsHighlighted { get; set; }

            public double Heading { get; }

            public double Attitude { get; }

            public double Bank { get; }

            public ViewCubeCameraPosition(string name, Vector3D look, Vector3D up)
            {
                Name = name;

                // Converts the look and up pair into the three angles that StartRotation feeds to
                // the camera animation.
                CameraUtils.CalculateCameraAngles(look, up, out var heading, out var attitude, out var bank);

                Heading = heading;
                Attitude = attitude;
                Bank = bank;

                IsHighlighted = false;
            }
        }

        #endregion

        #region Enums

        /// <summary>
        /// The twelve cube edges, each named by the two CornerPoints entries it joins. The first
        /// four run around the +X face, the next four around the -X face, and the last four connect
        /// the two faces.
        /// </summary>
        private enum CubeSide
        {
            OneTwo,
            TwoThree,
            ThreeFour,
            FourOne,
            FiveSix,
            SixSeven,
            SevenEight,
            EightFive,
            OneEight,
            TwoSeven,
            ThreeSix,
            FourFive
        }

        /// <summary>
        /// The eight corners. One to Four lie on x = +0.5 and Five to Eight on x = -0.5, as placed
        /// in CornerPoints.
        /// </summary>
        private enum CubeCorner
        {
            One,
            Two,
            Three,
            Four,
            Five,
            Six,
            Seven,
            Eight
        }

        /// <summary>
        /// The six faces, each named by the axis its outward normal points along.
        /// </summary>
        private enum CubeFace
        {
            PlusX,
            PlusY,
            PlusZ,
            MinusX,
            MinusY,
            MinusZ
        }

        #endregion

        #region Fields

        /// <summary>
        /// Corners of a unit cube centred at the origin, with every coordinate at ±0.5. Keys are
        /// boxed enum values compared by value, so CubeCorner.One finds its entry. Static
        /// initializers run in textual order, so this must stay above Corners, Faces and Sides,
        /// which read it.
        /// </summary>
        private static readonly IReadOnlyDictionary<Enum, Point3D> CornerPoints = new Dictionary<Enum, Point3D>
        {
            [CubeCorner.One] = new Point3D(+0.5, +0.5, +0.5),
            [CubeCorner.Two] = new Point3D(+0.5, -0.5, +0.5),
            [CubeCorner.Three] = new Point3D(+0.5, -0.5, -0.5),
            [CubeCorner.Four] = new Point3D(+0.5, +0.5, -0.5),
            [CubeCorner.Five] = new Point3D(-0.5, +0.5, -0.5),
            [CubeCorner.Six] = new Point3D(-0.5, -0.5, -0.5),
            [CubeCorner.Seven] = new Point3D(-0.5, -0.5, +0.5),
            [CubeCorner.Eight] = new Point3D(-0.5, +0.5, +0.5)
        };

        /// <summary>
        /// One small sphere per corner, built once at type initialization and shared by all
        /// instances.
        /// </summary>
        private static readonly IReadOnlyDictionary<Enum, GeometryModel3D> Corners = new Dictionary<Enum, GeometryModel3D>
        {
            [CubeCorner.One] = Corner(CornerPoints[CubeCorner.One]),
            [CubeCorner.Two] = Corner(CornerPoints[CubeCorner.Two]),
            [CubeCorner.Three] = Corner(CornerPoints[CubeCorner.Three]),
            [CubeCorner.Four] = Corner(CornerPoints[CubeCorner.Four]),
            [CubeCorner.Five] = Corner(CornerPoints[CubeCorner.Five]),
            [CubeCorner.Six] = Corner(CornerPoints[CubeCorner.Six]),
            [CubeCorner.Seven] = Corner(CornerPoints[CubeCorner.Seven]),
            [CubeCorner.Eight] = Corner(CornerPoints[CubeCorner.Eight])
        };

        /// <summary>
        /// Each face is a quad through four corners that share one coordinate, with an outward
        /// normal along that axis. The faces are built while SurfaceMaterial is still null.
        /// </summary>
        private static readonly IReadOnlyDictionary<Enum, GeometryModel3D> Faces = new Dictionary<Enum, GeometryModel3D>
        {
            [CubeFace.PlusX] = Surface(CornerPoints[CubeCorner.One], CornerPoints[CubeCorner.Two],
                CornerPoints[CubeCorner.Three], CornerPoints[CubeCorner.Four], new Vector3D(+1, 0, 0)),
            [CubeFace.PlusY] = Surface(CornerPoints[CubeCorner.Eight], CornerPoints[CubeCorner.One],
                CornerPoints[CubeCorner.Four], CornerPoints[CubeCorner.Five], new Vector3D(0, +1, 0)),
            [CubeFace.PlusZ] = Surface(CornerPoints[CubeCorner.Eight], CornerPoints[CubeCorner.Seven],
                CornerPoints[CubeCorner.Two], CornerPoints[CubeCorner.One], new Vector3D(0, 0, +1)),
            [CubeFace.MinusX] = Surface(CornerPoints[CubeCorner.Five], CornerPoints[CubeCorner.Six],
                CornerPoints[CubeCorner.Seven], CornerPoints[CubeCorner.Eight], new Vector3D(-1, 0, 0)),
            [CubeFace.MinusY] = Surface(CornerPoints[CubeCorner.Six], CornerPoints[CubeCorner.Three],
                CornerPoints[CubeCorner.Two], CornerPoints[CubeCorner.Seven], new Vector3D(0, -1, 0)),
            [CubeFace.MinusZ] = Surface(CornerPoints[CubeCorner.Four], CornerPoints[CubeCorner.Three],
                CornerPoints[CubeCorner.Six], CornerPoints[CubeCorner.Five], new Vector3D(0, 0, -1))
        };

        /// <summary>
        /// Twelve rods of thickness 0.105 along the cube edges, all sharing LineMaterial.
        /// </summary>
        private static readonly IReadOnlyDictionary<Enum, GeometryModel3D> Sides = new Dictionary<Enum, GeometryModel3D>
        {
            [CubeSide.OneTwo] =
                Line(CornerPoints[CubeCorner.One], CornerPoints[CubeCorner.Two], 0.105),
            [CubeSide.TwoThree] =
                Line(CornerPoints[CubeCorner.Two], CornerPoints[CubeCorner.Three], 0.105),
            [CubeSide.ThreeFour] =
                Line(CornerPoints[CubeCorner.Three], CornerPoints[CubeCorner.Four], 0.105),
            [CubeSide.FourOne] =
                Line(CornerPoints[CubeCorner.Four], CornerPoints[CubeCorner.One], 0.105),
            [CubeSide.FiveSix] =
                Line(CornerPoints[CubeCorner.Five], CornerPoints[CubeCorner.Six], 0.105),
            [CubeSide.SixSeven] =
                Line(CornerPoints[CubeCorner.Six], CornerPoints[CubeCorner.Seven], 0.105),
            [CubeSide.SevenEight] =
                Line(CornerPoints[CubeCorner.Seven], CornerPoints[CubeCorner.Eight], 0.105),
            [CubeSide.EightFive] =
                Line(CornerPoints[CubeCorner.Eight], CornerPoints[CubeCorner.Five], 0.105),
            [CubeSide.OneEight] =
                Line(CornerPoints[CubeCorner.One], CornerPoints[CubeCorner.Eight], 0.105),
            [CubeSide.TwoSeven] =
                Line(CornerPoints[CubeCorner.Two], CornerPoints[CubeCorner.Seven], 0.105),
            [CubeSide.ThreeSix] =
                Line(CornerPoints[CubeCorner.Three], CornerPoints[CubeCorner.Six], 0.105),
            [CubeSide.FourFive] =
                Line(CornerPoints[CubeCorner.Four], CornerPoints[CubeCorner.Five], 0.105)
        };


        #endregion
    }
}
