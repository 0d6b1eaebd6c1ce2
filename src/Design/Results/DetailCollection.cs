/*
 * An immutable set of Detail values backed by ImmutableHashSet; Add and AddRange return new
 * collections and never change the receiver. Equality comes from each Detail's Equals and
 * GetHashCode, so equal details are stored once. Enumeration follows hash-set order, not insertion
 * order, and Empty is one shared instance.
 */
using System.Collections;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;

namespace IXRARIX.Design.Results
{
    public class DetailCollection : IReadOnlyCollection<Detail>
    {
        public static DetailCollection Empty
        {
            get { return mEmpty; }
        }

        private DetailCollection()
        {
            mDetails = ImmutableHashSet<Detail>.Empty;
        }

        public DetailCollection(IEnumerable<Detail> details)
        {
            mDetails = details.ToImmutableHashSet();
        }

        public DetailCollection Add(Detail det)
        {
            return new DetailCollection(mDetails.Add(det));
        }

        public DetailCollection AddRange(IEnumerable<Detail> details)
        {
            // Folds each item into the existing set, so duplicates, whether within the input or
            // already present, collapse into one.
            return new DetailCollection(details.Aggregate(mDetails, (seed, value) => seed.Add(value)));
        }

        #region Enumeration

        public IEnumerator<Detail> GetEnumerator()
        {
            return mDetails.GetEnumerator();
        }

        #region Implementation of IReadOnlyCollection<Detail>

        public int Count
        {
            get { return mDetails.Count; }
        }

        #endregion

        #region Implementation of IEnumerable

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        #endregion

        #endregion

        #region Fields

        private static readonly DetailCollection mEmpty = new DetailCollection();
        private readonly ImmutableHashSet<Detail> mDetails;

        #endregion
    }
}
