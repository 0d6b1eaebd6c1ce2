/*
 * Holds the fixed set of steel member design options on top of the shared design parameters: the
 * design specification, optional Cb and HSS wall-thickness overrides, torsion settings, seismic
 * settings and composite beam settings. The properties are get-only, so a changed copy comes only
 * from the constructor, WithLevel or WithSize. IsValid checks the steel-specific ranges first,
 * then hands off to the composite check or the base check. Equality compares every stored setting
 * together with the base state.
 */
using System;
using IXRARIX.Core.Utility;
using IXRARIX.Core.Interfaces;
using IXRARIX.Data.Materials;
using IXRARIX.Data.Shapes;
using static IXRARIX.Core.Utility.DoubleUtility;
using static IXRARIX.Core.Utility.Debugging;
using static IXRARIX.Core.Utility.XML;
using static IXRARIX.Design.Members.Steel.SteelCodes;
using static IXRARIX.Design.Members.Steel.SeismicDuctility2010;

namespace IXRARIX.Design.Members.Steel
{
    using static ReadFile;
    public sealed partial class SteelParameters : DesignParameters
    {
        public SteelCodes.Specification CodeType { get; }
        /// <summary>
        /// Null means Cb is not overridden; when it is set, IsValid requires it to be positive.
        /// </summary>
        public double? CbOverride { get; }
        /// <summary>
        /// Null means no HSS design wall thickness override; when it is set, IsValid requires it to
        /// be positive.
        /// </summary>
        public double? HSStdesOverride { get; }
        public AdvancedTorsionParameters TorsionParameters { get; }
        public SeismicDuctility2010 SeismicDuctility { get; }
        /// <summary>
        /// IsValid accepts only values of 1.0 or more.
        /// </summary>
        public double MaterialRy { get; }
        public SeismicCompact2005 SeismicCompact2005 { get; }
        public CompositeBeamParameters CompositeParameters { get; }
        public bool CheckConstrainedFTB { get; }

        /// <summary>
        /// The base class receives the level derived from the specification through
        /// codeType.Level(), and checkLevel is also passed on to it.
        /// </summary>
        public SteelParameters(double unitySuccessLimit, bool useSeismicOverstrength, double? liveLoadReduction, DeflectionLimit strong, DeflectionLimit weak, SizeConstraint sizeLimits,
            SteelCodes.Specification codeType, double? cbOverride, double? hssTdesOverride, AdvancedTorsionParameters torsionParameters, SeismicDuctility2010 seismicDuctility,
            double materialRy, bool checkConstrainedFTB, SeismicCompact2005 seismicCompact2005, CompositeBeamParameters compositeParameters, CheckLevel checkLevel)
            : base(unitySuccessLimit, codeType.Level(), useSeismicOverstrength, liveLoadReduction, strong, weak, sizeLimits, checkLevel)
        {
            CodeType = codeType;
            CbOverride = cbOverride;
            HSStdesOverride = hssTdesOverride;
            TorsionParameters = torsionParameters;
            SeismicDuctility = seismicDuctility;
            MaterialRy = materialRy;
            CheckConstrainedFTB = checkConstrainedFTB;
            SeismicCompact2005 = seismicCompact2005;
            CompositeParameters = compositeParameters;
        }

        /// <summary>
        /// Every other setting is passed through unchanged. Replacing only the check level this way
        /// is the only route to a different level, because the properties are get-only.
        /// </summary>
        public override DesignParameters WithLevel(CheckLevel level)
            => new SteelParameters(UnitySuccessLimit, UseSeismicOverstrength,
                    LiveLoadReduction, StrongDeflectionLimit, WeakDeflectionLimit, SizeConstraints,
                    CodeType, CbOverride, HSStdesOverride, TorsionParameters, SeismicDuctility, MaterialRy,
                    CheckConstrainedFTB, SeismicCompact2005, CompositeParameters, level);

        /// <summary>
        /// Every setting except the size constraint is kept, as in WithLevel.
        /// </summary>
        public override DesignParameters WithSize(SizeConstraint constraint)
            => new SteelParameters(UnitySuccessLimit, UseSeismicOverstrength,
                    LiveLoadReduction, StrongDeflectionLimit, WeakDeflectionLimit, constraint,
                    CodeType, CbOverride, HSStdesOverride, TorsionParameters, SeismicDuctility, MaterialRy,
                    CheckConstrainedFTB, SeismicCompact2005, CompositeParameters, CheckLevel);

        // ---------------------------------------------------------- //
        public override string IsValid()
        {
            // A comparison with a null nullable double yields false, so an unset override passes.
            // Only a set value of zero or less fails, for example a Cb of 0 or -1.
            if (CbOverride <= 0)
                return "Lateral-torsional buckling modification factor, Cb must be positive.";
            if (HSStdesOverride <= 0)
                return "HSS design wall thickness, t_des must be positive.";
            if (MaterialRy < 1.0)
                return "Expected yield stress ratio, Ry must be greater than or equal to 1.0.";
            // When composite parameters exist, their check result is returned, and the base check
            // runs only if that result is null. Without composite parameters, the base check runs
            // directly.
            return CompositeParameters?.IsValid() ?? base.IsValid();
        }
        public override string Validate(ISection shape)
            => SteelShape.ValidateShape(shape);
        public override string Validate(Material material) => Validate<IXRARIX.Data.Materials.Steel>(material, "steel");

        // ---------------------------------------------------------- //
        public override bool Equals(object obj)
            => Equals(obj as SteelParameters);
        /// <summary>
        /// Only the code type is hashed. Equals also requires matching code types, so equal objects
        /// always produce the same hash.
        /// </summary>
        public override int GetHashCode() => CodeType.GetHashCode();
        /// <summary>
        /// The nullable and plain doubles are compared through DoubleUtility.Equals, while the
        /// enums, the flag and the torsion and composite objects are compared with ==.
        /// </summary>
        public bool Equals(SteelParameters other) => other != null
                && base.Equals(other)
                && CodeType == other.CodeType
                && DoubleUtility.Equals(CbOverride, other.CbOverride)
                && DoubleUtility.Equals(HSStdesOverride, other.HSStdesOverride)
                && TorsionParameters == other.TorsionParameters
                && SeismicDuctility == other.SeismicDuctility
                && DoubleUtility.Equals(MaterialRy, other.MaterialRy)
                && SeismicCompact2005 == other.SeismicCompact2005
                && CompositeParameters == other.CompositeParameters
                && CheckConstrainedFTB == other.CheckConstrainedFTB;
    }
}
