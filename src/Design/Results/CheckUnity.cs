/*
 * An immutable demand-versus-capacity check result holding the demand, capacity, their absolute
 * ratio, a unit, a code reference, optional error and warning text, and a set of extra details.
 * Each With method copies the current values into a new instance and changes one part, leaving the
 * original untouched. Details are kept as a DetailCollection, which the With methods cast back to
 * before adding. TryGetDetailValue reads numeric details back by name, and an implicit conversion
 * lets a check be used directly as its ratio.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using IXRARIX.Core.Units;
using IXRARIX.Core.Utility;

namespace IXRARIX.Design.Results
{
    /// <summary>
    ///     Allows additional capacity details to be added along with the normal Demand/Capacity.
    /// </summary>
    public sealed partial class CheckUnity
    {
        public string Error
        {
            get { return mError; }
        }

        public string Warning
        {
            get { return mWarning; }
        }

        public double Demand
        {
            get { return mDemand; }
        }

        public double Capacity
        {
            get { return mCapacity; }
        }

        public ETUnit Unit
        {
            get { return mUnit; }
        }

        public double Ratio
        {
            get { return mRatio; }
        }

        public string SpecReference
        {
            get { return mSpecReference; }
        }
        public IReadOnlyCollection<Detail> Details
        {
            get { return mDetails; }
        }

        /// <summary>
        /// Capacity is phi times nominal: nominal 100 with phi 0.9 gives 90, and a demand of 45
        /// then gives a ratio of 0.5. Any non-null error instead takes the constructor that
        /// receives the error text and no capacity.
        /// </summary>
        public static CheckUnity
            Build(double demand, double nominal, double phi, ETUnit unit, string reference, string error)
        {
            if (error != null)
                return new CheckUnity(demand, unit, reference, error);
            return new CheckUnity(demand, phi*nominal, unit, reference);
        }

        private CheckUnity(string error,
                           string warning,
                           double demand,
                           double capacity,
                           ETUnit unit,
                           string reference,
                           DetailCollection details)
        {
            Debugging.AssertObject(details, "details are null in CheckUnity");

            // Blank or whitespace-only text becomes null, so callers can test Error and Warning
            // against null alone.
            mError = string.IsNullOrWhiteSpace(error) ? null : error;
            mWarning = string.IsNullOrWhiteSpace(warning) ? null : warning;
            mDemand = demand;
            mCapacity = capacity;
            // Reads the Demand and Capacity properties, so mDemand and mCapacity must be assigned
            // first. Zero capacity gives a fixed ratio of 10; otherwise the sign is dropped, so a
            // demand of -45 over a capacity of 90 gives 0.5.
            mRatio = DoubleUtility.IsZero(Capacity) ? 10 : Math.Abs(Demand/Capacity);
            mUnit = unit;
            Debugging.AssertString(reference, "all check unity instances need a code reference");
            mSpecReference = reference;
            mDetails = details;
        }

        /// <summary>
        /// Copies everything, then applies the same blank-to-null rule to the new warning.
        /// </summary>
        private CheckUnity(CheckUnity toCopy, string warning) : this(toCopy)
        {
            mWarning = string.IsNullOrWhiteSpace(warning) ? null : warning;
        }

        private CheckUnity(CheckUnity toCopy, DetailCollection details) : this(toCopy)
        {
            Debugging.AssertObject(details, "details sent to CheckUnity");
            Debugging.AssertCondition(details.All(d => d != null), "bad detail sent to CheckUnity");
            mDetails = details;
        }

        /// <summary>
        /// Copies the field values, including the details reference and the stored ratio, without
        /// recomputing anything.
        /// </summary>
        private CheckUnity(CheckUnity toCopy)
        {
            mError = toCopy.Error;
            mWarning = toCopy.Warning;
            mDemand = toCopy.Demand;
            mCapacity = toCopy.Capacity;
            mUnit = toCopy.Unit;
            mRatio = toCopy.Ratio;
            mSpecReference = toCopy.SpecReference;
            mDetails = toCopy.Details;
        }

        public CheckUnity WithReference(string codeRef)
        {
            // Runs the full constructor again, so the ratio and blank-text rules are reapplied
            // with the new reference. The cast requires Details to be a DetailCollection and
            // throws InvalidCastException otherwise.
            return new CheckUnity(Error, Warning, Demand, Capacity, Unit, codeRef, (DetailCollection) Details);
        }

        public CheckUnity WithDetail(string name, double value, ETUnit unit)
        {
            return WithDetail(new PhysicalDetail(name, unit, value));
        }

        public CheckUnity WithDetail(string text)
        {
            return WithDetail(new TextDetail(text));
        }

        public CheckUnity WithDetail(Detail value)
        {
            // The detail goes into a hash set, so a detail equal to an existing one leaves the
            // contents unchanged.
            return new CheckUnity(this, ((DetailCollection) Details).Add(value));
        }

        public CheckUnity WithDetails(IEnumerable<Detail> details)
        {
            return new CheckUnity(this, ((DetailCollection) Details).AddRange(details));
        }

        public CheckUnity WithReplacedDetails(IEnumerable<Detail> details)
        {
            // Discards the existing details and keeps only the supplied ones.
            return new CheckUnity(this, new DetailCollection(details));
        }

        public double? TryGetDetailValue(string name)
        {
            // Looks only at PhysicalDetail entries and returns null when none matches. If several
            // match, the one returned depends on set enumeration order.
            return Details.OfType<PhysicalDetail>().FirstOrDefault(d => NameMatch(d.Name, name))?.Value;
        }

        private static bool NameMatch(string detailName, string name)
        {
            // Matches either the exact name or its mapping from Greek.LazyGreek; when no mapping
            // exists, the second comparison is against null.
            return detailName == name || detailName == MapReversedGreek(name);
        }

        public CheckUnity WithWarning(string warning)
        {
            return new CheckUnity(this, warning);
        }

        public static implicit operator double(CheckUnity unity)
        {
            // A null check converts to 0.
            return unity?.Ratio ?? 0;
        }

        #region COMMON_UTILITIES

        internal static string MapReversedGreek(string _name)
        {
            // Looks up the lower-cased name and returns null when Greek.LazyGreek has no entry for
            // it.
            return !Greek.LazyGreek.ContainsKey(_name.ToLower()) ? null : Greek.LazyGreek[_name.ToLower()];
        }

        #endregion

        #region Fields

        private readonly string mError;
        private readonly string mWarning;
        private readonly double mDemand;
        private readonly double mCapacity;
        private readonly ETUnit mUnit;
        private readonly double mRatio;
        private readonly string mSpecReference;
        private readonly IReadOnlyCollection<Detail> mDetails;

        #endregion
    }
}
