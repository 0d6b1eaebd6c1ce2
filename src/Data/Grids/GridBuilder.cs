/*
 * Provides the mutable, editable counterpart of a grid for a property editor. It is filled with
 * defaults or copied from an existing BaseGrid, edited through the CX..RZ properties, and turned
 * back into a grid by the subclass's ToImmutableBase. GetCenter and GetRotation pack the edited
 * values into immutable points. Write and Read serialize the shared fields in a fixed order,
 * framed by a version tag at each end.
 */
using System;
using System.ComponentModel;
using System.IO;
using IXRARIX.Core.Interfaces;
using IXRARIX.Core.Geometry;
using IXRARIX.Core.Utility.Reflection;
using IXRARIX.Core.Units;
using IXRARIX.Core.Utility;
using IXRARIX.Core.Utility.Reporting;


namespace IXRARIX.Data.Grids
{
    public abstract class GridBuilder : UIObject
    {
        public const String LOCATION = "Location";
        public const String ROTATION = "Orientation";

        /// <summary>
        /// Written at both the start and the end of the record, so Read can detect a mismatch at
        /// either end.
        /// </summary>
        private const int VERSION = 20190528;

        protected IPoint3D GetCenter()
        {
            return new ImmutablePoint3D(CX, CY, CZ);
        }

        protected IPoint3D GetRotation()
        {
            return new ImmutablePoint3D(RX, RY, RZ);
        }

        public GridBuilder()
        {
            // A new builder starts hidden, named "Grid", centered at the origin with no rotation.
            IsVisible = false;
            Name = "Grid";

            CX = CY = CZ = 0;
            RX = RY = RZ = 0;
        }

        
        public GridBuilder(BaseGrid grid)
        {
            Debugging.AssertObject(grid, "grid sent to GridBuilder");

            IsVisible = grid.IsVisible;
            Name = grid.Name;

            CX = grid.Center.X;
            CY = grid.Center.Y;
            CZ = grid.Center.Z;

            RX = grid.Orientation.X;
            RY = grid.Orientation.Y;
            RZ = grid.Orientation.Z;
        }

        [Browsable(false)]
        public String Name { get; set; }

        [Browsable(false)]
        public bool IsVisible { get; set; }

        [Browsable(false)]
        public bool XYOnly { get; set; }


        ///////////////////

        [Description("Offsets the current grid in the X-direction."), Category(LOCATION), Units(ETUnit.LENGTH_LARGE_UNIT, ETUnitRange.ANY_VALUE)]
        [DisplayName("X-Location")]
        public double CX {get;set;}

        [Description("Offsets the current grid in the Y-direction."), Category(LOCATION), Units(ETUnit.LENGTH_LARGE_UNIT, ETUnitRange.ANY_VALUE)]
        [DisplayName("Y-Location")]
        public double CY {get;set;}

        [Description("Offsets the current grid in the Z-direction."), Category(LOCATION), Units(ETUnit.LENGTH_LARGE_UNIT, ETUnitRange.ANY_VALUE)]
        [DisplayName("Z-Location")]
        public double CZ {get;set;}

        /////////////

        [Description("Rotate the current grid about the X-axis."), Category(ROTATION), Units(ETUnit.ANGLE_UNIT, ETUnitRange.ANY_VALUE)]
        [DisplayName("X-Orientation")]
        public double RX {get;set;}

        [Description("Rotate the current grid about the Y-axis."), Category(ROTATION), Units(ETUnit.ANGLE_UNIT, ETUnitRange.ANY_VALUE)]
        [DisplayName("Y-Orientation")]
        public double RY {get;set;}

        [Description("Rotate the current grid about the Z-axis."), Category(ROTATION), Units(ETUnit.ANGLE_UNIT, ETUnitRange.ANY_VALUE)]
        [DisplayName("Z-Orientation")]
        public double RZ {get;set;}

        public abstract BaseGrid ToImmutableBase();

        /////////////////

        public virtual void Write( BinaryWriter stream )
        {
            // Read consumes these values in exactly this order, so any change here must be matched
            // there.
            stream.Write(VERSION);
            stream.Write(IsVisible);
            stream.Write(Name);

            stream.Write(CX);
            stream.Write(CY);
            stream.Write(CZ);

            stream.Write(RX);
            stream.Write(RY);
            stream.Write(RZ);
            stream.Write(VERSION);
        }

        public virtual void Read( BinaryReader stream )
        {
            // The position returned here is passed to DoubleCheckVersion to check the trailing
            // version tag after all fields are read.
            int pos = ReadFile.CheckVersion(stream, "GridBuilder", VERSION);

            IsVisible = stream.ReadBoolean();
            Name = stream.ReadString();

            CX = stream.ReadDouble();
            CY = stream.ReadDouble();
            CZ = stream.ReadDouble();

            RX = stream.ReadDouble();
            RY = stream.ReadDouble();
            RZ = stream.ReadDouble();

            ReadFile.DoubleCheckVersion(stream, pos);
        }

        //////////////////

        public override bool Visible(String propertyName, String categoryName)
        {
            // With XYOnly set, RX, RY and CZ are hidden, while CX, CY and RZ stay on the base
            // rule. For example, Visible("CZ", ...) returns false, but "RZ" falls through to
            // base.Visible.
            if(propertyName == "RX" || propertyName == "RY" || propertyName == "CZ") return !XYOnly;
            return base.Visible(propertyName, categoryName);
        }       
    }
}
