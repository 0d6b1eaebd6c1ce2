using IXRARIX.Core.Interfaces;
using IXRARIX.Core.Utility;
using IXRARIX.FEA.Model;


namespace IXRARIX.FEA.Load
{
	/// <summary>
	/// Provides a method of creating a response spectrum analysis
	/// </summary>
	/// <remarks>Calculated results may be either a signed value based on assumptions provided by ASCE or a scalar envelope value</remarks>
	public class ResponseLoadCase : LoadCase
	{
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="id">Load case id</param>
        /// <param name="spectra">Response spectra to use</param>
        /// <param name="modeShapeCase">Mode shape data to use</param>
        /// <param name="loadFactors">Response spectrum factors in X, Y, and Z for this analysis</param>
        /// <param name="method">Response analysis method, GRAVITY or SQUARE_ROOT</param>
        /// <param name="damping">Damping factor for the response, default 5% or 0.05</param>
        /// <param name="createSignedResults">Indicate whether the results returned are signed (do not create an envelope)</param>
        /// <remarks>
        /// For <paramref name="spectra"/>, while the underlying model may support any number of 
        /// response spectra, it is assumed that for cateorization they take the form
        /// HORIZONTAL_MULTIPLE, VERTICAL_MULTIPLE, HORIZONTAL_FAULT_PARALLEL and
        /// VERTICAL_FAULT_PARALLEL.  Any vertical fault normal data defined will not be used.
        /// </remarks>
		public ResponseLoadCase(string id, ResponseSpectra spectra, ModeShapeCase modeShapeCase, double[] loadFactors, ETResponseMethod method, double damping, bool createSignedResults) : base(id)
		{
			Debugging.AssertObject(spectra, "spectra sent to ResponseLoadCase");
			Debugging.AssertObject(modeShapeCase, "modeShapeCase sent to ResponseLoadCase");
			// Exactly three factors are expected, one each for X, Y and Z; the copy below indexes
			// all three and throws if fewer are passed.
			Debugging.AssertCondition(loadFactors != null && loadFactors.Length == 3, "response case load factors do not exist");

			mSpectra = spectra;
			mModeShapeCase = modeShapeCase;
			// A private copy is taken so the caller's array cannot change the factors later.
			mLoadFactors = new double[3];

			mLoadFactors[0] = loadFactors[0];
			mLoadFactors[1] = loadFactors[1];
			mLoadFactors[2] = loadFactors[2];

			mResponseMethod = method;
			mDampingFactor = damping;
			mCreateSignedResults = createSignedResults;
		} // End of ResponseLoadCase constructor

		/// <summary>
		/// Response spectra to use for analysis
		/// </summary>
		public ResponseSpectra Spectra { get { return mSpectra; } }

		/// <summary>
		/// Method to use for response calculations
		/// </summary>
		public ETResponseMethod ResponseMethod { get { return mResponseMethod; } }

		/// <summary>
		/// Damping factor for the spectral response and the mode shape calculations
		/// </summary>
		public double DampingFactor { get { return mDampingFactor; } }

		/// <summary>
		/// Mode shape data
		/// </summary>
		public ModeShapeCase ModeShapeCase { get { return mModeShapeCase; } }

		/// <summary>
		/// Indicate whether the results returned are signed  (do not create an envelope)
		/// </summary>
		public bool CreateSignedResults { get { return mCreateSignedResults; } }

		/// <summary>
		/// Load factor for the provided direction
		/// </summary>
		/// <param name="dir">Direction</param>
		/// <returns>Desired factor</returns>
		public double Factor(Cartesian dir)
		{
            // The Cartesian value is used directly as the index, so X, Y and Z must map to 0, 1
            // and 2.
            return mLoadFactors[(int)dir];
		} // End of Factor

        private double[] mLoadFactors;
		private ResponseSpectra mSpectra;
		private ModeShapeCase mModeShapeCase;
		private double mDampingFactor;
		private ETResponseMethod mResponseMethod;
		private bool mCreateSignedResults;
	} // End of class ResponseLoadCase
}
