using IXRARIX.Core.Utility;
using IXRARIX.Data.Materials.Builders;
using System;


using System.ComponentModel;

namespace IXRARIX.Data.Materials
{
    /// <summary>
    /// A glulam manufactured in the United States from softwood laminations,
    /// where the primary direction of loading coincides with the direction of laminations, and
    /// is thus considered to be axially loaded when used as a column.
    /// </summary>
    [DisplayName("Glulam Softwood Axial")]
    public class GlulamSoftwoodAxial : Glulam, IGlulamSoftwoodAxial
    {
        /// <summary>
        /// Built once by the static constructor and shared. A default that fails IsValid makes the
        /// type initializer throw, and every later use of this class fails.
        /// </summary>
        private static readonly GlulamSoftwoodAxial defaultGlulamSoftwoodAxial;

        private readonly string idNumber;
        private readonly bool isVisual;
        private readonly string grade;
        private readonly string region;
        private readonly string species;
        private readonly double emin;
        private readonly double fcp;
        private readonly double fc4;
        private readonly double fc23;
        private readonly double fby4;
        private readonly double fby3;
        private readonly double fby2;
        private readonly double fvy;
        private readonly double fbx;
        private readonly double fvx;

        static GlulamSoftwoodAxial()
        {
            defaultGlulamSoftwoodAxial = new GlulamSoftwoodAxial();
        }

        /// <param name="e">psi</param>
        /// <param name="alpha">in/in/F</param>
        /// <param name="gamma">lb/in3</param>
        /// <param name="ft">psi</param>
        /// <param name="emin">psi</param>
        /// <param name="fcp">psi</param>
        /// <param name="fc4">psi</param>
        /// <param name="fc23">psi</param>
        /// <param name="fby4">psi</param>
        /// <param name="fby3">psi</param>
        /// <param name="fby2">psi</param>
        /// <param name="fvy">psi</param>
        /// <param name="fbx">psi</param>
        /// <param name="fvx">psi</param>
        public GlulamSoftwoodAxial(string idNumber, string grade, string region, string species, bool isVisual,
            double e, double nu, double alpha, double gamma,
            double emin, double fcp, double ft, double fc4, double fc23,
            double fby4, double fby3, double fby2, double fvy,
            double fbx, double fvx,
            bool isCustom)
            : base(e, nu, alpha, gamma, ft, isCustom)
        {
            this.idNumber = idNumber;
            this.grade = grade;
            this.region = region;
            this.species = species;

            this.emin = emin;
            this.fcp = fcp;
            this.fc4 = fc4;
            this.fc23 = fc23;
            this.fby4 = fby4;
            this.fby3 = fby3;
            this.fby2 = fby2;
            this.fbx = fbx;
            this.fvx = fvx;

            this.fvy = fvy;
            this.isVisual = isVisual;

            // Throwing keeps every existing instance valid. Only the first failing rule is
            // reported.
            string prob = IsValid();
            if (prob != null)
            {
                throw new IXRARIXException(prob);
            }
        }

        public static GlulamSoftwoodAxial Default
        {
            get { return defaultGlulamSoftwoodAxial; }
        }

        /// <summary>
        /// The defaults must keep Emin ≤ E (790 ≤ 1500) and every text field non-empty, or the
        /// static constructor throws. Region "Western" makes IsSouthernPine false for the default.
        /// </summary>
        public GlulamSoftwoodAxial()
            : base(1500.0, 0.362, 0.000002, 0.000018, 0.95, false)
        {
            this.idNumber = "1";
            this.grade = "L3";
            this.region = "Western";
            this.species = "Douglas Fir";

            this.emin = 790.0;
            this.fcp = 0.56;
            this.fc4 = 1.55;
            this.fc23 = 1.25;
            this.fby4 = 1.45;
            this.fby3 = 1.25;
            this.fby2 = 1.0;
            this.fbx = 1.25;
            this.fvx = 0.265;

            this.fvy = 0.23;
            this.isVisual = true;

            string prob = IsValid();
            if (prob != null)
            {
                throw new IXRARIXException(prob);
            }
        }

        public override MaterialBuilder ToBuilder()
        {
            return new GlulamSoftwoodAxialBuilder(this);
        }
            
        /// <summary>
        /// A number from 1 to 25 that identifies the parent species and grade
        /// </summary>
        public string IDNumber
        {
            get { return idNumber; }
        }

        /// <summary>
        /// True if the material is visually graded.
        /// False if the material is E-rated.
        /// </summary>
        public bool IsVisual
        {
            get { return isVisual; }
        }

        /// <summary>
        /// Gets the grade designation for the glulam.
        /// Valid values are:
        /// L3, L2, L1d, L1, L1s for beams and 1, 1s for columns
        /// </summary>
        public string Grade
        {
            get { return grade; }
        }

        /// <summary>
        /// Gets the geographic region for the glulam.
        /// Valid values are Southern Pine, Western
        /// </summary>
        public string Region
        {
            get { return region; }
        }

        /// <summary>
        /// Gets the species designation for the laminations.
        /// Valid values are:
        /// If Region is Southern Pine --  Loblolly, Longleaf, and Mixed Southern Pine
        /// If Region is Western -- Douglas Fir, Hem-Fir, Subalpine, and Western Cedars
        /// </summary>
        public string Species
        {
            get { return species; }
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
        /// psi, shear parallel to grain for beam depth of 21 in. and smaller
        /// </summary>
        public double Fvy
        {
            get { return fvy; }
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
            // For example, "…\Glulam Softwood Axial\1 (Douglas Fir-L3)".
            get { return base.Path + "\\Glulam Softwood Axial\\" + ShortName; }
        }

        ///<inheritdoc/>
        public override string ShortName
        {
            // IsVisual and Region do not appear in the name. Two materials that differ only in
            // those values share the same ShortName and Path.
            get { return this.IDNumber + " (" + this.Species + "-" + this.Grade + ")"; }
        }

        ///<inheritdoc/>
        public override bool IsSouthernPine { get { return this.Region.ToLowerInvariant().Contains("south"); } }

        /// <summary>
        /// Returns null when valid, otherwise the first failing message. Base rules are checked
        /// first, and text fields are checked before the numeric ones. Zero is invalid for every
        /// stress, and Emin equal to E is allowed.
        /// </summary>
        public override string IsValid()
        {
            string prob = base.IsValid();
            if (prob == null)
            {
                if (string.IsNullOrEmpty(this.IDNumber))
                {
                    return "IDNumber cannot be null or empty";
                }
                if (string.IsNullOrEmpty(this.Grade))
                {
                    return "Grade cannot be null or empty";
                }
                if (string.IsNullOrEmpty(this.Region))
                {
                    return "Region cannot be null or empty";
                }
                if (string.IsNullOrEmpty(this.Species))
                {
                    return "Species cannot be null or empty";
                }
                if (this.Emin <= 0.0 || this.Emin > this.E)
                {
                    return "Emin must be positive and cannot be greater than E";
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
                if (this.Fvy <= 0.0)
                {
                    return "Fvy must be positive";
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
            // The base comparison runs first. Only another GlulamSoftwoodAxial can then match.
            if (!base.IsSameMaterial(mat))
            {
                return false;
            }

            GlulamSoftwoodAxial cast = mat as GlulamSoftwoodAxial;
            if (cast == null)
            {
                return false;
            }

            // Ordinal and case-sensitive comparisons, so "Douglas Fir" and "douglas fir" are
            // different materials.
            if (!string.Equals(this.IDNumber, cast.IDNumber))
            {
                return false;
            }
            if (!string.Equals(this.Grade, cast.Grade))
            {
                return false;
            }
            if (!string.Equals(this.Region, cast.Region))
            {
                return false;
            }
            if (!string.Equals(this.Species, cast.Species))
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
            if (!DoubleUtility.Equals(this.Fvy, cast.Fvy))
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
            if (this.IsVisual != cast.IsVisual)
            {
                return false;
            }

            return true;
        }
    }
}
