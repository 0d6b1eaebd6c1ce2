/*
 * Holds the inputs and results of a CFS design check in three immutable data classes: CFSForces
 * carries the loads of one case, CFSParameters the global factors, lengths and limits, and
 * CFSMemberUnity the per-check ratios with their warnings and trace text. Each class takes every
 * value through its constructor and exposes it through get-only properties, so an instance cannot
 * change after it is built. Nothing is validated or computed here except the offset applied to
 * Spec.
 */
#region Usings

using IXRARIX.Data.Shapes.Database.Builders;
using IXRARIX.Data.Shapes.Parametric;
using IXRARIX.Core;
using IXRARIX.Core.Utility;

#endregion

namespace IXRARIX.Data.Shapes.Database
{
    /// <summary>
    /// Loads for design checks
    /// </summary>
    public class CFSForces
    {
        /// <summary>
        /// Stores the seven values unchanged, without checks on sign, range or NaN.
        /// </summary>
        public CFSForces( double dx, double dy, double mx, double my, double p, double vx, double vy )
        {
            Dx = dx;
            Dy = dy;
            Mx = mx;
            My = my;
            P  = p;
            Vx = vx;
            Vy = vy;
        }

        public double Dx { get; }
        public double Dy { get; }
        public double Mx { get; }
        public double My { get; }
        public double P { get; }
        public double Vx { get; }
        public double Vy { get; }
    }

    /// <summary>
    /// Global design parameters
    /// </summary>
    public class CFSParameters
    {
        /// <summary>
        /// Every argument is copied to its property unchanged except spec; bracedFlange and spec
        /// arrive as integers and are not checked against any range here.
        /// </summary>
        public CFSParameters( double cbx,    double cby,       double cmx,    double cmy,    double dxMax,  double dyMax,    double eccX,
                              double eccY,  double kf,        double kx,     double ky,     double kt,     double lx,       double ly,
                              double lt,    double lm,        double mxMax,  double myMax,  int    bracedFlange, double r,
                              int    spec,  bool elasticBuckling, bool pdelta )
        {
            Cbx          = cbx;
            Cby          = cby;
            Cmx          = cmx;
            Cmy          = cmy;
            DxMax        = dxMax;
            DyMax        = dyMax;
            // eccX and eccY are stored under the lower-case properties ex and ey, so readers must
            // use those names rather than the argument names.
            ex           = eccX;
            ey           = eccY;
            Kf           = kf;
            Kx           = kx;
            Ky           = ky;
            Kt           = kt;
            Lx           = lx;
            Ly           = ly;
            Lt           = lt;
            Lm           = lm;
            MxMax        = mxMax;
            MyMax        = myMax;
            BracedFlange = bracedFlange;
            R            = r;
            // Spec holds the argument shifted by 17, not the value passed: spec 0 is stored as 17
            // and spec 3 as 20. Code comparing Spec must use the shifted numbering, and passing
            // the stored value back into this constructor would shift it a second time.
            Spec         = spec + 17;
            ElasticBuckling = elasticBuckling;
            Pdelta          = pdelta;
        }

        public double   Cbx   { get; }
        public double   Cby   { get; }
        public double   Cmx   { get; }
        public double   Cmy   { get; }
        public double   DxMax { get; }
        public double   DyMax { get; }
        public double   ex    { get; }
        public double   ey    { get; }
        public double   Kf    { get; }
        public double   Kx    { get; }
        public double   Ky    { get; }
        public double   Kt    { get; }
        public double   Lx    { get; }
        public double   Ly    { get; }
        public double   Lt    { get; }
        public double   Lm    { get; }
        public double   MxMax { get; }
        public double   MyMax { get; }

        public int BracedFlange { get; }

        public double R { get; }
        public int Spec { get; }

        public bool ElasticBuckling { get; }

        public bool Pdelta { get; }
    }

    /// <summary>
    /// Results of a single CFS design check.
    /// </summary>
    public class CFSMemberUnity
    {
        /// <summary>
        /// Assigns each ratio as given. The warnings list reference is kept rather than copied, so
        /// later changes made through the caller's list show through Warnings, and no null check is
        /// made on warnings or trace.
        /// </summary>
        public CFSMemberUnity( double p,       double vx,   double vy,    double mx,     double my,     double dx,
                               double dy,      double mxVy, double myVx,  double pMxMy1, double pMxMy2,
                               System.Collections.Generic.IReadOnlyList<string> warnings, string trace )
        {
            P        = p;
            Vx       = vx;
            Vy       = vy;
            Mx       = mx;
            My       = my;
            Dx       = dx;
            Dy       = dy;
            MxVy     = mxVy;
            MyVx     = myVx;
            PMxMy1   = pMxMy1;
            PMxMy2   = pMxMy2;
            Warnings = warnings;
            Trace    = trace;
        }

        public double P { get; }
        public double Vx { get; }
        public double Vy { get; }
        public double Mx { get; }
        public double My { get; }
        public double Dx { get; }
        public double Dy { get; }
        public double MxVy { get; }
        public double MyVx { get; }
        public double PMxMy1 { get; }
        public double PMxMy2 { get; }

        /// <summary>
        /// Messages produced during the member-unity check.
        /// </summary>
        public System.Collections.Generic.IReadOnlyList<string> Warnings { get; }

        /// <summary>
        /// Detailed trace of the member-unity evaluation.
        /// </summary>
        public string Trace { get; }

    }
}
