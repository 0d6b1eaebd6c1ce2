/*
 * Presents a slab's concrete design parameters as editable properties for a property grid, keeping
 * the supplied ConcreteParameters unchanged and building a separate edited copy. Every getter
 * reads the original parameters. Each setter first discards any pending copy, and all but CodeType
 * also reset the environment editor. If the new value differs from the original, the setter then
 * makes a fresh copy of the original and writes only that one value into it. The Template getter
 * hands out that copy; when no copy exists, it builds one carrying the environment editor's
 * template if that differs from the original environment. Visible, EnumConverter, DisplayName and
 * Description are overrides keyed by property name that hide dependent properties, supply
 * display-text maps for enum choices, and word the flexural AsMin option for the current code.
 */
using IXRARIX.Core.Utility;
using IXRARIX.Core.Utility.Reflection;
using IXRARIX.Data;
using IXRARIX.Data.Materials;
using IXRARIX.Design.Members.Concrete;
using IXRARIX.Design.Plates.Concrete;
using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace IXRARIX.ConcreteBending.Data.Design
{
    /// <summary>
    /// Holds at most one pending change at a time: because each setter clears the copy before
    /// making a new one, setting two properties in a row leaves only the second change in Template.
    /// </summary>
    [DisplayName("Design Parameters")]
    public class UISlabParameters : UIObject
    {
        #region Fields + Public Members

        #region Fields

        /// <summary>
        /// The parameters passed in; nothing here writes to this object, and every getter and
        /// visibility check reads from it, so getters keep returning original values while a change
        /// is pending.
        /// </summary>
        private readonly ConcreteParameters mOriginal;
        /// <summary>
        /// Pending edited copy of mOriginal, or null when no value differs from the original; built
        /// by UpdateTemplate.
        /// </summary>
        private ConcreteParameters mTemplate;

        /// <summary>
        /// Material used only to show f'c; no setter here changes it.
        /// </summary>
        private readonly Concrete Concrete;
        private UIEnviroParameters mEnviroParameters;

        #region Enum ReferenceType Maps

        /// <summary>
        /// Display-text-to-enum maps built on first use by EnumConverter; each key is the text the
        /// given naming function produces for a value in the listed set.
        /// </summary>
        private static readonly Lazy<IReadOnlyDictionary<string, Enum>> mCodeTypeMap
          = MakeLazyMap(ConcreteCodes.SlabSpecifications, s => ConcreteCodes.Name(s));

        private static readonly Lazy<IReadOnlyDictionary<string, Enum>> mMinimumSteelPlacementDictionary
            = MakeLazyMap(ConcreteSlabUtility.MinSteelPlacementTypes, p => ConcreteSlabUtility.Description(p));

        private static readonly Lazy<IReadOnlyDictionary<string, Enum>> mMinimumSteelOptionDictionary
            = MakeLazyMap(ConcreteSlabUtility.MinSteelOptionTypes, m => ConcreteSlabUtility.Description(m));

        /// <summary>
        /// Built eagerly with fixed labels, unlike the lazy maps above.
        /// </summary>
        private static readonly Dictionary<string, Enum> mUnitWidthMap = new Dictionary<string, Enum>()
        {
            { "Per Foot", SlabUnitWidth.PerFoot },
            { "Per Meter", SlabUnitWidth.PerMeter }
        };

        #endregion Enum ReferenceType Maps

        #endregion Fields

        #region Public Members

        /// <summary>
        /// Hidden from the grid; callers read the edited copy through this property.
        /// </summary>
        [Browsable(false)]
        public ConcreteParameters Template
        {
            get
            {
                if (mTemplate == null) // Base data always has an environment specified, so check if the model data is different before using it
                {
                    // The environment editor's template is compared with the original environment,
                    // and only a difference causes a copy, so an unchanged environment leaves
                    // Template null.
                    if (EnviroParameters.Template != null && EnviroParameters.Template != mOriginal.EnviroParameters)
                    {
                        // The copy starts from mOriginal with no other edits; any other pending
                        // change would already have left mTemplate non-null and skipped this
                        // branch.
                        UpdateTemplate();
                        mTemplate.EnviroParameters = EnviroParameters.Template;
                    }
                }
                // Null tells the caller there is nothing to apply.
                return mTemplate;
            }
        }
        /// <summary>
        /// Drops the pending copy and rebuilds the environment editor from the original environment
        /// and code type, discarding any environment edit in progress.
        /// </summary>
        public void ClearTemplate()
        {
            mTemplate = null;
            EnviroParameters.ResetTemplate(mOriginal.EnviroParameters, mOriginal.CodeType);
        }
        /// <summary>
        /// Replaces any existing copy with a fresh copy of the original, so earlier edits held in
        /// mTemplate are lost.
        /// </summary>
        public void UpdateTemplate()
        {
            mTemplate = new ConcreteParameters(mOriginal);
        }

        #endregion Public Members

        #endregion Fields + Public Members

        #region Constructors

        public UISlabParameters(ConcreteParameters parameters, Concrete concrete)
        {
            mOriginal = parameters;
            Concrete = concrete;
            // The environment editor is seeded with the original environment and code type;
            // ClearTemplate resets it to the same pair.
            EnviroParameters = new UIEnviroParameters(mOriginal.EnviroParameters, mOriginal.CodeType);
            mTemplate = null;
        }

        #endregion Constructors

        #region UX Accessors (UI Slab Parameters)

        #region General

        #region Specification Type

        [Description("The specification used for code checks and design.")]
        [DisplayName("Specification")]
        [Category("General")]
        public ConcreteCodes.Specification CodeType
        {
            get
            {
                return mOriginal.CodeType;
            }
            set
            {
                // Unlike the other setters, this only drops the pending copy and leaves the
                // environment editor as it is.
                mTemplate = null;
                // Choosing the original code again leaves Template null, so there is nothing to
                // apply.
                if (mOriginal.CodeType != value)
                {
                    UpdateTemplate();
                    mTemplate.CodeType = (value);
                }
            }
        }

        #endregion Specification Type

        #region fc

        [Description("The concrete's 28-day compressive strength.\r\n"
           + "The model's concrete material can be modified in the Project Settings")]
        [Units(Core.Units.ETUnit.STRESS_UNIT)]
        [Category("General")]
        [DisplayName("f'c")]
        public double ConcreteFc
        {
            // Read-only, and read straight from the material rather than from the parameters.
            get { return Concrete.Fc; }
        }

        #endregion fc

        #region High Seismic

        [Description("When this box is checked, lower capacity reduction factors (phi) will be used.")]
        [BooleanText("Yes", "No")]
        [DisplayName("High Seismic?")]
        [Category("General")]
        public bool HighSeismic
        {
            get { return mOriginal.HighSeismic; }
            set
            {
                // Clearing first means any earlier pending change, including an environment edit,
                // is discarded before this one is recorded.
                ClearTemplate();
                // The comparison goes through the getter, that is against the original value, so
                // setting the original value back leaves no copy.
                if (HighSeismic != value)
                {
                    UpdateTemplate();
                    mTemplate.HighSeismic = value;
                }
            }
        }

        #endregion High Seismic

        #region Use Seismic Overstrength

        [Description("Should the elements use the seismic overstrength load combinations for design?")]
        [BooleanText("Yes", "No")]
        [DisplayName("Use Overstrength?")]
        [Category("General")]
        public bool UseSeismicOverstrength
        {
            get { return mOriginal.UseSeismicOverstrength; }
            set
            {
                ClearTemplate();
                if (UseSeismicOverstrength != value)
                {
                    UpdateTemplate();
                    mTemplate.UseSeismicOverstrength = value;
                }
            }
        }

        #endregion Use Seismic Overstrength

        #region Neglect Size Effect

        [Description("When this box is checked, the size effect factor is neglected (i.e. λs = 1)")]
        [BooleanText("Yes", "No")]
        [Category("General")]
        [DisplayName("Neglect Size Effect Factor?")]
        public bool NeglectSizeEffect
        {
            get { return mOriginal.NeglectSizeEffect; }
            set
            {
                ClearTemplate();
                if (NeglectSizeEffect != value)
                {
                    UpdateTemplate();
                    mTemplate.NeglectSizeEffect = value;
                }
            }
        }
        #endregion Neglect Size Effect

        #region Fy

        [DisplayName("Steel Fy")]
        [Description("Yield stress of the concrete's steel reinforcement.")]
        [Units(Core.Units.ETUnit.STRESS_UNIT, Core.Units.ETUnitRange.POSITIVE_VALUE)]
        [Category("General")]
        public double SteelFy
        {
            get { return mOriginal.Fy; }
            set
            {
                ClearTemplate();
                // Doubles are compared with DoubleUtility.Equals rather than ==. For example, with
                // an original Fy of 60, setting 65 makes a copy holding 65, and setting 60
                // afterwards clears it and makes none.
                if (!DoubleUtility.Equals(SteelFy, value))
                {
                    UpdateTemplate();
                    mTemplate.Fy = value;
                }
            }
        }

        #endregion Fy

        #region Unit Width

        [DisplayName("Unit Width")]
        [Description("Select the unit width used when reinforcement steel areas are displayed.")]
        [Category("General")]
        public SlabUnitWidth UnitWidth
        {
            get
            {
                return mOriginal.UnitWidth;
            }
            set
            {
                ClearTemplate();
                if (UnitWidth != value)
                {
                    UpdateTemplate();
                    mTemplate.UnitWidth = value;
                }
            }
        }

        #endregion Unit Width

        #endregion General

        #region Minimum Steel

        #region Min Steel Option

        [Category("Minimum Steel")]
        [Description("Select the method used to calculate the minimum reinforcement ratio for design checks.\r\n"
            + "If set to Walls, vertical reinforcement is in the Y-Direction.")]
        [DisplayName("Min. Steel Ratio")]
        public MinimumSteelOption MinimumSteelOption
        {
            get { return mOriginal.MinimumSteelOption; }
            set
            {
                ClearTemplate();
                if (MinimumSteelOption != value)
                {
                    UpdateTemplate();
                    mTemplate.MinimumSteelOption = value;
                }
            }
        }
        #endregion Min Steel Option

        #region Min Steel Placement

        [Description("Select where the minimum reinforcing steel should be placed in the cross section for design checks.")]
        [DisplayName("Min. Steel Placement")]
        [Category("Minimum Steel")]
        public MinimumSteelPlacement MinimumSteelPlacement
        {
            get { return mOriginal.MinimumSteelPlacement; }
            set
            {
                ClearTemplate();
                if (MinimumSteelPlacement != value)
                {
                    UpdateTemplate();
                    mTemplate.MinimumSteelPlacement = value;
                }
            }
        }

        #endregion Min Steel Placement

        #region rho min

        [DisplayName("As/Ag")]
        [Category("Minimum Steel")]
        [Description("Minimum reinforcement ratio to be used for minimum steel during design checks.")]
        [Units(Core.Units.ETUnit.UNITLESS_UNIT, Core.Units.ETUnitRange.SPECIFIED_RANGE, 0, 1)]
        public double CustomRhoMin
        {
            get { return mOriginal.CustomRhoMin; }
            set
            {
                ClearTemplate();
                // A ratio that DoubleUtility.Equals finds equal to the original creates no copy;
                // the Units attribute declares a range of 0 to 1.
                if (!DoubleUtility.Equals(CustomRhoMin, value))
                {
                    UpdateTemplate();
                    mTemplate.CustomRhoMin = value;
                }
            }
        }
        #endregion rho min

        #region Check AsMin

        [Category("Minimum Steel")]
        [BooleanText("Yes", "No")]
        [DisplayName("Check Flexural AsMin Provision?")]
        [Description("Should the flexural AsMin provisions be included in checking the minimum required area of flexural reinforcement?")]
        public bool CheckFlexuralAsMin
        {
            get { return mOriginal.CheckFlexuralAsMin; }
            set
            {
                // This drops the pending copy and resets the environment editor, as the other
                // setters do.
                ClearTemplate();
                if (CheckFlexuralAsMin != value)
                {
                    UpdateTemplate();
                    mTemplate.CheckFlexuralAsMin = (value);
                }
            }
        }

        #endregion Check AsMin

        #endregion Minimum Steel

        #region Environment

        /// <summary>
        /// Assigned only in the constructor; afterwards the editor is only reset through
        /// ClearTemplate, never replaced.
        /// </summary>
        public UIEnviroParameters EnviroParameters
        {
            get { return mEnviroParameters; }
            private set { mEnviroParameters = value; }
        }

        #endregion Environment

        #region Group Punching Shear

        #region Include Line Supports in Groups

        [Description("Should line supports be included in the generated punching shear groups?")]
        [Category("Group Punching Shear")]
        [DisplayName("Include Line Supports in Groups?")]
        [BooleanText("Yes", "No")]
        public bool IncludeLinesInGroups
        {
            // A null LineGroupAspectRatio encodes off; any value, including 1, means line supports
            // are included.
            get { return mOriginal.LineGroupAspectRatio != null; }
            set
            {
                ClearTemplate();
                if (IncludeLinesInGroups != value)
                {
                    UpdateTemplate();
                    // Turning the option on stores a starting ratio of 4 in the copy, and turning
                    // it off stores null. The original still reads as off until the copy is
                    // applied, so the ratio property stays hidden meanwhile.
                    mTemplate.LineGroupAspectRatio = value ? 4 : null;
                }
            }
        }

        #endregion Include Line Supports in Groups

        #region Group by Line Support Aspect Ratio

        [Description("Line supports with a length/thickness ratio greater than specified will not be included in punching shear groups.\r\n"
            + "Line supports with large aspect ratios are unlikely to punch and may create undesirable groups.")]
        [Units(Core.Units.ETUnit.UNITLESS_UNIT, Core.Units.ETUnitRange.POSITIVE_VALUE)]
        [DisplayName("  Line Aspect Ratio")]
        [Category("Group Punching Shear")]
        public double LineGroupAspectRatio
        {
            // When the ratio is null, Visible hides this property and 1 stands in for the missing
            // value.
            get { return mOriginal.LineGroupAspectRatio ?? 1; }
            set
            {
                ClearTemplate();
                // Compared against the getter's value, so with a null ratio, setting 1 makes no
                // copy.
                if (!DoubleUtility.Equals(LineGroupAspectRatio, value))
                {
                    UpdateTemplate();
                    // Any value written here is non-null, so the copy also counts as including
                    // line supports.
                    mTemplate.LineGroupAspectRatio = value;
                }
            }
        }

        #endregion Group by Line Support Aspect Ratio

        #region Check Subgroup Punching

        [Description("If enabled, each subset of the punching groups will be checked for punching shear.")]
        [Category("Group Punching Shear")]
        [DisplayName("Check Subgroup Punching?")]
        [BooleanText("Yes", "No")]
        public bool IncludeSubgroups
        {
            // Same null-means-off encoding as IncludeLinesInGroups, applied to MaxSubGroup.
            get { return mOriginal.MaxSubGroup != null; }
            set
            {
                ClearTemplate();
                if (IncludeSubgroups != value)
                {
                    UpdateTemplate();
                    // Enabling stores a default size of 4 in the copy.
                    mTemplate.MaxSubGroup = value ? 4 : null;
                }
            }
        }

        #endregion Check Subgroup Punching

        #region Max Group Size

        [Category("Group Punching Shear")]
        [DisplayName("  Max Group Size")]
        [IntValueRange(10, 3)]
        [Description("Punching groups containing more items than specified will not be checked for subgroup punching. "
            + "Increasing this number incurs an exponential computational cost.")]
        public int MaxSubGroup
        {
            // Shows 1 when subgroup checking is off; Visible hides the property in that case.
            get { return mOriginal.MaxSubGroup ?? 1; }
            set
            {
                ClearTemplate();
                // Integers compare exactly. For example, with an original size of 4, setting 4
                // makes no copy and setting 5 makes one holding 5.
                if (MaxSubGroup != value)
                {
                    UpdateTemplate();
                    mTemplate.MaxSubGroup = value;
                }
            }
        }

        #endregion Max Group Size

        #endregion Group Punching Shear

        #endregion UX Accessors (UI Slab Parameters)

        #region Methods

        #region Visiblity

        /// <summary>
        /// Each check reads mOriginal, so a pending code type or toggle held in Template does not
        /// change which properties show. Names not handled here fall back to the base rule.
        /// </summary>
        public override bool Visible(string propertyName, string categoryName)
        {
            // Placement is shown only when some minimum steel option other than None is chosen.
            if (propertyName == nameof(MinimumSteelPlacement))
                return MinimumSteelOption != MinimumSteelOption.None;
            if (propertyName == nameof(CustomRhoMin))
                return MinimumSteelOption == MinimumSteelOption.UserSpecifiedRatio;
            // HighSeismic shows for ACI 318 and ACI 350 specifications; NeglectSizeEffect shows
            // only for ACI2019 exactly, and the environment editor only for ACI 350.
            if (propertyName == nameof(HighSeismic))
                return ConcreteCodes.IsACI318Spec(mOriginal.CodeType) || ConcreteCodes.IsACI350Spec(mOriginal.CodeType);
            if (propertyName == nameof(NeglectSizeEffect))
                return mOriginal.CodeType == ConcreteCodes.Specification.ACI2019;
            if (propertyName == nameof(EnviroParameters))
                return ConcreteCodes.IsACI350Spec(mOriginal.CodeType);
            if (propertyName == nameof(LineGroupAspectRatio))
                return IncludeLinesInGroups;
            if (propertyName == nameof(MaxSubGroup))
                return IncludeSubgroups;

            return base.Visible(propertyName, categoryName);
        }

        #endregion Visiblity

        #region ReferenceType Type Conversion

        /// <summary>
        /// Returns the display-text map for the four enum-typed properties; each lazy map is built
        /// on the first request for it. Other names go to the base.
        /// </summary>
        public override IReadOnlyDictionary<string, Enum> EnumConverter(string propertyName)
        {
            if (propertyName == nameof(MinimumSteelOption)) return mMinimumSteelOptionDictionary.Value;
            if (propertyName == nameof(MinimumSteelPlacement)) return mMinimumSteelPlacementDictionary.Value;
            if (propertyName == nameof(UnitWidth)) return mUnitWidthMap;
            if (propertyName == nameof(CodeType)) return mCodeTypeMap.Value;
            return base.EnumConverter(propertyName);
        }

        #endregion ReferenceType Type Conversion

        #region Property Descriptions

        /// <summary>
        /// The label for CheckFlexuralAsMin is built around the code-specific reference, giving
        /// "Check X?" where X is the text FlexuralAsMinReference returns; other names fall back to
        /// the base.
        /// </summary>
        public override string DisplayName(string propertyName)
        {
            if (propertyName == nameof(CheckFlexuralAsMin))
                return $"Check {FlexuralAsMinReference()}?";
            return base.DisplayName(propertyName);
        }

        /// <summary>
        /// Words the CheckFlexuralAsMin help text with the same code-specific reference as its
        /// label.
        /// </summary>
        public override string Description(string propertyName)
        {
            if (propertyName == nameof(CheckFlexuralAsMin))
                return $"Should {FlexuralAsMinReference()} be included when checking the minimum required area of flexural reinforcement?";
            return base.Description(propertyName);
        }

        /// <summary>
        /// Uses the original code type, so a pending specification change does not alter the
        /// wording.
        /// </summary>
        private string FlexuralAsMinReference() => ConcreteCodes.FlexuralAsMinReference(mOriginal.CodeType);

        #endregion Property Descriptions

        #endregion Methods
    }
}
