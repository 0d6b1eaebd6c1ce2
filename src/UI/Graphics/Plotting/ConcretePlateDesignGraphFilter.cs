/*
 * Holds one shared set of display choices for concrete plate design results: a slice direction and
 * coordinate, a reinforcement direction and layer, and an ordered list of result types to plot.
 * The property grid reads dropdown choices, enum names, labels and visibility through the
 * overrides. Plot-type edits come back through SetDynamicValue, which writes them into the list by
 * the number in their key. SetLocation turns a line into a slice direction and coordinate, and
 * setting N trims or extends the plot list.
 */
using IXRARIX.Core.Geometry;
using IXRARIX.Core.Interfaces;
using IXRARIX.Core.Utility;
using IXRARIX.Core.Utility.Reflection;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

namespace IXRARIX.UI.Graphics.Plotting
{
	public class ConcretePlateDesignGraphFilter : IXRARIX.Data.UIObject
	{
		public enum DesignResult
		{
			AsRequired,
			ShearUnity
		}
		public const string GLOBALX = "Global X";
		public const string GLOBALY = "Global Y";
		public const string REINFORCEMENT_X = "X";
		public const string REINFORCEMENT_Y = "Y";
		public const string TOPLAYER = "Top";
		public const string BOTTOMLAYER = "Bottom";

		/// <summary>
		/// Maps readable names to DesignResult values, and EnumConverter returns it for PlotTypes.
		/// </summary>
		private static readonly Lazy<IReadOnlyDictionary<string, Enum>> mDesignResultMap = MakeLazyMap(EnumHelpers.BuildLazyCollection<DesignResult>().Value, i => EnumHelpers.GetNiceName(i));
		private static readonly Lazy<IReadOnlyList<string>> SliceOptions = new Lazy<IReadOnlyList<string>>(() => new[] { GLOBALX, GLOBALY });
		private static readonly Lazy<IReadOnlyList<string>> ReinfDirectionOptions = new Lazy<IReadOnlyList<string>>(() => new[] { REINFORCEMENT_X, REINFORCEMENT_Y });
		private static readonly Lazy<IReadOnlyList<string>> LayerOptions = new Lazy<IReadOnlyList<string>>(() => new[] { TOPLAYER, BOTTOMLAYER });

		private static ConcretePlateDesignGraphFilter mInstance;
		[Browsable(false)]
		public static ConcretePlateDesignGraphFilter Filter => mInstance = mInstance ?? new ConcretePlateDesignGraphFilter();

		private int mNumberOfPlots;
		private readonly List<DesignResult> mPlotTypes;

		private ConcretePlateDesignGraphFilter()
		{
			// Starts with one plot per DesignResult member, so N begins at 2: AsRequired, then
			// ShearUnity.
			mPlotTypes = AllDesignPlots().ToList();
			mNumberOfPlots = mPlotTypes.Count;
			SetLocation(new Line3D());
			IsXDirectionReinforcementDropdown = REINFORCEMENT_X;
			ReinforcementLayer = TOPLAYER;
			DisplayReinforcementLayer = true;
		}

		public void SetLocation(ILine3D l)
		{
			// A line whose ends share a Y runs along global X, so Location takes that Y; any other
			// line is treated as a Y slice at its start X. For example, (0,5)-(10,5) gives Global
			// X with Location 5.
			bool isXDir = DoubleUtility.Equals(l.StartPoint.Y, l.EndPoint.Y);
			IsXDirectionSliceDropdown = isXDir ? GLOBALX : GLOBALY;
			Location = isXDir ? l.StartPoint.Y : l.StartPoint.X;
		}

		public bool XDirectionSlice() => IsXDirectionSliceDropdown == GLOBALX;
		public bool XDirectionReinforcement() => IsXDirectionReinforcementDropdown == REINFORCEMENT_X;
		public bool IsTopReinforcement() => ReinforcementLayer == TOPLAYER;

		static private IReadOnlyList<DesignResult> AllDesignPlots()
			=> EnumHelpers.EnumerateEnum<DesignResult>().ToArray();

		#region Properties

		[Category("Design Location"), Description("The direction of the design result display."), DisplayName("Slice Direction"), StringComboBox]
		public string IsXDirectionSliceDropdown { get; set; }

		[IXRARIX.Core.Utility.Reflection.Units(IXRARIX.Core.Units.ETUnit.LENGTH_LARGE_UNIT), Category("Design Location"), Description("The location of the design result display.")]
		public double Location { get; set; }

		[Description("Reinforcing direction to be displayed."), Category("Result Location"), StringComboBox, DisplayName("Reinforcement Direction")]
		public string IsXDirectionReinforcementDropdown { get; set; }

		[Category("Result Location"), Description("Reinforcing layer to be displayed. For a single mat of reinforcement, this setting has no effect."), StringComboBox, DisplayName("Layer")]
		public string ReinforcementLayer { get; set; }

		[Browsable(false)]
		public bool DisplayReinforcementLayer { get; set; }

		[DisplayName("Count"), IntValueRange(2, 1), Category("Plots")]
		public int N
		{
			get => mNumberOfPlots;
			set
			{
				if (mNumberOfPlots != value)
				{
					// Shrinking drops entries from the end, so going from 2 to 1 keeps only Plot
					// 1.
					if (value < mNumberOfPlots)
						mPlotTypes.RemoveRange(value, mNumberOfPlots - value);
					else
					{
						// Each new slot takes the enum member at its own index, so growing from 1
						// to 2 adds ShearUnity at index 1.
						var resultTypes = AllDesignPlots();
						for (int i = mNumberOfPlots; i < value; ++i)
							mPlotTypes.Add(resultTypes[i]);
					}
					mNumberOfPlots = value;
					InvalidateCategories();
				}
			}
		}

		[Category("Plots")]
		public Dictionary<string, DesignResult> PlotTypes => mPlotTypes.Select((x, i) => (string.Format("Plot {0}", i + 1), x)).ToDictionary(p => p.Item1, p => p.Item2);

		#endregion

		#region UI Stuff

		public override string DisplayName(string propertyName)
		{
			switch (propertyName)
			{
				case nameof(Location):
					// The label names the coordinate the slice holds fixed: an X slice is placed
					// by its Y coordinate.
					return XDirectionSlice() ? "Y Coordinate" : "X Coordinate";
			}
			return base.DisplayName(propertyName);
		}

		public override bool Visible(string propertyName, string categoryName)
		{
			switch (propertyName)
			{
				case nameof(ReinforcementLayer):
					// The layer choice is shown only while DisplayReinforcementLayer is true.
					return DisplayReinforcementLayer;
			}
			return base.Visible(propertyName, categoryName);
		}

		public override IReadOnlyList<string> StringDropDownOptions(string propertyName)
		{
			switch (propertyName)
			{
				case nameof(IsXDirectionSliceDropdown):
					return SliceOptions.Value;
				case nameof(IsXDirectionReinforcementDropdown):
					return ReinfDirectionOptions.Value;
				case nameof(ReinforcementLayer):
					return LayerOptions.Value;
			}
			return base.StringDropDownOptions(propertyName);
		}

		public override IReadOnlyDictionary<string, Enum> EnumConverter(string propertyName)
		{
			switch (propertyName)
			{
				case nameof(PlotTypes):
					return mDesignResultMap.Value;
			}
			return base.EnumConverter(propertyName);
		}

		public override void SetDynamicValue(string propertyName, string key, object value)
		{
			switch (propertyName)
			{
				case nameof(PlotTypes):
					PlotValue(mPlotTypes, key, ref value);
					break;
			}
			base.SetDynamicValue(propertyName, key, value);
		}

		private static void PlotValue<T>(List<T> collection, string key, ref object value)
		{
			// The key's second word is the one-based plot number, so "Plot 2" writes index 1. If
			// that word isn't an integer, the list is left unchanged.
			var split = key.Split(' ')[1];
			if (int.TryParse(split, out int index))
				collection[index - 1] = (T)value;
		}

		#endregion
	}
}
