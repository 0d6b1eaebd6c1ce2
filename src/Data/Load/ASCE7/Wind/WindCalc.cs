#region Using Directives

using IXRARIX.Core.Geometry;
using IXRARIX.Core.Units;
using IXRARIX.Core.Utility;
using IXRARIX.Core.Utility.Reflection;
using System;
using IXRARIX.Core.Interfaces;
using IXRARIX.Core.Utility.Reporting;

#endregion

namespace IXRARIX.Data.Load.ASCE7.Wind
{
    /// <summary>
    /// Results of a wind load calculation.
    /// </summary>
    public class WindCalc
    {
        /// <summary>
        /// General error state, if no error exists then this is set to null, otherwise it
        /// will contain an error message.
        /// </summary>
        private readonly String mError;
        /// <summary>
        /// Summary page containing the pressure coefficients.
        /// </summary>
        private readonly PressureCoefficients mCp;
        /// <summary>
        /// Summary page containing the windward wall pressures.
        /// </summary>
        private readonly WindwardPressures mPwindward;
        /// <summary>
        /// Summary page containing the surface pressures on the building and roof.
        /// </summary>
        private readonly SurfacePressures mPsurface;
        /// <summary>
        /// Summary page containing the story forces.
        /// </summary>
        private readonly StoryForces mStoryForces;
        /// <summary>
        /// Summary page that contains the base shears for the building.
        /// </summary>
        private readonly BaseShears mBaseShears;

        /// <summary>
        /// Success constructor; leaves the error null so HasError reports false. Any of the pages
        /// may still be passed as null, since nothing here checks them.
        /// </summary>
        public WindCalc(PressureCoefficients cp, WindwardPressures windwardPressures, SurfacePressures surfacePressures,
                        StoryForces f, BaseShears v)
        {
            mCp = cp;
            mPwindward = windwardPressures;
            mPsurface = surfacePressures;
            mStoryForces = f;
            mBaseShears = v;

            // A null error is what marks this result as successful, and HasError tests exactly
            // that.
            mError = null;
        }

        /// <summary>
        /// Error constructor.
        /// </summary>
        /// <param name="error">The error message.</param>
        public WindCalc(String error)
        : this(null, null, null, null, null)
        {
            // An empty message would still count as an error through HasError, so callers must
            // supply real text.
            Debugging.AssertString(error, "should not use error constructor without an error");
            mError = error;
        }

        /// <summary>
        /// Gets the error message.
        /// </summary>
        /// <returns>The error message if there was an error, null otherwise.</returns>
        public String Error { get { return mError; } }

        /// <summary>
        /// Tells us if we have an error message or not.
        /// </summary>
        /// <returns>True if there is an error message, false otherwise.</returns>
        public bool HasError { get { return Error != null; } }

        /// <summary>
        /// Gets the pressure coefficients.
        /// </summary>
        /// <returns>The summary page containing the pressure coefficients.</returns>
        public PressureCoefficients Cp { get { return mCp; } }

        /// <summary>
        /// Gets the windward wall pressures.
        /// </summary>
        /// <returns>The summary page from the windward wall pressures.</returns>
        public WindwardPressures Pwindward { get { return mPwindward; } }

        /// <summary>
        /// Gets the surface pressures on the building and roof.
        /// </summary>
        /// <returns>The summary page containing the surface pressures.</returns>
        public SurfacePressures Psurface { get { return mPsurface; } }

        /// <summary>
        /// Returns the forces for each story.
        /// </summary>
        /// <returns>Story forces summary.</returns>
        public StoryForces StoryForces { get { return mStoryForces; } }

        /// <summary>
        /// Returns the base shear loads for the building.
        /// </summary>
        public BaseShears BaseShears { get { return mBaseShears; } }
    }
}
