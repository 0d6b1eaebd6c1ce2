/*
 * Accumulates one plate's results in a mutable builder and exposes them as an immutable snapshot
 * built on demand. Raw setters load stresses, forces, displacements and bearing pressures location
 * by location, in the order centroid, nodes 1 to 3, then node 4 for a non-triangle. Raw getters
 * read back in that same order, so each get/set pair shares one array layout. Superimpose and
 * SaveExtreme merge another plate's builder into this one, and every mutating method clears the
 * cached snapshot and force list so the next read rebuilds them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using IXRARIX.Core.Engineering.Plate;
using IXRARIX.Core.Engineering.Results;
using IXRARIX.Core.Utility;
using IXRARIX.FEA.Model;

namespace IXRARIX.FEA.Results.Engine
{
    [Serializable]
    public class PlateResult : IPlateResult
    {
        private readonly Plate mPlate;
        /// <summary>
        /// Snapshot of mBuilder. A null value means it is stale or has not yet been built.
        /// </summary>
        private ImmutablePlateResult mCore;
        private readonly ImmutablePlateResult.Builder mBuilder;
        /// <summary>
        /// Cached output of GetAllRawForces. It is null until first requested and again after any
        /// change.
        /// </summary>
        private List<double> mAllForces;

        /// <summary>
        /// isEnvelopeOrSuper is passed straight to the builder. The snapshot starts null and is
        /// first built when Core is read.
        /// </summary>
        public PlateResult(Plate p, bool isEnvelopeOrSuper)
        {
            Debugging.AssertCondition(p != null, "plate does not exist");
            mPlate = p;
            mBuilder = new ImmutablePlateResult.Builder(p.ToImmutable(), isEnvelopeOrSuper);
            mCore = null;
        }

        public Plate Plate
        {
            get { return mPlate; }
        }

        public ImmutablePlateResult Core
        {
            get
            {
                // Built lazily, so a run of builder writes costs only one snapshot, taken at the
                // first read after them.
                if (mCore == null)
                {
                    mCore = mBuilder.ToImmutable();
                }
                return mCore;
            }
        }

        IPlate IPlateResult.Plate
        {
            get { return mPlate; }
        }

        /// <summary>
        /// Goes through Core, so reading a location through the interface builds the snapshot if it
        /// is stale.
        /// </summary>
        IPlateResultLocation IPlateResult.this[PlanarLocation location]
        {
            get { return Core[location]; }
        }

        /// <summary>
        /// Adds the other plate's builder values, scaled by factor, into this builder. For example,
        /// a factor of 1.5 adds one and a half times cr's results.
        /// </summary>
        internal void Superimpose(PlateResult cr, double factor)
        {
            ClearCache();
            mBuilder.Add(cr.mBuilder, factor);
        }
  
        internal bool SaveExtreme(PlateResult other, ResultCase rcase, bool isMinimum)
        {
            ClearCache();
            return mBuilder.SaveExtreme(other.mBuilder, isMinimum);
        }

        /// <summary>
        /// Eight values per location: mid-plane SigmaX, SigmaY and TauXY, then MomentX, MomentY,
        /// MomentXY, ShearX and ShearY. The array is sized for five locations (5 × 8 = 40), so a
        /// triangle fills only the first 32 slots and leaves the last 8 at zero.
        /// </summary>
        public double[] GetRawForces()
        {
            double[] results = new double[40];
            int index = 0;
            foreach (PlanarLocation l in GetLocations())
            {
                results[index++] = mBuilder[l][PlateLocalStress.SigmaX, PlatePlane.MidPlane];
                results[index++] = mBuilder[l][PlateLocalStress.SigmaY, PlatePlane.MidPlane];
                results[index++] = mBuilder[l][PlateLocalStress.TauXY, PlatePlane.MidPlane];
                results[index++] = mBuilder[l][PlateLocalForce.MomentX];
                results[index++] = mBuilder[l][PlateLocalForce.MomentY];
                results[index++] = mBuilder[l][PlateLocalForce.MomentXY];
                results[index++] = mBuilder[l][PlateLocalForce.ShearX];
                results[index++] = mBuilder[l][PlateLocalForce.ShearY];
            }
            return results;
        }


        /// <summary>
        /// Reads the same 40-slot layout that GetRawForces writes, and for a triangle the last 8
        /// slots are not read. SetDerivedForces runs on each location only after its eight inputs
        /// are in place.
        /// </summary>
        public void SetRawForces(double[] results)
        {
            Debugging.AssertCondition(results != null, "SetRawForces results do not exist");
            Debugging.AssertCondition(results.Length == 40, "SetRawForces number of results is not correct");

            mPlate.PlanarTransformationMatrix();
            ClearCache();
            int index = 0;
            foreach (PlanarLocation l in GetLocations())
            {
                mBuilder[l][PlateLocalStress.SigmaX] = results[index++];
                mBuilder[l][PlateLocalStress.SigmaY] = results[index++];
                mBuilder[l][PlateLocalStress.TauXY] = results[index++];
                mBuilder[l][PlateLocalForce.MomentX] = results[index++];
                mBuilder[l][PlateLocalForce.MomentY] = results[index++];
                mBuilder[l][PlateLocalForce.MomentXY] = results[index++];
                mBuilder[l][PlateLocalForce.ShearX] = results[index++];
                mBuilder[l][PlateLocalForce.ShearY] = results[index++];
                mBuilder[l].SetDerivedForces();
            }
        }

        /// <summary>
        /// Sets one node's pressure, then resets the centroid to the mean over all NodeCount node
        /// entries. For example, pressures of 3, 6 and 9 on a three-node plate give 6 at the
        /// centroid.
        /// </summary>
        public void SetBearingPressure(int zeroBasedNode, double _value)
        {
            ClearCache();
            mBuilder[zeroBasedNode].BearingPressure = _value;
            mBuilder[PlanarLocation.Centroid].BearingPressure = Enumerable.Range(0, mPlate.NodeCount).Average(NodeBearingPressure);
        }

        /// <summary>
        /// Three global displacements per location. The length 3 × (NodeCount + 1) allows one group
        /// per node plus the centroid, so 4 nodes give 15 values.
        /// </summary>
        internal double[] GetRawDisplacements()
        {
            double[] results = new double[3 * (mPlate.NodeCount + 1)];
            int index = 0;
            foreach (PlanarLocation l in GetLocations())
            {
                results[index++] = mBuilder[l][PlateDisplacement.GlobalX];
                results[index++] = mBuilder[l][PlateDisplacement.GlobalY];
                results[index++] = mBuilder[l][PlateDisplacement.GlobalZ];
            }
            return results;
        }

        /// <summary>
        /// Expects the layout GetRawDisplacements returns, and calls SetDerivedDisplacements on
        /// each location once its three global values are set.
        /// </summary>
        internal void SetRawDisplacements(double[] globalDisplacements)
        {
            Debugging.AssertCondition(globalDisplacements != null, "SetRawDisplacements results do not exist");
            Debugging.AssertCondition(globalDisplacements.Length == 3 * (mPlate.NodeCount + 1), "SetRawDisplacements number of results is not correct");

            mPlate.PlanarTransformationMatrix();
            ClearCache();
            int index = 0;
            foreach (PlanarLocation l in GetLocations())
            {
                mBuilder[l].DX = globalDisplacements[index++];
                mBuilder[l].DY = globalDisplacements[index++];
                mBuilder[l].DZ = globalDisplacements[index++];
                mBuilder[l].SetDerivedDisplacements();
            }
        }

      

        /// <summary>
        /// Per location, the list holds the eight values GetRawForces gives, then each global
        /// force, then the top and bottom values of each local stress, then each plane's global and
        /// principal stresses, and last the bearing pressure. The cached list itself is returned,
        /// so repeat calls with no change in between share one instance.
        /// </summary>
        public IReadOnlyList<double> GetAllRawForces()
		{
			if (mAllForces != null)
			{
				return mAllForces;
			}
			mAllForces = new List<double>();
			foreach (PlanarLocation l in GetLocations())
			{
				mAllForces.Add(mBuilder[l][PlateLocalStress.SigmaX, PlatePlane.MidPlane]);
				mAllForces.Add(mBuilder[l][PlateLocalStress.SigmaY, PlatePlane.MidPlane]);
				mAllForces.Add(mBuilder[l][PlateLocalStress.TauXY, PlatePlane.MidPlane]);
				mAllForces.Add(mBuilder[l][PlateLocalForce.MomentX]);
				mAllForces.Add(mBuilder[l][PlateLocalForce.MomentY]);
				mAllForces.Add(mBuilder[l][PlateLocalForce.MomentXY]);
				mAllForces.Add(mBuilder[l][PlateLocalForce.ShearX]);
				mAllForces.Add(mBuilder[l][PlateLocalForce.ShearY]);
				foreach (PlateGlobalForce gf in PlateResultExtensions.GlobalForces)
				{
					mAllForces.Add(mBuilder[l][gf]);
				}
				foreach (PlateLocalStress ls in PlateResultExtensions.LocalStresses)
				{
					mAllForces.Add(mBuilder[l][ls, PlatePlane.TopPlane]);
					mAllForces.Add(mBuilder[l][ls, PlatePlane.BottomPlane]);
				}
				foreach (PlatePlane pp in PlateResultExtensions.Planes)
				{
					foreach (PlateGlobalStress gs in PlateResultExtensions.GlobalStresses)
					{
						mAllForces.Add(mBuilder[l][gs, pp]);
					}
					foreach (PlatePrincipalStress ps in PlateResultExtensions.PrincipalStresses)
					{
						mAllForces.Add(mBuilder[l][ps, pp]);
					}
				}
				mAllForces.Add(mBuilder[l].BearingPressure);
			}
			return mAllForces;
		}

		/// <summary>
		/// Writes back in exactly the order GetAllRawForces reads, so that method's output can be
		/// replayed here. Derived values come from the array itself, so no SetDerivedForces call
		/// follows. The length is not asserted, so the array must match the plate's location count.
		/// </summary>
		public void SetAllRawForces(double[] results)
		{
			Debugging.AssertCondition(results != null, "SetAllRawForces results do not exist");

			ClearCache();
			int index = 0;
			foreach (PlanarLocation l in GetLocations())
			{
				IAllValuesLocationBuilder builder = mBuilder[l] as IAllValuesLocationBuilder;
                builder[PlateLocalStress.SigmaX, PlatePlane.MidPlane] = results[index++];
                builder[PlateLocalStress.SigmaY, PlatePlane.MidPlane] = results[index++];
                builder[PlateLocalStress.TauXY, PlatePlane.MidPlane] = results[index++];
				builder[PlateLocalForce.MomentX] = results[index++];
				builder[PlateLocalForce.MomentY] = results[index++];
				builder[PlateLocalForce.MomentXY] = results[index++];
				builder[PlateLocalForce.ShearX] = results[index++];
				builder[PlateLocalForce.ShearY] = results[index++];
				foreach (PlateGlobalForce gf in PlateResultExtensions.GlobalForces)
				{
					builder[gf] = results[index++];
				}
				foreach (PlateLocalStress ls in PlateResultExtensions.LocalStresses)
				{
					builder[ls, PlatePlane.TopPlane] = results[index++];
					builder[ls, PlatePlane.BottomPlane] = results[index++];
				}
				foreach (PlatePlane pp in PlateResultExtensions.Planes)
				{
					foreach (PlateGlobalStress gs in PlateResultExtensions.GlobalStresses)
					{
						builder[gs, pp] = results[index++];
					}
					foreach (PlatePrincipalStress ps in PlateResultExtensions.PrincipalStresses)
					{
						builder[ps, pp] = results[index++];
					}
				}
				builder.BearingPressure = results[index++];
			}

		}


		/// <summary>
		/// The array consists of global XYZ displacements and the local Z deflection at the centroid and at each node.
		/// 4 numbers per location.  4 * (NodeCount + 1)
		/// </summary>
		public int AllRawDisplacementsCount
        {
            get { return 4*(mPlate.NodeCount + 1); }
        }

        /// <summary>
        /// Sized from AllRawDisplacementsCount, the same length that SetAllRawDisplacements
        /// asserts.
        /// </summary>
        internal double[] GetAllRawDisplacements()
        {
            double[] results = new double[AllRawDisplacementsCount];
            int index = 0;
            foreach (PlanarLocation l in GetLocations())
            {
                results[index++] = mBuilder[l][PlateDisplacement.GlobalX];
                results[index++] = mBuilder[l][PlateDisplacement.GlobalY];
                results[index++] = mBuilder[l][PlateDisplacement.GlobalZ];
                results[index++] = mBuilder[l][PlateDisplacement.LocalZ];
            }
            return results;
        }

        /// <summary>
        /// Unlike SetRawDisplacements, this writes the local Z value directly and makes no
        /// SetDerivedDisplacements call.
        /// </summary>
        internal void SetAllRawDisplacements(double[] displacements)
        {
            Debugging.AssertCondition(displacements != null, "SetRawDisplacements results do not exist");
            Debugging.AssertCondition(displacements.Length == 4 * (mPlate.NodeCount + 1), "SetRawDisplacements number of results is not correct");
            
            ClearCache();
            int index = 0;
            foreach (PlanarLocation l in GetLocations())
            {
                IAllValuesLocationBuilder builder = mBuilder[l] as IAllValuesLocationBuilder;
                builder[PlateDisplacement.GlobalX] = displacements[index++];
                builder[PlateDisplacement.GlobalY] = displacements[index++];
                builder[PlateDisplacement.GlobalZ] = displacements[index++];
                builder[PlateDisplacement.LocalZ] = displacements[index++];
            }
        }

        /// <summary>
        /// Builds a new list on each call, with four locations for a triangle and five otherwise.
        /// This order fixes every raw array layout in the class.
        /// </summary>
        private List<PlanarLocation> GetLocations()
        {
            List<PlanarLocation> r = new List<PlanarLocation>
                                         {PlanarLocation.Centroid, PlanarLocation.Node1, PlanarLocation.Node2, PlanarLocation.Node3};
            if (!Plate.IsATriangle)
            {
                r.Add(PlanarLocation.Node4);
            }
            return r;
        }

        private void ClearCache()
        {
            mCore = null;
            mAllForces = null;
        }

        /// <summary>
        /// Selector for the Average in SetBearingPressure, reading the builder by zero-based node
        /// index.
        /// </summary>
        private double NodeBearingPressure(int i)
        {
            return mBuilder[i].BearingPressure;
        }
    }
}
