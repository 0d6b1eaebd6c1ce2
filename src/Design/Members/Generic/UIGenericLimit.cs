/*
 * Wraps one GenericLimit so a property grid can edit its check flag and its tension and
 * compression limits. The limit given at construction or to ResetTemplate is kept as the original.
 * Each setter that receives a different value rebuilds Template from that original through the
 * limit's With methods. HasChange reports whether Template has moved away from the original, and
 * Category and Visible group the properties and hide the stress limits while checking is off.
 */
namespace IXRARIX.Design.Members.Generic
{
    using System;
    using System.ComponentModel;
    using Core.Interfaces;
    using Core.Units;
    using Core.Utility;
    using Core.Utility.Reflection;

    public class UIGenericLimit : Data.UIObject
    {
        private string mCheckType;
        /// <summary>
        /// The limit last passed to ResetTemplate; the getters read from it and the setters build
        /// on it.
        /// </summary>
        private GenericLimit mOriginal;

        public UIGenericLimit(GenericLimit limit, string checkType)
        {
            this.mCheckType = checkType;

            ResetTemplate(limit);
        }

        [Browsable(false)]
        public GenericLimit Template { get; private set; }

        /// <summary>
        /// Makes the given limit both the original and the current template, so HasChange becomes
        /// false.
        /// </summary>
        public void ResetTemplate(GenericLimit limit)
        {
            this.mOriginal = limit;
            this.Template = this.mOriginal;
        }

        [Browsable(false)]
        public bool HasChange
        {
            // Relies on GenericLimit.Equals, so a template equal in value to the original counts
            // as unchanged.
            get { return !this.mOriginal.Equals(this.Template); }
        }

        [BooleanText("Yes", "No")]
        [DisplayName("Perform Check"), Description("Should design checks be performed for this limit state?")]
        public bool DoCheck
        {
            get { return this.mOriginal.DoCheck; }
            // Assigning the value already shown does nothing, so Template stays as it was.
            set { if (this.DoCheck != value) this.Template = this.mOriginal.WithCheck(value); }
        }

        [DisplayName("Tension Limit"), Description("The tension stress limit to use for design checks.")]
        [Units(ETUnit.STRESS_UNIT, ETUnitRange.POSITIVE_VALUE)]
        public double TensionLimit
        {
            get { return this.mOriginal.TensionLimit; }
            // Values within DoubleUtility's tolerance of the current limit count as no change.
            set { if (!DoubleUtility.Equals(TensionLimit, value)) this.Template = this.mOriginal.WithTensionLimit(value); }
        }

        [DisplayName("Compression Limit"), Description("The compression stress limit to use for design checks.")]
        [Units(ETUnit.STRESS_UNIT, ETUnitRange.POSITIVE_VALUE)]
        public double CompressionLimit
        {
            get { return this.mOriginal.CompressionLimit; }
            set { if (!DoubleUtility.Equals(CompressionLimit, value)) this.Template = this.mOriginal.WithCompressionLimit(value); }
        }

        public override string Category(string propertyName)
        {
            // Places every property under the check type name passed to the constructor, so
            // several limits can share one grid.
            return this.mCheckType;
        }

        public override bool Visible(string propertyName, string categoryName)
        {
            // Stress limits are shown only while the check is enabled.
            if (propertyName.Equals("TensionLimit")) return DoCheck;
            if (propertyName.Equals("CompressionLimit")) return DoCheck;

            return base.Visible(propertyName, categoryName);
        }
    }
}
