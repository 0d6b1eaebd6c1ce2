using System.Collections.Immutable;
using System.ComponentModel;
using IXRARIX.Data.Materials.Builders;

namespace IXRARIX.Data.Materials
{
    /// <summary>
    /// Class that represents generic Lumber
    /// </summary>
    [DisplayName("Lumber")]
    public class Lumber : SolidWood, ILumber
    {
        #region Public Properties

        /// <summary>
        /// Gets a list of grade types
        /// </summary>
        public static readonly ImmutableList<string> GradeTypes;

        /// <summary>
        /// Built after GradeTypes in the static constructor, since validation needs that list.
        /// </summary>
        private static readonly Lumber _Default;
        /// <summary>
        /// Gets the default lumber material
        /// </summary>
        public static Lumber Default { get { return _Default; } }

        private readonly string _Species;
        /// <summary>
        /// Gets the species of the wood
        /// </summary>
        public string Species { get { return _Species; } }

        private readonly string _Grade;
        /// <summary>
        /// Gets the grade of the wood
        /// </summary>
        public string Grade { get { return _Grade; } }

        private readonly string _GradeType;
        /// <summary>
        /// Gets the grade type of this lumber
        /// </summary>
        public string GradeType { get { return _GradeType; } }

        private readonly double _Dmin;
        /// <summary>
        /// Gets the minimum dimension that the lumber is graded under
        /// </summary>
        public double Dmin { get { return _Dmin; } }

        private readonly double _Dmax;
        /// <summary>
        /// Gets the maximum dimension that the lumber is graded under
        /// </summary>
        public double Dmax { get { return _Dmax; } }

        private readonly double _Tmin;
        /// <summary>
        /// Gets the minimum depth that the lumber is graded under
        /// </summary>
        public double Tmin { get { return _Tmin; } }

        private readonly double _Tmax;
        /// <summary>
        /// Gets the maximum depth that the lumber is graded under
        /// </summary>
        public double Tmax { get { return _Tmax; } }

        /// <summary>
        /// The path is computed once in the constructor and cached. This is safe because every part
        /// of it is readonly.
        /// </summary>
        private readonly string _Path;
        /// <summary>
        /// Gets the path
        /// </summary>
        public override string Path { get { return _Path; } }

        /// <summary>
        /// This must run only after Species, GradeType, Grade and the four bounds are set, or those
        /// parts come out empty. The default instance gives base.Path + "\Lumber\Visual\Douglas
        /// Fir-Larch\Standard\0.75\3.5\1.5\3.5".
        /// </summary>
        private string GetPath()
        {
            return base.Path + "\\Lumber\\" + GradeType + "\\" + Species + "\\" + Grade + "\\" + Tmin.ToString() + "\\" +
                Tmax.ToString() + "\\" + Dmin.ToString() + "\\" + Dmax.ToString();
        }

        /// <summary>
        /// Gets the short name
        /// </summary>
        public override string ShortName { get { return Species + "-" + Grade; } }

        /// <summary>
        /// Gets a boolean indicating if the grade type is visual
        /// </summary>
        public bool IsVisuallyGraded { get { return !GradeType.Contains("MSR") && !GradeType.Contains("MEL"); } }

        /// <summary>
        /// Gets a boolean indicating if the material is Southern Pine
        /// </summary>
        public override bool IsSouthernPine { get { return IsVisuallyGraded && Species.ToLowerInvariant().Contains("southern"); } }
        #endregion Public Properties

        #region Constructors
        /// <summary>
        /// Statically initializes the <see cref="Lumber"/> class
        /// </summary>
        static Lumber()
        {
            // This must precede building _Default: the default constructor runs IsValid, which
            // calls GradeTypes.Contains.
            GradeTypes = ImmutableList.Create("Visual", "MSR", "MEL");

            _Default = new Lumber();
        }

        /// <summary>
        /// Creates a new lumber
        /// </summary>
        /// <param name="e">The modulus of elasticity in the axial direction of the wood</param>
        /// <param name="nu">The Poisson's ratio in the YZ direction of the wood</param>
        /// <param name="alpha">The coefficient of linear thermal expansion</param>
        /// <param name="gamma">The density</param>
        /// <param name="species">The species of the wood</param>
        /// <param name="fb">Bending stress in the YZ direction of the wood</param>
        /// <param name="ft">Tension stress in the X direction of the wood</param>
        /// <param name="fv">Horizontal shear stress in the XZ direction of the wood</param>
        /// <param name="fcp">Bearing stress perpendicular to the grain in the XY direction of the wood</param>
        /// <param name="fc">Compression stress in the X direction of the wood</param>
        /// <param name="emin">The minimum modulus of elasticity in the axial direction of the wood</param>
        /// <param name="grade">The grade of the wood</param>
        /// <param name="gt">The grade type</param>
        /// <param name="isCustom">A value indicating if this is a custom material</param>
        /// <param name="dmin">The minimum dimension that the lumber is graded under</param>
        /// <param name="dmax">The maximum dimension that the lumber is graded under</param>
        /// <param name="tmin">The minimum length that the lumber is graded under</param>
        /// <param name="tmax">The maximum length that the lumber is graded under</param>
        public Lumber(double e, double nu, double alpha, double gamma, string species, double fb,
            double ft, double fv, double fcp, double fc, double emin, string grade, string gt, bool isCustom,
            double dmin, double dmax, double tmin, double tmax)
            : base(e, nu, alpha, gamma, fb, fv, fcp, ft, fc, emin, isCustom)
        {
            // The base constructor has already validated E, Emin and the stresses. It uses a
            // different argument order (fb, fv, fcp, ft, fc) from this constructor's (fb, ft, fv,
            // fcp, fc).
            _Species = species;
            _GradeType = gt;
            _Grade = grade;
            _Dmin = dmin;
            _Dmax = dmax;
            _Tmin = tmin;
            _Tmax = tmax;

            // Path is built before validation, so a null string field only yields an empty path
            // segment here; IsValid then rejects it.
            _Path = GetPath();

            // This throws with the first failing reason, so an invalid Lumber is never returned.
            string message = IsValid();
            if (message != null)
                throw new Core.Utility.IXRARIXException(message);
        }

        /// <summary>
        /// Creates a new lumber
        /// </summary>
        public Lumber()
            : base(1400, 0.362, 2.0e-6, 1.9005847953216373e-5, 0.575, 0.180, 0.625, 0.375, 1.400, 510, false)
        {
            // The base arguments in order are E 1400, nu, alpha, gamma, Fb 0.575, Fv 0.180, Fcp
            // 0.625, Ft 0.375, Fc 1.400 and Emin 510.
            _Species = "Douglas Fir-Larch";
            _GradeType = "Visual";
            _Grade = "Standard";

            // Each minimum is strictly below its maximum (1.5 < 3.5 and 0.75 < 3.5), as IsValid
            // requires.
            _Dmin = 1.5;
            _Dmax = 3.5;
            _Tmin = 0.75;
            _Tmax = 3.5;

            _Path = GetPath();

            string message = IsValid();
            if (message != null)
                throw new Core.Utility.IXRARIXException(message);
        }
        #endregion Constructors

        #region Methods

        /// <summary>
        /// Converts this to a builder
        /// </summary>
        /// <returns>A material builder</returns>
        public override MaterialBuilder ToBuilder()
        {
            return new LumberBuilder(this);
        }

        /// <summary>
        /// Returns why this is valid
        /// </summary>
        public override string IsValid()
        {
            // Solid-wood checks (E, Emin and the stresses) are reported before the lumber-specific
            // ones.
            var reason = base.IsValid();
            if (reason != null)
                return reason;
            
            if (string.IsNullOrEmpty(Species))
                return "Species cannot be null or empty";

            if (string.IsNullOrEmpty(Grade))
                return "Grade cannot be null or empty";

            if (string.IsNullOrEmpty(GradeType))
                return "Grade type cannot be null or empty";
            // The match is exact and case-sensitive against "Visual", "MSR" and "MEL".
            if (!GradeTypes.Contains(GradeType))
                return "Grade type was unrecognized";

            // The inequality is strict, so Dmin == Dmax is rejected. The same rule holds for Tmin
            // and Tmax below.
            if (Dmin <= 0 || Dmin >= Dmax)
                return "Dmin must be positive and less than Dmax";

            if (Tmin <= 0 || Tmin >= Tmax)
                return "Tmin must be positive and less than Tmax";

            return null;
        }

        /// <summary>
        /// Returns a boolean value indicating whether the specified material is the same as this one
        /// </summary>
        /// <param name="mat">The material to compare with this one</param>
        /// <returns>A value indicating whether the specified material is the same as this one</returns>
        public override bool IsSameMaterial(Material mat)
        {
            if (!base.IsSameMaterial(mat))
                return false;

            // The base already checks for SolidWood. This cast also rejects other solid woods such
            // as Timber with equal stresses.
            var lumber = mat as Lumber;
            if (lumber == null)
                return false;

            if (!string.Equals(Species, lumber.Species))
                return false;
            if (!string.Equals(GradeType, lumber.GradeType))
                return false;
            if (!string.Equals(Grade, lumber.Grade))
                return false;

            if (!Core.Utility.DoubleUtility.Equals(Dmin, lumber.Dmin))
                return false;
            if (!Core.Utility.DoubleUtility.Equals(Dmax, lumber.Dmax))
                return false;
            if (!Core.Utility.DoubleUtility.Equals(Tmin, lumber.Tmin))
                return false;
            if (!Core.Utility.DoubleUtility.Equals(Tmax, lumber.Tmax))
                return false;

            return true;
        }

        #endregion Methods
    }
}
