/*
 * Lets the user edit a start/end pair. The constructor wraps the values in a nested Range object
 * and gives it to a SingleInspector. The Range's units attribute bounds both values to
 * startLimit..endLimit in the given unit. OK closes the dialog with a true result only when start
 * is below end and the inspector reports no error; otherwise a message box shows the problem.
 * Callers read Start and End back from the Range afterwards.
 */
using IXRARIX.Core.Utility.Reflection;
using IXRARIX.Core.Units;
using IXRARIX.UI.Inspector;
using System.Windows;
using IXRARIX.Data;
using System.Linq;

namespace IXRARIX.UI.Controls
{
    public partial class RangeEditDialog
    {
        private readonly Range mRangeData;

        public RangeEditDialog(double start, double end, double startLimit, double endLimit, ETUnit unit)
        {
            InitializeComponent();
            // Start and End share one UnitsAttribute built from startLimit and endLimit, so the
            // inspector applies the same bounds to both.
            mRangeData = new Range(start, end, startLimit, endLimit, unit);
            mInspector.Inspector = new SingleInspector(mRangeData);
        }

        private void OnOK(object sender, RoutedEventArgs e)
        {
            var message = IsValid();
            if (message == null)
                DialogResult = true;
            else
                MessageBox.Show("Please correct the error before proceeding." + System.Environment.NewLine + message, "Data Range", MessageBoxButton.OK, MessageBoxImage.Exclamation);
        }

        private string IsValid()
        {
            // The ordering check runs before the inspector's errors: Start 5 and End 5 fail here.
            // A null result means the input is valid.
            return Start >= End ? "End value must be larger then start value." : mInspector?.Inspector?.ErrorList().FirstOrDefault();
        }

        private void OnCancel(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }

        /// <summary>
        /// Reads the value held by the Range, which the inspector edits in place.
        /// </summary>
        public double Start
        {
            get { return mRangeData.Start; }
        }

        public double End
        {
            get { return mRangeData.End; }
        }

        private class Range : UIObject
        {
            private readonly UnitsAttribute mUnits;

            public Range(double start, double end, double startLimit, double endLimit, ETUnit unit)
            {
                Start = start;
                End = end;
                mUnits = new UnitsAttribute(unit, ETUnitRange.SPECIFIED_RANGE, startLimit, endLimit);
            }

            public double Start { get; set; }

            public double End { get; set; }

            public override UnitsAttribute UnitsAttribute(string propertyName)
            {
                return mUnits;
            }

            public override string Category(string propertyName)
            {
                return "Data Range";
            }

            public override string Description(string propertyName)
            {
                // Lowercases the property name and appends "ing", so "Start" gives "starting" and
                // "End" gives "ending".
                return "The " + propertyName.ToLower() + "ing value of the displayed data range.";
            }
        }
    }
}
