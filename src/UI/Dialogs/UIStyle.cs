using System;
using System.Collections.Generic;
using System.Linq;
using IXRARIX.Core.Units;
using IXRARIX.Core.Units.Support;
using IXRARIX.Core.Utility;

namespace IXRARIX.UI.Dialogs
{
	/// <summary>
	/// UIStyle has all of the skinny on whether a set of units is an EnCAT
	/// default style, or if the user has created it.  It's used by the
	/// units dialog, which enables a unit set rename-ability dependent 
	/// upon whether the set is user-defined or a default set.  It also
	/// provides quantity unit option lists slightly differently than the
	/// style class does, for UI reasons.
	/// </summary>
	internal class UIStyle
	{
		/// <summary>
		/// One builder per quantity, in the order the source lists them; ToStyle and the copy
		/// constructor expect exactly one per ETUnit value.
		/// </summary>
		private List<CustomStyleBuilder> mStyleBuilders;
		private string mStyleName;
		private bool mIsCustomStyle;

		/// <summary>
		/// So, we have one record per quantity, which means our access via the
		/// UnitStyles can be a bit tricky.  We will simply remove all of the default
		/// quantity options from the unit map (by quantity enum index), 
		/// and then add it back in.
		/// </summary>
		/// <param name="baseStyle"></param>
		internal UIStyle(UnitStyle baseStyle, UnitMap unitMap)
		{
			mStyleBuilders = new List<CustomStyleBuilder>();
			Debugging.AssertObject(
				baseStyle,
				"The base style was null.");
			Debugging.AssertObject(
				unitMap,
				"The unit map was null.");

			mStyleName = baseStyle.StyleName;
			mIsCustomStyle = baseStyle.IsCustomStyle;

			foreach (var quantityUnit in baseStyle.StyleQuantityUnits)
			{
				Debugging.AssertObject(
					quantityUnit,
					"One of the base style's quantity units was null.");
				var quant = quantityUnit.Quantity;
				var specificUnit = quantityUnit.SpecificUnit;
				var unitOptions = unitMap.UnitOptionNames(quantityUnit.Quantity);

				Debugging.AssertCondition(
					Enum.IsDefined(typeof(ETUnit), quant),
					"The physical quantity was unknown.");
				Debugging.AssertObject(
					specificUnit,
					"The specific unit was null.");
				// UNITLESS_UNIT may carry an empty unit name; every other quantity must name a
				// unit.
				if (quantityUnit.Quantity != ETUnit.UNITLESS_UNIT)
				{
					Debugging.AssertCondition(
						!string.IsNullOrEmpty(specificUnit),
						"The specific unit was empty.");
				}
				Debugging.AssertObject(
					unitOptions,
					"The unit options list was null");
				Debugging.AssertCondition(
					unitOptions.Count() > 0,
					"No unit options were available.");
				mStyleBuilders.Add(new CustomStyleBuilder(quant, unitOptions, specificUnit));
			}
		}

		/// <summary>
		/// Makes a copy with its own builder objects, so choosing a different unit in the copy
		/// leaves the source set unchanged. The source must hold one builder per ETUnit value.
		/// </summary>
		internal UIStyle(string newStyleName, UIStyle baseStyle, bool isCustom)
		{
			mStyleBuilders = new List<CustomStyleBuilder>();
			Debugging.AssertString(
				newStyleName,
				"Style name was null or empty.");
			Debugging.AssertObject(
				baseStyle,
				"The base style was null.");

			mStyleName = newStyleName;
			mIsCustomStyle = isCustom;

			Debugging.AssertCondition(
				baseStyle.StyleBuilders.Count() == Enum.GetNames(typeof (ETUnit)).Length,
				"We didn't have the right number of style builders.");
			foreach (var sb in baseStyle.StyleBuilders)
			{
				Debugging.AssertCondition(
					Enum.IsDefined(typeof (ETUnit), sb.PhysicalQuantity),
					"Physical quantity was unknown.");
				Debugging.AssertObject(
					sb.UnitOptions,
					"Unit options list was null.");
				Debugging.AssertCondition(
					sb.UnitOptions.Count() > 0,
					"Unit options was empty.");
				Debugging.AssertObject(
					sb.ChosenUnit,
					"The specific unit was null.");
				if (sb.PhysicalQuantity != ETUnit.UNITLESS_UNIT)
				{
					Debugging.AssertCondition(
						!string.IsNullOrEmpty(sb.ChosenUnit),
						"The specific unit was empty.");
				}
				mStyleBuilders.Add(new CustomStyleBuilder(
						sb.PhysicalQuantity,
						sb.UnitOptions,
						sb.ChosenUnit));
			}
		}

		public string StyleName
		{
			get
			{
				return mStyleName;
			}
			// Only custom sets can be renamed; for a built-in set the assignment is skipped and
			// the name stays as it was.
			set
			{
				Debugging.AssertObject(
					value,
					"Style name was null or empty");
				Debugging.CheckCondition(mIsCustomStyle);
				if (mIsCustomStyle)
				{
					mStyleName = value;
				}
			}
		}

		public bool IsCustomStyle
		{
			get { return mIsCustomStyle; }
		}

		public IEnumerable<CustomStyleBuilder> StyleBuilders
		{
			// Skip(0) hands out a lazy view rather than the list itself, so callers cannot cast it
			// back and add or remove builders. The view still reflects later changes to the list.
			get { return mStyleBuilders.Skip(0); }
		}

		/// <summary>
		/// Rebuilds a UnitStyle with one QuantityUnit per builder, using the unit chosen in the
		/// dialog. Any exception is rethrown as IXRARIXException with the cause as its inner
		/// exception.
		/// </summary>
		public UnitStyle ToStyle(UnitMap ua)
		{
			try
			{
				Debugging.AssertObject(
					this,
					"The style from the UI was null.");
				Debugging.AssertObject(
					ua,
					"The unit map was null.");

				var units = new List<QuantityUnit>();
				foreach (var bld in StyleBuilders)
				{
					Debugging.AssertObject(
						bld,
						"The style builder was null.");

					var quant = bld.PhysicalQuantity;
					Debugging.AssertCondition(
						Enum.IsDefined(typeof (ETUnit), quant),
						"The physical quantity that came back from the UI was unknown.");
					var unit = bld.ChosenUnit;
					units.Add(new QuantityUnit(
						unit,
						quant,
						ua));
				}

				// Once the loop ends, every ETUnit value must be covered.
				Debugging.AssertCondition(
					units.Count() == Enum.GetNames(typeof (ETUnit)).Length,
					"The style doesn't have all of the quantities.");
				Debugging.AssertString(
					StyleName,
					"The this had a bad name.");
				return new UnitStyle(
					units,
					StyleName,
					IsCustomStyle,
					ua);
			}
			catch (Exception e)
			{
				throw new IXRARIXException(
					"Unable to convert the UIStyle into a regular style.",
					e);
			}
		}
	}
}
