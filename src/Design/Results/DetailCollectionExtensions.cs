/*
 * Reuses the sequence when it already is a DetailCollection; otherwise it copies the sequence into
 * a new one.
 */
using System.Collections.Generic;

namespace IXRARIX.Design.Results
{
    public static class DetailCollectionExtensions
    {
        public static DetailCollection ToDetailCollection(this IEnumerable<Detail> details)
        {
            return details as DetailCollection ?? new DetailCollection(details);
        }
    }
}
