using IXRARIX.Core.Interfaces;
using IXRARIX.Core.Utility;
using IXRARIX.Core.Geometry;
using static IXRARIX.Design.Members.Concrete.ConcreteCodes;
using System;

namespace IXRARIX.Design.Plates.Concrete {
    /// <summary>
    /// Class to hold the Parameters used for the ConcreteSlab Design Code
    /// </summary>
    public sealed class ConcreteSlabParameters {
        private readonly Specification mCode;
        private readonly double mUnityLimit;
        private readonly bool mCheckAll;
        private readonly bool mHighSeismic;
        private readonly bool mUseOverstrength;
        private readonly MinimumSteelOption mMinimumSteelOption;
        private readonly bool mCheckFlexuralAsMin;
        private readonly SpacingCheckOption mSpacingCheckOption;
        private readonly bool mIsXVerticalDirection;
        private readonly double mYDirectionRhoMin;
        private readonly double mXDirectionRhoMin;
        private readonly MinimumSteelPlacement mMinimumSteelPlacement;
        private readonly ISlabReinforcement mReinforcement;
        private readonly IVector3D mReinfXDirection;
        private readonly EnvironmentalStructureParameters mEnviroParameters;
        private readonly bool mNeglectSizeEffect;

        /// <param name="code">Specification ACI, AIJ, ElSalvador or Uganda</param>
        /// <param name="checkAll">Whether to check all provisions (ACI) or just the governing condition</param>
        /// <param name="minSteelOption">How to apply the minimum reinforcement thresholds</param>
        /// <param name="checkFlexuralAsMin">Whether to solve for flexural capacity to reach minimum reinforcement ratio</param>
		/// <param name="spacingCheckOption">How to apply the bar spacing checks provided by the member design code</param>
        /// <param name="isXVerticalDirection">
        /// In the context of Mathcad, here is what is needed in terms of our X and Y:
        /// ACI: sX = 5.0 in. ≥ spacing in the direction normal to 'a' vector
        /// AIJ: sX = 5.0 in. ≥ spacing in the direction perpendicular to direction 'a'
        /// </param>
        /// <param name="ydirRhoMin">'ρmin' The minimum steel ratio for the Y-Dir bars.</param>
        /// <param name="xdirRhoMin">'ρmin.a' The minimum steel ratio for the X-Dir bars.</param>
        /// <param name="minSteelPlacement">Choose between options to place minimum reinforcement.</param>
        /// <param name="reinforcement">Used for Envelope and for reference.</param>
        /// <param name="reinfXDirection">Reinforcing X Direction used for the placement of the reinforcing mat.</param>
        public ConcreteSlabParameters(Specification code, double unityLimit, bool checkAll, bool highSeismic, bool useSeismicOverstrength,
                                      MinimumSteelOption minSteelOption, bool checkFlexuralAsMin, SpacingCheckOption spacingCheckOption,
                                      bool isXVerticalDirection, double ydirRhoMin, double xdirRhoMin, MinimumSteelPlacement minSteelPlacement,
                                      ISlabReinforcement reinforcement, IVector3D reinfXDirection, EnvironmentalStructureParameters enviroParameters,
                                      bool neglectSizeEffect) {
            mCode = code;
            mUnityLimit = unityLimit;
            mCheckAll = checkAll;
            mHighSeismic = highSeismic;
            mUseOverstrength = useSeismicOverstrength;
            mMinimumSteelOption = minSteelOption;
            mCheckFlexuralAsMin = checkFlexuralAsMin;
            mSpacingCheckOption = spacingCheckOption;
            mIsXVerticalDirection = isXVerticalDirection;
            mYDirectionRhoMin = ydirRhoMin;
            mXDirectionRhoMin = xdirRhoMin;
            mMinimumSteelPlacement = minSteelPlacement;
            mReinforcement = reinforcement;
            // The direction is stored as an immutable copy, so later changes to the caller's
            // vector cannot alter these parameters.
            mReinfXDirection = reinfXDirection.ToImmutable();
            mEnviroParameters = enviroParameters;
            mNeglectSizeEffect = neglectSizeEffect;
        }

        public Specification CodeType => mCode;
        public double UnitySuccessLimit => mUnityLimit;
        public bool CheckAll => mCheckAll;
        public bool HighSeismic => mHighSeismic;
        public bool UseOverstrength => mUseOverstrength;
        public MinimumSteelOption MinimumSteelOption => mMinimumSteelOption;
        public bool CheckFlexuralAsMin => mCheckFlexuralAsMin;
        public SpacingCheckOption SpacingCheckOption => mSpacingCheckOption;
        public bool IsXVerticalDirection => mIsXVerticalDirection;
        public double YDirectionRhoMin => mYDirectionRhoMin;
        public double XDirectionRhoMin => mXDirectionRhoMin;
        public MinimumSteelPlacement MinimumSteelPlacement => mMinimumSteelPlacement;
		/// <summary>
		/// Used for Envelope and for reference
		/// </summary>
		public ISlabReinforcement Reinforcement => mReinforcement;
		/// <summary>
		/// Reinforcing X Direction used for the placement of the reinforcing mat.
		/// </summary>
		public IVector3D ReinfXDirection => mReinfXDirection;
        public EnvironmentalStructureParameters EnviroParameters => mEnviroParameters;
        public bool NeglectSizeEffect => mNeglectSizeEffect;

		/// <param name="thickness">Optional field to check minimum thickness.</param>
		public string IsValid(double? thickness = null) {
            // Checks run in order and the first failing one's message is returned. Null means
            // every check passed, including the reinforcement and environmental checks.
            return UnitySuccessLimit <= 0 ? "Unity Success Limit must be positive" :
                   YDirectionRhoMin <= 0 || XDirectionRhoMin <= 0 ? "User defined minimum steel ratio cannot be zero or less." :
                   YDirectionRhoMin > 1 || XDirectionRhoMin > 1 ? "User defined minimum steel ratio cannot be greater than 1.0." :
                   Reinforcement.Error(thickness) ?? EnviroParameters?.IsValid();
        }

        /// <summary>
        /// Copies every setting except the reinforcement. Instances are never mutated, so variants
        /// are built this way.
        /// </summary>
        public ConcreteSlabParameters WithReinforcement(ISlabReinforcement reinf) =>
            new ConcreteSlabParameters(CodeType, UnitySuccessLimit, CheckAll, HighSeismic, UseOverstrength, MinimumSteelOption,
                                       CheckFlexuralAsMin, SpacingCheckOption, IsXVerticalDirection, YDirectionRhoMin,
								       XDirectionRhoMin, MinimumSteelPlacement, reinf, ReinfXDirection, EnviroParameters, NeglectSizeEffect);

        /// <summary>
        /// Copies every setting except the CheckAll flag.
        /// </summary>
        public ConcreteSlabParameters WithCheckAll(bool checkAll) =>
             new ConcreteSlabParameters(CodeType, UnitySuccessLimit, checkAll, HighSeismic, UseOverstrength, MinimumSteelOption,
                                        CheckFlexuralAsMin, SpacingCheckOption, IsXVerticalDirection, YDirectionRhoMin,
                                        XDirectionRhoMin, MinimumSteelPlacement, Reinforcement, ReinfXDirection, EnviroParameters, NeglectSizeEffect);

        public override bool Equals(object obj) => Equals(obj as ConcreteSlabParameters);
        /// <summary>
        /// The hash uses only MinimumSteelOption. This stays consistent with Equals because equal
        /// instances always share that option, but many unequal instances will share a hash.
        /// </summary>
        public override int GetHashCode() => (int)MinimumSteelOption;
        /// <summary>
        /// Doubles are compared through DoubleUtility.Equals rather than ==, and the direction is
        /// compared with IsSameVector, so tiny numeric differences do not make two parameter sets
        /// unequal.
        /// </summary>
        public bool Equals(ConcreteSlabParameters other) =>
            other != null && CodeType == other.CodeType && DoubleUtility.Equals(UnitySuccessLimit, other.UnitySuccessLimit) && CheckAll == other.CheckAll &&
            HighSeismic == other.HighSeismic && UseOverstrength == other.UseOverstrength && MinimumSteelOption == other.MinimumSteelOption &&
            CheckFlexuralAsMin == other.CheckFlexuralAsMin && SpacingCheckOption == other.SpacingCheckOption &&
            IsXVerticalDirection == other.IsXVerticalDirection && DoubleUtility.Equals(YDirectionRhoMin, other.YDirectionRhoMin) &&
            DoubleUtility.Equals(XDirectionRhoMin, other.XDirectionRhoMin) && MinimumSteelPlacement == other.MinimumSteelPlacement &&
            Reinforcement.Equals(other.Reinforcement) && ReinfXDirection.IsSameVector(other.ReinfXDirection) &&
            EnviroParameters == other.EnviroParameters && NeglectSizeEffect == other.NeglectSizeEffect;

        /// <summary>
        /// Reference equality is checked first, so two nulls compare equal. A null left side
        /// against a non-null right side is unequal.
        /// </summary>
        public static bool operator ==(ConcreteSlabParameters a, ConcreteSlabParameters b) => ReferenceEquals(a, b) || (!(a is null) && a.Equals(b));
        public static bool operator !=(ConcreteSlabParameters a, ConcreteSlabParameters b) => !(a == b);

    }//End Class ConcreteSlabParameters
}//End namespace IXRARIX.Design.Plates.Concrete
