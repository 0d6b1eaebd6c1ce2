/*
 * Exposes the wood design settings of a WoodParameters.Builder as rows in a property grid. Getters
 * read the inherited original builder, either directly or through the mConfig and cData shortcuts.
 * Every setter first clears the inherited template. Only when the new value differs from what the
 * getter shows does it copy the original into a fresh template through UpdateTemplate and write
 * that one change into it. The IDesignParameters overrides tell the grid which rows take enum or
 * string choices, which rows are visible given the original's values, and how categories are
 * named, ordered and expanded.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Collections.Immutable;
using IXRARIX.Core.Utility;
using IXRARIX.Core.Utility.Reflection;
using IXRARIX.Core.Units;
using IXRARIX.Data;


namespace IXRARIX.Design.Members.Wood
{
    /// <summary>
    /// The base is closed over WoodParameters.Builder, so both the original and the template are
    /// builders. Apart from static lookup tables, this class declares no fields of its own, only
    /// shortcut properties, so all per-instance state lives in the base.
    /// </summary>
    [DisplayName("Wood Design")]
    public class UIWoodParameters
        : UIDesignParameters<WoodParameters.Builder>
    {
        /// <summary>
        /// Hands both arguments straight to the base and does nothing else. Every property below
        /// therefore depends on the base having stored the builder as mOriginal before any getter
        /// or setter runs.
        /// </summary>
        public UIWoodParameters(WoodParameters.Builder parameters, IEnumerable<Double> LLReductions) : base(parameters, LLReductions) { }

        [Category("Wood")]
        [Description("The specification used for code checks and design.")]
        [DisplayName("Specification")]
        public WoodCodes.Specification Specification
        {
            // Reads CodeType from the original builder, not the template. A value just written by
            // the setter is therefore not reflected here; the getter keeps returning the original
            // code type.
            get { return mOriginal.CodeType; }
            set
            {
                mTemplate = null;       // clear this always since we might be setting sub-properties to more than one value
                // The comparison is against the original. Setting the same specification again
                // leaves mTemplate null, so the grid sees no pending change.
                if(mOriginal.CodeType != value)
                { 
                    // UpdateTemplate must run before the next line because mTemplate was set to
                    // null just above; writing CodeType first would dereference null. Each call
                    // copies mOriginal afresh, so the template carries exactly this one change.
                    UpdateTemplate();
                    mTemplate.CodeType = value;
                }
            }
        }

        [CategoryAttribute("Configuration")]
        [DisplayName("Has Bolt Holes")]
        [Description("This allows you to specify the existence of bolt holes in the member.  Note that \r\nthe bolt holes affect axial checks only (pure axial and combined axial + bending).  " +
            "\r\nIt is assumed that the bolts go through the width of the member (‘b’ dimension) and \r\nnot the depth.  It is also assumed that all bolt holes are at the same section.  " +
            "\r\nA third assumption is that the section is rectangular.  This option should not be \r\nused for shape groups with circular or other non-rectangular cross sections.")]
        [BooleanText("Yes", "No")]
        public Boolean HasBoltHoles
        {
            // Reads the flag from the original's configuration. Visible uses the same flag to show
            // or hide BoltCount and BoltHoleDiameter, so switching it changes which rows appear.
            get { return mConfig.UseBoltHoleReduction; }
            set
            {
                mTemplate = null;       // clear this always since we might be setting sub-properties to more than one value
                if(mConfig.UseBoltHoleReduction != value)
                { 
                    UpdateTemplate();
                    // Only the flag is passed to WithBoltHoleReduction. This setter touches
                    // neither the bolt count nor the hole diameter; when the flag is off, Visible
                    // simply hides those two rows.
                    mTemplate.Configuration = mConfig.WithBoltHoleReduction(value);
                }
            }
        }

        [Category("Configuration")]
        [DisplayName("  # bolts")]
        [Description("Specify the number of bolt holes through the member.")]
        [IntValueRange(0, false)]
        public Int32 BoltCount
        {
            // The count lives in the configuration object rather than on the builder itself, so
            // the setter must rebuild the configuration through WithNumBolts instead of assigning
            // a field.
            get { return mConfig.NumBolts; }
            set
            {
                mTemplate = null;       // clear this always since we might be setting sub-properties to more than one value
                // Plain integer inequality decides whether anything is written. Re-entering the
                // current count produces no template.
                if(mConfig.NumBolts != value)
                { 
                    UpdateTemplate();
                    // IntValueRange(0, false) lets the grid accept zero bolts, which is written into the
                    // configuration like any other count.
                    mTemplate.Configuration = mConfig.WithNumBolts(value);
                }
            }
        }

        [Category("Configuration")]
        [DisplayName("  Hole Diameter")]
        [Description("Specify the diameter of the bolt holes.  All bolt holes are assumed to have this diameter.")]
        [Units(ETUnit.LENGTH_SMALL_UNIT, ETUnitRange.POSITIVE_VALUE)]
        public Double BoltHoleDiameter
        {
            // The hole diameter is tagged POSITIVE_VALUE, while the notch dimensions further down
            // are tagged NOT_NEGATIVE_VALUE, so zero is a legal notch depth but not a legal hole
            // diameter.
            get { return mConfig.BoltHoleDiameter; }
            set
            {
                mTemplate = null;       // clear this always since we might be setting sub-properties to more than one value
                // Doubles are compared with DoubleUtility.Equals rather than with != or ==, so
                // whether an edit counts as unchanged follows that helper's notion of equality,
                // not exact bit equality.
                if(!DoubleUtility.Equals(mConfig.BoltHoleDiameter, value))
                { 
                    UpdateTemplate();
                    mTemplate.Configuration = mConfig.WithBoltHoleDiameter(value);
                }
            }
        }

        [Category("Configuration")]
        [DisplayName("Multi-piece Lams")]
        [Description("Use this option to indicate that a glued laminated timber member has multiple-piece\r\n" +
            "laminations that have not been edge glued.  This may determine which shear stress \r\n" +
            "value is chosen from Table 5B.")]
        [BooleanText("Yes", "No")]
        public Boolean MultiPieceLams
        {
            // Also stored in the configuration object. Like the other configuration rows, it is
            // rebuilt with a With method from the original's configuration rather than from any
            // earlier template.
            get { return mConfig.HasMultiPieceLams; }
            set
            {
                mTemplate = null;       // clear this always since we might be setting sub-properties to more than one value
                if(mConfig.HasMultiPieceLams != value)
                { 
                    UpdateTemplate();
                    mTemplate.Configuration = mConfig.WithMultiPieceLams(value);
                }
            }
        }

        [Category("Beam")]
        [DisplayName("Beam Type")]
        [Description("This option allows you to specify whether a bending member is simply supported, continuous, \r\n" +
            "or cantilevered.  Your choice here will affect the effective length (le) used in the calculation \r\n" +
            "of the Beam Stability Factor, CL.  See NDS Table 3.3.3..")]
        public WoodBeamType BeamType
        {
            // BeamType and LoadingPattern are plain enum properties on the builder. EnumConverter
            // supplies the display names the grid uses for their drop-downs.
            get { return mOriginal.BeamType; }
            set
            {
                mTemplate = null;       // clear this always since we might be setting sub-properties to more than one value
                if(mOriginal.BeamType != value)
                { 
                    UpdateTemplate();
                    mTemplate.BeamType = value;
                }
            }
        }

        [Category("Beam")]
        [DisplayName("Loading Pattern")]
        [Description("Specifies how a bending member is loaded.  Your selection here will affect the effective \r\n" +
            "length (le) used in the calculation of the Beam Stability Factor, CL.  See NDS Table 3.3.3.")]
        public LoadingPattern LoadingPattern
        {
            // Stored directly on the builder, not in the configuration or CData, so the setter
            // assigns mTemplate.LoadingPattern without any With call.
            get { return mOriginal.LoadingPattern; }
            set
            {
                mTemplate = null;       // clear this always since we might be setting sub-properties to more than one value
                if(mOriginal.LoadingPattern != value)
                { 
                    UpdateTemplate();
                    mTemplate.LoadingPattern = value;
                }
            }
        }


        [Category("Beam")]
        [DisplayName("Tension Flange On Bottom?")]
        [Description("Is the tension flange/side of the beam on the bottom (geometric -y face) of the member?\r\n" +
                     "Important: this refers to the shape's XY coordinate system, not the member's YZ system.\r\n" +
                     "Check the allowable stress in the design report to verify your setting.")]
        [BooleanText("Yes", "No")]
        public Boolean TensionFlangeOnBottom
        {
            // Reads the original's flag. The setter compares against this getter, which gives the
            // same result as reading mOriginal directly.
            get { return mOriginal.TensionFlangeOnBottom; }
            set
            {
                mTemplate = null;       // clear this always since we might be setting sub-properties to more than one value
                if(TensionFlangeOnBottom != value)
                { 
                    UpdateTemplate();
                    mTemplate.TensionFlangeOnBottom = value;
                }
            }
        }

        [Category("Beam")]
        [DisplayName("Override Lbi?")]
        [Description("This option allows you to set the length between inflection points to be used at all sections along the beam.\r\n" +
            "This may be necessary in cases where the length between inflection points extends beyond the endpoint(s) of a model member.  \r\n" +
            "This option is only used when calculating CV for glued laminated timber members.")]
        [BooleanText("Yes", "No")]
        public Boolean OverrideLbi
        {
            // Override state is encoded as whether the original holds a value for Lbi, not as a
            // separate flag. The Lbi row's visibility in Visible uses the same HasValue test.
            get { return mOriginal.Lbi.HasValue; }
            set
            {
                mTemplate = null;       // clear this always since we might be setting sub-properties to more than one value
                if(OverrideLbi != value)
                { 
                    UpdateTemplate();
                    // Switching on stores 0.1, the same number the Lbi getter returns when nothing
                    // is stored, so the shown value does not jump. Switching off stores null,
                    // which discards any previously entered length.
                    mTemplate.Lbi = value ? new Double?(0.1) : default(Double?);
                }
            }
        }

        [Category("Beam")]
        [DisplayName("Lbi")]
        [Description("The length between inflection points to be used at all sections along the beam.  \r\n" +
            "This may be necessary in cases where the length between inflection points extends beyond the endpoint(s) of a model member.  \r\n" +
            "This option is only used when calculating CV for glued laminated timber members.")]
        [Units(ETUnit.LENGTH_LARGE_UNIT, ETUnitRange.POSITIVE_VALUE)]
        public Double Lbi
        {
            // When the original has no Lbi, the row shows 0.1. Visible hides the row in that case,
            // so the number is only seen once the override is on.
            get { return mOriginal.Lbi ?? 0.1; }
            set
            {
                mTemplate = null;       // clear this always since we might be setting sub-properties to more than one value
                // The comparison is against the coalesced getter. With no stored Lbi, entering 0.1
                // counts as unchanged and writes nothing. Any other value stores it, which also
                // makes OverrideLbi read true.
                if(!DoubleUtility.Equals(Lbi, value))
                { 
                    UpdateTemplate();
                    mTemplate.Lbi = value;
                }
            }
        }

        [Category("Beam")]
        [DisplayName("End Notch Type")]
        [Description("Indicates whether or not the beam has end notches.  Refer to NDS 3.4.3.2 for information regarding shear strength effects.")]
        public NotchType EndNotchType
        {
            // The notch type decides which dimension rows appear. CompressionFace shows both depth
            // and offset, TensionFace shows only depth, and any other type shows neither.
            get { return mConfig.NotchType; }
            set
            {
                mTemplate = null;       // clear this always since we might be setting sub-properties to more than one value
                if(mConfig.NotchType != value)
                { 
                    UpdateTemplate();
                    // WithNotchType receives only the type. This setter leaves the stored depth
                    // and offset as they are, even when the new type hides their rows.
                    mTemplate.Configuration = mConfig.WithNotchType(value);
                }
            }
        }

        [Category("Beam")]
        [DisplayName("Notch Depth")]
        [Description("Specify the notch depth.  Refer to NDS 3.4.3.2.  The depth dn in Figure 3D is the total depth minus this entered value.")]
        [Units(ETUnit.LENGTH_SMALL_UNIT, ETUnitRange.NOT_NEGATIVE_VALUE)]
        public Double NotchDepth
        {
            // Read from the original's configuration. The row is visible only for the two face
            // notch types checked in Visible.
            get { return mConfig.NotchDepth; }
            set
            {
                mTemplate = null;       // clear this always since we might be setting sub-properties to more than one value
                if(!DoubleUtility.Equals(mConfig.NotchDepth, value))
                { 
                    UpdateTemplate();
                    mTemplate.Configuration = mConfig.WithNotchDepth(value);
                }
            }
        }

        [Category("Beam")]
        [DisplayName("Notch Offset, e")]
        [Description("Specify the notch offset.  Refer to NDS Figure 3E.  The value entered is the e dimension shown in NDS Figure 3D.")]
        [Units(ETUnit.LENGTH_SMALL_UNIT, ETUnitRange.NOT_NEGATIVE_VALUE)]
        public Double NotchOffset
        {
            // Only a compression-face notch shows this row. For a tension-face notch, the stored
            // offset stays in the configuration but cannot be edited here.
            get { return mConfig.NotchOffset; }
            set
            {
                mTemplate = null;       // clear this always since we might be setting sub-properties to more than one value
                if(!DoubleUtility.Equals(mConfig.NotchOffset, value))
                { 
                    UpdateTemplate();
                    mTemplate.Configuration = mConfig.WithNotchOffset(value);
                }
            }
        }

        [Category("Beam")]
        [DisplayName("Bearing length at start")]
        [Description("The length of bearing at the start of the member.")]
        [Units(ETUnit.LENGTH_SMALL_UNIT, ETUnitRange.NOT_NEGATIVE_VALUE)]
        public Double BearingLengthStart
        {
            // Bearing lengths sit directly on the builder, next to the two check-bearing flags,
            // rather than in the configuration object.
            get { return mOriginal.BearingLengthStart; }
            set
            {
                mTemplate = null;       // clear this always since we might be setting sub-properties to more than one value
                if(!DoubleUtility.Equals(mOriginal.BearingLengthStart, value))
                { 
                    UpdateTemplate();
                    mTemplate.BearingLengthStart = value;
                }
            }
        }

        [Category("Beam")]
        [DisplayName("Bearing length at end")]
        [Description("The length of bearing at the end of the member.")]
        [Units(ETUnit.LENGTH_SMALL_UNIT, ETUnitRange.NOT_NEGATIVE_VALUE)]
        public Double BearingLengthEnd
        {
            // Mirrors BearingLengthStart for the far end. The value is written to the builder
            // field without any With rebuild.
            get { return mOriginal.BearingLengthEnd; }
            set
            {
                mTemplate = null;       // clear this always since we might be setting sub-properties to more than one value
                if(!DoubleUtility.Equals(mOriginal.BearingLengthEnd, value))
                { 
                    UpdateTemplate();
                    mTemplate.BearingLengthEnd = value;
                }
            }
        }

        [Category("Beam")]
        [DisplayName("Check bearing at start?")]
        [Description("Should the design members be checked for bearing perpendicular to the grain at the start of the member?")]
        [BooleanText("Yes", "No")]
        public Boolean CheckBearingAtStart
        {
            // Turning on either this flag or CheckBearingAtEnd makes the bearing force direction
            // row visible. With both off, that row is hidden.
            get { return mOriginal.CheckBearingAtStart; }
            set
            {
                mTemplate = null;       // clear this always since we might be setting sub-properties to more than one value
                if(CheckBearingAtStart != value)
                { 
                    UpdateTemplate();
                    mTemplate.CheckBearingAtStart = value;
                }
            }
        }

        [Category("Beam")]
        [DisplayName("Check bearing at end?")]
        [Description("Should the design members be checked for bearing perpendicular to the grain at the end of the member?")]
        [BooleanText("Yes", "No")]
        public Boolean CheckBearingAtEnd
        {
            // Paired with CheckBearingAtStart. Visible ORs the two flags, so the direction row
            // stays visible while at least one of them is true in the original.
            get { return mOriginal.CheckBearingAtEnd; }
            set
            {
                mTemplate = null;       // clear this always since we might be setting sub-properties to more than one value
                if(CheckBearingAtEnd != value)
                { 
                    UpdateTemplate();
                    mTemplate.CheckBearingAtEnd = value;
                }
            }
        }

        [Category("Beam")]
        [DisplayName("Bearing force direction")]
        [Description("The member force direction to use for bearing checks.")]
        [StringComboBox]
        public String BearingForceIsVy
        {
            // Presents a Boolean as one of two strings. True shows as "Vy" and false as "Vz",
            // matching the two entries StringDropDownOptions offers for this name.
            get { return mOriginal.BearingForceIsVy ? "Vy" : "Vz"; }
            set
            {
                mTemplate = null;       // clear this always since we might be setting sub-properties to more than one value
                // Compares the incoming string with the current display string using ordinal
                // string inequality. For example, with a stored true, choosing "Vz" differs from
                // "Vy" and proceeds to the write.
                if(BearingForceIsVy != value)
                { 
                    UpdateTemplate();
                    // Any value other than exactly "Vy" stores false. That includes "Vz",
                    // differently cased text and null, since the comparison is case-sensitive.
                    mTemplate.BearingForceIsVy = "Vy" == value;
                }
            }
        }

        [Category("Beam")]
        [DisplayName("Shear @ d from start?")]
        [Description("Calculate the critical shear \"@ d\" from the face of the supporting member?\r\n" +
                     "If Yes, locations between the face of the support and \"d\" are not checked for shear. See NDS 3.4.3.1(a)")]
        [BooleanText("Yes", "No")]
        public Boolean ShearAtDFromStart
        {
            // Start and end shear-at-d flags are independent builder fields. Each setter compares
            // only its own flag.
            get { return mOriginal.CalcStartShearAtD; }
            set
            {
                mTemplate = null;       // clear this always since we might be setting sub-properties to more than one value
                if(mOriginal.CalcStartShearAtD != value)
                { 
                    UpdateTemplate();
                    mTemplate.CalcStartShearAtD = value;
                }
            }
        }

        [Category("Beam")]
        [DisplayName("Shear @ d from end?")]
        [Description("Calculate the critical shear \"@ d\" from the face of the supporting member?\r\n" +
                     "If Yes, locations between the face of the support and \"d\" are not checked for shear. See NDS 3.4.3.1(a)")]
        [BooleanText("Yes", "No")]
        public Boolean ShearAtDFromEnd
        {
            // Same pattern as the start flag, applied to CalcEndShearAtD.
            get { return mOriginal.CalcEndShearAtD; }
            set
            {
                mTemplate = null;       // clear this always since we might be setting sub-properties to more than one value
                if(mOriginal.CalcEndShearAtD != value)
                { 
                    UpdateTemplate();
                    mTemplate.CalcEndShearAtD = value;
                }
            }
        }


        [Category("C-Factors")]
        [DisplayName("Moisture Condition")]
        [Description("Select the service moisture condition, which will influence the \r\n" +
            "Wet Service Factor (CM) and the Temperature Factor (Ct).")]
        public WoodMoisture MoistureCondition
        {
            // Moisture and temperature are held in CData, reached through the cData shortcut to
            // the original's CData, not directly on the builder.
            get { return cData.MoistureCondition; }
            set
            {
                mTemplate = null;       // clear this always since we might be setting sub-properties to more than one value
                if(cData.MoistureCondition != value)
                { 
                    UpdateTemplate();
                    // WithMoisture is applied to the original's CData, so the template's CData
                    // equals the original's except for moisture.
                    mTemplate.CData = cData.WithMoisture(value);
                }
            }
        }

        [Category("C-Factors")]
        [DisplayName("Temp. Range")]
        [Description("Specify the extreme temperature conditions which will influence the Temperature Factor (Ct).  See NDS 2.3.3.")]
        public WoodTemp TempRange
        {
            // Reads the temperature range from the original's CData. The setter rebuilds CData
            // with WithTemperature in the same way as for moisture.
            get { return cData.Temperature; }
            set
            {
                mTemplate = null;       // clear this always since we might be setting sub-properties to more than one value
                if(cData.Temperature != value)
                { 
                    UpdateTemplate();
                    mTemplate.CData = cData.WithTemperature(value);
                }
            }
        }

        // C Factors
        [Category("C-Factors")]
        [DisplayName("Wet Service Factor, CM")]
        [Description("Select how to use the Wet Service Factor, CM.  Reference design values are based on the moisture service conditions\r\n" +
            "specified in NDS 4.1.4 (sawn lumber) or 5.1.4 (glulam).  Note that by overriding this factor you cause the overridden\r\n" +
            "value to apply for checks made at every location on every member for every load case.  Some factors might otherwise\r\n" +
            "have various different values calculated, so think carefully before deciding to override the factor.")]
        public CFactorOption CMOption
        {
            // Returns the UseOption recorded for CM in the original's factor table, through
            // GetCFactorInfo.
            get { return GetCFactorUseOption(CFactor.CM); }
            set
            {
                mTemplate = null;       // clear this always since we might be setting sub-properties to more than one value
                if(GetCFactorUseOption(CFactor.CM) != value)
                { 
                    UpdateTemplate();
                    // CFactorUsingOption maps the chosen option to a factor entry. For example,
                    // going from Calculate to Override stores an override of 1.0 rather than any
                    // earlier value, and going to Ignore stores CFactorInfo.Ignore.
                    mTemplate.CData = CFactorUsingOption(CFactor.CM, value);
                }
            }
        }

        [Category("C-Factors")]
        [DisplayName(" CM")]
        [Description("The value you wish to set for the wet service factor, CM.")]
        [Units(ETUnit.UNITLESS_UNIT, ETUnitRange.POSITIVE_VALUE)]
        public Double CM
        {
            // Shows the stored factor value, or 1.0 when the entry holds none. Visible shows the
            // row only while CM is overridden.
            get { return GetCFactorValue(CFactor.CM); }
            set
            {
                mTemplate = null;       // clear this always since we might be setting sub-properties to more than one value
                if(!AreEqual(CFactor.CM, value))
                { 
                    UpdateTemplate();
                    // Writing a value always records it as an override through
                    // SetOverriddenCFactor, whatever option was set before. For example, entering
                    // 0.85 turns the CM option into Override with value 0.85.
                    mTemplate.CData = SetOverriddenCFactor(CFactor.CM, value);
                }
            }
        }

        [Category("C-Factors")]
        [DisplayName("Temperature Factor, Ct")]
        [Description("Select how to use the Temperature Factor, Ct.  When structural members will experience sustained exposure to elevated\r\n" +
            "temperatures, reference design values should be multiplied by Ct, specified in" +
            "NDS 2.3.3.  Note that by overriding this \r\n" +
            "factor you cause the overridden value to apply for checks made at every location on every member for every load case.  \r\n" +
            "Some factors might otherwise have various different values calculated, so think carefully before deciding to override the factor."
            )]
        public CFactorOption CtempOption
        {
            // The temperature factor's enum member is named Ctemp, which keeps it distinct from
            // CT, the buckling stiffness factor. Mixing the two would edit the wrong factor.
            get { return GetCFactorUseOption(CFactor.Ctemp); }
            set
            {
                mTemplate = null;       // clear this always since we might be setting sub-properties to more than one value
                if(GetCFactorUseOption(CFactor.Ctemp) != value)
                { 
                    UpdateTemplate();
                    mTemplate.CData = CFactorUsingOption(CFactor.Ctemp, value);
                }
            }
        }

        [Category("C-Factors")]
        [DisplayName(" Ct")]
        [Description("The value you wish to set for the temperature factor, Ct.")]
        [Units(ETUnit.UNITLESS_UNIT, ETUnitRange.POSITIVE_VALUE)]
        public Double Ctemp
        {
            // Same value path as CM. AreEqual compares the coalesced value, so with nothing
            // stored, entering 1.0 writes nothing.
            get { return GetCFactorValue(CFactor.Ctemp); }
            set
            {
                mTemplate = null;       // clear this always since we might be setting sub-properties to more than one value
                if(!AreEqual(CFactor.Ctemp, value))
                { 
                    UpdateTemplate();
                    mTemplate.CData = SetOverriddenCFactor(CFactor.Ctemp, value);
                }
            }
        }

        [Category("C-Factors")]
        [DisplayName("Incising Factor, Ci")]
        [Description("Select how to use the Incising Factor (Ci) for the members in the design group.  If the factor is set\r\n" +
            "to 'Override', the incising criteria listed in NDS 4.3.8 is assumed to be met and the value will be used\r\n" +
            "at every location, for every member and every load case.  Calculated Ci factors might otherwise vary.")]
        public CFactorOption CincisingOption
        {
            // The incising option follows the same three-way mapping as the other option rows.
            // Every option property shares one drop-down table in EnumConverter.
            get { return GetCFactorUseOption(CFactor.Cincising); }
            set
            {
                mTemplate = null;       // clear this always since we might be setting sub-properties to more than one value
                if(GetCFactorUseOption(CFactor.Cincising) != value)
                { 
                    UpdateTemplate();
                    mTemplate.CData = CFactorUsingOption(CFactor.Cincising, value);
                }
            }
        }

        [Category("C-Factors")]
        [DisplayName(" Ci")]
        [Description("The value to use for the incising factor, Ci.")]
        [Units(ETUnit.UNITLESS_UNIT, ETUnitRange.POSITIVE_VALUE)]
        public Double Cincising
        {
            // Visible shows this row only when IsOverride reports Cincising as overridden. Editing
            // it always stores an override.
            get { return GetCFactorValue(CFactor.Cincising); }
            set
            {
                mTemplate = null;       // clear this always since we might be setting sub-properties to more than one value
                if(!AreEqual(CFactor.Cincising, value))
                { 
                    UpdateTemplate();
                    mTemplate.CData = SetOverriddenCFactor(CFactor.Cincising, value);
                }
            }
        }

        [Category("C-Factors")]
        [DisplayName("Repetitive Member Factor, Cr")]
        [Description("Select how to use the Repetitive Factor (Cr) for the members in the design group.\r\n" +
                     "When set to Calculate, the repetitive factor will be uses per NDS 4.3.9.\r\n" +
                     "This option is only available for visually and mechanically graded dimension lumber.")]
        public CFactorOption CrOption
        {
            // Cr uses the option scheme. Other factors, such as CF or CL, use a Yes/No override
            // toggle instead, which cannot express Ignore.
            get { return GetCFactorUseOption(CFactor.Cr); }
            set
            {
                mTemplate = null;       // clear this always since we might be setting sub-properties to more than one value
                if(GetCFactorUseOption(CFactor.Cr) != value)
                { 
                    UpdateTemplate();
                    mTemplate.CData = CFactorUsingOption(CFactor.Cr, value);
                }
            }
        }

        [Category("C-Factors")]
        [DisplayName(" Cr")]
        [Description("The value to use for the repetitive member factor, Cr.")]
        [Units(ETUnit.UNITLESS_UNIT, ETUnitRange.POSITIVE_VALUE)]
        public Double Cr
        {
            // Entering a value stores Override(value) for Cr through SetCFactor, replacing the
            // whole entry for that factor in the factor table.
            get { return GetCFactorValue(CFactor.Cr); }
            set
            {
                mTemplate = null;       // clear this always since we might be setting sub-properties to more than one value
                if(!AreEqual(CFactor.Cr, value))
                { 
                    UpdateTemplate();
                    mTemplate.CData = SetOverriddenCFactor(CFactor.Cr, value);
                }
            }
        }

        [Category("C-Factors")]
        [DisplayName("Buckling Stiffness Factor, CT")]
        [Description("Select how to use the Buckling Stiffness Factor (CT) for the members in the design group. \r\n"+
                     "This option is only available for visually and mechanically graded dimension lumber \r\n"+
                     "and assumes the members meet the criteria listed in NDS 4.4.2.1.")]
        public CFactorOption CTOption
        {
            // The CT option also controls whether the KM row is visible: KM is shown only when
            // this option is Calculate.
            get { return GetCFactorUseOption(CFactor.CT); }
            set
            {
                mTemplate = null;       // clear this always since we might be setting sub-properties to more than one value
                if(GetCFactorUseOption(CFactor.CT) != value)
                { 
                    UpdateTemplate();
                    mTemplate.CData = CFactorUsingOption(CFactor.CT, value);
                }
            }
        }

        [Category("C-Factors")]
        [DisplayName(" CT")]
        [Description("The value to use for the buckling stiffness factor, CT.")]
        [Units(ETUnit.UNITLESS_UNIT, ETUnitRange.POSITIVE_VALUE)]
        public Double CT
        {
            // Overriding CT hides KM, since Visible shows KM only while CT is Calculate. Any KM
            // value stored in CData is kept.
            get { return GetCFactorValue(CFactor.CT); }
            set
            {
                mTemplate = null;       // clear this always since we might be setting sub-properties to more than one value
                if(!AreEqual(CFactor.CT, value))
                { 
                    UpdateTemplate();
                    mTemplate.CData = SetOverriddenCFactor(CFactor.CT, value);
                }
            }
        }

        [Category("C-Factors")]
        [DisplayName("Bearing Area Factor, Cb")]
        [Description("Select how to use the Bearing Area Factor (Cb) for the members in the design group, per NDS 3.10.4.")]
        public CFactorOption CbOption
        {
            // Cb follows the option scheme. Its value row appears only while the option is
            // Override.
            get { return GetCFactorUseOption(CFactor.Cb); }
            set
            {
                mTemplate = null;       // clear this always since we might be setting sub-properties to more than one value
                if(GetCFactorUseOption(CFactor.Cb) != value)
                { 
                    UpdateTemplate();
                    mTemplate.CData = CFactorUsingOption(CFactor.Cb, value);
                }
            }
        }

        [Category("C-Factors")]
        [DisplayName(" Cb")]
        [Description("The value to use for the bearing area factor, Cb.")]
        [Units(ETUnit.UNITLESS_UNIT, ETUnitRange.POSITIVE_VALUE)]
        public Double Cb
        {
            // Reads the Cb entry's value with the 1.0 default and writes it back as an override,
            // like the other factor value rows.
            get { return GetCFactorValue(CFactor.Cb); }
            set
            {
                mTemplate = null;       // clear this always since we might be setting sub-properties to more than one value
                if(!AreEqual(CFactor.Cb, value))
                { 
                    UpdateTemplate();
                    mTemplate.CData = SetOverriddenCFactor(CFactor.Cb, value);
                }
            }
        }


        [Category("C-Factors")]
        [DisplayName(" KM Value")]
        [Description("KM is a parameter used in calculating the buckling stiffness factor. KM = 2300 for wood seasoned \r\n" +
            "to 19% moisture content or less at the time of plywood attachment. KM = 1200 for unseasoned or \r\n" +
            "partially seasoned wood at the time of plywood attachment. See NDS 4.4.2.1.")]
        public WoodKM KM
        {
            // KM is an enum held in CData and edited with WithKM. Its drop-down names come from
            // mWoodKMMap.
            get { return cData.KM; }
            set
            {
                mTemplate = null;       // clear this always since we might be setting sub-properties to more than one value
                if(cData.KM != value)
                { 
                    UpdateTemplate();
                    mTemplate.CData = cData.WithKM(value);
                }
            }
        }


        [Category("C-Factors")]
        [DisplayName("Slenderness Limit Increase")]
        [Description("Should the slenderness limit be increased to 75 when considering the Column Stability Factor, Cp.\r\n" +
            "See NDS 3.7.1.4")]
        [BooleanText("Yes", "No")]
        public Boolean SlendernessLimitIncrease
        {
            // Stored in CData rather than in the factor table, so the setter uses
            // WithSlendernessLimitIncrease instead of SetCFactor.
            get { return cData.SlendernessLimitIncrease; }
            set
            {
                mTemplate = null;       // clear this always since we might be setting sub-properties to more than one value
                if(SlendernessLimitIncrease != value)
                { 
                    UpdateTemplate();
                    mTemplate.CData = cData.WithSlendernessLimitIncrease(value);
                }
            }
        }

        [Category("C-Factors")]
        [DisplayName("Curvature Factor, Cc")]
        [Description("Enter a Curvature Factor to use adjust the Reference Design Bending Value, Fb, for glued laminated beams only.\r\n" +
            "The value entered here will apply for checks made at every location on every member for every load case.\r\n" +
            "Think carefully before setting this to a value other than 1.0.")]
        [Units(ETUnit.UNITLESS_UNIT, ETUnitRange.POSITIVE_VALUE)]
        public Double Cc
        {
            // Cc has no option or toggle row, and Visible has no branch for it, so its visibility
            // follows the base. Any entered value that differs from the shown one, 1.0 when none
            // is stored, is recorded as an override.
            get { return GetCFactorValue(CFactor.Cc); }
            set
            {
                mTemplate = null;       // clear this always since we might be setting sub-properties to more than one value
                if(!AreEqual(CFactor.Cc, value))
                { 
                    UpdateTemplate();
                    mTemplate.CData = SetOverriddenCFactor(CFactor.Cc, value);
                }
            }
        }

        [Category("C-Factors")]
        [DisplayName("Pole/Pile Treatment")]
        [Description("Indicate what type of treatment this pole/pile has.  This affects the condition treatment factor, Cct.")]
        public ConditionTreatment Treatment
        {
            // Treatment is a builder field, not a factor entry. It is listed with the C-factors
            // because it feeds the condition treatment factor named in the description.
            get { return mOriginal.ConditionTreatment; }
            set
            {
                mTemplate = null;       // clear this always since we might be setting sub-properties to more than one value
                if(mOriginal.ConditionTreatment != value)
                { 
                    UpdateTemplate();
                    mTemplate.ConditionTreatment = value;
                }
            }
        }

        [Category("C-Factors")]
        [DisplayName("Pole/Pile Group Count")]
        [Description("Indicate how many piles are in a group sharing load.  This affects the load sharing factor, Cls.")]
        [IntValueRange(1, false)]
        public Int32 PoleGroupCount
        {
            // Read straight from the builder. The setter compares integers exactly, like
            // BoltCount.
            get { return mOriginal.PolePileGroupCount; }
            set
            {
                mTemplate = null;       // clear this always since we might be setting sub-properties to more than one value
                if(mOriginal.PolePileGroupCount != value)
                { 
                    UpdateTemplate();
                    // IntValueRange(1, false) keeps the group count at one or more in the grid.
                    mTemplate.PolePileGroupCount = value;
                }
            }
        }

        [Category("Overrides")]
        [DisplayName("Override CF")]
        [Description("Checking this option allows you to override the size factor, CF.  Used when conditions meet those \r\n" +
            "specified in NDS 4.3.6.  Note that by overriding this factor you cause the overridden value to apply \r\n" +
            "for checks made at every location on every member for every load case.  Some factors might otherwise \r\n" +
            "have various different values calculated, so think carefully before deciding to override the factor.")]
        [BooleanText("Yes", "No")]
        public Boolean OverrideCF
        {
            // A Yes/No view of the CF entry: Yes only when the factor table reports CF as
            // overridden.
            get { return IsOverride(CFactor.CF); }
            set
            {
                mTemplate = null;       // clear this always since we might be setting sub-properties to more than one value
                if(IsOverride(CFactor.CF) != value)
                { 
                    UpdateTemplate();
                    // Yes stores an override of 1.0, and No stores Calculate. For example, turning
                    // the toggle off and then on again restores 1.0, not an earlier value.
                    mTemplate.CData = OverrideCFactor(CFactor.CF, value);
                }
            }
        }

        [Category("Overrides")]
        [DisplayName("CF")]
        [Description("The value you wish to set for the size factor, CF.")]
        [Units(ETUnit.UNITLESS_UNIT, ETUnitRange.POSITIVE_VALUE)]
        public Double CF
        {
            // Visible shows this row only while OverrideCF is true. Editing it stores
            // Override(value) for CF.
            get { return GetCFactorValue(CFactor.CF); }
            set
            {
                mTemplate = null;       // clear this always since we might be setting sub-properties to more than one value
                if(!AreEqual(CFactor.CF, value))
                { 
                    UpdateTemplate();
                    mTemplate.CData = SetOverriddenCFactor(CFactor.CF, value);
                }
            }
        }

        [Category("Overrides")]
        [DisplayName("Override CI")]
        [Description("Checking this option allows you to override the stress interaction factor, CI.  Used for tapered \r\n" +
            "glulam members, specified in NDS 5.3.9.  Note that by overriding this factor you cause the overridden \r\n" +
            "value to apply for checks made at every location on every member for every load case.  Some factors \r\n" +
            "might otherwise have various different values calculated, so think carefully before deciding to override \r\n" +
            "the factor.")]
        [BooleanText("Yes", "No")]
        public Boolean OverrideCI
        {
            // Uses the same toggle mapping as CF, applied to CI. The value row below is shown only
            // while this reads Yes.
            get { return IsOverride(CFactor.CI); }
            set
            {
                mTemplate = null;       // clear this always since we might be setting sub-properties to more than one value
                if(IsOverride(CFactor.CI) != value)
                { 
                    UpdateTemplate();
                    mTemplate.CData = OverrideCFactor(CFactor.CI, value);
                }
            }
        }

        [Category("Overrides")]
        [DisplayName("CI")]
        [Description("The value you wish to set for the stress interaction factor, CI.")]
        [Units(ETUnit.UNITLESS_UNIT, ETUnitRange.POSITIVE_VALUE)]
        public Double CI
        {
            // Reads CI's value with the 1.0 default. The setter replaces CI's entry with an
            // override of the new value.
            get { return GetCFactorValue(CFactor.CI); }
            set
            {
                mTemplate = null;       // clear this always since we might be setting sub-properties to more than one value
                if(!AreEqual(CFactor.CI, value))
                { 
                    UpdateTemplate();
                    mTemplate.CData = SetOverriddenCFactor(CFactor.CI, value);
                }
            }
        }

        [Category("Overrides")]
        [DisplayName("Override CL")]
        [Description("Checking this option allows you to override the Beam Stability Factor, CL.  Used for reference bending \r\n" +
            "design values, Fb, specified in NDS 3.3.3.  Note that by overriding this factor you cause the overridden \r\n" +
            "value to apply for checks made at every location on every member for every load case.  Some factors might \r\n" +
            "otherwise have various different values calculated, so think carefully before deciding to override the factor.")]
        [BooleanText("Yes", "No")]
        public Boolean OverrideCL
        {
            // Toggles CL between Override(1.0) and Calculate through OverrideCFactor.
            get { return IsOverride(CFactor.CL); }
            set
            {
                mTemplate = null;       // clear this always since we might be setting sub-properties to more than one value
                if(IsOverride(CFactor.CL) != value)
                { 
                    UpdateTemplate();
                    mTemplate.CData = OverrideCFactor(CFactor.CL, value);
                }
            }
        }

        [Category("Overrides")]
        [DisplayName("CL")]
        [Description("The value you wish to set for the Beam Stability Factor, CL.")]
        [Units(ETUnit.UNITLESS_UNIT, ETUnitRange.POSITIVE_VALUE)]
        public Double CL
        {
            // Shown while CL is overridden. Entering the same number as displayed leaves mTemplate
            // null.
            get { return GetCFactorValue(CFactor.CL); }
            set
            {
                mTemplate = null;       // clear this always since we might be setting sub-properties to more than one value
                if(!AreEqual(CFactor.CL, value))
                { 
                    UpdateTemplate();
                    mTemplate.CData = SetOverriddenCFactor(CFactor.CL, value);
                }
            }
        }

        [Category("Overrides")]
        [DisplayName("Override CP")]
        [Description("Checking this option allows you to override the column stability factor, CP.  Used for reference design \r\n" +
            "values parallel to grain, Fc, specified in NDS 3.7.  Note that by overriding this factor you cause the \r\n" +
            "overridden value to apply for checks made at every location on every member for every load case.  Some \r\n" +
            "factors might otherwise have various different values calculated, so think carefully before deciding to \r\n" +
            "override the factor.")]
        [BooleanText("Yes", "No")]
        public Boolean OverrideCP
        {
            // CP toggle. No removes the override by storing Calculate for the factor.
            get { return IsOverride(CFactor.CP); }
            set
            {
                mTemplate = null;       // clear this always since we might be setting sub-properties to more than one value
                if(IsOverride(CFactor.CP) != value)
                { 
                    UpdateTemplate();
                    mTemplate.CData = OverrideCFactor(CFactor.CP, value);
                }
            }
        }

        [Category("Overrides")]
        [DisplayName("CP")]
        [Description("The value you wish to set for the column stability factor, CP.")]
        [Units(ETUnit.UNITLESS_UNIT, ETUnitRange.POSITIVE_VALUE)]
        public Double CP
        {
            // The entered CP value is stored as an override even if the toggle was off, because
            // SetOverriddenCFactor does not look at the prior state.
            get { return GetCFactorValue(CFactor.CP); }
            set
            {
                mTemplate = null;       // clear this always since we might be setting sub-properties to more than one value
                if(!AreEqual(CFactor.CP, value))
                { 
                    UpdateTemplate();
                    mTemplate.CData = SetOverriddenCFactor(CFactor.CP, value);
                }
            }
        }

        [Category("Overrides")]
        [DisplayName("Override CV")]
        [Description("Checking this option allows you to override the volume factor, CV.  Used when structural glulam or structural composite lumber members \r\n" +
            "are loaded in bending about the x-x axis, specified in NDS 5.3.6.  Note that by overriding this factor you \r\n" +
            "cause the overridden value to apply for checks made at every location on every member for every load case.  \r\n" +
            "Some factors might otherwise have various different values calculated, so think carefully before deciding \r\n" +
            "to override the factor.")]
        [BooleanText("Yes", "No")]
        public Boolean OverrideCV
        {
            // CV toggle. It uses the same IsOverride test that Visible applies to the CV row.
            get { return IsOverride(CFactor.CV); }
            set
            {
                mTemplate = null;       // clear this always since we might be setting sub-properties to more than one value
                if(IsOverride(CFactor.CV) != value)
                { 
                    UpdateTemplate();
                    mTemplate.CData = OverrideCFactor(CFactor.CV, value);
                }
            }
        }

        [Category("Overrides")]
        [DisplayName("CV")]
        [Description("The value you wish to set for the volume factor, CV.")]
        [Units(ETUnit.UNITLESS_UNIT, ETUnitRange.POSITIVE_VALUE)]
        public Double CV
        {
            // Reads and writes CV's entry in the original's factor table through the shared
            // helpers.
            get { return GetCFactorValue(CFactor.CV); }
            set
            {
                mTemplate = null;       // clear this always since we might be setting sub-properties to more than one value
                if(!AreEqual(CFactor.CV, value))
                { 
                    UpdateTemplate();
                    mTemplate.CData = SetOverriddenCFactor(CFactor.CV, value);
                }
            }
        }

        [Category("Overrides")]
        [DisplayName("Override Ccs")]
        [Description("Checking this option allows you to override the critical section factor, Ccs.  Compression design \r\n" +
            "values for piles and poles are based on the strength at the tip.  The increase for location of critical \r\n" +
            "section shall not exceed 10% (Ccs<= 1.10), specified in NDS 6.3.9.  Note that by overriding this factor \r\n" +
            "you cause the overridden value to apply for checks made at every location on every member for every load \r\n" +
            "case.  Some factors might otherwise have various different values calculated, so think carefully before \r\n" +
            "deciding to override the factor.")]
        [BooleanText("Yes", "No")]
        public Boolean OverrideCcs
        {
            // Ccs toggle. Yes starts the override at 1.0.
            get { return IsOverride(CFactor.Ccs); }
            set
            {
                mTemplate = null;       // clear this always since we might be setting sub-properties to more than one value
                if(IsOverride(CFactor.Ccs) != value)
                { 
                    UpdateTemplate();
                    mTemplate.CData = OverrideCFactor(CFactor.Ccs, value);
                }
            }
        }

        [Category("Overrides")]
        [DisplayName("Ccs")]
        [Description("The value you wish to set for the critical section factor, Ccs.")]
        [Units(ETUnit.UNITLESS_UNIT, ETUnitRange.POSITIVE_VALUE)]
        public Double Ccs
        {
            // Holds the critical section factor value. The unit tag only requires a positive
            // value; nothing here enforces an upper bound.
            get { return GetCFactorValue(CFactor.Ccs); }
            set
            {
                mTemplate = null;       // clear this always since we might be setting sub-properties to more than one value
                if(!AreEqual(CFactor.Ccs, value))
                { 
                    UpdateTemplate();
                    mTemplate.CData = SetOverriddenCFactor(CFactor.Ccs, value);
                }
            }
        }

        [Category("Overrides")]
        [DisplayName("Override Cct")]
        [Description("Checking this option allows you to override the condition treatment factor, Cct.  This factor is applied \r\n" +
            "to piles and poles if conditioning other than air-dried was used prior to treatment, specified in NDS 6.3.5.  \r\n" +
            "Note that by overriding this factor you cause the overridden value to apply for checks made at every location \r\n" +
            "on every member for every load case.  Some factors might otherwise have various different values calculated, \r\n" +
            "so think carefully before deciding to override the factor.")]
        [BooleanText("Yes", "No")]
        public Boolean OverrideCct
        {
            // Cct toggle. It is kept apart from the Treatment setting, which is a separate builder
            // field.
            get { return IsOverride(CFactor.Cct); }
            set
            {
                mTemplate = null;       // clear this always since we might be setting sub-properties to more than one value
                if(IsOverride(CFactor.Cct) != value)
                { 
                    UpdateTemplate();
                    mTemplate.CData = OverrideCFactor(CFactor.Cct, value);
                }
            }
        }

        [Category("Overrides")]
        [DisplayName("Cct")]
        [Description("The value you wish to set for the condition treatment factor, Cct.")]
        [Units(ETUnit.UNITLESS_UNIT, ETUnitRange.POSITIVE_VALUE)]
        public Double Cct
        {
            // Cct value, read with the 1.0 default and stored as an override on change.
            get { return GetCFactorValue(CFactor.Cct); }
            set
            {
                mTemplate = null;       // clear this always since we might be setting sub-properties to more than one value
                if(!AreEqual(CFactor.Cct, value))
                { 
                    UpdateTemplate();
                    mTemplate.CData = SetOverriddenCFactor(CFactor.Cct, value);
                }
            }
        }

        [Category("Overrides")]
        [DisplayName("Override Cfu")]
        [Description("Checking this option allows you to override the flat use factor, Cfu.  Used when sawn lumber 2 to 4 \r\n" +
            "in. thick is loaded on the wide face, specified in NDS 4.3.7.  Note that by overriding this factor you \r\n" +
            "cause the overridden value to apply for checks made at every location on every member for every load case.  \r\n" +
            "Some factors might otherwise have various different values calculated, so think carefully before deciding \r\n" +
            "to override the factor.")]
        [BooleanText("Yes", "No")]
        public Boolean OverrideCfu
        {
            // Cfu toggle, mapped through OverrideCFactor like the other Override rows.
            get { return IsOverride(CFactor.Cfu); }
            set
            {
                mTemplate = null;       // clear this always since we might be setting sub-properties to more than one value
                if(IsOverride(CFactor.Cfu) != value)
                { 
                    UpdateTemplate();
                    mTemplate.CData = OverrideCFactor(CFactor.Cfu, value);
                }
            }
        }

        [Category("Overrides")]
        [DisplayName("Cfu")]
        [Description("The value you wish to set for the flat use factor, Cfu.")]
        [Units(ETUnit.UNITLESS_UNIT, ETUnitRange.POSITIVE_VALUE)]
        public Double Cfu
        {
            // Cfu value row, shown only while its toggle reads Yes.
            get { return GetCFactorValue(CFactor.Cfu); }
            set
            {
                mTemplate = null;       // clear this always since we might be setting sub-properties to more than one value
                if(!AreEqual(CFactor.Cfu, value))
                { 
                    UpdateTemplate();
                    mTemplate.CData = SetOverriddenCFactor(CFactor.Cfu, value);
                }
            }
        }

        [Category("Overrides")]
        [DisplayName("Override Cls")]
        [Description("Checking this option allows you to override the load sharing factor, Cls.  For piles, reference design \r\n" +
            "values are based on single piles.  If multiple piles are connected by force distributing elements so that \r\n" +
            "the pile group deforms as a single element, this factor is used, specified in NDS 6.3.11.  Note that by \r\n" +
            "overriding this factor you cause the overridden value to apply for checks made at every location on every \r\n" +
            "member for every load case.  Some factors might otherwise have various different values calculated, so think \r\n" +
            "carefully before deciding to override the factor.")]
        [BooleanText("Yes", "No")]
        public Boolean OverrideCls
        {
            // Cls toggle. It is independent of PoleGroupCount, which is stored as a separate
            // builder field.
            get { return IsOverride(CFactor.Cls); }
            set
            {
                mTemplate = null;       // clear this always since we might be setting sub-properties to more than one value
                if(IsOverride(CFactor.Cls) != value)
                { 
                    UpdateTemplate();
                    mTemplate.CData = OverrideCFactor(CFactor.Cls, value);
                }
            }
        }


        [Category("Overrides")]
        [DisplayName("Cls")]
        [Description("The value you wish to set for the load sharing factor, Cls.")]
        [Units(ETUnit.UNITLESS_UNIT, ETUnitRange.POSITIVE_VALUE)]
        public Double Cls
        {
            // Cls value, compared through AreEqual, so the 1.0 default counts as the current value
            // when none is stored.
            get { return GetCFactorValue(CFactor.Cls); }
            set
            {
                mTemplate = null;       // clear this always since we might be setting sub-properties to more than one value
                if(!AreEqual(CFactor.Cls, value))
                { 
                    UpdateTemplate();
                    mTemplate.CData = SetOverriddenCFactor(CFactor.Cls, value);
                }
            }
        }

        [Category("Overrides")]
        [DisplayName("Override Cvr")]
        [Description("Checking this option allows you to override the shear reduction factor, Cvr.  Used for the design of \r\n" +
            "non-prismatic members, members subject to impact or cyclic loading, members at notches, or members at \r\n" +
            "connections, specified in NDS 5.3.10.  Note that by overriding this factor you cause the overridden value \r\n" +
            "to apply for checks made at every location on every member for every load case.  Some factors might otherwise \r\n" +
            "have various different values calculated, so think carefully before deciding to override the factor.")]
        [BooleanText("Yes", "No")]
        public Boolean OverrideCvr
        {
            // Cvr toggle, the last of the Yes/No factor overrides. Turning it off stores
            // Calculate.
            get { return IsOverride(CFactor.Cvr); }
            set
            {
                mTemplate = null;       // clear this always since we might be setting sub-properties to more than one value
                if(IsOverride(CFactor.Cvr) != value)
                { 
                    UpdateTemplate();
                    mTemplate.CData = OverrideCFactor(CFactor.Cvr, value);
                }
            }
        }

        [Category("Overrides")]
        [DisplayName("Cvr")]
        [Description("The value you wish to set for the shear reduction factor, Cvr.")]
        [Units(ETUnit.UNITLESS_UNIT, ETUnitRange.POSITIVE_VALUE)]
        public Double Cvr
        {
            // Cvr value row. Writing it records Override(value) for Cvr.
            get { return GetCFactorValue(CFactor.Cvr); }
            set
            {
                mTemplate = null;       // clear this always since we might be setting sub-properties to more than one value
                if(!AreEqual(CFactor.Cvr, value))
                { 
                    UpdateTemplate();
                    mTemplate.CData = SetOverriddenCFactor(CFactor.Cvr, value);
                }
            }
        }

        [Category("Material Overrides")]
        [DisplayName("Override Ft (Poles & Piles)")]
        [Description("Checking this option allows you to override the allowable stress for axial tension, Ft.")]
        [BooleanText("Yes", "No")]
        public Boolean OverrideFt
        {
            // Like Lbi, the Ft override is encoded as whether the original holds a value, and
            // Visible shows the Ft row on the same test.
            get { return mOriginal.Ft.HasValue; }
            set
            {
                mTemplate = null;       // clear this always since we might be setting sub-properties to more than one value
                if(OverrideFt != value)
                { 
                    UpdateTemplate();
                    // Yes stores 1.0, matching the Ft getter's default, so the shown stress does
                    // not change when the override is switched on. No clears the stored value.
                    mTemplate.Ft = value ? new Double?(1.0) : default(Double?);
                }
            }
        }

        [Category("Material Overrides")]
        [DisplayName("Ft (Poles & Piles)")]
        [Description("The value you wish to set for the allowable stress for axial tension, Ft.")]
        [Units(ETUnit.STRESS_UNIT, ETUnitRange.POSITIVE_VALUE)]
        public Double Ft
        {
            // Shows 1.0 in stress units when no Ft is stored. The row is hidden in that case.
            get { return mOriginal.Ft ?? 1.0; }
            set
            {
                mTemplate = null;       // clear this always since we might be setting sub-properties to more than one value
                // Compares against the coalesced getter. With no stored Ft, entering 1.0 writes
                // nothing, while any other value stores it and turns OverrideFt on.
                if(!DoubleUtility.Equals(Ft, value))
                { 
                    UpdateTemplate();
                    mTemplate.Ft = value;
                }
            }
        }

        [Category("Material Overrides")]
        [DisplayName("Override Fcp")]
        [Description("Checking this option allows you to override the allowable stress for compression perpendicular to grain, Fcp.")]
        [BooleanText("Yes", "No")]
        public Boolean OverrideFcp
        {
            // The Fcp override state is whether the original holds an Fcp value. Visible uses the
            // same test for the Fcp row.
            get { return mOriginal.Fcp.HasValue; }
            set
            {
                mTemplate = null;       // clear this always since we might be setting sub-properties to more than one value
                if(OverrideFcp != value)
                { 
                    UpdateTemplate();
                    // Yes stores 1.0, the Fcp getter's default. No stores null.
                    mTemplate.Fcp = value ? new Double?(1.0) : default(Double?);
                }
            }
        }

        [Category("Material Overrides")]
        [DisplayName("Fcp")]
        [Description("The value you wish to set for the allowable stress for compression perpendicular to grain, Fcp.")]
        [Units(ETUnit.STRESS_UNIT, ETUnitRange.POSITIVE_VALUE)]
        public Double Fcp
        {
            // Returns the stored Fcp, or 1.0 when none is stored.
            get { return mOriginal.Fcp ?? 1.0; }
            set
            {
                mTemplate = null;       // clear this always since we might be setting sub-properties to more than one value
                // Unlike Ft, this compares the stored nullable value with the entered value
                // wrapped as a nullable, not the coalesced getter, so the result depends on how
                // DoubleUtility.Equals treats a null operand.
                if(!DoubleUtility.Equals(mOriginal.Fcp, new Double?(value)))
                { 
                    UpdateTemplate();
                    mTemplate.Fcp = value;
                }
            }
        }

        [Category("Material Overrides")]
        [DisplayName("Neglect Size Constraints?")]
        [Description("Should the Size Checks allow a Beam/Stringer material to be used with Post/Timber shapes? Ref. NDS 4.1.3.3")]
        [BooleanText("Yes", "No")]
        public Boolean NeglectBeamStringerSizeConstraints
        {
            // A plain builder flag. The setter compares through this getter and writes the flag
            // into the template.
            get { return mOriginal.NeglectBeamStringerSizeConstraints; }
            set
            {
                mTemplate = null;       // clear this always since we might be setting sub-properties to more than one value
                if(NeglectBeamStringerSizeConstraints != value)
                { 
                    UpdateTemplate();
                    mTemplate.NeglectBeamStringerSizeConstraints = value;
                }
            }
        }


        #region IDesignParameters

        /// <summary>
        /// Each call replaces mTemplate with a new builder built from mOriginal. Any change written
        /// to a previous template is dropped, which is why each setter writes its single change
        /// immediately after calling this.
        /// </summary>
        protected override void UpdateTemplate()
        {
            // Building from mOriginal, not from an existing template, means two edits in a row do
            // not accumulate here; the second template holds only the second change.
            mTemplate = new WoodParameters.Builder(mOriginal);
        }

        /// <summary>
        /// Maps a property name to the table the grid uses to turn display names into enum values.
        /// Names not listed fall through to the base.
        /// </summary>
        public override IReadOnlyDictionary<String, Enum> EnumConverter(String propertyName)
        {
            // Each table is a Lazy, so the first request for a property's names builds that table,
            // and later requests reuse it.
            if ("Specification".Equals(propertyName))   { return mSpecificationMap.Value;    }
            if ("BeamType".Equals(propertyName))        { return mBeamTypeMap.Value;         }
            if ("LoadingPattern".Equals(propertyName))  { return mLoadingPatternMap.Value;   }
            if ("EndNotchType".Equals(propertyName))    { return mNotchTypeMap.Value;        }
            if ("MoistureCondition".Equals(propertyName)) { return mWoodMoistureMap.Value; }
            if ("TempRange".Equals(propertyName))       { return mTempRangeMap.Value;        }
            if ("KM".Equals(propertyName))              { return mWoodKMMap.Value;           }
            if ("Treatment".Equals(propertyName))       { return mConditionTreatmentMap.Value; }
            // All six option properties share mCFactorOptoinsMap, so Ignore, Calculate and
            // Override appear with the same names on every option row.
            if ("CrOption".Equals(propertyName))        { return mCFactorOptoinsMap.Value;   }
            if ("CMOption".Equals(propertyName))        { return mCFactorOptoinsMap.Value;   }
            if ("CtempOption".Equals(propertyName))     { return mCFactorOptoinsMap.Value;   }
            if ("CincisingOption".Equals(propertyName)) { return mCFactorOptoinsMap.Value;   }
            if ("CTOption".Equals(propertyName))        { return mCFactorOptoinsMap.Value;   }
            if ("CbOption".Equals(propertyName))        { return mCFactorOptoinsMap.Value;   }
            // Boolean rows such as the override toggles are not listed, and they fall to the base
            // along with any other name.
            return base.EnumConverter(propertyName);
        }

        /// <summary>
        /// Only BearingForceIsVy has a string list here. The two entries match the strings its
        /// getter produces.
        /// </summary>
        public override IReadOnlyList<String> StringDropDownOptions(String propertyName)
        {
            if ("BearingForceIsVy".Equals(propertyName))    { return mBearingDirectionValues.Value; }
            return base.StringDropDownOptions(propertyName);
        }

        /// <summary>
        /// Decides row visibility from the original's current state, not from the template. A
        /// change written by a setter therefore does not show or hide rows until the original
        /// reflects it.
        /// </summary>
        public override Boolean Visible(String propertyName, String categoryName)
        {
            // Branches are tested in order on exact, case-sensitive property names. The first
            // match returns, and a name with no branch, such as Cc, goes to the base. For example,
            // with NotchType TensionFace, NotchDepth returns true and NotchOffset returns false.
            if ("BoltCount".Equals(propertyName))
                return mConfig.UseBoltHoleReduction;
            else if ("BoltHoleDiameter".Equals(propertyName))
                return mConfig.UseBoltHoleReduction;
            else if ("NotchDepth".Equals(propertyName))
                return mConfig.NotchType == NotchType.CompressionFace || mConfig.NotchType == NotchType.TensionFace;
            else if ("NotchOffset".Equals(propertyName))
                return mConfig.NotchType == NotchType.CompressionFace;
            else if ("CM".Equals(propertyName))
                return IsOverride(CFactor.CM);
            else if ("Ctemp".Equals(propertyName))
                return IsOverride(CFactor.Ctemp);
            else if ("Cincising".Equals(propertyName))
                return IsOverride(CFactor.Cincising);
            else if ("Cr".Equals(propertyName))
                return IsOverride(CFactor.Cr);
            else if ("CT".Equals(propertyName))
                return IsOverride(CFactor.CT);
            else if ("KM".Equals(propertyName))
                return GetCFactorUseOption(CFactor.CT) == CFactorOption.Calculate;
            else if ("Cb".Equals(propertyName))
                return IsOverride(CFactor.Cb);
            else if ("CF".Equals(propertyName))
                return IsOverride(CFactor.CF);
            else if ("CI".Equals(propertyName))
                return IsOverride(CFactor.CI);
            else if ("CL".Equals(propertyName))
                return IsOverride(CFactor.CL);
            else if ("CP".Equals(propertyName))
                return IsOverride(CFactor.CP);
            else if ("CV".Equals(propertyName))
                return IsOverride(CFactor.CV);
            else if ("Ccs".Equals(propertyName))
                return IsOverride(CFactor.Ccs);
            else if ("Cct".Equals(propertyName))
                return IsOverride(CFactor.Cct);
            else if ("Cfu".Equals(propertyName))
                return IsOverride(CFactor.Cfu);
            else if ("Cls".Equals(propertyName))
                return IsOverride(CFactor.Cls);
            else if ("Cvr".Equals(propertyName))
                return IsOverride(CFactor.Cvr);
            else if ("Lbi".Equals(propertyName))
                return mOriginal.Lbi.HasValue;
            else if ("Ft".Equals(propertyName))
                return mOriginal.Ft.HasValue;
            else if ("Fcp".Equals(propertyName))
                return mOriginal.Fcp.HasValue;
            else if ("BearingForceIsVy".Equals(propertyName))
                return mOriginal.CheckBearingAtStart || mOriginal.CheckBearingAtEnd;
            else
                return base.Visible(propertyName, categoryName);
        }

        /// <summary>
        /// Relabels the base's category before returning it.
        /// </summary>
        public override String Category(String propertyName)
        {
            String category = base.Category(propertyName);
            // A base category of "Change This" is shown as "Wood", and any other category passes
            // through unchanged.
            return "Change This".Equals(category) ? "Wood" : category;
        }

        public override Boolean CategoryStartsExpanded(String categoryName)
        {
            // Axial, Overrides and Material Overrides start collapsed whatever the base says.
            // Other categories are expanded only if the base also agrees, since the result is an
            // AND with the base.
            return categoryName != "Axial" && categoryName != "Overrides" && categoryName != "Material Overrides" && base.CategoryStartsExpanded(categoryName);
        }

        public override ImmutableList<String> GetOrderedCategories()
        {
            // Returns the shared static list, so every instance reports the same category order.
            return mCategoryOrder;
        }

        #endregion IDesignParameters


        #region Equations

        /// <summary>
        /// A shortcut to the original's CData. Every helper below reads through it, so none of them
        /// sees changes written to the template.
        /// </summary>
        CData cData { get { return mOriginal.CData; } }
        /// <summary>
        /// Looks up the entry for one factor in the original's factor table. Each getter and
        /// comparison in this region starts here.
        /// </summary>
        CFactorInfo GetCFactorInfo(CFactor factor) { return cData.Factors.Info(factor); }
        /// <summary>
        /// Returns 1.0 when the factor entry holds no value. The value rows, AreEqual and the
        /// displayed numbers all rely on this same default.
        /// </summary>
        Double GetCFactorValue(CFactor factor) { return GetCFactorInfo(factor).Value ?? 1.0; }
        /// <summary>
        /// Returns the entry's UseOption. The option rows display this, and Visible checks it for
        /// CT to decide whether KM is shown.
        /// </summary>
        CFactorOption GetCFactorUseOption(CFactor factor) { return GetCFactorInfo(factor).UseOption; }
        /// <summary>
        /// Asks the factor table whether the factor is overridden. Both the toggle getters and
        /// Visible use this same test, so they cannot disagree.
        /// </summary>
        Boolean IsOverride(CFactor factor) { return cData.Factors.IsFactorOverriden(factor); }
        /// <summary>
        /// Compares the shown value, including the 1.0 default, with the entered one. Setters call
        /// this to skip writes that would not change what the grid displays.
        /// </summary>
        Boolean AreEqual(CFactor factor, Double value) { return DoubleUtility.Equals(GetCFactorValue(factor), value); }

        /// <summary>
        /// Translates a Yes/No toggle into a new CData. Yes becomes Override(1.0) and No becomes
        /// Calculate; no value entered earlier is carried over.
        /// </summary>
        private CData OverrideCFactor(CFactor factor, Boolean ovrRide)
        {
            // Both branches go through SetCFactor, so the result is always a CData derived from
            // the original with one factor entry replaced.
            return ovrRide ? SetOverriddenCFactor(factor, 1.0)
                           : SetCFactor(factor, CFactorInfo.Calculate);
        }

        /// <summary>
        /// Wraps the value in CFactorInfo.Override and stores it. The value rows use this, and so
        /// does the Override case of the option mapping, which passes 1.0 through OverrideCFactor.
        /// </summary>
        private CData SetOverriddenCFactor(CFactor factor, Double value) 
        { 
            return SetCFactor(factor, CFactorInfo.Override(value));
        }

        /// <summary>
        /// Replaces one factor's entry and returns a new CData. The caller assigns it to the
        /// template's CData, since this method returns the result rather than writing it.
        /// </summary>
        private CData SetCFactor(CFactor factor, CFactorInfo info)
        {
            // Starts from the original's factor table, so any other factor entries are carried
            // over unchanged into the returned CData.
            return cData.WithFactors(cData.Factors.WithOverride(factor, info));
        }

        /// <summary>
        /// Maps the three-way option to a factor entry for the option rows.
        /// </summary>
        private CData CFactorUsingOption(CFactor factor, CFactorOption option)
        {
            // Each case returns directly, so there is no fall-through.
            switch(option)
            {
                case CFactorOption.Ignore:    return SetCFactor(factor, CFactorInfo.Ignore);
                case CFactorOption.Calculate: return SetCFactor(factor, CFactorInfo.Calculate);
                // Override goes through OverrideCFactor with true, which stores an override of
                // 1.0.
                case CFactorOption.Override:  return OverrideCFactor(factor, true);
                default:
                    // Any option value outside the three handled cases throws instead of silently
                    // storing something, which leaves the template as a fresh copy without this
                    // change.
                    throw new IXRARIXException("was a new CFactorOption added?");
            }
        }

        #endregion Equations



        #region Initializations

        /// <summary>
        /// A shortcut to the original's configuration. All configuration setters build their new
        /// configuration from this object.
        /// </summary>
        ConfigurationParameters mConfig { get { return mOriginal.Configuration; } }


        /// <summary>
        /// Builds the lookup tables once per type. Each one is a Lazy, so the enum lists and their
        /// names are not walked until a grid first asks for them.
        /// </summary>
        static UIWoodParameters() 
        {
            // Each map is built by UIObject.MakeLazyMap from one enum list and a naming function,
            // producing the string-to-enum table that EnumConverter returns.
            mSpecificationMap       = UIObject.MakeLazyMap<WoodCodes.Specification>(WoodCodes.Specifications,  s  => WoodCodes.Name(s));
            mBeamTypeMap            = UIObject.MakeLazyMap<WoodBeamType       >(WoodParameterEnums.BeamTypes,   bt => WoodParameterEnums.Name(bt));
            mLoadingPatternMap      = UIObject.MakeLazyMap<LoadingPattern     >(WoodParameterEnums.LoadingPatterns,   lp => WoodParameterEnums.Name(lp));
            mNotchTypeMap           = UIObject.MakeLazyMap<NotchType          >(WoodParameterEnums.NotchTypes,   nt => WoodParameterEnums.Name(nt));
            mConditionTreatmentMap  = UIObject.MakeLazyMap<ConditionTreatment >(WoodParameterEnums.ConditionTreatments,   ct => WoodParameterEnums.Name(ct));
            mWoodKMMap              = UIObject.MakeLazyMap<WoodKM             >(WoodParameterEnums.WoodKMs,   km => WoodParameterEnums.Name(km));
            mWoodMoistureMap        = UIObject.MakeLazyMap<WoodMoisture       >(WoodParameterEnums.WoodMoistures,  m => WoodParameterEnums.Name(m));
            mTempRangeMap           = UIObject.MakeLazyMap<WoodTemp           >(WoodParameterEnums.WoodTemps,  t => WoodParameterEnums.Name(t));
            mCFactorOptoinsMap      = UIObject.MakeLazyMap<CFactorOption      >(WoodParameterEnums.CFactorOptions,  cf => WoodParameterEnums.Name(cf));
            // The list holds "Vy" then "Vz", the same two strings the BearingForceIsVy getter
            // produces and the only one its setter maps to true.
            mBearingDirectionValues = new Lazy<IReadOnlyList<String>>(() => new List<String>(new[]{ "Vy", "Vz" }));
        }

        /// <summary>
        /// These maps are assigned only in the static constructor and are read through .Value by
        /// EnumConverter.
        /// </summary>
        static Lazy<IReadOnlyDictionary<String, Enum>> mSpecificationMap;
        static Lazy<IReadOnlyDictionary<String, Enum>> mBeamTypeMap;
        static Lazy<IReadOnlyDictionary<String, Enum>> mLoadingPatternMap;
        static Lazy<IReadOnlyDictionary<String, Enum>> mNotchTypeMap;
        static Lazy<IReadOnlyDictionary<String, Enum>> mConditionTreatmentMap;
        static Lazy<IReadOnlyDictionary<String, Enum>> mWoodKMMap;
        static Lazy<IReadOnlyDictionary<String, Enum>> mWoodMoistureMap;
        static Lazy<IReadOnlyDictionary<String, Enum>> mTempRangeMap;
        /// <summary>
        /// Shared by all six option rows, as EnumConverter shows.
        /// </summary>
        static Lazy<IReadOnlyDictionary<String, Enum>> mCFactorOptoinsMap;

        /// <summary>
        /// Backs StringDropDownOptions for BearingForceIsVy.
        /// </summary>
        static readonly Lazy<IReadOnlyList<String>> mBearingDirectionValues;

        /// <summary>
        /// Fixes the order of eleven category names for GetOrderedCategories. It is built with a
        /// field initializer, which runs before the static constructor body.
        /// </summary>
        static readonly ImmutableList<String> mCategoryOrder = ImmutableList<String>.Empty
            .Add("Wood")
            .Add("Bracing")
            .Add("Size Constraints")
            .Add("Configuration")

            .Add("Axial")
            .Add("Beam")
            .Add("Deflections - Strong (dy)")
            .Add("Deflections - Weak (dz)")
            .Add("C-Factors")
            .Add("Overrides")
            .Add("Material Overrides");

        #endregion Initializations
    }
}
