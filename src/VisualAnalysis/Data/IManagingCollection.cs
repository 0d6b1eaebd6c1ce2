using IXRARIX.Core.Interfaces;
using System;

namespace IXRARIX.VisualAnalysis.Data
{
    /// <summary>
    /// Provides an interface for a collecion of items, such as
    /// loads or results cases, that can provide and validate names for new entries.
    /// It uses the methods in the Extensions class.
    /// </summary>
    public interface IManagingCollection
    {
        // These need external exposure but are called in the constructor
        string NamePrefix { get; set; }
        // The IValidate will deal with null and empty string

        /// <summary>
        /// Gets the next name by using the name prefix and adding a number to make it unique.
        /// </summary>
        /// <returns></returns>
        string NextName();

        /// <summary>
        /// If the passed in string is valid, then it is returned as is.  Otherwise a suffix
        /// is appendend to create a new unique name.
        /// </summary>
        /// <param name="suggestedName">The name that will be checked as valid.</param>
        /// <returns>A string that should be valid, but not guaranteed.</returns>
        string NextNameFromSuggestion(string suggestedName);

        /// <summary>
        /// Gets the maximum name index for a given name pattern.
        /// </summary>
        /// <param name="prefix">The prefix for the checked name.</param>
        /// <returns></returns>
        int MaxNameIndex(string prefix);

        /// <summary>
        /// Resets the name prefix back to the default.
        /// </summary>
        void ResetNamePrefix();

        /// <summary>
        /// Check if the collection is valid.
        /// </summary>
        /// <returns>A null or empty string if valid, otherwise the error message.</returns>
        string IsValid();

        /// <summary>
        /// Gets the type for this collection.
        /// </summary>
        Type DataType { get; }

        /// <summary>
        /// Writes data to the provided output.
        /// </summary>
        /// <param name="stream">The stream to which the data is writen.</param>
        void Write(System.IO.BinaryWriter stream);

        /// <summary>
        /// Reads data from the provided input.  This can only be done while the project is
        /// being created because of the data reference constructors.
        /// </summary>
        /// <param name="stream">The stream that has the project data.</param>
        /// <param name="project">The project to use for linking data.</param>
        void Read(System.IO.BinaryReader stream, IReadReference project);
    }
}
