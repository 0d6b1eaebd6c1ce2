/*
 * Computes the flexural strength of a steel beam acting compositely with a concrete slab. CalcCc
 * sizes the slab compression force from a Whitney stress block and returns it with its block
 * depth. MnComposite takes that force and a block depth and picks one of two moment formulas,
 * depending on whether the force equals full steel yield.
 */
using IXRARIX.Core.Utility;
using System;
using System.Linq;

namespace IXRARIX.Design.Members.Steel 
{
    public static class CompositeUtility 
    {
        public static (double Cc, double yCc) CalcCc(SteelShape shape, double fc, double Qn, double bE, double teff)
        {
            // get the N.A. depth
            double a = WhitneyStressBlock(shape, fc, bE, teff);

            double capacity_concrete = 0.85 * fc * bE * a;
            double capacity_steel = shape.Fy * shape.Area;

            // The governing force is the least of the three, e.g. concrete 500, steel 400, Qn 300
            // gives Cc = 300.
            double Cc = new double[] { capacity_concrete, capacity_steel, Qn }.Min();

            double yCc = Cc / (0.85 * fc * bE);

            return (Cc, yCc);
        }

        public static double MnComposite(SteelShape shape, CompositeBeamParameters cb, double Cc, double a)
        {
            // Cc equal to full steel yield means all the steel is in tension and the neutral axis
            // lies in the slab.
            bool isNAConcrete = DoubleUtility.Equals(Cc, shape.Area * shape.Fy);

            if (isNAConcrete)
                return MnCompositeNAConcrete(shape, cb, a);
            else
                return MnCompositeNASteel(shape, cb, Cc, a);

        }
        private static double MnCompositeNAConcrete(SteelShape shape, CompositeBeamParameters cb, double a)
        {
            // Steel yield force times the lever arm from the steel mid-depth to the centre of the
            // stress block, a/2 below the slab top.
            return shape.Area * shape.Fy * (shape.Depth / 2 + cb.SlabThickness - a / 2);
        }
        private static double MnCompositeNASteel(SteelShape shape, CompositeBeamParameters cb, double Cc, double a)
        {
            double cTotalSteel = shape.Area * shape.Fy;
            // Equilibrium: Cc + cSteel = AsFy − cSteel, e.g. AsFy 1000, Cc 600 gives cSteel 200
            // and tSteel 800.
            double cSteel = (cTotalSteel - Cc) / 2;
            double tSteel = cTotalSteel - cSteel; // tension steel

            double cTopFlange = shape.Width * shape.Tf;
            double cWeb = (shape.Depth - 2 * shape.k) * shape.Tw;
            double webDepthInside = shape.k - shape.Tf;
            double cBottomFlange = Math.Max((shape.Area - 2 * cTopFlange - cWeb) / 2, 0);
            double bottomFlangeWidth = webDepthInside.IsZero() ? 0 : cBottomFlange / webDepthInside;

            // Steel compression fills the top flange first, then the cBottomFlange region, then
            // the rest.
            double cSteelInTopFlange = Math.Min(cSteel, cTopFlange * shape.Fy);
            double cSteelInWeb = Math.Max(Math.Min(cSteel - cTopFlange * shape.Fy, cBottomFlange * shape.Fy), 0);
            double cSteelInBottomFlange = Math.Max(cSteel - (cTopFlange + cBottomFlange) * shape.Fy, 0);

            double yCSteelInTopFlange = cSteelInTopFlange / (shape.Width * shape.Fy);
            double yCSteelInWeb = bottomFlangeWidth.IsZero() ? 0 : cSteelInWeb / (bottomFlangeWidth * shape.Fy);
            double yCSteelInBottomFlange = cSteelInBottomFlange / (shape.Tw * shape.Fy);

            double aSteelInTopFlange = cSteelInTopFlange / shape.Fy;
            double aSteelInWeb = cSteelInWeb / shape.Fy;
            double aSteelInBottomFlange = cSteelInBottomFlange / shape.Fy;

            // moment arm from top of steel (top of top flange) to CNSteel
            double yConcrete = cb.SlabThickness - a / 2;
            double yCSteelNA = yCSteelInTopFlange / 2;
            double yCSteelInWebNA = shape.Tf + yCSteelInWeb / 2;
            double yCSteelInBottomFlangeNA = shape.Tf + webDepthInside + yCSteelInBottomFlange / 2;

            // The tension centroid is the whole section's first moment minus the compressed parts'
            // moments, divided by the remaining area.
            double yCSteel = (shape.Area * shape.Depth / 2 - aSteelInTopFlange * yCSteelNA - aSteelInWeb * yCSteelInWebNA
                - aSteelInBottomFlange * yCSteelInBottomFlangeNA) / (shape.Area - aSteelInTopFlange - aSteelInWeb - aSteelInBottomFlange);

            // Moments are taken about the top of the steel.
            return tSteel * yCSteel + Cc * yConcrete - cSteelInTopFlange * yCSteelNA - cSteelInWeb * yCSteelInWebNA - cSteelInBottomFlange * yCSteelInBottomFlangeNA;
        }

        private static double WhitneyStressBlock(SteelShape shape, double Fc, double be, double teff)
        {
            if (be <= 0)
                return 0;
            // The depth needed to balance full steel yield, capped at teff.
            double a = shape.Area * shape.Fy / (0.85 * Fc * be);

            return Math.Min(a, teff);
        }
    }
}
