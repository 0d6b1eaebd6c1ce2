using Ab3d.Visuals;
using System.Windows;
using System.Windows.Media.Media3D;

namespace IXRARIX.UI.Graphics
{
    /// <summary>
    /// Visual3D object that is defined with a sphere.
    /// </summary>
    /// <remarks>
    /// This object shows a sphere with the specified Radius, CenterPosition and Segments. The whole sphere is made of triangles.
    /// </remarks>
    public class IXRARIXSphereVisual3D: BaseModelVisual3D
    {
        #region Dependency properties
        /// <summary>
        /// Identifies the <see cref="CenterPosition" /> dependency property
        /// </summary>
        public static readonly DependencyProperty CenterPositionProperty = DependencyProperty.Register("CenterPosition", typeof(Point3D), typeof(IXRARIXSphereVisual3D), new PropertyMetadata(new Point3D(0, 0, 0), OnPropertyChanged));

        /// <summary>
        /// Identifies the <see cref="Segments" /> dependency property
        /// </summary>
        public static readonly DependencyProperty SegmentsProperty = DependencyProperty.Register("Segments", typeof(int), typeof(IXRARIXSphereVisual3D), new PropertyMetadata(30, OnPropertyChanged), ValidateSegmentsPropertyValue);

        /// <summary>
        /// Identifies the <see cref="Radius" /> dependency property
        /// </summary>
        public static readonly DependencyProperty RadiusProperty = DependencyProperty.Register("Radius", typeof(double), typeof(IXRARIXSphereVisual3D), new PropertyMetadata(1.0, OnPropertyChanged), ValidatePositiveDoublePropertyValue);
        #endregion

        /// <summary>
        /// Initializes a new instance of the <see cref="IXRARIXSphereVisual3D"/> class.
        /// </summary>
        public IXRARIXSphereVisual3D()
            : base()
        {
        }

        /// <summary>
        /// Gets or sets the center position of the sphere.
        /// </summary>
        public Point3D CenterPosition
        {
            get { return (Point3D)GetValue(CenterPositionProperty); }
            set { SetValue(CenterPositionProperty, value); }
        }

        /// <summary>
        /// Gets or sets the segments count of the sphere created.
        /// </summary>
        public int Segments
        {
            get { return (int)GetValue(SegmentsProperty); }
            set { SetValue(SegmentsProperty, value); }
        }


        /// <summary>
        /// Validates the segments property value.
        /// </summary>
        /// <param name="value">The value of the segments property.</param>
        /// <returns>True if the value is valid, false otherwise.</returns>
        private static bool ValidateSegmentsPropertyValue(object value)
        {
            // This matches the constructor check in IXRARIXSphereMesh3D; a smaller value would
            // make it throw.
            return (int)value >= 3;
        }

        /// <summary>
        /// Gets or sets the radius of the sphere.
        /// </summary>
        public double Radius
        {
            get { return (double)GetValue(RadiusProperty); }
            set { SetValue(RadiusProperty, value); }
        }


        /// <summary>
        /// Called when the geometry of the mesh needs to be refreshed.
        /// </summary>
        protected override void RefreshGeometry()
        {
            // Radius is only checked here by ValidatePositiveDoublePropertyValue. The mesh
            // constructor throws when Radius <= 0.
            var sphere =
                new IXRARIXSphereMesh3D
                (
                    CenterPosition,
                    Radius,
                    Segments
                );
                

            // A new mesh is built on every refresh, so a change to any of the three properties
            // gives fresh geometry.
            SetGeometry(sphere.Geometry);
        }

    }
}
