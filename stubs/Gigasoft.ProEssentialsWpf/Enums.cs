// Stand-in for Gigasoft.ProEssentials (Gigasoft.ProEssentials.Enums): the chart settings' value names that the callers use.
namespace Gigasoft.ProEssentials.Enums
{
	public enum AllowZooming { None, Horizontal, Vertical, HorzAndVert }
	public enum AnnotationHotSpot { None, Small, Medium, Large }
	public enum AnnotationInFront { In, FrontOfGraph, BeforeFont }
	public enum BevelStyle { None, RoundedSubtle }
	public enum BitmapStyle { Hide, Stretched }
	public enum CustomMenuState { Normal, Checked, Grayed }
	public enum DataPrecision { Native, NoDecimals, OneDecimal, TwoDecimals, ThreeDecimals }
	public enum DataShadows { None, Shadows, ThreeDimensional }
	public enum DefOrientation { Portrait, Landscape }
	public enum ExportDestDef { Clipboard, File, Printer }
	public enum ExportSizeDef { NoSizeOrPixel, Inches, Millimeters }
	public enum ExportTypeDef { Emf, Wmf, Bmp, Jpeg, Png, Svg }
	public enum FontSize { Small, Medium, Large }
	public enum GradientStyle { NoGradient, FromColor }
	public enum GraphAnnotationType { JustText, Rectangle, LineGrowUpRight, LineGrowDownLeft }
	public enum GridLineControl { Both, YAxis, XAxis, NoGrid, BothXY }
	public enum GridStyle { Thin, Thick, Dot, Dash }
	public enum HotSpotType { None, DataPoint }
	public enum LegendLocation { Top, Bottom, Left, Right }
	public enum LegendStyle { TwoLine, OneLine }
	public enum LineAnnotationType { Thin, Dash, Dot }
	public enum LineType { ThinSolid, MediumSolid, ThickSolid, Dash, Dot }
	public enum ManualScaleControl { None, Min, Max, MinAndMax, MinMax = MinAndMax }
	public enum MenuControl { Show, Hide }
	public enum MultiAxesSeparators { None, Thin, ThinPlusTick }
	public enum MultiAxisStyle { SeparateAxes, GroupAllAxes, LeftRight }
	public enum PageIDs { General }
	public enum PlotGradientStyle { NoGradient, GlowRightWide }
	public enum PointSize { Micro, Small, Medium, Large }
	public enum PointType { Plus, Cross, DotSolid }
	public enum PolyMode { SurfacePolygons, PolygonData, ThreeDBar, Scatter }
	public enum QuickStyle { NoStyle, LightInset, LightNoBorder, AshGradientHighRes3D }
	public enum RenderEngine { GDI, GdiPlus, Direct2D, Hybrid, MetaFileCache, GDIPlus = GdiPlus }
	public enum RotationDetail { WireFrame, PlotPoints, FullDetail }
	public enum RotationIncrement { IncBy1, IncBy2, IncBy5, IncBy10, IncBy15 }
	public enum ScaleControl { Normal, Log, PerGraphComplete }
	public enum SGraphPlottingMethod { Line, Bar, Point, PointsPlusLine, PointsPlusSpline, SplineNormal }
	public enum SGraphTALocation { leftBottom }
	public enum ShadingStyle { WhiteShading, ColorShading }
	public enum ShowAxis { All, GridNumbersOnly, None }
	public enum ShowBoundingBox { Never, Always }
	public enum SplineBevelStyle { None, RoundedSubtle }
	public enum TABorder { NoBorder, SingleLine, Shadow }
	public enum TextShadows { NoShadows, Shadows, BoldText, Angled }
	public enum ThreeDGraphPlottingMethod { Zero, One, Two, Three, Four }
	public enum ViewingStyle { Default, Mono }
	public enum ZoomStyle { Chart2D, FramedRect }
}
