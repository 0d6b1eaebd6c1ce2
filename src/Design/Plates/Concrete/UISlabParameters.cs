/*
 * Presents a concrete slab or wall design parameter set as editable, categorised properties for a
 * property grid. Getters read from mOriginal, and setters write only to mTemplate, a new builder
 * constructed from mOriginal that carries a single pending change. Edits made in the nested
 * environmental and bar editors are not written into mTemplate by setters; the Template getter
 * picks them up lazily by comparing them with mOriginal. ClearTemplate rebinds the wrapper to a
 * new parameter set and resynchronises those child editors. Visibility, read-only state, category
 * order and enum label maps are supplied through UIObject overrides.
 */
using System;
using System.ComponentModel;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using System.Diagnostics.CodeAnalysis;
using IXRARIX.Data;
using IXRARIX.Core.Units;
using IXRARIX.Design.Members.Concrete;
using IXRARIX.Core.Geometry;
using IXRARIX.Core.Interfaces;
using IXRARIX.Core.Utility;
using IXRARIX.Core.Utility.Reflection;

namespace IXRARIX.Design.Plates.Concrete
{
	using static ConcreteCodes;
	using IXRARIXDescription = System.ComponentModel.DescriptionAttribute;
	using IXRARIXDisplay = System.ComponentModel.DisplayNameAttribute;
	using IXRARIXCategory = System.ComponentModel.CategoryAttribute;


	/// <summary>
	/// At most one edit is pending at a time. Every setter first nulls mTemplate, so changing two
	/// properties in a row leaves only the second change in Template.
	/// </summary>
	[IXRARIXDisplay("Slab Design")]
	public class UISlabParameters : UIObject
	{
		/// <summary>
		/// The parameter set being displayed. It is assigned by the constructor and replaced only
		/// by ClearTemplate.
		/// </summary>
		[Browsable(false)]
		public ConcreteSlabParameterBuilder Original => mOriginal;

		private ConcreteSlabParameterBuilder mOriginal;

		/// <summary>
		/// The pending edited copy, or null when no setter has produced a change since the last
		/// reset.
		/// </summary>
		private ConcreteSlabParameterBuilder mTemplate;
		[Browsable(false)]
		public ConcreteSlabParameterBuilder Template
		{
			get
			{
				// With no setter edit pending, child-editor changes are checked instead.
				// Environmental parameters are checked first, and the bar editor is checked only
				// when they show no change.
				if (mTemplate == null)
				{
					// A template object that compares unequal (!=) with the original's
					// environmental parameters is treated as an edit and put on a fresh copy.
					if (EnviroParameters.Template != null && EnviroParameters.Template != mOriginal.EnviroParameters)
					{
						UpdateTemplate();
						mTemplate.EnviroParameters = EnviroParameters.Template;
					}
					else
					{
						// GetReinf rebuilds the original reinforcement with the bar editor's bars,
						// and Equals against the original then decides whether any bar was edited.
						ISlabReinforcement reinf = GetReinf();
						if (reinf != null && !reinf.Equals(mOriginal.Reinforcement))
						{
							UpdateTemplate(); mTemplate.Reinforcement = reinf;
						}
					}
				}
				// This can still be null when nothing changed. Once a setter has created
				// mTemplate, child-editor edits are not folded into it here.
				return mTemplate;
			}
		}

		/// <summary>
		/// Rebinds to a new parameter set and resyncs the child editors. It returns true when the
		/// bar set rebuilt from the new reinforcement compares equal (==) to what the bar editor
		/// held before.
		/// </summary>
		public bool ClearTemplate(ConcreteSlabParameterBuilder original)
		{
			mOriginal = original;
			mTemplate = null;
			// The environmental editor must be reset to the new original because the Template
			// getter compares its template with mOriginal.EnviroParameters. Otherwise a stale
			// value would be reported as an edit.
			EnviroParameters.ResetTemplate(mOriginal.EnviroParameters, mOriginal.CodeType);
			// The previous bar set is kept only to compute the return value.
			SlabBars old = Bars.Bars; Bars.Bars = GetSlabBars();
			Bars.UseOneLayer = mOriginal.UseOneLayer;
			Bars.UseMetric = mOriginal.UseMetricBars;
			return Bars.Bars == old;
		}

		/// <summary>
		/// Discards any earlier pending edit and starts a new copy from mOriginal. Callers apply
		/// exactly one change to it afterwards.
		/// </summary>
		public void UpdateTemplate()
		{
			mTemplate = new ConcreteSlabParameterBuilder(mOriginal);
		}

		/// <summary>
		/// Replaces any pending edit with one that sets an arbitrary x-bar vector. mXDirectionType
		/// is left unchanged.
		/// </summary>
		public void SetCustomRebarXVector(ImmutableVector barX)
		{
			UpdateTemplate(); mTemplate.RebarXVector = barX;
		}

		/// <summary>
		/// SetRebarXDirection maps the three GLOBAL values from axis-aligned vectors. CUSTOM covers
		/// every other vector.
		/// </summary>
		public enum ETRebarXDirection
		{
			GLOBAL_X, GLOBAL_Y, GLOBAL_Z, CUSTOM
		}

		/// <summary>
		/// thickness is fixed for the life of the wrapper. The cover getters use it to turn the
		/// reinforcement into top and bottom cover distances.
		/// </summary>
		public UISlabParameters(ConcreteSlabParameterBuilder parameters, double thickness)
		{
			// Every later line dereferences parameters, so it has to be non-null.
			Debugging.AssertObject(parameters, "parameters sent to UISlabParameters");  
			mOriginal = parameters;
			EnviroParameters = new UIEnviroParameters(mOriginal.EnviroParameters, mOriginal.CodeType);
			// The bar editor starts from the bars held in the current reinforcement. GetReinf
			// later reads them back from it.
			mBars = new UISlabBars(parameters.UseOneLayer, GetSlabBars(), parameters.UseMetricBars);
			mTemplate = null;
			mThickness = thickness;
			// The stored vector is classified so that the direction drop-down shows a matching
			// global axis.
			mXDirectionType = SetRebarXDirection(mOriginal.RebarXVector);
		}

		/// <summary>
		/// Tests X, then Y, then Z with IsAligned(..., true), and the first match wins. For
		/// example, a vector pointing along the Y axis fails the X test and yields GLOBAL_Y. A
		/// vector matching none of the three tests yields CUSTOM.
		/// </summary>
		private ETRebarXDirection SetRebarXDirection(ImmutableVector rebarXVector)
		{
			if (rebarXVector.IsAligned(Cartesian.X, true))
			{
				return ETRebarXDirection.GLOBAL_X;
			}
			if (rebarXVector.IsAligned(Cartesian.Y, true))
			{
				return ETRebarXDirection.GLOBAL_Y;
			}
			if (rebarXVector.IsAligned(Cartesian.Z, true))
			{
				return ETRebarXDirection.GLOBAL_Z;
			}
			return ETRebarXDirection.CUSTOM;
		}

		/// <summary>
		/// A bar editor variant whose labels name the local direction. For a location where IsX is
		/// true, it gives "Size (x-dir)" and "Spacing (x-dir)", and otherwise the y labels.
		/// </summary>
		private class UIBars : UISlabBars
		{
			public UIBars(bool oneLayer, SlabBars bars, bool? useMetric) : base(oneLayer, bars, useMetric)
			{
			}

			protected override string SizeName(Location location)
			{
				return "Size (" + Dir(location) + "-dir)";
			}
			protected override string SizeDescription(Location location)
			{
				return Description(location);
			}
			protected override string SpacingName(Location location)
			{
				return "Spacing (" + Dir(location) + "-dir)";
			}
			protected override string SpacingDescription(Location location)
			{
				return Description(location);
			}

			/// <summary>
			/// Combines the mat name from MatName with the direction letter into one tooltip
			/// sentence, used for both sizes and spacings.
			/// </summary>
			private static string Description(Location location)
			{
				return MatName(location) + " reinforcement details in the local " + Dir(location) + "-direction for the wall/slab.";
			}
			private static string Dir(Location location)
			{
				return IsX(location) ? "x" : "y";
			}
		}

		/// <summary>
		/// Sort key for BrowsableProperties. A category missing from this list gets IndexOf -1 and
		/// therefore sorts ahead of every listed category.
		/// </summary>
		static readonly ImmutableList<string> mCategoryOrder = ImmutableList<string>.Empty.Add("Concrete").Add("Minimum Steel").Add("Reinforcement (General)").Add("Reinforcement (Top Mat)").Add("Reinforcement (Bottom Mat)").Add("Reinforcement (Single Mat)").Add("Environmental Structures");

		private readonly double mThickness;
		/// <summary>
		/// Kept separately from mOriginal because choosing CUSTOM writes no vector. This field is
		/// then the only record of the choice, and Visible uses it to show CustomXVector.
		/// </summary>
		private ETRebarXDirection mXDirectionType;

		/// <summary>
		/// Holds the bar size and spacing edits until the Template getter reads them back through
		/// GetReinf.
		/// </summary>
		private readonly UISlabBars mBars;


		/// <summary>
		/// Maps display labels to specification values for the CodeType drop-down. The map is built
		/// on the first access to Value, with ConcreteCodes.Name as the label.
		/// </summary>
		static readonly Lazy<IReadOnlyDictionary<string, Enum>> mCodeTypeMap = MakeLazyMap(SlabSpecifications, (Specification s) => ConcreteCodes.Name(s));


		/// <summary>
		/// This property has no setter, so thickness cannot be edited through this wrapper.
		/// </summary>
		[IXRARIXCategory("Concrete"), IXRARIXDisplay("Thickness"), IXRARIXDescription("Concrete slab thickness.")]
		[Units(ETUnit.LENGTH_SMALL_UNIT, ETUnitRange.POSITIVE_VALUE)]
		public double Thickness
		{
			get
			{
				return mThickness;
			}
		}

		[IXRARIXDescription("The specification used for code checks and design."), IXRARIXCategory("Concrete"), IXRARIXDisplay("Specification")]
		public Specification CodeType
		{
			get
			{
				return mOriginal.CodeType;
			}
			set
			{
				// Every setter follows the same pattern. It drops the pending copy first, then
				// compares the value with mOriginal, not with the pending copy, so setting the
				// original value back simply cancels an earlier edit.
				mTemplate = null;
				if (mOriginal.CodeType != value)
				{
					UpdateTemplate();
					mTemplate.CodeType = value;
					// Categories are invalidated because Visible's answers for EnviroParameters
					// and HighSeismic depend on the code type.
					InvalidateCategories();
				}
			}
		}

		[IXRARIXDisplay("High Seismic?"), IXRARIXDescription("When this box is checked, lower capacity reduction factors (phi) will be used. See ACI 21.2.4")]
		[BooleanText("Yes", "No"), IXRARIXCategory("Concrete")]
		public bool HighSeismic
		{
			get
			{
				return mOriginal.HighSeismic;
			}
			set
			{
				mTemplate = null;
				if (HighSeismic != value)
				{
					UpdateTemplate();
					mTemplate.HighSeismic = value;
				}
			}
		}

		[IXRARIXDescription("Should the elements use the seismic overstrength load combinations for design?"), IXRARIXCategory("Concrete"), BooleanText("Yes", "No"), IXRARIXDisplay("Overstrength?")]
		public bool UseSeismicOverstrength
		{
			get
			{
				return mOriginal.UseSeismicOverstrength;
			}
			set
			{
				mTemplate = null;
				if (UseSeismicOverstrength != value)
				{
					UpdateTemplate();
					mTemplate.UseSeismicOverstrength = value;
				}
			}
		}

		/// <summary>
		/// Inverted view of Enabled: a value of true here means the builder's Enabled is false.
		/// </summary>
		[IXRARIXDescription("When turned on, plates in this mesh will not be checked."), IXRARIXCategory("Concrete"), IXRARIXDisplay("Disable Checks?"), BooleanText("Yes", "No")]
		public bool DisableChecks
		{
			get
			{
				return !mOriginal.Enabled;
			}
			set
			{
				mTemplate = null;
				if (DisableChecks != value)
				{
					UpdateTemplate();
					mTemplate.Enabled = !value;
				}
			}
		}

		/// <summary>
		/// Maps labels to values for the Min. Steel Placement drop-down. Labels come from
		/// ConcreteSlabUtility.Description, and the map is built on first use.
		/// </summary>
		static readonly Lazy<IReadOnlyDictionary<string, Enum>> mMinimumSteelPlacementDictionary = MakeLazyMap(ConcreteSlabUtility.MinSteelPlacementTypes, (MinimumSteelPlacement p) => ConcreteSlabUtility.Description(p));

		/// <summary>
		/// This value drives Visible for IsXVerticalDirection, MinimumSteelPlacement and both
		/// custom ratio properties.
		/// </summary>
		[IXRARIXDescription("Select the method used to calculate the minimum reinforcement ratio for design checks."), IXRARIXCategory("Minimum Steel"), IXRARIXDisplay("Min. Steel Ratio")]
		public MinimumSteelOption MinimumSteelOption
		{
			get
			{
				return mOriginal.MinimumSteelOption;
			}
			set
			{
				mTemplate = null;
				if (MinimumSteelOption != value)
				{
					UpdateTemplate();
					mTemplate.MinimumSteelOption = value;
				}
			}
		}

		[IXRARIXDescription("Should the flexural AsMin provisions be included in checking the minimum required area of flexural reinforcement?"), BooleanText("Yes", "No"), IXRARIXDisplay("Check Flexural AsMin Provision?"), IXRARIXCategory("Minimum Steel")]
		public bool CheckFlexuralAsMin
		{
			get
			{
				return mOriginal.CheckFlexuralAsMin;
			}
			set
			{
				mTemplate = null;
				if (CheckFlexuralAsMin != value)
				{
					UpdateTemplate();
					mTemplate.CheckFlexuralAsMin = value;
				}
			}
		}

		[IXRARIXDescription("Select the method used to check the maximum bar spacing limits.\r\nMinimum spacing limits are always checked."), IXRARIXCategory("Minimum Steel"), IXRARIXDisplay("Max Spacing Limits")]
		public SpacingCheckOption SpacingCheckOption
		{
			get
			{
				return mOriginal.SpacingCheckOption;
			}
			set
			{
				mTemplate = null;
				if (SpacingCheckOption != value)
				{
					UpdateTemplate();
					mTemplate.SpacingCheckOption = value;
				}
			}
		}

		[IXRARIXDescription("Select where the minimum steel should be placed in the cross section during desing checks."), IXRARIXCategory("Minimum Steel"), IXRARIXDisplay("Min. Steel Placement")]
		public MinimumSteelPlacement MinimumSteelPlacement
		{
			get
			{
				return mOriginal.MinimumSteelPlacement;
			}
			set
			{
				mTemplate = null;
				if (MinimumSteelPlacement != value)
				{
					UpdateTemplate();
					mTemplate.MinimumSteelPlacement = value;
				}
			}
		}

		[IXRARIXDisplay("Are x-bars Vertical?"), BooleanText("Yes", "No"), IXRARIXDescription("Are the x-direction bars oriented vertically? Used for wall minimum steel calculations."), IXRARIXCategory("Minimum Steel")]
		public bool IsXVerticalDirection
		{
			get
			{
				return mOriginal.IsXVerticalDirection;
			}
			set
			{
				mTemplate = null;
				if (IsXVerticalDirection != value)
				{
					UpdateTemplate();
					mTemplate.IsXVerticalDirection = value;
				}
			}
		}

		/// <summary>
		/// Visible only when MinimumSteelOption is UserSpecifiedRatio, and the Units attribute
		/// limits input to the range 0 to 1. CustomYRhoMin below follows the same rules.
		/// </summary>
		[IXRARIXDisplay("As/Ag (x-dir)"), IXRARIXDescription("Minimum reinforcement ratio to be used for the x-direction bars during design checks."), IXRARIXCategory("Minimum Steel"), Units(ETUnit.UNITLESS_UNIT, ETUnitRange.SPECIFIED_RANGE, 0, 1)]
		public double CustomXRhoMin
		{
			get
			{
				return mOriginal.XdirectionRhoMin;
			}
			set
			{
				mTemplate = null;
				if (!DoubleUtility.Equals(CustomXRhoMin, value))
				{
					UpdateTemplate();
					mTemplate.XdirectionRhoMin = value;
				}
			}
		}

		[IXRARIXDisplay("As/Ag (y-dir)"), IXRARIXDescription("Minimum reinforcement ratio to be used for the y-direction bars during design checks."), IXRARIXCategory("Minimum Steel"), Units(ETUnit.UNITLESS_UNIT, ETUnitRange.SPECIFIED_RANGE, 0, 1)]
		public double CustomYRhoMin
		{
			get
			{
				return mOriginal.YdirectionRhoMin;
			}
			set
			{
				mTemplate = null;
				if (!DoubleUtility.Equals(CustomYRhoMin, value))
				{
					UpdateTemplate();
					mTemplate.YdirectionRhoMin = value;
				}
			}
		}

		/// <summary>
		/// Shorthand for the original reinforcement. All reinforcement getters read it, and all
		/// reinforcement setters build their With... results from it, never from the pending copy.
		/// </summary>
		private ISlabReinforcement Reinf
		{
			get
			{
				return mOriginal.Reinforcement;
			}
		}

		[IXRARIXDescription("Use metric rebar sizes during design checks?  \r\nAlso causes design results to be reported on a per meter basis.\r\nUnits for spacing and yield stress are set globally in the Project Units Dialog."), IXRARIXDisplay("Use Metric Bars?")]
		[BooleanText("Yes", "No"), IXRARIXCategory("Reinforcement (General)")]
		public bool UseMetricBars
		{
			get
			{
				return mOriginal.UseMetricBars;
			}
			set
			{
				mTemplate = null;
				if (UseMetricBars != value)
				{
					UpdateTemplate();
					mTemplate.UseMetricBars = value;
				}
			}
		}

		[IXRARIXCategory("Reinforcement (General)"), Units(ETUnit.STRESS_UNIT, ETUnitRange.POSITIVE_VALUE)]
		[IXRARIXDisplay("Steel Fy")]
		[IXRARIXDescription("Yield stress of the main longitudinal steel reinforcement in the wall/slab.")]
		public double SteelFy
		{
			get
			{
				return Reinf.Fy;
			}
			set
			{
				mTemplate = null;
				if (!DoubleUtility.Equals(SteelFy, value))
				{
					UpdateTemplate();
					// The reinforcement returned by WithFy is assigned only to the pending copy.
					mTemplate.Reinforcement = Reinf.WithFy(value);
				}
			}
		}

		[IXRARIXDescription("Choose the global direction for the x-reinforcement.")]
		[IXRARIXDisplay("Direction of x-bars")]
		[IXRARIXCategory("Reinforcement (General)")]
		public ETRebarXDirection RebarXDirection
		{
			get
			{
				return mXDirectionType;
			}
			set
			{
				mTemplate = null;
				if (RebarXDirection != value)
				{
					// The field is stored before the switch. Because of that, choosing CUSTOM,
					// which has no case, still changes the shown direction and reveals
					// CustomXVector while mTemplate stays null.
					mXDirectionType = value;
					switch ((mXDirectionType))
					{
						case ETRebarXDirection.GLOBAL_X:
							UpdateTemplate();
							mTemplate.RebarXVector = ImmutableVector.GlobalX;
							break;
						case ETRebarXDirection.GLOBAL_Y:
							UpdateTemplate();
							mTemplate.RebarXVector = ImmutableVector.GlobalY;
							break;
						case ETRebarXDirection.GLOBAL_Z:
							UpdateTemplate();
							mTemplate.RebarXVector = ImmutableVector.GlobalZ;
							break;
					}
				}
			}
		}

		/// <summary>
		/// Visible only when RebarXDirection is CUSTOM. It has no setter; the vector changes
		/// through DeltaX, DeltaY and DeltaZ or through SetCustomRebarXVector.
		/// </summary>
		[DialogControl, IXRARIXCategory("Reinforcement (General)"), IXRARIXDisplay("  X-Bar Vector")]
		public string CustomXVector
		{
			get
			{
				return mOriginal.RebarXVector.PrintVector(ETUnitFormat.NICE_UNIT, 1, ETShowUnit.NO_UNIT);
			}
		}

		/// <summary>
		/// Each component setter rebuilds the vector from its new value plus the other two
		/// components read from mOriginal. Example: starting from (1, 0, 0), setting DeltaX to 0.5
		/// and then DeltaY to 1 leaves only (1, 1, 0) pending.
		/// </summary>
		[Browsable(false)]
		public double DeltaX
		{
			get
			{
				return mOriginal.RebarXVector.X;
			}
			set
			{
				mTemplate = null;
				if (!DoubleUtility.Equals(DeltaX, value))
				{
					UpdateTemplate();
					mTemplate.SetCustomRebarXVector(value, DeltaY, DeltaZ);
				}
			}
		}

		[Browsable(false)]
		public double DeltaY
		{
			get
			{
				return mOriginal.RebarXVector.Y;
			}
			set
			{
				mTemplate = null;
				if (!DoubleUtility.Equals(DeltaY, value))
				{
					UpdateTemplate();
					mTemplate.SetCustomRebarXVector(DeltaX, value, DeltaZ);
				}
			}
		}

		[Browsable(false)]
		public double DeltaZ
		{
			get
			{
				return mOriginal.RebarXVector.Z;
			}
			set
			{
				mTemplate = null;
				if (!DoubleUtility.Equals(DeltaZ, value))
				{
					UpdateTemplate();
					mTemplate.SetCustomRebarXVector(DeltaX, DeltaY, value);
				}
			}
		}

		/// <summary>
		/// The getter yields "Single Mat" or "Double Mat". The setter treats any string other than
		/// exactly "Single Mat" as double mat.
		/// </summary>
		[IXRARIXDisplay("Bar Configuration")]
		[IXRARIXCategory("Reinforcement (General)")]
		[StringComboBox]
		[IXRARIXDescription("Configuration of the reinforcement in the wall/slab.")]
		public string BarConfiguration
		{
			get
			{
				return mOriginal.UseOneLayer ? "Single Mat" : "Double Mat";
			}
			set
			{
				mTemplate = null;
				if (BarConfiguration != value)
				{
					UpdateTemplate();
					mTemplate.UseOneLayer = value == "Single Mat";
				}
			}
		}

		/// <summary>
		/// Read-only in single-mat mode through IsPropertyReadOnly. The setter changes cover only
		/// for a TwoMatReinforcement; for any other type it leaves a pending copy identical to
		/// mOriginal.
		/// </summary>
		[IXRARIXDescription("Clear distance between the outter reinforcing mat and the top of the wall/slab.")]
		[IXRARIXCategory("Reinforcement (General)")]
		[IXRARIXDisplay("Top Cover")]
		[Units(ETUnit.LENGTH_SMALL_UNIT, ETUnitRange.POSITIVE_VALUE)]
		public double TopCover
		{
			get
			{
				return Reinf.GetTopCover(mThickness);
			}
			set
			{
				mTemplate = null;
				if (!DoubleUtility.Equals(TopCover, value))
				{
					UpdateTemplate();
					TwoMatReinforcement twomat = Reinf as TwoMatReinforcement;
					if (twomat != null) mTemplate.Reinforcement = twomat.WithTopCover(value);
				}
			}
		}

		/// <summary>
		/// Unlike TopCover, this setter handles both a two-mat and a single-mat reinforcement.
		/// </summary>
		[IXRARIXDisplay("Bottom Cover")]
		[IXRARIXCategory("Reinforcement (General)")]
		[Units(ETUnit.LENGTH_SMALL_UNIT, ETUnitRange.POSITIVE_VALUE)]
		[IXRARIXDescription("Clear distance between the outter reinforcing mat and the bottom of the wall/slab.")]
		public double BottomCover
		{
			get
			{
				return Reinf.GetBottomCover(mThickness);
			}
			set
			{
				mTemplate = null;
				if (!DoubleUtility.Equals(BottomCover, value))
				{
					UpdateTemplate();
					TwoMatReinforcement twomat = Reinf as TwoMatReinforcement;
					if (twomat != null) mTemplate.Reinforcement = twomat.WithBottomCover(value);
					else
					{
						SingleMatReinforcement onemat = Reinf as SingleMatReinforcement;
						if (onemat != null) mTemplate.Reinforcement = onemat.WithBottomCover(value);
					}
				}
			}
		}

		/// <summary>
		/// Exposes the bar editor. Its edits reach Template only through GetReinf, not through any
		/// setter on this class.
		/// </summary>
		public UISlabBars Bars => mBars;

		/// <summary>
		/// Shown only in double-mat mode. The getter returns false whenever the reinforcement is
		/// not a TwoMatReinforcement.
		/// </summary>
		[IXRARIXDescription("Are the x-direction bars the top layer (local +z side) of the mat?"), IXRARIXDisplay("Are x-bars Top Layer?"), IXRARIXCategory("Reinforcement (Top Mat)")]
		[BooleanText("Yes", "No")]
		public bool AreTopMatXBarsTopLayer
		{
			get
			{
				return GetDoubleMatOrientation(true);
			}
			set
			{
				mTemplate = null;
				if (AreTopMatXBarsTopLayer != value)
				{
					UpdateTemplate();
					SetDoubleMatOrientation(value, true);
				}
			}
		}

		[IXRARIXDisplay("Are x-bars Top Layer?"), BooleanText("Yes", "No"), IXRARIXCategory("Reinforcement (Bottom Mat)"), IXRARIXDescription("Are the x-direction bars the top layer (local +z side) of the mat?")]
		public bool AreBottomMatXBarsTopLayer
		{
			get
			{
				return GetDoubleMatOrientation(false);
			}
			set
			{
				mTemplate = null;
				if (AreBottomMatXBarsTopLayer != value)
				{
					UpdateTemplate();
					SetDoubleMatOrientation(value, false);
				}
			}
		}

		/// <summary>
		/// Shown only in single-mat mode. It reads and writes the orientation of the single mat
		/// through the helpers below.
		/// </summary>
		[IXRARIXDisplay("Are x-bars Top Layer?"), IXRARIXCategory("Reinforcement (Single Mat)"), BooleanText("Yes", "No"), IXRARIXDescription("Are the x-direction bars the top layer (local +z side) of the mat?")]
		public bool AreSingleMatXBarsTopLayer
		{
			get
			{
				return GetSingleMatOrientation();
			}
			set
			{
				mTemplate = null;
				if (AreSingleMatXBarsTopLayer != value)
				{
					UpdateTemplate();
					SetSingleMatOrientation(value);
				}
			}
		}

		public UIEnviroParameters EnviroParameters { get; private set; }

		/// <summary>
		/// Property-specific rules can only hide a property here. A property that passes them then
		/// meets the category rules, which decide visibility without consulting base.Visible.
		/// </summary>
		public override bool Visible(string propertyName, string categoryName)
		{
			if (propertyName == "IsXVerticalDirection" && MinimumSteelOption != MinimumSteelOption.Wall)
			{
				return false;
			}
			// Example: in double-mat mode with the Wall option, MinimumSteelPlacement passes this
			// test. Its category is "Minimum Steel", so it falls through to base.Visible.
			if (propertyName == "MinimumSteelPlacement")
			{
				if (MinimumSteelOption == MinimumSteelOption.None || mOriginal.UseOneLayer)
				{
					return false;
				}
			}
			if (propertyName == "CustomXRhoMin" && MinimumSteelOption != MinimumSteelOption.UserSpecifiedRatio)
			{
				return false;
			}
			if (propertyName == "CustomYRhoMin" && MinimumSteelOption != MinimumSteelOption.UserSpecifiedRatio)
			{
				return false;
			}
			if (propertyName == "CustomXVector" && RebarXDirection != ETRebarXDirection.CUSTOM)
			{
				return false;
			}
			// Top and bottom mat rows appear only for double mat and single mat rows only for
			// single mat, all read from mOriginal.
			if (categoryName == "Reinforcement (Top Mat)" || categoryName == "Reinforcement (Bottom Mat)")
			{
				return !mOriginal.UseOneLayer;
			}
			if (categoryName == "Reinforcement (Single Mat)")
			{
				return mOriginal.UseOneLayer;
			}
			if (propertyName == "EnviroParameters")
			{
				return ConcreteCodes.IsACI350Spec(mOriginal.CodeType);
			}
			if (propertyName == "HighSeismic")
			{
				return ConcreteCodes.IsACI318Spec(mOriginal.CodeType) || ConcreteCodes.IsACI350Spec(mOriginal.CodeType);
			}
			return base.Visible(propertyName, categoryName);
		}

		/// <summary>
		/// A single mat only has a bottom cover, so TopCover is locked in that mode.
		/// </summary>
		public override bool IsPropertyReadOnly(string propertyName)
		{
			if (propertyName == "TopCover")
			{
				return mOriginal.UseOneLayer;
			}
			return base.IsPropertyReadOnly(propertyName);
		}

		/// <summary>
		/// GroupBy keeps properties in their original order within each group, and OrderBy is
		/// stable. As a result, only whole categories move, arranged by their position in
		/// mCategoryOrder.
		/// </summary>
		public override IEnumerable<IXRARIXPropertyInfo> BrowsableProperties()
		{
			return base.BrowsableProperties().GroupBy((IXRARIXPropertyInfo p) => p.Category).OrderBy((IGrouping<string, IXRARIXPropertyInfo> category) => mCategoryOrder.IndexOf(category.Key)).SelectMany((IGrouping<string, IXRARIXPropertyInfo> group) => group);
		}

		/// <summary>
		/// The BarConfiguration choices match the getter's labels and the exact "Single Mat" test
		/// in the setter.
		/// </summary>
		public override IReadOnlyList<string> StringDropDownOptions(string propertyName)
		{
			if (propertyName == "BarConfiguration")
			{
				List<string> result = new List<string>();
				result.Add("Double Mat");
				result.Add("Single Mat");
				return result;
			}
			return new List<string>
			{
				"work needed"
			};
		}

		static readonly Lazy<IReadOnlyDictionary<string, Enum>> mMinimumSteelOptionDictionary = MakeLazyMap(ConcreteSlabUtility.MinSteelOptionTypes, (MinimumSteelOption m) => ConcreteSlabUtility.Description(m));

		/// <summary>
		/// A fixed label-to-value map for SpacingCheckOption, returned directly by EnumConverter.
		/// </summary>
		static readonly Dictionary<string, Enum> mSpacingCheckDictionary = new Dictionary<string, Enum>
		{
			{
				"One-Way Slab",
				SpacingCheckOption.ONEWAYSLAB
			},
			{
				"Two-Way Slab",
				SpacingCheckOption.TWOWAYSLAB
			},
			{
				"Wall",
				SpacingCheckOption.WALL
			},
			{
				"None",
				SpacingCheckOption.NONE
			}
		};

		/// <summary>
		/// A fixed label-to-value map for the x-bar direction drop-down. Its values must cover
		/// every ETRebarXDirection value.
		/// </summary>
		static readonly Dictionary<string, Enum> mReinforcementLayoutDictionary = new Dictionary<string, Enum>
		{
			{
				"Global X",
				ETRebarXDirection.GLOBAL_X
			},
			{
				"Global Y",
				ETRebarXDirection.GLOBAL_Y
			},
			{
				"Global Z",
				ETRebarXDirection.GLOBAL_Z
			},
			{
				"Custom Direction",
				ETRebarXDirection.CUSTOM
			}
		};

		/// <summary>
		/// Exact property names are matched first. Any other name containing "size" in any letter
		/// case gets rebar size labels chosen by UseMetricBars, which reads mOriginal, so a pending
		/// metric switch does not change these labels yet.
		/// </summary>
		public override IReadOnlyDictionary<string, Enum> EnumConverter(string propertyName)
		{
			if (propertyName == "MinimumSteelOption")
			{
				return mMinimumSteelOptionDictionary.Value;
			}
			if (propertyName == "MinimumSteelPlacement")
			{
				return mMinimumSteelPlacementDictionary.Value;
			}
			if (propertyName == "SpacingCheckOption")
			{
				return mSpacingCheckDictionary;
			}
			if (propertyName == "RebarXDirection")
			{
				return mReinforcementLayoutDictionary;
			}
			if (propertyName == "CodeType")
			{
				return mCodeTypeMap.Value;
			}
			if (propertyName.ToLower().Contains("size"))
			{
				return UseMetricBars ? Rebar.MetricSizeMap : Rebar.ImperialSizeMap;
			}
			return base.EnumConverter(propertyName);
		}

		/// <summary>
		/// The label for CheckFlexuralAsMin is built from the code-specific reference for the
		/// current specification. The matching description below uses the same reference.
		/// </summary>
		public override string DisplayName(string propertyName)
		{
			if (propertyName == "CheckFlexuralAsMin")
			{
				return FlexuralAsMinReference() + " Min Steel";
			}
			return base.DisplayName(propertyName);
		}

		public override string Description(string propertyName)
		{
			if (propertyName == "CheckFlexuralAsMin")
			{
				return "Should the minimum steel requirements of " + FlexuralAsMinReference() + " be checked for flexural bars in tension?";
			}
			return base.Description(propertyName);
		}

		private string FlexuralAsMinReference()
		{
			return ConcreteCodes.FlexuralAsMinReference(mOriginal.CodeType);
		}

		/// <summary>
		/// Returns false when the reinforcement is not a TwoMatReinforcement, and in that case the
		/// mat rows are hidden anyway.
		/// </summary>
		private bool GetDoubleMatOrientation(bool isTop)
		{
			TwoMatReinforcement twomat = Reinf as TwoMatReinforcement;
			if (twomat == null) return false;
			return isTop ? twomat.Top.IsXOnTop : twomat.Bottom.IsXOnTop;
		}

		/// <summary>
		/// Requires that the caller has already run UpdateTemplate, because it assigns to
		/// mTemplate. Only the chosen mat differs in the result; the other mat comes unchanged from
		/// the original reinforcement.
		/// </summary>
		private void SetDoubleMatOrientation(bool isXTopLayer, bool isTopMat)
		{
			TwoMatReinforcement twomat = Reinf as TwoMatReinforcement;
			if (twomat == null) return;
			// Example: isXTopLayer false and isTopMat true select Top.WithYOnTop, which then
			// replaces the top mat through WithTopMat.
			ReinforcingMat mat = isXTopLayer ? (isTopMat ? twomat.Top.WithXOnTop() : twomat.Bottom.WithXOnTop()) : (isTopMat ? twomat.Top.WithYOnTop() : twomat.Bottom.WithYOnTop());
			mTemplate.Reinforcement = isTopMat ? twomat.WithTopMat(mat) : twomat.WithBottomMat(mat);
		}

		private bool GetSingleMatOrientation()
		{
			SingleMatReinforcement onemat = Reinf as SingleMatReinforcement;
			if (onemat == null) return false;
			return onemat.Mat.IsXOnTop;
		}

		/// <summary>
		/// This is the single-mat counterpart of SetDoubleMatOrientation, with the same
		/// precondition on mTemplate. It does nothing for a two-mat reinforcement.
		/// </summary>
		private void SetSingleMatOrientation(bool isXTopLayer)
		{
			SingleMatReinforcement onemat = Reinf as SingleMatReinforcement;
			if (onemat == null) return;
			ReinforcingMat mat = isXTopLayer ? onemat.Mat.WithXOnTop() : onemat.Mat.WithYOnTop();
			mTemplate.Reinforcement = onemat.WithMat(mat);
		}

		/// <summary>
		/// A single mat fills the first two slots and leaves the four two-mat slots null. Any other
		/// reinforcement is read as two-mat and fills the last four slots.
		/// </summary>
		private SlabBars GetSlabBars()
		{
			SingleMatReinforcement onemat = mOriginal.Reinforcement as SingleMatReinforcement;
			if (onemat != null) return new SlabBars(onemat.Mat.XBars, onemat.Mat.YBars, null, null, null, null);
			TwoMatReinforcement twomat = mOriginal.Reinforcement as TwoMatReinforcement;
			return new SlabBars(null, null, twomat.Top.XBars, twomat.Top.YBars, twomat.Bottom.XBars, twomat.Bottom.YBars);
		}

		/// <summary>
		/// The inverse of GetSlabBars. It copies the editor's bars back onto the original
		/// reinforcement's mats, producing a new reinforcement that the Template getter compares
		/// with mOriginal.Reinforcement.
		/// </summary>
		private ISlabReinforcement GetReinf()
		{
			SlabBars bars = Bars.Bars;
			SingleMatReinforcement onemat = mOriginal.Reinforcement as SingleMatReinforcement;
			if (onemat != null)
			{
				ReinforcingMat mat = onemat.Mat.WithXBars(bars.SingleX).WithYBars(bars.SingleY);
				return onemat.WithMat(mat);
			}
			TwoMatReinforcement twomat = mOriginal.Reinforcement as TwoMatReinforcement;
			ReinforcingMat len = twomat.Top.WithXBars(bars.TopX).WithYBars(bars.TopY);
			ReinforcingMat twomat2 = twomat.Bottom.WithXBars(bars.BottomX).WithYBars(bars.BottomY);
			return twomat.WithTopMat(len).WithBottomMat(twomat2);
		}
	}
}
