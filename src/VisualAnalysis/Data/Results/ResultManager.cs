/*
 * Keeps a flat list of result cases, empty when constructed and exposed to callers only for
 * enumeration.
 */
using System.Collections.Generic;
using IXRARIX.VisualAnalysis.Data.Loads;

namespace IXRARIX.VisualAnalysis.Data.Results
{
    public class ResultManager
    {
        List<ResultCase> mFlatResults;

        public IEnumerable<ResultCase> FlatResults => mFlatResults;

        public ResultManager()
        {
            mFlatResults = new List<ResultCase>();
        }
    }
}
