using System;
using System.Xml.Linq;
using IXRARIX.Core.Utility;
using IXRARIX.Data.Shapes.Database.Builders;

namespace IXRARIX.Data.Shapes.Database
{
    /// <summary>
    /// Generic circle shape.
    /// </summary>
    [System.ComponentModel.DisplayName("Circle")]
    [ShapeImage("CircleShape.png", "CircleShape.png")]
    public class DB_Circle : DB_BaseDesign, ICircle, ICrossSectionProperties, IAnalysisBlob
    {
        /// <summary>
        /// Assigned only in the constructor; Diameter, Ix and J all come from this shape.
        /// </summary>
        private Parametric.CircleShape mParametricShape;
        /// <summary>
        /// Gets the embedded/default shape.
        /// </summary>
        /// <value>
        /// The default shape.
        /// </value>
        private static readonly Lazy<DB_Circle> mDefault = new(() => new DB_CircleBuilder().ToCircle().Item);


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
                // Base-class geometry reads go through this property.
                return mParametricShape;
            }
        }

        /// <summary>
        /// Gets the default shape.
        /// </summary>
        /// <value>
        /// The default.
        /// </value>
        public static DB_Circle Default
        {
            get
            {
                // Shared lazily built instance; use ToBuilder to get a copy that can be changed.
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
            return new DB_CircleBuilder(this);
        }
        #endregion

        #region Properties

        /// <inheritdoc/>
        public double Diameter => mParametricShape.Diameter;

        /// <summary>
        /// Gets the cross-sectional area.
        /// </summary>
        /// <value>
        /// The area.
        /// </value>
        public override double Area => mParametricShape.Area;

        /// <summary>
        /// Gets the moment of inertia about the centroidal X-axis.
        /// </summary>
        /// <value>The moment of inertia about the X-axis.</value>
        public override double Ix => mParametricShape.Ix;

        /// <summary>
        /// Gets the moment of inertia about the centroidal y-axis.
        /// </summary>
        /// <value>
        /// The moment of inertia about the Y-axis.
        /// </value>
        public override double Iy => Ix;

        /// <summary>
        /// Gets the minor-axis moment of interia.
        /// </summary>
        /// <value>
        /// The minor-axis moment of interia.
        /// </value>
        public override double I1 => Ix;

        /// <summary>
        /// Gets the major-axis moment of interia.
        /// </summary>
        /// <value>
        /// The major-axis moment of interia.
        /// </value>
        public override double I2 => Ix;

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
        public override double Zy => Zx;
        #endregion

        #region Methods

        #region Validate

        /// <summary>
        /// Validates the dimensions as a circle shape.
        /// </summary>
        /// <returns>The message or null if valid.</returns>
        private string CircleIsValid()
        {
            // The null-coalescing operator stops at the first message, so the dimensions are
            // checked only after the base passes.
            return base.IsValid()
                ?? this.mParametricShape.ValidateDimensions();
        }

        /// <summary>
        /// Determines whether shape is valid.
        /// </summary>
        /// <returns>
        /// The message or null if valid.
        /// </returns>
        public override string IsValid()
        {
            // Kept in a private method so this class's own check can be reached separately from an
            // override in a subclass.
            return this.CircleIsValid();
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

            // A subclass such as a post passes this type test, so derived classes must add their
            // own type check.
            DB_Circle dbCircle = shape as DB_Circle;
            if (dbCircle == null)
            {
                return false;
            } //If

            // For a circle only the diameter is held in the parametric shape, so this compares the
            // size.
            if (!mParametricShape.IsSameShape(dbCircle.mParametricShape))
            { 
                return false; 
            }

            return true;
        } //IsSameShape

        #endregion

        #endregion

        #region InitSettings

        /// <summary>
        /// Initializes a new instance of the <see cref="DB_Circle" /> class.
        /// </summary>
        /// <param name="name">The shape name.</param>
        /// <param name="isCustom">True for custom shapes.</param>
        /// <param name="database">The source database.</param>
        /// <param name="dbCategory">The source category.</param>
        /// <param name="defaultMaterial">The default material.</param>
        /// <param name="sa1">Start alignment X position.</param>
        /// <param name="sa2">Start alignment Y position.</param>
        /// <param name="depth">The overall Depth.</param>
        public DB_Circle
        (
            string name, 
            bool isCustom, 
            string database, 
            string dbCategory, 
            string defaultMaterial, 
            double sa1, 
            double sa2, 
            double depth)
                : base(name, isCustom, database, dbCategory, defaultMaterial, sa1, sa2, depth)
        {
            // The depth is used as the diameter. The shape must exist before IsValid runs.
            this.mParametricShape = new Parametric.CircleShape (
                diameter: depth);

            //Validate The Shape - Throw if Invalid
            string validationMessage = this.CircleIsValid();
            if (validationMessage != null)
            {
                throw new Core.Utility.IXRARIXException(validationMessage);
            }

        }

        #endregion
    }
} //Namespace
