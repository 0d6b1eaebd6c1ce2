using System;
using IXRARIX.Core.Annotations;
using IXRARIX.Core.Utility;
using JetBrains.Annotations;
using IXRARIX.Data.Materials;
using IXRARIX.Data.Preferences;
using IXRARIX.Data.Shapes;

namespace IXRARIX.Design.Members
{
    public abstract class DesignParameters
    {
        #region Default Preferences
        /// <summary>
        /// The check level is kept as an integer option. The default is EachLimitState, and the
        /// level names supply the choices shown to the user.
        /// </summary>
        static readonly OptionPreference defaultCheckLevel = new OptionPreference("Design Check Level", CheckLevelHelpers.ToInt(CheckLevel.EachLimitState), CheckLevelHelpers.LevelNames);
        public const string UnitySuccessLimitString = "Unity Success Limit";
        /// <summary>
        /// The default lets a member pass with a demand-to-capacity ratio up to 1.001. For example,
        /// a ratio of 1.0005 passes and a ratio of 1.002 fails. The preference must be positive,
        /// which matches the check in IsValid.
        /// </summary>
        private static PhysicalPreference defaultUnitySuccessLimit = new PhysicalPreference(UnitySuccessLimitString, 1.0010000000000001, IXRARIX.Core.Units.ETUnit.UNITLESS_UNIT, IXRARIX.Core.Units.ETUnitRange.POSITIVE_VALUE, 2);
        #endregion Default Preferences
        
        #region Constructor
        /// <summary>
        /// Initializes a new instance of the <see cref="T:IXRARIX.Design.Members.DesignParameters"/> class.
        /// </summary>
        /// <param name="unitySuccessLimit">Unity Success Limit for design pass/fail criteria</param>
        /// <param name="specLevel">Specification Level for calculation of nominal capacities</param>
        /// <param name="useSeismicOverstrength">If set to <c>true</c> seismic overstrength will be incorporated within calcs.</param>
        /// <param name="liveLoadReduction">Live load reduction. This must be NULL for design checks
        /// that do not accept alternate live loading. If NULL for design checks that support
        /// alternate live loading, the suggested live load reduction based on Table 1607.12.1
        /// of the IBC will be applied based on member tributary area.</param>
        /// <param name="strong">Deflection limit for dead + maximum effect of live load deflection checks</param>
        /// <param name="weak">Deflection limit for dead + partial live load deflection checks</param>
        /// <param name="sizeLimits">Size constraints for section being designed</param>
        /// <param name="checkLevel">Determines how detailed the checks are for each design
        /// iteration. <see cref="CheckLevel.EachLimitState"/> will yield the most accurate design
        /// solution but may be too time-consuming for iteration</param>
        public DesignParameters([Scalar] double unitySuccessLimit, SpecificationLevel specLevel, bool useSeismicOverstrength,
            [Scalar, CanBeNull] double? liveLoadReduction, DeflectionLimit strong,
            DeflectionLimit weak, SizeConstraint sizeLimits, CheckLevel checkLevel)
        {
            // The size constraints are required because IsValid and Equals use them without a null
            // check. The deflection limits, by contrast, may be null.
            Debugging.AssertObject(sizeLimits, "Size constraints are null");
            UnitySuccessLimit = unitySuccessLimit;
            SpecLevel = specLevel;
            UseSeismicOverstrength = useSeismicOverstrength;
            LiveLoadReduction = liveLoadReduction;
            StrongDeflectionLimit = strong;
            WeakDeflectionLimit = weak;
            SizeConstraints = sizeLimits;
            CheckLevel = checkLevel;
        }
        #endregion Constructor

        #region Properties

        /// <summary>
        /// Gets the default level of the check.
        /// </summary>
        /// <value>The default level of the check.</value>
        public static OptionPreference DefaultCheckLevel
        {
            get { return defaultCheckLevel; }
        }

        /// <summary>
        /// Gets the default unity success limit.
        /// </summary>
        /// <value>The default unity success limit.</value>
        [Scalar]
        public static PhysicalPreference DefaultUnitySuccessLimit
        {
            get { return defaultUnitySuccessLimit; }
            // Replacing this changes the default for every later caller of
            // GetPreferedSuccessLimit. Instances that are already built keep their own
            // UnitySuccessLimit, because it is fixed in the constructor.
            set { DesignParameters.defaultUnitySuccessLimit = value; }
        }
        #endregion Properties
        
        #region Methods

        /// <summary>
        /// The stored integer option is mapped back through CheckLevelHelpers. The result therefore
        /// follows whatever option is currently selected in the shared preference.
        /// </summary>
        public static CheckLevel GetPreferedCheckLevel()
        { return CheckLevelHelpers.FromInt(DefaultCheckLevel.CurrentOption); }

        /// <summary>
        /// This reads the current value of the shared preference at call time, so it reflects any
        /// later assignment to DefaultUnitySuccessLimit.
        /// </summary>
        public static  double GetPreferedSuccessLimit()
        { return DefaultUnitySuccessLimit.DoubleValue; }




        /// <summary>
        /// Determines whetherthis design parameter object is valid.
        /// </summary>
        /// <returns><c>null</c> if the design parameters are valid or an error message if they are invalid</returns>
        public virtual string IsValid()
        {
            // Validation stops at the first problem found. A non-positive limit is reported first.
            // After that comes the strong deflection limit, then the weak one, then the size
            // constraints. A null deflection limit is skipped. A valid deflection limit also
            // yields null and falls through to the next check. So a message is returned only from
            // the first part that reports one, and null means every part passed.
            if (UnitySuccessLimit <= 0)
            {
                return "Unity Success Limit must be positive";
            }
            // ReSharper disable ConditionIsAlwaysTrueOrFalse
            return StrongDeflectionLimit?.IsValid() ?? WeakDeflectionLimit?.IsValid() ?? SizeConstraints.IsValid();
            // ReSharper restore ConditionIsAlwaysTrueOrFalse
        }

        /// <summary>
        /// Applies the corresponding design parameters based on the material type
        /// </summary>
        /// <param name="material">Material to validate</param>
        public abstract string Validate(Material material);
        
        /// <summary>
        /// Specifies the CheckLevel for each of the design parameters
        /// </summary>
        /// <param name="level">Level for design check.
        /// <see cref="CheckLevel.EachLimitState"/> is the preferred level but may be time-intensive</param>
        /// <returns>These design parameters with a different CheckLevel</returns>
        public abstract DesignParameters WithLevel(CheckLevel level);

        /// <summary>
        /// Specifies the size constraints for each of the design parameters
        /// </summary>
        /// <param name="constraint">Size constraints to use during design (sizes outside of
        /// this constraint will not be considered for design)</param>
        /// <returns>These design parameters with a different sizing limitations</returns>
        public abstract DesignParameters WithSize(SizeConstraint constraint);

        /// <summary>
        /// Applies the corresponding design parameters based on the material and shape type.
        /// ie: Steel Beam = <see cref="BeamDesignParameters"/>, and
        /// Steel WBeam = <see cref="BeamDesignParameters"/>, etc.
        /// </summary>
        /// <param name="shape">Section to which these design parameters will be applied</param>
        /// <returns>The corresponding design parameters for a given material and shape</returns>
        public abstract string Validate(ISection shape);

        #endregion Methods
        
        #region Properties

        /// <summary>
        /// Gets the unity success limit, such that UnitySuccessLimit €[1.0, €)
        /// If the value is below 1.0, the section check will stop after the first pass and
        /// will likely overdesign the section
        /// </summary>
        /// <value>The unity success limit for this member's design.</value>
        [Scalar]
        public double UnitySuccessLimit { get; }

        /// <summary>
        /// Gets the spec level for this member.
        /// </summary>
        /// <value>The specification level governed by a given building code.</value>
        public SpecificationLevel SpecLevel { get; }

        /// <summary>
        /// Gets a value indicating whether [use seismic overstrength].
        /// </summary>
        /// <value><c>true</c> if [use seismic overstrength]; otherwise, <c>false</c>.</value>
        public bool UseSeismicOverstrength { get; }

        /// <summary>
        /// Gets the live load reduction. If NULL, the suggested live load reduction factor based
        /// on Table 1607.12.1 of the 2009+ International Building Code will be applied..
        /// </summary>
        /// <value>The live load reduction.</value>
        [CanBeNull, Scalar]
        public double? LiveLoadReduction { get; }

        /// <summary>
        /// Gets the deflection limit for the dead + LL deflection check.
        /// </summary>
        /// <value>The deflection limit for the dead + LL deflection check, or NULL if this check
        /// does not need to be performed. Be careful with this, as the 2012 IBC states that
        /// ALL structural members must consider the dead + 1.0LL deflection.</value>
        [CanBeNull]
        public DeflectionLimit StrongDeflectionLimit { get; }

        /// <summary>
        /// Gets the deflection limit for the dead + L deflection check.
        /// </summary>
        /// <value>The deflection limit for the dead + L deflection check, or NULL if this check
        /// does not need to be performed. Most architects will want this check performed, as
        /// it will control for partial live load most of the time and give visual performance.</value>
        [CanBeNull]
        public DeflectionLimit WeakDeflectionLimit { get; }

        /// <summary>
        /// Gets the size constraints for this design check.
        /// </summary>
        /// <value>The size constraints for this design check. If this member's section
        /// size is outside these limits, the member will not pass the design.</value>
        [NotNull]
        public SizeConstraint SizeConstraints { get; }

        /// <summary>
        /// Gets the check level for the calculation (refer to Shears, Flexure and Deflections).
        /// </summary>
        /// <value>The check level.</value>
        public CheckLevel CheckLevel { get; }
        #endregion Properties

        #region Helper Methods
        [ContractAnnotation("null => notnull; notnull => notnull")]
        protected string Validate<T>(Material material, string materialName)
        {
            // A null material fails the type test and gets the message, so a string is always
            // returned, as the annotation states. For a material of type T, its own IsValid result
            // is returned. For example, with materialName "Steel" a mismatched material gives
            // "Only Steel materials can be checked with Steel design parameters."
            return material is T ? material.IsValid() : ("Only " + materialName + " materials can be checked with " + materialName + " design parameters.");
        }

        #endregion

        #region Object Overrides

        protected bool Equals(DesignParameters other)
        {
            // Parameter sets of different concrete types are never equal, even when every shared
            // value matches. The deflection limits and size constraints are compared with ==. This
            // method is protected and does not override object.Equals.
            return other != null && GetType() == other.GetType() &&
                   DoubleUtility.Equals(UnitySuccessLimit, other.UnitySuccessLimit) && SpecLevel == other.SpecLevel &&
                   UseSeismicOverstrength == other.UseSeismicOverstrength &&
                   DoubleUtility.Equals(LiveLoadReduction, other.LiveLoadReduction) &&
                   StrongDeflectionLimit == other.StrongDeflectionLimit &&
                   WeakDeflectionLimit == other.WeakDeflectionLimit && SizeConstraints == other.SizeConstraints &&
                   CheckLevel == other.CheckLevel;
        }

        #endregion
    }
}
