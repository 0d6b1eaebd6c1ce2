using System;
using System.Linq;
using System.Xml.Linq;
using IXRARIX.Core.Utility;
using IXRARIX.Data.Shapes.Database.Builders;

namespace IXRARIX.Data.Shapes.Database
{
    /// <summary>
    /// Rolled channel shape.
    /// </summary>
    [System.ComponentModel.DisplayName("Channel")]
    [ShapeImage("RolledChannelShape.png", "RolledChannelShape.png")]
    public class DB_Channel : DB_BaseDesign, IRolledChannel, IChannel, ICrossSectionProperties, IAnalysisBlob
    {
        /// <summary>
        /// Gets the parametric shape.
        /// </summary>
        /// <value>
        /// The parametric shape.
        /// </value>
        private readonly Parametric.RolledChannelShape mParametricShape;

        /// <summary>
        /// Gets the embedded/default shape.
        /// </summary>
        /// <value>
        /// The default shape.
        /// </value>
        private static readonly Lazy<DB_Channel> mDefault = new(() => new DB_ChannelBuilder().ToChannel().Item);

        /// <summary>
        /// Backing fields for values that the parametric shape does not expose; they stay fixed for
        /// the life of the instance.
        /// </summary>
        private readonly double mCentroidX;
        private readonly double? mShearCenterX;
        private readonly double mFlangeThickness;
        private readonly double mKdes;
        private readonly double? mWno;
        private readonly double? mSwMax;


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
                // Base-class members that need geometry read it through this property, so it must
                // return the same instance the constructor built.
                return mParametricShape;
            }
        }

        /// <summary>
        /// Gets the default shape.
        /// </summary>
        /// <value>
        /// The default.
        /// </value>
        public static DB_Channel Default
        {
            get
            {
                // Built by the builder on first access and then shared, so every caller gets the
                // same instance; callers that need to change it should go through ToBuilder.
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
            return new DB_ChannelBuilder(this);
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
                // Bending about Y is treated as principal only when Iy is strictly larger; when Ix
                // equals Iy the angle stays 0.
                return Iy <= Ix ? 0 : (Math.PI / 2.0);
            }
        }

        /// <summary>
        /// Gets the centroid x coordinate.
        /// </summary>
        /// <value>
        /// The x-coordinate of the centroid.
        /// </value>
        public override double CentroidX => mCentroidX;

        /// <summary>
        /// Gets the shear center x coordinate from the centerline of the flange.
        /// </summary>
        /// <value>
        /// The x-coordinate of the shear center.
        /// </value>
        public override double? ShearCenterX => mShearCenterX;

        /// <inheritdoc/>
        public double FlangeThickness => mFlangeThickness;

        /// <inheritdoc/>
        public double WebThickness => mParametricShape.WebThickness;

        /// <inheritdoc/>
        public double Kdes => mKdes;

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
            // Checks run in order and the first message found is returned: base checks, then the
            // parametric dimensions, then the channel rules.
            string retVal = base.IsValid();

            if (retVal == null)
            {
                retVal = mParametricShape.ValidateDimensions();
                if (retVal == null)
                {
                    //Custom validation


                    if (Kdes < this.FlangeCenterThickness)
                    {
                        // Kdes equal to the flange center thickness passes; only a smaller value
                        // fails.
                        return "Kdes cannot be less the flange center thickness";
                    }
                    if (this.Wno != null) 
                    { 
                        // Zero is rejected as well as negative values, so a stored Wno must be
                        // strictly positive; null means the value is absent and is not checked.
                        if (this.Wno <= 0)
                        {
                            return "Wno cannot be negative";
                        }
                    }
                    if (this.SwMax != null)
                    {
                        // As with Wno, zero fails and null skips the check.
                        if (this.SwMax <= 0)
                        {
                            return "Swmax cannot be negative";
                        }
                    }

                    // The center and edge thicknesses may come in either order, so the bounds are
                    // taken with Max and Min rather than assumed.
                    double flgMax = Math.Max(mParametricShape.FlangeCenterThickness, mParametricShape.FlangeEdgeThickness);
                    double flgMin = Math.Min(mParametricShape.FlangeCenterThickness, mParametricShape.FlangeEdgeThickness);
                    // Tolerance widens both bounds, so a value a hair outside the range still
                    // passes. Example: center 0.5, edge 0.3, tolerance 0.001 accepts 0.2995 to
                    // 0.5005.
                    if (FlangeThickness > flgMax + DoubleUtility.Tolerance ||
                        FlangeThickness < flgMin - DoubleUtility.Tolerance
                        )
                    {
                        return "Average flange thickness must be between max and min thickness values";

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
            // The base comparison runs first, so a false result from it ends the check before the
            // type test.
            if (!base.IsSameShape(shape))
            {
                return false;
            }

            // A shape of another type, or a null one, is never the same as this channel.
            DB_Channel channel = shape as DB_Channel;
            if (channel == null)
            {
                return false;
            } //If

            if (!DoubleUtility.Equals(this.FlangeThickness, channel.FlangeThickness))
            {
                return false;
            }

            if (!DoubleUtility.Equals(this.Kdes, channel.Kdes))
            {
                return false;
            }

            // Two nulls match; a null on one side only does not.
            if (this.Wno.HasValue != channel.Wno.HasValue)
            {
                return false;
            }
            if (this.Wno.HasValue)
            {
                // Reached only when both sides have a value, so the comparison never sees a null.
                if (!DoubleUtility.Equals(this.Wno, channel.Wno))
                {
                    return false;
                }
            }

            if (this.SwMax.HasValue != channel.SwMax.HasValue)
            {
                return false;
            }
            if (this.SwMax.HasValue)
            {
                if (!DoubleUtility.Equals(this.SwMax, channel.SwMax))
                {
                    return false;
                }
            }

            // Web thickness and fillets live only in the parametric shape, so comparing it
            // finishes the check.
            if (!mParametricShape.IsSameShape(channel.mParametricShape))
            { 
                return false; 
            }

            return true;

        } //IsSameShape

        #endregion

        #endregion

        #region InitSettings

        /// <summary>
        /// Initializes a new instance of the <see cref="DB_Channel" /> class.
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
        /// <param name="webT">The web thickness.</param>
        /// <param name="flgTK">The flange thickness.</param>
        /// <param name="flgTM">The flange center thickness.</param>
        /// <param name="flgTE">The flange edge thickness.</param>
        /// <param name="webKdes">The Kdes.</param>
        public DB_Channel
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
            double webT, 
            double flgTK, 
            double flgTM,
            double flgTE,
            double webKdes)
                : base(name, isCustom, database, dbCategory, defaultMaterial, sa1, sa2, depth)
        {
            // The parametric shape must be assigned before IsValid runs below, because validation
            // reads its thicknesses. Both fillet radii are taken as zero.
            this.mParametricShape = new Parametric.RolledChannelShape(depth, width, webT, flgTM, flgTE, 0, 0);
            // Set before validation, which compares these two fields against the flange
            // thicknesses.
            this.mFlangeThickness = flgTK;
            this.mKdes = webKdes;

            //Validate The Shape - Throw if Invalid
            string validationMessage = this.IsValid();
            if (validationMessage != null)
            {
                // Construction fails on any validation message, so an existing instance has always
                // passed IsValid.
                throw new Core.Utility.IXRARIXException(validationMessage);
            }

        }

        /// <summary>
        /// A library channel: its published section properties and the dimensions of its outline.
        /// </summary>
        public DB_Channel(string name, bool isCustom, string database, string dbCategory, string defaultMaterial, double a, double ix, double iy, double j, double sa1, double sa2,
            double scx, double width, double depth, double centroidX, double cw, double zx, double zy, double flangeThickness, double webThickness, double kdes, double? wno, double? swmax,
            double flangeCenterThickness, double flangeEdgeThickness, double centerFillet, double edgeFillet)
                : base(name, isCustom, database, dbCategory, defaultMaterial, a, Math.Max(ix, iy), Math.Min(ix, iy), j, iy > ix ? Math.PI / 2 : 0, cw, sa1, sa2, ix, iy, zx, zy)
        {
            this.mParametricShape = new Parametric.RolledChannelShape(depth, width, webThickness, flangeCenterThickness, flangeEdgeThickness, centerFillet, edgeFillet);
            this.mShearCenterX = scx;
            this.mCentroidX = centroidX;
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
