/*
 * Orders report tables by title alone, using culture-sensitive String.Compare.
 */
using System;
using System.Collections.Generic;

namespace IXRARIX.Data.Report
{
    class TableComparer : IComparer<IReportTable>
    {
        public int Compare(IReportTable t1, IReportTable t2)
        {
            return String.Compare(t1.Title, t2.Title);
        }
    }
}
