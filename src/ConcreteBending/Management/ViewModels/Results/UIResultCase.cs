/*
 * Presents one analysis result case in a property grid. The constructor wraps the case's grouped
 * results for line supports, point supports, members and plates in their own view models, built
 * once, alongside the extreme Z displacement and self weight. Statics checks are wrapped per
 * direction in UIStaticsCheck objects, one each for Z force, X moment and Y moment, and the
 * Direction drop-down picks which one StaticsCheck returns. Visibility follows the project's
 * contents, so groups for object kinds the project lacks are hidden. UIBaseResult, the base of
 * UIResultCase, formats ResultRange values.
 */
using IXRARIX.Core.Engineering;
using IXRARIX.Core.Engineering.Results;
using IXRARIX.Core.Units;
using IXRARIX.Core.Utility;
using IXRARIX.Core.Utility.Reflection;
using IXRARIX.Data;
using IXRARIX.FEA.Results;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

namespace IXRARIX.ConcreteBending.Management.ViewModels.Results
{
   [DisplayName("Case Summary")]
   public class UIResultCase : UIBaseResult
   {
      private readonly Data.Results.ResultCase mResult;
      private readonly UILineSupportResult mLineSupportReaction;
      private readonly UIMemberResult mMember;
      private readonly UIPlateResult mPlate;
      private readonly UIPointSupportResult mPointSupport;

      /// <summary>
      /// Static, so the chosen direction is shared by every UIResultCase; switching it on one case
      /// changes what all cases show.
      /// </summary>
      private static GlobalDOF mSelectedStaticsDirection = GlobalDOF.DZ;
      private readonly Dictionary<GlobalDOF, UIStaticsCheck> mStaticsChecks;
      /// <summary>
      /// Maps each drop-down label to its degree of freedom; the Direction getter returns the same
      /// three labels, and the keys supply the drop-down options.
      /// </summary>
      private static Dictionary<string, GlobalDOF> mStaticsCheckDirectionMap = new Dictionary<string, GlobalDOF>()
            {
               {"Z Forces", GlobalDOF.DZ},
               {"X Moment", GlobalDOF.RX},
               {"Y Moment", GlobalDOF.RY},
            };


      /// <summary>Typical constructor</summary>
      public UIResultCase(Data.Results.ResultCase result)
      {
         // Save result
         mResult = result;

         // Create UI forms of sub classes
         mLineSupportReaction = new UILineSupportResult(mResult.LineSupportResults.Select(r => new UILineSupportResult(r)).ToList(), true);
         // Member results are passed whole, and every category of the force view is overridden to
         // "Members", matching the category of MemberForceResult.
         mMember = new UIMemberResult(mResult.MemberResults);
         mMember.Force.OverrideAllCategories("Members");
         // Each plate result is wrapped on its own, then gathered into one grouped plate view
         // placed under the Plates category.
         mPlate = new UIPlateResult(mResult.PlateResults.Select(r => new UIPlateResult(r)), true, "Plates");
         mPointSupport = new UIPointSupportResult(mResult.PointSupportResults.Select(r => new UIPointSupportResult(r)).ToList());

         // Stays null when the result has no statics check; Direction is then hidden, and
         // StaticsCheck yields null through the null-conditional lookup.
         mStaticsChecks = null;
         var sc = result.StaticsCheck;
         if (sc != null)
         {
            mStaticsChecks = new Dictionary<GlobalDOF, UIStaticsCheck>();
            // The three entries match the keys of mStaticsCheckDirectionMap, so every direction
            // the drop-down can select has an entry.
            mStaticsChecks.Add(GlobalDOF.DZ, new UIStaticsCheck(sc, GlobalDOF.DZ));
            mStaticsChecks.Add(GlobalDOF.RX, new UIStaticsCheck(sc, GlobalDOF.RX));
            mStaticsChecks.Add(GlobalDOF.RY, new UIStaticsCheck(sc, GlobalDOF.RY));
         }
      }

      [Browsable(false)]
      public Data.Results.ResultCase WrappedCase
      {
         get { return mResult; }
      }

      [Description("Shows the extreme displacement in the global Z direction.")]
      [DisplayName("Displacement")]
      [Units(ETUnit.LENGTH_SMALL_UNIT, ETUnitRange.ANY_VALUE)]
      [Category("Displacements")]
      public ResultRange DisplacementZ
      {
         // Shows the Z entry of the case's extremes as a range, which UIBaseResult formats.
         get { return mResult.Extremes.DZ; }
      }

      // GROUPED**********************************************************************************

      [Category("Line Support Reactions")]
      public UILineSupportResult LineSupport
      {
         // Built in the constructor from every line support result, each wrapped singly and then
         // grouped.
         get { return mLineSupportReaction; }
      }

      [Category("Point Supports")]
      public UIPointSupportReaction PointSupportResult
      {
         // Only the reaction part of the point support view is exposed.
         get { return mPointSupport.Reaction; }
      }

      [Category("Members")]
      public UIMemberForce MemberForceResult
      {
         get { return mMember.Force; }
      }




      [Category("Plates")]
      public UIPlateResult PlateResult
      {
         get { return mPlate; }
      }

      [Category("Statics Check")]
      [StringComboBox()]
      [DisplayName("Direction")]
      [Description("Selects the global direction for Static Check information. The static check shows the sum of forces \r\n" +
                   "and reactions in this direction. For moments, the summation is performed about the global origin.")]
      public string Direction
      {
         get
         {
            switch (mSelectedStaticsDirection)
            {
               case GlobalDOF.DZ: return "Z Forces";
               case GlobalDOF.RX: return "X Moment";
               case GlobalDOF.RY: return "Y Moment";
            }
            return null;
         }
         set
         {
            if (value != Direction)
            {
               // Values are expected to be one of the map's keys, as supplied by
               // StringDropDownOptions; any other string makes the Dictionary indexer throw
               // KeyNotFoundException. InvalidateCategories follows because StaticsCheck now
               // returns a different object.
               mSelectedStaticsDirection = mStaticsCheckDirectionMap[value];
               InvalidateCategories();
            }
         }
      }

      public UIStaticsCheck StaticsCheck
      {
         // Looks up the check for the shared direction; for example, with "X Moment" chosen it
         // returns the RX check.
         get { return mStaticsChecks?[mSelectedStaticsDirection]; }
      }



      // GROUPED. SPECIAL.*************************************************************************

      [Description("Shows the weight of the model (members and plates) in this load \r\n" +
                   "case.  If the loads are factored, this may also be factored.")]
      [Category("Self Weight")]
      [DisplayName("Weight")]
      [Units(ETUnit.FORCE_UNIT, ETUnitRange.ANY_VALUE)]
      public double Weight
      {
         // The weight is the Length of the SelfWeight value, not one of its components.
         get { return mResult.SelfWeight.Length; }
      }

      [Category("Self Weight")]
      [DisplayName("X Center")]
      [Units(ETUnit.LENGTH_LARGE_UNIT, ETUnitRange.ANY_VALUE) ]
      [Description("Shows the global X location for the center of gravity for this model.  \r\n" +
                   "This only appears when self-weight is included in the result case.")]
      public double CenterX
      {
         // The center values read the self weight location, and they are hidden with their
         // category when the case has no self weight.
         get { return mResult.SelfWeightLocation.X; }
      }

      [DisplayName("Y Center")]
      [Category("Self Weight")]
      [Description("Shows the global Y location for the center of gravity for this model.  \r\n" +
                   "This only appears when self-weight is included in the result case.")]
      [Units(ETUnit.LENGTH_LARGE_UNIT, ETUnitRange.ANY_VALUE)]
      public double CenterY
      {
         get { return mResult.SelfWeightLocation.Y; }
      }

      [Units(ETUnit.LENGTH_LARGE_UNIT, ETUnitRange.ANY_VALUE), Category("Self Weight")]
      [Description("Shows the global Z location for the center of gravity for this model.  \r\n" +
                   "This only appears when self-weight is included in the result case.")]
      [DisplayName("Z Center")]
      public double CenterZ
      {
         get { return mResult.SelfWeightLocation.Z; }
      }

      //*******************************************************************************************

      public override IReadOnlyList<string> StringDropDownOptions(string propertyName)
      {
         if (propertyName == nameof(Direction))
         {
            // The drop-down lists the three labels of the direction map.
            return mStaticsCheckDirectionMap.Keys.ToList();
         }

         return base.StringDropDownOptions(propertyName);
      }


      public override bool Visible(string propertyName, string categoryName)
      {
         var visible = true;
         // The category test sets a starting value, and the switch below then overrides it for the
         // properties it names, whatever their category.
         if (categoryName == "Self Weight")
         {
            visible = mResult.HasSelfWeight;
         }

         switch (propertyName)
         {
            case nameof(MemberForceResult):
            case "MemberStressResult":
               // Visibility depends on whether the project has any objects of the matching kind,
               // read from the controller's current project at each call.
               visible = CB.Controller.Project.Beams.Any();
               break;
            case nameof(PlateResult):
               visible = CB.Controller.Project.Areas.Any();
               break;
            case "SpringResult":
               visible = CB.Controller.Project.LineSupports.Any();
               break;
            case nameof(Direction):
               // Direction is offered only when the constructor built statics checks.
               visible = mStaticsChecks != null;
               break;
            case nameof(PointSupportResult):
               visible = CB.Controller.Project.PointSupports.Any();
               break;
            case nameof(LineSupport):
               visible = CB.Controller.Project.LineSupports.Any();
               break;
         }

         return visible;
      }
   }

   //***********************************************************************************************

   public class UIStaticsCheck : UIObject
   {
      /// <summary>
      /// One instance is made per degree of freedom, and each property asks the shared StaticsCheck
      /// for its own direction.
      /// </summary>
      public UIStaticsCheck(StaticsCheck check, GlobalDOF dof)
      {
         mCheck = check;
         mDOF = dof;
      }

      private readonly StaticsCheck mCheck;
      private readonly GlobalDOF mDOF;

      [Units(ETUnit.FORCE_UNIT, ETUnitRange.ANY_VALUE)]
      [Category("Statics Check")]
      [Description("Shows the total applied load in the above direction for this load case. Use this to \r\n" +
                   "double-check the value of your loads. Moments are summed about the coordinate system origin.")]
      [DisplayName("Applied")]
      public double Applied
      {
         get { return mCheck.Applied(mDOF); }
      }

      [Units(ETUnit.FORCE_UNIT, ETUnitRange.ANY_VALUE)]
      [Category("Statics Check")]
      [Description("Shows the sum of the reaction in the direction chosen above, at all \r\n" +
                   "supports for this load case. Moments are summed about the origin.")]
      [DisplayName("Reactions")]
      public double Reaction
      {
         get { return mCheck.Reaction(mDOF); }
      }

      [Units(ETUnit.FORCE_UNIT, ETUnitRange.ANY_VALUE)]
      [Category("Statics Check")]
      [Description("Shows the difference between the applied loads and the reactions in the direction shown \r\n" +
                   "above.  Normally this should be zero, or close to zero. A nonzero value could indicate \r\n" +
                   "nonlinear behavior, a mechanism, large displacements, or other conditions assumed negligible \r\n" +
                   "in the analysis. You should determine WHY this is nonzero and decide if it's a problem or not.")]
      [DisplayName("Balance")]
      public double Balance
      {
         get { return mCheck.Balance(mDOF); }
      }

      [Units(ETUnit.UNITLESS_UNIT, ETUnitRange.ANY_VALUE)]
      [Category("Statics Check")]
      [Description("Shows the percent difference between the applied loads and the reactions, in the direction chosen \r\n" +
                   "above, for this load case. Normally this will be zero or very close to zero. Values in the range of \r\n" +
                   "0 to 3% are typical in large, complicated projects, and are generally not cause for concern. Larger \r\n" +
                   "errors are caused by nonlinear behavior and you will need to decide if the results are valid or \r\n" +
                   "not by inspecting the results carefully. Large displacements are not supported.")]
      [DisplayName("% Error")]
      public double PercentError
      {
         get { return mCheck.PercentError(mDOF); }
      }



      //***************************************************************************************

      public override UnitsAttribute UnitsAttribute(string propertyName)
      {
         // Applied, Reaction and Balance are forces by their attributes, but for a rotational
         // degree of freedom such as RX they are reported in moment units; PercentError keeps its
         // unitless unit.
         if (propertyName == nameof(Applied) || propertyName == nameof(Reaction) || propertyName == nameof(Balance))
         {
            if (DegreesOfFreedom.IsRotation(mDOF)) return new UnitsAttribute(ETUnit.MOMENT_UNIT, ETUnitRange.ANY_VALUE);
         }
         return base.UnitsAttribute(propertyName);
      }



      
   }

   //***********************************************************************************************

   public abstract class UIBaseResult : UIObject
   {
      protected UIBaseResult()
      {
      }

      public override string DisplayValue(string propertyName, bool showUnit)
      {
         //override to handle ResultRange objects
         if (GetRawValue(propertyName) is ResultRange range)
         {
            // The property's format and digit count are looked up and passed to the range, and
            // ranges always carry their unit, whatever showUnit asks.
            var property = GetProperty(propertyName);
            GetFormat(propertyName, property, out var format, out var digits);
            return range.Show(format, digits, ETShowUnit.SHOW_UNIT);
         }
         // Values that are not a ResultRange fall back to the base formatting.
         return base.DisplayValue(propertyName, showUnit);
      }
   }

}
