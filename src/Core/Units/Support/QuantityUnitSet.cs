using System;
using System.Collections.Generic;
using System.Linq;
using IXRARIX.Core.Utility;

namespace IXRARIX.Core.Units.Support {
    class SortQuantityUnit : IComparer<QuantityUnit> {
        public int Compare(QuantityUnit x, QuantityUnit y) {
            // Nulls sort before any unit; non-null units compare by quantity name using the
            // current culture.
            if (x == null) {
                if (y == null) {
                    return 0;
                } else {
                    return -1;
                }
            } else {
                if (y == null) {
                    return 1;
                }
            }
            return String.Compare(x.QuantityName, y.QuantityName);
        }
    } // EndClass SortQuantityUnit.

/// <summary>
/// The QuantityUnitSet class holds a single quantity such as INCH_UNIT or FOOT_UNIT,
/// along with a list of quantity units for the given quantity.
/// </summary>
    class QuantityUnitSet {
		List<QuantityUnit> mUnitOptions;
		ETUnit mQuantity;

/// <summary>
/// Constructor
/// </summary>
/// <param name="quantity">
/// The physical quantity.\
/// e.g. LENGTH_UNIT, POWER_UNIT, AMPS_UNIT, etc.
/// </param>
/// <param name="unitOptions">
/// A list of unit options to choose from that
/// match the physical quantity.\
/// e.g. metric and imperial length units for LENGTH_UNIT.
/// </param>
/// <exception cref="IXRARIX.Core.Utility.IXRARIXException">
/// Thrown if the unitOptions are null.
/// Thrown if the unitOption list is empty.
/// </exception>
/// <remarks>Access: Assembly Access Only.</remarks>
        internal QuantityUnitSet(ETUnit quantity, List<QuantityUnit> unitOptions) {
            Debugging.AssertObject(
                unitOptions, "unitOptions in QuantityUnitSet"
            ); // @EXCEPTION@
            Debugging.AssertCondition(
                unitOptions.Count > 0, "Empty unitOptions in QuantityUnitSet"
            ); // @EXCEPTION@
            this.mQuantity = quantity;
            // The list is kept by reference, so later changes made by the caller show through
            // UnitOptions and DefaultQuantityUnit.
            this.mUnitOptions = unitOptions;
        }

/// <summary>
/// Access the stored list of unit options.
/// </summary>
/// <returns>An enumerable collection of the stored unit options.</returns>
/// <remarks>Access: Assembly Access Only.</remarks>
        internal IEnumerable<QuantityUnit> UnitOptions {
            get {
                // Skip(0) wraps the list so callers get an enumerable and cannot cast it back to
                // the List and change it.
                return this.mUnitOptions.Skip(0);
            }
        }
		
/// <summary>
/// Fetches the default quantity unit by non-conditionally
/// selecting the first item in the list of units.
/// </summary>
/// <returns>The default quantity unit.</returns>
/// <remarks>Access: Assembly Access Only.</remarks>
        internal QuantityUnit DefaultQuantityUnit {
            get {
                // Safe to index because the constructor refuses an empty list; the first option is
                // the default by convention of list order.
                return this.mUnitOptions[0];
            }
        }
    
/// <summary>
/// Access the stored quantity.
/// </summary>    
/// <returns> The stored physical quantity stored.</returns>
/// <remarks>Access: Assembly Access Only.</remarks>
        internal ETUnit Quantity {
            get {
                return this.mQuantity;
            }
        }

/// <summary>
/// Fetches the list of string names of the unit options
/// associated with this quantity unit.
/// </summary>
/// <returns>A enumerable list of strings representing the units names.</returns>
/// <remarks>Access: Assembly Access Only.</remarks>
/// <exception cref="IXRARIX.Core.Utility.IXRARIXException">
/// This function will throw an exception if there are
/// no options in the map for the selected unit.
/// </exception>
        internal IEnumerable<string> UnitOptionNames {
            get {
                IEnumerable<string> qultest = this.mUnitOptions.Select(u=>u.SpecificUnit);
                // The select is lazy; Count runs it once here, and callers enumerate it again.
                Debugging.AssertCondition(
                    qultest.Count() > 0,
                    "There were no options in the unit map for the requested quantity."
                ); // @EXCEPTION@
                return qultest;
            }
        }
    } // EndClass QuantityUnitSet.
} // EndNameSpace IXRARIX.Core.Units.Support
