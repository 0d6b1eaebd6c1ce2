using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using IXRARIX.ConcreteBending.Data.Reporting;
using IXRARIX.Data.Report;
using static IXRARIX.ConcreteBending.Management.CB;
using Change = IXRARIX.ConcreteBending.Data.Change;
using ChangeType = IXRARIX.Data.Management.ChangeType;

namespace IXRARIX.ConcreteBending.Controls
{
    /// <summary>
    /// The active report: each generated table under its title, as a grid of its rows, or as its
    /// picture for a graphic table.
    /// </summary>
    public class ReportView : UserControl
    {
        private readonly StackPanel mTables;

        public ReportView()
        {
            mTables = new StackPanel { Margin = new Thickness(8) };
            Content = new ScrollViewer { Content = mTables, HorizontalScrollBarVisibility = ScrollBarVisibility.Auto };
            IsVisibleChanged += (sender, e) => { if (IsVisible) ShowReport(); };
        }

        /// <summary>
        /// The report's tables at their full size (the view shows a part of them).
        /// </summary>
        public FrameworkElement Tables => mTables;

        /// <summary>
        /// The index among the report's included tables of the table under the mouse (a sub table
        /// counts as its parent), or -1 when the mouse is over none.
        /// </summary>
        public int TableAtMousePosition
        {
            get
            {
                for (int i = 0; i < mTables.Children.Count; i++)
                {
                    var block = (FrameworkElement)mTables.Children[i];
                    var p = Mouse.GetPosition(block);
                    if (p.X >= 0 && p.Y >= 0 && p.X <= block.ActualWidth && p.Y <= block.ActualHeight)
                    {
                        var table = (IReportTable)block.Tag;
                        return Controller.ActiveTextReport.IncludedTables.ToList().IndexOf(table.ParentTable ?? table);
                    }
                }
                return -1;
            }
        }

        /// <summary>
        /// Any change but a table selection may touch what the report lists; a hidden report waits
        /// until it is shown.
        /// </summary>
        public void OnChange(Change change)
        {
            if (IsVisible && change.Type != ChangeType.ReportTableSelect)
                ShowReport();
        }

        private void ShowReport()
        {
            mTables.Children.Clear();
            if (!Controller.IsProjectOpen || !(Controller.ActiveTextReport is TextReport report))
                return;

            foreach (var table in report.GetGeneratedReportTables())
            {
                var block = new StackPanel { Margin = new Thickness(0, 0, 0, 16), Tag = table };
                block.PreviewMouseLeftButtonUp += (sender, e) => Controller.SetActiveReportTable(table.Title);
                block.Children.Add(new TextBlock { Text = table.Title, FontWeight = FontWeights.Bold, Margin = new Thickness(0, 0, 0, 4) });
                if (table is GraphicTable graphic)
                    block.Children.Add(new Image { Source = Picture(graphic), Stretch = System.Windows.Media.Stretch.None, HorizontalAlignment = HorizontalAlignment.Left });
                else
                {
                    var rows = table.AsDataTable(false, int.MaxValue);
                    var grid = new DataGrid
                    {
                        ItemsSource = rows.DefaultView,
                        AutoGenerateColumns = false,
                        IsReadOnly = true,
                        HeadersVisibility = table.ShowColumnHeaders ? DataGridHeadersVisibility.Column : DataGridHeadersVisibility.None,
                        CanUserSortColumns = false,
                    };
                    // Column names may hold '.', '(' or ':', which a property path can't take; an
                    // indexer binding takes them as they are, and the header is the caption with units.
                    foreach (System.Data.DataColumn column in rows.Columns)
                        grid.Columns.Add(new DataGridTextColumn { Header = column.Caption, Binding = new Binding("[" + column.ColumnName + "]") });
                    block.Children.Add(grid);
                }
                mTables.Children.Add(block);
            }
        }

        private static BitmapSource Picture(GraphicTable table)
        {
            using (var bitmap = table.Bitmap)
            {
                if (bitmap == null)
                    return null;
                var png = new MemoryStream();
                bitmap.Save(png, System.Drawing.Imaging.ImageFormat.Png);
                png.Position = 0;
                var image = new BitmapImage();
                image.BeginInit();
                image.CacheOption = BitmapCacheOption.OnLoad;
                image.StreamSource = png;
                image.EndInit();
                return image;
            }
        }
    }
}
