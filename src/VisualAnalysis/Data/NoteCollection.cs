/*
 * Keeps the project's sticky notes in a managing collection that names new notes with the prefix
 * SN and reports no conflict for any pair of notes.
 */
using System.Linq;
using IXRARIX.Core.Interfaces;
using IXRARIX.Core.Utility;
using IXRARIX.Data;
using IXRARIX.Data.Management;
using IXRARIX.VisualAnalysis.Data.Structure;

namespace IXRARIX.VisualAnalysis.Data
{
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

        /// <summary>
        /// Removes the notes that results placed, such as the note beside an analysis error.
        /// </summary>
        public void RemoveResultNotes(Change change)
        {
            // ToList snapshots the result-view notes so Remove can change the collection inside
            // the loop.
            foreach (var note in this.Where(n => n.ViewType == StickeyNote.NoteView.ResultViewNote).ToList())
            {
                Remove(note, change);
            }
        }

        protected override string DefaultPrefix
        {
            get { return "SN"; }
        }
    }
}
