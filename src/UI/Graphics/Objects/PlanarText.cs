using System.Globalization;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Media3D;

namespace IXRARIX.UI.Graphics.Objects
{
    /// <summary>
    /// Flat text in the XY plane, reading along +X with its top-left corner at the origin: a
    /// rectangle the size of the formatted text, painted with the glyphs in the brush of the
    /// diffuse material.
    /// </summary>
    public class PlanarText
    {
        private GeometryModel3D mContent;

        public FontFamily FontFamily { get; set; } = new FontFamily("Arial");
        public double FontSize { get; set; } = 1.0;
        public Material Material { get; set; }
        public string Text { get; set; } = "";

        public Model3D Content
        {
            get
            {
                if (mContent == null)
                    mContent = Build();
                return mContent;
            }
        }

        private GeometryModel3D Build()
        {
            Brush brush = (Material as DiffuseMaterial)?.Brush ?? Brushes.Black;
            var formatted = new FormattedText(Text ?? "", CultureInfo.GetCultureInfo("en-us"), FlowDirection.LeftToRight,
                new Typeface(FontFamily.ToString()), FontSize, brush, 1);
            double width = formatted.WidthIncludingTrailingWhitespace;
            double height = formatted.Height;

            var mesh = new MeshGeometry3D();
            mesh.Positions.Add(new Point3D(0, 0, 0));
            mesh.Positions.Add(new Point3D(width, 0, 0));
            mesh.Positions.Add(new Point3D(width, -height, 0));
            mesh.Positions.Add(new Point3D(0, -height, 0));
            mesh.TextureCoordinates.Add(new Point(0, 0));
            mesh.TextureCoordinates.Add(new Point(1, 0));
            mesh.TextureCoordinates.Add(new Point(1, 1));
            mesh.TextureCoordinates.Add(new Point(0, 1));
            mesh.TriangleIndices.Add(0); mesh.TriangleIndices.Add(2); mesh.TriangleIndices.Add(1);
            mesh.TriangleIndices.Add(0); mesh.TriangleIndices.Add(3); mesh.TriangleIndices.Add(2);

            // The bounding rectangle keeps the glyphs at their place inside the text box.
            var group = new DrawingGroup();
            group.Children.Add(new GeometryDrawing(Brushes.Transparent, null, new RectangleGeometry(new Rect(0, 0, width, height))));
            group.Children.Add(new GeometryDrawing(brush, null, formatted.BuildGeometry(new Point(0, 0))));
            var material = new DiffuseMaterial(new DrawingBrush(group) { Stretch = Stretch.Fill });

            return new GeometryModel3D(mesh, material) { BackMaterial = material };
        }
    }
}
