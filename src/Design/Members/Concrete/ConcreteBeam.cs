/*
 * Models a concrete beam as a list of spans along its length, each pairing start and end offsets
 * with a ConcreteBeamSection. The public constructor makes one span per entry of
 * ConcreteEnums.BeamRegions. StartFraction and EndFraction give each span a fixed third of the
 * length, and MakeSection picks that third's bars and stirrup spacing from the parameters. Offset
 * lookups find the span that holds the offset, and whole-beam sizes come from the section at
 * offset 0. The beam is not changed in place: WithEffectiveWidth builds a new one through the
 * private constructor.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;

namespace IXRARIX.Design.Members.Concrete
{
    public
    class ConcreteBeam
    {
        #region Members

        private readonly IReadOnlyList<ConcreteBeamRegion> mBendingRegions;

        #endregion

        #region ctors

        public ConcreteBeam(Data.Shapes.ISection section, Data.Materials.Concrete concrete, double length, ConcreteBeamParameters parameters)
        {
            mBendingRegions = ConcreteEnums.BeamRegions.Select(MakeRegion).ToImmutableList();

            // This local function uses the constructor's section, concrete, length and parameters.
            // With length 12, Left spans 0 to 4, Center 4 to 8 and any other region 8 to 12.
            ConcreteBeamRegion MakeRegion(BeamRegion region)
            {
                double startFraction = StartFraction(region);
                double endFraction = EndFraction(region);
                return new ConcreteBeamRegion(startFraction * length, endFraction * length, MakeSection(region, section, concrete, parameters));
            }
        }

        private ConcreteBeam(IEnumerable<ConcreteBeamRegion> bendingRegions)
        {
            mBendingRegions = bendingRegions.ToImmutableList();
        }

        private static double StartFraction(BeamRegion region)
        {
            switch (region)
            {
                case BeamRegion.Center: return 1.0 / 3;
                case BeamRegion.Left: return 0;
                default: return 2.0 / 3;
            }
        }

        private static double EndFraction(BeamRegion region) 
        {
            switch (region)
            {
                case BeamRegion.Center: return 2.0 / 3;
                case BeamRegion.Left: return 1.0 / 3;
                default: return 1;
            }
        }
        #endregion



        /// <summary>
        /// The comparisons are strict, so an offset exactly on a third falls to the lower region:
        /// on a 12-long beam, 4 is Left and 4.1 is Center. There is no range check, so negative
        /// offsets give Left and offsets past the end give Right.
        /// </summary>
        public BeamRegion GetBeamRegion(double offset)
        {
            double fraction = offset / Length;
            return
                fraction > EndFraction(BeamRegion.Center) ? BeamRegion.Right :
                fraction > EndFraction(BeamRegion.Left) ? BeamRegion.Center :
                BeamRegion.Left;
        }

        /// <summary>
        /// Each region gets the top and bottom continuous bars. Left adds TopLeft, Right adds
        /// TopRight, and Center adds BottomCenter to the bottom. Side bars, Fy, cover and stirrup
        /// are the same for every region; only the spacing differs.
        /// </summary>
        private static ConcreteBeamSection MakeSection(BeamRegion region, Data.Shapes.ISection section, Data.Materials.Concrete concrete, ConcreteBeamParameters parameters)
        {
            List<RebarSet> topRebar = new List<RebarSet>();
            List<RebarSet> bottomRebar = new List<RebarSet>();
            double? spacing;
            switch (region)
            {
                case BeamRegion.Left:
                    topRebar.Add(parameters.Reinforcement.BarSet(BeamBarLocation.TopContinuous));
                    topRebar.Add(parameters.Reinforcement.BarSet(BeamBarLocation.TopLeft));
                    bottomRebar.Add(parameters.Reinforcement.BarSet(BeamBarLocation.BottomContinuous));
                    spacing = parameters.Stirrups.Spacing(BeamRegion.Left);
                    break;
                case BeamRegion.Center:
                    topRebar.Add(parameters.Reinforcement.BarSet(BeamBarLocation.TopContinuous));
                    bottomRebar.Add(parameters.Reinforcement.BarSet(BeamBarLocation.BottomContinuous));
                    bottomRebar.Add(parameters.Reinforcement.BarSet(BeamBarLocation.BottomCenter));
                    spacing = parameters.Stirrups.Spacing(BeamRegion.Center);
                    break;
                default:
                    topRebar.Add(parameters.Reinforcement.BarSet(BeamBarLocation.TopContinuous));
                    topRebar.Add(parameters.Reinforcement.BarSet(BeamBarLocation.TopRight));
                    bottomRebar.Add(parameters.Reinforcement.BarSet(BeamBarLocation.BottomContinuous));
                    spacing = parameters.Stirrups.Spacing(BeamRegion.Right);
                    break;
            }
            return new ConcreteBeamSection(section, concrete, topRebar, bottomRebar, parameters.Reinforcement.BarSet(BeamBarLocation.Side), parameters.Reinforcement.Fy, parameters.Cover, parameters.Stirrups.Stirrup, spacing, parameters.Stirrups.HasStirrupsAnywhere);
        }

        #region Properties

        public IReadOnlyList<ConcreteBeamRegion> BendingRegions => mBendingRegions;

        /// <summary>
        /// Bounds are inclusive, so at a shared boundary the region that comes earliest in
        /// BendingRegions wins. It returns null when no region holds the offset, and GetSection
        /// passes that null on.
        /// </summary>
        public ConcreteBeamRegion GetRegion(double offset)
        {
            return BendingRegions.FirstOrDefault(r => r.XStart <= offset && offset <= r.XEnd);
        }

        public ConcreteBeamSection GetSection(double offset)
        {
            return GetRegion(offset)?.Section;
        }

        public double Length => BendingRegions.Max(r => r.XEnd);

        /// <summary>
        /// Height, Bw, EffectiveWidth and SectionType are read from the section of the region
        /// containing offset 0.
        /// </summary>
        public double Height => GetSection(0).Height;

        public double Bw => GetSection(0).Width;

        public double EffectiveWidth => GetSection(0).EffectiveWidth;

        public ConcreteBeamType SectionType => GetSection(0).Type;

        /// <summary>
        /// Rebuilds each region with the same span and the new effective width, leaving this beam
        /// unchanged.
        /// </summary>
        public ConcreteBeam WithEffectiveWidth(double ew) =>
            new ConcreteBeam(BendingRegions.Select(region => region.WithEffectiveWidth(ew)));

        #endregion

    }
}
