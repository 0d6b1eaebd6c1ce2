// Stand-in for Ab3d.PowerToys (Ab3d.Models, Ab3d.Common.Models): line and text models built as plain WPF models.
using System;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Media3D;
using Ab3d.Common.Models;
using Ab3d.Meshes;

namespace Ab3d.Common.Models
{
	public enum LineCap
	{
		Flat,
		Square,
		Arrow2
	}
}

namespace Ab3d.Models
{
	/// <summary>Lines as thin solid cylinders, so that they can be hit-tested like any mesh.</summary>
	public static class Line3DFactory
	{
		public static GeometryModel3D CreateLine3D(Point3D startPosition, Point3D endPosition, double lineThickness, Color lineColor,
			LineCap startLineCap, LineCap endLineCap, Visual3D parentViewport3DVisual)
		{
			var sections = new[] { new LatheSection(0, lineThickness / 2, false), new LatheSection(1, lineThickness / 2, false) };
			var mesh = new LatheMesh3D(startPosition, endPosition, sections, 6, true, true, false).Geometry;
			return new GeometryModel3D(mesh, new DiffuseMaterial(new SolidColorBrush(lineColor)));
		}

		/// <summary>An arc of segments lines around center in the plane normal to normal; angles in degrees from zeroAngleDirection.</summary>
		public static Model3DGroup CreateLineArc3D(Point3D centerPosition, Vector3D normal, double radius, Vector3D zeroAngleDirection,
			double startAngle, double endAngle, int segments, double lineThickness, Color lineColor,
			LineCap startLineCap, LineCap endLineCap, Visual3D parentViewport3DVisual)
		{
			normal.Normalize();
			var x = zeroAngleDirection - normal * Vector3D.DotProduct(zeroAngleDirection, normal);
			x.Normalize();
			var y = Vector3D.CrossProduct(normal, x);
			var group = new Model3DGroup();
			Point3D Pos(int k)
			{
				double a = (startAngle + (endAngle - startAngle) * k / segments) * Math.PI / 180.0;
				return centerPosition + (x * Math.Cos(a) + y * Math.Sin(a)) * radius;
			}
			for (int k = 0; k < segments; k++)
				group.Children.Add(CreateLine3D(Pos(k), Pos(k + 1), lineThickness, lineColor, startLineCap, endLineCap, parentViewport3DVisual));
			return group;
		}
	}

	/// <summary>
	/// 3D text. The stand-in has no vector font: it gives an empty model group at the text's place,
	/// and measures text as a line of characters each 0.6 of the font size wide.
	/// </summary>
	public static class Text3DFactory
	{
		public const double CharacterWidthFactor = 0.6;

		public static Model3D CreateCenteredText3D(Point3D centerPosition, Vector3D textDirection, Vector3D upDirection, string text,
			Color textColor, double fontSize, double lineThickness, Visual3D parentViewport3DVisual)
		{
			return new Model3DGroup();
		}

		public static Size MeasureText(string text, double fontSize)
		{
			return new Size((text ?? "").Length * fontSize * CharacterWidthFactor, fontSize);
		}
	}
}
