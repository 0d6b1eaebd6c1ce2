/*
 * Keeps every load case and factored combination of a structural project and keeps them consistent
 * with each other as they are edited. Each edit goes through a Change object that carries the
 * error message and the added, modified and removed data, and most methods stop at the first
 * error. Edits to service cases, loads, codes or criteria end in RegenerateCombinations, which
 * rebuilds the building code combos, the one-per-case service combos and the cached combined list,
 * then prunes superposition components that can no longer be run. Renames reach the superposition
 * cases through RenameDependents. The binary Write and Read share one fixed layout, which
 * DeepClone also uses.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using IXRARIX.Core.Geometry;
using IXRARIX.Core.Interfaces;
using IXRARIX.Core.Utility;
using IXRARIX.Data;
using IXRARIX.Data.Load;
using IXRARIX.Data.Management;
using IXRARIX.FEA;
using IXRARIX.FEA.Load;
using IXRARIX.VisualAnalysis.Data.Structure;

namespace IXRARIX.VisualAnalysis.Data.Loads
{
    /// <summary>
    /// Holds every load case of a project: the service cases with their loads, the building code,
    /// custom and service case combinations, the mode shape, response spectrum, time history,
    /// moving load and result superposition cases, and the envelope parent. Trucks and spectra
    /// live in their databases; the cases refer to them.
    /// </summary>
    public class LoadManager : IReadonlyLoadManager
    {
        #region Initialization
        /// <summary>
        /// Written at both the start and the end of the stream.
        /// </summary>
        private const int CurrentVersion = 20190916;

        private readonly VACriteria mCriteria;
        private readonly bool mIsNamingEnabled;
        private readonly ServiceCaseCollection mServiceCases;
        private readonly BuildingCodeManager<ServiceCase> mCodeManager;
        private readonly CaseCollection<FactoredCombination> mCustomCombinations;
        /// <summary>
        /// One generated combination per service case that is in the analysis and holds loads. It
        /// is rebuilt by UpdateServiceCaseCombinations, and it is also written and read with the
        /// file.
        /// </summary>
        private readonly List<FactoredCombination> mServiceCaseCombinations;
        /// <summary>
        /// The concatenation that FactoredCombinations returns. Any change to the code, custom or
        /// service case combinations must be followed by RebuildCombinationCache, or readers such
        /// as CheckMassCase and AvailableSuperpositionCases see stale combinations.
        /// </summary>
        private readonly List<FactoredCombination> mCachedCombinations;
        private readonly CaseCollection<ModeShapeCase> mModeShapeCases;
        private readonly CaseCollection<ResponseCase> mResponseCases;
        private readonly CaseCollection<TimeHistoryCase> mTimeHistoryCases;
        private readonly CaseCollection<MovingLoadCase> mMovingLoadCases;
        private readonly CaseCollection<ResultSuperpositionCase> mSuperpositionCases;
        /// <summary>
        /// Built once in the constructor and exposed through MechanismParent. It is not part of
        /// Write or Read.
        /// </summary>
        private readonly ModeShapeCase mMechanismParent;
        /// <summary>
        /// Not readonly because Read replaces it with a new parent built from the current one.
        /// </summary>
        private EnvelopeParent mEnvelopeParent;
        private bool mCalculateEnvelopes;
        /// <summary>
        /// Passed to the code manager whenever code equations are enabled or regenerated. Read
        /// replaces the list, and SetLiveLoadReductionFactors only appends to it.
        /// </summary>
        private List<double> mLiveLoadReductionFactors;

        /// <summary>
        /// With naming enabled the manager starts with the default service cases and the preferred
        /// building codes, and added names must be unique. A data only project turns it off and
        /// brings its own cases with their own names.
        /// </summary>
        public LoadManager(VACriteria criteria, Change change, bool isNamingEnabled = true)
        {
            Debugging.AssertObject(criteria, "criteria sent to LoadManager ctor");
            Debugging.AssertObject(change, "change sent to LoadManager ctor");

            mCriteria = criteria;
            mIsNamingEnabled = isNamingEnabled;
            // The factory gives the code manager a new FactoredCombination for each code equation
            // it builds. The nonlinear flag set here is refreshed from the criteria on every
            // RegenerateCombinations, so later criteria changes still reach it.
            mCodeManager = new BuildingCodeManager<ServiceCase>(criteria, () => new FactoredCombination(), IsNonLinear(criteria));
            mServiceCases = new ServiceCaseCollection();
            mCustomCombinations = new CaseCollection<FactoredCombination>("Custom Combination", "Factored Combination");
            mServiceCaseCombinations = new List<FactoredCombination>();
            mCachedCombinations = new List<FactoredCombination>();
            mModeShapeCases = new CaseCollection<ModeShapeCase>("Mode Shape Case", "Mode Shapes");
            mResponseCases = new CaseCollection<ResponseCase>("Response Case", "Response Case");
            mTimeHistoryCases = new CaseCollection<TimeHistoryCase>("Time History Case", "Time History");
            mMovingLoadCases = new CaseCollection<MovingLoadCase>("Moving Load Case", "Moving Load");
            mSuperpositionCases = new CaseCollection<ResultSuperpositionCase>("Result Superposition Case", "Superposition");
            mMechanismParent = new ModeShapeCase("Mechanism", 1, null, criteria.VerticalDirection, 0);
            mEnvelopeParent = new EnvelopeParent("Envelope");
            mCalculateEnvelopes = false;
            mLiveLoadReductionFactors = new List<double>();

            // With naming off, as DeepClone uses it, no default cases or preferred codes are
            // created, so Read can fill an empty manager without name clashes.
            if (isNamingEnabled)
            {
                CreateDefaultServiceCases(change);
                mCodeManager.EnablePreferredCombos(mServiceCases, mLiveLoadReductionFactors);
            }

            // Runs in both modes, so the service case combos and the cached combination list exist
            // even before anything is added or read.
            RegenerateCombinations(change);
        }

        private static bool IsNonLinear(VACriteria criteria)
        {
            // Any static analysis method other than FirstOrder counts as nonlinear for the code
            // combinations.
            return criteria.StaticAnalysisMethod != StaticAnalysisMethod.FirstOrder;
        }

        /// <summary>
        /// Clones by writing this manager to a memory stream and reading it back, so Write and Read
        /// must match exactly. The project reference must already hold the cloned model.
        /// </summary>
        public LoadManager DeepClone(VAReadReference project, VACriteria criteria)
        {
            LoadManager result;
            using (var ms = new MemoryStream())
            {
                var bw = new BinaryWriter(ms);
                Write(bw);
                ms.Seek(0, SeekOrigin.Begin);
                var br = new BinaryReader(ms);
                // Naming is off so the new manager starts empty and Read supplies every case,
                // including the defaults of the source.
                result = new LoadManager(criteria, new Change(ChangeType.Data), false);
                // The criteria are registered before Read so that data read from the stream that
                // refers to them can be resolved through the reference.
                project.SetObject(criteria);
                result.Read(br, project);
            }

            // The generated loads are not written, so they are cloned onto the read area loads.
            CloneGeneratedLoads(mServiceCases, mTimeHistoryCases, project);
            return result;
        }

        /// <summary>
        /// The loads that area loads generated on members and plates are not part of the file.
        /// Each is copied onto the area load of the same ID that the reference holds.
        /// </summary>
        public static void CloneGeneratedLoads(IEnumerable<ServiceCase> serviceCases, IEnumerable<TimeHistoryCase> timeHistoryCases,
            IReadReference readReference)
        {
            // The cases walked are the source manager's; only the area loads found through the
            // reference by ID belong to the clone. Cast to LoadCase lets service and time history
            // cases be joined into one sequence.
            foreach (var area in serviceCases.Cast<LoadCase>().Concat(timeHistoryCases).SelectMany(c => c.AreaLoads))
            {
                var clonedArea = readReference.FindObjectByID<AreaLoad>(area.ID);
                // The generated loads are immutable and name their members and plates by ID, so the
                // clone shares them.
                foreach (var memberLoad in area.GeneratedMemberLoads)
                {
                    clonedArea.PrivateProjectAddLoad(memberLoad);
                }
                foreach (var plateLoad in area.GeneratedPlateLoads)
                {
                    clonedArea.PrivateProjectAddLoad(plateLoad);
                }
            }
        }

        public void Write(BinaryWriter stream)
        {
            // Layout, in order: version, service cases, service case combos, custom combos,
            // building codes, live load reduction factors, mode shape, response, time history,
            // moving load and superposition cases, envelope parent and its flag, version again.
            // Read keeps exactly this order.
            stream.Write(CurrentVersion);

            mServiceCases.Write(stream);

            // Each list is written as an Int32 count followed by its items, and Read reads the
            // counts back with ReadInt32 in the same order.
            stream.Write(mServiceCaseCombinations.Count);
            foreach (var combo in mServiceCaseCombinations)
            {
                combo.Write(stream);
            }

            stream.Write(mCustomCombinations.Count);
            foreach (var combo in mCustomCombinations)
            {
                combo.Write(stream);
            }

            mCodeManager.Write(stream, true);

            // This count is written as Int16, so Read must read it with ReadInt16; the two widths
            // must stay in step.
            stream.Write((Int16)mLiveLoadReductionFactors.Count);
            foreach (var factor in mLiveLoadReductionFactors)
            {
                stream.Write(factor);
            }

            // Mode shape cases come before the response cases, which refer to them.
            mModeShapeCases.Write(stream);
            mResponseCases.Write(stream);
            mTimeHistoryCases.Write(stream);
            mMovingLoadCases.Write(stream);
            mSuperpositionCases.Write(stream);

            mEnvelopeParent.Write(stream);
            // The flag follows the envelope parent so Read can restore both in one place;
            // SetCalculateEnvelopes keeps them in agreement.
            stream.Write(mCalculateEnvelopes);

            stream.Write(CurrentVersion);
        }

        public void Read(BinaryReader stream, IReadReference project)
        {
            // The version read here is checked again at the end of the stream by
            // DoubleCheckVersion, which catches a layout mismatch between Write and Read.
            int version = ReadFile.CheckVersion(stream, "LoadManager", CurrentVersion);

            mServiceCases.Read(stream, project);

            // Each combination read is registered with the reference at once, so the code manager
            // and later cases that refer to it by ID can resolve it.
            Func<FactoredCombination> factory = () =>
            {
                FactoredCombination combo = new FactoredCombination();
                combo.Read(stream, project);
                project.SetObject(combo);
                return combo;
            };

            // Both lists are cleared before reading, so Read replaces the combinations rather than
            // appending to those the constructor made.
            mServiceCaseCombinations.Clear();
            int serviceCaseCount = stream.ReadInt32();
            for (int i = 0; i < serviceCaseCount; ++i)
            {
                mServiceCaseCombinations.Add(factory());
            }

            mCustomCombinations.Clear();
            int customCount = stream.ReadInt32();
            for (int i = 0; i < customCount; ++i)
            {
                mCustomCombinations.Add(factory());
            }

            // Codes in the file that are no longer known come back as custom combinations, so
            // their factors are kept.
            mCodeManager.Read(stream, project, out List<BaseFactoredCombination<ServiceCase>> unknownCombinations);
            foreach (var oldCode in unknownCombinations)
            {
                // The code name gains a suffix; for example a combination from code "X" becomes
                // code name "X (Custom)". Cases and factors are copied pair by pair, so the
                // combination keeps its values even though its code is gone.
                var newCombo = new FactoredCombination(oldCode.Name, oldCode.CodeName + " (Custom)",
                    oldCode.CombinationType, false, oldCode.IncludeInAnalysis);
                foreach (var casePair in oldCode.CasesAndFactors)
                {
                    newCombo.AddServiceCase(casePair.Key, casePair.Value);
                }
                // The old ID is kept so references to the combination that were read resolve.
                newCombo.PrivateProjectSetID(oldCode.ID);
                project.SetObject(newCombo);
                mCustomCombinations.Add(newCombo);
            }
            if (unknownCombinations.Any())
            {
                project.SetWarning("A building code set was not found in the current list.  The cases have been converted to custom factored cases.");
            }
            // The code combinations the code manager rebuilt from the stream are registered too,
            // so references to them by ID resolve.
            foreach (FactoredCombination combo in mCodeManager.CodeCombinations)
            {
                project.SetObject(combo);
            }

            // A new list replaces the old one rather than clearing it, since the code manager may
            // have been given the old list.
            mLiveLoadReductionFactors = new List<double>();
            Int16 factorCount = stream.ReadInt16();
            for (int i = 0; i < factorCount; ++i)
            {
                mLiveLoadReductionFactors.Add(stream.ReadDouble());
            }

            // The five case collections are read in the same order as Write, with mode shape cases
            // first so response cases can refer to them.
            mModeShapeCases.Read(stream, project);
            mResponseCases.Read(stream, project);
            mTimeHistoryCases.Read(stream, project);
            mMovingLoadCases.Read(stream, project);
            mSuperpositionCases.Read(stream, project);

            // The new parent is built from the current one and then filled from the stream, so
            // this manager ends up holding a different EnvelopeParent object.
            mEnvelopeParent = new EnvelopeParent(mEnvelopeParent);
            mEnvelopeParent.Read(stream, project);
            mCalculateEnvelopes = stream.ReadBoolean();

            ReadFile.DoubleCheckVersion(stream, version);
            // Only the cache is rebuilt: the combinations are kept exactly as read and are not
            // regenerated from the service cases here.
            RebuildCombinationCache();
        }

        /// <summary>
        /// Reads the cases of an older XML project file. Every case read replaces the cases of
        /// this manager. Superposition components name their cases by the order in which the
        /// other cases appear in the file, counted from 1.
        /// </summary>
        public void Read(XElement xProject, IReadReference project, Change change)
        {
            // The current service cases are recorded as removed in the change before the
            // collections are emptied.
            change.RemoveRange(mServiceCases);
            mServiceCases.Clear();
            mCustomCombinations.Clear();
            mModeShapeCases.Clear();
            mResponseCases.Clear();
            mTimeHistoryCases.Clear();
            mMovingLoadCases.Clear();
            mSuperpositionCases.Clear();

            // Each entry pairs a case with its position counted from 1 across service, response,
            // time history and moving load cases in read order. For example two service cases, one
            // response case and one time history case get 1, 2, 3 and 4; mode shape cases get no
            // number.
            var caseIDs = new List<Tuple<BaseData, int>>();
            foreach (var xCase in xProject.Elements("ServiceCase"))
            {
                var sc = new ServiceCase();
                sc.Read(xCase, project);
                mServiceCases.Add(sc, change);
                caseIDs.Add(Tuple.Create<BaseData, int>(sc, caseIDs.Count + 1));
            }

            foreach (var xCase in xProject.Elements("ModeShapeCase"))
            {
                var msc = new ModeShapeCase();
                msc.Read(xCase, project);
                mModeShapeCases.Add(msc, change);
            }

            foreach (var xCase in xProject.Elements("ResponseCase"))
            {
                var rc = new ResponseCase();
                // Every response case is given the first mode shape case read, or null when the
                // file has none.
                rc.Read(xCase, project, mModeShapeCases.FirstOrDefault());
                mResponseCases.Add(rc, change);
                caseIDs.Add(Tuple.Create<BaseData, int>(rc, caseIDs.Count + 1));
            }

            foreach (var xCase in xProject.Elements("TimeHistoryCase"))
            {
                var tc = new TimeHistoryCase();
                tc.Read(xCase, project);
                mTimeHistoryCases.Add(tc, change);
                caseIDs.Add(Tuple.Create<BaseData, int>(tc, caseIDs.Count + 1));
            }

            foreach (var xCase in xProject.Elements("MovingLoadCase"))
            {
                var mc = new MovingLoadCase();
                mc.Read(xCase, project);
                mMovingLoadCases.Add(mc, change);
                caseIDs.Add(Tuple.Create<BaseData, int>(mc, caseIDs.Count + 1));
            }

            foreach (var xCase in xProject.Elements("SuperpositionCase"))
            {
                var rsc = new ResultSuperpositionCase();
                // Superposition cases are read last, because their components are resolved through
                // the numbered list built from all the other cases.
                rsc.Read(xCase, project, caseIDs);
                mSuperpositionCases.Add(rsc, change);
            }

            // The code and service case combinations are rebuilt from the cases just read, and the
            // cache and superposition components follow.
            RegenerateCombinations(change);
        }

        public VAReadReference BuildReadReference()
        {
            // The reference holds every case, every combination including the service case combos,
            // every load of the loaded cases and the envelope parent.
            var result = new VAReadReference();
            foreach (var data in AllCasesAndCombinations.Concat(Loads))
            {
                result.SetObject(data);
            }
            result.SetObject(mEnvelopeParent);
            return result;
        }
        #endregion

        #region Service cases
        public IReadOnlyList<ServiceCase> ServiceCases => mServiceCases;

        public void Add(ServiceCase sc, Change change)
        {
            // ValidateAddedName keeps any error already in the change, so an earlier failure also
            // stops the add.
            ValidateAddedName(sc.Name, change);
            if (change.ErrorMsg == null)
            {
                mServiceCases.Add(sc, change);
                if (change.ErrorMsg == null)
                {
                    // A new case changes the inputs of the code equations, so all combinations are
                    // regenerated.
                    RegenerateCombinations(change);
                }
            }
        }

        public void Remove(ServiceCase toRemove, Change change)
        {
            Remove(new List<ServiceCase> { toRemove }, change);
        }

        /// <summary>
        /// Custom combos that use a removed case lose it, or are deleted when that leaves them
        /// empty; superposition cases drop their parts from it. The first error stops the loop.
        /// </summary>
        public void Remove(IEnumerable<ServiceCase> toRemoveList, Change change)
        {
            // The list is copied first so the caller may pass a sequence drawn from the service
            // cases themselves, which shrink during the loop.
            foreach (ServiceCase toRemove in toRemoveList.ToList())
            {
                var toModify = new ModificationSet<FactoredCombination>();
                var toDelete = new List<FactoredCombination>();
                // Custom combos are fixed before the case itself is removed, so no combo ever
                // refers to a case that is gone. For example, removing L turns a combo of 1.2 D
                // and 1.6 L into 1.2 D alone and deletes a combo of L alone.
                foreach (var oldCombination in mCustomCombinations.Where(c => c.ContainsServiceCase(toRemove)))
                {
                    // The copy is edited, so the original combination stays unchanged until Modify
                    // swaps it in as one change.
                    var newCombination = new FactoredCombination(oldCombination);
                    newCombination.RemoveServiceCase(toRemove);
                    if (!newCombination.CasesAndFactors.Any())
                    {
                        toDelete.Add(oldCombination);
                    }
                    else
                    {
                        toModify.Add(new ModificationPair<FactoredCombination>(oldCombination, newCombination));
                    }
                }
                // Modifications run before deletions, and deletions only when the modification
                // left no error.
                if (toModify.Any())
                {
                    Modify(toModify, change);
                }
                if (change.ErrorMsg == null && toDelete.Any())
                {
                    Delete(toDelete, change);
                }
                if (change.ErrorMsg != null)
                {
                    return;
                }

                // The loads, orphaned superposition components and combinations are updated only
                // when the collection actually removed the case without error.
                if (mServiceCases.Remove(toRemove, change) && change.ErrorMsg == null)
                {
                    // The removed case's loads are recorded as removed in the change along with
                    // the case.
                    change.RemoveRange(toRemove.Loads);
                    RemoveOrphanedDependents(change);
                    RegenerateCombinations(change);
                }
                if (change.ErrorMsg != null)
                {
                    return;
                }
            }
        }

        public void ClearServiceCases(Change change)
        {
            // Goes through Remove, so custom combos and superposition cases are adjusted for each
            // case as it goes.
            Remove(mServiceCases.ToList(), change);
        }

        public void Modify(ServiceCase original, ServiceCase template, Change change)
        {
            // This check is only a debug assertion; ServiceCaseCollection.Modify enforces the same
            // rule at run time with an error.
            Debugging.AssertCondition(original.IsUserDefined == template.IsUserDefined, "can not change userdefined");
            // The old name is kept before the modify because RenameDependents needs both it and
            // the name original holds afterwards.
            string originalName = original.Name;
            ValidateChangedName(originalName, template.Name, change);
            if (change.ErrorMsg == null)
            {
                mServiceCases.Modify(original, template, change);
                if (change.ErrorMsg == null)
                {
                    RenameDependents(originalName, original.Name, change);
                    RegenerateCombinations(change);
                }
            }
        }

        public void Modify(IEnumerable<ServiceCase> serviceCases, bool includeInAnalysis, Change change)
        {
            Debugging.AssertCondition(serviceCases.All(c => c != null), "serviceCases sent to Modify has one or more null service case");
            // The include flag is set on every given case through DataUtilities, then the error
            // becomes the first validation message of those cases, or null when all are valid.
            DataUtilities.ModifyData(serviceCases, sc => sc.IncludeInAnalysis = includeInAnalysis, change);
            change.ErrorMsg = serviceCases.Select(sc => sc.IsValid()).FirstOrDefault(e => e != null);
            if (change.ErrorMsg == null)
            {
                RegenerateCombinations(change);
            }
        }

        /// <summary>
        /// One case for each load source, named by the short name of its source.
        /// </summary>
        private void CreateDefaultServiceCases(Change change)
        {
            // Walks the LoadSource values in enum order from Dead_Loads through LastLoadSource, so
            // the order of the default cases follows the enum.
            for (LoadSource source = LoadSource.Dead_Loads; source <= LoadUtilities.LastLoadSource; source++)
            {
                if (!LoadUtilities.IsSkewedDirectionLoadSource(source))
                {
                    // NextName without a forced number keeps the short source name as it stands
                    // unless that name is already used.
                    var sc = new ServiceCase(NextName(LoadUtilities.LoadSourceNameShort(source), false), source, false, true, false);
                    // Each Add regenerates the combinations, so the code combos exist for the
                    // defaults before the preferred codes are enabled in the constructor.
                    Add(sc, change);
                    if (change.ErrorMsg != null)
                    {
                        return;
                    }
                }
            }
        }

        /// <summary>
        /// The member wind and ice loads of the service cases follow the wind parameters of their
        /// case and the criteria.
        /// </summary>
        public void UpdateWind(Change change)
        {
            foreach (var load in mServiceCases.SelectMany(sc => sc.MemberLoads))
            {
                // The ID check is off only while each load is recalculated, and is turned back on
                // before the error test, so an early return never leaves it off.
                load.PrivateProjectSuppressIDCheck(true);
                load.RecalculateASCE7Wind(mCriteria, change);
                load.PrivateProjectSuppressIDCheck(false);
                if (change.ErrorMsg != null)
                {
                    return;
                }
            }
        }
        #endregion

        #region Combinations
        /// <summary>
        /// Building code combos, then custom combos, then service case combos.
        /// </summary>
        public IEnumerable<FactoredCombination> FactoredCombinations => mCachedCombinations;

        public void AddCustomCombination(FactoredCombination customCombo, Change change)
        {
            // InternalAdd marks the combination as custom and validates its name; the cache is
            // rebuilt only when that succeeded.
            InternalAdd(customCombo, change);
            if (change.ErrorMsg == null)
            {
                RebuildCombinationCache();
            }
        }

        private void AddCustomCombinations(IEnumerable<FactoredCombination> combos, Change change)
        {
            // Combinations are added one by one and the first error stops the loop; the cache is
            // rebuilt once after the loop completes.
            foreach (var customCombo in combos)
            {
                InternalAdd(customCombo, change);
                if (change.ErrorMsg != null)
                {
                    return;
                }
            }
            RebuildCombinationCache();
        }

        public void ConvertToCustom(IEnumerable<FactoredCombination> cases, Change change)
        {
            var combos = new List<FactoredCombination>();
            foreach (var oldCombo in cases)
            {
                // The copy becomes the custom combination, so the code combination it came from
                // stays as it is.
                var combo = new FactoredCombination(oldCombo);
                // For example a code combination "1.2D+1.6L" is copied as "1.2D+1.6L (custom)",
                // with a number added only if that name is already taken.
                combo.Name = NextName(oldCombo.Name + " (custom)", false);
                combo.CodeName = "Custom";
                combo.IsAutoGenerated = false;
                combos.Add(combo);
            }
            AddCustomCombinations(combos, change);
        }

        /// <summary>
        /// Each inner list is one combination named by its first entry. Entries with no case or a
        /// zero factor are dropped, and a combination left with no cases is not added.
        /// </summary>
        public void Add(List<List<Tuple<string, ServiceCase, double>>> combinations, Change change)
        {
            var combos = new List<FactoredCombination>();
            foreach (var combination in combinations)
            {
                // The name comes from the first entry, so each inner list must hold at least one
                // entry.
                var combo = new FactoredCombination(combination[0].Item1, "Custom", CombinationType.NoDesign, false, true);
                foreach (var entry in combination)
                {
                    // For example entries (C1, D, 1.2), (C1, L, 0) and (C1, null, 1.0) give a
                    // combination C1 with D at 1.2 only.
                    if (entry.Item2 != null && !entry.Item3.IsZero())
                    {
                        combo.AddServiceCase(entry.Item2, entry.Item3);
                    }
                }
                if (combo.CasesAndFactors.Any())
                {
                    combos.Add(combo);
                }
            }
            AddCustomCombinations(combos, change);
        }

        private void InternalAdd(FactoredCombination customCombo, Change change)
        {
            // These two properties are overwritten on the caller's object, whatever they held
            // before.
            customCombo.CodeName = "Custom";
            customCombo.IsAutoGenerated = false;
            // Every case of the combination must already be one of this manager's service cases.
            EnforceServiceCases(customCombo);
            ValidateAddedName(customCombo.Name, change);
            if (change.ErrorMsg == null)
            {
                mCustomCombinations.Add(customCombo, change);
            }
        }

        public void Modify(ModificationSet<FactoredCombination> cases, Change change)
        {
            foreach (var pair in cases)
            {
                EnforceServiceCases(pair.Template);
            }
            // The name pairs are taken before the modify so the old names are still known when
            // dependents are renamed afterwards.
            var names = cases.Select(p => Tuple.Create(p.Original.Name, p.Template.Name)).ToList();
            // All new names are checked before any combination changes, so a clash leaves every
            // combination as it was.
            foreach (var name in names)
            {
                ValidateChangedName(name.Item1, name.Item2, change);
                if (change.ErrorMsg != null)
                {
                    return;
                }
            }
            mCustomCombinations.Modify(cases, change);
            if (change.ErrorMsg == null)
            {
                foreach (var name in names)
                {
                    // Superposition cases that named a combination by its old name follow it to
                    // the new name.
                    RenameDependents(name.Item1, name.Item2, change);
                }
                RebuildCombinationCache();
            }
        }

        public void Delete(IEnumerable<FactoredCombination> cases, Change change)
        {
            foreach (var combo in cases.ToList())
            {
                mCustomCombinations.Remove(combo, change);
                if (change.ErrorMsg != null)
                {
                    return;
                }
            }
            // The cache is rebuilt before the orphan check, since that check reads the available
            // combinations from the cache.
            RebuildCombinationCache();
            RemoveOrphanedDependents(change);
        }

        private void EnforceServiceCases(FactoredCombination customCombo)
        {
            // Only a debug assertion; in a release build a combination naming an unknown case is
            // not stopped here.
            Debugging.AssertCondition(customCombo.CasesAndFactors.All(c => mServiceCases.Contains(c.Key)),
                "custom combo with reference to unknown service case?");
        }

        private void RegenerateCombinations(Change change)
        {
            // The old code combinations are recorded as removed before the code manager replaces
            // them with newly built ones.
            change.RemoveRange(mCodeManager.CodeCombinations);
            mCodeManager.IsNonLinearAnalysis = IsNonLinear(mCriteria);
            // The equations are rebuilt from the current service cases and live load reduction
            // factors.
            mCodeManager.RegenerateBuildingCodeEquations(mServiceCases, mLiveLoadReductionFactors);
            // Code combos take names that no case or custom combo uses.
            var names = GetNames(false);
            foreach (FactoredCombination combo in mCodeManager.CodeCombinations)
            {
                // Each candidate is tested against the names of cases, custom combos and the code
                // combos named so far; adding each accepted name to the list stops two code combos
                // from taking the same one.
                combo.Name = NameGenerator.Generate(combo.Name, combo.Name + " ({0})", name => !NameComparer.WouldDuplicate(names, name, true, false), 1);
                names.Add(combo.Name);
                change.Add(combo);
            }

            // Service case combos are rebuilt before the cache, and the cache before the orphan
            // check, because AvailableSuperpositionCases reads combinations through the cache.
            UpdateServiceCaseCombinations(change);
            RebuildCombinationCache();
            RemoveOrphanedDependents(change);
        }

        private void RebuildCombinationCache()
        {
            // Code combos first, then custom, then service case combos, which is the order
            // FactoredCombinations reports.
            mCachedCombinations.Clear();
            mCachedCombinations.AddRange(mCodeManager.CodeCombinations.Cast<FactoredCombination>());
            mCachedCombinations.AddRange(mCustomCombinations);
            mCachedCombinations.AddRange(mServiceCaseCombinations);
        }

        /// <summary>
        /// One combination with a factor of 1.0 for each service case that is in the analysis and
        /// not empty.
        /// </summary>
        private void UpdateServiceCaseCombinations(Change change)
        {
            // The previous service case combos are recorded as removed and replaced, never updated
            // in place.
            change.RemoveRange(mServiceCaseCombinations);
            mServiceCaseCombinations.Clear();
            foreach (var serviceCase in mServiceCases)
            {
                // For example, with D holding loads, L empty and W left out of the analysis, only
                // one combination D with D at 1.0 is made.
                if (serviceCase.IncludeInAnalysis && !serviceCase.IsEmpty)
                {
                    // The combination takes the case's own name, which is why GetNames leaves
                    // service case combos out.
                    var combo = new FactoredCombination(serviceCase.Name, "Service Case", CombinationType.NoDesign, true, true);
                    combo.AddServiceCase(serviceCase, 1.0);
                    mServiceCaseCombinations.Add(combo);
                    change.Add(combo);
                }
            }
        }

        public IEnumerable<string> BuildingCodeNames => mCodeManager.BuildingCodeNames;

        public bool IsCodeEnabled(string code)
        {
            return mCodeManager.IsBuildingCodeEnabled(code);
        }

        public void OnCriteriaModified(Change change)
        {
            RegenerateCombinations(change);
        }

        /// <summary>
        /// Disabling runs before enabling, so a code listed in both ends up enabled.
        /// </summary>
        public void ModifyActiveBldgCodes(IEnumerable<string> toEnable, IEnumerable<string> toDisable, Change change)
        {
            foreach (var code in toDisable)
            {
                if (IsCodeEnabled(code))
                {
                    // The combinations of a disabled code are taken from the cache and recorded as
                    // removed before the code manager drops them.
                    change.RemoveRange(FactoredCombinations.Where(equ => equ.CodeName == code).ToList());
                    mCodeManager.DisableBuildingCode(code);
                }
            }
            foreach (var code in toEnable)
            {
                if (!IsCodeEnabled(code))
                {
                    // Enabling a code builds its equations from the current cases and live load
                    // reduction factors.
                    mCodeManager.EnableBuildingCode(code, mServiceCases, mLiveLoadReductionFactors);
                }
            }
            // Regenerating renames the code combos, records them in the change and rebuilds the
            // cache after the codes changed.
            RegenerateCombinations(change);
        }

        public void ClearBldgCodes(Change change)
        {
            // The current code combinations are recorded as removed before every active code is
            // cleared.
            change.RemoveRange(mCodeManager.CodeCombinations);
            mCodeManager.ClearAllActiveBuildingCodes();
            RegenerateCombinations(change);
        }

        public void ShowCombinationEditor(Change change)
        {
            // Combinations are regenerated only when the editor reports that the codes changed.
            if (BuildingCodes.ShowCombinationEditor())
            {
                RegenerateCombinations(change);
            }
        }

        public IEnumerable<double> LiveLoadReductions => mLiveLoadReductionFactors;

        /// <summary>
        /// The list only grows: factors that are in use by combinations already stay.
        /// </summary>
        public void SetLiveLoadReductionFactors(IEnumerable<double> newFactors, Change change)
        {
            foreach (var factor in newFactors)
            {
                // Factors are compared with DoubleUtility.Equals, so for example [0.5] with new
                // [0.5, 0.4] becomes [0.5, 0.4].
                if (!mLiveLoadReductionFactors.Any(f => DoubleUtility.Equals(f, factor)))
                {
                    mLiveLoadReductionFactors.Add(factor);
                }
            }
            RegenerateCombinations(change);
        }
        #endregion

        #region Dynamic and advanced cases
        public IEnumerable<ModeShapeCase> ModeShapeCases => mModeShapeCases;
        public IEnumerable<ResponseCase> ResponseCases => mResponseCases;
        public IEnumerable<TimeHistoryCase> TimeHistoryCases => mTimeHistoryCases;
        public IEnumerable<MovingLoadCase> MovingLoadCases => mMovingLoadCases;
        public IEnumerable<ResultSuperpositionCase> ResultSuperpositionCases => mSuperpositionCases;

        public ModeShapeCase MechanismParent => mMechanismParent;

        /// <summary>
        /// The cases that hold loads: service, moving load and time history cases, copied into a
        /// list so later changes do not affect the result.
        /// </summary>
        public IEnumerable<LoadCase> LoadedCases =>
            mServiceCases.Cast<LoadCase>().Concat(mMovingLoadCases).Concat(mTimeHistoryCases).ToList();

        public void Add(ModeShapeCase newCase, Change change)
        {
            // A missing mass case sets the error first; AddCase keeps an existing error, so the
            // case is then not added.
            change.ErrorMsg = CheckMassCase(newCase);
            AddCase(mModeShapeCases, newCase, change);
        }

        public void Add(ResponseCase newCase, Change change)
        {
            AddCase(mResponseCases, newCase, change);
        }

        public void Add(TimeHistoryCase newCase, Change change)
        {
            AddCase(mTimeHistoryCases, newCase, change);
        }

        public void Add(MovingLoadCase newCase, Change change)
        {
            AddCase(mMovingLoadCases, newCase, change);
        }

        public void Add(ResultSuperpositionCase newCase, Change change)
        {
            AddCase(mSuperpositionCases, newCase, change);
        }

        private void AddCase<T>(CaseCollection<T> cases, T newCase, Change change) where T : BaseData, new()
        {
            // Name validation and the add share the change, so a failed check leaves the
            // collection unchanged.
            ValidateAddedName(newCase.Name, change);
            if (change.ErrorMsg == null)
            {
                cases.Add(newCase, change);
            }
        }

        /// <summary>
        /// Mode shape, response and time history cases. A mode shape case that a response case
        /// uses can only go together with that response case.
        /// </summary>
        public void RemoveDynamicCases(IEnumerable<IResultParent> toRemove, Change change)
        {
            var removing = toRemove.ToList();
            // Lists the response cases that stay but whose mode shape case is being removed. For
            // example removing mode shape M while response R uses M fails, while removing M and R
            // together succeeds.
            var needed = mResponseCases.Where(rc => !removing.Contains(rc) && removing.Contains(rc.ModeShapeCase)).ToList();
            if (needed.Any())
            {
                change.ErrorMsg = $"The mode shape case is used by the response case {needed[0].Name}.";
                return;
            }

            foreach (var parent in removing)
            {
                switch (parent)
                {
                    case ResponseCase rc:
                        mResponseCases.Remove(rc, change);
                        break;
                    case TimeHistoryCase tc:
                        // A time history case's loads are recorded as removed only when the case
                        // itself was removed.
                        if (mTimeHistoryCases.Remove(tc, change))
                        {
                            change.RemoveRange(tc.Loads);
                        }
                        break;
                    case ModeShapeCase msc:
                        mModeShapeCases.Remove(msc, change);
                        break;
                    default:
                        change.ErrorMsg = $"{parent.Name} is not a dynamic case.";
                        break;
                }
                if (change.ErrorMsg != null)
                {
                    return;
                }
            }
            // Superposition components that named a removed case are dropped.
            RemoveOrphanedDependents(change);
        }

        public void ModifyDynamicCase(IResultParent original, IResultParent template, Change change)
        {
            string originalName = original.Name;
            ValidateChangedName(originalName, template.Name, change);
            if (change.ErrorMsg != null)
            {
                return;
            }

            switch (original)
            {
                case ResponseCase rc:
                    // The template is cast to the original's type, so it must be of that same case
                    // type.
                    mResponseCases.Modify(rc, (ResponseCase)template, change);
                    break;
                case TimeHistoryCase tc:
                    mTimeHistoryCases.Modify(tc, (TimeHistoryCase)template, change);
                    break;
                case ModeShapeCase msc:
                    // A mode shape case is changed only when its new mass case exists.
                    change.ErrorMsg = CheckMassCase((ModeShapeCase)template);
                    if (change.ErrorMsg == null)
                    {
                        mModeShapeCases.Modify(msc, (ModeShapeCase)template, change);
                    }
                    break;
                default:
                    change.ErrorMsg = $"{original.Name} is not a dynamic case.";
                    break;
            }
            if (change.ErrorMsg == null)
            {
                // Superposition cases that named the case by its old name follow it;
                // RenameDependents does nothing when the name is unchanged.
                RenameDependents(originalName, template.Name, change);
            }
        }

        /// <summary>
        /// Moving load and result superposition cases.
        /// </summary>
        public void RemoveAdvancedLoadCases(IEnumerable<IResultParent> toRemove, Change change)
        {
            foreach (var parent in toRemove.ToList())
            {
                switch (parent)
                {
                    case MovingLoadCase mc:
                        // Moving load cases hold loads, which are recorded as removed along with
                        // the case.
                        if (mMovingLoadCases.Remove(mc, change))
                        {
                            change.RemoveRange(mc.Loads);
                        }
                        break;
                    case ResultSuperpositionCase rsc:
                        mSuperpositionCases.Remove(rsc, change);
                        break;
                    default:
                        change.ErrorMsg = $"{parent.Name} is not an advanced load case.";
                        break;
                }
                if (change.ErrorMsg != null)
                {
                    return;
                }
            }
            // Superposition components that named a removed moving load or superposition case are
            // dropped.
            RemoveOrphanedDependents(change);
        }

        public void ModifyAdvancedLoadCase(IResultParent original, IResultParent template, Change change)
        {
            string originalName = original.Name;
            ValidateChangedName(originalName, template.Name, change);
            if (change.ErrorMsg != null)
            {
                return;
            }

            switch (original)
            {
                case MovingLoadCase mc:
                    // The template is cast to the original's type, so it must be of that same case
                    // type.
                    mMovingLoadCases.Modify(mc, (MovingLoadCase)template, change);
                    break;
                case ResultSuperpositionCase rsc:
                    mSuperpositionCases.Modify(rsc, (ResultSuperpositionCase)template, change);
                    break;
                default:
                    change.ErrorMsg = $"{original.Name} is not an advanced load case.";
                    break;
            }
            if (change.ErrorMsg == null)
            {
                RenameDependents(originalName, template.Name, change);
            }
        }

        /// <summary>
        /// The mass of a mode shape case comes from a service case or factored combination named by
        /// it; no name means the self weight alone.
        /// </summary>
        public string CheckMassCase(ModeShapeCase modeCase)
        {
            string mass = modeCase.MassCombination;
            if (string.IsNullOrEmpty(mass))
            {
                return null;
            }
            // Names must match exactly. FactoredCombinations also holds the service case combos,
            // whose names equal their cases' names.
            if (mServiceCases.Any(sc => sc.Name == mass) || FactoredCombinations.Any(fc => fc.Name == mass))
            {
                return null;
            }
            return $"The mass case {mass} of {modeCase.Name} does not exist.";
        }

        /// <summary>
        /// In the order the analysis runs them, so a superposition case only uses cases that are
        /// done before it.
        /// </summary>
        public IReadOnlyList<DependentCase> AvailableSuperpositionCases()
        {
            // Static cases are built with the current static analysis method; the dynamic and
            // moving cases are not.
            var method = mCriteria.StaticAnalysisMethod;
            var cases = new List<DependentCase>();
            // Only cases in the analysis are available, so a superposition component naming an
            // excluded case is dropped by RemoveOrphanedDependents.
            cases.AddRange(mServiceCases.Where(sc => sc.IncludeInAnalysis).Select(sc => ResultSuperpositionCase.Make(sc, method, 1.0)));
            // Service case combos are left out because their service cases are already listed
            // above.
            cases.AddRange(FactoredCombinations.Where(fc => fc.IncludeInAnalysis && !fc.IsServiceCase)
                                               .Select(fc => ResultSuperpositionCase.Make(fc, method, 1.0)));
            cases.AddRange(mResponseCases.Where(rc => rc.IncludeInAnalysis).Select(rc => ResultSuperpositionCase.Make(rc, 1.0)));
            cases.AddRange(mTimeHistoryCases.Where(tc => tc.IncludeInAnalysis).Select(tc => ResultSuperpositionCase.Make(tc, 1.0)));
            cases.AddRange(mMovingLoadCases.Where(mc => mc.IncludeInAnalysis).Select(mc => ResultSuperpositionCase.Make(mc, 1.0)));
            return cases;
        }

        private void RemoveOrphanedDependents(Change change)
        {
            var available = AvailableSuperpositionCases();
            foreach (var rsc in mSuperpositionCases)
            {
                // Each superposition case drops components not in the available list, and is
                // recorded as modified only when it lost one.
                if (rsc.RemoveOrphanedCases(available))
                {
                    change.Modify(rsc);
                }
            }
        }

        private void RenameDependents(string oldName, string newName, Change change)
        {
            // An unchanged name needs no dependents changed.
            if (oldName == newName)
            {
                return;
            }
            foreach (var rsc in mSuperpositionCases)
            {
                // Each superposition case renames its own components and reports whether any
                // changed; only those are recorded as modified.
                if (rsc.ModifyDependentCase(oldName, newName))
                {
                    change.Modify(rsc);
                }
            }
        }

        public EnvelopeParent EnvelopeParent => mEnvelopeParent;

        public IEnumerable<IResultParent> PossibleEnvelopeParents
        {
            get
            {
                // Combinations, including the service case combos, and the response, time history,
                // moving load and superposition cases can be enveloped; mode shape cases cannot.
                return FactoredCombinations.Cast<IResultParent>()
                    .Concat(mResponseCases).Concat(mTimeHistoryCases).Concat(mMovingLoadCases).Concat(mSuperpositionCases)
                    .ToList();
            }
        }

        public bool CalculateEnvelopes => mCalculateEnvelopes;

        public void SetCalculateEnvelopes(bool include, Change change)
        {
            // The flag and the parent's IncludeInAnalysis always change together, and the parent
            // is recorded as modified.
            mCalculateEnvelopes = include;
            mEnvelopeParent.IncludeInAnalysis = include;
            change.Modify(mEnvelopeParent);
        }
        #endregion

        #region Trucks and spectra
        public IReadOnlyList<Truck> CurrentTrucks => Trucks.DB.FullList.ToList();

        /// <summary>
        /// The first three entries of the truck database list are treated as system trucks and
        /// cannot be removed.
        /// </summary>
        public IReadOnlyList<Truck> SystemTrucks => Trucks.DB.FullList.Take(3).ToList();

        public string AddTruck(Truck newTruck)
        {
            return Trucks.DB.AddTruck(newTruck);
        }

        public string RemoveTruck(Truck truck)
        {
            // Trucks are compared by name here and in the other truck checks.
            if (SystemTrucks.Any(t => t.Name == truck.Name))
            {
                return string.Format("{0} is a system truck, only custom (user) trucks can be deleted", truck.Name);
            }
            // A truck in use by a moving load case is refused before the database is asked.
            var user = mMovingLoadCases.FirstOrDefault(mc => mc.Truck.Name == truck.Name);
            if (user != null)
            {
                return $"The truck is used by the moving load case {user.Name}.";
            }
            return Trucks.DB.RemoveTruck(truck);
        }

        /// <summary>
        /// The moving load cases that use the truck take the changed one.
        /// </summary>
        public void ModifyTruck(Truck original, Truck template, Change change)
        {
            // The database changes first; the cases are only updated when it accepted the change.
            if (!Trucks.DB.ModifyTruck(original, template, out string error))
            {
                change.ErrorMsg = error;
                return;
            }
            // Cases are found by the original's name, since the template may carry a new name. The
            // list is copied because each Modify replaces a case in the collection.
            foreach (var mc in mMovingLoadCases.Where(c => c.Truck.Name == original.Name).ToList())
            {
                var newCase = new MovingLoadCase(mc) { Truck = template };
                mMovingLoadCases.Modify(mc, newCase, change);
                if (change.ErrorMsg != null)
                {
                    return;
                }
            }
        }

        public IReadOnlyList<ResponseSpectrum> CurrentSpectra => Spectrums.DB.FullList.ToList();

        public bool CanRemove(ResponseSpectrum spec)
        {
            // A spectrum can go when no response case uses it by name and the database reports no
            // error; the null-conditional skips response cases with no spectrum.
            return !mResponseCases.Any(rc => rc.Spectrum?.Name == spec.Name) && Spectrums.DB.CanRemove(spec) == null;
        }

        public string Add(ResponseSpectrum newSpectrum)
        {
            return Spectrums.DB.AddSpectrum(newSpectrum);
        }

        public string Remove(ResponseSpectrum spectrum)
        {
            // A spectrum in use by a response case is refused before the database is asked.
            var user = mResponseCases.FirstOrDefault(rc => rc.Spectrum?.Name == spectrum.Name);
            if (user != null)
            {
                return $"The spectrum is used by the response case {user.Name}.";
            }
            return Spectrums.DB.RemoveSpectrum(spectrum);
        }
        #endregion

        #region Names
        public string NextCaseName<T>() where T : BaseData
        {
            // The name always carries a number, built on the prefix the collection of that case
            // type reports.
            return NextName(Prefix<T>(), true);
        }

        private string NextName(string baseName, bool alwaysAddNumber)
        {
            // Names are checked against every case and combination except the service case combos,
            // including code combos.
            return NameGenerator.Generate(baseName, GetNames(true), true, alwaysAddNumber);
        }

        private string Prefix<T>() where T : BaseData
        {
            if (typeof(T) == typeof(ServiceCase)) return mServiceCases.NamePrefix;
            if (typeof(T) == typeof(FactoredCombination)) return mCustomCombinations.NamePrefix;
            if (typeof(T) == typeof(ModeShapeCase)) return mModeShapeCases.NamePrefix;
            if (typeof(T) == typeof(ResponseCase)) return mResponseCases.NamePrefix;
            if (typeof(T) == typeof(TimeHistoryCase)) return mTimeHistoryCases.NamePrefix;
            if (typeof(T) == typeof(MovingLoadCase)) return mMovingLoadCases.NamePrefix;
            if (typeof(T) == typeof(ResultSuperpositionCase)) return mSuperpositionCases.NamePrefix;
            // Each case type kept here has a branch above; any other type ends in this exception.
            throw new IXRARIXException("Add new case type?");
        }

        private void ValidateAddedName(string addedName, Change change)
        {
            // An error already in the change is kept, and the check only fills in one when there
            // was none.
            change.ErrorMsg = change.ErrorMsg ?? ValidateAddedName(addedName);
        }

        private void ValidateChangedName(string oldName, string newName, Change change)
        {
            change.ErrorMsg = change.ErrorMsg ?? ValidateChangedName(oldName, newName);
        }

        public string ValidateChangedName(string oldName, string newName)
        {
            // A name that compares equal to the old one is accepted without a check, otherwise a
            // case would clash with itself.
            if (!NameComparer.AreEqual(oldName, newName, false, false))
            {
                return ValidateAddedName(newName);
            }
            return null;
        }

        public string ValidateAddedName(string name)
        {
            // With naming disabled any name is accepted, including duplicates.
            if (mIsNamingEnabled && NameComparer.WouldDuplicate(GetNames(true), name, true, false))
            {
                return "Names must be unique.";
            }
            return null;
        }

        /// <summary>
        /// Service case combos share the names of their cases and are never counted. Building code
        /// combos are counted only when includeGenerated is true.
        /// </summary>
        private List<string> GetNames(bool includeGenerated)
        {
            // Code combos are left out when they are about to be regenerated, so their old names
            // do not push the new ones to numbered names.
            var all = new List<BaseData>();
            all.AddRange(mServiceCases);
            if (includeGenerated)
            {
                all.AddRange(mCodeManager.CodeCombinations.Cast<FactoredCombination>());
            }
            all.AddRange(mCustomCombinations);
            all.AddRange(mModeShapeCases);
            all.AddRange(mResponseCases);
            all.AddRange(mTimeHistoryCases);
            all.AddRange(mMovingLoadCases);
            all.AddRange(mSuperpositionCases);
            return all.Select(d => d.Name).ToList();
        }

        private IEnumerable<BaseData> AllCasesAndCombinations =>
            mServiceCases.Cast<BaseData>().Concat(mServiceCaseCombinations).Concat(mCustomCombinations)
                         .Concat(mCodeManager.CodeCombinations.Cast<FactoredCombination>())
                         .Concat(mModeShapeCases).Concat(mResponseCases).Concat(mTimeHistoryCases)
                         .Concat(mMovingLoadCases).Concat(mSuperpositionCases);
        #endregion

        #region Loads
        /// <summary>
        /// All loads of service, moving load and time history cases, copied into a list.
        /// </summary>
        public IEnumerable<Load> Loads => LoadedCases.SelectMany(lc => lc.Loads).ToList();

        public IEnumerable<BaseData> AllSelectableObjects => Loads;

        private IEnumerable<LoadCase> AllLoadCases => LoadedCases;

        public void AddLoad<T>(T load, LoadCase lc, Change change) where T : Load, new()
        {
            // Debug only: the case must be one of this manager's loaded cases.
            Debugging.AssertCondition(AllLoadCases.Contains(lc), "can't add load to unknown case");
            lc.AddLoad(load, change);
            if (change.ErrorMsg == null)
            {
                // A load can turn an empty case into one with loads, which changes the service
                // case combos, so all combinations are regenerated.
                RegenerateCombinations(change);
            }
        }

        public void AddLoads<T>(IEnumerable<T> loads, LoadCase lc, Change change) where T : Load, new()
        {
            Debugging.AssertCondition(AllLoadCases.Contains(lc), "can't add load to unknown case");
            lc.AddLoads(loads, change);
            if (change.ErrorMsg == null)
            {
                RegenerateCombinations(change);
            }
        }

        /// <summary>
        /// Each load goes to its own parent case. On failure trouble is the load that was refused.
        /// </summary>
        public void AddLoads<T>(IEnumerable<T> loads, Change change, out T trouble) where T : Load, new()
        {
            // Loads added before the refused one remain added; combinations are regenerated only
            // when every load went in.
            trouble = null;
            foreach (var load in loads)
            {
                Debugging.AssertCondition(AllLoadCases.Contains(load.Parent), "can't add load to unknown case");
                // Each load goes to the case its Parent names.
                load.Parent.AddLoad(load, change);
                if (change.ErrorMsg != null)
                {
                    trouble = load;
                    return;
                }
            }
            RegenerateCombinations(change);
        }

        public void ModifyLoad<T>(T original, T template, Change change) where T : Load, new()
        {
            LoadCase parentCase = original.Parent;
            Debugging.AssertObject(parentCase, "load case needed for ModifyLoad");
            Debugging.AssertCondition(AllLoadCases.Contains(parentCase), "can't modify load in unknown case.");
            // The parent case applies the change; combinations are not regenerated here.
            parentCase.ModifyLoad(original, template, change);
        }

        public void ModifyLoads<T>(ModificationSet<T> loads, Change change) where T : Load, new()
        {
            // Each case applies the modifications of its own loads.
            foreach (var caseGroup in loads.GroupBy(p => p.Original.Parent))
            {
                LoadCase parentCase = caseGroup.Key;
                Debugging.AssertCondition(AllLoadCases.Contains(parentCase), "can't modify load in unknown case.");
                // The pairs of one case are wrapped in their own modification set, and the first
                // error stops the remaining cases.
                parentCase.ModifyLoads(new ModificationSet<T>(caseGroup), change);
                if (change.ErrorMsg != null)
                {
                    return;
                }
            }
        }

        /// <summary>
        /// Each load is replaced by a scaled copy, all in one modification.
        /// </summary>
        public void ScaleLoads(IEnumerable<Load> loads, double factor, double increment, Change change)
        {
            Debugging.AssertObject(loads, "Loads passed to ScaleLoads");
            var changes = loads.Select(original =>
                               {
                                   // The original stays untouched; the clone is scaled and becomes
                                   // the template of the pair.
                                   var template = original.Clone();
                                   template.Scale(factor, increment);
                                   return ModificationPair.Create(original, template);
                               }).ToModificationSet();
            // All pairs are applied as one modification against the current loads.
            ManagingCollection.ModifyData(changes, change, Loads, "ScaleLoads", () => null);
        }

        /// <summary>
        /// Runs the load helper dialog, which adds its loads to the project itself; the
        /// combinations follow the cases afterwards.
        /// </summary>
        public void RunLoadHelper(Change change)
        {
            // When the helper is not installed nothing runs and the combinations are left as they
            // are.
            if (LoadHelper.IsInstalled)
            {
                LoadHelper.ShowDialog();
                RegenerateCombinations(change);
            }
        }

        /// <summary>
        /// Copies of the loads go onto the other objects, in the case of their source. A copy onto
        /// an object that already holds a load of the same class in that case is superimposed on
        /// it.
        /// </summary>
        public void CopyLoadsToOtherObjects(LoadToObjectCopier data, CancelTaskProgress progress, Change change, out bool wasSuperimposed)
        {
            Debugging.AssertObject(data, "data sent to LoadManager.CopyLoadsToOtherObjects");
            wasSuperimposed = false;

            var copies = new List<Load>();
            // Each copy set pairs a source load with the objects that receive copies; each copy
            // keeps the source load's case as its parent.
            copies.AddRange(data.NodeCopySets.SelectMany(set => set.Item2.Select(n => (Load)new NodeLoad(set.Item1, n) { Parent = set.Item1.Parent })));
            copies.AddRange(data.MemberCopySets.SelectMany(set => set.Item2.Select(m => (Load)new MemberLoad(set.Item1, m) { Parent = set.Item1.Parent })));
            copies.AddRange(data.PlateCopySets.SelectMany(set => set.Item2.Select(p => (Load)new PlateLoad(set.Item1, p) { Parent = set.Item1.Parent })));
            copies.AddRange(data.AreaCopySets.SelectMany(set => set.Item2.Select(a => (Load)new AreaLoad(set.Item1, a) { Parent = set.Item1.Parent })));
            copies.AddRange(data.AreaSideCopySets.SelectMany(set => set.Item2.Select(s => (Load)new AreaSideLoad(set.Item1, s) { Parent = set.Item1.Parent })));

            // The copies are added through AddCopies, which reports whether any copy landed on an
            // object that already had a load of the same class in that case.
            wasSuperimposed = AddCopies(copies, progress, change);
        }

        /// <summary>
        /// Copies of the loads go into each of the cases, on the same objects.
        /// </summary>
        public void CopyLoadsToOtherCases(IEnumerable<Load> loads, IEnumerable<LoadCase> toCases, CancelTaskProgress progress, Change change,
            out bool wasSuperimposed)
        {
            Debugging.AssertObject(toCases, "cases sent to LoadManager.CopyLoadsToOtherCases");
            var copies = new List<Load>();
            foreach (var toCase in toCases)
            {
                foreach (var load in loads)
                {
                    // For example two loads copied into three cases give six copies, each with its
                    // new case as parent.
                    var copy = load.Clone();
                    copy.Parent = toCase;
                    copies.Add(copy);
                }
            }
            wasSuperimposed = AddCopies(copies, progress, change);
        }

        /// <summary>
        /// Each copy is added to its case. A copy onto an object that already holds a load of the
        /// same class in that case is superimposed on it; the return value tells whether that
        /// happened.
        /// </summary>
        private bool AddCopies(IEnumerable<Load> copies, CancelTaskProgress progress, Change change)
        {
            bool wasSuperimposed = false;
            // Counts the copies for the progress display; callers pass lists, so counting them
            // does not repeat any work.
            var counter = new Counter(progress, "Copying loads", copies.Count());
            foreach (var copy in copies)
            {
                counter.CheckIn();
                // An invalid copy stops the add before it reaches its case.
                change.ErrorMsg = copy.IsValid();
                if (change.ErrorMsg != null)
                {
                    return wasSuperimposed;
                }

                LoadCase parentCase = copy.Parent;
                // The check runs before the add, so it only sees loads that were already in the
                // case, including copies added earlier in this loop.
                if (parentCase.Loads.Any(l => l.GetType() == copy.GetType() && l.DataElement == copy.DataElement))
                {
                    wasSuperimposed = true;
                }
                AddCopy(copy, parentCase, change);
                if (change.ErrorMsg != null)
                {
                    return wasSuperimposed;
                }
            }
            // Combinations are regenerated once, after all copies went in.
            RegenerateCombinations(change);
            return wasSuperimposed;
        }

        private static void AddCopy(Load copy, LoadCase parentCase, Change change)
        {
            switch (copy)
            {
                // Each branch gives AddLoad the copy's concrete type rather than Load.
                case NodeLoad nl: parentCase.AddLoad(nl, change); break;
                case MemberLoad ml: parentCase.AddLoad(ml, change); break;
                case PlateLoad pl: parentCase.AddLoad(pl, change); break;
                case AreaLoad al: parentCase.AddLoad(al, change); break;
                case AreaSideLoad sl: parentCase.AddLoad(sl, change); break;
                default: change.ErrorMsg = "Unknown load type to copy."; break;
            }
        }

        /// <summary>
        /// After the model has split the members, the loads of each original member are copied
        /// onto the new members that lie along it, each with the part of the load that falls on
        /// it, and the moving load cases take the new members in place of the original on their
        /// path. The stations name the split points of each case.
        /// </summary>
        public void SplitMembers(MemberSplitter splitter, VAModel model, IEnumerable<Load> loadsToSplit,
            IEnumerable<Tuple<MovingLoadCase, List<Point3D>>> movingLoadStations, Change change)
        {
            // The pieces are looked up among the members this change added, so the splitter must
            // already have added them to the change.
            var pieces = splitter.OriginalMembers.ToDictionary(m => m, m => Pieces(m, change.Added.OfType<Member>()));

            // Only member loads on split members are handled; the list is copied because adding
            // parts to the cases may change what loadsToSplit enumerates.
            foreach (var load in loadsToSplit.OfType<MemberLoad>().Where(l => pieces.ContainsKey(l.Member)).ToList())
            {
                LoadCase parentCase = load.Parent;
                foreach (var piece in pieces[load.Member])
                {
                    // Each piece is offered the load in order along the original member; pieces
                    // the load does not reach get nothing.
                    var part = PartOnPiece(load, piece.Item1, piece.Item2, piece.Item3);
                    if (part != null)
                    {
                        part.Parent = parentCase;
                        parentCase.AddLoad(part, change);
                        if (change.ErrorMsg != null)
                        {
                            return;
                        }
                    }
                }
            }

            // Each moving load case is handled once even when it appears in several station
            // entries.
            foreach (var movingCase in movingLoadStations.Select(s => s.Item1).Distinct().ToList())
            {
                var newCase = new MovingLoadCase(movingCase);
                // Each split member on the path is replaced by its ordered pieces and other
                // members stay. For example a path A, B with B split into B1 and B2 becomes A, B1,
                // B2.
                newCase.MovingLoadMembers = movingCase.MovingLoadMembers
                    .SelectMany(m => pieces.ContainsKey(m) ? pieces[m].Select(p => p.Item1) : new[] { m }).ToList();
                mMovingLoadCases.Modify(movingCase, newCase, change);
                if (change.ErrorMsg != null)
                {
                    return;
                }
            }
            RegenerateCombinations(change);
        }

        /// <summary>
        /// The new members that lie along the original, ordered from its first node, each with the
        /// distances of its ends from that node.
        /// </summary>
        private List<Tuple<Member, double, double>> Pieces(Member original, IEnumerable<Member> added)
        {
            // The criteria's nodal tolerance decides both whether a new member lies on the
            // original and whether its ends fall within its length.
            double tol = mCriteria.NodalTolerance;
            var result = new List<Tuple<Member, double, double>>();
            foreach (var member in added)
            {
                // Both nodes of the new member must lie within tolerance of the original segment.
                if (original.ShortestDistanceToSegment(member.Node1) < tol && original.ShortestDistanceToSegment(member.Node2) < tol)
                {
                    // Distances are measured from the original's first node, so the pair gives the
                    // piece's span along the original.
                    double d1 = original.Node1.DistanceTo(member.Node1);
                    double d2 = original.Node1.DistanceTo(member.Node2);
                    if (d1 > -tol && d2 > -tol && d1 < original.Length + tol && d2 < original.Length + tol)
                    {
                        // The smaller distance comes first, so a piece drawn in reverse is stored
                        // the same way. For example a member from 4 to 0 along a member of length
                        // 10 gives the span 0 to 4.
                        result.Add(Tuple.Create(member, Math.Min(d1, d2), Math.Max(d1, d2)));
                    }
                }
            }
            // Ordering by the start distance puts the pieces in order along the original member.
            return result.OrderBy(p => p.Item2).ToList();
        }

        /// <summary>
        /// The part of a member load that falls between start and end along the original member,
        /// as a load on the piece, with the magnitudes interpolated at its ends. Null when no part
        /// of the load lies on the piece.
        /// </summary>
        private static MemberLoad PartOnPiece(MemberLoad load, Member piece, double start, double end)
        {
            double loadStart = load.StartOffset;
            double loadEnd = load.EndOffset;
            // The test reads as: start before the piece, or at or past its end unless the piece
            // reaches the end of the member. For a member of length 10 split at 4, a point at 4
            // goes to the second piece at offset 0, and a point at 10 stays on the second piece at
            // offset 6.
            if (load.LoadType == MemberLoadType.SinglePoint)
            {
                // A point load at a split point goes to the piece that starts there.
                if (loadStart < start || loadStart >= end && !(end >= load.Member.Length && loadStart <= end))
                {
                    return null;
                }
                var point = new MemberLoad(load, piece) { IsFullLength = false };
                // The offset is measured from the start of the piece rather than the original
                // member.
                point.StartOffset = loadStart - start;
                return point;
            }

            // The part covers where the load's span overlaps the piece; a span that only touches
            // the piece gives null.
            double from = Math.Max(loadStart, start);
            double to = Math.Min(loadEnd, end);
            if (to <= from)
            {
                return null;
            }
            // A linear load is interpolated along the original offsets. For example 2 at 0 rising
            // to 12 at 10 gives 6 at offset 4; a span with no length keeps its start magnitude.
            Func<double, double> magnitude = x => loadEnd > loadStart
                ? load.StartMagnitude + (load.EndMagnitude - load.StartMagnitude) * (x - loadStart) / (loadEnd - loadStart)
                : load.StartMagnitude;
            var part = new MemberLoad(load, piece) { IsFullLength = false };
            // For that load on a piece from 4 to 10, the part runs from offset 0 to 6 on the piece
            // with magnitudes 6 and 12.
            part.StartOffset = from - start;
            part.EndOffset = to - start;
            part.StartMagnitude = magnitude(from);
            part.EndMagnitude = magnitude(to);
            return part;
        }

        /// <summary>
        /// The cases of the other project join this one: a service case with the name of one of
        /// ours brings its loads into ours, the others come in as new cases. Each load goes onto
        /// the object of this model that has the name and type of its own object. A custom
        /// combination named like one of our cases takes the next free name.
        /// </summary>
        public void Merge(IReadonlyLoadManager other, VAModel model, Change change, CancelTaskProgress progress)
        {
            // The model's objects are read once and searched for every load of the other project.
            var objects = model.AllSelectableObjects.ToList();
            foreach (var otherCase in other.ServiceCases)
            {
                // Cases are matched by exact name; an unmatched case is copied and added, and its
                // loads then follow like those of a matched case.
                var ownCase = mServiceCases.FirstOrDefault(sc => sc.Name == otherCase.Name);
                if (ownCase == null)
                {
                    ownCase = new ServiceCase(otherCase);
                    Add(ownCase, change);
                    if (change.ErrorMsg != null)
                    {
                        return;
                    }
                }

                var copies = new List<Load>();
                foreach (var load in otherCase.Loads)
                {
                    // An object matches when its type and its name both equal those of the load's
                    // object in the other project.
                    var element = objects.FirstOrDefault(o => o.GetType() == load.DataElement.GetType() && o.Name == load.DataElement.Name);
                    // The first load with no object to go on stops the merge with an error.
                    var copy = element == null ? null : CopyOnto(load, element);
                    if (copy == null)
                    {
                        change.ErrorMsg = $"The load {load.Name} of {otherCase.Name} has no object to go on.";
                        return;
                    }
                    copy.Parent = ownCase;
                    copies.Add(copy);
                }
                // The loads of each case are added through AddCopies, so loads on an object that
                // already had one of the same class are superimposed.
                AddCopies(copies, progress, change);
                if (change.ErrorMsg != null)
                {
                    return;
                }
            }

            // Only custom combinations are merged, and one with the same name as one of our custom
            // combinations is not brought in.
            foreach (var combo in other.FactoredCombinations.Where(c => c.IsCustom && !mCustomCombinations.Any(own => own.Name == c.Name)).ToList())
            {
                // The name is kept unless any case or combination here already uses it, in which
                // case the next free name is taken.
                var newCombo = new FactoredCombination(NextName(combo.Name, false), "Custom", combo.CombinationType, false, combo.IncludeInAnalysis);
                foreach (var pair in combo.CasesAndFactors)
                {
                    // Cases are found by name among ours, which after the loop above include one
                    // for every service case of the other project.
                    newCombo.AddServiceCase(mServiceCases.First(sc => sc.Name == pair.Key.Name), pair.Value);
                }
                InternalAdd(newCombo, change);
                if (change.ErrorMsg != null)
                {
                    return;
                }
            }
            // The code and service case combinations are rebuilt for the merged cases.
            RegenerateCombinations(change);
        }

        private static Load CopyOnto(Load load, StructureObject element)
        {
            switch (load)
            {
                // The element was matched on the type of the load's own object, so each cast gets
                // the object type its load expects.
                case NodeLoad nl: return new NodeLoad(nl, (Node)element);
                case MemberLoad ml: return new MemberLoad(ml, (Member)element);
                case PlateLoad pl: return new PlateLoad(pl, (Plate)element);
                case AreaLoad al: return new AreaLoad(al, (Area)element);
                case AreaSideLoad sl: return new AreaSideLoad(sl, (AreaSide)element);
                default: return null;
            }
        }

        /// <summary>
        /// Adds the loads of another project whose model was added to this one; its cases are
        /// merged into ours by name.
        /// </summary>
        public void Add(IReadonlyLoadManager other, VAModel model, Change change, CancelTaskProgress progress)
        {
            // Goes through Merge, so the cases are matched by name and the loads placed on objects
            // found by name and type.
            Merge(other, model, change, progress);
        }
        #endregion

        #region Case collections
        private class CaseCollection<T> : ManagingCollection<T> where T : BaseData, new()
        {
            private readonly string mDefaultPrefix;

            public CaseCollection(string typeName, string defaultPrefix) : base(typeName)
            {
                mDefaultPrefix = defaultPrefix;
            }

            /// <summary>
            /// The prefix given to the constructor is what the base collection uses for new names
            /// of this case type.
            /// </summary>
            protected override string DefaultPrefix => mDefaultPrefix;
        }

        private class ServiceCaseCollection : CaseCollection<ServiceCase>
        {
            public ServiceCaseCollection() : base("Service Case", "Service Case")
            {
            }

            public override void Modify(ServiceCase original, ServiceCase template, Change change)
            {
                // A case cannot change between generated and user defined through a modify; this
                // runs for every service case change.
                if (original.IsUserDefined != template.IsUserDefined)
                {
                    change.ErrorMsg = "A generated service case can not become user defined.";
                    return;
                }
                base.Modify(original, template, change);
            }
        }
        #endregion
    }
}
