/*
 * Holds the project-wide concrete slab design settings: code specification, seismic flags, bar
 * yield stress, minimum-steel rules, unit width, environmental parameters and the two optional
 * punching-grouping limits. Every property setter calls CheckID before storing its field. Copy is
 * shared by the cloning constructor and PrivateProjectAssignment, so both carry the same fields.
 * Write emits the fields in a fixed order between two copies of a version stamp. Read takes that
 * same order, skipping or defaulting fields by file version, and hands reinforcement data from
 * older files to the read reference.
 */
using System;
using System.Diagnostics.Contracts;
using System.Linq;
using IXRARIX.Core.Utility;
using IXRARIX.Design.Members.Concrete;

namespace IXRARIX.ConcreteBending.Data.Design
{
    public class ConcreteParameters : IXRARIX.Data.BaseData
    {
        /// <summary>
        /// The default constructor seeds mFy from this preference's DoubleValue, in stress units.
        /// </summary>
        public static readonly IXRARIX.Data.Preferences.PhysicalPreference DefaultFy = new IXRARIX.Data.Preferences.PhysicalPreference("Slab Bar Fy", 60.0, Core.Units.ETUnit.STRESS_UNIT, 10.0, 60.0);
        
        private IXRARIX.Design.Members.Concrete.ConcreteCodes.Specification mCodeType;
        private bool mHighSeismic;
        private bool mUseOverstrength;
        private double mFy;
        private bool mCheckFlexuralAsMin;
        private IXRARIX.Design.Plates.Concrete.MinimumSteelOption mMinimumSteelOption;
        private double mUserRhoMin;
        private IXRARIX.Design.Plates.Concrete.MinimumSteelPlacement mMinimumSteelPlacement;
        private SlabUnitWidth mUnitWidth;
        private IXRARIX.Design.Plates.Concrete.EnvironmentalStructureParameters mEnviroParameters;
        private bool mNeglectSizeEffect;
        /// <summary>
        /// Null means no limit is set; IsValid lets null through because a lifted comparison with
        /// null is false.
        /// </summary>
        private double? mLineGroupAspectRatio;
        private int? mMaxSubGroup;
        
        // Use in constructing the default project
        public ConcreteParameters() : base("ConcreteParameters")
        {
            mCodeType = IXRARIX.Design.Members.Concrete.ConcreteCodes.Default;
            mHighSeismic = false;
            mUseOverstrength = false;
            mFy = DefaultFy.DoubleValue;
            mCheckFlexuralAsMin = true;
            
            mMinimumSteelOption = IXRARIX.Design.Plates.Concrete.MinimumSteelOption.SlabST;
            // This default lies inside the (0, 1] range that IsValid accepts.
            mUserRhoMin = 0.0025;
            mMinimumSteelPlacement = IXRARIX.Design.Plates.Concrete.MinimumSteelPlacement.Split;
            mUnitWidth = SlabUnitWidth.PerFoot;
            mEnviroParameters = IXRARIX.Design.Plates.Concrete.EnvironmentalStructureParameters.Default;
            mNeglectSizeEffect = false;

            mLineGroupAspectRatio = null;
            mMaxSubGroup = null;
        }
        
        // Use when cloning
        public ConcreteParameters(ConcreteParameters toCopy) : base(toCopy)
        {
            Copy(toCopy);
        }
        
        /// <summary>
        /// Copy must list every field; the cloning constructor and PrivateProjectAssignment both
        /// rely on it, so a field left out here is silently lost in clones and assignments.
        /// </summary>
        private void Copy(ConcreteParameters toCopy)
        {
            mCodeType            = toCopy.mCodeType;
            mHighSeismic         = toCopy.mHighSeismic;
            mUseOverstrength         = toCopy.mUseOverstrength;
            mFy                  = toCopy.mFy;
            mCheckFlexuralAsMin  = toCopy.mCheckFlexuralAsMin;
            mMinimumSteelOption  = toCopy.mMinimumSteelOption;
            mUserRhoMin          = toCopy.mUserRhoMin;
            mMinimumSteelPlacement = toCopy.mMinimumSteelPlacement;
            mUnitWidth           = toCopy.mUnitWidth;
            mEnviroParameters    = toCopy.mEnviroParameters;
            mNeglectSizeEffect   = toCopy.mNeglectSizeEffect;
            mLineGroupAspectRatio = toCopy.mLineGroupAspectRatio;
            mMaxSubGroup          = toCopy.mMaxSubGroup;
        }

        /// <summary>
        /// Returns the message of the first failing check in the order written. Otherwise it
        /// returns the environmental parameters' own result, which is null when mEnviroParameters
        /// is null. Example: mUserRhoMin = 0 returns the first message even if mFy is also bad.
        /// </summary>
        public override string IsValid()
        {
            if (mUserRhoMin <= 0)
                return "User defined minimum steel ratio can not be zero or less.";

            if (mUserRhoMin > 1)
                return "User defined minimum steel ratio can not be greater than 1.0.";

            if (mFy <= 0)
                return "Fy must be positive";

            // A null ratio skips this check; any value at or below the tolerance, including zero,
            // is rejected.
            if (mLineGroupAspectRatio <= DoubleUtility.Tolerance)
                return "Wall aspect ratio must be positive.";

            // Together with the next check, a set value is accepted from 0 through 10; 11 gives
            // the "cannot exceed 10" message.
            if (mMaxSubGroup < 0)
                return "Max item count for subgroup punching must be positive.";

            if (mMaxSubGroup > 10)
                return "Max item count for subgroup punching cannot exceed 10.";

            return mEnviroParameters?.IsValid();
        }

        public override void PrivateProjectAssignment(IXRARIX.Data.IBaseData idata)
        {
            var toCopy = idata as ConcreteParameters;
            // The base state is assigned first, then this class's fields via Copy.
            base.PrivateProjectAssignment(toCopy);
            Copy(toCopy);
        }

        /// <summary>
        /// The field order here must match the newest branch of Read exactly. The code type is
        /// written as an int, the other enums as shorts, and the two nullables through WriteNull.
        /// </summary>
        public override void Write(System.IO.BinaryWriter stream)
        {
            // The stamp is written again at the end so Read can confirm it consumed exactly this
            // record.
            stream.Write(20241108);
            stream.Write((int)mCodeType);
            stream.Write(mHighSeismic);
            stream.Write(mUseOverstrength);
            stream.Write(mFy);
            stream.Write(mCheckFlexuralAsMin);
            stream.Write((short)mMinimumSteelOption);
            stream.Write(mUserRhoMin);
            stream.Write((short)mMinimumSteelPlacement);
            stream.Write((short)mUnitWidth);
            mEnviroParameters.Write(stream);
            stream.Write(mNeglectSizeEffect);
            Core.Interfaces.ReadFile.WriteNull(mLineGroupAspectRatio, stream);
            Core.Interfaces.ReadFile.WriteNull(mMaxSubGroup, stream);
            stream.Write(20241108);
        }

        public override void Read(System.IO.BinaryReader stream, Core.Interfaces.IReadReference project)
        {
            // CheckVersion reads the leading stamp and returns the file's version. Each later
            // field is gated on that number. Example: version 20180701 reads the code type, skips
            // the old beam block, reads old reinforcement, sets mCheckFlexuralAsMin true without
            // reading, skips a double, and takes default environmental parameters, false size
            // effect and null grouping limits.
            var version = Core.Interfaces.ReadFile.CheckVersion(stream, nameof(ConcreteParameters), 20241108);
            if (version < 20170807)
            {
                // Files before 20170807 hold an extra double here, which is read and discarded
                // only to keep the stream aligned.
                stream.ReadDouble();
            }
            // Files before 20180620 store no code, so the default specification is used.
            mCodeType = version >= 20180620
                            ? (IXRARIX.Design.Members.Concrete.ConcreteCodes.Specification)stream.ReadInt32()
                            : IXRARIX.Design.Members.Concrete.ConcreteCodes.Default;
            
            mHighSeismic = stream.ReadBoolean();
            mUseOverstrength = stream.ReadBoolean();
            mFy = stream.ReadDouble();

            // These older layouts carry beam fields between Fy and the slab settings; they must be
            // consumed even though they are discarded.
            if (version < 20170928)
                ReadOldBeamParams(stream, version);
            // Before 20180906 the slab reinforcement settings were stored inside this record; they
            // are rebuilt and attached to the project reference rather than to this object.
            if (version < 20180906)
                ReadOldReinforcementParams(stream, version, project);

            // Short-circuit evaluation means older files, which lack this boolean, read nothing
            // and default to true.
            mCheckFlexuralAsMin = version < 20180702 || stream.ReadBoolean();
            mMinimumSteelOption = (IXRARIX.Design.Plates.Concrete.MinimumSteelOption)stream.ReadInt16();
            // Pre-20180907 files hold one more double between the option and the user ratio; it is
            // discarded.
            if (version < 20180907)
                stream.ReadDouble();
            mUserRhoMin = stream.ReadDouble();
            mMinimumSteelPlacement = (IXRARIX.Design.Plates.Concrete.MinimumSteelPlacement)stream.ReadInt16();
            mUnitWidth = (SlabUnitWidth)stream.ReadInt16();
            mEnviroParameters = version >= 20180724
                                ? new IXRARIX.Design.Plates.Concrete.EnvironmentalStructureParameters(stream)
                                : IXRARIX.Design.Plates.Concrete.EnvironmentalStructureParameters.Default;
            // Reads in the same order Write uses: the size-effect flag (from 20241108) comes
            // before the two nullables (from 20241105), and the && keeps older files from reading
            // a byte.
            mNeglectSizeEffect = version >= 20241108 && stream.ReadBoolean();
            mLineGroupAspectRatio = version >= 20241105 ? Core.Interfaces.ReadFile.ReadNullDouble(stream) : null;
            mMaxSubGroup = version >= 20241105 ? Core.Interfaces.ReadFile.ReadNullInt32(stream) : null;

            // Verifies the trailing stamp after every field has been consumed.
            Core.Interfaces.ReadFile.DoubleCheckVersion(stream, version);
        }

        /// <summary>
        /// From 20180831 the reinforcement object reads itself from the stream. Earlier files store
        /// its parts one by one, and those are gathered here to call its constructor.
        /// </summary>
        private static void ReadOldReinforcementParams(System.IO.BinaryReader stream, int version, Core.Interfaces.IReadReference project)
        {
            var reference = (ReadReference)project;
            if (version >= 20180831)
            {
                reference.SlabReinforcement = new IXRARIX.ConcreteBending.Data.Structure.SlabReinforcement(stream);
                return;
            }

            var singleMode = stream.ReadBoolean();
            // Files before 20160620 hold a short here that is read only to skip it.
            if (version < 20160620)
                stream.ReadInt16();
                
            // The three default flags are absent before 20160620 and become false.
            var defaultSteel = version >= 20160620 && stream.ReadBoolean();
            var defaultPunching = version >= 20160620 && stream.ReadBoolean();
            var defaultBeamShear = version >= 20160620 && stream.ReadBoolean();
            // Files before 20180822 carry no approach, so the enum value 0 is used.
            var designApproach = (DesignApproach) (version >= 20180822 ? stream.ReadInt16() : 0);
            // Before 20180820 the sets were a count-prefixed list; they are read and sorted
            // ascending by AreaPerInch before being wrapped into OptimizationSets.
            var sets = version < 20180820 ? Enumerable.Range(0, stream.ReadInt32()).Select(i => new IXRARIX.Design.Plates.Concrete.SlabRebarSet(stream)).OrderBy(x => x.AreaPerInch).Map(ordered => new IXRARIX.Design.Plates.Concrete.OptimizationSets(ordered))
                                                                              : new IXRARIX.Design.Plates.Concrete.OptimizationSets(stream);
            var reducingFactor = stream.ReadDouble();
            var plateOption = stream.ReadDouble();
            reference.SlabReinforcement = new IXRARIX.ConcreteBending.Data.Structure.SlabReinforcement(singleMode, defaultSteel, defaultPunching, defaultBeamShear, 
                                                                                                 designApproach, sets, reducingFactor, plateOption);
        }
        /// <summary>
        /// Consumes and discards the obsolete beam fields: an int from 20160616, then three
        /// doubles, a short and a double.
        /// </summary>
        private static void ReadOldBeamParams(System.IO.BinaryReader stream, int version)
        {
            if (version >= 20160616)
                stream.ReadInt32();

            stream.ReadDouble();
            stream.ReadDouble();
            stream.ReadDouble();

            stream.ReadInt16();
            stream.ReadDouble();
        }

        [Pure]
        public string SpecificationName => IXRARIX.Design.Members.Concrete.ConcreteCodes.Name(mCodeType);

        /// <summary>
        /// Fetched on each access and never serialized, so it is not part of this object's saved
        /// state.
        /// </summary>
        public double UnitySuccessLimit => IXRARIX.Design.Members.DesignParameters.GetPreferedSuccessLimit();
        public IXRARIX.Design.Members.Concrete.ConcreteCodes.Specification CodeType
        {
            get => mCodeType;
            set
            {
                // Every setter in this class calls CheckID before changing its field.
                CheckID();
                mCodeType = value;
            }
        }
        public bool HighSeismic
        {
            get => mHighSeismic;
            set 
            { 
                CheckID();
                mHighSeismic = value; 
            }
        }
        public bool UseSeismicOverstrength
        {
            get => mUseOverstrength;
            set
            {
                CheckID();
                mUseOverstrength = value;
            }
        }
        public double Fy
        {
            get => mFy;
            set
            {
                CheckID();
                mFy = value;
            }
        }
        
        public bool CheckFlexuralAsMin
        {
            get => mCheckFlexuralAsMin;
            set 
            { 
                CheckID();
                mCheckFlexuralAsMin = value;
            }
        }

        
        public IXRARIX.Design.Plates.Concrete.MinimumSteelOption MinimumSteelOption
        {
            get => mMinimumSteelOption;
            set
            {
                CheckID();
                mMinimumSteelOption = value;
            }
        }
        public double CustomRhoMin
        {
            get => mUserRhoMin;
            set
            {
                CheckID();
                mUserRhoMin = value;
            }
        }
        public IXRARIX.Design.Plates.Concrete.MinimumSteelPlacement MinimumSteelPlacement
        {
            get => mMinimumSteelPlacement;
            set
            {
                CheckID();
                mMinimumSteelPlacement = value;
            }
        }
        public SlabUnitWidth UnitWidth
        {
            get => mUnitWidth;
            set
            {
                CheckID();
                mUnitWidth = value;
            }
        }
        public IXRARIX.Design.Plates.Concrete.EnvironmentalStructureParameters EnviroParameters
        {
            get => mEnviroParameters;
            set
            {
                CheckID();
                mEnviroParameters = value;
            }
        }
        public bool NeglectSizeEffect
        {
            get => mNeglectSizeEffect;
            set
            {
                CheckID();
                mNeglectSizeEffect = value;
            }
        }

        [Pure]
        public string UnitWidthText
        {
            get
            {
                // Any unit width other than PerFoot is shown as "meter".
                return mUnitWidth == SlabUnitWidth.PerFoot ? "ft" : "meter";
            }
        }
        
        [Pure]
        public double QuantityPerUnitWidth(double areaPerInch)
        {
            // Scales an area per inch of width by inches per unit width: 12 per foot, 39.3700787
            // per meter. Example: 0.01 per inch gives 0.12 per foot or about 0.394 per meter.
            return mUnitWidth == SlabUnitWidth.PerFoot ? areaPerInch * 12.0 : areaPerInch * 39.3700787;
        }
        
        [Pure]
        public string ShowQuanityPerUnitWidth(double areaPerInch)
        {
            // Formats the scaled value in small-area units and appends "/ft" or "/meter".
            return (Core.Units.Unit.ShowWithUnit(QuantityPerUnitWidth(areaPerInch), Core.Units.ETUnit.AREA_SMALL_UNIT)) + "/" + UnitWidthText;
        }

        public double? LineGroupAspectRatio
        {
            get => mLineGroupAspectRatio;
            set
            {
                CheckID();
                mLineGroupAspectRatio = value;
            }
        }
        
        public int? MaxSubGroup
        {
            get => mMaxSubGroup;
            set
            {
                CheckID();
                mMaxSubGroup = value;
            }
        }

        /// <summary>
        /// Builds a new UI object on each call; Report depends on this to build its report.
        /// </summary>
        [Pure]
        public UISlabParameters MakeUIObject(IXRARIX.Data.Materials.Concrete concrete)
        {
            return new UISlabParameters(this, concrete);
        }
        
        public Core.Utility.Reporting.ReportCategory Report(IXRARIX.Data.Materials.Concrete concrete)
        {
            return MakeUIObject(concrete).BuildReport();
        }
    }
}
