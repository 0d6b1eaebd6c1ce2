/*
 * Adapts a steel design parameter builder for a property-grid style editor. Every property getter
 * reads the original builder (mOriginal), and every setter records at most one change in a new
 * template builder (mTemplate) made from that original. Category, Visible, EnumConverter and
 * CategoryStartsExpanded choose each property's group, visibility, enum names and initial
 * expansion by property name. Most of those choices depend on whether composite beam parameters
 * are present and on which specification is selected. Setters first clear mTemplate and rebuild it
 * only when the value really differs, so setting an unchanged value leaves no pending template.
 */
using IXRARIX.Core.Units;
using IXRARIX.Core.Utility;
using IXRARIX.Core.Utility.Reflection;
using System.Collections.Generic;
using System;
using static IXRARIX.Data.UIObject;
using System.Collections.Immutable;
using IXRARIX.Data.Shapes.Database;
using System.ComponentModel;
using IXRARIX.Design.Members.Model;

namespace IXRARIX.Design.Members.Steel
{
    /// <summary>
    /// The display name labels the whole parameter set in the editor; the per-property DisplayName
    /// attributes below label the individual rows.
    /// </summary>
    [DisplayName("Steel Design")]
    public class UISteelParameters : UIDesignParameters<SteelParameters.Builder>
    {
        /// <summary>
        /// Each map is built on first use by MakeLazyMap from a list of enum values and a function
        /// that gives each value's name; EnumConverter hands these maps out by property name.
        /// </summary>
        static readonly Lazy<IReadOnlyDictionary<string, Enum>> mCodeTypeMap = MakeLazyMap(SteelCodes.Specifications, s => SteelCodes.Name(s));
        static readonly Lazy<IReadOnlyDictionary<string, Enum>> mConcreteWeightMap = MakeLazyMap(SteelParameterEnums.ConcreteWeights, cw => SteelParameterEnums.Name(cw));
        static readonly Lazy<IReadOnlyDictionary<string, Enum>> mDeckTypeMap = MakeLazyMap(SteelParameterEnums.MetalDecks, md => SteelParameterEnums.Name(md));
        static readonly Lazy<IReadOnlyDictionary<string, Enum>> mBoundaryConditionMap = MakeLazyMap(SteelParameterEnums.TorsionBCs, tbc => SteelParameterEnums.Name(tbc));
        static readonly Lazy<IReadOnlyDictionary<string, Enum>> mSeismicCompactMap = MakeLazyMap(SteelParameterEnums.SeismicCompact2005Types, sc => SteelParameterEnums.Name(sc));
        /// <summary>
        /// This map serves the SeismicCompact2010 property, whose type is SeismicDuctility2010, so
        /// it is built from the ductility types rather than from the 2005 compactness types.
        /// </summary>
        static readonly Lazy<IReadOnlyDictionary<string, Enum>> mSeismicCompact2010Map = MakeLazyMap(SteelParameterEnums.SeismicDuctilityTypes, sd => SteelParameterEnums.Name(sd));
        static readonly Lazy<IReadOnlyDictionary<string, Enum>> mCompositeConstructionMap = MakeLazyMap(SteelParameterEnums.CompositeConstructionTypes, i => SteelParameterEnums.Name(i));

        /// <summary>
        /// A new builder is constructed from mOriginal each time, and any earlier template is
        /// dropped. Two setters called in a row therefore leave only the second change pending, not
        /// both.
        /// </summary>
        protected override void UpdateTemplate() { mTemplate = new SteelParameters.Builder(mOriginal); }

        // For convenience
        private CompositeBeamParameters CompositeParams { get { return mOriginal.CompositeBeamParameters ?? CompositeBeamParameters.Default; } }

        /// <summary>
        /// Both arguments go straight to the base class; this type keeps no state of its own beyond
        /// the static maps and constants.
        /// </summary>
        public UISteelParameters(SteelParameters.Builder parameters, IEnumerable<double> LLReductions)
            : base(parameters, LLReductions) { }

        /// <summary>
        /// Only rib height, rib width, rib spacing and weight are taken from the deck; the deck
        /// type stays as it is. Unlike the property setters, mTemplate is not cleared first, but
        /// UpdateTemplate replaces it anyway.
        /// </summary>
        public void SetDeckProperties(SteelDeck deck)
        {
            UpdateTemplate();
            mTemplate.CompositeBeamParameters = mOriginal.CompositeBeamParameters
                .WithDeckRibHeight(deck.RibHeight)
                .WithDeckRibWidth(deck.RibWidth)
                .WithDeckRibSpacing(deck.RibSpacing)
                .WithDeckWeight(deck.Weight);
        }

        /// <summary>
        /// The whole stud definition is replaced in one step; StudText and StudSpacingText read
        /// their text from the Studs of mOriginal, not from the template.
        /// </summary>
        public void SetStudParameters(StudParameters studs)
        {
            UpdateTemplate();
            mTemplate.CompositeBeamParameters = mOriginal.CompositeBeamParameters.WithStuds(studs);
        }

        /// <summary>
        /// The "Change This" category is never shown under that name: Category renames it to
        /// "Composite Beam" or "Steel" depending on IsCompositeBeam.
        /// </summary>
        [Category("Change This"), DisplayName("Specification")]
        [Description("The specification used for code checks and design.")]
        public SteelCodes.Specification CodeType
        {
            get { return mOriginal.CodeType; }
            set
            {
                // Clearing first means an unchanged value leaves no template at all, rather than
                // one left over from an earlier edit.
                mTemplate = null;
                // The getter reads mOriginal, so the comparison is against the original value, not
                // against any earlier pending change.
                if (CodeType != value)
                {
                    UpdateTemplate();
                    mTemplate.CodeType = value;
                }
            }
        }
        /// <summary>
        /// This is the display order that GetOrderedCategories returns. "Change This" is missing
        /// because Category always renames it. "Bracing (Pre-composite)" is the name Category gives
        /// the "Bracing" group for composite beams.
        /// </summary>
        static readonly ImmutableList<string> mCategoryOrder = ImmutableList<string>.Empty
            .Add("Steel")
            .Add("Composite Beam")
            .Add("Bracing")
            .Add("Bracing (Pre-composite)")
            .Add("Torsional Bracing")
            .Add("Deflections - Strong (dy)")
            .Add("Deflections - Weak (dz)")
            .Add("Concrete Slab")
            .Add("Deck and Anchors")
            .Add("Axial")
            .Add("Size Constraints")
            .Add("Overrides");

        /// <summary>
        /// Only enum-typed properties that this class knows get a map here; the start and end
        /// torsion boundaries share one map because both use TorsionBC. Any other name is passed to
        /// the base class.
        /// </summary>
        public override IReadOnlyDictionary<string, Enum> EnumConverter(string propertyName)
        {
            if ("CodeType" == propertyName) return mCodeTypeMap.Value;
            // Both torsion boundary properties resolve to the same lazily built dictionary
            // instance.
            if ("StartTorsionBC" == propertyName || "EndTorsionBC" == propertyName) return mBoundaryConditionMap.Value;
            if ("ConstructionType" == propertyName) return mCompositeConstructionMap.Value;
            if ("ConcreteWeight" == propertyName) return mConcreteWeightMap.Value;
            if ("DeckType" == propertyName) return mDeckTypeMap.Value;
            if ("SeismicCompact" == propertyName) return mSeismicCompactMap.Value;
            if ("SeismicCompact2010" == propertyName) return mSeismicCompact2010Map.Value;
            return base.EnumConverter(propertyName);
        }

        /// <summary>
        /// Visible matches this with Contains, so it covers "Bracing", "Bracing (Pre-composite)"
        /// and "Torsional Bracing" alike.
        /// </summary>
        const string BraceCategory = "Bracing";
        /// <summary>
        /// The category comes from the base class and is then adjusted. Example: a "Change This"
        /// property on a composite beam becomes "Composite Beam", and on a plain member becomes
        /// "Steel". A "Bracing" property on a composite beam becomes "Bracing (Pre-composite)".
        /// </summary>
        public override string Category(string propertyName)
        {
            var ret = base.Category(propertyName);
            if (ret == "Change This")
                return IsCompositeBeam ? "Composite Beam" : "Steel";
            if (ret == "Bracing" && IsCompositeBeam)
                return ret + " (Pre-composite)";
            return ret;
        }

        public override bool Visible(string propertyName, string categoryName)
        {
            // This test must come before the Contains(BraceCategory) test, because "Torsional
            // Bracing" also contains "Bracing". Torsional bracing is shown only for non-composite
            // members.
            if (categoryName == TorsionalBraceCategory) return !IsCompositeBeam;

            // A shored composite beam has no pre-composite demands, per the ConstructionType
            // description, so every bracing group is hidden for it.
            if (categoryName.Contains(BraceCategory) && IsCompositeBeam && ConstructionType == CompositeConstructionType.Shored)
                return false;
            if (propertyName == "StrongBraceType") // For composite the strong brace cat is not there
                return !IsCompositeBeam;

            // For a non-composite member the slab and deck groups are hidden outright. For a
            // composite beam, control falls through to the property checks below, such as deck
            // type and spandrel.
            if (categoryName == "Concrete Slab" || categoryName == "Deck and Anchors")
                if (!IsCompositeBeam) return false;

            // Weak-axis deflection settings are hidden for composite beams; otherwise the base
            // class decides.
            if (propertyName == "WeakDeflectionType" || propertyName == "LiveDeflectionLimitWeak" ||
                propertyName == "WindOrSnowDeflectionLimitWeak" || propertyName == "DeadPlusLiveDeflectionLimitWeak" ||
                propertyName == "OtherDeflectionLimitWeak") return !IsCompositeBeam && base.Visible(propertyName, categoryName);

            // The Fy, Cb and HSS t_des values are shown only while their override is on, which
            // means the nullable value in mOriginal is set.
            if (propertyName == "Fy")
                return mOriginal.Fy != null;
            // Cb is also hidden for composite beams even when an override exists.
            if (propertyName == "Cb")
                return IsCompositeBeam ? false : mOriginal.Cb != null;
            if (propertyName == "HSStdes")
                return mOriginal.HSStdes != null;
            if (propertyName == "AdvancedTorsionCheck")
                return !IsCompositeBeam;
            // The warping boundary conditions matter only with advanced torsion, which is itself
            // hidden for composite beams.
            if (propertyName == "StartTorsionBC" || propertyName == "EndTorsionBC")
                return !IsCompositeBeam && AdvancedTorsionCheck;

            // Only one of the two "Seismic Compactness" rows is shown. An AISC 2005 specification
            // shows the 2005 property. AISC 2010, 2016 and 2022 show the ductility property. Other
            // specifications show neither.
            if (propertyName == "SeismicCompact")
                return SteelCodes.IsAISC2005(mOriginal.CodeType);
            if (propertyName == "SeismicCompact2010")
                return SteelCodes.IsAISC2010(mOriginal.CodeType) ||
                       SteelCodes.IsAISC2016(mOriginal.CodeType) ||
                       SteelCodes.IsAISC2022(mOriginal.CodeType);
            // Example: with AISC 2016, Ry is always shown. With AISC 2022 it is shown only when
            // the ductility type is not Not.
            if (propertyName == "MaterialRy")
                return SteelCodes.IsAISC2016(mOriginal.CodeType) ||
                       (SteelCodes.IsAISC2022(mOriginal.CodeType) && mOriginal.SeismicDuctileType != SeismicDuctility2010.Not);
            if (propertyName == "CheckConstrainedFTB")
                return SteelCodes.IsAISC2016(mOriginal.CodeType) || SteelCodes.IsAISC2022(mOriginal.CodeType);

            // CompositeParams falls back to defaults, so this reads safely from null composite
            // data. IsCompositeBeam is still checked so that the default's flag cannot show the
            // row.
            if (propertyName == "SpandrelOverhang")
                return IsCompositeBeam && CompositeParams.IsSpandrel;

            // The database profile and rib and weight fields are hidden when the deck type is
            // None, since there is no deck to describe.
            if (propertyName == "DatabaseDeckProfile" || propertyName == "DeckRibHeight" || propertyName == "DeckRibWidth" ||
                propertyName == "DeckRibSpacing" || propertyName == "DeckWeight")
                return IsCompositeBeam && CompositeParams.DeckType != MetalDeck.None;

            if (propertyName == "StudParameters" || propertyName == "StudText" || propertyName == "StudSpacingText")
                return IsCompositeBeam;

            return base.Visible(propertyName, categoryName);
        }

        /// <summary>
        /// Whether a member is composite is not stored as a flag; it is the presence of composite
        /// beam parameters in the builder.
        /// </summary>
        [DisplayName("Composite Beam?"), BooleanText("Yes", "No")]
        [Description("Is the member intended to be a composite beam?")]
        [Category("Change This")]
        public bool IsCompositeBeam
        {
            // Slab, deck and stud getters elsewhere read through CompositeParams, so they still
            // return default values when this is false.
            get { return mOriginal.CompositeBeamParameters != null; }
            set
            {
                mTemplate = null;
                if (IsCompositeBeam != value)
                {
                    UpdateTemplate();
                    // Turning the flag on installs the preferred composite parameters. Turning it
                    // off sets them to null, which drops every slab, deck and stud value from the
                    // template.
                    mTemplate.CompositeBeamParameters = value ? CompositeBeamParameters.GetPrefered() : null;
                }
            }
        }

        /// <summary>
        /// The value is stored in the builder's SeismicCompact2005 field. Visible shows this
        /// property only for AISC 2005 specifications.
        /// </summary>
        [DisplayName("Seismic Compactness")]
        [Description("Specify whether sections should be checked for seismic compactness per the AISC\r\nSeismic Provisions (341). Special Moment Frame and Buckling-Restrained Braced \r\nFrame systems have special compactness criteria.")]
        [Category("Change This")]
        public SeismicCompact2005 SeismicCompact
        {
            get { return mOriginal.SeismicCompact2005; }
            set
            {
                mTemplate = null;
                if (SeismicCompact != value)
                {
                    UpdateTemplate();
                    mTemplate.SeismicCompact2005 = value;
                }
            }
        }

        /// <summary>
        /// This shares its display name with SeismicCompact; the property name keeps them apart in
        /// EnumConverter and Visible. The value lives in SeismicDuctileType.
        /// </summary>
        [DisplayName("Seismic Compactness")]
        [Description("Specify whether sections should be checked for seismic compactness per the AISC\r\nSeismic Provisions (341).")]
        [Category("Change This")]
        public SeismicDuctility2010 SeismicCompact2010
        {
            get { return mOriginal.SeismicDuctileType; }
            set
            {
                mTemplate = null;
                if (SeismicCompact2010 != value)
                {
                    UpdateTemplate();
                    mTemplate.SeismicDuctileType = value;
                }
            }
        }

        /// <summary>
        /// The Units attribute limits entry to the range 1.0 to 2.0. Doubles are compared with
        /// DoubleUtility.Equals rather than with !=.
        /// </summary>
        [DisplayName("  Material Ry")]
        [Description("Ratio of the expected yield stress to the specified minimum yield stress, Fy")]
        [Category("Change This"), Units(ETUnit.UNITLESS_UNIT, ETUnitRange.SPECIFIED_RANGE, 1.0, 2.0)]
        public double MaterialRy
        {
            get { return mOriginal.MaterialRy; }
            set
            {
                mTemplate = null;
                // When DoubleUtility.Equals treats the value as equal, the template stays null.
                if (!DoubleUtility.Equals(MaterialRy, value))
                {
                    UpdateTemplate();
                    mTemplate.MaterialRy = value;
                }
            }
        }

        /// <summary>
        /// Visible shows this only for AISC 2016 and AISC 2022 specifications.
        /// </summary>
        [DisplayName("Check Constrained Axis FTB?"), BooleanText("Yes", "No")]
        [Description("Should the limit state of Constrained Axis Flexural-Torsional Buckling be checked?\r\nThis Limit State only applies to I-shaped members with minor-axis lateral bracing at the flange. See AISC 360 Section E4.(d)")]
        [Category("Change This")]
        public bool CheckConstrainedFTB
        {
            get { return mOriginal.CheckConstrainedFTB; }
            set
            {
                mTemplate = null;
                if (CheckConstrainedFTB != value)
                {
                    UpdateTemplate();
                    mTemplate.CheckConstrainedFTB = value;
                }
            }
        }

        /// <summary>
        /// The getter reads through CompositeParams, so a non-composite member shows the default
        /// construction type. Choosing Shored makes Visible hide all bracing groups.
        /// </summary>
        [DisplayName("Construction Type"), Category("Concrete Slab")]
        [Description("Define the pre-composite demands (strength and deflection) for the beam-slab system.\nShored: The beam is continuously shored during construction resulting in no pre-composite demands.\nUnshored (Approximate): Calculate the pre-composite demands using a simple-span beam model loaded uniformly by the weight of the beam, slab, and deck.\nUnshored (Defined Loads): Use the analysis results from load combinations marked as 'Construction' to determine pre-composite demands.")]
        public CompositeConstructionType ConstructionType
        {
            get { return CompositeParams.ConstructionType; }
            set
            {
                mTemplate = null;
                if (ConstructionType != value)
                {
                    UpdateTemplate();
                    // The new composite parameters are derived from mOriginal's with one field
                    // changed. Other slab and deck values carry over from the original.
                    mTemplate.CompositeBeamParameters = mOriginal.CompositeBeamParameters.WithConstructionType(value);
                }
            }
        }

        [DisplayName("Strength, f'c"), Category("Concrete Slab")]
        [Units(ETUnit.STRESS_UNIT, ETUnitRange.POSITIVE_VALUE)]
        [Description("Specifies the 28-day compressive strength of the concrete.")]
        public double Fc
        {
            // Like the other slab and deck getters, this returns the default composite value when
            // the member is not composite.
            get { return CompositeParams.Fc; }
            set
            {
                mTemplate = null;
                if (!DoubleUtility.Equals(Fc, value))
                {
                    UpdateTemplate();
                    // Each composite setter replaces the template's whole CompositeBeamParameters
                    // with a copy-with-one-change, so only the last edited slab or deck field
                    // differs from the original.
                    mTemplate.CompositeBeamParameters = mOriginal.CompositeBeamParameters.WithFc(value);
                }
            }
        }

        [DisplayName("Thickness"), Category("Concrete Slab")]
        [Units(ETUnit.LENGTH_SMALL_UNIT, ETUnitRange.POSITIVE_VALUE)]
        [Description("Specifies the slab height, as measured from the top of the slab to the top of the steel beam.")]
        public double SlabThickness
        {
            get { return CompositeParams.SlabThickness; }
            set
            {
                mTemplate = null;
                if (!DoubleUtility.Equals(SlabThickness, value))
                {
                    UpdateTemplate();
                    mTemplate.CompositeBeamParameters = mOriginal.CompositeBeamParameters.WithSlabThickness(value);
                }
            }
        }

        [DisplayName("Weight")]
        [Description("Selects from typical concrete unit weights.  Normal-weight concrete is the default.  \r\nLightweight concrete may reduce shear stud capacities."), Category("Concrete Slab")]
        public ConcreteWeight ConcreteWeight
        {
            get { return CompositeParams.ConcreteWeight; }
            set
            {
                mTemplate = null;
                if (ConcreteWeight != value)
                {
                    UpdateTemplate();
                    mTemplate.CompositeBeamParameters = mOriginal.CompositeBeamParameters.WithConcreteWeight(value);
                }
            }
        }

        [DisplayName("Beam Spacing"), Category("Concrete Slab")]
        [Description("Defines the distance between adjacent beams.  Effective slab width is based on this value.\r\nYou should conservatively use the smallest applicable distance.")]
        [Units(ETUnit.LENGTH_LARGE_UNIT, ETUnitRange.POSITIVE_VALUE)]
        public double BeamSpacing
        {
            get { return CompositeParams.BeamSpacing; }
            set
            {
                mTemplate = null;
                if (!DoubleUtility.Equals(BeamSpacing, value))
                {
                    UpdateTemplate();
                    mTemplate.CompositeBeamParameters = mOriginal.CompositeBeamParameters.WithBeamSpacing(value);
                }
            }
        }

        /// <summary>
        /// This flag controls whether Visible shows SpandrelOverhang.
        /// </summary>
        [DisplayName("Is Spandrel?"), Category("Concrete Slab")]
        [Description("If members in this group are spandrel beams (at the edge of the slab), check this box and\r\nenter the slab overhang below."), BooleanText("Yes", "No")]
        public bool IsSpandrel
        {
            get { return CompositeParams.IsSpandrel; }
            set
            {
                mTemplate = null;
                if (IsSpandrel != value)
                {
                    UpdateTemplate();
                    mTemplate.CompositeBeamParameters = mOriginal.CompositeBeamParameters.WithIsSpandrel(value);
                }
            }
        }

        /// <summary>
        /// The overhang is stored as the composite parameters' EdgeDistance.
        /// </summary>
        [DisplayName("  Overhang"), Category("Concrete Slab")]
        [Description("Specifies the distance from the centerline of the beam to the edge of the slab for spandrel beams.\r\nThis value is used in determining the effective width of the slab.")]
        [Units(ETUnit.LENGTH_LARGE_UNIT, ETUnitRange.POSITIVE_VALUE)]
        public double SpandrelOverhang
        {
            get { return CompositeParams.EdgeDistance; }
            set
            {
                mTemplate = null;
                if (!DoubleUtility.Equals(SpandrelOverhang, value))
                {
                    UpdateTemplate();
                    mTemplate.CompositeBeamParameters = mOriginal.CompositeBeamParameters.WithEdgeDistance(value);
                }
            }
        }


        /// <summary>
        /// The value is only the fixed text "Define..."; with the DialogControl attribute it serves
        /// as the entry point for editing anchors. SetStudParameters applies the result.
        /// </summary>
        [DisplayName("Anchors"), Category("Deck and Anchors")]
        [Description("Click to define the anchor parameters.")]
        [DialogControl]
        public string StudParameters { get { return "Define..."; } }

        /// <summary>
        /// The null-conditional yields null for a non-composite member; Visible hides this row in
        /// that case anyway.
        /// </summary>
        [DisplayName("  Type"), Category("Deck and Anchors")]
        [Description("The stud Type, Length, and Number of transverse rows.")]
        public string StudText { get { return mOriginal.CompositeBeamParameters?.Studs.PrintStuds; } }

        [DisplayName("  Spacing"), Category("Deck and Anchors")]
        [Description("The number of equal member divisions and the corresponding stud spacing values.")]
        public string StudSpacingText { get { return mOriginal.CompositeBeamParameters?.Studs.PrintSpacing; } }

        /// <summary>
        /// Setting None hides the database profile and all rib and deck weight fields through
        /// Visible.
        /// </summary>
        [DisplayName("Deck Type"), Category("Deck and Anchors")]
        [Description("Selects whether or not there is a metal deck and the deck's orientation.  This choice\r\naffects shear stud capacities, size and spacing requirements.")]
        public MetalDeck DeckType
        {
            get { return CompositeParams.DeckType; }
            set
            {
                mTemplate = null;
                if (DeckType != value)
                {
                    UpdateTemplate();
                    mTemplate.CompositeBeamParameters = mOriginal.CompositeBeamParameters.WithDeckType(value);
                }
            }
        }

        /// <summary>
        /// Like StudParameters, this read-only text only labels a dialog entry; SetDeckProperties
        /// applies the chosen deck's dimensions.
        /// </summary>
        [DisplayName("  Database Profile"), DialogControl, Category("Deck and Anchors")]
        [Description("Select deck properties from the steel deck database.")]
        public string DatabaseDeckProfile { get { return "Select..."; } }

        [DisplayName("  Rib Height"), Category("Deck and Anchors")]
        [Description("Total height, or depth, of the metal deck.  This height reduces the effective thickness of the slab.")]
        [Units(ETUnit.LENGTH_SMALL_UNIT, ETUnitRange.POSITIVE_VALUE)]
        public double DeckRibHeight
        {
            get { return CompositeParams.DeckRibHeight; }
            set
            {
                mTemplate = null;
                if (!DoubleUtility.Equals(DeckRibHeight, value))
                {
                    UpdateTemplate();
                    mTemplate.CompositeBeamParameters = mOriginal.CompositeBeamParameters.WithDeckRibHeight(value);
                }
            }
        }

        [DisplayName("  Rib Width"), Category("Deck and Anchors")]
        [Description("Specifies the average rib width of the metal deck.  You may enter the haunch width\r\nif the deck is split over the beam.")]
        [Units(ETUnit.LENGTH_SMALL_UNIT, ETUnitRange.POSITIVE_VALUE)]
        public double DeckRibWidth
        {
            get { return CompositeParams.DeckRibWidth; }
            set
            {
                mTemplate = null;
                if (!DoubleUtility.Equals(DeckRibWidth, value))
                {
                    UpdateTemplate();
                    mTemplate.CompositeBeamParameters = mOriginal.CompositeBeamParameters.WithDeckRibWidth(value);
                }
            }
        }

        [DisplayName("  Rib Spacing"), Category("Deck and Anchors")]
        [Description("Specifies the rib spacing of the metal deck.")]
        [Units(ETUnit.LENGTH_SMALL_UNIT, ETUnitRange.POSITIVE_VALUE)]
        public double DeckRibSpacing
        {
            get { return CompositeParams.DeckRibSpacing; }
            set
            {
                mTemplate = null;
                if (!DoubleUtility.Equals(DeckRibSpacing, value))
                {
                    UpdateTemplate();
                    mTemplate.CompositeBeamParameters = mOriginal.CompositeBeamParameters.WithDeckRibSpacing(value);
                }
            }
        }

        [DisplayName("  Deck Weight"), Category("Deck and Anchors")]
        [Description("The weight of the metal decking.")]
        [Units(ETUnit.PRESSURE_UNIT, ETUnitRange.NOT_NEGATIVE_VALUE)]
        public double DeckWeight
        {
            get { return CompositeParams.DeckWeight; }
            set
            {
                mTemplate = null;
                if (!DoubleUtility.Equals(DeckWeight, value))
                {
                    UpdateTemplate();
                    mTemplate.CompositeBeamParameters = mOriginal.CompositeBeamParameters.WithDeckWeight(value);
                }
            }
        }

        /// <summary>
        /// The override is on exactly when mOriginal has an Fy value. Turning it on stores 36.0,
        /// and turning it off clears Fy to null.
        /// </summary>
        [DisplayName("Override Fy?"), Category("Overrides")]
        [Description("Specify a Fy value to use in all checks, and ignore material Fy defined in the model \r\nand the design material.  (If you have mill certification that a material yield is \r\ngreater than the minimum you may be able to use the extra capacity.)")]
        [BooleanText("Yes", "No")]
        public bool OverrideFy
        {
            get { return mOriginal.Fy != null; }
            set
            {
                mTemplate = null;
                if (OverrideFy != value)
                {
                    UpdateTemplate();
                    mTemplate.Fy = value ? 36.0 : default(double?);
                }
            }
        }

        [DisplayName(" Fy"), Category("Overrides")]
        [Units(ETUnit.STRESS_UNIT, ETUnitRange.POSITIVE_VALUE)]
        [Description("Enter a yield stress to use for material properties instead of the minimum yield stress\r\nspecified in the database material.  This is an optional override.")]
        public double Fy
        {
            // While no override exists, 50.0 is reported, but Visible hides this row then.
            // Example: setting Fy to 50 with no override compares equal and changes nothing.
            // Setting it to 42 stores 42, which also makes OverrideFy read true.
            get { return mOriginal.Fy ?? 50.0; }
            set
            {
                mTemplate = null;
                if (!DoubleUtility.Equals(Fy, value))
                {
                    UpdateTemplate();
                    mTemplate.Fy = value;
                }
            }
        }

        [DisplayName("Override Cb?"), Category("Overrides")]
        [Description("Disables the automatic determination of Cb.  In situations where beams are split into \r\nmultiple elements, Cb may be conservatively determined in the software.  Checking this\r\nallows you to perform your own calculation."), BooleanText("Yes", "No")]
        public bool OverrideCb
        {
            // The override is on exactly when Cb has a value. Enabling it stores 1.0, the same
            // value the Cb getter reports when there is none.
            get { return mOriginal.Cb != null; }
            set
            {
                mTemplate = null;
                if (OverrideCb != value)
                {
                    UpdateTemplate();
                    mTemplate.Cb = value ? 1.0 : default(double?);
                }
            }
        }

        [DisplayName(" Cb"), Category("Overrides")]
        [Units(ETUnit.UNITLESS_UNIT, ETUnitRange.POSITIVE_VALUE)]
        [Description("The Bending Coefficient (Cb), which depends on the moment gradient along the member.")]
        public double Cb
        {
            // Because the fallback and the value enabled by OverrideCb are both 1.0, setting Cb to
            // 1.0 while no override exists leaves the template null.
            get { return mOriginal.Cb ?? 1.0; }
            set
            {
                mTemplate = null;
                if (!DoubleUtility.Equals(Cb, value))
                {
                    UpdateTemplate();
                    mTemplate.Cb = value;
                }
            }
        }

        [DisplayName("Override HSS t_des?"), Category("Overrides")]
        [Description("Allows for the HSS design wall thickness, t_des, to be overridden.\r\nThis setting is ignored for shapes that do not have a rectangular tube or pipe profile."), BooleanText("Yes", "No")]
        public bool OverrideHSStdes
        {
            // The override is on exactly when HSStdes has a value. Enabling it stores 0.01,
            // matching the getter's fallback.
            get { return mOriginal.HSStdes != null; }
            set
            {
                mTemplate = null;
                if (OverrideHSStdes != value)
                {
                    UpdateTemplate();
                    mTemplate.HSStdes = value ? 0.01 : default(double?);
                }
            }
        }

        [DisplayName(" HSS t_des"), Category("Overrides")]
        [Units(ETUnit.LENGTH_SMALL_UNIT, ETUnitRange.POSITIVE_VALUE)]
        [Description("The HSS design wall thickness, t_des, to be used in calculations involving wall thickness.\r\nNote, this does not affect overall section properties of the shape.")]
        public double HSStdes
        {
            // Setting any value other than the 0.01 fallback stores it and so turns the override
            // on.
            get { return mOriginal.HSStdes ?? 0.01; }
            set
            {
                mTemplate = null;
                if (!DoubleUtility.Equals(HSStdes, value))
                {
                    UpdateTemplate();
                    mTemplate.HSStdes = value;
                }
            }
        }

        /// <summary>
        /// Shared by the three torsional brace attributes and by Visible; CategoryStartsExpanded
        /// keeps this category collapsed.
        /// </summary>
        const string TorsionalBraceCategory = "Torsional Bracing";

        [DisplayName("Advanced Torsion"), Category("Overrides")]
        [Description("Calculate warping stresses for torsion.")]
        [BooleanText("Yes", "No")]
        public bool AdvancedTorsionCheck
        {
            // TorsionParameters is read from mOriginal directly, with no null fallback like
            // CompositeParams.
            get { return mOriginal.TorsionParameters.PerformAdvancedTorsion; }
            set
            {
                mTemplate = null;
                if (AdvancedTorsionCheck != value)
                {
                    UpdateTemplate();
                    // The torsion settings are rebuilt from the original with only the
                    // advanced-check flag changed; the start and end boundaries carry over.
                    mTemplate.TorsionParameters = mOriginal.TorsionParameters.WithAdvancedTorsionCheck(value);
                }
            }
        }

        [DisplayName(" Start Boundary"), Category("Overrides")]
        [Description("Specify the type of warping restraint at the start of the member.")]
        public TorsionBC StartTorsionBC
        {
            get { return mOriginal.TorsionParameters.StartBC; }
            set
            {
                mTemplate = null;
                if (StartTorsionBC != value)
                {
                    UpdateTemplate();
                    // Only the start boundary changes; the end boundary and advanced flag come
                    // from the original torsion parameters.
                    mTemplate.TorsionParameters = mOriginal.TorsionParameters.WithStartBC(value);
                }
            }
        }

        [DisplayName(" End Boundary"), Category("Overrides")]
        [Description("Specify the type of warping restraint at the end of the member.")]
        public TorsionBC EndTorsionBC
        {
            get { return mOriginal.TorsionParameters.EndBC; }
            set
            {
                mTemplate = null;
                if (EndTorsionBC != value)
                {
                    UpdateTemplate();
                    // Only the end boundary changes; the start boundary and advanced flag come
                    // from the original torsion parameters.
                    mTemplate.TorsionParameters = mOriginal.TorsionParameters.WithEndBC(value);
                }
            }
        }

        [DisplayName("Lateral Top (+y)"), Category(TorsionalBraceCategory)]
        [Description("Do the braces at the specified locations provide torsional restraint?\r\nThis is used to determine the Torsional Unbraced Length"), BooleanText("Torsion Restrained", "Torsion Unrestrained")]
        public bool TopBraceIsTorsion
        {
            // Each of the three torsional flags reads and writes the bracing for a single
            // BraceLocation. This whole category is hidden for composite beams.
            get { return mOriginal.Bracing.IsTorsionalRestraint(BraceLocation.TopLateral); }
            set
            {
                mTemplate = null;
                if (TopBraceIsTorsion != value)
                {
                    UpdateTemplate();
                    // The new bracing is derived from the original's with one location's torsional
                    // restraint changed.
                    mTemplate.Bracing = mOriginal.Bracing.WithTorsionalRestraint(BraceLocation.TopLateral, value);
                }
            }
        }

        [DisplayName("Lateral Bottom (-y)"), Category(TorsionalBraceCategory)]
        [Description("Do the braces at the specified locations provide torsional restraint?\r\nThis is used to determine the Torsional Unbraced Length"), BooleanText("Torsion Restrained", "Torsion Unrestrained")]
        public bool BottomBraceIsTorsion
        {
            get { return mOriginal.Bracing.IsTorsionalRestraint(BraceLocation.BottomLateral); }
            set
            {
                mTemplate = null;
                if (BottomBraceIsTorsion != value)
                {
                    UpdateTemplate();
                    mTemplate.Bracing = mOriginal.Bracing.WithTorsionalRestraint(BraceLocation.BottomLateral, value);
                }
            }
        }

        [DisplayName("Strong (z)"), Category(TorsionalBraceCategory)]
        [Description("Do the braces at the specified locations provide torsional restraint?\r\nThis is used to determine the Torsional Unbraced Length"), BooleanText("Torsion Restrained", "Torsion Unrestrained")]
        public bool StrongBraceIsTorsion
        {
            get { return mOriginal.Bracing.IsTorsionalRestraint(BraceLocation.Strong); }
            set
            {
                mTemplate = null;
                if (StrongBraceIsTorsion != value)
                {
                    UpdateTemplate();
                    mTemplate.Bracing = mOriginal.Bracing.WithTorsionalRestraint(BraceLocation.Strong, value);
                }
            }
        }

        /// <summary>
        /// Checks run in order, so "Bracing" and "Bracing (Pre-composite)" start expanded, while
        /// "Torsional Bracing" is caught by the same Contains test and starts collapsed. Categories
        /// not listed, such as "Composite Beam", "Concrete Slab" and "Deck and Anchors", are
        /// decided by the base class.
        /// </summary>
        public override bool CategoryStartsExpanded(string categoryName)
        {
            if (categoryName == "Steel") return true;
            if (categoryName.Contains("Bracing"))
                return !categoryName.Contains("Torsional");
            if (categoryName == "Deflections - Strong (dy)") return true;
            if (categoryName == "Deflections - Weak (dz)") return true;
            if (categoryName == "Axial") return false;
            if (categoryName == "Size Constraints") return true;
            if (categoryName == "Overrides") return false;
            return base.CategoryStartsExpanded(categoryName);
        }
        /// <summary>
        /// The same static immutable list is returned every time.
        /// </summary>
        public override ImmutableList<string> GetOrderedCategories() { return mCategoryOrder; }
    }
}
