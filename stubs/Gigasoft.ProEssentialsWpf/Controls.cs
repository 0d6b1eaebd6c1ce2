// Stand-in for Gigasoft.ProEssentials: chart controls that hold their settings and data; they draw no chart.
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Gigasoft.ProEssentials.Enums;
using Gigasoft.ProEssentials.EventArg;
using Gigasoft.ProEssentials.Structs;

namespace Gigasoft.ProEssentials.Structs
{
	public struct HotSpotData
	{
		public HotSpotType Type;
		public int Data1;
		public int Data2;
	}

	public struct PolygonData
	{
		public int NumberOfVertices;
		public int PolyColor;
		public float Vertice0X, Vertice0Y, Vertice0Z;
		public float Vertice1X, Vertice1Y, Vertice1Z;
		public float Vertice2X, Vertice2Y, Vertice2Z;
		public float Vertice3X, Vertice3Y, Vertice3Z;
	}
}

namespace Gigasoft.ProEssentials.EventArg
{
	public class DataHotSpotEventArgs : EventArgs
	{
		public int SubsetIndex { get; set; }
		public int PointIndex { get; set; }
	}

	public class CustomMenuEventArgs : EventArgs
	{
		public int MenuIndex { get; set; }
		public int SubmenuIndex { get; set; }
	}

	public class CustomGridNumberEventArgs : EventArgs
	{
		public int AxisType { get; set; }
		public double NumberValue { get; set; }
		public string NumberString { get; set; }
	}

	public class TableAnnotationEventArgs : EventArgs
	{
	}
}

namespace Gigasoft.ProEssentials
{
	/// <summary>Low-level property calls on a chart handle; the stand-in's charts have no handle, so nothing is set.</summary>
	public static class Api
	{
		public static int PEvsetW(int hObject, int property, PolygonData[] data, int count)
		{
			return 0;
		}
	}

	/// <summary>The chart's functions. Without a drawn chart there is no hot spot, no zoom and no saved chart object.</summary>
	public class PeFunctionSettings
	{
		private readonly PeChartBase mChart;

		internal PeFunctionSettings(PeChartBase chart)
		{
			mChart = chart;
			Image = new ImageFunctions(chart);
		}

		public class DialogFunctions
		{
			/// <summary>The customization dialog belongs to the vendor's chart engine; the stand-in has none.</summary>
			public void Customize(PageIDs page)
			{
			}
		}

		/// <summary>Images of the control as WPF draws it.</summary>
		public class ImageFunctions
		{
			private readonly PeChartBase mChart;

			internal ImageFunctions(PeChartBase chart)
			{
				mChart = chart;
			}

			public int DpiX { get; set; } = 96;
			public int DpiY { get; set; } = 96;

			private BitmapSource Render(int width, int height)
			{
				var bitmap = new RenderTargetBitmap(Math.Max(1, width), Math.Max(1, height), 96, 96, PixelFormats.Pbgra32);
				bitmap.Render(mChart);
				return bitmap;
			}

			public void BitmapToClipboard(int width, int height)
			{
				Clipboard.SetImage(Render(width, height));
			}

			public Stream JpegToStream(int width, int height)
			{
				var encoder = new JpegBitmapEncoder();
				encoder.Frames.Add(BitmapFrame.Create(Render(width, height)));
				var stream = new MemoryStream();
				encoder.Save(stream);
				stream.Position = 0;
				return stream;
			}

			/// <summary>WPF makes no metafiles: nothing is written and false is returned.</summary>
			public bool MetafileToFile(int width, int height, string fileName)
			{
				return false;
			}
		}

		public DialogFunctions Dialog { get; } = new DialogFunctions();
		public ImageFunctions Image { get; private set; }

		/// <summary>Leaves the values unchanged: without a drawn graph no pixel maps to a graph value.</summary>
		public void ConvPixelToGraph(ref int axis, ref int pixelX, ref int pixelY, ref double graphX, ref double graphY,
			bool toGraph, bool rightAxis, bool topAxis)
		{
		}

		/// <summary>
		/// Finds nothing in this stub, so GetHotSpotData still reports HotSpotType.None afterwards;
		/// the ProEssentials control looks up which chart element lies under the given pixel.
		/// </summary>
		public void GetHotSpot(int x, int y)
		{
		}

		public HotSpotData GetHotSpotData()
		{
			return new HotSpotData { Type = HotSpotType.None };
		}

		/// <summary>0: the stand-in saves no chart objects.</summary>
		public int SaveObjectToFile(string fileName)
		{
			return 0;
		}

		/// <summary>0: the stand-in loads no chart objects.</summary>
		public int LoadObjectFromFile(string fileName)
		{
			return 0;
		}

		/// <summary>
		/// Prints nothing in this stub; the ProEssentials control sends the chart to the printer at
		/// the given size and orientation.
		/// </summary>
		public void PrintGraph(int width, int height, DefOrientation orientation)
		{
		}

		/// <summary>
		/// Only redraws in this stub, as do PartialReinitialize, ReinitializeResetImage and
		/// ResetImage; the ProEssentials control rebuilds the chart image from the current property
		/// values.
		/// </summary>
		public void Reinitialize()
		{
			mChart.InvalidateVisual();
		}

		public void PartialReinitialize()
		{
			mChart.InvalidateVisual();
		}

		public void ReinitializeResetImage()
		{
			mChart.InvalidateVisual();
		}

		public void ResetImage(int width, int height)
		{
			mChart.InvalidateVisual();
		}

		public void Reset()
		{
			mChart.ResetSettings();
		}

		/// <summary>
		/// Only redraws in this stub, and no zoom is ever in place to undo; the ProEssentials
		/// control returns the chart to its unzoomed view.
		/// </summary>
		public void UndoZoom()
		{
			mChart.InvalidateVisual();
		}
	}

	/// <summary>What the 2D and 3D charts share.</summary>
	public abstract class PeChartBase : Control
	{
		public delegate void CursorMovedEventHandler(object sender, EventArgs e);
		public delegate void CustomGridNumberEventHandler(object sender, CustomGridNumberEventArgs e);
		public delegate void CustomMenuEventHandler(object sender, CustomMenuEventArgs e);
		public delegate void CustomizeDlgEventHandler(object sender, EventArgs e);
		public delegate void DataHotSpotEventHandler(object sender, DataHotSpotEventArgs e);
		public delegate void ParamUpdateEventHandler(object sender, EventArgs e);
		public delegate void TableAnnotationEventHandler(object sender, TableAnnotationEventArgs e);
		public delegate void ZoomInEventHandler(object sender, EventArgs e);

#pragma warning disable CS0067
		public event CustomizeDlgEventHandler PeCustomizeDlg;
		public event ParamUpdateEventHandler PeParamUpdate;
#pragma warning restore CS0067

		protected PeChartBase()
		{
			PeFunction = new PeFunctionSettings(this);
			ResetSettings();
		}

		public PeAnnotationSettings PeAnnotation { get; private set; }
		public PeColorSettings PeColor { get; private set; }
		public PeConfigureSettings PeConfigure { get; private set; }
		public PeDataSettings PeData { get; private set; }
		public PeFontSettings PeFont { get; private set; }
		public PeFunctionSettings PeFunction { get; private set; }
		public PeGridSettings PeGrid { get; private set; }
		public PeSpecialSettings PeSpecial { get; private set; }
		public PeStringSettings PeString { get; private set; }
		public PeUserInterfaceSettings PeUserInterface { get; private set; }

		/// <summary>Puts every setting and the data back to the defaults.</summary>
		internal virtual void ResetSettings()
		{
			PeAnnotation = new PeAnnotationSettings();
			PeColor = new PeColorSettings();
			PeConfigure = new PeConfigureSettings();
			PeData = new PeDataSettings();
			PeFont = new PeFontSettings();
			PeGrid = new PeGridSettings();
			PeSpecial = new PeSpecialSettings();
			PeString = new PeStringSettings();
			PeUserInterface = new PeUserInterfaceSettings();
		}

		public void Invalidate()
		{
			InvalidateVisual();
		}

		protected override void OnMouseMove(MouseEventArgs e)
		{
			PeUserInterface.Cursor.LastMouseMove = e.GetPosition(this);
			base.OnMouseMove(e);
		}
	}

	/// <summary>The scientific (2D) graph.</summary>
	public class PesgoWpf : PeChartBase
	{
#pragma warning disable CS0067
		public event CursorMovedEventHandler PeCursorMoved;
		public event CustomGridNumberEventHandler PeCustomGridNumber;
		public event CustomMenuEventHandler PeCustomMenu;
		public event DataHotSpotEventHandler PeDataHotSpot;
		public event TableAnnotationEventHandler PeTableAnnotation;
		public event ZoomInEventHandler PeZoomIn;
#pragma warning restore CS0067

		public PeLegendSettings PeLegend { get; private set; }
		public SGraphPlotSettings PePlot { get; private set; }

		internal override void ResetSettings()
		{
			base.ResetSettings();
			PeLegend = new PeLegendSettings();
			PePlot = new SGraphPlotSettings();
		}
	}

	/// <summary>The 3D graph.</summary>
	public class Pe3doWpf : PeChartBase
	{
		public ThreeDPlotSettings PePlot { get; private set; }

		internal override void ResetSettings()
		{
			base.ResetSettings();
			PePlot = new ThreeDPlotSettings();
		}
	}
}
