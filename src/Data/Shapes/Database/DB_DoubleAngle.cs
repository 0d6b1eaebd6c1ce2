using System;
using System.Xml.Linq;
using IXRARIX.Core.Utility;
using IXRARIX.Data.Shapes.Database.Builders;

namespace IXRARIX.Data.Shapes.Database
{
    /// <summary>
    /// Rolled double angle shape.
    /// </summary>
    [System.ComponentModel.DisplayName("Double Angle")]
    [ShapeImage("RolledDoubleAngleShape.png", "RolledDoubleAngleShape.png")]
    public class DB_DoubleAngle : DB_BaseDesign, IRolledDoubleAngle, IDoubleAngle, ICrossSectionProperties, IAnalysisBlob
    {
        /// <summary>
        /// Assigned only in the constructor; thickness, spacing and fillets come from it.
        /// </summary>
        private Parametric.RolledDoubleAngleShape mParametricShape;
        /// <summary>
        /// Gets the embedded/default shape.
        /// </summary>
        /// <value>
        /// The default shape.
        /// </value>
        private static readonly Lazy<DB_DoubleAngle> mDefault = new(() => new DB_DoubleAngleBuilder().ToDoubleAngle().Item);

        /// <summary>
        /// Backing fields for the centroid and shear center along Y.
        /// </summary>
        private readonly double mCentroidY;
        private readonly double? mShearCenterY;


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
        public static DB_DoubleAngle Default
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
            return new DB_DoubleAngleBuilder(this);
        }
        #endregion

        #region Properties


        /// <summary>
        /// Gets the principal angle.
        /// </summary>
        /// <value>
        /// The principal angle.
        /// </value>
        public override double PrincipalAngle 
        {
            get
            { 
                // Y is taken as principal only when Iy is strictly larger than Ix.
                return Iy <= Ix ? 0 : (Math.PI / 2.0);
            }
        }

        /// <summary>
        /// Gets the centroid y coordinate.
        /// </summary>
        /// <value>
        /// The y-coordinate of the centroid.
        /// </value>
        public override double CentroidY => mCentroidY;

        /// <summary>
        /// Gets the Y shear center of the shape.
        /// </summary>
        /// <value>
        /// The Y shear center.
        /// </value>
        public override double? ShearCenterY => mShearCenterY;

        /// <inheritdoc/>
        public double Thickness => mParametricShape.Thickness;

        /// <inheritdoc/>
        public double Spacing => mParametricShape.Spacing;

        /// <inheritdoc/>
        public double CenterFillet => mParametricShape.CenterFillet;

        /// <inheritdoc/>
        public double EdgeFillet => mParametricShape.EdgeFillet;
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
            // Returns the first failure: base checks, then the parametric dimensions. No further
            // rules apply to double angles.
            string retVal = base.IsValid();

            if (retVal == null)
            {
                retVal = mParametricShape.ValidateDimensions();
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

            // Null or another type is never the same shape.
            DB_DoubleAngle doubleAngle = shape as DB_DoubleAngle;
            if (doubleAngle == null)
            {
                return false;
            } //If

            // Thickness, width and spacing all live in the parametric shape, so this single call
            // covers them.
            if (!mParametricShape.IsSameShape(doubleAngle.mParametricShape))
            { 
                return false; 
            }

            return true;

        } //IsSameShape

        #endregion

        #endregion

        #region InitSettings

        /// <summary>
        /// Initializes a new instance of the <see cref="DB_DoubleAngle" /> class.
        /// </summary>
        /// <param name="name">The shape name.</param>
        /// <param name="isCustom">True for custom shapes.</param>
        /// <param name="database">The source database.</param>
        /// <param name="dbCategory">The source category.</param>
        /// <param name="defaultMaterial">The default material.</param>
        /// <param name="sa1">Start alignment X position.</param>
        /// <param name="sa2">Start alignment Y position.</param>
        /// <param name="depth">The overall Depth.</param>
        /// <param name="width">The overall width.</param>
        /// <param name="thickness">The leg thickness.</param>
        /// <param name="spacing">The spacing used in built-up assemblies.</param>
        public DB_DoubleAngle
        (
            string name, 
            bool isCustom, 
            string database, 
            string dbCategory, 
            string defaultMaterial, 
            double sa1, 
            double sa2, 
            double depth,
            double width, 
            double thickness, 
            double spacing)
                : base(name, isCustom, database, dbCategory, defaultMaterial, sa1, sa2, depth)
        {
            // Both fillet radii are taken as zero.
            this.mParametricShape = new Parametric.RolledDoubleAngleShape(depth, width, thickness, 0, 0, spacing);
            this.mCentroidY = mParametricShape.CentroidY;
            this.mShearCenterY = -mCentroidY + thickness / 2;

            //Validate The Shape - Throw if Invalid
            string validationMessage = this.IsValid();
            // Construction fails on any validation message.
            if (validationMessage != null)
            {
                throw new Core.Utility.IXRARIXException(validationMessage);
            }

        }

        /// <summary>
        /// A library double angle: its published section properties and the dimensions of its
        /// outline. The shear centre lies where the horizontal legs meet, half a thickness above
        /// the heel.
        /// </summary>
        public DB_DoubleAngle(string name, bool isCustom, string database, string dbCategory, string defaultMaterial, double a, double ix, double iy, double j, double sa1, double sa2,
            double width, double depth, double centroidY, double cw, double ro, double zx, double zy, double thickness, double spacing, double centerFillet, double edgeFillet)
                : base(name, isCustom, database, dbCategory, defaultMaterial, a, Math.Max(ix, iy), Math.Min(ix, iy), j, iy <= ix ? 0 : Math.PI / 2, cw, sa1, sa2, ix, iy, zx, zy)
        {
            this.mParametricShape = new Parametric.RolledDoubleAngleShape(depth, width, thickness, centerFillet, edgeFillet, spacing);
            this.mCentroidY = centroidY;
            this.mShearCenterY = -centroidY + thickness / 2;

            string validationMessage = this.IsValid();
            if (validationMessage != null)
                throw new Core.Utility.IXRARIXException(validationMessage);
        }

        #endregion
    }
} //Namespace
