using System.Collections.Immutable;
using System.ComponentModel;
using IXRARIX.Data.Materials.Builders;

namespace IXRARIX.Data.Materials
{
    /// <summary>
    /// Class that represents Timber
    /// </summary>
    [DisplayName("Timber")]
    public class Timber : SolidWood, ITimber
    {
        #region Public Properties
        /// <summary>
        /// Gets a list of available timber sizes
        /// </summary>
        public static readonly ImmutableList<string> TimberSizes;

        /// <summary>
        /// TimberSizes is not read by IsValid, so unlike Lumber the order relative to this line
        /// does not matter for validation.
        /// </summary>
        private static readonly Timber _Default;
        /// <summary>
        /// Gets the default timber
        /// </summary>
        public static Timber Default { get { return _Default; } }

        private readonly string _Species;
        /// <summary>
        /// Gets the species
        /// </summary>
        public string Species { get { return _Species; } }

        private readonly string _Grade;
        /// <summary>
        /// Gets the grade
        /// </summary>
        public string Grade { get { return _Grade; } }
        
        private readonly string _TimberSize;
        /// <summary>
        /// Gets the timber size
        /// </summary>
        public string TimberSize { get { return _TimberSize; } }
        
        /// <summary>
        /// Both Path and ShortName are computed once, after the string fields are set, and then
        /// cached.
        /// </summary>
        private readonly string _Path;
        /// <summary>
        /// Gets the path
        /// </summary>
        public override string Path { get { return _Path; } }

        private string GetPath()
        {
            // For the default instance this gives base.Path + "\Timber\Douglas
            // Fir-Larch\No.1\Beams and Stringers".
            return base.Path + "\\Timber\\" + Species + "\\" + Grade + "\\" + TimberSize;
        }

        private readonly string _ShortName;
        /// <summary>
        /// Gets the short name
        /// </summary>
        public override string ShortName { get { return _ShortName; } }

        /// <summary>
        /// The short name uses backslashes as separators. The default is "Douglas
        /// Fir-Larch\No.1\Beams and Stringers".
        /// </summary>
        private string GetShortName()
        {
            return Species + "\\" + Grade + "\\" + TimberSize;
        }

        /// <summary>
        /// Gets a boolean indicating if the timber size is Beams and Stringers
        /// </summary>
        public bool IsBeamAndStringer { get { return TimberSize == "Beams and Stringers"; } }

        /// <summary>
        /// Gets a boolean indicating if the timber size is Posts and Timbers
        /// </summary>
        public bool IsPostAndTimber { get { return TimberSize == "Posts and Timbers"; } }

        /// <summary>
        /// Gets a boolean indicating if the timber size is 5x5 or larger
        /// </summary>
        public bool Is5x5AndLarger { get { return TimberSize == "5x5 and Larger"; } }

        /// <summary>
        /// Gets a boolean indicating if the material is Southern Pine
        /// </summary>
        public override bool IsSouthernPine { get { return Species.ToLowerInvariant().Contains("southern"); } }
        #endregion Public Properties

        #region Constructors
        /// <summary>
        /// Statically initializes the <see cref="Timber"/> class
        /// </summary>
        static Timber()
        {
            // These literals duplicate the exact strings tested by IsBeamAndStringer,
            // IsPostAndTimber and Is5x5AndLarger. Changing one without the other makes validation
            // disagree with this list.
            TimberSizes = ImmutableList.Create("Beams and Stringers", "Posts and Timbers", "5x5 and Larger");

            _Default = new Timber();
        }

        /// <summary>
        /// Creates a new timber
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
        /// <param name="timberSize">The timber size</param>
        /// <param name="isCustom">A value indicating if this is a custom material</param>
        public Timber(double e, double nu, double alpha, double gamma, string species, double fb, double ft,
            double fv, double fcp, double fc, double emin, string grade, string timberSize, bool isCustom)
            : base(e, nu, alpha, gamma, fb, fv, fcp, ft, fc, emin, isCustom)
        {
            _Grade = grade;
            _TimberSize = timberSize;
            _Species = species;

            // Both values must be built after Grade, TimberSize and Species are assigned, or they
            // contain empty segments.
            _ShortName = GetShortName();
            _Path = GetPath();

            string message = IsValid();
            if (message != null)
                throw new Core.Utility.IXRARIXException(message);
        }

        /// <summary>
        /// Creates a new timber
        /// </summary>
        public Timber()
            : base(1600, 0.362, 2.0e-6, 1.8e-5, 1.35, 0.17, 0.625, 0.675, 0.925, 580, false)
        {
            // The base arguments in order are E 1600, nu, alpha, gamma, Fb 1.35, Fv 0.17, Fcp
            // 0.625, Ft 0.675, Fc 0.925 and Emin 580.
            _Grade = "No.1";
            // This must exactly match one of the three size strings, or the static constructor
            // throws.
            _TimberSize = "Beams and Stringers";
            _Species = "Douglas Fir-Larch";

            _ShortName = GetShortName();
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
            return new TimberBuilder(this);
        }

        /// <summary>
        /// Returns why this is valid
        /// </summary>
        public override string IsValid()
        {
            var reason = base.IsValid();
            if (reason != null)
                return reason;

            if (string.IsNullOrEmpty(Grade))
                return "Grade cannot be null or empty";

            if (string.IsNullOrEmpty(TimberSize))
                return "Timber size cannot be null or empty";
            // The comparisons are exact and case-sensitive. The format indices {0},{2},{1} produce
            // "Beams and Stringers, 5x5 and Larger, or Posts and Timbers".
            if (!IsBeamAndStringer && !IsPostAndTimber && !Is5x5AndLarger)
                return string.Format("Timber size must be {0}, {2}, or {1}", "Beams and Stringers", "Posts and Timbers", "5x5 and Larger");

            // Species is checked last, but IsSouthernPine would throw on null if it were ever
            // called on an invalid instance.
            if (string.IsNullOrEmpty(Species))
                return "Species cannot be null or empty";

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

            // Lumber and other solid woods with equal stresses are not considered the same as a
            // Timber.
            var timber = mat as Timber;
            if (timber == null)
                return false;

            if (!string.Equals(Grade, timber.Grade))
                return false;
            if (!string.Equals(TimberSize, timber.TimberSize))
                return false;
            if (!string.Equals(Species, timber.Species))
                return false;

            return true;
        }
        #endregion Methods
    }
}
