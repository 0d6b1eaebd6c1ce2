using IXRARIX.Core.Utility;
using IXRARIX.Data.Materials.Builders;
using System;
using System.ComponentModel;

namespace IXRARIX.Data.Materials
{
    /// <summary>
    /// A glulam manufactured in the United States from hardwood laminations,
    /// where the primary direction of loading coincides with the direction of laminations, and
    /// is thus considered to be axially loaded when used as a column.
    /// </summary>
    [DisplayName("Glulam Hardwood Axial")]
    public class GlulamHardwoodAxial : Glulam, IGlulamHardwoodAxial
    {
        /// <summary>
        /// Built once by the static constructor and shared by every caller, so it must stay
        /// immutable. All fields are readonly, and nothing here changes it after construction.
        /// </summary>
        private static readonly GlulamHardwoodAxial defaultGlulamHardwoodAxial;

        private readonly string comboSymbol;
        private readonly bool isVisual;
        private readonly double emin;
        private readonly double fcp;
        private readonly double fc4;
        private readonly double fc23;
        private readonly double fby4;
        private readonly double fby3;
        private readonly double fby2;
        private readonly double fvy4mp;
        private readonly double fvy4;
        private readonly double fvy3;
        private readonly double fvy2;
        private readonly double fbx;
        private readonly double fvx;

        /// <summary>
        /// The parameterless constructor runs IsValid. If a default value ever fails a check, the
        /// exception escapes the type initializer. Every later use of this class then fails with a
        /// TypeInitializationException, not just uses of Default.
        /// </summary>
        static GlulamHardwoodAxial()
        {
            defaultGlulamHardwoodAxial = new GlulamHardwoodAxial();
        }

        /// <param name="e">psi</param>
        /// <param name="alpha">in/in/F</param>
        /// <param name="gamma">lb/in3</param>
        /// <param name="emin">psi</param>
        /// <param name="fcp">psi</param>
        /// <param name="ft">psi</param>
        /// <param name="fc4">psi</param>
        /// <param name="fc23">psi</param>
        /// <param name="fby4">psi</param>
        /// <param name="fby3">psi</param>
        /// <param name="fby2">psi</param>
        /// <param name="fvy4mp">psi</param>
        /// <param name="fvy4">psi</param>
        /// <param name="fvy3">psi</param>
        /// <param name="fvy2">psi</param>
        /// <param name="fbx">psi</param>
        /// <param name="fvx">psi</param>
        public GlulamHardwoodAxial(string comboSymbol, bool isVisual, double e, double nu, double alpha, double gamma,
            double emin, double fcp, double ft, double fc4, double fc23,
            double fby4, double fby3, double fby2, double fvy4mp, double fvy4, double fvy3, double fvy2, double fbx, double fvx,
            bool isCustom)
            : base(e, nu, alpha, gamma, ft, isCustom)
        {
            this.comboSymbol = comboSymbol;

            this.emin = emin;
            this.fcp = fcp;
            this.fc4 = fc4;
            this.fc23 = fc23;
            this.fby4 = fby4;
            this.fby3 = fby3;
            this.fby2 = fby2;
            this.fvy4mp = fvy4mp;
            this.fvy4 = fvy4;
            this.fvy3 = fvy3;
            this.fvy2 = fvy2;
            this.fbx = fbx;
            this.fvx = fvx;
            this.isVisual = isVisual;

            // A failed check throws, so a constructed instance always satisfies IsValid. Only the
            // first failing rule is reported.
            string prob = IsValid();
            if (prob != null)
            {
                throw new IXRARIXException(prob);
            }
        }

        public static GlulamHardwoodAxial Default
        {
            get { return defaultGlulamHardwoodAxial; }
        }

        /// <summary>
        /// The defaults must pass IsValid, including Emin not greater than E (670 against 1300
        /// here). Changing E in the base call or emin here has to keep that relation, or the static
        /// constructor throws.
        /// </summary>
        public GlulamHardwoodAxial()
            : base(1300.0, 0.362, 0.000002, 0.000022, 0.425, false)
        {
            this.comboSymbol = "H1";

            this.isVisual = true;
            this.emin = 670.0;
            this.fcp = 0.835;
            this.fc4 = 0.425;
            this.fc23 = 0.9;
            this.fby4 = 1.25;
            this.fby3 = 1.10;
            this.fby2 = 0.87;
            this.fvy4mp = 0.09;
            this.fvy4 = 0.175;
            this.fvy3 = 0.165;
            this.fvy2 = 0.15;
            this.fbx = 0.925;
            this.fvx = 0.20;

            string prob = IsValid();
            if (prob != null)
            {
                throw new IXRARIXException(prob);
            }
        }

        public override MaterialBuilder ToBuilder()
        {
            return new GlulamHardwoodAxialBuilder(this);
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
        /// psi, minimum modulus of elasticity for E-rated lamination combinations
        /// </summary>
        public double Emin
        {
            get { return emin; }
        }

        /// <summary>
        /// psi, when loading is perpendicular to wide face of laminations
        /// </summary>
        public double Fcp
        {
            get { return fcp; }
        }

        /// <summary>
        /// psi, for depth of 4 in.
        /// </summary>
        public double Fc4
        {
            get { return fc4; }
        }

        /// <summary>
        /// psi, for depth of 23+ in.
        /// </summary>
        public double Fc23
        {
            get { return fc23; }
        }

        /// <summary>
        /// psi, for depth of 4 in.
        /// </summary>
        public double Fby4
        {
            get { return fby4; }
        }

        /// <summary>
        /// psi, for depth of 8 in.
        /// </summary>
        public double Fby3
        {
            get { return fby3; }
        }

        /// <summary>
        /// psi, for depth of 13+ in.
        /// </summary>
        public double Fby2
        {
            get { return fby2; }
        }

        /// <summary>
        /// psi, shear parallel to wide face of laminations in beam with depth 4 in.
        /// </summary>
        public double Fvy4mp
        {
            get { return fvy4mp; }
        }

        /// <summary>
        /// psi, shear parallel to grain for beam depth of 4 in.
        /// </summary>
        public double Fvy4
        {
            get { return fvy4; }
        }

        /// <summary>
        /// psi, shear parallel to grain for beam depth of 10 in.
        /// </summary>
        public double Fvy3
        {
            get { return fvy3; }
        }

        /// <summary>
        /// psi, shear parallel to grain for beam depth of 12+ in.
        /// </summary>
        public double Fvy2
        {
            get { return fvy2; }
        }

        /// <summary>
        /// psi, for fully laterally supported beams loaded in the strong direction to form flat arches or flat tapered beams.
        /// </summary>
        public double Fbx
        {
            get { return fbx; }
        }

        /// <summary>
        /// psi, for fully laterally supported beams loaded in the strong direction to form flate arches or flat tapered beams.
        /// </summary>
        public double Fvx
        {
            get { return fvx; }
        }

        ///<inheritdoc/>
        public override string Path
        {
            // The type folder keeps this apart from a bending material with the same ShortName.
            // For example, "…\Glulam Hardwood Axial\Hardwood Glulam H1 (Visually Graded)".
            get { return base.Path + "\\Glulam Hardwood Axial\\" + ShortName; }
        }

        ///<inheritdoc/>
        public override string ShortName
        {
            get
            {
                // IsVisual chooses the suffix. The default gives "Hardwood Glulam H1 (Visually
                // Graded)". A false value with the same symbol gives "Hardwood Glulam H1
                // (E-Rated)".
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
        /// Returns null when valid, otherwise the message for the first failing rule. Base rules
        /// are checked first, and a base failure is returned unchanged without running the checks
        /// below. Zero counts as invalid for every stress here, and Emin equal to E is allowed.
        /// </summary>
        public override string IsValid()
        {
            string prob = base.IsValid();
            if (prob == null)
            {
                if (string.IsNullOrEmpty(this.CombinationSymbol))
                {
                    return "Combination symbol cannot be null or empty";
                }
                // Compares against E from the base, so the base value must already be set, which
                // the constructor chain guarantees.
                if (this.Emin <= 0.0 || this.Emin > this.E)
                {
                    return "Emin must be greater than zero and not greater than E";
                }
                if (this.Fcp <= 0.0)
                {
                    return "Fcp must be positive";
                }
                if (this.Fc4 <= 0.0)
                {
                    return "Fc4 must be positive";
                }
                if (this.Fc23 <= 0.0)
                {
                    return "Fc23 must be positive";
                }
                if (this.Fby4 <= 0.0)
                {
                    return "Fby4 must be positive";
                }
                if (this.Fby3 <= 0.0)
                {
                    return "Fby3 must be positive";
                }
                if (this.Fby2 <= 0.0)
                {
                    return "Fby2 must be positive";
                }
                if (this.Fvy4mp <= 0.0)
                {
                    return "Fvy4mp must be positive";
                }
                if (this.Fvy4 <= 0.0)
                {
                    return "Fvy4 must be positive";
                }
                if (this.Fvy3 <= 0.0)
                {
                    return "Fvy3 must be positive";
                }
                if (this.Fvy2 <= 0.0)
                {
                    return "Fvy2 must be positive";
                }
                if (this.Fbx <= 0.0)
                {
                    return "Fbx must be positive";
                }
                if (this.Fvx <= 0.0)
                {
                    return "Fvx must be positive";
                }
            }

            return prob;
        }

        ///<inheritdoc/>
        public override bool IsSameMaterial(Material mat)
        {
            // The base comparison runs first, so the shared properties are settled before the
            // type-specific ones. A material of any other type fails the cast below and is never
            // treated as the same.
            if (!base.IsSameMaterial(mat))
            {
                return false;
            }

            GlulamHardwoodAxial cast = mat as GlulamHardwoodAxial;
            if (cast == null)
            {
                return false;
            }

            // Ordinal and case-sensitive comparison, so "h1" and "H1" count as different
            // materials.
            if (!string.Equals(this.CombinationSymbol, cast.CombinationSymbol))
            {
                return false;
            }
            if (!DoubleUtility.Equals(this.Emin, cast.Emin))
            {
                return false;
            }
            if (!DoubleUtility.Equals(this.Fcp, cast.Fcp))
            {
                return false;
            }
            if (!DoubleUtility.Equals(this.Fc4, cast.Fc4))
            {
                return false;
            }
            if (!DoubleUtility.Equals(this.Fc23, cast.Fc23))
            {
                return false;
            }
            if (!DoubleUtility.Equals(this.Fby4, cast.Fby4))
            {
                return false;
            }
            if (!DoubleUtility.Equals(this.Fby3, cast.Fby3))
            {
                return false;
            }
            if (!DoubleUtility.Equals(this.Fby2, cast.Fby2))
            {
                return false;
            }
            if (!DoubleUtility.Equals(this.Fvy4mp, cast.Fvy4mp))
            {
                return false;
            }
            if (!DoubleUtility.Equals(this.Fvy4, cast.Fvy4))
            {
                return false;
            }
            if (!DoubleUtility.Equals(this.Fvy3, cast.Fvy3))
            {
                return false;
            }
            if (!DoubleUtility.Equals(this.Fvy2, cast.Fvy2))
            {
                return false;
            }
            if (!DoubleUtility.Equals(this.Fbx, cast.Fbx))
            {
                return false;
            }
            if (!DoubleUtility.Equals(this.Fvx, cast.Fvx))
            {
                return false;
            }
            // IsVisual is part of identity because it changes ShortName and so Path. Two materials
            // with equal stresses but different grading are kept distinct.
            if (this.IsVisual != cast.IsVisual)
            {
                return false;
            }

            return true;
        }
    }
}
