/*
 * Wraps a deflection limit for a property grid, keeping the limit it was given separately from an
 * edited Template. Property getters read the given limit, while setters build a new limit from it
 * and store that in Template, so HasChange reports a difference until ResetTemplate adopts a new
 * limit. The Type property switches between "None", which clears Template, and the parsed
 * deflection types. The grid overrides hide the four case limits when no limit is held and give
 * them ratio or length units to match it.
 */
using IXRARIX.Core.Units;
using IXRARIX.Core.Utility.Reflection;
using IXRARIX.Data;
using IXRARIX.Data.Load;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using UnitsAttribute = IXRARIX.Core.Utility.Reflection.UnitsAttribute;
using static IXRARIX.Core.Utility.MoreLinq;

namespace IXRARIX.Design.Members
{
  /// <summary> DeflectionLimit that adheres to the Data.UIObject interface for property editing </summary>
  public class UIDeflectionLimit : UIObject
  {
    /// <summary>
    /// Holds the edited limit; null means "None" was chosen.
    /// </summary>
    private DeflectionLimit mTemplate = default;
    
    /// <summary> The template limit for current design parameters </summary>
    [Browsable( false )]
    public DeflectionLimit Template
    {
      get
      {
        return mTemplate;
      }
      private set
      {
        mTemplate = value;
      }
    }
    
    /// <summary>
    /// The limit the grid displays and the one every edit starts from; null when no limit is set.
    /// </summary>
    private DeflectionLimit mLimit;
    /// <summary>
    /// Used only to pick the axis name in Category.
    /// </summary>
    private readonly bool mWeakDirection;
    private static readonly UnitsAttribute RatioUnits = new UnitsAttribute( ETUnit.UNITLESS_UNIT, ETUnitRange.POSITIVE_VALUE );
    private static readonly UnitsAttribute TotalUnits = new UnitsAttribute( ETUnit.LENGTH_SMALL_UNIT, ETUnitRange.POSITIVE_VALUE );

    public UIDeflectionLimit( DeflectionLimit limit, bool weakDirection )
    {
      mWeakDirection = weakDirection;
      // Setting both fields to the same limit starts the wrapper with no pending change.
      ResetTemplate( limit );
    }

    /// <summary>
    /// Makes the given limit both the displayed value and the baseline that HasChange compares
    /// against.
    /// </summary>
    public void ResetTemplate( DeflectionLimit limit )
    {
      mLimit = limit;
      Template = mLimit;
    }

    /// <summary> Whether or not this UIDeflectionLimit has made any changes </summary>
    [Browsable( false )]
    public bool HasChange => mLimit != Template;

    /// <summary> A list of the possible deflection limit type names </summary>
    private static readonly List<string> mTypeNames = "None".cons( DeflectionTypes.Types.Select( t => t.Name() ) ).ToList();

    [Description( "Specifies the type of limit for normal beam deflections. Use Total if you wish\r\n" +
                  "to include the displacements of the nodes at each end of the element.  You may \r\n" +
                  "use the Deflection limit if VisualAnalysis does not correctly calculate the \r\n" +
                  "member's span length. (span ratio limit e.g., 360 for L/360)" )]
    [StringComboBox]
    public string Type
    {
      get
      {
        // A null limit shows as "None", which is also the first entry of the drop-down list.
        return mLimit?.Type.Name() ?? "None";
      }
      set
      {
        // "None" is matched before parsing because it is not a deflection type name.
        if ( value == "None" )
        {
          Template = null;
          return;
        }

        DeflectionType type = DeflectionTypes.ParseDeflectionType( value );
        Template = ChangeType( type );
      }
    }

    private DeflectionLimit ChangeType( DeflectionType type )
    {
      // For example, if mLimit is a ratio limit and the new type is also a ratio type, the case
      // values are kept and only the type changes; switching to a non-ratio type replaces them
      // with the preferred default of that kind.
      return ChangingTypeLimit( DeflectionTypes.IsRatioLimit( type ) ).WithType( type );
    }

    private DeflectionLimit ChangingTypeLimit( bool isRatio )
    {
      // A null limit, or one of the other kind, cannot carry its values over, since ratio values
      // are unitless and total values are lengths.
      return ( mLimit == null || mLimit.IsRatioLimit != isRatio ) ?
              DefaultLimit( isRatio )                            :
              mLimit;
    }

    [Description( "Specifies a limit for deflection.  The 'L only' indicates that\r\n" +
                  "the limit is applied to any live load serviceablility load case." )]
    [Units( ETUnit.UNITLESS_UNIT, ETUnitRange.POSITIVE_VALUE )]
    [DisplayName( "  L only" )]
    public double Live
    {
      get
      {
        return RawLimit( DeflectionCaseType.LiveOnly );
      }
      set
      {
        UpdateLimit( DeflectionCaseType.LiveOnly, value );
      }
    }

    [Description( "Specifies a limit for deflection.  The 'W or S only' indicates that\r\n" +
                  "the limit is applied to any serviceablility load case that contains only wind or only snow loads." )]
    [Units( ETUnit.UNITLESS_UNIT, ETUnitRange.POSITIVE_VALUE )]
    [DisplayName( "  W or S only" )]
    public double WindOrSnow
    {
      get
      {
        return RawLimit( DeflectionCaseType.WindOrSnow );
      }
      set
      {
        UpdateLimit( DeflectionCaseType.WindOrSnow, value );
      }
    }

    [Description( "Specifies a limit for deflection.  The 'D + L' indicates that\r\n" +
                  "the limit is applied to any serviceablility load combination that combines dead and live loads only." )]
    [Units( ETUnit.UNITLESS_UNIT, ETUnitRange.POSITIVE_VALUE )]
    [DisplayName( "  D + L" )]
    public double DeadPlusLive
    {
      get
      {
        return RawLimit( DeflectionCaseType.DeadPlusLive );
      }
      set
      {
        UpdateLimit( DeflectionCaseType.DeadPlusLive, value );
      }
    }

    [Description( "Specifies a limit for deflection.  The 'Other' indicates that\r\n" +
                  "the limit is applied to any serviceablility load case or combination not covered by the\r\n" +
                  "'L only', 'W or S', or the 'D + L' cases." )]
    [Units( ETUnit.UNITLESS_UNIT, ETUnitRange.POSITIVE_VALUE )]
    [DisplayName( "  Other" )] 
    public double Other
    {
      get
      {
        return RawLimit( DeflectionCaseType.Other );
      }
      set
      {
        UpdateLimit( DeflectionCaseType.Other, value );
      }
    }

    private DeflectionLimit DefaultLimit( bool isRatio )
    {
      return DeflectionLimit.PreferedLimit( isRatio );
    }

    private double RawLimit( DeflectionCaseType caseType )
    {
      // With no limit held, every case reads 0; Visible hides these properties in that state.
      return mLimit?.RawLimit( caseType ) ?? 0;
    }
    private void UpdateLimit( DeflectionCaseType caseType, double value )
    {
      // Each edit is applied to mLimit rather than to Template, so Template carries only the most
      // recent case change; with no limit held, Template becomes null.
      Template = mLimit?.WithLimit( caseType, value );
    }

    private static bool IsLimitProperty( string propertyName )
    {
      // Every property other than Type counts as a limit property, including the four case values.
      return !IsTypeProperty( propertyName );
    }

    private static bool IsTypeProperty( string propertyName )
    {
      return propertyName == nameof( Type );
    }

    private UnitsAttribute GetLimitUnits()
    {
      // A missing limit falls back to length units; for limit properties this override returns
      // these units instead of the base result.
      return ( mLimit?.IsRatioLimit ?? false ) ? RatioUnits : TotalUnits;
    }

    public override string Category( string propertyName )
    {
      // Every property lands in one category, named for the bending axis.
      return mWeakDirection ? "Deflections - Weak (dz)" : "Deflections - Strong (dy)";
    }

    public override string DisplayName( string propertyName )
    {
      return IsTypeProperty( propertyName ) ? "Limit Type" : base.DisplayName( propertyName );
    }

    public override IReadOnlyList<string> StringDropDownOptions( string propertyName )
    {
      return IsTypeProperty( propertyName ) ? mTypeNames : base.StringDropDownOptions( propertyName );
    }

    public override bool Visible( string propertyName, string categoryName )
    {
      // Limit fields are shown only when a limit exists; the Type property's visibility is left to
      // the base class.
      return IsLimitProperty( propertyName ) ? mLimit != null : base.Visible( propertyName, categoryName );
    }

    public override UnitsAttribute UnitsAttribute( string propertyName )
    {
      return IsLimitProperty( propertyName ) ? GetLimitUnits() : base.UnitsAttribute( propertyName );
    }
  }
}
