using System.Collections.Generic;
using IXRARIX.Core.Interfaces;
using IXRARIX.Data;
using IXRARIX.FEA.Load;

namespace IXRARIX.VisualAnalysis.Data.Loads
{
    /// <summary>
    /// A read-only view of every load and case definition in the project. Several lists depend on
    /// their order: service cases, moving load cases, time history cases and response cases.
    /// AvailableSuperpositionCases returns cases in execution order, so a superposition case can
    /// only use a parent that runs before it. Name checks return null or an empty string when the
    /// name is valid, and an error message otherwise. ValidateAddedName rejects duplicates.
    /// ValidateChangedName also accepts a name that is unchanged. CurrentTrucks always starts with
    /// the three system trucks, which cannot be removed; user trucks follow them. SystemTrucks
    /// holds only those first three. LiveLoadReductions can only grow. EnvelopeParent must be set
    /// before members are checked for inclusion in the analysis, and it is null when no envelope is
    /// set. AllSelectableObjects holds loads only, with no model or design objects.
    /// </summary>
    public interface IReadonlyLoadManager
    {

        /// <summary>
        /// Gets the list of all code names that are used in the load manager.  If the code
        /// is not currently enabled it will return false on the Enabled check.
        /// </summary>
        IEnumerable<string> BuildingCodeNames { get; }

        /// <summary>
        /// Checks if the code name is currently enabled.  An invalid name will return false.
        /// </summary>
        /// <param name="code">The name of the code to check.</param>
        /// <returns>True or false on the enabled state of the code.</returns>
        bool IsCodeEnabled(string code);

        /// <summary>
        /// Provides the list of service cases defined in the load manager.
        /// Order may be important.  For now do not change the order.
        /// </summary>
        IReadOnlyList<ServiceCase> ServiceCases { get; }

        /// <summary>
        /// Provides the concatenated list of loaded cases, moving load cases, 
        /// and time history cases.
        /// </summary>
        IEnumerable<LoadCase> LoadedCases { get; }

        /// <summary>
        /// Provides the list of factored cobinations defined in the load manager. 
        /// </summary>
        IEnumerable<FactoredCombination> FactoredCombinations { get; }

        /// <summary>
        /// Provides the list of moving load cases defined in the load manager. 
        /// Order is important.
        /// </summary>
        IEnumerable<MovingLoadCase> MovingLoadCases { get; }

        /// <summary>
        /// Provides the list of time history cases defined in the load manager.  
        /// Order is importand.
        /// </summary>
        IEnumerable<TimeHistoryCase> TimeHistoryCases { get; }

        /// <summary>
        /// Provides the list of response spectrum cases defined in the load manager.
        /// Order is important.
        /// </summary>
        IEnumerable<ResponseCase> ResponseCases { get; }

        /// <summary>
        /// Provides the list of mode shape cases defined in the load manager.
        /// </summary>
        IEnumerable<ModeShapeCase> ModeShapeCases { get; }

        /// <summary>
        /// Gets the mechanism parent node load.
        /// </summary>
        ModeShapeCase MechanismParent { get; }

        /// <summary>
        /// Checks for the validity of a mass case node load as a mechanism parent for all load cases.
        /// </summary>
        /// <param name="modeCase"></param>
        /// <returns>Null or empty string for valid, otherwise the error message.</returns>
        string CheckMassCase(ModeShapeCase modeCase);

        /// <summary>
        /// Provides the list of results superposition cases defined in the load manager.
        /// </summary>
        IEnumerable<ResultSuperpositionCase> ResultSuperpositionCases { get; }

        /// <summary>
        /// Returns a list of cases in proper execution order that could be used as the parent for a
        /// results superposition case.
        /// </summary>
        /// <returns>A collection of available load cases for superpostition, could be empty.</returns>
        IReadOnlyList<DependentCase> AvailableSuperpositionCases();

        /// <summary>
        /// Gets the envelope parent that must have been set prior to checking if members
        /// should be included in the analysis.  Null if it is not something.
        /// </summary>
        EnvelopeParent EnvelopeParent { get; }

        /// <summary>
        /// Gets all cases that can be parents to an envelope.
        /// </summary>
        IEnumerable<IResultParent> PossibleEnvelopeParents { get; }

        /// <summary>
        /// Gets if we should do the envelope and statistics calculations on the current analysis.
        /// </summary>
        bool CalculateEnvelopes { get; }

        /// <summary>
        /// Gets the full list of currently defined response spectra.
        /// </summary>
        IReadOnlyList<ResponseSpectrum> CurrentSpectra { get; }

        /// <summary>
        /// Checks if the spectrum can be removed.  It will return false if the spectrum
        /// is being used in a response spectrum case.
        /// </summary>
        /// <param name="spec">The spectrum to be checked.</param>
        /// <returns>If the spectrum can be removed</returns>
        bool CanRemove(ResponseSpectrum spec);

        /// <summary>
        /// Gets the full collection of defined trucks in the project.  The first three
        /// will be the system trucks and the rest will be user defined.
        /// </summary>
        IReadOnlyList<Truck> CurrentTrucks { get; }

        /// <summary>
        /// Gets the list of the first three system trucks that are not-removeable.  The rest will
        /// be user trucks.  This could be considered an incomplete operation if there are less than
        /// three system trucks in the load manager.  All methods that remove trucks will check for 
        /// the proper number of system trucks prior to adding any user trucks.
        /// </summary>
        IReadOnlyList<Truck> SystemTrucks { get; }

        /// <summary>
        /// Gets the live load reduction options, the list can grow but cannot shrink.
        /// </summary>
        IEnumerable<double> LiveLoadReductions { get; }

        /// <summary>
        /// Gets the default name for a case with the given type.
        /// </summary>
        /// <typeparam name="T">The type of load to be named.</typeparam>
        /// <returns></returns>
        string NextCaseName<T>() where T : BaseData;

        /// <summary>
        /// Validates the name that is to be added to the load manager to check
        /// for duplicates.
        /// </summary>
        /// <param name="name">The proposed name to check for a valid add.</param>
        /// <returns>Null or an empty string name for valid, otherwise the error message.</returns>
        string ValidateAddedName(string name);

        /// <summary>
        /// Validates the name that is to be set for the given old name.
        /// </summary>
        /// <param name="oldName">The current name of the object being changed.</param>
        /// <param name="newName">The proposed new name.</param>
        /// <returns>Null or empty if valid or the name is unchanged, otherwise the error message.</returns>
        string ValidateChangedName(string oldName, string newName);

        /// <summary>
        /// Gets all the loads in the collection.
        /// </summary>
        IEnumerable<Load> Loads { get; }

        /// <summary>
        /// Gets all selectable loads from the load manager.  This does not include anything
        /// from the model or the design.
        /// </summary>
        IEnumerable<BaseData> AllSelectableObjects { get; }

    }
}
