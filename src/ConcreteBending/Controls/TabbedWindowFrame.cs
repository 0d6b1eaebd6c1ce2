using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using IXRARIX.ConcreteBending.Data.Reporting;
using IXRARIX.ConcreteBending.Data.Reporting.ProjectTables;
using IXRARIX.ConcreteBending.Filters;
using IXRARIX.ConcreteBending.Graphics;
using IXRARIX.ConcreteBending.Graphics.Views;
using IXRARIX.Data;
using IXRARIX.Data.Management;
using IXRARIX.Data.Preferences;
using IXRARIX.Data.Report;
using IXRARIX.UI.Graphics;
using IXRARIX.UI.Utilities;
using IXRARIX.ConcreteBending.Management;
using Change = IXRARIX.ConcreteBending.Data.Change;

namespace IXRARIX.ConcreteBending.Controls
{
    /// <summary>
    /// The tabs of the graphics window: the model, results and design views, which share one
    /// graphics viewport (the graphic controller) and hand it on when the tab changes, the member
    /// graph and the report. A tab change is broadcast as a ViewTypeChange.
    /// </summary>
    public class TabbedWindowFrame : TabControl
    {
        /// <summary>
        /// The name under which a pasted clipboard image enters a report.
        /// </summary>
        public static string ClippedImageName => "Clipped Image";

        /// <summary>
        /// Where the last right click in the graphics viewport was, in the viewport's coordinates.
        /// </summary>
        public static Point ContextMenuLocation { get; private set; }

        private readonly GraphicsViewport mGraphicController;
        private readonly ModelView mModelView;
        private readonly ResultView mResultView;
        private readonly DesignView mDesignView;
        private readonly MemberView mMemberGraphView;
        private readonly ReportView mReportView;
        private readonly Dictionary<GraphicMode, TabItem> mTabs;
        private Action<Change> mChangeDelegate;
        private GraphicMode mMode;

        public TabbedWindowFrame()
        {
            mGraphicController = new GraphicsViewport();
            mModelView = new ModelView();
            mResultView = new ResultView();
            mDesignView = new DesignView();
            foreach (var view in new BaseView[] { mModelView, mResultView, mDesignView })
                view.SetView(mGraphicController);
            mMemberGraphView = new MemberView();
            mReportView = new ReportView();

            mTabs = new Dictionary<GraphicMode, TabItem>
            {
                { GraphicMode.Model, new TabItem { Header = "Model", Content = mModelView } },
                { GraphicMode.Results, new TabItem { Header = "Results", Content = mResultView } },
                { GraphicMode.Design, new TabItem { Header = "Design", Content = mDesignView } },
                { GraphicMode.MemberGraph, new TabItem { Header = "Member Graph", Content = mMemberGraphView } },
                { GraphicMode.ReportView, new TabItem { Header = "Report", Content = mReportView } },
            };
            foreach (var tab in mTabs.Values)
                Items.Add(tab);

            mMode = GraphicMode.Model;
            mModelView.AdoptView();
            mGraphicController.UpdateGraphicViewType(mMode);
            SelectedItem = mTabs[mMode];

            SelectionChanged += OnTabChanged;
            mGraphicController.PreviewMouseRightButtonDown += (sender, e) => ContextMenuLocation = e.GetPosition(mGraphicController);
            mGraphicController.PreviewMouseRightButtonUp += (sender, e) => OpenContextMenu(e.GetPosition(mGraphicController));
        }

        #region Views

        public GraphicsViewport GraphicController => mGraphicController;

        public ModelView ModelView => mModelView;

        public MemberView MemberGraphView => mMemberGraphView;

        /// <summary>
        /// The model, results or design view when one of them is shown, else null.
        /// </summary>
        public BaseView ActiveGraphicView => GraphicViewOf(mMode);

        /// <summary>
        /// The content of the selected tab.
        /// </summary>
        public object ActiveView => mTabs[mMode].Content;

        private BaseView GraphicViewOf(GraphicMode mode)
        {
            switch (mode)
            {
                case GraphicMode.Model: return mModelView;
                case GraphicMode.Results: return mResultView;
                case GraphicMode.Design: return mDesignView;
                default: return null;
            }
        }

        /// <summary>
        /// A right click in place opens the menu of the graphic view shown; a right drag turns the camera.
        /// </summary>
        private void OpenContextMenu(Point at)
        {
            var view = ActiveGraphicView;
            if (view == null || (at - ContextMenuLocation).Length > 4)
                return;
            var menu = new ContextMenu { ItemsSource = view.GetContextMenu.ToList(), PlacementTarget = view };
            menu.IsOpen = true;
        }

        public void SetChangeDelegate(Action<Change> changeDelegate)
        {
            mChangeDelegate = changeDelegate;
        }

        #endregion

        #region Switching

        public void SwitchToResultsView() => SelectedItem = mTabs[GraphicMode.Results];

        public void SwitchToDesignView() => SelectedItem = mTabs[GraphicMode.Design];

        /// <summary>
        /// Shows a new report of the given tables.
        /// </summary>
        public void SwitchToReport(IEnumerable<IReportTable> tables)
        {
            var report = new TextReport(CB.Controller.Project);
            foreach (var table in tables)
                report.AddTable(table);
            CB.Controller.CreateReport(report);
            SelectedItem = mTabs[GraphicMode.ReportView];
        }

        /// <summary>
        /// Back to the model view, as after opening a project.
        /// </summary>
        public void ResetUI() => SelectedItem = mTabs[GraphicMode.Model];

        /// <summary>
        /// Selects the tab of the view type that the graphics take as active.
        /// </summary>
        public void UpdateSelectedIndex() => SelectedItem = mTabs[BaseGraphics.ActiveViewType];

        private void OnTabChanged(object sender, SelectionChangedEventArgs e)
        {
            // Selection changes of lists and grids inside the tabs bubble up to here.
            if (e.OriginalSource != this)
                return;

            var mode = mTabs.First(t => t.Value == SelectedItem).Key;
            if (mode == mMode)
                return;

            var previous = mMode;
            GraphicViewOf(previous)?.ReleaseView();
            mMode = mode;
            mGraphicController.UpdateGraphicViewType(mode);
            var view = GraphicViewOf(mode);
            if (view != null)
            {
                view.AdoptView();
                mGraphicController.UpdateLayers(mode);
            }
            mChangeDelegate?.Invoke(new ViewTypeChange(mode, previous));
        }

        #endregion

        #region Changes

        /// <summary>
        /// A change reaches the graphics, the member graph and the report; a new report is shown.
        /// </summary>
        public void OnChange(Change change)
        {
            mGraphicController.OnChange(change);
            mModelView.OnChange(change);
            mResultView.OnChange(change);
            mDesignView.OnChange(change);
            mMemberGraphView.OnChange(change, mMode == GraphicMode.MemberGraph);
            mReportView.OnChange(change);
            if (change.Type == ChangeType.ReportCreated && !change.HasError)
                SelectedItem = mTabs[GraphicMode.ReportView];
        }

        #endregion

        #region Graphic commands

        public void Escape() => ActiveGraphicView?.Escape();

        public void ZoomWindowToAll() => mGraphicController.ZoomToVisibleExtents();

        public void ZoomWindow(double factor) => mGraphicController.ZoomBy(factor);

        public void ZoomToObject(BaseData dataItem) => (ActiveGraphicView ?? mModelView).ZoomToObject(dataItem);

        public void Pan(double horizontalPercentage, double verticalPercentage) => mGraphicController.Pan(horizontalPercentage, verticalPercentage);

        public void Rotate(double leftRightPercentage, double topBottomPercentage) => mGraphicController.Rotate(leftRightPercentage, topBottomPercentage);

        public void StartZoomBox() => ActiveGraphicView?.StartZoomBox();

        public void AddVerticalColumnLine() => mModelView.AddColumnLine(true);

        public void AddHorizontalColumnLine() => mModelView.AddColumnLine(false);

        #endregion

        #region Clipboard

        public void CopyImageToClipboard()
        {
            var image = Render(ActiveGraphicView ?? ActiveView as FrameworkElement, PrintDpi);
            if (image != null)
                Clipboard.SetImage(image);
        }

        public void CopyTextToClipboard(char delimiter)
        {
            var text = (CB.Controller.ActiveTextReport as ITextReport)?.AsDelimitedText(delimiter);
            if (!string.IsNullOrEmpty(text))
                Clipboard.SetText(text);
        }

        /// <summary>
        /// Adds the clipboard image to the active report at the table under the mouse.
        /// </summary>
        public void ReportPasteClipboard()
        {
            CB.Controller.ActiveReportAddTable(new ClipboardGraphics(ClippedImageName + "(clipboard)", Clipboard.GetImage()), mReportView.TableAtMousePosition);
        }

        #endregion

        #region Images

        /// <summary>
        /// The model view's picture at the given resolution.
        /// </summary>
        public BitmapSource GetFullModelImage(int dpi) => Capture(GraphicMode.Model, dpi);

        /// <summary>
        /// The design view's picture for the plate result of the given filter.
        /// </summary>
        public BitmapSource GetDesignImage(DesignFilter theFilter)
        {
            var shown = DesignFilter.Filter.PlateResultType;
            DesignFilter.Filter.PlateResultType = theFilter.PlateResultType;
            var image = Capture(GraphicMode.Design, PrintDpi);
            DesignFilter.Filter.PlateResultType = shown;
            return image;
        }

        /// <summary>
        /// The pictures for the full project report: the whole project plot.
        /// </summary>
        public Dictionary<Type, IEnumerable<BitmapSource>> GetFullReportImages(IEnumerable<TableGroup> groups)
        {
            var images = new Dictionary<Type, IEnumerable<BitmapSource>>();
            if (groups.Contains(TableGroup.Graphic))
                images[typeof(GraphicTable)] = new[] { GetFullModelImage(PrintDpi) };
            return images;
        }

        /// <summary>
        /// Shows the view of the given type, pictures the graphics viewport and goes back to the tab
        /// that was shown.
        /// </summary>
        private BitmapSource Capture(GraphicMode mode, int dpi)
        {
            var shown = SelectedItem;
            SelectedItem = mTabs[mode];
            UpdateLayout();
            var image = Render(mGraphicController, dpi);
            SelectedItem = shown;
            return image;
        }

        /// <summary>
        /// The resolution of the pictures that are printed, pasted or put in a report: the Print
        /// Resolution preference.
        /// </summary>
        private static int PrintDpi => (int)UserPreferences.GraphicPrintResolution.DoubleValue;

        private static RenderTargetBitmap Render(FrameworkElement element, int dpi)
        {
            if (element == null || element.ActualWidth < 1 || element.ActualHeight < 1)
                return null;
            var bmp = new RenderTargetBitmap((int)(element.ActualWidth * dpi / 96), (int)(element.ActualHeight * dpi / 96), dpi, dpi, PixelFormats.Pbgra32);
            bmp.Render(element);
            return bmp;
        }

        /// <summary>
        /// The element at its full size, cut top to bottom into pictures of the printable page's
        /// shape (at least the page wide, so a narrow report keeps its size), one for each page.
        /// </summary>
        private static List<RenderTargetBitmap> RenderPages(FrameworkElement element, int dpi)
        {
            var paper = Printers.PaperSize;
            var margins = Printers.Margins;
            double pageWidth = paper.Width - margins.Left - margins.Right, pageHeight = paper.Height - margins.Top - margins.Bottom;
            if (Printers.Landscape)
                (pageWidth, pageHeight) = (pageHeight, pageWidth);
            var width = Math.Max(element.ActualWidth, pageWidth);
            var height = width * pageHeight / pageWidth;
            var pages = new List<RenderTargetBitmap>();
            for (double top = 0; top < element.ActualHeight; top += height)
            {
                var page = new DrawingVisual();
                using (var context = page.RenderOpen())
                    context.DrawRectangle(new VisualBrush(element) { Viewbox = new Rect(0, top, width, height), ViewboxUnits = BrushMappingMode.Absolute }, null, new Rect(0, 0, width, height));
                var bmp = new RenderTargetBitmap((int)(width * dpi / 96), (int)(height * dpi / 96), dpi, dpi, PixelFormats.Pbgra32);
                bmp.Render(page);
                pages.Add(bmp);
            }
            return pages;
        }

        #endregion

        #region Printing

        public void PrintPreviewCurrentView() => PrintCurrentView(false);

        public void PrintCurrentView() => PrintCurrentView(true);

        private void PrintCurrentView(bool justPrint)
        {
            if (mMode == GraphicMode.MemberGraph)
                mMemberGraphView.PrintPreview(justPrint);
            else if (ActiveGraphicView != null)
                ShowPrintPreview(Render(ActiveGraphicView, PrintDpi), justPrint);
            else if (mReportView.Tables.ActualHeight >= 1)
                ((MainWindow)Application.Current.MainWindow).SwitchToPrintPreview(RenderPages(mReportView.Tables, PrintDpi), justPrint);
        }

        /// <summary>
        /// Hands the picture of a control to the main window's print preview, or straight to the
        /// printer.
        /// </summary>
        public void SwitchToPrintPreview(UserControl control, bool justPrint)
        {
            ShowPrintPreview(Render(control, PrintDpi), justPrint);
        }

        private static void ShowPrintPreview(RenderTargetBitmap bmp, bool justPrint)
        {
            if (bmp != null)
                ((MainWindow)Application.Current.MainWindow).SwitchToPrintPreview(bmp, justPrint);
        }

        #endregion
    }
}
