/*
 * Builds the 3D model for an axes visual: flat-capped lines of length Length from the origin along
 * +X, +Y and, when enabled, +Z, plus small letter-shaped glyphs made of thin cylinders placed past
 * each axis end. The finished Model3DGroup is cached in linesGroup, and CreateModel returns early
 * while that cache is set. Every rebuild path (label visibility, text size, Z visibility, camera
 * change) therefore clears the cache first and only then calls CreateModel. When the enclosing
 * Viewport3DVisual uses an OrthographicCamera, each glyph is first rotated by a matrix built from
 * the camera's look and up directions, then moved into place.
 */
using System;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Media3D;
using Ab3d.Common.Models;
using Ab3d.Meshes;
using Ab3d.Models;
using Ab3d.Visuals;

namespace IXRARIX.UI.Graphics
{
    public class CoordinateAxes : ColoredAxisVisual3D
    {
        /// <summary>
        /// Cached model; null means stale, and it is the only signal CreateModel uses to decide
        /// whether to rebuild.
        /// </summary>
        private Model3DGroup linesGroup = null;

        /// <summary>
        /// ShowAxisLabels Dependency Property
        /// </summary>
        public static readonly DependencyProperty ShowAxisLabelsProperty =
            DependencyProperty.Register("ShowAxisLabels", typeof(bool), typeof(CoordinateAxes),
                new PropertyMetadata(true, (d, e) =>
                {
                    ((CoordinateAxes)d).linesGroup = null;
                    // The cache is cleared before the base notification so that any CreateModel
                    // that follows rebuilds instead of returning the old group.
                    OnPropertyChanged(d, e);
                }));

        /// <summary>
        /// Gets or sets whether the axis labels are shown.
        /// </summary>
        public bool ShowAxisLabels
        {
            get { return (bool)GetValue(ShowAxisLabelsProperty); }
            set { SetValue(ShowAxisLabelsProperty, value); }
        }

        /// <summary>
        /// Decides whether the Z line and Z glyph are built at all.
        /// </summary>
        bool mShowZ;
        /// <summary>
        /// Glyph size as a fraction of Length. It starts at 0, so until TextSizeFraction is set the
        /// glyph lines have zero length and sit exactly at Length.
        /// </summary>
        double mTextSize;
        /// <summary>
        /// Z glyph group from the most recent build, or null when that build drew no Z glyph.
        /// </summary>
        Model3DGroup mZGroup;

        public CoordinateAxes(bool showZ = true)
        {
            mShowZ = true;
            ShowAxisLabels = true;
            this.mShowZ = showZ;
        }

        /// <summary>
        /// The setter rebuilds immediately, and only when the value actually changes.
        /// </summary>
        public double TextSizeFraction
        {
            set
            {
                if (mTextSize != value)
                {
                    mTextSize = value;
                    linesGroup = null;
                    CreateModel();
                }
            }
            get { return mTextSize; }
        }

        protected override void CreateModel()
        {
            if (linesGroup != null)
                return;

            Point3D start = new Point3D(0, 0, 0);

            linesGroup = new Model3DGroup();

            // X Axis
            var lineX = Line3DFactory.CreateLine3D(start, new Point3D(start.X + Length, start.Y, start.Z), this.LineThickness, this.XAxisColor, LineCap.Flat, LineCap.Square, this);
            // Using the same material on the back faces keeps the line visible from either side.
            lineX.BackMaterial = lineX.Material;
            linesGroup.Children.Add(lineX);

            // Y Axis
            var lineY = Line3DFactory.CreateLine3D(start, new Point3D(start.X, start.Y + Length, start.Z), this.LineThickness, this.YAxisColor, LineCap.Flat, LineCap.Square, this);
            lineY.BackMaterial = lineY.Material;
            linesGroup.Children.Add(lineY);

            if (mShowZ)
            {
                // Z Axis
                var lineZ = Line3DFactory.CreateLine3D(start, new Point3D(start.X, start.Y, start.Z + Length), this.LineThickness, this.ZAxisColor, LineCap.Flat, LineCap.Square, this);
                lineZ.BackMaterial = lineZ.Material;
                linesGroup.Children.Add(lineZ);
            }

            if (linesGroup != null)
            {
                // Three children at this point means the Z line was added last, so removing the
                // final child drops it when its colour is transparent.
                if (ZAxisColor == Colors.Transparent && linesGroup.Children.Count == 3)
                {
                    linesGroup.Children.RemoveAt(linesGroup.Children.Count - 1);
                }

                if (ShowAxisLabels)
                {
                    // if the camera is OrthographicCamera, the label texts are rotated to face the camera
                    Transform3D arrowsTransform = Transform3D.Identity;

                    // Walks up the visual tree to the Viewport3DVisual. If the visual is not
                    // attached, parent ends as null and the glyphs stay unrotated.
                    DependencyObject parent = VisualTreeHelper.GetParent(this);
                    while (!(parent is Viewport3DVisual) && parent != null)
                        parent = VisualTreeHelper.GetParent(parent as Visual3D);

                    var vpv = parent as Viewport3DVisual;
                    if (vpv != null && vpv.Camera is OrthographicCamera)
                    {
                        OrthographicCamera oCam = (OrthographicCamera)vpv.Camera;

                        Vector3D zAxis = -oCam.LookDirection;
                        zAxis.Normalize();

                        // If UpDirection is parallel to LookDirection, this cross product is zero
                        // and normalizing it gives NaN components.
                        Vector3D yAxis = Vector3D.CrossProduct(oCam.UpDirection, zAxis);
                        yAxis.Normalize();

                        Vector3D xAxis = Vector3D.CrossProduct(zAxis, yAxis);

                        double offsetX = 0;
                        double offsetY = 0;
                        double offsetZ = 0;

                        // The matrix's columns are yAxis, xAxis and zAxis with no translation. Its
                        // inverse is the rotation applied to each glyph.
                        Matrix3D transMat = new Matrix3D(yAxis.X, xAxis.X, zAxis.X, 0,
                                                         yAxis.Y, xAxis.Y, zAxis.Y, 0,
                                                         yAxis.Z, xAxis.Z, zAxis.Z, 0,
                                                         offsetX, offsetY, offsetZ, 1);

                        transMat.Invert();
                        arrowsTransform = new MatrixTransform3D(transMat);
                    }

                    // Example: Length 10 and TextSizeFraction 0.1 give offsetSize 1, lineLen 0.5
                    // and offset 11.5, so each glyph spans ±0.5 around a point 11.5 along its
                    // axis. LineThickness 2 gives sX = 2·10/40 = 0.5.
                    var offsetSize = this.Length * mTextSize;
                    var lineLen = offsetSize / 2.0;
                    var offset = this.Length + (offsetSize) + lineLen;
                    var sX = this.LineThickness * this.Length / 40.0;

                    var xGroup = new Model3DGroup();
                    var start1 = new Point3D(start.X, start.Y, start.Z);

                    var xLine1 = Line(new Point3D(start1.X - lineLen, start1.Y - lineLen, start1.Z), new Point3D(start1.X + lineLen, start1.Y + lineLen, start1.Z), thickness: sX, color: this.XAxisColor);
                    xGroup.Children.Add(xLine1);

                    var xLine2 = Line(new Point3D(start1.X - lineLen, start1.Y + lineLen, start1.Z), new Point3D(start1.X + lineLen, start1.Y - lineLen, start1.Z), thickness: sX, color: this.XAxisColor);
                    xGroup.Children.Add(xLine2);

                    // Transform3DGroup applies its children in order, so the glyph is rotated
                    // about its own centre at the origin before being moved past the axis end.
                    Transform3DGroup xTransform = new Transform3DGroup();
                    xTransform.Children.Add(arrowsTransform);
                    xTransform.Children.Add(new TranslateTransform3D(offset, 0, 0));
                    xGroup.Transform = xTransform;

                    linesGroup.Children.Add(xGroup);

                    var yGroup = new Model3DGroup();
                    var start2 = new Point3D(start.X, start.Y, start.Z);
                    // The three segments meet at the centre: two arms go up to the corners and one
                    // stem goes down, forming a Y.
                    var yLine1 = Line(new Point3D(start2.X, start2.Y, start2.Z), new Point3D(start2.X + lineLen, start2.Y + lineLen, start2.Z), thickness: sX, color: YAxisColor);
                    yGroup.Children.Add(yLine1);

                    var yLine2 = Line(new Point3D(start2.X - lineLen, start2.Y + lineLen, start2.Z), new Point3D(start2.X, start2.Y, start2.Z), thickness: sX, color: YAxisColor);
                    yGroup.Children.Add(yLine2);

                    var yLine3 = Line(new Point3D(start2.X, start2.Y, start2.Z), new Point3D(start2.X, start2.Y - lineLen, start2.Z), thickness: sX, color: YAxisColor);
                    yGroup.Children.Add(yLine3);

                    Transform3DGroup yTransform = new Transform3DGroup();
                    yTransform.Children.Add(arrowsTransform);
                    yTransform.Children.Add(new TranslateTransform3D(0, offset, 0));
                    yGroup.Transform = yTransform;

                    linesGroup.Children.Add(yGroup);

                    // The Z label needs both a visible colour and mShowZ. Otherwise mZGroup is
                    // cleared.
                    if (ZAxisColor != Colors.Transparent && mShowZ)
                    {
                        mZGroup = new Model3DGroup();
                        var start3 = new Point3D(start.X, start.Y, start.Z);
                        // Top edge, then a diagonal from top-right to bottom-left, then the bottom
                        // edge, forming a Z.
                        var zLine1 = Line(new Point3D(start3.X + lineLen, start3.Y + lineLen, start3.Z), new Point3D(start3.X - lineLen, start3.Y + lineLen, start3.Z), thickness: sX, color: ZAxisColor);
                        mZGroup.Children.Add(zLine1);

                        var zLine2 = Line(new Point3D(start3.X + lineLen, start3.Y + lineLen, start3.Z), new Point3D(start3.X - lineLen, start3.Y - lineLen, start3.Z), thickness: sX, color: ZAxisColor);
                        mZGroup.Children.Add(zLine2);

                        var zLine3 = Line(new Point3D(start3.X - lineLen, start3.Y - lineLen, start3.Z), new Point3D(start3.X + lineLen, start3.Y - lineLen, start3.Z), thickness: sX, color: ZAxisColor);
                        mZGroup.Children.Add(zLine3);

                        Transform3DGroup zTransform = new Transform3DGroup();
                        zTransform.Children.Add(arrowsTransform);
                        zTransform.Children.Add(new TranslateTransform3D(0, 0, offset));
                        mZGroup.Transform = zTransform;

                        linesGroup.Children.Add(mZGroup);
                    }
                    else
                        mZGroup = null;
                }
            }

            // Assigned even on an unchanged rebuild; every path reaching here has a freshly built
            // group.
            this.Content = linesGroup;
        }

        /// <summary>
        /// Does nothing if the value is unchanged. Otherwise it invalidates the cache and rebuilds
        /// at once.
        /// </summary>
        public void ShowZ(bool show)
        {
            if (show == mShowZ)
                return;
            mShowZ = show;
            linesGroup = null;
            CreateModel();
        }

        /// <summary>
        /// Produces a capped cylinder of radius thickness/2 between the two points, using two lathe
        /// sections at the same radius and an angle step of 10. Unlike the axis lines, it gets no
        /// BackMaterial.
        /// </summary>
        public static GeometryModel3D Line(Point3D start, Point3D end, double thickness, Color color)
        {
            var mesh = new LatheMesh3D(
                   start: start,
                   end: end,
                   sections: new[] { new LatheSection(0, thickness / 2.0, false), new LatheSection(1, thickness / 2.0, false) },
                   angleStep: 10,
                   startCap: true,
                   endCap: true);

            var material = new DiffuseMaterial(new SolidColorBrush(color));
            return new GeometryModel3D(mesh.Geometry, material);
        }

        /// <summary>
        /// Has the EventHandler signature so it can be subscribed to a camera-change event. It
        /// rebuilds unconditionally, so an orthographic camera's new orientation is picked up.
        /// </summary>
        public void CameraChanged(object sender, EventArgs e)
        {
            linesGroup = null;
            CreateModel();
        }
    }
}
