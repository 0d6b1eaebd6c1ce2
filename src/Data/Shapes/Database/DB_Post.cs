using System;
using IXRARIX.Core.Utility;
using IXRARIX.Data.Shapes.Database.Builders;

namespace IXRARIX.Data.Shapes.Database
{
    /// <summary>
    /// Post shape.
    /// Typically based on standard end-cap diameters.
    /// </summary>
    [System.ComponentModel.DisplayName("Post")]
    public class DB_Post : DB_Circle
    {
        /// <summary>
        /// Gets the default shape.
        /// </summary>
        /// <value>
        /// The default.
        /// </value>
        private static readonly Lazy<DB_Post> mDefault = new(() => new DB_PostBuilder().ToPost().Item);

        /// <summary>
        /// Gets the default shape.
        /// </summary>
        /// <value>
        /// The default.
        /// </value>
        public static DB_Post Default
        {
            get
            {
                // Shared lazily built instance; ToBuilder gives a copy.
                return mDefault.Value;
            }
        }

        /// <summary>
        /// Cross-Sectional post properties.
        /// </summary>
        /// <param name="name"></param>
        /// <param name="isCustom"></param>
        /// <param name="database"></param>
        /// <param name="dbCategory"></param>
        /// <param name="defaultMaterial"></param>
        /// <param name="sa1"></param>
        /// <param name="sa2"></param>
        /// <param name="diameter"></param>
        /// <param name="nominalDiameter"></param>
        public DB_Post(string name, bool isCustom, string database, string dbCategory,
            string defaultMaterial, double sa1, double sa2, double diameter, double nominalDiameter)
            : base(name, isCustom, database, dbCategory, defaultMaterial, sa1, sa2, diameter)
        {
            // Must be set before this IsValid call. The base constructor has already run the
            // override while this value was still 0, which passes the check because only negative
            // values fail.
            this.NominalDiameter = nominalDiameter;
            var v = IsValid();
            if (v != null) { throw new Core.Utility.IXRARIXException(v); }
        }


        #region Constructors & Builder

        /// <summary>
        /// Get a builder to make a deep copy (clone) of this shape.
        /// </summary>
        /// <returns>A builder instance.</returns>
        public override DB_BaseBuilder ToBuilder()
        {
            // Copying goes through the builder, which starts from this post.
            return new DB_PostBuilder(this);
        }
        #endregion

        #region Properties

        /// <summary>
        /// Gets the nominal diameter, where the Diameter is defined in the shape name.
        /// If the shape represents unrolled post when the Diameter and NominalDiameter
        /// are equal.
        /// </summary>
        /// <value>
        /// The diameter of the circle.
        /// </value>
        [System.ComponentModel.Category("Dimensions")]
        [System.ComponentModel.DisplayName("Nominal Diameter")]
        [System.ComponentModel.Description("Diameter designated in shape name, length units.")]
        public double NominalDiameter { get; }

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
                //Custom validation
                if (this.NominalDiameter < 0)
                {
                    // Zero passes; only negative values fail.
                    return "Nominal diameter must be positive";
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

            // The circle comparison accepts any circle subclass, so this type test is what stops a
            // post from matching a plain circle.
            DB_Post dbPost = shape as DB_Post;
            if (dbPost == null)
            {
                return false;
            } //If

            // DoubleUtility.Equals is used rather than ==, so small rounding differences do not
            // break a match.
            if (!DoubleUtility.Equals(this.NominalDiameter, dbPost.NominalDiameter))
            {
                return false;
            }
            return true;

        } //IsSameShape

        #endregion

        #endregion
    }
} //Namespace
