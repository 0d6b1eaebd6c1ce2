// Stand-in for Gigasoft.ProEssentials: the chart settings groups (PeData, PeGrid, PeString, ...) that hold what the callers set.
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;
using Gigasoft.ProEssentials.Enums;

namespace Gigasoft.ProEssentials
{
	/// <summary>A list of settings by index; it grows as values are set and reads default(T) where nothing was set.</summary>
	public class PeArray<T>
	{
		private readonly List<T> mItems = new List<T>();

		public T this[int index]
		{
			get { return index >= 0 && index < mItems.Count ? mItems[index] : default(T); }
			set
			{
				while (mItems.Count <= index)
					mItems.Add(default(T));
				mItems[index] = value;
			}
		}

		public int Count => mItems.Count;

		public void Clear()
		{
			mItems.Clear();
		}

		public void CopyFrom(T[] values)
		{
			mItems.Clear();
			mItems.AddRange(values);
		}
	}

	/// <summary>Settings by two indices (subset, point); default(T) where nothing was set.</summary>
	public class PeArray2<T>
	{
		private readonly Dictionary<(int, int), T> mItems = new Dictionary<(int, int), T>();

		public T this[int first, int second]
		{
			get { return mItems.TryGetValue((first, second), out var value) ? value : default(T); }
			set { mItems[(first, second)] = value; }
		}

		public void Clear()
		{
			mItems.Clear();
		}
	}

	public class PeAnnotationSettings
	{
		public class AxisAnnotations
		{
			public PeArray<double> X { get; } = new PeArray<double>();
			public PeArray<string> XText { get; } = new PeArray<string>();
			public PeArray<Color> XColor { get; } = new PeArray<Color>();
		}

		public class GraphAnnotations
		{
			public PeArray<int> Axis { get; } = new PeArray<int>();
			public PeArray<int> BevelStyle { get; } = new PeArray<int>();
			public PeArray<bool> Bold { get; } = new PeArray<bool>();
			public PeArray<Color> Color { get; } = new PeArray<Color>();
			public PeArray<float> FontSize { get; } = new PeArray<float>();
			public PeArray<string> Font { get; } = new PeArray<string>();
			public PeArray<Color> GradientColor { get; } = new PeArray<Color>();
			public PeArray<int> GradientStyle { get; } = new PeArray<int>();
			public PeArray<AnnotationInFront> InFront { get; } = new PeArray<AnnotationInFront>();
			public bool Moveable { get; set; }
			public bool OnSurfaces { get; set; }
			public double SizeCntl { get; set; } = 1.0;
			public PeArray<bool> SubsetObstacles { get; } = new PeArray<bool>();
			public PeArray<string> Text { get; } = new PeArray<string>();
			public PeArray<int> TextLocation { get; } = new PeArray<int>();
			public PeArray<int> Type { get; } = new PeArray<int>();
			public PeArray<double> X { get; } = new PeArray<double>();
			public PeArray<double> Y { get; } = new PeArray<double>();
			public PeArray<double> Z { get; } = new PeArray<double>();
		}

		public class LineAnnotations
		{
			public PeArray<double> YAxis { get; } = new PeArray<double>();
			public PeArray<Color> YAxisColor { get; } = new PeArray<Color>();
			public PeArray<LineAnnotationType> YAxisType { get; } = new PeArray<LineAnnotationType>();
		}

		public class TableAnnotations
		{
			public SGraphTALocation Location { get; set; }
		}

		public AxisAnnotations Axis { get; } = new AxisAnnotations();
		public GraphAnnotations Graph { get; } = new GraphAnnotations();
		public LineAnnotations Line { get; } = new LineAnnotations();
		public TableAnnotations Table { get; } = new TableAnnotations();
		public bool InFront { get; set; }
		public bool Show { get; set; }
	}

	public class PeColorSettings
	{
		public class MonoColors
		{
			public Color GraphBackground { get; set; } = Colors.White;
		}

		public bool BitmapGradientMode { get; set; }
		public Color Desk { get; set; } = Colors.White;
		public BitmapStyle DeskBmpStyle { get; set; }
		public Color DeskGradientStart { get; set; }
		public Color DeskGradientEnd { get; set; }
		public GradientStyle DeskGradientStyle { get; set; }
		public Color GraphBackground { get; set; } = Colors.White;
		public string GraphBmpFilename { get; set; }
		public BitmapStyle GraphBmpStyle { get; set; }
		public Color GraphForeground { get; set; } = Colors.Black;
		public Color GraphGradientStart { get; set; }
		public Color GraphGradientEnd { get; set; }
		public GradientStyle GraphGradientStyle { get; set; }
		public MonoColors Mono { get; } = new MonoColors();
		public Color PointBorderColor { get; set; }
		public QuickStyle QuickStyle { get; set; }
		public PeArray<Color> SubsetColors { get; } = new PeArray<Color>();
		public Color Text { get; set; } = Colors.Black;
		public Color TickColor { get; set; } = Colors.Black;
		public ViewingStyle ViewingStyle { get; set; }
		public Color XAxis { get; set; } = Colors.Black;
		public Color YAxis { get; set; } = Colors.Black;
		public Color ZAxis { get; set; } = Colors.Black;
	}

	public class PeConfigureSettings
	{
		public bool AntiAliasGraphics { get; set; }
		public bool AntiAliasText { get; set; }
		public TABorder BorderTypes { get; set; }
		public bool CacheBmp { get; set; }
		public int ImageAdjustBottom { get; set; }
		public int ImageAdjustLeft { get; set; }
		public int ImageAdjustRight { get; set; }
		public int ImageAdjustTop { get; set; }
		public bool PrepareImages { get; set; }
		public RenderEngine RenderEngine { get; set; }
		public TextShadows TextShadows { get; set; }
	}

	public class PeDataSettings
	{
		public bool AutoScaleData { get; set; } = true;
		public double NullDataValue { get; set; }
		public double NullDataValueX { get; set; }
		/// <summary>
		/// Points and Subsets bound nothing in this stub: X and Y below accept and keep any index
		/// pair, whatever these counts are; the ProEssentials control sizes its data from these two
		/// counts.
		/// </summary>
		public int Points { get; set; }
		public DataPrecision Precision { get; set; }
		public int ScaleForYData { get; set; }
		public int Subsets { get; set; }
		/// <summary>X[subset, point].</summary>
		public PeArray2<float> X { get; } = new PeArray2<float>();
		/// <summary>Y[subset, point].</summary>
		public PeArray2<float> Y { get; } = new PeArray2<float>();
	}

	public class PeFontSettings
	{
		public class TextFont
		{
			public string Font { get; set; } = "Arial";
			public bool Bold { get; set; }
			public bool Italic { get; set; }
		}

		public int AxesAnnotationTextSize { get; set; } = 100;
		public bool Fixed { get; set; }
		public Gigasoft.ProEssentials.Enums.FontSize FontSize { get; set; }
		public int GraphAnnotationTextSize { get; set; } = 100;
		public TextFont Label { get; } = new TextFont();
		public TextFont MainTitle { get; } = new TextFont();
		public TextFont SubTitle { get; } = new TextFont();
		public float SizeAxisLabelCntl { get; set; } = 1.0f;
		public float SizeGridNumberCntl { get; set; } = 1.0f;
	}

	public class PeGridSettings
	{
		public class GridConfigure
		{
			public int AutoMinMaxPadding { get; set; }
			public double ManualMinX { get; set; }
			public double ManualMaxX { get; set; }
			public double ManualMinY { get; set; }
			public double ManualMaxY { get; set; }
			public double ManualMinZ { get; set; }
			public double ManualMaxZ { get; set; }
			public ManualScaleControl ManualScaleControlX { get; set; }
			public ManualScaleControl ManualScaleControlY { get; set; }
			public ManualScaleControl ManualScaleControlZ { get; set; }
			public ScaleControl XAxisScaleControl { get; set; }
			public ScaleControl YAxisScaleControl { get; set; }
		}

		public class GridOption
		{
			public MultiAxesSeparators MultiAxesSeparators { get; set; }
			public MultiAxisStyle MultiAxisStyle { get; set; }
			public ShowAxis ShowXAxis { get; set; }
			public ShowAxis ShowYAxis { get; set; }
			public ShowAxis ShowZAxis { get; set; }
		}

		/// <summary>The zoomed range; with no zoom it is empty.</summary>
		public class GridZoom
		{
			public double MinX { get; set; }
			public double MaxX { get; set; }
			public double MinY { get; set; }
			public double MaxY { get; set; }
		}

		public GridConfigure Configure { get; } = new GridConfigure();
		public bool InFront { get; set; }
		public GridLineControl LineControl { get; set; }
		public PeArray<int> MultiAxesSubsets { get; } = new PeArray<int>();
		public GridOption Option { get; } = new GridOption();
		public GridStyle Style { get; set; }
		public int WorkingAxis { get; set; }
		public GridZoom Zoom { get; } = new GridZoom();
	}

	public class PeLegendSettings
	{
		public LegendLocation Location { get; set; }
		public bool SimpleLine { get; set; }
		public bool SimplePoint { get; set; }
		public LegendStyle Style { get; set; }
		public PeArray<LineType> SubsetLineTypes { get; } = new PeArray<LineType>();
		public PeArray<PointType> SubsetPointTypes { get; } = new PeArray<PointType>();
		public PeArray<int> SubsetsToLegend { get; } = new PeArray<int>();
	}

	public class PePlotSettings
	{
		public class PlotOption
		{
			public bool AddSkirts { get; set; }
			public BevelStyle AreaBevelStyle { get; set; }
			public PlotGradientStyle AreaGradientStyle { get; set; }
			public bool BarGlassEffect { get; set; }
			public int GradientBars { get; set; }
			public int LineGapThreshold { get; set; }
			public bool LineShadows { get; set; }
			public int LineSymbolThickness { get; set; }
			public bool NullDataGaps { get; set; }
			public ShadingStyle ShadingStyle { get; set; }
			public ShowBoundingBox ShowBoundingBox { get; set; }
			public SplineBevelStyle SplineBevelStyle { get; set; }
			public PlotGradientStyle SplineGradientStyle { get; set; }
		}

		public DataShadows DataShadows { get; set; }
		public bool MarkDataPoints { get; set; }
		public PlotOption Option { get; } = new PlotOption();
		public PointSize PointSize { get; set; }
		public PolyMode PolyMode { get; set; }
		public bool Show3dShadows { get; set; }
		public PeArray<LineType> SubsetLineTypes { get; } = new PeArray<LineType>();
		public PeArray<PointType> SubsetPointTypes { get; } = new PeArray<PointType>();
	}

	public class SGraphPlotSettings : PePlotSettings
	{
		public SGraphPlottingMethod Method { get; set; }
	}

	public class ThreeDPlotSettings : PePlotSettings
	{
		public ThreeDGraphPlottingMethod Method { get; set; }
	}

	public class PeSpecialSettings
	{
		public int DpiX { get; set; } = 96;
		public int DpiY { get; set; } = 96;
		/// <summary>The handle that Api calls take; the stand-in's charts have none (0).</summary>
		public int HObject => 0;
	}

	public class PeStringSettings
	{
		public string MainTitle { get; set; }
		public string SubTitle { get; set; }
		public PeArray<string> MultiBottomTitles { get; } = new PeArray<string>();
		public PeArray<string> MultiSubTitles { get; } = new PeArray<string>();
		public PeArray<string> SubsetLabels { get; } = new PeArray<string>();
		public bool TruncateYAxisLabels { get; set; }
		public string XAxisLabel { get; set; }
		public string YAxisLabel { get; set; }
		public string ZAxisLabel { get; set; }
	}

	public class PeUserInterfaceSettings
	{
		public class AllowSettings
		{
			public bool Customization { get; set; }
			public bool FocalRect { get; set; }
			public bool Popup { get; set; }
			public ZoomStyle ZoomStyle { get; set; }
			public AllowZooming Zooming { get; set; }
		}

		public class CursorSettings
		{
			/// <summary>Where the mouse last moved over the chart.</summary>
			public Point LastMouseMove { get; internal set; }
			public bool MouseCursorControl { get; set; }
		}

		public class DialogSettings
		{
			public bool AllowSvgExport { get; set; }
			public ExportDestDef ExportDestDef { get; set; }
			public int ExportImageDpi { get; set; }
			public ExportSizeDef ExportSizeDef { get; set; }
			public ExportTypeDef ExportTypeDef { get; set; }
			public string ExportUnitXDef { get; set; }
			public string ExportUnitYDef { get; set; }
			public bool Style { get; set; }
			public bool Subsets { get; set; }
		}

		public class HotSpotSettings
		{
			public bool Data { get; set; }
			public AnnotationHotSpot GraphAnnotation { get; set; }
		}

		public class MenuSettings
		{
			public bool AnnotationControl { get; set; }
			/// <summary>CustomMenuState[menu, submenu].</summary>
			public PeArray2<CustomMenuState> CustomMenuState { get; } = new PeArray2<CustomMenuState>();
			public MenuControl DataShadow { get; set; }
			public MenuControl GridLine { get; set; }
			public MenuControl MarkDataPoints { get; set; }
			public int MaxDataPrecision { get; set; }
		}

		public class ScrollbarSettings
		{
			public bool HorzScrollBar { get; set; }
			public bool VertScrollBar { get; set; }
			public bool MouseDraggingX { get; set; }
			public bool MouseDraggingY { get; set; }
			public bool ScrollingHorzZoom { get; set; }
			public bool ScrollingVertZoom { get; set; }
			public int ViewingHeight { get; set; }
		}

		public AllowSettings Allow { get; } = new AllowSettings();
		public bool AutoRotation { get; set; }
		public CursorSettings Cursor { get; } = new CursorSettings();
		public DialogSettings Dialog { get; } = new DialogSettings();
		public HotSpotSettings HotSpot { get; } = new HotSpotSettings();
		public MenuSettings Menu { get; } = new MenuSettings();
		public RotationDetail RotationDetail { get; set; }
		public RotationIncrement RotationIncrement { get; set; }
		public int RotationSpeed { get; set; }
		public ScrollbarSettings Scrollbar { get; } = new ScrollbarSettings();
	}
}
