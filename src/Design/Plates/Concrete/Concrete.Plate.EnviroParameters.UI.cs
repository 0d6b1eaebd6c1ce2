/*
 * Wraps a set of environmental structure parameters for a property editor. Every displayed value
 * is read from the original, and any edit is recorded in a separate Template object. Each setter
 * first clears Template and compares the new value with what the original holds. When they differ,
 * it stores a copy of the original built through the matching With method, so Template carries
 * only the latest change and stays null when nothing changed. Visible decides which rows show,
 * based on the chosen concrete specification and on which optional values the original holds.
 * ResetTemplate swaps in new parameters and a new specification.
 */
using IXRARIX.Core.Units;
using IXRARIX.Core.Utility;
using IXRARIX.Core.Utility.Reflection;
using IXRARIX.Data;
using IXRARIX.Design.Members.Concrete;
using ConcreteCodes = IXRARIX.Design.Members.Concrete.ConcreteCodes;
using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace IXRARIX.Design.Plates.Concrete
{
    /// <summary>
    /// This structure handles filling in at editing regular slabs
    /// </summary>
    public class UIEnviroParameters : UIObject
    {
        /// <summary>
        /// Parameters being edited. Setters never replace this field; only ResetTemplate does, so
        /// the getters keep reporting these values after an edit.
        /// </summary>
        private EnvironmentalStructureParameters mOriginal;
        /// <summary>
        /// Specification that Visible checks to decide which rows apply to this slab.
        /// </summary>
        private ConcreteCodes.Specification mCode;
        /// <summary>
        /// Pending edited copy of the parameters. It is null after construction or after a set that
        /// changed nothing; otherwise it is the original with one value replaced. Browsable(false)
        /// keeps it out of the property grid.
        /// </summary>
        [Browsable(false)]
        public EnvironmentalStructureParameters Template { get; private set; }            

        // This implicitly references the mOriginal
        public UIEnviroParameters(EnvironmentalStructureParameters parameters, ConcreteCodes.Specification code)
        {
            mOriginal = parameters;
            // Template starts null, so no edit is reported until a setter sees a value different
            // from the original.
            Template = null;
            mCode = code;
        }

        /// <summary>
        /// Generate a new Template as necessary.
        /// </summary>
        public void UpdateTemplate()
        {
            // Makes Template the original itself, with no value changed.
            Template = mOriginal;
        }

        /// <summary>
        /// Ask the user for the exposure on the z-surface that is higher in the global coordinate system
        /// </summary>
        [Category("Environmental Structures")]
        [DisplayName("Top Exposure")]
        [Description(description: "The exposure classification of the top (+z) side of the slab.")]
        public EnvironmentalExposure TopExposure
        {
            // Reads from the original rather than from Template, so the grid shows the stored
            // value until ResetTemplate supplies new parameters.
            get => mOriginal.TopExposure;
            set
            {
                var top = value;
                var diff = TopExposure != top;
                // Cleared first so that setting the value already held leaves no pending edit. For
                // example, setting Normal when the original holds Normal ends with Template null.
                Template = null;
                if (diff)
                {
                    UpdateTemplate();
                    // Built from the original rather than from Template, so an earlier edit to
                    // another property is dropped and only this change is kept.
                    Template = mOriginal.WithTopExposure(top);
                }
            }
        }

        /// <summary>
        /// Ask the user for the exposure on the z-surface that is lower in the global coordinate system
        /// </summary>
        [Category("Environmental Structures")]
        [DisplayName("Bottom Exposure")]
        [Description(description: "The exposure classification of the bottom (-z) side of the slab.")]
        public EnvironmentalExposure BottomExposure
        {
            get => mOriginal.BottomExposure;
            set
            {
                var bottom = value;
                // Same pattern as TopExposure: clear, compare with the original, then copy the
                // original with only the bottom exposure replaced.
                var diff = BottomExposure != bottom;
                Template = null;
                if (diff)
                {
                    UpdateTemplate();
                    Template = mOriginal.WithBottomExposure(bottom);
                }
            }
        }

        /// <summary>
        /// Yes/No property for whether the user wants to do joint spacing
        /// </summary>
        [Category("Environmental Structures")]
        [BooleanText("Yes", "No")]
        [DisplayName("Has Movement Joints?")]
        [Description(description: "Does the slab have movement joints?")]
        public bool HasMovementJoints
        {
            // Movement joints count as present whenever the original holds any joint spacing at
            // all, including zero.
            get => mOriginal.JointSpacing != null;
            set
            {
                var hasMovementJoints = value;
                var diff = HasMovementJoints != hasMovementJoints;
                Template = null;
                if (diff)
                {
                    UpdateTemplate();
                    // Turning joints on seeds a spacing of 480.0, the same fallback the
                    // JointSpacing getter shows. Turning them off stores a null spacing.
                    Template = hasMovementJoints
                        ? Template = mOriginal.WithJointSpacing(480.0)
                        : mOriginal.WithJointSpacing(null);
                }
            }
        }
        
        /// <summary>
        /// The joint spacing property for UI if has movement joints is yes
        /// </summary>
        [Category("Environmental Structures")]
        [DisplayName(displayName: " Joint Spacing")]
        [Units(ETUnit.LENGTH_LARGE_UNIT, ETUnitRange.POSITIVE_VALUE)]
        [Description("The spacing of the movement joints.")]
        public double JointSpacing
        {
            // Falls back to 480.0 when the original has no spacing, so the row always has a number
            // to display.
            get => mOriginal.JointSpacing ?? 480.0;
            set
            {
                var spacing = value;
                // Doubles are compared through DoubleUtility.Equals rather than with the !=
                // operator.
                var diff = !DoubleUtility.Equals(JointSpacing, spacing);
                Template = null;
                if (diff)
                {
                    UpdateTemplate();
                    // Setting a spacing always puts a non-null spacing in Template, so parameters
                    // built from it report HasMovementJoints as true.
                    Template = mOriginal.WithJointSpacing(spacing);
                }
            }
        }

        /// <summary>
        /// Ask the user for the restraint on the x-bars.
        /// </summary>
        [Category("Environmental Structures")]
        [DisplayName("X Restraint")]
        [Description(description: "The restraint classification for the x-bars.")]
        public EnvironmentalRestraint RestraintX
        {
            get => mOriginal.RestraintX;
            set
            {
                var restraintX = value;
                // Restraint for the x-bars, copied into Template only when it differs from the
                // original.
                var diff = RestraintX != restraintX;
                Template = null;
                if (diff)
                {
                    UpdateTemplate();
                    Template = mOriginal.WithRestraintX(restraintX);
                }
            }
        }

        /// <summary>
        /// Ask the user for the restraint on the y-bars.
        /// </summary>
        [Category("Environmental Structures")]
        [DisplayName("Y Restraint")]
        [Description(description: "The restraint classification for the y-bars.")]
        public EnvironmentalRestraint RestraintY
        {
            get => mOriginal.RestraintY;
            set
            {
                var restraintY = value;
                // Same pattern as RestraintX, applied to the y-bars.
                var diff = RestraintY != restraintY;
                Template = null;
                if (diff)
                {
                    UpdateTemplate();
                    Template = mOriginal.WithRestraintY(restraintY);
                }
            }
        }

        /// <summary>
        /// Ask the user whether they want to set a x and/or y section length.
        /// </summary>
        [Category("Environmental Structures")]
        [DisplayName(displayName: "Specify Section Lengths?")]
        [BooleanText("Yes", "No")]
        [Description(description: "Specify the section lenghts for the x-bars and y-bars.")]
        public bool HasSectionLengths 
        { 
            // True only when both section lengths are set. For example, X at 360.0 with Y null
            // reads as No.
            get => mOriginal.SectionLengthX != null 
                && mOriginal.SectionLengthY != null;

            set
            {
                var x = value;
                var diff = HasSectionLengths != x;
                Template = null;
                if (diff)
                {
                    UpdateTemplate();
                    // Switching on sets both lengths to 360.0, the getters' fallback, and
                    // switching off clears both. This keeps the pair together as the getter
                    // expects.
                    Template = x
                        ? Template = mOriginal.WithSectionLengthX(360.0).WithSectionLengthY(360.0)
                        : Template = mOriginal.WithSectionLengthX(null).WithSectionLengthY(null);
                }
            }
        }

        /// <summary>
        /// Ask the user for the section length of the x-bars. Only if the user has chosen to set section length true.
        /// </summary>
        [Category("Environmental Structures")]
        [DisplayName(displayName: " X Section Length")]
        [Units(ETUnit.LENGTH_LARGE_UNIT, ETUnitRange.POSITIVE_VALUE)]
        [Description(description: "The section length for the x-bars.")]
        public double SectionLengthX 
        { 
            // Shows 360.0 when the original has no x length.
            get => mOriginal.SectionLengthX ?? 360.0; 
            set
            {
                var length = value;
                var diff = !DoubleUtility.Equals(SectionLengthX, length);
                Template = null;
                if (diff)
                {
                    UpdateTemplate();
                    // Replaces only the x length, so if Y was null, HasSectionLengths on the
                    // resulting parameters is still false.
                    Template = mOriginal.WithSectionLengthX(length);
                }
            }   
        }

        /// <summary>
        /// Ask the user for the section length of the y-bars. Only if the user has chosen to set section length true.
        /// </summary>
        [Category("Environmental Structures")]
        [DisplayName(displayName: " Y Section Length")]
        [Units(ETUnit.LENGTH_LARGE_UNIT, ETUnitRange.POSITIVE_VALUE)]
        [Description(description: "The section length for the y-bars.")]
        public double SectionLengthY
        {
            // Shows 360.0 when the original has no y length.
            get => mOriginal.SectionLengthY ?? 360.0;
            set
            {
                var length = value;
                var diff = !DoubleUtility.Equals(SectionLengthY, length);
                Template = null;
                if (diff)
                {
                    UpdateTemplate();
                    // Replaces only the y length; the x length is copied from the original as it
                    // stands.
                    Template = mOriginal.WithSectionLengthY(length);
                }
            }
        }

        /// <summary>
        /// Yes/No property for whether the user wants to use gamma to calcualte the Environmental Durability Factor Sd.
        /// </summary>
        [Category("Environmental Structures")]
        [BooleanText("Yes", "No")]
        [DisplayName("Override Gamma?")]
        [Description(description: "Do you want to override the Gamma factor used used to calculate the Environmental Durability Factor (Sd)?")]
        public bool HasGamma
        {
            // Gamma counts as overridden whenever the original holds any value for it.
            get => mOriginal.Gamma != null;
            set
            {
                var hasGamma = value;
                var diff = HasGamma != hasGamma;
                Template = null;
                if (diff)
                {
                    UpdateTemplate();
                    // Turning the override on seeds 1.0, matching the Gamma getter's fallback;
                    // turning it off stores null.
                    Template = hasGamma
                        ? Template = mOriginal.WithGamma(1.0)
                        : mOriginal.WithGamma(null);
                }
            }
        }

        /// <summary>
        /// The Gamma property for UI that is used to calculate the Environmental Durability Factor (Sd).
        /// </summary>
        [Category("Environmental Structures")]
        [DisplayName(displayName: " Gamma")]
        [Units(ETUnit.UNITLESS_UNIT, ETUnitRange.POSITIVE_VALUE)]
        [Description("Gamma factor used to calculate the Environmental Durability Factor (Sd). See ACI 350 Section 9.2.6")]
        public double Gamma
        {
            // Shows 1.0 when no override is stored.
            get => mOriginal.Gamma ?? 1.0;
            set
            {
                var gamma = value;
                var diff = !DoubleUtility.Equals(Gamma, gamma);
                Template = null;
                if (diff)
                {
                    UpdateTemplate();
                    Template = mOriginal.WithGamma(gamma);
                }
            }
        }

        /// <summary>
        /// Supplies the text-to-value lists for the enum dropdowns. Both exposure sides share one
        /// map and both restraint directions share another; any other property name goes to the
        /// base class.
        /// </summary>
        public override IReadOnlyDictionary<string, Enum> EnumConverter(string propertyName)
        {
            if (propertyName == "TopExposure") { return mExposureMap; }
            else if (propertyName == "BottomExposure") { return mExposureMap; }
            else if (propertyName == "RestraintX") { return mRestraintMap; }
            else if (propertyName == "RestraintY") { return mRestraintMap; }
            return base.EnumConverter(propertyName);
        }

        public override bool Visible(string propertyName, string categoryName)
        {
            // Joint rows show only for ACI350_06, restraint and section-length rows only for
            // ACI350_20, and gamma rows for any spec IsACI350Spec accepts. Each value row also
            // needs the original to hold that value, so turning a Has switch on shows its value
            // row only after ResetTemplate supplies parameters that include it.
            if (propertyName == "HasMovementJoints") { return mCode == ConcreteCodes.Specification.ACI350_06; }
            else if (propertyName == "JointSpacing") { return mCode == ConcreteCodes.Specification.ACI350_06 && mOriginal.JointSpacing != null; }
            else if (propertyName == "RestraintX") { return mCode == ConcreteCodes.Specification.ACI350_20; }
            else if (propertyName == "RestraintY") { return mCode == ConcreteCodes.Specification.ACI350_20; }
            else if (propertyName == "HasSectionLengths") { return mCode == ConcreteCodes.Specification.ACI350_20; }
            else if (propertyName == "SectionLengthX") { return mCode == ConcreteCodes.Specification.ACI350_20 && mOriginal.SectionLengthX != null; }
            else if (propertyName == "SectionLengthY") { return mCode == ConcreteCodes.Specification.ACI350_20 && mOriginal.SectionLengthY != null; }
            else if (propertyName == "HasGamma") { return ConcreteCodes.IsACI350Spec(mCode); }
            else if (propertyName == "Gamma") { return ConcreteCodes.IsACI350Spec(mCode) && mOriginal.Gamma != null; }
            // Properties not named above, such as the two exposures, use the base rule.
            return base.Visible(propertyName, categoryName);
        }

        /// <summary>
        /// Replaces both the parameters being edited and the specification. Unlike the constructor,
        /// it leaves Template pointing at the new original rather than null.
        /// </summary>
        public void ResetTemplate(EnvironmentalStructureParameters originalEnviroParameters, ConcreteCodes.Specification codes)
        {
            mOriginal = originalEnviroParameters;
            Template = mOriginal;
            mCode = codes;
        }

        /// <summary>
        /// Display text mapped to each exposure value offered in the Top and Bottom Exposure
        /// dropdowns.
        /// </summary>
        private static readonly Dictionary<string, Enum> mExposureMap = new Dictionary<string, Enum>
        {
            { "None",           EnvironmentalExposure.None },
            { "Normal",         EnvironmentalExposure.Normal },
            { "Severe",         EnvironmentalExposure.Severe }
        };

        /// <summary>
        /// Display text mapped to the three restraint values offered in the X and Y Restraint
        /// dropdowns.
        /// </summary>
        private static readonly Dictionary<string, Enum> mRestraintMap = new Dictionary<string, Enum>
        {
            { "Reduced",        EnvironmentalRestraint.Reduced },
            { "Normal",         EnvironmentalRestraint.Normal },
            { "Maximum",        EnvironmentalRestraint.Maximum },
        };
    }
}
