using static IXRARIX.Design.Members.Concrete.ConcreteCodes;
using IXRARIX.Data.Materials;

namespace IXRARIX.Design.Plates.Concrete.SlabDesign.Punching {
    /// <summary>
    /// Criteria to use for a punching model. Optional but used for our legacy punching UI.
    /// </summary>
    public class PunchingCriteria {
        /// <summary>
        /// All values are stored as given with no checks. A null wall aspect ratio or sub-group
        /// limit is passed through as null.
        /// </summary>
        public PunchingCriteria(Specification spec, bool highSeismic, bool neglectSizeEffect, IXRARIX.Data.Materials.Concrete concrete,
                                double? wallAspectRatio, int? maxSubGroups) {
            Spec = spec;
            HighSeismic = highSeismic;
            NeglectSizeEffect = neglectSizeEffect;
            Concrete = concrete;
            WallAspectRatio = wallAspectRatio;
            MaxSubGroups = maxSubGroups;
        }
        public Specification Spec { get; }
        public bool HighSeismic { get; }
        public bool NeglectSizeEffect { get; }
        public IXRARIX.Data.Materials.Concrete Concrete { get; }
        public double? WallAspectRatio { get; }
        public int? MaxSubGroups { get; }
    }//End class PunchingCriteria
}//End namespace IXRARIX.Design.Plates.Concrete.SlabDesign.Punching
