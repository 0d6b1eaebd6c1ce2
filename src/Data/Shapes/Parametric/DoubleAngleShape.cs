/*
 * Models a cross-section made of two equal L-shaped angles placed back to back with a gap between
 * their vertical legs. Its own state is the vertical leg, one horizontal leg, the thickness and
 * the gap. Each constructor, each dimension setter and Read end with SetupShape, so the base
 * class's outline and section properties follow every change. Constructors and Read pass true, and
 * setters pass false. SetupShapeOutline traces one closed six-edge loop per angle, and the shape
 * calculator works out the properties from those loops. Write and Read keep the same field order
 * between two matching integer markers.
 */
using System;
using System.IO;
using System.Collections.Generic;
using IXRARIX.Core;
using IXRARIX.Core.Geometry;
using IXRARIX.Core.Interfaces;
using IXRARIX.Core.Units;
using IXRARIX.Core.Utility;
using IXRARIX.Core.Utility.Reflection;


namespace IXRARIX.Data.Shapes.Parametric
{
    [ShapeImage("DoubleAngleShape.png", "DoubleAngleShape.png")]
    [System.ComponentModel.Category("Simple Parametric")]
    [System.ComponentModel.DisplayName("Double Angle")]
    public class DoubleAngleShape : BaseParametricShape, IDoubleAngle, ICrossSectionProperties, IAnalysisBlob
    {
        private double mVerticalLeg;
        /// <summary>
        /// Holds one angle's horizontal leg, not the full width. Width derives from it as 2 *
        /// mHorizontalLeg + mSpacing.
        /// </summary>
        private double mHorizontalLeg;
        private double mThickness;
        /// <summary>
        /// Gap between the two vertical legs. ValidateDimensions accepts zero and rejects negative
        /// values.
        /// </summary>
        private double mSpacing;

        public DoubleAngleShape(double depth, double totalWidth, double t, double spacing) : base("Double Angle")
        {
            mVerticalLeg = depth;
            // Removes the gap from the total width and splits the rest into two equal legs. For
            // example, totalWidth 8.1875 with spacing 0.1875 gives a leg of 4.0.
            mHorizontalLeg = (totalWidth - spacing) / 2;
            mThickness = t;
            mSpacing = spacing;
            SetupShape(true);
        }
        public DoubleAngleShape(DoubleAngleShape toCopy) : base(toCopy)
        {
            mVerticalLeg = toCopy.mVerticalLeg;
            mHorizontalLeg = toCopy.mHorizontalLeg;
            mThickness = toCopy.mThickness;
            mSpacing = toCopy.mSpacing;
            SetupShape(true);
        }


        /// <summary>
        /// Create a default Double Angle Shape
        /// </summary>
        public DoubleAngleShape() : base("Double Angle")
        {
            // These defaults give a total Width of 2 * 4.0 + 0.1875 = 8.1875.
            mVerticalLeg = 4;
            mHorizontalLeg = 4.0;
            mThickness = 0.25;
            mSpacing = 3.0 / 16; // 0.1875;
            SetupShape(true);
        }

        /// <summary>
        /// Create a shape with given dimensions.
        /// </summary>
        /// <returns></returns>
        public static IXRARIX.Core.Utility.Return<DoubleAngleShape> TryConstruct(double depth, double totalWidth, double t, double spacing)
        {
            // Hands the base TryConstruct a factory for the four-argument constructor. How a
            // failure is reported is left to that base method.
            return BaseParametricShape.TryConstruct(() => new DoubleAngleShape(depth, totalWidth, t, spacing));
        }
        

        public override BaseParametricShape Clone()
        {
            return new DoubleAngleShape(this);
        }

        public override string DetailedName
        {
            get
            {
                // Uses the derived total Width rather than mHorizontalLeg, so the name reads depth
                // x total width x thickness x gap. Each value is shown in small length units
                // without a unit suffix.
                return string.Format("{0} {1} x {2} x {3} x {4}", Name,
                    Unit.show(ETUnit.LENGTH_SMALL_UNIT, mVerticalLeg, ETUnitFormat.NICE_UNIT, -1, ETShowUnit.NO_UNIT),
                    Unit.show(ETUnit.LENGTH_SMALL_UNIT, Width, ETUnitFormat.NICE_UNIT, -1, ETShowUnit.NO_UNIT),
                    Unit.show(ETUnit.LENGTH_SMALL_UNIT, mThickness, ETUnitFormat.NICE_UNIT, -1, ETShowUnit.NO_UNIT),
                    Unit.show(ETUnit.LENGTH_SMALL_UNIT, mSpacing, ETUnitFormat.NICE_UNIT, -1, ETShowUnit.NO_UNIT)
                    );
            }
        }

        public double Spacing
        {
            get
            {
                return mSpacing;
            }
            // Changing the gap keeps each horizontal leg fixed, so Width changes with it. Legs of
            // 4.0 with the gap raised from 0.1875 to 0.5 move Width from 8.1875 to 8.5.
            set
            {
                mSpacing = value;
                SetupShape(false);
            }
        }
        public override double Depth
        {
            get
            {
                return mVerticalLeg;
            }
            set
            {
                mVerticalLeg = value;
                SetupShape(false);
            }
        }
        public override double Width
        {
            get
            {
                return 2 * mHorizontalLeg + mSpacing;
            }
            // Recomputes the leg from the current gap. To reach a given total with a new gap, set
            // Spacing first and Width after; the reverse order leaves Width off by the change in
            // gap.
            set
            {
                mHorizontalLeg = (value - mSpacing) / 2;
                SetupShape(false);
            }
        }



        public double Thickness
        {
            get
            {
                return mThickness;
            }
            set
            {
                mThickness = value;
                SetupShape(false);
            }
        }
        
        /// <summary>
        /// Checks run in order and return the first failing message, or null when every check
        /// passes. Each leg must exceed the thickness by more than minDimension, which keeps the
        /// inner corner coordinates x2 and y4 of the outline positive.
        /// </summary>
        public override string ValidateDimensions()
        {

            if (mVerticalLeg <= minDimension)
            {
                return "Vertical leg length must be positive.";
            }

            if (mHorizontalLeg <= minDimension)
            {
                return "Horizontal length must be positive.";
            }

            if (mThickness <= minDimension)
            {
                return "Vertical leg thickness must be positive.";
            }

            if (mHorizontalLeg <= mThickness + minDimension)
            {
                return "Horizontal leg length must be greater than vertical leg thickness.";
            }

            if (mVerticalLeg <= mThickness + minDimension)
            {
                return "Vertical leg length must be greater than horizontal leg thickness.";
            }

            if (mSpacing < 0)
            {
                return "Spacing cannot be negative.";
            }


            return null;

        }


        protected override void SetupShapeOutline()
        {
            mHole = null;
            // A fresh list holds the right angle. The left angle goes into mOutline.
            mOutline2 = new List<Arc2D>();


            // With the defaults (legs 4, t 0.25, gap 0.1875) this gives x2 3.75, x3 4, x4 4.1875,
            // x5 4.4375, x6 8.1875, and y4 3.75.
            double x1 = 0;
            double x2 = mHorizontalLeg - mThickness;
            double x3 = mHorizontalLeg;
            double x4 = x3 + mSpacing;
            double x5 = x4 + mThickness;
            double x6 = 2 * mHorizontalLeg + mSpacing;


            double y5 = mVerticalLeg;
            double y4 = y5 - mThickness;
            double y1 = 0;

            // Left angle: its top flange spans x1 to x3 between y4 and y5, and its vertical leg
            // spans x2 to x3 from y1 up to y5. Each loop ends at its own start point.
            AddStraightEdge(x1, y5, x1, y4, mOutline);
            AddStraightEdge(x1, y4, x2, y4, mOutline);
            AddStraightEdge(x2, y4, x2, y1, mOutline);
            AddStraightEdge(x2, y1, x3, y1, mOutline);
            AddStraightEdge(x3, y1, x3, y5, mOutline);
            AddStraightEdge(x3, y5, x1, y5, mOutline);

            // The right angle mirrors the left one, with its vertical leg from x4 to x5 facing the
            // left leg across the gap x3 to x4.
            AddStraightEdge(x4, y5, x4, y1, mOutline2);
            AddStraightEdge(x4, y1, x5, y1, mOutline2);
            AddStraightEdge(x5, y1, x5, y4, mOutline2);
            AddStraightEdge(x5, y4, x6, y4, mOutline2);
            AddStraightEdge(x6, y4, x6, y5, mOutline2);
            AddStraightEdge(x6, y5, x4, y5, mOutline2);



        }


        protected override void CalculateProperties()
        {
            // All properties come from the shape calculator over the two outline loops, so they
            // stay consistent with SetupShapeOutline.
            CalculatePropertiesUsingShapeCalculator();
        }


        #region File IO

        /// <summary>
        /// Write this shape to a binary stream.
        /// </summary>
        /// <param name="stream"></param>
        public override void Write(BinaryWriter stream)
        {
            // An integer marker is written both before and after the fields, so Read can check
            // that it stayed aligned with the stream.
            stream.Write(20140923);
            base.Write(stream);

            // These four doubles must be written in exactly the order Read reads them back.
            stream.Write(mVerticalLeg);
            stream.Write(mHorizontalLeg);
            stream.Write(mThickness);
            stream.Write(mSpacing);

            stream.Write(20140923);
        }

        /// <summary>
        /// Read this shape from a binary stream written out from a previous save.
        /// </summary>
        /// <param name="stream"></param>
        public override void Read(BinaryReader stream)
        {
            // The type label and leading marker value are given to CheckVersion. Its result is
            // handed to DoubleCheckVersion once all four doubles are read.
            int count = ReadFile.CheckVersion(stream, "DoubleAngle", 20140923);

            base.Read(stream);

            mVerticalLeg = stream.ReadDouble();
            mHorizontalLeg = stream.ReadDouble();
            mThickness = stream.ReadDouble();
            mSpacing = stream.ReadDouble();

            ReadFile.DoubleCheckVersion(stream, count);

            // The fields were assigned directly rather than through the setters, so this rebuilds
            // the outline and properties from the loaded values.
            SetupShape(true);
        }

        #endregion File IO


        /// <summary>
        /// Returns false at the first mismatch: the base comparison, then the type, then each of
        /// the four stored fields through DoubleUtility.Equals. Comparing mHorizontalLeg and
        /// mSpacing also covers the derived Width.
        /// </summary>
        public override bool IsSameShape(BaseParametricShape shape)
        {
            if (!base.IsSameShape(shape))
            {
                return false;
            }

            DoubleAngleShape da = shape as DoubleAngleShape;

            if (da == null)
            {
                return false;
            }

            if (!DoubleUtility.Equals(mVerticalLeg, da.mVerticalLeg))
            {
                return false;
            }

            if (!DoubleUtility.Equals(mHorizontalLeg, da.mHorizontalLeg))
            {
                return false;
            }

            if (!DoubleUtility.Equals(mThickness, da.mThickness))
            {
                return false;
            }

            if (!DoubleUtility.Equals(mSpacing, da.mSpacing))
            {
                return false;
            }

            return true;
        }

    }



}
