using IXRARIX.Core.Units;
using IXRARIX.Core.Utility;
using IXRARIX.Core.Utility.Reflection;
using IXRARIX.Data;
using System.ComponentModel;
using System.Xml.Serialization;

namespace IXRARIX.Design.Members.KFactors
{
    /// <summary>
    /// Provides a UI wrapper around the KParameters class, which uses default constructors.
    /// </summary>
    public class UIKParameters : UIObject
    {
        private readonly bool mIsWeak;

        /// <summary>
        /// This is the state the wrapper started from. Each setter builds Template from the current
        /// Template, and HasChange compares against this value.
        /// </summary>
        private KParameters mOriginal;

        /// <summary>
        /// Gets the current state of all values.
        /// </summary>
        /// <value>The template.</value>
        [Browsable(false)]
        public KParameters Template { get; private set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="UIKParameters"/> class.
        /// </summary>
        /// <param name="k">The k.</param>
        /// <param name="isWeak">If weak axis.</param>
        public UIKParameters(KParameters k, bool isWeak)
        {
            mIsWeak = isWeak;
            ResetTemplate(k);
        }

        /// <summary>
        /// Returns <c>true</c> if this state differs from the original.
        /// </summary>
        /// <value><c>true</c> if [has change]; otherwise, <c>false</c>.</value>
        [Browsable(false)]
        public bool HasChange => !mOriginal.Equals(Template);

        /// <summary>
        /// Resets the template.
        /// </summary>
        /// <param name="k">The k.</param>
        public void ResetTemplate(KParameters k)
        {
            // Both references start as the same value, so HasChange is false right after a reset.
            mOriginal = k;
            Template = mOriginal;
        }

        /// <summary>
        /// Gets or sets a value indicating whether [manual k].
        /// </summary>
        /// <value><c>true</c> if [manual k]; otherwise, <c>false</c>.</value>
        [BooleanText("Yes", "No")]
        public bool ManualK
        {
            // The getters read Template, so an edit shows up here straight away.
            get { return Template.HasOverride; }
            // Each setter starts from the current Template, so earlier edits made through another
            // property are kept.
            set { Template = Template.WithOverride(value); }
        }

        /// <summary>
        /// Gets or sets the k.
        /// </summary>
        /// <value>The k.</value>
        [Units(ETUnit.UNITLESS_UNIT, ETUnitRange.POSITIVE_VALUE)]
        public double K
        {
            // When no override is set, the value 1.0 is shown.
            get { return Template.Override ?? 1.0; }
            set { Template = Template.WithOverride(value); }
        }

        /// <summary>
        /// Gets or sets a value indicating whether [is side sway].
        /// </summary>
        /// <value><c>true</c> if [is side sway]; otherwise, <c>false</c>.</value>
        [BooleanText("Yes", "No")]
        [Description("Choose yes if the member is part of sway frame in the specified direction.\r\nChoose no if it is part of a braced frame in this plane.")]
        public bool IsSideSway
        {
            get { return Template.IsSideSway; }
            set { Template = Template.WithSway(value); }
        }

        /// <inheritdoc />
        public override string Category(string propertyName)
        {
            // Every property of this wrapper is grouped under Axial.
            return "Axial";
        }

        /// <inheritdoc />
        public override string DisplayName(string propertyName)
        {
            // The subscript is y for the weak axis and z for the strong axis. For example, weak
            // gives "Manual Ky" and strong gives "Manual Kz".
            if (propertyName == nameof(ManualK)) return "Manual K" + SubScript;
            if (propertyName == nameof(K)) return "  K" + SubScript;
            if (propertyName == nameof(IsSideSway)) return "K" + SubScript + " Sidesway?";
            return base.DisplayName(propertyName);
        }

        /// <inheritdoc />
        public override string Description(string propertyName)
        {
            if (propertyName == nameof(ManualK)) return "When checked, the effective length factor for the " + Direction + " axis (K" + SubScript + ") can be overridden.";
            if (propertyName == nameof(K)) return "The effective length factor (K" + SubScript + ") to use for the " + Direction + " axis.";
            return base.Description(propertyName);
        }

        private string SubScript => mIsWeak ? "y" : "z";

        private string Direction => mIsWeak ? "weak" : "strong";

        /// <inheritdoc />
        public override bool Visible(string propertyName, string categoryName)
        {
            // K and IsSideSway are shown one at a time. The manual value appears only with an
            // override, and the sway choice appears only without one, both going by the current
            // state.
            if (propertyName == nameof(K)) return ManualK;
            if (propertyName == nameof(IsSideSway)) return !ManualK;
            return base.Visible(propertyName, categoryName);
        }
    }
}
