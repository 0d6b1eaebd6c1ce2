/*
 * Wraps raw analysis results for point supports, global rotations, members, line supports and
 * plates in view models derived from UIBaseResult, for display in a property grid. Each property
 * returns a ResultRange, and its DisplayName, Category, Description and Units attributes label it.
 * Most classes can be built from one raw result, or from a list of view models already built,
 * which merges them into an envelope through ResultRange.Envelope or one of the summary types.
 * Such merged objects are named "envelope" unless exactly one input was given. Category and
 * Visible overrides let callers relabel every property under one category or hide the name and
 * displacement rows.
 */
using IXRARIX.ConcreteBending.Data;
using IXRARIX.ConcreteBending.Data.Results;
using IXRARIX.Core.Engineering.Results;
using IXRARIX.Core.Units;
using IXRARIX.Core.Utility;
using IXRARIX.Core.Utility.Reflection;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

namespace IXRARIX.ConcreteBending.Management.ViewModels.Results
{
    [DisplayName("Point Support Result")]
    public class UIPointSupportResult : UIBaseResult
    {
        /// <summary>
        /// Holds result.PointSupportName for a single result, or the shared name or "envelope" for
        /// a merged one.
        /// </summary>
        readonly string mPointNodeName;
        readonly UIPointSupportReaction mReaction;
        /// <summary>
        /// Each of the three ranges is labelled with result.Name, so later envelopes can still
        /// trace which case produced them.
        /// </summary>
        public UIPointSupportResult(PointSupportResult result)
        {
            Debugging.AssertObject(result, "point support result passed to UIPointSupportResult");

            this.mPointNodeName = result.PointSupportName;
            // Vertical force uses force units, and the two moments use moment units.
            this.mReaction = new UIPointSupportReaction(new ResultRange(result.ForceZ, ETUnit.FORCE_UNIT, result.Name),
                                                        new ResultRange(result.MomentX, ETUnit.MOMENT_UNIT, result.Name),
                                                        new ResultRange(result.MomentY, ETUnit.MOMENT_UNIT, result.Name));
        }
        /// <summary>
        /// Merges existing view models one component at a time: ForceZ, MomentX and MomentY are
        /// each enveloped separately, so the extremes may come from different inputs.
        /// </summary>
        public UIPointSupportResult(IReadOnlyList<UIPointSupportResult> results)
        {
            // One input keeps its name. Two or more inputs, and also zero inputs, fall through to
            // "envelope".
            mPointNodeName = (results.Count == 1) ? results[0].Name : "envelope";

            // I'm not a fan of lamda use in this context, however it's the most straight forward method to get something reasonably readable
            this.mReaction = new UIPointSupportReaction(ResultRange.Envelope(results.Select(r => r.Reaction.ForceZ)),
                                                        ResultRange.Envelope(results.Select(r => r.Reaction.MomentX)),
                                                        ResultRange.Envelope(results.Select(r => r.Reaction.MomentY)));
        }

        [Category("Selected")]
        [Description("The data object associated with this result.")]
        [DisplayName("Point Support")]
        public string Name => mPointNodeName;

        /// <summary>
        /// Has no display attributes and exposes the three reaction ranges as a nested object.
        /// </summary>
        public UIPointSupportReaction Reaction => mReaction;
    }
    /// <summary>
    /// Passes through the RX and RY ranges of a GlobalRotationSummary, shown in angle units.
    /// </summary>
    public class UIGlobalRotation : UIBaseResult
    {
        /// <summary>
        /// Public and readonly, so callers can still reach the whole summary and not only the two
        /// ranges shown here.
        /// </summary>
        public readonly GlobalRotationSummary RotationResults;

        public UIGlobalRotation(GlobalRotationSummary rotations)
        {
            RotationResults = rotations;
        }

        [DisplayName("RX")]
        [Category("Displacements")]
        [Description("Shows the extreme rotation about the global X direction, for all nodes in this load case.")]
        [Core.Utility.Reflection.Units(ETUnit.ANGLE_UNIT, ETUnitRange.ANY_VALUE)]
        public ResultRange RotationX => RotationResults.RX;

        [Core.Utility.Reflection.Units(ETUnit.ANGLE_UNIT, ETUnitRange.ANY_VALUE)]
        [Category("Displacements")]
        [DisplayName("RY")]
        [Description("Shows the extreme rotation about the global Y direction, for all nodes in this load case.")]
        public ResultRange RotationY => RotationResults.RY;
    }
    public class UIMemberDisplacement : UIBaseResult
    {
        public readonly MemberDisplacementSummary DisplacementResults;

        public UIMemberDisplacement(MemberDisplacementSummary result)
        {
            Debugging.AssertObject(result, "result passed to UIMemberDisplacement");

            this.DisplacementResults = result;
        }
        /// <summary>
        /// Wraps the single result in a one-element array so the same summary type can be used,
        /// grouped by MemberName.
        /// </summary>
        public UIMemberDisplacement(MemberResult result)
        {
            Debugging.AssertObject(result, "result passed to UIMemberDisplacement");

            this.DisplacementResults = new MemberDisplacementSummary(new IMemberResult[] { result }, r => r.MemberName);
        }

        [Core.Utility.Reflection.Units(ETUnit.LENGTH_SMALL_UNIT, ETUnitRange.ANY_VALUE)]
        [Description("Shows the extreme displacement for selected members in this load case.")]
        [DisplayName("Displacement")]
        [Category("Displacements")]
        public ResultRange DisplacementY => DisplacementResults.Dy;
    }
    public class UIMemberForce : UIBaseResult
    {
        public readonly MemberForceSummary Results;

        /// <summary>
        /// A null value means each property keeps the category from its own attribute, as returned
        /// by base.Category.
        /// </summary>
        string mCategoryOverride;

        public UIMemberForce(MemberForceSummary result)
        {
            Debugging.AssertObject(result, "result passed to UIMemberForce");

            this.Results = result;

            this.mCategoryOverride = null;
        }
        public UIMemberForce(MemberResult result)
        {
            Debugging.AssertObject(result, "result passed to UIMemberForce");

            this.Results = new MemberForceSummary(new IMemberResult[] { result }, r => r.MemberName);

            this.mCategoryOverride = null;
        }

        /// <summary>
        /// Once this is called, every property of this object reports catName as its category.
        /// Passing null restores the attribute categories.
        /// </summary>
        public void OverrideAllCategories(string catName)
        {
            this.mCategoryOverride = catName;
        }

        [DisplayName("Shear")]
        [Category("Member Forces")]
        [Description("The extreme shear force for selected members in this load case.")]
        [Core.Utility.Reflection.Units(ETUnit.FORCE_UNIT, ETUnitRange.ANY_VALUE)]
        public ResultRange ShearY => Results.Vy;
        [Description("The extreme moment for selected members in this load case.")]
        [Core.Utility.Reflection.Units(ETUnit.MOMENT_UNIT, ETUnitRange.ANY_VALUE)]
        [DisplayName("Moment")]
        [Category("Member Forces")]
        public ResultRange MomentZ => Results.Mz;
        [Core.Utility.Reflection.Units(ETUnit.MOMENT_UNIT, ETUnitRange.ANY_VALUE)]
        [Category("Member Forces")]
        [Description("The extreme torsional moment for selected members in this load case.")]
        [DisplayName("Torsion")]
        public ResultRange MomentX => Results.Mx;

        /// <summary>
        /// The override applies to all property names alike and ignores propertyName when it is
        /// set.
        /// </summary>
        public override string Category(string propertyName)
        {
            if (mCategoryOverride != null)
                return mCategoryOverride;

            else
                return base.Category(propertyName);
        }
    }
    [DisplayName("Member Result")]
    public class UIMemberResult : UIBaseResult
    {
        /// <summary>
        /// The displacement and force view models are kept apart so each can be shown, or
        /// recategorised, as its own nested object.
        /// </summary>
        private readonly UIMemberDisplacement mMemberDisplacement;
        private readonly UIMemberForce mMemberForce;

        private readonly string mName;

        /// <summary>
        /// Builds both child view models from the same raw result, so they describe the same member
        /// and case.
        /// </summary>
        public UIMemberResult(MemberResult result)
        {
            Debugging.AssertObject(result, "result passed to UIMemberResult");

            this.mMemberDisplacement = new UIMemberDisplacement(result);
            this.mMemberForce = new UIMemberForce(result);

            this.mName = result.MemberName;
        }
        /// <summary>
        /// Uses already-built summaries and takes the caller's name as given, with no check of it.
        /// </summary>
        public UIMemberResult(MemberDisplacementSummary disp, MemberForceSummary force, string name)
        {
            this.mMemberDisplacement = new UIMemberDisplacement(disp);
            this.mMemberForce = new UIMemberForce(force);

            this.mName = name;
        }
        /// <summary>
        /// The results sequence is read by both summaries and then again by Count and First, so a
        /// lazy sequence is evaluated several times.
        /// </summary>
        public UIMemberResult(IEnumerable<MemberResult> results)
        {
            var disp = new MemberDisplacementSummary(results, r => r.MemberName);
            var force = new MemberForceSummary(results, r => r.MemberName);

            this.mMemberDisplacement = new UIMemberDisplacement(disp);
            this.mMemberForce = new UIMemberForce(force);

            // A single member keeps its own name, and anything else becomes "envelope".
            mName = (results.Count() == 1) ? results.First().MemberName : "envelope";
        }

        [DisplayName("Member")]
        [Category("Selected")]
        [Description("The data object associated with this result.")]
        public string MemberName => mName;

        public UIMemberDisplacement Displacement => mMemberDisplacement;
        public UIMemberForce Force => mMemberForce;
    }
    [DisplayName("Line Support Result")]
    public class UILineSupportResult : UIBaseResult
    {
        /// <summary>
        /// When true, Visible hides the Name row.
        /// </summary>
        readonly bool mHideName;

        readonly string mLineName;
        readonly ResultRange mResultRangeZ;
        /// <summary>
        /// Despite its name, this field holds the reaction moment about the support axis, taken
        /// from result.Moment.
        /// </summary>
        readonly ResultRange mXShear;

        public UILineSupportResult(LineSupportResult result)
        {
            this.mLineName = result.ModelObject.Name;
            this.mResultRangeZ = new ResultRange(result.ForceZ, ETUnit.FORCE_UNIT, result.Name);
            // The force and the moment are labelled with result.Name and use force and moment
            // units.
            this.mXShear = new ResultRange(result.Moment, ETUnit.MOMENT_UNIT, result.Name);

            this.mHideName = false;
        }
        /// <summary>
        /// EnvelopeOrEmpty receives the unit, so an empty reactions list still yields a range in
        /// the correct unit and not an error.
        /// </summary>
        public UILineSupportResult(IReadOnlyList<UILineSupportResult> reactions, bool hideName)
        {
            this.mResultRangeZ = ResultRange.EnvelopeOrEmpty(reactions.Select(r => r.ForceZ),
                                                           ETUnit.FORCE_UNIT);
            this.mXShear = ResultRange.EnvelopeOrEmpty(reactions.Select(r => r.MomentX),
                                                                    ETUnit.MOMENT_UNIT);
            // The name comes from the input view model's Name, so a single input passes its line
            // name through unchanged.
            this.mLineName = (reactions.Count == 1) ? reactions[0].Name : "envelope";
            this.mHideName = hideName;
        }

        [Category("Selected")]
        [Description("The data object associated with this result.")]
        [DisplayName("Line Support")]
        public string Name => mLineName;
        [DisplayName("Force")]
        [Description("The resultant reaction force in the global Z direction.")]
        [Core.Utility.Reflection.Units(ETUnit.FORCE_UNIT, ETUnitRange.ANY_VALUE)]
        [Category("Line Support Reactions")]
        public ResultRange ForceZ => mResultRangeZ;
        [DisplayName("Moment")]
        [Core.Utility.Reflection.Units(ETUnit.MOMENT_UNIT, ETUnitRange.ANY_VALUE)]
        [Category("Line Support Reactions")]
        [Description("The resultant reaction moment about the axis (start -> end) of the line support")]
        public ResultRange MomentX => mXShear;

        /// <summary>
        /// The string "Name" must match the Name property. If that property is renamed, this
        /// comparison silently stops hiding it.
        /// </summary>
        public override bool Visible(string propertyName, string categoryName)
        {
            if (propertyName == "Name")
                return !mHideName;
            
            else
                return base.Visible(propertyName, categoryName);
        }
    }
    [DisplayName("Plate Result")]
    public class UIPlateResult : UIBaseResult
    {
        readonly PlateGlobalForceSummary mForces;
        /// <summary>
        /// True for a result case summary, where per-plate rows have no single meaning and are
        /// hidden by Visible.
        /// </summary>
        readonly bool mIsResultCaseSummary;

        /// <summary>
        /// When non-null, it replaces the category of every property, as in UIMemberForce.
        /// </summary>
        readonly string mCategoryOverride;

        readonly string mPlateName;
        readonly ResultRange mDisplacement;

        public UIPlateResult(PlateResult result)
        {
            // Puts the single result in an array so that PlateGlobalForceSummary groups it by
            // plate name.
            mForces = new PlateGlobalForceSummary(new IPlateResult[] { result }, r => r.Plate.Name);
            // Displacement is the global Z range of this one plate.
            mDisplacement = result.GetRange(PlateDisplacement.GlobalZ);

            mPlateName = result.ModelObject.Name;

            mCategoryOverride = null;
            mIsResultCaseSummary = false;
        }
        public UIPlateResult(IEnumerable<UIPlateResult> _results, bool rcSummary, string categoryOverride)
        {
            // Forces the enumerable to resolve. If stuff crashes, it'll mean a UIPlateResult was too lazy
            var results = _results.ToList();

            // Builds the merged force summary from the child summaries themselves, not from raw
            // plate results.
            mForces = new PlateGlobalForceSummary(results.Select(o => o.mForces));
            // Envelope is skipped for an empty list, which instead yields a zero displacement in
            // small length units labelled "empty".
            mDisplacement = results.Any() ? ResultRange.Envelope(results.Select(r => r.Displacement)) : new ResultRange(0, ETUnit.LENGTH_SMALL_UNIT, "empty");

            // Same naming rule as the other merges: exactly one input keeps its plate name,
            // otherwise "envelope".
            mPlateName = (results.Count == 1) ? results[0].PlateName : "envelope";
            mIsResultCaseSummary = rcSummary;
            mCategoryOverride = categoryOverride;
        }

        [DisplayName("Plate")]
        [Description("The data object associated with this result.")]
        [Category("Selected")]
        public string PlateName => mPlateName;
        [Core.Utility.Reflection.Units(ETUnit.LENGTH_SMALL_UNIT)]
        [Category("Flexural Results")]
        [DisplayName("Displacement")]
        [Description("Displacements in the Z direction")]
        public ResultRange Displacement => mDisplacement;
        [Core.Utility.Reflection.Units(ETUnit.LINEAR_MOMENT_UNIT, ETUnitRange.ANY_VALUE)]
        [Category("Flexural Results")]
        [DisplayName("Moment X")]
        [Description("Moments on the plate's global X face")]
        public ResultRange MomentX => mForces.MomentX;
        [DisplayName("Moment Y")]
        [Description("Moments on the plate's global Y face")]
        [Core.Utility.Reflection.Units(ETUnit.LINEAR_MOMENT_UNIT, ETUnitRange.ANY_VALUE)]
        [Category("Flexural Results")]
        public ResultRange MomentY => mForces.MomentY;
        [DisplayName("Moment XY")]
        [Core.Utility.Reflection.Units(ETUnit.LINEAR_MOMENT_UNIT, ETUnitRange.ANY_VALUE)]
        [Description("Twisting moments")]
        [Category("Flexural Results")]
        public ResultRange MomentXY => mForces.MomentXY;
        [Core.Utility.Reflection.Units(ETUnit.LINEAR_FORCE_UNIT, ETUnitRange.ANY_VALUE)]
        [DisplayName("Shear X")]
        [Description("Global X shear forces")]
        [Category("Flexural Results")]
        public ResultRange ShearX => mForces.ShearX;
        [Category("Flexural Results")]
        [Description("Global Y shear forces")]
        [DisplayName("Shear Y")]
        [Core.Utility.Reflection.Units(ETUnit.LINEAR_FORCE_UNIT, ETUnitRange.ANY_VALUE)]
        public ResultRange ShearY => mForces.ShearY;

        /// <summary>
        /// Returns the override for every property when one is set, otherwise the attribute
        /// category.
        /// </summary>
        public override string Category(string propertyName)
        {
            return mCategoryOverride ?? base.Category(propertyName);
        }
        /// <summary>
        /// For result case summaries, the plate name and displacement rows are hidden. All other
        /// properties, and the non-summary case, defer to the base rule.
        /// </summary>
        public override bool Visible(string propertyName, string categoryName)
        {
            if (propertyName == nameof(PlateName) || propertyName == nameof(Displacement))
                return (mIsResultCaseSummary == false);

            else
                return base.Visible(propertyName, categoryName);
        }
    }
}
