/*
 * Builds a read-only property-grid view of one structural member, covering its geometry, end
 * connections, applied loads grouped by load type, extreme forces and deflections across result
 * cases, and a legend of result-case IDs. The constructor stores the member, the per-case member
 * results and the loads, and enumerates the results once to map each distinct result case to a
 * short ID taken from the report. Every force and deflection getter later uses that map to tag its
 * minimum and maximum values with the case that produced them. All other values are recomputed
 * from the stored sequences each time a getter runs, so nothing is cached except the ID map.
 * Visible hides load rows whose type has no loads, and shows the legend category only in
 * single-member mode.
 */
using IXRARIX.Core.Engineering;
using IXRARIX.Core.Engineering.Results;
using IXRARIX.Core.Interfaces;
using IXRARIX.Core.Units;
using IXRARIX.Core.Utility.Reflection;
using IXRARIX.Data;
using IXRARIX.Design.Members;
using IXRARIX.Design.Members.KFactors;
using IXRARIX.VisualAnalysis.Data.Loads;
using IXRARIX.VisualAnalysis.Data.Reporting;
using IXRARIX.VisualAnalysis.Data.Results;
using IXRARIX.VisualAnalysis.Data.Structure;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

namespace IXRARIX.VisualAnalysis.Data.Design
{
  /// <summary>
  /// Display Class for UIPlanCheck
  /// </summary>
  public class UIPlanCheck : UIObject
  {
    /// <summary>
    /// The member supplies length, section, material, weight, framing and end nodes; those getters
    /// dereference it with no null check, so it must be set.
    /// </summary>
    private Member mMember;
    /// <summary>
    /// Each tuple pairs a result case with this member's result under that case; every
    /// extreme-value getter scans the whole sequence again on each read.
    /// </summary>
    private IEnumerable<Tuple<ResultCase, Results.MemberResult>> mResults;
    private IEnumerable<DesignMember> mDesign;
    /// <summary>
    /// Every element is expected to be a MemberLoad, because loads() and Visible cast each one to
    /// MemberLoad before reading its type.
    /// </summary>
    private IEnumerable<Load> mLoads;
    /// <summary>
    /// Maps each distinct result case to the ID the report assigns it; the extreme-value getters
    /// and the legend read the IDs from here.
    /// </summary>
    private Dictionary<ResultCase, string> mResultCaseDictionary;
    /// <summary>
    /// Only affects whether the result-case legend category is visible.
    /// </summary>
    private bool mSingleMember;

    #region [ Properties - Model Overhead Properties]
    [Browsable(false)]
    public KParameters Template { get; private set; }

    #endregion

    /// <summary>
    /// Construct UI Plan Check
    /// </summary>
    /// <param name="m"></param>
    /// <param name="r"></param>
    /// <param name="d"></param>
    /// <param name="l"></param>
    /// <param name="singleMember"></param>
    public UIPlanCheck(Member m, IEnumerable<Tuple<ResultCase, Results.MemberResult>> r, IEnumerable<DesignMember> d,
      IEnumerable<Load> l, bool singleMember, IVATextReport report)
    {
      // Only references are stored here, so a lazily evaluated sequence passed in is re-evaluated
      // each time a getter enumerates it.
      mMember = m;
      mResults = r;
      mDesign = d;
      mLoads = l;
      mSingleMember = singleMember;

      // Filled now so that every case in mResults has an ID before any getter looks one up; the
      // indexer in rangeString and the deflection getters would throw for a case missing here.
      mResultCaseDictionary = new Dictionary<ResultCase, string>();
      int id = 0;
      foreach (Tuple<ResultCase, Results.MemberResult> resultCase in mResults)
      {
        // A case repeated in the results is registered only once, with the ID from its first
        // appearance.
        if (!mResultCaseDictionary.Any(dict => dict.Key == resultCase.Item1))
        {
          mResultCaseDictionary.Add(resultCase.Item1, report.GetResultCaseID(resultCase.Item1));
        }
        id++;
      }
    }

    #region Properties
    /// <summary>
    /// Get Length of Member
    /// </summary>
    [Category("1. Member Properties"), Units(ETUnit.LENGTH_LARGE_UNIT, ETUnitRange.POSITIVE_VALUE)]
    [DisplayName("Length")]
    public double Length
    {
      get { return mMember.Length; }
    }

    [Category("1. Member Properties"), DisplayName("Shape")]
    public string Shape
    {
      get { return mMember.Section.Name; }
    }

    [Category("1. Member Properties"), DisplayName("Material")]
    public string Material
    {
      get { return mMember.Material.ShortName; }
    }

    [Category("1. Member Properties"), Units(ETUnit.FORCE_UNIT, ETUnitRange.POSITIVE_VALUE)]
    [DisplayName("Weight")]
    public double Weight
    {
      get { return mMember.Weight; }
    }
    #endregion

    [Category("1. Member Properties"), DisplayName("Framing")]
    public string Framing
    {
      get { return mMember.FramingType.ToString(); }
    }

    [Category("2. Connections"), DisplayName("Start")]
    public string StartNode
    {
      // Produces the node name, then " @ ", then the node's Print() text, then " - " and its
      // support state.
      get { return mMember.Node1.Name + " @ " + mMember.Node1.Print() + " - " + mMember.Node1.Support.State.ToString(); }
    }

    [Category("2. Connections"), DisplayName("End")]
    public string EndNode
    {
      get { return mMember.Node2.Name + " @ " + mMember.Node2.Print() + " - " + mMember.Node2.Support.State.ToString(); }
    }

    [Category("3. Applied Loads"), DisplayName("Point")]
    public string ConcentratedLoads
    {
      // This guard returns "N.A." for a null or empty load list before loads() enumerates it;
      // Count() walks the full sequence just to test emptiness.
      get { if (mLoads == null || mLoads.Count() < 1) { return "N.A."; } return loads(MemberLoadType.SinglePoint, "Point"); }
    }

    [Category("3. Applied Loads"), DisplayName("Unif.")]
    public string UniformLoads
    {
      get { if (mLoads == null || mLoads.Count() < 1) { return "N.A."; } return loads(MemberLoadType.Uniform, "Unif."); }
    }

    [Category("3. Applied Loads"), DisplayName("Linear")]
    public string LinearLoads
    {
      get { if (mLoads == null || mLoads.Count() < 1) { return "N.A."; } return loads(MemberLoadType.Linear, "Linear"); }
    }

    [Category("3. Applied Loads"), DisplayName("Grad. Temp.")]
    public string TemperatureGradientLoads
    {
      get { if (mLoads == null || mLoads.Count() < 1) { return "N.A."; } return loads(MemberLoadType.TempGradient, "Grad.Temp."); }
    }

    [Category("3. Applied Loads"), DisplayName("Unif. Temp.")]
    public string TemperatureUniformLoads
    {
      get { if (mLoads == null || mLoads.Count() < 1) { return "N.A."; } return loads(MemberLoadType.TempChange, "Unif. Temp."); }
    }

    [Category("3. Applied Loads"), DisplayName("Ice Wgt.")]
    public string IceWeightLoads
    {
      get { if (mLoads == null || mLoads.Count() < 1) { return "N.A."; } return loads(MemberLoadType.IceWeight, "Ice Wgt."); }
    }

    [Category("3. Applied Loads"), DisplayName("Wind On Ice")]
    public string WindOnIceLoads
    {
      get { if (mLoads == null || mLoads.Count() < 1) { return "N.A."; } return loads(MemberLoadType.WindOnIce, "Wind On Ice"); }
    }

    /// <summary>
    /// Joins every load of the given type into one multi-line string of entries shaped "(parent
    /// name) direction magnitude", and returns "" when none match. The parent argument only sets
    /// the indent of continuation lines: each later entry starts with a newline and two spaces,
    /// plus parent.Length + 5 padding spaces. For "Unif." (5 characters) that gives 2 + 10 = 12
    /// leading spaces.
    /// </summary>
    private string loads(MemberLoadType type, string parent)
    {
      IEnumerable<Load> filtered = mLoads.Where(l => ((MemberLoad)l).LoadType == type);
      string output = "";
      foreach (MemberLoad load in filtered)
      {
        // These six directions count as forces; any other direction is treated as a moment when
        // the unit is chosen, while temperature loads ignore the flag.
        bool isForce = load.Direction == MemberLoadDirection.AxialForce
          || load.Direction == MemberLoadDirection.ForceGlobalX || load.Direction == MemberLoadDirection.ForceGlobalY
          || load.Direction == MemberLoadDirection.ForceGlobalZ || load.Direction == MemberLoadDirection.ShearLocalY
          || load.Direction == MemberLoadDirection.ShearLocalZ;

        // The separator and padding are added only between entries, so the first entry starts at
        // column zero with no leading newline.
        if (output.Length > 0)
        {
          output += "\n  ";
          output = output.PadRight(output.Length + parent.Length + 5);
        }

        // Every entry begins with the name of the load's Parent and its direction name, whatever
        // its type.
        output += "(" + load.Parent.Name + ") ";
        output += load.Direction.Name() + " ";

        switch (load.LoadType)
        {
          // Point loads show only StartMagnitude, as a force or as a moment.
          case MemberLoadType.SinglePoint:
            if (isForce)
            {
              output += Unit.show(ETUnit.FORCE_UNIT, load.StartMagnitude, ETUnitFormat.NICE_UNIT, -1, ETShowUnit.SHOW_UNIT);
            }
            else
            {
              output += Unit.show(ETUnit.MOMENT_UNIT, load.StartMagnitude, ETUnitFormat.NICE_UNIT, -1, ETShowUnit.SHOW_UNIT);
            }
            break;

          // Uniform, wind-on-ice and ice-weight loads share one format: a per-length force or
          // moment from StartMagnitude, followed by " (Proj)" when the load is projected.
          case MemberLoadType.Uniform:
          case MemberLoadType.WindOnIce:
          case MemberLoadType.IceWeight:
            if (isForce)
            {
              output += Unit.show(ETUnit.LINEAR_FORCE_UNIT, load.StartMagnitude, ETUnitFormat.NICE_UNIT, -1, ETShowUnit.SHOW_UNIT);
            }
            else
            {
              output += Unit.show(ETUnit.LINEAR_MOMENT_UNIT, load.StartMagnitude, ETUnitFormat.NICE_UNIT, -1, ETShowUnit.SHOW_UNIT);
            }
            if (load.IsProjected)
            {
              output += " (Proj)";
            }
            break;

          // The start value is printed without a unit and the end value with it, so the unit
          // appears once, after the arrow, e.g. "2 -> 5" followed by the unit.
          case MemberLoadType.Linear:
            if (isForce)
            {
              output += Unit.show(ETUnit.LINEAR_FORCE_UNIT, load.StartMagnitude, ETUnitFormat.NICE_UNIT, -1, ETShowUnit.NO_UNIT);
              output += " -> " + Unit.show(ETUnit.LINEAR_FORCE_UNIT, load.EndMagnitude, ETUnitFormat.NICE_UNIT, -1, ETShowUnit.SHOW_UNIT);
            }
            else
            {
              output += Unit.show(ETUnit.LINEAR_MOMENT_UNIT, load.StartMagnitude, ETUnitFormat.NICE_UNIT, -1, ETShowUnit.NO_UNIT);
              output += " -> " + Unit.show(ETUnit.LINEAR_MOMENT_UNIT, load.EndMagnitude, ETUnitFormat.NICE_UNIT, -1, ETShowUnit.SHOW_UNIT);
            }
            if (load.IsProjected)
            {
              output += " (Proj)";
            }
            break;

          // Temperature loads skip the force/moment choice and show StartMagnitude in temperature
          // units.
          case MemberLoadType.TempChange:
            output += Unit.show(ETUnit.TEMPERATURE_UNIT, load.StartMagnitude, ETUnitFormat.NICE_UNIT, -1, ETShowUnit.SHOW_UNIT);
            break;

          case MemberLoadType.TempGradient:
            output += Unit.show(ETUnit.TEMPERATURE_GRADIENT_UNIT, load.StartMagnitude, ETUnitFormat.NICE_UNIT, -1, ETShowUnit.SHOW_UNIT);
            break;

          // Any other load type still gets the "(parent) direction " prefix, but no magnitude.
          default:
            break;
        }
      }

      return output;
    }

    #region Result Forces

    /// <summary>
    /// Lists one "(ID) - full case name" line per registered case, in dictionary enumeration order,
    /// with each later line preceded by a newline and five spaces.
    /// </summary>
    [Category("6. Result Case Legend"), DisplayName(null)]
    public string ResultCaseLegend
    {
      get
      {
        if (mResultCaseDictionary == null || mResultCaseDictionary.Count() < 1)
          return "N.A.";

        string retVal = "";

        int index = 0;
        foreach (KeyValuePair<ResultCase, string> dict in mResultCaseDictionary)
        {
          if (retVal.Length > 0)
            retVal += "\n     ";
          retVal += "(" + dict.Value + ") - " + dict.Key.FullName;
          ++index;
        }

        return retVal;
      }
    }

    /// <summary>
    /// This and the next five getters share one pattern: "N.A." when there are no results,
    /// otherwise rangeString for a single force component, with Torsion using Mx.
    /// </summary>
    [Category("4. Extreme Forces"), DisplayName("Axial")]
    public string AxialForce
    {
      get
      {
        if (mResults == null || mResults.Count() < 1)
        {
          return "N.A.";
        }
        return rangeString(MemberForce.Fx);
      }
    }

    [Category("4. Extreme Forces"), DisplayName("My")]
    public string My
    {
      get
      {
        if (mResults == null || mResults.Count() < 1)
        {
          return "N.A.";
        }
        return rangeString(MemberForce.My);
      }
    }

    [Category("4. Extreme Forces"), DisplayName("Mz")]
    public string Mz
    {
      get
      {
        if (mResults == null || mResults.Count() < 1)
        {
          return "N.A.";
        }
        return rangeString(MemberForce.Mz);
      }
    }

    [Category("4. Extreme Forces"), DisplayName("Vy")]
    public string Vy
    {
      get
      {
        if (mResults == null || mResults.Count() < 1)
        {
          return "N.A.";
        }
        return rangeString(MemberForce.Vy);
      }
    }

    [Category("4. Extreme Forces"), DisplayName("Vz")]
    public string Vz
    {
      get
      {
        if (mResults == null || mResults.Count() < 1)
        {
          return "N.A.";
        }
        return rangeString(MemberForce.Vz);
      }
    }

    [Category("4. Extreme Forces"), DisplayName("Torsion")]
    public string Torsion
    {
      get
      {
        if (mResults == null || mResults.Count() < 1)
        {
          return "N.A.";
        }
        return rangeString(MemberForce.Mx);
      }
    }

    /// <summary>
    /// Finds the largest range maximum and the smallest range minimum across all result tuples,
    /// then takes the first tuple whose value equals each. Exact equality works here because the
    /// compared values come from the same computation that produced max and min, so a match always
    /// exists. Example: ranges [-3, 2] in case A and [-1, 5] in case B give "-3 (A) -&gt; 5 (B)".
    /// </summary>
    private string rangeString(MemberForce force)
    {
      double max = mResults.Max(r => r.Item2.Core.GetRange(force).Max);
      ResultCase maxResultCase = mResults.FirstOrDefault(r => r.Item2.Core.GetRange(force).Max == max).Item1;

      double min = mResults.Min(r => r.Item2.Core.GetRange(force).Min);
      ResultCase minResultCase = mResults.FirstOrDefault(r => r.Item2.Core.GetRange(force).Min == min).Item1;

      ETUnit unit = ETUnit.FORCE_UNIT;
      // Moment components get moment units and all others get force units, so Torsion (Mx) prints
      // as a moment if IsMoment includes it.
      if (force.IsMoment())
        unit = ETUnit.MOMENT_UNIT;
      // Identical extremes, such as all-zero results, collapse to one value tagged with the
      // minimum's case.
      if (max == min)
      {
        return Unit.show(unit, min, ETUnitFormat.NICE_UNIT, -1, ETShowUnit.SHOW_UNIT) + " (" + mResultCaseDictionary[minResultCase] + ")";
      }
      return Unit.show(unit, min, ETUnitFormat.NICE_UNIT, -1, ETShowUnit.SHOW_UNIT) + " (" + mResultCaseDictionary[minResultCase]
        + ") -> " + Unit.show(unit, max, ETUnitFormat.NICE_UNIT, -1, ETShowUnit.SHOW_UNIT)
        + " (" + mResultCaseDictionary[maxResultCase] + ")";
    }
    #endregion

    #region Result Displacements

    /// <summary>
    /// Same min/max search as rangeString, applied to the Dy displacement range of each result and
    /// shown in small length units.
    /// </summary>
    [Category("5. Extreme Deflections (all cases)"), DisplayName("Total Dy")]
    public string TotalDy
    {
      get
      {
        if (mResults == null || mResults.Count() < 1)
        {
          return "N.A.";
        }
        double max = mResults.Max(r => r.Item2.Core.GetRange(MemberDisplacement.Dy).Max);
        ResultCase maxResultCase = mResults.FirstOrDefault(r => r.Item2.Core.GetRange(MemberDisplacement.Dy).Max == max).Item1;

        double min = mResults.Min(r => r.Item2.Core.GetRange(MemberDisplacement.Dy).Min);
        ResultCase minResultCase = mResults.FirstOrDefault(r => r.Item2.Core.GetRange(MemberDisplacement.Dy).Min == min).Item1;

        ETUnit unit = ETUnit.LENGTH_SMALL_UNIT;
        if (max == min)
        {
          return Unit.show(unit, min, ETUnitFormat.NICE_UNIT, -1, ETShowUnit.SHOW_UNIT) + " (" + mResultCaseDictionary[minResultCase] + ")";
        }
        return Unit.show(unit, min, ETUnitFormat.NICE_UNIT, -1, ETShowUnit.SHOW_UNIT) + " (" + mResultCaseDictionary[minResultCase]
          + ") -> " + Unit.show(unit, max, ETUnitFormat.NICE_UNIT, -1, ETShowUnit.SHOW_UNIT)
          + " (" + mResultCaseDictionary[maxResultCase] + ")";
      }
    }

    /// <summary>
    /// Same as TotalDy, but for the Dz displacement range.
    /// </summary>
    [Category("5. Extreme Deflections (all cases)"), DisplayName("Total Dz")]
    public string TotalDZ
    {
      get
      {
        if (mResults == null || mResults.Count() < 1)
        {
          return "N.A.";
        }
        double max = mResults.Max(r => r.Item2.Core.GetRange(MemberDisplacement.Dz).Max);
        ResultCase maxResultCase = mResults.FirstOrDefault(r => r.Item2.Core.GetRange(MemberDisplacement.Dz).Max == max).Item1;

        double min = mResults.Min(r => r.Item2.Core.GetRange(MemberDisplacement.Dz).Min);
        ResultCase minResultCase = mResults.FirstOrDefault(r => r.Item2.Core.GetRange(MemberDisplacement.Dz).Min == min).Item1;

        ETUnit unit = ETUnit.LENGTH_SMALL_UNIT;
        if (max == min)
        {
          return Unit.show(unit, min, ETUnitFormat.NICE_UNIT, -1, ETShowUnit.SHOW_UNIT) + " (" + mResultCaseDictionary[minResultCase] + ")";
        }
        return Unit.show(unit, min, ETUnitFormat.NICE_UNIT, -1, ETShowUnit.SHOW_UNIT) + " (" + mResultCaseDictionary[minResultCase]
          + ") -> " + Unit.show(unit, max, ETUnitFormat.NICE_UNIT, -1, ETShowUnit.SHOW_UNIT)
          + " (" + mResultCaseDictionary[maxResultCase] + ")";
      }
    }

    /// <summary>
    /// DriftDy() returns one value per result rather than a range, so min and max here are taken
    /// across cases only.
    /// </summary>
    [Category("5. Extreme Deflections (all cases)"), DisplayName("Beam Dy")]
    public string BeamDy
    {
      get
      {
        if (mResults == null || mResults.Count() < 1)
        {
          return "N.A.";
        }
        // Max and min each enumerate mResults and call DriftDy() once per tuple, and the matching
        // FirstOrDefault searches call it again.
        double max = mResults.Max(r => r.Item2.Core.DriftDy());
        ResultCase maxResultCase = mResults.FirstOrDefault(r => r.Item2.Core.DriftDy() == max).Item1;

        double min = mResults.Min(r => r.Item2.Core.DriftDy());
        ResultCase minResultCase = mResults.FirstOrDefault(r => r.Item2.Core.DriftDy() == min).Item1;

        ETUnit unit = ETUnit.LENGTH_SMALL_UNIT;
        if (max == min)
        {
          return Unit.show(unit, min, ETUnitFormat.NICE_UNIT, -1, ETShowUnit.SHOW_UNIT) + " (" + mResultCaseDictionary[minResultCase] + ")";
        }
        return Unit.show(unit, min, ETUnitFormat.NICE_UNIT, -1, ETShowUnit.SHOW_UNIT) + " (" + mResultCaseDictionary[minResultCase]
          + ") -> " + Unit.show(unit, max, ETUnitFormat.NICE_UNIT, -1, ETShowUnit.SHOW_UNIT)
          + " (" + mResultCaseDictionary[maxResultCase] + ")";
      }
    }

    /// <summary>
    /// Same as BeamDy, using DriftDz() for each result.
    /// </summary>
    [Category("5. Extreme Deflections (all cases)"), DisplayName("Beam Dz")]
    public string BeamDZ
    {
      get
      {
        if (mResults == null || mResults.Count() < 1)
        {
          return "N.A.";
        }
        double max = mResults.Max(r => r.Item2.Core.DriftDz());
        ResultCase maxResultCase = mResults.FirstOrDefault(r => r.Item2.Core.DriftDz() == max).Item1;

        double min = mResults.Min(r => r.Item2.Core.DriftDz());
        ResultCase minResultCase = mResults.FirstOrDefault(r => r.Item2.Core.DriftDz() == min).Item1;

        ETUnit unit = ETUnit.LENGTH_SMALL_UNIT;
        if (max == min)
        {
          return Unit.show(unit, min, ETUnitFormat.NICE_UNIT, -1, ETShowUnit.SHOW_UNIT) + " (" + mResultCaseDictionary[minResultCase] + ")";
        }
        return Unit.show(unit, min, ETUnitFormat.NICE_UNIT, -1, ETShowUnit.SHOW_UNIT) + " (" + mResultCaseDictionary[minResultCase]
          + ") -> " + Unit.show(unit, max, ETUnitFormat.NICE_UNIT, -1, ETShowUnit.SHOW_UNIT)
          + " (" + mResultCaseDictionary[maxResultCase] + ")";
      }
    }
    #endregion

    /// <summary>
    /// Hide load rows that have no loads of their type
    /// </summary>
    /// <param name="propertyName"></param>
    /// <returns></returns>
    public override bool Visible(string propertyName, string categoryName)
    {
      // Check if this category is visible
      if (categoryName == "6. Result Case Legend")
        return mSingleMember;

      // Each load row stays visible only when at least one load of its own type exists, matching
      // the filter that loads() applies to build that row.
      if (propertyName == "UniformLoads")
      {
        return mLoads.Any(l => ((MemberLoad)l).LoadType == MemberLoadType.Uniform);
      }
      if (propertyName == "ConcentratedLoads")
      {
        return mLoads.Any(l => ((MemberLoad)l).LoadType == MemberLoadType.SinglePoint);
      }
      if (propertyName == "LinearLoads")
      {
        return mLoads.Any(l => ((MemberLoad)l).LoadType == MemberLoadType.Linear);
      }
      if (propertyName == "TemperatureGradientLoads")
      {
        return mLoads.Any(l => ((MemberLoad)l).LoadType == MemberLoadType.TempGradient);
      }
      if (propertyName == "TemperatureUniformLoads")
      {
        return mLoads.Any(l => ((MemberLoad)l).LoadType == MemberLoadType.TempChange);
      }
      if (propertyName == "IceWeightLoads")
      {
        return mLoads.Any(l => ((MemberLoad)l).LoadType == MemberLoadType.IceWeight);
      }
      if (propertyName == "WindOnIceLoads")
      {
        return mLoads.Any(l => ((MemberLoad)l).LoadType == MemberLoadType.WindOnIce);
      }

      // Check if this property is visible
      return base.Visible(propertyName, categoryName);
    }
  }
}
