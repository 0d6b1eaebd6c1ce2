/*
 * Declares a demand contract that exposes a single Vu value, and an immutable holder for the
 * inputs of one punching perimeter. These inputs are the concrete, the slab thickness, the depth
 * d, the polygons of the loaded area and the inner and outer boundaries, and the reinforcement.
 * The constructor copies each argument into a readonly field, and each getter returns its field
 * unchanged, so an instance never alters after construction.
 */
using System.Diagnostics.CodeAnalysis;
using System.Runtime.CompilerServices;
using IXRARIX.Core.Interfaces;

namespace IXRARIX.Design.Plates.Concrete
{
    public interface IPunchingDemand
    {
        double Vu { get; }
    }

    public class PunchingPerimeter
    {
        private readonly IXRARIX.Data.Materials.Concrete mConcrete;
        private readonly double mThickness;
        private readonly double mEffectiveDepth;
        private readonly IPolygon3D mLoadedBoundary;
        private readonly IPolygon3D mInnerBoundary;
        private readonly PunchingReinforcement mReinforcement;
        private readonly IPolygon3D mOuterBoundary;

        /// <summary>
        /// Nothing is validated here. Null polygons, null reinforcement or a d larger than
        /// thickness are stored as given.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public PunchingPerimeter(IXRARIX.Data.Materials.Concrete concrete, double thickness, double d, IPolygon3D loadedBoundary,
            IPolygon3D innerBoundary, PunchingReinforcement reinforcement, IPolygon3D outerBoundary)
        {
            mConcrete = concrete;
            mThickness = thickness;
            // Stored under mEffectiveDepth and exposed again through the property named d.
            mEffectiveDepth = d; 
            mLoadedBoundary = loadedBoundary;
            mInnerBoundary = innerBoundary;
            mReinforcement = reinforcement;
            mOuterBoundary = outerBoundary;
        }

        public IXRARIX.Data.Materials.Concrete Concrete {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get {
                return mConcrete;
            }
        }

        public double Thickness {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get {
                return mThickness;
            }
        }

        public double d {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get {
                return mEffectiveDepth;
            }
        }

        public IPolygon3D LoadedBoundary {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get {
                return mLoadedBoundary;
            }
        }

        public IPolygon3D InnerBoundary {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get {
                return mInnerBoundary;
            }
        }

        public PunchingReinforcement Reinforcement {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get {
                return mReinforcement;
            }
        }

        /// <summary>
        /// It is the polygon passed last to the constructor, which is returned unchanged.
        /// </summary>
        public IPolygon3D OuterBoundary {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get {
                return mOuterBoundary;
            }
        }
    }
}
