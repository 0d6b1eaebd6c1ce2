/*
 * Holds one bay between two braces as start and end offsets along a member, plus the unbraced
 * length used for design, which defaults to end minus start. Offsets are corrected into range with
 * a small tolerance and then asserted, and equality compares all three values with DoubleUtility's
 * tolerance.
 */
using IXRARIX.Core.Utility;
using System;

namespace IXRARIX.Design.Members.Model
{
    public sealed class BraceBay
    {
        /// <summary>
        /// A bay from 2.0 to 5.0 gets an unbraced length of 3.0.
        /// </summary>
        public BraceBay(double startOffset, double endOffset)
            : this(startOffset, endOffset, endOffset - startOffset)
        {
        }

        public BraceBay(double startOffset, double endOffset, double unbracedLength)
        {
            // Start is corrected against the incoming end, then end against the corrected start,
            // each with a 1e-05 tolerance, before the assertions check the results.
            DoubleUtility.CorrectForRange(ref startOffset, 0.0, endOffset, 1e-05);
            DoubleUtility.CorrectForRange(ref endOffset, startOffset, double.MaxValue, 1e-05);
            DoubleUtility.CorrectForRange(ref unbracedLength, 0.0, double.MaxValue, 1e-05);

            Debugging.AssertCondition(startOffset >= 0.0, "start offset cannot be negative");
            Debugging.AssertCondition(endOffset > startOffset, "start offset must be before the end offset");
            Debugging.AssertCondition(unbracedLength >= 0.0, "unbraced length cannot be negative");

            this.startOffset = startOffset;
            this.endOffset = endOffset;
            this.unbracedLength = unbracedLength;
        }

        public double StartOffset
        {
            get { return startOffset; }
        }

        public double EndOffset
        {
            get { return endOffset; }
        }

        public double UnbracedLength
        {
            get { return unbracedLength; }
        }

        public bool Contains(double offset)
        {
            // Both ends count as inside and the comparison is exact, so an offset at a shared
            // brace point lies in both adjoining bays.
            return StartOffset <= offset && offset <= EndOffset;
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as BraceBay);
        }

        public bool Equals(BraceBay other)
        {
            return other != null
                && DoubleUtility.Equals(StartOffset, other.StartOffset)
                && DoubleUtility.Equals(EndOffset, other.EndOffset)
                && DoubleUtility.Equals(UnbracedLength, other.UnbracedLength);
        }

        public override int GetHashCode()
        {
            // A constant hash keeps bays that are equal within tolerance in the same bucket, since
            // nearby offsets could not otherwise be relied on to share a hash.
            return 0;
        }

        public static bool operator ==(BraceBay a, BraceBay b)
        {
            // Covers both sides being null; the next check keeps a single null from reaching
            // Equals.
            if (ReferenceEquals(a, b))
                return true;

            if (ReferenceEquals(a, null) || ReferenceEquals(b, null))
                return false;

            return a.Equals(b);
        }

        public static bool operator !=(BraceBay a, BraceBay b)
        {
            return !(a == b);
        }

        private readonly double startOffset;

        private readonly double endOffset;

        private readonly double unbracedLength;
    }
}
