/*
 * Reports a plate's displacement and one chosen force at a global X, Y point for the visible
 * result case, as a set of browsable properties. Setting X, Y or the force type reruns Update only
 * when the value differs. Update fills the three read-only text properties and then reports each
 * of their names through the notify callback passed in. The point and the force type live in
 * static fields, so every instance shares the last entered location and force type. The force type
 * choice is limited to five labelled values through EnumConverter, and every property falls into
 * one category.
 */
namespace IXRARIX.ConcreteBending.Inspectors.Results
{
  using System;
  using IXRARIX.Core.Engineering.Results;
  using System.ComponentModel;
  using IXRARIX.Core.Units;
  using IXRARIX.Core.Geometry;
  using IXRARIX.Core.Utility;
  using IXRARIX.Core.Interfaces;
  using System.Linq;
  using IXRARIX.Data;
  using IXRARIX.Core.Utility.Reflection;
  using static IXRARIX.ConcreteBending.Management.CB;
  using IXRARIX.ConcreteBending.Filters;

  public class PlateResultsAtLocation : UIObject
  {
    public const string CATEGORY_NAME = "Location Results";

    /// <summary>
    /// Receives a property name after each Update; ResultCaseInspector passes a callback that
    /// ignores the name and refreshes the whole inspector.
    /// </summary>
    private readonly Action<string> mNotify;

    private static double mX;
    private static double mY;

    public PlateResultsAtLocation(Action<string> notify)
    {
      mNotify = notify;
      // Running Update here fills the read-only texts from the shared location before any property
      // is first read.
      this.Update();
    }

    [Units(ETUnit.LENGTH_SMALL_UNIT)]
    [DisplayName("Location X")]
    [Description("The Global X location for results.")]
    public double XLocation
    {
      get
      {
        return mX;
      }
      set
      {
        // An unchanged value, as judged by DoubleUtility.Equals, skips the recompute and the three
        // notifications.
        if (!DoubleUtility.Equals(this.XLocation, value))
        {
          mX = value;
          this.Update();
        }
      }
    }
    [DisplayName("Location Y")]
    [Units(ETUnit.LENGTH_SMALL_UNIT)]
    [Description("The Global Y location for results.")]
    public double YLocation
    {
      get
      {
        return mY;
      }
      set
      {
        if (!DoubleUtility.Equals(this.YLocation, value))
        {
          mY = value;
          this.Update();
        }
      }
    }
    [ReadOnly(true)]
    [DisplayName("Plate")]
    [Description("The plate at the specified location.")]
    public string PlateAtLocation { get; private set; }
    [ReadOnly(true)]
    [DisplayName("Displacement")]
    [Description("The plate displacement at the specified location.")]
    public string DispAtLocation { get; private set; }
    [DisplayName("Force Type")]
    [Description("The plate force type to display at the specified location.")]
    public PlateGlobalForce ForceTypeAtLocation
    {
      get
      {
        return mForceType;
      }
      set
      {
        // Reassigning the same force type does nothing, so no recompute or notification happens.
        if (this.ForceTypeAtLocation != value)
        {
          mForceType = value;
          this.Update();
        }
      }
    }
    private static PlateGlobalForce mForceType = PlateGlobalForce.MomentX;
    [ReadOnly(true)]
    [DisplayName("Force")]
    [Description("The plate force at the specified location.")]
    public string ForceAtLocation { get; private set; }

    private void Update()
    {
      Point3D pt = new Point3D(mX, mY);
      // The boundary test comes first; off the boundary, all three texts get the same message and
      // no result lookup is made.
      bool boundary = Controller.IsProjectOpen && Controller.Project.Model.HasABoundaryAt(pt, true);
      if (boundary)
      {
        // The first plate result whose plate contains the point is used; with no visible result
        // case or no containing plate, result and rl both end up null.
        var result = ResultFilter.Filter.VisibleResultCase?.PlateResults.FirstOrDefault(p => p.ModelObject.IsPointContained(pt, true));
        IPlateResultLocation rl = result?.ResultAtPoint(pt.X, pt.Y);
        if (rl != null)
        {
          this.PlateAtLocation = result.ModelObject.Name;
          this.DispAtLocation = rl[PlateDisplacement.GlobalZ].ShowWithUnit(ETUnit.LENGTH_SMALL_UNIT);
          // The result location is indexed by the chosen force type, and that force type's Unit
          // gives the unit used to show the value.
          double forceVal = rl[this.ForceTypeAtLocation];
          // Note: eventhough MomentXY and MomentYX are not in the same sign, the units should be the same. 
          //       We can do it this way until we decide to change it.

          ETUnit unit = this.ForceTypeAtLocation.Unit();
          this.ForceAtLocation = forceVal.ShowWithUnit(unit);
        }
        else
        {
          // In case of 2 overlying plates (e.g.: one reinforced and one unreinforced) this object (rl) can be null, 
          // resulting in an invalid results display.
          // To track what happens in the UI, we set the following message.
          this.PlateAtLocation = "Unable to find the plate result at this location.";
          this.DispAtLocation = this.ForceAtLocation = null;
        }
      }
      else
      {
        this.PlateAtLocation = this.DispAtLocation = this.ForceAtLocation = "Location does not lie on the boundary.";
      }

      // All three names are reported on every path through Update, whichever branch set the texts.
      mNotify(nameof(this.PlateAtLocation));
      mNotify(nameof(this.DispAtLocation));
      mNotify(nameof(this.ForceAtLocation));
    }

    /// <summary>
    /// Label-to-value map that EnumConverter returns for the force type property; only these five
    /// force types are offered.
    /// </summary>
    private static readonly System.Collections.Generic.IReadOnlyDictionary<string, Enum> mForceTypes =
          new System.Collections.Generic.Dictionary<string, Enum>()
          {
            {"Moment X", PlateGlobalForce.MomentX},
            {"Moment Y", PlateGlobalForce.MomentY},
            {"Moment XY", PlateGlobalForce.MomentXY},
            {"Shear X", PlateGlobalForce.ShearX},
            {"Shear Y", PlateGlobalForce.ShearY},
          };

    public override System.Collections.Generic.IReadOnlyDictionary<string, Enum> EnumConverter(string propertyName)
    {
      if (propertyName == nameof(this.ForceTypeAtLocation))
      {
        return mForceTypes;
      }
      else
      {
        return base.EnumConverter(propertyName);
      }
    }

    /// <summary>
    /// Every property, whatever its name, goes into the single location category.
    /// </summary>
    public override string Category(string propertyName)
    {
      return CATEGORY_NAME;
    }

    public override bool Visible(string propertyName, string categoryName)
    {
      // Properties are visible only while a project is open and the visible result case has at
      // least one plate result; a null result case counts as none.
      return Controller.IsProjectOpen ? ResultFilter.Filter.VisibleResultCase?.PlateResults.Any() ?? false : false;
    }
  }
}
