using IXRARIX.Core.Engineering;
using IXRARIX.Core.Utility;
using System.IO;
using IXRARIX.Core.Interfaces;
namespace IXRARIX.Design.Members.KFactors
{
    using IXRARIX.Data.Preferences;

    /// <summary>
    /// Parameters for a K factor calculation
    /// </summary>
    public sealed class KParameters
    {
        /// <summary>
        /// A shared static preference; GetPrefered reads its current value on every call.
        /// </summary>
        private static readonly BoolPreference DefaultSideSwayFramesPreference =new BoolPreference(
         name:"Frames Sidesway?",
         defaultValue:false,
         display:BoolPreference.Display.YesNo);

        private static readonly KParameters DefaultNoSwayValue = new KParameters(isSideSway: false, kOverride: null);

        private static readonly KParameters DefaultSwayValue = new KParameters(isSideSway: true, kOverride: null);

        /// <summary>
        /// The default sidesway preference
        /// </summary>
        public static BoolPreference DefaultSideSwayFrames
        {
            get { return DefaultSideSwayFramesPreference; }
        }

        /// <summary>
        /// Load the KParameters from the preference
        /// </summary>
        /// <returns>KParameters from the preference</returns>
        public static KParameters GetPrefered()
        {
            // Returns shared instances; they are immutable, so sharing them is harmless.
            return DefaultSideSwayFrames.BoolValue ? DefaultSway : DefaultNoSway;
        }

        /// <summary>
        /// The default K Parameters for No SideSway
        /// </summary>
        public static KParameters DefaultNoSway
        {
            get { return DefaultNoSwayValue; }
        }

        /// <summary>
        /// The default K Parameters for SideSway
        /// </summary>
        public static KParameters DefaultSway
        {
            get { return DefaultSwayValue; }
        }

        /// <summary>
        /// Constructs the parameters for a K-Calculation
        /// </summary>
        /// <param name="isSideSway">True for the frame to be considered to sidesway, false otherwise.</param>
        /// <param name="kOverride">1 instead of the calculated value. Useful for shear walls, etc.</param>
        public KParameters(bool isSideSway, double? kOverride)
        {
            IsSideSway = isSideSway;
            Override = kOverride;

        }

        /// <summary>
        /// True for the frame to be considered to sidesway, false otherwise.
        /// </summary>
        public bool IsSideSway { get; private set; }

        /// <summary>
        /// 1 instead of the calculated K value. Used for Direct Analysis Method.
        /// </summary>
        public double? Override { get; private set; }

        /// <summary>
        /// Make a copy of KValues with the given IsSideSway.
        /// </summary>
        /// <param name="isSway">Whether or not the new KValues should include Side Sway</param>
        /// <returns>A new KValues if neccesary, otherwise this original value</returns>
        public KParameters WithSway(bool isSway)
        {
            // Returns the same instance when nothing changes, so reference equality holds on no-op
            // calls.
            if (isSway == IsSideSway)
            {
                return this;
            }
            return new KParameters(isSway, Override);
        }

        /// <summary>
        /// Sets whether or not to override the K values
        /// </summary>
        /// <param name="wantOverride">True if should override, false otherwise</param>
        /// <returns>A new value if neccesary, otherwise the current value</returns>
        public KParameters WithOverride(bool wantOverride)
        {
            // Turning the override on always sets K to exactly 1.0, replacing any other override
            // value.
            return WithOverride(wantOverride ? 1.0 : null);
        }


        /// <summary>
        /// Sets an override
        /// </summary>
        /// <param name="k">The override K value, null to not use an override</param>
        /// <returns>A new value if neccesary, otherwise the current value</returns>
        public KParameters WithOverride(double? k)
        {
            // Values within 0.0001 of each other count as equal, so a tiny change keeps the
            // current instance.
            if (EqualK(Override, k))
            {
                return this;
            }
            return new KParameters(IsSideSway, k);
        }

        /// <summary>
        /// Returns error if not valid, else returns null
        /// </summary>
        public string IsValid()
        {
            // A null override compares false, so having no override is always valid.
            return Override <= 0 ? "K must be positive" : null;
        }

        /// <summary>
        /// True if this value is an override, false for normal calcs
        /// </summary>
        public bool HasOverride
        {
            get { return Override.HasValue; }
        }

        /// <summary>
        /// Write the KParameters to the stream
        /// </summary>
        /// <param name="stream">Stream to write data to</param>
        public void Write(BinaryWriter stream)
        {
            //header
            stream.Write(KParameters_Version);

            //data
            stream.Write(IsSideSway);
            // A presence flag comes before the optional double, and the reader relies on this
            // order.
            stream.Write(HasOverride);
            if (HasOverride)
            {
                stream.Write(Override.Value);
            }

            //footer
            stream.Write(KParameters_Version);
        }

        /// <summary>
        /// Written as both header and footer; changing it breaks the reading of existing streams.
        /// </summary>
        private const int KParameters_Version = 20160915;

        /// <summary>
        /// Read the KParameters from the stream
        /// </summary>
        /// <param name="stream">The stream to reat the data from</param>
        public KParameters(BinaryReader stream)
        {
            var version = ReadFile.CheckVersion(stream, "KParameters", KParameters_Version);

            IsSideSway = stream.ReadBoolean();
            // Must mirror Write: a flag, then a double only if the flag is true.
            Override = stream.ReadBoolean() ? stream.ReadDouble() : null;


            ReadFile.DoubleCheckVersion(stream, version);
        }

        /// <summary>
        /// Compare this value to another for equality
        /// </summary>
        /// <param name="obj">The object to comprare to</param>
        /// <returns>true if it is a KParameters that is equal, false otherwise</returns>
        public override bool Equals(object obj)
        {
            return Equals(obj as KParameters);
        }

        /// <summary>
        /// Compare this value to another for equality
        /// </summary>
        /// <param name="other">The KParameters to compare to</param>
        /// <returns>true if equal, false otherwise</returns>
        public bool Equals(KParameters other)
        {
            // Equality uses the 0.0001 tolerance, so it is not transitive across chained
            // near-values.
            return other != null && IsSideSway == other.IsSideSway && EqualK(Override, other.Override);
        }

        /// <summary>
        /// Get the hash code. Will collide often. Use Equals for comparing.
        /// </summary>
        /// <returns>Hash code</returns>
        public override int GetHashCode()
        {
            // Hashes only IsSideSway, so values that are equal within tolerance still hash alike.
            return IsSideSway.GetHashCode();
        }

        private static bool EqualK(double? k1, double? k2)
        {
            return DoubleUtility.EqualsWithTolerance(k1, k2, 0.0001);
        }
    }
}
