/*
 * Static geometry helpers that decide whether longitudinal bars, side bars and stirrups fit inside
 * a concrete beam section, and that derive depths, widths, areas and clear spacings from it.
 * Widths and depths start from the section's height or width and subtract cover, stirrup diameters
 * and a stirrup-bend allowance. RowsRequiredForBars finds how many bars of a face's largest size
 * fit across that face and turns this into a row count. CalcD, RebarFitsInBeam and
 * CalculateBarSpacing then stack those rows vertically with BarSpace. No state is kept between
 * calls.
 */
using IXRARIX.Core.Utility;

using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;

namespace IXRARIX.Design.Members.Concrete
{
    public static class ConcreteBeamFitGuide
    {
        /// <summary>
        /// Height less that face's cover, one stirrup diameter and half the stacked rows. Example:
        /// height 24, cover 1.5, stirrup 0.5, and two rows of 1.0 bars with 1.0 between layers make
        /// a 3.0 stack, giving 24 - 1.5 - 0.5 - 1.5 = 20.5.
        /// </summary>
        public static double CalcD(ConcreteBeamSection section, bool bottom, Func<RebarSize, double> horizontalSpacing, Func<RebarSize, double> layerSpacing)
        {
            int? rows = RowsRequiredForBars(section, bottom, horizontalSpacing, out double remainingWidth);

            // If the assertion lets execution continue, rows.Value throws when no row count was
            // found.
            Debugging.AssertCondition(rows.HasValue, "CalcD: Reinforcement does not fit in the Concrete Beam Section");

            double cover = bottom ? section.Cover.Bottom : section.Cover.Top;

            return section.Height - cover - StirrupSpace(section) - 0.5 * BarSpace(section, bottom, layerSpacing, rows.Value);
        }

        public static double DistanceToSideBars(ConcreteBeamSection section)
        {
            if (section.SideBars.Count <= 0) { return 0; }

            return section.Cover.Side + StirrupSpace(section) + 0.5 * section.SideDiameter;
        }

        public static double AvailableBottomDepth(ConcreteBeamSection section)
        {
            return section.Height - section.Cover.Top - section.Cover.Bottom - StirrupSpace(section);
        }

        /// <summary>
        /// Each side loses cover, the stirrup diameter and the bottom bend clear space. Example:
        /// width 12, cover 1.5, stirrup 0.5 and clear space 0.625 give 12 - 2*2.625 = 6.75.
        /// </summary>
        public static double AvailableBottomWidth(ConcreteBeamSection section)
        {
            return section.Width - 2 * (section.Cover.Side + StirrupSpace(section) + StirrupBendClearSpace(section, true));
        }

        /// <summary>
        /// Top bars of a non-rectangular section must also sit inside the slab, so the result is
        /// the smaller of the beam depth and the slab thickness less both covers.
        /// </summary>
        public static double AvailableTopDepth(ConcreteBeamSection section)
        {
            double available = section.Height - section.Cover.Top - section.Cover.Bottom - StirrupSpace(section);

            if (section.Type == ConcreteBeamType.Rectangle) { return available; }

            double slabAvailable = section.SlabThickness - section.Cover.Top - section.Cover.Bottom;

            return Math.Min(available, slabAvailable);
        }

        /// <summary>
        /// Non-rectangular sections spread top bars across EffectiveWidth instead of the web width.
        /// </summary>
        public static double AvailableTopWidth(ConcreteBeamSection section)
        {
            double beamWidth = section.Type == ConcreteBeamType.Rectangle ? section.Width : section.EffectiveWidth;

            return beamWidth - 2 * (section.Cover.Side + StirrupSpace(section) + StirrupBendClearSpace(section, false));
        }

        /// <summary>
        /// Takes the tension face from mu, then picks one of three widths. With no stirrups
        /// anywhere, it is the width less both side covers and that face's largest bar. With
        /// HasStirrups set, it is the width less both side covers and one stirrup diameter.
        /// Otherwise each side also loses a stirrup diameter and StirrupBendSpace.
        /// </summary>
        public static double SpalledWebWidth(ConcreteBeamSection section, double mu)
        {
            bool bottomSpalls = TensionOnBottom(section, mu);

            if (!section.HasStirrupsAnywhere)
            {
                double d = bottomSpalls ? section.MaxBottomDiameter : section.MaxTopDiameter;
                return section.Width - 2 * section.Cover.Side - d;
            }

            if (section.HasStirrups)
            {
                return section.Width - 2 * section.Cover.Side - StirrupSpace(section);
            }

            return section.Width - 2 * (section.Cover.Side + StirrupSpace(section) + StirrupBendSpace(section, bottomSpalls));
        }

        public static double AvailableSideDepth(ConcreteBeamSection section)
        {
            return section.Height - section.Cover.Top - section.Cover.Bottom - (2*StirrupSpace(section));
        }

        /// <summary>
        /// Web rectangle plus the slab overhang beyond the web. Example: height 24, width 12, slab
        /// 6 and flange 48 give 288 + 6*36 = 504.
        /// </summary>
        public static double Agross(ConcreteBeamSection section, bool useEffectiveWidth)
        {
            double effectiveFlangeWidth = useEffectiveWidth ? section.EffectiveWidth : section.FlangeWidth;

            return section.Height * section.Width + section.SlabThickness * (effectiveFlangeWidth - section.Width);
        }

        public static double BarArea(ConcreteBeamSection section, double mu, bool tensionSide)
        {
            if (!tensionSide)
            {
                return TensionOnBottom(section, mu) ? section.TopBarArea : section.BottomBarArea;
            }
            else
            {
                return TensionOnBottom(section, mu) ? section.BottomBarArea : section.TopBarArea;
            }
        }

        /// <summary>
        /// A nonzero mu decides by sign, with positive meaning bottom tension. With zero mu the
        /// face with more bar area is the tension face, and equal areas count as top.
        /// </summary>
        public static bool TensionOnBottom(ConcreteBeamSection section, double mu)
        {
            if (!mu.IsZero())
            {
                return mu > 0;
            }
            return section.TopBarArea < section.BottomBarArea;
        }

        /// <summary>
        /// Tries all bars of the face in one row, dropping one bar per pass until the leftover
        /// width is strictly positive, then returns ceiling(total / bars per row), treating every
        /// bar as the face's largest size. Example: 6 bars of 1.0, spacing 1.5, width 10: 6 bars
        /// need 13.5, 5 need 11.0, and 4 need 8.5 leaving 1.5, so the result is 2 rows and
        /// remainingWidth is 1.5. If even one bar leaves no positive width, null is returned.
        /// </summary>
        public static int? RowsRequiredForBars(ConcreteBeamSection section, bool bottom, Func<RebarSize, double> horizontalSpacing, out double remainingWidth)
        {
            RebarSet maxSet = MakeMaxRebarSet(section, bottom);

            double spaceBetweenBars = horizontalSpacing(maxSet.Size);

            double availableWidth = bottom ? AvailableBottomWidth(section) : AvailableTopWidth(section);

            int fit = maxSet.Count;
            do
            {
                remainingWidth = availableWidth - TotalBarWidth(fit, maxSet.Size) - TotalSpacingWidth(fit, spaceBetweenBars);

                if (remainingWidth > 0) { break; }

                --fit;
            } while (fit > 0);

            if (fit != 0) { return NumberOfGroups(maxSet.Count, fit); }

            return null;
        }

        /// <summary>
        /// Clear spacing of all bars in one row is (width - sum of diameters) / (bars - 1), so
        /// three 1.0 bars in 10 give 3.5. One bar or none gets the whole width, and a non-positive
        /// width or a negative spacing gives null.
        /// </summary>
        public static double? GetBarSpacing(IEnumerable<RebarSet> barSets, double availableWidth)
        {
            if (availableWidth <= 0) { return null; }

            int numberOfCovers = barSets.Sum(set => set.Count);

            if (numberOfCovers <= 1) { return availableWidth; }

            double totalBarWidths = barSets.Sum(set => set.Count * Rebar.RebarDiameter(set.Size));

            double spacing = (availableWidth - totalBarWidths) / (numberOfCovers - 1);

            return spacing >= 0 ? spacing : null;
        }

        public static RebarSize GetMaxBarSize(ConcreteBeamSection section)
        {
            return MoreLinq.Max(ImmutableList<RebarSize>.Empty.Add(section.MaxTopBar).Add(section.MaxBottomBar).Add(section.SideBar), Rebar.CompareBySize);
        }

        public static RebarSize GetMinBarSize(ConcreteBeamSection section)
        {
            return MoreLinq.Min(ImmutableList<RebarSize>.Empty.Add(section.MinTopBar).Add(section.MinBottomBar).Add(section.SideBar), Rebar.CompareBySize);
        }

        /// <summary>
        /// Stack height on one face, sized by its largest bar: rows diameters plus rows - 1 layer
        /// gaps, so 3 rows of 1.0 with 1.0 gaps give 5.0.
        /// </summary>
        public static double BarSpace(ConcreteBeamSection section, bool isBottom, Func<RebarSize, double> layerSpacing, int numberOfRows)
        {
            RebarSize maxSize = isBottom ? section.MaxBottomBar : section.MaxTopBar;
            Func<RebarSize, double> space = bar => numberOfRows * Rebar.RebarDiameter(bar) + (numberOfRows - 1) * layerSpacing(bar);

            return maxSize.Map(space);
        }

        /// <summary>
        /// Returns the top spacing, the bottom spacing and the vertical gap between side-bar
        /// layers, in that order. The list is empty when a face has no row count or the bars
        /// overrun the depth. Horizontal entries use ceiling(total / rows) bars of the largest size
        /// and can be null. The vertical gap splits the leftover depth into side-bar count + 1
        /// gaps.
        /// </summary>
        public static IReadOnlyCollection<double?> CalculateBarSpacing(ConcreteBeamSection section, Func<RebarSize, double> horizontalSpacing, Func<RebarSize, double> layerSpacing)
        {
            int? nTopRows = RowsRequiredForBars(section, false, horizontalSpacing, out double topWidth);
            int? nBottomRows = RowsRequiredForBars(section, true, horizontalSpacing, out double bottomWidth);

            if (!nTopRows.HasValue || !nBottomRows.HasValue)
            {
                return ImmutableList<double?>.Empty;
            }

            double remainingVertSpace = RemainingVerticalSpace(section, layerSpacing, nTopRows.Value, nBottomRows.Value);

            if (remainingVertSpace < 0)
            {
              return ImmutableList<double?>.Empty;
            }

            double? barHorizontalSpacing = GetBarSpacing(
                MoreLinq.SequenceOne(new RebarSet(NumberOfGroups(section.TopBars.Sum(s => s.Count), nTopRows.Value), section.MaxTopBar)),
                AvailableTopWidth(section));

            double? bottomBarHorizontalSpacing = GetBarSpacing(
                MoreLinq.SequenceOne(new RebarSet(NumberOfGroups(section.BottomBars.Sum(s => s.Count), nBottomRows.Value), section.MaxBottomBar)),
                AvailableBottomWidth(section));

            double barVerticalSpacing = remainingVertSpace / (section.SideBars.Count + 1);

            return new List<double?>() { barHorizontalSpacing, bottomBarHorizontalSpacing, barVerticalSpacing };
        }

        private static RebarSet MakeMaxRebarSet(ConcreteBeamSection section, bool bottom)
        {
            RebarSize maxBarSize = bottom ? section.MaxBottomBar : section.MaxTopBar;

            return new RebarSet(
                (bottom ? section.BottomBars : section.TopBars).Sum(set => set.Count),
                maxBarSize);
        }

        /// <summary>
        /// Fits only when four things hold: the row count exists and is within numberOfRowsAllowed,
        /// the rows fit the face's depth, width is left over, and the whole section, both faces and
        /// side bars, passes the vertical check.
        /// </summary>
        public static bool RebarFitsInBeam(ConcreteBeamSection section,
                                           bool bottom,
                                           Func<RebarSize, double> horizontalSpacing,
                                           Func<RebarSize, double> layerSpacing,
                                           int numberOfRowsAllowed)
        {
            double availableDepth = bottom ? AvailableBottomDepth(section) : AvailableTopDepth(section);

            int? rowsRequired = RowsRequiredForBars(section, bottom, horizontalSpacing, out double remainingWidth);

            if (rowsRequired == null || rowsRequired > numberOfRowsAllowed) { return false; }

            return availableDepth - BarSpace(section, bottom, layerSpacing, rowsRequired.Value) >= 0
                && remainingWidth >= 0
                && BarsFitVertically(section, horizontalSpacing, layerSpacing);
        }

        private static bool BarsFitVertically(ConcreteBeamSection section, Func<RebarSize, double> horizontalSpacing, Func<RebarSize, double> layerSpacing)
        {
            int? nTopRows = RowsRequiredForBars(section, false, horizontalSpacing, out double topWidth);
            int? nBottomRows = RowsRequiredForBars(section, true, horizontalSpacing, out double bottomWidth);

            if (!nTopRows.HasValue || !nBottomRows.HasValue) { return false; }

            if (section.SideBars.Count <= 0)
            {
                return BarsFitVertically_NoSideBars(section, horizontalSpacing, layerSpacing, nTopRows.Value, nBottomRows.Value);
            }

            return BarsFitVertically_WithSideBars(section, horizontalSpacing, layerSpacing, nTopRows.Value, nBottomRows.Value);
        }

        /// <summary>
        /// Each of the side-bar count + 1 gaps must reach the largest horizontal spacing among the
        /// top/side, bottom/side and side sizes.
        /// </summary>
        private static bool BarsFitVertically_WithSideBars(ConcreteBeamSection section, Func<RebarSize, double> horizontalSpacing, Func<RebarSize, double> layerSpacing, int topLayerRows, int bottomLayerRows)
        {
            double topSpacing = horizontalSpacing(MoreLinq.Max(MoreLinq.Enumerate(section.MaxTopBar, section.SideBar), Rebar.CompareBySize));
            double bottomSpacing = horizontalSpacing(MoreLinq.Max(MoreLinq.Enumerate(section.MaxBottomBar, section.SideBar), Rebar.CompareBySize));
            double sideSpacing = horizontalSpacing(section.SideBar);

            double barHorizSpace = DoubleUtility.Max(topSpacing, bottomSpacing, sideSpacing);
            double remainingVertSpace = RemainingVerticalSpace(section, layerSpacing, topLayerRows, bottomLayerRows);

            return (remainingVertSpace / (section.SideBars.Count + 1)) >= barHorizSpace;
        }

        /// <summary>
        /// Without side bars, the single gap between the top and bottom stacks must reach the
        /// spacing for the larger of the two faces' largest bars.
        /// </summary>
        private static bool BarsFitVertically_NoSideBars(ConcreteBeamSection section, Func<RebarSize, double> horizontalSpacing, Func<RebarSize, double> layerSpacing, int topLayerRows, int bottomLayerRows)
        {
            double barHorizSpace = horizontalSpacing(MoreLinq.Max(MoreLinq.Enumerate(section.MaxTopBar, section.MaxBottomBar), Rebar.CompareBySize));
            double remainingVertSpace = RemainingVerticalSpace(section, layerSpacing, topLayerRows, bottomLayerRows);

            return remainingVertSpace >= barHorizSpace;
        }

        /// <summary>
        /// Side depth less both stacks and one side-bar diameter per side bar; a negative result
        /// means the bars overrun.
        /// </summary>
        private static double RemainingVerticalSpace(ConcreteBeamSection section, Func<RebarSize, double> layerSpacing, int topLayerRows, int bottomLayerRows)
        {
            double topBarSpace = BarSpace(section, false, layerSpacing, topLayerRows);
            double bottomBarSpace = BarSpace(section, true, layerSpacing, bottomLayerRows);
            double sideBarSpace = section.SideBars.Count * section.SideDiameter;

            return AvailableSideDepth(section) - topBarSpace - sideBarSpace - bottomBarSpace;
        }

        /// <summary>
        /// Example: height 24, covers 1.5, width 12, side cover 1.5 and stirrup 0.5 give 20.5 * 8.5
        /// = 174.25, and Ph gives 2*(20.5 + 8.5) = 58.
        /// </summary>
        public static double Aoh(ConcreteBeamSection section)
        {
            return StirrupHeight(section) * StirrupWidth(section);
        }

        public static double Ph(ConcreteBeamSection section)
        {
            return 2 * (StirrupHeight(section) + StirrupWidth(section));
        }

        private static double StirrupHeight(ConcreteBeamSection section)
        {
            return section.Height - section.Cover.Top - section.Cover.Bottom - section.Stirrup.Diameter;
        }

        private static double StirrupWidth(ConcreteBeamSection section)
        {
            return section.Width - 2 * section.Cover.Side - section.Stirrup.Diameter;
        }

        /// <summary>
        /// Zero when the section has no stirrups anywhere, which drops the stirrup from the width
        /// and depth deductions that call this.
        /// </summary>
        public static double StirrupSpace(ConcreteBeamSection section)
        {
            if (!section.HasStirrupsAnywhere) { return 0.0; }

            return section.Stirrup.Diameter;
        }

        /// <summary>
        /// StirrupWidth is split into legs - 1 gaps, so 8.5 with 3 legs gives 4.25. Fewer than two
        /// legs would make the divisor zero or negative.
        /// </summary>
        public static double StirrupLegSpacing(ConcreteBeamSection section)
        {
            Debugging.AssertCondition(section.Stirrup.Legs > 1, "Concrete Beam Sections are assumed to have at least two stirrup legs.");

            return StirrupWidth(section) / (section.Stirrup.Legs - 1);
        }

        private static double StirrupBendSpace(ConcreteBeamSection section, bool isBottom)
        {
            if (!section.HasStirrupsAnywhere) { return 0; }

            double diameter = isBottom ? section.MaxBottomDiameter : section.MaxTopDiameter;

            return Math.Max(0.5 * ConcreteUtility.MinimumBendDiameter(section.Stirrup.Size), 0.5 * diameter);
        }

        /// <summary>
        /// Half the larger of the stirrup's minimum bend diameter and the face's largest bar, less
        /// half its smallest bar. Example: bend 2.0 and bars of 1.0 and 0.75 give 1.0 - 0.375 =
        /// 0.625.
        /// </summary>
        private static double StirrupBendClearSpace(ConcreteBeamSection section, bool isBottom)
        {
            if (!section.HasStirrupsAnywhere) { return 0; }

            double space = StirrupBendSpace(section, isBottom);

            double bottomDiameter = isBottom ? section.MinBottomDiameter : section.MinTopDiameter;

            return space - 0.5 * bottomDiameter;
        }

        /// <summary>
        /// Ceiling division: 7 bars at 3 per row need 3 rows, and 6 need 2. numberInGroup must be
        /// nonzero.
        /// </summary>
        private static int NumberOfGroups(int total, int numberInGroup)
        {
            if (total % numberInGroup == 0)
                return total / numberInGroup;
            else
                return total / numberInGroup + 1;
        }

        internal static double TotalBarWidth(int numBars, RebarSize size)
        {
            return numBars * Rebar.RebarDiameter(size);
        }

        /// <summary>
        /// n bars in a row leave n - 1 gaps.
        /// </summary>
        internal static double TotalSpacingWidth(int numBars, double barSpacing)
        {
            return (numBars - 1) * barSpacing;
        }
    }
}
