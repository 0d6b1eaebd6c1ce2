/*
 * Editable counterpart of PolarGrid: five fields hold radial spacing, Z spacing, ring count,
 * sector count and Z division count, seeded from defaults or copied from an existing grid, and
 * ToImmutable passes them to a new PolarGrid. Write and Read frame the base fields and these five
 * values between two copies of a version marker, so both methods must keep the same field order.
 * Visible hides the two Z properties from the property view when the base's XYOnly flag is set.
 */
using System;
using System.ComponentModel;
using IXRARIX.Core.Interfaces;
using IXRARIX.Core.Utility.Reflection;
using IXRARIX.Core.Units;
using IXRARIXIndex = System.UInt16;
using IO = System.IO;

namespace IXRARIX.Data.Grids
{
    [DisplayName(@"Polar")]
    public class PolarGridBuilder : GridBuilder
    {

        private double _spacingR;
        private double _spacingZ;
        private int _pointsR;
        private int _sectors;
        private int _pointsZ;

        public PolarGridBuilder()
        {
            // Defaults make a flat grid: 24 sectors times 2 rings plus the center give 49 points,
            // spaced 60.0 radially.
            SpacingR = 60.0;
            // With zero Z spacing PolarGrid ignores PointsZ and builds a single layer, whatever
            // PointsZ holds.
            SpacingZ = 0.0;
            PointsR = 2;
            Sectors = 24;
            PointsZ = 0;
        }
        public PolarGridBuilder(PolarGrid g) : base(g)
        {
            SpacingR = g.SpacingR;
            SpacingZ = g.SpacingZ;
            PointsR = g.PointsR;
            Sectors = g.Sectors;
            PointsZ = g.PointsZ;
        }

        /// <summary>
        /// Argument order matches the PolarGrid constructor, both spacings before the three counts;
        /// swapping them compiles but mixes up values of the same type.
        /// </summary>
        public new PolarGrid ToImmutable() => new PolarGrid(IsVisible, Name, GetCenter(), GetRotation(), SpacingR, SpacingZ, PointsR, Sectors, PointsZ);

        public override BaseGrid ToImmutableBase() => ToImmutable();

        [DisplayName(@"R-Spacing"), Category(@"Spacing"), Description(@"Sets the grid point spacing in the radial direction.")]
        [Units(ETUnit.LENGTH_SMALL_UNIT, ETUnitRange.POSITIVE_VALUE)]
        public double SpacingR
        {
            get => _spacingR;
            set => _spacingR = value;
        }

        [DisplayName(@"Z-Spacing"), Category(@"Spacing"), Description(@"Sets the grid point spacing in the direction normal to the polar plane.")]
        [Units(ETUnit.LENGTH_SMALL_UNIT, ETUnitRange.NOT_NEGATIVE_VALUE)]
        public double SpacingZ
        {
            get => _spacingZ;
            set => _spacingZ = value;
        }

        [IntValueRange(1000, 1)]
        [DisplayName(@"R-Points"), Category(@"Extents"), Description(@"Sets the number of grid points in the radial direction.")]
        public int PointsR
        {
            get => _pointsR;
            set => _pointsR = value;
        }

        [DisplayName(@"Sectors"), Category(@"Extents"), Description(@"Sets the number of grid points spaced at angle theta.")]
        [IntValueRange(1000, 1)]
        public int Sectors
        {
            get => _sectors;
            set => _sectors = value;
        }

        /// <summary>
        /// PolarGrid builds PointsZ + 1 layers, so 0 yields one plane and 2 yields three layers
        /// centered on z = 0.
        /// </summary>
        [IntValueRange(1000, 0)]
        [DisplayName(@"Z-Divisions"), Category(@"Extents"), Description(@"Sets the number of grid line divisions in the Z-direction. Can be zero to create a planar grid.")]
        public int PointsZ
        {
            get => _pointsZ;
            set => _pointsZ = value;
        }

        public override void Write(IO.BinaryWriter stream)
        {
            const int VERSION = 20190528;
            stream.Write(VERSION);

            base.Write(stream);

            // Two doubles then three Int32 values; Read reads them back in exactly this order.
            stream.Write(SpacingR);
            stream.Write(SpacingZ);
            stream.Write(PointsR);
            stream.Write(Sectors);
            stream.Write(PointsZ);

            stream.Write(VERSION);
        }

        public override void Read(IO.BinaryReader stream)
        {
            // CheckVersion reads and checks the leading marker and returns it so the trailing one
            // can be compared at the end.
            var VERSION = ReadFile.CheckVersion(stream, nameof(PolarGridBuilder), 20190528);

            base.Read(stream);

            SpacingR = stream.ReadDouble();
            SpacingZ = stream.ReadDouble();
            PointsR = stream.ReadInt32();
            Sectors = stream.ReadInt32();
            PointsZ = stream.ReadInt32();

            ReadFile.DoubleCheckVersion(stream, VERSION);
        }

        public override bool Visible(string propertyName, string categoryName)
        {
            switch (propertyName)
            {
                case nameof(SpacingZ):
                case nameof(PointsZ):
                    // When XYOnly is true the grid is edited as planar, so the Z spacing and Z
                    // division controls are hidden.
                    return !XYOnly;
                default:
                    return base.Visible(propertyName, categoryName);
            }
        }
    }
}
