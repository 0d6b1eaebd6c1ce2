/*
 * Extends the library multi-line visual with a hidden child visual that holds one transparent
 * lathe tube per line segment. Nothing rebuilds the tubes automatically, so callers must invoke
 * UpdateLathe after changing Positions or LineThickness.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Media3D;
using Ab3d;
using Ab3d.Meshes;
using Ab3d.Visuals;

namespace IXRARIX.UI.Graphics
{
    public class BaseMultiLineVisual3D : MultiLineVisual3D
    {
        private BaseVisual3D mParent;
        private ModelVisual3D child;

        public BaseMultiLineVisual3D(BaseVisual3D parent) : base()
   {
     mParent = parent;

      child = new MyModelVisual3D(this);
      this.Children.Add(child);
   }

  public void UpdateLathe()
        {
            int count = Positions.Count;
   
            // With fewer than two positions the child keeps its previous content, so old tubes are
            // not cleared.
            if (count > 1)
            {
                Model3DGroup models = new Model3DGroup();

    // Positions are read in pairs, (0,1), (2,3) and so on; with five positions the fifth has no
    // partner and gets no tube.
    for (int i = 0; i < count - 1; i += 2)
     {
                    LatheSection[] sections = new LatheSection[2];
   
                    // Radius is half the pixel thickness times PixelSize, so the tube is as wide
                    // as the line itself.
                    sections[0] = new LatheSection(0, LineThickness / 2 * BaseGraphics.PixelSize, true);
                    sections[1] = new LatheSection(1, LineThickness / 2 * BaseGraphics.PixelSize, true);

                    // Three segments around the circumference give a triangular cross-section,
                    // coarser than the four used by the single-line visual.
                    LatheMesh3D lathMesh = new LatheMesh3D(Positions[i], Positions[i + 1], sections,
                                3, false, false, false);

                    GeometryModel3D model = new GeometryModel3D();
                    model.Material = new DiffuseMaterial(new SolidColorBrush(Colors.Transparent));
                    model.BackMaterial = model.Material;
                    model.Geometry = lathMesh.Geometry;
                    models.Children.Add(model);
                }

    child.Content = models;
            }
        }

        public class MyModelVisual3D : ModelVisual3D
        {
            public BaseMultiLineVisual3D Parent;
            public MyModelVisual3D(BaseMultiLineVisual3D parent)
                : base()
            {
                Parent = parent;
            }
        }

        public BaseVisual3D Parent { get { return mParent; } }

    }
}
