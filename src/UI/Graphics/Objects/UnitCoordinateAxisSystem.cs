/*
 * Builds a WPF 3D axis gizmo made of three lathe-generated arrows for X, Y and the cross-product Z
 * direction, with optional letter labels, all held in one Model3DGroup. Each label gets a
 * transform group that moves it to the origin, applies a rotation and moves it back. UpdateText
 * later replaces that middle rotation, computed from a camera, so the letters face the viewer.
 * UpdateColors depends on the constructor's child order: the arrows come first, then the label
 * models.
 */
namespace IXRARIX.UI.Graphics.Objects
{
    using System;
    using System.Collections.Generic;
    using System.Windows.Media.Media3D;
    using System.Windows.Media;

    using Ab3d.Meshes;

    using Ab3d.Models;

    using Ab3d.Cameras;
    using IXRARIX.Core.Interfaces;

    public class UnitCoordinateAxisSystem
    {
        /// <summary>
        /// Direction vectors are used as given and are not normalized, so their length scales both
        /// the arrows and the label positions. If x and y are not perpendicular unit vectors, the
        /// cross-product Z arrow has a different length. Thickness is halved here and halved again
        /// inside Arrow, so thickness 0.2 gives a shaft radius of 0.05 and a head radius of 0.2.
        /// </summary>
        public UnitCoordinateAxisSystem(double length, double thickness, bool showLetters, System.Windows.Media.Color xColor, System.Windows.Media.Color yColor, System.Windows.Media.Color zColor, System.Windows.Media.Media3D.Visual3D parent, int sectionCount, double fontSize, double pixelSize, double offset, IVector3D _xDir = null, IVector3D _yDir = null)
        {
            Model = new System.Windows.Media.Media3D.Model3DGroup();
            Vector3D _xDirection = sXDir;

            if (_xDir != null)
            {
                _xDirection = new Vector3D(_xDir.X, _xDir.Y, _xDir.Z);
            }
            

            Vector3D _yDirection = sYDir;

            if (_yDir != null)
            {
                _yDirection = new Vector3D(_yDir.X, _yDir.Y, _yDir.Z);
            }

            // z-dir is cross product
            Vector3D _zDirection = Vector3D.CrossProduct(_xDirection, _yDirection);

            // ************ Generate 3 arrows **************
            MeshGeometry3D xArrowMesh = Arrow(_xDirection, length, thickness / 2, false, sectionCount);
            GeometryModel3D xArrow = new GeometryModel3D();

            xArrow.Geometry = xArrowMesh;
            xArrow.Material = new DiffuseMaterial(new SolidColorBrush(xColor));
            this.Model.Children.Add(xArrow);


            MeshGeometry3D yArrowMesh = Arrow(_yDirection, length, thickness / 2, false, sectionCount);
            MeshGeometry3D zArrowMesh = Arrow(_zDirection, length, thickness / 2, false, sectionCount);

            GeometryModel3D yArrow = new GeometryModel3D();
            GeometryModel3D zArrow = new GeometryModel3D();

            yArrow.Geometry = yArrowMesh;
            zArrow.Geometry = zArrowMesh;

            yArrow.Material = new DiffuseMaterial(new SolidColorBrush(yColor));
            zArrow.Material = new DiffuseMaterial(new SolidColorBrush(zColor));

            this.Model.Children.Add(yArrow);
            this.Model.Children.Add(zArrow);

            // Labels start with no rotation; this instance is placed in the middle slot of each
            // label's transform group, and UpdateText swaps it out.
            this.mTextTransform = Transform3D.Identity;

            // ************* Text **************

            if (showLetters)
            {
                // Labels sit 10% beyond the arrow tips; for example, length 10 with direction
                // (1,0,0) puts the X label at (11,0,0).
                double lengthPlus1 = length * 1.1;
                var xArrowEnd = new Point3D(_xDirection.X * lengthPlus1, _xDirection.Y * lengthPlus1, _xDirection.Z * lengthPlus1);
                var yArrowEnd = new Point3D(_yDirection.X * lengthPlus1, _yDirection.Y * lengthPlus1, _yDirection.Z * lengthPlus1);
                var zArrowEnd = new Point3D(_zDirection.X * lengthPlus1, _zDirection.Y * lengthPlus1, _zDirection.Z * lengthPlus1);

                // Every label is laid out in the world XY plane, even when custom directions are
                // given; the camera-facing rotation is applied later through the transform group.
                var xText = Ab3d.Models.Text3DFactory.CreateCenteredText3D(xArrowEnd, sXDir, sYDir, "X", xColor, fontSize, 2.0, parent);
                var yText = Ab3d.Models.Text3DFactory.CreateCenteredText3D(yArrowEnd, sXDir, sYDir, "Y", yColor, fontSize, 2.0, parent);
                var zText = Ab3d.Models.Text3DFactory.CreateCenteredText3D(zArrowEnd, sXDir, sYDir, "Z", zColor, fontSize, 2.0, parent);


                var xTextModels = GetTextModel(xText);

                foreach (GeometryModel3D xTextModel in xTextModels)
                {
                    xTextModel.Material = xArrow.Material;
                    xTextModel.BackMaterial = xArrow.Material;

                    // The order translate-to-origin, rotate, translate-back makes the rotation
                    // pivot on the label's anchor point rather than the world origin. The field
                    // keeps the group from the last loop pass, and UpdateText edits that group.
                    this.tx = new Transform3DGroup();
                    this.tx.Children.Add(new TranslateTransform3D(-xArrowEnd.X, -xArrowEnd.Y, -xArrowEnd.Z));
                    this.tx.Children.Add(mTextTransform);
                    this.tx.Children.Add(new TranslateTransform3D(xArrowEnd.X, xArrowEnd.Y, xArrowEnd.Z));

                    xTextModel.Transform = tx;

                    this.Model.Children.Add(xTextModel);
                }

                var yTextModels = GetTextModel(yText);

                foreach (GeometryModel3D yTextModel in yTextModels)
                {
                    yTextModel.Material = yArrow.Material;
                    yTextModel.BackMaterial = yArrow.Material;

                    this.ty = new Transform3DGroup();
                    this.ty.Children.Add(new TranslateTransform3D(-yArrowEnd.X, -yArrowEnd.Y, -yArrowEnd.Z));
                    this.ty.Children.Add(mTextTransform);
                    this.ty.Children.Add(new TranslateTransform3D(yArrowEnd.X, yArrowEnd.Y, yArrowEnd.Z));

                    yTextModel.Transform = ty;

                    this.Model.Children.Add(yTextModel);
                }

                var zTextModels = GetTextModel(zText);

                foreach (GeometryModel3D zTextModel in zTextModels)
                {

                    zTextModel.Material = zArrow.Material;
                    zTextModel.BackMaterial = zArrow.Material;

                    this.tz = new Transform3DGroup();
                    this.tz.Children.Add(new TranslateTransform3D(-zArrowEnd.X, -zArrowEnd.Y, -zArrowEnd.Z));
                    this.tz.Children.Add(mTextTransform);
                    this.tz.Children.Add(new TranslateTransform3D(zArrowEnd.X, zArrowEnd.Y, zArrowEnd.Z));

                    zTextModel.Transform = tz;

                    this.Model.Children.Add(zTextModel);
                }
            }

            // The offset moves the whole gizmo by the same amount along all three world axes, for
            // example offset 2 moves it to (2,2,2).
            if (offset != 0)
            {
                this.Model.Transform= new TranslateTransform3D(offset, offset, offset);
            }
           
        }

        /// <summary>
        /// Flattens a text model into its GeometryModel3D parts so a material and transform can be
        /// set on each one. Any other Model3D type yields an empty list, and the foreach cast
        /// expects every child of a group to be a GeometryModel3D.
        /// </summary>
        private List<GeometryModel3D> GetTextModel(Model3D text)
        {
            var _textList = new List<GeometryModel3D>();

            if (text is GeometryModel3D)
            {
                _textList.Add((GeometryModel3D)text);
            }
            else if (text is Model3DGroup)
            {
                foreach (GeometryModel3D _model in ((Model3DGroup)text).Children)
                {
                    _textList.Add(_model);
                }
            }

            return _textList;
        }

        public Model3DGroup ModelGroup
        {
            get
            {
                return this.Model;
            }
        }

        /// <summary>
        /// Has no effect when no labels were built, because tx, ty and tz are assigned only in the
        /// showLetters branch.
        /// </summary>
        public void UpdateText(Ab3d.Cameras.TargetPositionCamera camera)
        {
            if (camera != null &&
                this.tx != null &&
                this.ty != null &&
                this.tz != null)
            {
                // The look direction is negated so the basis's third axis points back toward the
                // camera.
                Vector3D _lookDirection = -camera.LookDirection;

                _lookDirection.Normalize();

                Vector3D _uDirection = camera.UpDirection;
                Vector3D _rightDirection = Vector3D.CrossProduct(_uDirection, _lookDirection);

                _rightDirection.Normalize();

                Vector3D _upDirection = Vector3D.CrossProduct(_lookDirection, _rightDirection);

                double offsetX = 0;
                double offsetY = 0;
                double offsetZ = 0;

                Matrix3D _mxRot = new Matrix3D(
                    _rightDirection.X, _upDirection.X, _lookDirection.X, 0,
                    _rightDirection.Y, _upDirection.Y, _lookDirection.Y, 0,
                    _rightDirection.Z, _upDirection.Z, _lookDirection.Z, 0,
                    offsetX, offsetY, offsetZ, 1);

                _mxRot.Invert();

                mTextTransform = new MatrixTransform3D(_mxRot);

                // Index 1 is the rotation slot set up in the constructor; replacing only that slot
                // keeps the two surrounding translations intact.
                this.tx.Children[1] = mTextTransform;
                this.ty.Children[1] = mTextTransform;
                this.tz.Children[1] = mTextTransform;
            }
        }


        /// <summary>
        /// The section positions are fractions along the start-to-end line. The shaft keeps radius
        /// thickness/2 up to the fraction lathe, where the radius widens fourfold to form the cone
        /// base that closes at the end point. Reverse swaps the endpoints so the tip sits at the
        /// origin, and sectionCount sets the number of segments around the circumference.
        /// </summary>
        public static MeshGeometry3D Arrow(Vector3D direction, double length, double thickness,bool reverse = false, int sectionCount = 3)
        {
            LatheSection[] sections = new LatheSection[3];
            double angle = 60;       
            double latheSection0Value = thickness / 2;
            double latheSection1Value = latheSection0Value * 4;

            Point3D startPosition;
            Point3D arrowDirection;
            if (!reverse)
            {
                startPosition = new Point3D(0, 0, 0);
                arrowDirection = new Point3D(direction.X * length, direction.Y * length, direction.Z * length);
            }
            else
            {
                arrowDirection = new Point3D(0, 0, 0);
                startPosition = new Point3D(direction.X * length, direction.Y * length, direction.Z * length);
            }

            // With angle 60 the tangent is tan(30°) ≈ 0.577. For thickness 0.1 the head radius is
            // 0.2, giving a head length of 0.85·0.2/0.577 ≈ 0.294. With length 10, lathe = 1 −
            // 0.0294 ≈ 0.971.
            double arrowPartLength = 0.85 * (latheSection1Value) / Math.Tan((angle * Math.PI / 360.0));
            double lathePartLength = length;

            double lathe = ((1 - (arrowPartLength / lathePartLength)));

            sections[0] = new LatheSection(0,latheSection0Value, true);
            sections[1] = new LatheSection(lathe, latheSection0Value, true);
            sections[2] = new LatheSection(lathe, latheSection1Value, true);

            MeshGeometry3D arrowMesh = new LatheMesh3D(startPosition, arrowDirection , sections, sectionCount, true, true, false).Geometry;

            // Freezing makes the mesh read-only, so it cannot be edited after it is returned.
            arrowMesh.Freeze();

            return arrowMesh;
        }

        /// <summary>
        /// Replaces the arrow materials and also sets their BackMaterial, which the constructor
        /// does not set on the arrows.
        /// </summary>
        public void UpdateColors(Color xColor, Color yColor, Color zColor)
        {
            if (this.Model.Children.Count > 2)
            {
                ((GeometryModel3D)(this.Model.Children)[0]).Material = new DiffuseMaterial(new SolidColorBrush(xColor));
                ((GeometryModel3D)(this.Model.Children)[0]).BackMaterial = ((GeometryModel3D)(this.Model.Children)[0]).Material;
                ((GeometryModel3D)(this.Model.Children)[1]).Material = new DiffuseMaterial(new SolidColorBrush(yColor));
                ((GeometryModel3D)(this.Model.Children)[1]).BackMaterial = ((GeometryModel3D)(this.Model.Children)[1]).Material;
                ((GeometryModel3D)(this.Model.Children)[2]).Material = new DiffuseMaterial(new SolidColorBrush(zColor));
                ((GeometryModel3D)(this.Model.Children)[2]).BackMaterial = ((GeometryModel3D)(this.Model.Children)[2]).Material;
            }

            // Children 3, 4 and 5 receive the X, Y and Z arrow materials in that order, so the
            // labels share the same material instances as the arrows.
            if (this.Model.Children.Count > 5)
            {
                ((GeometryModel3D)(this.Model.Children)[3]).Material = ((GeometryModel3D)(this.Model.Children)[0]).Material;
                ((GeometryModel3D)(this.Model.Children)[3]).BackMaterial = ((GeometryModel3D)(this.Model.Children)[0]).Material;
                ((GeometryModel3D)(this.Model.Children)[4]).Material = ((GeometryModel3D)(this.Model.Children)[1]).Material;
                ((GeometryModel3D)(this.Model.Children)[4]).BackMaterial = ((GeometryModel3D)(this.Model.Children)[1]).Material;
                ((GeometryModel3D)(this.Model.Children)[5]).Material = ((GeometryModel3D)(this.Model.Children)[2]).Material;
                ((GeometryModel3D)(this.Model.Children)[5]).BackMaterial = ((GeometryModel3D)(this.Model.Children)[2]).Material;
            }
        }
        
        /// <summary>
        /// The default axis directions; they also define the plane in which every label is created.
        /// </summary>
        private static Vector3D sXDir = new Vector3D(1, 0, 0);
        private static Vector3D sYDir = new Vector3D(0, 1, 0);

        /// <summary>
        /// The current camera-facing rotation that sits in each label's transform group.
        /// </summary>
        private Transform3D mTextTransform;

        /// <summary>
        /// Per-axis label transform groups; they stay null when labels are off, and UpdateText
        /// checks for that.
        /// </summary>
        private Transform3DGroup tx;
        private Transform3DGroup ty;
        private Transform3DGroup tz;

        /// <summary>
        /// The root group that holds the arrows first and then the labels, exposed through
        /// ModelGroup.
        /// </summary>
        private Model3DGroup Model;
    }
}
