/*
 * Keeps sticky notes under unique names. No pair of notes conflicts, and generated names start
 * with "SN".
 */
using IXRARIX.ConcreteBending.Data.Structure;

namespace IXRARIX.ConcreteBending.Data
{
    class NoteCollection : ManagingCollection<StickeyNote>
    {
        public NoteCollection() : base("StickeyNote") {}
        protected override string Validate(StickeyNote iObject, StickeyNote jObject) { return null; }

        protected override string DefaultPrefix { get { return "SN"; } }
    }
}
