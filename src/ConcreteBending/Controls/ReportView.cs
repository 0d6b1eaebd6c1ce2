using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using IXRARIX.ConcreteBending.Data.Reporting;
using IXRARIX.Data.Report;
using static IXRARIX.ConcreteBending.Management.CB;
using Change = IXRARIX.ConcreteBending.Data.Change;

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
        /// Any change may touch what the report lists; a hidden report waits until it is shown.
        /// </summary>
        public void OnChange(Change change)
        {
            if (IsVisible)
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
                block.Children.Add(new TextBlock { Text = table.Title, FontWeight = FontWeights.Bold, Margin = new Thickness(0, 0, 0, 4) });
                if (table is GraphicTable graphic)
                    block.Children.Add(new Image { Source = Picture(graphic), Stretch = System.Windows.Media.Stretch.None, HorizontalAlignment = HorizontalAlignment.Left });
                else
                    block.Children.Add(new DataGrid
                    {
                        ItemsSource = table.AsDataTable(false, int.MaxValue).DefaultView,
                        IsReadOnly = true,
                        HeadersVisibility = table.ShowColumnHeaders ? DataGridHeadersVisibility.Column : DataGridHeadersVisibility.None,
                        CanUserSortColumns = false,
                    });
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
