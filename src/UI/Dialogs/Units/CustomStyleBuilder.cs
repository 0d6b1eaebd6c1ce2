/*
 * Holds a unit picker's state for one physical quantity: the allowed unit names and the one
 * currently chosen. ChosenUnit raises PropertyChanged so that a bound view can refresh.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

namespace IXRARIX.UI.Dialogs
{
    class CustomStyleBuilder : INotifyPropertyChanged
    {
        IEnumerable<string> mUnitOptions;
        IXRARIX.Core.Units.ETUnit mPhysicalQuantity;
        string mChosenUnit;

        /// <summary>
        /// The debugging assertions check that the quantity is a defined enum value and that the
        /// options are non-null, non-empty and include chosenUnit. The sequence is stored by
        /// reference, not copied, so later Contains calls and reads of UnitOptions enumerate it
        /// again.
        /// </summary>
        internal CustomStyleBuilder (IXRARIX.Core.Units.ETUnit physicalQuantity, IEnumerable <string> unitOptions, string chosenUnit)
        {
            IXRARIX.Core.Utility.Debugging.AssertCondition (Enum.IsDefined (typeof (IXRARIX.Core.Units.ETUnit), physicalQuantity), "Unknown physical quantity");
            IXRARIX.Core.Utility.Debugging.AssertObject (unitOptions, "The list of unit options was null");
            IXRARIX.Core.Utility.Debugging.AssertCondition (unitOptions.Count () > 0, "The list of unit options was empty.");
            IXRARIX.Core.Utility.Debugging.AssertObject (chosenUnit, "The chosen unit was null");
            IXRARIX.Core.Utility.Debugging.AssertCondition (unitOptions.Contains (chosenUnit), "The chosen unit was not applicable");
            mPhysicalQuantity = physicalQuantity;
            mChosenUnit = chosenUnit;
            mUnitOptions = unitOptions;
        }

        public IEnumerable<string> UnitOptions
        {
            // Skip(0) yields every stored option in order, evaluated only when the caller
            // enumerates the result.
            get { return mUnitOptions.Skip (0); } 
        }

        public string PhysicalQuantityName { get { return IXRARIX.Core.Units.Unit.PhysicalQuantityName (mPhysicalQuantity); } }

        public IXRARIX.Core.Units.ETUnit PhysicalQuantity { get { return mPhysicalQuantity; } }

        public string ChosenUnit
        {
            get { return mChosenUnit; }
            set {
                // The assertion flags values that are not among the options, and the notification
                // is raised on every assignment, even when the value is unchanged.
                IXRARIX.Core.Utility.Debugging.AssertCondition (mUnitOptions.Contains (value), "Not a known unit option.");
                mChosenUnit = value;
                OnPropertyChanged ("ChosenUnit");
            }
        }


        /// <summary>
        /// Raised when Property Changed
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;
        private void OnPropertyChanged (string propertyName)
        {
            if (PropertyChanged != null) {
                PropertyChanged (this, new PropertyChangedEventArgs (propertyName));
            }
        }
    }
}
