/*
 * Presents an aluminum material-override record as eight pairs of grid properties, each pairing an
 * on/off flag with a stress value for tensile, yield, compression and shear strength and their
 * heat-affected counterparts. A flag reads as on exactly when the record's nullable field has a
 * value. Turning a flag on seeds a starting value, and turning it off clears the field to null.
 * Every edit calls the record's With method and keeps the returned record, so AMO is the only
 * state and reflects the latest edit.
 */
using IXRARIX.Core.Units;
using IXRARIX.Core.Utility;
using IXRARIX.Core.Utility.Reflection;
using IXRARIX.Data;
using System.ComponentModel;

namespace IXRARIX.Design.Members.Aluminum
{
    public class UIAluminumMaterialOverrides : UIObject
    {
        #region Fields
        /// <summary>
        /// Sole state of the wrapper, which every property reads and writes through; the getters
        /// dereference it without a null check, so it must be set before any property is read.
        /// </summary>
        private AluminumMaterialOverrides mAMO;
        #endregion
        #region Properties
        /// <summary>
        /// Hidden from the property grid so that only the flag and value pairs show; the private
        /// setter keeps replacement within ResetTemplate and the property setters.
        /// </summary>
        [Browsable(false)]
        public AluminumMaterialOverrides AMO
        {
            get
            {
                return mAMO;
            }
            private set
            {
                mAMO = value;
            }
        }
        #endregion
        #region Constructors
        public UIAluminumMaterialOverrides(AluminumMaterialOverrides amo)
        {
            ResetTemplate(amo);
        }
        #endregion
        #region Methods
        /// <summary>
        /// Swaps the wrapped record without rebuilding the wrapper, and the constructor uses it
        /// too, so both paths set state the same way; callers read AMO afterwards to get the record
        /// with later edits applied.
        /// </summary>
        internal void ResetTemplate(AluminumMaterialOverrides amo)
        {
            AMO = amo;
        }
        #endregion
        #region Ultimate
        [BooleanText("Yes", "No")]
        [DisplayName("Override Ftu?")]
        [Description("This option allows you to override the Ultimate Tensile Stress (Ftu) of the member.")]
        public bool OverrideFtu
        {
            get
            {
                return AMO.Ftu.HasValue;
            }
            set
            {
                // Comparing with the current state makes a repeated true a no-op, so an existing
                // override is not replaced by the seed of 59; false sets Ftu to null, which also
                // hides the Ftu row through Visible.
                if (OverrideFtu != value)
                    AMO = AMO.WithFtu(value ? 59d : null);
            }
        }

        [DisplayName("  Ftu")]
        [Units(ETUnit.STRESS_UNIT, ETUnitRange.POSITIVE_VALUE)]
        [Description("Ultimate Tensile Stress (Ftu) of the material.")]
        public double Ftu
        {
            get
            {
                // While Ftu is not overridden this reports 1 as a placeholder, and Visible hides
                // the row in that state.
                return AMO.Ftu ?? 1d;
            }
            set
            {
                // Writing a value also turns the override on. With Ftu null the getter gives 1, so
                // setting 1 changes nothing and the flag stays off, while setting 40 stores 40 and
                // OverrideFtu then reads true. DoubleUtility.Equals decides whether the value
                // changed, so no new record is made when it reports equal.
                if (!DoubleUtility.Equals(Ftu, value))
                    AMO = AMO.WithFtu(value);
            }
        }
        #endregion
        #region Yield
        [DisplayName("Override Fty?")]
        [Description("This option allows you to override the Tensile Yield Stress (Fty) of the member.")]
        [BooleanText("Yes", "No")]
        public bool OverrideFty
        {
            get
            {
                return AMO.Fty.HasValue;
            }
            set
            {
                // Follows the same pattern as OverrideFtu, but seeds 1, as do Fcy, Fsu, Ftyw, Fcyw
                // and Fsuw; only Ftu and Ftuw seed other values.
                if (OverrideFty != value)
                    AMO = AMO.WithFty(value ? 1 : null);
            }
        }

        [DisplayName("  Fty")]
        [Units(ETUnit.STRESS_UNIT, ETUnitRange.POSITIVE_VALUE)]
        [Description("Tensile Yield Stress (Fty) of the material.")]
        public double Fty
        {
            get
            {
                return AMO.Fty ?? 1d;
            }
            set
            {
                if (!DoubleUtility.Equals(Fty, value))
                    AMO = AMO.WithFty(value);
            }
        }
        #endregion
        #region Compression
        [DisplayName("Override Fcy?")]
        [Description("This option allows you to override the Compression Yield Stress (Fcy) of the member.")]
        [BooleanText("Yes", "No")]
        public bool OverrideFcy
        {
            get
            {
                return AMO.Fcy.HasValue;
            }
            set
            {
                if (OverrideFcy != value)
                    AMO = AMO.WithFcy(value ? 1d : null);
            }
        }

        [DisplayName("  Fcy")]
        [Units(ETUnit.STRESS_UNIT, ETUnitRange.POSITIVE_VALUE)]
        [Description("Compression Yield Stress (Fcy) of the material.")]
        public double Fcy
        {
            get
            {
                return AMO.Fcy ?? 1d;
            }
            set
            {
                if (!DoubleUtility.Equals(Fcy, value))
                    AMO = AMO.WithFcy(value);
            }
        }
        #endregion
        #region Shear
        [DisplayName("Override Fsu?")]
        [Description("This option allows you to override the Ultimate Shear Stress (Fsu) of the member.")]
        [BooleanText("Yes", "No")]
        public bool OverrideFsu
        {
            get
            {
                return AMO.Fsu.HasValue;
            }
            set
            {
                if (OverrideFsu != value)
                    AMO = AMO.WithFsu(value ? 1d : null);
            }
        }

        [DisplayName("  Fsu")]
        [Units(ETUnit.STRESS_UNIT, ETUnitRange.POSITIVE_VALUE)]
        [Description("Ultimate Shear Stress (Fsu) of the material.")]
        public double Fsu
        {
            get
            {
                return AMO.Fsu ?? 1d;
            }
            set
            {
                if (!DoubleUtility.Equals(Fsu, value))
                    AMO = AMO.WithFsu(value);
            }
        }
        #endregion
        #region UWeld
        [DisplayName("Override Ftuw?")]
        [Description("This option allows you to override the heat-affected Ultimate Tensile Stress (Ftuw) of the member.")]
        [BooleanText("Yes", "No")]
        public bool OverrideFtuw
        {
            get
            {
                return AMO.FtuWeld.HasValue;
            }
            set
            {
                // The heat-affected properties map to the record's FtuWeld, FtyWeld, FcyWeld and
                // FsuWeld fields, and this flag seeds 24 when switched on.
                if (OverrideFtuw != value)
                    AMO = AMO.WithFtuWeld(value ? 24d : null);
            }
        }

        [DisplayName("  Ftuw")]
        [Units(ETUnit.STRESS_UNIT, ETUnitRange.POSITIVE_VALUE)]
        [Description("Heat-affected Ultimate Tensile Stress (Ftuw) of the material.")]
        public double Ftuw
        {
            get
            {
                return AMO.FtuWeld ?? 1d;
            }
            set
            {
                if (!DoubleUtility.Equals(Ftuw, value))
                    AMO = AMO.WithFtuWeld(value);
            }
        }
        #endregion
        #region YWeld
        [DisplayName("Override Ftyw?")]
        [Description("This option allows you to override the heat-affected Tensile Yield Stress (Ftyw) of the member.")]
        [BooleanText("Yes", "No")]
        public bool OverrideFtyw
        {
            get
            {
                return AMO.FtyWeld.HasValue;
            }
            set
            {
                if (OverrideFtyw != value)
                    AMO = AMO.WithFtyWeld(value ? 1 : null);
            }
        }

        [DisplayName("  Ftyw")]
        [Units(ETUnit.STRESS_UNIT, ETUnitRange.POSITIVE_VALUE)]
        [Description("Heat-affected Tensile Yield Stress (Ftyw) of the material.")]
        public double Ftyw
        {
            get
            {
                return AMO.FtyWeld ?? 1d;
            }
            set
            {
                if (!DoubleUtility.Equals(Ftyw, value))
                    AMO = AMO.WithFtyWeld(value);
            }
        }
        #endregion
        #region CWeld
        [DisplayName("Override Fcyw?")]
        [Description("This option allows you to override the heat-affected Compression Yield Stress (Fcyw) of the member.")]
        [BooleanText("Yes", "No")]
        public bool OverrideFcyw
        {
            get
            {
                return AMO.FcyWeld.HasValue;
            }
            set
            {
                if (OverrideFcyw != value)
                    AMO = AMO.WithFcyWeld(value ? 1d : null);
            }
        }

        [DisplayName("  Fcyw")]
        [Units(ETUnit.STRESS_UNIT, ETUnitRange.POSITIVE_VALUE)]
        [Description("Heat-affected Compression Yield Stress (Fcyw) of the material.")]
        public double Fcyw
        {
            get
            {
                return AMO.FcyWeld ?? 1d;
            }
            set
            {
                if (!DoubleUtility.Equals(Fcyw, value))
                    AMO = AMO.WithFcyWeld(value);
            }
        }
        #endregion
        [DisplayName("Override Fsuw?")]
        [Description("This option allows you to override the heat-affected Ultimate Shear Stress (Fsuw) of the member.")]
        [BooleanText("Yes", "No")]
        public bool OverrideFsuw
        {
            get
            {
                return AMO.FsuWeld.HasValue;
            }
            set
            {
                if (OverrideFsuw != value)
                    AMO = AMO.WithFsuWeld(value ? 1d : null);
            }
        }

        [DisplayName("  Fsuw")]
        [Units(ETUnit.STRESS_UNIT, ETUnitRange.POSITIVE_VALUE)]
        [Description("Heat-affected Ultimate Shear Stress (Fsuw) of the material.")]
        public double Fsuw
        {
            get
            {
                return AMO.FsuWeld ?? 1d;
            }
            set
            {
                // As with the other values, a changed Fsuw stores the number and, if FsuWeld was
                // null, turns OverrideFsuw on.
                if (!DoubleUtility.Equals(Fsuw, value))
                    AMO = AMO.WithFsuWeld(value);
            }
        }
        #region UIObject
        /// <summary>
        /// Ignores the property name, so every row, flags and values alike, lands in the Overrides
        /// category.
        /// </summary>
        public override string Category(string propertyName)
        {
            return "Overrides";
        }

        /// <summary>
        /// The case keys are the C# property names, not the display names with leading spaces, so
        /// renaming a value property means updating its case here. Each value row shows only while
        /// its field has a value. For example, after OverrideFcy is set false, Fcy is null and the
        /// Fcy row is hidden.
        /// </summary>
        public override bool Visible(string propertyName, string categoryName)
        {
            switch (propertyName)
            {
                case "Ftu":
                    return AMO.Ftu.HasValue;
                case "Fty":
                    return AMO.Fty.HasValue;
                case "Fcy":
                    return AMO.Fcy.HasValue;
                case "Fsu":
                    return AMO.Fsu.HasValue;
                case "Ftuw":
                    return AMO.FtuWeld.HasValue;
                case "Ftyw":
                    return AMO.FtyWeld.HasValue;
                case "Fcyw":
                    return AMO.FcyWeld.HasValue;
                case "Fsuw":
                    return AMO.FsuWeld.HasValue;
                // Flag rows and any other names fall through to the base class, so the eight
                // Override flags keep whatever visibility UIObject gives them.
                default:
                    return base.Visible(propertyName, categoryName);
            }
        }
        #endregion
    }
}
