/*
 * Mutable copy of a ConcreteBeamParameters value, used to change beam design settings and then
 * produce a new parameters object with ToImmutable. It can be filled from an existing parameters
 * object or from a binary stream, and Write emits the matching binary layout. Write and the
 * reading constructor must keep the same field order, because the layout carries no field tags. A
 * version stamp at the start and end of each record lets the reader check the data and adapt to
 * older records.
 */
using IXRARIX.Core.Interfaces;

using System.IO;

namespace IXRARIX.Design.Members.Concrete
{
    public class ConcreteBeamParameterBuilder
    {
        /// <summary>
        /// Stamp written before and after each record; it is also the version from which CodeType
        /// is present in the stream. Changing the layout means raising this value and adding a
        /// version branch in the reading constructor, so that data written under the old stamp is
        /// still read field by field in the right order.
        /// </summary>
        private const int WRITE_VER = 20180606;

        /// <summary>
        /// Each field backs one of the properties below. The setters store whatever they receive
        /// without any validation.
        /// </summary>
        private double unitySuccessLimit;
        private SpecificationLevel specLevel;
        private bool useSeismicOverstrength;
        private double? liveLoadReduction;
        private DeflectionLimit strongDeflectionLimit;
        private DeflectionLimit weakDeflectionLimit;
        private SizeConstraint sizeConstraints;
        private CheckLevel checkLevel;
        private ConcreteCodes.Specification specification;
        private bool metricRebarSizes;
        private bool highSeismic;
        private ConcreteBeamCover cover;
        private double beamSpacing;
        private double framingSizeAtStart;
        private double framingSizeAtEnd;
        private bool ignoreShearFromStartToD;
        private bool ignoreShearFromDToEnd;
        private BeamReinforcement reinforcement;
        private ShearReinforcement stirrups;

        public double UnitySuccessLimit
        {
            get
            {
                return unitySuccessLimit;
            }
            set
            {
                unitySuccessLimit = value;
            }
        }

        public SpecificationLevel SpecLevel
        {
            get
            {
                return specLevel;
            }
            set
            {
                specLevel = value;
            }
        }

        public bool UseSeismicOverstrength
        {
            get
            {
                return useSeismicOverstrength;
            }
            set
            {
                useSeismicOverstrength = value;
            }
        }

        /// <summary>
        /// Nullable. Write passes it through ReadFile.WriteNull, and the reading constructor reads
        /// it back with ReadNullDouble.
        /// </summary>
        public double? LiveLoadReduction
        {
            get
            {
                return liveLoadReduction;
            }
            set
            {
                liveLoadReduction = value;
            }
        }

        /// <summary>
        /// Written through ReadFile.WriteNull with a callback that writes the limit itself, and
        /// read back with ReadFile.ReadNull, so the stream carries both an absent and a present
        /// form for it.
        /// </summary>
        public DeflectionLimit StrongDeflectionLimit
        {
            get
            {
                return strongDeflectionLimit;
            }
            set
            {
                strongDeflectionLimit = value;
            }
        }

        public DeflectionLimit WeakDeflectionLimit
        {
            get
            {
                return weakDeflectionLimit;
            }
            set
            {
                weakDeflectionLimit = value;
            }
        }

        public SizeConstraint SizeConstraints
        {
            get
            {
                return sizeConstraints;
            }
            set
            {
                sizeConstraints = value;
            }
        }

        public CheckLevel CheckLevel
        {
            get
            {
                return checkLevel;
            }
            set
            {
                checkLevel = value;
            }
        }

        /// <summary>
        /// Exposed as CodeType though stored in the field specification. It is serialized as an int
        /// through a cast, so enum members must keep their numbers for saved data to read back as
        /// the same code.
        /// </summary>
        public ConcreteCodes.Specification CodeType
        {
            get
            {
                return specification;
            }
            set
            {
                specification = value;
            }
        }

        public bool MetricRebarSizes
        {
            get
            {
                return metricRebarSizes;
            }
            set
            {
                metricRebarSizes = value;
            }
        }

        public bool HighSeismic
        {
            get
            {
                return highSeismic;
            }
            set
            {
                highSeismic = value;
            }
        }

        public ConcreteBeamCover Cover
        {
            get
            {
                return cover;
            }
            set
            {
                cover = value;
            }
        }

        public double BeamSpacing
        {
            get
            {
                return beamSpacing;
            }
            set
            {
                beamSpacing = value;
            }
        }

        public double FramingSizeAtStart
        {
            get
            {
                return framingSizeAtStart;
            }
            set
            {
                framingSizeAtStart = value;
            }
        }

        public double FramingSizeAtEnd
        {
            get
            {
                return framingSizeAtEnd;
            }
            set
            {
                framingSizeAtEnd = value;
            }
        }

        public bool IgnoreShearFromStartToD
        {
            get
            {
                return ignoreShearFromStartToD;
            }
            set
            {
                ignoreShearFromStartToD = value;
            }
        }

        public bool IgnoreShearFromDToEnd
        {
            get
            {
                return ignoreShearFromDToEnd;
            }
            set
            {
                ignoreShearFromDToEnd = value;
            }
        }

        public BeamReinforcement Reinforcement
        {
            get
            {
                return reinforcement;
            }
            set
            {
                reinforcement = value;
            }
        }

        public ShearReinforcement Stirrups
        {
            get
            {
                return stirrups;
            }
            set
            {
                stirrups = value;
            }
        }

        /// <summary>
        /// Copies the settings of an existing parameters object so they can be edited. Values are
        /// assigned as they come.
        /// </summary>
        public ConcreteBeamParameterBuilder(ConcreteBeamParameters initial)
        {
            UnitySuccessLimit = initial.UnitySuccessLimit;
            SpecLevel = initial.SpecLevel;
            UseSeismicOverstrength = initial.UseSeismicOverstrength;
            LiveLoadReduction = initial.LiveLoadReduction;
            StrongDeflectionLimit = initial.StrongDeflectionLimit;
            WeakDeflectionLimit = initial.WeakDeflectionLimit;
            SizeConstraints = initial.SizeConstraints;
            CheckLevel = initial.CheckLevel;
            CodeType = initial.CodeType;
            MetricRebarSizes = initial.MetricRebarSizes;
            HighSeismic = initial.HighSeismic;
            Cover = initial.Cover;
            BeamSpacing = initial.BeamSpacing;
            FramingSizeAtStart = initial.FramingSizeAtStart;
            FramingSizeAtEnd = initial.FramingSizeAtEnd;
            IgnoreShearFromStartToD = initial.IgnoreShearFromStartToD;
            IgnoreShearFromDToEnd = initial.IgnoreShearFromDToEnd;
            Reinforcement = initial.Reinforcement;
            Stirrups = initial.Stirrups;
        }

        /// <summary>
        /// Arguments are passed by position, so reordering them here would put values into the
        /// wrong constructor parameters; CheckLevel comes last.
        /// </summary>
        public ConcreteBeamParameters ToImmutable()
        {
            return new ConcreteBeamParameters(
                UnitySuccessLimit,
                UseSeismicOverstrength,
                LiveLoadReduction,
                StrongDeflectionLimit,
                WeakDeflectionLimit,
                SizeConstraints,
                CodeType,
                MetricRebarSizes,
                HighSeismic,
                Cover,
                BeamSpacing,
                FramingSizeAtStart,
                FramingSizeAtEnd,
                IgnoreShearFromStartToD,
                IgnoreShearFromDToEnd,
                Reinforcement,
                Stirrups,
                CheckLevel);
        }

        /// <summary>
        /// Layout: the version stamp, then the settings in the order below, then the stamp again.
        /// Nested objects write themselves into the same stream. Any change here must be mirrored,
        /// in the same order, in the reading constructor.
        /// </summary>
        public void Write(BinaryWriter stream)
        {
            stream.Write(WRITE_VER);
            stream.Write(UnitySuccessLimit);
            stream.Write(UseSeismicOverstrength);
            ReadFile.WriteNull(LiveLoadReduction, stream);
            ReadFile.WriteNull(StrongDeflectionLimit, () => StrongDeflectionLimit.Write(stream), stream);
            ReadFile.WriteNull(WeakDeflectionLimit, () => WeakDeflectionLimit.Write(stream), stream);
            SizeConstraints.Write(stream);
            // Enum stored as its int value; the reader skips this field for data stamped before
            // 20180606.
            stream.Write((int)CodeType);
            stream.Write(MetricRebarSizes);
            stream.Write(HighSeismic);
            Cover.Write(stream);
            stream.Write(BeamSpacing);
            stream.Write(FramingSizeAtStart);
            stream.Write(FramingSizeAtEnd);
            stream.Write(IgnoreShearFromStartToD);
            stream.Write(IgnoreShearFromDToEnd);
            Reinforcement.Write(stream);
            Stirrups.Write(stream);
            // CheckLevel goes last, after the nested reinforcement and stirrup records, matching
            // the reader's final read before the trailer.
            stream.Write((int)CheckLevel);

            // Trailing stamp that the reader handles through DoubleCheckVersion after all fields
            // are read.
            stream.Write(WRITE_VER);
        }

        /// <summary>
        /// Reads fields in exactly the order Write emits them.
        /// </summary>
        public ConcreteBeamParameterBuilder(BinaryReader stream)
        {
            // CheckVersion consumes the leading stamp and returns it, and that version drives the
            // branch on CodeType below.
            int version = stream.CheckVersion("ConcreteBeamParameterBuilder", WRITE_VER);
            UnitySuccessLimit               = stream.ReadDouble();
            UseSeismicOverstrength          = stream.ReadBoolean();
            LiveLoadReduction               = stream.ReadNullDouble();
            StrongDeflectionLimit           = ReadFile.ReadNull(() => new DeflectionLimit(stream), stream);
            WeakDeflectionLimit             = ReadFile.ReadNull(() => new DeflectionLimit(stream), stream);
            SizeConstraints                 = new SizeConstraint(stream);
            // Data stamped before 20180606 has no code field, so nothing is read and
            // ConcreteCodes.Default is used. Reading an int there would shift every later field.
            CodeType                        = (ConcreteCodes.Specification)(version < 20180606 ? (int)ConcreteCodes.Default : stream.ReadInt32());
            MetricRebarSizes                = stream.ReadBoolean();
            HighSeismic                     = stream.ReadBoolean();
            Cover                           = new ConcreteBeamCover(stream);
            BeamSpacing                     = stream.ReadDouble();
            FramingSizeAtStart              = stream.ReadDouble();
            FramingSizeAtEnd                = stream.ReadDouble();
            IgnoreShearFromStartToD         = stream.ReadBoolean();
            IgnoreShearFromDToEnd           = stream.ReadBoolean();
            Reinforcement                   = new BeamReinforcement(stream);
            Stirrups                        = new ShearReinforcement(stream);
            CheckLevel                      = (CheckLevel)(stream.ReadInt32());

            // Passes the leading version to DoubleCheckVersion, which deals with the trailing
            // stamp that Write appends.
            stream.DoubleCheckVersion(version);
        }
    }
}
