/*
 * Holds editable settings for a rectangular grid and exposes them as attributed properties for a
 * property editor. ToImmutable turns the settings into an immutable RectangularGrid. A builder can
 * start from fixed defaults or copy an existing grid. Write and Read serialise the fields through
 * a binary writer and reader and must keep the same field order. Reading rejects division counts
 * outside 0 to 1000, and Visible hides the Z settings when the base XYOnly flag is set.
 */
using System.ComponentModel;
using IXRARIX.Data.Preferences;
using IXRARIX.Core.Geometry;
using IXRARIX.Core.Interfaces;
using IXRARIX.Core.Utility.Reflection;
using IXRARIX.Core.Units;

namespace IXRARIX.Data.Grids
{
    public class RectangularGridBuilder : GridBuilder
    {
        private double mSpacingX;
        private double mSpacingY;
        private double mSpacingZ;
        private int mDivisionsX;
        private int mDivisionsY;
        private int mDivisionsZ;

        /// <summary>
        /// Defaults of 120 spacing and 10 divisions on all three axes match the 3D Space grid in
        /// PrePopulatedGrids.
        /// </summary>
        public RectangularGridBuilder() : base()
        {
            SpacingX = 120;
            SpacingY = 120;
            SpacingZ = 120;
            DivisionsX = 10;
            DivisionsY = 10;
            DivisionsZ = 10;
        }

        public RectangularGridBuilder(RectangularGrid g) :
            base(g)
        {
            SpacingX = g.SpacingX;
            SpacingY = g.SpacingY;
            SpacingZ = g.SpacingZ;
            DivisionsX = g.DivisionsX;
            DivisionsY = g.DivisionsY;
            DivisionsZ = g.DivisionsZ;
        }

        public RectangularGrid ToImmutable()
        {
            // Center and rotation come from the base builder; nothing is validated here, so
            // callers that need checks call IsValid on the result.
            return new RectangularGrid(IsVisible, Name, GetCenter(), GetRotation(), 
                SpacingX, SpacingY, SpacingZ, 
                DivisionsX, DivisionsY, DivisionsZ);
        }

        public override BaseGrid ToImmutableBase() => ToImmutable();

        [Units(ETUnit.LENGTH_SMALL_UNIT, ETUnitRange.NOT_NEGATIVE_VALUE)]
        [DisplayName("X-Spacing")]
        [Description("Sets the grid line spacing in the X-direction.")]
        [Category("Spacing")]
        public double SpacingX { get => mSpacingX; set => mSpacingX = value; }
        [Units(ETUnit.LENGTH_SMALL_UNIT, ETUnitRange.NOT_NEGATIVE_VALUE)]
        [DisplayName("Y-Spacing")]
        [Description("Sets the grid line spacing in the Y-direction.")]
        [Category("Spacing")]
        public double SpacingY { get => mSpacingY; set => mSpacingY = value; }
        [Units(ETUnit.LENGTH_SMALL_UNIT, ETUnitRange.NOT_NEGATIVE_VALUE)]
        [DisplayName("Z-Spacing")]
        [Description("Sets the grid line spacing in the Z-direction.")]
        [Category("Spacing")]
        public double SpacingZ { get => mSpacingZ; set => mSpacingZ = value; }
        /// <summary>
        /// The planar case in the Description works because RectangularGrid gives an axis with zero
        /// divisions a single coordinate layer and no lines along it.
        /// </summary>
        [IntValueRange(1000, 0)]
        [DisplayName("X-Divisions")]
        [Description("Sets the number of grid line divisions in the X-direction. One of the three directions can be zero to create a planar grid.")]
        [Category("Extents")]
        public int DivisionsX { get => mDivisionsX; set => mDivisionsX = value; }
        [IntValueRange(1000, 0)]
        [DisplayName("Y-Divisions")]
        [Description("Sets the number of grid line divisions in the Y-direction. One of the three directions can be zero to create a planar grid.")]
        [Category("Extents")]
        public int DivisionsY { get => mDivisionsY; set => mDivisionsY = value; }
        [IntValueRange(1000, 0)]
        [DisplayName("Z-Divisions")]
        [Description("Sets the number of grid line divisions in the Z-direction. One of the three directions can be zero to create a planar grid.")]
        [Category("Extents")]
        public int DivisionsZ { get => mDivisionsZ; set => mDivisionsZ = value; }

        public override void Write(System.IO.BinaryWriter stream)
        {
            // The same marker value is written before and after the fields so Read can check both
            // ends of the record, and the field order here is the order Read consumes.
            stream.Write(20190528);
            base.Write(stream);
            stream.Write(SpacingX);
            stream.Write(SpacingY);
            stream.Write(SpacingZ);
            stream.Write(DivisionsX);
            stream.Write(DivisionsY);
            stream.Write(DivisionsZ);
            stream.Write(20190528);
        }

        public override void Read(System.IO.BinaryReader stream)
        {
            // The value CheckVersion returns is handed to DoubleCheckVersion after the last field,
            // pairing with the trailing marker that Write emits.
            int version = ReadFile.CheckVersion(stream, nameof(RectangularGridBuilder), 20190528);
            base.Read(stream);
            // Reads the fields in exactly the order Write stored them: three doubles, then three
            // int division counts.
            SpacingX = stream.ReadDouble();
            SpacingY = stream.ReadDouble();
            SpacingZ = stream.ReadDouble();
            DivisionsX = ReadDivisions(stream, nameof(DivisionsX));
            DivisionsY = ReadDivisions(stream, nameof(DivisionsY));
            DivisionsZ = ReadDivisions(stream, nameof(DivisionsZ));
            ReadFile.DoubleCheckVersion(stream, version);
        }

        private static int ReadDivisions(System.IO.BinaryReader stream, string propertyName)
        {
            int value = stream.ReadInt32();
            // The range 0 to 1000 matches the bounds in the IntValueRange attributes on the
            // division properties, so an out-of-range stored value stops the read instead of
            // producing a grid; for example, a stored 1001 throws.
            if (value < 0 || value > 1000)
                throw new System.IO.InvalidDataException($"{nameof(RectangularGridBuilder)}.{propertyName} value {value} is outside the range 0 to 1000.");
            return value;
        }

        public override bool Visible(string propertyName, string categoryName)
        {
            // Z settings are hidden when XYOnly is true, leaving only the X and Y settings
            // editable, and all other properties defer to the base rule.
            if (propertyName == nameof(SpacingZ) || propertyName == nameof(DivisionsZ))
                return !XYOnly;
            return base.Visible(propertyName, categoryName);
        }
    }
}
