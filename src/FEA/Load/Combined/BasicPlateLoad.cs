/*
 * Holds one plate load as a plate index, a load type and a list of magnitudes that cannot change
 * after construction.
 */
using System.Collections.Generic;
using System.Collections.Immutable;


namespace IXRARIX.FEA.Load.Combined
{
    public sealed class BasicPlateLoad
    {
       private readonly int mPlate;
        private readonly PlateLoadType mLoadType;
        private readonly IReadOnlyList<double> mMagnitude;

        public int Plate { get { return mPlate; } }
        public PlateLoadType LoadType { get { return mLoadType; } }
        public IReadOnlyList<double> Magnitude { get { return mMagnitude; } }

        public BasicPlateLoad(int p, PlateLoadType plateLoadType, IEnumerable<double> magnitude)
        {
            mPlate = p;
            mLoadType = plateLoadType;
            // The sequence is copied into an immutable list here, so later changes to the caller's
            // collection do not reach this load; a null sequence throws.
            mMagnitude = magnitude.ToImmutableList();
        }
    }
}
