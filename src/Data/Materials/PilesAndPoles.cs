using System.ComponentModel;
using IXRARIX.Data.Materials.Builders;

namespace IXRARIX.Data.Materials
{
    /// <summary>
    /// Class that represents Piles and Poles
    /// </summary>
    [DisplayName("Piles and Poles")]
    public class PilesAndPoles : SolidWood, IPilesAndPoles
    {
        #region Public Properties

        /// <summary>
        /// The static constructor builds this, so any invalid default value would surface as a type
        /// initialization failure.
        /// </summary>
        private static readonly PilesAndPoles _Default;
        /// <summary>
        /// Gets the default piles and poles
        /// </summary>
        public static PilesAndPoles Default { get { return _Default; } }

        private readonly string _Species;
        /// <summary>
        /// Gets the species
        /// </summary>
        public string Species { get { return _Species; } }

        private readonly string _Designation;
        /// <summary>
        /// Gets the designation
        /// </summary>
        public string Designation { get { return _Designation; } }

        /// <summary>
        /// The path is cached at construction; Designation and Species are readonly, so it cannot
        /// go stale.
        /// </summary>
        private readonly string _Path;
        /// <summary>
        /// Gets the path
        /// </summary>
        public override string Path { get { return _Path; } }

        /// <summary>
        /// For the default instance this gives base.Path + "\Piles and Poles\Pile\Pacific Coast
        /// Douglas Fir".
        /// </summary>
        private string GetPath()
        {
            return base.Path + "\\Piles and Poles\\" + Designation + "\\" + Species;
        }

        /// <summary>
        /// Gets the short name
        /// </summary>
        public override string ShortName { get { return Species + " " + Designation; } }

        /// <summary>
        /// Gets a boolean indicating if the material is Southern Pine
        /// </summary>
        public override bool IsSouthernPine { get { return Species.ToLowerInvariant().Contains("southern"); } }
        #endregion Public Properties

        #region Constructors
        /// <summary>
        /// Statically initializes the <see cref="PilesAndPoles"/> class
        /// </summary>
        static PilesAndPoles()
        {
            _Default = new PilesAndPoles();
        }

        /// <summary>
        /// Constructs a new PilesAndPoles
        /// </summary>
        /// <param name="e">E</param>
        /// <param name="nu">Nu</param>
        /// <param name="alpha">Alpha</param>
        /// <param name="gamma">Gamma</param>
        /// <param name="species">The species</param>
        /// <param name="designation">The designation</param>
        /// <param name="fb">Fb</param>
        /// <param name="ft">Ft</param>
        /// <param name="fv">Fv</param>
        /// <param name="fcp">Fcp</param>
        /// <param name="fc">Fc</param>
        /// <param name="emin">Emin</param>
        /// <param name="isCustom">A value indicating if this is a custom material</param>
        public PilesAndPoles(double e, double nu, double alpha, double gamma, string species,
            string designation, double fb, double ft, double fv, double fcp, double fc, 
            double emin, bool isCustom)
            : base(e, nu, alpha, gamma, fb, fv, fcp, ft, fc, emin, isCustom)
        {
            // Both strings must be set before GetPath and IsValid run.
            _Designation = designation;
            _Species = species;

            _Path = GetPath();

            string message = IsValid();
            if (message != null)
                throw new Core.Utility.IXRARIXException(message);
        }

        /// <summary>
        /// Constructs a new PilesAndPoles
        /// </summary>
        /// <remarks>
        /// This creates a piles and poles with 'Pacific Coast Douglas Fir' as the species and 
        /// 'Pile' as the designation
        /// </remarks>
        public PilesAndPoles()
            : base(1500, 0.362, 2.0e-6, 1.8e-5, 2.450, 0.1150, 0.23, 0.010, 1.25, 790, false)
        {
            // The base arguments in order are E 1500, nu, alpha, gamma, Fb 2.450, Fv 0.1150, Fcp
            // 0.23, Ft 0.010, Fc 1.25 and Emin 790.
            _Designation = "Pile";
            _Species = "Pacific Coast Douglas Fir";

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
            return new PilesAndPolesBuilder(this);
        }

        /// <summary>
        /// Returns why this is valid
        /// </summary>
        public override string IsValid()
        {
            var reason = base.IsValid();
            if (reason != null)
                return reason;

            if (string.IsNullOrEmpty(Designation))
                return "Designation cannot be null or empty";
            // This is a case-insensitive substring test, so "Pile", "POLE" or any text containing
            // either word passes. It runs after the null check because ToLowerInvariant would
            // throw on null.
            if (!Designation.ToLowerInvariant().Contains("pile") && !Designation.ToLowerInvariant().Contains("pole"))
                return "The designation was unrecognized";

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

            // A SolidWood of another type with identical values is still a different material.
            var piles = mat as PilesAndPoles;
            if (piles == null)
                return false;

            // Only Designation and Species are added here; all numeric values are compared by the
            // base.
            if (!string.Equals(Designation, piles.Designation))
                return false;
            if (!string.Equals(Species, piles.Species))
                return false;

            return true;
        }
        #endregion Methods
    }
}
