/*
 * Presents a GenericParameters.Builder to a property grid and stages edits in a template instead
 * of writing them to the original. Each setter clears mTemplate and, if the new value differs from
 * the original, rebuilds it as a fresh copy of mOriginal carrying just that change. The Template
 * getter does the same for the first of the four UIGenericLimit wrappers that reports a change.
 * Visible, Category, GetOrderedCategories and EnumConverter tell the grid which properties to
 * show, how to group and order them, and how SpecLevel is labelled.
 */
using IXRARIX.Core.Utility;
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.ComponentModel;
using System.Linq;

namespace IXRARIX.Design.Members.Generic
{
    [DisplayName("Generic Design")]
    public class UIGenericParameters : UIDesignParameters<GenericParameters.Builder>
    {
        /// <summary>
        /// Returned as-is by GetOrderedCategories; the strings match the Category attributes below
        /// and the names passed to the limit wrappers in the constructor.
        /// </summary>
        private static readonly ImmutableList<string> mCategoryOrder = ImmutableList<string>.Empty
            .Add("Generic")
            .Add("Axial")
            .Add("Strong Bending")
            .Add("Weak Bending")
            .Add("Combined Axial + Bending")
            .Add("Torsion")
            .Add("Deflections - Strong (dy)")
            .Add("Deflections - Weak (dz)");

        /// <summary>
        /// Wraps each limit of the original builder under the category name it shows with in the
        /// grid; the wrappers are created once and kept for the object's lifetime.
        /// </summary>
        public UIGenericParameters(GenericParameters.Builder parameters, IEnumerable<double> LLReductions)
            : base(parameters, LLReductions)
        {
            mAxial = new UIGenericLimit(mOriginal.Axial, "Axial");
            mStrongBending = new UIGenericLimit(mOriginal.StrongBending, "Strong Bending");
            mWeakBending = new UIGenericLimit(mOriginal.WeakBending, "Weak Bending");
            mCombined = new UIGenericLimit(mOriginal.Combined, "Combined Axial + Bending");
        }

        [Browsable(false)]
        public override ParametersBuilder Original
        {
            get { return mOriginal; }
        }

        [Browsable(false)]
        public override ParametersBuilder Template
        {
            get
            {
                // Only built here when no setter has already produced a template; the else-if
                // chain copies just the first changed limit, checked in the order Axial,
                // StrongBending, WeakBending, Combined.
                if (mTemplate == null)
                {
                    if (Axial.HasChange)
                    {
                        // UpdateTemplate replaces mTemplate with a fresh copy of mOriginal, so the
                        // template differs from the original only in the limit assigned next.
                        UpdateTemplate();
                        mTemplate.Axial = Axial.Template;
                    }
                    else if (StrongBending.HasChange)
                    {
                        UpdateTemplate();
                        mTemplate.StrongBending = StrongBending.Template;
                    }
                    else if (WeakBending.HasChange)
                    {
                        UpdateTemplate();
                        mTemplate.WeakBending = WeakBending.Template;
                    }
                    else if (Combined.HasChange)
                    {
                        UpdateTemplate();
                        mTemplate.Combined = Combined.Template;
                    }
                }

                return base.Template;
            }
        }

        public override void ClearTemplate(ParametersBuilder original)
        {
            // The base is reset first, then each limit wrapper's template is reset from the
            // matching limit of mOriginal.
            base.ClearTemplate(original);
            Axial.ResetTemplate(mOriginal.Axial);
            StrongBending.ResetTemplate(mOriginal.StrongBending);
            WeakBending.ResetTemplate(mOriginal.WeakBending);
            Combined.ResetTemplate(mOriginal.Combined);
        }

        protected override void UpdateTemplate()
        {
            // Copies mOriginal rather than the previous template, so an earlier staged edit is
            // dropped each time a new one is made.
            mTemplate = new GenericParameters.Builder(mOriginal);
        }

        [DisplayName("Specification Level")]
        [Description("Select the type of load combinations to be used for design checks, service (ASD) or strength (LRFD).")]
        [Category("Generic")]
        public SpecificationLevel SpecLevel
        {
            get { return mOriginal.Specification; }
            set
            {
                mTemplate = null; // always clear the template so it resets
                // Compared against the original, not the template, so setting the original value
                // back leaves no template at all.
                if (SpecLevel != value)
                {
                    UpdateTemplate();
                    mTemplate.Specification = value;
                }
            }
        }

        public UIGenericLimit Axial
        {
            get { return mAxial; }
        }

        public UIGenericLimit StrongBending
        {
            get { return mStrongBending; }
        }

        public UIGenericLimit WeakBending
        {
            get { return mWeakBending; }
        }

        public UIGenericLimit Combined
        {
            get { return mCombined; }
        }

        [IXRARIX.Core.Utility.Reflection.BooleanText("Yes", "No")]
        [Category("Torsion")]
        [Description("Should design checks be performed for this limit state?")]
        [DisplayName("Perform Check")]
        public bool DoTorsionCheck
        {
            // Torsion is nullable; a value means the check is on, null means off.
            get { return mOriginal.Torsion.HasValue; }
            set
            {
                mTemplate = null; // always clear the template so it resets
                if (DoTorsionCheck != value)
                {
                    UpdateTemplate();
                    // Switching the check on starts the limit at 0.10; switching it off clears the
                    // stored limit.
                    mTemplate.Torsion = value ? new double?(0.10d) : null;
                }
            }
        }

        [Description("The torsion limit to use for design checks.")]
        [IXRARIX.Core.Utility.Reflection.Units(IXRARIX.Core.Units.ETUnit.MOMENT_UNIT, IXRARIX.Core.Units.ETUnitRange.POSITIVE_VALUE)]
        [DisplayName("Limit")]
        [Category("Torsion")]
        public double TorsionLimit
        {
            // With the check off the grid still shows 0.10, the value the check would start with.
            get { return mOriginal.Torsion ?? 0.10d; }
            set
            {
                mTemplate = null; // always clear the template so it resets
                if (!IXRARIX.Core.Utility.DoubleUtility.Equals(TorsionLimit, value))
                {
                    UpdateTemplate();
                    // Storing a value also makes Torsion non-null, so setting a limit turns the
                    // torsion check on.
                    mTemplate.Torsion = value;
                }
            }
        }

        public override bool Visible(string propertyName, string categoryName)
        {
            // Properties whose category is in this list are hidden whatever their name.
            List<string> categories = new List<string>();
            categories.Add("Axial");
            categories.Add("Bracing");
            categories.Add("Size Constraints");

            string category = base.Category(propertyName);
            if (categories.Contains(category))
                return false;

            // The limit is shown only while the torsion check is on.
            if (propertyName == "TorsionLimit")
                return DoTorsionCheck;

            return base.Visible(propertyName, categoryName);
        }

        public override string Category(string propertyName)
        {
            string category = base.Category(propertyName);
            // Properties left in the placeholder category "Change This" are grouped under
            // "Generic" instead.
            if (category == "Change This")
                return "Generic";
            else
                return category;
        }

        public override ImmutableList<string> GetOrderedCategories()
        {
            return mCategoryOrder;
        }

        public override IReadOnlyDictionary<string, Enum> EnumConverter(string propertyName)
        {            
            if (propertyName.Equals("SpecLevel"))            
                return mSpecLevelTypes;            
            else
                return base.EnumConverter(propertyName);
        }

        /// <summary>
        /// Maps grid labels to enum values for SpecLevel: Allowable shows as ASD and Strength as
        /// LRFD.
        /// </summary>
        private static Dictionary<string, Enum> mSpecLevelTypes = new Dictionary<string, Enum>()
        {
            { "ASD", SpecificationLevel.Allowable },
            { "LRFD", SpecificationLevel.Strength }
        };

        private readonly UIGenericLimit mAxial;

        private readonly UIGenericLimit mStrongBending;

        private readonly UIGenericLimit mWeakBending;

        private readonly UIGenericLimit mCombined;
    }
}
