/*
 * Records original structure objects alongside their copies in two parallel lists and returns them
 * as typed pairs.
 */
using System.Collections.Generic;
using System.Linq;

namespace IXRARIX.VisualAnalysis.Data.Structure
{
    public class CopyMap
    {
        private List<StructureObject> mOriginals;
        private List<StructureObject> mCopies;

        public IEnumerable<(T, T)> Get<T>()
            where T : StructureObject
        {
            // Filters each list by runtime type and pairs items by position, and Zip stops at the
            // end of the shorter sequence.
            return mOriginals.OfType<T>().Zip(mCopies.OfType<T>(), (o, n) => (o, n));
        }

        public void Add<T>(T original, T copy)
            where T : StructureObject
        {
            mOriginals.Add(original);
            mCopies.Add(copy);
        }

        public CopyMap()
        {
            mOriginals = [];
            mCopies = [];
        }
    }
}
