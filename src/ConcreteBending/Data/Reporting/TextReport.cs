/*
 * Assembles a text report over one project and exposes its filtered data to report tables. Each
 * constructor creates one ModelFilter per filter type, then either copies another report's style
 * or picks tables. Tables are picked from selected model items, from selected results under one
 * result case, or from selected design plates and members for a design view. Those filters are
 * switched to ShowSelected for the matched types. The collection properties apply the filters and
 * case name filters that tables read while generating. GetGeneratedReportTables runs generation
 * and then flattens the included tables into the list it returns.
 */
namespace IXRARIX.ConcreteBending.Data.Reporting {
    using IXRARIX.ConcreteBending.Data.Design;
    using IXRARIX.ConcreteBending.Data.Design.Beams;
    using IXRARIX.ConcreteBending.Data.Design.Plates;
    using IXRARIX.ConcreteBending.Data.Loads;
    using IXRARIX.ConcreteBending.Data.Results;
    using IXRARIX.ConcreteBending.Data.Structure;
    using IXRARIX.Core.Utility;
    using IXRARIX.Data;
    using IXRARIX.Data.Materials;
    using IXRARIX.Data.Report;
    using System;
    using System.Collections.Generic;
    using System.Linq;

    ///<summary>
    ///This report class is used to get all the text data for the output file
    ///</summary>
    public class TextReport : BaseTextReport, IProgramTextReport {
        /// <summary>
        /// Null until GetGeneratedReportTables runs; rebuilt on each call.
        /// </summary>
        private List<IReportTable> mReportedTables;
        private readonly IReadOnlyProject mProject;

        public TextReport(IReadOnlyProject project, ReportStatus status = ReportStatus.SystemReport) : base(status) {
            mProject = project;
            SetupFilters();
        }

        public TextReport(IReadOnlyProject project, ReportStatus status, ITextReport style) : base(status) {
            Debugging.AssertObject(style, "must not be null");
            // A null project is only tolerated for the two style statuses, where the report
            // carries style but no data.
            if (status != ReportStatus.CustomerStyle && status != ReportStatus.IXRARIXStyle) {
                Debugging.AssertObject(project, "project must be defined");
            }
            mProject = project;
            SetupFilters();
            // Runs after SetupFilters, so the filters already exist when the style is applied.
            CopyStyle(style);
        }

        public TextReport(IReadOnlyProject project, LoadCase lc, IEnumerable<IBaseData> selectedModelItems) : base(ReportStatus.SystemReport) {
            Debugging.CheckCondition(lc != null);
            mProject = project;
            SetupFilters();
            // The load case filter is set before tables are chosen, so the WouldGenerateRows
            // checks run with it in place.
            SetSingleLoadCaseFilter(lc?.Name);
            AddTablesForTypes(selectedModelItems);
        }

        public TextReport(IReadOnlyProject project, ResultCase rc, IEnumerable<Result> selectedResultItems) : base(ReportStatus.SystemReport) {
            Debugging.CheckCondition(rc != null);
            mProject = project;
            SetupFilters();
            SetSingleResultCaseFilter(rc?.FullName);
            AddTablesForTypes(selectedResultItems);
        }

        public TextReport(IReadOnlyProject project, DesignViewResult type, ReinforcingPatternBoundary pattern) : base(ReportStatus.SystemReport) {
            mProject = project;
            SetupFilters();
            AddTablesForTypes(type, pattern);
        }

        public IReadOnlyList<IReportTable> GetGeneratedReportTables() {
            // Rows must be generated before SetupReportedTables, which reads HaveGeneratedRows.
            GenerateReport();
            SetupReportedTables();
            return mReportedTables;
        }

        private void SetupReportedTables() {
            mReportedTables = new List<IReportTable>();
            foreach (IReportTable table in IncludedTables) {
                // A table with sub tables contributes only its sub tables, whether or not the
                // parent has rows. Other tables are kept only if they generated rows.
                if (table.HasSubTables) {
                    foreach (IReportTable sub in table.SubTables) {
                        mReportedTables.Add(sub);
                    }
                    continue;
                } else if (table.HaveGeneratedRows) {
                    mReportedTables.Add(table);
                }
            }
        }

        private void SetupFilters() {
            // Every constructor calls this before anything indexes mFilters, which the design
            // overload does directly by key.
            foreach (Type type in ReportTypeDefinitions.FilterTypes) {
                this.mFilters.Add(type, new ModelFilter());
            }
        }

        private void AddTablesForTypes(IEnumerable<IBaseData> items) {
            List<Type> list = new List<Type>();
            // The type list makes each type's tables be scanned once. For example, three beams and
            // one line support give two scans: Beam and LineSupport.
            foreach (IBaseData item in items) {
                Type dtype = FixTheHackedTypeSystem(item);
                if (!list.Contains(dtype)) {
                    list.Add(dtype);
                    foreach (IReportTable table in this.AvailableTables) {
                        // Results and Design group tables are excluded here. WouldGenerateRows is
                        // tested before the filter is narrowed, so it runs with the filter as it
                        // stood.
                        if (table.DataType == dtype && table.WouldGenerateRows(this) && table.Group != TableGroup.Results && table.Group != TableGroup.Design) {
                            this.AddTable(table, -1);
                            if (this.mFilters.ContainsKey(dtype)) {
                                this.mFilters[dtype].FilterSetting = ModelObjectFilter.ShowSelected;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Same as the model overload, but matches result tables by assignable type, since a result
        /// table may declare a base type of the data object or the result type itself.
        /// </summary>
        private void AddTablesForTypes(IEnumerable<Result> items) {
            var list = new List<Type>();
            foreach (Result result in items) {
                var dtype = FixTheHackedTypeSystem(result.DataObject);
                // Deduplication keys only on the data object's type. A later result with the same
                // data object type but a different result type is not scanned again.
                if (!list.Contains(dtype)) {
                    list.Add(dtype);
                    foreach (IReportTable table in this.AvailableTables) {
                        if ((table.DataType.IsAssignableFrom(dtype) || table.DataType.IsAssignableFrom(result.GetType())) && table.WouldGenerateRows(this) && table.Group == TableGroup.Results) {
                            this.AddTable(table, -1);
                            if (this.mFilters.ContainsKey(dtype)) {
                                this.mFilters[dtype].FilterSetting = ModelObjectFilter.ShowSelected;
                            } else if (mFilters.Keys.SingleOrFalse(k => k.IsAssignableFrom(dtype), out var key)) {
                                this.mFilters[key].FilterSetting = ModelObjectFilter.ShowSelected;
                            }
                        }
                    }
                }
            }
        }

        private void AddTablesForTypes(DesignViewResult type, ReinforcingPatternBoundary pattern) {
            // A null Project makes both flags false, so no design table is added.
            bool hasPlatesSelected = Project?.Design.DesignPlates.Any(p => p.IsSelected) ?? false;
            bool hasMembersSelected = Project?.Design.DesignMembers.Any(m => m.IsSelected) ?? false;

            foreach (IReportTable table in this.AvailableTables) {
                // && binds tighter than ||, so a table matches if plates are selected and it is a
                // DesignPlate table, or if members are selected and it is a DesignMember table.
                if (table.Group == TableGroup.Design &&
                    (hasPlatesSelected && table.DataType == typeof(DesignPlate) ||
                        hasMembersSelected && table.DataType == typeof(DesignMember))) {
                    // Tables not derived from BaseReportTable yield null here and are skipped.
                    var bt = table as BaseReportTable;
                    if (bt != null && bt.IsAvailableDesignTable(type, pattern)) {
                        // The filter is set before WouldGenerateRows so the test runs against the
                        // selected items only. DesignPlates and DesignBeams read the Plate and Beam
                        // filters.
                        this.mFilters[table.DataType == typeof(DesignPlate) ? typeof(Plate) : typeof(Beam)].FilterSetting = ModelObjectFilter.ShowSelected;
                        if (table.WouldGenerateRows(this)) {
                            this.AddTable(table, -1);
                        }
                    }
                }
            }
        }

        public bool HasFilters => this.mServiceCaseNameFilter.Any() || this.mResultCaseNameFilterList.Any() || this.HasSelectionFilter || this.HasNamedFilter;

        /// <summary>
        /// Empty service cases are dropped, and so are cases hidden by the name filter. The query
        /// runs again on each access.
        /// </summary>
        public IEnumerable<ServiceCase> ServiceCases => this.Project.LoadManager.ServiceCases.Where(x => !x.IsEmpty).Where(sc => this.ShowServiceCase(sc.Name)).ToList();

        public IEnumerable<FactoredCombination> FactoredCombinations => this.Project.LoadManager.FactoredCombinations.ToList();

        public IReadOnlyList<ResultCase> ResultCases => this.Project.Results.Where(rc => this.ShowResultCase(rc.FullName)).ToList();

        /// <summary>
        /// Rebuilds ResultCases on every call, so the result case filter applies to the tag check.
        /// </summary>
        public bool ShowResultCase(int tag) => this.ResultCases.Any(r => r.Tag == tag);

        /// <summary>
        /// The ID is the tag in text form, e.g. tag 7 gives "7".
        /// </summary>
        public string GetResultCaseID(ResultCase rc) => rc.Tag.ToString();

        public IReadOnlyProject Project => mProject;

        public Concrete Concrete => Project.Model.Concrete;

        #region Model Objects

        /// <summary>
        /// ShowSelected keeps selected beams and ShowNameMatch keeps names matching the Beam name
        /// filter. Any other setting returns all beams.
        /// </summary>
        public IEnumerable<Member> Beams => this.Filter<Beam>() switch {
            ModelObjectFilter.ShowSelected => this.Project.Beams.Where(d => d.IsSelected),
            ModelObjectFilter.ShowNameMatch => this.Project.Beams.Where(o => this.NameFilter<Beam>().IsMatch(o.Name)),
            _ => this.Project.Beams,
        };
        /// <summary>
        /// Uses the Beam filter, not a design-specific one, and matches the name filter against the
        /// design member's own name.
        /// </summary>
        public IEnumerable<DesignMember> DesignBeams => this.Filter<Beam>() switch {
            ModelObjectFilter.ShowSelected => this.Project.Design.DesignMembers.Where(b => b.IsSelected),
            ModelObjectFilter.ShowNameMatch => this.Project.Design.DesignMembers.Where(o => this.NameFilter<Beam>().IsMatch(o.Name)),
            _ => this.Project.Design.DesignMembers,
        };
        /// <summary>
        /// Same three-way choice as Beams, driven by the LineSupport filter.
        /// </summary>
        public IEnumerable<Member> LineSupports => this.Filter<LineSupport>() switch {
            ModelObjectFilter.ShowSelected => this.Project.LineSupports.Where(d => d.IsSelected),
            ModelObjectFilter.ShowNameMatch => this.Project.LineSupports.Where(o => this.NameFilter<LineSupport>().IsMatch(o.Name)),
            _ => this.Project.LineSupports,
        };
        public IEnumerable<Plate> Plates => this.FilteredObjects(this.Project.Model.Plates);
        public IEnumerable<DesignPlate> DesignPlates => this.FilterByOther(this.Project.Design.DesignPlates, x => x.Plate);
        public IEnumerable<PointSupport> PointSupports => this.FilteredObjects(this.Project.PointSupports);
        public IEnumerable<LoadPoint> LoadPoints => this.FilteredObjects(this.Project.LoadPoints);
        public IEnumerable<Area> Areas => this.FilteredObjects(this.Project.Areas);
        public IEnumerable<Vertex> Vertices => this.FilteredObjects(this.Project.Vertices);
        /// <summary>
        /// These three per-case accessors filter the loads of the given service case, not the whole
        /// project.
        /// </summary>
        public IEnumerable<AreaLoad> AreaLoads(ServiceCase sc) => this.FilteredObjects(sc.AreaLoads);
        public IEnumerable<MemberLoad> MemberLoads(ServiceCase sc) => this.FilteredObjects(sc.MemberLoads);
        public IEnumerable<PointLoad> NodeLoads(ServiceCase sc) => this.FilteredObjects(sc.NodeLoads);

        /// <summary>
        /// Provides the conversion from real area to the currently set per unit with quantity for the reports
        /// </summary>
        /// <param name="area">Area to be applied the conversion factor</param>
        /// <returns>Converted value of the per unit area quantity.</returns>
        public double PerProjectWidth(double area) {
            return Project.Criteria.ConcreteCriteria.QuantityPerUnitWidth(area);
        }

        /// <summary>
        /// The text label for the selected per unit width quantity
        /// </summary>
        /// <returns>The unit label.</returns>
        public string ProjectWidthText() {
            return Project.Criteria.ConcreteCriteria.UnitWidthText;
        }

        #endregion

        /// <summary>
        /// Maps a plain Member to LineSupport or Beam by its source, so filters and tables keyed by
        /// those types match; any other object keeps its runtime type.
        /// </summary>
        private static Type FixTheHackedTypeSystem(IBaseData dataObject) {
            // The exact-type comparison means only plain Member objects are remapped; types
            // derived from Member keep their own type.
            Type dtype = dataObject.GetType();
            if (dtype == typeof(Member)) {
                Member member = dataObject as Member;
                Debugging.CheckCondition(member != null);
                if (member != null) {
                    // Any source other than Beam is treated as a line support.
                    if (member.Source != MemberSource.Beam) {
                        return typeof(LineSupport);
                    } else {
                        return typeof(Beam);
                    }
                }
            }
            return dtype;
        }

    }
}
