/*
 * Holds one factored load case of a combination: an ID, its load source and the factor applied to
 * it. Value equality covers all three, and the == and != operators route through it.
 */
using IXRARIX.Core.Interfaces;
using IXRARIX.Core.Utility;
using IXRARIX.Data.Load;

namespace IXRARIX.Design.Model
{
   public sealed class CombinationCase
   {
      public int ID { get; }
      public LoadSource Source { get; }
      public double Factor { get; }
      public CombinationCase(int iD, LoadSource source, double factor)
      {
         ID = iD;
         Source = source;
         Factor = factor;
      }
      public override bool Equals(object obj)
      {
         return obj is CombinationCase caseAndFactor && ID == caseAndFactor.ID && Source == caseAndFactor.Source
            && DoubleUtility.Equals(Factor, caseAndFactor.Factor);
      }
      /// <summary>
      /// Hashes on Source alone, which Equals also compares, so equal cases always share a hash.
      /// </summary>
      public override int GetHashCode()
      {
         return Source.GetHashCode();
      }
      /// <summary>
      /// Two nulls are equal, and a null never equals a non-null case.
      /// </summary>
      public static bool operator ==(CombinationCase a, CombinationCase b)
      {
         if (ReferenceEquals(a, b))
            return true;
         if (ReferenceEquals(a, null) || ReferenceEquals(b, null))
            return false;
         return a.Equals(b);
      }
      public static bool operator !=(CombinationCase a, CombinationCase b)
      {
         return !(a == b);
      }
   }
}
