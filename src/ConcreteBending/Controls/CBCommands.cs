using System.Windows.Input;

namespace IXRARIX.ConcreteBending.Controls
{
    /// <summary>
    /// The commands of the main window's bindings under the names MainWindow.xaml gives them; each is
    /// the command of UICommands, so the ribbon, the context menus and the key gestures reach the same handler.
    /// </summary>
    public static class CBCommands
    {
        public static readonly RoutedUICommand OpenRecent = UICommands.OpenRecentFile;
        public static readonly RoutedUICommand OpenExample = UICommands.OpenExample;
        public static readonly RoutedUICommand SaveAsVA = UICommands.SaveProjectAsVA;
        public static readonly RoutedUICommand Exit = UICommands.ExitApplication;
        public static readonly RoutedUICommand ExportDXF = UICommands.ExportDXF;
        public static readonly RoutedUICommand ImportDXF = UICommands.ImportDXF;
        public static readonly RoutedUICommand PageSetup = UICommands.PageSetup;
        public static readonly RoutedUICommand Preferences = UICommands.Preferences;
        public static readonly RoutedUICommand ZoomToFit = UICommands.ZoomToFit;
        public static readonly RoutedUICommand ZoomArea = UICommands.ZoomArea;
        public static readonly RoutedUICommand PanLeft = UICommands.PanLeft;
        public static readonly RoutedUICommand PanRight = UICommands.PanRight;
        public static readonly RoutedUICommand PanUp = UICommands.PanUp;
        public static readonly RoutedUICommand PanDown = UICommands.PanDown;
        public static readonly RoutedUICommand RotateAboutHoriz = UICommands.RotateAboutHorizontal;
        public static readonly RoutedUICommand RotateAboutVert = UICommands.RotateAboutVertical;
        public static readonly RoutedUICommand GridManager = UICommands.GridManager;
        public static readonly RoutedUICommand InvertSelection = UICommands.InvertSelection;
        public static readonly RoutedUICommand PictureViewMode = UICommands.PictureViewMode;
        public static readonly RoutedUICommand ShowBackgroundProgress = UICommands.ShowBackgroundProgress;
        public static readonly RoutedUICommand ToggleProjectManager = UICommands.ToggleProjectManager;
        public static readonly RoutedUICommand ToggleFindTool = UICommands.ToggleFindTool;
        public static readonly RoutedUICommand LoadCaseManager = UICommands.LoadCaseManager;
        public static readonly RoutedUICommand EditLoadCase = UICommands.EditLoadCase;
        public static readonly RoutedUICommand CreateLoad = UICommands.CreateLoad;
        public static readonly RoutedUICommand CreateFullBoundaryLoad = UICommands.CreateFullBoundaryLoad;
        public static readonly RoutedUICommand CopyLoadsToOtherObjects = UICommands.CopySelectedLoadsToOtherObjects;
        public static readonly RoutedUICommand CopyLoadsToOtherCases = UICommands.CopySelectedLoadsToOtherCases;
        public static readonly RoutedUICommand ChangeUnits = UICommands.ChangeUnits;
        public static readonly RoutedUICommand IncreasePrecision = UICommands.IncreasePrecision;
        public static readonly RoutedUICommand ViewTraining = UICommands.ViewTraining;
        public static readonly RoutedUICommand TechnicalSupport = UICommands.TechnicalSupport;
        public static readonly RoutedUICommand SoftwareLicense = UICommands.SoftwareLicense;
        public static readonly RoutedUICommand About = UICommands.About;
        public static readonly RoutedUICommand CustomColumnLines = UICommands.CustomColumnLines;
        public static readonly RoutedUICommand OpenCustomData = UICommands.OpenCustomData;
        public static readonly RoutedUICommand FAQ = UICommands.FAQ;
        public static readonly RoutedUICommand DrawBeams = UICommands.DrawBeams;
        public static readonly RoutedUICommand DrawLineSupports = UICommands.DrawLineSupports;
        public static readonly RoutedUICommand PlacePointSupports = UICommands.PlacePointSupports;
        public static readonly RoutedUICommand PlaceLoadPoints = UICommands.PlaceLoadPoints;
        public static readonly RoutedUICommand DrawAreas = UICommands.DrawAreas;
        public static readonly RoutedUICommand DrawNothing = UICommands.DrawNothing;
        public static readonly RoutedUICommand DrawRectangularBoundary = UICommands.DrawRectangularBoundary;
        public static readonly RoutedUICommand DrawCircularBoundary = UICommands.DrawCircularBoundary;
        public static readonly RoutedUICommand DrawPolygonBoundary = UICommands.DrawPolygonBoundary;
        public static readonly RoutedUICommand DrawRectangularLoad = UICommands.DrawRectangularLoad;
        public static readonly RoutedUICommand DrawCircularLoad = UICommands.DrawCircularLoad;
        public static readonly RoutedUICommand DrawTubularLoad = UICommands.DrawTubularLoad;
        public static readonly RoutedUICommand DrawRingLoad = UICommands.DrawRingLoad;
        public static readonly RoutedUICommand GenerateCopies = UICommands.GenerateCopies;
        public static readonly RoutedUICommand Rename = UICommands.Rename;
        public static readonly RoutedUICommand Move = UICommands.Move;
        public static readonly RoutedUICommand Rotate = UICommands.Rotate;
        public static readonly RoutedUICommand MergeSelectedAreas = UICommands.MergeSelectedAreas;
        public static readonly RoutedUICommand AddVerticalColumnLine = UICommands.AddVerticalColumnLine;
        public static readonly RoutedUICommand AddHorizontalColumnLine = UICommands.AddHorizontalColumnLine;
        public static readonly RoutedUICommand InsertVertex = UICommands.InsertVertex;
        public static readonly RoutedUICommand ShowPlateResultDiagrams = UICommands.ShowPlateResultDiagrams;
        public static readonly RoutedUICommand ShowPlateDesignDiagram = UICommands.ShowPlateDesignDiagram;
        public static readonly RoutedUICommand ExportToBasePlate = UICommands.ExportToBasePlate;
        public static readonly RoutedUICommand ReportSelectedItems = UICommands.ReportSelectedItems;
        public static readonly RoutedUICommand EmptyReport = UICommands.EmptyReport;
        public static readonly RoutedUICommand ReportFullProject = UICommands.ReportFullProject;
        public static readonly RoutedUICommand MouseLocationChanged = UICommands.MouseLocationChanged;
    }
}
