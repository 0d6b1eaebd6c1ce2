/*
 * Holds the design values of a hardwood glulam beam graded in the strong (x) and weak (y)
 * directions, and checks and compares them. Each constructor sets every field and then calls
 * IsValid, throwing IXRARIXException with the first problem found, so no invalid instance is ever
 * returned. A shared Default instance is built once from the parameterless constructor. ShortName
 * and Path build display text from the combination symbol and grading kind, and IsSameMaterial
 * compares the base values first, then every field here.
 */
using IXRARIX.Core.Utility;
using IXRARIX.Data.Materials.Builders;
using System;
using System.ComponentModel;

namespace IXRARIX.Data.Materials
{
    /// <summary>
    /// A glulam manufactured in the United States from hardwood laminations,
    /// where the primary direction of loading is perpendicular to the direction of the laminations, and
    /// is thus considered to be a beam.
    /// </summary>
    [DisplayName("Glulam Hardwood Bending")]
    public class GlulamHardwoodBending : Glulam, IGlulamHardwoodBending
    {
        /// <summary>
        /// Built once by the static constructor and handed out by Default; every caller of Default
        /// gets this same object.
        /// </summary>
        private static readonly GlulamHardwoodBending defaultGlulamHardwoodBending;

        private readonly string comboSymbol;
        private readonly double fbxplus;
        private readonly double fbxminus;
        private readonly double fcpx;
        private readonly double fvx;
        /// <summary>
        /// The base class is given this same value as its E in both constructors, so Ex and the
        /// inherited E start out equal.
        /// </summary>
        private readonly double ex;
        private readonly double exmin;
        private readonly double fby;
        private readonly double fcpy;
        private readonly double fvy;
        private readonly double ey;
        private readonly double eymin;
        private readonly double fc;
        /// <summary>
        /// Chooses the ShortName suffix: true gives "Visually Graded", false gives "E-Rated".
        /// </summary>
        private readonly bool isVisual;

        /// <summary>
        /// This runs the parameterless constructor and its validation once, before the first use of
        /// the type; an exception here surfaces as a TypeInitializationException.
        /// </summary>
        static GlulamHardwoodBending()
        {
            defaultGlulamHardwoodBending = new GlulamHardwoodBending();
        }

        /// <param name="alpha">in/in/F</param>
        /// <param name="gamma">lb/in3</param>
        /// <param name="fbxplus">psi</param>
        /// <param name="fbxminus">psi</param>
        /// <param name="fcpx">psi</param>
        /// <param name="fvx">psi</param>
        /// <param name="ex">psi</param>
        /// <param name="exmin">psi</param>
        /// <param name="fby">psi</param>
        /// <param name="fcpy">psi</param>
        /// <param name="fvy">psi</param>
        /// <param name="ey">psi</param>
        /// <param name="eymin">psi</param>
        /// <param name="fc">psi</param>
        public GlulamHardwoodBending(string comboSymbol, bool isVisual, double nu, double alpha, double gamma,
            double fbxplus, double fbxminus, double fcpx, double fvx, double ex, double exmin,
            double fby, double fcpy, double fvy, double ey, double eymin,
            double ft, double fc,
            bool isCustom)
            : base(ex, nu, alpha, gamma, ft, isCustom)
        {
            // Every field must be assigned before the IsValid call below, because IsValid reads
            // them through the properties; fields left unassigned would be null or 0.0 and fail
            // the checks.
            this.comboSymbol = comboSymbol;

            this.fbxplus = fbxplus;
            this.fbxminus = fbxminus;
            this.fcpx = fcpx;
            this.fvx = fvx;
            this.ex = ex;
            this.exmin = exmin;
            this.fby = fby;
            this.fcpy = fcpy;
            this.fvy = fvy;
            this.ey = ey;
            this.eymin = eymin;
            this.fc = fc;
            this.isVisual = isVisual;

            // IsValid is virtual, so a subclass override also runs here, before that subclass's
            // own constructor body.
            string prob = IsValid();
            if (prob != null)
            {
                throw new IXRARIXException(prob);
            }
        }

        public static GlulamHardwoodBending Default
        {
            get { return defaultGlulamHardwoodBending; }
        }

        /// <summary>
        /// Supplies the values behind Default; ex is 1500, the same as the E handed to the base,
        /// and the minima (780 and 670) do not exceed Ex (1500) and Ey (1300), so the IsValid range
        /// checks pass.
        /// </summary>
        public GlulamHardwoodBending()
            : base(1500.0, 0.362, 0.000002, 0.000023, 0.875, false)
        {
            this.comboSymbol = "16F-V2";

            this.fbxplus = 1.6;
            this.fbxminus = 0.80;
            this.fcpx = 0.835;
            this.fvx = 0.20;
            this.ex = 1500;
            this.exmin = 780;
            this.fby = 1.7;
            this.fcpy = 0.835;
            this.fvy = 0.175;
            this.ey = 1300;
            this.eymin = 670;
            this.fc = 1.25;
            this.isVisual = true;

            string prob = IsValid();
            if (prob != null)
            {
                throw new IXRARIXException(prob);
            }
        }

        /// <summary>
        /// Returns a builder seeded from this instance, since every field here is readonly.
        /// </summary>
        public override MaterialBuilder ToBuilder()
        {
            return new GlulamHardwoodBendingBuilder(this);
        }

        /// <summary>
        /// Gets the combination symbol for this Glulam member.
        /// </summary>
        public string CombinationSymbol
        {
            get { return comboSymbol; }
        }

        public bool IsVisual
        {
            get { return isVisual; }
        }

        /// <summary>
        /// psi, strong direction
        /// </summary>
        public double Fbxplus
        {
            get { return fbxplus; }
        }

        /// <summary>
        /// psi, strong direction
        /// </summary>
        public double Fbxminus
        {
            get { return fbxminus; }
        }

        /// <summary>
        /// psi, strong direction, loaded perpendicular to wide face of laminations
        /// </summary>
        public double Fcpx
        {
            get { return fcpx; }
        }

        /// <summary>
        /// psi, strong direction
        /// </summary>
        public double Fvx
        {
            get { return fvx; }
        }

        /// <summary>
        /// psi
        /// </summary>
        public double Ex
        {
            get { return ex; }
        }

        /// <summary>
        /// psi, strong direction
        /// </summary>
        public double Exmin
        {
            get { return exmin; }
        }

        /// <summary>
        /// psi, weak direction
        /// </summary>
        public double Fby
        {
            get { return fby; }
        }

        /// <summary>
        /// psi, weak direction, loaded perpendicular to narrow face of laminations
        /// </summary>
        public double Fcpy
        {
            get { return fcpy; }
        }

        /// <summary>
        /// psi, weak direction
        /// </summary>
        public double Fvy
        {
            get { return fvy; }
        }

        /// <summary>
        /// psi
        /// </summary>
        public double Ey
        {
            get { return ey; }
        }

        /// <summary>
        /// psi, weak direction
        /// </summary>
        public double Eymin
        {
            get { return eymin; }
        }

        /// <summary>
        /// psi, column stability factor computed at 1.5L/d = 30
        /// </summary>
        public double Fc
        {
            get { return fc; }
        }

        ///<inheritdoc/>
        public override string Path
        {
            // With the default values this gives base.Path followed by "\Glulam Hardwood
            // Bending\Hardwood Glulam 16F-V2 (Visually Graded)".
            get { return base.Path + "\\Glulam Hardwood Bending\\" + ShortName; }
        }

        ///<inheritdoc/>
        public override string ShortName
        {
            get
            {
                // Only the grading kind changes the text; the combination symbol is inserted
                // unchanged, even if it already names a grade.
                if (!IsVisual)
                {
                    return "Hardwood Glulam " + CombinationSymbol + " (E-Rated)";
                }
                else
                {
                    return "Hardwood Glulam " + CombinationSymbol + " (Visually Graded)";
                }
            }
        }

        ///<inheritdoc/>
        public override bool IsSouthernPine { get { return false; } }

        /// <summary>
        /// Returns null when the base values and every check here pass, otherwise the message of
        /// the first failing check. Base problems come first, and the checks run in a fixed order,
        /// so the message names only the earliest fault.
        /// </summary>
        public override string IsValid()
        {
            // Any base problem is returned unchanged, and none of the checks below run.
            string prob = base.IsValid();
            if (prob == null)
            {
                if (string.IsNullOrEmpty(this.CombinationSymbol))
                {
                    return "Combination symbol cannot be null or empty";
                }
                // Values of zero fail, as do negative ones; NaN passes these comparisons, since
                // any comparison with NaN is false.
                if (this.Fbxplus <= 0.0)
                {
                    return "Fbxplus must be positive";
                }
                if (this.Fbxminus <= 0.0)
                {
                    return "Fbxminus must be positive";
                }
                if (this.Fcpx <= 0.0)
                {
                    return "Fcpx must be positive";
                }
                if (this.Fvx <= 0.0)
                {
                    return "Fvx must be positive";
                }
                if (this.Ex <= 0.0)
                {
                    return "Ex must be positive";
                }
                // A minimum equal to Ex is accepted; for example Ex 1500 accepts Exmin 1500 but
                // rejects 1500.1.
                if (this.Exmin <= 0.0 || this.Exmin > this.Ex)
                {
                    return "Exmin must be positive and less than or equal to Ex";
                }
                if (this.Fby <= 0.0)
                {
                    return "Fby must be positive";
                }
                if (this.Fcpy <= 0.0)
                {
                    return "Fcpy must be positive";
                }
                if (this.Fvy <= 0.0)
                {
                    return "Fvy must be positive";
                }
                if (this.Ey <= 0.0)
                {
                    return "Ey must be positive";
                }
                // Applies the same rule as the Exmin check above, to the weak direction: for
                // example Ey 1300 accepts Eymin 670.
                if (this.Eymin <= 0.0 || this.Eymin > this.Ey)
                {
                    return "Eymin must be positive and less than or equal to Ey";
                }
                if (this.Fc <= 0.0)
                {
                    return "Fc must be positive";
                }
            }

            // Reached only when base.IsValid failed, or when every check above passed and prob is
            // still null.
            return prob;
        }

        ///<inheritdoc/>
        public override bool IsSameMaterial(Material mat)
        {
            // The base comparison runs first, so values held by the base class, such as E, decide
            // equality before anything here.
            if (!base.IsSameMaterial(mat))
            {
                return false;
            }

            // The as cast gives null for any other material type, so a hardwood axial glulam with
            // the same base values is still not the same material.
            GlulamHardwoodBending cast = mat as GlulamHardwoodBending;
            if (cast == null)
            {
                return false;
            }

            // string.Equals is ordinal and case-sensitive here, so "16f-v2" and "16F-V2" differ.
            if (!string.Equals(this.CombinationSymbol, cast.CombinationSymbol))
            {
                return false;
            }
            // Each design value is compared through DoubleUtility.Equals, not ==, and the first
            // mismatch returns false.
            if (!DoubleUtility.Equals(this.Fbxplus, cast.Fbxplus))
            {
                return false;
            }
            if (!DoubleUtility.Equals(this.Fbxminus, cast.Fbxminus))
            {
                return false;
            }
            if (!DoubleUtility.Equals(this.Fcpx, cast.Fcpx))
            {
                return false;
            }
            if (!DoubleUtility.Equals(this.Fvx, cast.Fvx))
            {
                return false;
            }
            if (!DoubleUtility.Equals(this.Ex, cast.Ex))
            {
                return false;
            }
            if (!DoubleUtility.Equals(this.Exmin, cast.Exmin))
            {
                return false;
            }
            if (!DoubleUtility.Equals(this.Fby, cast.Fby))
            {
                return false;
            }
            if (!DoubleUtility.Equals(this.Fcpy, cast.Fcpy))
            {
                return false;
            }
            if (!DoubleUtility.Equals(this.Fvy, cast.Fvy))
            {
                return false;
            }
            if (!DoubleUtility.Equals(this.Ey, cast.Ey))
            {
                return false;
            }
            if (!DoubleUtility.Equals(this.Eymin, cast.Eymin))
            {
                return false;
            }
            if (!DoubleUtility.Equals(this.Fc, cast.Fc))
            {
                return false;
            }
            // Grading kind is compared last, so two materials that match in every number still
            // differ if one is visually graded and the other E-rated.
            if (this.IsVisual != cast.IsVisual)
            {
                return false;
            }

            // Only reached when every field compared above matches.
            return true;
        }
    }
}
