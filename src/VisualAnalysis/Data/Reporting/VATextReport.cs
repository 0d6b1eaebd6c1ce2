/*
 * Builds a text report over a structural analysis project by choosing which report tables to
 * include and narrowing the project's cases, model objects, loads, results and design items
 * through per-type filters. Each constructor stores the project, sets up the filter map and then
 * adds tables and filters for one entry point: system report, style copy, selected model items
 * under a load case, selected results under a result case, or selected design items. The getters
 * then give table code the filtered data, each checking the current filter setting for its object
 * type. GetGeneratedReportTables runs generation and flattens the included tables into the list
 * that actually produced output.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using IXRARIX.Core;
using IXRARIX.Core.Utility;
using IXRARIX.Data;
using IXRARIX.Data.Report;
using IXRARIX.VisualAnalysis.Data.Loads;
using IXRARIX.VisualAnalysis.Data.Results;
using IXRARIX.VisualAnalysis.Data.Structure;
using IXRARIX.VisualAnalysis.Data.Design;
using IXRARIX.VisualAnalysis.Data.Design.Connections;
using IXRARIX.Design.Model;
using IXRARIX.FEA;
using IXRARIX.Core.Engineering.MemberMesh;

namespace IXRARIX.VisualAnalysis.Data.Reporting
{
    public class VATextReport : BaseTextReport, IVATextReport
    {
        /// <summary>
        /// Read by AddTable and the getters, so every constructor assigns it before adding any
        /// table.
        /// </summary>
        private readonly IReadOnlyVAProject mProject;
        /// <summary>
        /// Stays null until GetGeneratedReportTables runs; it is rebuilt from scratch on each call.
        /// </summary>
        private List<IReportTable> mReportedTables;

        public VATextReport(IReadOnlyVAProject project, ReportStatus status = ReportStatus.SystemReport)
            : base(status)
        {
            mProject = project;
            SetupFilters();
        }

        public VATextReport(IReadOnlyVAProject project, ReportStatus status, ITextReport style)
            : base(status)
        {
            Debugging.AssertObject(style, "must not be null");
            if (status != ReportStatus.CustomerStyle && status != ReportStatus.IXRARIXStyle)
            {
                // Style-only reports may carry a null project; every other status needs one
                // because the getters and AddTable dereference it.
                Debugging.AssertObject(project, "project must be defined");
            }
            mProject = project;
            SetupFilters();
            CopyStyle(style);
        }

        public VATextReport(IReadOnlyVAProject project, LoadCase lc, IEnumerable<IBaseData> selectedModelItems)
            : base(ReportStatus.SystemReport)
        {
            mProject = project;
            SetupFilters();
            if (lc != null)
            {
                // The load case name filter is set before tables are added, so each table's
                // WouldGenerateRows check already sees the narrowed case list.
                SetSingleLoadCaseFilter(lc.Name);
            }
            AddTablesForTypes(selectedModelItems);
        }

        public VATextReport(IReadOnlyVAProject project, ResultCase rc, IEnumerable<IBaseData> selectedResultItems)
            : base(ReportStatus.SystemReport)
        {
            Debugging.CheckCondition(rc != null);
            mProject = project;
            SetupFilters();
            // rc.FullName matches the key that ResultCases filters on.
            SetSingleResultCaseFilter(rc.FullName);
            AddTablesForTypes(selectedResultItems);
            // Runs after the tables are added so that each table added from the selection shows
            // all values rather than only extremes.
            foreach (ReportTable t in IncludedTables)
            {
                t.ExtremeFilter = ExtremeFilter.ShowAllDefault;
            }
        }

        public VATextReport(IReadOnlyVAProject project, IEnumerable<IBaseData> selectedDesignItems)
            : base(ReportStatus.SystemReport)
        {
            mProject = project;
            SetupFilters();
            // Tables are found by exact title; if no table has that title, that design category is
            // skipped silently.
            var memTable = AvailableTables.FirstOrDefault(t => t.Title == "Member Design Results");
            if (memTable != null)
            {
                // Exact runtime type comparison, so an item whose type derives from Member does
                // not match.
                if (selectedDesignItems.Any(i => i.GetType() == typeof(Member)))
                {
                    AddTable(memTable);
                    // Both the structural and the design filters are switched, so design rows
                    // follow the selection of their underlying objects.
                    mFilters[typeof(IXRARIX.VisualAnalysis.Data.Structure.Member)].FilterSetting = ModelObjectFilter.ShowSelected;
                    mFilters[typeof(IXRARIX.VisualAnalysis.Data.Design.DesignMember)].FilterSetting = ModelObjectFilter.ShowSelected;
                }
            }
            var plateTable = AvailableTables.FirstOrDefault(t => t.Title == "Plate Design Results");
            if (plateTable != null)
            {
                if (selectedDesignItems.Any(i => i.GetType() == typeof(Plate)))
                {
                    AddTable(plateTable);
                    mFilters[typeof(IXRARIX.VisualAnalysis.Data.Structure.Plate)].FilterSetting = ModelObjectFilter.ShowSelected;
                    mFilters[typeof(IXRARIX.VisualAnalysis.Data.Design.DesignPlate)].FilterSetting = ModelObjectFilter.ShowSelected;
                }
            }
            var connTable = AvailableTables.FirstOrDefault(t => t.Title == "Connection Groups");
            if (connTable != null)
            {
                if (selectedDesignItems.Any(i => i.GetType() == typeof(ConnectionGroup)))
                {
                    AddTable(connTable);
                    mFilters[typeof(ConnectionGroup)].FilterSetting = ModelObjectFilter.ShowSelected;
                }
            }
        }

        /// <summary>
        /// this is expensive and will generate the whole report
        /// WARNING: don't mix this with the other methods that generate the report
        /// </summary>
        public IReadOnlyList<IReportTable> GetGeneratedReportTables()
        {
            // Generation must come first because SetupReportedTables reads HasSubTables and
            // HaveGeneratedRows, which describe the generated state.
            GenerateReport();
            SetupReportedTables();
            return mReportedTables;
        }
        public sealed override ReportTable AddTable(IReportTable table, int beforeTable = -1)
        {
            var ret = base.AddTable(table, beforeTable);
            if(ret is VAReportTable vart)
            {
                // Applies the project's plane-structure setting to the columns of every VA table,
                // however it is added; this reads mProject.Criteria, so the project must be set.
                vart.SetPlaneStructureIncludedColumns(mProject.Criteria.IsPlaneStructure);
            }
            return ret;
        }

        private void SetupReportedTables()
        {
            mReportedTables = new List<IReportTable>();
            foreach (var t in IncludedTables)
            {
                // A table with sub-tables is replaced by its sub-tables and is not listed itself;
                // a table without them is listed only if it produced rows.
                if (t.HasSubTables)
                {
                    foreach (var s in t.SubTables)
                    {
                        mReportedTables.Add(s);
                    }
                }
                else if (t.HaveGeneratedRows)
                {
                    mReportedTables.Add(t);
                }
            }
        }

        private void SetupFilters()
        {
            // The VA report filters (VAReportTypeDefinitions.FilterTypes) are not part of this
            // build, so a report has no filter types to set up.
            foreach (var t in Type.EmptyTypes)
            {
                mFilters.Add(t, new ModelFilter());
            }
        }

        private void AddTablesForTypes(IEnumerable<IBaseData> items)
        {
            // Records runtime types already handled, so only the first selected item of each type
            // adds tables and sets the filter.
            List<Type> filterTypes = new List<Type>();
            foreach (var d in items)
            {
                Type dataType = d.GetType();
                if (!filterTypes.Contains(dataType))
                {
                    filterTypes.Add(dataType);
                    foreach (var t in AvailableTables)
                    {
                        // Only primary tables whose data type matches exactly and that would
                        // produce rows under the current filters are added.
                        if (t.DataType == dataType && t.IsPrimary && t.WouldGenerateRows(this))
                        {
                            AddTable(t);
                            // Called once per matching table; repeated calls give the same
                            // setting.
                            SetSelectedFilter(dataType, d);
                        }
                    }
                }
            }
        }

        private void SetSelectedFilter(Type T, IBaseData obj)
        {
            Type dataType = T;
            // in the case of results don't use the result type, but the type of the Data object (Member or Plate)
            if ((obj as IXRARIX.VisualAnalysis.Data.Results.Result)?.DataObject is object de)
            {
                dataType = de.GetType();
            }
            else if ((obj as Load)?.DataElement is BaseData lde)
            {
                dataType = lde.GetType();
            }

            // For example, a selected member result maps to the Member type, and only that filter
            // is set to ShowSelected; if no filter exists for the type, nothing changes.
            var filterableType = GetFilterableType(dataType);
            if (mFilters.ContainsKey(filterableType))
            {
                mFilters[filterableType].FilterSetting = ModelObjectFilter.ShowSelected;
            }
        }

        #region Getters
        // service cases
        public IEnumerable<ServiceCase> ServiceCases => mProject.LoadManager.ServiceCases.Where(c => !c.IsEmpty).Where(sc => ShowServiceCase(sc.Name)).ToList();

        // load cases
        public IEnumerable<LoadCase> LoadedCases => mProject.LoadManager.LoadedCases.Where(c => !c.IsEmpty).Where(lc => ShowServiceCase(lc.Name)).ToList();
        public IEnumerable<MovingLoadCase> MovingLoadCases => mProject.LoadManager.MovingLoadCases.ToList();

        public IEnumerable<FactoredCombination> FactoredCombinations => mProject.LoadManager.FactoredCombinations.Where(fc => !fc.IsServiceCase).ToList();
        public IEnumerable<FactoredCombination> CustomCombinations => mProject.LoadManager.FactoredCombinations.Where(fc => !fc.IsServiceCase && !fc.IsAutoGenerated).ToList();

        // analysis and results
        public IEnumerable<ResultCase> ResultCases => mProject.Results.Where(rc => ShowResultCase(rc.FullName)).ToList();
        /// <summary>
        /// Mode shape and influence line cases are excluded from this list.
        /// </summary>
        public IEnumerable<ResultCase> ResultCasesWithRealResults => ResultCases.Where(rc => rc.ResultCaseType != ResultCaseType.ModeShape && rc.ResultCaseType != ResultCaseType.InfluenceLine).ToList();

        public IReadOnlyVAProject Project => mProject;

        // Structure
        public IEnumerable<Node> AllNodes => FilteredObjects(mProject.Model.AllNodes);
        public IEnumerable<Spring> Springs => FilteredObjects(mProject.Model.Springs);
        public IEnumerable<Member> Members => FilteredObjects(mProject.Model.Members);
        public IEnumerable<Plate> AllPlates => FilteredObjects(mProject.Model.AllPlates);
        public IEnumerable<Cable> Cables => FilteredObjects(mProject.Model.Cables);
        public IEnumerable<Area> Areas => FilteredObjects(mProject.Model.Areas);
        public IEnumerable<Vertex> Vertices => FilteredObjects(mProject.Model.Vertices);
        public IEnumerable<AreaSide> AreaSides => FilteredObjects(mProject.Model.AreaSides);
        /// <summary>
        /// Materials and member sections are returned without object filtering.
        /// </summary>
        public IEnumerable<IXRARIX.Data.Materials.Material> Materials => Project.Model.UsedMaterials;
        public IEnumerable<Foundation> Foundations => FilteredObjects(mProject.Model.Foundations);
        public IEnumerable<MemberSection> UsedMemberSections => mProject.Model.UsedMemberSections;

        // Loads
        public IEnumerable<L> FilteredLoads<L>(IEnumerable<L> loads) where L : Load
        {
            switch (Filter<L>())
            {
                case ModelObjectFilter.ShowSelected:
                    return loads.Where(l => l.IsSelected);
                case ModelObjectFilter.ShowNameMatch:
                    // Name matching tests the name of the load's DataElement, not of the load
                    // itself.
                    return loads.Where(l => NameFilter<L>().IsMatch(l.DataElement.Name));
            }
            // Any other filter setting returns the loads unfiltered.
            return loads;
        }
        public IEnumerable<NodeLoad> NodeLoads(LoadCase lc) => FilteredLoads(lc.NodeLoads);
        public IEnumerable<AreaLoad> AreaLoads(LoadCase lc) => FilteredLoads(lc.AreaLoads);
        public IEnumerable<AreaSideLoad> AreaSideLoads(LoadCase lc)
        {
            switch (Filter<AreaSideLoad>())
            {
                case ModelObjectFilter.ShowSelected:
                    return lc.AreaSideLoads.Where(l => l.IsSelected);
                // Unlike FilteredLoads, a name-match setting here does not narrow area side loads;
                // only a selection filter does.
                case ModelObjectFilter.ShowNameMatch:
                default:
                    return lc.AreaSideLoads;
            }
        }
        public IEnumerable<MemberLoad> MemberLoads(LoadCase lc) => FilteredLoads(lc.MemberLoads);
        public IEnumerable<PlateLoad> PlateLoads(LoadCase lc) => FilteredLoads(lc.PlateLoads);

        public IEnumerable<MemberMeshResult.MemberMeshItem> MemberMeshResults
        {
            get
            {
                // A project without member mesh results yields an empty sequence.
                if (mProject.MemberMeshResults == null)
                {
                    return Enumerable.Empty<MemberMeshResult.MemberMeshItem>();
                }
                switch (Filter<Member>())
                {
                    case ModelObjectFilter.ShowSelected:
                        // Each mesh item is matched to a model member by ID; items whose member is
                        // not in the model are dropped under either filter.
                        return mProject.MemberMeshResults.Information.Where(inf => mProject.Model.Members.FirstOrDefault(mem => mem.ID == inf.MemberID) is Member member && member.IsSelected).ToList();
                    case ModelObjectFilter.ShowNameMatch:
                        return mProject.MemberMeshResults.Information.Where(inf => mProject.Model.Members.FirstOrDefault(mem => mem.ID == inf.MemberID) != null && NameFilter<Member>().IsMatch(mProject.Model.Members.FirstOrDefault(mem => mem.ID == inf.MemberID).Name)).ToList();
                }
                // Unfiltered, the project's own sequence is returned without copying.
                return mProject.MemberMeshResults.Information;
            }
        }
        // design
        public IEnumerable<DesignGroup> DesignGroups => FilteredObjects(mProject.Design.DesignGroups);
        public IEnumerable<DesignMesh> DesignMeshes => FilteredObjects(mProject.Design.DesignMeshes);
        public IEnumerable<ConnectionGroup> ConnectionGroups => FilteredObjects(mProject.Design.ConnectionGroups);

        public Func<DesignMember, bool> IncludeMemberFunc()
        {
            // Design members are shown or hidden by the filter on their structural member.
            return m => Show(m.Member);
        }

        public Func<DesignPlate, bool> IncludePlateFunc()
        {
            return p => Show(p.Plate);
        }

        public Func<DemandParent, bool> DesignCaseFilter()
        {
            // only include demand that is from the included result cases
            var set = ResultCasesWithRealResults.Select(c => c.Tag).ToHashSet();
            return p => set.Contains(p.ResultCaseTag);
        }

        public string GetResultCaseID(Result result)
        {
            var rc = Project.FindCase(result);
            return GetResultCaseID(rc);
        }

        public string GetResultCaseID(ResultCase rc)
        {
            // The ID is the case's Tag as text, the same value DesignCaseFilter compares against.
            return rc.Tag.ToString();
        }
        #endregion

        /// <summary>
        /// For example, delta 0.5 and length 240 give 480; delta 0 gives an infinite or NaN ratio,
        /// and any ratio above 1E5 also yields NaN.
        /// </summary>
        public static double DeflectionSpanRatio(double delta, double length) => length / Math.Abs(delta) is double d && !(d > 1E5) ? d : double.NaN;

        /// <summary>
        /// True when any case name filter list has entries or any selection or name filter is
        /// active.
        /// </summary>
        public bool HasFilters => mServiceCaseNameFilter.Any() || mResultCaseNameFilterList.Any() || HasSelectionFilter || HasNamedFilter;
    }
}
