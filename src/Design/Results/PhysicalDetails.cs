/*
 * Defines two immutable Detail values that pair a name with a number and render as "name =
 * formatted value": one holds an area per unit length, the other a quantity in a given unit. Both
 * compare by value, matching names exactly and comparing numbers through DoubleUtility.Equals.
 * Their == operators settle the reference and null cases first and then defer to that comparison.
 */
using System;
using IXRARIX.Core.Units;
using IXRARIX.Core.Utility;

namespace IXRARIX.Design.Results
{
    public sealed class LinearAreaDetail : Detail
    {
        private readonly string _name;
        private readonly double _value;

        public LinearAreaDetail(string name, double areaPerUnitLength)
        {
            Debugging.AssertString(name, "name sent to LinearAreaDetail");

            _name = name;
            _value = areaPerUnitLength;
        }

        public string Name => _name;
        public double Value => _value;

        public override string Display => Name + " = " + Unit.showLinearArea(Value, true);
        
        public override bool Equals(object obj) => Equals(obj as LinearAreaDetail);

        /// <summary>
        /// Hashing only the name stays consistent with Equals, because equal instances must share a
        /// name.
        /// </summary>
        public override int GetHashCode() => Name.GetHashCode();

        public bool Equals(LinearAreaDetail other) => !ReferenceEquals(other, null) && Name == other.Name && DoubleUtility.Equals(Value, other.Value);

        public static bool operator ==(LinearAreaDetail a, LinearAreaDetail b)
        {
            // ReferenceEquals is used here because == would recurse into this operator.
            if (ReferenceEquals(a, b)) return true;
            if (ReferenceEquals(a, null) || ReferenceEquals(b, null)) return false;

            return a.Equals(b);
        }

        public static bool operator !=(LinearAreaDetail a, LinearAreaDetail b) => !(a == b);
    }

    [System.Diagnostics.DebuggerDisplay("{" + nameof(Display) + "}")]
    public class PhysicalDetail : Detail
    {
        private readonly string _name;
        private readonly ETUnit _unit;
        private readonly double _value;

        public PhysicalDetail(string name, ETUnit unit, double value)
        {
            Debugging.AssertString(name, "name sent to PhysicalDetail");
            
            _name = name;
            _unit = unit;
            _value = value;
        }

        public string Name => _name;
        public ETUnit UnitType => _unit;
        public double Value => _value;

        /// <summary>
        /// Trim strips any padding the formatter leaves around the combined text.
        /// </summary>
        public override string Display =>
            (Name + " = " + Unit.show(UnitType, Value, ETUnitFormat.NICE_UNIT, -1, ETShowUnit.SHOW_UNIT)).Trim();

        public override bool Equals(object obj) => Equals(obj as PhysicalDetail);

        /// <summary>
        /// Hashing only the unit stays consistent with Equals, which requires matching units.
        /// </summary>
        public override int GetHashCode() => UnitType.GetHashCode();

        /// <summary>
        /// The GetType check keeps an instance of a class derived from PhysicalDetail from
        /// equalling a plain PhysicalDetail with the same fields.
        /// </summary>
        public bool Equals(PhysicalDetail other) => !ReferenceEquals(other, null) && GetType() == other.GetType() &&
                                                    Name == other.Name && UnitType == other.UnitType &&
                                                    DoubleUtility.Equals(Value, other.Value);

        public static bool operator ==(PhysicalDetail a, PhysicalDetail b)
        {
            if (ReferenceEquals(a, b)) return true;
            if (ReferenceEquals(a, null) || ReferenceEquals(b, null)) return false;

            return a.Equals(b);
        }

        public static bool operator !=(PhysicalDetail a, PhysicalDetail b) => !(a == b);
    }
}
