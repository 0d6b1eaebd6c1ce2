/*
 * Wraps a DesignMember so a property grid can show and edit its concrete beam design settings.
 * Every getter reads from the original member. Every setter first discards the template, then
 * checks the new value against that getter. Only when the value differs does it copy the original
 * into a fresh template and write the change there: on the member for DisableChecks, and through a
 * ConcreteBeamParameterBuilder for everything else, whose ToImmutable result replaces the
 * template's ConcreteBeamParams. So after any set, Template is either null (nothing changed) or
 * holds exactly that one change. The enum maps and the UIObject overrides at the end supply
 * display names, drop-down choices and visibility rules for the grid.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using IXRARIX.Core.Units;
using IXRARIX.Core.Utility;
using IXRARIX.Core.Utility.Reflection;
using IXRARIX.Data;
using IXRARIX.Design.Members;
using IXRARIX.Design.Members.Concrete;

using static IXRARIX.Data.UIObject;

namespace IXRARIX.ConcreteBending.Data.Design.Beams
{
    /// <summary>
    /// The DisplayName and per-property Category/Description attributes drive how the grid labels
    /// this object. The Units, IntValueRange and BooleanText attributes state the editing limits
    /// the grid is given for each value.
    /// </summary>
    [DisplayName("Beam Design")]
    public class UIBeamDesign : UIObject {

        // Backing field for the original design member
        private readonly DesignMember mOriginal;

        // Backing field for the template member
        private DesignMember mTemplate;

        // Property for the original design member
        [Browsable(false)]
        public DesignMember Original => mOriginal;

        // Property for the template design member
        [Browsable(false)]
        public DesignMember Template {
            get => mTemplate;
            // The setter is private, so outside code can only read the pending copy or null it
            // through ClearTemplate. A non-null Template after a property set means that set
            // changed something.
            private set => mTemplate = value;
        }

        // Method to clear the template design member
        public void ClearTemplate() => Template = null;

        // Method to update the template design member
        private void UpdateTemplate() => Template = new DesignMember(Original);

        // Constructor for UIBeamDesign class 
        public UIBeamDesign(DesignMember m) {
            // The template starts null, so no helper that reads Template may run before
            // UpdateTemplate. GetBuilder, SetCover, SetLongitudinalSize, SetLongitudinalCount,
            // SetStirrup and SetStirrupSpacing would all throw a NullReferenceException on a null
            // Template.
            mOriginal = m;
            Template = null;
        }

        #region Property Helpers

        // Method to get the DesignMember builder for panel properties
        private ConcreteBeamParameterBuilder GetBuilder() => Template.ConcreteBeamParams.ToBuilder();

        // Method to set the cover property
        private ConcreteBeamParameters SetCover(double newCover, System.Func<double, ConcreteBeamCover> with) {
            // The builder is seeded from the template's parameters, which UpdateTemplate has just
            // built from the original. `with` is one of the template cover's WithTop, WithBottom
            // or WithSide methods. It returns a cover with that single face changed and the other
            // two kept.
            var builder = GetBuilder();
            builder.Cover = with(newCover);
            return builder.ToImmutable();
        }

        // Method to get longitudinal reinforcing size property
        private RebarSize GetSize(BeamBarLocation location) => GetSet(location).Size;

        // Method to get longitudinal reinforcing count property
        private int GetCount(BeamBarLocation location) => GetSet(location).Count;

        // Method to get longitudinal reinforcing set property
        private RebarSet GetSet(BeamBarLocation location) => Original.ConcreteBeamParams.Reinforcement.BarSet(location);

        // Method to set longitudinal reinforcing size property
        private ConcreteBeamParameters SetLongitudinalSize(BeamBarLocation location, RebarSize size) {
            // Only the size changes here. The bar count passed along is read through GetCount from
            // the original, while the reinforcement being rewritten is the template's. This is
            // consistent only because the template was freshly built from the original just
            // before. For example, three top continuous bars changed to a new size stay three
            // bars.
            var builder = GetBuilder();
            builder.Reinforcement = Template.ConcreteBeamParams.Reinforcement.With(location, GetCount(location), size);
            return builder.ToImmutable();
        }

        // Method to set longitudinal reinforcing count property
        private ConcreteBeamParameters SetLongitudinalCount(BeamBarLocation location, int count) {
            // Mirror of SetLongitudinalSize: the count is the new value and the size is kept from
            // the original via GetSize. Setting the top left count to 0 therefore keeps the
            // recorded size while removing the bars.
            var builder = GetBuilder();
            builder.Reinforcement = Template.ConcreteBeamParams.Reinforcement.With(location, count, GetSize(location));
            return builder.ToImmutable();
        }

        // Method to set new stirrup design parameters
        private ConcreteBeamParameters SetStirrup(Stirrup newStirrup) {
            // Only the stirrup definition is swapped. The per-region spacings already in the
            // template's Stirrups are carried into the new parameters unchanged.
            var builder = GetBuilder();
            builder.Stirrups = Template.ConcreteBeamParams.Stirrups.WithStirrup(newStirrup);
            return builder.ToImmutable();
        }

        // Method to retrieve stirrup spacing
        private double GetStirrupSpacing(BeamRegion region) => Original.ConcreteBeamParams.Stirrups.Spacing(region).GetValueOrDefault();

        // Method to set stirrup spacing
        private ConcreteBeamParameters SetStirrupSpacing(BeamRegion region, double value) {
            var builder = GetBuilder();
            // This is the reverse of GetStirrupSpacing: a value DoubleUtility.IsZero accepts is
            // stored as null, and anything else is stored as given. So 0 removes stirrups from the
            // region and 6 stores a spacing of 6. A region already null reads back as 0, so
            // entering 0 again counts as no change and leaves no template.
            var newSpacing = IXRARIX.Core.Utility.DoubleUtility.IsZero(value) ? null : (double?)value;
            builder.Stirrups = Template.ConcreteBeamParams.Stirrups.WithSpacing(region, newSpacing);

            return builder.ToImmutable();
        }
        #endregion

        #region Code Fields and Properties

        // "Bulk" Properties

        #region Beam Details

        [DisplayName("Specification")]
        [Description("The specification used for code checks and design.")]
        [Category("Beam Details")]
        public ConcreteCodes.Specification CodeType {
            // The change test compares against this getter, so it compares against the original's
            // code type, not any earlier pending edit.
            get => Original.ConcreteBeamParams.CodeType;
            set {
                // Clearing first means an unchanged value leaves Template null, and any change
                // pending from an earlier set is dropped rather than combined.
                ClearTemplate();
                if (CodeType != value) {
                    UpdateTemplate();
                    var builder = GetBuilder();
                    builder.CodeType = value;
                    // The builder's immutable result replaces the template's parameter object as a
                    // whole; the parameters are never edited in place.
                    Template.ConcreteBeamParams = builder.ToImmutable();
                }
            }
        }

        [DisplayName("Disable Checks")]
        [Category("Beam Details")]
        [Description("Disable Design Checks")]
        [BooleanText("Yes", "No")]
        public bool DisableChecks {
            get {
                // DisableChecks lives on the DesignMember itself rather than in
                // ConcreteBeamParams, so the setter writes it straight onto the template without a
                // builder.
                return Original.DisableChecks;
            }

            set {
                ClearTemplate();
                if (DisableChecks != value) {
                    UpdateTemplate();
                    Template.DisableChecks = value;
                }
            }
        }

        [DisplayName("High Seismic?")]
        [Category("Beam Details")]
        [Description(
            "When this box is checked, lower capacity reduction factors (phi) " +
            "will be used. See ACI 21.2.4")]
        [BooleanText("Yes", "No")]
        public bool HighSeismic {
            // The grid only shows this property while the original's code type is an ACI 318
            // specification; see the Visible override below.
            get => Original.ConcreteBeamParams.HighSeismic;
            set {
                ClearTemplate();
                if (HighSeismic != value) {
                    UpdateTemplate();
                    var builder = GetBuilder();
                    builder.HighSeismic = value;
                    Template.ConcreteBeamParams = builder.ToImmutable();
                }
            }
        }

        [Description("Determines the level of detail reported from design checks.\r\n"
            + "Each Limit State: \r\n"
            + "    Checks each limit state even if a previous limit state failed.\r\n"
            + "    This level will only consider the controlling location and result case\r\n"
            + "    for each limit state.\r\n"
            + "All:\r\n"
            + "    No attempt is made to search for extremes during the design checks. \r\n"
            + "    Every point along the member and every result case is checked\r\n"
            + "    and reported. This is the slowest options and may lead to very\r\n"
            + "    large reports.")]
        [DisplayName("Check Level")]
        [Category("Beam Details")]
        [StringComboBox]
        public string Level {
            // The getter turns the stored CheckLevel into its display text through mCheckLevelMap.
            // Only EachLimitState and All are mapped, and the dictionary indexer throws
            // KeyNotFoundException for any other stored level.
            get => mCheckLevelMap[Original.ConcreteBeamParams.CheckLevel];
            set {
                ClearTemplate();
                if (Level != value) {
                    UpdateTemplate();
                    var builder = GetBuilder();
                    // This reverse lookup finds the key whose display text matches. A string not
                    // in the map gives the default KeyValuePair, so its Key is the default
                    // CheckLevel. The grid's offered choices come from the same map values through
                    // StringDropDownOptions.
                    builder.CheckLevel = mCheckLevelMap.FirstOrDefault(p => p.Value == value).Key;
                    Template.ConcreteBeamParams = builder.ToImmutable();
                }
            }
        }

        [DisplayName("Overstrength?")]
        [Category("Beam Details")]
        [Description("Should the elements use the seismic overstrength load combinations for design?")]
        [BooleanText("Yes", "No")]
        public bool Overstrength {
            // The display name Overstrength maps onto the UseSeismicOverstrength flag of the
            // parameters.
            get => Original.ConcreteBeamParams.UseSeismicOverstrength;
            set {
                ClearTemplate();
                if (Overstrength != value) {
                    UpdateTemplate();
                    var builder = GetBuilder();
                    builder.UseSeismicOverstrength = value;
                    Template.ConcreteBeamParams = builder.ToImmutable();
                }
            }
        }

        [DisplayName("Start Column Width")]
        [Category("Beam Details")]
        [Description("Width of supporting columns at start of beam.  \r\n" +
            "The width is used for determining where critical shear \r\n" +
            "and moment sections are at the ends of the beam.")]
        [Units(ETUnit.LENGTH_SMALL_UNIT, ETUnitRange.NOT_NEGATIVE_VALUE)]
        public double StartFramingWidth {
            get => Original.ConcreteBeamParams.FramingSizeAtStart;
            set {
                ClearTemplate();
                // Double-valued properties test for a change with DoubleUtility.Equals instead of
                // the != operator used for bool, enum and int properties.
                if (!DoubleUtility.Equals(StartFramingWidth, value)) {
                    UpdateTemplate();
                    var builder = GetBuilder();
                    builder.FramingSizeAtStart = value;
                    Template.ConcreteBeamParams = builder.ToImmutable();
                }
            }
        }

        [DisplayName("End Column Width")]
        [Category("Beam Details")]
        [Description("Width of supporting columns at end of beam.  \r\n" +
            "The width is used for determining where critical shear \r\n" +
            "and moment sections are at the ends of the beam.")]
        [Units(ETUnit.LENGTH_SMALL_UNIT, ETUnitRange.NOT_NEGATIVE_VALUE)]
        public double EndFramingWidth {
            // The same pattern as StartFramingWidth, applied to FramingSizeAtEnd. The Units
            // attribute limits it to non-negative small lengths.
            get => Original.ConcreteBeamParams.FramingSizeAtEnd;
            set {
                ClearTemplate();
                if (!DoubleUtility.Equals(EndFramingWidth, value)) {
                    UpdateTemplate();
                    var builder = GetBuilder();
                    builder.FramingSizeAtEnd = value;
                    Template.ConcreteBeamParams = builder.ToImmutable();
                }
            }
        }

        [DisplayName("Shear \"@ d\" from start?")]
        [Category("Beam Details")]
        [Description("Calcualtes the critical shear at \"d\" from the face of the supporting member.")]
        [BooleanText("Yes", "No")]
        public bool ShearAtDFromStart {
            // Answering Yes stores IgnoreShearFromStartToD as true, so shear between the start
            // face and distance d is not taken as critical.
            get => Original.ConcreteBeamParams.IgnoreShearFromStartToD;
            set {
                ClearTemplate();
                if (ShearAtDFromStart != value) {
                    UpdateTemplate();
                    var builder = GetBuilder();
                    builder.IgnoreShearFromStartToD = value;
                    Template.ConcreteBeamParams = builder.ToImmutable();
                }
            }
        }

        [DisplayName("Shear \"@ d\" from end?")]
        [Category("Beam Details")]
        [Description("Calcualtes the critical shear at \"d\" from the face of the supporting member.")]
        [BooleanText("Yes", "No")]
        public bool ShearAtDFromEnd {
            // The end-side counterpart of ShearAtDFromStart, stored as IgnoreShearFromDToEnd.
            get => Original.ConcreteBeamParams.IgnoreShearFromDToEnd;
            set {
                ClearTemplate();
                if (ShearAtDFromEnd != value) {
                    UpdateTemplate();
                    var builder = GetBuilder();
                    builder.IgnoreShearFromDToEnd = value;
                    Template.ConcreteBeamParams = builder.ToImmutable();
                }
            }
        }
        #endregion

        #region Reinforcement Details

        [DisplayName("Use Metric Bars?")]
        [Category("Reinforcement Details")]
        [Description("Use metric rebar sizes during design checks?  \r\n" +
            "Units for length and stress fields are set globally in the Project Units Dialog.")]
        [BooleanText("Yes", "No")]
        public bool UseMetricBars {
            // Besides the flag, this setter converts both the longitudinal reinforcement and the
            // stirrups with ToggleUSorMetric. The bar sizes then belong to the same system as the
            // flag, and the flag in turn picks the size map in EnumConverter.
            get => Original.ConcreteBeamParams.MetricRebarSizes;
            set {
                ClearTemplate();
                if (UseMetricBars != value) {
                    UpdateTemplate();
                    var builder = GetBuilder();
                    builder.MetricRebarSizes = value;
                    // Both conversions start from the builder's own Reinforcement and Stirrups,
                    // which came from the template. They are therefore applied to the same
                    // parameters that are written back just below.
                    builder.Reinforcement = builder.Reinforcement.ToggleUSorMetric(value);
                    builder.Stirrups = builder.Stirrups.ToggleUSorMetric(value);

                    Template.ConcreteBeamParams = builder.ToImmutable();
                }
            }
        }

        // "Longitudinal Reinforcing" cateogry

        [DisplayName("Longitudinal Fy")]
        [Category("Reinforcement Details")]
        [Description("The yield strength of the longitudinal reinforcement.")]
        [Units(ETUnit.STRESS_UNIT, ETUnitRange.POSITIVE_VALUE)]
        public double LongFy {
            // With(value) is the overload that changes only the reinforcement yield strength. All
            // bar sets keep their sizes and counts.
            get => Original.ConcreteBeamParams.Reinforcement.Fy;
            set {
                ClearTemplate();
                if (!DoubleUtility.Equals(LongFy, value)) {
                    UpdateTemplate();
                    var builder = GetBuilder();
                    builder.Reinforcement = builder.Reinforcement.With(value);
                    Template.ConcreteBeamParams = builder.ToImmutable();
                }
            }
        }

        /// <summary>
        /// This read-only text is what the grid shows for a DialogControl entry. There is no
        /// setter, so no template is ever made from this property.
        /// </summary>
        [DisplayName("Reinforcement Definitions")]
        [Category("Reinforcement Details")]
        [DialogControl]
        public string ReinforcementDefinitions => "Definitions...";

        // "Top Reinforcing" cateogry

        [DisplayName("Size (Continuous)")]
        [Category("Top Reinforcing")]
        [Description("Rebar size of top reinforcing continuous along the full length of the member.")]
        public RebarSize TopContinuousSize {
            // Each longitudinal size and count property routes through GetSize/GetCount and
            // SetLongitudinalSize/SetLongitudinalCount. Only the BeamBarLocation passed in differs
            // between them.
            get => GetSize(BeamBarLocation.TopContinuous);
            set {
                ClearTemplate();
                if (TopContinuousSize != value) {
                    UpdateTemplate();
                    Template.ConcreteBeamParams = SetLongitudinalSize(BeamBarLocation.TopContinuous, value);
                }
            }
        }

        /// <summary>
        /// IntValueRange(1, …) keeps the grid's minimum at one bar. The partial-length top and
        /// bottom counts and the side count use 0 as their minimum instead.
        /// </summary>
        [DisplayName("Count (Continuous)")]
        [Category("Top Reinforcing")]
        [Description("Quantity of rebar used for the continuous top reinforcement.\r\n"
            + "Note: Concrete beams require a minimum of one top bar at all locations.")]
        [IntValueRange(1, false)]
        public int TopContinuousCount {
            get => GetCount(BeamBarLocation.TopContinuous);
            set {
                ClearTemplate();
                if (TopContinuousCount != value) {
                    UpdateTemplate();
                    Template.ConcreteBeamParams = SetLongitudinalCount(BeamBarLocation.TopContinuous, value);
                }
            }
        }

        /// <summary>
        /// The left-third bars are added on top of the continuous top bars. Their size is kept even
        /// while their count is 0.
        /// </summary>
        [DisplayName("Size (Left 1/3)")]
        [Category("Top Reinforcing")]
        [Description("Rebar size of top reinforcing located only in the left 1/3 of the member.\r\n"
            + "Top left reinforcement is in addition to the top continuous reinforcement.")]
        public RebarSize TopLeftSize {
            get => GetSize(BeamBarLocation.TopLeft);
            set {
                ClearTemplate();
                if (TopLeftSize != value) {
                    UpdateTemplate();
                    Template.ConcreteBeamParams = SetLongitudinalSize(BeamBarLocation.TopLeft, value);
                }
            }
        }

        /// <summary>
        /// A count of 0 means no extra top bars in the left third. The continuous top bars still
        /// run through it.
        /// </summary>
        [DisplayName("Count (Left 1/3)")]
        [Category("Top Reinforcing")]
        [Description("Quantity of rebar used for the top left 1/3 of the member.")]
        [IntValueRange(0, false)]
        public int TopLeftCount {
            get => GetCount(BeamBarLocation.TopLeft);
            set {
                ClearTemplate();
                if (TopLeftCount != value) {
                    UpdateTemplate();
                    Template.ConcreteBeamParams = SetLongitudinalCount(BeamBarLocation.TopLeft, value);
                }
            }
        }

        [DisplayName("Size (Right 1/3)")]
        [Category("Top Reinforcing")]
        [Description("Rebar size of top reinforcing located only in the right 1/3 of the member.\r\n"
            + "Top right reinforcement is in addition to the top continuous reinforcement.")]
        public RebarSize TopRightSize {
            get => GetSize(BeamBarLocation.TopRight);
            set {
                ClearTemplate();
                if (TopRightSize != value) {
                    UpdateTemplate();
                    Template.ConcreteBeamParams = SetLongitudinalSize(BeamBarLocation.TopRight, value);
                }
            }
        }

        /// <summary>
        /// The right-third count follows the same rules as the left-third count, under
        /// BeamBarLocation.TopRight.
        /// </summary>
        [DisplayName("Count (Right 1/3)")]
        [Category("Top Reinforcing")]
        [Description("Quantity of rebar used for the top right 1/3 of the member.")]
        [IntValueRange(0, false)]
        public int TopRightCount {
            get => GetCount(BeamBarLocation.TopRight);
            set {
                ClearTemplate();
                if (TopRightCount != value) {
                    UpdateTemplate();
                    Template.ConcreteBeamParams = SetLongitudinalCount(BeamBarLocation.TopRight, value);
                }
            }
        }

        // "Bottom Reinforcing" category

        [DisplayName("Size (Continuous)")]
        [Category("Bottom Reinforcing")]
        [Description("Rebar size of bottom reinforcing continuous along the full length of the member.")]
        public RebarSize BottomContinuousSize {
            get => GetSize(BeamBarLocation.BottomContinuous);
            set {
                ClearTemplate();
                if (BottomContinuousSize != value) {
                    UpdateTemplate();
                    Template.ConcreteBeamParams = SetLongitudinalSize(BeamBarLocation.BottomContinuous, value);
                }
            }
        }
        /// <summary>
        /// As with the top continuous count, the grid is limited to at least one continuous bottom
        /// bar.
        /// </summary>
        [DisplayName("Count (Continuous)")]
        [Category("Bottom Reinforcing")]
        [Description("Quantity of rebar used for the continuous bottom reinforcement.\r\n"
            + "Note: Concrete beams require a minimum of one bottom bar at all locations.")]
        [IntValueRange(1, false)]
        public int BottomContinuousCount {
            get => GetCount(BeamBarLocation.BottomContinuous);
            set {
                ClearTemplate();
                if (BottomContinuousCount != value) {
                    UpdateTemplate();
                    Template.ConcreteBeamParams = SetLongitudinalCount(BeamBarLocation.BottomContinuous, value);
                }
            }
        }

        [DisplayName("Size (Center 1/3)")]
        [Category("Bottom Reinforcing")]
        [Description("Rebar size of bottom reinforcing located only in the center 1/3 of the member.\r\n"
            + "Bottom center reinforcement is in addition to the bottom continuous reinforcement.")]
        public RebarSize BottomCenterSize {
            get => GetSize(BeamBarLocation.BottomCenter);
            set {
                ClearTemplate();
                if (BottomCenterSize != value) {
                    UpdateTemplate();
                    Template.ConcreteBeamParams = SetLongitudinalSize(BeamBarLocation.BottomCenter, value);
                }
            }
        }
        /// <summary>
        /// The bottom center count may be 0, leaving only the continuous bottom bars in the middle
        /// third.
        /// </summary>
        [DisplayName("Count (Center 1/3)")]
        [Category("Bottom Reinforcing")]
        [Description("Quantity of rebar used for the bottom center 1/3 of the member.")]
        [IntValueRange(0, false)]
        public int BottomCenterCount {
            get => GetCount(BeamBarLocation.BottomCenter);
            set {
                ClearTemplate();
                if (BottomCenterCount != value) {
                    UpdateTemplate();
                    Template.ConcreteBeamParams = SetLongitudinalCount(BeamBarLocation.BottomCenter, value);
                }
            }
        }

        // "Side (Torsional) Reinforcing" category

        [DisplayName("Size")]
        [Category("Side (Torsional) Reinforcing")]
        [Description("Rebar size of side (torsional) reinforcing continuous along the full length of the member.")]
        public RebarSize SideReinfSize {
            get => GetSize(BeamBarLocation.Side);
            set {
                ClearTemplate();
                if (SideReinfSize != value) {
                    UpdateTemplate();
                    Template.ConcreteBeamParams = SetLongitudinalSize(BeamBarLocation.Side, value);
                }
            }
        }

        /// <summary>
        /// The count is per side of the member. For example, 2 here describes two bars on each of
        /// the two sides.
        /// </summary>
        [DisplayName("Count (Each Side)")]
        [Category("Side (Torsional) Reinforcing")]
        [Description("Quantity of rebar used EACH side of the member, continuous along the full length of the member.")]
        [IntValueRange(0, false)]
        public int SideReinfCount {
            get => GetCount(BeamBarLocation.Side);
            set {
                ClearTemplate();
                if (SideReinfCount != value) {
                    UpdateTemplate();
                    Template.ConcreteBeamParams = SetLongitudinalCount(BeamBarLocation.Side, value);
                }
            }
        }

        // "Shear Reinforcement" category

        [DisplayName("Fy")]
        [Category("Shear Reinforcement")]
        [Description("The yield strength of the shear reinforcement.")]
        [Units(ETUnit.STRESS_UNIT, ETUnitRange.POSITIVE_VALUE)]
        public double StirrupFy {
            // The stirrup properties each build a new stirrup from the template's current stirrup
            // with one change (WithFy, WithSize, WithLegs or WithClosed). They then hand it to
            // SetStirrup, which keeps the region spacings.
            get => Original.ConcreteBeamParams.Stirrups.Stirrup.Fy;
            set {
                ClearTemplate();
                if (!DoubleUtility.Equals(StirrupFy, value)) {
                    UpdateTemplate();
                    var newStirrup = Template.ConcreteBeamParams.Stirrups.Stirrup.WithFy(value);
                    Template.ConcreteBeamParams = SetStirrup(newStirrup);
                }
            }
        }

        [DisplayName("Size")]
        [Category("Shear Reinforcement")]
        [Description("The size of the stirrup reinforcement.")]
        public RebarSize StirrupSize {
            // The stirrup size shares the rebar size maps with the longitudinal bars, because its
            // name contains "size"; see EnumConverter.
            get => Original.ConcreteBeamParams.Stirrups.Stirrup.Size;
            set {
                ClearTemplate();
                if (StirrupSize != value) {
                    UpdateTemplate();
                    var newStirrup = Template.ConcreteBeamParams.Stirrups.Stirrup.WithSize(value);
                    Template.ConcreteBeamParams = SetStirrup(newStirrup);
                }
            }
        }

        /// <summary>
        /// IntValueRange(2, …) sets the grid minimum at two legs.
        /// </summary>
        [DisplayName("Number of Legs")]
        [Category("Shear Reinforcement")]
        [Description("The number of legs used for shear reinforcement.")]
        [IntValueRange(2, false)]
        public int StirrupLegCount {
            get => Original.ConcreteBeamParams.Stirrups.Stirrup.Legs;
            set {
                ClearTemplate();
                if (StirrupLegCount != value) {
                    UpdateTemplate();
                    var newStirrup = Template.ConcreteBeamParams.Stirrups.Stirrup.WithLegs(value);
                    Template.ConcreteBeamParams = SetStirrup(newStirrup);
                }
            }
        }

        [DisplayName("Are Stirrups Closed?")]
        [Category("Shear Reinforcement")]
        [Description("Do stirrups meet ACI318-14 Provision 25.7.1.6 for stirrups used to resist torsion?")]
        [BooleanText("Yes", "No")]
        public bool AreStirrupsClosed {
            // The closed-stirrup flag is stored on the stirrup definition alone, so it applies to
            // every region the stirrups cover.
            get => Original.ConcreteBeamParams.Stirrups.Stirrup.AreClosed;
            set {
                ClearTemplate();
                if (AreStirrupsClosed != value) {
                    UpdateTemplate();
                    var newStirrup = Template.ConcreteBeamParams.Stirrups.Stirrup.WithClosed(value);
                    Template.ConcreteBeamParams = SetStirrup(newStirrup);
                }
            }
        }

        [DisplayName("Spacing, Left 1/3")]
        [Category("Shear Reinforcement")]
        [Description("Stirrup spacing over the left 1/3 of the member\r\n"
            + "Enter zero to design the member without steel shear reinforcement in this region.")]
        [Units(ETUnit.LENGTH_SMALL_UNIT, ETUnitRange.NOT_NEGATIVE_VALUE)]
        public double StirrupLeftSpacing {
            // The three spacing properties differ only in the BeamRegion passed to
            // GetStirrupSpacing and SetStirrupSpacing. Each one reads 0 for a region without
            // stirrups.
            get => GetStirrupSpacing(BeamRegion.Left);
            set {
                ClearTemplate();
                // Because the getter shows a null spacing as 0, going from "none" to 0 is equal
                // here. Only a real value change creates a template.
                if (!DoubleUtility.Equals(StirrupLeftSpacing, value)) {
                    UpdateTemplate();
                    Template.ConcreteBeamParams = SetStirrupSpacing(BeamRegion.Left, value);
                }
            }
        }

        [DisplayName("Spacing, Center 1/3")]
        [Category("Shear Reinforcement")]
        [Description("Stirrup spacing over the center 1/3 of the member.\r\n"
            + "Enter zero to design the member without steel shear reinforcement in this region.")]
        [Units(ETUnit.LENGTH_SMALL_UNIT, ETUnitRange.NOT_NEGATIVE_VALUE)]
        public double StirrupCenterSpacing {
            get => GetStirrupSpacing(BeamRegion.Center);
            set {
                ClearTemplate();
                if (!DoubleUtility.Equals(StirrupCenterSpacing, value)) {
                    UpdateTemplate();
                    Template.ConcreteBeamParams = SetStirrupSpacing(BeamRegion.Center, value);
                }
            }
        }

        [DisplayName("Spacing, Right 1/3")]
        [Category("Shear Reinforcement")]
        [Description("Stirrup spacing over the right 1/3 of the member.\r\n"
            + "Enter zero to design the member without steel shear reinforcement in this region.")]
        [Units(ETUnit.LENGTH_SMALL_UNIT, ETUnitRange.NOT_NEGATIVE_VALUE)]
        public double StirrupRightSpacing {
            get => GetStirrupSpacing(BeamRegion.Right);
            set {
                ClearTemplate();
                if (!DoubleUtility.Equals(StirrupRightSpacing, value)) {
                    UpdateTemplate();
                    Template.ConcreteBeamParams = SetStirrupSpacing(BeamRegion.Right, value);
                }
            }
        }

        // "Beam Cover" category

        [DisplayName("Top Cover")]
        [Category("Beam Cover")]
        [Description("Clear distance between the top of the beam and the stirrups.")]
        [Units(ETUnit.LENGTH_SMALL_UNIT, ETUnitRange.POSITIVE_VALUE)]
        public double TopCover {
            // The cover properties pass a method of the template's cover as the `with` delegate.
            // SetCover then rebuilds the parameters with just that face of the cover changed.
            get => Original.ConcreteBeamParams.Cover.Top;
            set {
                ClearTemplate();
                if (!DoubleUtility.Equals(TopCover, value)) {
                    UpdateTemplate();
                    Template.ConcreteBeamParams = SetCover(value, Template.ConcreteBeamParams.Cover.WithTop);
                }
            }
        }

        [DisplayName("Bottom Cover")]
        [Category("Beam Cover")]
        [Description("Clear distance between the bottom of the beam and the stirrups.")]
        [Units(ETUnit.LENGTH_SMALL_UNIT, ETUnitRange.POSITIVE_VALUE)]
        public double BottomCover {
            // Same pattern as TopCover, using WithBottom. POSITIVE_VALUE in the Units attribute
            // excludes zero, unlike the spacings and column widths.
            get => Original.ConcreteBeamParams.Cover.Bottom;
            set {
                ClearTemplate();
                if (!DoubleUtility.Equals(BottomCover, value)) {
                    UpdateTemplate();
                    Template.ConcreteBeamParams = SetCover(value, Template.ConcreteBeamParams.Cover.WithBottom);
                }
            }
        }

        [DisplayName("Side Cover")]
        [Category("Beam Cover")]
        [Description("Clear distance between the sides of the beam and the stirrups.")]
        [Units(ETUnit.LENGTH_SMALL_UNIT, ETUnitRange.POSITIVE_VALUE)]
        public double SideCover {
            // A single value covers both sides of the beam; WithSide changes it for the template's
            // cover only.
            get => Original.ConcreteBeamParams.Cover.Side;
            set {
                ClearTemplate();
                if (!DoubleUtility.Equals(SideCover, value)) {
                    UpdateTemplate();
                    Template.ConcreteBeamParams = SetCover(value, Template.ConcreteBeamParams.Cover.WithSide);
                }
            }
        }
        #endregion

        #endregion

        #region Enum Maps

        // Map for Code Types Enum
        private static readonly System.Lazy<IReadOnlyDictionary<string, System.Enum>> mCodeTypeMap =
            MakeLazyMap(
                ConcreteCodes.MemberSpecifications,
                s => ConcreteCodes.Name(s)
            );

        // Map for Check Level Enum
        private static readonly IReadOnlyDictionary<CheckLevel, string> mCheckLevelMap =
            new Dictionary<CheckLevel, string>() {
                { CheckLevel.EachLimitState, "Each Limit State" },
                { CheckLevel.All, "All" }
            };
        #endregion

        #region Property Visibility

        // Enables/hides the HighSeismic parameter based on Code Type
        public override bool Visible(string propertyName, string categoryName) {
            // HighSeismic is shown only for ACI 318 specifications. The test reads the code type
            // from Original, so a CodeType change held only in the template does not yet affect
            // visibility. All other properties fall back to the base rule.
            if (propertyName == nameof(HighSeismic)) {
                return ConcreteCodes.IsACI318Spec(Original.ConcreteBeamParams.CodeType);
            }
            else {
                return base.Visible(propertyName, categoryName);
            }
        }
        #endregion

        #region Object Property Overrides (override base class)

        // Override to show strings for Enums
        public override IReadOnlyDictionary<string, System.Enum> EnumConverter(string propertyName) {
            // The code type names come from the lazily built mCodeTypeMap. It is created from
            // ConcreteCodes.MemberSpecifications on first use and then shared by every instance.
            if (propertyName == nameof(CodeType)) {
                return mCodeTypeMap.Value;
            }
            else if (propertyName.ToLower().Contains("size")) {
                // The metric flag is read from Original, so a UseMetricBars change held only in
                // the template does not switch the names shown for sizes.
                if(!Original.ConcreteBeamParams.MetricRebarSizes) {
                    return Rebar.ImperialSizeMap;
                }
                else {
                    return Rebar.MetricSizeMap;
                }
            }
            else {
                return base.EnumConverter(propertyName);
            }
        }

        // Override to show strings for Strings
        public override IReadOnlyList<string> StringDropDownOptions(string propertyName) {
            if (propertyName == nameof(Level)) {
                // The Level drop-down offers the display texts of mCheckLevelMap. These are the
                // only strings the Level setter can map back to a non-default CheckLevel.
                return mCheckLevelMap.Values.ToList();
            }
            else {
                return base.StringDropDownOptions(propertyName);
            }
        }
        #endregion
    }
}
