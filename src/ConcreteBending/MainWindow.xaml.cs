/*
 * Main window of a WPF desktop program. It switches between a startup screen and a docking
 * workspace, routes ribbon and keyboard commands to the shared CB.Controller, and fans out change
 * messages to side panels that it creates on demand. The controller calls BroadcastChangeMessage.
 * That method first fixes which screen is visible, then passes the change to each panel in a fixed
 * order, then raises PropertyChanged so bindings re-read the panel getters. Those getters build a
 * panel while a project is open and drop it once none is. Busy and ready calls manage the wait
 * cursor and a progress dialog around modal questions. Window state is written to and read back
 * from the project stream with version markers. The docking layout is saved to an XML file that
 * ends in a version number.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using ActiproSoftware.Windows.Controls.Docking;
using ActiproSoftware.Windows.Controls.Docking.Serialization;
using IXRARIX.ConcreteBending.Controls;
using IXRARIX.ConcreteBending.Data;
using IXRARIX.ConcreteBending.Data.Design;
using IXRARIX.ConcreteBending.Data.Loads;
using IXRARIX.ConcreteBending.Data.Structure;
using IXRARIX.ConcreteBending.Dialogs;
using IXRARIX.ConcreteBending.Filters;
using IXRARIX.ConcreteBending.Graphics;
using IXRARIX.ConcreteBending.Management;
using IXRARIX.Core.Interfaces;
using IXRARIX.Core.Licensing;
using IXRARIX.Core.Utility;
using IXRARIX.Data;
using IXRARIX.Data.Grids;
using IXRARIX.Data.Management;
using IXRARIX.Data.Materials;
using IXRARIX.Data.Preferences;
using IXRARIX.Data.Report;
using IXRARIX.Data.UI;
using IXRARIX.Licensing;
using IXRARIX.UI.Controls;
using IXRARIX.UI.Dialogs;
using IXRARIX.UI.Dialogs.Materials;
using IXRARIX.UI.Graphics;
using IXRARIX.UI.Graphics.Plotting;
using IXRARIX.UI.Inspector;
using IXRARIX.UI.Scripting;
using IXRARIX.UI.Utilities;
using Microsoft.Win32;


using Window = System.Windows.Window;
using Application = System.Windows.Forms.Application;
using MessageBox = System.Windows.MessageBox;
using MessageBoxButton = System.Windows.MessageBoxButton;
using MessageBoxImage = System.Windows.MessageBoxImage;
using MessageBoxResult = System.Windows.MessageBoxResult;
using Clipboard = System.Windows.Clipboard;
using CommandBinding = System.Windows.Input.CommandBinding;
using ExecutedRoutedEventArgs = System.Windows.Input.ExecutedRoutedEventArgs;
using ExecutedRoutedEventHandler = System.Windows.Input.ExecutedRoutedEventHandler;
using Key = System.Windows.Input.Key;
using Keyboard = System.Windows.Input.Keyboard;
using CanExecuteRoutedEventArgs = System.Windows.Input.CanExecuteRoutedEventArgs;
using CanExecuteRoutedEventHandler = System.Windows.Input.CanExecuteRoutedEventHandler;
using Cursor = System.Windows.Input.Cursor;
using Cursors = System.Windows.Input.Cursors;
using Button = System.Windows.Controls.Button;
using IXRARIX.ConcreteBending.Data.Pipeline;
using IXRARIX.ConcreteBending.Data.Pipeline.DoublePipeline;
using IXRARIX.Core.Geometry;
using WPFGenerateCopiesControl = IXRARIX.ConcreteBending.Dialogs.GenerateCopies.WPFGenerateCopiesControl;
using Change = IXRARIX.ConcreteBending.Data.Change;
using ModelFilter = IXRARIX.ConcreteBending.Filters.ModelFilter;

namespace IXRARIX.ConcreteBending {
	/// <summary>
	/// Interaction logic for MainWindow.xaml
	/// </summary>
	public partial class MainWindow : IMessageBroadcaster<Change>, IMessenger, INotifyPropertyChanged {
		#region Fields

		/// <summary>
		/// Backing fields for the panel properties below. Each getter creates its panel on the
		/// first read while a project is open, and sets the field to null on a read while none is
		/// open, so a field can hold an old panel until its getter runs again.
		/// </summary>
		private ProjectManager mProjectManager;
		private ProjectStatus mProjectStatus;
		private TabbedWindowFrame mTabbedWindowFrame;
		private StatusBar mStatusBar;
		private FindTool mFindTool;
		private ScriptConsole mScriptConsole;

		/// <summary>
		/// Set by BroadcastBusy and cleared by BroadcastReady; AskQuestion and AskMultipleChoice
		/// read it to drop the busy state while their modal box is up and to bring it back
		/// afterwards.
		/// </summary>
		private bool mBusy;
		/// <summary>
		/// Started by BroadcastBusy only when the controller's current progress is a
		/// CancelTaskProgress, and stopped by every BroadcastReady.
		/// </summary>
		private readonly ThreadedProgressDialog mControllerProgress;

		/// <summary>
		/// Holds the saved window size, position and maximized flag. The Shift state given to it is
		/// the value read once in the constructor, not a live check.
		/// </summary>
		private WinLocationManager mWinLocation;

		/// <summary>
		/// True only while ToggleFindToolState has auto-hidden the find and script panes for a
		/// report or member-graph view; mFindToolLastState keeps the find pane's state from before
		/// that, so leaving the view re-docks only a pane that was docked.
		/// </summary>
		private bool mFindToolIsHiddenForReport;
		private DockingWindowState mFindToolLastState;

		/// <summary>
		/// Shown in the constructor before InitializeComponent and closed with a fade in
		/// MainWindow_Loaded.
		/// </summary>
		private readonly SplashScreen mSplash;

		/// <summary>
		/// Static cursors filled by LoadCursors from embedded resources; the public getters at the
		/// end fall back to stock cursors while these are still null.
		/// </summary>
		private static Cursor mSlabCursor;
		private static Cursor mRectangleCursor;
		private static Cursor mLoadPointCursor;
		private static Cursor mPointSupportCursor;
		private static Cursor mWallCursor;
		private static Cursor mBeamCursor;
		private static Cursor mCircleCursor;
		private static Cursor mPolygonCursor;
		private static Cursor mStressLineCursor;
		private static Cursor mLoadCursor;
		private static Cursor mReportCursor;

		/// <summary>
		/// Static, so the table groups last chosen for a full report stay preselected for later
		/// reports in the same process; null until the first full report dialog.
		/// </summary>
		private static List<string> fullReportOptions;

		/// <summary>
		/// Maps the labels shown in the full report dialog to TableGroup values.
		/// OnReportFullProject offers the keys as choices and casts the values back to TableGroup,
		/// and the "Graphics" key also turns on image generation.
		/// </summary>
		private Dictionary<string, Enum> tableGroupDictionary = new Dictionary<string, Enum> {
			{ "Model Tables", TableGroup.Model },
			{ "Loads Tables", TableGroup.Loads },
			{ "Project Tables", TableGroup.Project },
			{ "Results Tables", TableGroup.Results },
			{ "Design Tables", TableGroup.Design },
			{ "Graphics", TableGroup.Graphic },
		};

		#endregion

		#region Constructors

		/// <summary>
		/// Order matters here. Graphics card settings are applied before anything is drawn. The
		/// splash appears before the slow InitializeComponent. The controller gets this window as
		/// its UI before any project stream is read, so calls it makes reach a working window.
		/// </summary>
		public MainWindow() {
			GraphicsCardSettings.InitializeSettings(this);

			mSplash = new SplashScreen("Resources/CBSplash.png");

			InspectorControl.ProgramDefaultColorTheme = ETColorTheme.GrayTheme;
			Title = Controller<Project, Change>.ProductName;

			// Passing false means the splash does not close by itself; MainWindow_Loaded closes it
			// once the window is ready.
			mSplash.Show(false);

			InitializeComponent();

			// SourceInitialized fires once the native window handle exists, and Loaded fires after
			// layout; the hook and the screen switch depend on those points.
			SourceInitialized += OnSourceInitialized;
			Loaded += MainWindow_Loaded;

			// From here on the controller talks to the program through this window: change
			// broadcasts, busy and ready calls, failures and questions.
			CB.Controller.SetUI(this);

			mWinLocation = new WinLocationManager(
				Controller<Project, Change>.ProductName,
				Controller<Project, Change>.MajorVersion,
				null,
				IsShiftKeyDown);

			// Bindings in the XAML resolve against this window's own properties, such as
			// ProjectManager, WindowTitle and StatusBar, which BroadcastChangeMessage refreshes
			// through PropertyChanged.
			DataContext = this;

			mBusy = false;
			mControllerProgress = new ThreadedProgressDialog(this);

			// The loading button stays hidden until TurnOnLoadingButton shows it for a project
			// open or a full report.
			mLoadingButton.Visibility = Visibility.Hidden;
			mFindToolParent.MadeVisible += OnOnFindToolMadeVisible;

			// The pattern match both checks for null and checks the type. A UI stream held by the
			// application is read into the window state and then disposed. ReadUI catches its own
			// failures, so a bad stream does not stop start-up.
			if ((System.Windows.Application.Current as App)?.UIStream is BinaryReader stream) {
				ReadUI(stream);
				stream.Dispose();
			}

			LoadCursors();

			// Concrete.Default becomes the program default for the custom material dialog, and the
			// filter limits it to Concrete materials. New grids start with a spacing of 6 in both
			// X and Y.
			CustomMaterialDialog.SetProgramMaterialDefaults(Concrete.Default, m => m is Concrete);
			PrePopulatedGrids.DefaultXSpacing.DoubleValue = 6;
			PrePopulatedGrids.DefaultYSpacing.DoubleValue = 6;
		}

		/// <summary>
		/// Shows the docking workspace and an expanded ribbon while a project is open. Otherwise it
		/// shows the startup screen with a fresh recent-file list and a minimized ribbon. It runs
		/// on load and at the start of every change broadcast.
		/// </summary>
		private void CheckVis() {
			if (CB.Controller.IsProjectOpen) {
				mDockingSite.Visibility = Visibility.Visible;
				mStartupControl.Visibility = Visibility.Hidden;
				((System.Windows.Controls.Ribbon.Ribbon)mRibbon.Content).IsMinimized = false;
			}
			else {
				mStartupControl.UpdateRecentFileList();
				mStartupControl.Visibility = Visibility.Visible;
				mDockingSite.Visibility = Visibility.Hidden;
				((System.Windows.Controls.Ribbon.Ribbon)mRibbon.Content).IsMinimized = true;
			}
		}

		/// <summary>
		/// WindowInteropHelper only yields a valid handle once the source is initialized, so the
		/// message hook is added here rather than in the constructor; every Win32 message for this
		/// window then also passes through WPFMaximizeWindow.WindowProc.
		/// </summary>
		private void OnSourceInitialized(object sender, EventArgs e) {
			System.Windows.Interop.HwndSource source = System.Windows.Interop.HwndSource.FromHwnd(new System.Windows.Interop.WindowInteropHelper(this).Handle);
			source.AddHook(WPFMaximizeWindow.WindowProc);
		}

		private void MainWindow_Loaded(object sender, RoutedEventArgs e) {

			// The splash fades out over a quarter of a second instead of vanishing at once.
			mSplash.Close(TimeSpan.FromSeconds(.25));

			// Pushes the preview overlay's content down by the height of the system caption bar.
			mPreviewWindow.Padding = new Thickness {
				Top = SystemParameters.WindowCaptionHeight,
			};

			mLoadingButton.Visibility = Visibility.Hidden;

			// Comparing with true also covers a null mWinLocation, which then leaves the window
			// state unchanged.
			if (mWinLocation?.IsMaximized == true) {
				this.WindowState = WindowState.Maximized;
			}
			CheckVis();

			// A project opened at start (from the command line, or a new one when the startup
			// screen is off) was announced before this window existed.
			if (CB.Controller.IsProjectOpen) {
				BroadcastChangeMessage(new Change(ChangeType.Project));
			}
		}

		#endregion

		#region Properties

		//-------------------------------------------------------------
		public ProjectManager ProjectManager {
			// Creates the project manager on the first read while a project is open. Reading
			// TabbedWindowFrame here may create the frame first, and its member graph view goes to
			// the manager. A read while no project is open discards the manager.
			get {
				if(CB.Controller.IsProjectOpen) {
					if(mProjectManager == null) {
						TabbedWindowFrame window = TabbedWindowFrame;
						mProjectManager = new ProjectManager(window.MemberGraphView, BroadcastChangeMessage);
						// The three filter singletons and the ribbon receive their callbacks only
						// when a new manager is built. A manager is rebuilt only after a read with
						// no project open has cleared the field, so the callbacks are set for
						// whatever filter instances are current at that moment.
						ModelFilter.Filter.SetChangeDelegate(BroadcastChangeMessage);
						ResultFilter.Filter.SetChangeDelegate(BroadcastChangeMessage);
						DesignFilter.Filter.SetChangeDelegate(BroadcastChangeMessage);
						mRibbon.SetChangeDelegate(SendUnitsChange);
					}
				}
				else {
					mProjectManager = null;
				}

				return mProjectManager;
			}
		}

		//-------------------------------------------------------------
		public ProjectStatus ProjectStatus {
			// Same create-while-open, clear-while-closed pattern as ProjectManager, with no extra
			// wiring.
			get {
				if(CB.Controller.IsProjectOpen) {
					if(mProjectStatus == null) {
						mProjectStatus = new ProjectStatus();
					}
				}
				else {
					mProjectStatus = null;
				}

				return mProjectStatus;
			}
		}

		//-------------------------------------------------------------
		public TabbedWindowFrame TabbedWindowFrame {
			// Creates the tabbed graphics frame on the first read while a project is open, and
			// gives it BroadcastChangeMessage so it can send changes back through this window.
			get {
				if(CB.Controller.IsProjectOpen) {
					if(mTabbedWindowFrame == null) {
						mTabbedWindowFrame = new TabbedWindowFrame();
						mTabbedWindowFrame.SetChangeDelegate(BroadcastChangeMessage);

						// Forces an immediate layout pass and a redraw of the new frame before it
						// is handed out.
						mTabbedWindowFrame.UpdateLayout();
						mTabbedWindowFrame.InvalidateVisual();
					}
				}
				else {
					if(mTabbedWindowFrame != null) {
						// The old frame's graphic controller is closed before the reference is
						// dropped. Because the field is then null, this happens once per closed
						// project, on the first read after closing.
						mTabbedWindowFrame.GraphicController.Close();
					}
					mTabbedWindowFrame = null;
				}

				return mTabbedWindowFrame;
			}
		}


		//-------------------------------------------------------------
		public StatusBar StatusBar {
			// Same lazy pattern. OnMouseLocationChanged reads the field rather than this getter,
			// so mouse moves never create a status bar.
			get {
				if(CB.Controller.IsProjectOpen) {
					if(mStatusBar == null) {
						mStatusBar = new StatusBar();
					}
				}
				else {
					mStatusBar = null;
				}

				return mStatusBar;
			}
		}

		//-------------------------------------------------------------
		public FindTool FindTool {
			// Same lazy pattern. IsVisibleInFindTool reads the field, so visibility checks never
			// create a find tool.
			get {
				if(CB.Controller.IsProjectOpen) {
					if(mFindTool == null) {
						mFindTool = new FindTool();
					}
				}
				else {
					mFindTool = null;
				}

				return mFindTool;
			}
		}

		//-------------------------------------------------------------
		public ScriptConsole ScriptConsole {
			// The same pattern written as a single expression. With no project open the field
			// becomes null. Otherwise the existing console is kept, or a new one is built around a
			// script host that gets a ScriptUI wrapping this window.
			get { return mScriptConsole = CB.Controller.IsProjectOpen ? mScriptConsole ?? new ScriptConsole(new CBScript(new ScriptUI(this))) : null; }
		}

		#endregion

		#region Change Receive

		//-------------------------------------------------------------
		public void BroadcastChangeMessage(Change change) {
			// Screen visibility is set first, so the panels are updated on the screen that matches
			// the project state.
			CheckVis();
			if(CB.Controller.IsProjectOpen) {
				// The console is reached through its field with ?., so a change never creates a
				// console just to tell it. The getters below do create their panels if needed.
				mScriptConsole?.OnChange(change);
				ProjectManager.OnChange(change);
				ProjectStatus.OnChange(change);
				TabbedWindowFrame.OnChange(change);
				// Must come before FindTool.OnChange, because the find tool is told whether its
				// pane is visible, and this call may just have auto-hidden or re-docked that pane.
				ToggleFindToolState(change);
				FindTool.OnChange(change, mFindToolParent.IsVisible);
				StatusBar.OnChange(change);
				mRibbon.OnChange(change);
				// Runs after all panels have seen the change. It may change the selection through
				// the controller, which can start a further broadcast.
				SelectNew(change);
			}
			else {
				// With no project open no panel is notified. Filters are reset, and the graphics
				// and the console are shut down instead.
				OnCloseProject();
			}

			// These notifications make bindings re-read the lazy getters. That re-read is where
			// panels get built after a project opens and dropped after it closes.
			OnPropertyChanged("ProjectManager");
			OnPropertyChanged("ProjectStatus");
			OnPropertyChanged("TabbedWindowFrame");
			OnPropertyChanged("FindTool");
			OnPropertyChanged("ScriptConsole");
			OnPropertyChanged("WindowTitle");
			OnPropertyChanged("StatusBar");
			OnPropertyChanged("RecentFiles");

			UpdateDebugWindow();

			// Reaches the background progress window only while one is open.
			UpdatePipelineStatus(change);
		}

		/// <summary>
		/// The find pane is sent a Window change with the visible flag set to true; FindTool
		/// returns null with no project open, hence the ?. call.
		/// </summary>
		private void OnOnFindToolMadeVisible(object sender, EventArgs e) {
			FindTool?.OnChange(new Change(ChangeType.Window), true);
		}

		/// <summary>
		/// Runs only for Data changes that ask for it and that added items. It takes the type of
		/// the last added item that is not a Vertex and has a visual, then selects every added item
		/// of exactly that type. Example: Added = [Vertex, Vertex, Area], with the Area having a
		/// visual; the vertices are skipped, lastType is Area, and only the area is selected.
		/// </summary>
		private void SelectNew(Change change) {
			if(change.TrySelectNew && 
				change.Type == ChangeType.Data &&
				change.Added.Any()) {

				Type lastType = change.Added.Where(i => !(i is Vertex)).LastOrDefault(o => o.HasVisual)?.GetType();
				if(lastType != null) {
					// The type is compared exactly, so items of a subclass of lastType are not
					// selected with it.
					List<BaseData> toSelect = change.Added.Where(t => t.GetType() == lastType).ToList();
					CB.Controller.ChangeSelection(toSelect);
				}
			}
		}

		/// <summary>
		/// Reacts only to view-type changes. Entering a report or member-graph view records the
		/// find pane's state. Both panes are auto-hidden, and the flag is set, only when the find
		/// pane was docked. Leaving such a view re-docks both only when the recorded state was
		/// Docked, and clears the flag either way.
		/// </summary>
		private void ToggleFindToolState(Change change) {
			if(change is ViewTypeChange viewChange) {
				if(NoFindToolMode(viewChange.Mode)) {
					if(!mFindToolIsHiddenForReport) {
						// Recorded on each entry while the flag is false, so a pane that was not
						// docked leaves the flag false and has its state read again next time.
						mFindToolLastState = mFindToolParent.State;
						if(mFindToolParent.State == DockingWindowState.Docked) {
							mFindToolParent.AutoHide();
							mScriptParent.AutoHide();
							// Layout is updated at once so the workspace takes up the freed space
							// before the view draws.
							UpdateLayout();
							mFindToolIsHiddenForReport = true;
						}
					}
				}
				else if(mFindToolIsHiddenForReport) {
					if(mFindToolLastState == DockingWindowState.Docked) {
						mFindToolParent.Dock();
						mScriptParent.Dock();
						UpdateLayout();
					}
					mFindToolIsHiddenForReport = false;
				}
			}
		}

		//-------------------------------------------------------------
		private void OnCloseProject() {
			// The filter singletons are reset so the next project starts with fresh instances,
			// which the ProjectManager getter then wires to this window again.
			ModelFilter.ResetInstance();
			ResultFilter.ResetInstance();
			DesignFilter.ResetInstance();

			GraphicsViewport.OnProjectClosed();
			// The console is dropped with the project (also when the window closes, as Exit closes
			// the project first), so the command it runs is quit here.
			mScriptConsole?.Quit();
		}

		#endregion

		#region Busy/Failure

		//-------------------------------------------------------------
		public void BroadcastFailure(string message) {
			// The console is told of the error first. The busy state is then cleared, so the wait
			// cursor and the progress dialog are gone while the message box waits.
			mScriptConsole?.OnError();

			BroadcastReady();
			// Application here is the WinForms alias from the using list, so the title is that
			// ProductName, not the controller's ProductName used by the other message boxes.
			MessageBox.Show(message, Application.ProductName, MessageBoxButton.OK, MessageBoxImage.Exclamation);
		}

		//-------------------------------------------------------------
		public void BroadcastBusy(bool expectLong) {
			// mBusy is set on every call. The wait cursor appears only when a long task is
			// expected, and the progress dialog only when the controller's progress can be
			// cancelled.
			mBusy = true;

			if(expectLong) {
				Mouse.OverrideCursor = Cursors.Wait;
			}

			if(CB.Controller.CurrentProgress is CancelTaskProgress progress) {
				mControllerProgress.Start(progress);
			}
		}

		//-------------------------------------------------------------
		public void BroadcastReady() {
			// Clears any override cursor, including one set by TurnOnLoadingButton, and stops the
			// progress dialog even if it was never started.
			mBusy = false;

			Mouse.OverrideCursor = null;

			mControllerProgress.Stop();
		}

		//-------------------------------------------------------------
		private void ReadyOrBusy(bool isBusy) {
			if(isBusy) {
				BroadcastBusy(true);
			}
			else {
				BroadcastReady();
			}
		}

		#endregion

		#region Messages

		//-------------------------------------------------------------
		public void BroadcastMessage(string format, params object[] args) {
			// The text goes through string.Format, so a literal brace in format must be doubled; a
			// single "{" throws FormatException even when no args are given.
			MessageBox.Show(string.Format(format, args), Controller<Project, Change>.ProductName, MessageBoxButton.OK, MessageBoxImage.Asterisk);
		}

		//-------------------------------------------------------------
		public int? AskMultipleChoice(string question, string[] options) {
			// The busy state is lifted while the dialog is open and put back afterwards. Putting
			// it back always uses expectLong true, so the wait cursor returns even if the first
			// busy call did not set it.
			bool wasBusy = mBusy;

			if(wasBusy) {
				BroadcastReady();
			}

			MultipleChoice multipleChoice = new MultipleChoice(this, 
				Controller<Project, Change>.ProductName,
				question,
				options);
			multipleChoice.ShowDialog();

			int? result = null;
			// A choice is returned only when the dialog closed with DialogResult true; cancelling
			// or closing the dialog yields null.
			if(multipleChoice.DialogResult == true) {
				result = multipleChoice.Choice;
			}

			if(wasBusy) {
				BroadcastBusy(true);
			}

			return result;
		}

		//-------------------------------------------------------------
		public bool AskQuestion(string format, params object[] args) {
			// Works like AskMultipleChoice around an OK/Cancel box. OK gives true. Cancel, or
			// closing the box, gives Cancel and so false.
			bool wasBusy = mBusy;

			if(wasBusy) {
				BroadcastReady();
			}

			MessageBoxResult result = MessageBox.Show(string.Format(format, args),
				Controller<Project, Change>.ProductName,
				MessageBoxButton.OKCancel,
				MessageBoxImage.Asterisk);

			if(wasBusy) {
				BroadcastBusy(true);
			}

			return result == MessageBoxResult.OK;
		}

		//-------------------------------------------------------------
		public bool IsControlKeyDown {
			get {
				// True when either Ctrl key is held at the moment of the call.
				return Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl);
			}
		}

		//-------------------------------------------------------------
		public bool IsShiftKeyDown {
			get {
				return Keyboard.IsKeyDown(Key.LeftShift) || Keyboard.IsKeyDown(Key.RightShift);
			}
		}

		#endregion

		#region UI Read/Write

		//-------------------------------------------------------------
		public void WriteUI(BinaryWriter stream) {
			// Layout of the written block: the version number, the grids, the model, result and
			// design filters, the graphic controller, the same number again as an end marker, then
			// an optional image. ReadUI reads the parts in this same order.
			stream.Write(20170622);
			GridManager.Manager.Write(stream);
			ModelFilter.Filter.Write(stream);
			ResultFilter.Filter.Write(stream);
			DesignFilter.Filter.Write(stream);
			TabbedWindowFrame.GraphicController.Write(stream);

			stream.Write(20170622); // mark end of mainwindow

			try {
				// A 96 dpi image of the full model is written after the marker. Any exception
				// here, including a null mTabbedWindowFrame, is swallowed, and then the stream
				// simply ends after the marker.
				BitmapSource image = mTabbedWindowFrame.GetFullModelImage(96);

				FileImage.WriteImageUI(stream, image);
			}
			catch {
				// ignored
			}
		}

		//-------------------------------------------------------------
		public void ReadUI(BinaryReader stream) {
			try {
				// CheckVersion returns the version stored in the stream. It is used below to skip
				// a block that streams below 20160826 still carry.
				int version = ReadFile.CheckVersion(stream, "MainWindow", 20170622);

				GridManager.Manager.Read(stream);

				// Remove obsolete scenarios previously in project
				if(version < 20160826) {
					int count = stream.ReadInt32();
					ReadFile.EatTheStream(stream, count);
				}

				ModelFilter.Filter.Read(stream);
				ResultFilter.Filter.Read(stream);
				DesignFilter.Filter.Read(stream);

				// TabbedWindowFrame is null when no project is open; the exception that follows
				// ends up in the catch below.
				TabbedWindowFrame.GraphicController.Read(stream);

				// Reads the trailing marker and compares it with the version, so a misaligned read
				// anywhere above shows up here as an exception.
				ReadFile.DoubleCheckVersion(stream, version);
				TabbedWindowFrame.GraphicController.RedrawGrids();
			}
			catch {
				Log.Error("Failed to read window layout from project file. (ignored)");
				GridManager.Manager.Reset();
				var change = new Change(ChangeType.Project);
				ModelFilter.Filter.OnChange(change);
				ResultFilter.Filter.OnChange(change);
				DesignFilter.Filter.OnChange(change);
			}
		}

		//-------------------------------------------------------------
		private BitmapSource GetDesignImage(DesignFilter theFilter) {
			return mTabbedWindowFrame.GetDesignImage(theFilter);
		}

		#endregion

		#region Menu Methods

		/// <summary>
		/// Shows the menu where users can choose which preferences to change for the project
		/// </summary>
		//-------------------------------------------------------------
		public void ShowPreferencesUI(UserPreferences prefs, UserPreferences settings) {
			// The dialog gets ProgramColors.UpdateProgramColors as a callback. When anything
			// changed, stored plot settings files are cleared.
			UserPreferencesDialog dialog = new UserPreferencesDialog(Controller<Project, Change>.ProductName + " Preferences",
				prefs,
				settings,
				ProgramColors.UpdateProgramColors);
			dialog.ShowDialog();

			if(dialog.HasChanged) {
				PlotBase.ClearSettingsFiles();
			}
		}

		//-------------------------------------------------------------
		private void OnPreferences(object sender, ExecutedRoutedEventArgs e) {
			// Goes through the controller instead of opening the dialog here.
			CB.Controller.ModifyUserPreferences();
		}

		//-------------------------------------------------------------
		private void IsProjectOpen(object sender, CanExecuteRoutedEventArgs e) {
			// The CanExecute handlers below all set Handled, so WPF stops routing the query upward
			// once this window has answered.
			e.CanExecute = CB.Controller.IsProjectOpen;
			e.Handled = true;
		}

		//-------------------------------------------------------------
		private void CanPreview(object sender, CanExecuteRoutedEventArgs e) {
			// Preview is turned off in the report view.
			e.CanExecute = CB.Controller.IsProjectOpen &&
				BaseGraphics.ActiveViewType != GraphicMode.ReportView;
			e.Handled = true;
		}


		//-------------------------------------------------------------
		private void CanPrint(object sender, CanExecuteRoutedEventArgs e) {
			// Needs an open project and at least one installed printer.
			e.CanExecute = CB.Controller.IsProjectOpen && Printers.HavePrinters;
			e.Handled = true;
		}

		//-------------------------------------------------------------
		private void CanUndo(object sender, CanExecuteRoutedEventArgs e) {
			// Needs controller undo history and a model, design or report view; CanRedo below
			// applies the same view rule.
			e.CanExecute = CB.Controller.IsProjectOpen && CB.Controller.CanUndo && ViewCanUndoRedo();
			e.Handled = true;
		}

		//-------------------------------------------------------------
		private void CanRedo(object sender, CanExecuteRoutedEventArgs e) {
			e.CanExecute = CB.Controller.IsProjectOpen && CB.Controller.CanRedo && ViewCanUndoRedo();
			e.Handled = true;
		}

		//-------------------------------------------------------------
		private void CanPaste(object sender, CanExecuteRoutedEventArgs e) {
			// Starts as false. In the model view it needs a non-empty selection, and in the report
			// view an image on the clipboard. Every other view stays disabled.
			e.CanExecute = false;
			if(CB.Controller.IsProjectOpen) {
				switch(BaseGraphics.ActiveViewType) {
				case GraphicMode.Model:
					e.CanExecute = CB.Controller.Project.SelectedItems.Any();
					break;
				case GraphicMode.ReportView:
					e.CanExecute = Clipboard.ContainsImage();
					break;
				}
			}
			e.Handled = true;
		}

		//-------------------------------------------------------------
		private bool ViewCanUndoRedo() {
			// The views in which undo and redo are offered.
			return BaseGraphics.ActiveViewType == GraphicMode.Model ||
				BaseGraphics.ActiveViewType == GraphicMode.Design ||
				BaseGraphics.ActiveViewType == GraphicMode.ReportView
				;
		}

		//-------------------------------------------------------------
		private void IsActiveGraphicsView(object sender, CanExecuteRoutedEventArgs e) {
			e.CanExecute = CB.Controller.IsProjectOpen && GraphicsViewport.IsActiveGraphicWindow;
			e.Handled = true;
		}

		//-------------------------------------------------------------
		private void IsActiveModelView(object sender, CanExecuteRoutedEventArgs e) {
			e.CanExecute = CB.Controller.IsProjectOpen && GraphicsViewport.IsActiveModelView;
			e.Handled = true;
		}

		//-------------------------------------------------------------
		private void CanDraw(object sender, CanExecuteRoutedEventArgs e) {
			// Drawing needs the model view and something to snap to: a visible grid, or at least
			// one column grid line.
			e.CanExecute = CB.Controller.IsProjectOpen && GraphicsViewport.IsActiveModelView &&
			    (GridManager.Manager.Grids.Any(g => g.IsVisible) ||
			     CB.Controller.Project.ColumnLines.GridLines.Count > 0);
			e.Handled = true;
		}

		//-------------------------------------------------------------
		private void CanPlace(object sender, CanExecuteRoutedEventArgs e) {
			// Placing needs at least one area in the project.
			e.CanExecute = CB.Controller.IsProjectOpen &&
			    GraphicsViewport.IsActiveModelView &&
			    CB.Controller.Project.Areas.Any();
			e.Handled = true;
		}

		//-------------------------------------------------------------
		private void HaveModel(object sender, CanExecuteRoutedEventArgs e) {
			// HaveModel requires the model view, while HaveGraphicModel below accepts any active
			// graphics window; both need a model that can be analyzed.
			e.CanExecute = CB.Controller.IsProjectOpen && CB.Controller.Project.CanAnalyze
			      && BaseGraphics.ActiveViewType == GraphicMode.Model
			    ;
			e.Handled = true;
		}

		//-------------------------------------------------------------
		private void HaveGraphicModel(object sender, CanExecuteRoutedEventArgs e) {
			e.CanExecute = CB.Controller.IsProjectOpen && CB.Controller.Project.CanAnalyze
			      && GraphicsViewport.IsActiveGraphicWindow
			    ;
			e.Handled = true;
		}

		//-------------------------------------------------------------
		private void HaveFeaModel(object sender, CanExecuteRoutedEventArgs e) {
			// Follows only the project's CanExportToVA flag, with no view condition.
			e.CanExecute = CB.Controller.IsProjectOpen && CB.Controller.Project.CanExportToVA;
			e.Handled = true;
		}

		//-------------------------------------------------------------
		private void CanShowPlateResultDiagrams(object sender, CanExecuteRoutedEventArgs e) {
			// Needs at least one result in the Results view.
			e.CanExecute = CB.Controller.IsProjectOpen &&
			    CB.Controller.Project.Results.Any() &&
			    BaseGraphics.ActiveViewType == GraphicMode.Results;
			e.Handled = true;
		}

		//-------------------------------------------------------------
		private void CanShowPlateDesignDiagram(object sender, CanExecuteRoutedEventArgs e) {
			// Needs finished design with plate checks while the Design view is active.
			e.CanExecute = CB.Controller.IsProjectOpen &&
				CB.Controller.Project.IsDesignDone &&
				CB.Controller.Project.Design.HavePlateChecks &&
				BaseGraphics.ActiveViewType == GraphicMode.Design;
			e.Handled = true;
		}

		//-------------------------------------------------------------
		private void HaveSelection(object sender, CanExecuteRoutedEventArgs e) {
			e.CanExecute = false;
			// With no project open or no graphics window active, the command stays disabled.
			if(CB.Controller.IsProjectOpen && GraphicsViewport.IsActiveGraphicWindow) {
				e.CanExecute = CB.Controller.Project.SelectedItems.Any();
			}
			e.Handled = true;
		}

		//-------------------------------------------------------------
		private void HaveNonLoadSelection(object sender, CanExecuteRoutedEventArgs e) {
			e.CanExecute = false;
			if(CB.Controller.IsProjectOpen && GraphicsViewport.IsActiveGraphicWindow) {
				// Enabled when at least one selected item is not a Load.
				e.CanExecute = CB.Controller.Project.SelectedItems.Any(it => !(it is Load));
			}
			e.Handled = true;
		}

		//-------------------------------------------------------------
		private void CanInsertVertex(object sender, CanExecuteRoutedEventArgs e) {
			// Needs exactly two selected vertices whose midpoint lies on an area's outside
			// boundary. Example: vertices at (0, 0) and (10, 0) give (5, 0), and the command is
			// enabled only if some area's outside boundary passes through (5, 0).
			e.CanExecute = false;
			if(CB.Controller.IsProjectOpen && GraphicsViewport.IsActiveModelView) {
				if(CB.Controller.Project.Vertices.Count(v => v.IsSelected) == 2) {
					IEnumerable<Vertex> selectedVerts = CB.Controller.Project.Vertices.Where(v => v.IsSelected);
					Point3D newVertPt = new Point3D(
						(selectedVerts.ElementAt(0).X + selectedVerts.ElementAt(1).X) / 2.0,
						(selectedVerts.ElementAt(0).Y + selectedVerts.ElementAt(1).Y) / 2.0);
					e.CanExecute = CB.Controller.Project.Areas.Any(a => a.OutsideBoundary.IsPointOnBoundary(newVertPt));
				}
			}
			e.Handled = true;
		}

		//-------------------------------------------------------------
		private void CanMergeSelectedAreas(object sender, CanExecuteRoutedEventArgs e) {
			e.CanExecute = false;
			if(CB.Controller.IsProjectOpen && GraphicsViewport.IsActiveModelView) {
				// Merging needs more than one selected area.
				e.CanExecute = CB.Controller.Project.Areas.Count(a => a.IsSelected) > 1;
			}
			e.Handled = true;
		}

		//-------------------------------------------------------------
		private void OnInsertVertex(object sender, ExecutedRoutedEventArgs e) {
			// The two-vertex check is repeated, and the new vertex goes between the first and
			// second selected vertices in Vertices order. The boundary test was already done by
			// CanInsertVertex.
			if(CB.Controller.IsProjectOpen && BaseGraphics.ActiveViewType == GraphicMode.Model) {
				IEnumerable<Vertex> selectedVertices = CB.Controller.Project.Vertices.Where(v => v.IsSelected);
				if(selectedVertices.Count() == 2) {
					CB.Controller.InsertVertex(selectedVertices.ElementAt(0), selectedVertices.ElementAt(1));
				}
			}
		}

		//-------------------------------------------------------------
		private void OnMergeSelectedAreas(object sender, ExecutedRoutedEventArgs e) {
			CB.Controller.MergeSelectedAreas();
		}

		//-------------------------------------------------------------
		private void IsLoadSelected(object sender, CanExecuteRoutedEventArgs e) {
			e.CanExecute = false;
			if(CB.Controller.IsProjectOpen && GraphicsViewport.IsActiveModelView) {
				// Any selected load enables it. IsNonAreaLoadSelected below needs a selected load
				// that is not an AreaLoad.
				e.CanExecute = CB.Controller.Project.SelectedLoads.Any();
			}
			e.Handled = true;
		}

		//-------------------------------------------------------------
		private void IsNonAreaLoadSelected(object sender, CanExecuteRoutedEventArgs e) {
			e.CanExecute = false;
			if(CB.Controller.IsProjectOpen && GraphicsViewport.IsActiveModelView) {
				e.CanExecute = CB.Controller.Project.SelectedLoads.Any(ld => !(ld is AreaLoad));
			}
			e.Handled = true;
		}

		//-------------------------------------------------------------
		private void CanExportToBasePlate(object sender, CanExecuteRoutedEventArgs e) {
			// Enabled by any selected load point, whatever the active view.
			e.CanExecute = CB.Controller.IsProjectOpen && CB.Controller.Project.LoadPoints.Any(c => c.IsSelected);
			e.Handled = true;
		}

		//-------------------------------------------------------------
		private void CanAddLoad(object sender, CanExecuteRoutedEventArgs e) {
			// Handled is set first, so the early returns below still mark the query as handled.
			e.CanExecute = false;
			e.Handled = true;

			if(CB.Controller.IsProjectOpen && GraphicsViewport.IsActiveModelView) {
				// With no visible case, or one that takes no new loads, it stays disabled.
				e.CanExecute = VisibleCaseAcceptsLoads;
				if(!e.CanExecute) { return; }

				// Enabled as soon as a selected load point, beam or area has no load yet in the
				// visible service case. Example: two selected areas where one is already loaded
				// still enable it, because of the other.
				if(CB.Controller.Project.LoadPoints.Any(a => a.IsSelected && !ModelFilter.Filter.VisibleServiceCase.Loads.Any(l => l.DataElement == a))) {
					e.CanExecute = true;
					return;
				}
				if(CB.Controller.Project.Beams.Any(a => a.IsSelected && !ModelFilter.Filter.VisibleServiceCase.Loads.Any(l => l.DataElement == a))) {
					e.CanExecute = true;
					return;
				}
				if(CB.Controller.Project.Areas.Any(a => a.IsSelected && !ModelFilter.Filter.VisibleServiceCase.Loads.Any(l => l.DataElement == a))) {
					e.CanExecute = true;
					return;
				}
				e.CanExecute = false;
			}
		}

		//-------------------------------------------------------------
		private void CanAddFullBoundaryLoad(object sender, CanExecuteRoutedEventArgs e) {
			e.CanExecute = false;
			if (CB.Controller.IsProjectOpen && GraphicsViewport.IsActiveModelView &&
			    ModelFilter.Filter.VisibleServiceCase != null) {
				// Enabled when the visible service case has no full boundary load yet and the
				// project has more than one area that is not a hole.
				e.CanExecute = !((ServiceCase) ModelFilter.Filter.VisibleServiceCase).HasFullBoundaryLoad &&
				               CB.Controller.Project.Areas.Count(a => !a.IsHole) > 1;
			}

			e.Handled = true;
		}

		//-------------------------------------------------------------
		private bool VisibleCaseAcceptsLoads {
			get {
				LoadCase visible = ModelFilter.Filter.VisibleServiceCase;
				// A missing visible case counts as not accepting loads.
				return visible != null && visible.AcceptsNewLoads;
			}
		}

		//-------------------------------------------------------------
		private void HaveABoundary(object sender, CanExecuteRoutedEventArgs e) {
			e.CanExecute = false;
			if(CB.Controller.IsProjectOpen) {
				// Enabled once the project has at least one area.
				if(CB.Controller.Project.Areas.Count() > 0) {
					e.CanExecute = true;
				}
			}
			e.Handled = true;
		}

		//-------------------------------------------------------------
		public string WindowTitle {
			// Joins the product name and major version with the file name, or with "Unsaved
			// Project" when the file name is null. Example: "Name 5 - C:\jobs\a.cbp". Bindings
			// re-read it after every broadcast.
			get {
				List<string> parts = new List<string> {
					$"{Controller<Project, Change>.ProductName} {Controller<Project, Change>.MajorVersion}"
				};
				if(CB.Controller.CurrentFileName != null) {
					parts.Add(CB.Controller.CurrentFileName);
				}
				else {
					parts.Add("Unsaved Project");
				}

				string result = string.Join(" - ", parts);

				return result;
			}
		}

		//-------------------------------------------------------------
		private void SaveWindowSettings() {
			// Stores the maximized flag together with the position and size held by mWinLocation.
			mWinLocation.SaveLocation(WindowState == WindowState.Maximized);
		}

		//-------------------------------------------------------------
		public double WindowHeight {
			// These four properties read and write mWinLocation's values directly, with no copy
			// kept on the window.
			get { return mWinLocation.Height; }
			set { mWinLocation.Height = value; }
		}
		//-------------------------------------------------------------

		public double WindowWidth {
			get { return mWinLocation.Width; }
			set { mWinLocation.Width = value; }
		}

		//-------------------------------------------------------------
		public double WindowLeft {
			get { return mWinLocation.Left; }
			set { mWinLocation.Left = value; }
		}

		//-------------------------------------------------------------
		public double WindowTop {
			get { return mWinLocation.Top; }
			set { mWinLocation.Top = value; }
		}

		#endregion

		#region Events

		//-------------------------------------------------------------
		public event PropertyChangedEventHandler PropertyChanged;

		//-------------------------------------------------------------
		private void OnPropertyChanged(string propertyName) {
			// Copying the handler first means a subscriber removed between the check and the call
			// cannot turn it null mid-invoke.
			PropertyChangedEventHandler handler = PropertyChanged;
			handler?.Invoke(this, new PropertyChangedEventArgs(propertyName));
		}

		#endregion

		//-------------------------------------------------------------
		private void OnLoadCaseManager(object sender, ExecutedRoutedEventArgs e) {
			Dialogs.LC.LoadCombinationDialog lcDialog = new Dialogs.LC.LoadCombinationDialog();
			lcDialog.ShowDialog();
		}


		//-------------------------------------------------------------
		private void CanEditLoadCase(object sender, CanExecuteRoutedEventArgs e) {
			// Only user-defined service cases can be edited; any other visible case, or none,
			// disables the command.
			ServiceCase sCase = ModelFilter.Filter.VisibleServiceCase as ServiceCase;
			e.CanExecute = CB.Controller.IsProjectOpen && sCase?.IsUserDefined == true;
			e.Handled = true;
		}


		//-------------------------------------------------------------
		private void OnEditLoadCase(object sender, ExecutedRoutedEventArgs e) {
			if(ModelFilter.Filter.VisibleServiceCase is ServiceCase) {
				ServiceCase sCase = (ServiceCase) ModelFilter.Filter.VisibleServiceCase;
				if(sCase != null) {
					// The dialog is owned by the window that contains this one, as found by
					// GetWindow.
					Dialogs.LC.ServiceCaseDialog scDialog = new Dialogs.LC.ServiceCaseDialog(sCase, GetWindow(this));
					scDialog.ShowDialog();
				}
			}
		}


		//-------------------------------------------------------------
		private void OnCreateLoad(object sender, ExecutedRoutedEventArgs e) {
			if(CB.Controller.IsProjectOpen) {
				List<Load> newLoads = new List<Load>();
				// The selection is copied into a list here, so loads added below cannot change
				// which objects get processed.
				List<StructureObject> selectedObjects = new List<StructureObject>(CB.Controller.Project.AllSelectableModelObjects.Where(o => o.IsSelected));
				List<StructureObject> objects = new List<StructureObject>();

				//Loadpoints
				objects.AddRange(selectedObjects.Where(c => c is LoadPoint));
				// Handled in a fixed order: load points, then members that come from beams, then
				// areas. Each group goes through CreateLoads, and all new loads are gathered in
				// newLoads.
				CreateLoads(objects, newLoads);

				//Only create Beam loads (for now)
				objects = new List<StructureObject>();
				objects.AddRange(selectedObjects.Where(c => c is Member member && member.Source == MemberSource.Beam));
				CreateLoads(objects, newLoads);

				//Areas;
				objects = new List<StructureObject>();
				objects.AddRange(selectedObjects.Where(c => c is Area));
				CreateLoads(objects, newLoads);

				// When anything was created, the selection moves to the new loads.
				if(newLoads.Count() > 0) {
					CB.Controller.ChangeSelection(newLoads);
				}
			}
		}

		//-------------------------------------------------------------
		private void CreateLoads(List<StructureObject> objects, List<Load> newLoads) {
			//Empty List Don't create any load objects.
			if(objects.Count() < 1) {
				return;
			}
			//Loadpoints
			if(objects[0].GetType() == typeof(LoadPoint)) {
				foreach(LoadPoint c in objects) {
					// Points that already carry a load in the visible service case are skipped, so
					// repeating the command adds nothing for them.
					if(!ModelFilter.Filter.VisibleServiceCase.Loads.Any(ld => ld.DataElement == c)) {
						PointLoad newLoad = new PointLoad(c);
						// default load to -minor axis bending
						newLoad.Fz = -1;

						CB.Controller.AddLoad(newLoad, ModelFilter.Filter.VisibleServiceCase);
						newLoads.Add(newLoad);
					}
				}
			}
			else if(objects[0].GetType() == typeof(Member)) {
				if(((Member) objects[0]).Source == MemberSource.Beam) {
					foreach(Member member in objects) {
						// Beam members already loaded in the visible case are skipped as well.
						if(!ModelFilter.Filter.VisibleServiceCase.Loads.Any(ld => ld.DataElement == member)) {

							MemberLoad temp = new MemberLoad(member);
							CB.Controller.AddLoad(temp, ModelFilter.Filter.VisibleServiceCase);
							newLoads.Add(temp);
						}
					}
				}
			}
			else if(objects[0].GetType() == typeof(Area)) {
				// Area loads are built for the selected areas in Project.Areas order, each using
				// the model's area-load geometry generator, and added in a single AddLoads call.
				List<AreaLoad> temp = CB.Controller.Project.Areas.Where(a => objects.Contains(a)).Select(a => new AreaLoad(a, IXRARIX.ConcreteBending.Management.CB.Controller.Project.Model.AreaLoadGeometryGenerator)).ToList();
				CB.Controller.AddLoads(temp, ModelFilter.Filter.VisibleServiceCase);
				newLoads.AddRange(temp);
			}
		}


		//-------------------------------------------------------------
		private void OnCreateFullBoundaryLoad(object sender, ExecutedRoutedEventArgs e) {
			if(CB.Controller.IsProjectOpen) {
				// The casts assume the visible case is a ServiceCase. A load is set only when the
				// case has none yet, using the fixed values given here.
				if(((ServiceCase)ModelFilter.Filter.VisibleServiceCase).HasFullBoundaryLoad == false) {
					CB.Controller.SetFullBoundaryLoad((ServiceCase)ModelFilter.Filter.VisibleServiceCase, true, -1.0 / 144.0, 0.0, 0.0);
				}
			}
		}

		//-------------------------------------------------------------
		private void OnFAQ(object sender, ExecutedRoutedEventArgs e) {
			WebUtilities.OnFAQ(sender, e);
		}

		//-------------------------------------------------------------
		private void OnHelp(object sender, ExecutedRoutedEventArgs e) {
			WebUtilities.OnHelp(sender, e, "cb");
		}

		//-------------------------------------------------------------
		private void OnViewTraining(object sender, ExecutedRoutedEventArgs e) {
			WebUtilities.OnViewTraining(sender, e, "cb");
		}

		//-------------------------------------------------------------
		private void OnTechnicalSupport(object sender, ExecutedRoutedEventArgs e) {
			WebUtilities.OnTechnicalSupport(sender, e);
		}

		//-------------------------------------------------------------
		private void OnSoftwareLicense(object sender, ExecutedRoutedEventArgs e) {
			// Licensing details are not shown for a beta-test license.
			if(LicenseType.BetaTest != LicenseeInformation.License) {
				LicensingServices.ShowLicensingInformation();
			}
			e.Handled = true;
		}

		//-------------------------------------------------------------
		private void OnAbout(object sender, ExecutedRoutedEventArgs e) {
			AboutDialog aboutBox = new AboutDialog();
			aboutBox.ShowDialog();
			e.Handled = true;
		}

		/// <summary>
		/// Opens a file explorer at the location of the Custom Data Files
		/// </summary>
		//-------------------------------------------------------------
		private void OnOpenCustomData(object sender, ExecutedRoutedEventArgs e) {
			CB.Controller.OpenCustomDataFolder();
			e.Handled = true;
		}

		//-------------------------------------------------------------
		private void OnOpenCustomColumnLines(object sender, ExecutedRoutedEventArgs e) {
			// Nothing happens when no lines come back. The view zooms to the column lines only
			// when the controller reports that they were added.
			IEnumerable<ColumnLineXY> lines = CustomColumnLines.GetLines(CB.Controller.Project.ColumnLines);
			if(lines.Any()) {
				if(CB.Controller.AddColumnLines(lines)) {
					mTabbedWindowFrame.GraphicController.ZoomToVisual((CBBaseVisual3D)CB.Controller.Project.ColumnLines.Visual);
				}
			}
			e.Handled = true;
		}

		//-------------------------------------------------------------
		private void OnDrawBeams(object sender, ExecutedRoutedEventArgs e) {
			// Each draw and place handler below only switches ModelFilter.Filter.DrawMode;
			// OnDrawNothing also cancels any action in progress in the frame.
			ModelFilter.Filter.DrawMode = DrawMode.DRAW_BEAMS;
			e.Handled = true;
		}

		//-------------------------------------------------------------
		private void OnDrawLineSupports(object sender, ExecutedRoutedEventArgs e) {
			ModelFilter.Filter.DrawMode = DrawMode.DRAW_LINESUPPORTS;
			e.Handled = true;
		}

		//-------------------------------------------------------------
		private void OnPlacePointSupports(object sender, ExecutedRoutedEventArgs e) {
			ModelFilter.Filter.DrawMode = DrawMode.PLACE_POINTSUPPORTS;
			e.Handled = true;
		}

		//-------------------------------------------------------------
		private void OnPlaceLoadPoints(object sender, ExecutedRoutedEventArgs e) {
			ModelFilter.Filter.DrawMode = DrawMode.PLACE_LOADPOINTS;
			e.Handled = true;
		}

		//-------------------------------------------------------------
		private void OnDrawAreas(object sender, ExecutedRoutedEventArgs e) {
			ModelFilter.Filter.DrawMode = DrawMode.DRAW_AREAS;
			e.Handled = true;
		}

		//-------------------------------------------------------------
		private void OnDrawRectangularBoundary(object sender, ExecutedRoutedEventArgs e) {
			ModelFilter.Filter.DrawMode = DrawMode.DRAW_RECTANGLE_BOUNDARY;
			e.Handled = true;
		}

		//-------------------------------------------------------------
		private void OnDrawCircularBoundary(object sender, ExecutedRoutedEventArgs e) {
			ModelFilter.Filter.DrawMode = DrawMode.DRAW_CIRCLE_BOUNDARY;
			e.Handled = true;
		}

		//-------------------------------------------------------------
		private void OnDrawPolygonBoundary(object sender, ExecutedRoutedEventArgs e) {
			ModelFilter.Filter.DrawMode = DrawMode.DRAW_POLYGON_BOUNDARY;
			e.Handled = true;
		}

		//-------------------------------------------------------------
		private void OnDrawRectangularLoad(object sender, ExecutedRoutedEventArgs e) {
			ModelFilter.Filter.DrawMode = DrawMode.DRAW_RECTANGLE_LOAD;
			e.Handled = true;
		}

		//-------------------------------------------------------------
		private void OnDrawCircularLoad(object sender, ExecutedRoutedEventArgs e) {
			ModelFilter.Filter.DrawMode = DrawMode.DRAW_CIRCLE_LOAD;
			e.Handled = true;
		}

		//-------------------------------------------------------------
		private void OnDrawTubuularLoad(object sender, ExecutedRoutedEventArgs e) {
			ModelFilter.Filter.DrawMode = DrawMode.DRAW_TUBE_LOAD;
			e.Handled = true;
		}

		//-------------------------------------------------------------
		private void OnDrawRingLoad(object sender, ExecutedRoutedEventArgs e) {
			ModelFilter.Filter.DrawMode = DrawMode.DRAW_RING_LOAD;
			e.Handled = true;
		}

		//-------------------------------------------------------------
		private void OnDrawNothing(object sender, ExecutedRoutedEventArgs e) {
			ModelFilter.Filter.DrawMode = DrawMode.DRAW_NOTHING;
			// TabbedWindowFrame is null with no project open, hence the ?. call.
			TabbedWindowFrame?.Escape();
			e.Handled = true;
		}

		//-------------------------------------------------------------
		private void OnRename(object sender, ExecutedRoutedEventArgs e) {
			// With no project open the list is empty, so no dialog appears.
			IEnumerable<string> options =
				CB.Controller.IsProjectOpen ?
				CB.Controller.Project.Model.RenameOptions() : Enumerable.Empty<string>();

			if(options.Any()) {
				RenameDialog dialogWin = new RenameDialog(this, options);
				bool? result = dialogWin.ShowDialog();

				// True only when the dialog closed with a true result; false and null both leave
				// the model unchanged.
				if(result.HasValue && result.Value) {
					CB.Controller.RenameModel(dialogWin.Data);
				}
			}
		}

		//-------------------------------------------------------------
		private void OnMove(object sender, ExecutedRoutedEventArgs e) {
			if(CB.Controller.IsProjectOpen) {
				MoveObjectsDialog dialogWin = new MoveObjectsDialog(this);
				bool? result = dialogWin.ShowDialog();

				if(result.HasValue && result.Value) {
					// The two distances and the move type from the dialog go to the controller as
					// one move.
					CB.Controller.MoveModel(dialogWin.Data.DistanceX, dialogWin.Data.DistanceY, dialogWin.Data.MoveType);
				}
			}
		}

		//-------------------------------------------------------------
		private void OnRotate(object sender, ExecutedRoutedEventArgs e) {
			if(CB.Controller.IsProjectOpen) {
				RotateDialog dialogWin = new RotateDialog(this);
				bool? result = dialogWin.ShowDialog();

				if(result.HasValue && result.Value) {
					// Rotates about the chosen point, applied to the selection only when the
					// dialog says so.
					CB.Controller.RotateModel(dialogWin.AboutPoint, dialogWin.Angle, dialogWin.OnlySelected);
				}
			}
		}

		//-------------------------------------------------------------
		private void OnAddVerticalColumnLine(object sender, ExecutedRoutedEventArgs e) {
			if(CB.Controller.IsProjectOpen && BaseGraphics.ActiveViewType == GraphicMode.Model) {
				// Uses the frame field directly; these commands run only in the model view of an
				// open project.
				mTabbedWindowFrame.AddVerticalColumnLine();
			}
		}

		//-------------------------------------------------------------
		private void OnAddHorizontalColumnLine(object sender, ExecutedRoutedEventArgs e) {
			if(CB.Controller.IsProjectOpen && BaseGraphics.ActiveViewType == GraphicMode.Model) {
				mTabbedWindowFrame.AddHorizontalColumnLine();
			}
		}

		//-------------------------------------------------------------
		private void OnGenerateCopies(object sender, ExecutedRoutedEventArgs e) {
			if(CB.Controller.IsProjectOpen) {
				// The copies control gets ReadyOrBusy, so the controller's copy work can switch
				// the busy state, and the current visible service case.
				IGenerateCopiesControl generateControl = new WPFGenerateCopiesControl(this, ReadyOrBusy, 
					ModelFilter.Filter.VisibleServiceCase);
				CB.Controller.GenerateCopiesFromSelected(generateControl);
			}
		}

		//-------------------------------------------------------------
		private void OnCopy(object sender, ExecutedRoutedEventArgs e) {
			if(CB.Controller.IsProjectOpen) {
				// The selection is always copied. Then the report view adds tab-separated text of
				// the view, and every other view adds an image.
				CB.Controller.CopySelectedToClipBoard();
				if(BaseGraphics.ActiveViewType != GraphicMode.ReportView) {
					mTabbedWindowFrame.CopyImageToClipboard();
				}
				else {
					mTabbedWindowFrame.CopyTextToClipboard('\t');
				}
			}
		}

		//-------------------------------------------------------------
		private void OnPaste(object sender, ExecutedRoutedEventArgs e) {
			if(CB.Controller.IsProjectOpen) {
				if(BaseGraphics.ActiveViewType == GraphicMode.Model) {
					// In the model view, pasting makes copies from the clipboard through the same
					// copies control. In the report view, only an image on the clipboard is
					// pasted.
					IGenerateCopiesControl newGenerateCopies = new WPFGenerateCopiesControl(this, ReadyOrBusy, 
						ModelFilter.Filter.VisibleServiceCase);
					CB.Controller.GenerateCopiesFromClipBoard(newGenerateCopies);
				}
				else if(BaseGraphics.ActiveViewType == GraphicMode.ReportView) {
					if(Clipboard.ContainsImage()){
						mTabbedWindowFrame.ReportPasteClipboard();
					}
				}
			}
		}

		//-------------------------------------------------------------
		private void OnCopySelectedLoadsToOtherObjects(object sender, ExecutedRoutedEventArgs e) {
			if(CB.Controller.IsProjectOpen) {
				IGenerateCopiesControl generateControl = new WPFGenerateCopiesControl(this, ReadyOrBusy, 
					ModelFilter.Filter.VisibleServiceCase);
				CB.Controller.CopySelectedLoadsToOtherObjects(generateControl);
			}
		}

		//-------------------------------------------------------------
		private void OnCopySelectedLoadsToOtherCases(object sender, ExecutedRoutedEventArgs e) {
			if(CB.Controller.IsProjectOpen) {
				IGenerateCopiesControl generateControl = new WPFGenerateCopiesControl(this, ReadyOrBusy, 
					ModelFilter.Filter.VisibleServiceCase);
				CB.Controller.CopySelectedLoadsToOtherCases(generateControl);
			}
		}
		//-------------------------------------------------------------
		private void OnChangeUnits(object sender, ExecutedRoutedEventArgs e) {
			UnitsDialog.ShowUnitsDialog();
			e.Handled = true;
			// CB's changes need to react as well
			SendUnitsChange();
		}
		//-------------------------------------------------------------
		private void OnIncreasePrecision(object sender, ExecutedRoutedEventArgs e) {
			UIUtilities.IncrementDecimals();
			e.Handled = true;
			// CB's changes need to react as well
			SendUnitsChange();
		}

		/// <summary>
		/// Also given to the ribbon as its change callback, and called after a page setup.
		/// </summary>
		private void SendUnitsChange() {
			CB.Controller.UnitsChange();
		}

		//-------------------------------------------------------------
		private void OnUndo(object sender, ExecutedRoutedEventArgs e) {
			CB.Controller.Undo();
			e.Handled = true;
		}

		//-------------------------------------------------------------
		private void OnRedo(object sender, ExecutedRoutedEventArgs e) {
			CB.Controller.Redo();
			e.Handled = true;
		}

		//-------------------------------------------------------------
		private void OnDelete(object sender, ExecutedRoutedEventArgs e) {
			CB.Controller.DeleteSelected();
			e.Handled = true;
		}

		//-------------------------------------------------------------
		private void OnZoomToFit(object sender, ExecutedRoutedEventArgs e) {
			TabbedWindowFrame.ZoomWindowToAll();
			e.Handled = true;
		}

		//-------------------------------------------------------------
		private void OnZoomIn(object sender, ExecutedRoutedEventArgs e) {
			// The zoom factor is inverted for zoom in. Example: with a factor of 2, zoom in passes
			// 0.5 and zoom out passes 2.
			TabbedWindowFrame.ZoomWindow(1.0 / Preferences.GraphicZoomFactor.DoubleValue);
			e.Handled = true;
		}

		//-------------------------------------------------------------
		private void OnZoomOut(object sender, ExecutedRoutedEventArgs e) {
			TabbedWindowFrame.ZoomWindow(Preferences.GraphicZoomFactor.DoubleValue);
			e.Handled = true;
		}

		//-------------------------------------------------------------
		public void ZoomToObject(BaseData dataItem) {
			TabbedWindowFrame.ZoomToObject(dataItem);
		}

		//-------------------------------------------------------------
		private bool IsNoteVisible(StickeyNote note) {
			// Notes for all views are always visible, the other kinds only in their own view, and
			// any other note type never.
			switch(note.ViewType) {
			case StickeyNote.NoteView.AllViewsNote:
				return true;
			case StickeyNote.NoteView.ModelViewNote:
				return BaseGraphics.ActiveViewType == GraphicMode.Model;
			case StickeyNote.NoteView.ResultViewNote:
				return BaseGraphics.ActiveViewType == GraphicMode.Results;
			case StickeyNote.NoteView.DesignViewNote:
				return BaseGraphics.ActiveViewType == GraphicMode.Design;
			}
			return false;
		}

		//-------------------------------------------------------------
		public bool IsVisibleForDelete(BaseData dataItem) {
			// Notes follow their own view rule. Any other item counts only in the model or design
			// view, and only when it shows in the graphics or in the find tool. Any exception
			// counts as not visible.
			try {
				if(dataItem is StickeyNote note) {
					return IsNoteVisible(note);
				}
				return (BaseGraphics.ActiveViewType == GraphicMode.Model || BaseGraphics.ActiveViewType == GraphicMode.Design) &&
				       (IsVisibleInGraphics(dataItem) || IsVisibleInFindTool(dataItem));
			}
			catch {
				return false;
			}
		}

		//-------------------------------------------------------------
		public bool IsObjectVisible(BaseData dataItem) {
			// Unlike IsVisibleForDelete, this does not look at the active view.
			return IsVisibleInGraphics(dataItem) || IsVisibleInFindTool(dataItem);
		}

		//-------------------------------------------------------------
		private bool IsVisibleInFindTool(BaseData dataItem) {
			return mFindTool != null && mFindTool.IsObjectVisible(dataItem);
		}

		//-------------------------------------------------------------
		private bool IsVisibleInGraphics(BaseData dataItem) {
			// A null item counts as not visible.
			return dataItem != null && dataItem.IsGraphicsVisible;
		}


		//-------------------------------------------------------------
		private void OnPanLeft(object sender, ExecutedRoutedEventArgs e) {
			// Pans by the preference percentage; the sign of each argument sets the direction on
			// that axis.
			TabbedWindowFrame.Pan(-Preferences.GraphicPanPercentage.DoubleValue, 0);
		}

		//-------------------------------------------------------------
		private void OnPanRight(object sender, ExecutedRoutedEventArgs e) {
			TabbedWindowFrame.Pan(Preferences.GraphicPanPercentage.DoubleValue, 0);
		}

		//-------------------------------------------------------------
		private void OnPanUp(object sender, ExecutedRoutedEventArgs e) {
			TabbedWindowFrame.Pan(0, -Preferences.GraphicPanPercentage.DoubleValue);
		}

		//-------------------------------------------------------------
		private void OnPanDown(object sender, ExecutedRoutedEventArgs e) {
			TabbedWindowFrame.Pan(0, Preferences.GraphicPanPercentage.DoubleValue);
		}

		//-------------------------------------------------------------
		private void OnRotateAboutHoriz(object sender, ExecutedRoutedEventArgs e) {
			// Comes down to the preference divided by 2π. Example: 15 gives 57.296 × 15 / 360 ≈
			// 2.387.
			double angle = (360.0 / (2 * Math.PI)) * Preferences.GraphicRotationAngle.DoubleValue / 360.0;
			// Holding Shift or the Down arrow reverses the rotation; OnRotateAboutVert does the
			// same with Shift or the Left arrow.
			if(IsShiftKeyDown || Keyboard.IsKeyDown(Key.Down)) {
				TabbedWindowFrame.Rotate(0, -angle);
			}
			else {
				TabbedWindowFrame.Rotate(0, angle);
			}
		}

		//-------------------------------------------------------------
		private void OnRotateAboutVert(object sender, ExecutedRoutedEventArgs e) {
			double angle = (360.0 / (2 * Math.PI)) * Preferences.GraphicRotationAngle.DoubleValue / 360.0;
			if(IsShiftKeyDown || Keyboard.IsKeyDown(Key.Left)) {
				TabbedWindowFrame.Rotate(-angle, 0);
			}
			else {
				TabbedWindowFrame.Rotate(angle, 0);
			}
		}

		//-------------------------------------------------------------
		private void OnGridManager(object sender, ExecutedRoutedEventArgs e) {
			if(CB.Controller.IsProjectOpen) {
				// Opens the grid inspector with the named add/remove grid button.
				ProjectManager.GridInspector.ShowDialog("AddRemoveGridButton");
			}
		}

		//-------------------------------------------------------------
		private void OnToggleProjectManager(object sender, ExecutedRoutedEventArgs e) {
			Toggle(ProgramManagerTool);
		}

		//-------------------------------------------------------------
		private void OnToggleFindTool(object sender, ExecutedRoutedEventArgs e) {
			// Ignored in the report and member-graph views, where ToggleFindToolState keeps the
			// find pane hidden.
			if(!NoFindToolMode(BaseGraphics.ActiveViewType)) {
				Toggle(mFindToolParent);
			}
		}

		//-------------------------------------------------------------
		private static void Toggle(ToolWindow window) {
			// Floating windows are left alone. A docked window is auto-hidden, and any other state
			// is docked.
			if(CB.Controller.IsProjectOpen && window != null) {
				if(window.DockSite.FloatingDockHosts.Contains(window.DockHost)) {
					return;
				}

				if(window.State == DockingWindowState.Docked) {
					window.AutoHide();
				}
				else {
					window.Dock();
				}
			}
		}

		//-------------------------------------------------------------
		private void OnZoomArea(object sender, ExecutedRoutedEventArgs e) {
			TabbedWindowFrame.StartZoomBox();
		}

		//-------------------------------------------------------------
		private static bool NoFindToolMode(GraphicMode mode) {
			// The views in which the find tool is kept out of the way.
			return mode == GraphicMode.ReportView || mode == GraphicMode.MemberGraph;
		}

		//-------------------------------------------------------------
		private void OnInvertSelection(object sender, ExecutedRoutedEventArgs e) {
			CB.Controller.InvertSelection();
		}

		//-------------------------------------------------------------
		private void OnPictureViewMode(object sender, ExecutedRoutedEventArgs e) {
			// Toggles picture view only on the filter for the active view; other views are not
			// affected.
			if(BaseGraphics.ActiveViewType == GraphicMode.Model) {
				ModelFilter.Filter.PictureView = !ModelFilter.Filter.PictureView;
			}
			else if(BaseGraphics.ActiveViewType == GraphicMode.Results) {
				ResultFilter.Filter.PictureView = !ResultFilter.Filter.PictureView;
			}
			else if(BaseGraphics.ActiveViewType == GraphicMode.Design) {
				DesignFilter.Filter.PictureView = !DesignFilter.Filter.PictureView;
			}
			e.Handled = true;
		}

		//-------------------------------------------------------------
		private void OnMouseLocationChanged(object sender, ExecutedRoutedEventArgs e) {
			// A parameter that is not a string reaches the status bar as null.
			if(mStatusBar != null && e != null) {
				string formattedLocation = e.Parameter as string;
				mStatusBar.SetMouseLocation(formattedLocation);
			}
		}

		//-------------------------------------------------------------
		private void OnShowPlateResultDiagrams(object sender, ExecutedRoutedEventArgs e) {
			// The window gets the file path, a title naming the visible result case, the model's
			// outside boundary, a per-point result lookup, and UnitsChange as a callback.
			PlateResultGraphWindow.Display(CB.Controller.FullFileNameAndPath, 
				"Result Case: " + ResultFilter.Filter.VisibleResultCase.FullName,
				new Polygon3D(CB.Controller.Project.Model.Boundary.OutsideBoundary),
				ResultFilter.Filter.VisiblePlateResultAtPoint,
				CB.Controller.UnitsChange);
		}

		//-------------------------------------------------------------
		private void OnShowPlateDesignDiagram(object sender, ExecutedRoutedEventArgs e) {
			// Counts as multilayer when any design plate's check is not single mat.
			bool isMultilayer = CB.Controller.Project.Design.DesignPlates.Any(p => !p.Check.IsSingleMat);

			ConcretePlateDesignGraphWindow.Display(CB.Controller.FullFileNameAndPath,
				new Polygon3D(CB.Controller.Project.Model.Boundary.OutsideBoundary),
				DesignFilter.Filter.PlateReinforcingDirection == DesignFilter.ETReinforcingDirection.X,
				DesignFilter.Filter.PlateReinforcingLayer == DesignFilter.ETReinforcingLayer.Top,
				isMultilayer,
				CB.Controller.Project.Criteria.ConcreteCriteria.UnitWidth == SlabUnitWidth.PerMeter,
				pt =>
				{
					// For each point the first design plate that contains it is used. The result
					// is the largest required reinforcement for the layer and direction chosen in
					// the graph filter, together with the largest shear factor. When no plate
					// contains the point, or the mapped result is null, it reports (0, 0).
					var designPlate = CB.Controller.Project.Design.DesignPlates.FirstOrDefault(p => p.Plate.IsPointContained(pt));
					return designPlate?.Check.Map(c =>
					{
						double max = c
							.AsRequired(ConcretePlateDesignGraphFilter.Filter.IsTopReinforcement(), ConcretePlateDesignGraphFilter.Filter.XDirectionReinforcement())
							.Select(i => i.Item2).MaxOrZero();
						double ratio = c.ShearFactors.Select(i => i.Item2).MaxOrZero();
						return new ConcretePlateDesignGraphWindow.LocationResult(max, ratio);
					}) ?? new ConcretePlateDesignGraphWindow.LocationResult(0, 0);
				},
				CB.Controller.UnitsChange);
		}

		//-------------------------------------------------------------
		public static Window GetParentWindow(DependencyObject child) {
			// Walks up the visual tree one parent at a time, returning the first Window found, or
			// null when the root is reached without one.
			DependencyObject parentObject = System.Windows.Media.VisualTreeHelper.GetParent(child);

			if(parentObject == null) return null;

			Window parent = parentObject as Window;
			if(parent != null) {
				return parent;
			}

			return GetParentWindow(parentObject);
		}

		//-------------------------------------------------------------
		private void OnEmptyReport(object sender, ExecutedRoutedEventArgs e) {
			CB.Controller.CreateReport(null);
		}

		//-------------------------------------------------------------
		private async void OnReportFullProject(object sender, ExecutedRoutedEventArgs e) {
			// All groups are offered. On the first report every group is preselected, and after
			// that the last choice is. Nothing happens unless the dialog returns true with at
			// least one item chosen.
			List<string> options = tableGroupDictionary.Select(d => d.Key).ToList();

			if(fullReportOptions == null) { fullReportOptions = options; }
			MultipleSelectDialog dialog = new MultipleSelectDialog(this, "Full Report Tables to Include", options, fullReportOptions);
			bool? result = dialog.ShowDialog();

			if(result.HasValue && result.Value) {
				if(dialog.SelectedItems.Count >= 1) {
					fullReportOptions = dialog.SelectedItems.Select(it => it.ToString()).ToList();

					// Waiting lets the loading button draw before the image generation below takes
					// over the UI thread.
					await TurnOnLoadingButton("Generating Full Project Report...");
					// This is a lazy query over the dialog's selection, run again each time it is
					// enumerated.
					IEnumerable<TableGroup> groups = dialog.SelectedItems.Select(s => (TableGroup) tableGroupDictionary[s]);
					var graphicsMap = new Dictionary<Type, IEnumerable<BitmapSource>>();
					// Images are made only when "Graphics" was chosen; otherwise the report gets
					// an empty map.
					if(dialog.SelectedItems.Contains("Graphics")) {
						graphicsMap = mTabbedWindowFrame.GetFullReportImages(groups);
					}
					await TurnOffLoadingButton();
					CB.Controller.CreateFullProjectReport(graphicsMap, groups);
				}
			}
		}

		//-------------------------------------------------------------
		private void OnReportSelectedItems(object sender, ExecutedRoutedEventArgs e) {
			// A false result from the controller, or a view with no selected-items report, makes
			// the frame update its selected index instead.
			bool doneReporting = false;
			switch(BaseGraphics.ActiveViewType) {
			case GraphicMode.Model:
				doneReporting = CB.Controller.CreateSelectedModelReport(ModelFilter.Filter.VisibleServiceCase);
				break;
			case GraphicMode.Results:
				doneReporting = CB.Controller.CreateSelectedResultReport(ResultFilter.Filter.VisibleResultCase);
				break;
			case GraphicMode.Design:
				doneReporting = CB.Controller.CreateSelectedDesignReport(
					DesignFilter.Filter.PlateResultType, 
					DesignFilter.Filter.PlatePatternBoundary);
				break;
			}

			if(!doneReporting) {
				TabbedWindowFrame.UpdateSelectedIndex();
			}
		}

		protected override void OnKeyUp(KeyEventArgs e) {
			// Escape cancels any action in progress in the frame and marks the key handled, but
			// base handling still runs.
			if (e.Key == Key.Escape) {
				TabbedWindowFrame?.Escape();
				e.Handled = true;
			}
			base.OnKeyUp(e);
		}

		//-------------------------------------------------------------
		private void OnNewProject(object sender, ExecutedRoutedEventArgs e) {
			// With the startup screen turned on, closing the project (asking to save first) brings
			// that screen back through CheckVis. Otherwise a new project is started at once.
			if(Preferences.ShowStartupScreen.BoolValue) {
				CB.Controller.CloseProject(IXRARIX.Data.Management.ProjectFile.CloseOption.AskToSave);
			}
			else {
				CB.Controller.NewProject();
			}
		}

		#region Loading Startup Screen

		/// <summary>
		/// Sets the message, shows the button and sets the wait cursor. The 100 ms delay gives the
		/// dispatcher a chance to draw it before work starts.
		/// </summary>
		private async Task TurnOnLoadingButton(string message) {
			mLoadingButton.Content = message;
			mLoadingButton.Visibility = Visibility.Visible;

			Mouse.OverrideCursor = Cursors.Wait;
			await Task.Delay(100); //Let progress button get visible
		}

		/// <summary>
		/// Hides the button and clears the override cursor, then waits 100 ms so the screen can
		/// catch up.
		/// </summary>
		private async Task TurnOffLoadingButton() {
			mLoadingButton.Visibility = Visibility.Hidden;
			Mouse.OverrideCursor = null;
			await Task.Delay(100); //Let startup get responsive
		}
		#endregion

		/// <summary>
		/// Existing visuals are cleared before the open. Afterwards the frame is reset, the first
		/// ribbon tab is selected, drawing is stopped, and the view zooms to fit. The ?. calls
		/// cover an open that leaves no project.
		/// </summary>
		private async Task HandleProjectOpen(string fileName = null, bool isExample = false) {
			await TurnOnLoadingButton("Loading Project...");

			BaseVisual3D.ClearAllVisuals();
			CB.Controller.OpenProject(fileName, isExample, true, true);

			TabbedWindowFrame?.ResetUI();
			mRibbon.RibbonIndex = 0;
			ModelFilter.Filter.DrawMode = DrawMode.DRAW_NOTHING;

			TabbedWindowFrame?.ZoomWindowToAll();

			await TurnOffLoadingButton();
		}

		private async void OnOpenRecent(object sender, ExecutedRoutedEventArgs e) {
			// Only a non-empty string parameter opens a file.
			if(e.Parameter is string path) {
				if(!String.IsNullOrEmpty(path)) {
					await HandleProjectOpen(path);
				}
			}
		}

		private async void OnOpenProject(object sender, ExecutedRoutedEventArgs e) {
			await HandleProjectOpen(null, false);
		}

		private async void OnOpenExample(object sender, ExecutedRoutedEventArgs e) {
			await HandleProjectOpen(null, true);
		}

		private void OnSaveProject(object sender, ExecutedRoutedEventArgs e) {
			CB.Controller.SaveProject();
		}

		private void OnSaveProjectAs(object sender, ExecutedRoutedEventArgs e) {
			CB.Controller.SaveProjectAs(null);
		}

		private void OnSaveProjectAsVA(object sender, ExecutedRoutedEventArgs e) {
			// Exports only when the save dialog returns a path.
			if(FileDialogs.GetFilePathAndName("Visual Analysis", ".vap", out string fileName)) {
				CB.Controller.ExportVAProject(fileName);
			}
		}

		private void OnCloseProject(object sender, ExecutedRoutedEventArgs e) {
			CB.Controller.CloseProject(IXRARIX.Data.Management.ProjectFile.CloseOption.AskToSave);
		}

		private void OnPrintPreview(object sender, ExecutedRoutedEventArgs e) {
			TabbedWindowFrame.PrintPreviewCurrentView();
		}

		private void OnExitApplication(object sender, ExecutedRoutedEventArgs e) {
			// The controller decides whether the program may exit. Only then are the window
			// settings saved and the window closed.
			if(CB.Controller.Exit()) {
				this.SaveWindowSettings();
				this.Close();
			}
		}

		private void OnClosing(object sender, System.ComponentModel.CancelEventArgs e) {
			// A refused exit cancels the close. Otherwise the settings are saved and the
			// application shuts down with code 0. The docking layout is written in both cases.
			if (!CB.Controller.Exit()) {
				e.Cancel = true;
			}
			else {
				this.SaveWindowSettings();
				System.Windows.Application.Current.Shutdown(0);
			}

			WriteDocking();
		}

		//-------------------------------------------------------------
		private void OnImportDXF(object sender, ExecutedRoutedEventArgs e) {
			string fileName = RequestFilePath("CAD Files|*.dxf;*.dwg");
			if(fileName != null) {
				ImportDXF dialog = new ImportDXF(this, ReadyOrBusy);
				if(CB.Controller.ImportDxf(fileName, dialog)) {
					// Zooms to fit only when the controller reports that the import succeeded.
					OnZoomToFit(sender, e);
				}
			}
		}

		//-------------------------------------------------------------
		private string RequestFilePath(string filter) {
			// Returns null on cancel. When the dialog returns a path that does not exist, a
			// failure message is shown and null is returned.
			OpenFileDialog dialog = new OpenFileDialog();
			dialog.Filter = filter;
			string fileName = null;
			if(dialog.ShowDialog() == true) {
				fileName = dialog.FileName;
				if(fileName != null && File.Exists(fileName)) {
					return fileName;
				}
				string message = string.IsNullOrWhiteSpace(fileName) ? "Unable to open the requested file." : "Unable to open the file at: " + fileName;
				BroadcastFailure(message);
			}
			return null;
		}

		private void OnPageSetup(object sender, ExecutedRoutedEventArgs e) {
			// After OK the printer settings are reloaded and a units change is sent, so the ribbon
			// updates.
			if(Printers.ShowPageSetupDialog() == System.Windows.Forms.DialogResult.OK) {
				Printers.UpdatePrinterSettings();
				// notify ribbon
				SendUnitsChange();
			}
		}

		private void OnPrint(object sender, ExecutedRoutedEventArgs e) {
			if(TabbedWindowFrame != null) {
				TabbedWindowFrame.PrintCurrentView();
			}
		}

		private void OnExportDXF(object sender, ExecutedRoutedEventArgs e) {
			if(FileDialogs.GetFilePathAndName("DXF/DWG", new[] { @"DXF File", @"DWG File" }, new[] { ".dxf", ".dwg" }, out string fileName)) {
				ExportDXF dialog = new ExportDXF(this, ReadyOrBusy);
				CB.Controller.ExportDxf(fileName, dialog);
			}
		}

		private void OnExportToBasePlate(object sender, ExecutedRoutedEventArgs e) {
			BasePlateLink.Instance.DesignSelected(CB.Controller.Project);
		}

		private void UpdatePipelineStatus(Change change) {
			if(mPipelineStatus != null) {
				mPipelineStatus.OnChange(change);
			}
		}

		/// <summary>
		/// Set only while the background progress window is open; its Closed handler clears it.
		/// </summary>
		DoublePipelineStatus mPipelineStatus;

		/// <summary>
		/// Allows one status window at a time. It opens only when the project's progress is an
		/// IDoublePipelineProgress, and otherwise gives a beep. A call while a window is open does
		/// nothing.
		/// </summary>
		private void OnShowBackgroundProgress(object sender, ExecutedRoutedEventArgs e) {
			if(mPipelineStatus == null) {
				if(CB.Controller.IsProjectOpen && CB.Controller.Project.Progress is IDoublePipelineProgress) {
					DoublePipelineStatus status = new DoublePipelineStatus(this);
					mPipelineStatus = status;
					status.Closed += PipelineStatus_Closed;
					status.Show();
				}
				else {
					Console.Beep();
				}
			}
			
		}

		private void PipelineStatus_Closed(object sender, EventArgs e) {
			// The handler is removed before the field is cleared, so the next command can open a
			// new window.
			mPipelineStatus.Closed -= PipelineStatus_Closed;
			mPipelineStatus = null;
		}
		
		private void UpdateDebugWindow() {
		}

		/// <summary>
		/// Empty until ReadDocking resolves the layout path. WriteDocking writes only when it is
		/// non-empty, so the layout is saved only after ReadDocking has run.
		/// </summary>
		string mDockManagerLayoutFile = "";
		
		/// <summary>
		/// The file holds the serialized tool-window layout followed by the version number as plain
		/// digits. Holding Shift when a layout file exists deletes it and keeps the default layout.
		/// A missing file makes the reader throw, and the catch then finds nothing to delete.
		/// </summary>
		private void ReadDocking() {
			if(mDockManagerLayoutFile == "") mDockManagerLayoutFile = DataFolders.GetCustomerFilePath("CB.DockingLayout.xml");
			
			if(File.Exists(mDockManagerLayoutFile)) {
				// check if the users is holding down shift, which activates a reset of the floating windows if needed
				if(Keyboard.IsKeyDown(Key.LeftShift) || Keyboard.IsKeyDown(Key.RightShift) ) {
					File.Delete(mDockManagerLayoutFile);
					return;
				}
			}

			try {
				StreamReader sr = new StreamReader(mDockManagerLayoutFile);
				string dockLayout = sr.ReadToEnd();
				sr.Close();
				
				// version control for saving and loading layout
				int sizeDateInt = 20230718.ToString().Length;
				int layoutVersion;
				if (!int.TryParse(dockLayout.Substring(dockLayout.Length - sizeDateInt), out layoutVersion) || layoutVersion != 20230718) {
					// incorrect version, no point of spending time loading it, or have a crash because of faulty settings -> delete and recreate it
					File.Delete(mDockManagerLayoutFile);
					return;
				}
				// remove the version number so we don't mess up the settings
				dockLayout = dockLayout.Substring(0, dockLayout.Length - sizeDateInt);

				// only load new settings, if we can actually read something
				if (dockLayout != null && dockLayout.Length > 0) {
					// Only tool windows are restored. The first document is then activated through
					// a Send-priority dispatcher call queued after the load.
					new DockSiteLayoutSerializer { SerializationBehavior = DockSiteSerializationBehavior.ToolWindowsOnly, }.LoadFromString(dockLayout, this.mDockingSite);

					
					Dispatcher.BeginInvoke(
						System.Windows.Threading.DispatcherPriority.Send,
						new System.Windows.Threading.DispatcherOperationCallback(delegate {
							if(mDockingSite.Documents.Count > 0) {
								mDockingSite.Documents[0].Activate();
							}
							return null;
						}),
						null);
				}
			}
			catch(Exception) {
				// possibly reset the file
				if(File.Exists(mDockManagerLayoutFile)) {
					File.Delete(mDockManagerLayoutFile);
				}
			}
		}

		private void WriteDocking() {
			try {
				// if the find tool / scripting window is still hidden, bring it back before writing settings

				if(mFindToolIsHiddenForReport && mFindToolLastState != DockingWindowState.AutoHide) {
					mFindToolParent.Dock();
					mScriptParent.Dock();
				}

				// save the setting so we can remember
				if(mDockManagerLayoutFile.Length > 0) {

					// The version number is appended straight after the XML, matching the suffix
					// that ReadDocking cuts off and checks.
					string xmlLayout = new DockSiteLayoutSerializer {SerializationBehavior = DockSiteSerializationBehavior.ToolWindowsOnly,}.SaveToString(mDockingSite);

					// version control for saving and loading layout
					xmlLayout = xmlLayout + 20230718;

					StreamWriter sw = new StreamWriter(mDockManagerLayoutFile, false);
					sw.Write(xmlLayout);
					sw.Close();
				}
			}
			catch {

			}
		}
		
		/// <summary>
		/// Restores the saved docking layout once the window has loaded.
		/// </summary>
		private void Window_Loaded(object sender, RoutedEventArgs e) {
			ReadDocking();
		}
		
		// if the find tool/scripting gets opened by the auto hide pop, update it
		private void mDockingSite_WindowAutoHidePopupOpened(object sender, DockingWindowEventArgs e) {
			// Opening the find pane from its auto-hide popup triggers the same refresh as making
			// it visible.
			if(e.Window == mFindToolParent) {
				OnOnFindToolMadeVisible(null, null);
			}
		}

		private void FileDragEnter(object sender, DragEventArgs e) {
			// Drags without files, and drags that come from the sender itself, are refused.
			if(!e.Data.GetDataPresent(DataFormats.FileDrop) || (sender == e.Source)) {
				e.Effects = DragDropEffects.None;
				return;
			}
			Cursor = Cursors.AppStarting;
		}

		private async void FileDrop(object sender, DragEventArgs e) {
			// The cursor set on drag enter is restored first.
			Cursor = Cursors.Arrow;
			if(e.Data.GetDataPresent(DataFormats.FileDrop)) {
				// Note that you can have more than one file.
				string[] files = (string[])e.Data.GetData(DataFormats.FileDrop);

				// Only a drop of exactly one existing file opens it; several files are ignored.
				if(files.Length == 1) {
					if(File.Exists(files[0])) {
						await HandleProjectOpen(files[0]);
					}
				}
			}
		}
		
		public void SwitchToPrintPreview(RenderTargetBitmap bmp, bool justPrint) {
			// A single bitmap is wrapped as a one-page list; null stays null.
			SwitchToPrintPreview(bmp == null ? null : new[] { bmp }, justPrint);
		}

		/// <summary>
		/// The same for pictures that are printed one to a page.
		/// </summary>
		public void SwitchToPrintPreview(IReadOnlyList<RenderTargetBitmap> pages, bool justPrint) {
			// For print-only, the preview overlay stays collapsed and the bitmaps are only handed
			// on.
			if(!justPrint) {
				// For print only, the preview overlay stays as it is and the bitmaps are still
				// passed on.
				mPreviewWindow.Visibility = Visibility.Visible;
			}
			mPreviewWindow.ShowPreview(pages, justPrint);
		}
		#region Cursors

		private void LoadCursors() {
			// Each resource is wrapped in a MemoryStream to build its cursor; the Load resource
			// serves both the load point cursor and the load cursor.
			mSlabCursor = new Cursor(new MemoryStream(Properties.Resources.Slab));
			mRectangleCursor = new Cursor(new MemoryStream(Properties.Resources.Rectangle));
			mLoadPointCursor = new Cursor(new MemoryStream(Properties.Resources.Load));
			mPointSupportCursor = new Cursor(new MemoryStream(Properties.Resources.Column));
			mBeamCursor = new Cursor(new MemoryStream(Properties.Resources.Beam));
			mWallCursor = new Cursor(new MemoryStream(Properties.Resources.Wall));
			mCircleCursor = new Cursor(new MemoryStream(Properties.Resources.Circle));
			mPolygonCursor = new Cursor(new MemoryStream(Properties.Resources.Polygon));
			mStressLineCursor = new Cursor(new MemoryStream(Properties.Resources.StressPlot));
			mLoadCursor = new Cursor(new MemoryStream(Properties.Resources.Load));
			mReportCursor = new Cursor(new MemoryStream(Properties.Resources.ReportCursor));
		}

		//-------------------------------------------------------------
		public static Cursor SlabCursor {
			// Each getter returns the stock Hand cursor until LoadCursors has run; the report
			// cursor falls back to Arrow.
			get { return mSlabCursor ?? Cursors.Hand; }
		}

		//-------------------------------------------------------------
		public static Cursor RectangleCursor {
			get { return mRectangleCursor ?? Cursors.Hand; }
		}

		//-------------------------------------------------------------
		public static Cursor LoadPointCursor {
			get { return mLoadPointCursor ?? Cursors.Hand; }
		}

		//-------------------------------------------------------------
		public static Cursor PointSupportCursor {
			get { return mPointSupportCursor ?? Cursors.Hand; }
		}

		//-------------------------------------------------------------
		public static Cursor BeamCursor {
			get { return mBeamCursor ?? Cursors.Hand; }
		}

		//-------------------------------------------------------------
		public static Cursor WallCursor {
			get { return mWallCursor ?? Cursors.Hand; }
		}

		//-------------------------------------------------------------
		public static Cursor CircleCursor {
			get { return mCircleCursor ?? Cursors.Hand; }
		}

		//-------------------------------------------------------------
		public static Cursor PolygonCursor {
			get { return mPolygonCursor ?? Cursors.Hand; }
		}

		//-------------------------------------------------------------
		public static Cursor StressLineCursor {
			get { return mStressLineCursor ?? Cursors.Hand; }
		}

		//-------------------------------------------------------------
		public static Cursor LoadCursor {
			get { return mLoadCursor ?? Cursors.Hand; }
		}

		//-------------------------------------------------------------
		public static Cursor ReportCursor {
			get { return mReportCursor ?? Cursors.Arrow; }
		}

		#endregion
	}
}
