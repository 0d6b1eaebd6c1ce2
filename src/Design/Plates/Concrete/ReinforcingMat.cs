/*
 * Holds one mat of slab reinforcement as an immutable pair of X and Y bar sets, plus which
 * direction lies on top. Every change returns a new mat built through the private constructor,
 * which asserts that both bar sets are present, and unit conversion and size reduction act on both
 * sets alike. Write and the BinaryReader constructor form a matched pair that frames the fields
 * with the same marker, which the reader checks at both ends. Equality compares both bar sets and
 * the layer order.
 */
using System;
using System.IO;
using IXRARIX.Core.Interfaces;
using IXRARIX.Core.Utility;
using IXRARIX.Design;

namespace IXRARIX.Design.Plates.Concrete
{
    public sealed class ReinforcingMat : IEquatable<ReinforcingMat>
    {
        private readonly SlabRebarSet xBars;
        public SlabRebarSet XBars { get { return xBars; } }
        private readonly SlabRebarSet yBars;
        public SlabRebarSet YBars { get { return yBars; } }
        private readonly bool isXOnTop;
        public bool IsXOnTop { get { return isXOnTop; } }

        public static ReinforcingMat FoursAtTwelve
        { get { return foursAtTwelve; } }
        private static readonly ReinforcingMat foursAtTwelve = new ReinforcingMat(SlabRebarSet.FourAtTwelve, SlabRebarSet.FourAtTwelve, true);

        private ReinforcingMat(SlabRebarSet xBars, SlabRebarSet yBars, bool isXOnTop)
        {
            Debugging.AssertObject(xBars, "xBars sent to ReinforcingMat is null");
            Debugging.AssertObject(yBars, "yBars sent to ReinforcingMat is null");
            this.xBars = xBars;
            this.yBars = yBars;
            this.isXOnTop = isXOnTop;
        }

        public ReinforcingMat WithXBars(SlabRebarSet bars)
        { return new ReinforcingMat(bars, this.YBars, this.IsXOnTop); }
        public ReinforcingMat WithYBars(SlabRebarSet bars)
        { return new ReinforcingMat(this.XBars, bars, this.IsXOnTop); }
        public ReinforcingMat WithXOnTop()
        { return WithXOnTop(true); }
        public ReinforcingMat WithYOnTop()
        { return WithXOnTop(false); }
        public ReinforcingMat WithXOnTop(bool xOnTop)
        {
            // Returns the same instance when the order already matches, so no new mat is made.
            if (this.IsXOnTop != xOnTop) return new ReinforcingMat(this.XBars, this.YBars, xOnTop);
            return this;
        }

        public ReinforcingMat ToMetric()
        { return new ReinforcingMat(this.XBars.ToMetric(), this.YBars.ToMetric(), this.IsXOnTop); }
        public ReinforcingMat ToImperial()
        { return new ReinforcingMat(this.XBars.ToImperial(), this.YBars.ToImperial(), this.IsXOnTop); }
        public ReinforcingMat ToSmallestSize()
        { return WithXBars(this.XBars.ToSmallestSize()).WithYBars(this.YBars.ToSmallestSize()); }

        /// <summary>
        /// Returns the X set's error if it has one, otherwise the Y set's, which may be null.
        /// </summary>
        public string Error()
        { return this.XBars.Error() ?? this.YBars.Error(); }

        public void Write(BinaryWriter stream)
        {
            // The fields must be written in the same order the reading constructor reads them, and
            // the same marker goes at both ends of the record.
            stream.Write(20160323);
            this.XBars.Write(stream);
            this.YBars.Write(stream);
            stream.Write(this.IsXOnTop);
            stream.Write(20160323);
        }
        public ReinforcingMat(BinaryReader stream)
        {
            // CheckVersion reads the leading marker, and DoubleCheckVersion checks the trailing
            // one against it after the fields are read.
            var version = ReadFile.CheckVersion(stream, "ReinforcingMat", 20160323);
            this.xBars = new SlabRebarSet(stream);
            this.yBars = new SlabRebarSet(stream);
            this.isXOnTop = stream.ReadBoolean();
            ReadFile.DoubleCheckVersion(stream, version);
        }

        public override bool Equals(object obj)
        { return this.Equals(obj as ReinforcingMat); }
        public bool Equals(ReinforcingMat other)
        { return other != null && this.XBars == other.XBars && this.YBars == other.YBars && this.IsXOnTop == other.IsXOnTop; }
        /// <summary>
        /// IsXOnTop is left out of the hash, so mats that differ only in layer order collide, but
        /// equal mats still hash alike.
        /// </summary>
        public override int GetHashCode()
        { return this.XBars.GetHashCode() + this.YBars.GetHashCode(); }

        public static bool operator ==(ReinforcingMat a, ReinforcingMat b)
        {
            // Reference equality covers the case where both are null; if only one is null the
            // result is false before Equals is called.
            if (ReferenceEquals(a, b)) return true;
            if (ReferenceEquals(a, null) || ReferenceEquals(b, null)) return false;
            return a.Equals(b);
        }
        public static bool operator !=(ReinforcingMat a, ReinforcingMat b)
        { return !(a == b); }
    }
}
