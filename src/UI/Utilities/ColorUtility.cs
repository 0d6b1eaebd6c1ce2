using IXRARIX.Core.Interfaces;
using IXRARIX.Core.Utility;
using IXRARIX.Data.Annotations;

namespace IXRARIX.UI.Utilities
{
	/// <summary>
	/// Conversions between the program's colours and fonts and those of WPF and Windows Forms.
	/// </summary>
	public static class ColorUtility
	{
		public static System.Windows.Media.Color ToMediaColor(this IXRARIXColor color) =>
			System.Windows.Media.Color.FromArgb(color.A, color.R, color.G, color.B);

		/// <summary>
		/// Black or white, whichever reads better on the given background.
		/// </summary>
		public static System.Windows.Media.Color GetForgroundColor(this System.Windows.Media.Color background) =>
			0.299 * background.R + 0.587 * background.G + 0.114 * background.B > 128
				? System.Windows.Media.Colors.Black
				: System.Windows.Media.Colors.White;

		public static System.Drawing.Color ToDrawingColor(this IXRARIXColor color) =>
			System.Drawing.Color.FromArgb(color.A, color.R, color.G, color.B);

		public static System.Drawing.Font ToDrawingFont(this IXRARIXFont font) =>
			new System.Drawing.Font(font.Name, font.Size, (System.Drawing.FontStyle)(int)font.Style);

		public static IXRARIXFont ToIXRARIXFont(this System.Drawing.Font font) =>
			new IXRARIXFont(font.Name, font.Size, (IXRARIXFontStyle)(int)font.Style);
	}

	/// <summary>
	/// Conversions between the program's points and those of WPF 3D.
	/// </summary>
	public static class PointUtility
	{
		public static System.Windows.Media.Media3D.Point3D ToMediaPoint3D(this IPoint3D point) =>
			new System.Windows.Media.Media3D.Point3D(point.X, point.Y, point.Z);

		public static Core.Geometry.Point3D ToIXRARIXPoint3D(this System.Windows.Media.Media3D.Point3D point) =>
			new Core.Geometry.Point3D(point.X, point.Y, point.Z);
	}
}
