/*
 * Extends the library line visual with a hidden tube mesh that follows the line. A nested child
 * visual holds a transparent lathe model, which UpdateLathe rebuilds whenever the thickness,
 * endpoints or color are set through this class. The child is created in the constructor but has
 * no content until one of those setters runs.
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
    public class BaseLineVisual3D : LineVisual3D
    {
        private BaseVisual3D mParent;
        private ModelVisual3D child;

        public BaseLineVisual3D(BaseVisual3D parent) : base()
   {
     mParent = parent;

      // The back-reference lets code that reaches the child visual find the line that owns it.
      child = new MyModelVisual3D(this);
      this.Children.Add(child);
   }

        public BaseVisual3D Parent { get { return mParent; } }

        public class MyModelVisual3D : ModelVisual3D
        {
            public BaseLineVisual3D Parent;
            public MyModelVisual3D(BaseLineVisual3D parent)
                : base()
            {
                Parent = parent;
            }
        }

        /// <summary>
        /// These properties hide the base ones rather than overriding them, so assignments made
        /// through a LineVisual3D reference skip UpdateLathe and leave the tube stale.
        /// </summary>
        public double LineThickness
        {
            get
         {
                return base.LineThickness;
            }
            set
            {
                base.LineThickness = value;
                UpdateLathe();
            }
        }

        public Point3D StartPosition
        {
            get
         {
                return base.StartPosition;
            }
            set
         {
                base.StartPosition = value;
                UpdateLathe();
            }
        }

        public Point3D EndPosition
        {
            get
         {
                return base.EndPosition;
            }
            set
            {
                base.EndPosition = value;
                UpdateLathe();
            }
        }

        public Color LineColor
        {
            get
            {
                return base.LineColor;
            }
            set
         {
                base.LineColor = value;
                UpdateLathe();
            }
        }

        private void UpdateLathe()
        {
            // Two sections at 0 and 1 give a straight tube of constant radius; with a thickness of
            // 12 the radius is 7 * PixelSize.
            LatheSection[] sections = new LatheSection[2];

         sections[0] = new LatheSection(0, LineThickness * 7 / 12 * BaseGraphics.PixelSize, true);
         sections[1] = new LatheSection(1, LineThickness * 7 / 12 * BaseGraphics.PixelSize, true);

         LatheMesh3D lathMesh = new LatheMesh3D(StartPosition, EndPosition, sections,
                     4, false, false, false);

         // Transparent front and back materials give the tube geometry but no visible color, and
         // replacing Content discards the previous model.
         GeometryModel3D model = new GeometryModel3D();
         model.Material = new DiffuseMaterial(new SolidColorBrush(Colors.Transparent));
         model.BackMaterial = model.Material;
         model.Geometry = lathMesh.Geometry;
            child.Content = model;
        }

    }
}
