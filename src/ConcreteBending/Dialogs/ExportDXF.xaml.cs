/*
 * Collects the options for a DXF export in a modal WPF dialog and exposes them through
 * IDXFExportControl. The caller constructs it, calls SetInitialCounts with whole-model and
 * selection counts, then calls CollectInput and reads the properties only if that returned true.
 * The count fields feed UpdateControls, which relabels, enables and defaults the checkbox and
 * layer-name pair for each entity category. mMultiplyBy is set only when OK is pressed and is
 * combined with the chosen unit in UnitFactor.
 */
using IXRARIX.Core.Units;
using IXRARIX.ConcreteBending.Data.Structure;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Shapes;

namespace IXRARIX.ConcreteBending.Dialogs
{
    /// <summary>
    /// Interaction logic for ExportDXF.xaml
    /// </summary>
    public partial class ExportDXF : Window, IDXFExportControl
    {
        /// <summary>
        /// Whole-model counts per category; they drive the checkbox labels and enabling when the
        /// selected-only option is off.
        /// </summary>
        int mLoadPointCount;
        int mPointSupportCount;
        int mVertexCount;
        int mBeamCount;
        int mLineSupportCount;
        int mAreaCount;

        /// <summary>
        /// Counts within the current selection; they are used instead of the whole-model counts
        /// when the selected-only checkbox is checked.
        /// </summary>
        int mSelLoadPointCount;
        int mSelPointSupportCount;
        int mSelVertexCount;
        int mSelBeamCount;
        int mSelLineSupportCount;
        int mSelAreaCount;

        /// <summary>
        /// Coordinate multiplier typed by the user, starting at 1; OKButton_Click overwrites it and
        /// closes the dialog only when the value is positive.
        /// </summary>
        double mMultiplyBy;
        Action<bool> mBroadcastBusy;

        public ExportDXF(Window owner, Action<bool> broadcastBusy)
        {
            mMultiplyBy = 1;
            mLoadPointCount = 0;
            mPointSupportCount = 0;
            mVertexCount = 0;
            mBeamCount = 0;
            mLineSupportCount = 0;
            mAreaCount = 0;
            Owner = owner;
            mBroadcastBusy = broadcastBusy;
            // A null callback is replaced by a no-op lambda, so invoking mBroadcastBusy never
            // needs a null check.
            if (mBroadcastBusy == null)
            {
                mBroadcastBusy = (x) => { };
            }
            // DataContext is set before InitializeComponent, so any bindings in the XAML resolve
            // against this dialog as soon as they are created.
            DataContext = this;
            InitializeComponent();
        }
        public void SetInitialCounts(int loadPoints, int pointsupports, int vertices, int beams,
                                     int linrSupports, int areas,
                                     int selLoadPoints, int selPointSupports, int selVertices,  int selBeams,
                                     int seLineSupports, int selAreas)
        {
            mLoadPointCount = loadPoints;
            mPointSupportCount = pointsupports;
            mVertexCount = vertices;
            mBeamCount = beams;
            mLineSupportCount = linrSupports;
            mAreaCount = areas;
            mSelLoadPointCount = selLoadPoints;
            mSelPointSupportCount = selPointSupports;
            mSelVertexCount = selVertices;
            mSelBeamCount = selBeams;
            mSelLineSupportCount = seLineSupports;
            mSelAreaCount = selAreas;
            // A selection exists if any selected count is positive; for example, selected counts
            // of 0,0,3,0,0,0 give 3 > 0 and so true.
            bool selExists = (mSelLoadPointCount + mSelPointSupportCount + mSelVertexCount + mSelBeamCount + mSelLineSupportCount + mSelAreaCount) > 0;
            // Controls are first built from selected counts when a selection exists, which matches
            // the checkbox state set just below.
            UpdateControls(selExists);
            mSelectedOnlyCheckBox.IsChecked = true;
            // With nothing selected, the selected-only option is unchecked and locked, so the
            // dialog can only export the whole model.
            if (selExists == false)
            {
                mSelectedOnlyCheckBox.IsChecked = false;
                mSelectedOnlyCheckBox.IsEnabled = false;
            }
            mMultiplyTextBox.Text = "1";
            // Construct the combobox values using options for LENGTH_LARGE_UNIT
            foreach (var item in Unit.unitOptionNames(ETUnit.LENGTH_LARGE_UNIT))
            {
                mUnitsCombo.Items.Add(item);
            }
            // Preselects the unit currently shown for LENGTH_LARGE_UNIT; if that label is not
            // among the options, the first entry is chosen instead.
            string label = Unit.showUnit(ETUnit.LENGTH_LARGE_UNIT);
            int item1 = mUnitsCombo.Items.IndexOf(label);
            if (item1 >= 0)
            {
                mUnitsCombo.SelectedIndex = item1;
            }
            else
            {
                mUnitsCombo.SelectedIndex = 0;
            }
        }

        /// <summary>
        /// Applies the same pattern to each of the six categories: the count goes into the label,
        /// the layer name resets to "0", and a count below 1 disables the pair while a positive
        /// count enables and checks it. Because names reset on each call, toggling selected-only
        /// discards any layer names the user has typed.
        /// </summary>
        void UpdateControls(bool useSelected)
        {
            mLoadPointsCheckBox.Content = String.Format("{0} Load points as Points?",(useSelected == true)? mSelLoadPointCount: mLoadPointCount);
            mLoadPointsLayerName.Text = "0";
            // A disabled checkbox is not unchecked here, so its IsChecked value stays as it was
            // before this call.
            if ((((useSelected == true) ? mSelLoadPointCount : mLoadPointCount) < 1))
            {
                mLoadPointsCheckBox.IsEnabled = false;
                mLoadPointsLayerName.IsEnabled = false;
            }
            else
            {
                mLoadPointsCheckBox.IsChecked = true;
                mLoadPointsCheckBox.IsEnabled = true;
                mLoadPointsLayerName.IsEnabled = true;
            }

            mPointSupportsCheckBox.Content = String.Format("{0} Point supports as Points?", (useSelected == true) ? mSelPointSupportCount : mPointSupportCount);
            mPointSupportsLayerName.Text = "0";
            if (((useSelected == true) ? mSelPointSupportCount : mPointSupportCount) < 1)
            {
                mPointSupportsCheckBox.IsEnabled = false;
                mPointSupportsLayerName.IsEnabled = false;
            }
            else
            {
                mPointSupportsCheckBox.IsChecked = true;
                mPointSupportsCheckBox.IsEnabled = true;
                mPointSupportsLayerName.IsEnabled = true;
            }

            mVerticesCheckBox.Content = String.Format("{0} Vertices as Points?", (useSelected == true) ? mSelVertexCount : mVertexCount);
            mVerticesLayerName.Text = "0";
            if (((useSelected == true) ? mSelVertexCount : mVertexCount) < 1)
            {
                mVerticesCheckBox.IsEnabled = false;
                mVerticesLayerName.IsEnabled = false;
            }
            else
            {
                mVerticesCheckBox.IsChecked = true;
                mVerticesCheckBox.IsEnabled = true;
                mVerticesLayerName.IsEnabled = true;
            }

            mBeamsCheckBox.Content = String.Format("{0} Beams as Lines?", (useSelected == true) ? mSelBeamCount : mBeamCount);
            mBeamsLayerName.Text = "0";
            if (((useSelected == true) ? mSelBeamCount : mBeamCount) < 1)
            {
                mBeamsCheckBox.IsEnabled = false;
                mBeamsLayerName.IsEnabled = false;
            }
            else
            {
                mBeamsCheckBox.IsChecked = true;
                mBeamsCheckBox.IsEnabled = true;
                mBeamsLayerName.IsEnabled = true;
            }

            mLineSupportsCheckBox.Content = String.Format("{0} Line supports as Lines?", (useSelected == true) ? mSelLineSupportCount : mLineSupportCount);
            mLineSupportsLayerName.Text = "0";
            if (((useSelected == true) ? mSelLineSupportCount : mLineSupportCount) < 1)
            {
                mLineSupportsCheckBox.IsEnabled = false;
                mLineSupportsLayerName.IsEnabled = false;
            }
            else
            {
                mLineSupportsCheckBox.IsChecked = true;
                mLineSupportsCheckBox.IsEnabled = true;
                mLineSupportsLayerName.IsEnabled = true;

            }

            mAreasCheckBox.Content = String.Format("{0} Boundaries as Polylines?", (useSelected == true) ? mSelAreaCount : mAreaCount);
            mAreasLayerName.Text = "0";
            if (((useSelected == true) ? mSelAreaCount : mAreaCount) < 1)
            {
                mAreasCheckBox.IsEnabled = false;
                mAreasLayerName.IsEnabled = false;
            }
            else
            {
                mAreasCheckBox.IsChecked = true;
                mAreasCheckBox.IsEnabled = true;
                mAreasLayerName.IsEnabled = true;
            }
        }
        /// <summary>
        /// Blocks until the dialog closes; ShowDialog returns a nullable bool, and only an explicit
        /// true from OKButton_Click counts as acceptance.
        /// </summary>
        public bool CollectInput()
        {
            bool? dr = ShowDialog();
            if (dr == true)
            {
                return true;
            }
            return false;
        }
        /// <summary>
        /// These getters cast the nullable IsChecked directly to bool and so assume the checkboxes
        /// hold true or false.
        /// </summary>
        public bool UseSelectedItems
        {
            get { return (bool)mSelectedOnlyCheckBox.IsChecked; }
        }
        public bool ExportLoadPoints
        {
            get { return (bool)mLoadPointsCheckBox.IsChecked; }
        }
        public bool ExportPointSupports
        {
            get { return (bool)mPointSupportsCheckBox.IsChecked; }
        }
        public bool ExportVertices
        {
            get { return (bool)mVerticesCheckBox.IsChecked; }
        }
        public bool ExportBeams
        {
            get { return (bool)mBeamsCheckBox.IsChecked; }
        }
        public bool ExportLineSupports
        {
            get { return (bool)mLineSupportsCheckBox.IsChecked; }
        }
        public bool ExportAreas
        {
            get { return (bool)mAreasCheckBox.IsChecked; }
        }
        /// <summary>
        /// Each layer getter returns the typed name, or "0" when the box is empty, so the exporter
        /// always receives a non-empty layer name.
        /// </summary>
        public string LoadPointLayer
        {
            get
            {
                if (mLoadPointsLayerName.Text.Length > 0)
                {
                    return mLoadPointsLayerName.Text;
                }
                return "0";
            }
        }
        public string PointSupporsLayer
        {
            get
            {
                if (mPointSupportsLayerName.Text.Length > 0)
                {
                    return mPointSupportsLayerName.Text;
                }
                return "0";
            }
        }
        public string VertexLayer
        {
            get
            {
                if (mVerticesLayerName.Text.Length > 0)
                {
                    return mVerticesLayerName.Text;
                }
                return "0";
            }
        }
        public string BeamLayer
        {
            get
            {
                if (mBeamsLayerName.Text.Length > 0)
                {
                    return mBeamsLayerName.Text;
                }
                return "0";
            }
        }
        public string LineSUpportLayer
        {
            get
            {
                if (mLineSupportsLayerName.Text.Length > 0)
                {
                    return mLineSupportsLayerName.Text;
                }
                return "0";
            }
        }
        public string AreaLayer
        {
            get
            {
                if (mAreasLayerName.Text.Length > 0)
                {
                    return mAreasLayerName.Text;
                }
                return "0";
            }
        }
        /// <summary>
        /// Looks up the scale of the selected unit name and returns its reciprocal after
        /// multiplying by the user's value. For example, a multiplier of 2 and a unit scale of 1000
        /// give 1 / 2000 = 0.0005. The result is meaningful only after OK has validated mMultiplyBy
        /// as positive.
        /// </summary>
        public double UnitFactor
        {
            get
            {
                string item = mUnitsCombo.SelectedItem.ToString();
                var UnitScale = Unit.unitFactor(ETUnit.LENGTH_LARGE_UNIT, item);
                return Math.Pow(mMultiplyBy * UnitScale, -1);
            }
        }
        /// <summary>
        /// The value comes from the checkbox named mSwapXandZCheckbox.
        /// </summary>
        public bool SwapYandZ
        {
            get
            {
                return (bool)mSwapXandZCheckbox.IsChecked;
            }
        }
        private void OKButton_Click(object sender, RoutedEventArgs e)
        {
            // TryParse writes its out value into mMultiplyBy even when parsing fails. Returning
            // here leaves the dialog open, so the user can correct the entry before DialogResult
            // is set.
            if (double.TryParse(mMultiplyTextBox.Text, out mMultiplyBy) == false)
            {
                MessageBox.Show("Please enter a valid value in the Multiply DXF File Coordinates By box.");
                return;
            }
            // Zero and negative multipliers are rejected because UnitFactor takes the reciprocal
            // of the product.
            if (mMultiplyBy <= 0)
            {
                MessageBox.Show("Please enter a positive value in the Multiply DXF File Coordinates By box.");
                return;
            }
            // Setting DialogResult to true is what makes CollectInput return true.
            DialogResult = true;
            Close();
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
            Close();
        }

        private void HelpButton_Click(object sender, RoutedEventArgs e)
        {
            MessageBox.Show("Help Button");
        }

        /// <summary>
        /// Rebuilds the category controls from the selected or whole-model counts to match the new
        /// checkbox state.
        /// </summary>
        private void mSelectedOnlyCheckBox_Click(object sender, RoutedEventArgs e)
        {
            UpdateControls((bool)mSelectedOnlyCheckBox.IsChecked);
        }
    }
}
