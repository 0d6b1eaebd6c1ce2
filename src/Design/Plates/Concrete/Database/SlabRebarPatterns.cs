/*
 * Keeps one process-wide list of user slab rebar patterns read from a database file. The whole
 * list is written back to that file after each add or remove. LoadPatterns must run once before DB
 * is used, and a second call trips an assertion. Only user data is read: non-user reads return no
 * errors and add nothing.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;

using IXRARIX.Core.Utility;
using IXRARIX.Data;

namespace IXRARIX.Design.Plates.Concrete.Database
{
   public class SlabRebarPatterns: BaseDatabase
   {
      private readonly List<SlabRebarSet> mData;
      private FileInfo mDataPath;
      private static SlabRebarPatterns mDB;
      public static SlabRebarPatterns DB
      {
         get
         {
            Debugging.AssertObject(mDB, "Must load slab rebar patterns before using them.");
            return mDB;
         }
      }
      public static bool IsLoaded
      {
         get { return mDB != null; }
      }

      private SlabRebarPatterns()
         : base("Slab Rebar Patterns")
      {
         mData = new List<SlabRebarSet>();
         mDataPath = null;
      }
      public static IReadOnlyList<BaseDataError> LoadPatterns()
      {
         Debugging.AssertCondition(mDB == null, "Slab rebar patterns have already been loaded.");
         mDB = new SlabRebarPatterns();
         return mDB.ReadDatabase();
      }
      protected override void SetData(bool user, XElement xdata, FileInfo fileInfo)
      {
         if (!user)
            return;
         // The path of the last user file read is kept so that SaveChanges writes back to it.
         mDataPath = fileInfo;
         // Distinct drops patterns in the file that SlabRebarSet equality treats as the same.
         mData.AddRange(xdata.Elements("RebarPattern").Select(p => new SlabRebarSet(p)).Distinct());
      }
      protected override void SetNeedToClose(IEnumerable<BaseDataError> errors)
      {
      }
      protected override List<BaseDataError> ReadDatabase(bool user)
      {
         if (!user)
            return new List<IXRARIX.Core.Utility.BaseDataError>();
         return base.ReadDatabase(user);
      }
      public override int ItemCount
      {
         get { return mData.Count; }
      }
      public IReadOnlyList<SlabRebarSet> Patterns
      {
         get { return mData; }
      }
      public string AddPattern(SlabRebarSet pattern)
      {
         string error = CanAdd(pattern);
         // A null result means the pattern was added. A duplicate is refused with a message, and
         // the list is left as is.
         if (error == null)
         {
            mData.Add(pattern);
            SaveChanges();
         }
         return error;
      }
      public bool RemovePattern(SlabRebarSet pattern)
      {
         // Removes every equal pattern, and saves only when at least one was removed.
         if (mData.RemoveAll(p => p == pattern) > 0)
         {
            SaveChanges();
            return true;
         }
         return false;
      }
      private string CanAdd(SlabRebarSet newPattern)
      {
         if (!PatternExists(newPattern))
            return null;
         return "A pattern with this size and spacing already exists";
      }
      public bool PatternExists(SlabRebarSet pattern)
      {
         return mData.Any(p => p == pattern);
      }
      private void SaveChanges()
      {
         // If no user file was read, changes stay in memory only.
         if (mDataPath == null)
            return;
         var root = new XElement("RebarPatterns");
         foreach (var pattern in mData)
         {
            var rebar = new XElement("RebarPattern");
            rebar.Add(new XElement("Size", pattern.Size.ToString()));
            rebar.Add(new XElement("Spacing", pattern.Spacing));
            root.Add(rebar);
         }
         var xd = new XDocument(root);
         // The file is rewritten in full, holding only the Size and Spacing of each pattern.
         xd.Save(mDataPath.FullName);
      }
   }
}
