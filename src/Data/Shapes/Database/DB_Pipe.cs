using System;
using System.Xml.Linq;
using IXRARIX.Core.Utility;
using IXRARIX.Data.Shapes.Database.Builders;

namespace IXRARIX.Data.Shapes.Database
{
    /// <summary>
    /// Pipe shape.
    /// </summary>
    [System.ComponentModel.DisplayName("Pipe")]
    [ShapeImage("PipeShape.png", "PipeShape.png")]
    public class DB_Pipe : DB_BaseDesign, IPipe, ICrossSectionProperties, IAnalysisBlob
    {
        /// <summary>
        /// Gets the parametric shape.
        /// </summary>
        /// <value>
        /// The parametric shape.
        /// </value>
        private readonly Parametric.PipeShape mParametricShape;

        /// <summary>
        /// Gets the embedded/default shape.
        /// </summary>
        /// <value>
        /// The default shape.
        /// </value>
        private static readonly Lazy<DB_Pipe> mDefault = new(() => new DB_PipeBuilder().ToPipe().Item);


        /// <summary>
        /// Gets the base shape.
        /// </summary>
        /// <value>
        /// The shape of the custom base.
        /// </value>
        protected override Parametric.BaseParametricShape BaseShape
        {
            get
            {
                // Base-class members read geometry through this property.
                return mParametricShape;
            }
        }

        /// <summary>
        /// Gets the default shape.
        /// </summary>
        /// <value>
        /// The default.
        /// </value>
        public static DB_Pipe Default
        {
            get
            {
                // Shared lazily built instance; ToBuilder gives a copy.
                return mDefault.Value;
            }
        }


        #region Constructors & Builder

        /// <summary>
        /// Get a builder to make a deep copy (clone) of this shape.
        /// </summary>
        /// <returns>A builder instance.</returns>
        public override DB_BaseBuilder ToBuilder()
        {
            // Copying goes through the builder, which starts from this pipe.
            return new DB_PipeBuilder(this);
        }
        #endregion

        #region Properties

        /// <summary>
        /// Gets the cross-sectional area.
        /// </summary>
        /// <value>
        /// The area.
        /// </value>
        public override double Area => mParametricShape.Area;

        /// <summary>
        /// Gets the major axis moment of inertia about the centroidal axis.
        /// </summary>
        /// <value>
        /// The moment of inertia about the X-axis.
        /// </value>
        public override double I1 => mParametricShape.I1;

        /// <summary>
        /// Gets the minor-axis moment of interia.
        /// </summary>
        /// <value>
        /// The minor-axis moment of interia.
        /// </value>
        public override double I2 => I1;

        /// <summary>
        /// Gets the Saint Venant torsional constant.
        /// St. Venant's Torsional Constant.
        /// If not designed for torsion, the Torsional Constant is null.
        /// </summary>
        /// <value>
        /// The Saint Venant torsional constant.
        /// </value>
        public override double? J => mParametricShape.J;

        /// <summary>
        /// Gets the moment of inertia about the centroidal X-axis.
        /// </summary>
        /// <value> the moment of inertia about the X-axis.</value>
        public override double Ix => I1;

        /// <summary>
        /// Gets the moment of inertia about the centroidal Y-axis.
        /// </summary>
        /// <value>
        /// The moment of inertia about the Y-axis.
        /// </value>
        /// <preliminary/>
        public override double Iy => I1;

        /// <summary>
        /// Gets the Section Modulus about the Strong Axis.
        /// </summary>
        /// <value>
        /// The section modulus Zx.
        /// </value>
        /// <preliminary/>
        public override double Zx => mParametricShape.Zx;

        /// <summary>
        /// Gets the Section Modulus about the Weak Axis.
        /// </summary>
        /// <value>
        /// The section modulus Zy.
        /// </value>
        /// <preliminary/>
        public override double Zy => mParametricShape.Zy;

        /// <inheritdoc/>
        public double Thickness => mParametricShape.Thickness;

        /// <inheritdoc/>
        public double OuterDiameter => mParametricShape.OuterDiameter;

        /// <inheritdoc/>
        public double InnerDiameter => mParametricShape.InnerDiameter;

        /// <inheritdoc/>
        public double C => mParametricShape.C;

        /// <inheritdoc/>
        public double D_t => mParametricShape.D_t;
        #endregion

        #region Methods

        #region Validate

        /// <summary>
        /// Determines whether shape is valid.
        /// </summary>
        /// <returns>
        /// The message or null if valid.
        /// </returns>
        public override string IsValid()
        {
            string retVal = base.IsValid();

            if (retVal == null)
            {
                retVal = mParametricShape.ValidateDimensions();
                if (retVal == null)
                {
                    //Custom validation
                    if (this.C <= 0)
                    {
                        // Zero fails as well as negative values.
                        return "C must be positive";
                    }

                    // A wall of half the outer diameter or more would leave no bore. Example: OD
                    // 4.0 allows any thickness below 2.0, and 2.0 itself fails.
                    if (this.Thickness >= (this.OuterDiameter /2))
                    {
                        return "Thickness must be less than half the outer diameter";

                    }
                }
            }
            return retVal;

        }
        #endregion

        #region IEquatable & IClonable

        /// <summary>
        /// Determines whether the specified <see cref="object" />, is equal to this instance.
        /// </summary>
        /// <param name="shape">The shape.</param>
        /// <returns>
        ///   <c>true</c> if the specified <see cref="object" /> is equal to this
        /// instance; otherwise, <c>false</c>.
        /// </returns>
        public override bool IsSameShape(DB_Base shape)
        {
            if (!base.IsSameShape(shape))
            {
                return false;
            }

            // Null or non-pipe shapes never match.
            DB_Pipe pipe = shape as DB_Pipe;
            if (pipe == null)
            {
                return false;
            } //If

            if (!mParametricShape.IsSameShape(pipe.mParametricShape))
            { 
                return false; 
            }

            return true;
        } //IsSameShape

        #endregion

        #endregion

        #region InitSettings

        /// <summary>
        /// Initializes a new instance of the <see cref="DB_Pipe" /> class.
        /// </summary>
        /// <param name="name">The shape name.</param>
        /// <param name="isCustom">True for custom shapes.</param>
        /// <param name="database">The source database.</param>
        /// <param name="dbCategory">The source category.</param>
        /// <param name="defaultMaterial">The default material.</param>
        /// <param name="sa1">Start alignment X position.</param>
        /// <param name="sa2">Start alignment Y position.</param>
        /// <param name="depth">The overall Depth.</param>
        /// <param name="thickness">The wall thickness.</param>
        /// <param name="outerDiameter">The outer diameter of the pipe.</param>
        public DB_Pipe
        (
            string name, 
            bool isCustom, 
            string database, 
            string dbCategory, 
            string defaultMaterial, 
            double sa1, 
            double sa2, 
            double depth,
            double thickness, 
            double outerDiameter)
                : base(name, isCustom, database, dbCategory, defaultMaterial, sa1, sa2, depth)
        {
            // Depth is not passed here; the geometry comes from thickness and outer diameter only.
            // The shape must exist before IsValid runs.
            this.mParametricShape = new Parametric.PipeShape(
                outsideDiameter: outerDiameter,
                insideDiameter: outerDiameter - 2 * thickness);

            //Validate The Shape - Throw if Invalid
            string validationMessage = this.IsValid();
            // Construction fails on any validation message.
            if (validationMessage != null)
            {
                throw new Core.Utility.IXRARIXException(validationMessage);
            }

        }

        /// <summary>
        /// A pipe from its wall thickness and outer diameter, which is also its depth.
        /// </summary>
        public DB_Pipe(string name, bool isCustom, string database, string dbCategory, string defaultMaterial, double sa1, double sa2, double thickness, double outerDiameter)
            : this(name, isCustom, database, dbCategory, defaultMaterial, sa1, sa2, outerDiameter, thickness, outerDiameter)
        {
        }

        #endregion
    }
} //Namespace
