using IXRARIX.Core.Utility;

namespace IXRARIX.Data.Materials
{
    /// <summary>
    /// Represents a solid wood material
    /// </summary>
    public abstract class SolidWood : Material, ISolidWood, IWood
    {
        #region Public Properties
        private readonly double _Emin;
        /// <summary>
        /// Gets the minimum modulus of elasticity in the axial direction of the wood
        /// </summary>
        public double Emin { get { return _Emin; } }

        private readonly double _Ft;
        /// <summary>
        /// Gets the tension stress in the X direction of the wood
        /// </summary>
        public double Ft { get { return _Ft; } }

        private readonly double _Fc;
        /// <summary>
        /// Gets the compression stress in the X direction of the wood
        /// </summary>
        public double Fc { get { return _Fc; } }

        private readonly double _Fb;
        /// <summary>
        /// Gets the bending stress in the YZ direction of the wood
        /// </summary>
        public double Fb { get { return _Fb; } }

        private readonly double _Fv;
        /// <summary>
        /// Gets the horizontal shear stress in the XZ direction of the wood
        /// </summary>
        public double Fv { get { return _Fv; } }

        private readonly double _Fcp;
        /// <summary>
        /// Gets the bearing stress perpendicular to the grain in the XY direction of the wood
        /// </summary>
        public double Fcp { get { return _Fcp; } }

        private readonly string _Path;
        /// <summary>
        /// Gets the path in the library
        /// </summary>
        public override string Path { get { return _Path; } }

        /// <summary>
        /// Gets the color
        /// </summary>
        public override IXRARIXColor Color { get { return IXRARIXColor.BurlyWood; } }

        /// <summary>
        /// Every solid-wood subclass appends its own folder to this, producing base.Path +
        /// "\Wood\...".
        /// </summary>
        private string GetPath()
        {
            return base.Path + "\\Wood";
        }

        /// <summary>
        /// Gets a boolean value indicating if the material is Southern Pine
        /// </summary>
        public abstract bool IsSouthernPine { get; }
        #endregion Public Properties

        #region Constructors
        /// <summary>
        /// Creates a new wood material
        /// </summary>
        /// <param name="e">The modulus of elasticity in the axial direction of the wood</param>
        /// <param name="nu">The Poisson's ratio in the YZ direction of the wood</param>
        /// <param name="alpha">The coefficient of linear thermal expansion</param>
        /// <param name="gamma">The density</param>
        /// <param name="fb">Bending stress in the YZ direction of the wood</param>
        /// <param name="fv">Horizontal shear stress in the XZ direction of the wood</param>
        /// <param name="fcp">Bearing stress perpendicular to the grain in the XY direction of the wood</param>
        /// <param name="ft">Tension stress in the X direction of the wood</param>
        /// <param name="fc">Compression stress in the X direction of the wood</param>
        /// <param name="emin">The minimum modulus of elasticity in the axial direction of the wood</param>
        /// <param name="isCustom">A value indicating if this is a custom material</param>
        protected SolidWood(double e, double nu, double alpha, double gamma, 
            double fb, double fv, double fcp, double ft, double fc, double emin, bool isCustom)
            : base(e, nu, alpha, gamma, isCustom)
        {
            // All fields are assigned before validation because SolidWoodIsValid reads them.
            _Emin = emin;
            _Ft = ft;
            _Fc = fc;
            _Fb = fb;
            _Fv = fv;
            _Fcp = fcp;

            // Derived classes that override Path still reach this value through base.Path, since
            // GetPath in each of them reads it.
            _Path = GetPath();

            // This deliberately calls the private check, not the virtual IsValid. Derived
            // overrides would read Species, Grade and similar fields, which are still null while
            // this constructor runs, and would report them as missing. Each derived constructor
            // calls IsValid itself afterward.
            string message = SolidWoodIsValid();
            if (message != null)
                throw new Core.Utility.IXRARIXException(message);
        }
        #endregion Constructors

        #region Methods
        private string SolidWoodIsValid()
        {
            // Material-level checks come first; their message takes priority.
            var reason = base.IsValid();
            if (reason != null)
                return reason;

            // Emin may equal E but must not exceed it; zero or a negative value is rejected.
            if (Emin <= 0 || Emin > E)
                return "Emin must be positive and cannot be greater than E";

            if (Ft <= 0)
                return "Ft must be positive";

            if (Fc <= 0)
                return "Fc must be positive";

            if (Fb <= 0)
                return "Fbz must be positive";

            if (Fv <= 0)
                return "Fvy must be positive";

            if (Fcp <= 0)
                return "Fcp must be positive";

            return null;
        }

        /// <summary>
        /// Returns why this is valid
        /// </summary>
        public override string IsValid()
        {
            // The same checks are used during construction and afterward; subclasses extend this
            // by calling base.IsValid first.
            return SolidWoodIsValid();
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

            // This cast guards the Emin and stress comparisons against a Material that is not
            // solid wood.
            var solid = mat as SolidWood;
            if (solid == null)
                return false;

            if (!DoubleUtility.Equals(Emin, solid.Emin))
                return false;
            if (!DoubleUtility.Equals(Ft, solid.Ft))
                return false;
            if (!DoubleUtility.Equals(Fc, solid.Fc))
                return false;
            if (!DoubleUtility.Equals(Fb, solid.Fb))
                return false;
            if (!DoubleUtility.Equals(Fv, solid.Fv))
                return false;
            if (!DoubleUtility.Equals(Fcp, solid.Fcp))
                return false;

            return true;
        }
        #endregion Methods
    }
}
