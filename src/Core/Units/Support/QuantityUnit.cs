using System;
using System.Collections.Generic;
using System.Linq;
using IXRARIX.Core.Utility;

namespace IXRARIX.Core.Units.Support {
/// <summary>
/// The QuantityUnit class holds:
/// SpecificUnit such as in, ft, m, MM, etc
/// ConversionValue which converts the specific unit to the default unit of the quantity.  E.g. ConversionValue for mm = 1/25.4
/// Quantity.  E.g. MM is mm unit for Length.
/// ----  For placing into a QuantityUnitSet.
/// </summary>
    class QuantityUnit {
        private string mSpecificUnit;
        private double mConversionValue;
        private ETUnit mQuantity;

		/// <summary>
        /// Constructor
        /// </summary>
        /// <param name="specificUnit">
		/// The specific unit to use in the quantity unit.\
		/// e.g. inch, mile, km.
		/// </param>	
		/// <param name="conversionValue">
		/// The conversion value to use for the specific unit.\
		/// e.g. inch = 1, mile = 5280*12.
		/// </param>	
		/// <param name="physQuantity">
		/// The physical quantity unit
		/// e.g. LENGTH_UNIT, FORCE_UNIT.
		/// </param>		
		/// <exception cref="Utility.IXRARIXException">
		/// Thrown if specificUnit is null.
		/// Thrown if conversionValue is zero or less.
		/// Thrown if physQuantity is not a ETUnit.
		/// </exception>
        /// <remarks>Access: Assembly Access Only.</remarks>
		internal QuantityUnit(string specificUnit, double conversionValue, ETUnit physQuantity) {
			Debugging.AssertObject( specificUnit, "A null specific unit was passed to the QuantityUnit constructor." );
			// Zero is refused as well, because the message's wording aside, the test is
			// conversionValue > 0.
			Debugging.AssertCondition( conversionValue > 0, "conversionValue is negative" );
			Debugging.AssertCondition( Enum.IsDefined( typeof(ETUnit), physQuantity ), "An unknown physical quantity was was passed to the QuantityUnit constructor." );

            this.mSpecificUnit = specificUnit;
            this.mConversionValue = conversionValue;
            this.mQuantity = physQuantity;
        }

		/// <summary>
        /// This constructor builds a quantity unit with the specified string if it appears in the given unit map. 
        /// If it isn't found, it builds a default quantity unit instead.
        /// </summary>
        /// <param name="specificUnit">
		/// The specific unit to use in the quantity unit.\
		/// e.g. move, right, left.
		/// </param>
		/// <param name="physQuantity">
		/// The physical quantity unit
		/// e.g. SCREEN_UNIT
		/// </param>
        /// <param name="um">
		/// The unit map to use, which contains specific physical quanity information.
		/// that may include the specific unit or not.
		/// </param>
		/// <exception cref="Utility.IXRARIXException">
		/// Thrown if specificUnit is null.
		/// Thrown if conversionValue is zero or less.
		/// Thrown if physQuantity is not a ETUnit.
		/// </exception>
        /// <remarks>Access: Assembly Access Only.</remarks>
		internal QuantityUnit(string specificUnit, ETUnit physQuantity, UnitMap um) {
			Debugging.AssertObject( specificUnit, "The specificUnit passed to the QuantityUnit constructor was null." );
			Debugging.AssertObject( um, "The unit map passed to the QuantityUnit constructor was null" );
			Debugging.AssertCondition( Enum.IsDefined( typeof(ETUnit), physQuantity ), "The physical quantity passed to the QuantityUnit constructor was unknown" );

            this.mQuantity = physQuantity;
            IEnumerable<string> unitList = um.UnitOptionNames(this.mQuantity);
            // The match is exact and case-sensitive; a name not in the map silently falls back to
            // the quantity's default unit rather than failing.
            if (unitList.Contains(specificUnit)) {
                this.mSpecificUnit = specificUnit;
            }
			else {
				QuantityUnit dqu = um.DefaultQuantityUnit( this.mQuantity );
				this.mSpecificUnit = dqu.mSpecificUnit;
			}
            // The conversion value is always taken from the map for the name finally chosen, so it
            // stays consistent with the fallback.
            this.mConversionValue = um.ConversionValue(this.mQuantity, this.mSpecificUnit);
        }
		
/// <summary>
/// Returns the stored specific unit name.
/// </summary>
/// <returns>A string representing the unit.</returns>
/// <remarks>Access: Assembly Access Only.</remarks>
        internal string SpecificUnit {
            get {
                return this.mSpecificUnit;
            }
        }

/// <summary>
/// Returns the stored conversion value.
/// </summary>
/// <returns>A double representing the conversion value.</returns>
/// <remarks>Access: Assembly Access Only.</remarks>
        internal double ConversionValue {
            get {
                return this.mConversionValue;
            }
        }
		
/// <summary>
/// Returns the quantity this unit represents.
/// </summary>
/// <returns>The physical quantity of the unit.</returns>
/// <remarks>Access: Assembly Access Only.</remarks>
        internal ETUnit Quantity {
            get {
                return this.mQuantity;
            }
        }

/// <summary>
/// Returns the string name of the quantity this unit represents.
/// </summary>
/// <returns>The string representing the physical quantity of the unit.</returns>
/// <remarks>Access: Assembly Access Only.</remarks>
	    internal string QuantityName {
	        get {
	            return Unit.PhysicalQuantityName(mQuantity);
	        }
	    }
    } // EndClass QuantityUnit.
} // EndNameSpace IXRARIX.Core.Units.Support
