/*
 * Builds a capacity from value, unit and reference, with null for the rest.
 */
using IXRARIX.Core.Units;

namespace IXRARIX.Design.Results
{
    public partial class SpecCapacity
    {
        public SpecCapacity(double capacity, ETUnit unit, string reference)
            : this(capacity, unit, reference, null)
        {
        }
    }
}
