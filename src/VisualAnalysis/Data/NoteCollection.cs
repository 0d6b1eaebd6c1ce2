using IXRARIX.Core.Interfaces;
using IXRARIX.Core.Utility;
using IXRARIX.Data;
using IXRARIX.VisualAnalysis.Data.Structure;

namespace IXRARIX.VisualAnalysis.Data
{
    /// <summary>
    /// Notes keep no pairwise rules, so Validate always passes; new notes get IDs with the prefix
    /// SN.
    /// </summary>
    internal class NoteCollection : ManagingCollection<StickeyNote>
    {
        public NoteCollection()
            : base("StickeyNote")
        {
        }

        protected override string Validate(StickeyNote iObject, StickeyNote jObject)
        {
            return null;
        }

        protected override string DefaultPrefix
        {
            get { return "SN"; }
        }
    }
}
