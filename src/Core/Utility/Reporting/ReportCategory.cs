/*
 * ReportCategory is a tree of report sections: each category holds a heading, its own name/value
 * results and nested subcategories, added after construction or passed in. ToString flattens the
 * tree into newline-separated text, depth first.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace IXRARIX.Core.Utility.Reporting
{
    public class ReportCategory
    {
        private readonly string mHeading;
        private readonly List<ReportCategory> mSubCategories;
        private readonly List<ReportResult> mResults;

        public ReportCategory(string heading) : this(heading, null, null)
        {}

        public ReportCategory(string heading, IEnumerable<ReportCategory> subCategories, IEnumerable<ReportResult> results)
        {
            mHeading = heading;
            // ToList copies the given sequences, so later changes to the caller's collections do
            // not reach the category. A null argument becomes an empty list.
            mSubCategories = subCategories?.ToList() ?? new List<ReportCategory>();
            mResults = results?.ToList() ?? new List<ReportResult>();
        }

        public string Heading => mHeading;

        public IReadOnlyList<ReportCategory> SubCategories => mSubCategories;

        public IReadOnlyList<ReportResult> Results => mResults;

        /// <summary>
        /// Only this category's own results count here, not those of its subcategories.
        /// </summary>
        public bool HasResults => mResults.Any();

        public void AddSubCategory(ReportCategory subCategory)
        {
            Debugging.AssertObject(subCategory, "subCategory sent to ReportCategory.AddSubCategory");
            mSubCategories.Add(subCategory);
        }

        public void AddResult(ReportResult result)
        {
            Debugging.AssertObject(result, "result sent to ReportCategory.AddResult");
            mResults.Add(result);
        }

        public override string ToString()
        {
            return ToString(true);
        }

        /// <summary>
        /// Output order is the heading line, then own results, then each subcategory in full,
        /// always with its heading. For example, heading A with result x=1 and an empty subcategory
        /// B gives "---A---", "x = 1", "---B---" on three lines. A null heading adds no line.
        /// </summary>
        public string ToString(bool includeHeading)
        {
            List<string> toRet = new List<string>();

            if (mHeading != null && includeHeading)
                toRet.Add("---" + mHeading + "---");

            toRet.AddRange(mResults.Select(r => r.ToString()));
            toRet.AddRange(mSubCategories.Select(cat => cat.ToString()));

            return string.Join(Environment.NewLine, toRet);
        }
    }
}
