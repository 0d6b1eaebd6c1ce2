/*
 * Presents a slab reinforcement parameter object as property-grid properties, turning its flags
 * into combo-box strings and back. Every setter replaces mParameters with the result of a With...
 * call, so the getters always read the latest object. SpecifiedReinforcing holds the single bar
 * choice for each direction and mat. It is seeded from the first entry of each pattern list, and
 * ParametersFromSpecified folds those bars back into one-item lists. Visible,
 * StringDropDownOptions and EnumConverter match property names as literal strings, so renaming a
 * property means updating them too.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using IXRARIX.Core.Geometry;
using IXRARIX.Core.Interfaces;
using IXRARIX.Core.Units;
using IXRARIX.Core.Utility;
using IXRARIX.Core.Utility.Reflection;
using IXRARIX.Design.Plates.Concrete;

namespace IXRARIX.ConcreteBending.Data.Structure
{
    public class UISlabReinforcement : IXRARIX.Data.UIObject
    {
        /// <summary>
        /// Current parameters; all displayed properties read from this field, and ResetTemplate,
        /// SetOptimization and the setters reassign it.
        /// </summary>
        private SlabReinforcement mParameters;

        public const string REINF_CATEGORY = "Reinforcement Details";

        /// <summary>
        /// Maps each approach's ToString text to its enum value, and EnumConverter hands it out for
        /// "Approach"; only Optimize and Specify are offered.
        /// </summary>
        private static readonly Dictionary<string, Enum> mDesignTypeMap = new Dictionary<string, Enum>()
        {
            { ConcreteBending.Data.Design.DesignApproach.Optimize.ToString(), ConcreteBending.Data.Design.DesignApproach.Optimize },
            { ConcreteBending.Data.Design.DesignApproach.Specify.ToString(), ConcreteBending.Data.Design.DesignApproach.Specify }
        };

        /// <summary>
        /// Generate an inital UISlabReinforcement from the standard parameter object
        /// </summary>
        /// <param name="param"></param>
        public void ResetTemplate(SlabReinforcement param)
        {
            mParameters = param;

            // The selected bars also need to update the view model
            SpecifiedReinforcing.UseOneLayer = param.UseOneLayer;
            // Must follow the assignment above, because GetBars reads the new mParameters; without
            // it the view model would keep bars from the previous parameters.
            SpecifiedReinforcing.Bars = GetBars();
        }

        /// <summary>
        /// Generate the standard parameter object from the view properties
        /// </summary>
        /// <returns></returns>
        public SlabReinforcement ParametersFromSpecified()
        {
            // In Optimize mode the pattern lists are returned as stored, and the bars in
            // SpecifiedReinforcing are ignored.
            if (Approach != ConcreteBending.Data.Design.DesignApproach.Specify)
                return mParameters;

            // Replaces every pattern list with a list built from the current specified bar, so a
            // Specify check runs on exactly those bars.
            return mParameters.WithBarPatterns(GetOptimizationSet());
        }

        public UISlabReinforcement(SlabReinforcement parameters)
        {
            mParameters = parameters;

            // Update the specified bar set
            SpecifiedReinforcing = new UISlabBars(parameters.UseOneLayer, GetBars(), null);
        }


        [Browsable(false)]
        public bool UseOneLayer {  get { return mParameters.UseOneLayer; } }


        [DisplayName("Bar Configuration")]
        [Description("Configuration of the reinforcement in the concrete.")]
        [Category(REINF_CATEGORY)]
        [StringComboBox()]
        public string BarConfiguration
        {
            get { return mParameters.UseOneLayer ? "Single Mat" : "Double Mat"; }
            // Any value other than "Single Mat" selects a double mat; UseOneLayer is pushed to the
            // view model so its layer layout stays in step.
            set { mParameters = mParameters.WithUseOneLayer(value == "Single Mat"); SpecifiedReinforcing.UseOneLayer = mParameters.UseOneLayer; }
        }

        [Category(REINF_CATEGORY)]
        [DisplayName("Top Layer Outer Bars")]
        [StringComboBox]
        [Description("Which bars are on the outside of the top layer reinforcement?")]
        public string TopOuterBars
        {
            // A true flag shows "X-Direction Bars"; the setter maps that same string back to true,
            // so a round trip keeps the flag.
            get { return mParameters.AreTopMatXBarsTopLayer ? "X-Direction Bars" : "Y-Direction Bars"; }
            set { mParameters = mParameters.WithTopMatXBarsTop(value == "X-Direction Bars"); }
        }

        [Category(REINF_CATEGORY)]
        [DisplayName("Bottom Layer Outer Bars")]
        [Description("Which bars are on the outside of the bottom layer reinforcement?")]
        [StringComboBox()]
        public string BottomOuterBars
        {
            // This mapping is the reverse of TopOuterBars: a true AreBottomMatXBarsTopLayer shows
            // "Y-Direction Bars", and choosing "Y-Direction Bars" stores true.
            get { return mParameters.AreBottomMatXBarsTopLayer ? "Y-Direction Bars" : "X-Direction Bars"; }
            set { mParameters = mParameters.WithBottomMatXBarsTop(value == "Y-Direction Bars"); }
        }

        [Description("Which bars are the top layer of the reinforcement?")]
        [Category(REINF_CATEGORY)]
        [StringComboBox]
        [DisplayName("Top Bars")]
        public string AreSingleMatXBarsTopLayer
        {
            get { return mParameters.AreSingleMatXBarsTopLayer ? "X-Direction Bars" : "Y-Direction Bars"; }
            set { mParameters = mParameters.WithSingleMatXBarsTop(value == "X-Direction Bars"); }
        }

        [Description("Clear distance between the outter reinforcing mat and the top of the concrete.")]
        [Units(ETUnit.LENGTH_SMALL_UNIT, ETUnitRange.POSITIVE_VALUE)]
        [Category(REINF_CATEGORY)]
        [DisplayName("Top Cover")]
        public double TopCover
        {
            // Reads TwoMatTopCover but writes through WithTopCover; Visible shows this property
            // only for a double mat.
            get { return mParameters.TwoMatTopCover; }
            set { mParameters = mParameters.WithTopCover(value); }
        }

        [Description("Clear distance between the outter reinforcing mat and the bottom of the concrete.")]
        [Category(REINF_CATEGORY)]
        [Units(ETUnit.LENGTH_SMALL_UNIT, ETUnitRange.POSITIVE_VALUE)]
        [DisplayName("Bottom Cover")]
        public double BottomCover
        {
            get { return mParameters.BottomCover; }
            set { mParameters = mParameters.WithBottomCover(value); }
        }

        [DisplayName("Design Approach")]
        [Category(REINF_CATEGORY)]
        [Description("Would you like the program to search for an optimal reinforcement pattern,\r\nor would you like to specify a specific pattern for the program to check")]
        public IXRARIX.ConcreteBending.Data.Design.DesignApproach Approach
        {
            get { return mParameters.Approach; }
            set { mParameters = mParameters.WithDesignApproach(value); }
        }

        [Description("Change the acceptable rebar patterns used in the design.  When suggested selected reinforcing is displayed it will be chosen from this list.  The chosen pattern will have an area of steel greater than or equal to the demand.")]
        [Category(REINF_CATEGORY)]
        [DialogControl]
        [DisplayName("Rebar Patterns")]
        public string RebarPatternDialog
        {
            // Fixed text shown as the dialog button label; the edited patterns come back through
            // SetOptimization.
            get { return "Edit Patterns..."; }
        }

        /// <summary>
        /// Need to access the other parameters outside the property class
        /// </summary>
        [Browsable(false)]
        public OptimizationSets OptimizationPatterns
        {
            get
            {
                return mParameters.BarPatterns;
            }
        }

        public void SetOptimization(OptimizationSets sets)
        {
            // Replaces all pattern lists at once; SpecifiedReinforcing is only rebuilt from them
            // by the constructor and ResetTemplate.
            mParameters = mParameters.WithBarPatterns(sets);
        }

        /// <summary>
        /// The bars used when the pattern is specified
        /// </summary>
        public UISlabBars SpecifiedReinforcing { get; private set; }

        /// <summary>
        /// The first bar set of each pattern list
        /// </summary>
        private SlabBars GetBars()
        {
            OptimizationSets sets = mParameters.BarPatterns;

            // Takes the first entry of each of the six lists in single-X, single-Y, top-X, top-Y,
            // bottom-X, bottom-Y order; an empty list gives that slot FirstOrDefault's default
            // value.
            return new SlabBars(
                sets.SingleX.FirstOrDefault(),
                sets.SingleY.FirstOrDefault(),
                sets.TopX.FirstOrDefault(),
                sets.TopY.FirstOrDefault(),
                sets.BottomX.FirstOrDefault(),
                sets.BottomY.FirstOrDefault());
        }

        /// <summary>
        /// Pattern lists holding only the specified bars
        /// </summary>
        private OptimizationSets GetOptimizationSet()
        {
            SlabBars bars = SpecifiedReinforcing.Bars;

            // The argument order mirrors GetBars, so specified bars go back into the same slots
            // they were read from.
            return new OptimizationSets(
                MoreLinq.SequenceOne(bars.SingleX),
                MoreLinq.SequenceOne(bars.SingleY),
                MoreLinq.SequenceOne(bars.TopX),
                MoreLinq.SequenceOne(bars.TopY),
                MoreLinq.SequenceOne(bars.BottomX),
                MoreLinq.SequenceOne(bars.BottomY));
        }

        public override bool Visible(string propertyName, string categoryName)
        {
            // Top cover and the outer-bar choices apply only to a double mat; BottomCover is not
            // listed and falls through to the base rule.
            if (propertyName == "TopCover" || propertyName == "TopOuterBars" || propertyName == "BottomOuterBars")
                return !mParameters.UseOneLayer;

            if (propertyName == "AreSingleMatXBarsTopLayer")
                return mParameters.UseOneLayer;

            // The pattern editor shows only when optimizing, and the specified bars show only in
            // Specify mode, so exactly one of the two appears.
            if (propertyName == "RebarPatternDialog")
                return Approach == ConcreteBending.Data.Design.DesignApproach.Optimize;

            if (propertyName == "SpecifiedReinforcing")
                return Approach == ConcreteBending.Data.Design.DesignApproach.Specify;

            return base.Visible(propertyName, categoryName);
        }

        public override IReadOnlyList<string> StringDropDownOptions(string propertyName)
        {
            // These strings must match the literals tested in the BarConfiguration getter and
            // setter exactly.
            if (propertyName == "BarConfiguration")
                return new List<string>() { "Double Mat", "Single Mat" };

            // Case-insensitive substring match: "TopOuterBars" and "BottomOuterBars" contain
            // "outerbars", and "AreSingleMatXBarsTopLayer" contains "singlematxbars"; any later
            // property whose name contains either text gets these options too.
            if (propertyName.ToLower().Contains("outerbars") || propertyName.ToLower().Contains("singlematxbars"))
                return new List<string>() { "X-Direction Bars", "Y-Direction Bars" };

            return base.StringDropDownOptions(propertyName);
        }

        public override IReadOnlyDictionary<string, Enum> EnumConverter(string propertyName)
        {
            if (propertyName == "Approach")
                return mDesignTypeMap;

            return base.EnumConverter(propertyName);
        }
    }
}
