/*
 * Exposes the column-only concrete design settings in a property grid. Each getter reads the
 * committed original. Each setter first drops any pending template and, only when the value
 * differs from the original (doubles within DoubleUtility's tolerance), copies the original and
 * changes that one value, so setting an unchanged value leaves no edit pending. The reinforcement
 * is replaced as a whole object through SetReinforcement, and its rows here are read-only text.
 */
using System.Collections.Generic;
using System.ComponentModel;
using IXRARIX.Core.Units;
using IXRARIX.Core.Utility;
using IXRARIX.Core.Utility.Reflection;

namespace IXRARIX.Design.Members.Concrete
{
	[DisplayName("Concrete Column Design")]
	public class UIConcreteColumnParams : UIBaseConcreteParams
	{
		public UIConcreteColumnParams(ConcreteParametersBuilder parameters, IEnumerable<double> LLReductions)
			: base(parameters, LLReductions)
		{ }

		/// <summary>
		/// Replaces any pending edit with a copy of the original that carries the new bars.
		/// </summary>
		public void SetReinforcement(IColumnReinforcement reinforcement)
		{
			// Unlike the property setters, this always copies the original, even when the bars are
			// the same.
			UpdateTemplate();
			mTemplate.ColumnReinforcement = reinforcement;
		}

		[Category("Column Details")]
		[DisplayName("Cover")]
		[Description("Clear distance between the column faces and the ties or spiral.")]
		[Units(ETUnit.LENGTH_SMALL_UNIT, ETUnitRange.POSITIVE_VALUE)]
		public double ColumnCover
		{
			// ConcreteColumnShape throws when the cover is not positive or leaves no room for the
			// bars, so a value accepted here can still fail there.
			get { return mOriginal.ColumnCover; }
			set
			{
				mTemplate = null;
				if (!DoubleUtility.Equals(mOriginal.ColumnCover, value))
				{
					UpdateTemplate();
					mTemplate.ColumnCover = value;
				}
			}
		}

		[Category("Column Details")]
		[DisplayName("Splice Type")]
		[Description("How the longitudinal bars are spliced.")]
		public SpliceType SpliceType
		{
			get { return mOriginal.SpliceType; }
			set
			{
				mTemplate = null;
				if (mOriginal.SpliceType != value)
				{
					UpdateTemplate();
					mTemplate.SpliceType = value;
				}
			}
		}

		[Category("Column Details")]
		[DisplayName("Allow Slender?")]
		[Description("Allow columns with KL/r greater than 100?")]
		[BooleanText("Yes", "No")]
		public bool AllowSlender
		{
			get { return mOriginal.AllowSlender; }
			set
			{
				mTemplate = null;
				if (mOriginal.AllowSlender != value)
				{
					UpdateTemplate();
					mTemplate.AllowSlender = value;
				}
			}
		}

		/// <summary>
		/// ParmeContourUnity raises each moment ratio to log 0.5 / log beta, e.g. beta 0.65 gives
		/// an exponent of about 1.61; only rectangular sections use it.
		/// </summary>
		[Category("Column Details")]
		[DisplayName("Beta (Parme)")]
		[Description("The Parme load contour factor for biaxial bending of rectangular columns.")]
		[Units(ETUnit.UNITLESS_UNIT, ETUnitRange.POSITIVE_VALUE)]
		public double ParmeBeta
		{
			get { return mOriginal.ParmeBeta; }
			set
			{
				mTemplate = null;
				if (!DoubleUtility.Equals(mOriginal.ParmeBeta, value))
				{
					UpdateTemplate();
					mTemplate.ParmeBeta = value;
				}
			}
		}

		[Category("Column Details")]
		[DisplayName("Moment Magnifier, z")]
		[Description("The moment magnifier for strong-axis bending of slender columns.")]
		[Units(ETUnit.UNITLESS_UNIT, ETUnitRange.POSITIVE_VALUE)]
		public double MagnifierZ
		{
			get { return mOriginal.MagnifierZ; }
			set
			{
				mTemplate = null;
				if (!DoubleUtility.Equals(mOriginal.MagnifierZ, value))
				{
					UpdateTemplate();
					mTemplate.MagnifierZ = value;
				}
			}
		}

		[Category("Column Details")]
		[DisplayName("Moment Magnifier, y")]
		[Description("The moment magnifier for weak-axis bending of slender columns.")]
		[Units(ETUnit.UNITLESS_UNIT, ETUnitRange.POSITIVE_VALUE)]
		public double MagnifierY
		{
			get { return mOriginal.MagnifierY; }
			set
			{
				mTemplate = null;
				if (!DoubleUtility.Equals(mOriginal.MagnifierY, value))
				{
					UpdateTemplate();
					mTemplate.MagnifierY = value;
				}
			}
		}

		[Category("Reinforcement")]
		[DisplayName("Define")]
		[DialogControl()]
		public string ColumnReinforcing
		{
			// A fixed label with no setter, so the bars are changed only through SetReinforcement.
			get { return "Column Bars..."; }
		}

		[Category("Reinforcement")]
		[DisplayName("  Longitudinal Bars")]
		public string LongitudinalDetails
		{
			// Read from the original, so reinforcement set through SetReinforcement but not yet
			// committed does not show here.
			get { return mOriginal.ColumnReinforcement.LongitudinalBarDetails(); }
		}

		[Category("Reinforcement")]
		[DisplayName("  Confinement")]
		public string ConfinementDetails
		{
			get { return mOriginal.ColumnReinforcement.ConfinementBarDetails(); }
		}

		public override string Category(string propertyName)
		{
			string cat = base.Category(propertyName);
			// The base answers UseMetricBars with the property's own name, which is not in the
			// ordered category list, so columns file it under Column Details.
			if (cat == "UseMetricBars")
				return "Column Details";

			return cat;
		}
	}
}
