/*
 * Grid that shows a database shape as an outline image beside a text list of its properties. The
 * constructor draws the image once, and Refresh rebuilds only the property text. Drawing centres
 * the geometry on its bounding box, flips Y and scales the larger dimension to fit the image width
 * with a margin. It then emits one line per polygon edge for outlines and holes. The property text
 * comes from PropertiesFlowDoc, which builds reports filtered to one category through
 * UIDatabaseShape and orders entries with PropertyComparer.
 */
using IXRARIX.Core.Utility.Reporting;
using IXRARIX.Data.Shapes;
using IXRARIX.Data.Shapes.Database;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;

namespace IXRARIX.UI.Dialogs.Shapes
{
    public partial class ShapeProperties : Grid
    {
        private DB_Base mShape;

        public ShapeProperties(DB_Base shape)
        {
            mShape = shape;
            DataContext = this;
            InitializeComponent();

            DrawShape(mShape);
            SetProperties(mShape);
        }

        #region Functions
        public void Refresh()
        {
            SetProperties(mShape);
        }

        private void DrawShape(DB_Base shape)
        {
            var geo = shape.DrawingGeometry;
            // A shape without drawing geometry gets an empty image rather than a stale one.
            if (geo != null)
                DrawShape(geo);
            else
                mImage.Source = null;
        }

        private void DrawShape(IShapeGeometry geo)
        {
            // scale the image
            var MaxBoundary = geo.MaxBoundary();
            var MinBoundary = geo.MinBoundary();
            double width = MaxBoundary.X - MinBoundary.X;
            double height = MaxBoundary.Y - MinBoundary.Y;
            double CenterX = (MaxBoundary.X + MinBoundary.X) / 2d;
            double CenterY = (MaxBoundary.Y + MinBoundary.Y) / 2d;
            // Fits the larger extent into the image width with a margin. For example, an image 110
            // wide and a shape 10 wide and 5 tall give 110 / 1.1 / 10 = 10, so the shape spans 100
            // and leaves 10 spare.
            double scale = mImage.Width / 1.1 / System.Math.Max(width, height);


            // draw the shape outline
            var drawing = new GeometryDrawing();
            var pen = new SolidColorBrush(Colors.Black);
            drawing.Pen = new Pen(pen, 1.5);

            var lineGeo = new GeometryGroup();

            // draw all the shape outline lines
            for (int i = 0; i < geo.Outlines; i++)
            {
                // Starting from the last corner closes the polygon: corners A, B, C produce edges
                // C-A, A-B and B-C.
                var prevPoint = geo.OutlinePolygon(i).CornerPoints.Last();
                foreach (var point in geo.OutlinePolygon(i).CornerPoints)
                {
                    double x1 = prevPoint.X - CenterX;
                    // Coordinates are shifted so the bounding-box centre sits at the origin. Y is
                    // negated because WPF's Y axis points down.
                    double y1 = (prevPoint.Y - CenterY) * -1d;
                    double x2 = point.X - CenterX;
                    double y2 = (point.Y - CenterY) * -1d;

                    // Each line is scaled about the origin, which is the shape centre after the
                    // shift, so scaling keeps the drawing centred.
                    lineGeo.Children.Add(new LineGeometry(new Point(x1, y1), new Point(x2, y2), new ScaleTransform(scale, scale)));
                    prevPoint = point;
                }
            }

            // draw all the shape hole lines
            for (int i = 0; i < geo.Holes; i++)
            {
                // Holes are drawn the same way as outlines, with the same pen, closing each
                // polygon from its last corner.
                var prevPoint = geo.HolePolygon(i).CornerPoints.Last();
                foreach (var point in geo.HolePolygon(i).CornerPoints)
                {
                    double x1 = prevPoint.X - CenterX;
                    double y1 = (prevPoint.Y - CenterY) * -1d;
                    double x2 = point.X - CenterX;
                    double y2 = (point.Y - CenterY) * -1d;

                    lineGeo.Children.Add(new LineGeometry(new Point(x1, y1), new Point(x2, y2), new ScaleTransform(scale, scale)));
                    prevPoint = point;
                }
            }

            // finalize the drawing
            drawing.Geometry = lineGeo;

            var drawingImage = new DrawingImage(drawing);
            // Freezing makes the image unmodifiable, so WPF need not track changes to it.
            drawingImage.Freeze();

            var image = new Image();
            image.Source = drawingImage;

            image.HorizontalAlignment = HorizontalAlignment.Center;
            image.VerticalAlignment = VerticalAlignment.Center;

            mImage.Source = image.Source;
        }

        private void SetProperties(DB_Base shape)
        {
            // Clearing first makes Refresh replace the text instead of appending a second copy.
            mProperties.Blocks.Clear();
            mProperties.Blocks.Add(new PropertiesFlowDoc(shape));
        }
        #endregion

        #region Support Classes
        private class PropertiesFlowDoc : Section
        {
            private ReportCategory mDimensions;
            private ReportCategory mCrossSection;

            public PropertiesFlowDoc(DB_Base shape)
            {
                // Uses the first subcategory of the Dimensions report, or the whole report when it
                // has no subcategories.
                mDimensions = new UIDatabaseShape(shape, "Dimensions").BuildReport().SubCategories.FirstOrDefault()
                    ?? new UIDatabaseShape(shape, "Dimensions").BuildReport();
                // Single throws unless the Cross-Section Properties report has exactly one
                // subcategory.
                mCrossSection = new UIDatabaseShape(shape, "Cross-Section Properties").BuildReport().SubCategories.Single();

                Blocks.Clear();
                Blocks.Add(Content());
            }

            #region Generate FlowDocument
            /// <summary>
            /// Produces heading then list for dimensions, then heading then list for cross-section
            /// properties, all in 12-point Tahoma.
            /// </summary>
            private Section Content()
            {
                var section = new Section();
                section.FontSize = 12;
                section.FontFamily = new FontFamily("Tahoma");
                section.Blocks.Add(Header(mDimensions));
                section.Blocks.Add(Section(mDimensions));
                section.Blocks.Add(Header(mCrossSection));
                section.Blocks.Add(Section(mCrossSection));
                return section;
            }

            private Paragraph Header(ReportCategory category)
            {
                return CreateParagraph(category.Heading);
            }

            private Section Section(ReportCategory category)
            {
                var section = new Section();
                section.Blocks.Add(CreateList(category));
                return section;
            }

            private List CreateList(ReportCategory category)
            {
                var paragraL = new List();
                // Each result's ToString text becomes one list item, in PropertyComparer order.
                foreach (var s in category.Results.OrderBy(r => r, PropertyComparer.Instance))
                {
                    paragraL.ListItems.Add(CreateListItem(s.ToString()));
                }
                return paragraL;
            }

            private ListItem CreateListItem(string s)
            {
                return new ListItem(CreateParagraph(s));
            }

            private Paragraph CreateParagraph(string s)
            {
                return new Paragraph(new Run(s));
            }
            #endregion

            #region private class UIDatabaseShape : Data.UIObject
            private class UIDatabaseShape : Data.UIObject
            {
                private string mDesiredCategory;
                public UIDatabaseShape(DB_Base shape, string desiredCategory) : base(shape)
                {
                    mDesiredCategory = desiredCategory;
                }

                /// <summary>
                /// Limits the report to properties in the one requested category.
                /// </summary>
                public override bool Visible(string propertyName, string categoryName)
                {
                    return categoryName == mDesiredCategory;
                }

                public override bool IsPropertyReadOnly(string propertyName)
                {
                    // Every property is reported as read-only.
                    return true;
                }
            }
            #endregion
        }

        private class PropertyComparer : IComparer<ReportResult>
        {
            /// <summary>
            /// Position in this list is the sort rank: Area sorts before I1, which sorts before I2,
            /// and so on.
            /// </summary>
            private List<string> AnalysisProperties;

            private static readonly PropertyComparer _Instance = new PropertyComparer();

            public static PropertyComparer Instance
            {
                get { return _Instance; }
            }

            private PropertyComparer()
            {
                AnalysisProperties = new List<string>();
                AnalysisProperties.Add("Area");
                AnalysisProperties.Add("I1");
                AnalysisProperties.Add("I2");
                AnalysisProperties.Add("S1plus");
                AnalysisProperties.Add("S1minus");
                AnalysisProperties.Add("S2plus");
                AnalysisProperties.Add("S2minus");
                AnalysisProperties.Add("J");
                AnalysisProperties.Add("Cw");
                AnalysisProperties.Add("α");
            }

            public int Compare(ReportResult x, ReportResult y)
            {
                // Equal references, including two nulls, compare equal; a single null sorts first.
                if (x == y)
                    return 0;
                else if (x == null)
                    return -1;
                else if (y == null)
                    return 1;

                // Listed names sort before unlisted ones, listed names by their list position, and
                // unlisted names by culture-sensitive string comparison. For example, "J" comes
                // before "Depth", "Area" (index 0) comes before "I2" (index 2), and "Depth" comes
                // before "Flange".
                if (AnalysisProperties.Contains(x.Name) && !AnalysisProperties.Contains(y.Name))
                    return -1;
                else if (!AnalysisProperties.Contains(x.Name) && AnalysisProperties.Contains(y.Name))
                    return 1;
                else if (AnalysisProperties.Contains(x.Name) && AnalysisProperties.Contains(y.Name))
                    return AnalysisProperties.IndexOf(x.Name).CompareTo(AnalysisProperties.IndexOf(y.Name));
                else
                    return x.Name.CompareTo(y.Name);
            }
        }
        #endregion
    }
}
