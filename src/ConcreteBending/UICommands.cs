/*
 * Builds the application's command table once, when the static class is first used. The static
 * constructor first fills two gesture dictionaries keyed by command name. It then creates each
 * public command through CreateCommand, which looks up the command name in those dictionaries,
 * attaches the primary gesture and any alternate, appends the primary gesture's display text to
 * the label, and builds two ribbon image pack URIs from the name or an override. The dictionaries
 * are shared static state that must be filled before the first CreateCommand call.
 * MouseLocationChanged is built outside that path.
 */
using IXRARIX.Core.Utility;
using IXRARIX.UI.Utilities;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows.Input;

namespace IXRARIX.ConcreteBending
{
    /// <summary>
    /// Commands Items
    /// </summary>
    public static class UICommands
    {

        /// <summary>
        /// Every FullCommand field is static readonly, so it can be assigned only in the static
        /// constructor; each gets its value there after the hotkey dictionaries exist, and the same
        /// instance is then handed to every caller.
        /// </summary>
        public static readonly FullCommand ExitApplication;
        public static readonly FullCommand ExportDXF;
        public static readonly FullCommand ImportDXF;
        public static readonly FullCommand NewProject;

        public static readonly FullCommand OpenExample;
        public static readonly FullCommand OpenProject;
        public static readonly FullCommand OpenRecentFile;
        public static readonly FullCommand PageSetup;
        public static readonly FullCommand Print;
        public static readonly FullCommand PrintPreview;
        public static readonly FullCommand SaveProject;
        public static readonly FullCommand SaveProjectAs;
        public static readonly FullCommand SaveProjectAsVA;
        public static readonly FullCommand Copy;
        public static readonly FullCommand Delete;
        public static readonly FullCommand Paste;
        public static readonly FullCommand Preferences;
        public static readonly FullCommand Redo;
        public static readonly FullCommand Undo;
        public static readonly FullCommand GridManager;
        public static readonly FullCommand InvertSelection;
        public static readonly FullCommand PanDown;
        public static readonly FullCommand PanLeft;
        public static readonly FullCommand PanRight;
        public static readonly FullCommand PanUp;
        public static readonly FullCommand PictureViewMode;
        public static readonly FullCommand RotateAboutHorizontal;
        public static readonly FullCommand RotateAboutVertical;
        public static readonly FullCommand ZoomArea;
        public static readonly FullCommand ZoomIn;
        public static readonly FullCommand ZoomOut;
        public static readonly FullCommand ZoomToFit;
        public static readonly FullCommand ToggleFindTool;
        public static readonly FullCommand ToggleProjectManager;
        /// <summary>
        /// Declaration order here has no effect on setup; what matters is the order of assignments
        /// in the static constructor, all of which follow SetupHotKeys.
        /// </summary>
        public static readonly FullCommand DrawAreas;        
        public static readonly FullCommand PlacePointSupports;
        public static readonly FullCommand PlaceLoadPoints;
        public static readonly FullCommand DrawBeams;
        public static readonly FullCommand DrawNothing;
        public static readonly FullCommand DrawLineSupports;
        public static readonly FullCommand DrawRectangularBoundary;
        public static readonly FullCommand DrawCircularBoundary;
        public static readonly FullCommand DrawPolygonBoundary;
        public static readonly FullCommand DrawRectangularLoad;
        public static readonly FullCommand DrawCircularLoad;
        public static readonly FullCommand DrawTubularLoad;
        public static readonly FullCommand DrawRingLoad;
        public static readonly FullCommand GenerateCopies;
        public static readonly FullCommand MergeSelectedAreas;
        public static readonly FullCommand Move;
        public static readonly FullCommand Rename;
        public static readonly FullCommand Rotate;
        public static readonly FullCommand AddVerticalColumnLine;
        public static readonly FullCommand AddHorizontalColumnLine;
        public static readonly FullCommand InsertVertex;
        public static readonly FullCommand CopySelectedLoadsToOtherCases;
        public static readonly FullCommand CopySelectedLoadsToOtherObjects;
        public static readonly FullCommand CreateFullBoundaryLoad;
        public static readonly FullCommand CreateLoad;
        public static readonly FullCommand EditLoadCase;
        public static readonly FullCommand LoadCaseManager;
        public static readonly FullCommand ShowBackgroundProgress;
        public static readonly FullCommand ShowPlateResultDiagrams;
        public static readonly FullCommand ShowPlateDesignDiagram;
        public static readonly FullCommand ExportToBasePlate;
        public static readonly FullCommand ReportSelectedItems;
        public static readonly FullCommand EmptyReport;
        public static readonly FullCommand ReportFullProject;
        public static readonly FullCommand AddStickyNote;
        public static readonly FullCommand ChangeUnits;
        public static readonly FullCommand IncreasePrecision;
        public static readonly FullCommand About;
        public static readonly FullCommand Help;
        public static readonly FullCommand OpenCustomData;
        public static readonly FullCommand CustomColumnLines;
        public static readonly FullCommand SoftwareLicense;
        public static readonly FullCommand TechnicalSupport;
        public static readonly FullCommand ViewTraining;
        public static readonly FullCommand FAQ;

        /// <summary>
        /// Created by a field initializer, which C# runs before the static constructor body, so
        /// this command exists even before the hotkey tables do; it gets no gestures, tooltip or
        /// images, and its text and name are both "MouseLocationChanged".
        /// </summary>
        public static readonly RoutedUICommand MouseLocationChanged = new RoutedUICommand(nameof(MouseLocationChanged), nameof(MouseLocationChanged), typeof(UICommands));

        /// <summary>
        /// Runs once, on first access to any member of UICommands; if anything inside throws, such
        /// as a repeated key in SetupHotKeys, the type fails to initialize and every later access
        /// to UICommands throws TypeInitializationException.
        /// </summary>
        static UICommands()
        {
            // Must come first: smHotKeys and smAlternateHotKeys have no initializers and stay null
            // until this call, so a CreateCommand call before it would fail on TryGetValue against
            // a null dictionary.
            SetupHotKeys();

            // The second argument is both the lookup key for the gesture dictionaries and the
            // default image base name, so passing nameof keeps it equal to the field name;
            // SaveProject, for example, finds Ctrl+S and gets the label "Save Project [Ctrl+S]".
            ExitApplication = CreateCommand("Exit", nameof(ExitApplication), "Shut down the application, prompting you to save your work, if necessary.");
            // The fourth argument replaces the command name only as the image base name, so
            // ExportDXF and ImportDXF share .../32x32/File_DXF32.png and .../20x20/File_DXF20.png
            // while their hotkey lookups still use their own names.
            ExportDXF = CreateCommand("Export DXF/DWG File", nameof(ExportDXF), "Export basic model geometry out to a CAD drawing exchange or AUTOCAD dwg file.", "File_DXF");
            ImportDXF = CreateCommand("Import DXF/DWG File", nameof(ImportDXF), "Import model objects and geometry from a CAD drawing exchange or AutoCAD dwg file into the open project.", "File_DXF");
            NewProject = CreateCommand("New Project", nameof(NewProject), "Start a new project.");
            OpenExample = CreateCommand("Open Example Project", nameof(OpenExample), "Open an IXRARIX example project file.");
            OpenProject = CreateCommand("Open Project", nameof(OpenProject), "Open an existing project file.");
            OpenRecentFile = CreateCommand("Open Recent File", nameof(OpenRecentFile), "Open a recently saved project file.");
            PageSetup = CreateCommand("Page Setup", nameof(PageSetup), "Define the print, page orientation, and other print settings.");
            // Label and name are both "Print"; with Ctrl+P registered, the displayed text becomes
            // "Print [Ctrl+P]".
            Print = CreateCommand(nameof(Print), nameof(Print), "Prints the active window.");
            PrintPreview = CreateCommand("Print Preview", nameof(PrintPreview), "Preview how the active report will look when printed.");
            SaveProject = CreateCommand("Save Project", nameof(SaveProject), "Save the open project to a file.");
            SaveProjectAs = CreateCommand("Save Project As", nameof(SaveProjectAs), "Save the open project to a file, specifying a filename and location.");
            SaveProjectAsVA = CreateCommand("Export a VA Project", nameof(SaveProjectAsVA), "Create an 'equivalent' VisualAnalysis project, for more advanced operations or debugging.");
            Copy = CreateCommand("Copy", nameof(Copy), "Copy the selected items to the clipboard.");
            Delete = CreateCommand("Delete", nameof(Delete), "Remove the selected items.");
            Paste = CreateCommand("Paste", nameof(Paste), "Paste items from the clipboard.");
            Preferences = CreateCommand("Preferences", nameof(Preferences), "Customize your settings for colors, sizes, fonts, reports, files, warnings, etc...");
            Redo = CreateCommand("Redo", nameof(Redo), "Restore the previous undo operation.");
            Undo = CreateCommand("Undo", nameof(Undo), "Repeal the last command action.");
            GridManager = CreateCommand("Grid Manager", nameof(GridManager), "Set up or edit grids to help with drawing models graphically.");
            InvertSelection = CreateCommand("Invert Selection", nameof(InvertSelection), "Toggle the selection status of objects in the view.");
            PanDown = CreateCommand("Pan Down", nameof(PanDown), "Pan the view to the downward.");
            PanLeft = CreateCommand("Pan Left", nameof(PanLeft), "Pan the view to the left.");
            PanRight = CreateCommand("Pan Right", nameof(PanRight), "Pan the view to the right.");
            PanUp = CreateCommand("Pan Up", nameof(PanUp), "Pan the view upward.");
            PictureViewMode = CreateCommand("Picture View", nameof(PictureViewMode), "Toggle the picture view filter option for more realistic view vs. the simpler wire-frame.");
            RotateAboutHorizontal = CreateCommand("Rotate Horizontal", nameof(RotateAboutHorizontal), "Spin the view up a bit about the screen horizontal axis. (Shift+Click rotates down)");
            RotateAboutVertical = CreateCommand("Rotate Vertical", nameof(RotateAboutVertical), "Spin the view left a bit about the screen vertical axis. (Shift+Click rotates right)");
            ZoomArea = CreateCommand("Zoom Area", nameof(ZoomArea), "Draw a box around the area to view.");
            ZoomIn = CreateCommand("Zoom In", nameof(ZoomIn), "Get a closer look at the structure. Hint: Use the mouse wheel to zoom into a specific location.");
            ZoomOut = CreateCommand("Zoom Out", nameof(ZoomOut), "Back out the view, making the structure smaller.");
            ZoomToFit = CreateCommand("Zoom All", nameof(ZoomToFit), "Fit the entire structure in the window.");
            // The label comes from StringHelpers.SplitCamelCase applied to the field name, while
            // the lookup name stays the unsplit "ToggleFindTool", which is what matches its F7
            // entry.
            ToggleFindTool = CreateCommand(StringHelpers.SplitCamelCase(nameof(ToggleFindTool)), nameof(ToggleFindTool), "Show or hide the find tool");
            ToggleProjectManager = CreateCommand(StringHelpers.SplitCamelCase(nameof(ToggleProjectManager)), nameof(ToggleProjectManager), "Show or hide the project manager");
            DrawAreas = CreateCommand("Draw Arbitrary Boundary/Hole", nameof(DrawAreas), "Set drawing mode: Draw boundary of the plate model. Once drawn you can toggle its 'Is a Hole' property.");
            DrawRectangularBoundary = CreateCommand("Draw Rectangular Boundary/Hole", nameof(DrawRectangularBoundary), "Set drawing mode: Draw a rectangular plate boundary.");
            DrawCircularBoundary = CreateCommand("Draw Circular Boundary/Hole", nameof(DrawCircularBoundary), "Set drawing mode: Draw a circular plate boundary.");
            DrawPolygonBoundary = CreateCommand("Draw Polygon Boundary/Hole", nameof(DrawPolygonBoundary), "Set drawing mode: Draw a polygon plate boundary.");
            PlacePointSupports = CreateCommand("Place Point Supports", nameof(PlacePointSupports), "Set drawing mode: Place point supports (columns) by clicking on any grid point. You may edit location after placing.");
            PlaceLoadPoints = CreateCommand("Place Load Points", nameof(PlaceLoadPoints), "Set drawing mode: Place load points by clicking on any grid point. Load points can then be used to apply concentrated loads at these locations.  You may edit location after placing.");
            DrawBeams = CreateCommand("Draw Beams", nameof(DrawBeams), "Set drawing mode: Draw structural beams. Drag mouse ");
            DrawNothing = CreateCommand("Draw Nothing", nameof(DrawNothing), "Selection Mode: Mouse clicks or drags do not create any structure or loads.");
            DrawLineSupports = CreateCommand("Draw Line Supports", nameof(DrawLineSupports), "Set drawing mode: Draw individual line support elements (supporting walls).");
            DrawRectangularLoad = CreateCommand("Draw Rectangular Load", nameof(DrawRectangularLoad), "Set drawing mode: Draw a rectangular loading.");
            DrawCircularLoad = CreateCommand("Draw Circular Load", nameof(DrawCircularLoad), "Set drawing mode: Draw a circular loading.");
            DrawTubularLoad = CreateCommand("Draw Tubular Load", nameof(DrawTubularLoad), "Set drawing mode: Draw a rectangular ring loading.");
            DrawRingLoad = CreateCommand("Draw Ring Load", nameof(DrawRingLoad), "Set drawing mode: Draw a circular ring loading.");
            GenerateCopies = CreateCommand("Generate Copies", nameof(GenerateCopies), "Make copies of selected model and load items.");
            MergeSelectedAreas = CreateCommand("Merge Boundaries", nameof(MergeSelectedAreas), "Combine selected boundaries.");
            Move = CreateCommand("Move Model", nameof(Move), "Relocate the entire model in the global coordinate system, or just the selected portion.");
            Rename = CreateCommand("Rename", nameof(Rename), "Rename all or selected model objects.");
            Rotate = CreateCommand("Rotate Model", nameof(Rotate), "Rotate the model or selected items about an arbitrary point and axis.  Areas will be changed to customized vertex areas.");
            AddVerticalColumnLine = CreateCommand("Add Column Line Y", nameof(AddVerticalColumnLine), "Add a column line, parallel to the global Y direction, at the X position you specify.");
            AddHorizontalColumnLine = CreateCommand("Add Column Line X", nameof(AddHorizontalColumnLine), "Add a column line, parallel to the global X direction, at the Y position you specify.");
            InsertVertex = CreateCommand("Insert Vertex", nameof(InsertVertex), "Add a vertex between the two selected vertices.");
            CopySelectedLoadsToOtherCases = CreateCommand("Copy Loads to Cases", nameof(CopySelectedLoadsToOtherCases), "Copy and scales loads from one service case to others.");
            CopySelectedLoadsToOtherObjects = CreateCommand("Copy Loads to Objects", nameof(CopySelectedLoadsToOtherObjects), "Copiy loads from one member to another, for example.");
            CreateFullBoundaryLoad = CreateCommand("Apply Multiple Boundary Load", nameof(CreateFullBoundaryLoad), "Create a load that is applied to all boundaries in this load case.");
            CreateLoad = CreateCommand("Apply Load", nameof(CreateLoad), "Create a load on any selected slabs, load points, or beams in the active load case.");
            EditLoadCase = CreateCommand("Edit Load Case", nameof(EditLoadCase), "Edit the active service load case.");
            LoadCaseManager = CreateCommand("Load Case Manager", nameof(LoadCaseManager), "View or make changes to load cases and combinations. Manage building code combinations and create custom combinations.");
            // The name passed is the literal "BackgroundProgress", not
            // nameof(ShowBackgroundProgress), so the images resolve to BackgroundProgress32.png
            // and BackgroundProgress20.png, and a hotkey for this command would have to be
            // registered under "BackgroundProgress".
            ShowBackgroundProgress = CreateCommand("Background Progress", "BackgroundProgress", "Show detailed progress for background operations: meshing, load generation, analysis and checks.");
            ShowPlateResultDiagrams = CreateCommand("Show Plate Result Diagrams", nameof(ShowPlateResultDiagrams), "Open a window showing plate results graphically.");
            ShowPlateDesignDiagram = CreateCommand("Show Plate Design Diagram", nameof(ShowPlateDesignDiagram), "Open a window showing plate design results graphically.");
            ExportToBasePlate = CreateCommand("Export to VAConnect", nameof(ExportToBasePlate), "Export selected load points and loads to IXRARIX VAConnect (installed separately) for steel base plate design.");
            ReportSelectedItems = CreateCommand("Report Selected", nameof(ReportSelectedItems), "Create a quick report for selected items in the active window.");
            EmptyReport = CreateCommand("Create Report", nameof(EmptyReport), "Creates a new empty report and shows it for you.  Tables of your choice can be added.");
            ReportFullProject = CreateCommand("Report All", nameof(ReportFullProject), "Creates a new report which shows most relevant project information as well as graphic images, using many of the current window settings.");
            AddStickyNote = CreateCommand("Add Sticky Note", nameof(AddStickyNote), "Place a note on the screen with your own text, saves wiht the project, and prints.");
            ChangeUnits = CreateCommand("Manage Units", nameof(ChangeUnits), "Customize unit styles available for the display of physical quantities.");
            // Its Ctrl+period gesture carries its own display string, so the label becomes
            // "Precision [Ctrl+'.']".
            IncreasePrecision = CreateCommand("Precision", nameof(IncreasePrecision), "Increase the number of decimal places shown. Hold Shift key to decrease. (Cycles between [0-7])");
            About = CreateCommand("About", nameof(About), "Get copyright, build, license and system information. Check for IXRARIX updates.");
            Help = CreateCommand("Help", nameof(Help), "View User's Guide");
            OpenCustomData = CreateCommand("Custom Data", nameof(OpenCustomData), "Open the folder that contains your custom shapes, materials, unit styles, and more.");            
            CustomColumnLines = CreateCommand("Custom Column Lines", nameof(CustomColumnLines), "Open a dialog to create custom column lines.");
            SoftwareLicense = CreateCommand("License", nameof(SoftwareLicense), "View, refresh, or deactivate your current license.");
            TechnicalSupport = CreateCommand("Support", nameof(TechnicalSupport), "Visit vendorsite.example to get information regarding technical support.");
            ViewTraining = CreateCommand("Training", nameof(ViewTraining), "Visit vendorsite.example to see free training videos on how to use ConcreteBending.");
            FAQ = CreateCommand("FAQ Answers", nameof(FAQ), "IXRARIX licensing and business policy answers, available 24/7.");
        }

        /// <summary>
        /// Maps a command name to its primary gesture; CreateCommand reads it with its cmdName
        /// argument, so an entry takes effect only when some CreateCommand call passes exactly the
        /// same string, since the default string comparer is case-sensitive and ordinal.
        /// </summary>
        private static Dictionary<string, KeyGesture> smHotKeys;
        /// <summary>
        /// Holds a second gesture per command name; CreateCommand consults it only after a primary
        /// entry was found, so an alternate needs a matching smHotKeys entry to reach any command.
        /// </summary>
        private static Dictionary<string, KeyGesture> smAlternateHotKeys;

        /// <summary>
        /// Fills both gesture tables; Dictionary.Add throws ArgumentException on a repeated key, so
        /// each name may appear once per table, though one name can sit in both, as the paired
        /// primary and alternate entries below do.
        /// </summary>
        private static void SetupHotKeys()
        {
            // Both tables start empty here; the static constructor calls this method once, before
            // any command is created.
            smHotKeys = new Dictionary<string, KeyGesture>();
            smAlternateHotKeys = new Dictionary<string, KeyGesture>();

            //Ctrl[key]
            smHotKeys.Add("ZoomIn", new KeyGesture(Key.Add, ModifierKeys.Control));
            smHotKeys.Add("GenerateCopies", new KeyGesture(Key.B, ModifierKeys.Control));
            smHotKeys.Add("Copy", new KeyGesture(Key.C, ModifierKeys.Control));
            smHotKeys.Add("ZoomArea", new KeyGesture(Key.End, ModifierKeys.Control));
            smHotKeys.Add("GridManager", new KeyGesture(Key.G, ModifierKeys.Control));
            smHotKeys.Add("ZoomToFit", new KeyGesture(Key.Home, ModifierKeys.Control));
            smHotKeys.Add("InvertSelection", new KeyGesture(Key.I, ModifierKeys.Control));
            smHotKeys.Add("LoadCaseManager", new KeyGesture(Key.L, ModifierKeys.Control));
            smHotKeys.Add("Move", new KeyGesture(Key.M, ModifierKeys.Control));            
            smHotKeys.Add("NewProject", new KeyGesture(Key.N, ModifierKeys.Control));
            smHotKeys.Add("OpenProject", new KeyGesture(Key.O, ModifierKeys.Control));
            // The third KeyGesture argument is a display string that GetDisplayStringForCulture
            // returns in place of a name converted from Key.OemPeriod.
            smHotKeys.Add("IncreasePrecision", new KeyGesture(Key.OemPeriod, ModifierKeys.Control, "Ctrl+'.'"));
            smHotKeys.Add("Print", new KeyGesture(Key.P, ModifierKeys.Control));
            smHotKeys.Add("ReportSelectedItems", new KeyGesture(Key.Q, ModifierKeys.Control));
            smHotKeys.Add("Rename", new KeyGesture(Key.R, ModifierKeys.Control));
            smHotKeys.Add("SaveProject", new KeyGesture(Key.S, ModifierKeys.Control));
            smHotKeys.Add("ZoomOut", new KeyGesture(Key.Subtract, ModifierKeys.Control));
            smHotKeys.Add("ChangeUnits", new KeyGesture(Key.U, ModifierKeys.Control));
            smHotKeys.Add("Paste", new KeyGesture(Key.V, ModifierKeys.Control));
            smHotKeys.Add("Redo", new KeyGesture(Key.Y, ModifierKeys.Control));
            smHotKeys.Add("Undo", new KeyGesture(Key.Z, ModifierKeys.Control));
            smHotKeys.Add("CreateAreaLoad", new KeyGesture(Key.D3, ModifierKeys.Control));
            smAlternateHotKeys.Add("CreateAreaLoad", new KeyGesture(Key.NumPad3, ModifierKeys.Control));
            // Key.D9 is the main keyboard digit and Key.NumPad9 the keypad digit; they are
            // separate Key values, so catching Ctrl+9 from both needs this primary plus the
            // alternate on the next line, and only the primary appears in the label.
            smHotKeys.Add("EditLoadCase", new KeyGesture(Key.D9, ModifierKeys.Control));
            smAlternateHotKeys.Add("EditLoadCase", new KeyGesture(Key.NumPad9, ModifierKeys.Control));
            // Ctrl+Left is the primary gesture and Ctrl+Right the alternate, both attached to the
            // same command object; only the Ctrl+Left text is appended to the label.
            smHotKeys.Add("RotateAboutVertical", new KeyGesture(Key.Left, ModifierKeys.Control));
            smAlternateHotKeys.Add("RotateAboutVertical", new KeyGesture(Key.Right, ModifierKeys.Control));
            smHotKeys.Add("RotateAboutHorizontal", new KeyGesture(Key.Up, ModifierKeys.Control));
            smAlternateHotKeys.Add("RotateAboutHorizontal", new KeyGesture(Key.Down, ModifierKeys.Control));

            //Shift[key]
            smHotKeys.Add("PanDown", new KeyGesture(Key.Down, ModifierKeys.Shift));
            // Panning uses Shift with the arrow keys while view rotation uses Ctrl with them, so
            // one arrow key reaches different commands by modifier alone.
            smHotKeys.Add("PanLeft", new KeyGesture(Key.Left, ModifierKeys.Shift));
            smHotKeys.Add("PanRight", new KeyGesture(Key.Right, ModifierKeys.Shift));
            smHotKeys.Add("PanUp", new KeyGesture(Key.Up, ModifierKeys.Shift));

            //Ctrl+Shift[key]
            smHotKeys.Add("Rotate", new KeyGesture(Key.I, ModifierKeys.Control | ModifierKeys.Shift));
            smHotKeys.Add("SplitMember", new KeyGesture(Key.L, ModifierKeys.Control | ModifierKeys.Shift));
            smHotKeys.Add("OpenRecentFile", new KeyGesture(Key.O, ModifierKeys.Control | ModifierKeys.Shift));
            smHotKeys.Add("PrintPreview", new KeyGesture(Key.P, ModifierKeys.Control | ModifierKeys.Shift));
            smHotKeys.Add("SaveProjectAs", new KeyGesture(Key.S, ModifierKeys.Control | ModifierKeys.Shift));

            //Alt+Ctrl[key]
            smHotKeys.Add("DrawAreas", new KeyGesture(Key.A, ModifierKeys.Alt | ModifierKeys.Control));            
            smHotKeys.Add("PlacePointSupports", new KeyGesture(Key.P, ModifierKeys.Alt | ModifierKeys.Control));
            // Alt+Ctrl+L differs from Ctrl+L for LoadCaseManager and from Ctrl+Shift+L above,
            // because a KeyGesture matches only when the pressed modifiers equal its modifier set
            // exactly.
            smHotKeys.Add("PlaceLoadPoints", new KeyGesture(Key.L, ModifierKeys.Alt | ModifierKeys.Control));
            smHotKeys.Add("DrawBeams", new KeyGesture(Key.B, ModifierKeys.Alt | ModifierKeys.Control));
            // Escape with no modifier selects the draw-nothing command; it is the only gesture
            // without Ctrl or Alt in this group.
            smHotKeys.Add("DrawNothing", new KeyGesture(Key.Escape));
            smHotKeys.Add("OpenExample", new KeyGesture(Key.O, ModifierKeys.Alt | ModifierKeys.Control));
            smHotKeys.Add("DrawLineSupports", new KeyGesture(Key.W, ModifierKeys.Alt | ModifierKeys.Control));

            //[key]
            smHotKeys.Add("Help", new KeyGesture(Key.F1));
            // These gestures have no modifier; WPF KeyGesture throws NotSupportedException for a
            // letter or digit key without Ctrl or Alt, so unmodified entries must stay on keys
            // such as function keys, Escape and Delete.
            smHotKeys.Add("EmptyReport", new KeyGesture(Key.F5)); 
            smHotKeys.Add("Preferences", new KeyGesture(Key.F6));
            smHotKeys.Add("PageSetup", new KeyGesture(Key.F8));
            smHotKeys.Add("PictureViewMode", new KeyGesture(Key.F9));
            smHotKeys.Add("ToggleFindTool", new KeyGesture(Key.F7));
            smHotKeys.Add("ToggleProjectManager", new KeyGesture(Key.F10));
            // Listed among the plain keys but carries Alt, so its label reads "Exit [Alt+F4]".
            smHotKeys.Add("ExitApplication", new KeyGesture(Key.F4, ModifierKeys.Alt));
            smHotKeys.Add("Delete", new KeyGesture(Key.Delete));
        }
     

        /// <summary>
        /// Builds one FullCommand from a display label, a lookup name, a tooltip and an optional
        /// image name; the name drives the hotkey lookup and, unless overrideImage is given, the
        /// image file names, while userText stays the plain label and userPretext becomes the label
        /// with the shortcut appended.
        /// </summary>
        private static FullCommand CreateCommand(string userText, string cmdName, string toolTipDescription, string overrideImage = null)
        {
            // Pack URI prefix for resources compiled into the ConcreteBending assembly under
            // Controls/RibbonImages; the paths are only built here, not opened, so a missing image
            // raises no error in this method.
            string imageDir = "pack://application:,,,/ConcreteBending;component/Controls/RibbonImages/";
            // A null overrideImage falls back to cmdName; any non-null value is used as given.
            string overImage = overrideImage??cmdName;
            // For cmdName "Undo" with no override this yields ".../RibbonImages/32x32/Undo32.png",
            // and the next line gives ".../RibbonImages/20x20/Undo20.png"; the size appears both
            // as the folder and as the file suffix.
            string bigImageFile = $"{imageDir}32x32/{overImage}32.png";
            string smallImageFile = $"{imageDir}20x20/{overImage}20.png";
            // Starts as the bare label, so a command without a primary hotkey passes the same text
            // as userText and userPretext.
            string userPretext = userText;

            //register hotkeys
            var inputGestureCollection = new InputGestureCollection();
            // The lookup uses the exact cmdName string; with no entry the gesture collection stays
            // empty and the label is unchanged.
            if (smHotKeys.TryGetValue(cmdName, out var hotKey))
            {
                inputGestureCollection.Add(hotKey);
                // Only the primary gesture is shown, rendered for the current culture; "Undo" with
                // Ctrl+Z becomes "Undo [Ctrl+Z]".
                userPretext = $"{userText} [{hotKey.GetDisplayStringForCulture(CultureInfo.CurrentCulture)}]";
                //register alternate hotkeys,
                if (smAlternateHotKeys.TryGetValue(cmdName, out var hotKey2))
                {
                    // Added after the primary, so the primary stays first in the collection; this
                    // lookup happens only inside the primary branch, so an alternate without a
                    // primary never reaches a command.
                    inputGestureCollection.Add(hotKey2);
                }
            }            
            // Every command gets UICommands as the owner type and its own new gesture collection,
            // so no two commands share a collection instance.
            return new FullCommand(userText, cmdName, typeof(UICommands), inputGestureCollection, userPretext, toolTipDescription, bigImageFile, smallImageFile);
        }
    }
}
