using System;
using System.Linq;
using System.Xml.Linq;
using IXRARIX.Core.Utility;
using IXRARIX.Data.Shapes.Database.Builders;

namespace IXRARIX.Data.Shapes.Database
{
    /// <summary>
    /// Rolled i shape.
    /// </summary>
    [System.ComponentModel.DisplayName("I Shape")]
    [ShapeImage("RolledIShape.png", "RolledIShape.png")]
    public class DB_IShape : DB_BaseDesign, IRolledIShape, I_IShape, ICrossSectionProperties, IAnalysisBlob
    {
        /// <summary>
        /// Gets the parametric shape.
        /// </summary>
        /// <value>
        /// The parametric shape.
        /// </value>
        private readonly Parametric.RolledIShape mParametricShape;

        /// <summary>
        /// Gets the embedded/default shape.
        /// </summary>
        /// <value>
        /// The default shape.
        /// </value>
        private static readonly Lazy<DB_IShape> mDefault = new(() => new DB_IShapeBuilder().ToIShape().Item);

        /// <summary>
        /// Backing fields for values the parametric shape does not expose; they are fixed for the
        /// life of the instance.
        /// </summary>
        private readonly double mFlangeThickness;
        private readonly double? mWno;
        private readonly double? mSwMax;
        private readonly double mKdes;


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
        public static DB_IShape Default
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
            return new DB_IShapeBuilder(this);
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

        /// <inheritdoc/>
        public double FlangeThickness => mFlangeThickness;

        /// <inheritdoc/>
        public double WebThickness => mParametricShape.WebThickness;

        /// <inheritdoc/>
        public double FlangeCenterThickness => mParametricShape.FlangeCenterThickness;

        /// <inheritdoc/>
        public double FlangeEdgeThickness => mParametricShape.FlangeEdgeThickness;

        /// <inheritdoc/>
        public double CenterFillet => mParametricShape.CenterFillet;

        /// <inheritdoc/>
        public double EdgeFillet => mParametricShape.EdgeFillet;

        /// <inheritdoc/>
        public double? Wno => mWno;

        /// <inheritdoc/>
        public double? SwMax => mSwMax;

        /// <inheritdoc/>
        public double Kdes => mKdes;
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
            // Returns the first failure: base checks, then dimensions, then the I-shape rules
            // below.
            string retVal = base.IsValid();

            if (retVal == null)
            {
                retVal = mParametricShape.ValidateDimensions();
                if (retVal == null)
                {
                    //Custom validation


                    if (this.Kdes < mParametricShape.FlangeCenterThickness)
                    {
                        // Kdes equal to the flange center thickness passes.
                        return "Kdes cannot be less than flange center thickness";
                    }
                    if (this.Wno != null)
                    {
                        // Zero fails as well as negative values; null skips the check.
                        if (this.Wno <= 0)
                        {
                            return "Wno cannot be negative";
                        }
                    }
                    if (this.SwMax != null)
                    {
                        // Zero fails as well as negative values; null skips the check.
                        if(this.SwMax <= 0)
                        {
                            return "Swmax mcannot be negative";
                        }
                    }

                    // Center and edge may be given in either order, so the bounds use Min and Max.
                    double flgMin = Math.Min(mParametricShape.FlangeCenterThickness, mParametricShape.FlangeEdgeThickness);
                    double flgMax = Math.Max(mParametricShape.FlangeCenterThickness, mParametricShape.FlangeEdgeThickness);
                    // Both bounds are widened by the tolerance. Example: edge 0.4, center 0.6,
                    // tolerance 0.001 accepts 0.399 to 0.601.
                    if (FlangeThickness > flgMax + DoubleUtility.Tolerance ||
                        FlangeThickness < flgMin - DoubleUtility.Tolerance
                        )
                    {
                        return "FlangeThickness must be between max and min thicknesses";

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

            DB_IShape iShape = shape as DB_IShape;
            if (iShape == null)
            {
                return false;
            } //If

            // Two nulls match; a null on one side only does not.
            if (this.Wno.HasValue != iShape.Wno.HasValue)
            {
                return false;
            }
            if (this.Wno.HasValue)
            {
                // Reached only when both sides hold values.
                if (!DoubleUtility.Equals(this.Wno, iShape.Wno))
                {
                    return false;
                }
            }

            if (this.SwMax.HasValue != iShape.SwMax.HasValue)
            {
                return false;
            }
            if (this.SwMax.HasValue)
            {
                if (!DoubleUtility.Equals(this.SwMax, iShape.SwMax))
                {
                    return false;
                }
            }

            if (!DoubleUtility.Equals(this.Kdes, iShape.Kdes))
            {
                return false;
            }

            if (!DoubleUtility.Equals(this.FlangeThickness, iShape.FlangeThickness))
            {
                return false;
            }

            // Web thickness and the center and edge thicknesses are compared through the
            // parametric shape.
            if (!mParametricShape.IsSameShape(iShape.mParametricShape))
            { 
                return false; 
            }

            return true;

        } //IsSameShape

        #endregion

        #endregion

        #region InitSettings

        /// <summary>
        /// Initializes a new instance of the <see cref="DB_IShape" /> class.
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
        /// <param name="webThickness">The web thickness.</param>
        /// <param name="flangeThickness">The average flange thickness.</param>
        /// <param name="flgCenterThickness">The center x-axis thickness.</param>
        /// <param name="flgEdgeThickness">The edge x-axis thickness.</param>
        /// <param name="kdes">The allowance for centerline offset of bolt holes.</param>
        public DB_IShape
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
            double webThickness, 
            double flangeThickness, 
            double flgCenterThickness,
            double flgEdgeThickness,
            double kdes)
                : base(name, isCustom, database, dbCategory, defaultMaterial, sa1, sa2, depth)
        {
            // Both fillet radii are taken as zero. The shape must be assigned before IsValid runs.
            this.mParametricShape = new Parametric.RolledIShape(depth, width, webThickness, flgCenterThickness, flgEdgeThickness, 0, 0);
            // Set before validation, which checks the flange thickness against the center and edge
            // values and checks Kdes.
            this.mFlangeThickness = flangeThickness;
            this.mKdes = kdes;

            //Validate The Shape - Throw if Invalid
            string validationMessage = this.IsValid();
            if (validationMessage != null)
            {
                // Construction fails on any validation message.
                throw new Core.Utility.IXRARIXException(validationMessage);
            }

        }

        /// <summary>
        /// A library I shape: its published section properties and the dimensions of its outline.
        /// </summary>
        public DB_IShape(string name, bool isCustom, string database, string dbCategory, string defaultMaterial, double a, double ix, double iy, double j, double sa1, double sa2,
            double width, double depth, double cw, double flangeThickness, double webThickness, double zx, double zy, double kdes, double? wno, double? swmax,
            double flangeCenterThickness, double flangeEdgeThickness, double centerFillet, double edgeFillet)
                : base(name, isCustom, database, dbCategory, defaultMaterial, a, Math.Max(ix, iy), Math.Min(ix, iy), j, iy <= ix ? 0 : Math.PI / 2, cw, sa1, sa2, ix, iy, zx, zy)
        {
            this.mParametricShape = new Parametric.RolledIShape(depth, width, webThickness, flangeCenterThickness, flangeEdgeThickness, centerFillet, edgeFillet);
            this.mFlangeThickness = flangeThickness;
            this.mKdes = kdes;
            this.mWno = wno;
            this.mSwMax = swmax;

            string validationMessage = this.IsValid();
            if (validationMessage != null)
                throw new Core.Utility.IXRARIXException(validationMessage);
        }

        #endregion
    }
} //Namespace
