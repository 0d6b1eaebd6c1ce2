/*
 * Keeps an undo/redo snapshot of a project as a byte array, with its Level and Description. The
 * constructor serializes the project into memory through its Write method. MakeProject feeds a
 * copy of those bytes to the Read method of a project the caller supplies, so a project's Write
 * and Read must use matching formats.
 */
using System.IO;

namespace IXRARIX.Data.Management
{
    public class UndoRedoItem<TProject> where TProject : IProject
    {
        private readonly byte[] mData;
        private readonly UndoRedoLevel mLevel;
        private readonly string mDescription;

        public UndoRedoLevel Level
        {
            get { return mLevel; }
        }

        public string Description
        {
            get { return mDescription; }
        }

        /// <summary>
        /// Creates a copy of the project from the undo/redo data.
        /// </summary>
        public TProject MakeProject(TProject newProject)
        {
            using (var reader = new BinaryReader(MakeProjectStream()))
            {
                newProject.Read(reader);
            }

            return newProject;
        }

        /// <summary>
        /// Change made by the user
        /// </summary>
        public UndoRedoItem(TProject project, UndoRedoLevel level, string description)
        {
            mLevel = level;
            mDescription = description;
            using (var projectStream = new MemoryStream(256000))
            using (var writer = new BinaryWriter(projectStream))
            {
                project.Write(writer);
                // ToArray copies only the bytes written, so the 256000 argument sets just the
                // starting buffer capacity, not the snapshot size.
                mData = projectStream.ToArray();
            }
        }

        private MemoryStream MakeProjectStream()
        {
            // Each stream wraps its own clone, so the stored snapshot stays unchanged across
            // repeated MakeProject calls.
            return new MemoryStream((byte[])mData.Clone());
        }
    }
}
