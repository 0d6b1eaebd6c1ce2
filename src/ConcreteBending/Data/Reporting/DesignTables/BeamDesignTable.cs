/*
 * Abstract base for the beam check tables: it picks which beams and result cases take part and
 * turns them into rows, while subclasses pick the check results for each beam and fill the cells.
 * GenerateTable calls Rows, which collects the tags of the report's result cases, keeps beams that
 * have a Check, asks the subclass's FilteredChecks for each one, and pairs each returned result
 * with its beam; each pair then goes to the subclass's AddRow. Static helpers give subclasses
 * shared case filtering and text for the case name, offset and details.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using IXRARIX.ConcreteBending.Data.Design.Beams;
using IXRARIX.ConcreteBending.Data.Reporting;
using IXRARIX.ConcreteBending.Data.Results;
using IXRARIX.Core.Units;
using IXRARIX.Data.Report;
using IXRARIX.Design.Members.Results;
using IXRARIX.Design.Results;
using IXRARIX.Design.Model;
using DisplayDetails = IXRARIX.Data.Report.DisplayDetails;

namespace IXRARIX.ConcreteBending.Data.Reporting.DesignTables
{
    public abstract class BeamDesignTable : BaseReportTable
    {
        protected BeamDesignTable(string title, bool isPrimary = false) : base(title, TableGroup.Design, isPrimary)
        {
        }

        public override Type DataType => typeof(DesignMember);

        public override bool IsAvailableForProject(IReadOnlyProject project)
        {
            return project.Design.HaveMemberChecks;
        }

        public override bool IsAvailableDesignTable(DesignViewResult designType, ReinforcingPatternBoundary pattern) => true;

        protected static IEnumerable<DesignMember> FilteredBeams(IProgramTextReport report)
        {
            // Beams with a null Check are dropped here, so the subclasses' FilteredChecks and
            // AddRow only see beams with a non-null Check.
            return report.DesignBeams.Where(m => m.Check != null);
        }

        protected static HashSet<int> DesiredCases(IProgramTextReport report)
        {
            // The set holds the tags of the report's result cases, so duplicate tags collapse and
            // lookups in CaseFilter are by tag.
            return new HashSet<int>(report.ResultCases.Select(c => c.Tag));
        }

        protected static IEnumerable<CheckResult> FilteredChecks(DesignMember member, HashSet<int> desiredCases, CheckType type)
        {
            // This three-argument static overload keeps only results of one CheckType; subclasses
            // call it from their two-argument override.
            return member.Check.Checks(CaseFilter(desiredCases)).Where(c => c.Type == type);
        }

        protected static Func<DemandParent, bool> CaseFilter(HashSet<int> desiredCases)
        {
            // A result passes only when its parent's ResultCaseTag is in the set; an empty set
            // lets nothing through.
            return p => desiredCases.Contains(p.ResultCaseTag);
        }

        protected static string ResultCase(CheckResult check)
        {
            // A result with no point, such as the summary placeholder, shows "None".
            return check.Point?.Parent.Name ?? "None";
        }

        protected static double Offset(CheckResult check)
        {
            // Likewise a missing point gives offset 0.
            return check.Point?.Location.Offset ?? 0;
        }

        protected static string Details(CheckResult check)
        {
            return DisplayDetails.Display(check.Unity.Details.Select(d => d.Display));
        }

        protected abstract IEnumerable<CheckResult> FilteredChecks(DesignMember beam, HashSet<int> filteredCases);

        protected abstract void AddRow(DesignMember beam, CheckResult check);

        /// <summary>
        /// Pairs a beam with one of its check results so Rows can hand both to AddRow.
        /// </summary>
        private class Entry
        {
            public Entry(DesignMember member, CheckResult check)
            {
                Member = member;
                Check = check;
            }

            public DesignMember Member { get; }
            public CheckResult Check { get; }
        }

        private IEnumerable<Entry> Rows(IProgramTextReport report)
        {
            var filteredCases = DesiredCases(report);
            // A beam can yield zero, one or many entries, depending on what the subclass's
            // FilteredChecks returns.
            return FilteredBeams(report).SelectMany(beam => FilteredChecks(beam, filteredCases).Select(check => new Entry(beam, check)));
        }


        protected override bool GenerateTable(IProgramTextReport report, bool testOnly)
        {
            var rows = Rows(report);
            // Any stops the lazy sequence at the first entry, so the test pass does not evaluate
            // every beam and adds no rows.
            if (testOnly) return rows.Any();
            // The entries are listed once, so the rows that are added and the count checked below
            // come from a single evaluation.
            var list = rows.ToList();
            list.ForEach(row =>
            {
                AddRow(row.Member, row.Check);
            });
            return list.Any();
        }
    }
}
