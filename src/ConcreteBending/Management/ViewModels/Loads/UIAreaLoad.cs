/*
 * Presents one AreaLoad to a property inspector without editing it in place. Every getter reads
 * the wrapped load, while each setter builds a new AreaLoad from it carrying the one changed value
 * and keeps that as Template, which callers read and can clear with ResetTemplate. Because getters
 * keep reading the wrapped load, an edit does not show in these properties until the wrapped load
 * itself changes. Visible hides rows that do not fit the load's shape or pressure kind, and
 * EnumConverter supplies display names for the two enum properties. The edge properties are
 * derived from the center and the shape's size, and are stored back only as a moved center.
 */
using IXRARIX.ConcreteBending.Data.Loads;
using IXRARIX.Core.Geometry;
using IXRARIX.Core.Units;
using IXRARIX.Core.Utility;
using IXRARIX.Core.Utility.Reflection;
using IXRARIX.Data;
using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace IXRARIX.ConcreteBending.Management.ViewModels.Loads
{
    /// <summary>
    /// Visible matches properties by their names as strings, so renaming a property also needs the
    /// matching case label there changed.
    /// </summary>
    [DisplayName("Area Load")]
    public class UIAreaLoad : UIObject
    {
        /// <summary>
        /// The load being displayed; assigned only in the constructor and read by every getter.
        /// </summary>
        private AreaLoad mOriginal;
        /// <summary>
        /// Pending edit, or null when none. Each setter replaces it, so at most one change is held
        /// at a time, and it is always built from mOriginal rather than from an earlier template.
        /// </summary>
        private AreaLoad mTemplate;
        /// <summary>
        /// Holds the load's Parent when that parent is a ServiceCase, and null otherwise.
        /// </summary>
        private ServiceCase mParentServiceCase;

        /// <summary>
        /// orig must not be null, because its Parent is read right away; no template exists until a
        /// setter runs.
        /// </summary>
        public UIAreaLoad(AreaLoad orig)
        {
            mOriginal = orig;
            mTemplate = null;
            mParentServiceCase = orig.Parent as ServiceCase;
        }

        #region LOAD DEFINITION

        /// <summary>
        /// Read-only, so the shape cannot be changed from this wrapper; the shape decides the
        /// Visible results and how SectionWidth and SectionHeight are measured.
        /// </summary>
        [Description("The type of area load.")]
        [Category("Load Definition")]
        [DisplayName("Load Type")]
        public AreaLoad.AreaLoadType Type
        {
            get
            {
                return mOriginal.Type;
            }
        }

        [Category("Load Definition")]
        [DisplayName("Pressure Type")]
        [Description("The type of pressure to apply.")]
        public AreaLoad.PressureType LoadType
        {
            get
            {
                return mOriginal.PressureLoadType;
            }
            // Unlike the other setters, this one neither clears the template first nor compares
            // with the current value, so it builds a template even when the same pressure type is
            // chosen again.
            set
            {
                mTemplate = new AreaLoad(mOriginal);
                mTemplate.PressureLoadType = value;
            }
        }

        /// <summary>
        /// Computed by the wrapped load on every read, so it reflects mOriginal and not any pending
        /// template.
        /// </summary>
        [Category("Load Definition")]
        [Description("Resultant force for the applied load")]
        [Units(ETUnit.FORCE_UNIT)]
        [DisplayName("Resultant")]
        public double LoadResultant
        {
            get
            {
                return mOriginal.CalculateResultant();
            }
        }
     
        #endregion
        #region MAGNITUDE

        /// <summary>
        /// Shown only for uniform pressure; the start and end rows take its place otherwise.
        /// </summary>
        [Category("Load Magnitude")]
        [Description("Uniform pressure in the global Z direction.")]
        [Units(ETUnit.PRESSURE_UNIT)]
        [DisplayName("Uniform Pressure")]
        public double InspectorW
        {
            get
            {
                return mOriginal.StartPressure;
            }
            // Writes the same value to both StartPressure and EndPressure so the pressure stays
            // flat, but only StartPressure is compared. If the start already equals the value, no
            // template is made even when the end differs.
            set
            {
                // Cleared before the comparison, so a set with an unchanged value also drops an
                // earlier pending edit; every setter below follows the same order.
                mTemplate = null;
                if (!DoubleUtility.Equals(value, mOriginal.StartPressure))
                {
                    mTemplate = new AreaLoad(mOriginal);
                    mTemplate.StartPressure = value;
                    mTemplate.EndPressure = value;
                }
            }
        }

        [Category("Load Magnitude")]
        [Description("Pressure for this load, at its start, in the global Z direction.")]
        [Units(ETUnit.PRESSURE_UNIT)]
        [DisplayName("Starting Pressure")]
        public double InspectorWStart
        {
            get
            {
                return (mOriginal.StartPressure);
            }

            // Changes only the start; EndPressure in the template keeps the original's value.
            set
            {
                mTemplate = null;
                if (!DoubleUtility.Equals(value, mOriginal.StartPressure))
                {
                    mTemplate = new AreaLoad(mOriginal);
                    mTemplate.StartPressure = value;
                }
            }
        }

        [Category("Load Magnitude")]
        [Description("Pressure for this load, at its end, in the global Z direction.")]
        [Units(ETUnit.PRESSURE_UNIT)]
        [DisplayName("Ending Pressure")]
        public double InspectorWEnd
        {
            get
            {
                return (mOriginal.EndPressure);
            }

            // Same pattern as the start pressure, comparing against and changing only EndPressure.
            set
            {
                mTemplate = null;
                if (!DoubleUtility.Equals(value, mOriginal.EndPressure))
                {
                    mTemplate = new AreaLoad(mOriginal);
                    mTemplate.EndPressure = value;
                }
            }
        }

        #endregion
        #region LOCATION

        /// <summary>
        /// Read-only, and shown only when the pressure is not uniform.
        /// </summary>
        [Category("Load Location")]
        [Description("Coordinate for this load's start.")]
        [Units(ETUnit.LENGTH_LARGE_UNIT)]
        [DisplayName("Starting Coordinate")]
        public double InspectorXStart
        {
            get
            {
                return mOriginal.Start;
            }
        }

        [Category("Load Location")]
        [Description("Coordinate for this load's end.")]
        [Units(ETUnit.LENGTH_LARGE_UNIT)]
        [DisplayName("Ending Coordinate")]
        public double InspectorXEnd
        {
            get
            {
                return mOriginal.End;
            }
        }

        #endregion
        #region OVERTURNING LOAD

        [Category("Overturning Load")]
        [Description("The net overturning moment to apply with this pressure about the global X axis.")]
        [Units(ETUnit.MOMENT_UNIT)]
        [DisplayName("Moment X")]
        public double InspectorOverturningMomentX
        {
            get
            {
                return mOriginal.Mx;
            }

            // Moments are edited independently of the pressure; changing Mx leaves My and the
            // pressures as in the original.
            set
            {
                mTemplate = null;
                if (!DoubleUtility.Equals(value, mOriginal.Mx))
                {
                    mTemplate = new AreaLoad(mOriginal);
                    mTemplate.Mx = value;
                }
            }
        }

        [Category("Overturning Load")]
        [Description("The net overturning moment to apply with this pressure about the global Y axis.")]
        [Units(ETUnit.MOMENT_UNIT)]
        [DisplayName("Moment Y")]
        public double InspectorOverturningMomentY
        {
            get
            {
                return mOriginal.My;
            }

            set
            {
                mTemplate = null;
                if (!DoubleUtility.Equals(value, mOriginal.My))
                {
                    mTemplate = new AreaLoad(mOriginal);
                    mTemplate.My = value;
                }
            }
        }

        #endregion
        #region SIZE

        /// <summary>
        /// Read-only and taken from the wrapped load; it does not follow a pending change to the
        /// size.
        /// </summary>
        [Category("Size")]
        [Description("Net area of the load")]
        [Units(ETUnit.AREA_LARGE_UNIT)]
        [DisplayName("Load Area")]
        public double LoadArea
        {
            get
            {
                return mOriginal.LoadArea;
            }
        }

        /// <summary>
        /// Circles and rings use this for both SectionWidth and SectionHeight, so a new radius also
        /// moves the derived edges once the wrapped load carries it.
        /// </summary>
        [Category("Size")]
        [Description("Radius to the outter edge of this load.")]
        [Units(ETUnit.LENGTH_LARGE_UNIT, ETUnitRange.POSITIVE_VALUE)]
        [DisplayName("Radius")]
        public double Radius
        {
            get
            {
                return mOriginal.Radius;
            }

            set
            {
                mTemplate = null;
                if (!DoubleUtility.Equals(value, mOriginal.Radius))
                {
                    mTemplate = new AreaLoad(mOriginal);
                    mTemplate.Radius = value;
                }
            }
        }

        [Category("Size")]
        [Description("Width of this load in the X direction.")]
        [Units(ETUnit.LENGTH_LARGE_UNIT, ETUnitRange.POSITIVE_VALUE)]
        [DisplayName("Width-X")]
        public double Width
        {
            get
            {
                return mOriginal.Width;
            }

            set
            {
                mTemplate = null;
                if (!DoubleUtility.Equals(value, mOriginal.Width))
                {
                    mTemplate = new AreaLoad(mOriginal);
                    mTemplate.Width = value;
                }
            }
        }

        [Category("Size")]
        [Description("Width of this load in the Y direction.")]
        [Units(ETUnit.LENGTH_LARGE_UNIT, ETUnitRange.POSITIVE_VALUE)]
        [DisplayName("Width-Y")]
        public double Height
        {
            get
            {
                return mOriginal.Height;
            }

            set
            {
                mTemplate = null;
                if (!DoubleUtility.Equals(value, mOriginal.Height))
                {
                    mTemplate = new AreaLoad(mOriginal);
                    mTemplate.Height = value;
                }
            }
        }

        /// <summary>
        /// Visible shows this only for rings and tubes.
        /// </summary>
        [Category("Size")]
        [Description("The thickness of this tube or ring.")]
        [Units(ETUnit.LENGTH_LARGE_UNIT, ETUnitRange.POSITIVE_VALUE)]
        [DisplayName("Thickness")]
        public double Thickness
        {
            get
            {
                return mOriginal.Thickness;
            }

            set
            {
                mTemplate = null;
                if (!DoubleUtility.Equals(value, mOriginal.Thickness))
                {
                    mTemplate = new AreaLoad(mOriginal);
                    mTemplate.Thickness = value;
                }
            }
        }

        [Category("Location")]
        [Description("X coordiate of the center of this load.")]
        [Units(ETUnit.LENGTH_LARGE_UNIT)]
        [DisplayName("X Center")]
        public double CenterX
        {
            get
            {
                return mOriginal.Center.X;
            }

            set
            {
                mTemplate = null;
                if (!DoubleUtility.Equals(value, mOriginal.Center.X))
                {
                    mTemplate = new AreaLoad(mOriginal);
                    // A new Point3D is built from the original center and only its X is set, so
                    // mOriginal.Center is not edited; the template receives the new point.
                    Point3D center = new Point3D(mOriginal.Center);
                    center.X = value;
                    mTemplate.Center = center;
                }
            }
        }

        [Category("Location")]
        [Description("Y coordiate of the center of this load.")]
        [Units(ETUnit.LENGTH_LARGE_UNIT)]
        [DisplayName("Y Center")]
        public double CenterY
        {
            get
            {
                return mOriginal.Center.Y;
            }

            set
            {
                mTemplate = null;
                if (!DoubleUtility.Equals(value, mOriginal.Center.Y))
                {
                    mTemplate = new AreaLoad(mOriginal);
                    // Same approach as CenterX, changing only Y.
                    Point3D center = new Point3D(mOriginal.Center);
                    center.Y = value;
                    mTemplate.Center = center;
                }
            }
        }

        [Category("Location")]
        [Description("X coordiate of the left edge of this load.")]
        [Units(ETUnit.LENGTH_LARGE_UNIT)]
        [DisplayName("Left")]
        public double Left
        {
            get
            {
                // Derived edge: center X minus half the section width. For example, center X 10
                // and width 4 give Left 8.
                return (mOriginal.Center.X - (SectionWidth / 2));
            }

            set
            {
                mTemplate = null;
                // Compared with the derived Left, since no edge value is stored anywhere.
                if (!DoubleUtility.Equals(value, Left))
                {
                    mTemplate = new AreaLoad(mOriginal);
                    Point3D center = new Point3D(mOriginal.Center);
                    // Moves the center so the left edge lands on the new value and the size is
                    // kept. Setting Left to 6 with width 4 gives center X 8.
                    center.X = value + SectionWidth / 2;
                    mTemplate.Center = center;
                }
            }
        }

        [Category("Location")]
        [Description("X coordinate of the right edge of this load.")]
        [Units(ETUnit.LENGTH_LARGE_UNIT)]
        [DisplayName("Right")]
        public double Right
        {
            get
            {
                // Center X plus half the section width. With center 10 and width 4, Right is 12;
                // setting Right to 14 moves the center to 12.
                return (mOriginal.Center.X + (SectionWidth / 2));
            }

            set
            {
                mTemplate = null;
                if (!DoubleUtility.Equals(value, Right))
                {
                    mTemplate = new AreaLoad(mOriginal);
                    Point3D center = new Point3D(mOriginal.Center);
                    center.X = value - SectionWidth / 2;
                    mTemplate.Center = center;
                }
            }
        }

        [Category("Location")]
        [Description("Y coordiate of the top edge of this load.")]
        [Units(ETUnit.LENGTH_LARGE_UNIT)]
        [DisplayName("Top")]
        public double Top
        {
            get
            {
                // Top adds half the section height to center Y; for example, center 5 and height 2
                // give Top 6.
                return (mOriginal.Center.Y + (SectionHeight / 2));
            }

            set
            {
                mTemplate = null;
                if (!DoubleUtility.Equals(value, Top))
                {
                    mTemplate = new AreaLoad(mOriginal);
                    Point3D center = new Point3D(mOriginal.Center);
                    // Setting Top to 7 with height 2 puts center Y at 6.
                    center.Y = value - SectionHeight / 2;
                    mTemplate.Center = center;
                }
            }
        }

        [Category("Location")]
        [Description("Y coordiate of the bottom edge of this load.")]
        [Units(ETUnit.LENGTH_LARGE_UNIT)]
        [DisplayName("Botom")]
        public double Bottom
        {
            get
            {
                // Bottom subtracts half the height; for example, center 5 and height 2 give 4.
                return (mOriginal.Center.Y - (SectionHeight / 2));
            }

            set
            {
                mTemplate = null;
                if (!DoubleUtility.Equals(value, Bottom))
                {
                    mTemplate = new AreaLoad(mOriginal);
                    Point3D center = new Point3D(mOriginal.Center);
                    // Setting Bottom to 1 with height 2 puts center Y at 2.
                    center.Y = value + SectionHeight / 2;
                    mTemplate.Center = center;
                }
            }
        }

        #endregion
        #region GENERAL

        /// <summary>
        /// Hidden from the inspector; gives callers the load this wrapper reads from.
        /// </summary>
        [Browsable(false)]
        public AreaLoad WrappedLoad
        {
            get
            {
                return mOriginal;
            }
        }

        /// <summary>
        /// Hidden from the inspector; null means no edit is pending or the last set matched the
        /// original.
        /// </summary>
        [Browsable(false)]
        public AreaLoad Template
        {
            get
            {
                return mTemplate;
            }
        }

        /// <summary>
        /// Clears the pending edit without touching the wrapped load.
        /// </summary>
        public void ResetTemplate()
        {
            mTemplate = null;
        }

        /// <summary>
        /// Extent along X used by the edge properties. For a circle or ring it is the diameter
        /// (radius 3 gives 6); every other type uses Width.
        /// </summary>
        private double SectionWidth
        {
            get
            {
                if (mOriginal.Type == AreaLoad.AreaLoadType.Circle
                    || mOriginal.Type == AreaLoad.AreaLoadType.Ring)
                {
                    return mOriginal.Radius * 2;
                }
                else
                {
                    return mOriginal.Width;
                }
            }
        }

        /// <summary>
        /// Same rule along Y, with Height for the types that are not round.
        /// </summary>
        private double SectionHeight
        {
            get
            {
                if (mOriginal.Type == AreaLoad.AreaLoadType.Circle
                    || mOriginal.Type == AreaLoad.AreaLoadType.Ring)
                {
                    return mOriginal.Radius * 2;
                }
                else
                {
                    return mOriginal.Height;
                }
            }
        }

        #endregion

        /// <summary>
        /// Display text for each PressureType choice; EnumConverter returns this for LoadType.
        /// </summary>
        private static Dictionary<string, Enum> areaPressureLoadTypeMap = new Dictionary<string, Enum>()
        {
            {"Uniform Pressure", AreaLoad.PressureType.Uniform},
            { "Linear Pressure in X", AreaLoad.PressureType.LinearX },
            { "Linear Pressure in Y", AreaLoad.PressureType.LinearY }
        };

        /// <summary>
        /// Display text for each of the six AreaLoadType values; EnumConverter returns this for
        /// Type.
        /// </summary>
        private static Dictionary<string, Enum> areaLoadTypeMap = new Dictionary<string, Enum>()
        {
            { "Circular Load", AreaLoad.AreaLoadType.Circle },
            { "Rectangular Load", AreaLoad.AreaLoadType.Rectangle },
            { "Single Boundary", AreaLoad.AreaLoadType.AreaSpecificLoad },
            { "Ring Load", AreaLoad.AreaLoadType.Ring },
            { "Tube Load", AreaLoad.AreaLoadType.Tube },
            { "All Boundaries", AreaLoad.AreaLoadType.AllBoundariesLoad }
        };

        /// <summary>
        /// Keys are property names, so the strings must match the property names exactly; any other
        /// property gets null.
        /// </summary>
        public override IReadOnlyDictionary<string, Enum> EnumConverter(string propertyName)
        {
            if (propertyName == "Type")
            {
                return areaLoadTypeMap;
            }
            else if (propertyName == "LoadType")
            {
                return areaPressureLoadTypeMap;
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Visibility follows the wrapped load's shape and pressure kind, not any pending template,
        /// so a staged LoadType change does not swap the pressure rows until mOriginal itself
        /// changes.
        /// </summary>
        public override bool Visible(string propertyName, string categoryName)
        {
            switch (propertyName)
            {
                case "InspectorW":
                    return mOriginal.PressureLoadType == AreaLoad.PressureType.Uniform;
                case "InspectorWStart":
                case "InspectorWEnd":
                case "InspectorXStart":
                case "InspectorXEnd":
                    // Non-uniform pressure shows the start and end pressures and their coordinates
                    // instead of the single uniform value.
                    return mOriginal.PressureLoadType != AreaLoad.PressureType.Uniform;

                case "Radius":
                    // Only round shapes have a radius.
                    return mOriginal.Type == AreaLoad.AreaLoadType.Circle || mOriginal.Type == AreaLoad.AreaLoadType.Ring;

                case "Width":
                case "Height":
                    // Tubes use Width and Height plus Thickness, while rings use Radius plus
                    // Thickness.
                    return mOriginal.Type == AreaLoad.AreaLoadType.Rectangle || mOriginal.Type == AreaLoad.AreaLoadType.Tube;

                case "CenterX":
                case "CenterY":
                case "Top":
                case "Bottom":
                case "Left":
                case "Right":
                    // Boundary-based loads have no center or edges to show; every other shape
                    // shows all six location rows.
                    return mOriginal.Type != AreaLoad.AreaLoadType.AllBoundariesLoad &&
                        mOriginal.Type != AreaLoad.AreaLoadType.AreaSpecificLoad;

                case "Thickness":
                    return mOriginal.Type == AreaLoad.AreaLoadType.Ring || mOriginal.Type == AreaLoad.AreaLoadType.Tube;

                case "InspectorOverturningMomentX":
                case "InspectorOverturningMomentY":
                case "LoadResultant":
                case "LoadArea":
                    return true;
                case "Type":
                case "LoadType":
                    return true;
            }

            // Reached only for a name with no case above; the assertion fails, and the base class
            // then decides.
            Debugging.AssertCondition(false, "propert in UIAreaLoad");

            return base.Visible(propertyName, categoryName);
        }
    }
}
