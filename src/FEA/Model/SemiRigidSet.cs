/*
 * Holds the four optional semi-rigid connections of an element, one per end (0 or 1) and
 * rotational DOF (RY or RZ), in a fixed four-slot immutable array. Index maps each end/DOF pair to
 * a slot, and every change through With, WithStart or WithEnd returns a new set, so an instance is
 * never altered after construction. Locations enumerates the same four pairs in slot order and
 * drives equality. Write and the stream constructor store the slots as presence flags, each
 * followed by that connection's own data.
 */
using IXRARIX.Core.Engineering;
using IXRARIX.Core.Interfaces;
using IXRARIX.Core.Utility;
using System.Collections.Immutable;
using System.IO;
using System.Linq;

namespace IXRARIX.FEA.Model
{
    public sealed class SemiRigidSet
    {
        /// <summary>
        /// Shared empty set with all four slots null, so Any is false for it.
        /// </summary>
        private static readonly SemiRigidSet mNone = new SemiRigidSet(ImmutableArray.Create<SemiRigidConnection>(null, null, null, null));

        private readonly ImmutableArray<SemiRigidConnection> mSemiRigidEnds;
        public static SemiRigidSet None { get { return mNone; } }

        private SemiRigidSet(ImmutableArray<SemiRigidConnection> ends)
        {
            mSemiRigidEnds = ends;
        }

        public bool Any
        {
            get
            {
                // True when at least one slot holds a connection.
                return mSemiRigidEnds.Any(c => c != null);
            }
        }


        public bool IsSemiRigid(int iEnd, GlobalDOF dof)
        {
            return Get(iEnd, dof) != null;
        }

        public class Location
        {
            private readonly int mEnd;
            private readonly GlobalDOF mDof;

            public int End
            {
                get
                {
                    return mEnd;
                }
            }

            public GlobalDOF DOF
            {
                get
                {
                    return mDof;
                }
            }

            public Location(int end, GlobalDOF dof)
            {
                this.mEnd = end;
                this.mDof = dof;
            }
        }

        public System.Collections.Generic.IEnumerable<SemiRigidConnection> Connections
        {
            get
            {
                return mSemiRigidEnds;
            }
        }

        public SemiRigidConnection Get(int iEnd, GlobalDOF dof)
        {
            return mSemiRigidEnds[Index(iEnd, dof)];
        }

        public SemiRigidConnection Get(Location loc)
        {
            return Get(loc.End, loc.DOF);
        }

        public SemiRigidSet With(int iEnd, GlobalDOF dof, SemiRigidConnection conn)
        {
            // SetItem returns a new array, so the current set is left as it was; an end or DOF
            // outside the four pairs throws from Index.
            return new SemiRigidSet(mSemiRigidEnds.SetItem(Index(iEnd, dof), conn));
        }

        public SemiRigidSet WithStart(SemiRigidSet other)
        {
            // Copies end 0's RY and RZ slots (0 and 1) from other and keeps this set's end-1
            // slots.
            return With(0, 1, other);
        }

        public SemiRigidSet WithEnd(SemiRigidSet other)
        {
            // Slots 2 and 3 are end 1's RY and RZ, taken from other while this set's end-0 slots
            // are kept.
            return With(2, 3, other);
        }

        private SemiRigidSet With(int a, int b, SemiRigidSet other)
        {
            return (mSemiRigidEnds
              .SetItem(a, other.mSemiRigidEnds[a])
              .SetItem(b, other.mSemiRigidEnds[b]))
              .Map(ends => new SemiRigidSet(ends));
        }

        public static System.Collections.Generic.IEnumerable<Location> Locations()
        {
            // Yields (0,RY), (0,RZ), (1,RY), (1,RZ), the same order as slots 0 to 3.
            return System.Linq.Enumerable.Range(0, 2).SelectMany(iEnd => MoreLinq.Enumerate(new GlobalDOF[] { GlobalDOF.RY, GlobalDOF.RZ }).Select(dof => new Location(iEnd, dof)));
        }

        private static int Index(int iEnd, GlobalDOF dof)
        {
            // Slot is 2 times the end plus 1 for RZ; for example end 1 with RZ gives 3. Any other
            // end or DOF, such as end 2 or RX, throws.
            if (iEnd == 0 && dof == GlobalDOF.RY)
            {
                return 0;
            }
            else if (iEnd == 0 && dof == GlobalDOF.RZ)
            {
                return 1;
            }
            else if (iEnd == 1 && dof == GlobalDOF.RY)
            {
                return 2;
            }
            else if (iEnd == 1 && dof == GlobalDOF.RZ)
            {
                return 3;
            }
            else
            {
                throw new IXRARIXException("Bad end or dof in SemiRigidSet");
            }
        }

        public void Write(BinaryWriter stream)
        {
            // The same integer marker is written before and after the slots so the reader can
            // check both.
            stream.Write(20170222);
            foreach (SemiRigidConnection connection in mSemiRigidEnds)
            {
                // A presence flag per slot lets an empty slot be written with no data after it.
                stream.Write(connection != null);
                connection?.Write(stream);
            }
            stream.Write(20170222);
        }

        public SemiRigidSet(BinaryReader stream, bool versionZero)
        {
            // Version-zero streams carry neither marker, so both checks are skipped and the four
            // slots are read directly.
            int version = versionZero ? 0 : ReadFile.CheckVersion(stream, "SemiRigidSet", 20170222);
            SemiRigidConnection[] connections = new SemiRigidConnection[4];
            for (int n = 0; n < 4; n++)
            {
                if (stream.ReadBoolean())
                {
                    connections[n] = new SemiRigidConnection(stream, versionZero);
                }
            }
            mSemiRigidEnds = connections.ToImmutableArray();
            if (!versionZero)
            {
                ReadFile.DoubleCheckVersion(stream, version);
            }
        }

        public bool Equals(SemiRigidSet other)
        {
            // Compares slot by slot with the connection type's == operator, in the order Locations
            // gives.
            return other != null && Locations().All(loc => Get(loc) == other.Get(loc));
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as SemiRigidSet);
        }

        public override int GetHashCode()
        {
            // Counts the filled slots, so two sets with the same filled slots get the same hash.
            return Connections.Count(c => c != null);
        }

        public static bool operator ==(SemiRigidSet a, SemiRigidSet b)
        {
            if (object.ReferenceEquals(a, b))
            {
                return true;
            }
            else if (a is null || b is null)
            {
                return false;
            }
            else
            {
                return a.Equals(b);
            }
        }

        public static bool operator !=(SemiRigidSet a, SemiRigidSet b)
        {
            return !(a == b);
        }

        public string IsValid()
        {
            // Returns the first non-null error message from the filled slots, or null when every
            // slot is empty or valid.
            return mSemiRigidEnds.Select(c => c?.IsValid()).FirstOrDefault(e => e != null);
        }

    }
}
