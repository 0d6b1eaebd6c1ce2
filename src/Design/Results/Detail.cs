using System.Diagnostics.CodeAnalysis;
using IXRARIX.Core.Interfaces;
using IXRARIX.Core.Units;
using IXRARIX.Core.Utility;

namespace IXRARIX.Design.Results
{
    /// <summary>
    ///     Additional information as part of a unity calculation.
    /// </summary>
    public abstract class Detail
    {
        public abstract string Display { get; }

        /// <summary>
        /// Subclasses must define value equality, because DetailCollection uses it to drop
        /// duplicate details.
        /// </summary>
        public abstract override bool Equals(object obj);
        public abstract override int GetHashCode();
    }
}
