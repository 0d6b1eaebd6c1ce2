namespace IXRARIX.Core.Engineering.Results
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using IXRARIX.Core.Engineering.Plate;
    using IXRARIX.Core.Units;
    using IXRARIX.Core.Utility;

    /// <summary>
    /// Contains extension methods for different plate results.
    /// </summary>
    public static class PlateResultExtensions
    {
        /// <summary>
        /// A singleton lazy evaluator for the cardinal list of plate planes.
        /// </summary>
        private static readonly Lazy<IReadOnlyList<PlatePlane>> mPlatePlanes = EnumHelpers.BuildLazyCollection<PlatePlane>();

        /// <summary>
        /// A singleton lazy evaluator for the cardinal list of plate local stresses.
        /// </summary>
        private static readonly Lazy<IReadOnlyList<PlateLocalStress>> mPlateLocalStresses = EnumHelpers.BuildLazyCollection<PlateLocalStress>();

        /// <summary>
        /// A singleton lazy evaluator for the cardinal list of plate global stresses.
        /// </summary>
        private static readonly Lazy<IReadOnlyList<PlateGlobalStress>> mPlateGlobalStresses = EnumHelpers.BuildLazyCollection<PlateGlobalStress>();

        /// <summary>
        /// A singleton lazy evaluator for the cardinal list of plate principal stresses.
        /// </summary>
        private static readonly Lazy<IReadOnlyList<PlatePrincipalStress>> mPlatePrincipalStresses = EnumHelpers.BuildLazyCollection<PlatePrincipalStress>();

        /// <summary>
        /// A singleton lazy evaluator for the cardinal list of plate local forces.
        /// </summary>
        private static readonly Lazy<IReadOnlyList<PlateLocalForce>> mPlateLocalForces = EnumHelpers.BuildLazyCollection<PlateLocalForce>();

        /// <summary>
        /// A singleton lazy evaluator for the cardinal list of plate global forces.
        /// </summary>
        private static readonly Lazy<IReadOnlyList<PlateGlobalForce>> mPlateGlobalForces = EnumHelpers.BuildLazyCollection<PlateGlobalForce>();

        /// <summary>
        /// A singleton lazy evaluator for the cardinal list of plate displacements.
        /// </summary>
        private static readonly Lazy<IReadOnlyList<PlateDisplacement>> mPlateDisplacements = EnumHelpers.BuildLazyCollection<PlateDisplacement>();

        /// <summary>
        /// Gets the planes defined in the plate section.
        /// </summary>
        public static IReadOnlyList<PlatePlane> Planes
        {
            // Built once on first access and shared afterward, in the order
            // EnumHelpers.BuildLazyCollection produces.
            get
            {
                return mPlatePlanes.Value;
            }
        }

        /// <summary>
        /// Gets the local stresses defined in the plate section.
        /// </summary>
        public static IReadOnlyList<PlateLocalStress> LocalStresses
        {
            get
            {
                // HasNanOrInfinity iterates this list, but only at the midplane.
                return mPlateLocalStresses.Value;
            }
        }

        /// <summary>
        /// Gets the global stresses defined in the plate section.
        /// </summary>
        public static IReadOnlyList<PlateGlobalStress> GlobalStresses
        {
            get
            {
                return mPlateGlobalStresses.Value;
            }
        }

        /// <summary>
        /// Gets the principal stresses defined in the plate section.
        /// </summary>
        public static IReadOnlyList<PlatePrincipalStress> PrincipalStresses
        {
            get
            {
                return mPlatePrincipalStresses.Value;
            }
        }

        /// <summary>
        /// Gets the local forces defined in the plate section.
        /// </summary>
        public static IReadOnlyList<PlateLocalForce> LocalForces
        {
            get
            {
                // HasNanOrInfinity iterates this list for the force check, so every member is
                // checked.
                return mPlateLocalForces.Value;
            }
        }

        /// <summary>
        /// Gets the global forces defined in the plate section.
        /// </summary>
        public static IReadOnlyList<PlateGlobalForce> GlobalForces
        {
            get
            {
                return mPlateGlobalForces.Value;
            }
        }

        /// <summary>
        /// Gets the plate displacements defined in the plate section.
        /// </summary>
        public static IReadOnlyList<PlateDisplacement> PlateDisplacements
        {
            get
            {
                // HasNanOrInfinity iterates this list, so every PlateDisplacement member it yields
                // is checked.
                return mPlateDisplacements.Value;
            }
        }

        /// <summary>
        /// Gets the IXRARIX unit associated to a plate global force
        /// </summary>
        /// <param name="type">The plate global force type.</param>
        /// <returns>The IXRARIX unit.</returns>
		public static ETUnit Unit(this PlateGlobalForce type)
        {
            var isMoment = IsMoment(type);

            // Moments use the linear moment unit, and shears and membrane forces use the linear
            // force unit, using the same split as IsMoment.
            return isMoment ? ETUnit.LINEAR_MOMENT_UNIT : ETUnit.LINEAR_FORCE_UNIT;
        }

        /// <summary>
        /// Gets whether or not a global force is a moment
        /// </summary>
        /// <param name="type">The type.</param>
        /// <returns>A value indicating if the force is a moment.</returns>
        public static bool IsMoment(PlateGlobalForce type)
        {
            // Treats every member declared before ShearX as a moment, so this depends on the enum
            // order: all moments must come before ShearX and all shears from ShearX on. Reordering
            // PlateGlobalForce or adding a member in the wrong place silently changes both this
            // and the unit chosen by Unit.
            return type < PlateGlobalForce.ShearX;
        }

        /// <summary>
        /// Return a nodal plate result by node index.
        /// </summary>
        /// <param name="result">The result.</param>
        /// <param name="zeroBasedNode">The zero based index of the plate location.</param>
		/// <returns>The plate result.</returns>
        public static IPlateResultLocation Result(this IPlateResult result, int zeroBasedNode)
        {
            // The index is converted through GetResult, so an index for a missing fourth node on a
            // triangle throws ArgumentOutOfRangeException.
            Debugging.AssertObject(result, "result sent to PlateResultExtensions.Result");

			return GetResult(result, zeroBasedNode);
        }

        /// <summary>
        /// Retrieves the plate results at a particular point.
        /// </summary>
        /// <param name="result">The result.</param>
        /// <param name="x">The x coordinate.</param>
        /// <param name="y">The y coordinate.</param>
        /// <param name="z">The z coordinate.</param>
		/// <returns>The plate result.</returns>
        public static IPlateResultLocation ResultAtPoint(this IPlateResult result, double x, double y, double z = 0)
        {
            Debugging.AssertObject(result, "result sent to PlateResultExtensions.ResultAtPoint");

            double[] areas;
            PlanarLocation[] locations;

            // A false return means the point cannot be interpolated, and the arrays must then not
            // be read. That is why both branches are kept apart.
            if (result.Plate.SetupPlateInterpolation(x, y, z, out areas, out locations))
            {
                // Interpolate over the bounding coordinates of the points to calculate the result
                IAllValuesLocationBuilder builder = ImmutablePlateResult.Builder.CreateAllValuesLocationBuilder(result.Plate);
                // Always reads exactly three corner locations and weights, so
                // SetupPlateInterpolation must return arrays of at least length three even for a
                // quadrilateral. The point is placed on one triangle of corners.
                for (int i = 0; i < 3; i++)
                {
                    PlanarLocation loc = locations[i];
                    // Each corner result is added with its area weight. If the weights sum to 1, a
                    // point at a corner gives that corner's value; for example weights 0.5, 0.25
                    // and 0.25 give half of the first corner plus a quarter of each of the others.
                    builder.Add(result[loc], areas[i]);
                }

                // Return a new result object
                return builder.ToImmutable();
            }
            else
            {
                // Can't interpolate or shouldn't interpolate; return null.
                return null;
            }
        }

        /// <summary>
        /// Gets the targeted plate displacement output at a node.
        /// </summary>
        /// <param name="result">The result.</param>
        /// <param name="type">The type of displacement to acquire.</param>
        /// <param name="zeroBasedNode">The node index.</param>
        /// <returns>The displacement output value.</returns>
        public static double Displacement(this IPlateResult result, PlateDisplacement type, int zeroBasedNode)
        {
            Debugging.AssertObject(result, "result sent to PlateResultExtensions.Displacement");

			// Indexes the location result by displacement type. Node4 on a triangle throws before
			// the indexer is reached.
			return GetResult(result, zeroBasedNode)[type];
        }

        /// <summary>
        /// Gets the targeted plate displacement output at a node.
        /// </summary>
        /// <param name="result">The result.</param>
        /// <param name="type">The type of displacement to acquire.</param>
        /// <param name="location">The node location.</param>
        /// <returns>The displacement output value.</returns>
        public static double Displacement(this IPlateResult result, PlateDisplacement type, PlanarLocation location)
        {
            Debugging.AssertObject(result, "result sent to PlateResultExtensions.Displacement");

			return GetResult(result, location)[type];
        }

        /// <summary>
        /// Retrieves the plate displacement at a particular point.
        /// </summary>
        /// <param name="result">The plate results.</param>
        /// <param name="type">The type of plate displacement to retrieve.</param>
        /// <param name="xloc">The x-coordinate.</param>
        /// <param name="yloc">The y-coordinate.</param>
        /// <param name="zloc">The z-coordinate.</param>
        /// <param name="w">The plate displacement</param>
        /// <returns>Calculates the location result at given coordinates. If 'value' is 'true' the calculation was successful.</returns>
        public static bool PlateDisplacementAtPoint(this IPlateResult result, PlateDisplacement type, double xloc, double yloc, double zloc, out double w)
        {
            Debugging.AssertObject(result, "result sent to PlateResultExtensions.PlateDisplacementAtPoint");

            // The out parameter must be assigned on every path, and the sum below accumulates into
            // it, so it has to start at zero before the loop.
            w = 0.0;
            double[] areas;
            PlanarLocation[] locations;

            // The sum is only valid when SetupPlateInterpolation succeeds. On failure w stays at
            // 0.0 and false is returned, so callers must check the return value rather than treat
            // 0.0 as a real displacement.
            if (result.Plate.SetupPlateInterpolation(xloc, yloc, zloc, out areas, out locations))
            {
                for (int i = 0; i < 3; i++)
                {
                    // Goes through the PlanarLocation overload, so the triangle Node4 check in
                    // GetResult also applies to interpolation corners.
                    double val = result.Displacement(type, locations[i]);
                    // For example, corner values 2, 4 and 6 with weights 0.5, 0.25 and 0.25 give 1
                    // + 1 + 1.5 = 3.5.
                    w += val * areas[i];
                }

                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Gets the local force output at a node.
        /// </summary>
        /// <param name="result">The result.</param>
        /// <param name="type">The local force.</param>
        /// <param name="zeroBasedNode">The node index.</param>
        /// <returns>The local force.</returns>
        public static double Force(this IPlateResult result, PlateLocalForce type, int zeroBasedNode)
        {
            Debugging.AssertObject(result, "result sent to PlateResultExtensions.Force");

			return GetResult(result, zeroBasedNode)[type];
        }

        /// <summary>
        /// Gets the local force output at a node.
        /// </summary>
        /// <param name="result">The result.</param>
        /// <param name="type">The local force.</param>
        /// <param name="location">The node location. Use PlanarLocation.Node1, 2, 3, etc to specify the location.</param>
        /// <returns>The local force.</returns>
        public static double Force(this IPlateResult result, PlateLocalForce type, PlanarLocation location)
        {
            Debugging.AssertObject(result, "result sent to PlateResultExtensions.Force");
            return GetResult(result, location)[type];
        }

        /// <summary>
        /// Gets the global force output at a node.
        /// </summary>
        /// <param name="result">The result.</param>
        /// <param name="type">The force type.</param>
        /// <param name="zeroBasedNode">The node index.</param>
        /// <returns>The global force.</returns>
        public static double Force(this IPlateResult result, PlateGlobalForce type, int zeroBasedNode)
        {
            Debugging.AssertObject(result, "result sent to PlateResultExtensions.Force");

			return GetResult(result, zeroBasedNode)[type];
        }

        /// <summary>
        /// Gets the global force output at a node.
        /// </summary>
        /// <param name="result">The result.</param>
        /// <param name="type">The force type.</param>
        /// <param name="location">The node location. Use PlanarLocation.Node1, 2, 3, etc to specify the location.</param>
        /// <returns>The global force.</returns>
        public static double Force(this IPlateResult result, PlateGlobalForce type, PlanarLocation location)
        {
            Debugging.AssertObject(result, "result sent to PlateResultExtensions.Force");
            return GetResult(result, location)[type];
        }

        /// <summary>
        /// Gets the local stress output at a node.
        /// </summary>
        /// <param name="result">The result.</param>
        /// <param name="type">The local stress.</param>
        /// <param name="zeroBasedNode">The node index.</param>
        /// <param name="plane">The plane.</param>
        /// <returns>The local stress value.</returns>
        public static double Stress(this IPlateResult result, PlateLocalStress type, int zeroBasedNode, PlatePlane plane)
        {
            Debugging.AssertObject(result, "result sent to PlateResultExtensions.Stress");

			// The plane selects top, bottom or middle surface values. The same type can differ
			// between planes.
			return GetResult(result, zeroBasedNode)[type, plane];
        }

        /// <summary>
        /// Gets the local stress output at a node.
        /// </summary>
        /// <param name="result">The result.</param>
        /// <param name="type">The local stress.</param>
        /// <param name="location">The node location. Use PlanarLocation.Node1, 2, 3, etc to specify the location.</param>
        /// <param name="plane">The plane.</param>
        /// <returns>The local stress value.</returns>
        public static double Stress(this IPlateResult result, PlateLocalStress type, PlanarLocation location, PlatePlane plane)
        {
            Debugging.AssertObject(result, "result sent to PlateResultExtensions.Stress");

            return GetResult(result, location)[type, plane];
        }

        /// <summary>
        /// Gets the global stress output at a node.
        /// </summary>
        /// <param name="result">The result.</param>
        /// <param name="type">The global stress.</param>
        /// <param name="zeroBasedNode">The node index.</param>
        /// <param name="plane">The plane.</param>
        /// <returns>The global stress value.</returns>
        public static double Stress(this IPlateResult result, PlateGlobalStress type, int zeroBasedNode, PlatePlane plane)
        {
            Debugging.AssertObject(result, "result sent to PlateResultExtensions.Stress");
            return GetResult(result, zeroBasedNode)[type, plane];
        }

        /// <summary>
        /// Gets the global stress output at a node.
        /// </summary>
        /// <param name="result">The result.</param>
        /// <param name="type">The global stress.</param>
        /// <param name="location">The node location. Use PlanarLocation.Node1, 2, 3, etc to specify the location.</param>
        /// <param name="plane">The plane.</param>
        /// <returns>The global stress value.</returns>
        public static double Stress(this IPlateResult result, PlateGlobalStress type, PlanarLocation location, PlatePlane plane)
        {
            Debugging.AssertObject(result, "result sent to PlateResultExtensions.Stress");
            return GetResult(result, location)[type, plane];
        }

        /// <summary>
        /// Gets the principal stress output at a node.
        /// </summary>
        /// <param name="result">The result.</param>
        /// <param name="type">The principal stress.</param>
        /// <param name="zeroBasedNode">The node index.</param>
        /// <param name="plane">The plane.</param>
        /// <returns>The principal stress value.</returns>
        public static double Stress(this IPlateResult result, PlatePrincipalStress type, int zeroBasedNode, PlatePlane plane)
        {
            Debugging.AssertObject(result, "result sent to PlateResultExtensions.Stress");

			return GetResult(result, zeroBasedNode)[type, plane];
        }

        /// <summary>
        /// Gets the principal stress output at a node.
        /// </summary>
        /// <param name="result">The result.</param>
        /// <param name="type">The principal stress.</param>
        /// <param name="location">The node location. Use PlanarLocation.Node1, 2, 3, etc to specify the location.</param>
        /// <param name="plane">The plane.</param>
        /// <returns>The principal stress value.</returns>
        public static double Stress(this IPlateResult result, PlatePrincipalStress type, PlanarLocation location, PlatePlane plane)
        {
            Debugging.AssertObject(result, "result sent to PlateResultExtensions.Stress");
            return GetResult(result, location)[type, plane];
        }

        /// <summary>
        /// Finds the maximum and minimum principal stresses on the top and bottom planes.
        /// </summary>
        /// <param name="result">The plate result.</param>
        /// <returns>The principal stress value that extends furthest from 0.</returns>
        public static double ExtremeStress(this IPlateResult result)
        {
            Debugging.AssertObject(result, "result sent to PlateResultExtensions.ExtremeStress");

            // Each summary is built from the whole result for one plane, so the extreme comes from
            // all nodes on both faces.
            var topPlane = new PlatePrincipalStressSummary(result, PlatePlane.TopPlane);
            var bottomPlane = new PlatePrincipalStressSummary(result, PlatePlane.BottomPlane);

            // Combines the top and bottom plane principal stress ranges into one envelope and
            // returns the value furthest from zero. The midplane is not considered.
            return topPlane.StressRange.Envelope(bottomPlane.StressRange).MostExtreme;
        }

        /// <summary>
        /// Gets the bearing pressure output at a node in force/length^2 units.
        /// </summary>
        /// <param name="result">The result.</param>
        /// <param name="zeroBasedNode">The node index.</param>
        /// <returns>The bearing pressure value.</returns>
        public static double BearingPressure(this IPlateResult result, int zeroBasedNode)
        {
            Debugging.AssertObject(result, "result sent to PlateResultExtensions.BearingPressure");

            return GetResult(result, zeroBasedNode).BearingPressure;
        }

        /// <summary>
        /// Gets the bearing pressure output at a node in force/length^2 units.
        /// </summary>
        /// <param name="result">The result.</param>
        /// <param name="location">The node location. Use PlanarLocation.Node1, 2, 3, etc to specify the location.</param>
        /// <returns>The bearing pressure value.</returns>
        public static double BearingPressure(this IPlateResult result, PlanarLocation location)
        {
            Debugging.AssertObject(result, "result sent to PlateResultExtensions.BearingPressure");

            return GetResult(result, location).BearingPressure;
        }

        /// <summary>
        /// Gets all bearing pressures for a plate.
        /// </summary>
        /// <param name="result">The result.</param>
        /// <returns>The nodal results as a readonly collection.</returns>
        public static IReadOnlyList<double> BearingPressures(this IPlateResult result)
        {
            Debugging.AssertObject(result, "result sent to PlateResultExtensions.BearingPressures");

            // Uses NodeLocations, so the list follows that method's node order and length, for
            // example three entries for a triangle. The list is built eagerly, so later changes to
            // the result are not reflected in it.
            return result.Plate.NodeLocations().Select(l => result[l].BearingPressure).ToList();
        }

        /// <summary>
        /// Gets all displacement values of the same type from all of the nodes a plate.
        /// </summary>
        /// <param name="result">The result.</param>
        /// <param name="type">The type.</param>
        /// <returns>The collection of values.</returns>
        public static IReadOnlyList<double> Displacements(this IPlateResult result, PlateDisplacement type)
        {
            Debugging.AssertObject(result, "result sent to PlateResultExtensions.Displacements");

            // The order follows NodeLocations, so the index in this list matches the node order
            // used by the node overloads.
            return result.Plate.NodeLocations().Select(l => result[l][type]).ToList();
        }

        /// <summary>
        /// Gets all local force values of a certain type
        /// </summary>
        /// <param name="result">The result.</param>
        /// <param name="type">The type.</param>
        /// <returns>The collection of values ordered ascending by the enumerated location value.</returns>
        public static IReadOnlyList<double> Forces(this IPlateResult result, PlateLocalForce type)
        {
            Debugging.AssertObject(result, "result sent to PlateResultExtensions.Forces");

            return result.Plate.NodeLocations().Select(l => result[l][type]).ToList();
        }

        /// <summary>
        /// Gets all global force values of a certain type.
        /// </summary>
        /// <param name="result">The result.</param>
        /// <param name="type">The force type.</param>
        /// <returns>The collection of values ordered ascending by the enumerated location value.</returns>
        public static IReadOnlyList<double> Forces(this IPlateResult result, PlateGlobalForce type)
        {
            Debugging.AssertObject(result, "result sent to PlateResultExtensions.Forces");

            return result.Plate.NodeLocations().Select(l => result[l][type]).ToList();
        }

        /// <summary>
        /// Gets all local stress values of a certain type in the same plane.
        /// </summary>
        /// <param name="result">The result.</param>
        /// <param name="type">The local stress.</param>
        /// <param name="plane">The plane being used.</param>
        /// <returns>The collection of values ordered ascending by the enumerated location value.</returns>
        public static IReadOnlyList<double> Stresses(this IPlateResult result, PlateLocalStress type, PlatePlane plane)
        {
            Debugging.AssertObject(result, "result sent to PlateResultExtensions.Stresses");

            return result.Plate.NodeLocations().Select(l => result[l][type, plane]).ToList();
        }

        /// <summary>
        /// Gets all global stress values of a certain type in the same plane.
        /// </summary>
        /// <param name="result">The result.</param>
        /// <param name="type">The global stress.</param>
        /// <param name="plane">The plane being used.</param>
        /// <returns>The collection of values ordered ascending by the enumerated location value.</returns>
        public static IReadOnlyList<double> Stresses(this IPlateResult result, PlateGlobalStress type, PlatePlane plane)
        {
            Debugging.AssertObject(result, "result sent to PlateResultExtensions.Stresses");

            return result.Plate.NodeLocations().Select(l => result[l][type, plane]).ToList();
        }

        /// <summary>
        /// Gets all principal stress values of a certain type in the same plane.
        /// </summary>
        /// <param name="result">The result.</param>
        /// <param name="type">The global stress.</param>
        /// <param name="plane">The plane being used.</param>
        /// <returns>The collection of values ordered ascending by the enumerated location value.</returns>
        public static IReadOnlyList<double> Stresses(this IPlateResult result, PlatePrincipalStress type, PlatePlane plane)
        {
            Debugging.AssertObject(result, "result sent to PlateResultExtensions.Stresses");

            return result.Plate.NodeLocations().Select(l => result[l][type, plane]).ToList();
        }

        /// <summary>
        /// Gets the governing displacement range.
        /// </summary>
        /// <param name="result">The result.</param>
        /// <param name="type">The type.</param>
        /// <param name="idOverride">An override to the assigned idnetifier for the range.</param>
        /// <returns>The result range.</returns>
        public static ResultRange GetRange(this IPlateResult result, PlateDisplacement type, string idOverride = null)
        {
            Debugging.AssertObject(result, "result sent to PlateResultExtensions.GetRange");

            // Max is passed before Min, which is the order the ResultRange constructor takes here.
            // Swapping them would flip the reported range. A null idOverride falls back to the
            // plate's name.
            return new ResultRange(
                Max(result, i => Displacement(result, type, i)),
                Min(result, i => Displacement(result, type, i)),
                ETUnit.LENGTH_SMALL_UNIT,
                idOverride ?? result.Plate.Name);
        }

        /// <summary>
        /// Gets the bearing pressure range.
        /// </summary>
        /// <param name="result">The result.</param>
        /// <param name="idOverride">An override to the assigned idnetifier for the range.</param>
        /// <returns>The result range.</returns>
        public static ResultRange BearingPressureRange(this IPlateResult result, string idOverride = null)
        {
            Debugging.AssertObject(result, "result sent to PlateResultExtensions.BearingPressureRange");

            // Pressure uses the pressure unit, unlike the stress ranges below, even though both
            // are force per area.
            return new ResultRange(
                Max(result, i => result.BearingPressure(i)),
                Min(result, i => result.BearingPressure(i)),
                ETUnit.PRESSURE_UNIT,
                idOverride ?? result.Plate.Name);
        }

        /// <summary>
        /// Gets the governing stress range.
        /// </summary>
        /// <param name="result">The result.</param>
        /// <param name="stress">The local stress.</param>
        /// <param name="plane">The plane of the stress.</param>
        /// <param name="idOverride">An override to the assigned idnetifier for the range.</param>
        /// <returns>The result range.</returns>
        public static ResultRange GetRange(this IPlateResult result, PlateLocalStress stress, PlatePlane plane, string idOverride = null)
        {
            Debugging.AssertObject(result, "result sent to PlateResultExtensions.GetRange");

            return new ResultRange(
                Max(result, i => Stress(result, stress, i, plane)),
                Min(result, i => Stress(result, stress, i, plane)),
                ETUnit.STRESS_UNIT,
                idOverride ?? result.Plate.Name);
        }

        /// <summary>
        /// Gets the governing stress range.
        /// </summary>
        /// <param name="result">The result.</param>
        /// <param name="stress">The local stress.</param>
        /// <param name="plane">The plane of the stress.</param>
        /// <param name="idOverride">An override to the assigned idnetifier for the range.</param>
        /// <returns>The result range.</returns>
        public static ResultRange GetRange(this IPlateResult result, PlateGlobalStress stress, PlatePlane plane, string idOverride = null)
        {
            Debugging.AssertObject(result, "result sent to PlateResultExtensions.GetRange");

            return new ResultRange(
                Max(result, i => Stress(result, stress, i, plane)),
                Min(result, i => Stress(result, stress, i, plane)),
                ETUnit.STRESS_UNIT,
                idOverride ?? result.Plate.Name);
        }

        /// <summary>
        /// Gets the governing stress range.
        /// </summary>
        /// <param name="result">The result.</param>
        /// <param name="stress">The local stress.</param>
        /// <param name="plane">The plane of the stress.</param>
        /// <param name="idOverride">An override to the assigned idnetifier for the range.</param>
        /// <returns>The result range.</returns>
        public static ResultRange GetRange(this IPlateResult result, PlatePrincipalStress stress, PlatePlane plane, string idOverride = null)
        {
            Debugging.AssertObject(result, "result sent to PlateResultExtensions.GetRange");

            return new ResultRange(
                Max(result, i => Stress(result, stress, i, plane)),
                Min(result, i => Stress(result, stress, i, plane)),
                ETUnit.STRESS_UNIT,
                idOverride ?? result.Plate.Name);
        }

        /// <summary>
        /// Gets the governing result range.
        /// </summary>
        /// <param name="result">The plate result.</param>
        /// <param name="force">The force type.</param>
        /// <param name="idOverride">An override to the assigned idnetifier for the range.</param>
        /// <returns>The minimum and maximum values in the result range.</returns>
        public static ResultRange GetRange(this IPlateResult result, PlateLocalForce force, string idOverride = null)
        {
            Debugging.AssertObject(result, "result sent to PlateResultExtensions.GetRange");

            ETUnit unit = ETUnit.LINEAR_MOMENT_UNIT;
            // Uses the same ordering rule as IsMoment: members before ShearX get the linear moment
            // unit and members from ShearX on get the linear force unit. If PlateLocalForce is
            // reordered, ranges will be reported in the wrong unit.
            if (force >= PlateLocalForce.ShearX)
            {
                unit = ETUnit.LINEAR_FORCE_UNIT;
            }

            return new ResultRange(
                Max(result, i => Force(result, force, i)),
                Min(result, i => Force(result, force, i)),
                unit,
                idOverride ?? result.Plate.Name);
        }

        /// <summary>
        /// Gets the governing result range.
        /// </summary>
        /// <param name="result">The plate result.</param>
        /// <param name="force">The force type.</param>
        /// <param name="idOverride">An override to the assigned idnetifier for the range.</param>
        /// <returns>The minimum and maximum values in the result range.</returns>
        public static ResultRange GetRange(this IPlateResult result, PlateGlobalForce force, string idOverride = null)
        {
            Debugging.AssertObject(result, "result sent to PlateResultExtensions.GetRange");

            ETUnit unit = ETUnit.LINEAR_MOMENT_UNIT;
            // This repeats the rule in IsMoment inline rather than calling it, so the two places
            // must be kept in step if the split point in PlateGlobalForce ever moves.
            if (force >= PlateGlobalForce.ShearX)
            {
                unit = ETUnit.LINEAR_FORCE_UNIT;
            }

            return new ResultRange(
                Max(result, i => Force(result, force, i)),
                Min(result, i => Force(result, force, i)),
                unit,
                idOverride ?? result.Plate.Name);
        }

        /// <summary>
        /// Checks whether any of the result values are an infinity or not-a-number value.
        /// </summary>
        /// <param name="result">The plate results.</param>
        /// <returns><c>true</c> if there are any NaN or Infinity values; otherwise, <c>false</c>.</returns>
        public static bool HasNanOrInfinity(this IPlateResult result)
        {
            Debugging.AssertObject(result, "result sent to PlateResultExtensions.HasNanOrInfinity");

            // Only checks local stresses on the midplane, local forces, displacements and bearing
            // pressure. Global forces, global and principal stresses, and the top and bottom
            // planes are not examined. Any stops at the first bad value found.
            return
                result.Plate.ResultLocations()
                .Any(loc => LocalStresses.Any(s => result[loc][s, PlatePlane.MidPlane].IsNanOrInfinity()) ||
                    LocalForces.Any(f => result[loc][f].IsNanOrInfinity()) ||
                    PlateDisplacements.Any(d => result[loc][d].IsNanOrInfinity()) ||
                    result[loc].BearingPressure.IsNanOrInfinity());
        }

        /// <summary>
        /// Gets the result at the specified node. The
        /// node must be correctly specified as a result,
        /// not as a longitudinal point.
        /// </summary>
        /// <param name="result">The plate results.</param>
        /// <param name="location">The location.</param>
        /// <returns>The specified result or exception.</returns>
        /// <exception cref="System.ArgumentOutOfRangeException">Can't ask a triangle for its fourth node.</exception>
        private static IPlateResultLocation GetResult(IPlateResult result, PlanarLocation location)
        {
            Debugging.AssertObject(result, "result sent to PlateResultExtensions.GetResult");

            // A triangle has only three nodes, so asking for Node4 is rejected here rather than
            // passed to the indexer. For a quadrilateral every location goes straight to the
            // indexer.
            if (result.Plate.IsATriangle() && location == PlanarLocation.Node4)
            {
                throw new ArgumentOutOfRangeException("Can't ask a triangle for its fourth node");
            }

            return result[location];
        }

        /// <summary>
        /// Gets the result for the specified node
        /// indexed from zero.
        /// </summary>
        /// <param name="result">The plate results.</param>
        /// <param name="iNode">The node index.</param>
        /// <returns>The specified result or exception.</returns>
        private static IPlateResultLocation GetResult(IPlateResult result, int iNode)
        {
            Debugging.AssertObject(result, "result sent to PlateResultExtensions.GetResult");

            // The zero based index is turned into a PlanarLocation first, so index 3 on a triangle
            // ends up in the Node4 check and throws.
            PlanarLocation loc = iNode.Location();
            return GetResult(result, loc);
        }

        /// <summary>
        /// Gets the minimum value from a selector.
        /// </summary>
        /// <param name="result">The result.</param>
        /// <param name="selector">The selector.</param>
        /// <returns>The minimum value.</returns>
        private static double Min(IPlateResult result, Func<int, double> selector)
        {
            Debugging.AssertObject(result, "result sent to PlateResultExtensions.Min");
            Debugging.AssertObject(selector, "selector sent to PlateResultExtensions.Min");

            // Scans indices 0 to NodeCount - 1, so for a triangle the selector never asks for
            // Node4. If NodeCount is zero, Enumerable.Min throws InvalidOperationException because
            // the sequence is empty.
            return Enumerable.Range(0, result.Plate.NodeCount()).Min(selector);
        }

        /// <summary>
        /// Gets the maximum value from a selector.
        /// </summary>
        /// <param name="result">The result.</param>
        /// <param name="selector">The selector.</param>
        /// <returns>The maximum value.</returns>
        private static double Max(IPlateResult result, Func<int, double> selector)
        {
            Debugging.AssertObject(result, "result sent to PlateResultExtensions.Max");
            Debugging.AssertObject(selector, "selector sent to PlateResultExtensions.Max");

            // Same index range as Min. An empty plate throws InvalidOperationException here, and
            // each call evaluates the selector again for every node, so a range costs two passes
            // over the nodes.
            return Enumerable.Range(0, result.Plate.NodeCount()).Max(selector);
        }
    }
}
