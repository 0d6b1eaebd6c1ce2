/*
 * Orders report tables by GroupingID through a shared stateless instance. The same reference
 * compares equal, and a null sorts before any non-null table. Otherwise GroupingID's own CompareTo
 * decides.
 */
using System.Collections.Generic;

namespace IXRARIX.Data.Report
{
    public class TableGroupIDComparer : IComparer<IReportTable>
    {
        /// <summary>
        /// The comparer holds no state, so a single instance can be reused for every sort.
        /// </summary>
        private static readonly TableGroupIDComparer sInstance = new TableGroupIDComparer();

        public static TableGroupIDComparer Instance
        {
            get { return sInstance; }
        }

        public int Compare(IReportTable x, IReportTable y)
        {
            return InternalCompare(x, y);
        }

        private static int InternalCompare(IReportTable x, IReportTable y)
        {
            if (ReferenceEquals(x, y)) return 0;
            if (x == null) return -1;
            if (y == null) return 1;
            return x.GroupingID.CompareTo(y.GroupingID);
        }
    }
}
