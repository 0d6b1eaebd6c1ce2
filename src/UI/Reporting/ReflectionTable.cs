/*
 * Builds a TableData for display from a list of objects, using one column for each readable
 * property of a given type whose property type is in ReflectionUtility.DisplayValueTypes. The
 * constructor collects those properties and makes all of them visible. SetVisiblePropertyNames
 * narrows or reorders the columns, and SetData replaces the rows. Each of these calls
 * CreateTableData, which builds a new TableData from the current columns and rows.
 */
namespace IXRARIX.UI.Reporting
{
    //System
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Reflection;

    //IXRARIX
    using IXRARIX.Core.Utility;

    public class ReflectionTable
    {
        // Properties

        public string Title => mTitle;
        /// <summary>
        /// Returns the table from the latest rebuild; a reference taken earlier keeps pointing at
        /// the older table after SetData or SetVisiblePropertyNames runs.
        /// </summary>
        public TableData TableData
        {
            get
            {
                Debugging.CheckCondition(mTableData != null);
                return mTableData;
            }
        }


        // Set up

        public ReflectionTable(string title, Type objectType, string footnote = null)
        {
            Debugging.CheckCondition(!string.IsNullOrEmpty(title));
            Debugging.AssertObject(objectType, "objectType can't be null in ReflectionTable");

            mTitle = title;
            mObjectType = objectType;
            mFootnote = footnote;

            mAllProperties = new List<PropertyInfo>();
            foreach (var pi in ReflectionUtility.BrowsableProperties(mObjectType))
            {
                // A property becomes a column only if it is non-null, readable and of a display
                // type; any other property is skipped without notice.
                if (pi != null)
                {
                    if (pi.CanRead)
                    {
                        var t = pi.PropertyType;
                        if (ReflectionUtility.DisplayValueTypes.Contains(t))
                            mAllProperties.Add(pi);
                    }
                }
            }

            Debugging.AssertCondition(mAllProperties.Count() > 0, "can't have a table without columns (constructor)");

            // This is a separate copy, so clearing the visible list later never empties
            // mAllProperties, which later name lookups still need.
            mVisibleProperties = new List<PropertyInfo>(mAllProperties);

            // Starting with no objects lets the constructor build a valid table with headings and
            // zero rows before any SetData call.
            mDataObjects = new List<object>();
            CreateTableData();
        }

        public void SetVisiblePropertyNames(IEnumerable<string> names)
        {
            Debugging.CheckCondition(names != null);
            if (names != null)
            {
                Debugging.AssertCondition(names.Count() > 0, "can't ask for a table without any columns");

                Debugging.AssertCondition(mVisibleProperties != null, "visible properties should not be null here");

                // Columns take the order of the requested names, not the declaration order; for
                // example, the names B then A give column B first. A name that matches no eligible
                // property is dropped. A repeated name adds the same property again as a second
                // column.
                mVisibleProperties.Clear();
                foreach (var requested in names)
                {
                    var pi = mAllProperties.Find(p => p.Name == requested);
                    Debugging.CheckCondition(pi != null);
                    if (pi != null)
                        mVisibleProperties.Add(pi);
                }

                Debugging.AssertCondition(mVisibleProperties.Count() > 0, "can't have a table without columns");

                CreateTableData();
            }
        }

        public void SetData(IEnumerable<object> data)
        {
            Debugging.CheckCondition(data != null);
            if (data != null)
            {
                // Later changes to the caller's collection do not show in the table until SetData
                // is called again.
                mDataObjects = data.ToList();    // makes copy of list to hold data
                CreateTableData();
            }
        }

        private void CreateTableData()
        {
            // The size comes from the current visible columns and the current object count. For
            // example, 3 columns and 2 objects give 6 data cells.
            mTableData = new TableData(mTitle, mVisibleProperties.Count, mDataObjects.Count, mFootnote);
            foreach (var pi in mVisibleProperties)
            {
                mTableData.SetHeading(ReflectionUtility.PropertyDisplayName(pi));
                mTableData.SetSubHeading(ReflectionUtility.UnitLabel(pi));
            }

            // Cells are supplied row by row, one per visible property in heading order, which
            // matches the sequential layout that TableData expects.
            foreach (var rawdata in mDataObjects)
            {
                foreach (var pi in mVisibleProperties)
                {
                    mTableData.SetData(ReflectionUtility.DisplayValue(pi, rawdata, false));
                }
            }
        }

        // Data

        private string mTitle;
        private Type mObjectType;

        private readonly string mFootnote;

        private List<object> mDataObjects;

        private List<PropertyInfo> mAllProperties;
        private List<PropertyInfo> mVisibleProperties;

        TableData mTableData;
    }
}
