using System;
using System.ComponentModel;
using System.IO;
using IXRARIX.Core.Interfaces;
using IXRARIX.Core.Utility.Reflection;
using IXRARIX.Core.Units;

namespace IXRARIX.Data.Grids
{
    /// <summary>
    /// Builder class that contains fields used to build a 
    /// Spherical Grid (immutable)
    /// </summary>
    public class SphericalGridBuilder : GridBuilder
    {
        /// <summary>
        /// The version is written both before and after the fields so Read can detect a truncated
        /// or misaligned record. If the field layout changes, change this value too.
        /// </summary>
        private const int SphericalGridBuilder_VERSION = 20190528;

        private double _spacingR;
        private double _spacingTheta;
        private double _spacingPhi;
        private int _pointsR;
        private int _pointsTheta;
        private int _pointsPhi;

        /// <summary>
        /// Constructor for SphericalGridBuilder.
        /// Sets default values for fields.
        /// </summary>
        public SphericalGridBuilder()
        {
            // The angle defaults are given in degrees and converted to radians here.
            // SphericalGrid treats spacing as radians when it compares against pi, so any
            // conversion has to happen before the values reach the grid.
            SpacingR = 120;
            SpacingTheta = 30.0 * Math.PI / 180.0;
            SpacingPhi = 15.0 * Math.PI / 180.0;
            // These defaults pass SphericalGrid.IsValid, since every spacing and count is
            // positive.
            PointsR = 1;
            PointsTheta = 12;
            PointsPhi = 12;
        }

        /// <summary>
        /// Constructor for SphericalGridBuilder.
        /// Initialises builder with values from immutable SphericalGrid
        /// </summary>
        /// <param name="g">Immutable SphericalGrid</param>
        public SphericalGridBuilder(SphericalGrid g):base(g)
        {
            SpacingR = g.SpacingR;
            SpacingTheta = g.SpacingTheta;
            SpacingPhi = g.SpacingPhi;
            PointsR = g.PointsR;
            PointsTheta = g.PointsTheta;
            PointsPhi = g.PointsPhi;
        }

        /// <summary>
        /// Create a SphericalGrid from the values of this object
        /// </summary>
        public SphericalGrid ToImmutable()
        {
            return new SphericalGrid(IsVisible, Name, GetCenter(),GetRotation(),SpacingR, SpacingTheta, SpacingPhi,
                PointsR, PointsTheta, PointsPhi);
        }

        /// <summary>
        /// This is the non-generic entry point callers use when they only hold a GridBuilder.
        /// </summary>
        public override BaseGrid ToImmutableBase()
        {
            return ToImmutable();
        }

        /// <summary>
        /// Gets and sets the radial spacing (distance between concentric spheres) of the generated grid.
        /// </summary>
        [DisplayName("R-Spacing")]
        [Description("Sets the grid point spacing in the radial direction.")]
        [Category("Spacing")]
        [Units(ETUnit.LENGTH_SMALL_UNIT, ETUnitRange.POSITIVE_VALUE)]
        public double SpacingR
        {
            get => _spacingR;
            set => _spacingR = value;
        }

        /// <summary>
        /// Gets or sets the angle between grid points around the sphere circumference.
        /// </summary>
        [DisplayName("Theta-Spacing")]
        [Description("Sets the angle for the grid points in the theta circumference coordinate.")]
        [Category("Spacing")]
        [Units(ETUnit.ANGLE_UNIT, ETUnitRange.POSITIVE_VALUE)]
        public double SpacingTheta
        {
            get => _spacingTheta;
            set => _spacingTheta = value; 
        }

        /// <summary>
        /// Gets and sets the angle between grid points in the phi direction along the sphere arc
        /// </summary>
        [DisplayName("Phi-Spacing")]
        [Description("Sets the angle for the grid points in the phi-coordinate.")]
        [Category("Spacing")]
        [Units(ETUnit.ANGLE_UNIT, ETUnitRange.POSITIVE_VALUE)]
        public double SpacingPhi
        {
            get => _spacingPhi;
            set => _spacingPhi = value;
        }

        /// <summary>
        /// Gets and sets the number of grid points in the radial direction.
        /// </summary>
        [DisplayName("R-Points")]
        [Description("Sets the number of grid points in the radial direction.")]
        [Category("Extents")]
        [IntValueRange(1, false)]
        public int PointsR
        {
            get => _pointsR;
            set => _pointsR = value;
        }

        /// <summary>
        /// Gets or sets the number of points used around the circumference of spherical core at each line.
        /// </summary>
        [DisplayName("Theta-Divisions")]
        [Description("Sets the number of grid line divisions around the sphere circumference.")]
        [Category("Extents")]
        [IntValueRange(3, false)]
        public int PointsTheta
        {
            // The property grid enforces a minimum of 3 through IntValueRange. A value set
            // directly in code bypasses that check; SphericalGrid.IsValid only rejects values of
            // zero or below.
            get => _pointsTheta;
            set => _pointsTheta = value;
        }

        /// <summary>
        /// Gets or sets the number of grid line points drawn in the phi direction of the sphere.  
        /// This point range excludes the end cap points.
        /// </summary>
        [DisplayName("Phi-Divisions")]
        [Description("Sets the number of grid line divisions in the phi-angle direction.")]
        [Category("Extents")]
        [IntValueRange(3, false)]
        public int PointsPhi
        {
            get => _pointsPhi;
            set => _pointsPhi = value;
        }

        /// <summary>
        /// Write the data to disk.
        /// </summary>
        /// <param name="stream">The binary stream to write to.</param>
        public override void Write(BinaryWriter stream)
        {
            // The fields are written in a fixed order: version, base data, three doubles, three
            // ints, then the version again. Read must consume them in exactly the same order.
            stream.Write(SphericalGridBuilder_VERSION);

            base.Write(stream);

            stream.Write(SpacingR);
            stream.Write(SpacingTheta);
            stream.Write(SpacingPhi);

            stream.Write(PointsR);
            stream.Write(PointsTheta);
            stream.Write(PointsPhi);
            stream.Write(SphericalGridBuilder_VERSION);
        }

        /// <summary>
        /// Read the data from disk
        /// </summary>
        /// <param name="stream">The binary stream to read from.</param>
        public override void Read(BinaryReader stream)
        {
            // The version must be read before base.Read so the stream position lines up with the
            // one Write used.
            int version = ReadFile.CheckVersion(stream, nameof(SphericalGridBuilder), SphericalGridBuilder_VERSION);

            base.Read(stream);

            SpacingR = stream.ReadDouble();
            SpacingTheta = stream.ReadDouble();
            SpacingPhi = stream.ReadDouble();

            PointsR = stream.ReadInt32();
            PointsTheta = stream.ReadInt32();
            PointsPhi = stream.ReadInt32();
            // This checks the trailing copy of the version against the leading one, catching a
            // stream that was not read in step with how it was written.
            ReadFile.DoubleCheckVersion(stream, version);
        }
    }
}
