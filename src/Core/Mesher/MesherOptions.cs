/*
 * Holds immutable triangulation settings: the algorithm, a minimum and an optional maximum angle
 * in radians, smoothing, and an optional segment constraint spacing. Each With method returns a
 * new instance with one setting changed. IsValid reports the first broken rule as a message, and
 * Write and the BinaryReader constructor store and restore the fields in the same order, between
 * two copies of a version number.
 */
using System;
using System.IO;
using IXRARIX.Core.Interfaces;
using IXRARIX.Core.Utility;

namespace IXRARIX.Core.Mesher
{
    public class MesherOptions
    {
        public enum Algorithm
        {
            Dwyer,
            Incremental,
            SweepLine
        }

        /// <summary>
        /// Uses Dwyer, a 20-degree minimum angle, no maximum, no smoothing and no spacing; Mesher2D
        /// falls back to this when an area has no options.
        /// </summary>
        private static readonly MesherOptions m_Default;

        public static MesherOptions Default { get { return m_Default; } }

        private readonly Algorithm       m_TriangulationAlgorithm;
        /// <summary>
        /// Kept in radians; the default converts its value from degrees with ToRadians.
        /// </summary>
        private readonly double          m_MinimumAngle;
        private readonly double?         m_MaximumAngle;
        private readonly bool            m_SmoothMesh;
        private readonly double?         m_SegmentConstraintSpacing;

        private MesherOptions(Algorithm algorithm, double minAngle , double? maxAngle, bool smoothMesh, double? segmentConstraintSpacing)
        {
            m_TriangulationAlgorithm    = algorithm;
            m_MinimumAngle              = minAngle;
            m_MaximumAngle              = maxAngle;
            m_SmoothMesh                = smoothMesh;
            m_SegmentConstraintSpacing  = segmentConstraintSpacing;
        }

        static MesherOptions()
        {
            m_Default = new MesherOptions(Algorithm.Dwyer, 20d.ToRadians(), null, false, null);
        }

        public Algorithm TriangulationAlgorithm     { get { return m_TriangulationAlgorithm;    } }
        public double    MinimumAngle               { get { return m_MinimumAngle;              } }
        public double?   MaximumAngle               { get { return m_MaximumAngle;              } }
        public bool      SmoothMesh                 { get { return m_SmoothMesh;                } }
        public double?   SegmentConstraintSpacing   { get { return m_SegmentConstraintSpacing;  } }

        public MesherOptions WithAlgorithm(Algorithm algorithm)
        {
            return new MesherOptions(algorithm, MinimumAngle, MaximumAngle, SmoothMesh, SegmentConstraintSpacing);
        }

        public MesherOptions WithMinAngle(double minimumAngle)
        {
            return new MesherOptions(TriangulationAlgorithm, minimumAngle, MaximumAngle, SmoothMesh, SegmentConstraintSpacing);
        }

        public MesherOptions WithMaxAngle(double? maximumAngle)
        {
            return new MesherOptions(TriangulationAlgorithm, MinimumAngle, maximumAngle, SmoothMesh, SegmentConstraintSpacing);
        }

        public MesherOptions WithSmoothMesh(bool smoothMesh)
        {
            return new MesherOptions(TriangulationAlgorithm, MinimumAngle, MaximumAngle, smoothMesh, SegmentConstraintSpacing);
        }

        public MesherOptions WithSegmentConstraintSpacing(double? segmentConstraintSpacing)
        {
            return new MesherOptions(TriangulationAlgorithm, MinimumAngle, MaximumAngle, SmoothMesh, segmentConstraintSpacing);
        }

        /// <summary>
        /// Returns null when the options are valid, and otherwise the message of the first failing
        /// rule.
        /// </summary>
        public string IsValid()
        {
            var thirtyDegrees = 30d.ToRadians();
            const double oneEightyDegrees = Math.PI;
            // The allowed range is (0, 30°]; for example, 20° passes and 35° fails.
            if (MinimumAngle <= 0 || MinimumAngle > thirtyDegrees)
            {
                return "Minimum angle must be positive and cannot exceed 30-degrees.";
            }

            // Lifted comparisons on a null double? are false, so an unset maximum angle or spacing
            // skips these checks.
            if (MaximumAngle < MinimumAngle)
            {
                return "Maximum angle must be greater than or equal to the minimum angle.";
            }

            if (MaximumAngle >= oneEightyDegrees)
            {
                return "Maximum angle must be positive and less than 180-degrees (π radians).";
            }

            if (SegmentConstraintSpacing <= 0d)
            {
                return "Segment Constraint Spacing must be positive.";
            }

            return null;
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as MesherOptions);
        }

        private bool Equals(MesherOptions other)
        {
            return other != null && TriangulationAlgorithm == other.TriangulationAlgorithm
                                 && DoubleUtility.Equals(MinimumAngle, other.MinimumAngle)
                                 && DoubleUtility.Equals(MaximumAngle, other.MaximumAngle)
                                 && SmoothMesh == other.SmoothMesh
                                 && DoubleUtility.Equals(SegmentConstraintSpacing, other.SegmentConstraintSpacing);
        }

        public override int GetHashCode()
        {
            // Uses only the algorithm, which equal instances always share, so it agrees with
            // Equals despite the tolerance-based angle comparison.
            return TriangulationAlgorithm.GetHashCode();
        }

        public static bool operator ==(MesherOptions a, MesherOptions b)
        {
            // The same reference, including both being null, counts as equal; casting to object
            // avoids recursing into this operator.
            if (ReferenceEquals(a, b))
            {
                return true;
            }
            if ((object)a == null || (object)b == null)
            {
                return false;
            }
            return a.Equals(b);
        }

        public static bool operator !=(MesherOptions a, MesherOptions b)
        {
            return !(a == b);
        }

        public void Write(BinaryWriter stream)
        {
            // The version is written at both ends so the reader can detect a stream that is
            // misaligned or uses another layout.
            const int version = 20170105;
            stream.Write(version);
            // The algorithm is stored as a 16-bit value and read back with ReadInt16; the field
            // order here must match the reader constructor exactly.
            stream.Write((short)TriangulationAlgorithm);
            stream.Write(MinimumAngle);
            ReadFile.WriteNull(MaximumAngle, stream);
            stream.Write(SmoothMesh);
            ReadFile.WriteNull(SegmentConstraintSpacing, stream);
            stream.Write(version);
        }

        public MesherOptions(BinaryReader stream)
        {
            var expectedVersion = 20170105;
            // The leading version is passed to DoubleCheckVersion after all fields are read,
            // pairing with the trailing copy that Write emits.
            var version = ReadFile.CheckVersion(stream, "MesherOptions", expectedVersion);
            m_TriangulationAlgorithm    = (Algorithm)stream.ReadInt16();
            m_MinimumAngle              = stream.ReadDouble();
            m_MaximumAngle              = ReadFile.ReadNullDouble(stream);
            m_SmoothMesh                = stream.ReadBoolean();
            m_SegmentConstraintSpacing  = ReadFile.ReadNullDouble(stream);
            ReadFile.DoubleCheckVersion(stream, version);
        }
    }
}
