using IXRARIX.Core.Units;

namespace IXRARIX.Design.Results
{
    public sealed partial class CheckUnity
    {
        public CheckUnity(double demand, double capacity, ETUnit unit, string reference)
            : this(null, null, demand, capacity, unit, reference, DetailCollection.Empty)
        {
        }

        /// <summary>
        /// A check that could not be made; its capacity is zero.
        /// </summary>
        public CheckUnity(double demand, ETUnit unit, string reference, string error)
            : this(error, null, demand, 0.0, unit, reference, DetailCollection.Empty)
        {
        }

        /// <summary>
        /// A unity ratio that is already known, e.g. from an interaction equation.
        /// </summary>
        public CheckUnity(double unity, string reference)
            : this(null, null, unity, 1.0, ETUnit.UNITLESS_UNIT, reference, DetailCollection.Empty)
        {
        }

        /// <summary>
        /// The capacity is phi times the nominal capacity, which brings its unit, reference, error
        /// and details along.
        /// </summary>
        public CheckUnity(double demand, double phi, SpecCapacity nominal)
            : this(nominal.Error, null, demand, phi*nominal.Capacity, nominal.Unit, nominal.Reference, nominal.Details.ToDetailCollection())
        {
        }
    }
}
