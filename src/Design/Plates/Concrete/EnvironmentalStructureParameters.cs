/*
 * Holds an immutable set of environmental inputs for a concrete plate: top and bottom exposure,
 * joint spacing, restraint and section length in X and Y, and an optional gamma. Instances come
 * only from Default, from the With methods, or from the BinaryReader constructor. Each With method
 * copies every field and replaces one. Write and the reading constructor share one field order
 * framed by a version number, and the reader uses the stored version to fill fields that older
 * streams lack with defaults. Equality compares every field, using DoubleUtility for the nullable
 * doubles.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using IXRARIX.Core.Interfaces;
using IXRARIX.Core.Utility;

namespace IXRARIX.Design.Plates.Concrete
{
    public sealed class EnvironmentalStructureParameters
    {
        /// <summary>
        /// Written at both the start and the end of every stream. Gamma is read only when the
        /// stored version is at least this value, so raising this constant needs a matching version
        /// branch in the reading constructor.
        /// </summary>
        private const int c_version = 20240920;

        /// <summary>
        /// Shared starting instance with Normal exposure and Normal restraint on both axes, and
        /// every optional length and gamma null. It can be shared because no field can change after
        /// construction.
        /// </summary>
        private static readonly EnvironmentalStructureParameters Defult
                = new EnvironmentalStructureParameters(EnvironmentalExposure.Normal, EnvironmentalExposure.Normal, null,
                                                       EnvironmentalRestraint.Normal, EnvironmentalRestraint.Normal, null, null,
                                                       null);

        public static EnvironmentalStructureParameters Default
        {
            get { return Defult; }
        }

        private readonly EnvironmentalExposure m_top;
        private readonly EnvironmentalExposure m_bottom;
        /// <summary>
        /// Null means no value was given, and both IsValid and the serialized form keep null
        /// distinct from zero.
        /// </summary>
        private readonly double? m_jointSpacing;
        private readonly EnvironmentalRestraint m_restraintX;
        private readonly EnvironmentalRestraint m_restraintY;
        private readonly double? m_sectionLengthX;
        private readonly double? m_sectionLengthY;
        private readonly double? m_gamma;

        /// <summary>
        /// Private, so callers start from Default or a stream and derive variants with the With
        /// methods; exposures and restraints are enum values stored exactly as given.
        /// </summary>
        private EnvironmentalStructureParameters([NotNull] EnvironmentalExposure top,
                                                 [NotNull] EnvironmentalExposure bottom, double? jointSpacing,
                                                 [NotNull] EnvironmentalRestraint restraintX,
                                                 [NotNull] EnvironmentalRestraint restraintY,
                                                 double? sectionLengthX,
                                                 double? sectionLengthY,
                                                 double? gamma)
        {
            m_top = top;
            m_bottom = bottom;
            m_jointSpacing = jointSpacing;
            m_restraintX = restraintX;
            m_restraintY = restraintY;
            m_sectionLengthX = sectionLengthX;
            m_sectionLengthY = sectionLengthY;
            m_gamma = gamma;
        }

        public EnvironmentalExposure TopExposure
        {
            get { return m_top; }
        }

        public EnvironmentalExposure BottomExposure
        {
            get { return m_bottom; }
        }

        public double? JointSpacing
        {
            get { return m_jointSpacing; }
        }

        public EnvironmentalRestraint RestraintX
        {
            get { return m_restraintX; }
        }

        public EnvironmentalRestraint RestraintY
        {
            get { return m_restraintY; }
        }

        public double? SectionLengthX
        {
            get { return m_sectionLengthX; }
        }

        public double? SectionLengthY
        {
            get { return m_sectionLengthY; }
        }

        public double? Gamma
        {
            get { return m_gamma; }
        }

        /// <summary>
        /// Each With method returns a new instance and leaves this one unchanged. For example,
        /// Default.WithTopExposure(a).WithGamma(1.5) yields an object that differs from Default in
        /// exactly those two fields.
        /// </summary>
        public EnvironmentalStructureParameters WithTopExposure(EnvironmentalExposure top)
        {
            return new EnvironmentalStructureParameters(top, BottomExposure, JointSpacing, RestraintX, RestraintY, SectionLengthX, SectionLengthY, Gamma);
        }

        public EnvironmentalStructureParameters WithBottomExposure(EnvironmentalExposure bottom)
        {
            return new EnvironmentalStructureParameters(TopExposure, bottom, JointSpacing, RestraintX, RestraintY, SectionLengthX, SectionLengthY, Gamma);
        }

        public EnvironmentalStructureParameters WithJointSpacing(double? jointSpacing)
        {
            return new EnvironmentalStructureParameters(TopExposure, BottomExposure, jointSpacing, RestraintX, RestraintY, SectionLengthX, SectionLengthY, Gamma);
        }

        public EnvironmentalStructureParameters WithRestraintX(EnvironmentalRestraint restraintX)
        {
            return new EnvironmentalStructureParameters(TopExposure, BottomExposure, JointSpacing, restraintX, RestraintY, SectionLengthX,
                                                 SectionLengthY, Gamma);
        }

        public EnvironmentalStructureParameters WithRestraintY(EnvironmentalRestraint restraintY)
        {
            return new EnvironmentalStructureParameters(TopExposure, BottomExposure, JointSpacing, RestraintX, restraintY, SectionLengthX,
                                                 SectionLengthY, Gamma);
        }

        public EnvironmentalStructureParameters WithSectionLengthX(double? sectionLengthX)
        {
            return new EnvironmentalStructureParameters(TopExposure, BottomExposure, JointSpacing, RestraintX, RestraintY, sectionLengthX,
                                                 SectionLengthY, Gamma);
        }

        public EnvironmentalStructureParameters WithSectionLengthY(double? sectionLengthY)
        {
            return new EnvironmentalStructureParameters(TopExposure, BottomExposure, JointSpacing, RestraintX, RestraintY, SectionLengthX,
                                                 sectionLengthY, Gamma);
        }

        public EnvironmentalStructureParameters WithGamma(double? gamma)
        {
            return new EnvironmentalStructureParameters(TopExposure, BottomExposure, JointSpacing, RestraintX, RestraintY, SectionLengthX,
                                                 SectionLengthY, gamma);
        }

        /// <summary>
        /// Returns the first error message found, or null when all values pass. A comparison
        /// against a null nullable is false, so a missing value passes, and zero passes because
        /// only negatives fail. For example, with JointSpacing -0.1 the joint spacing message is
        /// returned even if Gamma is also negative.
        /// </summary>
        public string IsValid()
        {
            if (JointSpacing < 0)
                return "Joint spacing must be positive.";
            if (SectionLengthX < 0)
                return "Section Lenght X must be positive.";
            if (SectionLengthY < 0)
                return "Section Lenght Y must be positive.";
            if (Gamma < 0)
                return "Gamma must be positive.";

            return null;
        }

        /// <summary>
        /// Field order here must match the reading constructor exactly: version, the two exposures
        /// as ints, joint spacing, the two restraints, both section lengths, gamma, then the
        /// version again.
        /// </summary>
        public void Write([NotNull] BinaryWriter stream)
        {
            stream.Write(c_version);
            stream.Write((int) TopExposure);
            stream.Write((int) BottomExposure);
            JointSpacing.WriteNull(stream);
            stream.Write((int) RestraintX);
            stream.Write((int) RestraintY);
            SectionLengthX.WriteNull(stream);
            SectionLengthY.WriteNull(stream);
            Gamma.WriteNull(stream);
            stream.Write(c_version);
        }

        /// <summary>
        /// Reads the layout produced by Write, using the version stored in the stream to decide
        /// which fields are present.
        /// </summary>
        public EnvironmentalStructureParameters([NotNull] BinaryReader stream)
        {
            int version = ReadFile.CheckVersion(stream, "EnvironmentalStructureParameters", c_version);
            m_top = (EnvironmentalExposure)stream.ReadInt32();
            m_bottom = (EnvironmentalExposure)stream.ReadInt32();
            m_jointSpacing = ReadFile.ReadNullDouble(stream);
            // Streams older than this version carry no restraint or section length data, so those
            // fields get the same values Default uses.
            if (version >= 20220118)
            {
                m_restraintX = (EnvironmentalRestraint) stream.ReadInt32();
                m_restraintY = (EnvironmentalRestraint) stream.ReadInt32();
                m_sectionLengthX = ReadFile.ReadNullDouble(stream);
                m_sectionLengthY = ReadFile.ReadNullDouble(stream);   
            }
            else
            {
                m_restraintX = EnvironmentalRestraint.Normal;
                m_restraintY = EnvironmentalRestraint.Normal;
                m_sectionLengthX = null;
                m_sectionLengthY = null;
            }
            // Gamma exists only in streams at the current version, and older ones leave it null. A
            // stream written now, at c_version, passes both version checks and reads all eight
            // fields.
            if (version >= c_version)
                m_gamma = ReadFile.ReadNullDouble(stream);
            else
                m_gamma = null;

            // Paired with the trailing version that Write emits, and called only after every field
            // has been read.
            ReadFile.DoubleCheckVersion(stream, version);
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as EnvironmentalStructureParameters);
        }

        /// <summary>
        /// Hashes only TopExposure, which Equals also compares, so equal instances always share a
        /// hash code.
        /// </summary>
        public override int GetHashCode()
        {
            return (int) TopExposure;
        }

        /// <summary>
        /// Null-checked, field-by-field comparison: enum fields compare directly and the nullable
        /// doubles go through DoubleUtility.Equals.
        /// </summary>
        private bool Equals(EnvironmentalStructureParameters other)
        {
            return other!=null
                   && TopExposure == other.TopExposure
                   && BottomExposure == other.BottomExposure
                   && DoubleUtility.Equals(JointSpacing, other.JointSpacing)
                   && RestraintX == other.RestraintX
                   && RestraintY == other.RestraintY
                   && DoubleUtility.Equals(SectionLengthX, other.SectionLengthX)
                   && DoubleUtility.Equals(SectionLengthY, other.SectionLengthY)
                   && DoubleUtility.Equals(Gamma, other.Gamma);
        }

        /// <summary>
        /// The reference check comes first and covers both the same instance and two nulls. A
        /// single null is unequal, and otherwise the field comparison decides.
        /// </summary>
        public static bool operator ==(EnvironmentalStructureParameters a, EnvironmentalStructureParameters b)
        {
            if (ReferenceEquals(a, b))
                return true;

            if (a is null || b is null)
                // one reference is null - it means they are not equal
                return false;
            return a.Equals(b);
        }

        public static bool operator !=(EnvironmentalStructureParameters a, EnvironmentalStructureParameters b)
        {
            return !(a == b);
        }
    }
}
