/*
 * Models an isosceles triangle from its height (Depth) and base width. The outline is a single
 * three-edge loop placed with the centroid at the origin, and the shape calculator works out all
 * the properties from it. Setters rebuild via SetupShape(false), and ValidateDimensions only
 * requires both sizes to exceed minDimension. Serialization stores depth then width between two
 * integer markers.
 */
using System;
using System.IO;
using IXRARIX.Core;
using IXRARIX.Core.Geometry;
using IXRARIX.Core.Interfaces;
using IXRARIX.Core.Units;
using IXRARIX.Core.Utility;
using IXRARIX.Core.Utility.Reflection;


namespace IXRARIX.Data.Shapes.Parametric
{
    [System.ComponentModel.DisplayName("Isosceles Triangle")]
    [ShapeImage("IsoscelesTriangleShape.png", "IsoscelesTriangleShape.png")]
    [System.ComponentModel.Category("Simple Parametric")]
    public class IsoscelesTriangleShape : BaseParametricShape
    {
        /// <summary>
        /// Full height from base to apex.
        /// </summary>
        private double mDepth;
        /// <summary>
        /// Full base length, centred on x = 0.
        /// </summary>
        private double mWidth;
        
        public IsoscelesTriangleShape(double depth, double width) : base("Isosceles Triangle")
        {
            mDepth = depth;
            mWidth = width;
            SetupShape(true);
        }
        public IsoscelesTriangleShape(IsoscelesTriangleShape toCopy) : base(toCopy)
        {
            mDepth = toCopy.mDepth;
            mWidth = toCopy.mWidth;
            SetupShape(true);
        }






        /// <summary>
        ///Create a default Isosceles Triangle Shape
        /// </summary>
        public IsoscelesTriangleShape() : base("Isosceles Triangle")
        {
            // The defaults give a base 5 wide and an apex 8 above it.
            mDepth = 8.0;
            mWidth = 5.0;
            SetupShape(true);
        }


        /// <summary>
        /// Create a new shape with given dimensions.
        /// </summary>
        /// <returns></returns>
        public static IXRARIX.Core.Utility.Return<IsoscelesTriangleShape> TryConstruct(double depth, double width)
        {
            return BaseParametricShape.TryConstruct(() => new IsoscelesTriangleShape(depth, width));
        }
        


        public override BaseParametricShape Clone()
        {
            return new IsoscelesTriangleShape(this);
        }

        public override string DetailedName
        {
            get
            {
                return string.Format("{0} {1} x {2}", Name,
                    Unit.show(ETUnit.LENGTH_SMALL_UNIT, mDepth, ETUnitFormat.NICE_UNIT, -1, ETShowUnit.NO_UNIT),
                    Unit.show(ETUnit.LENGTH_SMALL_UNIT, mWidth, ETUnitFormat.NICE_UNIT, -1, ETShowUnit.NO_UNIT)
                    );
            }
        }
            
        
        public override double Depth
        {
            get
            {
                return mDepth;
            }
            set
            {
                mDepth = value;
                SetupShape(false);
            }
        }

        public override double Width
        {
            get
            {
                return mWidth;
            }
            set
            {
                mWidth = value;
                SetupShape(false);
            }
        }


        
        /// <summary>
        /// Returns the message for the first dimension that fails, or null when both pass.
        /// </summary>
        public override string ValidateDimensions()
        {
            if (mDepth <= minDimension )
            {
                return "depth must be greater than zero";
            }
            if (mWidth <= minDimension )
            {
                return "width must be greater than zero";
            }
            return null;
        }


        // total depth will be depth
        protected override void SetupShapeOutline()
        {
            mOutline2 = null; mHole = null;

            double w = Width, d = Depth, d3 = d/3;
            // A triangle's centroid lies a third of its height above the base. Putting the base at
            // -d/3 and the apex at 2d/3 therefore places the centroid at the origin. Depth 8 and
            // width 5 give base corners at (±2.5, -2.667) and the apex at (0, 5.333).
            double x1 = -w / 2, y1 = -d3, x2 = w / 2, y2 = y1, x3 = 0, y3 = d - d3;

            // The edges run along the base from left to right, up to the apex, then back to the
            // start, tracing the loop counterclockwise.
            AddStraightEdge(x1, y1, x2, y2, mOutline);
            AddStraightEdge(x2, y2, x3, y3, mOutline);
            AddStraightEdge(x3, y3, x1, y1, mOutline);

        }

        protected override void CalculateProperties()
        {
            // No closed-form override is applied; the calculator's results over the outline are
            // used as they are.
            CalculatePropertiesUsingShapeCalculator();
        }


        #region File IO

        /// <summary>
        /// Write this shape to a binary stream.
        /// </summary>
        /// <param name="stream"></param>
        public override void Write(BinaryWriter stream)
        {
            // Integer markers surround depth and width. Read must take the two doubles in the same
            // order.
            stream.Write(20140923);
            base.Write(stream);

            stream.Write(mDepth);
            stream.Write(mWidth);

            stream.Write(20140923);
        }

        /// <summary>
        /// Read this shape from a binary stream written out from a previous save.
        /// </summary>
        /// <param name="stream"></param>
        public override void Read(BinaryReader stream)
        {
            // The type label and marker value pair this method with the leading marker that Write
            // emits.
            int count = ReadFile.CheckVersion(stream, "IsoscelesTriangleShape", 20140923);

            base.Read(stream);

            mDepth = stream.ReadDouble();
            mWidth = stream.ReadDouble();

            ReadFile.DoubleCheckVersion(stream, count);

            // The fields were set directly, so the outline and properties are rebuilt from the
            // loaded values.
            SetupShape(true);
        }

        #endregion File IO

        /// <summary>
        /// Returns false at the first mismatch: the base comparison, then the type, then depth and
        /// width through DoubleUtility.Equals.
        /// </summary>
        public override bool IsSameShape(BaseParametricShape shape)
        {
            if (!base.IsSameShape(shape))
            {
                return false;
            }

            IsoscelesTriangleShape its = shape as IsoscelesTriangleShape;

            if (its == null)
            {
                return false;
            }

            if (!DoubleUtility.Equals(mDepth, its.mDepth))
            {
                return false;
            }

            // Width reads the same mWidth field, so this is equivalent to comparing the fields
            // directly.
            if (!DoubleUtility.Equals(mWidth, its.Width))
            {
                return false;
            }

            return true;
        }

    }
}
