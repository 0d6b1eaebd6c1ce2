/*
 * Holds one span of a concrete beam, from XStart to XEnd, with the section that applies across it.
 * Changes return a new region rather than altering this one, and PrintSpan formats both ends in
 * the large length unit.
 */
namespace IXRARIX.Design.Members.Concrete
{
    public
    class ConcreteBeamRegion
    {
        private readonly double xStart;
        private readonly double xEnd;
        private readonly ConcreteBeamSection section;

        public double XStart => xStart;

        public double XEnd => xEnd;

        public ConcreteBeamSection Section => section;

        public ConcreteBeamRegion(double xStart, double xEnd, ConcreteBeamSection section)
        {
            this.xStart = xStart;
            this.xEnd = xEnd;
            this.section = section;
        }

        /// <summary>
        /// Keeps the span and swaps in the section's effective-width copy.
        /// </summary>
        public ConcreteBeamRegion WithEffectiveWidth(double effectiveWidth) =>
            WithSection(Section.WithEffectiveWidth(effectiveWidth));

        public ConcreteBeamRegion WithSection(ConcreteBeamSection section) =>
            new ConcreteBeamRegion(XStart, XEnd, section);

        public string PrintSpan => PrintOffset(XStart) + " to " + PrintOffset(XEnd);

        private static string PrintOffset(double value) =>
            Core.Units.Unit.show(Core.Units.ETUnit.LENGTH_LARGE_UNIT, value, Core.Units.ETUnitFormat.NICE_UNIT, -1, Core.Units.ETShowUnit.SHOW_UNIT);
    }
}
