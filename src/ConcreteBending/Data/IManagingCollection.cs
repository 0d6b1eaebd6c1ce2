using System;

namespace IXRARIX.ConcreteBending.Data
{
    /// <summary>
    /// A collection of items, such as load cases, that can provide and validate names for new
    /// entries.
    /// </summary>
    public interface IManagingCollection
    {
        string NamePrefix { get; set; }

        /// <summary>
        /// Gets the next name by using the name prefix and adding a number to make it unique.
        /// </summary>
        string NextName();

        /// <summary>
        /// Resets the name prefix back to the default.
        /// </summary>
        void ResetNamePrefix();

        /// <summary>
        /// Gets the type for this collection.
        /// </summary>
        Type DataType { get; }
    }
}
