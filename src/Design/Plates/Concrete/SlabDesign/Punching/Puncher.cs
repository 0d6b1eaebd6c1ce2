/*
 * Describes one punching load point: its name, ID, location, outline, whether it sits above the
 * slab, an optional critical-section offset, its reinforcement and an optional aspect ratio. The
 * constructor keeps an immutable copy of the location and a new polygon built from the outline, so
 * the caller's objects can change afterwards without affecting this instance.
 */
using IXRARIX.Core.Interfaces;
using IXRARIX.Core.Utility;

namespace IXRARIX.Design.Plates.Concrete.SlabDesign.Punching {
    /// <summary>
    /// By the end of the PunchingProject constructor, this class should have fully contained any mutable logic with PrePunchingProject.
    /// </summary>
    public class Puncher {
        private readonly double? mAspectRatio;
        private readonly string mName;
        private readonly int mID;
        private readonly IPoint3D mLocation;
        private readonly IPolygon3D mOutline;
        private readonly bool mAboveSlab;
        private readonly double? mOffsetOverride;
        private readonly PunchingReinforcement mReinforcement;

        public Puncher( string name, int iD, IPoint3D location, bool aboveSlab, double? criticalSectionOffsetFromLoadPoint,
                        PunchingReinforcement reinforcement, IPolygon3D outline, double? aspectRatio ) {
            Debugging.AssertString( name, "name sent to Puncher" );
            Debugging.AssertObject( location, "location sent to Puncher" );
            Debugging.AssertObject( outline, "outline sent to Puncher" );
            mName = name;
            mID = iD;
            mLocation = location.ToImmutable();
            mAboveSlab = aboveSlab;
            mOffsetOverride = criticalSectionOffsetFromLoadPoint;
            mReinforcement = reinforcement;
            mOutline = new Core.Geometry.Polygon3D( outline );
            mAspectRatio = aspectRatio;
        }

        public string Name => mName;
        public int ID => mID;
        public IPoint3D Location => mLocation;
        public IPolygon3D Outline => mOutline;
        public bool AboveSlab => mAboveSlab;
        public double? OffsetOverride => mOffsetOverride;
        public PunchingReinforcement Reinforcement => mReinforcement;

        /// <summary>
        /// A puncher with no aspect ratio always qualifies; otherwise it qualifies only when its
        /// ratio does not exceed the argument, so 3.0 against 4.0 gives true, and against null
        /// gives false because a lifted comparison with null is false.
        /// </summary>
        public bool GroupMe( double? aspectRatio ) => !mAspectRatio.HasValue || mAspectRatio <= aspectRatio;

    }//End class Puncher
}//End namespace IXRARIX.Design.Plates.Concrete.SlabDesign.Punching
