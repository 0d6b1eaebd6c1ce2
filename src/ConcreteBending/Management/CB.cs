/*
 * Serves as the single application controller for concrete bending projects, sitting between the
 * UI object mUI and the current Project held by the base Controller. Startup runs InitializeData
 * first, which checks for printers and then loads units, rebar patterns, preferences, settings,
 * report styles, materials and building codes. ProcessCommandLine then opens a crash-recovery
 * file, opens a file argument, or falls back to a standard launch. Most public edit methods
 * forward to the matching Project method through the base Command helper, passing a label and, for
 * report and design edits, an UndoRedoLevel. Project files go through Write and Read as a header
 * string, the project body and an optional UI layout block. Exit closes the project and then saves
 * preferences, settings and report styles.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.IO;
using System.Windows.Media.Imaging;
using IXRARIX.Core.Interfaces;
using IXRARIX.Core.Utility;
using IXRARIX.Data;
using IXRARIX.Data.Management;
using IXRARIX.Data.Report;
using IXRARIX.Data.UI;
using IXRARIX.Data.Materials;
using IXRARIX.Data.Load;
using IXRARIX.Design.Plates.Concrete.Database;
using IXRARIX.ConcreteBending.Data;
using IXRARIX.ConcreteBending.Data.Design;
using IXRARIX.ConcreteBending.Data.Design.Beams;
using IXRARIX.ConcreteBending.Data.Loads;
using IXRARIX.ConcreteBending.Data.Reporting;
using IXRARIX.ConcreteBending.Data.Structure;
using IXRARIX.ConcreteBending.Data.Results;
using IXRARIX.Core.Units;
using IXRARIX.ConcreteBending.Data.Structure.Model;
using IXRARIX.UI.Utilities;
using Change = IXRARIX.ConcreteBending.Data.Change;

namespace IXRARIX.ConcreteBending.Management
{
    /// <summary>
    /// Derives from Controller&lt;Project, Change&gt;, so the base class gets its projects and
    /// change messages from the Make overrides below. The only instance is reached through the
    /// static Controller property.
    /// </summary>
    public class CB : Controller<Project, Change>
    {
        /// <summary>
        /// Created and loaded in InitializeData, then saved in Exit and handed to the preferences
        /// UI. It stays null until InitializeData reaches that step, so Exit and
        /// ModifyUserPreferences depend on initialization having got that far.
        /// </summary>
        private Preferences mUserPreferences;
        /// <summary>
        /// Loaded in InitializeData and again by LoadSettings, and saved by Exit and SaveSettings.
        /// The same initialization precondition as mUserPreferences applies.
        /// </summary>
        private Settings mSettings;

        #region Overrides of Controller<Change, Project, UI>

        /// <summary>
        /// Gives ThreadDone to each new Project as its callback, so changes the project reports
        /// back are rebroadcast through mUI.
        /// </summary>
        protected override Project MakeProject()
        {
            return new Project(ThreadDone);
        }

        /// <summary>
        /// This is the delegate handed to every Project in MakeProject. It relays the project's
        /// Change unchanged to the UI.
        /// </summary>
        private void ThreadDone(Change change)
        {
            mUI.BroadcastChangeMessage(change);
        }

        /// <summary>
        /// These three factories give the base controller a Change tagged with the matching
        /// ChangeType: Project, Data or Save.
        /// </summary>
        protected override Change MakeProjectChange()
        {
            return new Change(ChangeType.Project);
        }

        protected override Change MakeDataChange()
        {
            return new Change(ChangeType.Data);
        }

        protected override Change MakeSaveChange()
        {
            return new Change(ChangeType.Save);
        }

        #endregion


        #region Singleton
        /// <summary>
        /// Lazy creates the one CB on the first read of Controller. The default Lazy mode is
        /// thread-safe, so concurrent first reads still share a single instance.
        /// </summary>
        private static readonly Lazy<CB> mInstance = new Lazy<CB>(() => new CB());

        public static CB Controller => mInstance.Value;

        /// <summary>
        /// Private, so the Lazy field is the only way to build a CB. The file extension is passed
        /// to the base constructor.
        /// </summary>
        private CB() : base(FileExtension)
        {
        }
        #endregion

        #region Overrides of Controller

        /// <summary>
        /// Chooses how the program starts. A crash-recovery project wins if one is found and the
        /// user agrees to open it. Otherwise a single command-line argument is opened if it names
        /// an existing file containing the extension. Every other case, including a failed open,
        /// ends in StandardLaunch.
        /// </summary>
        protected override LaunchAction ProcessCommandLine(string[] args)
        {
            var crash = RecoveryFile.Instance.FindCrashProtectionProject(FileExtension);

            // The question is asked only when a recovery path was found, because &&
            // short-circuits. Declining, or a failed open, falls through to the command-line
            // check.
            if (!string.IsNullOrWhiteSpace(crash) && mUI.AskQuestion("We found a crash-recovery project. Would you like to open it?"))
            {
                if (OpenProject(crash, false, false, true))
                    return LaunchAction.Normal;
            }

            // Zero or several arguments are never treated as a file; for example, two paths yield
            // a standard launch.
            if (args == null || args.Length != 1)
            {
                return StandardLaunch();
            }

            var project = args[0];
            // The extension test is a case-insensitive substring match, so Deck.CBP passes while
            // deck.txt goes to StandardLaunch. File.Exists then rejects a path that names no file.
            if (!string.IsNullOrEmpty(project) && project.ToLower().Contains(FileExtension.ToLower()) && File.Exists(project))
            {
                if (OpenProject(project, false, true, true))
                    return LaunchAction.Normal;
            }

            return StandardLaunch();
        }

        /// <summary>
        /// Creates a blank project only when the startup-screen preference is off. When it is on,
        /// no project is created here, yet the launch still reports Normal.
        /// </summary>
        private LaunchAction StandardLaunch()
        {
            if (Preferences.ShowStartupScreen.BoolValue == false)
                NewProject();
            return LaunchAction.Normal;
        }

        /// <summary>
        /// Returns false, leaving the program running, when CloseProject with AskToSave returns
        /// false. Otherwise it persists preferences, settings, metrics and report styles and
        /// returns true.
        /// </summary>
        public bool Exit()
        {
            if (IsProjectOpen)
            {
                // Only the first area's reinforcement pattern settings are saved, and only when
                // the project has at least one area. This happens before CloseProject, while the
                // area is still reachable.
                var f = Project.Areas.FirstOrDefault();
                if (f != null)
                {
                    f.SlabReinforcement.SaveRebarPatternSettting();
                }
                if (!CloseProject(ProjectFile.CloseOption.AskToSave))
                    return false;
            }

            mUserPreferences.Save();
            mSettings.Save();

            // mUserMetrics may be null, in which case no report is sent.
            mUserMetrics?.SendReport();

            ReportStyleManager.Instance.SaveUserChanges();

            return true;
        }

        /// <summary>
        /// Returns false at the first failing step, leaving every step after it unrun. Order
        /// matters: units come before rebar patterns, preferences and settings come before the
        /// graphic sizes and colors, and the table factory is set before report styles load.
        /// </summary>
        protected override bool InitializeData()
        {
            // With no printer installed, the error goes to CheckErrors and startup stops with
            // false before any database is loaded.
            if (!Printers.HavePrinters)
            {
                var err = new BaseDataError("No printers are currently installed", "Install at least one printer",
                                    "Control Panel");
                CheckErrors(new List<BaseDataError>() { err });
                return false;
            }

            // Each loader is passed to Initialize, whose false result ends startup at once.
            if (!Initialize(Unit.InitializeUnitsStystem)) return false;
            if (!Initialize(SlabRebarPatterns.LoadPatterns)) return false;

            mUserPreferences = new Preferences(ProductName, MajorVersion);
            mUserPreferences.Load();

            mSettings = new Settings(ProductName, MajorVersion);
            mSettings.Load();

            // Graphic sizes and program colors are set here once, and again in
            // ModifyUserPreferences after the preferences UI closes.
            GraphicSizes.SetupSizes(Preferences.GraphicSizes);
            ProgramColors.UpdateProgramColors();

            TableFactory.InitializeTableFactory(ReportTypeDefinitions.TableTypes);
            // ReportStyleManager.LoadDatabase is wrapped in a lambda because it takes ProductName,
            // while the other loaders here are passed as method groups.
            if (!Initialize(() => ReportStyleManager.LoadDatabase(ProductName))) return false;

            if (!Initialize(MaterialDatabase.LoadDatabase)) return false;
            if (!Initialize(BuildingCodes.LoadDatabase)) return false;

            return true;
        }

        /// <summary>
        /// Includes the leading dot. It is used for the base constructor, the crash-recovery lookup
        /// and the command-line file check.
        /// </summary>
        public static string FileExtension => ".cbp";

        /// <summary>
        /// Ignores filter and writes the current project, asserting first that one is open.
        /// </summary>
        protected override void Write(BinaryWriter stream, bool writeLayout, int filter)
        {
            Debugging.AssertObject(mCurrentProject, "project not defined?");
            Write(mCurrentProject, stream, writeLayout);

        }
        /// <summary>
        /// File layout: a header string of product name and major version, then the project body,
        /// then a bool, then UI layout data only when that bool is true. Read consumes the same
        /// fields in the same order, so any change here must be mirrored there.
        /// </summary>
        protected override void Write(Project proj, BinaryWriter stream, bool writeLayout)
        {
            stream.Write($"{ProductName} {MajorVersion} Project");
            proj.Write(stream);

            // The flag is written even when false, so Read can always read exactly one bool after
            // the project body.
            stream.Write(writeLayout);
            if (writeLayout)
            {
                mUI.WriteUI(stream);
            }
        }

        /// <summary>
        /// Reads the layout Write produces. The header string is read and discarded without
        /// comparison. A warning from Project.Read is logged and shown but does not stop loading,
        /// and the method returns null on every path that reaches the end.
        /// </summary>
        protected override string Read(BinaryReader stream)
        {
            Debugging.AssertObject(mCurrentProject, "project not defined in read");

            Log.Information($"Reading a {ProductName} project");
            stream.ReadString();

            var warning = mCurrentProject.Read(stream);
            if (!string.IsNullOrEmpty(warning))
            {
                Log.Warning(warning);
                mUI.BroadcastMessage(warning);
            }

            // The flag Write stored decides whether UI layout data follows; files saved without
            // layout end after this bool.
            if (stream.ReadBoolean())
            {
                mUI.ReadUI(stream);
            }

            return null;
        }

        /// <summary>
        /// The last open path lives in Settings; SetLastOpenPath stores into the same entry that
        /// this getter reads back.
        /// </summary>
        protected override string GetLastOpenPath()
        {
            return Settings.LastOpenProjectPath.ValueText;
        }

        protected override void SetLastOpenPath(string defaultPath)
        {
            Settings.LastOpenProjectPath.SetValue(defaultPath);
        }

        /// <summary>
        /// Fallback chain: a non-blank project title, else CurrentFileName, else "Untitled". A
        /// title of "  " becomes null through NullIfWhiteSpace, so the file name is shown instead.
        /// With no project open, ?. yields null and the chain also falls through.
        /// </summary>
        public string SmartProjectTitle => (StringHelpers.NullIfWhiteSpace(mCurrentProject?.Criteria.ProjectTitle) ?? CurrentFileName) ?? "Untitled";

        #endregion

        /// <summary>
        /// Exit reads the first area through this property. Callers outside see the project only as
        /// IReadOnlyProject.
        /// </summary>
        public IReadOnlyProject Project => mCurrentProject.TeeAssertObject("Current project is undefined");

        #region Structural commands

        /// <summary>
        /// Passes mUI.IsVisibleForDelete to the project, so what gets deleted also depends on what
        /// the UI reports as visible, not on the selection alone.
        /// </summary>
        public bool DeleteSelected()
        {
            return Command("Delete Selected", () =>
            {
                return mCurrentProject.DeleteSelected(mUI.IsVisibleForDelete);
            });
        }

        /// <summary>
        /// Deletes the given data rather than the selection; the method name serves as the command
        /// label.
        /// </summary>
        public bool Delete(IEnumerable<BaseData> data)
        {
            return Command(nameof(Delete), mCurrentProject.Delete, data);
        }

        /// <summary>
        /// Not routed through Command. It only brackets the project call with BroadcastBusy and
        /// BroadcastReady and returns the project's result.
        /// </summary>
        public bool ExportDxf(string filePath, IDXFExportControl control)
        {
            Log.Information(nameof(ExportDxf) + " called");
            Debugging.AssertObject(mCurrentProject, "project not defined?");

            BroadcastBusy(false);
            var returnValue = mCurrentProject.ExportDxf(filePath, control);
            BroadcastReady();
            return returnValue;
        }

        public bool ImportDxf(string filePath, IDXFImportControl control)
        {
            // Unlike ExportDxf, the import is run as a Command and passes true as its last
            // argument.
            return Command("Import DXF/DWG", mCurrentProject.ImportDxf, filePath, control, true);
        }

        /// <summary>
        /// Does nothing when no project is open. Progress starts as cancellable. A non-null return
        /// from ExportToVA is treated as an error message: it is logged and broadcast as a failure.
        /// </summary>
        public void ExportVAProject(string path)
        {
            Log.Information("ExportVAProject");
            Debugging.AssertString(path, "Bad file path sent to ExportVAProject");

            if (mCurrentProject != null)
            {
                StartProgress("Export", true);
                CurrentProgress.CanCancel = true;

                var export = mCurrentProject.ExportToVA(path, CurrentProgress);
                EndProgress();

                if (export != null)
                {
                    Log.Error("Export to VAP failed. Details: " + export);
                    mUI.BroadcastFailure(export);
                }
            }
        }
        /// <summary>
        /// These four copy commands share the IGenerateCopiesControl argument and differ only in
        /// the project method they forward to.
        /// </summary>
        public bool GenerateCopiesFromSelected(IGenerateCopiesControl copyControl)
        {
            return Command("Generate Copies", mCurrentProject.GenerateCopiesFromSelected, copyControl, true);
        }
        public bool GenerateCopiesFromClipBoard(IGenerateCopiesControl copyControl)
        {
            return Command("Generate Copies", mCurrentProject.GenerateCopiesFromClipBoard, copyControl, true);
        }
        public bool CopySelectedLoadsToOtherObjects(IGenerateCopiesControl copyControl)
        {
            return Command("Copy Loads to Objects", mCurrentProject.CopySelectedLoadsToOtherObjects, copyControl, true);
        }
        public bool CopySelectedLoadsToOtherCases(IGenerateCopiesControl copyControl)
        {
            return Command("Copy Loads to Cases", mCurrentProject.CopySelectedLoadsToOtherCases, copyControl, true);
        }

        /// <summary>
        /// Not a Command; the clipboard copy is called directly on the project.
        /// </summary>
        public void CopySelectedToClipBoard()
        {
            mCurrentProject.CopySelectedToClipBoard();
        }

        public bool ModifyCriteria(Criteria original, Criteria template)
        {
            return Command("Modify Criteria", mCurrentProject.ModifyCriteria, original, template);
        }

        public bool MoveMembers(IReadOnlyList<MemberMove> moves)
        {
            // The label carries the count, so three moves give "Moving 3 items". A null list gives
            // "Moving  items", because ?. yields null and null interpolates as empty text.
            return Command($"Moving {moves?.Count} items", mCurrentProject.MoveMembers, moves);
        }

        public bool AddBeam(IPoint3D p1, IPoint3D p2)
        {
            return Command("Add Beam", mCurrentProject.AddBeam, p1, p2);
        }

        public bool ModifyBeams(ModificationSet<Member> beams)
        {
            // Same counting label pattern; two beams give "Modify 2 Beams".
            return Command($"Modify {beams?.Count} Beams", mCurrentProject.ModifyBeams, beams);
        }

        public bool AddLineSupport(IPoint3D p1, IPoint3D p2)
        {
            return Command("Add Line Support", mCurrentProject.AddLineSupport, p1, p2);
        }

        public bool ModifyLineSupports(ModificationSet<Member> lineSupports)
        {
            return Command($"Modify {lineSupports?.Count} Line Supports", mCurrentProject.ModifyLineSupports, lineSupports);
        }

        public bool AddPointSupport(IPoint3D p)
        {
            return Command("Add Point Support", mCurrentProject.AddPointSupport, p);
        }

        public bool ModifyPointSupports(ModificationSet<PointSupport> pointSupports)
        {
            return Command($"Modify {pointSupports?.Count} Point Supports", mCurrentProject.ModifyPointSupports, pointSupports);
        }

        public bool AddLoadPoint(IPoint3D p)
        {
            return Command("Add Load Point", mCurrentProject.AddLoadPoint, p);
        }

        public bool ModifyLoadPoints(ModificationSet<LoadPoint> loadPoints)
        {
            return Command($"Modify {loadPoints?.Count} load points", mCurrentProject.ModifyLoadPoints, loadPoints);
        }

        public bool AddArea(IEnumerable<IPoint3D> vertices)
        {
            return Command("Add Area", mCurrentProject.AddArea, vertices);
        }

        public bool MergeSelectedAreas()
        {
            return Command("Merge Areas", mCurrentProject.MergeAreas, true);
        }

        public bool ModifyAreas(ModificationSet<Area> areas)
        {
            return Command($"Modify {areas?.Count} Areas", mCurrentProject.ModifyAreas, areas);
        }

        public bool AddRectangleBoundary(IPoint3D center, double width, double height)
        {
            return Command("Add Rectangle Boundary", () => mCurrentProject.AddRectangleBoundary(center, width, height));
        }

        public bool AddCircleBoundary(IPoint3D center, double radius)
        {
            return Command("Add Circle Boundary", mCurrentProject.AddCircleBoundary, center, radius);
        }

        public bool AddEqualSidePolygon(IPoint3D center, double radius, int sides, double angle)
        {
            return Command("Add Polygon Boundary", () => mCurrentProject.AddEqualSidePolygonBoundary(center, radius, sides, angle));
        }

        public bool ModifyVertex(Vertex original, Vertex template)
        {
            // Wraps the single edit in a ModificationSet so one vertex takes the same project path
            // as ModifyVertices. A null original gives the label "Modify Vertex ".
            return Command("Modify Vertex " + original?.Name, mCurrentProject.ModifyVertices, ModificationSet.Create(original, template));
        }

        public bool ModifyVertices(ModificationSet<Vertex> verts)
        {
            return Command($"Modify {verts?.Count} Vertices", mCurrentProject.ModifyVertices, verts);
        }

        public bool RenameModel(RenameData renamer)
        {
            return Command("Rename", mCurrentProject.RenameModel, renamer, true);
        }

        public bool MoveModel(double x, double y, StructureObject.MoveMethod method)
        {
            // MoveModel and RotateModel capture their arguments in lambdas and pass true as
            // Command's last argument.
            return Command("Move", () => mCurrentProject.MoveModel(x, y, method), true);
        }

        public bool RotateModel(IPoint3D aboutPoint, double angle, bool onlySelected)
        {
            return Command("Rotate", () => mCurrentProject.RotateModel(aboutPoint, angle, onlySelected), true);
        }

        public bool ChangeMaterial(Concrete newMaterial)
        {
            // The label uses ShortName, and a null material still builds the label "Change
            // material to " without failing.
            return Command("Change material to " + newMaterial?.ShortName, mCurrentProject.ChangeMaterial, newMaterial);
        }

        public bool MoveColumnLine(ColumnLineXY columnLine, IPoint3D toPoint)
        {
            return Command("Moving Column Line", mCurrentProject.MoveColumnLine, columnLine, toPoint);
        }

        public bool ModifyColumnLine(ColumnLineXY columnLine, ColumnLineXY template)
        {
            return Command("Modifying Column Line", mCurrentProject.ModifyColumnLine, columnLine, template);
        }

        public bool AddColumnLine(ColumnLineXY columnLine)
        {
            return Command("Adding Column Line", mCurrentProject.AddColumnLine, columnLine);
        }

        public bool AddColumnLines(IEnumerable<ColumnLineXY> columnLines)
        {
            return Command("Adding Column Lines", mCurrentProject.AddColumnLines, columnLines);
        }

        public bool AddNote(StickeyNote note)
        {
            return Command("Add Note", mCurrentProject.AddNote, note);
        }

        public bool ModifyNote(StickeyNote original, StickeyNote template)
        {
            return Command("Modify Note", mCurrentProject.ModifyNote, original, template);
        }

        public bool InsertVertex(Vertex v1, Vertex v2)
        {
            // The label names both vertices, so V1 and V2 give "Insert Vertex V1-> V2".
            return Command("Insert Vertex " + v1?.Name + "-> " + v2?.Name, mCurrentProject.InsertVertex, v1, v2);
        }
        #endregion

        #region Load commands

        /// <summary>
        /// T must be a Load with a parameterless constructor. The load and its target case go to
        /// the project together.
        /// </summary>
        public bool AddLoad<T>(T load, LoadCase sc) where T : Load, new()
        {
            return Command("Add Load", mCurrentProject.AddLoad, load, sc);
        }

        public bool AddLoads<T>(IReadOnlyList<T> loads, LoadCase sc) where T : Load, new()
        {
            return Command($"Add {loads?.Count} Loads", mCurrentProject.AddLoads, loads, sc);
        }

        public bool SetFullBoundaryLoad(ServiceCase serviceCase, bool hasFullLoad, double pressure, double mx, double my)
        {
            // Passes hasFullLoad, the pressure and the moments mx and my unchanged to the project
            // for one service case.
            return Command("Set Full Boundary Load", () => mCurrentProject.SetFullBoundaryLoad(serviceCase, hasFullLoad, pressure, mx, my), true);
        }

        public bool ModifyLoads<T>(ModificationSet<T> loads) where T : Load, new()
        {
            return Command($"Modify {loads?.Count} Loads", mCurrentProject.ModifyLoads, loads);
        }

        public bool ModifyActiveBldgCodes(IEnumerable<string> toEnable, IEnumerable<string> toDisable)
        {
            // Codes to enable and to disable are handed over together, so both changes happen
            // inside one command.
            return Command("Modify Code Combinations", mCurrentProject.ModifyActiveBldgCodes, toEnable, toDisable);
        }

        public bool ConvertCasesToCustom(IEnumerable<FactoredCombination> cases)
        {
            return Command("Convert to Custom", mCurrentProject.ConvertCasesToCustom, cases);
        }

        public bool DeleteCustomCombinations(IEnumerable<FactoredCombination> cases)
        {
            return Command("Delete Combinations", mCurrentProject.DeleteCustomCombinations, cases);
        }

        public bool ModifyCustomCombinations(ModificationSet<FactoredCombination> cases)
        {
            return Command("Modify Combinations", mCurrentProject.ModifyCustomCombinations, cases);
        }

        public bool AddCustomCombinations(List<List<Tuple<string, ServiceCase, double>>> combinations)
        {
            return Command("Add Custom Combinations", mCurrentProject.AddCustomCombinations, combinations);
        }

        public bool AddCustomCombination(FactoredCombination toAdd)
        {
            return Command("Add Custom Combination", mCurrentProject.AddCustomCombination, toAdd);
        }

        public bool ShowCombinationEditor()
        {
            // The editor is shown before the command starts, so only a saved edit starts the load
            // change; a cancelled editor leaves the results and the undo history alone.
            return BuildingCodes.ShowCombinationEditor() && Command("Modify Code Combinations", mCurrentProject.ShowCombinationEditor);
        }

        public bool AddServiceCase(ServiceCase toAdd)
        {
            return Command("Adding service case " + toAdd?.Name, mCurrentProject.AddServiceCase, toAdd);
        }

        public bool ModifyServiceCase(ServiceCase original, ServiceCase template)
        {
            return Command("Modifying service case " + original?.Name, mCurrentProject.ModifyServiceCase, original, template);
        }

        public bool ModifyServiceCases(IEnumerable<ServiceCase> serviceCases, bool includeInAnalysis)
        {
            // Count() enumerates the sequence just to build the label, so a lazy sequence is
            // enumerated here and again by the project.
            return Command($"Modifying {serviceCases?.Count()} service cases.", mCurrentProject.ModifyServiceCases, serviceCases, includeInAnalysis);
        }

        public bool RemoveServiceCase(ServiceCase toRemove)
        {
            return Command("Removing service case " + toRemove?.Name, mCurrentProject.RemoveServiceCase, toRemove);
        }

        public bool RemoveServiceCases(IEnumerable<ServiceCase> toRemove)
        {
            return Command($"Removing {toRemove?.Count()} service cases", mCurrentProject.RemoveServiceCases, toRemove);
        }
        #endregion

        #region Report commands

        /// <summary>
        /// Both properties pass straight through to mCurrentProject without a null check, so they
        /// can only be read while a project is open.
        /// </summary>
        public IProgramTextReport ActiveTextReport => mCurrentProject.ActiveTextReport;

        public IEnumerable<ITextReport> ProjectReports => mCurrentProject.ProjectReports;

        public bool CreateReport(ITextReport report)
        {
            // Report commands pass UndoRedoLevel.Reporting to Command, which sets them apart from
            // the model edits above that use the overload without a level.
            return Command(UndoRedoLevel.Reporting, "Create Report",
                            () => mCurrentProject.CreateReport(report),
                            true);
        }

        public bool CreateFullProjectReport(Dictionary<Type, IEnumerable<BitmapSource>> images, IEnumerable<TableGroup> groups)
        {
            return Command(UndoRedoLevel.Reporting, "Create Full Project Report", mCurrentProject.CreateFullProjectReport, images, groups, true);
        }

        public bool CreateSelectedModelReport(LoadCase loadCase)
        {
            return Command(UndoRedoLevel.Reporting, "Report Selected Model", mCurrentProject.CreateSelectedModelReport, loadCase);
        }

        public bool CreateSelectedResultReport(ResultCase resultCase)
        {
            return Command(UndoRedoLevel.Reporting, "Report Selected Results", mCurrentProject.CreateSelectedResultReport, resultCase);
        }

        public bool CreateSelectedDesignReport(DesignViewResult type, ReinforcingPatternBoundary pattern)
        {
            return Command(UndoRedoLevel.Reporting, "Report Selected Design", mCurrentProject.CreateSelectedDesignReport, type, pattern);
        }

        public bool SetActiveReportTable(string tableName)
        {
            return Command(UndoRedoLevel.Reporting, "Set Active Table", mCurrentProject.ActiveReportSelectTable,
                            tableName);
        }

        public bool ActiveReportSortTableColumn(string tableName, int columnIndex)
        {
            return Command(UndoRedoLevel.Reporting, "Set Table Sort Column",
                            mCurrentProject.ActiveReportSortTableColumn,
                            tableName, columnIndex);
        }

        public bool ActiveReportSetColumnJustification(ITableColumn column, Justification j)
        {
            return Command(UndoRedoLevel.Reporting, "Set Table Column Justification",
                            mCurrentProject.ActiveReportSetColumnJustification,
                            column, j);
        }

        public bool SaveActiveReportInProject(string name)
        {
            return Command(UndoRedoLevel.Reporting, "Save Report",
                mCurrentProject.SaveActiveReportInProject, name, true);
        }

        public bool SaveActiveReportAsStyle(string newName)
        {
            return Command(UndoRedoLevel.Reporting, "Save as Style",
                mCurrentProject.SaveActiveReportAsStyle, newName, true);
        }

        public bool ActiveReportRename(string name)
        {
            return Command(UndoRedoLevel.Reporting, "Rename Report",
                        mCurrentProject.ActiveReportRename, name);
        }

        public bool RemoveProjectReport(ITextReport report)
        {
            // The report is removed by its Name, so report must not be null; a null report throws
            // here, before Command runs.
            return Command(UndoRedoLevel.Reporting, "Remove Report",
                mCurrentProject.RemoveProjectReport, report.Name, true);
        }

        public bool RemoveStyle(ITextReport style)
        {
            // Passes style.SequenceOne() to RemoveStyles, so single and multiple removals go
            // through the same command.
            return RemoveStyles(style.SequenceOne());
        }

        public bool RemoveStyles(IEnumerable<ITextReport> styles)
        {
            return Command(UndoRedoLevel.Reporting, "Remove Styles",
                mCurrentProject.RemoveStyles, styles, true);
        }

        public bool ActiveReportRenameSelectedTable(string tableName)
        {
            return Command(UndoRedoLevel.Reporting, "Rename Table",
                            mCurrentProject.ActiveReportRenameSelectedTable, tableName);
        }

        public bool ActiveReportMoveTableColumn(string tableName, int iColumnFrom, int iColumnTo)
        {
            return Command(UndoRedoLevel.Reporting, "Move Table Column", mCurrentProject.ActiveReportMoveTableColumn,
                            tableName, iColumnFrom, iColumnTo);
        }

        public bool ActiveReportChangeColumnWidths(string tableName, double[] fractions)
        {
            return Command(UndoRedoLevel.Reporting, "Change Table Column Width", mCurrentProject.ActiveReportChangeColumnWidths,
                            tableName, fractions);
        }

        public bool ActiveReportRearrangeTables(IReadOnlyList<IReportTable> includedTables)
        {
            return Command(UndoRedoLevel.Reporting, "Re-order Tables", mCurrentProject.ActiveReportRearrangeTables,
                            includedTables);
        }

        /// <summary>
        /// beforeTable defaults to -1 and is passed to the project unchanged when no position is
        /// given.
        /// </summary>
        public bool ActiveReportAddTable(IReportTable table, int beforeTable = -1)
        {
            return Command(UndoRedoLevel.Reporting, "Add Report Table", mCurrentProject.ActiveReportAddTable,
                            table, beforeTable, true);
        }

        public bool ActiveReportRemoveTable(IReportTable table)
        {
            return Command(UndoRedoLevel.Reporting, "Remove Report Table", mCurrentProject.ActiveReportRemoveTable,
                            table);
        }

        /// <summary>
        /// The type argument T is forwarded as the type argument of the project method, so each
        /// type's filter or prefix is changed separately.
        /// </summary>
        public bool ActiveReportChangeFilter<T>(ModelObjectFilter filter)
        {
            return Command(UndoRedoLevel.Reporting, "Change Report Filter", mCurrentProject.ActiveReportChangeFilter<T>, filter);
        }

        public bool ActiveReportChangePrefix<T>(string prefix)
        {
            return Command(UndoRedoLevel.Reporting, "Change Report Prefix", mCurrentProject.ActiveReportChangePrefix<T>, prefix);
        }

        public bool ActiveReportClearFilters()
        {
            return Command(UndoRedoLevel.Reporting, "Clear Report Filters", mCurrentProject.ActiveReportClearFilters, false);
        }

        public bool ActiveReportSortColumn(string value)
        {
            return Command(UndoRedoLevel.Reporting, "Sort Table Column", mCurrentProject.ActiveReportSortColumn, value);
        }

        public bool ActiveReportSortOrder(ColumnSortOrder value)
        {
            return Command(UndoRedoLevel.Reporting, "Set Table Sort Order", mCurrentProject.ActiveReportSortOrder, value);
        }

        public bool ActiveReportWidthType(TableWidthType value)
        {
            return Command(UndoRedoLevel.Reporting, "Set Table Width Type", mCurrentProject.ActiveReportWidthType, value);
        }

        public bool ActiveReportDesignShowInput(bool value)
        {
            return Command(UndoRedoLevel.Reporting, "Set Echo Input", mCurrentProject.ActiveReportDesignShowInput, value);
        }

        public bool ActiveReportShowExtremes(ExtremeFilter value)
        {
            return Command(UndoRedoLevel.Reporting, "Report Extremes: " + value.ExtremesOnly.ToString(),
                            mCurrentProject.ActiveReportShowExtremes, value);
        }

        public bool ActiveReportColumnsChanged(IReadOnlyList<ITableColumn> newCols)
        {
            return Command(UndoRedoLevel.Reporting, "Change Report Columns", mCurrentProject.ActiveReportColumnsChanged, newCols);
        }

        public bool ActiveReportServiceCaseFilter(IReadOnlyList<string> value)
        {
            return Command(UndoRedoLevel.Reporting, "Report Filter Service Case", mCurrentProject.ActiveReportServiceCaseFilter, value);
        }

        public bool ActiveReportResultCaseFilter(IReadOnlyList<string> value)
        {
            return Command(UndoRedoLevel.Reporting, "Report Filter Result Case", mCurrentProject.ActiveReportResultCaseFilter, value);
        }

        public bool ActiveReportMemberResultLocations(int value)
        {
            return Command(UndoRedoLevel.Reporting, "Set Table Result Locations", mCurrentProject.ActiveReportMemberResultLocations, value);
        }
        #endregion

        #region Command

        /// <summary>
        /// Not a Command; the change is broadcast directly. With no open project, change is null,
        /// and that null is still passed to BroadcastChangeMessage.
        /// </summary>
        public void UnitsChange()
        {
            Log.Information("Start Command: Change Units");
            var change = mCurrentProject?.UnitsChange();

            mUI.BroadcastChangeMessage(change);
        }

        #endregion

        #region Design commands

        public bool ModifyConcreteParameters(ConcreteParameters template)
        {
            // Design edits pass UndoRedoLevel.Design, separating them from both model and report
            // commands.
            return Command(UndoRedoLevel.Design, "Modify Concrete Parameters", mCurrentProject.ModifyConcreteParameters, template);
        }

        public bool ModifyReinforcingParameters(ModificationSet<Area> areas)
        {
            return Command(UndoRedoLevel.Design, "Modify Reinforcing Parameters", mCurrentProject.ModifyReinforcingParameters, areas);
        }

        public bool ModifyDesignMembers(ModificationSet<DesignMember> members)
        {
            return Command(UndoRedoLevel.Design, "Modify Concrete Beam", mCurrentProject.ModifyDesignMembers, members);
        }

        public bool ModifyDesignPoints(ModificationSet<DesignPoint> points)
        {
            return Command(UndoRedoLevel.Design, "Modify Design Point", mCurrentProject.ModifyDesignPoints, points);
        }

        #endregion

        #region Settings management
        /// <summary>
        /// Project work is stopped with BlastAllWork before the preferences UI opens and restarted
        /// only after graphic sizes and colors are refreshed. A project change is broadcast last.
        /// mCurrentProject is used without a null check, so a project must be open.
        /// </summary>
        public void ModifyUserPreferences()
        {
            mCurrentProject.BlastAllWork();
            mUI.ShowPreferencesUI(mUserPreferences, mSettings);
            GraphicSizes.SetupSizes(Preferences.GraphicSizes);
            ProgramColors.UpdateProgramColors();
            mCurrentProject.RestartAllWork();
            BroadcastProjectChange();
        }

        /// <summary>
        /// These overrides reload or persist mSettings for the base controller; both require
        /// InitializeData to have created it.
        /// </summary>
        protected override void LoadSettings()
        {
            mSettings.Load();
        }

        protected override void SaveSettings()
        {
            mSettings.Save();
        }
        #endregion
    }
}
