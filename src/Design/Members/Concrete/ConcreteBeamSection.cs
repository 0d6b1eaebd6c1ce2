/*
 * Builds an immutable concrete beam cross-section from a shape, a material, top, bottom and side
 * reinforcement, a yield stress, a cover and stirrups. The public constructor checks these inputs
 * in a fixed order and throws IXRARIXException at the first failure. It then maps the shape to a
 * ConcreteBeamType with height, web width, flange width and slab thickness. ValidateShape runs
 * that constructor with minimal bars and small covers, so mainly the shape can fail. Bar sizes,
 * diameters, areas and text are recomputed from the stored sequences on every read.
 * WithEffectiveWidth copies through a private constructor that skips all checks.
 */
using IXRARIX.Core.Utility;
using IXRARIX.Data.Materials;
using JetBrains.Annotations;
using System;
using System.Collections.Generic;
using System.Linq;
using IXRARIX.Data.Shapes;
using IXRARIX.Core.Units;


namespace IXRARIX.Design.Members.Concrete
{
    // MoreLinq's MaxBy, MinBy, Max and Min rather than System.Linq's
    using IXRARIX.Core.Utility;
    using Concrete = IXRARIX.Data.Materials.Concrete;

    public partial class ConcreteBeamSection
    {
        /// <summary>
        /// Cover of 0.25 on top, bottom and side, used by ValidateShape so that cover rarely
        /// decides whether a shape passes.
        /// </summary>
        private static readonly ConcreteBeamCover TINY = ConcreteBeamCover.Default.WithBottom(0.25
            ).WithSide(0.25).WithTop(0.25);

        /// <summary>
        /// Returns null when the shape is accepted, otherwise the exception message. The trial beam
        /// has two REBAR_3 bars top and bottom, empty side bars, Fy of 60, no stirrup spacing and
        /// the has-stirrups flag false.
        /// </summary>
        public static string ValidateShape([NotNull] ISection section)
        {
            try { 
                // The instance is discarded; only the constructor's checks matter. The cover and
                // fit checks still run with TINY, so a shape 0.5 wide or narrower fails the
                // side-cover test.
                var _ = new ConcreteBeamSection(section, Concrete.Default, new List<RebarSet>
                    {
                        new RebarSet(2, RebarSize.REBAR_3)
                    }, new List<RebarSet>
                    {
                        new RebarSet(2, RebarSize.REBAR_3)
                    }, RebarSet.Empty, 60, TINY, Stirrup.Default, null, false);
                return null;
            }
            catch (IXRARIXException ex)
            {
                // Only IXRARIXException is turned into a message; other exceptions still propagate
                // to the caller.
                return ex.Message;
            }
        }

        /// <summary>
        /// Throws IXRARIXException when the bars, material, cover, stirrup, Fy, stirrup spacing or
        /// shape are not usable. The sequences are stored as given, not copied.
        /// </summary>
        public ConcreteBeamSection([NotNull] ISection section, [NotNull] Concrete concrete, [NotNull] 
            IEnumerable<RebarSet> topBars, [NotNull] IEnumerable<RebarSet> bottomBars, 
            [NotNull] RebarSet sideBars, double mainFy, [NotNull] ConcreteBeamCover cover, [NotNull] 
            Stirrup stirrup, double? stirrupSpacing, bool hasStirrupsAnywhere)
        {
            Debugging.AssertObject(concrete, "Material sent to ConcreteBeamSecion");
            Debugging.AssertObject(topBars, "Top RebarSet sent to ConcreteBeamSection");
            Debugging.AssertObject(bottomBars, "Bottom RebarSet sent to ConcreteBeamSection");
            Debugging.AssertObject(sideBars, "Side RebarSet sent to ConcreteBeamSection");
            Debugging.AssertObject(cover, "ConcreteBeamCover sent to ConcreteBeamSection");
            Debugging.AssertObject(stirrup, "Stirrup object sent to ConcreteBeamSection");

            // An empty sequence, or one whose sets all have Count 0, fails here. Passing this and
            // the next check also keeps MaxBarSize and MinBarSize from throwing later.
            if (!topBars.Any(b => b.Count > 0))
            {
                throw new IXRARIXException("Concrete beams must have at least one top bar " +
                                       "in each beam region.");
            }
            if (!bottomBars.Any(b => b.Count > 0))
            {
                throw new IXRARIXException("Concrete beams must have at least one bottom bar " +
                                       "in each beam region.");
            }
            // IsValid returns null when the material is usable, otherwise the message that is
            // thrown.
            if (concrete.IsValid() != null)
            {
                throw new IXRARIXException(concrete.IsValid());
            }
            if (sideBars.Error != null)
            {
                throw new IXRARIXException(sideBars.Error);
            }
            if (cover.Error != null)
            {
                throw new IXRARIXException(cover.Error);
            }
            if (stirrup.Error != null) 
            {
                throw new IXRARIXException(stirrup.Error);
            }
            if (mainFy <= 0)
            {
                throw new IXRARIXException("Longitudinal steel yield stress, Fy, must be positive.");
            }
            // A null spacing compares false here, so null passes and means no stirrups in this
            // section.
            if (stirrupSpacing <= 0)
            {
                throw new IXRARIXException("If beam shear reinforcement (stirrups) are present, their spacing must be positive.");
            }
            // A spacing requires the flag to be true. The flag may still be true with a null
            // spacing, since it describes the whole member.
            if (stirrupSpacing.HasValue)
            {
                Debugging.AssertCondition(hasStirrupsAnywhere, "Mismatch between stirrup spacing and has stirrups flag.");
            }

            // Stored before the shape branch because TopBarArea and the diameter properties used
            // below read these properties.
            this.Concrete = concrete;
            this.TopBars = topBars;
            this.BottomBars = bottomBars;
            this.SideBars = sideBars;
            this.Fy = mainFy;
            this.Cover = cover;
            this.Stirrup = stirrup;
            this.StirrupSpacing = stirrupSpacing;
            this.HasStirrupsAnywhere = hasStirrupsAnywhere;

            // Tee is tested first, then spandrel, then rectangle, so a section matching more than
            // one interface takes the first match.
            if (section is ITee i)
            {
                this.Type = ConcreteBeamType.Tee;
                Height = i.Depth;
                Width = i.WebThickness;
                SlabThickness = i.FlangeThickness;         
                // The effective width starts at the full flange width; only WithEffectiveWidth
                // makes it differ.
                EffectiveWidth = FlangeWidth = i.Width;
            }
            else if (section is ISpandrel s)
            {
                this.Type = ConcreteBeamType.Spandrel;
                Height = s.Depth;
                Width = s.WebThickness;
                SlabThickness = s.FlangeThickness;
                EffectiveWidth = FlangeWidth = s.Width;
            }
            else if (section is IRectangle r)
            {
                this.Type = ConcreteBeamType.Rectangle;
                Height = r.Depth;
                Width = r.Width;
                SlabThickness = 0; // not used.
                EffectiveWidth = FlangeWidth = r.Width;
            }
            else
            {
                throw new IXRARIXException("Invalid cross-section for concrete design.");
            }

            // For a width of 12, a side cover of 6 fails and 5.9 passes.
            if (cover.Side >= Width / 2)
            {
                throw new IXRARIXException("Side cover must be less than half of the beam width.");
            }

            // A zero bar area gives a zero diameter in the fit check.
            var topDiameter = TopBarArea > 0 ? MaxTopDiameter : 0;
            var bottomDiameter = BottomBarArea > 0 ? MaxBottomDiameter : 0;

            // Only the covers and the largest top and bottom bar diameters are summed; stirrup
            // size and side bars are not counted. Height 18 with covers of 2 and 2 and diameters
            // of 1 and 1 gives 6, which passes; the check fails once the sum reaches the height.
            if (cover.Top + cover.Bottom + topDiameter + bottomDiameter >= Height)
            {
                throw new IXRARIXException("Rebar does not fit in the cross-section with the specified top and bottom cover.");
            }
        }

        /// <summary>
        /// Only for use by the clone function.
        /// </summary>
        private ConcreteBeamSection([NotNull] Concrete concrete, [NotNull] IEnumerable<RebarSet> topBars, 
            [NotNull] IEnumerable<RebarSet> bottomBars, [NotNull] RebarSet sideBars, double mainFy, [NotNull] ConcreteBeamCover cover, [NotNull] 
            Stirrup stirrup, double? stirrupSpacing, bool hasStirrupsAnywhere, [NotNull] ConcreteBeamType type, 
            double height, double width, double effectiveWidth, double slabThickness, double flangeWidth)
        {
            // Nothing is checked here, so the caller must pass values taken from an instance that
            // already passed the public constructor.
            this.Concrete = concrete;
            this.TopBars = topBars;
            this.BottomBars = bottomBars;
            this.SideBars = sideBars;
            this.Fy = mainFy;
            this.Cover = cover;
            this.Stirrup = stirrup;
            this.StirrupSpacing = stirrupSpacing;
            this.HasStirrupsAnywhere = hasStirrupsAnywhere;

            this.Type = type;
            this.Height = height;
            this.Width = width;
            this.EffectiveWidth = effectiveWidth;
            this.FlangeWidth = flangeWidth;
            this.SlabThickness = slabThickness;
        }

        public Concrete Concrete { get; }
        public IEnumerable<RebarSet> TopBars { get; }
        public IEnumerable<RebarSet> BottomBars { get; }
        public RebarSet SideBars { get; }
        public double Fy { get; }
        public ConcreteBeamCover Cover { get; }
        public Stirrup Stirrup { get; }
        public double? StirrupSpacing { get; }
        public bool HasStirrupsAnywhere { get; } // At least one stirrup region in the member has stirrups - for purposes of out of phase factor
        public ConcreteBeamType Type { get; }
        public double Height { get; }
        public double Width { get; }
        public double FlangeWidth { get; }
        public double EffectiveWidth { get; }
        public double SlabThickness { get; }

        /// <summary>
        /// Only sets with Count greater than 0 appear, joined with ", ".
        /// </summary>
        public string TopBarText => string.Join(", ", BarSetText(TopBars));  
        public string BottomBarText => string.Join(", ", BarSetText(BottomBars));
        public string StirrupText => GetStirrupText(StirrupSpacing, this.Stirrup); 

        /// <summary>
        /// A null spacing gives "None". Otherwise it gives the stirrup size name, the spacing in
        /// small length units, "o.c." and then Closed or Open in parentheses.
        /// </summary>
        public static string GetStirrupText(double? spacing, Stirrup stirrup)
        {
            if (!spacing.HasValue) return "None";
            var type = stirrup.AreClosed ? "Closed" : "Open";
            var str = Unit.show(ETUnit.LENGTH_SMALL_UNIT, 
                spacing.Value, ETUnitFormat.NICE_UNIT, -1, ETShowUnit.SHOW_UNIT);
            return Rebar.RebarSizeName(stirrup.Size) + " @ " + str + " o.c. (" + type + ")";
        }

        /// <summary>
        /// Each remaining set is rendered with Text(false).
        /// </summary>
        private static IEnumerable<string> BarSetText(IEnumerable<RebarSet> barSet)
        {
            return barSet.Where(b => b.Count > 0).Select(set => set.Text(false));
        }

        /// <summary>
        /// Recomputed on every access; each throws IXRARIXException when no set in the sequence has
        /// bars.
        /// </summary>
        public RebarSize MaxTopBar => MaxBarSize(TopBars);
        public RebarSize MaxBottomBar => MaxBarSize(BottomBars);
        public double MaxTopDiameter => Rebar.RebarDiameter(MaxTopBar);
        public double MaxBottomDiameter => Rebar.RebarDiameter(MaxBottomBar);

        public RebarSize MinTopBar => MinBarSize(TopBars);
        public RebarSize MinBottomBar => MinBarSize(BottomBars);

        public RebarSize SideBar => SideBars.Size;
        public double SideDiameter => Rebar.RebarDiameter(SideBar);

        public double MinTopDiameter => Rebar.RebarDiameter(MinTopBar);
        public double MinBottomDiameter => Rebar.RebarDiameter(MinBottomBar);

        public double TopBarArea => BarArea(TopBars);
        public double BottomBarArea => BarArea(BottomBars);

        /// <summary>
        /// Based on the spacing, not on HasStirrupsAnywhere, so it can be false while the
        /// member-wide flag is true.
        /// </summary>
        public bool HasStirrups => StirrupSpacing.HasValue;

        /// <summary>
        /// Returns a new section and leaves this one unchanged. The rectangle assertion runs
        /// through Debugging, and the copy is still made for a rectangle.
        /// </summary>
        public ConcreteBeamSection WithEffectiveWidth(double effectiveWidth)
        {
            Debugging.AssertCondition(this.Type != ConcreteBeamType.Rectangle, "why set an effective flange width on a rectangle?");
            // Every other value is carried over from this instance, so none of the public
            // constructor's checks are repeated.
            return new ConcreteBeamSection(this.Concrete, this.TopBars, this.BottomBars, this.SideBars, 
                this.Fy, this.Cover, this.Stirrup, this.StirrupSpacing, this.HasStirrupsAnywhere, this.Type, 
                this.Height, this.Width, effectiveWidth, this.SlabThickness, this.FlangeWidth);
        }

        private static RebarSize MaxBarSize(IEnumerable<RebarSet> barSet)
        {
            if (barSet == null)
            {
                throw new IXRARIXException("RebarSet is null.");
            }
            if (!barSet.Any(bars => bars.Count > 0))
            {
                throw new IXRARIXException("No bars exist in the RebarSet");
            }
            // Sets with Count 0 are ignored, and the largest size is chosen by
            // Rebar.CompareBySize.
            return barSet.Where(bars => bars.Count > 0).Select(bars => bars.Size).Max(Rebar.CompareBySize);
        }
        private static RebarSize MinBarSize(IEnumerable<RebarSet> barSet)
        {
            if (barSet == null)
            {
                throw new IXRARIXException("RebarSet is null.");
            }
            if (!barSet.Any(bars => bars.Count > 0))
            {
                throw new IXRARIXException("No bars exist in the RebarSet");
            }
            // Mirrors MaxBarSize but picks the smallest size among sets with bars.
            return barSet.Where(bars => bars.Count > 0).Select(bars => bars.Size).Min(Rebar.CompareBySize);
        }

        private static double BarArea(IEnumerable<RebarSet> barSets)
        {
            // A null sequence gives 0 here, while MaxBarSize and MinBarSize throw on null. All
            // sets are summed, including those with Count 0.
            return barSets?.Sum(set => set.Area) ?? 0;
        }
    }
}
