/*
 * Collects membrane and bending force results for one meshed model area: a resultant per side, a
 * unit force per meshed side node, and top and bottom resultants and unit forces along interior
 * lines. The constructor sizes flat arrays from the area's per-side and per-line node counts and
 * looks up each meshed node in the model. AddInEdgeResult and AddInInteriorLineResult project node
 * forces into fresh zeroed arrays and add them through the matching AddIn methods. Accessors work
 * out offsets from the stored counts, and GetRawResults and SetRawResults pass copies of all four
 * arrays for superposition and extreme tracking.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using IXRARIX.Core.Geometry;
using IXRARIX.Core.Interfaces;
using IXRARIX.Core.Utility;
using IXRARIX.FEA.Model;


namespace IXRARIX.FEA.Results.Engine
{
	/// <summary>
	/// Every flat array keeps AreaResultTypes consecutive doubles per entry, and (int)f picks the
	/// slot inside an entry, so an ETAreaForce value must lie in 0..4 to stay inside its own entry.
	/// </summary>
	public class AreaResult
	{
		private ModelArea mArea;
		/// <summary>
		/// Side count taken at construction; the accessors and the Max scans loop over this, not
		/// the area's current count.
		/// </summary>
		private int mAreaSideCount;
		/// <summary>
		/// Meshed node count for each side; prefix sums of these locate a side's block in the unit
		/// results and the node list.
		/// </summary>
		private int[] mAreaSidePointCount;
		/// <summary>
		/// Running total of the doubles allocated across all four result arrays.
		/// </summary>
		private int mDoubleSize;
		/// <summary>
		/// Side-major: side s holds indexes s*5 to s*5+4.
		/// </summary>
		private double[] mAreaResultants;
		/// <summary>
		/// One 5-slot entry per meshed side node, with the sides' nodes placed one after another in
		/// side order.
		/// </summary>
		private double[] mAreaUnitResults;
		private int mAreaInteriorLineCount;
		private int[] mAreaInteriorLinePointCount;
		/// <summary>
		/// Top block of interiorLineCount*5 entries, followed by a bottom block of the same size.
		/// </summary>
		private double[] mAreaInteriorLineResultants;
		/// <summary>
		/// Top block of one 5-slot entry per interior line node, then a bottom block of the same
		/// size, starting at mAreaInteriorLinePointTotalCount*5.
		/// </summary>
		private double[] mAreaInteriorLineUnitResults;
		/// <summary>
		/// Same order as the entries of mAreaUnitResults, so AreaResultIndex also indexes this
		/// list.
		/// </summary>
		private List<Node> mAreaPointNodes;
		private List<Node> mAreaInteriorLinePointNodes;
		private int mAreaInteriorLinePointTotalCount;
		private int mAreaSidePointTotalCount;
		public const int AreaResultTypes = 5; // Membrane force, membrane force resultant, bending moment, and bending moment resultants, F for Force per Meter, R for total Resultant

		/// <summary>
		/// Geometry is gathered by SetupAreaResult before any array is sized, and each meshed
		/// location is then looked up with theModel.NodeAt and asserted to give a node. If the side
		/// data is missing, the side arrays are not allocated; with no interior lines, the interior
		/// arrays stay null and the interior line count stays 0.
		/// </summary>
		public AreaResult(StructuralModel theModel, ModelArea a)
		{
			mAreaPointNodes = new List<Node>();
			mAreaInteriorLinePointNodes = new List<Node>();

			Debugging.AssertObject(a, "ModelArea passed to FEA AreaResult");
			int[] sideIndexes;
			int pointCount;
			double[,] sidePointLocations;
			int[] interiorLineIndexes;
			double[,] interiorPointLocations;
			SetupAreaResult(a, out sideIndexes, out pointCount, out sidePointLocations, out interiorLineIndexes, out interiorPointLocations);

			int sideCount = a.AreaSides();
			int interiorLineCount = a.InteriorLineCount();
			int interiorLinePointTotalCount = a.TotalInteriorLineNodeCount();

			mArea = a;
			mAreaSideCount = sideCount;
			mAreaInteriorLinePointTotalCount = interiorLinePointTotalCount;
			mAreaSidePointTotalCount = pointCount;
			
			Debugging.AssertCondition(sideCount > 0 && pointCount > 0 && sideIndexes != null && sidePointLocations != null, "side indexes or point coordinates do not exist or sideCount or meshedSideNodeCount is out of range");
			// Besides the assertion above, this guard lets construction go on without side arrays
			// when the data is missing.
			if (sideCount > 0 && pointCount > 0 && sideIndexes != null && sidePointLocations != null)
			{
				mAreaSidePointCount = new int[sideCount];
				for (int i = 0; i < sideCount; i++)
				{
					mAreaSidePointCount[i] = sideIndexes[i];
				}
				
				// For example, a four-sided area gets 4 * 5 = 20 resultant slots.
				mDoubleSize = sideCount * AreaResultTypes;
				mAreaResultants = new double[mDoubleSize];
				for (int i = 0; i < mDoubleSize; i++)
				{
					mAreaResultants[i] = 0;
				}

				// For example, 12 meshed side nodes give 12 * 5 = 60 unit-result slots.
				int unitSize = pointCount * AreaResultTypes;
				mAreaUnitResults = new double[unitSize];
				mDoubleSize += unitSize;
				for (int i = 0; i < unitSize; i++)
				{
					mAreaUnitResults[i] = 0;
				}

				// Nodes are appended in the same order as the location columns, which
				// AreaSidePointNode depends on when it indexes this list through AreaResultIndex.
				for (int i = 0; i < pointCount; i++)
				{
					Point3D theLocation = new Point3D(sidePointLocations[0, i], sidePointLocations[1, i], sidePointLocations[2, i]);
					Node theNode = theModel.NodeAt(theLocation);
					Debugging.AssertCondition(theNode != null, "node does not exist");
					mAreaPointNodes.Add(theNode);
				}
			}

			if (interiorLineCount > 0)
			{
				Debugging.AssertCondition(interiorLinePointTotalCount > 0 && interiorLineIndexes != null && interiorPointLocations != null, "interior line indexes or point locations don't exist or total interior line node count is out of range");
			}
			// SetupAreaResult returns null interior arrays when TotalInteriorLineNodeCount is 0,
			// so an area with lines but no line nodes skips this block.
			if (interiorLineCount > 0 && interiorLineIndexes != null && interiorPointLocations != null)
			{
				mAreaInteriorLineCount = interiorLineCount;
				mAreaInteriorLinePointCount = new int[interiorLineCount];
				for (int i = 0; i < interiorLineCount; i++)
				{
					mAreaInteriorLinePointCount[i] = interiorLineIndexes[i];
				}
				// The factor 2 reserves a top and a bottom copy of every interior line entry.
				mDoubleSize += interiorLineCount * AreaResultTypes * 2;
				mAreaInteriorLineResultants = new double[2 * interiorLineCount * AreaResultTypes];
				for (int i = 0; i < interiorLineCount * AreaResultTypes * 2; i++)
				{
					mAreaInteriorLineResultants[i] = 0;
				}

				int size = interiorLinePointTotalCount * AreaResultTypes * 2;
				mAreaInteriorLineUnitResults = new double[size];
				mDoubleSize += size;
				for (int i = 0; i < size; i++)
				{
					mAreaInteriorLineUnitResults[i] = 0;
				}

				// These nodes follow the global interior node numbering that
				// AreaInteriorLineUnitForce and AddInInteriorLineResult use.
				for (int i = 0; i < interiorLinePointTotalCount; i++)
				{
					Point3D theLocation = new Point3D(interiorPointLocations[0, i], interiorPointLocations[1, i], interiorPointLocations[2, i]);
					Node theNode = theModel.NodeAt(theLocation);
					Debugging.AssertCondition(theNode != null, "node does not exist");
					mAreaInteriorLinePointNodes.Add(theNode);
				}
			}
		}

		/// <summary>
		/// Reads the area's geometry into plain arrays: node counts per side and their sum, and
		/// side node coordinates stored as rows x, y, z with one column per node. Side locations
		/// are read with a single index that runs from 0 to pointCount-1 across every side, with no
		/// reset per side. The interior outputs are left null unless the area has interior lines
		/// and at least one interior line node.
		/// </summary>
		private static void SetupAreaResult(ModelArea pA, out int[] sideIndexes, out int pointCount, out double[,] sidePointLocations, out int[] interiorLineIndexes, out double[,] interiorPointLocations)
		{
			sideIndexes = new int[pA.AreaSides()];
			pointCount = 0;
			for (int index = 0; index < pA.AreaSides(); index++)
			{
				sideIndexes[index] = pA.MeshedSideNodeCount(index);
				pointCount += sideIndexes[index];
			}

			sidePointLocations = new double[3, pointCount];
			for (int p = 0; p < pointCount; p++)
			{
				double x = 0;
				double y = 0;
				double z = 0;
				pA.GetMeshedSideNodeLocation(p, ref x, ref y, ref z);
				sidePointLocations[0, p] = x;
				sidePointLocations[1, p] = y;
				sidePointLocations[2, p] = z;
			}

			interiorLineIndexes = null;
			interiorPointLocations = null;
			
			if (pA.InteriorLineCount() > 0 && pA.TotalInteriorLineNodeCount() > 0)
			{
				interiorLineIndexes = new int[pA.InteriorLineCount()];
				for (int i = 0; i < pA.InteriorLineCount(); i++)
				{
					interiorLineIndexes[i] = pA.InteriorLineNodeCount(i);
				}

				interiorPointLocations = new double[3, pA.TotalInteriorLineNodeCount()];
				for (int p = 0; p < pA.TotalInteriorLineNodeCount(); p++)
				{
					double x = 0;
					double y = 0;
					double z = 0;
					pA.GetInteriorLineNodeLocation(p, ref x, ref y, ref z);
					interiorPointLocations[0, p] = x;
					interiorPointLocations[1, p] = y;
					interiorPointLocations[2, p] = z;
				}
			}
		}

		public ModelArea Area
		{
			get { return mArea; }
		}

		/// <summary>
		/// Answer the maximum (or minimum) resultant force along the side of this area.
		/// </summary>
		/// <param name="f"></param>
		/// <param name="wantMaximum"></param>
		/// <returns></returns>
		public double MaxAreaSideResultantForce(ETAreaForce f, bool wantMaximum)
		{
			// Starting sentinels, so an area with no sides returns -1.0E+20 for a maximum and
			// 1.0E+20 for a minimum.
			double resultantForce = (wantMaximum ? -1.0E+20 : 1.0E+20);
			for (int side = 0; side < mAreaSideCount; side++)
			{
				double value = AreaSideResultant(f, side);
				if (value > resultantForce && wantMaximum)
				{
					resultantForce = value;
				}
				else if (value < resultantForce && !wantMaximum)
				{
					resultantForce = value;
				}
			}
			return resultantForce;
		}

		/// <summary>
		/// Scans every stored unit force on every side node, not the per-side resultants; the same
		/// sentinels apply when there are no nodes.
		/// </summary>
		public double MaxAreaSideUnitForce(ETAreaForce f, bool wantMaximum)
		{
			double result = (wantMaximum ? -1.0E+20 : 1.0E+20);
			for (int side = 0; side < mAreaSideCount; side++)
			{
				for (int internalPoint = 0; internalPoint < AreaSideInternalPointCount(side); internalPoint++)
				{
					double afAreaSideUnitForce = AreaSideUnitForce(f, side, internalPoint);
					if (afAreaSideUnitForce > result && wantMaximum)
					{
						result = afAreaSideUnitForce;
					}
					else if (afAreaSideUnitForce < result && !wantMaximum)
					{
						result = afAreaSideUnitForce;
					}
				}
			}
            return result;

        }

        /// <summary>
        /// Compares the average per side, which is the side resultant divided by the side length.
        /// </summary>
        public double MaxAreaSideAverageUnitForce(ETAreaForce f, bool wantMaximum)
        {
            double result = (wantMaximum ? -1.0E+20 : 1.0E+20);
            for (int side = 0; side < mAreaSideCount; side++)
            {
                double afAreaSideAverageUnitForce = AreaSideAverageSideUnitForce(f, side);
                if (afAreaSideAverageUnitForce > result && wantMaximum)
                {
                    result = afAreaSideAverageUnitForce;
                }
                else if (afAreaSideAverageUnitForce < result && !wantMaximum)
                {
                    result = afAreaSideAverageUnitForce;
                }
            }
            return result;
        }

        public double AreaSideAverageSideUnitForce(ETAreaForce f, int zeroBasedSide)
        {
            Debugging.AssertCondition((zeroBasedSide >= 0), "zeroBasedSide out of range");
            Debugging.AssertCondition((zeroBasedSide < this.AreaSideCount()), "zeroBasedSide out of range");
            // The length comes from the live ModelArea, not from stored data.
            double SideLength = Area.SideLength(zeroBasedSide);
            // A side of zero length reports 0 and does not divide; for example, a resultant of 30
            // on a side of length 6 gives 5.
            if (SideLength > 0)
            {
                return (this.AreaSideResultant(f, zeroBasedSide) / SideLength);

            }
            return 0;
        }

        public int AreaSideCount()
		{
			return mAreaSideCount;
		}

		public int AreaTotalSidePointCount()
		{
			return mAreaSidePointTotalCount;
		}

		/// <summary>
		/// This is the number of meshed nodes on the side, endpoints included, since it is the
		/// MeshedSideNodeCount taken at construction.
		/// </summary>
		public int AreaSideInternalPointCount(int zeroBasedSide)
		{
			Debugging.AssertCondition(zeroBasedSide >= 0 && zeroBasedSide < AreaSideCount(), "zeroBasedSide out of range");
			Debugging.AssertCondition(mAreaSidePointCount != null, "mAreaSidePointCount does not exist");
			return mAreaSidePointCount[zeroBasedSide];
		}

		public int AreaInteriorLineCount()
		{
			return mAreaInteriorLineCount;
		}

		public int AreaTotalInteriorLinePointCount()
		{
			return mAreaInteriorLinePointTotalCount;
		}

		public int AreaInteriorLineInternalPointCount(int zeroBasedLine)
		{
			Debugging.AssertCondition(zeroBasedLine >= 0 && zeroBasedLine < AreaInteriorLineCount(), "zeroBasedLine out of range");
			Debugging.AssertCondition(mAreaInteriorLinePointCount != null, "mAreaInteriorLinePointCount does not exist");
			return mAreaInteriorLinePointCount[zeroBasedLine];
		}

		public Node AreaSidePointNode(int zeroBasedSide, int zeroBasedInternalPoint)
		{
			Debugging.AssertCondition(zeroBasedSide >= 0 && zeroBasedSide < AreaSideCount(), "zeroBasedSide out of range");
			Debugging.AssertCondition(zeroBasedInternalPoint >= 0 && zeroBasedInternalPoint < AreaSideInternalPointCount(zeroBasedSide), "zeroBasedInternalPoint out of range");
			// The position in mAreaPointNodes is the same as the side's entry index into the unit
			// results.
			int start = AreaResultIndex(zeroBasedSide, zeroBasedInternalPoint);
			Debugging.AssertCondition(start >= 0 && start < mAreaPointNodes.Count, "start out of range");
			if (mAreaPointNodes[start] != null)
			{
				return mAreaPointNodes[start];
			}
			return null;
		}

        /// <summary>
        /// Answer the membrane or bending resultant for the specified area side index(Zero based) and membrane or bending resultant type
        /// </summary>
        /// <param name="f"></param>
        /// <param name="zeroBasedSide"></param>
        /// <returns></returns>
        public double AreaSideResultant(ETAreaForce f, int zeroBasedSide)
		{
			Debugging.AssertCondition(zeroBasedSide >= 0 && zeroBasedSide < AreaSideCount(), "zeroBasedSide out of range");
			// Example: side 2 with (int)f = 3 reads slot 2 * 5 + 3 = 13.
			int resultIndex = zeroBasedSide * AreaResultTypes + (int)f;
			return mAreaResultants[resultIndex];
		}

		/// <summary>
		/// Answer the membrane or bending unit force for the specified area side index (zero base), internal point index (zero base), and membrane or bending unit force type
		/// </summary>
		public double AreaSideUnitForce(ETAreaForce f, int zeroBasedSide, int zeroBasedInternalPoint)
		{
			Debugging.AssertCondition(zeroBasedSide >= 0 && zeroBasedSide < AreaSideCount(), "zeroBasedSide out of range");
			Debugging.AssertCondition(zeroBasedInternalPoint >= 0 && zeroBasedInternalPoint < AreaSideInternalPointCount(zeroBasedSide), "zeroBasedInternalPoint out of range");
			// Example: with side node counts 3, 4 and 2, side 1 point 2 is entry 3 + 2 = 5, so
			// (int)f = 1 reads slot 26.
			int resultIndex = AreaResultIndex(zeroBasedSide, zeroBasedInternalPoint) * AreaResultTypes + (int)f;
			Debugging.AssertCondition(resultIndex >= 0, "index out of range");
			return mAreaUnitResults[resultIndex];
		}

		/// <summary>
		/// Answer the result index based on the specified area side index (zero base) and internal point index (zero base),
		/// for use in getting the data in the results.
		/// </summary>
		public int AreaResultIndex(int zeroBasedSide, int zeroBasedInternalPoint)
		{
			// Adds up the node counts of every earlier side, then adds the point offset;
			// zeroBasedSide is not range-checked here.
			int theInternalPoint = 0;
			for (int side = 0; side < zeroBasedSide; side++)
			{
				theInternalPoint = theInternalPoint + mAreaSidePointCount[side];
			}
			theInternalPoint = theInternalPoint + zeroBasedInternalPoint;
			return theInternalPoint;
		}

		// <summary>
		// Answer the result index based on the specified area interior line index (zero base) and internal point index (zero base),
		// for use in getting the data in the results.
		// </summary>
		public int AreaInteriorLineResultIndex(int zeroBasedLine, int zeroBasedInternalPoint)
		{
			int theInternalPoint = 0;
			for (int theLine = 0; theLine < zeroBasedLine; theLine++)
			{
				theInternalPoint += mAreaInteriorLinePointCount[theLine];
			}
			theInternalPoint += zeroBasedInternalPoint;
			return theInternalPoint;
		}

		/// <summary>
		/// Answer the membrane or bending unit force for the specified area internal point index (zero base) and membrane or bending unit force type
		/// </summary>
		public double AreaInteriorLineUnitForce(ETAreaForce f, int zeroBasedInternalPoint, bool isTop)
		{
			// Takes a global interior node index such as AreaInteriorLineResultIndex returns, not
			// a line plus a local point.
			Debugging.AssertCondition(zeroBasedInternalPoint >= 0 && zeroBasedInternalPoint < mAreaInteriorLinePointTotalCount, "zeroBasedInternalPoint out of range");
			int resultIndex = zeroBasedInternalPoint * AreaResultTypes + (int)f;
			Debugging.AssertCondition(resultIndex >= 0, "index out of range");
			if (!isTop)
			{
				// The bottom copy sits one whole top block further on; with 7 interior nodes, node
				// 2 and (int)f = 1 reads 11 for the top and 11 + 35 = 46 for the bottom.
				resultIndex += mAreaInteriorLinePointTotalCount * AreaResultTypes;
			}
			return mAreaInteriorLineUnitResults[resultIndex];
		}

		/// <summary>
		/// Answer the membrane or bending resultant for the specified area interior line index (zero base) and membrane or bending resultant type
		/// </summary>
		public double AreaInteriorLineResultantForce(ETAreaForce f, int zeroBasedLine, bool isTop)
		{
			Debugging.AssertCondition(zeroBasedLine >= 0 && zeroBasedLine < AreaInteriorLineCount(), "zeroBasedLine out of range");
			int resultIndex = zeroBasedLine * AreaResultTypes + (int)f;
			Debugging.AssertCondition(resultIndex >= 0, "index out of range");
			if (!isTop)
			{
				resultIndex += mAreaInteriorLineCount * AreaResultTypes;
			}
			return mAreaInteriorLineResultants[resultIndex];
		}

		/// <summary>
		/// Add into the area unit results the specified contribution.
		/// </summary>
		public void AddInAreaUnitResults(int size, double[] pVector)
		{
			// Element-wise addition; pVector must use the same node-major layout and hold at least
			// size entries.
			Debugging.AssertCondition(size == mAreaSidePointTotalCount * AreaResultTypes, "size is not valid");
			for (int i = 0; i < size; i++)
			{
				mAreaUnitResults[i] = mAreaUnitResults[i] + pVector[i];
			}
		}

		/// <summary>
		/// Add into the area resultant results the specified contribution.
		/// </summary>
		public void AddInAreaResultantResults(int size, double[] pVector)
		{
			// pVector must be side-major in the same way as mAreaResultants.
			Debugging.AssertCondition(size == mAreaSideCount * AreaResultTypes, "size is not valid");
			for (int i = 0; i < size; i++)
			{
				mAreaResultants[i] = mAreaResultants[i] + pVector[i];
			}
		}

		/// <summary>
		/// Add into the area interior line unit results the specified contribution.
		/// </summary>
		public void AddInAreaInteriorLineUnitResults(int size, double[] pVector)
		{
			// The size covers both the top and the bottom blocks, so pVector carries both halves
			// in the same order.
			Debugging.AssertCondition(size == mAreaInteriorLinePointTotalCount * AreaResultTypes * 2, "size is not valid");
			for (int i = 0; i < size; i++)
			{
				mAreaInteriorLineUnitResults[i] = mAreaInteriorLineUnitResults[i] + pVector[i];
			}
		}

		/// <summary>
		/// Add into the area interior line resultant results the specified contribution.
		/// </summary>
		public void AddInAreaInteriorLineResultantResults(int size, double[] pVector)
		{
			// The size covers the top and bottom resultant blocks together.
			Debugging.AssertCondition(size == mAreaInteriorLineCount * AreaResultTypes * 2, "size is not valid");
			for (int i = 0; i < size; i++)
			{
				mAreaInteriorLineResultants[i] = mAreaInteriorLineResultants[i] + pVector[i];
			}
		}

		/// <summary>
		/// Answer all the raw result data for the receiver
		/// </summary>
		public void GetRawResults(double factor, out double[] unitResults, out double[] resultants, out double[] interiorUnitResults, out double[] interiorResultants)
		{
			// Each output is a new scaled copy, so changes made by the caller do not reach the
			// stored arrays.
			unitResults = new double[mAreaUnitResults.Length];
			for (int i = 0; i < mAreaUnitResults.Length; i++)
			{
				unitResults[i] = mAreaUnitResults[i] * factor;
			}
			resultants = new double[mAreaResultants.Length];
			for (int i = 0; i < mAreaResultants.Length; i++)
			{
				resultants[i] = mAreaResultants[i] * factor;
			}
			// Interior outputs come back as null when the interior arrays are missing or empty.
			if (mAreaInteriorLineUnitResults != null && mAreaInteriorLineUnitResults.Length != 0)
			{
				interiorUnitResults = new double[mAreaInteriorLineUnitResults.Length];
				for (int i = 0; i < mAreaInteriorLineUnitResults.Length; i++)
				{
					interiorUnitResults[i] = mAreaInteriorLineUnitResults[i] * factor;
				}
			}
			else
			{
				interiorUnitResults = null;
			}

			if (mAreaInteriorLineResultants != null && mAreaInteriorLineResultants.Length != 0)
			{
				interiorResultants = new double[mAreaInteriorLineResultants.Length];
				for (int i = 0; i < mAreaInteriorLineResultants.Length; i++)
				{
					interiorResultants[i] = mAreaInteriorLineResultants[i] * factor;
				}
			}
			else
			{
				interiorResultants = null;
			}
		} // GetRawResults

        /// <summary>
        /// Superimpose into the receiver the results from the specified other result case, with the specified factor.
        /// </summary>
        internal void Superimpose(AreaResult cr, double factor)
		{
			double[] unitResults;
			double[] resultants;
			double[] interiorUnitResults;
			double[] interiorResultants;
			// Computes this + factor * cr: the receiver's values are copied unscaled and cr's
			// values are scaled by factor.
			this.GetRawResults(1, out unitResults, out resultants, out interiorUnitResults, out interiorResultants);

			double[] absorbUnitResults;
			double[] absorbResultants;
			double[] absorbInteriorUnitResults;
			double[] absorbInteriorResultants;
			cr.GetRawResults(factor, out absorbUnitResults, out absorbResultants, out absorbInteriorUnitResults, out absorbInteriorResultants);

			// Superimpose the members
			if (unitResults != null && absorbUnitResults != null)
			{
				// Loops run over the receiver's lengths, so cr must have arrays at least as long,
				// as two results for the same area do; an interior block is skipped when either
				// side lacks it.
				for (int i = 0; i < unitResults.Length; i++)
				{
					unitResults[i] += absorbUnitResults[i];
				}
			}
			if (resultants != null && absorbResultants != null)
			{
				for (int i = 0; i < resultants.Length; i++)
				{
					resultants[i] += absorbResultants[i];
				}
			}
			if (interiorUnitResults != null && absorbInteriorUnitResults != null)
			{
				for (int i = 0; i < interiorUnitResults.Length; i++)
				{
					interiorUnitResults[i] += absorbInteriorUnitResults[i];
				}
			}
			if (interiorResultants != null && absorbInteriorResultants != null)
			{
				for (int i = 0; i < interiorResultants.Length; i++)
				{
					interiorResultants[i] += absorbInteriorResultants[i];
				}
			}

			// Writes the sums back as new copies.
			this.SetRawResults(unitResults, resultants, interiorUnitResults, interiorResultants);
		} // Superimpose

		/// <summary>
		/// Set all the raw data for the receiver.
		/// </summary>
		public void SetRawResults(double[] unitResults, double[] resultants, double[] interiorUnitResults, double[] interiorResultants)
		{
			// Only the arrays are replaced; the stored counts stay the same, so the lengths passed
			// in must match them or the accessors will index wrongly.
			mAreaUnitResults = new double[unitResults.Length];
			for (int i = 0; i < unitResults.Length; i++)
			{
				mAreaUnitResults[i] = unitResults[i];
			}

			mAreaResultants = new double[resultants.Length];
			for (int i = 0; i < resultants.Length; i++)
			{
				mAreaResultants[i] = resultants[i];
			}

			if (interiorUnitResults != null && interiorUnitResults.Length != 0)
			{
				mAreaInteriorLineUnitResults = new double[interiorUnitResults.Length];
				for (int i = 0; i < interiorUnitResults.Length; i++)
				{
					mAreaInteriorLineUnitResults[i] = interiorUnitResults[i];
				}
			}
			else
			{
				mAreaInteriorLineUnitResults = null;
			}

			if (interiorResultants != null && interiorResultants.Length != 0)
			{
				mAreaInteriorLineResultants = new double[interiorResultants.Length];
				for (int i = 0; i < interiorResultants.Length; i++)
				{
					mAreaInteriorLineResultants[i] = interiorResultants[i];
				}
			}
			else
			{
				mAreaInteriorLineResultants = null;
			}
		} // SetRawResults

        /// <summary>
        /// Save the cumulative extreme value for each result from this and the specified other
        /// results case and the minimum or maximum flag.
        /// Answer true if anything changed, false if not.
        /// </summary>
        internal bool SaveExtreme(AreaResult other, ResultCase rcase, bool isMinimum)
		{
			// Index 0 holds unit results, 1 resultants, 2 interior unit results and 3 interior
			// resultants, in the order GetRawResults returns them.
			double[][] results = new double[4][];
			this.GetRawResults(1, out results[0], out results[1], out results[2], out results[3]);

			double[][] otherResults = new double[4][];
			other.GetRawResults(1, out otherResults[0], out otherResults[1], out otherResults[2], out otherResults[3]);

			bool didChange = false;
			
			// Save the minimum or maximum into the receiver result
			for (int i = 0; i < 4; i++)
			{
				double[] first = results[i];
				double[] second = otherResults[i];
				if (first != null && second != null)
				{
					for (int j = 0; j < first.Length; j++)
					{
						// The first call takes every value from other. After that, for a minimum
						// it takes other's value when it is strictly smaller; for a maximum,
						// whenever it is not smaller, so equal values also count as a change.
						// Example: first 3, second 3, maximum gives didChange true.
						if (!this.mHaveSetExtreme || isMinimum == (second[j] < first[j]))
						{
							first[j] = second[j];
							didChange = true;
						}
					}
				}
			}

			// Set back
			if (didChange)
			{
				this.SetRawResults(results[0], results[1], results[2], results[3]);
				// The flag is only set once a write-back has happened.
				this.mHaveSetExtreme = true;
			}
			return didChange;
		}

		/// <summary>
		/// Records whether SaveExtreme has stored values yet.
		/// </summary>
		private bool mHaveSetExtreme;

		/// <summary>
		/// Add the specified node forces, projected onto the specified area side,
		/// into the results of the area.
		/// Answer whether successful or not.
		/// </summary>
		public bool AddInEdgeResult(AreaSide pS, Node pN, double[] nodeForces)
		{
			Debugging.AssertCondition(mArea != null, "Model area does not exist");
			Debugging.AssertCondition(pS != null, "Area side does not exist");
			Debugging.AssertCondition(pN != null, "Node does not exist");
			Debugging.AssertCondition(AreaSideCount() == mArea.AreaSides(), "Area result side count must be equal to model area side count");

			// The plane normal of the area boundary serves as the out-of-plane axis for projection
			// slot 2.
			Vector3D zAxis = mArea.Area.Boundary.Plane.Normal; // Area normal direction

			Vector3D Fx = new Vector3D(nodeForces[0], nodeForces[1], nodeForces[2]); // X-directional transverse node force
			Vector3D Fy = new Vector3D(nodeForces[3], nodeForces[4], nodeForces[5]); // Y-directional transverse node force

			int sideCount = mArea.AreaSides();
			// Contributions go into fresh zeroed arrays and are added to the stored totals only at
			// the end.
			int doubleSize = sideCount * AreaResultTypes;
			double[] result = new double[doubleSize];
			for (int i = 0; i < doubleSize; i++)
			{
				result[i] = 0.0;
			}

			int meshedSideNodeTotalCount = mArea.TotalMeshedSideNodeCount() * AreaResultTypes;
			double[] unitResult = new double[meshedSideNodeTotalCount];
			for (int i = 0; i < meshedSideNodeTotalCount; i++)
			{
				unitResult[i] = 0.0;
			}

			// Running index into the side node numbering used by GetMeshedSideNodeLocation; it
			// starts at -1 so that the first increment gives 0.
			int globalIndex = -1;
			for (int side = 0; side < sideCount; side++)
			{
				int resultIndex = side * AreaResultTypes;
				int meshedSideNodeCount = mArea.MeshedSideNodeCount(side);
				AreaSide theSide = mArea.AreaSide(side);
				// For a side that does not match pS's endpoints, the index moves past all of that
				// side's nodes.
				if (theSide.StartPoint != pS.StartPoint || theSide.EndPoint != pS.EndPoint)
				{
					globalIndex = globalIndex + meshedSideNodeCount;
				}
				else
				{
					if (mArea.SideContains(side, pN))
					{
						Vector3D theDirection = new Vector3D(mArea.SideDirection(side));
						theDirection.Normalize();
						Vector3D InwardNormalDirection = new Vector3D(mArea.SideInwardNormalDirection(side));
						InwardNormalDirection.Normalize();
						int found = 0;
						// nodeIndex counts from 1 within the side, while globalIndex moves one
						// node for each step.
						for (int nodeIndex = 1; nodeIndex <= meshedSideNodeCount; nodeIndex++)
						{
							globalIndex = globalIndex + 1;
							double x = 0.0;
							double y = 0.0;
							double z = 0.0;
							mArea.GetMeshedSideNodeLocation(globalIndex, ref x, ref y, ref z);
							Point3D p = new Point3D(x, y, z);
							// A node matches when its distance to pN is zero by
							// DoubleUtility.IsZero.
							if (DoubleUtility.IsZero(p.DistanceTo(pN)))
							{
								found++;
								// This is the signed distance from the side midpoint. Example: on
								// a side of length 1 with nodes at 0, 0.5 and 1, the middle node
								// gives 0 and the first node gives -0.5.
								double distance = p.DistanceTo(theSide.StartPoint) - (mArea.SideLength(side) / 2.0);
								double localLength = 0.0;
								// The tributary length is half the gap to each neighbour on the
								// side. For the nodes at 0, 0.5 and 1, the middle node gets 0.25 +
								// 0.25 = 0.5, so a projection of 10 becomes a unit value of 20.
								if (nodeIndex < meshedSideNodeCount)
								{
									mArea.GetMeshedSideNodeLocation(globalIndex + 1, ref x, ref y, ref z);
									Point3D another = new Point3D(x, y, z);
									localLength += (another.DistanceTo(pN) / 2.0);
								}
								if (nodeIndex > 1)
								{
									mArea.GetMeshedSideNodeLocation(globalIndex - 1, ref x, ref y, ref z);
									Point3D pLast = new Point3D(x, y, z);
									localLength = localLength + pLast.DistanceTo(pN) / 2.0;
								}
								double[] projection = new double[4];
								
								for (int j = 0; j < 4; j++)
								{
									projection[j] = 0.0;
								}
								double momentMnxyMin = 0.0;

								// Slot 0 is the component of Fx along the side, slot 1 its inward
								// in-plane normal component, slot 2 its component along the area
								// normal, and slot 3 the component of Fy along the side.
								projection[0] = Fx.Dot(theDirection);
								projection[1] = Fx.Dot(InwardNormalDirection);
								// The moment slot uses the inward component times the distance
								// from the midpoint, so nodes on either side of the midpoint give
								// opposite signs.
								momentMnxyMin = projection[1] * distance;

								projection[3] = Fy.Dot(theDirection);
								projection[2] = Fx.Dot(zAxis);
								
								double totalPointMembraneProportion = 0.0;
								for (int j = 0; j < 4; j++)
								{
									result[resultIndex + j] = result[resultIndex + j] + projection[j];
									totalPointMembraneProportion = totalPointMembraneProportion + projection[j];
								}
								
								// Slot 4 is added to the resultant only; the unit results below
								// fill slots 0 to 3.
								result[resultIndex + 4] = result[resultIndex + 4] + momentMnxyMin;

								// For each unit results
								int unitResultIndex = globalIndex * AreaResultTypes;
								// A side with a single node has no neighbours, so localLength
								// stays 0 and no unit value is written.
								if (localLength > 0.0)
								{
                                    for (int j = 0; j < 4; j++)
									{
										unitResult[unitResultIndex + j] = projection[j] / localLength;
									}
								}
								// Only the first matching node on a side is taken.
								break;
							}
						}
						
					}
				}
			}
			if (DoubleUtility.IsZero(result.Sum()))
			{
				result[0] = 0;
			}
			// The method returns true once both arrays have been added.
			AddInAreaResultantResults(sideCount * AreaResultTypes, result);
			AddInAreaUnitResults(meshedSideNodeTotalCount, unitResult);
			return true;
		} // AddInEdgeResult

        /// <summary>
        /// Add the specified node forces, projected onto the specified area interior line,
        /// into the top and/or bottom results of that line.
        /// Answer whether successful or not.
        /// </summary>
        public bool AddInInteriorLineResult(Plate pP, Node pN, int iZeroBasedLine, int iZeroBasedNodeIndex, double[] nodeForces)
		{
			// Adds one node's share to interior line iZeroBasedLine, where iZeroBasedNodeIndex is
			// the node's global interior index. The side or sides of the line that hold pP's other
			// nodes decide whether the top block, the bottom block or both get the share. Returns
			// false and adds nothing when none of pP's other nodes lie off the line.
			Debugging.AssertCondition(pP != null, "Plate does not exist");
			Debugging.AssertCondition(mArea != null, "Model area does not exist");
			Debugging.AssertCondition(pN != null, "Node does not exist");

			Vector3D zAxis = mArea.Area.Boundary.Plane.Normal; // Area normal direction

			// A force is loaded from nodeForces only when its squared magnitude is above 1.0E-15;
			// otherwise the vector stays as new Vector3D() built it.
			double Fx_Square = nodeForces[0] * nodeForces[0] + nodeForces[1] * nodeForces[1] + nodeForces[2] * nodeForces[2];
			Vector3D Fx = new Vector3D(); // X-directional transverse node force
			if (Fx_Square > 1.0E-15)
			{
				Fx.MoveTo(nodeForces[0], nodeForces[1], nodeForces[2]);
			}

			double Fy_Square = nodeForces[3] * nodeForces[3] + nodeForces[4] * nodeForces[4] + nodeForces[5] * nodeForces[5];
			Vector3D Fy = new Vector3D(); // Y-directional transverse node force
			if (Fy_Square > 1.0E-15)
			{
				Fy.MoveTo(nodeForces[3], nodeForces[4], nodeForces[5]);
			}

			int lineCount = mArea.InteriorLineCount();
			Debugging.AssertCondition(iZeroBasedLine >= 0 && iZeroBasedLine < lineCount, "iZeroBasedLine out of range");
			Line3D theLine = mArea.InteriorLine(iZeroBasedLine);
			double[] result = new double[lineCount * AreaResultTypes * 2]; // top and bottom for each result

			for (int i = 0; i < lineCount * AreaResultTypes * 2; i++)
			{
				result[i] = 0.0; // zero out
			}

			// Twice the node count, for the top and bottom unit blocks.
			int meshedLineNodeTotalCount = mArea.TotalInteriorLineNodeCount() * AreaResultTypes * 2;
			double[] unitResult = new double[meshedLineNodeTotalCount];
			for (int i = 0; i < meshedLineNodeTotalCount; i++)
			{
				unitResult[i] = 0.0;
			}

			// The line direction is built from the end and start points and normalized; crossing
			// the area normal with it gives the in-plane perpendicular that separates the two
			// sides.
			Vector3D direction = new Vector3D(theLine.EndPoint, theLine.StartPoint);
			direction.Normalize();
			Vector3D perpendicularDirection = zAxis.Cross(direction);
			perpendicularDirection.Normalize();

			// Find on which sides of the line the other plate nodes lie.
			bool notOnBoundary = false;
			bool notOnOpposite = false;
			Node bnode = null;
			// Every plate node other than pN that does not lie on the line's infinite extension is
			// sorted by the sign of its offset along perpendicularDirection: a positive sign sets
			// notOnBoundary and a negative sign sets notOnOpposite.
			for (int iNode = 0; iNode < pP.NodeCount; iNode++)
			{
				bnode = pP.Node(iNode);
				if (bnode != null && bnode != pN && !theLine.IsOnInfiniteLine(bnode))
				{
					Vector3D dir = new Vector3D(bnode, theLine.StartPoint);
					if (!notOnBoundary)
					{
						notOnBoundary = dir.Dot(perpendicularDirection) > 0;
					}
					if (!notOnOpposite)
					{
						notOnOpposite = dir.Dot(perpendicularDirection) < 0;
					}
				}
			}
			if (!notOnBoundary && !notOnOpposite)
			{
				return false;
			}

			// Adds up the node counts of all earlier lines to find where this line's nodes start
			// in the global numbering.
			int globalIndex = 0;
			for (int lineIndex = 0; lineIndex < iZeroBasedLine; lineIndex++)
			{
				int meshedNodeCount = mArea.InteriorLineNodeCount(lineIndex);
				globalIndex += meshedNodeCount;
			}

			int localIndex = iZeroBasedNodeIndex - globalIndex;
			double distance = pN.DistanceTo(theLine.StartPoint) - (theLine.Length / 2.0); // May be negative also
			double localLength = 0.0;
			double x = 0.0;
			double y = 0.0;
			double z = 0.0;
			double bxy = 0.0;

			// Neighbours are taken only when they belong to the same line: the previous one when
			// localIndex > 0, the next one when localIndex is below the line's last position.
			if (localIndex > 0)
			{
				mArea.GetInteriorLineNodeLocation(iZeroBasedNodeIndex - 1, ref x, ref y, ref z);
				Point3D another = new Point3D(x, y, z);
				localLength += (another.DistanceTo(pN) / 2.0);
			}
			if (localIndex < (mArea.InteriorLineNodeCount(iZeroBasedLine) - 1))
			{
				mArea.GetInteriorLineNodeLocation(iZeroBasedNodeIndex + 1, ref x, ref y, ref z);
				Point3D another = new Point3D(x, y, z);
				localLength += (another.DistanceTo(pN) / 2.0);
			}

			double[] projection = new double[4];

			for (int j = 0; j < 4; j++)
			{
				projection[j] = 0.0;
			}
			bxy = 0.0;

			// The slots are the same as for edges: Fx along the line, Fx along the perpendicular,
			// Fx along the area normal, and Fy along the line, with slot 4 the perpendicular
			// component times the distance from the midpoint.
			projection[0] = Fx.Dot(direction);
			projection[1] = Fx.Dot(perpendicularDirection);
			bxy = projection[1] * distance;

			projection[3] = Fy.Dot(direction);
			projection[2] = Fx.Dot(zAxis);

			double providingFactory = 1.0;
			// Example: with plate nodes on both sides, a projection of 8 adds 4 to the top and 4
			// to the bottom.
			if (notOnBoundary && notOnOpposite) // If both top and bottom are providing support, contribute half to each of them
			{
				providingFactory = 0.5;
			}

			// The node's unit entry is found from its global interior index, not from its position
			// within the line.
			int resultIndex = iZeroBasedLine * AreaResultTypes;
			int unitResultIndex = iZeroBasedNodeIndex * AreaResultTypes;
			if (notOnBoundary)
			{
				for (int j = 0; j < 4; j++)
				{
					result[resultIndex + j] = projection[j] * providingFactory;
				}
				result[resultIndex + 4] = bxy * providingFactory;
				if (localLength > 0.0)
				{
					for (int j = 0; j < 4; j++)
					{
						unitResult[unitResultIndex + j] = providingFactory * projection[j] / localLength;
					}
				}
			}
			
			if (notOnOpposite)
			{
				resultIndex += lineCount * AreaResultTypes; // jump to the part for the opposite (bottom)
				unitResultIndex += mArea.TotalInteriorLineNodeCount() * AreaResultTypes; // jump to the part for the opposite(bottom)
				for (int j = 0; j < 4; j++)
				{
					result[resultIndex + j] = projection[j] * providingFactory;
				}
				result[resultIndex + 4] = bxy * providingFactory;
				if (localLength > 0.0)
				{
					for (int j = 0; j < 4; j++)
					{
						unitResult[unitResultIndex + j] = providingFactory * projection[j] / localLength;
					}
				}
			}
			
			// Add to the results
			AddInAreaInteriorLineResultantResults(lineCount * AreaResultTypes * 2, result);
			// Both blocks are added to the stored totals, which keeps earlier contributions from
			// other plates.
			AddInAreaInteriorLineUnitResults(meshedLineNodeTotalCount, unitResult);
			return true;
		} // AddInInteriorLineResult

	} // AreaResult

} // namespace
