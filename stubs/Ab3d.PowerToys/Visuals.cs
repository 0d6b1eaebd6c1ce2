// Stand-in for Ab3d.PowerToys (Ab3d.Visuals): visuals that hold their properties; line visuals draw nothing.
using System;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Media3D;

namespace Ab3d.Visuals
{
	/// <summary>Base of the stand-in visuals. A hidden visual keeps its content aside until shown again.</summary>
	public abstract class Visual3DBase : ModelVisual3D
	{
		private bool mIsVisible = true;
		private Model3D mHiddenContent;

		public bool IsVisible
		{
			get { return mIsVisible; }
			set
			{
				if (mIsVisible == value)
					return;
				mIsVisible = value;
				if (value)
				{
					Content = mHiddenContent;
					mHiddenContent = null;
				}
				else
				{
					mHiddenContent = Content;
					Content = null;
				}
			}
		}
	}

	/// <summary>A screen-space line from StartPosition to EndPosition.</summary>
	public class LineVisual3D : Visual3DBase
	{
		/// <summary>
		/// These properties are only stored: no geometry is built and nothing is drawn, while
		/// Ab3d.PowerToys renders the line at LineThickness screen pixels.
		/// </summary>
		public Point3D StartPosition { get; set; }
		public Point3D EndPosition { get; set; }
		public Color LineColor { get; set; } = Colors.Black;
		public double LineThickness { get; set; } = 1.0;
	}

	/// <summary>Screen-space lines, one from each even position to the next.</summary>
	public class MultiLineVisual3D : Visual3DBase
	{
		/// <summary>
		/// As with LineVisual3D, nothing is drawn from these properties.
		/// </summary>
		public Point3DCollection Positions { get; set; }
		public Color LineColor { get; set; } = Colors.Black;
		public double LineThickness { get; set; } = 1.0;
	}

	/// <summary>A circle visual; draws nothing.</summary>
	public class CircleVisual3D : Visual3DBase
	{
	}

	/// <summary>A visual whose Content is one GeometryModel3D built by RefreshGeometry.</summary>
	public abstract class BaseModelVisual3D : Visual3DBase
	{
		public static readonly DependencyProperty MaterialProperty = DependencyProperty.Register("Material", typeof(Material),
			typeof(BaseModelVisual3D), new PropertyMetadata(null, OnMaterialChanged));

		public static readonly DependencyProperty BackMaterialProperty = DependencyProperty.Register("BackMaterial", typeof(Material),
			typeof(BaseModelVisual3D), new PropertyMetadata(null, OnMaterialChanged));

		protected readonly GeometryModel3D GeometryModel = new GeometryModel3D();
		protected BaseModelVisual3D()
		{
			Content = GeometryModel;
			RefreshGeometry();
		}

		public Material Material
		{
			get { return (Material)GetValue(MaterialProperty); }
			set { SetValue(MaterialProperty, value); }
		}

		public Material BackMaterial
		{
			get { return (Material)GetValue(BackMaterialProperty); }
			set { SetValue(BackMaterialProperty, value); }
		}

		protected static void OnPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			((BaseModelVisual3D)d).RefreshGeometry();
		}

		private static void OnMaterialChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			var visual = (BaseModelVisual3D)d;
			visual.GeometryModel.Material = visual.Material;
			visual.GeometryModel.BackMaterial = visual.BackMaterial;
		}

		protected static bool ValidatePositiveDoublePropertyValue(object value)
		{
			return (double)value > 0;
		}

		protected abstract void RefreshGeometry();

		protected void SetGeometry(MeshGeometry3D geometry)
		{
			GeometryModel.Geometry = geometry;
		}
	}

	/// <summary>A rectangle of Size around CenterPosition, facing Normal, its height along HeightDirection.</summary>
	public class PlaneVisual3D : BaseModelVisual3D
	{
		public static readonly DependencyProperty CenterPositionProperty = DependencyProperty.Register("CenterPosition", typeof(Point3D),
			typeof(PlaneVisual3D), new PropertyMetadata(new Point3D(), OnPropertyChanged));

		public static readonly DependencyProperty SizeProperty = DependencyProperty.Register("Size", typeof(Size),
			typeof(PlaneVisual3D), new PropertyMetadata(new Size(1, 1), OnPropertyChanged));

		public static readonly DependencyProperty NormalProperty = DependencyProperty.Register("Normal", typeof(Vector3D),
			typeof(PlaneVisual3D), new PropertyMetadata(new Vector3D(0, 1, 0), OnPropertyChanged));

		public static readonly DependencyProperty HeightDirectionProperty = DependencyProperty.Register("HeightDirection", typeof(Vector3D),
			typeof(PlaneVisual3D), new PropertyMetadata(new Vector3D(0, 0, -1), OnPropertyChanged));

		public Point3D CenterPosition
		{
			get { return (Point3D)GetValue(CenterPositionProperty); }
			set { SetValue(CenterPositionProperty, value); }
		}

		public Size Size
		{
			get { return (Size)GetValue(SizeProperty); }
			set { SetValue(SizeProperty, value); }
		}

		public Vector3D Normal
		{
			get { return (Vector3D)GetValue(NormalProperty); }
			set { SetValue(NormalProperty, value); }
		}

		public Vector3D HeightDirection
		{
			get { return (Vector3D)GetValue(HeightDirectionProperty); }
			set { SetValue(HeightDirectionProperty, value); }
		}

		/// <summary>
		/// The cell counts are ignored and the plane is always one quad of two triangles, while
		/// Ab3d.PowerToys divides it into that many cells.
		/// </summary>
		public int WidthCellsCount { get; set; } = 1;
		public int HeightCellsCount { get; set; } = 1;

		protected override void RefreshGeometry()
		{
			var n = Normal;
			var h = HeightDirection;
			n.Normalize();
			h = h - n * Vector3D.DotProduct(h, n);
			if (h.Length < 1e-12)
				return;
			h.Normalize();
			var w = Vector3D.CrossProduct(h, n);
			var c = CenterPosition;
			double hw = Size.Width / 2, hh = Size.Height / 2;
			var mesh = new MeshGeometry3D();
			mesh.Positions.Add(c - w * hw - h * hh);
			mesh.Positions.Add(c + w * hw - h * hh);
			mesh.Positions.Add(c + w * hw + h * hh);
			mesh.Positions.Add(c - w * hw + h * hh);
			foreach (int i in new[] { 0, 1, 2, 0, 2, 3 })
				mesh.TriangleIndices.Add(i);
			SetGeometry(mesh);
		}
	}

	/// <summary>Three coloured axes of Length; derived classes build the model in CreateModel.</summary>
	public class ColoredAxisVisual3D : Visual3DBase
	{
		public double Length { get; set; } = 100;
		public double LineThickness { get; set; } = 2;
		public Color XAxisColor { get; set; } = Colors.Red;
		public Color YAxisColor { get; set; } = Colors.Green;
		public Color ZAxisColor { get; set; } = Colors.Blue;

		public ColoredAxisVisual3D()
		{
			CreateModel();
		}

		protected static void OnPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			((ColoredAxisVisual3D)d).CreateModel();
		}

		/// <summary>
		/// Empty here, so the axes show nothing, whereas Ab3d.PowerToys draws the three coloured
		/// axes.
		/// </summary>
		protected virtual void CreateModel()
		{
		}
	}
}
