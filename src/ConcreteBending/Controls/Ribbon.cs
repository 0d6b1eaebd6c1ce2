using System;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Controls.Ribbon;
using System.Windows.Input;
using IXRARIX.ConcreteBending.Filters;
using IXRARIX.Core.Units;
using IXRARIX.UI.Utilities;
using Change = IXRARIX.ConcreteBending.Data.Change;

namespace IXRARIX.ConcreteBending.Controls
{
    /// <summary>
    /// The main window's ribbon: a tab per task, a button per command. A button shows the label and
    /// images of its UICommands command and raises the command that MainWindow binds (the
    /// ApplicationCommands and NavigationCommands for new, open, save, print, edit and zoom). The unit
    /// style chooser hands each change to the delegate that MainWindow sets.
    /// </summary>
    public class Ribbon : UserControl
    {
        private readonly System.Windows.Controls.Ribbon.Ribbon mRibbon;
        private readonly RibbonComboBox mUnitStyles;
        private readonly RibbonGallery mUnitStyleGallery;
        private readonly RibbonGalleryCategory mUnitStyleCategory;
        private readonly ComboBox mServiceCases;
        private Action mUnitsChanged;
        private bool mUpdating;

        public Ribbon()
        {
            mRibbon = new System.Windows.Controls.Ribbon.Ribbon();
            mRibbon.ApplicationMenu = new RibbonApplicationMenu { Visibility = System.Windows.Visibility.Collapsed };

            AddTab("Home",
                Group("Project", Button(ApplicationCommands.New, UICommands.NewProject), Button(ApplicationCommands.Open, UICommands.OpenProject),
                    Button(UICommands.OpenExample), Button(ApplicationCommands.Save, UICommands.SaveProject),
                    Button(ApplicationCommands.SaveAs, UICommands.SaveProjectAs), Button(UICommands.SaveProjectAsVA),
                    Button(ApplicationCommands.Close, null, "Close Project"), Button(UICommands.ExitApplication)),
                Group("CAD", Button(UICommands.ImportDXF), Button(UICommands.ExportDXF)),
                Group("Edit", Button(ApplicationCommands.Undo, UICommands.Undo), Button(ApplicationCommands.Redo, UICommands.Redo),
                    Button(ApplicationCommands.Copy, UICommands.Copy), Button(ApplicationCommands.Paste, UICommands.Paste),
                    Button(ApplicationCommands.Delete, UICommands.Delete), Button(UICommands.InvertSelection)),
                Group("Settings", Button(UICommands.Preferences), Button(UICommands.ChangeUnits), Button(UICommands.IncreasePrecision)));

            AddTab("Model",
                Group("Draw", Button(UICommands.DrawNothing), Button(UICommands.DrawAreas), Button(UICommands.DrawRectangularBoundary),
                    Button(UICommands.DrawCircularBoundary), Button(UICommands.DrawPolygonBoundary), Button(UICommands.DrawBeams),
                    Button(UICommands.DrawLineSupports), Button(UICommands.PlacePointSupports), Button(UICommands.PlaceLoadPoints)),
                Group("Modify", Button(UICommands.GenerateCopies), Button(UICommands.Move), Button(UICommands.Rotate),
                    Button(UICommands.Rename), Button(UICommands.MergeSelectedAreas), Button(UICommands.InsertVertex)),
                Group("Column Lines", Button(UICommands.AddVerticalColumnLine), Button(UICommands.AddHorizontalColumnLine),
                    Button(UICommands.CustomColumnLines)));

            AddTab("Loads",
                Group("Load Cases", Button(UICommands.LoadCaseManager), Button(UICommands.EditLoadCase)),
                Group("Loads", Button(UICommands.CreateLoad), Button(UICommands.CreateFullBoundaryLoad),
                    Button(UICommands.DrawRectangularLoad), Button(UICommands.DrawCircularLoad), Button(UICommands.DrawTubularLoad),
                    Button(UICommands.DrawRingLoad)),
                Group("Copy", Button(UICommands.CopySelectedLoadsToOtherObjects), Button(UICommands.CopySelectedLoadsToOtherCases)));

            AddTab("Results",
                Group("Diagrams", Button(UICommands.ShowPlateResultDiagrams), Button(UICommands.ShowPlateDesignDiagram)),
                Group("Progress", Button(UICommands.ShowBackgroundProgress)),
                Group("Export", Button(UICommands.ExportToBasePlate)));

            AddTab("View",
                Group("Zoom", Button(UICommands.ZoomToFit), Button(NavigationCommands.IncreaseZoom, UICommands.ZoomIn),
                    Button(NavigationCommands.DecreaseZoom, UICommands.ZoomOut), Button(UICommands.ZoomArea)),
                Group("Pan", Button(UICommands.PanLeft), Button(UICommands.PanRight), Button(UICommands.PanUp), Button(UICommands.PanDown)),
                Group("Rotate", Button(UICommands.RotateAboutHorizontal), Button(UICommands.RotateAboutVertical)),
                Group("Display", Button(UICommands.GridManager), Button(UICommands.PictureViewMode),
                    Button(UICommands.ToggleProjectManager), Button(UICommands.ToggleFindTool)));

            AddTab("Report",
                Group("Reports", Button(UICommands.ReportSelectedItems), Button(UICommands.EmptyReport), Button(UICommands.ReportFullProject)),
                Group("Print", Button(UICommands.PageSetup), Button(ApplicationCommands.PrintPreview, UICommands.PrintPreview),
                    Button(ApplicationCommands.Print, UICommands.Print)));

            AddTab("Help",
                Group("Help", Button(ApplicationCommands.Help, UICommands.Help), Button(UICommands.ViewTraining), Button(UICommands.FAQ),
                    Button(UICommands.TechnicalSupport), Button(UICommands.SoftwareLicense), Button(UICommands.About),
                    Button(UICommands.OpenCustomData)));

            mUnitStyleCategory = new RibbonGalleryCategory();
            mUnitStyleGallery = new RibbonGallery { MaxColumnCount = 1 };
            mUnitStyleGallery.Items.Add(mUnitStyleCategory);
            mUnitStyleGallery.SelectionChanged += OnUnitStyleSelected;
            mUnitStyles = new RibbonComboBox { Label = "Unit Style", IsEditable = false };
            mUnitStyles.Items.Add(mUnitStyleGallery);
            ((RibbonGroup)((RibbonTab)mRibbon.Items[0]).Items[3]).Items.Add(mUnitStyles);

            // The service case whose loads the model view shows and new loads go to.
            mServiceCases = new ComboBox { DisplayMemberPath = "Name", MinWidth = 120, ToolTip = "Service Case" };
            ((RibbonGroup)((RibbonTab)mRibbon.Items[2]).Items[0]).Items.Add(mServiceCases);

            Content = mRibbon;
        }

        /// <summary>
        /// The index of the selected tab.
        /// </summary>
        public int RibbonIndex
        {
            get => mRibbon.SelectedIndex;
            set => mRibbon.SelectedIndex = value;
        }

        public void SetChangeDelegate(Action unitsChanged)
        {
            mUnitsChanged = unitsChanged;
            // Runs for each new project; closing a project drops its ModelFilter, so the service case
            // chooser binds to the new project's filter here.
            mServiceCases.SetBinding(ItemsControl.ItemsSourceProperty, new Binding(nameof(ModelFilter.VisibleLoadCaseOptions)) { Source = ModelFilter.Filter });
            mServiceCases.SetBinding(Selector.SelectedItemProperty, new Binding(nameof(ModelFilter.VisibleServiceCase)) { Source = ModelFilter.Filter, Mode = BindingMode.TwoWay });
            UpdateUnitStyles();
        }

        /// <summary>
        /// Any change may come from the units dialog, so the chooser shows the current style again.
        /// </summary>
        public void OnChange(Change change)
        {
            UpdateUnitStyles();
        }

        private void UpdateUnitStyles()
        {
            mUpdating = true;
            var names = Unit.UnitStyleNames.ToList();
            if (!names.SequenceEqual(mUnitStyleCategory.Items.Cast<string>()))
            {
                mUnitStyleCategory.Items.Clear();
                names.ForEach(n => mUnitStyleCategory.Items.Add(n));
            }
            mUnitStyleGallery.SelectedItem = Unit.UnitStyle;
            mUpdating = false;
        }

        private void OnUnitStyleSelected(object sender, System.Windows.RoutedPropertyChangedEventArgs<object> e)
        {
            if (mUpdating || !(e.NewValue is string style) || style == Unit.UnitStyle)
                return;
            Unit.UnitStyle = style;
            mUnitsChanged?.Invoke();
        }

        private void AddTab(string header, params RibbonGroup[] groups)
        {
            var tab = new RibbonTab { Header = header };
            foreach (var group in groups)
                tab.Items.Add(group);
            mRibbon.Items.Add(tab);
        }

        private static RibbonGroup Group(string header, params RibbonButton[] buttons)
        {
            var group = new RibbonGroup { Header = header };
            foreach (var button in buttons)
                group.Items.Add(button);
            return group;
        }

        private static RibbonButton Button(FullCommand command)
        {
            return Button(command, command);
        }

        /// <summary>
        /// A button that raises command and shows what look gives for it (label and no images without it); label overrides its text.
        /// </summary>
        private static RibbonButton Button(ICommand command, FullCommand look, string label = null)
        {
            // The shortcut that look shows in its tooltip also raises the command the button raises.
            if (command is RoutedCommand routed && look != null && routed != look)
                foreach (var gesture in look.InputGestures.OfType<KeyGesture>().Where(k => !routed.InputGestures.OfType<KeyGesture>().Any(g => g.Key == k.Key && g.Modifiers == k.Modifiers)).ToList())
                    routed.InputGestures.Add(gesture);
            return new RibbonButton
            {
                Command = command,
                Label = label ?? look.Text,
                LargeImageSource = look?.LargeImageSource,
                SmallImageSource = look?.SmallImageSource,
                ToolTipTitle = look?.Label ?? label,
                ToolTipDescription = look?.ToolTipDescription,
            };
        }
    }
}
