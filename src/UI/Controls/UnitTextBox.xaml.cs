/*
 * A WPF user control that shows a number as unit-formatted text and parses typed text back into
 * that number, reporting parse failures through IDataErrorInfo. The control sets itself as its
 * DataContext, so bindings that inherit it resolve TextValue, Error and the indexer against the
 * control. Value holds the number, and setting it or calling OnUnitsChanged raises a TextValue
 * change so the text is reformatted. Parsing uses the unit type, range and limits stored by
 * SetUnitTypeAndRange, so that call should come before input is parsed.
 */
using System.Windows;
using System.Windows.Controls;
using System.ComponentModel;
using IXRARIX.Core;
using IXRARIX.Core.Units;
using System.Windows.Data;

namespace IXRARIX.UI.Controls
{
    /// <summary>
    /// Interaction logic for UnitTextBox.xaml
    /// </summary>
    public partial class UnitTextBox : UserControl, INotifyPropertyChanged, IDataErrorInfo
    {
        #region Data

        /// <summary>
        /// Starts as Default, and SetUpdateMode rebinds only on a change, so a first call with
        /// Default leaves the existing binding in place.
        /// </summary>
        private UpdateMode mMode;
        private ETUnit mUnitType;
        private ETUnitRange mUnitRange;
        private double mMin;
        private double mMax;
        private bool mHasError;
        private string mErrorMessage;
        private double mUnitValue;

        #endregion

        #region Init

        public UnitTextBox()
        {
            this.InitializeComponent();
            this.DataContext = this;

            this.mUnitType = ETUnit.UNITLESS_UNIT;
            this.mUnitRange = ETUnitRange.ANY_VALUE;
            // These limits are read only when the range is SPECIFIED_RANGE.
            this.mMin = double.MinValue;
            this.mMax = double.MaxValue;
            this.mUnitValue = 0.0;
            this.mMode = UpdateMode.Default;
        }

        #endregion

        #region Properties

        public bool HasError
        {
            get { return mHasError; }
            private set { mHasError = value; }
        }

        public double Value
        {
            get { return mUnitValue; }
            set
            {
                mUnitValue = value;
                OnPropertyChanged("TextValue");
            }
        }

        public string TextValue
        {
            get
            {
                // The text is built from the current unit type on each read, so it changes only
                // when a TextValue change is raised.
                return Unit.show(mUnitType, mUnitValue, ETUnitFormat.NICE_UNIT, -1, ETShowUnit.SHOW_UNIT);
            }
            set
            {
                string input = value ?? "";
                double result;
                if (mUnitRange == ETUnitRange.SPECIFIED_RANGE)
                {
                    // With other range kinds the limits are ignored and the range kind itself goes
                    // to parse.
                    result = Unit.parseRange(mUnitType, input, mMin, mMax);
                }
                else
                {
                    result = Unit.parse(mUnitType, input, mUnitRange);
                }
                // Only NO_UNIT_ERROR counts as success. Any other code leaves Value unchanged
                // and raises no TextValue change, so the typed text stays in the box.
                HasError = Unit.LastParseError != ETUnitError.NO_UNIT_ERROR;
                // The error code and message are static on Unit, so they are read right after this
                // parse.
                mErrorMessage = HasError ? Unit.LastParseMessage : "";
                if (!HasError)
                {
                    mUnitValue = result;
                    HasError = false;
                    OnPropertyChanged("TextValue");
                }
                // Raised on success as well as failure, so a cleared error is also announced.
                OnPropertyChanged("Error");
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Stores settings only and raises no change, so the shown text stays as it was until Value
        /// is set or OnUnitsChanged is called.
        /// </summary>
        public void SetUnitTypeAndRange(ETUnit type, ETUnitRange range = ETUnitRange.ANY_VALUE, double min = double.MinValue, double max = double.MaxValue)
        {
            // Type, range and limits are stored when any of them changes.
            if (type != mUnitType || range != mUnitRange || min != mMin || max != mMax)
            {
                mUnitType = type;
                mUnitRange = range;
                mMin = min;
                mMax = max;
            }
        }

        public void SetUpdateMode(UpdateMode mode)
        {
            if (mMode != mode)
            {
                mMode = mode;
                Binding binding = new Binding("TextValue");
                // Continuous pushes every keystroke into TextValue, while Default uses the text
                // box's own trigger, which is LostFocus, and ValidatesOnDataErrors makes the
                // binding query the indexer.
                binding.UpdateSourceTrigger = mode == UpdateMode.Continuous ? UpdateSourceTrigger.PropertyChanged : UpdateSourceTrigger.Default;
                binding.ValidatesOnDataErrors = true;
                binding.NotifyOnSourceUpdated = true;
                mTextBox.SetBinding(TextBox.TextProperty, binding);
            }
        }

        public void SetReadOnly(bool status)
        {
            mTextBox.IsReadOnly = status;
        }

        public void OnUnitsChanged()
        {
            OnPropertyChanged("TextValue");
        }

        #endregion

        #region INotifyPropertyChanged Utilities

        public event PropertyChangedEventHandler PropertyChanged;

        private void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
        #endregion // INotifyPropertyChanged Utilities
        #region IDataErrorInfo Utilities
        public string Error
        {
            // The message of this box's own last parse, kept when it was made.
            get { return mErrorMessage ?? ""; }
        }
        /// <summary>
        /// Every property name gets the same message, so one error marks the whole control.
        /// </summary>
        public string this[string columnName]
        {
            get { return Error; }
        }
        #endregion
        /// <summary>
        /// Chooses when typed text is parsed: on each keystroke or on the text box's default
        /// trigger.
        /// </summary>
        public enum UpdateMode
        {
            Default,
            Continuous
        }
    }
}
