using System.Collections.Immutable;
using System.ComponentModel;
using IXRARIX.Data.Materials.Builders;

namespace IXRARIX.Data.Materials
{
    /// <summary>
    /// Represents a generic softwood glulam that will be loaded in bending
    /// </summary>
    [DisplayName("Glulam Softwood Bending")]
    public class GlulamSoftwoodBending : Glulam, IGlulamSoftwoodBending
    {
        #region Public Properties
        /// <summary>
        /// Gets the list of predefined stress classes
        /// </summary>
        public static readonly ImmutableList<string> StressClasses;

        /// <summary>
        /// Built in the static constructor only after StressClasses is filled, because construction
        /// runs IsValid, which looks the stress class up in that list.
        /// </summary>
        private static readonly GlulamSoftwoodBending _Default;
        /// <summary>
        /// Gets the default GlulamSoftwoodBending
        /// </summary>
        public static GlulamSoftwoodBending Default { get { return _Default; } }

        private readonly string _CombinationSymbol;

        /// <summary>
        /// Gets the combination symbol
        /// </summary>
        public string CombinationSymbol { get { return _CombinationSymbol; } }

        private readonly string _StressClass;
        /// <summary>
        /// Gets the stress class
        /// </summary>
        public string StressClass { get { return _StressClass; } }

        private readonly string _Species;
        /// <summary>
        /// Gets the species
        /// </summary>
        public string Species { get { return _Species; } }

        private readonly double _Fbxplus;
        /// <summary>
        /// Gets Fbxplus
        /// </summary>
        public double Fbxplus { get { return _Fbxplus; } }

        private readonly double _Fbxminus;
        /// <summary>
        /// Gets Fbxminus
        /// </summary>
        public double Fbxminus { get { return _Fbxminus; } }

        private readonly double _FcpxT;
        /// <summary>
        /// Gets FcpxT
        /// </summary>
        public double FcpxT { get { return _FcpxT; } }

        private readonly double _FcpxC;
        /// <summary>
        /// Gets FcpxC
        /// </summary>
        public double FcpxC { get { return _FcpxC; } }

        private readonly double _Fvx;
        /// <summary>
        /// Gets Fvx
        /// </summary>
        public double Fvx { get { return _Fvx; } }

        // E already has a property because all Glulam must have it

        private readonly double _Ex;
        /// <summary>
        /// Gets Ex
        /// </summary>
        public double Ex { get { return _Ex; } }

        private readonly double _Exmin;
        /// <summary>
        /// Gets Exmin
        /// </summary>
        public double Exmin { get { return _Exmin; } }

        private readonly double _Fby;
        /// <summary>
        /// Gets Fby
        /// </summary>
        public double Fby { get { return _Fby; } }

        private readonly double _Fcpy;
        /// <summary>
        /// Gets Fcpy
        /// </summary>
        public double Fcpy { get { return _Fcpy; } }

        private readonly double _Fvy;
        /// <summary>
        /// Gets Fvy
        /// </summary>
        public double Fvy { get { return _Fvy; } }

        private readonly double _Ey;
        /// <summary>
        /// Gets Ey
        /// </summary>
        public double Ey { get { return _Ey; } }

        private readonly double _Eymin;
        /// <summary>
        /// Gets Eymin
        /// </summary>
        public double Eymin { get { return _Eymin; } }

        private readonly double _Fc;
        /// <summary>
        /// Gets Fc
        /// </summary>
        public double Fc { get { return _Fc; } }

        /// <summary>
        /// Gets the path in the material library
        /// </summary>
        public override string Path { get { return base.Path + "\\Glulam Softwood Bending\\" + ShortName; } }

        /// <summary>
        /// Gets the short name
        /// </summary>
        public override string ShortName { get { return "Softwood Glulam " + CombinationSymbol + " " + Species + " (" + StressClass + ")"; } }

        /// <summary>
        /// Gets a boolean value indicating if the material is Southern Pine
        /// </summary>
        public override bool IsSouthernPine { get { return Species.ToLowerInvariant().Contains("southern"); } }
        #endregion Public Properties

        #region Constructors
        /// <summary>
        /// Statically initializes the <see cref="GlulamSoftwoodBending"/> class
        /// </summary>
        static GlulamSoftwoodBending()
        {
            // This must be assigned before _Default is built: the default constructor calls
            // IsValid, and StressClasses.Contains on a null list would throw during type
            // initialization.
            StressClasses = ImmutableList.Create<string>("16F-1.3E", "20F-1.5E", "24F-1.7E", "24F-1.8E", "26F-1.9E", "28F-2.1E", "30F-2.1E");
            
            // The default instance is shared and immutable. It is the 16F-V3 Douglas Fir
            // combination in stress class 16F-1.3E, so it must pass IsValid.
            _Default = new GlulamSoftwoodBending();
        }

        /// <summary>
        /// Creates a new GlulamSoftwoodBending
        /// </summary>
        /// <param name="comboSymbol">The combination symbol (i.e. 16F-V3)</param>
        /// <param name="species">The species</param>
        /// <param name="stressClass">The stress class (i.e. 16F-1.3E)</param>
        /// <param name="nu">The Poisson's ratio</param>
        /// <param name="alpha">The coefficient of linear thermal expansion</param>
        /// <param name="gamma">The density</param>
        /// <param name="fbxplus">Fbxplus</param>
        /// <param name="fbxminus">Fbxminus</param>
        /// <param name="fcpxt">FcpxT</param>
        /// <param name="fcpxc">FcpxC</param>
        /// <param name="fvx">Fvx</param>
        /// <param name="ex">Ex</param>
        /// <param name="exmin">Exmin</param>
        /// <param name="fby">Fby</param>
        /// <param name="fcpy">Fcpy</param>
        /// <param name="fvy">Fvy</param>
        /// <param name="ey">Ey</param>
        /// <param name="eymin">Eymin</param>
        /// <param name="ft">Ft</param>
        /// <param name="fc">Fc</param>
        /// <param name="isCustom">A value indicating if this is a custom material</param>
        public GlulamSoftwoodBending(string comboSymbol, string species, string stressClass, double nu, double alpha, double gamma,
            double fbxplus, double fbxminus, double fcpxt, double fcpxc, double fvx, double ex, double exmin,
            double fby, double fcpy, double fvy, double ey, double eymin, double ft, double fc, bool isCustom)
            : base(ex, nu, alpha, gamma, ft, isCustom)
        {
            // Set properties
            _CombinationSymbol = comboSymbol;
            // The base receives ex as E and ft as Ft, so E always equals Ex. Ft is stored only in
            // the base.
            _Fbxplus = fbxplus;
            _Fbxminus = fbxminus;
            _FcpxT = fcpxt;
            _FcpxC = fcpxc;
            _Fvx = fvx;
            _Ex = ex;
            _Exmin = exmin;

            _Fby = fby;
            _Fcpy = fcpy;
            _Fvy = fvy;
            _Ey = ey;
            _Eymin = eymin;
            _Fc = fc;

            // All fields must be assigned before IsValid runs. A null string here fails validation
            // with a message instead of throwing in ShortName or IsSouthernPine.
            _StressClass = stressClass;
            _Species = species;

            // Validation runs after the Glulam base constructor has finished. An invalid material
            // never escapes the constructor; it throws IXRARIXException with the first failing
            // reason.
            string message = IsValid();
            if (message != null)
                throw new Core.Utility.IXRARIXException(message);
        }

        /// <summary>
        /// Creates a new GlulamSoftwoodBending
        /// </summary>
        public GlulamSoftwoodBending()
            : base(1500, 0.362, 2e-6, 1.8e-5, 0.975, false)
        {
            // Set properties
            _CombinationSymbol = "16F-V3";
            // The base arguments (1500, 0.362, 2e-6, 1.8e-5, 0.975) give E = 1500, matching _Ex,
            // and Ft = 0.975.
            _Fbxplus = 1.600;
            _Fbxminus = 1.250;
            _FcpxT = 0.560;
            _FcpxC = 0.560;
            _Fvx = 0.265;
            _Ex = 1500;
            // Exmin 790 is at most Ex 1500, and Eymin likewise at most Ey, as IsValid requires.
            _Exmin = 790;

            _Fby = 1.450;
            _Fcpy = 0.560;
            _Fvy = 0.230;
            _Ey = 1500;
            _Eymin = 790;
            _Fc = 1.500;

            // This must be one of the StressClasses entries, or the default constructor throws
            // from the static constructor.
            _StressClass = "16F-1.3E";
            _Species = "Douglas Fir";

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
            return new GlulamSoftwoodBendingBuilder(this);
        }

        /// <summary>
        /// Gets why this is not valid
        /// </summary>
        /// <returns>The reason why this isn't valid</returns>
        public override string IsValid()
        {
            // Base checks run first, so their message wins when several values are bad.
            var reason = base.IsValid();
            if (reason != null)
                return reason;

            if (string.IsNullOrEmpty(CombinationSymbol))
                return "Combination symbol cannot be null or empty";

            if (string.IsNullOrEmpty(StressClass))
                return "Stress class cannot be null or empty";
            // The match is exact and case-sensitive: "16f-1.3e" is rejected.
            if (!StressClasses.Contains(StressClass))
                return "Stress class was not recognized";

            if (string.IsNullOrEmpty(Species))
                return "Species cannot be null or empty";

            if (Fbxplus <= 0)
                return "Fbxplus must be positive";

            if (Fbxminus <= 0)
                return "Fbxminus must be positive";

            if (FcpxT <= 0)
                return "FcpxT must be positive";
            
            if (FcpxC <= 0)
                return "FcpxC must be positive";

            if (Fvx <= 0)
                return "Fvx must be positive";

            if (Ex <= 0)
                return "Ex must be positive";

            // Equality is allowed, so Exmin == Ex passes but Exmin > Ex does not.
            if (Exmin <= 0 || Exmin > Ex)
                return "Exmin must be positive and cannot be greater than Ex";

            if (Fby <= 0)
                return "Fby must be positive";

            if (Fcpy <= 0)
                return "Fcpy must be positive";

            if (Fvy <= 0)
                return "Fvy must be positive";

            if (Ey <= 0)
                return "Ey must be positive";

            // As with Exmin, Eymin may equal Ey but not exceed it.
            if (Eymin <= 0 || Eymin > Ey)
                return "Eymin must be positive and cannot be greater than Ey";

            if (Fc <= 0)
                return "Fc must be positive";

            return null;
        }

        /// <summary>
        /// Returns a boolean value indicating whether the specified material is the same as this one
        /// </summary>
        /// <param name="mat">The material to compare with this one</param>
        /// <returns>A value indicating whether the specified material is the same as this one</returns>
        public override bool IsSameMaterial(Material mat)
        {
            // The base comparison covers shared properties such as E and Ft; this override adds
            // only the glulam-specific fields.
            if (!base.IsSameMaterial(mat))
                return false;

            // A material of any other type, including null, is never the same as a bending glulam.
            var glulam = mat as GlulamSoftwoodBending;
            if (glulam == null)
                return false;

            // String fields compare ordinally and case-sensitively. Two nulls count as equal.
            if (!string.Equals(CombinationSymbol, glulam.CombinationSymbol))
                return false;
            if (!string.Equals(StressClass, glulam.StressClass))
                return false;
            if (!string.Equals(Species, glulam.Species))
                return false;

            // Doubles are compared through DoubleUtility.Equals rather than ==.
            if (!Core.Utility.DoubleUtility.Equals(Fbxplus, glulam.Fbxplus))
                return false;
            if (!Core.Utility.DoubleUtility.Equals(Fbxminus, glulam.Fbxminus))
                return false;
            if (!Core.Utility.DoubleUtility.Equals(FcpxT, glulam.FcpxT))
                return false;
            if (!Core.Utility.DoubleUtility.Equals(FcpxC, glulam.FcpxC))
                return false;
            if (!Core.Utility.DoubleUtility.Equals(Fvx, glulam.Fvx))
                return false;
            if (!Core.Utility.DoubleUtility.Equals(Ex, glulam.Ex))
                return false;
            if (!Core.Utility.DoubleUtility.Equals(Exmin, glulam.Exmin))
                return false;

            if (!Core.Utility.DoubleUtility.Equals(Fby, glulam.Fby))
                return false;
            if (!Core.Utility.DoubleUtility.Equals(Fcpy, glulam.Fcpy))
                return false;
            if (!Core.Utility.DoubleUtility.Equals(Fvy, glulam.Fvy))
                return false;
            if (!Core.Utility.DoubleUtility.Equals(Ey, glulam.Ey))
                return false;
            if (!Core.Utility.DoubleUtility.Equals(Eymin, glulam.Eymin))
                return false;
            if (!Core.Utility.DoubleUtility.Equals(Fc, glulam.Fc))
                return false;

            return true;
        }
        #endregion Methods
    }
}
