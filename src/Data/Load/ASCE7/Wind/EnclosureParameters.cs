/*
 * Holds a wind load case's building enclosure choice and its large-volume parameters as an
 * immutable value, with a mutable Builder for UI editing and binary storage. The Builder keeps an
 * override builder and a calculated builder side by side, and a mode string picks which one
 * becomes the enclosure in ToImmutable. Changing the mode only toggles which editor is visible, so
 * edits to the hidden builder survive until the data is saved. Write and Read must keep the same
 * field order between their matching version markers.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Dynamic;
using IXRARIX.Core.Interfaces;
using IXRARIX.Core.Utility;
using IXRARIX.Core.Utility.Reporting;
using JetBrains.Annotations;
using IXRARIX.Core.Utility.Reflection;

namespace IXRARIX.Data.Load.ASCE7.Wind {
    /// <summary>
    /// Holds the building enclosure parameters of a Wind load case that the users can modify in the UI.
    /// </summary>
    public class EnclosureParameters : Building_Codes.ASCE7.IASCE7Data {
        /// <summary>
        /// Shared default made of the override enclosure default and the default large-volume
        /// parameters; the Builder's parameterless constructor starts from it.
        /// </summary>
        private static readonly EnclosureParameters mDefault = new EnclosureParameters(OverrideEnclosure.Default, LargeVolumeParameters.Default);
        private readonly BaseEnclosure mEnclosureData;
        private readonly LargeVolumeParameters mLVParams;

        /// <summary>
        /// The Default building enclosure parameters
        /// </summary>
        public static EnclosureParameters Default => mDefault;

        public EnclosureParameters(BaseEnclosure enclosureData, LargeVolumeParameters lvParams) {
            mEnclosureData   = enclosureData;
            mLVParams   = lvParams;
        }
        public Builder ToBuilder() => new Builder(this);
        UIObject Building_Codes.ASCE7.IASCE7Data.ToBuilder() => ToBuilder();

        public BaseEnclosure EnclosureData => mEnclosureData;

        public LargeVolumeParameters LVParams => mLVParams;

        /// <summary>
        /// Returns null if this is valid, otherwise the first problem found.
        /// </summary>
        public string IsValid() => EnclosureData.IsValid() ?? LVParams.IsValid();

        public override bool Equals(object obj) => Equals(obj as EnclosureParameters);
        /// <summary>
        /// Hash uses only the large-volume option value, so instances that differ only in other
        /// fields get the same hash code and are told apart by Equals.
        /// </summary>
        public override int GetHashCode() => (int)LVParams.Option.UseOption;

        /// <summary>
        /// Compares both parts with their own == operators; a null other gives false.
        /// </summary>
        public bool Equals(EnclosureParameters other)
            => !(other is null) &&
               EnclosureData == other.EnclosureData &&
               LVParams == other.LVParams;

        public static bool operator ==(EnclosureParameters a, EnclosureParameters b) {
            // The same reference, including both null, is equal; exactly one null is unequal.
            if (ReferenceEquals(a, b)) return true;
            if (a is null) return false;
            if (b is null) return false;
            return a.Equals(b);
        }

        public static bool operator !=(EnclosureParameters a, EnclosureParameters b) => !(a == b);

        [DisplayName("Enclosure")]
        public class Builder : UIObject, IReadWrite {
            private string mIsOverrideEnclosure;
            private OverrideEnclosure.Builder mOverrideEncl;
            private CalcEnclosure.Builder mCalcEncl;
            private LargeVolumeParameters.Builder mLVParams;

            public Builder() : this(EnclosureParameters.Default) { }
            public Builder(EnclosureParameters data) {
                // The mode text comes from the enclosure's runtime type; any enclosure that is not
                // an OverrideEnclosure maps to the calculate option.
                IsOverrideEnclosure = data.EnclosureData is OverrideEnclosure ? "Override" : "Calculate - See Section 26.2";
                // Both sub-builders are always filled, the inactive one from its type's Default,
                // so switching Mode has an editor to show.
                OverrideEncl = (data.EnclosureData as OverrideEnclosure)?.ToBuilder() ?? OverrideEnclosure.Default.ToBuilder();
                CalcEncl = (data.EnclosureData as CalcEnclosure)?.ToBuilder() ?? CalcEnclosure.Default.ToBuilder();
                LVParams = data.LVParams.ToBuilder();
            }

            public EnclosureParameters ToImmutable() {
                // Only the builder selected by the mode is converted; the other one is ignored.
                var encl = IsOverrideEnc() ? OverrideEncl.ToImmutable() as BaseEnclosure : CalcEncl.ToImmutable();
                return new EnclosureParameters(encl, LVParams.ToImmutable());
            }

            [DisplayName("Mode")]
            [Description("The method used to determine the building enclosure.")]
            [Category("Enclosure Mode")]
            [StringComboBox]
            public string IsOverrideEnclosure {
                get => mIsOverrideEnclosure;
                set => mIsOverrideEnclosure = value;
            }

            public OverrideEnclosure.Builder OverrideEncl {
                get => mOverrideEncl;
                set => mOverrideEncl = value;
            }

            public CalcEnclosure.Builder CalcEncl {
                get => mCalcEncl;
                set => mCalcEncl = value;
            }

            public LargeVolumeParameters.Builder LVParams {
                get => mLVParams;
                set => mLVParams = value;
            }

            /// <summary>
            /// Exact, case-sensitive match on "Override"; any other text, including null, selects
            /// the calculated enclosure.
            /// </summary>
            private bool IsOverrideEnc() => IsOverrideEnclosure == "Override";

            public override IReadOnlyList<string> StringDropDownOptions(string propertyName) {
                if (propertyName == "IsOverrideEnclosure")
                    return Utilities.UserEnterOptions.Value;

                return base.StringDropDownOptions(propertyName);
            }

            public override bool Visible(string propertyName, string categoryName) {
                // Only the editor for the active mode is shown; other properties fall through to
                // the base rules.
                if (propertyName == "OverrideEncl") return IsOverrideEnc();
                if (propertyName == "CalcEncl") return !IsOverrideEnc();

                return base.Visible(propertyName, categoryName);
            }

            public void Write(System.IO.BinaryWriter stream) {
                stream.Write(20210216);
                stream.Write(IsOverrideEnclosure);
                // Only the active builder is stored and the other slot is written as null, so
                // after saving and reloading the inactive builder comes back as its Default.
                var o = IsOverrideEnc();
                ReadFile.WriteNull(o ? OverrideEncl : null, stream);
                ReadFile.WriteNull(o ? null : CalcEncl, stream);
                ReadFile.WriteNull(LVParams, stream);
                stream.Write(20210216);
            }
            public void Read(System.IO.BinaryReader stream) {
                var version = ReadFile.CheckVersion(stream, "Builder", 20210216);
                IsOverrideEnclosure = stream.ReadString();
                // Null slots become Default builders, so both sub-builders are non-null again
                // after loading, as the constructor leaves them.
                OverrideEncl = ReadFile.ReadNull<OverrideEnclosure.Builder>(stream) ?? OverrideEnclosure.Default.ToBuilder();
                CalcEncl     = ReadFile.ReadNull<CalcEnclosure.Builder>(stream)     ?? CalcEnclosure.Default.ToBuilder();
                LVParams = ReadFile.ReadNull<LargeVolumeParameters.Builder>(stream);
                // Checks the trailing marker that Write appends, so the fields read here must
                // follow the written order exactly.
                ReadFile.DoubleCheckVersion(stream, version);
            }
        }
    }
}
