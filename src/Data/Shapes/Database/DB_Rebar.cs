using System;
using IXRARIX.Core.Utility;
using IXRARIX.Data.Shapes.Database.Builders;

namespace IXRARIX.Data.Shapes.Database
{
    /// <summary>
    /// Rebar shape.
    /// </summary>
    [System.ComponentModel.DisplayName("Rebar")]
    public class DB_Rebar : DB_Circle
    {
        /// <summary>
        /// Gets the default shape.
        /// </summary>
        /// <value>
        /// The default.
        /// </value>
        private static readonly Lazy<DB_Rebar> mDefault = new(() => new DB_RebarBuilder().ToRebar().Item);

        /// <summary>
        /// Gets the default shape.
        /// </summary>
        /// <value>
        /// The default.
        /// </value>
        public static DB_Rebar Default
        {
            get
            {
                // Shared lazily built instance; ToBuilder gives a copy.
                return mDefault.Value;
            }
        }

        /// <summary>
        /// Cross-sectional shape parameters for Rebar
        /// </summary>
        /// <param name="name"></param>
        /// <param name="isCustom"></param>
        /// <param name="database"></param>
        /// <param name="dbCategory"></param>
        /// <param name="defaultMaterial"></param>
        /// <param name="sa1"></param>
        /// <param name="sa2"></param>
        /// <param name="diameter"></param>
        public DB_Rebar(string name, bool isCustom, string database, string dbCategory,
            string defaultMaterial, double sa1, double sa2, double diameter)
            : base(name, isCustom, database, dbCategory, defaultMaterial, sa1, sa2, diameter)
        {

            // The same checks as the circle, run again; this class adds no validation rules of its
            // own.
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
            // Copying goes through the builder, which starts from this rebar.
            return new DB_RebarBuilder(this);
        }
        #endregion

        #region Properties

        /// <summary>
        /// Gets the size designation/name.
        /// </summary>
        /// <value>
        /// The size designation/name. 
        /// </value>
        [System.ComponentModel.DisplayName("Bar Size")]
        [System.ComponentModel.Description("Rebar designation (size)")]
        [System.ComponentModel.Category("Dimensions")]
        public string RebarSize => Name;
        #endregion

        #region Methods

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

            // Only the type test is added here; bar size is the name, so any comparison of it is
            // left to the base.
            DB_Rebar dbRebar = shape as DB_Rebar;
            if (dbRebar == null)
            {
                return false;
            } //If

            return true;

        } //IsSameShape

        #endregion

        #endregion
    }
} //Namespace
