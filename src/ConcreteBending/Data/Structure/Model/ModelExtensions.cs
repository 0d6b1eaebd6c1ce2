using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;

namespace IXRARIX.ConcreteBending.Data.Structure.Model
{
    /// <summary>
    /// Provides methods for querying a <see cref="Model" />
    /// or other struct which implements <see cref="IReadonlyModel" />.
    /// </summary>
    public static class ModelExtensions
    {
        /// <summary>
        /// Returns all the point supports, load points and line supports
        /// that are in the structure.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static IEnumerable<StructureObject> Punchers(this IReadonlyModel model)
        {
            // Yields point supports first, then load points, then line supports; callers relying
            // on position see that order, and the sequence is lazy.
            return model.PointSupports.Concat<StructureObject>(model.LoadPoints).Concat(model.LineSupports);
        }
    }
}
