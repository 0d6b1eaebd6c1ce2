/*
 * Exposes the settings of a cold-formed steel design group as bindable properties for a
 * property-grid style editor. Each getter reads the current builder held in mOriginal. Each setter
 * first clears mTemplate, returns if the value is unchanged, and otherwise copies mOriginal into a
 * fresh mTemplate through UpdateTemplate and changes only that one field there. As a result,
 * mTemplate is either null or a copy of the original that differs in a single edited setting. The
 * override region at the end supplies the dropdown maps, string options, visibility rules,
 * category names, category order and initial expansion state that the editor uses.
 */
using IXRARIX.Core.Utility.Reflection;
using Attr = System.ComponentModel;
using IXRARIX.Design.Members.Model;
using IXRARIX.Core.Utility;
using IXRARIX.Core.Units;
using System.Linq;
using IXRARIX.Data;
using System.Collections.Generic;
using System;
using System.Collections.Immutable;

namespace IXRARIX.Design.Members.CFS
{
  /// <summary>
  /// Specializes the generic design-parameter wrapper for CFSParameters.Builder, so mOriginal and
  /// mTemplate are both builders of that type.
  /// </summary>
  [Attr::DisplayName("CFS Design")]
  public class UIColdFormParameters : UIDesignParameters<CFSParameters.Builder>
  {
    /// <summary>
    /// Builds a new builder from mOriginal, so every setter starts from the unedited values and
    /// overwrites just the one field it owns.
    /// </summary>
    override protected void UpdateTemplate() => mTemplate = new CFSParameters.Builder(mOriginal);

    /// <summary>
    /// Passes both arguments unchanged to the base constructor; this class adds no construction
    /// logic of its own.
    /// </summary>
    public UIColdFormParameters(CFSParameters.Builder parameters, IEnumerable<double> LLReductions ) : base(parameters, LLReductions )
    {
    }

    [Attr::DisplayName("Specification")]
    [Attr::Description("The specification used for code checks and design.")]
    [Attr::Category("Cold-Formed")]
    public ColdFormCodes.Specification Specification
    {
      get => mOriginal.Specification;
      // Every setter below follows the same order: clear, compare, copy, assign.
      set
      {
        // Clearing comes before the equality check, so setting a property back to its current
        // value leaves no pending template.
        mTemplate = null;

        if ( mOriginal.Specification == value )
          return; 

        // The copy is taken only after a real change is detected, so an unchanged value never
        // allocates a builder.
        UpdateTemplate();
        mTemplate.Specification = value;
      }
    }

    [Attr::DisplayName("Strength Increase?")]
    [Attr::Description("Checking this box will allow higher stress values\r\ndue to strain hardening effects in cold-worked steel.")]
    [BooleanText("Yes", "No")]
    [Attr::Category("Cold-Formed")]
    public bool StrengthIncrease
    {
      // Maps the builder's AllowColdWorkIncrease flag to a Yes/No checkbox through the BooleanText
      // attribute.
      get => mOriginal.AllowColdWorkIncrease;
      set
      {
        mTemplate = null;

        if ( mOriginal.AllowColdWorkIncrease == value )
          return; 

        UpdateTemplate();
        mTemplate.AllowColdWorkIncrease = value;
      }
    }

    [Attr::DisplayName("Braced Flange")]
    [Attr::Description("For members having one flange fastened to deck, sheathing, roof system, or other continually\r\nconnected system, select the flange that is attached/braced by the connected system.\r\n\r\nNOTE: This parameter is used in conjunction with the 'R' and 'K-Phi' parameter's below, as well\r\nas in the calculation of the Distortional Buckling Capacity of the member.  It is independent of\r\nthe member's lateral/strong axis bracing locations and has no effect on the member's unbraced length.\r\nA value of 'None' is acceptable when the flexural or torsional unbraced length is zero for the \r\nbraced flange.\r\n\r\nGEOMETRIC COORDINATE SYSTEM: The braced flange set by this parameter referrs to the shape's\r\ngeometric coordinate system, which does not align with the member's local coordinate system.\r\nFor additional information on this topic, plesae reference the Help file.")]
    [Attr::Category("Cold-Formed")]
    public ColdFormCodes.BracedFlange BracedFlange
    {
      get => mOriginal.BracedFlange;
      set
      {
        mTemplate = default;

        // Comparing through the property getter is the same as comparing with
        // mOriginal.BracedFlange, because the getter reads mOriginal.
        if ( BracedFlange == value )
          return;
        
        UpdateTemplate();
        mTemplate.BracedFlange = value;
      }
    }

    [Attr::DisplayName("R")]
    [Attr::Description("The moment reduction factor as defined by the AISI or ASCE Specification.\r\n\r\nThis value is incorporated into the flexure unity check when the shape's\r\ntension flange is restrained (e.g. attached to deck or sheathing), with the\r\ncompression flange laterally unbraced.\r\n\r\nNOTE: The section's braced flange is determined by the Design Group's\r\n'Braced Flange' parameter and is independent of the member's lateral/strong \r\naxis bracing parameters.")]
    [Attr::Category("Cold-Formed")]
    [Units(ETUnit.UNITLESS_UNIT, ETUnitRange.SPECIFIED_RANGE, 0d, 1d)]
    public double R
    {
      // The Units attribute limits this to the range 0 to 1 in the editor; the setter itself does
      // no range check.
      get => mOriginal.R;
      set
      {
        mTemplate = default;

        // Doubles are compared with DoubleUtility.Equals instead of the == operator.
        if ( DoubleUtility.Equals(R, value) )
          return;
        
        UpdateTemplate();
        mTemplate.R = value;
      }
    }

    [Attr::DisplayName("Flange Conn. K-Phi")]
    [Attr::Description("K-Phi, the rotational stiffness provided by a restraining element (brace, panel, sheathing) \r\nto the flange/web juncture of a member (zero if the compression flange is unrestrained).\r\n\r\nWhile it is always conservative to ignore the rotational restraint, K-Phi, in many cases \r\nit may be beneficial to include this effect.  It is conservative to use 0 for this value.\r\n\r\nNOTE: This stiffness is incorporated in the distortional buckling calculations for the braced\r\nflange. The section's braced flange is determined by the Design Group's 'Braced Flange' \r\nparameter and is independent of the member's lateral/strong axis bracing parameters.")]
    [Attr::Category("Cold-Formed")]
    [Units( ETUnit.FORCE_UNIT, ETUnitRange.NOT_NEGATIVE_VALUE)]
    public double KPhi
    {
      // The editor shows this as KPhi, but it is stored in the builder's Kf field. Its Units
      // attribute rejects negative force values.
      get => mOriginal.Kf;
      set
      {
        mTemplate = default;

        if ( DoubleUtility.Equals(KPhi, value) )
          return;
        
        UpdateTemplate();
        mTemplate.Kf = value;
      }
    }

    [Attr::DisplayName("Global Buckling")]
    [Attr::Description("The method used for global buckling calculations.")]
    [Attr::Category("Cold-Formed")]
    [StringComboBox]
    public string GlobalBuckling
    {
      // Turns the ElasticBuckling flag into one of the two strings offered in mBucklingValues.
      get => mOriginal.ElasticBuckling ? "Elastic Theory" : "Spec Equations";
      set
      {
        mTemplate = default;

        if ( GlobalBuckling == value )
          return;

        UpdateTemplate();
        // Any string other than "Elastic Theory" is stored as false. For example, "Spec Equations"
        // or an unknown string both select the specification equations.
        mTemplate.ElasticBuckling = value == "Elastic Theory";
      }
    }

    [Attr::DisplayName("Override Cb?")]
    [Attr::Description("Disables the automatic determination of Cb.  In situations where beams \r\nare split into multiple elements, Cb may be conservatively determined in \r\nthe software.  Checking this allows you to perform your own calculation.")]
    [Attr::Category("Overrides")]
    [BooleanText("Yes", "No")]
    public bool OverrideCb
    {
      // Reports true if either axis has an override value, so a builder that has Cbz set and Cby
      // null still reads as overridden.
      get => mOriginal.Cbz.HasValue || mOriginal.Cby.HasValue;
      set
      {
        mTemplate = default;

        if ( OverrideCb == value )
          return;

        UpdateTemplate();
        // Turning the override on sets both axes to 1.0, and turning it off sets both to null.
        // This is what makes the Cbz and Cby rows appear or disappear in Visible.
        mTemplate.Cbz = value ? 1d : default(double?);
        mTemplate.Cby = value ? 1d : default(double?);
      }
    }

    [Attr::DisplayName("Cbz")]
    [Attr::Description("Bending coefficient for bending about the strong axis.")]
    [Units(ETUnit.UNITLESS_UNIT, ETUnitRange.POSITIVE_VALUE)]
    [Attr::Category("Overrides")]
    public double Cbz
    {
      // A null Cbz is shown as 1.0. The Cbz row is hidden in that case, so this default is only
      // seen when the property is read directly.
      get => mOriginal.Cbz ?? 1d;
      set
      {
        mTemplate = default;

        if ( DoubleUtility.Equals(Cbz, value) )
          return;

        UpdateTemplate();
        mTemplate.Cbz = value;
      }
    }

    [Attr::DisplayName("Cby")]
    [Attr::Description("Bending coefficient for bending about the weak axis.")]
    [Units(ETUnit.UNITLESS_UNIT, ETUnitRange.POSITIVE_VALUE)]
    [Attr::Category("Overrides")]
    public double Cby
    {
      get => mOriginal.Cby ?? 1d;
      set
      {
        mTemplate = default;

        if ( DoubleUtility.Equals(Cby, value) )
          return;

        UpdateTemplate();
        mTemplate.Cby = value;
      }
    }

    [Attr::DisplayName("Override Cm?")]
    [Attr::Description("Check this option to override the automatically calculated Cm values.  In \r\ncases where a member element in the model only represents one segment of the real member, \r\nit may be advisable to override Cm and enter a manually calculated value based on the \r\nresults in the real member.")]
    [Attr::Category("Overrides")]
    [BooleanText("Yes", "No")]
    public bool OverrideCm
    {
      // Same rule as OverrideCb: true if either Cmz or Cmy has a value.
      get => mOriginal.Cmz.HasValue || mOriginal.Cmy.HasValue;
      set
      {
        mTemplate = default;

        if ( OverrideCm == value )
          return;

        UpdateTemplate();
        // Both moment coefficients start at 1.0 when the override is enabled, and both return to
        // null when it is disabled.
        mTemplate.Cmz = value ? 1d : default(double?);
        mTemplate.Cmy = value ? 1d : default(double?);
      }
    }

    [Attr::DisplayName("Cmz")]
    [Attr::Description("Moment coefficient for the strong axis, as defined in the AISI code.")]
    [Units(ETUnit.UNITLESS_UNIT, ETUnitRange.POSITIVE_VALUE)]
    [Attr::Category("Overrides")]
    public double Cmz
    {
      // Falls back to 1.0 when no override exists, the same way the Cb getters do.
      get => mOriginal.Cmz ?? 1d;
      set
      {
        mTemplate = default;

        if ( DoubleUtility.Equals(Cmz, value) )
          return;

        UpdateTemplate();
        mTemplate.Cmz = value;
      }
    }

    [Attr::DisplayName("Cmy")]
    [Attr::Description("Moment coefficient for the weak axis, as defined in the AISI code.")]
    [Units(ETUnit.UNITLESS_UNIT, ETUnitRange.POSITIVE_VALUE)]
    [Attr::Category("Overrides")]
    public double Cmy
    {
      get => mOriginal.Cmy ?? 1d;
      set
      {
        mTemplate = default;

        if ( DoubleUtility.Equals(Cmy, value) )
          return;

        UpdateTemplate();
        mTemplate.Cmy = value;
      }
    }

    [Attr::DisplayName("Lateral Top (+y)")]
    [Attr::Description("Do the braces at the specified locations provide torsional restraint?\r\nThis is used to determine the Torsional Unbraced Length")]
    [Attr::Category("Torsional Bracing")]
    [BooleanText("Torsion Restrained", "Torsion Unrestrained")]
    public bool TopBraceIsTorsion
    {
      // Reads whether bracing at the top lateral location is treated as torsional restraint.
      get => mOriginal.Bracing.IsTorsionalRestraint(BraceLocation.TopLateral);
      set
      {
        mTemplate = default;

        if ( TopBraceIsTorsion == value )
          return;

        UpdateTemplate();
        // The new bracing value comes from mOriginal.Bracing with a single location changed.
        // Torsional flags at the other locations are carried over from the original.
        mTemplate.Bracing = mOriginal.Bracing.WithTorsionalRestraint(BraceLocation.TopLateral, value);
      }
    }

    [Attr::DisplayName("Lateral Bottom (-y)")]
    [Attr::Description("Do the braces at the specified locations provide torsional restraint?\r\nThis is used to determine the Torsional Unbraced Length")]
    [Attr::Category("Torsional Bracing")]
    [BooleanText("Torsion Restrained", "Torsion Unrestrained")]
    public bool BottomBraceIsTorsion
    {
      get => mOriginal.Bracing.IsTorsionalRestraint(BraceLocation.BottomLateral);
      set
      {
        mTemplate = default;

        if ( BottomBraceIsTorsion == value )
          return;

        UpdateTemplate();
        mTemplate.Bracing = mOriginal.Bracing.WithTorsionalRestraint(BraceLocation.BottomLateral, value);
      }
    }

    [Attr::DisplayName("Strong (z)")]
    [Attr::Description("Do the braces at the specified locations provide torsional restraint?\r\nThis is used to determine the Torsional Unbraced Length")]
    [Attr::Category("Torsional Bracing")]
    [BooleanText("Torsion Restrained", "Torsion Unrestrained")]
    public bool StrongBraceIsTorsion
    {
      get => mOriginal.Bracing.IsTorsionalRestraint(BraceLocation.Strong);
      set
      {
        mTemplate = default;

        if ( StrongBraceIsTorsion == value )
          return;

        UpdateTemplate();
        mTemplate.Bracing = mOriginal.Bracing.WithTorsionalRestraint(BraceLocation.Strong, value);
      }
    }

    #region Data binding support

    /// <summary>
    /// These maps are built lazily on first use and then shared by every instance. Each one pairs
    /// the display names with the enum values the editor writes back.
    /// </summary>
    static readonly Lazy<IReadOnlyDictionary<string, Enum>>
    mSpecificationMap = MakeLazyMap<ColdFormCodes.Specification>( ColdFormCodes.Specifications, s => ColdFormCodes.Name(s) );

    static readonly Lazy<IReadOnlyDictionary<string, Enum>>
    mBracedFlangeMap = MakeLazyMap<ColdFormCodes.BracedFlange>( ColdFormCodes.BracedFlangeOptions, i => EnumHelpers.GetNiceName(i) );

    /// <summary>
    /// The order of this list sets the dropdown order, with "Spec Equations" first. The strings
    /// must exactly match the ones GlobalBuckling reads and writes.
    /// </summary>
    static readonly Lazy<IReadOnlyList<string>>
    mBucklingValues = new Lazy<IReadOnlyList<string>>(
      () => new List<string>(){ "Spec Equations","Elastic Theory" }
    );

    /// <summary>
    /// Specification and BracedFlange use their own name maps. Every other property uses the base
    /// lookup.
    /// </summary>
    public override IReadOnlyDictionary<string, Enum> EnumConverter(string propertyName)
      => propertyName switch
        {
          nameof(Specification) => mSpecificationMap.Value,
          nameof(BracedFlange) => mBracedFlangeMap.Value,
          _ => base.EnumConverter(propertyName)
        };

    /// <summary>
    /// Only GlobalBuckling gets a string dropdown here; everything else defers to the base class.
    /// </summary>
    override public IReadOnlyList<string> StringDropDownOptions(string propertyName) =>
      propertyName switch 
        { 
          nameof(GlobalBuckling) => mBucklingValues.Value,
          _ => base.StringDropDownOptions(propertyName)
        };

    /// <summary>
    /// R and KPhi are hidden when no flange is braced. Each override coefficient is visible only
    /// when its nullable value is set. GlobalBuckling is always hidden, even though its property
    /// and dropdown are still defined.
    /// </summary>
    override public bool Visible(string propertyName, string categoryName)
       => propertyName switch 
        {
          nameof(R) => BracedFlange != ColdFormCodes.BracedFlange.None,
          nameof(KPhi) => BracedFlange != ColdFormCodes.BracedFlange.None,
          nameof(Cbz) => mOriginal.Cbz.HasValue,
          nameof(Cby) => mOriginal.Cby.HasValue,
          nameof(Cmz) => mOriginal.Cmz.HasValue,
          nameof(Cmy) => mOriginal.Cmy.HasValue,
          nameof(GlobalBuckling) => false,
          _ => base.Visible(propertyName, categoryName)
        };

    /// <summary>
    /// Sets the order of the eight category headers in the editor. "Overrides" comes last.
    /// </summary>
    static readonly ImmutableList<string> mCategoryOrder
      = ImmutableList<string>.Empty
        .Add( "Cold-Formed" )
        .Add( "Bracing" )
        .Add( "Torsional Bracing" )
        .Add( "Deflections - Strong (dy)" )
        .Add( "Deflections - Weak (dz)" )
        .Add( "Axial" ) 
        .Add( "Size Constraints" )
        .Add( "Overrides" );

    /// <summary>
    /// When the base class returns the placeholder "Change This", the property is placed under
    /// "Cold-Formed" instead.
    /// </summary>
    override public string Category(string propertyName)
    {
      var oldCategory = base.Category(propertyName);

      return oldCategory == "Change This" ? "Cold-Formed" : oldCategory;
    }

    /// <summary>
    /// Any category name containing "Bracing" starts expanded unless it also contains "Torsional".
    /// For example, "Bracing" opens expanded and "Torsional Bracing" opens collapsed. The remaining
    /// listed categories are matched exactly, and unlisted ones fall through to the base class.
    /// </summary>
    public override bool CategoryStartsExpanded( string categoryName )
      => categoryName.Contains("Bracing") ? !categoryName.Contains("Torsional") : categoryName switch {
        "Cold-Formed" => true,
        "Deflections - Strong (dy)" => true,
        "Deflections - Weak (dz)" => true,
        "Size Constraints" => true,
        "Axial" => false,
        "Overrides" => false,
        _ => base.CategoryStartsExpanded(categoryName)
      };

    /// <summary>
    /// Returns the same shared immutable list on every call.
    /// </summary>
    public override ImmutableList<string> GetOrderedCategories() => mCategoryOrder;

    #endregion
  }
}
