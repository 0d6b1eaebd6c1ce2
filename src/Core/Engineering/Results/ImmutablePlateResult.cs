/*
 * Collects plate results at each node and at the centroid, first in mutable location builders and
 * then as read-only snapshots. ImmutablePlateResult.Builder creates one location builder per
 * result location, adding a fourth node only for plates that are not triangles. Each builder is
 * one of two kinds: a basic one that keeps membrane stresses, local forces, displacements and
 * bearing pressure and computes everything else when read, or an all-values one that stores every
 * quantity in one 56-slot array. Callers fill the builders through the indexers, can combine them
 * with Add, Multipy and SaveExtreme, and then call ToImmutable, which copies each location's
 * values into independent SlimDictionary arrays. Keyed values use the enum key's integer value as
 * an array position, so each key's value must fall inside its slice.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using IXRARIX.Core.Interfaces;
using IXRARIX.Core.Utility;
using IXRARIX.Core.Engineering.Plate;


namespace IXRARIX.Core.Engineering.Results
{
    /// <summary>
    /// Read-only plate result: the plate plus one IPlateResultLocation per result location. The
    /// constructor is private, so Builder.ToImmutable is the way to make one.
    /// </summary>
    public class ImmutablePlateResult : IPlateResult
    {
        #region Constructors

        /// <summary>
        /// Converts each location builder into its immutable form. The incoming dictionary must
        /// hold Node1, Node2, Node3 and Centroid, plus Node4 when the plate is not a triangle, or
        /// the lookups throw KeyNotFoundException; Builder.CreateResults creates exactly these
        /// keys.
        /// </summary>
        private ImmutablePlateResult(ImmutablePlate plate, ImmutableDictionary<PlanarLocation, ILocationBuilder> results)
        {
            Debugging.AssertObject(plate, "plate sent to ImmutablePlateResult ctor");
            Debugging.AssertObject(results, "results sent to ImmutablePlateResult ctor");

            mPlate = plate;

            var resultsBuilder = ImmutableDictionary.CreateBuilder<PlanarLocation, IPlateResultLocation>();
            resultsBuilder[PlanarLocation.Node1] = results[PlanarLocation.Node1].ToImmutable();
            resultsBuilder[PlanarLocation.Node2] = results[PlanarLocation.Node2].ToImmutable();
            resultsBuilder[PlanarLocation.Node3] = results[PlanarLocation.Node3].ToImmutable();
            resultsBuilder[PlanarLocation.Centroid] = results[PlanarLocation.Centroid].ToImmutable();
            // Triangles have no fourth node, so Node4 is left out here and a later lookup of it
            // throws.
            if (!mPlate.IsATriangle())
                resultsBuilder[PlanarLocation.Node4] = results[PlanarLocation.Node4].ToImmutable();
            mResults = resultsBuilder.ToImmutable();
        }

        #endregion Constructors

        #region IPlateResult Interface

        public IPlate Plate => mPlate;
        /// <summary>
        /// A location missing from the dictionary, such as Node4 on a triangle, throws instead of
        /// returning null.
        /// </summary>
        public IPlateResultLocation this[PlanarLocation location] => mResults[location];

        #endregion IPlateResult Interface

        #region Private Members

        private readonly ImmutablePlate mPlate;
        /// <summary>
        /// Keyed by location; it holds Node4 only for plates that are not triangles.
        /// </summary>
        private readonly ImmutableDictionary<PlanarLocation, IPlateResultLocation> mResults;

        #region Nested Class AllValuesLocation

        /// <summary>
        /// Immutable location that stores the derived quantities instead of recomputing them. The
        /// mid-plane local stresses are handed to the base class as its membrane stresses, so base
        /// getters that are not overridden still work from them.
        /// </summary>
        private class AllValuesLocation : ResultLocation
        {
            /// <summary>
            /// localMid, localForces and displacements are not asserted here because the base
            /// constructor asserts them under its own parameter names.
            /// </summary>
            private AllValuesLocation(IPlate plate,
                                      SlimDictionary<PlateLocalStress> localTop, SlimDictionary<PlateLocalStress> localMid, SlimDictionary<PlateLocalStress> localBottom,
                                      SlimDictionary<PlateGlobalStress> globalTop, SlimDictionary<PlateGlobalStress> globalMid, SlimDictionary<PlateGlobalStress> globalBottom,
                                      SlimDictionary<PlatePrincipalStress> principalTop, SlimDictionary<PlatePrincipalStress> principalMid, SlimDictionary<PlatePrincipalStress> principalBottom,
                                      SlimDictionary<PlateLocalForce> localForces, SlimDictionary<PlateGlobalForce> globalForces, SlimDictionary<Cartesian> displacements, double localDisplacement, double bearingPressure)
                : base(plate, localMid, localForces, displacements, bearingPressure)
            {
                Debugging.AssertObject(localTop, "localTop sent to ImmutablePlateResultLocation");
                Debugging.AssertObject(localBottom, "localBottom sent to ImmutablePlateResultLocation");
                Debugging.AssertObject(globalTop, "globalTop sent to ImmutablePlateResultLocation");
                Debugging.AssertObject(globalMid, "globalMid sent to ImmutablePlateResultLocation");
                Debugging.AssertObject(globalBottom, "globalBottom sent to ImmutablePlateResultLocation");
                Debugging.AssertObject(principalTop, "principalTop sent to ImmutablePlateResultLocation");
                Debugging.AssertObject(principalMid, "principalMid sent to ImmutablePlateResultLocation");
                Debugging.AssertObject(principalBottom, "principalBottom sent to ImmutablePlateResultLocation");
                Debugging.AssertObject(globalForces, "globalForces sent to ImmutablePlateResultLocation");

                mTopLocalStresses = localTop;
                mBottomLocalStresses = localBottom;
                mTopGlobalStresses = globalTop;
                mMidGlobalStresses = globalMid;
                mBottomGlobalStresses = globalBottom;
                mTopPrincipalStresses = principalTop;
                mMidPrincipalStresses = principalMid;
                mBottomPrincipalStresses = principalBottom;
                mGlobalForces = globalForces;
                mLocalDisplacement = localDisplacement;
            }

            /// <summary>
            /// Builder is private, so callers see the all-values builder only through the
            /// IAllValuesLocationBuilder interface.
            /// </summary>
            public static IAllValuesLocationBuilder CreateBuilder(IPlate plate)
                => new Builder(plate);

            /// <summary>
            /// Reads the stored global-force slice, where the base recomputes through the plate
            /// transform on every call.
            /// </summary>
            public override double this[PlateGlobalForce type]
                => mGlobalForces[type];
            /// <summary>
            /// Top and bottom local stresses come from stored slices. The mid plane is answered by
            /// the base getter, which passes the call to CalcLocalStress with this location.
            /// </summary>
            public override double this[PlateLocalStress type, PlatePlane plane]
            {
                get
                {
                    switch (plane)
                    {
                        case PlatePlane.MidPlane: return base[type, plane];
                        case PlatePlane.TopPlane: return mTopLocalStresses[type];
                        case PlatePlane.BottomPlane: return mBottomLocalStresses[type];
                        default: throw new IXRARIXException("bad plate plane");
                    }
                }
            }
            /// <summary>
            /// Global and principal stresses have stored slices for the top, mid and bottom planes.
            /// Local stress is the one type whose mid plane goes through the base.
            /// </summary>
            public override double this[PlateGlobalStress type, PlatePlane plane]
            {
                get
                {
                    switch (plane)
                    {
                        case PlatePlane.MidPlane: return mMidGlobalStresses[type];
                        case PlatePlane.TopPlane: return mTopGlobalStresses[type];
                        case PlatePlane.BottomPlane: return mBottomGlobalStresses[type];
                        default: throw new IXRARIXException("bad plate plane");
                    }
                }
            }
            public override double this[PlatePrincipalStress type, PlatePlane plane]
            {
                get
                {
                    switch (plane)
                    {
                        case PlatePlane.MidPlane: return mMidPrincipalStresses[type];
                        case PlatePlane.TopPlane: return mTopPrincipalStresses[type];
                        case PlatePlane.BottomPlane: return mBottomPrincipalStresses[type];
                        default: throw new IXRARIXException("bad plate plane");
                    }
                }
            }
            /// <summary>
            /// Only the local Z displacement has its own stored value here; the global directions
            /// go to the base, which computes them with CalcDisplacement.
            /// </summary>
            public override double this[PlateDisplacement disp]
            {
                get
                {
                    if (disp == PlateDisplacement.LocalZ)
                        return mLocalDisplacement;
                    return base[disp];
                }
            }

            #region Private Members

            private readonly SlimDictionary<PlateLocalStress> mTopLocalStresses;
            private readonly SlimDictionary<PlateLocalStress> mBottomLocalStresses;
            private readonly SlimDictionary<PlateGlobalStress> mTopGlobalStresses;
            private readonly SlimDictionary<PlateGlobalStress> mMidGlobalStresses;
            private readonly SlimDictionary<PlateGlobalStress> mBottomGlobalStresses;
            private readonly SlimDictionary<PlatePrincipalStress> mTopPrincipalStresses;
            private readonly SlimDictionary<PlatePrincipalStress> mMidPrincipalStresses;
            private readonly SlimDictionary<PlatePrincipalStress> mBottomPrincipalStresses;
            private readonly SlimDictionary<PlateGlobalForce> mGlobalForces;
            private readonly double mLocalDisplacement;

            #endregion Private Members

            #region Nested Class AllValuesLocation.Builder

            /// <summary>
            /// Mutable all-values location. Each SlimDictionary builder it holds is a view onto one
            /// slice of mAllValues. Writes through the typed indexers and whole-array operations
            /// such as Multipy, Add and SaveExtremes therefore act on the same storage.
            /// </summary>
            private class Builder : IAllValuesLocationBuilder
            {
                public Builder(IPlate plate)
                {
                    Debugging.AssertObject(plate, "plate sent to AllValuesBuilder ctor");

                    // Reuses an ImmutablePlate as is and converts any other plate once, so
                    // SetDerivedForces reads Transform and Thickness from the stored
                    // ImmutablePlate.
                    mPlate = plate as ImmutablePlate ?? plate.ToImmutable();

                    // Each slice builder takes the current offset and advances it by its length,
                    // so the slices sit back to back: for each plane the local, global and
                    // principal stresses, then local forces, global forces and the three global
                    // displacements. GetYou must list values in this same order.
                    var offset = 0;
                    mAllValues = new double[56];
                    mLocalStresses = new Dictionary<PlatePlane, SlimDictionary<PlateLocalStress>.Builder>();
                    mGlobalStresses = new Dictionary<PlatePlane, SlimDictionary<PlateGlobalStress>.Builder>();
                    mPrincipalStresses = new Dictionary<PlatePlane, SlimDictionary<PlatePrincipalStress>.Builder>();
                    foreach (var plane in PlateResultExtensions.Planes)
                    {
                        mLocalStresses[plane] = new SlimDictionary<PlateLocalStress>.Builder(ref offset, PlateResultExtensions.LocalStresses.Count, mAllValues);
                        mGlobalStresses[plane] = new SlimDictionary<PlateGlobalStress>.Builder(ref offset, PlateResultExtensions.GlobalStresses.Count, mAllValues);
                        mPrincipalStresses[plane] = new SlimDictionary<PlatePrincipalStress>.Builder(ref offset, PlateResultExtensions.PrincipalStresses.Count, mAllValues);
                    }
                    mLocalForces = new SlimDictionary<PlateLocalForce>.Builder(ref offset, PlateResultExtensions.LocalForces.Count, mAllValues);
                    mGlobalForces = new SlimDictionary<PlateGlobalForce>.Builder(ref offset, PlateResultExtensions.GlobalForces.Count, mAllValues);
                    // The slices are expected to end at index 54, which leaves slot 54 for the
                    // local Z displacement and slot 55 for the bearing pressure. If the enum
                    // counts grow, the 56 in the array size and in the loops must grow with them,
                    // or the slices overlap these two slots or run past the array.
                    mDisplacements = new SlimDictionary<Cartesian>.Builder(ref offset, 3, mAllValues);
                    mAllValues[54] = 0;
                    mAllValues[55] = 0;
                    // Starting false makes the first SaveExtremes copy every value from the other
                    // result, so the zeros of a fresh builder never win a minimum or maximum
                    // comparison.
                    mHaveSetValues = false;
                }

                #region Public Interface

                /// <summary>
                /// Every setter raises mHaveSetValues, so a later SaveExtremes compares against
                /// these values instead of overwriting them.
                /// </summary>
                public double this[PlateLocalStress type, PlatePlane plane]
                {
                    get { return mLocalStresses[plane][type]; }
                    set
                    {
                        mHaveSetValues = true;
                        mLocalStresses[plane][type] = value;
                    }
                }

                public double this[PlateGlobalStress type, PlatePlane plane]
                {
                    get { return mGlobalStresses[plane][type]; }
                    set
                    {
                        mHaveSetValues = true;
                        mGlobalStresses[plane][type] = value;
                    }
                }
                public double this[PlatePrincipalStress type, PlatePlane plane]
                {
                    get { return mPrincipalStresses[plane][type]; }
                    set
                    {
                        mHaveSetValues = true;
                        mPrincipalStresses[plane][type] = value;
                    }
                }
                public double this[PlateLocalForce force]
                {
                    get { return mLocalForces[force]; }
                    set
                    {
                        mHaveSetValues = true;
                        mLocalForces[force] = value;
                    }
                }
                public double this[PlateGlobalForce force]
                {
                    get { return mGlobalForces[force]; }
                    set
                    {
                        mHaveSetValues = true;
                        mGlobalForces[force] = value;
                    }
                }
                /// <summary>
                /// Global displacements live in the displacement slice; LocalZ has no slice and
                /// uses the fixed slot 54.
                /// </summary>
                public double this[PlateDisplacement type]
                {
                    get
                    {
                        switch (type)
                        {
                            case PlateDisplacement.GlobalX: return mDisplacements[Cartesian.X];
                            case PlateDisplacement.GlobalY: return mDisplacements[Cartesian.Y];
                            case PlateDisplacement.GlobalZ: return mDisplacements[Cartesian.Z];
                            case PlateDisplacement.LocalZ: return mAllValues[54];
                        }
                        throw new IXRARIXException("Add new PlateDisplacement?");
                    }
                    set
                    {
                        mHaveSetValues = true;
                        switch (type)
                        {
                            case PlateDisplacement.GlobalX: mDisplacements[Cartesian.X] = value; break;
                            case PlateDisplacement.GlobalY: mDisplacements[Cartesian.Y] = value; break;
                            case PlateDisplacement.GlobalZ: mDisplacements[Cartesian.Z] = value; break;
                            case PlateDisplacement.LocalZ: mAllValues[54] = value; break;
                            default: throw new IXRARIXException("Add new PlateDisplacement?");
                        }
                    }
                }
                /// <summary>
                /// Bearing pressure sits in the fixed slot 55, so it is scaled, added and
                /// extreme-tracked along with every other value.
                /// </summary>
                public double BearingPressure
                {
                    get { return mAllValues[55]; }
                    set
                    {
                        mHaveSetValues = true;
                        mAllValues[55] = value;
                    }
                }

                #endregion Public Interface

                #region IBasicPlateResultLocation Interface

                /// <summary>
                /// The mid-plane local stresses serve as the membrane stresses for the Calc helpers
                /// that read through IBasicPlateResultLocation.
                /// </summary>
                double IBasicPlateResultLocation.MembraneStress(PlateLocalStress type) => mLocalStresses[PlatePlane.MidPlane][type];

                double IBasicPlateResultLocation.LocalForce(PlateLocalForce type) => mLocalForces[type];

                double IBasicPlateResultLocation.GlobalDisplacement(Cartesian dir) => mDisplacements[dir];

                #endregion IBasicPlateResultLocation Interface

                #region IPlateResultLocation Interface

                #region Derived Displacement Properties

                public double DX
                {
                    get => this[PlateDisplacement.GlobalX];
                    set
                    {
                        this.mHaveSetValues = true;
                        this[PlateDisplacement.GlobalX] = value;
                    }
                }
                public double DY
                {
                    get => this[PlateDisplacement.GlobalY];
                    set
                    {
                        this.mHaveSetValues = true;
                        this[PlateDisplacement.GlobalY] = value;
                    }
                }
                public double DZ
                {
                    get => this[PlateDisplacement.GlobalZ];
                    set
                    {
                        this.mHaveSetValues = true;
                        this[PlateDisplacement.GlobalZ] = value;
                    }
                }

                #endregion Derived Displacement Properties

                #region Derived Stress Properties

                /// <summary>
                /// A local stress indexed without a plane means the mid plane, the same slice the
                /// membrane-stress accessor reads.
                /// </summary>
                public double this[PlateLocalStress stress]
                {
                    get { return this[stress, PlatePlane.MidPlane]; }
                    set
                    {
                        mHaveSetValues = true;
                        this[stress, PlatePlane.MidPlane] = value;
                    }
                }
                #endregion Derived Stress Properties

                /// <summary>
                /// Fills the derived quantities from the stored local forces, mid-plane local
                /// stresses and displacements. The order matters: DerivePrincipalStresses reads the
                /// top and bottom local stresses, so DeriveLocalStresses must run first. The Calc
                /// helpers receive this builder itself, so anything they read reflects the steps
                /// already run.
                /// </summary>
                public void SetDerivedForces()
                {
                    mHaveSetValues = true;
                    var transform = mPlate.Transform;
                    var thickness = mPlate.Thickness;
                    DeriveGlobalForces(transform);
                    DeriveLocalStresses(thickness);
                    DeriveGlobalStresses(transform, thickness);
                    DerivePrincipalStresses(thickness);
                }
                /// <summary>
                /// Computes each principal stress of each plane from that plane's own SigmaX,
                /// SigmaY and TauXY.
                /// </summary>
                private void DerivePrincipalStresses(double thickness)
                {
                    foreach(var plane in PlateResultExtensions.Planes)
                        foreach (var prin in PlateResultExtensions.PrincipalStresses)
                        {
                            mPrincipalStresses[plane][prin] = PlateResultLocationExtentions.CalcPrincipalStress(mLocalStresses[plane][PlateLocalStress.SigmaX], mLocalStresses[plane][PlateLocalStress.SigmaY], mLocalStresses[plane][PlateLocalStress.TauXY], prin);
                        }
                }

                /// <summary>
                /// Top and bottom are the mid-plane value shifted by the bending part in opposite
                /// directions. For example, a mid value of 10 with a bending part of 2 gives 12 on
                /// top and 8 at the bottom.
                /// </summary>
                private void DeriveGlobalStresses(ImmutableTransformation transform, double thickness)
                {
                    foreach (var stress in PlateResultExtensions.GlobalStresses)
                    {
                        var midStress = PlateResultLocationExtentions.CalcGlobalStress(this, transform, thickness, stress, PlatePlane.MidPlane);
                        var add = PlateResultLocationExtentions.CalcAdditionalBendingStress(this, transform, thickness, stress);
                        mGlobalStresses[PlatePlane.MidPlane][stress] = midStress;
                        mGlobalStresses[PlatePlane.TopPlane][stress] = midStress + add;
                        mGlobalStresses[PlatePlane.BottomPlane][stress] = midStress - add;
                    }
                }

                /// <summary>
                /// The mid-plane local stresses are inputs here and are left unchanged; only the
                /// top and bottom planes are written.
                /// </summary>
                private void DeriveLocalStresses(double thickness)
                {
                    foreach(var stress in PlateResultExtensions.LocalStresses)
                    {
                        var add = PlateResultLocationExtentions.CalcAdditionalBendingStress(this, thickness, stress);
                        var midStress = mLocalStresses[PlatePlane.MidPlane][stress];
                        mLocalStresses[PlatePlane.TopPlane][stress] = midStress + add;
                        mLocalStresses[PlatePlane.BottomPlane][stress] = midStress - add;
                    }
                }

                /// <summary>
                /// Computes each global force from this builder through the plate transform and
                /// stores it in its slice.
                /// </summary>
                private void DeriveGlobalForces(ImmutableTransformation transform)
                {
                    foreach (var force in PlateResultExtensions.GlobalForces)
                        mGlobalForces[force] = PlateResultLocationExtentions.CalcGlobalForce(this, force, transform);
                }

                /// <summary>
                /// Goes through the indexer, so it both writes slot 54 and sets mHaveSetValues.
                /// </summary>
                public void SetDerivedDisplacements()
                {
                    this[PlateDisplacement.LocalZ] = PlateResultLocationExtentions.CalcLocalDisplacement(this, mPlate.Transform);
                }
                #endregion IPlateResultLocation Interface

                #region Extreme Storage

                /// <summary>
                /// Keeps, slot by slot, the smaller (isMinimum) or larger value of this builder and
                /// other, and returns whether any slot changed. Slots are compared independently,
                /// so the kept values can come from different results. With isMinimum, mine 5 and
                /// theirs 3 gives 3, while mine 5 and theirs 7 keeps 5. Before anything has been
                /// set, every slot is taken from other.
                /// </summary>
                public bool SaveExtremes(IPlateResultLocation other, bool isMinimum)
                {
                    var updated = false;
                    IReadOnlyList<double> you;
                    // Another all-values builder has the same layout, so its array is read
                    // directly; any other location is flattened by GetYou into that layout.
                    if (other is Builder otherBuilder)
                        you = otherBuilder.mAllValues;
                    else
                        you = GetYou(other);
                    for (int i = 0; i < 56; i++)
                    {
                        var my = mAllValues[i];
                        var theirs = you[i];
                        if (!mHaveSetValues || (isMinimum && theirs < my) || (!isMinimum && theirs > my))
                        {
                            this.mAllValues[i] = theirs;
                            updated = true;
                        }
                    }
                    // After the first merge, later calls compare instead of copying.
                    mHaveSetValues = true;
                    return updated;
                }

                #region private helpers

                /// <summary>
                /// Flattens any result location into the 56-value order of mAllValues: for each
                /// plane the local, global and principal stresses, then local and global forces,
                /// global X, Y and Z displacement, local Z and bearing pressure. Callers index this
                /// list and mAllValues with the same i, so the order must match the constructor's
                /// slice layout.
                /// </summary>
                private static List<double> GetYou(IPlateResultLocation result)
                {
                    var ret = new List<double>();
                    foreach (var plane in PlateResultExtensions.Planes)
                    {
                        foreach (var stress in PlateResultExtensions.LocalStresses)
                            ret.Add(result[stress, plane]);
                        foreach (var stress in PlateResultExtensions.GlobalStresses)
                            ret.Add(result[stress, plane]);
                        foreach (var stress in PlateResultExtensions.PrincipalStresses)
                            ret.Add(result[stress, plane]);
                    }
                    foreach (var force in PlateResultExtensions.LocalForces)
                        ret.Add(result[force]);
                    foreach (var force in PlateResultExtensions.GlobalForces)
                        ret.Add(result[force]);
                    ret.Add(result[PlateDisplacement.GlobalX]);
                    ret.Add(result[PlateDisplacement.GlobalY]);
                    ret.Add(result[PlateDisplacement.GlobalZ]);
                    ret.Add(result[PlateDisplacement.LocalZ]);
                    ret.Add(result.BearingPressure);

                    return ret;
                }

                #endregion private helpers
                #endregion Extreme Storage

                #region SuperPositionąbility

                /// <summary>
                /// Scales every stored value by factor, including the derived stresses, local Z and
                /// bearing pressure.
                /// </summary>
                public void Multipy(double factor)
                {
                    for (int i = 0; i < 56; i++)
                        mAllValues[i] *= factor;
                    mHaveSetValues = true;
                }

                /// <summary>
                /// Superposes factor times each of other's values, slot by slot. A zero factor
                /// returns before anything is read, leaving mHaveSetValues unchanged.
                /// </summary>
                public void Add(IPlateResultLocation other, double factor = 1.0)
                {
                    if (DoubleUtility.IsZero(factor))
                        return;
                    // Flattens through GetYou even when other is an all-values builder.
                    var you = GetYou(other);
                    for (int i = 0; i < 56; i++)
                        mAllValues[i] += you[i] * factor;
                    mHaveSetValues = true;
                }

                #endregion SuperPositionąbility

                /// <summary>
                /// Each slice is copied into its own array, so later changes to this builder do not
                /// reach the returned location.
                /// </summary>
                public IPlateResultLocation ToImmutable()
                    => new AllValuesLocation(mPlate, 
                                  mLocalStresses[PlatePlane.TopPlane].ToImmutable(), 
                                  mLocalStresses[PlatePlane.MidPlane].ToImmutable(), 
                                  mLocalStresses[PlatePlane.BottomPlane].ToImmutable(), 
                                  mGlobalStresses[PlatePlane.TopPlane].ToImmutable(), 
                                  mGlobalStresses[PlatePlane.MidPlane].ToImmutable(), 
                                  mGlobalStresses[PlatePlane.BottomPlane].ToImmutable(), 
                                  mPrincipalStresses[PlatePlane.TopPlane].ToImmutable(), 
                                  mPrincipalStresses[PlatePlane.MidPlane].ToImmutable(), 
                                  mPrincipalStresses[PlatePlane.BottomPlane].ToImmutable(), 
                                  mLocalForces.ToImmutable(), 
                                  mGlobalForces.ToImmutable(), 
                                  mDisplacements.ToImmutable(), 
                                  this[PlateDisplacement.LocalZ], 
                                  this.BearingPressure);

                #region Private Members

                private readonly ImmutablePlate mPlate;
                private readonly Dictionary<PlatePlane, SlimDictionary<PlateLocalStress>.Builder> mLocalStresses;
                private readonly Dictionary<PlatePlane, SlimDictionary<PlateGlobalStress>.Builder> mGlobalStresses;
                private readonly Dictionary<PlatePlane, SlimDictionary<PlatePrincipalStress>.Builder> mPrincipalStresses;
                private readonly SlimDictionary<PlateLocalForce>.Builder mLocalForces;
                private readonly SlimDictionary<PlateGlobalForce>.Builder mGlobalForces;
                private readonly SlimDictionary<Cartesian>.Builder mDisplacements;
                // All values are stored in this one double[]. 
                // It provides super position lala land!
                private readonly double[] mAllValues;
                /// <summary>
                /// Tells SaveExtremes whether this builder already holds values to compare against;
                /// the setters, Multipy, Add and SaveExtremes all set it.
                /// </summary>
                private bool mHaveSetValues;
                #endregion Private Members
            }

            #endregion Nested Class AllValuesLocation.Builder
        }
        #endregion Nested Class AllValuesLocation

        #region Nested Class Builder

        /// <summary>
        /// Public builder for a plate result. storeAllValues chooses the kind of location builder
        /// for every location, and Add and SaveExtreme need the all-values kind.
        /// </summary>
        public class Builder : IPlateResult
        {
            #region Public Interface

            public Builder(IPlate plate, 
                           bool storeAllValues)
            {
                Debugging.AssertObject(plate, "plate sent to ImmutablePlateForces.Builder ctor");

                mPlate = plate as ImmutablePlate ?? plate.ToImmutable();
                mResults = CreateResults(storeAllValues);
            }

            public IPlate Plate => mPlate;

            public ILocationBuilder this[PlanarLocation location] => mResults[location];
            /// <summary>
            /// Node access by zero-based index: the index is range-checked against the plate's node
            /// count before it is mapped to a PlanarLocation.
            /// </summary>
            public ILocationBuilder this[int zeroBasedNode]
            {
                get
                {
                    CheckNodeIndex(zeroBasedNode);
                    var location = zeroBasedNode.Location();
                    return mResults[location];
                }
            }

            #endregion PublicInterface

            #region IPlateResult Interface

            /// <summary>
            /// Exposes the location builders as result locations, so one Builder can be passed as
            /// the other result to another Builder's SaveExtreme or Add.
            /// </summary>
            IPlateResultLocation IPlateResult.this[PlanarLocation location]
                => this[location];

            #endregion IPlateResult Interface

            /// <summary>
            /// The location builders copy their values when converted, so this builder can keep
            /// changing afterwards without affecting the returned result.
            /// </summary>
            public ImmutablePlateResult ToImmutable()
                => new ImmutablePlateResult(mPlate, mResults);

            #region Private Methods

            /// <summary>
            /// The valid range is 0 to NodeCount - 1; for example, if NodeCount returns 3, indexes
            /// 0 to 2 pass and 3 throws.
            /// </summary>
            private void CheckNodeIndex(int index)
            {
                if (index < 0 || index > mPlate.NodeCount() - 1)
                    throw new ArgumentOutOfRangeException(nameof(index), index, "index must be between [0, NodeCount)");
            }

            /// <summary>
            /// Creates a separate location builder for each location, so no two locations share
            /// storage.
            /// </summary>
            private ImmutableDictionary<PlanarLocation, ILocationBuilder> CreateResults(bool storeAllValues)
            {
                var resultsBuilder = ImmutableDictionary.CreateBuilder<PlanarLocation, ILocationBuilder>();
                resultsBuilder[PlanarLocation.Node1] = CreateLocationBuilder(mPlate, storeAllValues);
                resultsBuilder[PlanarLocation.Node2] = CreateLocationBuilder(mPlate, storeAllValues);
                resultsBuilder[PlanarLocation.Node3] = CreateLocationBuilder(mPlate, storeAllValues);
                resultsBuilder[PlanarLocation.Centroid] = CreateLocationBuilder(mPlate, storeAllValues);
                if (!mPlate.IsATriangle())
                    resultsBuilder[PlanarLocation.Node4] = CreateLocationBuilder(mPlate, storeAllValues);
                return resultsBuilder.ToImmutable();
            }

            /// <summary>
            /// storeAllValues false gives the basic builder, which keeps only membrane stresses,
            /// local forces, displacements and bearing pressure and computes the rest when read.
            /// </summary>
            public static ILocationBuilder CreateLocationBuilder(IPlate plate, bool storeAllValues = false)
            {
                if (storeAllValues)
                    return CreateAllValuesLocationBuilder(plate);
                return ResultLocation.CreateBuilder(plate);
            }
            
            public static IAllValuesLocationBuilder CreateAllValuesLocationBuilder(IPlate plate)
                => AllValuesLocation.CreateBuilder(plate);

            /// <summary>
            /// Applies SaveExtremes at each result location of this plate and returns true if any
            /// location changed. The location builders are cast with as, so they must be all-values
            /// builders created with storeAllValues true. Matching node counts are checked only by
            /// a debugging assertion.
            /// </summary>
            public bool SaveExtreme(IPlateResult other, bool isMinimum)
            {
                var updated = false;
                Debugging.AssertCondition(mPlate.NodeCount() == other.Plate.NodeCount(), "both plates need to have the same number of nodes to find extremes");
                foreach (PlanarLocation node in mPlate.ResultLocations())
                {
                    var mine = this[node] as IAllValuesLocationBuilder;
                    updated |= mine.SaveExtremes(other[node], isMinimum);
                }
                return updated;
            }

            /// <summary>
            /// Superposes other, scaled by factor, at each location of this plate; the same
            /// all-values and node-count requirements as SaveExtreme apply.
            /// </summary>
            public void Add(IPlateResult other, double factor)
            {
                Debugging.AssertCondition(mPlate.NodeCount() == other.Plate.NodeCount(), "both plates need to have the same number of nodes to superimpose");
                foreach (var location in mPlate.ResultLocations())
                    (this[location] as IAllValuesLocationBuilder).Add(other[location], factor);
            }

            #endregion Private Methods

            #region Private Members

            private readonly ImmutablePlate mPlate;
            private readonly ImmutableDictionary<PlanarLocation, ILocationBuilder> mResults;
            #endregion Private Members
        }

        #endregion Nested Class Builder

        #region Nested Class ResultLocation

        /// <summary>
        /// Basic immutable location: it stores only membrane stresses, local forces, global
        /// displacements and bearing pressure. Every other quantity is computed on each read by the
        /// PlateResultLocationExtentions helpers, using the plate's transform and thickness.
        /// AllValuesLocation overrides the virtual getters to return stored values instead.
        /// </summary>
        private class ResultLocation : IPlateResultLocation
        {
            protected ResultLocation(IPlate plate, SlimDictionary<PlateLocalStress> membraneStresses, SlimDictionary<PlateLocalForce> localForces, SlimDictionary<Cartesian> displacements, double bearingPressure)
            {
                Debugging.AssertObject(plate, "plate sent to ImmutablePlateResultLocation");
                Debugging.AssertObject(membraneStresses, "membraneStresses sent to ImmutablePlateResultLocation");
                Debugging.AssertObject(localForces, "localForces sent to ImmutablePlateResultLocation");
                Debugging.AssertObject(displacements, "displacements sent to ImmutablePlateResultLocation");

                // Uses the ImmutablePlate constructor where the builders call ToImmutable; either
                // way mPlate holds an ImmutablePlate.
                mPlate = plate as ImmutablePlate ?? new ImmutablePlate(plate);
                mMembraneStresses = membraneStresses;
                mLocalForces = localForces;
                mDisplacements = displacements;
                mBearingPressure = bearingPressure;
            }

            #region Public / internal Member

            public static ILocationBuilder CreateBuilder(IPlate plate)
                => new Builder(plate);

            #endregion Public / internal Member

            #region IPlateResultLocation Interface

            #region Getters

            public double this[PlateLocalForce type] => mLocalForces[type];
            /// <summary>
            /// Virtual so AllValuesLocation can return stored values; this version recomputes on
            /// every call, while local forces are stored and need no override.
            /// </summary>
            public virtual double this[PlateGlobalForce type]
                => PlateResultLocationExtentions.CalcGlobalForce(this, type, mPlate.Transform);
            public virtual double this[PlateLocalStress type, PlatePlane plane]
                => PlateResultLocationExtentions.CalcLocalStress(this, type, plane, mPlate.Thickness);
            public virtual double this[PlateGlobalStress type, PlatePlane plane]
                => PlateResultLocationExtentions.CalcGlobalStress(this, mPlate.Transform, mPlate.Thickness, type, plane);
            public virtual double this[PlatePrincipalStress type, PlatePlane plane]
                => PlateResultLocationExtentions.CalcPrincipalStress(this, type, plane, mPlate.Thickness);
            public virtual double this[PlateDisplacement disp]
                => PlateResultLocationExtentions.CalcDisplacement(this, disp, mPlate.Transform);
            public double BearingPressure => mBearingPressure;

            #endregion Getters

            #endregion IPlateResultLocation Interface

            #region IBasicPlateResultLocation Interface

            double IBasicPlateResultLocation.MembraneStress(PlateLocalStress type) => mMembraneStresses[type];

            double IBasicPlateResultLocation.LocalForce(PlateLocalForce type) => mLocalForces[type];

            double IBasicPlateResultLocation.GlobalDisplacement(Cartesian dir) 
                => mDisplacements[dir];

            #endregion IBasicPlateResultLocation Interface

            #region Private Members

            #region Slim Dictionary

            // Some performance enhancements based on timing tests, essentially this dictionary is stored in 1 double[] rather than a whole bunch
            // of dictionaries or structs.  I also implemented it as a separate class to be able to use in place of dictionary<a,b> when you're doing arithmetic
            // e.g. dictionary<a, b> += dictionary<a, b> to make it less jarring when rewriting code for performance.

            protected class SlimDictionary<TKey>
            {
                /// <summary>
                /// Wraps the given array without copying it; only Builder.ToImmutable calls this,
                /// and it passes a fresh copy.
                /// </summary>
                private SlimDictionary(double[] values) 
                {
                    mValues = values;
                }

                public double this[TKey key]
                {
                    get => mValues[Index(key)];
                }

                /// <summary>
                /// The key is boxed and then unboxed to int, which works only for enums whose
                /// underlying type is int; any other key type throws InvalidCastException. The enum
                /// value is used directly as the position, so it must be below the slice length.
                /// </summary>
                private static int Index(TKey key) => (int)(object)key; // Converts TKey to int ...

                private readonly double[] mValues;

                #region Nested Class Builder

                public class Builder
                {
                    #region Public / internal Member

                    /// <summary>
                    /// Standalone builder that owns its own zero-filled array, as the basic
                    /// location builder uses.
                    /// </summary>
                    public Builder(int length)
                    {
                        mValues = new double[length];
                        mStartOffset = 0;
                        mLength = length;
                    }

                    /// <summary>
                    /// Shared-array builder: it takes the next length slots from startOffset and
                    /// advances the caller's offset past them. Starting at 0 with length 3, it owns
                    /// slots 0 to 2 and leaves the offset at 3 for the next slice. Nothing here
                    /// checks that the slice fits inside values.
                    /// </summary>
                    public Builder(ref int startOffset, int length, double[] values)
                    {
                        this.mValues = values;
                        this.mStartOffset = startOffset;
                        this.mLength = length;
                        startOffset += length;
                    }

                    public double this[TKey key]
                    {
                        // Keys are shifted by the slice start, so key 0 of a slice that starts at
                        // 12 reads slot 12.
                        get => mValues[Index(key) + mStartOffset];
                        set => mValues[Index(key) + mStartOffset] = value;
                    }

                    /// <summary>
                    /// Copies only this slice into a new array, so the immutable dictionary does
                    /// not see later writes and does not hold the whole shared array.
                    /// </summary>
                    public SlimDictionary<TKey> ToImmutable()
                    {
                        var values = new double[mLength];
                        Array.Copy(mValues, mStartOffset, values, 0, mLength);
                        return new SlimDictionary<TKey>(values);
                    }
                    #endregion Public / internal Member

                    #region Private Members

                    private double[] mValues;
                    private readonly int mStartOffset;
                    private readonly int mLength;

                    #endregion Private Members
                }

                #endregion Nested Class Builder
            }

            #endregion Slim Dictionary

            #region Class ResultLocation.Builder - Factory method only.

            /// <summary>
            /// Basic mutable location. Its writable values are membrane stresses, local forces,
            /// bearing pressure and the three global displacements, and all other quantities are
            /// computed from these when read.
            /// </summary>
            private class Builder : ILocationBuilder
            {
                #region Public / internal Member

                public Builder(IPlate plate)
                {
                    Debugging.AssertObject(plate, "plate sent to ImmutablePlateResultLocation.Builder ctor");

                    mPlate = plate as ImmutablePlate ?? plate.ToImmutable();

                    // Each slice builder here owns its own array, unlike the all-values builder,
                    // which slices one shared array.
                    mMembraneStresses = new SlimDictionary<PlateLocalStress>.Builder(PlateResultExtensions.LocalStresses.Count);
                    mLocalForces = new SlimDictionary<PlateLocalForce>.Builder(PlateResultExtensions.LocalForces.Count);
                    mDisplacements = new SlimDictionary<Cartesian>.Builder(3);
                    mBearing = 0.0;
                }

                #endregion Public / internal Member
                #region IBasicPlateResultLocation Interface

                double IBasicPlateResultLocation.MembraneStress(PlateLocalStress type)
                    => mMembraneStresses[type];

                double IBasicPlateResultLocation.LocalForce(PlateLocalForce type)
                    => mLocalForces[type];

                double IBasicPlateResultLocation.GlobalDisplacement(Cartesian dir)
                    => mDisplacements[dir];
                #endregion IBasicPlateResultLocation Interface

                #region IPlateResultLocation Interface - Write only

                #region Setters
                /// <summary>
                /// Indexed without a plane, local stress is the stored membrane value itself, not a
                /// plane-specific stress.
                /// </summary>
                public double this[PlateLocalStress stress]
                {
                    set => mMembraneStresses[stress] = value;
                    get => mMembraneStresses[stress];
                }

                public double this[PlateLocalForce force]
                {
                    set => mLocalForces[force] = value;
                    get => mLocalForces[force];
                }

                public double BearingPressure
                {
                    set => mBearing = value;
                    get => mBearing;
                }
                public double DX
                {
                    set => mDisplacements[Cartesian.X] = value;
                    get => mDisplacements[Cartesian.X];
                }
                public double DY
                {
                    set => mDisplacements[Cartesian.Y] = value;
                    get => mDisplacements[Cartesian.Y];
                }
                public double DZ
                {
                    set => mDisplacements[Cartesian.Z] = value;
                    get => mDisplacements[Cartesian.Z];
                }

                #endregion // Setters

                #region Getters
                /// <summary>
                /// These getters compute on each call from the current stored values, so their
                /// results follow any later setter call.
                /// </summary>
                public double this[PlateDisplacement type]
                    => PlateResultLocationExtentions.CalcDisplacement(this, type, mPlate.Transform);
                public double this[PlateGlobalForce type]
                    => PlateResultLocationExtentions.CalcGlobalForce(this, type, mPlate.Transform);
                public double this[PlateLocalStress type, PlatePlane plane]
                    => PlateResultLocationExtentions.CalcLocalStress(this, type, plane, mPlate.Thickness);
                public double this[PlateGlobalStress type, PlatePlane plane]
                    => PlateResultLocationExtentions.CalcGlobalStress(this, mPlate.Transform, mPlate.Thickness, type, plane);
                public double this[PlatePrincipalStress type, PlatePlane plane]
                    => PlateResultLocationExtentions.CalcPrincipalStress(this, type, plane, mPlate.Thickness);

                #endregion // Getters

                public void SetDerivedForces()
                {
                    // Nothing to do for basic plate
                }

                public void SetDerivedDisplacements()
                {
                    // Nothing to do for basic plate
                }
                #endregion IPlateResultLocation Interface

                /// <summary>
                /// Resets every stored value to zero so the builder can be reused; the plate is
                /// kept.
                /// </summary>
                public void ClearAll()
                {
                    ClearForces();
                    ClearDisplacements();
                    mBearing = 0.0;
                }

                /// <summary>
                /// Clears the membrane stresses and local forces only; displacements and bearing
                /// pressure keep their values.
                /// </summary>
                public void ClearForces()
                {
                    foreach (var s in PlateResultExtensions.LocalStresses)
                        mMembraneStresses[s] = 0.0;
                    foreach (var f in PlateResultExtensions.LocalForces)
                        mLocalForces[f] = 0.0;
                }

                public void ClearDisplacements()
                {
                    foreach (var disp in CartesianHelpers.Cartesians)
                        mDisplacements[disp] = 0.0;
                }

                /// <summary>
                /// Copies the current values; the returned location computes its derived quantities
                /// from those copies.
                /// </summary>
                public IPlateResultLocation ToImmutable()
                    => new ResultLocation(mPlate, mMembraneStresses.ToImmutable(), mLocalForces.ToImmutable(), mDisplacements.ToImmutable(), mBearing);

                #region Private Members

                private readonly ImmutablePlate mPlate;
                private double mBearing;
                private readonly SlimDictionary<PlateLocalStress>.Builder mMembraneStresses;
                private readonly SlimDictionary<PlateLocalForce>.Builder mLocalForces;
                private readonly SlimDictionary<Cartesian>.Builder mDisplacements;
                #endregion Private Members
            }

            #endregion Class ResultLocation.Builder - Factory method only.
            #region Members

            private readonly ImmutablePlate mPlate;
            private readonly SlimDictionary<PlateLocalStress> mMembraneStresses;
            private readonly SlimDictionary<PlateLocalForce> mLocalForces;
            private readonly SlimDictionary<Cartesian> mDisplacements;
            private readonly double mBearingPressure;

            #endregion Members

            #endregion Private Members
        }
        #endregion Nested Class ResultLocation

        #endregion Nested Classes
    }
}
