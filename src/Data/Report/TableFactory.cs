/*
 * Keeps one prototype of each report table type and uses them to restore tables from a binary
 * stream. InitializeTableFactory must run first: it builds the singleton, sorts the prototypes
 * with TableGroupCompare and filters the ones available for the product level. WriteTable stores a
 * table's runtime type name. ReadTable matches that name against the prototypes, clones a default
 * and lets it read its own data.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace IXRARIX.Data.Report
{
    public class TableFactory
    {
        private static TableFactory mInstance;
        public static TableFactory Instance { get { return mInstance; } private set { mInstance = value; } }

        private List<IReportTable> mAllTables;
        private List<IReportTable> mLevelAvailableTables;
        /// <summary>
        /// Activator.CreateInstance needs a public parameterless constructor on each type. Calling
        /// this again replaces the instance and both lists.
        /// </summary>
        public static void InitializeTableFactory(Type[] tableTypes)
        {
            Instance = new TableFactory();
            Instance.mAllTables = new List<IReportTable>();

            foreach (Type t in tableTypes)
            {
                IReportTable table = Activator.CreateInstance(t) as IReportTable;
                Instance.mAllTables.Add(table);
            }

            TableGroupCompare comp = new TableGroupCompare();
            Instance.mAllTables.Sort(comp);

            Instance.mLevelAvailableTables = Instance.mAllTables.Where(t => t.IsAvailableForProductLevel).ToList();
        }

        public IReadOnlyList<IReportTable> Tables { get { return mAllTables; } }
        public IReadOnlyList<IReportTable> AvailableTables { get { return mLevelAvailableTables; } }

        public static void WriteTable(BinaryWriter stream, ReportTable table)
        {
            const int version = 20160908;
            stream.Write(version);
            // Type.ToString gives the namespace-qualified name, which ReadTable compares exactly,
            // so renaming or moving a table class stops its saved data from matching.
            stream.Write(table.GetType().ToString());
            
            table.Write(stream);
            stream.Write(version);
        }
        public static ReportTable ReadTable(BinaryReader stream)
        {
            int version = Core.Interfaces.ReadFile.CheckVersion(stream, "TableFactory", 20160908);
            if (version >= 20160908)
            {
                string assName = stream.ReadString();
                foreach (IReportTable table in Instance.Tables)
                {
                    if (table.GetType().ToString() == assName)
                    {
                        // The stored data is read into the table that CloneDefault returns, and
                        // the trailing version is checked before it is returned.
                        ReportTable toRead = table.CloneDefault();
                        toRead.Read(stream);
                        Core.Interfaces.ReadFile.DoubleCheckVersion(stream, version);
                        return toRead;
                    }
                }
            }
            // Reached for an older version or for a type name with no prototype; the caller gets
            // null.
            Core.Interfaces.ReadFile.EatTheStream(stream, version);
            return null;
        }
    }
}
