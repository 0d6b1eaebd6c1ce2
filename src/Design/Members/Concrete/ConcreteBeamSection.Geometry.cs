/*
 * Gives the concrete beam section its geometry and rebar queries by forwarding each call to a
 * static helper, with the section itself as the first argument. Every result comes from that
 * helper, and this partial adds no state or logic of its own. Callers that need a depth or a fit
 * test supply their spacing rules as functions of bar size.
 */
using System;
using IXRARIX.Core.Utility;
using IXRARIX.Design.Members.Model;

namespace IXRARIX.Design.Members.Concrete
{
    /// <summary>
    /// The section's geometry queries, worked out by ConcreteBeamFitGuide.
    /// </summary>
    public partial class ConcreteBeamSection
    {
        /// <summary>
        /// The helper evaluates the spacing functions per bar size, so callers can vary the
        /// clearance with the bar chosen.
        /// </summary>
        public double CalcD(bool bottom, Func<RebarSize, double> horizontalSpacing, Func<RebarSize, double> layerSpacing)
            => ConcreteBeamFitGuide.CalcD(this, bottom, horizontalSpacing, layerSpacing);

        public bool TensionOnBottom(double mu) => ConcreteBeamFitGuide.TensionOnBottom(this, mu);

        public double BarArea(double mu, bool tensionSide) => ConcreteBeamFitGuide.BarArea(this, mu, tensionSide);

        public double Agross(bool useEffectiveWidth) => ConcreteBeamFitGuide.Agross(this, useEffectiveWidth);

        public double Aoh() => ConcreteBeamFitGuide.Aoh(this);

        public double Ph() => ConcreteBeamFitGuide.Ph(this);

        public RebarSize GetMaxBarSize() => ConcreteBeamFitGuide.GetMaxBarSize(this);

        public RebarSize GetMinBarSize() => ConcreteBeamFitGuide.GetMinBarSize(this);

        public double StirrupLegSpacing() => ConcreteBeamFitGuide.StirrupLegSpacing(this);

        /// <summary>
        /// Takes the same spacing functions as CalcD, plus a cap on the number of rows.
        /// </summary>
        public bool RebarFitsInBeam(bool bottom, Func<RebarSize, double> horizontalSpacing, Func<RebarSize, double> layerSpacing, int numberOfRowsAllowed)
            => ConcreteBeamFitGuide.RebarFitsInBeam(this, bottom, horizontalSpacing, layerSpacing, numberOfRowsAllowed);
    }
}
