/*
 * Opens the next file after a given one, moving through every file with the same extension in that
 * file's folder and its subfolders. Files are ordered by the Windows natural string compare, so
 * digits compare as numbers.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;

namespace IXRARIX.Core.Utility
{
    public class FileCycler
    {
        private Queue<string> mFiles;
        private Func<string, bool> mOpener; 

        /// <summary>
        /// Wraps StrCmpLogicalW, which orders "file2" before "file10".
        /// </summary>
        private class FileCompare : IComparer<string>
        {
            public static FileCompare Instance
            {
                get; internal set;
            }

            [DllImport("shlwapi.dll", CharSet = CharSet.Unicode)]
            public static extern int StrCmpLogicalW(string x, string y);

            internal FileCompare() {}
            public int Compare(string x, string y)
            {
                return StrCmpLogicalW(x, y);
            }
        }

        static FileCycler()
        {
            FileCompare.Instance = new FileCompare();
        }

        /// <summary>
        /// Nothing happens for a null path. Otherwise the search root is the file's own directory
        /// and the filter is its extension.
        /// </summary>
        public static void Next(string current, Func<string, bool> opener)
        {
            if (current == null) return;

            var file = new FileInfo(current);
            var cycle = new FileCycler(file.Directory.FullName, file.Extension, opener);
            cycle.Next(current);
        }

        /// <summary>
        /// The whole file list is gathered and sorted once, when the cycler is created.
        /// </summary>
        public FileCycler(string directory, string fileExtension, Func<string, bool> opener)
        {
            mFiles = new Queue<string>(Directory.GetFiles(directory, "*" + fileExtension, 
                                           SearchOption.AllDirectories).OrderBy(file => file, FileCompare.Instance));
            mOpener = opener;
        }

        /// <summary>
        /// Returns null when no files are left. Otherwise it returns the opener's result for the
        /// next file, which is removed from the queue either way.
        /// </summary>
        public bool? Next()
        {
            if (mFiles.Count > 0)
            {
                var next = mFiles.Dequeue();
                return mOpener(next);
            }

            return null;
        }

        /// <summary>
        /// The start file itself is dequeued and skipped. If start is never matched, the queue is
        /// emptied and nothing is opened. A false from the opener moves on to the next file, and
        /// the loop stops on a true or when no files are left.
        /// </summary>
        public void Next(string start)
        {
            // go until we pass the current
            while (mFiles.Count > 0 && !Equ(mFiles.Dequeue(), start))
                ;

            // while file doesn't open, keep trying the next file
            while (Next() == false)
                ;
        }

        /// <summary>
        /// Paths are compared without regard to case, so two paths that differ only in letter case
        /// count as the same file.
        /// </summary>
        private static bool Equ(string pathA, string pathB)
        {
            return string.Equals(pathA, pathB, StringComparison.CurrentCultureIgnoreCase);
        }
    }
}
