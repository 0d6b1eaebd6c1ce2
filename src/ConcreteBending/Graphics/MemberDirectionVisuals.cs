/*
 * Draws direction markers for every visible beam: a green sphere at 7% of the beam's length and a
 * red one at 93%, only while a project is open and the filter's beam-direction option is on. One
 * frozen sphere mesh and two frozen materials are built once and shared by every marker. Each
 * marker gets its own frozen transform that scales the sphere by the pixel size, then moves it to
 * the point. In picture view the point is also lifted by half the local thickness.
 */
using System.Linq;
using System.Windows.Media;
using System.Windows.Media.Media3D;
using Ab3d.Meshes;
using IXRARIX.ConcreteBending.Controls;
using IXRARIX.ConcreteBending.Data;
using static IXRARIX.ConcreteBending.Filters.ModelFilter;
using IXRARIX.ConcreteBending.Filters;
using IXRARIX.ConcreteBending.Management;
using static IXRARIX.ConcreteBending.Management.CB;
using IXRARIX.Core.Interfaces;
using static IXRARIX.UI.Graphics.BaseGraphics;

namespace IXRARIX.ConcreteBending.Graphics
{
    public class MemberDirectionVisuals
    {
        public static ModelVisual3D DrawMeshedMembers()
        {
            var result = new Model3DGroup();
            if (Controller.IsProjectOpen && ModelFilter.Filter.ShowBeamDirection)
            {
                foreach (var member in Controller.Project.Model.Beams.Where(ModelFilter.Filter.Visible))
                {
                    for (int i = 0; i < 2; i++)
                    {
                        // i = 0 gives the start marker at ratio .07 and i = 1 the end marker at
                        // .93, and the same i picks green or red on the next line.
                        var pt = member.PointAtRatio(i == 0 ? .07 : .93);
                        var ball = new GeometryModel3D(mSphere, i == 0 ? mStart : mEnd)
                                  {Transform = MakeTransform(pt)};
                        result.Children.Add(ball);
                    }
                }
            }

            return new ModelVisual3D {Content = result};
        }

        private static MeshGeometry3D MakeGeometry()
        {
            var ball = new SphereMesh3D(new Point3D(0, 0, 0),
                                        GraphicSizes.VertexRadius * 1.2, 7);
            var geometryIn = ball.Geometry;
            geometryIn.Freeze();
            return geometryIn;
        }

        private static Material MakeMaterial(Color color)
        {
            var brush = new SolidColorBrush(color);
            brush.Freeze();
            var mat = new DiffuseMaterial(brush);
            mat.Freeze();
            return mat;
        }

        private static Transform3DGroup MakeTransform(IPoint3D pt)
        {
            // Scale is added before the translation, so the unit sphere is sized about its own
            // centre; in the other order the point's offset would be scaled too.
            var result = new Transform3DGroup
                         {
                             Children =
                             {
                                 new ScaleTransform3D(PixelSize, PixelSize, PixelSize),
                             }
                         };

            // In picture view the marker sits on the mid-thickness surface: a thickness of 0.2 at
            // the point adds 0.1 to Z; in line view nothing is added.
            double extrusion =
                ModelFilter.Filter.PictureView
                    ? Controller.Project.Model.Thickness(pt)
                    : 0.0f;
            result.Children.Add(new TranslateTransform3D(pt.X, pt.Y, pt.Z + extrusion / 2));
            result.Freeze();
            return result;
        }

#region Fields

        // Materials
        private static readonly Material
            mStart = MakeMaterial(Colors.Green),
            mEnd   = MakeMaterial(Colors.Red);

        /// <summary>
        /// Frozen so the single mesh can be shared by every marker that DrawMeshedMembers creates.
        /// </summary>
        private static readonly MeshGeometry3D mSphere = MakeGeometry();

#endregion Fields
    }
}
