/*
 * Lets the user build the list of live loads held in UserLoadDatabase.DB, either by picking a
 * named occupancy whose pressure comes from a fixed table or by entering a custom name and
 * pressure. Both add buttons go through AddLoadClick, which validates the input, asks the database
 * to add the load and, on success, rebuilds DefinedLoads from the database; deletion of the
 * selected list items follows the same pattern. A failure is shown as a warning and the list is
 * left as it was. Selection and value changes re-raise CanDeleteLoad so bound controls update, and
 * GetReportTable turns the current list into a two-column report table.
 */
using IXRARIX.UI.Controls;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Linq;
using IXRARIX.Data.Load;
using IXRARIX.Data.Load.ASCE7;
using System.Windows;
using System.Windows.Controls;
using System.ComponentModel;
using IXRARIX.Data.Report;
using IXRARIX.Core.Utility;

namespace IXRARIX.UI.Dialogs.LoadHelper {
  /// <summary>
  /// Interaction logic for LiveLoadTab.xaml
  /// </summary>
  public partial class LiveLoadTab : UserControl, INotifyPropertyChanged, ILoadPage {
    /// <summary>
    /// Bound by the XAML, so the same instance is kept for the control's life and only its contents
    /// are replaced.
    /// </summary>
    private readonly ObservableCollection<UserLoad> mDefinedLoads;
    private readonly ObservableCollection<string> mPredefinedLoads;

    public LiveLoadTab() {
      // DataContext and both collections are set before InitializeComponent so the bindings find
      // them when the XAML loads.
      DataContext = this;
      mDefinedLoads = new ObservableCollection<UserLoad>(UserLoadDatabase.DB.LiveLoads);
      mPredefinedLoads = new ObservableCollection<string>(mASCELiveLoads.Keys);
      InitializeComponent();

      mPredefinedLoadValue.SetUnitTypeAndRange(Core.Units.ETUnit.PRESSURE_UNIT, Core.Units.ETUnitRange.POSITIVE_VALUE, double.MinValue, double.MaxValue);
      mPredefinedLoadValue.SetReadOnly(true);
      // Selecting the first table entry runs the selection handler, which fills the read-only
      // value box with that entry's pressure.
      mPredefinedComboBox.SelectedIndex = 0;
      mCustomNameTextBox.LabelWidth = 100;
      mCustomNameTextBox.TextBoxContent = "Custom Live Load";

      mCustomLoadUnitTextBox.SetUnitTypeAndRange(Core.Units.ETUnit.PRESSURE_UNIT, Core.Units.ETUnitRange.POSITIVE_VALUE, double.MinValue, double.MaxValue);
      mCustomLoadUnitTextBox.Value = 100.0/1000.0/144.0; // Initial value of 100 psf (with unit conversions)
    }

    //
    // Cached load values
    //

    private static readonly Dictionary<string, double> mASCELiveLoads = new Dictionary<string, double> {
      { "Access Floor - Office",                                                    50.0  },
      { "Access Floor - Computer",                                                  100.0 },
      { "Armories/Drill Rooms",                                                     150.0 },
      { "Assembly/Theaters - Fixed seats",                                          60.0  },
      { "Assembly/Theaters - Lobbies",                                              100.0 },
      { "Assembly/Theaters - Movable seats",                                        100.0 },
      { "Assembly/Theaters - Platforms",                                            100.0 },
      { "Assembly/Theaters - Stage floors",                                         150.0 },
      { "Assembly/Theaters - Reviewing stands, grandstands, bleachers",             100.0 },
      { "Assembly/Theaters - Stadiums and arenas with fixed seats",                 60.0  },
      { "Assembly/Theaters - Other",                                                100.0 },
      { "Catwalks for maintenance access",                                          40.0  },
      { "Corridors - First floor",                                                  100.0 },
      { "Dining rooms and restaurants",                                             100.0 },
      { "Fire escapes",                                                             100.0 },
      { "Fire escapes - Single family dwellings",                                   40.0  },
      { "Garages - Passenger vehicles",                                             40.0  },
      { "Helipads - Take off weight <= 3000 lbs",                                   40.0  },
      { "Helipads - Take off weight > 3000 lbs",                                    60.0  },
      { "Hospitals - Operating rooms, labs",                                        60.0  },
      { "Hospitals - Patient rooms",                                                40.0  },
      { "Hospitals - Corridors above 1st floor",                                    80.0  },
      { "Libraries - Reading rooms",                                                60.0  },
      { "Libraries - Stack rooms",                                                  150.0 },
      { "Libraries - Corridors above 1st floor",                                    80.0  },
      { "Manufacturing - Light",                                                    125.0 },
      { "Manufacturing - Heavy",                                                    250.0 },
      { "Office Buildings - Lobbies/1st floor corr.",                               100.0 },
      { "Office Buildings - Offices",                                               50.0  },
      { "Office Buildings - Corridors above 1st floor",                             80.0  },
      { "Penal institutions - Cell blocks",                                         40.0  },
      { "Penal institutions - Corridors",                                           100.0 },
      { "Recreational - Bowling alleys, poolrooms",                                 75.0  },
      { "Recreational - Dance halls, ballrooms",                                    100.0 },
      { "Recreational - Gymnasiums",                                                100.0 },
      { "Residential - 1 & 2 family; Uninhabitable attics w/o storage",            10.0  },
      { "Residential - 1 & 2 family; Uninhabitable attics w/ storage",              20.0  },
      { "Residential - 1 & 2 family; Habitable attics and sleeping areas",          30.0  },
      { "Residential - 1 & 2 family; All other areas except stairs",                40.0  },
      { "Residential - Other occupancies; Private rooms and corr.",                 40.0  },
      { "Residential - Other occupancies; Public rooms",                            100.0 },
      { "Residential - Other occupancies; Corridors serving public rooms",          100.0 },
      { "Roofs - Ordinary",                                                         20.0  },
      { "Roofs - Used for assembly",                                                100.0 },
      { "Roofs - Vegetative; Not intended for occupancy",                           20.0  },
      { "Roofs - Vegetative; Used for assembly",                                    100.0 },
      { "Roofs - Awnings; Fabric/screens",                                          5.0   },
      { "Roofs - All other construction",                                           20.0  },
      { "Schools - Classrooms",                                                     40.0  },
      { "Schools - Corridors above 1st floor",                                      80.0  },
      { "Schools - 1st floor corridors",                                            100.0 },
      { "Sidewalks, vehicular driveways, yards subject to trucking",                250.0 },
      { "Stairs and exit ways",                                                     100.0 },
      { "Stairs - 1 & 2 family dwellings",                                          40.0  },
      { "Storage above ceilings",                                                   20.0  },
      { "Storage warehouses - Light",                                               125.0 },
      { "Storage warehouses - Heavy",                                               250.0 },
      { "Stores - Retail; 1st floor",                                               100.0 },
      { "Stores - Retail; Upper floors",                                            75.0  },
      { "Stores - Wholesale",                                                       125.0 },
      { "Walkways and elevated platforms",                                          60.0  },
      { "Yards and terraces, pedestrian",                                           100.0 },
    };

    //
    // Properties and Methods
    //

    public ObservableCollection<UserLoad> DefinedLoads => mDefinedLoads;

    public ObservableCollection<string> PredefinedLoads => mPredefinedLoads;

    public LoadSource LoadSource => LoadSource.Live_Loads;

    /// <summary>
    /// Before the list box exists the null-conditional yields null, and null &gt; 0 is false, so no
    /// deletion is offered.
    /// </summary>
    public bool CanDeleteLoad => mDefinedLoadsListBox?.SelectedItems.Count > 0;

    /// <summary>
    /// Rebuilds the list from the database and re-raises CanDeleteLoad after a unit change.
    /// </summary>
    public void UnitChange() {
      RefreshDefinedLoads();
      UpdateButtons();
    }

    public DataTable GetReportTable() => IXRARIX.Data.Load.ASCE7.Utilities.GetDataTable("Live Loads", Columns, DefinedLoads.Select(SingleRow));

    /// <summary>
    /// Builds a new two-column array on every read; SingleRow indexes it to pair each cell with its
    /// column.
    /// </summary>
    private static IReadOnlyList<ITableColumn> Columns {
      get => new TableColumn[] { 
          new TableColumn("Load Name"), 
          new TableColumn("Total Load", Core.Units.ETUnit.PRESSURE_UNIT),
        };
    }

    /// <summary>
    /// The counter walks the columns in order, so the name goes under "Load Name" and the magnitude
    /// under "Total Load".
    /// </summary>
    private TableCell[] SingleRow(UserLoad l) {
      int c = 0;
      return new TableCell[] { new TableCell(Columns[c++], l.Name, string.Empty),
                               new TableCell(Columns[c++], l.Magnitude, string.Empty),
                             };
    }

    private void AddPredefinedLoadClick(object sender, RoutedEventArgs e) => AddLoadClick(mPredefinedComboBox.Text, mPredefinedLoadValue.Value);

    private void AddCustomLoadClick(object sender, RoutedEventArgs e) => AddLoadClick(mCustomNameTextBox.TextBoxContent, mCustomLoadUnitTextBox.Value);

    /// <summary>
    /// AddLoad returns null on success or an error message; on error nothing is reloaded.
    /// </summary>
    private void AddLoadClick(string loadName, double loadValue) {
      var err = AddLoad(loadName, loadValue);
      if (err != null) {
        ShowWarning(err);
        return;
      }
      ReloadAndRefresh();
      // After the reload the list box scrolls to its last entry.
      mDefinedLoadsListBox.ScrollIntoView(DefinedLoads.Last());
    }

    /// <summary>
    /// Validation runs first, so the database sees only a non-blank name and a positive value; the
    /// database's own result is returned as the error or null.
    /// </summary>
    private static string AddLoad(string loadName, double loadValue) {
      var err = ValidateAddLoad(ref loadName, ref loadValue);
      if (err != null)
        return err;

      var newLoad = new UserLoad(LoadSource.Live_Loads, loadName, loadValue);
      return UserLoadDatabase.DB.AddLoad(newLoad);
    }


    private void DeleteLoadClick(object sender, RoutedEventArgs e) {
      var toDelete = mDefinedLoadsListBox.SelectedItems.OfType<UserLoad>().ToList();
      if (!toDelete.Any()) {
        ShowWarning("Please select one or more loads to remove.");
        return;
      }

      // Each selected load whose deletion reports false produces one message naming it.
      var errors = toDelete.Where(l => !UserLoadDatabase.DB.DeleteLoad(l))
                           .Select(l => $"The load \"{l.Name}\" was not found in the database file.")
                           .Execute();
      // The method returns before ReloadAndRefresh, so the list is rebuilt only when every
      // deletion succeeded.
      if (errors.Any()) {
        ShowWarning(string.Join(Environment.NewLine, errors));
        return;
      }

      ReloadAndRefresh();
    }

    private void mPredefinedComboBox_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e) {
      UpdateButtons();
      // A key missing from the table leaves val at 0, which ValidateAddLoad later rejects as not
      // greater than zero.
      mASCELiveLoads.TryGetValue(mPredefinedComboBox.SelectedItem.ToString(), out var val);
      // Same division the constructor applies to its 100 psf default, so table entries are read as
      // psf; for example 50 becomes 50 / 1000 / 144 ≈ 0.000347.
      mPredefinedLoadValue.Value = val / 1000.0 / 144.0;
    }

    private void mCustomLoadUnitTextBox_PropertyChanged(object sender, PropertyChangedEventArgs e) => UpdateButtons();

    private void mDefinedLoadsListBox_SelectionChanged(object sender, SelectionChangedEventArgs e) => UpdateButtons();

    private void ReloadAndRefresh() {
      RefreshDefinedLoads();
      UpdateButtons();
    }

    /// <summary>
    /// Clears and refills the bound collection instead of replacing it, so the UI keeps its binding
    /// and receives the change notifications.
    /// </summary>
    private void RefreshDefinedLoads() {
      DefinedLoads.Clear();
      foreach (var l in UserLoadDatabase.DB.LiveLoads)
        DefinedLoads.Add(l);
    }

    private void UpdateButtons() {
      // Handlers can call this while the XAML is still loading; until IsInitialized is true no
      // notification is raised.
      if (!IsInitialized)
        return;
      OnPropertyChanged(nameof(CanDeleteLoad));
    }

    /// <summary>
    /// A name that is null, empty or only whitespace is rejected first; then any value of zero or
    /// below, such as 0 or -5, is rejected.
    /// </summary>
    private static string ValidateAddLoad(ref string loadName, ref double loadValue) {
      if (string.IsNullOrWhiteSpace(loadName))
        return "Please enter a name for the load.";

      if (loadValue <= 0.0)
        return "The total load value must be greater than zero.";

      return null;
    }


    //
    // INotifyPropertyChanged implementation
    //

    public event PropertyChangedEventHandler PropertyChanged;
    private static void ShowWarning(string message) => MessageBoxLink.ShowWarning(message, Core.Licensing.Product.Information.Name);

    private void OnPropertyChanged(string propertyName) => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
  }
}
