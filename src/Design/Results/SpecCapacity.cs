/*
 * Holds a specification capacity: a value with its unit, the reference it comes from, and
 * supporting details, or an error message in place of a value. Instances are not changed after
 * construction. WithReference and the WithDetail methods each build a new instance through the
 * private copy constructors, which copy every field and then replace either the reference or the
 * detail list.
 */
using System.Collections.Generic;
using System.Linq;
using IXRARIX.Core.Units;
using IXRARIX.Core.Utility;

namespace IXRARIX.Design.Results
{
    public partial class SpecCapacity
    {
        private readonly string _error;
        private readonly double _capacity;
        private readonly ETUnit _unit;
        private readonly string _reference;
        private readonly IReadOnlyCollection<Detail> _details;

        public string Error => _error;
        public double Capacity => _capacity;
        public ETUnit Unit => _unit;
        public string Reference => _reference;
        public IReadOnlyCollection<Detail> Details => _details;

        public SpecCapacity(double capacity, ETUnit unit, string reference, IEnumerable<Detail> details)
        {
            Debugging.AssertCondition(!double.IsNaN(capacity), "capacity sent to SpecCapacity must be a number");
            Debugging.AssertString(reference, "reference sent to SpecCapacity");

            _capacity = capacity;
            _unit = unit;
            _reference = reference;
            // A null error marks a valid capacity; SpecCapacityComparer ranks any capacity with a
            // non-null error as controlling.
            _error = null;
            // A null details argument becomes the empty collection, so Details is not null after
            // this constructor. The casts in WithDetail and WithDetails rely on it holding a
            // DetailCollection.
            _details = details?.ToDetailCollection() ?? DetailCollection.Empty;
        }

        public SpecCapacity(string error, ETUnit unit, string reference)
            : this(0, unit, reference)
        {
            Debugging.AssertString(error, "don't use the SpecCapacity error constructor without an error");
            _error = error;
        }
        
        private SpecCapacity(SpecCapacity toCopy)
        {
            Debugging.AssertObject(toCopy, "toCopy sent to SpecCapacity");

            _error = toCopy.Error;
            _capacity = toCopy.Capacity;
            _unit = toCopy.Unit;
            _reference = toCopy.Reference;
            // The copy points at the source's detail collection object rather than building a new
            // one.
            _details = toCopy.Details;
        }

        private SpecCapacity(SpecCapacity toCopy, DetailCollection details)
            : this(toCopy)
        {
            Debugging.AssertObject(details, "details sent to SpecCapacity");
            Debugging.AssertCondition(details.All(d => d != null), "detail sent to SpecCapacity");

            _details = details;
        }

        private SpecCapacity(SpecCapacity toCopy, string reference)
            : this(toCopy)
        {
            Debugging.AssertString(reference, "reference sent to SpecCapacity");
            _reference = reference;
        }
        
        public SpecCapacity WithReference(string reference) => new SpecCapacity(this, reference);

        /// <summary>
        /// Records other's capacity as one detail named name and then appends other's own details.
        /// For example, a capacity of 50 that carries detail "phi" added as "Vn" yields a detail Vn
        /// holding 50 in other's unit, followed by phi.
        /// </summary>
        public SpecCapacity WithDetail(string name, SpecCapacity other) =>
            this.WithDetail(name, other.Unit, other.Capacity).WithDetails(other.Details);

        public SpecCapacity WithDetail(string name, ETUnit unit, double value) =>
            new SpecCapacity(this, ((DetailCollection)Details).Add(new PhysicalDetail(name, unit, value)));

        public SpecCapacity WithDetail(Detail detail) => WithDetails(detail.SequenceOne());

        public SpecCapacity WithDetails(IEnumerable<Detail> details) =>
            new SpecCapacity(this, ((DetailCollection)Details).AddRange(details));

        /// <summary>
        /// Only PhysicalDetail entries are searched, by exact name, so a LinearAreaDetail of the
        /// same name is skipped and a missing name returns null.
        /// </summary>
        public double? TryGetDetailValue(string name) =>
            Details.Select(d => d as PhysicalDetail).FirstOrDefault(d => d != null && d.Name == name)?.Value;
    }
}
