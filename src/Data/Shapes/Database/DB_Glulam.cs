using System;
using System.Xml.Linq;
using IXRARIX.Core.Utility;
using IXRARIX.Data.Shapes.Database.Builders;

namespace IXRARIX.Data.Shapes.Database
{
    /// <summary>
    /// Glulam shape.
    /// </summary>
    [System.ComponentModel.DisplayName("Glulam")]
    public class DB_Glulam : DB_Rectangle
    {
        /// <summary>
        /// Gets the default shape.
        /// </summary>
        /// <value>
        /// The default.
        /// </value>
        private static readonly Lazy<DB_Glulam> mDefault = new(() => new DB_GlulamBuilder().ToGlulam().Item);

        /// <summary>
        /// Set after the base constructor has returned, so the base validation runs while this is
        /// still 0.
        /// </summary>
        private readonly int mLaminations;

        /// <summary>
        /// Gets the default shape.
        /// </summary>
        /// <value>
        /// The default.
        /// </value>
        public static DB_Glulam Default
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
            return new DB_GlulamBuilder(this);
        }
        #endregion

        #region Properties

        /// <summary>
        /// Gets the laminations.
        /// </summary>
        /// <value>
        /// The laminations.
        /// </value>
        [System.ComponentModel.DisplayName("laminations")]
        [System.ComponentModel.Description("Number of laminations")]
        [System.ComponentModel.Category("Dimensions")]
        public int Laminations => mLaminations;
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
            // The rectangle checks run first; the lamination rule is reached only when they pass.
            string retVal = base.IsValid();

            if (retVal == null)
            {
                //Custom validation
                if (this.Laminations < 0)
                {
                    // Zero laminations pass; only negative counts fail.
                    return "Laminations must be positive";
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

            // Null or non-glulam shapes never match, even when the rectangle data matches.
            DB_Glulam dbGlulam = shape as DB_Glulam;
            if (dbGlulam == null)
            {
                return false;
            } //If

            // The count is an int, so the comparison is exact with no tolerance.
            if (this.Laminations != dbGlulam.Laminations)
            {
                return false;
            }
            return true;

        } //IsSameShape

        #endregion

        #endregion

        #region InitSettings

        /// <summary>
        /// Initializes a new instance of the <see cref="DB_Glulam" /> class.
        /// </summary>
        /// <param name="name">The shape name.</param>
        /// <param name="isCustom">True for custom shapes.</param>
        /// <param name="database">The source database.</param>
        /// <param name="dbCategory">The source category.</param>
        /// <param name="defaultMaterial">The default material.</param>
        /// <param name="sa1">Start alignment X position.</param>
        /// <param name="sa2">Start alignment Y position.</param>
        /// <param name="depth">The overall Depth.</param>
        /// <param name="width">The width.</param>
        /// <param name="laminations">The laminations.</param>
        public DB_Glulam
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
            int laminations)
                : base(name, isCustom, database, dbCategory, defaultMaterial, sa1, sa2, depth, width)
        {
            // Must be assigned before the IsValid call below, which reads Laminations.
            this.mLaminations = laminations;

            //Validate The Shape - Throw if Invalid
            string validationMessage = this.IsValid();
            // Validation runs again here, now with Laminations set, and throws on any message.
            if (validationMessage != null)
            {
                throw new Core.Utility.IXRARIXException(validationMessage);
            }

        }

        public DB_Glulam(string name, bool isCustom, string database, string dbCategory, string defaultMaterial, double width, double depth, double j, double? cw, double sa1, double sa2, int laminations)
            : base(name, isCustom, database, dbCategory, defaultMaterial, width, depth, j, cw, sa1, sa2)
        {
            this.mLaminations = laminations;

            string validationMessage = this.IsValid();
            if (validationMessage != null)
                throw new Core.Utility.IXRARIXException(validationMessage);
        }

        #endregion
    }
} //Namespace
