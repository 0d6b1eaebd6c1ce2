/*
 * Mutable, property-grid-facing counterpart of LineGrid: it starts from fixed defaults or copies
 * an existing grid, lets Divisions and Spacing be edited, and ToImmutable builds a new LineGrid
 * from the current values. Binary form is a version marker, the base fields, Divisions, Spacing,
 * then the marker again, and Read must consume them in that order.
 */
using System;
using System.ComponentModel;
using IXRARIX.Core.Interfaces;
using IXRARIX.Core.Utility.Reflection;
using IXRARIX.Core.Units;
using IXRARIXIndex = System.UInt16;
using IO = System.IO;
using Int32 = System.Int32;

#nullable enable

namespace IXRARIX.Data.Grids
{
    [DisplayName(@"Line")]
    public class LineGridBuilder : GridBuilder
    {
        private int _divisions;
        private double _spacing;

        public LineGridBuilder()
        {
            // 100 segments of 12.0 give a 1200-unit line, which LineGrid shifts by -600 so it is
            // centered on its origin.
            Divisions = 100;
            Spacing = 12.0;
        }

        public LineGridBuilder(LineGrid g) : base(g)
        {
            Divisions = g.Divisions;
            Spacing = g.Spacing;
        }

        /// <summary>
        /// No validation happens here; LineGrid.IsValid reports a zero division count or
        /// non-positive spacing afterwards.
        /// </summary>
        public new LineGrid ToImmutable() => new LineGrid(IsVisible, Name, GetCenter(), GetRotation(), Divisions, Spacing);

        public override BaseGrid ToImmutableBase() => ToImmutable();

        [IntValueRange(1000, 1)]
        [DisplayName(@"Divisions"), Category(@"Extents"), Description(@"Sets the number of grid line divisions.")]
        public int Divisions
        {
            get => _divisions;
            set => _divisions = value;
        }

        [DisplayName(@"Spacing"), Category(@"Spacing"), Description(@"Sets the grid point spacing.")]
        [Units(ETUnit.LENGTH_SMALL_UNIT, ETUnitRange.POSITIVE_VALUE)]
        public double Spacing
        {
            get => _spacing;
            set => _spacing = value;
        }

        public override void Write(IO.BinaryWriter stream)
        {
            const Int32 VERSION = 20190528;
            stream.Write(VERSION);

            base.Write(stream);

            stream.Write(Divisions);
            stream.Write(Spacing);

            // The trailing copy of the marker lets Read compare it after all fields are consumed.
            stream.Write(VERSION);
        }

        public override void Read(IO.BinaryReader stream)
        {
            var VERSION = ReadFile.CheckVersion(stream, nameof(LineGridBuilder), 20190528);

            base.Read(stream);
            // Must mirror Write: Int32 divisions, then double spacing.
            Divisions = stream.ReadInt32();
            Spacing = stream.ReadDouble();

            ReadFile.DoubleCheckVersion(stream, VERSION);
        }

    }
}
