/*
 * Holds the share of one area load that falls on one plate, as a load magnitude at each plate
 * node. The constructor keeps an immutable form of the plate and at most one magnitude per node.
 * ToFEA turns the node values into a scaled linear mesh load for the analysis model. Resultant
 * integrates the linearly varying load over a triangle to get a force and moments about the plate
 * centroid. ResultantOverBoundary estimates how much load falls inside a polygon.
 */
using System.Collections.Generic;
using System.Linq;
using IXRARIX.FEA.Model;
using IXRARIX.FEA.Load;
using IXRARIX.Core.Engineering;
using IXRARIX.Core.Engineering.Plate;
using IXRARIX.Core.Interfaces;
using IXRARIX.Core.Geometry;
using IXRARIX.Core.Utility;
using System.Collections.Immutable;

namespace IXRARIX.FEA.LoadGeneration
{
	public class AreaPlateLoad
	{
		/// <summary>
		/// Area load id to which this is associated
		/// </summary>
		private readonly int areaLoadID;
		/// <summary>
		/// plateID - the ID of the corresponding plate
		/// </summary>
		private readonly int plateID;
		/// <summary>
		/// The actual plate
		/// </summary>
		private readonly ImmutablePlate plate;
		/// <summary>
		/// The load magnitude at each node in the plate
		/// </summary>
		private readonly IReadOnlyList<double> magnitudes;

		public AreaPlateLoad(IPlate plate, int plateID, int loadID, IEnumerable<double> magnitudes)
		{
			this.plateID = plateID;
			this.plate = plate.ToImmutable();
			// Take drops extra magnitudes; if too few are supplied the list stays short and the
			// assertion below reports it. The field must be set first, because the assertion reads
			// it through Magnitudes.
			this.magnitudes = magnitudes.Take(Plate.NodeCount()).ToImmutableList();
			Debugging.AssertCondition(Magnitudes.Count == Plate.NodeCount(), "wrong number of magnitudes in AreaPlateLoad");
			this.areaLoadID = loadID;
		}

		public int PlateID
		{
			get
			{
				return plateID;
			}
		}
		public int AreaLoad
		{
			get
			{
				return areaLoadID;
			}
		}
		public ImmutablePlate Plate
		{
			get { return plate; }
		}
		public IVector3D LoadDirection
		{
			get
			{
				return this.plate.Transform.LocalZ;
			}
		}


		public IReadOnlyList<double> Magnitudes
		{
			get { return this.magnitudes; }
		}

		public double Magnitude(int zeroBasedNode)
		{
			Debugging.AssertCondition(zeroBasedNode >= 0 && zeroBasedNode < Plate.NodeCount(), "zeroBasedNode out of range");
			return this.magnitudes[zeroBasedNode];
		}

		/// <summary>
		/// Each node value is multiplied by factor, so magnitudes 2, 2, 3 with factor 1.5 become 3,
		/// 3, 4.5. Node 3 is written only when the target plate has more than three nodes.
		/// </summary>
		public PlateLoad ToFEA(string productID, IXRARIX.FEA.Model.Plate plate, double factor)
		{
			PlateLoad result = new PlateLoad(productID, plate, PlateLoadType.LinearMesh); // convert to line type

			result.Magnitude(0, this.Magnitude(0) * factor);
			result.Magnitude(1, this.Magnitude(1) * factor);
			result.Magnitude(2, this.Magnitude(2) * factor);
			if (plate.NodeCount > 3)
			{
				result.Magnitude(3, this.Magnitude(3) * factor);
			}

			return result;
		}


		public double Resultant(GlobalDOF dof)
		{
			// The integration below works only on three corners, so quadrilateral plates are
			// rejected.
			if (Plate.CornerPoints.Count != 3)
			{
				throw new IXRARIXException("Expecting triangles");
			}
			// DX, DY and RZ return zero without integrating.
			if (dof == GlobalDOF.DX || dof == GlobalDOF.DY || dof == GlobalDOF.RZ)
				return 0d;

			IXRARIX.Core.Engineering.MeshResults.TriangleResult tr = new IXRARIX.Core.Engineering.MeshResults.TriangleResult(
				Magnitude(0), Magnitude(1), Magnitude(2));
			var cps = Plate.CornerPoints;
			// V is the integral of the interpolated node magnitudes over the triangle, which is
			// the total force.
			double V = IXRARIX.Core.Engineering.MeshResults.TriangleIntegration.Integrate_Phi(tr, cps);
			if (dof == GlobalDOF.RX)
			{
				double m = IXRARIX.Core.Engineering.MeshResults.TriangleIntegration.Integrate_YPhi(tr, cps);
				// yBar is the y position of the load's resultant, with 0 used when V is 0 to avoid
				// dividing by zero. The moment is taken about the plate centroid: V = 10 with yBar
				// 0.2 above Centroid.Y gives RX = 2.
				double yBar = V == 0d ? 0d : m / V;
				return (yBar - Plate.Centroid.Y) * V;
			}
			else if (dof == GlobalDOF.RY)
			{
				double m = IXRARIX.Core.Engineering.MeshResults.TriangleIntegration.Integrate_XPhi(tr, cps);
				double xBar = V == 0d ? 0d : m / V;
				// The sign is negated for RY, so V = 10 with xBar 0.2 beyond Centroid.X gives RY =
				// -2.
				return -(xBar - Plate.Centroid.X) * V;
			}
			else
			{ // straight force
				// DZ returns the total force V.
				return V;
			}
		}

		public double ResultantOverBoundary(IPolygon3D boundary)
		{
			List<Polygon3D> results;
			// The plate outline is clipped against the boundary, and results holds the overlapping
			// pieces.
			if (Polygon3DClipper.Default.Intersect(new Polygon3D(Plate), boundary, out results))
			{
				// Uses the mean node magnitude times the overlap area, so a varying load is
				// treated as uniform: magnitudes 1, 2, 3 give 2, and an overlap of 0.5 gives 1.
				return Magnitudes.Average() * results.Sum(r => r.Area);
			}
			else
			{
				// No overlap gives zero load.
				return 0;
			}
		}
	}
}
