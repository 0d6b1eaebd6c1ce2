/*
 * Describes the result case a design demand comes from: its name, result tag, seismic,
 * overstrength, live and construction flags, optional live load reduction, and combination and
 * deflection types. Instances are immutable once built. They are built either from values, where
 * the constructor asserts that overstrength implies seismic, or from a binary stream. Write and
 * the stream constructor must stay in step, since each field is read back in the order it was
 * written. Equality compares every field plus the runtime type, so a subclass instance never
 * equals a plain DemandParent.
 */
using System;
using System.IO;

using IXRARIX.Core.Interfaces;
using IXRARIX.Core.Utility;
using IXRARIX.Data.Load;

namespace IXRARIX.Design.Model
{
   public class DemandParent
   {
      private readonly string mName;
      private readonly int mResultCaseTag;
      private readonly bool mContainsSeismic;
      private readonly bool mIsSeismicOS;
      private readonly bool mContainsLive;
      private readonly double? mLiveLoadReduction;
      private readonly CombinationType mCombinationType;
      private readonly DeflectionCaseType mDeflectionType;
      private readonly bool mIsConstruction;
      public DemandParent(string name, int resultTag, bool containsSeismic, bool isSeismicOS, bool containsLive, double? liveLoadReduction,
         DeflectionCaseType defType, CombinationType comboType, bool isConstruction)
      {
         Debugging.AssertString(name, "name sent to DemandParent");
         // Overstrength without seismic content is rejected, while seismic content without
         // overstrength is allowed.
         Debugging.AssertCondition(containsSeismic || !isSeismicOS, "can't be overstrength if it isn't seismic");
         mName = name;
         mResultCaseTag = resultTag;
         mContainsSeismic = containsSeismic;
         mIsSeismicOS = isSeismicOS;
         mContainsLive = containsLive;
         mLiveLoadReduction = liveLoadReduction;
         mDeflectionType = defType;
         mCombinationType = comboType;
         mIsConstruction = isConstruction;
      }
      public string Name
      {
         get { return mName; }
      }
      public int ResultCaseTag
      {
         get { return mResultCaseTag; }
      }
      public bool ContainsSeismic
      {
         get { return mContainsSeismic; }
      }
      public bool IsSeismicOS
      {
         get { return mIsSeismicOS; }
      }
      public bool ContainsLive
      {
         get { return mContainsLive; }
      }
      public double? LiveLoadReduction
      {
         get { return mLiveLoadReduction; }
      }
      public CombinationType CombinationType
      {
         get { return mCombinationType; }
      }
      public DeflectionCaseType DeflectionType
      {
         get { return mDeflectionType; }
      }
      public bool IsConstruction
      {
         get { return mIsConstruction; }
      }
      public void Write(BinaryWriter stream)
      {
         // The same version marker is written before and after the fields, and the stream
         // constructor checks it at both ends.
         stream.Write(20190716);
         stream.Write(Name);
         stream.Write(ResultCaseTag);
         stream.Write(ContainsSeismic);
         stream.Write(IsSeismicOS);
         stream.Write(ContainsLive);
         // The nullable reduction goes through ReadFile.WriteNull and is read back with
         // ReadFile.ReadNullDouble.
         ReadFile.WriteNull(LiveLoadReduction, stream);
         // Both enums are stored as 16-bit values and cast back on read, so their underlying
         // numbers must not change.
         stream.Write((short)CombinationType);
         stream.Write((short)DeflectionType);
         stream.Write(IsConstruction);
         stream.Write(20190716);
      }
      public DemandParent(BinaryReader stream)
      {
         int version = ReadFile.CheckVersion(stream, "DemandParent", 20190716);
         mName = stream.ReadString();
         mResultCaseTag = stream.ReadInt32();
         mContainsSeismic = stream.ReadBoolean();
         mIsSeismicOS = stream.ReadBoolean();
         mContainsLive = stream.ReadBoolean();
         mLiveLoadReduction = ReadFile.ReadNullDouble(stream);
         mCombinationType = (CombinationType)stream.ReadInt16();
         mDeflectionType = (DeflectionCaseType)stream.ReadInt16();
         // The construction flag is read only when the stream's version is at least the current
         // marker. Otherwise it stays false and no byte is consumed for it.
         mIsConstruction = version >= 20190716 && stream.ReadBoolean();
         ReadFile.DoubleCheckVersion(stream, version);
      }
      public override bool Equals(object obj)
      {
         return Equals(obj as DemandParent);
      }
      public override int GetHashCode()
      {
         // Hashes on ResultCaseTag only, which Equals also compares, so equal objects share a
         // hash.
         return ResultCaseTag;
      }
      public bool Equals(DemandParent other)
      {
         return other != null && GetType() == other.GetType() && Name == other.Name && ResultCaseTag == other.ResultCaseTag
            && ContainsSeismic == other.ContainsSeismic && IsSeismicOS == other.IsSeismicOS && ContainsLive == other.ContainsLive
            && DoubleUtility.Equals(LiveLoadReduction, other.LiveLoadReduction) && CombinationType == other.CombinationType
            && DeflectionType == other.DeflectionType && IsConstruction == other.IsConstruction;
      }
   }
}
