/*
 * Orders report tables by ascending Group number. Tables in the same group are then ordered by
 * title using culture-sensitive String.Compare.
 */
using System.Collections.Generic;

namespace IXRARIX.Data.Report
{
    public class TableGroupCompare : IComparer<IReportTable>
    {
        public int Compare(IReportTable t1, IReportTable t2)
        {
            if (t1.Group < t2.Group)
            {
                return -1;
            }
            if (t1.Group > t2.Group)
            {
                return 1;
            }
            return System.String.Compare(t1.Title, t2.Title);
        }
    }
}
