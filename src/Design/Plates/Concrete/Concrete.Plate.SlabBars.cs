/*
 * Holds the six rebar sets of a slab — a single mat plus a top and bottom mat, each in X and Y —
 * as a value that is never changed after construction. Null arguments become
 * SlabRebarSet.FourAtTwelve. Each With method returns a new object with one set replaced, and
 * equality compares all six sets, which lets UISlabBars swap in a copy per edit.
 */
using IXRARIX.Design.Members.Concrete;
using System;

namespace IXRARIX.Design.Plates.Concrete
{
    /// <summary>
    /// These are all the fields that might be important to edit slab reinforcing
    /// </summary>
    public class SlabBars
    {
        /// <summary>
        /// The stored fields
        /// </summary>
        private readonly SlabRebarSet mSingleX;
        private readonly SlabRebarSet mSingleY;
        private readonly SlabRebarSet mTopX;
        private readonly SlabRebarSet mTopY;
        private readonly SlabRebarSet mBottomX;
        private readonly SlabRebarSet mBottomY;

        /// <summary>
        /// Constructor. All fields default to 4@12
        /// </summary>
        public SlabBars(
            SlabRebarSet singleX,
            SlabRebarSet singleY,
            SlabRebarSet topX,
            SlabRebarSet topY,
            SlabRebarSet bottomX,
            SlabRebarSet bottomY)
        {
            // A null argument takes SlabRebarSet.FourAtTwelve, so passing null to a With method
            // resets that slot to the default rather than storing null.
            mSingleX = singleX ?? SlabRebarSet.FourAtTwelve;
            mSingleY = singleY ?? SlabRebarSet.FourAtTwelve;
            mTopX = topX ?? SlabRebarSet.FourAtTwelve;
            mTopY = topY ?? SlabRebarSet.FourAtTwelve;
            mBottomX = bottomX ?? SlabRebarSet.FourAtTwelve;
            mBottomY = bottomY ?? SlabRebarSet.FourAtTwelve;
        }

        // Accessors
        public SlabRebarSet SingleX
        {
            get
            {
                return mSingleX;
            }
        }

        public SlabRebarSet SingleY
        {
            get
            {
                return mSingleY;
            }
        }

        public SlabRebarSet TopX
        {
            get
            {
                return mTopX;
            }
        }

        public SlabRebarSet TopY
        {
            get
            {
                return mTopY;
            }
        }

        public SlabRebarSet BottomX
        {
            get
            {
                return mBottomX;
            }
        }
        public SlabRebarSet BottomY
        {
            get
            {
                return mBottomY;
            }
        }
        // "Setters" - better known as mutators or missors
        // The encompassing object is IMMUTABLE but this still might be confusing
        public SlabBars WithSX(SlabRebarSet set)
        {
            // Copies the other five sets unchanged into a new instance and leaves this instance as
            // it was; the other With methods follow the same pattern for their slot.
            return new SlabBars(set, SingleY, TopX, TopY, BottomX, BottomY);
        }

        public SlabBars WithSY(SlabRebarSet set)
        {
            return new SlabBars(SingleX, set, TopX, TopY, BottomX, BottomY);
        }

        public SlabBars WithTX(SlabRebarSet set)
        {
            return new SlabBars(SingleX, SingleY, set, TopY, BottomX, BottomY);
        }

        public SlabBars WithTY(SlabRebarSet set)
        {
            return new SlabBars(SingleX, SingleY, TopX, set, BottomX, BottomY);
        }

        public SlabBars WithBX(SlabRebarSet set)
        {
            return new SlabBars(SingleX, SingleY, TopX, TopY, set, BottomY);
        }

        public SlabBars WithBY(SlabRebarSet set)
        {
            return new SlabBars(SingleX, SingleY, TopX, TopY, BottomX, set);
        }

        /// <summary>
        /// "Equals" overrides
        /// </summary>
        public override Boolean Equals(Object obj)
        {
            // The as cast turns an object of any other type into null, which the typed Equals
            // reports as unequal.
            return Equals(obj as SlabBars);
        }

        public Boolean Equals(SlabBars other)
        {
            // The is object test checks for null without calling the overloaded == operator. Each
            // set is then compared with SlabRebarSet's == operator.
            return other is object
                && SingleX == other.SingleX
                && SingleY == other.SingleY
                && TopX == other.TopX
                && TopY == other.TopY
                && BottomX == other.BottomX
                && BottomY == other.BottomY;
        }

        public override Int32 GetHashCode()
        {
            // Hashes only SingleX, which Equals also requires to match between equal objects.
            return SingleX.GetHashCode();
        }

        public static Boolean operator ==(SlabBars a, SlabBars b)
        {
            // Casting b to object makes this a reference comparison rather than a call back into
            // this operator. It is true for the same instance or when both sides are null.
            if (a == b as Object)
            {
                return true;
            }
            // Reached only when exactly one side may be null, which counts as unequal.
            if (a is null || b is null)
            {
                return false;
            }
            return a.Equals(b);
        }

        public static Boolean operator !=(SlabBars a, SlabBars b)
        {
            return !(a == b);
        }
    }
}
