/*
 * Presents the aluminum Builder's settings for editing in a property grid, grouped in a fixed
 * category order. Values are read from the original builder. An edit makes a template copy of it
 * and changes the copy, so the original is left as it was. The material overrides are edited
 * through their own wrapper, and the Template getter moves them into the template when their
 * object has changed.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.ComponentModel;

namespace IXRARIX.Design.Members.Aluminum
{
    [DisplayName("Aluminum Design")]
    public class UIAluminumParameters : UIDesignParameters<AluminumParameters.Builder>
    {
        private static readonly ImmutableList<string> mCategoryOrder = ImmutableList<string>.Empty
            .Add("Aluminum")
            .Add("Bracing")
            .Add("Deflections - Strong (dy)")
            .Add("Deflections - Weak (dz)")
            .Add("Axial")
            .Add("Size Constraints")
            .Add("Overrides");

        public UIAluminumParameters(AluminumParameters.Builder parameters, IEnumerable<double> LLReductions)
            : base(parameters, LLReductions)
        {
            // The wrapper starts from the original overrides; its reference is later compared with
            // the original's to detect an edit.
            mMaterialOverrides = new UIAluminumMaterialOverrides(mOriginal.MaterialOverrides);
        }

        [Browsable(false)]
        public override ParametersBuilder Template
        {
            get
            {
                // An edit of the overrides replaces their object, so a different reference means a
                // pending change.
                if (mTemplate == null && MaterialOverrides.AMO != mOriginal.MaterialOverrides)
                {
                    UpdateTemplate();
                    // The new copy still holds the original overrides, so the edited object is put
                    // in afterwards.
                    mTemplate.MaterialOverrides = MaterialOverrides.AMO;
                }

                return base.Template;
            }
        }

        public override void ClearTemplate(ParametersBuilder original)
        {
            base.ClearTemplate(original);
            // The wrapper is reset as well; otherwise its changed reference would still differ
            // from the original, and the next Template read would build a template again.
            MaterialOverrides.ResetTemplate(mOriginal.MaterialOverrides);
        }

        protected override void UpdateTemplate()
        {
            // Each edit starts from a fresh copy of the original, dropping any earlier template
            // change.
            mTemplate = new AluminumParameters.Builder(mOriginal);
        }

        [DisplayName("Specification Level")]
        [Description("Select the type of load combinations to be used for design checks, service (ASD) or strength (LRFD).")]
        [Category("Aluminum")]
        public SpecificationLevel SpecLevel
        {
            get { return mOriginal.Specification; }
            set
            {
                mTemplate = null; // always clear the template so it resets
                // Choosing the level already set leaves mTemplate null, so no change is pending.
                if (SpecLevel != value)
                {
                    UpdateTemplate();
                    mTemplate.Specification = value;
                }
            }
        }

        public UIAluminumMaterialOverrides MaterialOverrides
        {
            get { return mMaterialOverrides; }
        }

        public override string Category(string propertyName)
        {
            string category = base.Category(propertyName);
            // Properties that the base class puts under "Change This" are shown under Aluminum
            // instead.
            return category == "Change This" ? "Aluminum" : category;
        }

        public override ImmutableList<string> GetOrderedCategories()
        {
            return mCategoryOrder;
        }

        public override IReadOnlyDictionary<string, Enum> EnumConverter(string propertyName)
        {
            // For the level, the grid offers only the ASD and LRFD labels, which map to Allowable
            // and Strength.
            if (propertyName.Equals("SpecLevel"))
                return mSpecLevelTypes;
            else
                return base.EnumConverter(propertyName);
        }

        private static Dictionary<string, Enum> mSpecLevelTypes = new Dictionary<string, Enum>()
        {
            { "ASD", SpecificationLevel.Allowable },
            { "LRFD", SpecificationLevel.Strength }
        };

        private readonly UIAluminumMaterialOverrides mMaterialOverrides;
    }
}
