/*
 * Presents concrete beam design settings as property-grid rows, whose attributes set each row's
 * category, label, description and units. Getters read from mOriginal, while the setters and the
 * SetReinforcement overloads write into mTemplate after calling the base class's UpdateTemplate.
 * Each editable setter first sets mTemplate to null, then writes only when the new value differs
 * from the original; doubles are compared with DoubleUtility.Equals. Reinforcement rows are
 * read-only text built from the original's bars and stirrups. Visible and Category change which
 * base categories are shown and where one of them is placed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel;
using IXRARIX.Core.Units;
using IXRARIX.Core.Utility;
using IXRARIX.Core.Utility.Reflection;
using IXRARIX.Design.Members.Concrete;

namespace IXRARIX.Design.Members.Concrete
{
    [DisplayName("Concrete Beam Design")]
    public class UIConcreteBeamParams : UIBaseConcreteParams
    {
        /// <summary>
        /// Both arguments are handed unchanged to UIBaseConcreteParams; this class adds no state of
        /// its own.
        /// </summary>
        public UIConcreteBeamParams
            (ConcreteParametersBuilder parameters, IEnumerable<double> LLReductions)
            : base(parameters, LLReductions)
        { }

        /// <summary>
        /// Unlike the property setters, neither SetReinforcement overload clears mTemplate first or
        /// compares against the original; each always calls UpdateTemplate and assigns.
        /// </summary>
        public void SetReinforcement(BeamReinforcement longitReinf)
        {
            UpdateTemplate();
            mTemplate.BeamReinforcement = longitReinf;
        }

        /// <summary>
        /// Shear counterpart of the overload above, writing BeamShear instead of BeamReinforcement.
        /// </summary>
        public void SetReinforcement(ShearReinforcement shearReinf)
        {
            UpdateTemplate();
            mTemplate.BeamShear = shearReinf;
        }

        [Description("The distance between the centerlines (i.e. spacing) of T-Beams or Spandrels.")]
        [Units(ETUnit.LENGTH_LARGE_UNIT, ETUnitRange.POSITIVE_VALUE)]
        [Category("Beam Details")]
        [DisplayName("Beam Spacing")]
        public double BeamSpacing
        {
            get { return mOriginal.BeamSpacing; }
            // Example: if the original spacing is 10 and 10 is entered, mTemplate is left null and
            // nothing is written; entering 12 calls UpdateTemplate and stores 12 on the template,
            // while the getter still returns mOriginal's 10.
            set
            {
                mTemplate = null;
                if (!DoubleUtility.Equals(mOriginal.BeamSpacing, value))
                {
                    UpdateTemplate();
                    mTemplate.BeamSpacing = value;
                }
            }
        }

        /// <summary>
        /// The NOT_NEGATIVE_VALUE range allows a width of zero, whereas BeamSpacing and the covers
        /// use POSITIVE_VALUE.
        /// </summary>
        [Category("Beam Details")]
        [DisplayName("Start Column Width")]
        [Description("Width of supporting columns at start of beam.  \r\n"
                     + "The width is used for determining where critical shear \r\n"
                     + "and moment sections are at the ends of the beam.")]
        [Units(ETUnit.LENGTH_SMALL_UNIT, ETUnitRange.NOT_NEGATIVE_VALUE)]
        public double StartFramingWidth
        {
            get { return this.mOriginal.FramingSizeAtStart; }
            set
            {
                mTemplate = null;
                if (!DoubleUtility.Equals(this.mOriginal.FramingSizeAtStart, value))
                {
                    UpdateTemplate();
                    mTemplate.FramingSizeAtStart = value;
                }
            }
        }

        /// <summary>
        /// Mirror of StartFramingWidth for the end support, backed by FramingSizeAtEnd.
        /// </summary>
        [Category("Beam Details")]
        [DisplayName("End Column Width")]
        [Description("Width of supporting columns at end of beam.  \r\n"
                     + "The width is used for determining where critical shear \r\n"
                     + "and moment sections are at the ends of the beam.")]
        [Units(ETUnit.LENGTH_SMALL_UNIT, ETUnitRange.NOT_NEGATIVE_VALUE)]
        public double EndFramingWidth
        {
            get { return mOriginal.FramingSizeAtEnd; }
            set
            {
                mTemplate = null;
                if (!DoubleUtility.Equals(mOriginal.FramingSizeAtEnd, value))
                {
                    UpdateTemplate();
                    mTemplate.FramingSizeAtEnd = value;
                }
            }
        }

        [Category("Beam Details")]
        [DisplayName("Shear @ d from start?")]
        [Description("Calculate the critical shear \"@ d\" from the face of the supporting member?\r\n"
                     + "If Yes, the shear value calculated \"@ d from the face\" of the support is used\r\n"
                     + "for the shear and torsion checks when the check location is between the face of \r\n"
                     + "the support and d.")]
        [BooleanText("Yes", "No")]
        public bool ShearAtDFromStart
        {
            get { return this.mOriginal.CalcStartShearAtD; }
            set
            {
                mTemplate = null;
                // Booleans are compared with != directly, since they need no tolerance like the
                // doubles above.
                if (this.mOriginal.CalcStartShearAtD != value)
                {
                    UpdateTemplate();
                    mTemplate.CalcStartShearAtD = value;
                }
            }
        }

        /// <summary>
        /// End-support twin of ShearAtDFromStart, stored in CalcEndShearAtD.
        /// </summary>
        [Category("Beam Details")]
        [DisplayName("Shear @ d from end?")]
        [Description("Calculate the critical shear \"@ d\" from the face of the supporting member?\r\n"
                     + "If Yes, the shear value calculated \"@ d from the face\" of the support is used\r\n"
                     + "for the shear and torsion checks when the check location is between the face of \r\n"
                     + "the support and d.")]
        [BooleanText("Yes", "No")]
        public bool ShearAtDFromEnd
        {
            get { return mOriginal.CalcEndShearAtD; }
            set
            {
                mTemplate = null;
                if (mOriginal.CalcEndShearAtD != value)
                {
                    UpdateTemplate();
                    mTemplate.CalcEndShearAtD = value;
                }
            }
        }

        /// <summary>
        /// Fixed label for a dialog-control row; with no setter, this row cannot itself change the
        /// bars.
        /// </summary>
        [Category("Reinforcement")]
        [DisplayName("Define")]
        [DialogControl()]
        public string LongitudinalReinforcing
        {
            get { return "Longitudinal Bars...";}
        }

        [Category("Reinforcement")]
        [DisplayName("  Top Bars")]
        [Description("TL = Top Left\r\n"
                     + "TC = Top Continuous\r\n"
                     + "TR = Top Right")]
        public string TopReinfDetails
        {
            // The top and bottom rows call the same Text method on the original reinforcement and
            // differ only in its argument: false here, true for the bottom row.
            get { return mOriginal.BeamReinforcement.Text(false); }
        }

        [Category("Reinforcement")]
        [DisplayName("  Bottom Bars")]
        [Description("BC = Bottom Continuous\r\n"
                     + "B = Bottom Center")]
        public string BottomReinfDetails
        {
            get { return mOriginal.BeamReinforcement.Text(true); }
        }

        [Category("Reinforcement")]
        [DisplayName("  Side Bars")]
        public string SideReinfDetails
        {
            // Side bars are taken as their own bar set through BeamBarLocation.Side and formatted
            // with Text(false).
            get { return mOriginal.BeamReinforcement.BarSet(BeamBarLocation.Side).Text(false); }
        }

        [Category("Reinforcement")]
        [DisplayName("  Fy")]
        [Units(ETUnit.STRESS_UNIT)]
        public double LongitudinalFy
        {
            // Fy comes from the original longitudinal reinforcement and has no setter here.
            get { return mOriginal.BeamReinforcement.Fy; }
        }

        [Category("Reinforcement")]
        [DisplayName("Define")]
        [DialogControl()]
        public string TransverseReinforcing
        {
            get { return "Transverse Bars..."; }
        }

        [Category("Reinforcement")]
        [DisplayName("  Stirrup Info")]
        public string StirrupDetails
        {
            // Both stirrup rows show display strings read from the original BeamShear.
            get { return mOriginal.BeamShear.SizeDisplay; }
        }

        [Category("Reinforcement")]
        [DisplayName("  Stirrup Spacing")]
        [Description("L = Left, C = Center, R = Right")]
        public string StirrupSpacingDetails
        {
            get { return mOriginal.BeamShear.SpacingDisplay; }
        }

        [Category("Reinforcement")]
        [DisplayName("Top Cover")]
        [Description("Clear distance between the top of the beam and the stirrups.")]
        [Units(ETUnit.LENGTH_SMALL_UNIT, ETUnitRange.POSITIVE_VALUE)]
        public double TopCover
        {
            get { return mOriginal.BeamCover.Top; }
            set
            {
                mTemplate = null;
                // The comparison goes through the TopCover getter, which is the original's top
                // cover; the template then receives the cover that WithTop builds from the
                // original cover.
                if (!DoubleUtility.Equals(TopCover, value))
                {
                    UpdateTemplate();
                    mTemplate.BeamCover = mOriginal.BeamCover.WithTop(value);
                }
            }
        }

        [Category("Reinforcement")]
        [DisplayName("Bottom Cover")]
        [Description("Clear distance between the bottom of the beam and the stirrups.")]
        [Units(ETUnit.LENGTH_SMALL_UNIT, ETUnitRange.POSITIVE_VALUE)]
        public double BottomCover
        {
            get { return mOriginal.BeamCover.Bottom; }
            set
            {
                mTemplate = null;
                // Same pattern as TopCover, using WithBottom on the original cover.
                if (!DoubleUtility.Equals(BottomCover, value))
                {
                    UpdateTemplate();
                    mTemplate.BeamCover = mOriginal.BeamCover.WithBottom(value);
                }
            }
        }

        [Category("Reinforcement")]
        [DisplayName("Side Cover")]
        [Description("Clear distance between the sides of the beam and the stirrups.")]
        [Units(ETUnit.LENGTH_SMALL_UNIT, ETUnitRange.POSITIVE_VALUE)]
        public double SideCover
        {
            get { return mOriginal.BeamCover.Side; }
            set
            {
                mTemplate = null;
                // Same pattern as TopCover, using WithSide on the original cover.
                if (!DoubleUtility.Equals(SideCover, value))
                {
                    UpdateTemplate();
                    mTemplate.BeamCover = mOriginal.BeamCover.WithSide(value);
                }
            }
        }
     

        /// <summary>
        /// Returns false for the Axial category and both deflection categories whatever the
        /// property name; any other category is decided by the base class.
        /// </summary>
        public override bool Visible(string propertyName, string categoryName)
        {
            if (categoryName == "Axial")
                return false;

            if (categoryName == "Deflections - Strong (dy)")
                return false;

            if (categoryName == "Deflections - Weak (dz)")
                return false;

            return base.Visible(propertyName, categoryName);
        }

        /// <summary>
        /// Moves any property whose base category is the string UseMetricBars into Beam Details;
        /// every other category is returned unchanged.
        /// </summary>
        public override string Category(string propertyName)
        {
            String cat = base.Category(propertyName);
            if (cat == "UseMetricBars")
                return "Beam Details";

            return cat;
        }

    }
}
