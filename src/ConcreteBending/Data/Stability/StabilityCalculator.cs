/*
 * Runs a fixed sequence of checks on a model and its loads and returns them as a StabilitySummary
 * of status messages. Run builds a calculator from a StabilityInput, starts a progress task, calls
 * DoWork and resets the progress before handing back the result. DoWork checks the boundary, model
 * problems, strength combinations and load presence in that order. It stops at the first failure
 * with a FAILED message plus an error. When every check passes, the last message carries the
 * report tables that match the kinds of loads present.
 */
namespace IXRARIX.ConcreteBending.Data.Stability
{
    using System;
    using System.Collections.Generic;
    using System.Collections.Immutable;
    using System.Linq;
    using IXRARIX.ConcreteBending.Data.Structure;
    using IXRARIX.ConcreteBending.Data.Structure.Model;
    using IXRARIX.ConcreteBending.Data.Loads;
    using IXRARIX.Core.Utility;
    using IXRARIX.Data.Report;
    using IXRARIX.Data.Load;
    using IXRARIX.ConcreteBending.Data.Reporting.LoadTables;
    using IXRARIX.ConcreteBending.Data.Reporting.ProjectTables;

    /// <summary>
    /// Calculates stability for a model
    /// </summary>
    public class StabilityCalculator
    {
        private readonly IReadonlyModel mModel;

        private readonly IReadonlyLoadManager mLoadManager;

        private readonly Criteria mCriteria;

        /// <summary>
        /// This is the only way in, since the constructor is private; the progress task is started
        /// before the work and reset after it returns.
        /// </summary>
        public static StabilitySummary Run(StabilityInput input, EventTaskProgress progress, Action checkCancel)
        {
            progress.StartNew("Stabilty");

            var xCalc = new StabilityCalculator(input.Model, input.Loads, input.Criteria);
            var output = xCalc.DoWork();
            progress.Reset();
            return output;
        }

        private StabilityCalculator(IReadonlyModel model, IReadonlyLoadManager loads, Criteria criteria)
        {
            Debugging.AssertObject(model, nameof(model) + " sent to " + nameof(StabilityCalculator));
            Debugging.AssertObject(loads, nameof(loads) + " sent to " + nameof(StabilityCalculator));
            Debugging.AssertObject(criteria, nameof(criteria) + " sent to " + nameof(StabilityCalculator));
            mModel = model;
            mLoadManager = loads;
            mCriteria = criteria;
        }

        private StabilitySummary DoWork()
        {
            // The boundary must exist, be flagged as present and have at least three outside
            // entries; with two, for example, the run ends here with a single failed item and the
            // No Boundary error.
            if (mModel.Boundary?.OutsideBoundary == null || !mModel.Boundary.HasABoundary || mModel.Boundary.OutsideBoundary.Count() < 3)
            {
                return StabilitySummary.Empty.WithItem(new StabilityMessage("No Boundary", "The project does not have a well defined outside boundary.", CurrentStatus.FAILED)).WithError("No Boundary");
            }

            // Summaries are immutable, so each WithItem result must be reassigned or returned, or
            // the item is lost.
            var summary = StabilitySummary.Empty.WithItem(new StabilityMessage("Boundary Exists", "The project has a well defined boundary.", CurrentStatus.COMPLETED));

            var errors = new List<string>();
            var warnings = new List<string>();
            // The errors and warnings lists start empty here and are read afterwards to build the
            // fly-over text of whichever message is added.
            var isModelOk = Project.IsModelFreeFromProblems(mModel, mLoadManager, mCriteria, errors, warnings);
            if (isModelOk)
            {
                if (warnings.Count > 0)
                {
                    // Warnings do not stop the run; the message carries the warnings tables so the
                    // user can inspect them.
                    summary = summary.WithItem(new StabilityMessage("Model Warnings", BuildFlyOver(warnings), CurrentStatus.WARNING, ProblemTables));
                }
                else
                {
                    summary = summary.WithItem(new StabilityMessage("Model OK", "No model errors", CurrentStatus.COMPLETED));
                }
            }
            else
            {
                // Model errors end the run before any load checks are made.
                return summary.WithItem(new StabilityMessage("Model Errors", BuildFlyOver(errors), CurrentStatus.FAILED, ProblemTables)).WithError("Model Errors");
            }

            var desiredTables = new List<IReportTable>();
            //No Strength Criteria
            if (!mLoadManager.FactoredCombinations.Any(fc => fc.CombinationType == CombinationType.Strength))
            {
                // At least one factored combination of Strength type is required; without one the
                // run fails before any loads are inspected.
                return summary.WithItem(new StabilityMessage("Load Status", "No Strength (LRFD) Load Combinations exist in the project. \nChoose at least 1 LRFD Building Code in the Load Case Manager Load Combinations Tab.", CurrentStatus.FAILED)).WithError("No Strength Load Combinations exist");
            }

            bool doesALoadExist;
            //No load exists
            doesALoadExist = mLoadManager.AllLoads.Any();
            if (!doesALoadExist)
            {
                // With no explicit loads, self weight counts as a load only in a UseSelfWeight
                // project and only if some area mesh includes it.
                doesALoadExist = (mCriteria.ProjectType == ETProjectType.UseSelfWeight) && mModel.Areas.Any(a => a.Mesh.IncludeSelfWeight);
            }
            if (!doesALoadExist)
            {
                // In the last fallback, line supports and beams are merged into one Member list,
                // and any member needing self weight counts as a load, again only for
                // UseSelfWeight projects.
                doesALoadExist = (mCriteria.ProjectType == ETProjectType.UseSelfWeight)
                                 && ((ImmutableList<Member>.Empty.AddRange(mModel.LineSupports).AddRange(mModel.Beams))).Any(m => m.NeedSelfWeight);
            }

            if (!doesALoadExist)
            {
                return summary.WithItem(new StabilityMessage("Load Status", "No loads exist. You need to apply loads through self weight, columns, or area loads.", CurrentStatus.FAILED)).WithError("No Loads");
            }

            //Add tables for service cases and factored combinations
            AddTable(desiredTables, t => t is ServiceCaseTable);
            // The service case and factored combination tables are added on every successful run;
            // the load tables below are added only for load kinds that occur.
            AddTable(desiredTables, t => t is FactoredCombinationTable);
            //Add tables for point, member, and area loads if they exist
            if (mLoadManager.AllLoads.Any(l => l is PointLoad))
            {
                AddTable(desiredTables, (tab => tab is PointLoadTable));
            }
            if (mLoadManager.AllLoads.Any(l => l is MemberLoad))
            {
                AddTable(desiredTables, (tab => tab is BeamLoadTable));
            }
            // Area loads are split by pressure type: Uniform selects the uniform table and any
            // other type selects the linear table, so both can be added.
            if (mLoadManager.AllLoads.Any((l => l is AreaLoad && ((AreaLoad) l).PressureLoadType == AreaLoad.PressureType.Uniform)))
            {
                AddTable(desiredTables, (tab => tab is UniformAreaLoadTable));
            }
            if (mLoadManager.AllLoads.Any((l => l is AreaLoad && ((AreaLoad) l).PressureLoadType != AreaLoad.PressureType.Uniform)))
            {
                AddTable(desiredTables, (tab => tab is LinearAreaLoadTable));
            }

            // Only non-empty service cases are counted for the title; with five cases of which
            // three are non-empty, the title reads Load Status (3 cases).
            var serviceCaseCount = this.mLoadManager.ServiceCases.Count(sc => !sc.IsEmpty);
            return summary.WithItem(new StabilityMessage($"Load Status ({serviceCaseCount} cases)", "Loads exist.\nClick for load case tables.", CurrentStatus.COMPLETED, desiredTables));
        }

        /// <summary>
        /// Adds the first table in the shared TableFactory list that matches the predicate, so the
        /// order of that list decides which table is picked.
        /// </summary>
        private static void AddTable(List<IReportTable> tableList, Func<IReportTable, bool> predicate)
        {
            tableList.Add(TableFactory.Instance.Tables.FirstOrDefault(predicate));
        }

        /// <summary>
        /// The list is queried again on each access; it supplies the warnings tables attached to
        /// both the warning and the error messages.
        /// </summary>
        private static IEnumerable<IReportTable> ProblemTables
        {
            get
            {
                return TableFactory.Instance.Tables.Where(tab => tab is WarningsTable);
            }
        }

        /// <summary>
        /// Joins messages with newlines and stops after the fourth with a trailing ellipsis; for A,
        /// B, C, D, E the result is A, B, C and D on separate lines followed by a line holding the
        /// ellipsis.
        /// </summary>
        private static string BuildFlyOver(List<string> messages)
        {
            var count = 0;
            var xBuilder = "";
            foreach (var mssg in messages)
            {
                count++;
                xBuilder += mssg;
                if (mssg != messages.Last())
                {
                    xBuilder += "\n";
                }
                if (count > 3)
                {
                    xBuilder += "...";
                    break;
                }
            }
            return xBuilder;
        }
    }
}
