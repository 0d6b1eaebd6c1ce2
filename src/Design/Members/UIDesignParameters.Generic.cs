/*
 * Presents a set of member design parameters as editable properties for a property grid, using
 * attributes for captions, categories, units and help text. Getters always read the committed
 * original, while setters record a pending edit in a separate template object that subclasses
 * create through UpdateTemplate. Deflection limits, K factors and size constraints are held in
 * nested wrappers whose changes are only folded into the template when Template is read. After the
 * template is applied, ClearTemplate must be called with the new original so that the getters, the
 * nested wrappers and the change tracking all point at it.
 */
using System.Collections.Generic;
using System.Linq;
using IXRARIX.Data;
using IXRARIX.Data.Load;
using IXRARIX.Core.Utility;
using IXRARIX.Core.Utility.Reflection;
using IXRARIX.Core.Units;
using IXRARIX.Design.Members.Model;
using System.ComponentModel;
using IXRARIX.Design.Members.KFactors;
using System;

namespace IXRARIX.Design.Members
{
    /// <summary>
    /// This is the UI Wrapper over Parameters used in the LRFD and ASD models for
    /// UI interaction
    /// </summary>
    public abstract class UIDesignParameters<TParameters>: UIDesignParameters
        where TParameters : ParametersBuilder
    {
         /// <summary>
         /// Committed parameters; every getter reads from here, so an edit does not show in the
         /// grid until ClearTemplate supplies a new original.
         /// </summary>
         protected TParameters mOriginal;
        /// <summary>
        /// Pending edited copy, or null when nothing has changed; subclasses fill it in
        /// UpdateTemplate, and the setters then write the single changed field into it.
        /// </summary>
        protected TParameters mTemplate;
        /// <summary>
        /// Live load reduction factors offered in the LLReduction drop-down; copied to a list in
        /// the constructor so the caller's sequence is enumerated only once.
        /// </summary>
        private readonly IEnumerable<Double> mLLReductions;

        protected abstract void UpdateTemplate();

        /// <summary>
        /// Wraps the original's strong and weak deflection limits, Kz and Ky parameters, and size
        /// constraints in nested UI objects, passing false for the strong-axis wrappers and true
        /// for the weak-axis ones.
        /// </summary>
        protected UIDesignParameters(TParameters parameters, IEnumerable<Double> LLReductions)
        {
            Debugging.AssertObject(parameters, "parameters sent to UIDesignParameters");
            mOriginal     = parameters;
            StrongLimit = new UIDeflectionLimit   (mOriginal.StrongLimit, false);
            WeakLimit = new UIDeflectionLimit     (mOriginal.WeakLimit, true);
            Kz = new UIKParameters(mOriginal.Kz, false);
            Ky = new UIKParameters(mOriginal.Ky, true);
            mTemplate     = default;
            mLLReductions = LLReductions.ToList();
            Constraints   = new UISizeConstraint(mOriginal.SizeConstraints);
        }

        /// <summary>
        /// Like most setters here, this one clears the template first and then builds a new one
        /// only when the value differs from the original. With an original of false, setting true
        /// creates a template with the flag on; setting false again leaves the template null, which
        /// means no pending change.
        /// </summary>
        [DisplayName("Overstrength?")]
        [BooleanText("Yes", "No")]
        [Description("Should the elements use the seismic overstrength load combinations for design?")]
        [Category("Change This")]
        public bool Overstrength
        {
            get { return mOriginal.UseSeismicOverstrength; }
            set
            {
                mTemplate = default;
                // UpdateTemplate must leave mTemplate non-null, or the assignment on the next line
                // throws.
                if (Overstrength != value)
                {
                    UpdateTemplate();
                    mTemplate.UseSeismicOverstrength = value;
                }
            }
        }

        /// <summary>
        /// A drop-down of reduction names: the getter turns the stored factor into its display
        /// name, and the setter parses the chosen name back into a factor.
        /// </summary>
        [StringComboBox]
        [Description(
            "If specified, design checks will only consider result cases with the matching live load reduction.\r\n" +
            "Combinations with live load reduction can be created in the Load Case Manager.")]
        [Category("Change This")]
        [DisplayName("Live Load Reduction")]
        public string LLReduction
        {
            get { return LiveLoadReduction.Name(mOriginal.LiveLoadReduction); }
            set
            {
                // Unlike most setters, this one does not clear the template first, so a template
                // that already exists is passed to UpdateTemplate.
                if (value != LLReduction)
                {
                    UpdateTemplate();
                    mTemplate.LiveLoadReduction = LiveLoadReduction.Parse(value);
                }
            }
        }

        /// <summary>
        /// Inverts the original's Enabled flag, so Yes means that the members are not checked.
        /// </summary>
        [DisplayName("Disable Checks?")]
        [BooleanText("Yes", "No")]
        [Description(@"When turned on, members in this group will not be checked.")]
        [Category("Change This")]
        public bool DisableChecks
        {
            get { return ! mOriginal.Enabled; }
            set
            {
                mTemplate = default;
                if (DisableChecks != value)
                {
                    UpdateTemplate();
                    mTemplate.Enabled = ! value;
                }
            }
        }

        [DisplayName("Check Level")]
        [Category("Change This")]
        [Description(@"Determines the level of detail reported from design checks.
To Failure: 
    The checks stop as soon as a failure is detected. This is the fastest option. 
    If an early limit state fails, subsequent limit states will not be checked.
    For example, if shear fails, bending checks may not be performed.
    It is possible that a greater failure would have been found if the checks
    had continued.
Each Limit State: 
    Checks each limit state even if a previous limit state failed.
    This level will only consider the controlling location and result case
    for each limit state.
All:
    No attempt is made to search for extremes during the design checks. 
    Every point along the member and every result case is checked
    and reported. This is the slowest options and may lead to very
    large reports.")]
        public CheckLevel Level
        {
            get { return mOriginal.CheckLevel; }
            set
            {
                mTemplate = default;
                if (Level != value)
                {
                    UpdateTemplate();
                    mTemplate.CheckLevel = value;
                }
            }
        }

        /// <summary>
        /// Each brace location, top, bottom and strong, has a type, a specified length and a
        /// fraction list; the setters change only that location and copy the rest of the original
        /// bracing.
        /// </summary>
        [DisplayName("Lateral Top (+y)")]
        [Category("Bracing")]
        [Description("Lateral bracing at the top (+y) side of a beam member.  Selects from common lateral \r\nbrace arrangements for the compression flange in positive moment regions.")]
        public BraceType TopBraceType
        {
            get { return mOriginal.Bracing.Type(BraceLocation.TopLateral); }
            set
            {
                mTemplate = default;
                if (TopBraceType != value)
                {
                    UpdateTemplate();
                    mTemplate.Bracing = mOriginal.Bracing.WithType(BraceLocation.TopLateral, value);
                }
            }
        }

        /// <summary>
        /// Shown only when the top brace type is Specified, because Visible hides it otherwise.
        /// </summary>
        [DisplayName("  Length (+y)")]
        [Units(ETUnit.LENGTH_LARGE_UNIT, ETUnitRange.POSITIVE_VALUE)]
        [Category("Bracing")]
        [Description(@"Specifies the longest unbraced length for the compression flange in positive moment regions.
It is not accurate for the calculation of Cb where the unbraced moment diagram is required.")]
        public double TopBraceLu
        {
            get
            {
                // Any type other than Specified reports 1, and the setter compares against that,
                // so entering 1 while the type is not Specified produces no template.
                return TopBraceType == BraceType.Specified
                    ? mOriginal.Bracing.SpecifiedLu(BraceLocation.TopLateral)
                    : 1;
            }
            set
            {
                mTemplate = default;
                if (TopBraceLu != value)
                {
                    UpdateTemplate();
                    mTemplate.Bracing = mOriginal.Bracing.WithSpecifiedLu(BraceLocation.TopLateral, value);
                }
            }
        }

        /// <summary>
        /// Shown only for the Fraction brace type; the text is parsed by WithNewFractions and
        /// redisplayed by DisplayFractions.
        /// </summary>
        [DisplayName("  Fractions (+y)")]
        [Category("Bracing")]
        [Description(
@"A list of brace point locations for lateral bracing of the top flange.  For columns, 
you should normally set both the top and bottom braces identically for weak axis bracing.
A value of 0.5 means 0.5*L, where L is the length of the member element.  You may enter
a list of fractions here such as 0.20, 0.45, 0.70.  Braces are then placed at these fractions
along each member element.  This is especially useful for irregularly spaced braces.")]
        public string TopFractionsDisplay
        {
            get { return DisplayFractions(BraceLocation.TopLateral); }
            set
            {
                // This setter neither clears the template nor compares with the original, so a
                // blank or unparseable entry still creates a template carrying the unchanged
                // bracing.
                UpdateTemplate();
                mTemplate.Bracing = WithNewFractions(BraceLocation.TopLateral, value);
            }
        }

        /// <summary>
        /// Works the same way as TopBraceType, for the bottom lateral location.
        /// </summary>
        [DisplayName("Lateral Bottom (-y)")]
        [Category("Bracing")]
        [Description("Lateral bracing at the bottom (-y) side of a beam member.  Selects from common lateral \r\nbrace arrangements for the compression flange in positive moment regions.")]
        public BraceType BottomBraceType
        {
            get { return mOriginal.Bracing.Type(BraceLocation.BottomLateral); }
            set
            {
                mTemplate = default;
                if (BottomBraceType != value)
                {
                    UpdateTemplate();
                    mTemplate.Bracing = mOriginal.Bracing.WithType(BraceLocation.BottomLateral, value);
                }
            }
        }

        /// <summary>
        /// Works the same way as TopBraceLu; it reports 1 unless the bottom brace type is
        /// Specified.
        /// </summary>
        [DisplayName("  Length (-y)")]
        [Units(ETUnit.LENGTH_LARGE_UNIT, ETUnitRange.POSITIVE_VALUE)]
        [Category("Bracing")]
        [Description(@"Specifies the longest unbraced length for the compression flange in negative moment regions.
It is not accurate for the calculation of Cb where the unbraced moment diagram is required.")]
        public double BottomBraceLu
        {
            get
            {
                return BottomBraceType == BraceType.Specified
                    ? mOriginal.Bracing.SpecifiedLu(BraceLocation.BottomLateral)
                    : 1;
            }
            set
            {
                mTemplate = default;
                if (BottomBraceLu != value)
                {
                    UpdateTemplate();
                    mTemplate.Bracing =
                        mOriginal.Bracing.WithSpecifiedLu(BraceLocation.BottomLateral, value);
                }
            }
        }

        [DisplayName("  Fractions (-y)")]
        [Category("Bracing")]
        [Description(
@"A list of brace point locations for lateral bracing of the bottom flange.  For columns, 
you should normally set both the top and bottom braces identically for weak axis bracing.
A value of 0.5 means 0.5*L, where L is the length of the member element.  You may enter
a list of fractions here such as 0.20, 0.45, 0.70.  Braces are then placed at these fractions
along each member element.  This is especially useful for irregularly spaced braces.")]
        public string BottomFractionsDisplay
        {
            get { return DisplayFractions(BraceLocation.BottomLateral); }
            set
            {
                UpdateTemplate();
                mTemplate.Bracing = WithNewFractions(BraceLocation.BottomLateral, value);
            }
        }

        /// <summary>
        /// Works the same way as the lateral types, for strong-axis bracing.
        /// </summary>
        [DisplayName("Strong (z)")]
        [Category("Bracing")]
        [Description("Bracing against strong axis buckling for columns.  Generally left as 'Unbraced' for beams.")]
        public BraceType StrongBraceType
        {
            get { return mOriginal.Bracing.Type(BraceLocation.Strong); }
            set
            {
                mTemplate = default;
                if (StrongBraceType != value)
                {
                    UpdateTemplate();
                    mTemplate.Bracing = mOriginal.Bracing.WithType(BraceLocation.Strong, value);
                }
            }
        }

        [DisplayName("  Length (z)")]
        [Units(ETUnit.LENGTH_LARGE_UNIT, ETUnitRange.POSITIVE_VALUE)]
        [Category("Bracing")]
        [Description(
@"Specifies the longest unbraced length for the compression flange for strong-axis
column buckling.  It is not accurate for the calculation of Cb where the unbraced
moment diagram is required.")]
        public double StrongBraceLu
        {
            get
            {
                return StrongBraceType == BraceType.Specified
                    ? mOriginal.Bracing.SpecifiedLu(BraceLocation.Strong)
                    : 1;
            }
            set
            {
                mTemplate = default;
                if (StrongBraceLu != value)
                {
                    UpdateTemplate();
                    mTemplate.Bracing = mOriginal.Bracing.WithSpecifiedLu(BraceLocation.Strong, value);
                }
            }
        }

        [DisplayName("  Fractions (z)")]
        [Category("Bracing")]
        [Description(
@"A list of brace point locations for the strong direction.  Normally, you leave beams 
unbraced in the strong direction; it is intended for colmns.  A value of 0.5 means 0.5*L,
where L is the length of the member element.  You may enter a list of fractions here such
as 0.20, 0.45, 0.70.  Braces are then placed at these fractions along each member element. 
This is especially useful for irregularly spaced braces.")]
        public string StrongFractionsDisplay
        {
            get { return DisplayFractions(BraceLocation.Strong); }
            set
            {
                UpdateTemplate();
                mTemplate.Bracing = WithNewFractions(BraceLocation.Strong, value);
            }
        }

        /// <summary>
        /// The nested wrappers below track their own edits through HasChange and Template, and the
        /// Template getter reads them.
        /// </summary>
        public UIDeflectionLimit StrongLimit { get; private set; }

        public UIDeflectionLimit WeakLimit   { get; private set; }


        [Category("Axial")]
        public UIKParameters Kz { get; private set; }

        [Category("Axial")]
        public UIKParameters Ky { get; private set; }

        public UISizeConstraint Constraints { get; }

        /// <summary>
        /// Hidden from the grid; it gives the caller the committed parameters as the base type.
        /// </summary>
        [Browsable(false)]
        public override ParametersBuilder Original => mOriginal;

        [Browsable(false)]
        public override ParametersBuilder Template
        {
            get
            {
                // Nested edits are considered only when no direct property setter has already made
                // a template.
                if (mTemplate is null)
                {
                    // The checks run in a fixed order, and only the first wrapper with a change is
                    // copied into the new template. For example, if both StrongLimit and Kz have
                    // changed, only StrongLimit.Template is applied.
                    if      (StrongLimit.HasChange)
                    {
                        UpdateTemplate();
                        mTemplate.StrongLimit = StrongLimit.Template;
                    }
                    else if (WeakLimit.HasChange)
                    {
                        UpdateTemplate(); 
                        mTemplate.WeakLimit = WeakLimit.Template;
                    }
                    else if (Kz.HasChange)
                    {
                        UpdateTemplate();
                        mTemplate.Kz = Kz.Template;
                    }
                    else if (Ky.HasChange)
                    {
                        UpdateTemplate();
                        mTemplate.Ky = Ky.Template;
                    }
                    else if (Constraints.Wrapped != mOriginal.SizeConstraints)
                    {
                        UpdateTemplate();
                        mTemplate.SizeConstraints = Constraints.Wrapped;
                    }
                }
                // Returns null when neither a setter nor a nested wrapper has produced a change.
                return mTemplate;
            }
        }

        /// <summary>
        /// Call after a template has been committed: it drops the pending template, adopts the new
        /// original and resets each nested wrapper to that original, so their change tracking
        /// starts again from the new values.
        /// </summary>
        public override void ClearTemplate(ParametersBuilder original)
        {
            mTemplate = default;
            // The as cast gives null when the argument is not a TParameters, and the dereferences
            // below then fail.
            mOriginal = original as TParameters;
            Debugging.AssertObject(original, "original of wrong type in ClearTemplate");
            StrongLimit.ResetTemplate(mOriginal.StrongLimit);
            WeakLimit.ResetTemplate(mOriginal.WeakLimit);
            Kz.ResetTemplate(mOriginal.Kz);
            Ky.ResetTemplate(mOriginal.Ky);
            Constraints.Wrapped = mOriginal.SizeConstraints;
        }

        /// <summary>
        /// Formats the stored fractions with at most three decimals and joins them with ", ". For
        /// example, 0.2, 0.45 and 0.33333 become "0.2, 0.45, 0.333".
        /// </summary>
        private string DisplayFractions(BraceLocation location) =>
            mOriginal.Bracing.GetFractions(location)
                .Select(f => f.ToString("0.###"))
                .Map(fractions => string.Join(", ", fractions));

        /// <summary>
        /// Builds new bracing from comma-separated text. Entries that DoubleUtility.TryParse
        /// rejects are dropped, so "0.2, x, 0.7" keeps 0.2 and 0.7.
        /// </summary>
        private BracingParameters WithNewFractions(BraceLocation location, string input)
        {
            // Blank input keeps the original bracing instead of clearing the fraction list.
            if(string.IsNullOrWhiteSpace(input)) return mOriginal.Bracing;
            return input.Split(',')
                .Select(sf => DoubleUtility.TryParse(sf))
                .Where(nf => nf.HasValue)
                .Select(nf => nf.Value)
                .Map(fractions => fractions.Any()
                    ? mOriginal.Bracing.WithFractions(location, fractions)
                    : mOriginal.Bracing );
        }

        
        /// <summary>
        /// Shared by all instances and built on first use: maps each brace type's display name to
        /// its enum value for the grid's combo boxes.
        /// </summary>
        private static readonly Lazy<IReadOnlyDictionary<string, Enum>> mBraceTypeMap =
            UIObject.MakeLazyMap<BraceType>(BraceEnums.Types, t => BraceEnums.DisplayName(t));

        /// <summary>
        /// Same kind of lazy map for the check levels.
        /// </summary>
        private static readonly Lazy<IReadOnlyDictionary<string, Enum>> mCheckLevelMap = 
            UIObject.MakeLazyMap<CheckLevel>(CheckLevelHelpers.Levels, t => CheckLevelHelpers.DisplayName(t));

        /// <summary>
        /// Selects the display-name map by the property's name as a string, so renaming one of
        /// these properties makes it fall through to the base converter.
        /// </summary>
        public override IReadOnlyDictionary<string, Enum> EnumConverter(string propertyName)         
        {
            if (propertyName == "TopBraceType" || propertyName == "BottomBraceType" ||
                propertyName == "StrongBraceType")
                return mBraceTypeMap.Value;

            if (propertyName == "Level")
                return mCheckLevelMap.Value;

            return base.EnumConverter(propertyName);
        }

        /// <summary>
        /// Hides the length entry unless the matching brace type is Specified, and the fraction
        /// entries unless it is Fraction; all other properties are decided by the base class.
        /// </summary>
        public override Boolean Visible(String propertyName, String categoryName)
        {
            if (propertyName == "TopBraceLu")
                return TopBraceType == BraceType.Specified;

            if (propertyName == "BottomBraceLu")
                return BottomBraceType == BraceType.Specified;

            if (propertyName == "StrongBraceLu")
                return StrongBraceType == BraceType.Specified;

            if(propertyName == "TopFractionsCount" || propertyName == "TopFractionsDisplay")
                return TopBraceType == BraceType.Fraction;

            if(propertyName == "BottomFractionsCount" || propertyName == "BottomFractionsDisplay")
                return BottomBraceType == BraceType.Fraction;

            if(propertyName == "StrongFractionsCount" || propertyName == "StrongFractionsDisplay")
                return StrongBraceType == BraceType.Fraction;

            return base.Visible(propertyName, categoryName);
        }

        /// <summary>
        /// For LLReduction, the options are "None" followed by the name of each factor given to the
        /// constructor, in that order.
        /// </summary>
        public override IReadOnlyList<String> StringDropDownOptions(String propertyName)
        {
            if (propertyName == "LLReduction")
                return MoreLinq.cons("None", mLLReductions.Select(r => LiveLoadReduction.Name(r)))
                    .ToList();

            return base.StringDropDownOptions(propertyName);
        }
    }
}
