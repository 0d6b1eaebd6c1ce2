using System;
using IXRARIX.Core.Interfaces;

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
        /// If the passed in string is valid, then it is returned as is.  Otherwise a suffix
        /// is appended to create a new unique name.
        /// </summary>
        string NextNameFromSuggestion(string suggestedName);

        /// <summary>
        /// Gets the maximum name index for a given name pattern.
        /// </summary>
        int MaxNameIndex(string prefix);

        /// <summary>
        /// Resets the name prefix back to the default.
        /// </summary>
        void ResetNamePrefix();

        /// <summary>
        /// Gets the type for this collection.
        /// </summary>
        Type DataType { get; }

        /// <summary>
        /// Check if the collection is valid.
        /// </summary>
        /// <returns>A null or empty string if valid, otherwise the error message.</returns>
        string IsValid();

        /// <summary>
        /// Writes data to the provided output.
        /// </summary>
        void Write(System.IO.BinaryWriter stream);

        /// <summary>
        /// Reads data from the provided input, linking references through the project.
        /// </summary>
        void Read(System.IO.BinaryReader stream, IReadReference project);
    }
}
