namespace IXRARIX.VisualAnalysis.Data.Design
{
    using System;
    using System.Collections.Generic;
    using System.Collections.Immutable;
    using System.Linq;
    using System.Threading;
    using System.Threading.Tasks;

    using IXRARIX.Core.Engineering;
    using IXRARIX.Core.Engineering.Plate;
    using IXRARIX.Core.Interfaces;
    using IXRARIX.Core.Licensing;
    using IXRARIX.Core.Pipeline;
    using IXRARIX.Core.Utility;
    using IXRARIX.Data.Load;
    using IXRARIX.Data.Materials;
    using IXRARIX.Data.Shapes;
    using IXRARIX.Design.Members;
    using IXRARIX.Design.Members.Concrete;
    using IXRARIX.Design.Members.Generic;
    using IXRARIX.Design.Members.KFactors;
    using IXRARIX.Design.Members.Model;
    using IXRARIX.Design.Members.Results;
    using IXRARIX.Design.Members.Steel;
    using IXRARIX.Design.Model;
    using IXRARIX.Design.Plates;
    using IXRARIX.Design.Plates.Concrete;
    using IXRARIX.Design.Plates.Model;
    using IXRARIX.Design.Plates.Results;
    using IXRARIX.Design.Results;
    using IXRARIX.FEA;
    using IXRARIX.VisualAnalysis.Data.Results;
    using IXRARIX.VisualAnalysis.Data.Structure;
    using IXRARIX.VisualAnalysis.Data.Loads;

    using MemberModel = IXRARIX.Design.Members.Model;
    using PlateModel = IXRARIX.Design.Plates.Model;
    using CheckPoint = IXRARIX.Design.Plates.Results.CheckPoint;

    using static IXRARIX.Core.Engineering.Plate.IPlateExtensions;
    using static IXRARIX.Core.Utility.DoubleUtility;
    using static IXRARIX.Core.Utility.FunctionalExtensions;
    using static IXRARIX.Core.Utility.MoreLinq;
    using static IXRARIX.Design.Members.Model.MemberDemands;
    using static IXRARIX.Design.Members.ParameterFactory;
    using static IXRARIX.Design.Results.IDesignCheckExtensions;

    /// <summary>
    /// This is the entry point for design from the visual analysis layer.
    /// The methods of this class are longer running.
    /// </summary>
    public partial class DesignController
    {
        private readonly Members mMember;
        private readonly PlateController mPlate;
        private readonly DesignInput mInput;
        private readonly CancellationToken mCancel;
        private readonly EventTaskProgress mProgress;

        // The number of threads used for parallel checks.
        private static readonly int Parallelism = Math.Max(1, 2 * Environment.ProcessorCount / 3);

        /// <summary>
        /// Validates a single design group given by the user (in the UI for now).
        /// </summary>
        /// <param name="group">The group to validate.</param>
        /// <returns>Null if valid, otherwise an error message describing what is wrong with the argument.</returns>
        public static string Validate(DesignGroup group)
        {
            return Members.Validate(group);
        }

        /// <summary>
        /// Checks if a single member could be added to the design group without making it invalid.
        /// </summary>
        /// <param name="group">The group to check.</param>
        /// <param name="member">The member to add tentatively.</param>
        /// <returns>True if the member could be added to the group without making it invalid.</returns>
        public static bool IsValidWith(DesignGroup group, DesignMember member)
        {
            return Members.IsValidWith(group, member);
        }

        /// <summary>
        /// An asynchronous method that gets the member optimization results.
        /// </summary>
        /// <param name="group">The group to optimize.</param>
        /// <param name="parameters">The optimization parameters to use.</param>
        /// <param name="toReturn">How many results to return, or null for all possible.</param>
        /// <returns>The optimized results.</returns>
        public Task<OptimizationResultSet> OptimizeAsync(DesignGroup group, ISectionSearchParameters parameters, int? toReturn)
        {
            return Run(() => mMember.Optimize(group, parameters, toReturn));
        }

        /// <summary>
        /// An asynchronous method that gets the member optimization results for all groups.
        /// </summary>
        /// <param name="globalProgress">The progress object to increment with each group optimized.</param>
        /// <returns>The optimized results.</returns>
        public Task<IReadOnlyList<GroupOptimization>> OptimizeAllAsync(TaskProgress globalProgress)
        {
            return Run(() => mMember.OptimizeAll(globalProgress));
        }

        /// <summary>
        /// Determines if the type of design is supported at the VA level.
        /// </summary>
        /// <param name="type">The type of design.</param>
        /// <returns>True if supported.</returns>
        public static bool IsSupported(MemberDesignType type)
        {
            // Generic design needs the advanced level. Other types are accepted unless the licence
            // is limited to 2D design, and then only the types that have a 2D model pass.
            return type == MemberDesignType.Generic ? LicenseeInformation.VAHasAdvanced :
                                                      !LicenseeInformation.VAHas2DDesign || SupportedIn2D(type);
        }

        // Only steel and wood currently have a 2D model.
        private static bool SupportedIn2D(MemberDesignType type)
        {
            return type == MemberDesignType.Wood || type == MemberDesignType.Steel;
        }

        /// <summary>
        /// Determines if a plate could be checked, given a set of design parameters.
        /// </summary>
        /// <param name="parameters">The parameters to check.</param>
        /// <param name="plate">The plate to check.</param>
        /// <returns>True if the plate could be checked.</returns>
        public static bool CouldCheckPlate(ConcreteSlabParameterBuilder parameters, DesignPlate plate)
        {
            return ValidWithPlate(parameters, plate) == null;
        }

        /// <summary>
        /// Checks if concrete slab parameters are valid together with a plate.
        /// </summary>
        /// <param name="parameters">The parameters to check.</param>
        /// <param name="plate">The plate to test with.</param>
        /// <returns>Null if valid, otherwise an error message.</returns>
        public static string ValidWithPlate(ConcreteSlabParameterBuilder parameters, DesignPlate plate)
        {
            return PlateController.ValidTogether(parameters, plate);
        }

        internal DesignController(DesignInput input, EventTaskProgress progress, CancellationToken checkCancel)
        {
            Debugging.AssertObject(input, $"{nameof(input)} sent to {nameof(DesignController)}");
            Debugging.AssertObject(progress, $"{nameof(progress)} sent to {nameof(DesignController)}");
            Debugging.AssertObject(checkCancel, $"{nameof(checkCancel)} sent to {nameof(DesignController)}");
            mMember = new Members(input, progress, checkCancel);
            mPlate = new PlateController(input, progress, checkCancel);
            mInput = input;
            mCancel = checkCancel;
            mProgress = progress;
        }

        // Checks all chosen members/plates.
        internal DesignResult CheckAll()
        {
            IReadOnlyList<MemberCheckInfo> members;
            IReadOnlyList<PlateCheckInfo> plates;

            if (!LicenseeInformation.VAHasDesign)
            {
                // Below the design level every member and plate still gets an entry, each carrying
                // the same licence message, so callers see one result per object.
                members = mMember.AllFail("Design checks are not supported by your license level.");
                plates = mPlate.AllFail("Design checks are not supported by your license level.");
            }
            else if (mInput.AnalysisResults.Any(r => r.Scale < 1))
            {
                return new DesignResult(new PipelineError("Design checks can only proceed with fully converged results."));
            }
            else
            {
                members = mMember.CheckMembers();
                plates = mPlate.Check();
                // The member message is written first and the plate message second, to the same
                // property; whatever reads the progress object decides whether both are seen.
                mProgress.LogMessage = LogMsg(members, "member");
                mProgress.LogMessage = LogMsg(plates, "plate");
            }

            // Warnings are taken from the same lists that are returned, so the summary counts
            // always match the checks the caller receives.
            return new DesignResult(members, plates, Warnings(members, plates));
        }

        /// <summary>
        /// Calculates reinforcing using constraints on the reinforcing.
        /// </summary>
        /// <param name="designMesh">The plate mesh to design.</param>
        /// <param name="searchParams">The search parameters to use.</param>
        /// <param name="initialReinforcing">The initial reinforcing to use.</param>
        /// <returns>A task to asynchronously perform the design and checks.</returns>
        public Task<Tuple<ISlabReinforcement, IReadOnlyList<ConcretePlateCheck>>> AsyncDesignReinforcement(
            DesignMesh designMesh,
            SlabOptimizationSettings searchParams,
            ISlabReinforcement initialReinforcing)
        {
            return mPlate.AsyncDesignReinforcement(designMesh, searchParams, initialReinforcing);
        }

        // Make the parent object for results maps, etc.
        private static DemandParent MakeParent(ResultCase result)
        {
            // Only factored combinations and superposition cases become parents. Combination
            // entries with a zero factor or an empty case are dropped, so they never reach
            // demands. Any other parent type yields null, and callers skip result cases with a
            // null parent.
            return result.Parent is FactoredCombination f ?
                new ParentCombination(result.FullName,
                                      result.Tag,
                                      f.IsSeismicOS,
                                      f.LLReductionFactor,
                                      f.DeflectionType,
                                      f.CombinationType,
                                      f.IsConstruction,
                                      f.CasesAndFactors
                                       .Where(kvp => !IsZero(kvp.Value) && !kvp.Key.IsEmpty)
                                       .Select(kvp => new CombinationCase(kvp.Key.ID, kvp.Key.LoadSource, kvp.Value))) :
                result.Parent is ResultSuperpositionCase s ?
                new DemandParent(result.FullName, result.Tag, false, s.IsSeismicOverstrength, false, null, DeflectionCaseType.Other, s.DesignType, false) : null;
        }

        // Run an operation asynchronously
        private async Task<T> Run<T>(Func<T> todo) where T : class
        {
            try
            {
                // The token is passed to Task.Run only to stop the work from starting.
                // Cancellation after that depends on the inner code watching the same token.
                return await Task.Run(todo, mCancel);
            }
            catch (OperationCanceledException)
            {
                // On cancellation the caller gets null instead of an exception, which is why T is
                // limited to reference types.
                return null;
            }
        }

        // Warnings by type.
        private IEnumerable<string> Warnings(IReadOnlyList<MemberCheckInfo> memberResults,
                                             IReadOnlyList<PlateCheckInfo> plateResults)
        {
            IEnumerable<string> warnings = TypeWarnings(memberResults, "member")
                                            .Concat(TypeWarnings(plateResults, "plate"))
                                            .Where(w => w != null);

            // All non-null messages are joined by spaces into a single string, with a closing
            // pointer to further details. For example, "3 members have errors." plus "1 plate has
            // a warning." becomes one line. With no messages at all, nothing is returned, not even
            // the closing pointer.
            return warnings.Any() ? warnings.Append("See fly-by information or a design report for details.")
                                             .Map(w => string.Join(" ", w))
                                             .SequenceOne()
                                 : Enumerable.Empty<string>();
        }

        // Warnings by type.
        private static IEnumerable<string> TypeWarnings(IEnumerable<IDesignCheck> checks,
                                                        string type)
        {
            // Each call yields two entries, errors first, and either may be null when its count is
            // zero; the caller filters the nulls out.
            yield return Errors(checks, type);
            yield return Warnings(checks, type);
        }

        // Log messages by type.
        private static string LogMsg(IEnumerable<IDesignCheck> checks, string type)
        {
            return Print(checks, c => true, count => $"Completed design checks for {count} {type}s.", $"Completed design checks for 1 {type}.");
        }

        // Warning messages by type.
        private static string Warnings(IEnumerable<IDesignCheck> checks, string type)
        {
            return Print(checks, c => c.HasWarning(), count => $"{count} {type}s have warnings.", $"1 {type} has a warning.");
        }

        // Error messages by type.
        private static string Errors(IEnumerable<IDesignCheck> checks, string type)
        {
            return Print(checks, c => c.HasError(), count => $"{count} {type}s have errors.", $"1 {type} has an error.");
        }

        // Print the proper number and plurality of errors or warnings in a category or return null
        private static string Print<T>(IEnumerable<T> items,
                                       Func<T, bool> predicate,
                                       Func<int, string> plural,
                                       string singular)
        {
            // A null sequence counts as zero, so Print returns null for it rather than throwing.
            int count = items?.Count(predicate) ?? 0;
            // Zero gives null, one gives the singular text, and anything larger goes through the
            // plural formatter. For example, 2 gives "2 members have errors."
            return count == 0 ? null : count == 1 ? singular : plural(count);
        }

        // Combines member checks with parameters, etc.
        private partial class Members
        {
            // The object that contains the VA model.
            private readonly DesignInput mInput;

            // The results cases that we will be checking.
            private readonly ImmutableArray<DesignResultCase> mResults;

            // A cache used to save time if recalculating.  Not all items of a cache are known a priori if running in parallel.
            private readonly ImmutableDictionary<int, MemberCheckInfo> mLast;

            // The progress to update.
            private readonly EventTaskProgress mProgress;

            // A helper object that returns whether or not the operation is to be cancelled.
            private readonly CancellationToken mCheckCancel;

            public Members(DesignInput input, EventTaskProgress progress, CancellationToken checkCancel)
            {
                Debugging.AssertObject(input, $"{nameof(input)} sent to DesignController.Members");
                Debugging.AssertObject(progress, $"{nameof(progress)} sent to DesignController.Members");
                Debugging.AssertObject(checkCancel, $"{nameof(checkCancel)} sent to DesignController.Members");
                mInput = input;
                mProgress = progress;
                mCheckCancel = checkCancel;
                // The cache is keyed by member ID. A missing cache leaves this field null, and
                // Last treats that as a miss. Duplicate IDs in the cache would make
                // ToImmutableDictionary throw.
                mLast = input.MemberCache?.ToImmutableDictionary(i => i.Check.MemberID, i => i);
                // Result cases are wrapped once here so that every member reuses the same parents
                // and result dictionaries.
                mResults = input.AnalysisResults.Select(rc => new DesignResultCase(rc)).ToImmutableArray();
            }

            // Do the member checks in parallel.
            public List<MemberCheckInfo> CheckMembers()
            {
                try
                {
                    Return<KModel> kModel = GetKModel();
                    // If the K factors cannot be built, every member in every group fails with
                    // that error and no group is transformed.
                    return kModel.Error != null ? AllFail(kModel.Error) :
                        GetTransformedGroups(kModel).ToList().Map(groups => Check(groups));
                }
                catch (OperationCanceledException e)
                {
                    // Cancellation is rethrown so it reaches the caller, instead of being turned
                    // into a failure message by the general handler below. Note that "throw e"
                    // resets the stack trace.
                    throw e;
                }
                catch (Exception e)
                {
                    // Any other exception turns into a failure for every member in every group,
                    // not only for the group that threw.
                    return AllFail($"Member design failed: {e.Message}.");
                }
            }

            // Map all valid design groups to design level.
            private IEnumerable<TransformedGroup> GetTransformedGroups(KModel kModel)
            {
                // Empty and disabled groups are skipped completely, so their members get no entry
                // in the results.
                return mInput.DesignGroups
                             .Where(group => group.Any() && group.Parameters.Enabled)
                             .Select(group => TransformGroup(group, kModel, mInput.DesignGroups.Sum(g => g.Count)));
            }

            // Convenience method to return all members to check from all groups.
            // Allows reordering to spread the load.
            private IEnumerable<Input> GetInput(IEnumerable<TransformedGroup> groups)
            {
                // Groups with no parameters, meaning groups that failed as a whole, are left out
                // here; their members come back through Errors instead.
                return groups.Where(group => group.AnyToCheck)
                             .SelectMany(group => group.ToCheck.Select(member => new Input(member, group.Parameters)));
            }

            // Do the checks (in parallel if there is no cold-formed steel).
            private List<MemberCheckInfo> Check(IEnumerable<TransformedGroup> groups)
            {
                // Checked results come first and transformation errors follow, so the output order
                // does not match the group order.
                return Check(GetInput(groups).ToList())
                       .Concat(groups.SelectMany(g => g.Errors).Select(ErrorInfo)).ToList();
            }

            // Do the checks (in parallel if CFS is not required).
            private List<MemberCheckInfo> Check(IReadOnlyList<Input> toCheck)
            {
                // If any group in the model is cold-formed, every member is checked serially,
                // including members of other design types.
                return HaveCFS ? CheckSerial(toCheck) : CheckParallel(toCheck);
            }

            // Do the checks in parallel.
            private List<MemberCheckInfo> CheckParallel(IReadOnlyList<Input> toCheck)
            {
                mProgress.ProgressMessage = "Member Design Checks";
                mProgress.ProgressFraction = 0;
                object locker = new object();

                // PLINQ does not keep input order without AsOrdered, so results come back in no
                // fixed order. Cancellation surfaces as an OperationCanceledException, which
                // CheckMembers rethrows.
                return toCheck.AsParallel().WithDegreeOfParallelism(Parallelism).WithCancellation(mCheckCancel)
                              .Select(input =>
                              {
                                  // The progress object is shared by all worker threads, so each
                                  // increment is made under the lock. The count passed is the
                                  // total the progress is measured against.
                                  lock (locker)
                                  {
                                      // Progress moves forward before the check runs, so it
                                      // reaches 100% when the last check starts, not when it
                                      // finishes.
                                      mProgress.IncrementProgress(toCheck.Count);
                                  }

                                  return Check(input);
                              }).ToList();
            }

            // Do the checks one at a time.
            private List<MemberCheckInfo> CheckSerial(IReadOnlyList<Input> toCheck)
            {
                mProgress.ProgressMessage = "Member Design Checks";
                mProgress.ProgressFraction = 0;

                return toCheck.Select(input =>
                {
                    mProgress.IncrementProgress(toCheck.Count);

                    return Check(input);
                }).ToList();
            }

            // Are there any cold-form design groups.
            private bool HaveCFS => mInput.DesignGroups.Any(dg => dg.Parameters.DesignType == MemberDesignType.ColdForm);

            // Do the actual check.
            private MemberCheckInfo Check(Input input)
            {
                // A valid cached check is reused as it is. Otherwise a new check runs, and it is
                // still wrapped with the current member and parameters.
                return new MemberCheckInfo(Last(input)?.Check ?? MemberChecker.Check(input.Member, input.Parameters, mCheckCancel), input.Member, input.Parameters);
            }

            // If we have done this check before, reuse those results rather than recalculating.
            private MemberCheckInfo Last(Input input)
            {
                // A miss in the lookup gives null, and so does a cache that was never built.
                MemberCheckInfo last = mLast?.TryGetExpression(input.Member.ID);

                // The cache is reused only when the stored member and parameters are present and
                // equal to the current ones. Entries built from error results have a null member,
                // so they are always checked again.
                return last != null && last.Member != null && last.Parameters != null &&
                       last.Member.CacheEquals(input.Member) && last.Parameters.Equals(input.Parameters) ? last : null;
            }

            // Optimize all groups.
            public IReadOnlyList<GroupOptimization> OptimizeAll(TaskProgress globalProgress)
            {
                List<GroupOptimization> result = new List<GroupOptimization>();
                foreach (DesignGroup group in mInput.DesignGroups)
                {
                    globalProgress.ProgressMessage = group.Name;
                    result.Add(Optimize(group));
                    // The progress total is the number of groups. Count() enumerates the groups
                    // again on every pass.
                    globalProgress.IncrementProgress(mInput.DesignGroups.Count()); // Loops on later groups.
                }

                return result;
            }

            // Optimize a single group.
            private GroupOptimization Optimize(DesignGroup group)
            {
                try
                {
                    // This group could have been set to a valid non-optimized parameters before being optimized.
                    string validity = group.ValidateForOptimization();
                    if (validity != null)
                    {
                        return new GroupOptimization(group.Name, validity);
                    }

                    ISectionSearchParameters search = group.InitializeOptimization();

                    // It would definitely make sense to let the user try from results 2..10 etc, if we let the alterations be retained, which they aren't.
                    OptimizationResultSet checks = Optimize(group, search, 1);

                    if (checks.Error != null)
                    {
                        return new GroupOptimization(group.Name, checks.Error);
                    }
                    else if (!checks.Results.Any())
                    {
                        // An empty result set with no error means no section met the demands.
                        return new GroupOptimization(group.Name, "Demands could not be satisfied");
                    }

                    // The top result is in 0th element.
                    return new GroupOptimization(group.Name, checks.Results[0].Section, search);
                }
                catch (Exception e)
                {
                    return new GroupOptimization(group.Name, $"Optimization Failed: {e.Message}");
                }
            }

            /// <summary>
            /// Get all the possible optimization results.
            /// </summary>
            /// <param name="group">The group to optimize.</param>
            /// <param name="search">The search parameters to use for optimization</param>
            /// <param name="toReturn">How many results to return, or null for all possible ones</param>
            /// <returns>The all checked sections and times and error conditions.</returns>
            public OptimizationResultSet Optimize(DesignGroup group, ISectionSearchParameters search, int? toReturn)
            {
                Debugging.AssertObject(group, $"{nameof(group)} sent to {nameof(Optimize)}");
                Debugging.AssertObject(search, $"{nameof(search)} sent to {nameof(Optimize)}");
                // A null value passes this check, because the comparison is false; null means
                // "return all". Zero and negative values do not pass.
                Debugging.AssertCondition(!(toReturn < 1), $"{nameof(toReturn)} sent to {nameof(Optimize)}");
                try
                {
                    string searchValidity = search.IsValid();
                    if (searchValidity != null)
                    {
                        return new OptimizationResultSet(searchValidity);
                    }

                    // Optimize(group) above also validates the group; this call covers direct
                    // callers of this overload.
                    string groupValidity = group.ValidateForOptimization();
                    if (groupValidity != null)
                    {
                        return new OptimizationResultSet(groupValidity);
                    }

                    Return<KModel> kModel = GetKModel();

                    if (kModel.Error != null)
                    {
                        return new OptimizationResultSet(kModel.Error);
                    }
                    else if (!group.Any())
                    {
                        return new OptimizationResultSet("Cannot optimize an empty group.");
                    }

                    TransformedGroup transformed = TransformGroup(group, kModel, group.Count);
                    // Any member error stops the optimization, and that error becomes the result.
                    string error = transformed.FirstError; // Don't give up if errors, but use them in our results later.
                    if (error != null)
                    {
                        return new OptimizationResultSet(error);
                    }

                    var parameters = transformed.Parameters;
                    // The override is applied only when it differs from the group's own
                    // constraints. Its validity is checked before it replaces them.
                    if (search.SizeConstraintOverride != null && search.SizeConstraintOverride != parameters.SizeConstraints)
                    {
                        // This really should only happen from the TB, so no progress check for this optimization.
                        // Obviously this is inefficient, but ensures a consistent API.
                        string constraintError = search.SizeConstraintOverride.IsValid();
                        if (constraintError != null)
                        {
                            return new OptimizationResultSet(constraintError);
                        }
                        // WithSize returns a new parameter set, and the parameters stored on the
                        // transformed group are not changed.
                        parameters = parameters.WithSize(search.SizeConstraintOverride);
                    }

                    return new OptimizationResultSet(Optimize(transformed.ToCheck, parameters, search, toReturn));
                }
                catch (Exception e)
                {
                    return new OptimizationResultSet($"Optimization of group {group.Name} failed: {e.Message}.");
                }
            }

            // Optimize the given members.
            private IReadOnlyList<OptimizationResult> Optimize(
                IEnumerable<MemberModel.DesignMember> members,
                DesignParameters parameters,
                ISectionSearchParameters options,
                int? toReturn)
            {
                return PickOptimizeFunc(toReturn)(members, parameters, options);
            }

            // Get the correct optimization method to use.
            private OptimizeFunc PickOptimizeFunc(int? toReturn)
            {
                // A null count means every candidate section is checked. A number uses the
                // optimizer that stops after that many results.
                return toReturn == null ? CheckAll() : Optimize(toReturn.Value);
            }

            // Save time if we only want one result.
            private OptimizeFunc Optimize(int toReturn)
            {
                return (m, p, o) => MemberOptimization.Optimize(o, m, p, toReturn, mProgress, mCheckCancel);
            }

            // Check all geometries.
            private OptimizeFunc CheckAll()
            {
                return (m, p, o) => MemberOptimization.CheckAll(o, m, p, mProgress, mCheckCancel);
            }

            // Transform a group for design.
            private TransformedGroup TransformGroup(DesignGroup group, KModel kModel, int totalMembers)
            {
                string progress = $"Transforming group {group.Name} for design.";
                mProgress.ProgressMessage = progress;

                // Don't even try if there are major issues.
                string error = ValidateGroupOnly(group) ?? ValidateLevel(group);
                if (error != null)
                {
                    IncTransformProgress(group.Count, totalMembers);
                    return new TransformedGroup(SetError(group, error));
                }

                // The live load reduction must be one of the project's factors. A group with no
                // reduction always passes.
                string groupLLR = ValidateLLR(group);
                if (groupLLR != null)
                {
                    IncTransformProgress(group.Count, totalMembers);
                    return new TransformedGroup(SetError(group, groupLLR));
                }

                // Try to map to the design level.
                Return<DesignParameters> parameters = MakeParameters(group.Parameters);
                if (parameters.Error != null)
                {
                    IncTransformProgress(group.Count, totalMembers);
                    return new TransformedGroup(SetError(group, parameters.Error));
                }

                // This is just to collect errors that happen late and are thus encased in a TransformedGroup.
                // Members that fail this process should simply not be returned.
                List<MemberCheck> extras = new List<MemberCheck>();

                // The valid members to check.
                List<MemberModel.DesignMember> toCheck = new List<MemberModel.DesignMember>();

                // Try to map each member.
                foreach (DesignMember member in group)
                {
                    // Cancellation is checked once per member, so a large group can be stopped
                    // part way through.
                    mCheckCancel.ThrowIfCancellationRequested();
                    IncTransformProgress(1, totalMembers);
                    Return<MemberModel.DesignMember> mapped = MakeMember(member, group.Parameters, kModel);
                    if (mapped.Error != null)
                    {
                        extras.Add(new MemberCheck(member.ID, mapped.Error));
                    }
                    else
                    {
                        toCheck.Add(mapped);
                    }
                }

                // The constructor asserts that at least one member is either checked or in error.
                // Skipped empty groups never reach this point.
                return new TransformedGroup(parameters, toCheck, extras);
            }

            // Increment progress amounts.
            private void IncTransformProgress(int times, int total)
            {
                // Advances the progress once per member. For example, 3 steps toward a total of 40
                // members.
                Enumerable.Range(0, times).Tee(() => mProgress.IncrementProgress(total));
            }

            // Ensure that the live load reduction option is valid
            private string ValidateLLR(DesignGroup group)
            {
                // With no reduction set, the reduction check is skipped.
                return !group.Parameters.LiveLoadReduction.HasValue || mInput.LiveLoadReductions.Contains(group.Parameters.LiveLoadReduction.Value)
                        ? null : "The selected live load reduction factor is not included in the project.";
            }

            // Map to the design level for the parameters part of things.
            private Return<DesignParameters> MakeParameters(ParametersBuilder parameters)
            {
                try
                {
                    // The builder is validated first, and the immutable result is validated again,
                    // because the two checks can catch different problems.
                    string fromBuilder = parameters.IsValid();
                    if (fromBuilder != null)
                    {
                        return fromBuilder;
                    }
                    var final = parameters.ToImmutable();
                    fromBuilder = final.IsValid();
                    return fromBuilder != null ? (Return<DesignParameters>)fromBuilder : final;
                }
                catch (IXRARIXException e)
                {
                    return $"Failed to create design parameters: {e.Message}";
                }
            }

            // Map to the design level for the member part of things.
            private Return<MemberModel.DesignMember> MakeMember(DesignMember member, ParametersBuilder parameters, KModel kModel)
            {
                try
                {
                    string validity = Validate(parameters, member);
                    if (validity != null)
                    {
                        return validity;
                    }

                    // Validation, bracing, material, K factors and demands run in that order, and
                    // the first error found is the one reported for the member.
                    Return<Bracing> bracing = Bracing(member, parameters);
                    if (bracing.Error != null)
                    {
                        return bracing.Error;
                    }

                    Return<Material> material = Material(parameters, member.Material);
                    if (material.Error != null)
                    {
                        return material.Error;
                    }

                    // The K factors come from the frame model by member ID. They are looked up
                    // even when the demands fail afterwards.
                    KPair k = kModel.K(member.Member.ID, parameters.Ky, parameters.Kz);
                    Return<IEnumerable<MemberDemands>> demands = Demands(member);

                    return demands.Error != null ? demands.Error : MakeMember(member, material, bracing, k, demands.Item);
                }
                catch (IXRARIXException e)
                {
                    return $"Failed to map member {member.Name} to the design level: {e.Message}";
                }
            }

            private MemberModel.DesignMember MakeMember(
                DesignMember member,
                Material material,
                Bracing bracing,
                KPair k,
                IEnumerable<MemberDemands> demands)
            {
                return new MemberModel.DesignMember(
                    member.ID,
                    material,
                    member.Section,
                    member.Length,
                    member.Member.TaperData as IDesignTaper,
                    bracing,
                    k,
                    member.Member.FramingType,
                    demands);
            }

            // Map the member material.
            private static Return<Material> Material(ParametersBuilder parameters, Material current)
            {
                try
                {
                    Material final = parameters.MakeDesignMaterial(current);
                    string fromDesignMaterial = final.IsValid();
                    return fromDesignMaterial != null ? (Return<Material>)fromDesignMaterial : final;
                }
                catch (IXRARIXException e)
                {
                    return $"Material override failed: {e.Message}";
                }
            }

            // Map input data on length bracing to the design level type.
            private Return<Bracing> Bracing(DesignMember member, ParametersBuilder parameters)
            {
                try
                {
                    // Bracing is built from the member's length and its own mesh results.
                    return parameters.Bracing.ToMemberBracing(member.Length, mInput.MemberMeshResults.Results(member.Member.ID));
                }
                catch (IXRARIXException e)
                {
                    return $"Failed to create member bracing: {e.Message}";
                }
            }

            // Map input data on demands to the design level type.
            private Return<IEnumerable<MemberDemands>> Demands(DesignMember member)
            {
                try
                {
                    return MakeDemands(member);
                }
                catch (IXRARIXException e)
                {
                    return $"Failed to create design demands for {member.Name}: {e.Message}.";
                }
            }

            // 'Unzip' common result data into a simplified structure of the needed data.
            private List<MemberDemands> MakeDemands(DesignMember member)
            {
                // Each result case yields this member's result, or null when the case has no
                // result for it.
                var map = mResults.Select(rcase => new { rcase.Parent, rcase.IsEnvelope, Result = rcase.Result(member), rcase.GeometricK });
                // Cases with no parent, or no result for this member, are dropped, so a member can
                // end up with fewer demand sets than there are cases. Both scale arguments start
                // at 1, and the deflection scales are set in the next step from the analysed and
                // the design sections.
                return map.Where(result => result.Parent != null && result.Result != null)
                          .Select(result => new MemberDemands(result.IsEnvelope, mInput.UsedAISCDirect, result.GeometricK, result.Parent, result.Result.Core, member.ID, 1, 1))
                          .Select(d => d.WithDeflectionScales(member.Member.Section.BaseShape, member.Section))
                          .ToList();
            }

            // Build the K factors.
            private Return<KModel> GetKModel()
            {
                try
                {
                    // With the direct analysis method, K factors come from that method and not
                    // from the frame geometry.
                    if (mInput.UsedAISCDirect)
                    {
                        return KModel.BuildForDirectAnalysisMethod();
                    }
                    // The stiffnesses are the section inertias scaled by each member's stiffness
                    // factors for strong-axis and weak-axis bending. Joint fixity comes from the
                    // support DOFs and the member releases.
                    return KModel.Build<Node, Member>(
                        mInput.Nodes,
                        n => new KNode(n.ID, n.X, n.Y, n.Z, n.Support.DOFs),
                        mInput.Members,
                        (m, n) => new KMember(m.ID, n(m.Node1.ID), n(m.Node2.ID),
                                              m.Section.Iz * m.StiffnessFactor(MemberStiffness.StrongBending),
                                              m.Section.Iy * m.StiffnessFactor(MemberStiffness.WeakBending),
                                              m.Material.E, m.LocalX, m.LocalY, m.LocalZ, m.Releases));
                }
                catch (IXRARIXException e)
                {
                    return $"Failed to calculate K factors: {e.Message}";
                }
            }

            /// <summary>
            /// All fail with this message.
            /// </summary>
            /// <param name="error">The single error to use.</param>
            /// <returns>A total collection of the errors.</returns>
            public List<MemberCheckInfo> AllFail(string error)
            {
                // Members of disabled or empty groups are included as well, so every member gets
                // an error entry.
                return SetError(mInput.DesignGroups.SelectMany(g => g), error).Select(ErrorInfo).ToList();
            }

            // Maps an error due to design check process failure to a MemberCheckInfo package to return.
            private static MemberCheckInfo ErrorInfo(MemberCheck check)
            {
                return new MemberCheckInfo(check, null, null);
            }

            // All fail with an unsalvageable group error.
            private static List<MemberCheck> SetError(IEnumerable<DesignMember> members, string error)
            {
                return members.Select(m => new MemberCheck(m.ID, error)).ToList();
            }

            // Check that this group can establish design parameters.
            // It's effectively the same as getting controller failures (instead of check results if this wasn't in place).
            public static string Validate(DesignGroup group)
            {
                // Stops at the first error, checking group-level problems before members; the
                // message returned is the first one found.
                return ValidateGroupOnly(group) ?? ValidateGroupMembers(group);
            }

            // Validate for use of level specific design method features.
            private static string ValidateLevel(DesignGroup group)
            {
                return LicenseeInformation.ValidateFeatures(
                    "Design Checks",
                    new Feature[] {
                        // All these checks are performed by the type of design mostly in their builder constructors, but
                        // it is more efficient to check such exceptions before preceding with a check.
                        new AdvancedFeature("Stress & Deflection Checks", group.Parameters is GenericParameters.Builder),
                        new AdvancedFeature("Parameter Overrides", group.Parameters.HasOverrides),
                        new EducationFeature("Non-Steel Design Checks", !(group.Parameters is SteelParameters.Builder))
                    }.Concat(ParameterFactory.Types.Where(t => !SupportedIn2D(t)).Select(t => new SimpleDesignProhibits($"{t.Name()} Design", group.Parameters.DesignType == t))));
            }

            // Validate the group itself independent of its members.
            private static string ValidateGroupOnly(DesignGroup group)
            {
                return (group.IsValid() ?? // fundamental group issues
                        ConsistentGroupError(group)); // check that the group parameters are consistent with the kind of group it is
            }

            // Validate all members of the group.
            private static string ValidateGroupMembers(DesignGroup group)
            {
                return (from member in @group
                        let error = Validate(@group.Parameters, member)
                        where error != null
                        select error).FirstOrDefault();
            }

            // Validate a single member
            private static string Validate(ParametersBuilder parameters, DesignMember member)
            {
                return (parameters.Validate(member.Material) ?? parameters.Validate(member.Section));
            }

            /// <summary>
            /// Checks that a member makes a group valid without fundamentally changing its behaviors.
            /// </summary>
            /// <param name="group">The group to add member to.</param>
            /// <param name="member">The member candidate to add.</param>
            /// <returns>True if the two are compatible.</returns>
            public static bool IsValidWith(DesignGroup group, DesignMember member)
            {
                // The candidate member is checked together with the existing members, because the
                // consistency rules compare sections and axes across the whole group.
                return group.Parameters.IsValid(member.Section) && ConsistentGroupError(MoreLinq.cons(member, group), group.Parameters) == null;
            }

            // Validate that the group doesn't contain a collection of things that may be contrary to a design group.
            private static string ConsistentGroupError(DesignGroup group)
            {
                return ConsistentGroupError(group, group.Parameters);
            }

            private static string ConsistentGroupError(IEnumerable<DesignMember> members, ParametersBuilder parameters)
            {
                // The rules are tested in order, and only the first message is returned.
                return (CompositeBeamError(members.Select(m => m.Section), parameters) ??
                        ConcreteBeamError(members, parameters) ??
                        ConcreteColumnError(members, parameters));
            }

            // You cannot have a composite beam group with variable sections.
            private static string CompositeBeamError(IEnumerable<ISection> sections, ParametersBuilder parameters)
            {
                return !IsCompositeBeam(parameters) || AllSameSection(sections) ? null : "Composite beams must all have the same shape within a design group.";
            }

            // You cannot have a concrete beam group with variable sections, tapers, and unalignable beams.
            private static string ConcreteBeamError(IEnumerable<DesignMember> members, ParametersBuilder parameters) // beam
            {
                // Only concrete beams need their local +y axes aligned. Concrete columns only need
                // the same section.
                return AreConcreteBeamParameters(parameters) && (!LocalYAligns(members) || !AllSameSection(members.Select(m => m.Section))) ?
                    "Concrete beams within a design group must have the same shape and have their local +y axis aligned." : null;
            }

            // You cannot have a concrete column group with variable sections and tapers.
            private static string ConcreteColumnError(IEnumerable<DesignMember> members, ParametersBuilder parameters) // column
            {
                return AreConcreteColumnParameters(parameters) && !AllSameSection(members.Select(m => m.Section)) ?
                    "Concrete columns within a design group must all have the same shape." : null;
            }

            // Helper method.
            private static bool IsCompositeBeam(ParametersBuilder parameters)
            {
                // A null builder and absent composite parameters both count as not composite.
                return !((parameters as SteelParameters.Builder)?.CompositeBeamParameters is null);
            }

            // Helper method.
            private static bool AreConcreteBeamParameters(ParametersBuilder parameters)
            {
                // Here a null builder, or parameters that are not concrete, give false, because
                // the comparison is "== false".
                return (parameters as ConcreteParametersBuilder)?.IsColumn == false;
            }

            // Helper method.
            private static bool AreConcreteColumnParameters(ParametersBuilder parameters)
            {
                return (parameters as ConcreteParametersBuilder)?.IsColumn ?? false;
            }

            // Helper method.
            private static bool LocalYAligns(IEnumerable<DesignMember> members)
            {
                // Directions within 5 degrees of each other count as aligned.
                return !members.Select(m => m.Member.LocalY).Varies(new EqualVectorsByDirection(5.ToRadians()));
            }

            // Helper method.
            private static bool AllSameSection(IEnumerable<ISection> sections)
            {
                return !sections.Varies(EqualSections.Instance);
            }

            /// <summary>
            /// An object that aggregates the results of the member checks.
            /// </summary>
            private class TransformedGroup
            {
                public DesignParameters Parameters { get; }

                public ImmutableList<MemberModel.DesignMember> ToCheck { get; }

                public ImmutableList<MemberCheck> Errors { get; }

                public TransformedGroup(DesignParameters parameters, IEnumerable<MemberModel.DesignMember> tocheck, IEnumerable<MemberCheck> errors)
                {
                    Debugging.AssertObject(parameters, $"{nameof(parameters)} sent to {nameof(TransformedGroup)}");
                    Debugging.AssertObject(tocheck, $"toCheck sent to {nameof(TransformedGroup)}");
                    Debugging.AssertObject(errors, $"{nameof(errors)} sent to {nameof(TransformedGroup)}");
                    // A group must always have something to report, whether members to check or
                    // errors.
                    Debugging.AssertCondition(tocheck.Any() || errors.Any(), "empty TransformedGroup");
                    Parameters = parameters;
                    ToCheck = tocheck.ToImmutableOrEmpty();
                    Errors = errors.ToImmutableOrEmpty();
                }

                public TransformedGroup(IEnumerable<MemberCheck> errors)
                {
                    Debugging.AssertObject(errors, $"{nameof(errors)} sent to {nameof(TransformedGroup)} error ctor");
                    // AssertObject is handed a bool, which is never null, so this test is only
                    // about the value being present.
                    Debugging.AssertObject(errors.Any(), $"empty {nameof(errors)} sent to {nameof(TransformedGroup)} error ctor");
                    Parameters = null;
                    ToCheck = ImmutableList<MemberModel.DesignMember>.Empty;
                    Errors = errors.ToImmutableList();
                }

                /// <summary>
                /// An error-only group has null parameters, and this property stops it from being
                /// checked.
                /// </summary>
                public bool AnyToCheck => Parameters != null && ToCheck.Any();

                /// <summary>
                /// Gives the first message from any member error, or null when there are none.
                /// </summary>
                public string FirstError => Errors.SelectMany(m => m.Errors).FirstOrDefault();
            }

            /// <summary>
            /// Design members with parameters already attached.
            /// </summary>
            private class Input
            {
                public MemberModel.DesignMember Member { get; }

                public DesignParameters Parameters { get; }

                public Input(MemberModel.DesignMember member, DesignParameters parameters)
                {
                    Debugging.AssertObject(member, $"{nameof(member)} sent to {nameof(Input)}");
                    Debugging.AssertObject(parameters, $"{nameof(parameters)} sent to {nameof(Input)}");
                    Member = member;
                    Parameters = parameters;
                }
            }

            /// <summary>
            /// The data of a result case that is needed to build member demands.
            /// </summary>
            private class DesignResultCase
            {
                public DemandParent Parent { get; }

                public bool IsEnvelope { get; }

                public bool GeometricK { get; }

                private readonly ImmutableDictionary<int, MemberResult> mResults;

                public MemberResult Result(DesignMember member)
                {
                    return mResults.TryGetExpression(member.Member.ID);
                }

                public DesignResultCase(ResultCase resultCase)
                {
                    Debugging.AssertObject(resultCase, $"{nameof(resultCase)} sent to {nameof(DesignResultCase)}");
                    Parent = MakeParent(resultCase);
                    // Envelope cases are marked, so demands can treat them differently from
                    // ordinary cases.
                    IsEnvelope = resultCase.ResultCaseType == ResultCaseType.Envelope;
                    // Member results are keyed by model member ID. A duplicate ID would make this
                    // throw.
                    mResults = resultCase.MemberResults.ToImmutableDictionary(i => i.ModelObject.ID, i => i);
                    GeometricK = resultCase.IncludesGeometricK;
                }
            }
        }

        /// <summary>
        /// Combines plate checks with parameters, demands and reinforcement design.
        /// </summary>
        private class PlateController
        {
            private readonly DesignInput mInput;
            private readonly EventTaskProgress mProgress;
            private readonly CancellationToken mCheckCancel;
            private readonly ImmutableDictionary<int, PlateCheckInfo> mLast;

            /// <summary>
            /// Creates a new PlateController.
            /// </summary>
            /// <param name="input">The model to check.</param>
            /// <param name="progress">The object to update with progress.</param>
            /// <param name="checkCancel">An object that can tell when the operation should stop.</param>
            public PlateController(DesignInput input, EventTaskProgress progress, CancellationToken checkCancel)
            {
                Debugging.AssertObject(input, $"{nameof(input)} sent to DesignController.Plates");
                Debugging.AssertObject(progress, $"{nameof(progress)} sent to DesignController.Plates");
                Debugging.AssertObject(checkCancel, $"{nameof(checkCancel)} sent to DesignController.Plates");
                mInput = input;
                mProgress = progress;
                mCheckCancel = checkCancel;
                // The plate cache is keyed by plate ID, and a null cache disables reuse.
                mLast = input.PlateCache?.ToImmutableDictionary(i => i.Check.PlateID, i => i);
            }

            // Perform the checks for all plates
            public IReadOnlyList<PlateCheckInfo> Check()
            {
                try
                {
                    // Every mesh goes into one parallel pass. Demand mapping runs before this on
                    // all plates, including those in disabled meshes.
                    return Check(mInput.DesignMeshes);
                }
                catch (OperationCanceledException e)
                {
                    throw e;
                }
                catch (Exception e)
                {
                    return AllFail($"Plate design failed: {e.Message}.");
                }

            }

            // Everything fails.
            public IReadOnlyList<PlateCheckInfo> AllFail(string error)
            {
                // Plates of disabled and empty meshes also get the error.
                return SetError(mInput.DesignMeshes.SelectMany(m => m), error).Select(ErrorInfo).ToList();
            }

            // Set all results to an error.
            private static IReadOnlyList<PlateCheck> SetError(IEnumerable<DesignPlate> plates, string error)
            {
                return plates.Select(m => new PlateCheck(m.ID, error)).ToList();
            }

            // Package up information about the error to send to the caller.
            private static PlateCheckInfo ErrorInfo(PlateCheck check)
            {
                return new PlateCheckInfo(check, null, null, null);
            }

            // Perform the checking.
            private IReadOnlyList<PlateCheckInfo> Check(IEnumerable<DesignMesh> meshes)
            {
                var input = GetInput(meshes);

                return Check(input);
            }

            // Perform the checks.
            private List<PlateCheckInfo> Check(IReadOnlyList<Builder<Input>> toCheck)
            {
                mProgress.ProgressMessage = "Plate Design Checks";
                mProgress.ProgressFraction = 0;
                object locker = new object();

                // Each plate is checked independently and in parallel. The output order is not
                // fixed.
                return toCheck.AsParallel().WithDegreeOfParallelism(Parallelism).WithCancellation(mCheckCancel)
                              .Select(input =>
                              {
                                  lock (locker)
                                  {
                                      mProgress.IncrementProgress(toCheck.Count);
                                  }

                                  return Check(input);
                              }).ToList();
            }

            // Do the actual check.
            private PlateCheckInfo Check(Builder<Input> input)
            {
                // An input that failed during transformation becomes an error entry and is not
                // checked.
                return input.Error == null ? Check(input.Item) : ErrorInfo(new ConcretePlateCheck(input.PlateID, input.Error));
            }

            // Do the actual check.
            private PlateCheckInfo Check(Input input)
            {
                return new PlateCheckInfo(Last(input)?.Check ?? NewCheck(input), input.Parameters, input.Plate, input.Demands);
            }

            // Core design check calculations.
            private PlateCheck NewCheck(Input input)
            {
                return PlateChecker.Check(input.Plate, input.Parameters, input.Demands, mCheckCancel);
            }

            // If we have done this check before, reuse those results rather than recalculating.
            private PlateCheckInfo Last(Input input)
            {
                PlateCheckInfo last = mLast?.TryGetExpression(input.Plate.ID);

                // This uses == on parameters, plates and demands, which are reference comparisons
                // unless those types overload the operator. Unlike the member cache, cached
                // objects are therefore reused only when they are the same instances.
                return last != null && last.Plate == input.Plate && last.Parameters == input.Parameters && last.Demands == input.Demands ? last : null;
            }

            /// <summary>
            /// Reinforcing design for a set of finite element meshes placed on the same horizontal planar coordinate.
            /// </summary>
            /// <param name="designMesh">The design model.</param>
            /// <param name="searchParams">The search/optimization settings to use.</param>
            /// <param name="initialReinforcing">The initial reinforcement layout.</param>
            /// <returns>If design and checking succeeds, the reinforcement and resulting check information, otherwise a null.</returns>
            public Task<Tuple<ISlabReinforcement, IReadOnlyList<ConcretePlateCheck>>> AsyncDesignReinforcement(
                DesignMesh designMesh, SlabOptimizationSettings searchParams, ISlabReinforcement initialReinforcing)
            {
                // No cancellation token is passed to Task.Run, so the task always starts;
                // cancellation only works inside the design itself.
                return Task.Run(() => DesignAndCheck(designMesh, searchParams, initialReinforcing));
            }

            // Do the design and inline checking.
            private Tuple<ISlabReinforcement, IReadOnlyList<ConcretePlateCheck>> DesignAndCheck(DesignMesh designMesh, SlabOptimizationSettings searchParams, ISlabReinforcement initialReinforcing)
            {
                // Optimization is necessarily iterative.
                var design = DesignReinforcement(designMesh, searchParams, initialReinforcing);

                if (design != null)
                {
                    // Reinforcing has been already transformed, parameters remain the same.
                    var checks = CheckConcretePlates(designMesh, design);

                    return Tuple.Create(design, checks);
                }

                return null; // there was an error.
            }

            // Perform the design.
            private ISlabReinforcement DesignReinforcement(DesignMesh designMesh, SlabOptimizationSettings searchParams, ISlabReinforcement initialReinforcing)
            {
                var input = GetInput(designMesh, initialReinforcing);

                // If any plate in the mesh failed to transform, or the mesh is empty, the whole
                // design gives null.
                return !input.Any() || input.Any(i => i.Error != null) ? null :
                       DesignReinforcement(input.Select(i => i.Item).ToList(), searchParams, initialReinforcing);
            }

            // Do the design per se.
            private ISlabReinforcement DesignReinforcement(IReadOnlyList<Input> input, SlabOptimizationSettings searchParams, ISlabReinforcement initialReinforcing)
            {
                var final =
                    ConcreteSlabDesign.DesignReinforcement(
                        input.Select(i => Tuple.Create(i.Plate, i.Demands)).ToList(),
                        input[0].Parameters, // There should be exactly one of these.
                        searchParams.GetOptimizationSets(initialReinforcing),
                        mProgress,
                        mCheckCancel,
                        false);

                // Null when the design gives no result.
                return final?.Reinforcement;
            }

            // Make sure that any plate check parameters are valid with a plate.
            public static string ValidTogether(ConcreteSlabParameterBuilder parameters, DesignPlate plate)
            {
                return Group.ValidTogether(parameters, plate);
            }

            // Check the plates.
            private IReadOnlyList<ConcretePlateCheck> CheckConcretePlates(DesignMesh mesh, ISlabReinforcement reinforcement)
            {
                // This has already been transformed.
                return GetInput(mesh, reinforcement).Map(
                    input => Check(input)
                             .Select(info => info.Check as ConcretePlateCheck)).ToList();
            }

            // Get the design model input with the given reinforcing.
            private IReadOnlyList<Builder<Input>> GetInput(DesignMesh mesh, ISlabReinforcement rebar)
            {
                return GetInput(mesh).Map(input => UpdateRebar(input, rebar));
            }

            // Set reinforcements.
            private static IReadOnlyList<Builder<Input>> UpdateRebar(IEnumerable<Builder<Input>> current, ISlabReinforcement rebar)
            {
                // Inputs that already failed pass through unchanged, and only the valid ones get
                // the new rebar.
                return current.Select(input => input.Error != null ? input : CreateBuilder(input.PlateID, UpdateRebar(input.Item, rebar))).ToList();
            }

            // Update a message input with the latest rebar.
            private static Input UpdateRebar(Input current, ISlabReinforcement rebar)
            {
                return new Input(current.Plate, current.Parameters.WithReinforcement(rebar), current.Demands);
            }

            // Get the design model input.
            private IReadOnlyList<Builder<Input>> GetInput(DesignMesh mesh)
            {
                return GetInput(mesh.SequenceOne());
            }

            // Transform the mesh into a design model mapping.
            private IReadOnlyList<Builder<Input>> GetInput(IEnumerable<DesignMesh> meshes)
            {
                // Group transformation and demand mapping run over the same meshes. Demands are
                // computed even for plates in disabled meshes.
                return GetInput(Group.Transform(meshes, mProgress, mCheckCancel),
                                Demands.Transform(meshes.SelectMany(m => m).ToList(),
                                                  mInput.AnalysisResults,
                                                  mProgress,
                                                  mCheckCancel));
            }

            /// <summary>
            /// Bundles plate demand sets with parameters.
            /// </summary>
            /// <param name="groups">The deduplcated checking information.</param>
            /// <param name="demands">The transformed demands.</param>
            /// <returns>The transformed inputs.</returns>
            private static IReadOnlyList<Builder<Input>> GetInput(
                IReadOnlyList<TransformedGroup> groups,
                TransformedDemands demands)
            {
                // Demands are looked up by plate ID. A plate with no demand entry gets an error,
                // not an exception.
                return groups.SelectMany(group => group.Plates.Select(plate => GetInput(group.Parameters, plate, demands[plate.PlateID]))).ToList();
            }

            // Get a single model input.
            private static Builder<Input> GetInput(ConcreteSlabParameters parameters, Builder<PlateModel.DesignPlate> plate, Return<PlateDemandSet> demands)
            {
                // A plate error takes precedence over a demand error.
                string error = plate.Error ?? demands.Error;
                return error == null ? CreateBuilder(plate.PlateID, new Input(plate.Item, parameters, demands)) :
                                       CreateBuilder<Input>(plate.PlateID, error);
            }

            // Create a builder.
            private static Builder<T> CreateBuilder<T>(int id, string error)
            {
                return new Builder<T>(id, error);
            }

            // Create a builder.
            private static Builder<T> CreateBuilder<T>(int id, T item)
            {
                return new Builder<T>(id, item);
            }

            // Create a builder.
            private static Builder<T> CreateBuilder<T>(int id, Return<T> item)
            {
                // Passes on either the item or the error of a Return, keeping the plate ID.
                return item.Error == null ? CreateBuilder(id, item.Item) :
                                            CreateBuilder<T>(id, item.Error);
            }

            /// <summary>
            /// Transforms design meshes into concrete slab parameters and design plates.
            /// </summary>
            private class Group
            {
                private readonly ImmutableArray<DesignMesh> mMeshes;
                private readonly EventTaskProgress mProgress;
                private readonly CancellationToken mCheckCancel;

                /// <summary>
                /// Transforms a DesignMesh into a set of parameters and tagged plates.
                /// </summary>
                /// <param name="meshes">The meshes to transform.</param>
                /// <param name="progress">The progress object to update.</param>
                /// <param name="checkCancel">The object that tells if the action should be cancelled.</param>
                /// <returns>The mapping of plates to parameters.</returns>
                public static IReadOnlyList<TransformedGroup> Transform(
                    IEnumerable<DesignMesh> meshes,
                    EventTaskProgress progress,
                    CancellationToken checkCancel)
                {
                    Group group = new Group(meshes, progress, checkCancel);
                    return group.Transform();
                }

                /// <summary>
                /// Test if user parameters and plate model are valid for this class of checks.
                /// </summary>
                /// <param name="vaParameters">The user parameters.</param>
                /// <param name="vaPlate">The user plate.</param>
                /// <returns>Null if valid, otherwise an error message string describing what is wrong.</returns>
                public static string ValidTogether(ConcreteSlabParameterBuilder vaParameters, DesignPlate vaPlate)
                {
                    // Uses no cancellation token, because this is a quick check driven by the UI.
                    Return<ConcreteSlabParameters> parameters = MakeParameters(vaParameters, CancellationToken.None);
                    // The parameters are mapped first, and the plate is mapped only when they are
                    // valid.
                    return parameters.Error ?? MakePlate(vaPlate, (ConcreteSlabParameters)parameters, CancellationToken.None).Error;
                }

                private Group(IEnumerable<DesignMesh> meshes, EventTaskProgress progress, CancellationToken checkCancel)
                {
                    mMeshes = meshes.ToImmutableArray();
                    mProgress = progress;
                    mCheckCancel = checkCancel;
                }

                // Transform everything.
                private IReadOnlyList<TransformedGroup> Transform()
                {
                    // Disabled and empty meshes are left out, so their plates do not appear in the
                    // plate check results.
                    return mMeshes.Where(group => group.Any() && group.Parameters.Enabled)
                                  .Select(Transform).ToList();
                }

                // Transform data for use in checks.
                private TransformedGroup Transform(DesignMesh group)
                {
                    mCheckCancel.ThrowIfCancellationRequested();

                    string progress = $"Transforming mesh {group.Name} for design.";
                    mProgress.ProgressMessage = progress;

                    // Don't even try if there are problems.
                    string error = group.IsValid() ?? ValidateLevel();
                    if (error != null)
                    {
                        IncrementProgress(group.Count);
                        return FailedGroup(error, group);
                    }

                    var parameters = MakeParameters(group.Parameters);
                    if (parameters.Error != null)
                    {
                        IncrementProgress(group.Count);

                        return FailedGroup(parameters.Error, group);
                    }

                    // Each plate is mapped separately, so a single bad plate does not fail its
                    // mesh. The progress steps happen as the list is built.
                    var plates = group.Select(plate => CreateBuilder(plate.ID, MakePlate(plate, parameters)))
                                      .TeeSequence(() => IncrementProgress(1))
                                      .ToImmutableList();

                    return new TransformedGroup((ConcreteSlabParameters)parameters, plates);
                }

                // A group where the parameters are invalid.
                private TransformedGroup FailedGroup(string error, IEnumerable<DesignPlate> plates)
                {
                    return plates.Select(plate => CreateBuilder<PlateModel.DesignPlate>(plate.ID, error)).Map(builders => new TransformedGroup(null, builders));
                }

                // Map to the correct level.
                private Return<ConcreteSlabParameters> MakeParameters(ConcreteSlabParameterBuilder parameters)
                {
                    return MakeParameters(parameters, mCheckCancel);
                }

                private static Return<ConcreteSlabParameters> MakeParameters(ConcreteSlabParameterBuilder parameters, CancellationToken cancel)
                {
                    cancel.ThrowIfCancellationRequested();
                    try
                    {
                        string fromBuilder = parameters.IsValid();

                        if (fromBuilder != null)
                        {
                            return fromBuilder;
                        }
                        var final = parameters.ToImmutable();
                        fromBuilder = final.IsValid();
                        return fromBuilder != null ? (Return<ConcreteSlabParameters>)fromBuilder : final;
                    }
                    catch (IXRARIXException e)
                    {
                        return $"Failed to create design parameters: {e.Message}";
                    }
                }

                // Map to the correct level.
                private Return<PlateModel.DesignPlate> MakePlate(DesignPlate vaPlate, ConcreteSlabParameters parameters)
                {
                    return MakePlate(vaPlate, parameters, mCheckCancel);
                }

                private static Return<PlateModel.DesignPlate> MakePlate(
                    DesignPlate vaPlate,
                    ConcreteSlabParameters parameters,
                    CancellationToken cancel)
                {
                    cancel.ThrowIfCancellationRequested();
                    try
                    {
                        // The user plate is validated first, then its geometry, and then the
                        // mapped plate against the parameters.
                        string error = vaPlate.IsValid() ?? vaPlate.Plate.IsValid();

                        if (error != null)
                        {
                            return error;
                        }

                        PlateModel.DesignPlate temp =
                            new PlateModel.DesignPlate(vaPlate.ID, vaPlate.Material, vaPlate.Plate.ToImmutable());

                        // The plate is checked against the parameters by a process that has no
                        // demands, so only geometry and parameter compatibility are tested.
                        error = Validate(temp, parameters);

                        return error != null ? (Return<PlateModel.DesignPlate>)error : temp;
                    }
                    catch (IXRARIXException e)
                    {
                        return $"Failed to map plate {vaPlate.Name} to the design level: {e.Message}";
                    }
                }

                // Provide feedback on progress to the user.
                private void IncrementProgress(int platesFinished)
                {
                    // The total is every plate in every mesh, including disabled ones, so plate
                    // progress may never reach the full amount.
                    Enumerable.Range(0, platesFinished).Tee(() => mProgress.IncrementProgress(mMeshes.Sum(m => m.Count)));
                }

                // Validate for use of level specific design method features.
                private static string ValidateLevel()
                {
                    return LicenseeInformation.ValidateFeatures(
                        "Design Checks",
                        new Feature[] {
                            new SimpleDesignProhibits("Plate Design Checks", true),
                            new EducationFeature("Plate Design Checks", true)
                        });
                }

                // Validate the plate against the parameters with a check process that has no demands.
                private static string Validate(PlateModel.DesignPlate plate, ConcreteSlabParameters p2)
                {
                    return new ConcreteSlabCheckProcess(plate, p2, PlateDemandSet.Empty, CancellationToken.None).Map(
                        process => process.IsValid());
                }
            }

            /// <summary>
            /// Everything we can know is valid about the parameters.
            /// </summary>
            private class TransformedGroup
            {
                public ConcreteSlabParameters Parameters { get; }

                public ImmutableArray<Builder<PlateModel.DesignPlate>> Plates { get; }

                public TransformedGroup(ConcreteSlabParameters parameters, IEnumerable<Builder<PlateModel.DesignPlate>> plates)
                {
                    Debugging.AssertObject(plates, $"errors sent to {nameof(TransformedGroup)}");
                    // The group must hold at least one plate, because empty meshes are filtered
                    // out earlier.
                    Debugging.AssertCondition(plates.Any(i => true), $"empty {nameof(TransformedGroup)}");
                    Parameters = parameters;
                    Plates = plates.ToImmutableArray();
                }
            }

            /// <summary>
            /// Defines a builder-return pair for tolerating errors in transformation.
            /// </summary>
            /// <typeparam name="T">The type to return.</typeparam>
            private class Builder<T> : Return<T>
            {
                public int PlateID { get; }

                public Builder(int id, T item)
                    : base(item)
                {
                    PlateID = id;
                }

                public Builder(int id, string error)
                    : base(error)
                {
                    PlateID = id;
                }
            }

            /// <summary>
            /// Design model inputs.
            /// </summary>
            private class Input
            {
                public ConcreteSlabParameters Parameters { get; }

                public PlateModel.DesignPlate Plate { get; }

                public PlateDemandSet Demands { get; }

                public Input(PlateModel.DesignPlate plate, ConcreteSlabParameters parameters, PlateDemandSet demands)
                {
                    Debugging.AssertObject(plate, $"{nameof(plate)} sent to {nameof(Input)}");
                    Debugging.AssertObject(parameters, $"{nameof(parameters)} sent to {nameof(Input)}");
                    Debugging.AssertObject(demands, $"{nameof(demands)} sent to {nameof(Input)}");
                    Plate = plate;
                    Parameters = parameters;
                    Demands = demands;
                }
            }

            /// <summary>
            /// Transformed analysis results.
            /// </summary>
            private class TransformedDemands
            {
                private readonly ImmutableDictionary<int, Return<PlateDemandSet>> mDemands;

                public Return<PlateDemandSet> this[int designPlateID]
                {
                    get
                    {
                        // A plate with no demand entry gets an explicit error instead of null.
                        return mDemands.TryGetExpression(designPlateID) ??
                               (Return<PlateDemandSet>)"Failed to find analysis results for the plate.";
                    }
                }

                public TransformedDemands(ImmutableDictionary<int, Return<PlateDemandSet>> demands)
                {
                    mDemands = demands;
                }
            }

            /// <summary>
            /// Deals with mapping and checks of analysis results for plates.
            /// </summary>
            private class Demands
            {
                private readonly IReadOnlyList<DesignPlate> mPlates;
                private readonly IReadOnlyList<ResultCase> mAnalysisResults;
                private readonly EventTaskProgress mProgress;
                private readonly CancellationToken mCheckCancel;

                /// <summary>
                /// Transforms plates and links results to them.
                /// </summary>
                /// <param name="plates">The plates to lookup for.</param>
                /// <param name="analysisResults">The original results.</param>
                /// <param name="progress">An object to update with progress.</param>
                /// <param name="checkCancel">An object indicating if the process is to be cancelled.</param>
                /// <returns>The transformed results relative to referenced plate IDs.</returns>
                public static TransformedDemands Transform(
                    IReadOnlyList<DesignPlate> plates,
                    IReadOnlyList<ResultCase> analysisResults,
                    EventTaskProgress progress,
                    CancellationToken checkCancel)
                {
                    Demands demands = new Demands(plates, analysisResults, progress, checkCancel);
                    return demands.Transform();
                }

                public Demands(
                    IReadOnlyList<DesignPlate> plates,
                    IReadOnlyList<ResultCase> analysisResults,
                    EventTaskProgress progress,
                    CancellationToken checkCancel)
                {
                    mPlates = plates;
                    mAnalysisResults = analysisResults;
                    mProgress = progress;
                    mCheckCancel = checkCancel;
                }

                // Perform the transformation.
                private TransformedDemands Transform()
                {
                    // This does not have time based progress.
                    mProgress.ProgressMessage = "Mapping demands for plate design checks.";
                    // There is no count to measure against here, so progress is shown as cycling.
                    mProgress.Cycle = true;
                    var cases = MakeCases();

                    // Demands are keyed by design plate ID. A duplicate ID would make this throw.
                    return mPlates.ToImmutableDictionary(p => p.ID, plate => Set(plate, cases)).Map(demands => new TransformedDemands(demands));
                }

                // Get a single demand set for the given plate over the given cases.
                private Return<PlateDemandSet> Set(DesignPlate plate, IReadOnlyList<RCase> cases)
                {
                    try
                    {
                        // Cases that hold no result for this plate are skipped. Each remaining
                        // case is then expanded over all of the plate's result locations.
                        return cases.Select(rc => MakeDemand(plate, rc)).Where(pd => pd != null)
                                    .SelectMany(pd => Points(plate, pd)).Map(checks => new PlateDemandSet(checks));
                    }
                    catch (OperationCanceledException e)
                    {
                        // Cancellation is rethrown so it stops the whole run instead of becoming a
                        // per-plate error.
                        throw e;
                    }
                    catch (IXRARIXException e)
                    {
                        return $"Failed to create design demands for {plate.Name}: {e.Message}.";
                    }
                }

                // Take a single plate's results within a specified case.
                private PlateDemands MakeDemand(DesignPlate plate, RCase resultCase)
                {
                    return resultCase[plate.ID]?.Map(r => new PlateDemands(resultCase.Parent, r.Core));
                }

                // Do all sampled loadings for a plate's results within a specified case.
                private IEnumerable<CheckPoint> Points(DesignPlate plate, PlateDemands demands)
                {
                    // Cancellation is checked during the walk over the locations.
                    return plate.Plate.ResultLocations().CheckCancel(mCheckCancel)
                                .Select(loc => new IXRARIX.Design.Plates.Results.DemandLocation(loc, plate.Plate.Location(loc)))
                                .Select(loc => new CheckPoint(demands, loc));
                }

                // Set up a collection of transformed results.
                private IReadOnlyList<RCase> MakeCases()
                {
                    // Maps each design plate ID to its analysis plate ID; the results are stored
                    // under the analysis plate ID.
                    var map = mPlates.ToImmutableDictionary(i => i.ID, i => i.Plate.ID);

                    return mAnalysisResults.Select(rc => Transform(rc, map)).Where(rc => rc != null).ToList();
                }

                private RCase Transform(ResultCase resultCase, ImmutableDictionary<int, int> map)
                {
                    mCheckCancel.ThrowIfCancellationRequested();
                    DemandParent parent = MakeParent(resultCase);

                    // Cases with no parent, neither a combination nor a superposition, are
                    // dropped.
                    return parent != null ?
                           new RCase(parent,
                                     resultCase.PlateResults.ToImmutableDictionary(i => i.ModelObject.ID, i => i),
                                     map) :
                           null;
                }

                /// <summary>
                /// Simplifies accessing result data.
                /// </summary>
                private class RCase
                {
                    private readonly DemandParent mParent;
                    private readonly ImmutableDictionary<int, PlateResult> mResults;
                    private readonly ImmutableDictionary<int, int> mMap;

                    public DemandParent Parent => mParent;

                    public RCase(
                        DemandParent parent,
                        ImmutableDictionary<int, PlateResult> results,
                        ImmutableDictionary<int, int> map)
                    {
                        mParent = parent;
                        mResults = results;
                        mMap = map;
                    }

                    public PlateResult this[int designID]
                    {
                        get 
                        {
                            // Both an unmapped design ID and a missing result give null.
                            return !mMap.TryGetValue(designID, out int plateID) ? null : mResults.TryGetExpression(plateID);
                        }
                    }
                }
            }
        }
    }
}
