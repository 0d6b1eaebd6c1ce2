using System;
using System.IO;
using System.Linq;
using System.Collections.Generic;
using System.Xml.Linq;
using System.Text;
using IXRARIX.Core.Interfaces;
using IXRARIX.Core.Utility;
using IXRARIX.Core.Units;
using IXRARIX.Data.Preferences;
using IXRARIX.Data.Annotations;

namespace IXRARIX.Data.Report
{
    /// <summary>
    /// Model a basic report, not the tables themselves but styling & options.
    /// </summary>
    public abstract class BaseTextReport : ITextReport
    {
        /// <summary>
        /// Default name used for saving reports.
        /// </summary>
        public const string DefaultName = "Unsaved";

        // Report options. Never modify the strings here as they are used as keys and to save preferences.
        #region Page Options
        public static readonly BoolPreference PrintLandscape = new BoolPreference(
            "Landscape Mode", defaultValue: false, display: BoolPreference.Display.YesNo);
        public static readonly PhysicalPreference LeftMargin = new PhysicalPreference(
            "Left Margin", defaultValue: 0.5, unit: ETUnit.LENGTH_SMALL_UNIT, minValue: 0.0, maxValue: 10, displayDecimals: -1);
        public static readonly PhysicalPreference TopMargin = new PhysicalPreference(
            "Top Margin", defaultValue: 0.5, unit: ETUnit.LENGTH_SMALL_UNIT, minValue: 0.0, maxValue: 10, displayDecimals: -1);
        public static readonly PhysicalPreference RightMargin = new PhysicalPreference(
            "Right Margin", defaultValue: 0.5, unit: ETUnit.LENGTH_SMALL_UNIT, minValue: 0.0, maxValue: 10, displayDecimals: -1);
        public static readonly PhysicalPreference BottomMargin = new PhysicalPreference(
            "Bottom Margin", defaultValue: 0.5, unit: ETUnit.LENGTH_SMALL_UNIT, minValue: 0.0, maxValue: 10, displayDecimals: -1);
        public static readonly BoolPreference SelectedResultsConcise = new BoolPreference(
            "Concise selected result reports", defaultValue: true, display: BoolPreference.Display.YesNo);
        public static readonly BoolPreference ShowAllTables = new BoolPreference(
            "Show All Possible Tables", defaultValue: false, display: BoolPreference.Display.YesNo);

        public static readonly FontPreference PageTitleFont = new FontPreference(
            "Page Titles", new IXRARIXFont("Tahoma", 11f, IXRARIXFontStyle.Bold));
        public static readonly FontPreference TableTextFont = new FontPreference(
            "Table Text", new IXRARIXFont("Tahoma", 8f, IXRARIXFontStyle.Regular));
        public static readonly FontPreference TableTitleFont = new FontPreference(
            "Table Titles", new IXRARIXFont("Tahoma", 9f, IXRARIXFontStyle.Bold));
        public static readonly FontPreference HeaderFont = new FontPreference(
            "Headers", new IXRARIXFont("Tahoma", 9f, IXRARIXFontStyle.Regular));
        public static readonly FontPreference FooterFont = new FontPreference(
            "Footers", new IXRARIXFont("Tahoma", 9f, IXRARIXFontStyle.Regular));
        public static readonly FontPreference ExtremesFont = new FontPreference(
            "Table Extremes", new IXRARIXFont("Tahoma", 8f, IXRARIXFontStyle.Bold));

        public static readonly PhysicalPreference HeaderHeight = new PhysicalPreference(
            "Header Height", defaultValue: 0.75, unit: ETUnit.LENGTH_SMALL_UNIT, minValue: 0.1, maxValue: 3, displayDecimals: -1);

        public static readonly StringPreference CustomImageFilePath = new StringPreference("Customer Logo", "", "Graphic Images|*.jpg;*.png");
        public static readonly OptionPreference CustomImageAlignment = new OptionPreference("Logo Alignment", 0, new List<string> { "Left", "Right" });

        public static readonly OptionPreference<Justification> ColumnJustificationText = new OptionPreference<Justification>(
            "Justification, Text data", index: 1, options: ReportEnumHelper.Justifications, e => e.GetNiceName());
        public static readonly OptionPreference<Justification> ColumnJustificationPhysical = new OptionPreference<Justification>(
            "Justification, Physical data", index: 2, options: ReportEnumHelper.Justifications, e => e.GetNiceName());


        #endregion


        /// <summary>
        /// The name of this report.
        /// </summary>
        string mName;

        /// <summary>
        /// Object model filters.
        /// </summary>
        protected Dictionary<Type, ModelFilter> mFilters;

        /// <summary>
        /// Filter service load cases by name.
        /// </summary>
        protected List<string> mServiceCaseNameFilter;

        /// <summary>
        /// Filter result cases by name.
        /// </summary>
        protected List<string> mResultCaseNameFilterList;

        /// <summary>
        /// The tables that will be included in the report.
        /// </summary>
        List<ReportTable> mIncludedTables;

        /// <summary>
        /// has this report been amended since the last generation?
        /// </summary>
        bool mNeedsGeneration;

        /// <summary>
        /// Is this report a system report, or a user defined customer style?
        /// </summary>
        readonly ReportStatus mStatus;

        /// <summary>
        /// Which table is selected in the GUI based on what headers/footers you want to adjust
        /// </summary>
        protected ReportTable mSelectedTable;

        /// <summary>
        /// The one and only constructor.
        /// </summary>
        public BaseTextReport(ReportStatus status = ReportStatus.SystemReport)
        {
            mStatus = status;

            Name = BaseTextReport.DefaultName;

            mServiceCaseNameFilter = new List<string>();
            mResultCaseNameFilterList = new List<string>();
            mIncludedTables = new List<ReportTable>();

            this.mFilters = new Dictionary<Type, ModelFilter>();
            this.mNeedsGeneration = true;
        }

        protected void CopyStyle(ITextReport style)
        {
            // Subclasses must fill mFilters before copying a style, because only keys already
            // present here are copied, and each one must also exist in the source style's filters.
            Debugging.CheckCondition(mFilters.Any());

            mName = style.Name;

            // ToList takes copies, so later edits to the source style's case lists do not show up
            // here.
            mServiceCaseNameFilter = style.ServiceCaseNameFilter.ToList();
            mResultCaseNameFilterList = style.ResultCaseNameFilter.ToList();

            // copy
            mIncludedTables.Clear();
            foreach (var table in style.IncludedTables)
            {
                // Tables are cloned so this report never shares table instances, and their
                // generated rows, with the style it copies.
                var clone = ReportTable.Clone((ReportTable)table);
                mIncludedTables.Add(clone);
            }
            // The selection moves to the first cloned table, or null when the style has no tables,
            // because the old selection is no longer in the list.
            mSelectedTable = mIncludedTables.FirstOrDefault();

            var temp = style as BaseTextReport;
            Debugging.CheckCondition(temp != null);
            if (temp != null)
            {
                foreach (var item in mFilters)
                {
                    this.mFilters[item.Key].Copy(temp.mFilters[item.Key]);
                }
            }

            this.mNeedsGeneration = true;
        }

        /// <summary>
        /// Name of this report.
        /// </summary>
        public string Name
        {
            get { return this.mName; }
            // A null name is stored as an empty string, so Name never returns null.
            set { if (value == null) { this.mName = ""; } else { this.mName = value; } }
        }


        /// <summary>
        /// Is this report a system defined, or customized?
        /// </summary>
        public ReportStatus Status
        {
            get { return this.mStatus; }
        }

        /// <summary>
        /// Is this report a system defined, or customized?
        /// </summary>
        public bool IsCustomerStyle
        {
            get { return ReportStatus.CustomerStyle == this.mStatus; }
        }

        #region Filters

        /// <summary>
        /// Provide access to current object filter setting.
        /// </summary>
        public ModelObjectFilter Filter<T>()
        {
            Debugging.CheckCondition(mFilters.Any());

            Type type = typeof(T);
            // A type with no filter shows everything.
            if (!mFilters.ContainsKey(type)) { return ModelObjectFilter.ShowAll; }
            return mFilters[type].FilterSetting;
        }

        public bool Show<T>(T obj) where T : BaseData
        {
            ModelFilter filter;
            if (mFilters.TryGetValue(key: typeof(T), value: out filter))
            {
                switch (filter.FilterSetting)
                {
                    case ModelObjectFilter.ShowSelected:
                        return obj.IsSelected;

                    // Name matching goes through NameFilter, which falls back to the default
                    // filter when the type has no entry.
                    case ModelObjectFilter.ShowNameMatch:
                        return NameFilter<T>().IsMatch(obj.Name);
                }
            }
            // Types without a filter entry, and settings other than the two handled above, let
            // every object through.
            return true;
        }

        public UnnamedObjectFilter UnnamedFilter<T>()
        {
            Type type = typeof(T);
            if (mFilters.ContainsKey(type)) { return mFilters[type].UnnamedFilterSetting; }
            Log.Warning("Report unnamed filters are not expecting type: " + type.ToString());
            return UnnamedObjectFilter.ShowAll;
        }

        public string NameFilterString<T>()
        {
            Type type = typeof(T);
            if (mFilters.ContainsKey(type)) { return mFilters[typeof(T)].NameFilter.FilterString; }
            Log.Warning("Report name filters are not expecting type: " + type.ToString());
            return "*";
        }

        public IEnumerable<T> FilteredObjects<T>(IEnumerable<T> items) where T : BaseData
        {
            switch (Filter<T>())
            {
                case ModelObjectFilter.ShowSelected : return items.Where(o => o.IsSelected);
                // The name filter is looked up again for each item; the result is the same for
                // every item, so it could be fetched once.
                case ModelObjectFilter.ShowNameMatch: return items.Where(o => NameFilter<T>().IsMatch(o.Name));
            }
            return items;
        }

        /// <summary>
        /// Filter this item if the item that it belongs to would be filtered.
        /// </summary>
        protected IEnumerable<T1> FilterByOther<T1, T2>(IEnumerable<T1> items, Func<T1, T2> transform) 
            where T1 : BaseData where T2 : BaseData
        {
            // An item is hidden when the object returned by the transform would be hidden by its
            // own type's filter.
            return items.Where((x) => { return Show(transform(x)); });
        }

        #endregion

        #region Load Case Filters

        /// <summary>
        /// Filter by service load case names.
        /// </summary>
        public IReadOnlyList<string> ServiceCaseNameFilter
        {
            get { return mServiceCaseNameFilter; }
            set
            {
                // Assigning null or an empty list clears the filter, which then lets every case
                // through.
                mServiceCaseNameFilter.Clear();
                if (value != null)
                {
                    mServiceCaseNameFilter.AddRange(value);
                }
                SetTablesDirty();
            }
        }

        /// <summary>
        /// Filter by result load case names.
        /// </summary>
        public IReadOnlyList<string> ResultCaseNameFilter
        {
            get { return mResultCaseNameFilterList; }
            set
            {
                mResultCaseNameFilterList.Clear();
                if (value != null)
                {
                    mResultCaseNameFilterList.AddRange(value);
                }
                SetTablesDirty();
            }
        }

        #endregion

        /// <summary>
        /// returns true if any filters are currently active
        /// </summary>
        public bool HasSelectionFilter
        {
            get { return mFilters.Any(x => x.Value.FilterSetting == ModelObjectFilter.ShowSelected); }
        }

        /// <summary>
        /// returns true if any filters related to named objects are currently active
        /// </summary>
        public bool HasNamedFilter
        {
            get { return mFilters.Any(f => f.Value.FilterSetting == ModelObjectFilter.ShowNameMatch); }
        }

        /// <summary>
        /// Called when the model selection changes. Reports that apply to 
        /// selections will be re-generated on the next Paint.
        /// </summary>
        public void OnSelectionChange()
        {
            if (HasSelectionFilter)
            {
                SetTablesDirty();
            }
        }

        #region table data

        /// <summary>
        /// Included tables
        /// </summary>
        public IReadOnlyList<IReportTable> IncludedTables
        {
            get { return this.mIncludedTables; }
        }

        /// <summary>
        /// Get which included table is considered as the active or selected report option.  This should be the table currently
        /// being shown in the report viewer or the table the user is trying to edit.
        /// </summary>
        public IReportTable SelectedTable
        {
            get
            {
                // Returns null when the stored selection has been removed from the included
                // tables, for example by RemoveTable or RearrangeTables.
                if (IsSelecteTableValid())
                {
                    return this.mSelectedTable;
                }
                return null;
            }
            set
            {
                this.SetSelectedTable(value);
            }
        }

        /// <summary>
        /// Determine if the currently selected table is in the included tables
        /// </summary>
        public bool IsSelecteTableValid()
        {
            return this.mSelectedTable != null && this.mIncludedTables.Contains(this.mSelectedTable);
        }

        /// <summary>
        /// Set the selected table
        /// </summary>
        public void SetSelectedTable(IReportTable table)
        {
            // Selecting a subtable selects its parent, because only top-level tables are held in
            // the included list.
            if (table?.ParentTable != null)
            {
                this.mSelectedTable = table.ParentTable as ReportTable;
            }
            else
            {
                this.mSelectedTable = table as ReportTable;
            }
        }

        /// <summary>
        /// Set the selected table
        /// </summary>
        public void SetSelectedTable(string tableName)
        {
            // Top-level titles are checked first; when none matches, the first subtable with that
            // title selects its parent. The selection becomes null when neither matches.
            this.mSelectedTable = this.mIncludedTables.FirstOrDefault(t => t.Title == tableName);

            // find if this is a subtable
            if (this.mSelectedTable == null)
            {
                foreach (var it in this.mIncludedTables)
                {
                    foreach (var st in it.SubTables)
                    {
                        if (st.Title == tableName)
                        { this.mSelectedTable = st.ParentTable as ReportTable; return; }
                    }
                }
            }
        }

        /// <summary>
        /// Find table in included tables
        /// </summary>
        public IReportTable FindTableOrSubTable(string tableName)
        {
            IReportTable table = this.mIncludedTables.FirstOrDefault(t => t.Title == tableName);
            if (table != null)
            {
                return table;
            }

            //find a subtable
            table = SubTable(tableName);

            return table;
        }

        /// <summary>
        /// searches through the included tables for a subtable with the given name
        /// </summary>
        public IReportTable SubTable(string tableName)
        {
            foreach (var it in this.mIncludedTables)
            {
                foreach (var st in it.SubTables)
                {
                    if (st.Title == tableName)
                    {
                        return st;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// A list of all possible tables that could be included in this report style.
        /// </summary>
        public IReadOnlyList<IReportTable> AvailableTables
        {
            get
            {
                Debugging.CheckCondition(TableFactory.Instance != null);
                return TableFactory.Instance.AvailableTables;
            }
        }

        /// <summary>
        /// Change the order of the included tables to the user's preference.
        /// </summary>
        /// <returns></returns>
        public bool RearrangeTables(IReadOnlyList<IReportTable> tables)
        {
            var newList = new List<ReportTable>();
            foreach (var table in tables)
            {
                // Every table passed in must already be included and castable to ReportTable; the
                // list passed in fully replaces the current order, so any table left out is
                // dropped from the report.
                Debugging.AssertCondition(mIncludedTables.Contains(table), "tables must already be included!");
                newList.Add((ReportTable)table);
            }
            this.mIncludedTables = newList;
            this.mNeedsGeneration = true;
            Log.Information(string.Format("Rearranged report, {0} tables.", mIncludedTables.Count));
            return true;
        }

        /// <summary>
        /// Add a table to the list of tables to include in the report.
        /// </summary>
        /// <returns></returns>
        public virtual ReportTable AddTable(IReportTable t, int beforeTable = -1)
        {
            Debugging.AssertObject(t, "table must be defined");
            // A fresh default clone is added so the caller's instance, often a template from
            // AvailableTables, is never changed by this report. Grouping and width are carried
            // over by hand because the default clone resets them.
            var newT = t.CloneDefault();

            newT.GroupingID = t.GroupingID;
            newT.WidthType = t.WidthType;

            Debugging.CheckCondition(newT.GetType() == t.GetType());

            FixDuplicateTableName(this.mIncludedTables, newT);
            // An index from 0 to Count inclusive inserts at that index; a negative or larger index
            // appends.
            if (beforeTable >= 0 && beforeTable <= mIncludedTables.Count)
            {
                this.mIncludedTables.Insert(beforeTable, newT);
            }
            else
            {
                this.mIncludedTables.Add(newT);
            }

            this.mNeedsGeneration = true;
            Log.Information("Add report table: " + t.Title);
            return newT;
        }

        /// <summary>
        /// Remove the given table from the list of tables to include in the report.
        /// </summary>
        /// <returns></returns>
        public bool RemoveTable(IReportTable t)
        {
            Debugging.AssertObject(t, "table must be defined");
            // Removing a subtable removes its parent table, and with it every sibling subtable.
            if (t?.ParentTable != null)
            {
                t = t.ParentTable;
            }

            if (this.mIncludedTables.Contains(t))
            {
                this.mIncludedTables.Remove((ReportTable)t);
                this.mNeedsGeneration = true;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Give a new title to the currently selected table... simpler for the GUI than
        /// having to track down which table instance is active.
        /// </summary>
        public string RenameActiveTable(string newTitle)
        {

            var table = this.SelectedTable as ReportTable;
            if (table != null)
            {
                // The active table is left out so that keeping its own title is not counted as a
                // duplicate. The error text is returned to the caller, and null means the title
                // was applied or there was no active table.
                if (NameComparer.WouldDuplicate(
                    mIncludedTables.Except(table).Select(n => n.Title), newTitle, false, false))
                {
                    return "Table titles must be unique.";
                }
                table.Title = newTitle;
            }
            return null;
        }

        /// <summary>
        /// Add a single table to this report and set it as the active table.
        /// </summary>
        public void SetSingleTable(ReportTable table, bool generate)
        {
            Debugging.AssertObject(table, "table must be defined");
            // The report holds only this table afterwards; the table is added as it is, not
            // cloned.
            this.mIncludedTables.Clear();
            this.mIncludedTables.Add(table);

            this.SelectedTable = table;

            if (generate)
            {
                table.ClearRows();
                table.Generate(this);
                // Only this one table was generated, which matches the report since it is now the
                // only table.
                this.mNeedsGeneration = false;
            }
        }

        #endregion

        /// <summary>
        /// Do any of the included tables get values from this type?
        /// </summary>
        public bool ContainsFilterableType(Type objectType)
        {
            foreach (var table in this.IncludedTables)
            {
                if (table.DataType == objectType)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Set all data filters to the given setting.
        /// </summary>
        public void SetAllFilters(ModelObjectFilter setting)
        {
            foreach (var item in this.mFilters)
            {
                this.mFilters[item.Key].FilterSetting = setting;
            }
            this.SetTablesDirty();
        }

        /// <summary>
        /// Set the object filter for the specified type...
        /// </summary>
        public void SetFilter<T>(ModelObjectFilter setting)
        {
            // A derived type may share its base type's filter; types with neither are ignored
            // silently.
            Type type = GetFilterableType(typeof(T));
            if (type != null)
            {
                this.mFilters[type].FilterSetting = setting;
                this.SetTablesDirty();
            }
        }

        public void SetNameFilter<T>(string filterString)
        {
            Type type = GetFilterableType(typeof(T));
            if (type != null)
            {
                this.mFilters[type].NameFilter.SetFilter(filterString);
                this.SetTablesDirty();
            }
        }

        /// <summary>
        /// Limit results to a specified service load case, 
        /// or set to null or empty string to clear the filter.
        /// </summary>
        public void SetSingleLoadCaseFilter(string loadCaseName)
        {
            mServiceCaseNameFilter.Clear();
            if (!string.IsNullOrEmpty(loadCaseName))
            {
                mServiceCaseNameFilter.Add(loadCaseName);
            }
            // Only load tables are cleared here, since only they use the service case filter.
            var loadTxTables = mIncludedTables.Where(tb => tb.Group == TableGroup.Loads);
            if (loadTxTables.Any())
            {
                SetTablesDirty(loadTxTables);
            }
        }

        /// <summary>
        /// Should we allow the specified case through the filter?
        /// </summary>
        public bool ShowServiceCase(string loadCaseName)
        {
            Debugging.AssertString(loadCaseName, "loadCaseName");
            // An empty filter list means no filtering is applied.
            if (!mServiceCaseNameFilter.Any())
            {
                return true;
            }
            else
            {
                if (mServiceCaseNameFilter.IndexOf(loadCaseName) >= 0)
                {
                    return true;
                }
                return false;
            }
        }

        /// <summary>
        /// Limit shown results to the given result case, 
        /// or set to null to not filter by results.
        /// </summary>
        public void SetSingleResultCaseFilter(string resultCaseName)
        {
            mResultCaseNameFilterList.Clear();
            if (!string.IsNullOrEmpty(resultCaseName))
            {
                mResultCaseNameFilterList.Add(resultCaseName);
            }
            // Only results tables are cleared here, since only they use the result case filter.
            var resultsTables = mIncludedTables.Where(tb => tb.Group == TableGroup.Results);
            if (resultsTables.Any())
            {
                SetTablesDirty(resultsTables);
            }
        }

        /// <summary>
        /// Should we allow the specified case through the filter?
        /// </summary>
        public bool ShowResultCase(string resultCaseName)
        {
            Debugging.AssertString(resultCaseName, "resultCaseName");
            return !mResultCaseNameFilterList.Any() || mResultCaseNameFilterList.Contains(resultCaseName);
        }

        /// <summary>
        /// Set all tables as needing to be re-generated before being shown.
        /// </summary>
        public void SetTablesDirty(IEnumerable<IReportTable> tables = null)
        {
            // An empty or null list clears every included table; when no tables are included, the
            // generation flag is left unchanged.
            if (tables != null && tables.Any())
            {
                foreach (var table in tables)
                {
                    ((ReportTable)table).ClearRows();
                }
                mNeedsGeneration = true;
            }
            else if (mIncludedTables.Count > 0)
            {
                mIncludedTables.ForEach(t => t.ClearRows());
                mNeedsGeneration = true;
            }
        }

        public bool HasSideBySideTables
        {
            get { return IncludedTables.Any(t => t.WidthType != TableWidthType.Full); }
        }

        public string AsDelimitedText(char delimeter)
        {
            var sb = new StringBuilder();

            // builds delimited text file for non-grahic text tables
            sb.AppendLine(Name);
            foreach (var table in IncludedTables)
            {
                if (table.Group != TableGroup.Graphic)
                {
                    // A table with subtables is exported through those subtables only, and tables
                    // with no generated rows are left out, so the report must be generated first
                    // for its data to appear.
                    if (!table.HasSubTables && table.HaveGeneratedRows)
                    {
                        sb.Append(table.AsDelimitedText(this, delimeter));
                        sb.AppendLine("");
                    }
                    else if (table.HasSubTables)
                    {
                        foreach (var subTable in table.SubTables)
                        {
                            if (subTable.HaveGeneratedRows)
                            {
                                sb.Append(subTable.AsDelimitedText(this, delimeter));
                                sb.AppendLine("");
                            }
                        }
                    }
                }
            }
            return sb.ToString();
        }

        /// <summary>
        /// Write this report style to file.
        /// </summary>
        public void Write(BinaryWriter stream)
        {
            // The leading and trailing version stamps must match the value Read checks with
            // ReadFile.CheckVersion and DoubleCheckVersion; changing the order or count of the
            // fields written between them breaks every saved style unless Read branches on a new
            // version.
            stream.Write(20160910);
            stream.Write(this.Name);
            stream.Write(this.mFilters.Count);
            foreach (var item in this.mFilters)
            {
                // Filters are keyed by the full type name here, while the XML form uses the short
                // type Name; the two formats therefore match filters differently.
                stream.Write(item.Key.ToString());
                item.Value.Write(stream);
            }
            stream.Write(this.mServiceCaseNameFilter.Count);
            foreach (var f in this.mServiceCaseNameFilter)
            {
                stream.Write(f);
            }
            stream.Write(this.mResultCaseNameFilterList.Count);
            foreach (var f in this.mResultCaseNameFilterList)
            {
                stream.Write(f);
            }

            stream.Write(this.mIncludedTables.Count);
            foreach (ReportTable tb in this.mIncludedTables)
            {
                TableFactory.WriteTable(stream, tb);
            }
            // This closing stamp is checked again at the end of Read, so anything written after
            // the tables must also be read before that check.
            stream.Write(20160910);
        }

        /// <summary>
        /// Read this report style from file.
        /// </summary>
        public void Read(BinaryReader stream)
        {
            // Files stamped at or below 20160822 use the older layout, which has no per-filter
            // type names and carries extra trailing fields, so they take a separate path.
            int fileVersion = ReadFile.CheckVersion(stream, "BaseTextReport", 20160910);
            if (fileVersion <= 20160822)
            {
                ReadOldVA(stream, fileVersion);
                return;
            }

            this.Name = stream.ReadString();
            // get filter count
            int num = stream.ReadInt32();
            for (int i = 0; i < num; i++)
            {
                // all fields are read here because we don't know if they exist or not.
                ReadFilterOrIgnoreData(stream);
            }
            int serviceCaseCount = stream.ReadInt32();
            mServiceCaseNameFilter.Clear();
            for (int i = 0; i < serviceCaseCount; i++)
            {
                var v = stream.ReadString();
                mServiceCaseNameFilter.Add(v);
            }
            int resultCaseCount = stream.ReadInt32();
            mResultCaseNameFilterList.Clear();
            for (int i = 0; i < resultCaseCount; i++)
            {
                var v = stream.ReadString();
                mResultCaseNameFilterList.Add(v);
            }
            // clear all items since we are reading them all.
            int count = stream.ReadInt32();
            mIncludedTables.Clear();
            for (int i = 0; i < count; i++)
            {
                var t = TableFactory.ReadTable(stream);
                if (t != null) { mIncludedTables.Add(t); }
            }

            // Reading replaces the table list, so any earlier selection would point at a table no
            // longer included; the first table, or null when none were read, becomes the
            // selection.
            mSelectedTable = mIncludedTables.FirstOrDefault();

            ReadFile.DoubleCheckVersion(stream, fileVersion);
        }

        /// <summary>
        /// Reads the old layout in a fixed field order: name, filters in dictionary order with no
        /// type names, case filters, tables, an unused flag, then fields that depend on the
        /// version.
        /// </summary>
        private void ReadOldVA(BinaryReader stream, int fileVersion)
        {
            this.Name = stream.ReadString();
            int num = 0;

            // Old files hold filters in the order the dictionary enumerates, with no type names,
            // and at most 14 of them; this relies on the subclass adding its filters in that same
            // order.
            foreach (var item in this.mFilters)
            {
                num++;
                mFilters[item.Key].Read(stream);
                if (num == 14)
                    break;
            }

            int serviceCaseCount = stream.ReadInt32();
            mServiceCaseNameFilter.Clear();
            for (int i = 0; i < serviceCaseCount; i++)
            {
                string v = stream.ReadString();
                mServiceCaseNameFilter.Add(v);
            }
            int resultCaseCount = stream.ReadInt32();
            mResultCaseNameFilterList.Clear();
            for (int i = 0; i < resultCaseCount; i++)
            {
                string v = stream.ReadString();
                mResultCaseNameFilterList.Add(v);
            }
            // clear all items since we are reading them all.
            int count = stream.ReadInt32();
            mIncludedTables.Clear();
            for (int i = 0; i < count; i++)
            {
                var t = TableFactory.ReadTable(stream);
                if (t != null) { mIncludedTables.Add(t); }
            }
            // The flag must still be consumed so that the fields after it line up.
            stream.ReadBoolean(); // no longer used text includes pictures

            mSelectedTable = mIncludedTables.FirstOrDefault();

            // Files from 20160812 onward carry a counted list of length-prefixed blocks that are
            // skipped whole.
            if (fileVersion >= 20160812)
            {
                int num2 = stream.ReadInt32();
                for (int i = 0; i < num2; i++)
                {
                    int bytes = stream.ReadInt32();
                    ReadFile.EatTheStream(stream, bytes);
                }
            }
            // Files from 20160822 onward carry two extra filter records; they are read into a
            // throwaway filter only to advance the stream.
            if (fileVersion >= 20160822)
            {
                // was sort point item
                var moreObjFilters = new ModelFilter();
                moreObjFilters.Read(stream);
                // was sort beam item
                moreObjFilters.Read(stream);
            }
            ReadFile.DoubleCheckVersion(stream, fileVersion);
        }

        /// <summary>
        /// For quicker text-only reports.
        /// </summary>
        public bool NeedsGeneration
        {
            get { return this.mNeedsGeneration; }
        }

        /// <summary>
        /// Generate all tables in this report (if they require generation).
        /// </summary>
        /// <returns></returns>
        protected bool GenerateReport()
        {
            bool someChange = false;
            foreach (var table in this.mIncludedTables)
            {
                // The operator | is used instead of || so that every table is generated even after
                // one reports a change.
                someChange |= table.Generate(this);
            }
            this.mNeedsGeneration = false;
            return someChange;
        }

        /// <summary>
        /// When a table is added from the same family, adjust the title to keep
        /// the items distinct.
        /// </summary>
        void FixDuplicateTableName(IEnumerable<IReportTable> list, ReportTable t)
        {
            Debugging.AssertObject(t, "expected non-null table");
            // Titles are tried as "Title", "Title 2", up to "Title 5"; if all five are taken the
            // table keeps its duplicate title.
            if (list.Any(x => x.Title == t.Title))
            {
                string testName;
                for (int i = 1; i <= 5; i++)
                {
                    // one is implied and won't be added.
                    if (1 == i)
                    {
                        testName = t.Title;
                    }
                    else
                    {
                        // series 2-5 after the first item
                        testName = String.Format("{0} {1}", t.Title, i);
                    }

                    // see if this name is occupied
                    if (this.mIncludedTables.FirstOrDefault(x => x.Title == testName) == null)
                    {
                        if (i > 1)
                        {
                            t.Title = testName;
                        }

                        break;
                    }
                }
            }
        }

        #region Utility

        /// <summary>
        /// Common code for all children to include for filters.
        /// </summary>
        protected NameFilter NameFilter<T>()
        {
            // The filter is looked up with the type GetFilterableType resolved, so a derived T
            // with only a base-type filter uses its base type's name filter.
            Type type = this.GetFilterableType(typeof(T));
            return type != null ? this.mFilters[type].NameFilter : IXRARIX.Core.Utility.NameFilter.DefaultNameFilter;
        }

        /// <summary>
        /// Handle reading a filter item that does not exist.
        /// </summary>
        void ReadFilterOrIgnoreData(BinaryReader stream)
        {
            // The filter type name is always read first, and the payload is read by the matching
            // filter; when no filter matches, the payload is skipped using the length prefix that
            // follows.
            bool settingIgnored = true;
            string filterType = stream.ReadString();
            foreach (var item in this.mFilters)
            {
                if (item.Key.ToString() == filterType)
                {
                    mFilters[item.Key].Read(stream);
                    settingIgnored = false;
                    break;//only apply once
                }
            }
            if (settingIgnored)
            {
                int bytes = stream.ReadInt32();
                ReadFile.EatTheStream(stream, bytes);
            }
        }

        /// <summary>
        /// Translate an item that has multiple properties edited by the user into a single 
        /// source type used to translate the parent's data into typed rows.
        /// </summary>
        protected Type GetFilterableType(Type T)
        {
            // Only one level of inheritance is checked, so a type two levels below a filtered type
            // gets no filter and null is returned.
            if (this.mFilters.ContainsKey(T))
            {
                return T;
            }
            if (this.mFilters.ContainsKey(T.BaseType))
            {
                return T.BaseType;
            }
            return null;
        }

        #endregion

        #region XML

        public XElement WriteStyle(XElement xmlReport)
        {
            xmlReport.Add(new XElement("StyleVersion", 20160910));
            xmlReport.Add(new XElement("Name", mName));

            //FILTER LIST WRITE
            xmlReport.Add(BuildCaseFilterElement("LoadCaseNameFilter", mServiceCaseNameFilter));
            xmlReport.Add(BuildCaseFilterElement("ResultCaseNameFilter", mResultCaseNameFilterList));

            xmlReport.Add(BuildFilterElement("ModelFilters", mFilters));

            //TABLE LIST WRITE
            xmlReport.Add(mIncludedTables.Select(t => t.Write(new XElement("IncludedTable"))));

            return xmlReport;
        }

        /// <summary>
        /// Helper
        /// </summary>
        /// <param name="xmlTag"></param>
        /// <param name="filterItems"></param>
        /// <returns></returns>
        static XElement BuildCaseFilterElement(string xmlTag, IEnumerable<string> filterItems)
        {
            var caseFilterElement = new XElement(xmlTag);
            caseFilterElement.Add(filterItems.Select(sc => new XElement("CaseName", sc)));
            return caseFilterElement;
        }

        /// <summary>
        /// Helper
        /// </summary>
        static XElement BuildFilterElement(string xmlTag, Dictionary<Type, ModelFilter> filterSet)
        {
            var filterElement = new XElement(xmlTag);
            filterElement.Add(filterSet.Select(WriteModelFilter));
            return filterElement;
        }

        /// <summary>
        /// Helper
        /// </summary>
        static XElement WriteModelFilter(KeyValuePair<Type, ModelFilter> pair)
        {
            return pair.Value.Write(new XElement(pair.Key.Name));
        }

        /// <summary>
        /// XML - this essentially replaces read()
        /// </summary>
        /// <param name="xTR"></param>
        public void ReadStyle(XElement xTR)
        {
            // Unlike Read, the XML path does not check StyleVersion and does not reset the
            // selected table.
            Name = XML.ParseString(xTR, "Name");

            mServiceCaseNameFilter.Clear();
            var el = xTR.Element("LoadCaseNameFilter");
            if ((el != null) && !el.IsEmpty)
            {
                mServiceCaseNameFilter.AddRange(el.Elements("CaseName").Select(e => e.Value));
            }
            mResultCaseNameFilterList.Clear();
            el = xTR.Element("ResultCaseNameFilter");
            if ((el != null) && !el.IsEmpty)
            {
                    mResultCaseNameFilterList.AddRange(el.Elements("CaseName").Select(e => e.Value));
            }

            foreach (var item in mFilters)
            {
                ReadModelFilter(xTR, item.Key);
            }

            var tables = xTR.Elements("IncludedTable");
            mIncludedTables.Clear();
            foreach (var t in tables)
            {
                var defaultTitle = XML.ParseString(t, "DefaultTitle", true); //allow empty
                if (string.IsNullOrEmpty(defaultTitle))
                {
                    //load the title.. not the default title
                    defaultTitle = XML.ParseString(t, "Title");
                }

                // Tables are rebuilt from the factory's template whose title equals the stored
                // default title, or the stored title when no default title is present; an element
                // with no matching template is dropped silently.
                var temp = TableFactory.Instance.Tables.FirstOrDefault(tb => tb.Title == defaultTitle);
                if (temp != null)
                {
                    var newTable = temp.CloneDefault();
                    newTable.Read(t);
                    mIncludedTables.Add(newTable);
                }
            }
        }

        void ReadModelFilter(XElement xFullReport, Type type)
        {
            // Filters are found under ModelFilters by the short type name; a filter missing from
            // the XML is reset to ShowAll instead of keeping its current setting.
            var xTarget = xFullReport?.Element("ModelFilters")?.Element(type.Name);
            if (xTarget != null)
            {
                this.mFilters[type].Read(xTarget);
            }
            else
            {
                this.mFilters[type].FilterSetting = ModelObjectFilter.ShowAll;
            }
        }
        #endregion  
    }
}
