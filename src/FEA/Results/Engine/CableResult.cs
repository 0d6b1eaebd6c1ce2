/*
 * Holds one cable's results at a fixed number of result locations in an immutable core, and allows
 * them to change only by rebuilding that core through its builder and swapping it in. The raw
 * getters and setters flatten the core into plain arrays, so that superposition and extreme
 * tracking can work element by element. Displacements are stored location by location, one entry
 * per displacement type. Forces are stored as a Force, Stress pair per location. SaveExtreme keeps
 * per-entry minima or maxima across repeated calls, using a flag that records whether a first
 * result has been taken.
 */
using IXRARIX.Core.Engineering.Results;
using IXRARIX.FEA.Model;
using IXRARIX.Core.Utility;
using System;
using System.Linq;
using System.Collections.Generic;
namespace IXRARIX.FEA.Results.Engine
{
    public class CableResult : ICableResult
    {
        private readonly Cable mCable;
        private ImmutableCableResult mCore;
        /// <summary>
        /// False until SaveExtreme first writes values; until then any incoming result is copied
        /// whole.
        /// </summary>
        private bool mHaveSetExtreme;

        public CableResult(Cable cable, int locations)
        {
            Debugging.AssertObject(cable, "cable sent to CableResult");
            mCable = cable;
            // The core is sized once here, so every later raw array must match this location
            // count.
            mCore = new ImmutableCableResult(cable.ProductID, locations, cable.CatenaryLength);
        }

        public Cable Cable => mCable;
        public ImmutableCableResult Core => mCore;

        public string CableName => mCore.CableName;

        public double Length => mCore.Length;

        public int Locations => mCore.Locations;

        public double this[CableResults type, int location] => mCore[type, location];

        public double Offset(int location)
        {
            return this.EvenlySpacedOffset(location);
        }

        /// <summary>
        /// Adds cr's values times factor, entry by entry; stress is summed like force, not
        /// recomputed from area. cr must have at least as many locations as this result.
        /// </summary>
        internal void Superimpose(CableResult cr, double factor)
        {
            double[] displacements = GetRawDisplacements();
            double[] crdisplacements = cr.GetRawDisplacements();
            for (int i = 0; i < displacements.Length; ++i)
            {
                displacements[i] = displacements[i] + crdisplacements[i] * factor;
            }
            SetRawDisplacements(displacements);
            double[] forces = GetRawForces();
            double[] crforces = cr.GetRawForces();
            for (int i = 0; i < forces.Length; ++i)
            {
                forces[i] = forces[i] + crforces[i] * factor;
            }
            SetRawForces(forces);
        }

        /// <summary>
        /// forces holds one value per location; displacements is indexed [location, type] in the
        /// order of CableResultExtensions.Displacements. Stress is derived as force over cable
        /// area, for example 1000 / 0.002 = 500000.
        /// </summary>
        internal void SetRawResults(double[] forces, double[,] displacements)
        {
	        ImmutableCableResult.Builder builder = mCore.ToBuilder();
            for (int i = 0; i < Locations; i++)
            {
                builder[CableResults.Force, i] = forces[i];
                builder[CableResults.Stress, i] = forces[i] / mCable.Area;
            }
            List<CableResults> disps = CableResultExtensions.Displacements.ToList();
            for (int i = 0; i < Locations; i++)
            {
                for (int j = 0; j < disps.Count; j++)
                {
                    CableResults vt = disps[j];
                    builder[vt, i] = displacements[i, j];
                }
            }
            mCore = builder.ToImmutable();
        }

        /// <summary>
        /// Layout is location-major: with 3 displacement types, location 2 type 1 sits at index
        /// 2*3+1 = 7.
        /// </summary>
        internal double[] GetRawDisplacements()
        {
            int numTypes = CableResultExtensions.Displacements.Count();
            double[] returned = new double[numTypes * Locations];

            List<CableResults> disps = CableResultExtensions.Displacements.ToList();
            int rawLoc = 0;
            for (int i = 0; i < Locations; i++)
            {
                for (int j = 0; j < numTypes; j++)
                {
                    CableResults vt = disps[j];
                    returned[rawLoc] = mCore[vt, i];
                    rawLoc++;
                }
            }

            return returned;
        }

        /// <summary>
        /// Expects the interleaved layout from GetRawForces: index 2i is force and 2i+1 is stress.
        /// </summary>
        internal void SetRawForces(double[] forces)
        {
	        ImmutableCableResult.Builder builder = mCore.ToBuilder();

            int rawLoc = 0;
            for (int i = 0; i < Locations; i++)
            {
                builder[CableResults.Force, i] = forces[rawLoc];
                builder[CableResults.Stress, i] = forces[rawLoc + 1];
                rawLoc += 2;
            }

            mCore = builder.ToImmutable();
        }

        internal void SetRawDisplacements(double[] displacements)
        {
	        ImmutableCableResult.Builder builder = mCore.ToBuilder();
            int rawLoc = 0;
            int numTypes = CableResultExtensions.Displacements.Count();
            List<CableResults> disps = CableResultExtensions.Displacements.ToList();
            for (int i = 0; i < Locations; i++)
            {
                for (int j = 0; j < numTypes; j++)
                {
                    CableResults vt = disps[j];
                    builder[vt, i] = displacements[rawLoc];
                    rawLoc++;
                }
            }
            mCore = builder.ToImmutable();
        }

        internal double[] GetRawForces()
        {
            double[] returned = new double[Locations * 2];
            int rawLoc = 0;
            for (int i = 0; i < Locations; i++)
            {
                returned[rawLoc] = mCore[CableResults.Force, i];
                returned[rawLoc + 1] = mCore[CableResults.Stress, i];
                rawLoc += 2;
            }
            return returned;
        }

        /// <summary>
        /// Each entry is chosen on its own, so the kept forces and displacements may come from
        /// different results. Returns true if any entry was replaced. rcase is not read.
        /// </summary>
        internal bool SaveExtreme(CableResult other, ResultCase rcase, bool mIsMinimum)
        {
            Debugging.AssertCondition(other.Locations == Locations, "all cables are assumed to have the same number of result points.");
            bool returned = false;
            double[] theForces = GetRawForces();
            double[] otherForces = other.GetRawForces();
            for (int i = 0; i < theForces.Length; i++)
            {
                // For a maximum, the condition is other >= this, so equal values also count as a
                // replacement. For a minimum with this 5 and other 3, 3 < 5 is true, so 3 is kept.
                if (!mHaveSetExtreme || mIsMinimum == (otherForces[i] < theForces[i]))
                {
                    theForces[i] = otherForces[i];
                    returned = true;
                }
            }

            double[] theDisps = GetRawDisplacements();
            double[] otherDisps = other.GetRawDisplacements();
            for (int i = 0; i < theDisps.Length; i++)
            {
                if (!mHaveSetExtreme || mIsMinimum == (otherDisps[i] < theDisps[i]))
                {
                    theDisps[i] = otherDisps[i];
                    returned = true;
                }
            }

            // Writing back and setting the flag only on change leaves the core untouched when
            // nothing beats it.
            if (returned)
            {
                SetRawForces(theForces);
                SetRawDisplacements(theDisps);
                mHaveSetExtreme = true;
            }
            return returned;
        }

        public IWhen When(CableResults type, int location)
        {
            return mCore.When(type, location);
        }
    }
}
