/*
 * Orders report tables by ascending Group number. Tables within one group are then ordered by
 * title using culture-sensitive String.Compare.
 */
using System;
using System.Collections.Generic;

namespace IXRARIX.Data.Report
{
    public class TableTitleCompare : IComparer<IReportTable>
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
            return String.Compare(t1.Title, t2.Title);
        }
    }
}
