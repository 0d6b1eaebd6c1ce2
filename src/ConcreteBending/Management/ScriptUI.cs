using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using IXRARIX.ConcreteBending.Data.Loads;
using IXRARIX.ConcreteBending.Data.Reporting;
using IXRARIX.ConcreteBending.Data.Results;
using IXRARIX.Data;
using IXRARIX.Data.Report;
using IXRARIX.UI.Dialogs.Materials;

namespace IXRARIX.ConcreteBending.Management
{
    /// <summary>
    /// What a script asks of the screen: the case it works in, dialogs, zoom, result case, status,
    /// graphics and report export.
    /// </summary>
    public interface IScriptUI
    {
        LoadCase VisibleCase();
        string PickConcrete();
        void ZoomToObject(BaseData obj);
        Task SetVisRC(ResultCase resultCase);
        int GetStatus(string itemTitle);
        GraphicTable GetCurrentGraphic(string title);
        string ExportReport(string path);
    }

    /// <summary>
    /// The main window's side of the script console. Scripts may run off the UI thread, so each
    /// call is handed to the window's dispatcher.
    /// </summary>
    public class ScriptUI : IScriptUI
    {
        private readonly MainWindow mWindow;

        public ScriptUI(MainWindow window)
        {
            mWindow = window;
        }

        private T OnWindow<T>(Func<T> f) => mWindow.Dispatcher.Invoke(f);

        /// <summary>
        /// The service case whose loads the model view shows.
        /// </summary>
        public LoadCase VisibleCase() => OnWindow(() => Filters.ModelFilter.Filter.VisibleServiceCase);

        /// <summary>
        /// The name of the concrete picked in the material dialog, or null when the user cancels.
        /// </summary>
        public string PickConcrete() => OnWindow(() => MaterialDialog.ShowConcrete(null)?.ShortName);

        public void ZoomToObject(BaseData obj) => mWindow.Dispatcher.Invoke(() => mWindow.ZoomToObject(obj));

        public Task SetVisRC(ResultCase resultCase)
        {
            return mWindow.Dispatcher.InvokeAsync(() => Filters.ResultFilter.Filter.VisibleResultCase = resultCase).Task;
        }

        /// <summary>
        /// 2 while the project status shows the item as work in progress, 1 when it shows the item
        /// done, 0 when it shows no such item (nothing to wait for).
        /// </summary>
        public int GetStatus(string itemTitle)
        {
            return OnWindow(() =>
            {
                var item = mWindow.ProjectStatus?.Items.FirstOrDefault(i => i.StatusText.IndexOf(itemTitle, StringComparison.OrdinalIgnoreCase) >= 0);
                if (item == null)
                    return 0;
                return item.StatusText.StartsWith("Working", StringComparison.OrdinalIgnoreCase) ? 2 : 1;
            });
        }

        /// <summary>
        /// The picture of the active graphic view as a report graphic, or null when no graphic view
        /// is active.
        /// </summary>
        public GraphicTable GetCurrentGraphic(string title)
        {
            return OnWindow(() =>
            {
                var image = mWindow.TabbedWindowFrame?.ActiveGraphicView?.GetImage();
                return image == null ? null : new GraphicTable(title, image);
            });
        }

        /// <summary>
        /// Writes the active report's tables as text: comma separated for a .csv path, else tab
        /// separated. Returns what happened.
        /// </summary>
        public string ExportReport(string path)
        {
            var report = CB.Controller.ActiveTextReport as ITextReport;
            if (report == null)
                return "No active report to export.";
            try
            {
                char delim = string.Equals(Path.GetExtension(path), ".csv", StringComparison.OrdinalIgnoreCase) ? ',' : '\t';
                File.WriteAllText(path, OnWindow(() => report.AsDelimitedText(delim)));
                return "Exported";
            }
            catch (Exception ex)
            {
                return "Export failed: " + ex.Message;
            }
        }
    }
}
