/*
 * Holds an immutable set of slab reinforcement settings: one or two mats, which bar direction sits
 * on top in each mat, a design approach, candidate bar patterns and the covers. Each With method
 * returns a new instance, and the parameterless defaults come from user preferences read at
 * construction. The settings feed the slab thickness and depth checks, build a design
 * reinforcement object for validation, and produce report text. They also round-trip through a
 * binary stream framed by a version stamp, and the bar patterns can be saved back to a preference
 * string.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using IXRARIX.ConcreteBending.Data.Design;
using IXRARIX.Core.Units;
using IXRARIX.Core.Utility;
using IXRARIX.Data.Preferences;

namespace IXRARIX.ConcreteBending.Data.Structure
{
	public sealed class SlabReinforcement
	{
		public static readonly PhysicalPreference DefaultTopCover = new PhysicalPreference("Slab Top Cover", 1.5, ETUnit.LENGTH_SMALL_UNIT, 0.001, 10000000, -1);
		public static readonly PhysicalPreference DefaultBottomCover = new PhysicalPreference("Slab Bottom Cover", 1.5, ETUnit.LENGTH_SMALL_UNIT, 0.001, 10000000, -1);
		public static readonly IntPreference DefaultBarLayers = new IntPreference("Slab Bar Layers", 2, 1, 2);
		/// <summary>
		/// Pattern text is a list of entries separated by ';', each a bar size name and a spacing
		/// joined by '@'; ParseDefaultBars reads this text and SaveRebarPatternSettting writes it.
		/// </summary>
		public static readonly StringPreference DefaultBarPatterns = new StringPreference("Rebar Patterns", "#4@12;#5@12;#6@12", null);

		/// <summary>
		/// Each call builds a fresh instance from the current preference values, so later
		/// preference changes affect only instances created afterwards.
		/// </summary>
		public static SlabReinforcement Preferred()
		{
			return new SlabReinforcement();
		}

		private SlabReinforcement()
		{
			// Only a preference value of exactly 1 selects a single mat; every other value gives
			// two mats.
			UseOneLayer = DefaultBarLayers.IntValue == 1;
			AreTopMatXBarsTopLayer = true;
			AreBottomMatXBarsTopLayer = false;
			AreSingleMatXBarsTopLayer = true;
			Approach = DesignApproach.Optimize;
			BarPatterns = ParseDefaultBars();
			TwoMatTopCover = DefaultTopCover.DoubleValue;
			BottomCover = DefaultBottomCover.DoubleValue;
		}

		public SlabReinforcement(bool useOneLayer, bool areTopMatXBarsTopLayer, bool areBottomMatXBarsTopLayer, bool areSingleMatXBarsTopLayer, DesignApproach approach, IXRARIX.Design.Plates.Concrete.OptimizationSets barPatterns, double topCover, double bottomCover)
		{
			UseOneLayer = useOneLayer;
			AreTopMatXBarsTopLayer = areTopMatXBarsTopLayer;
			AreBottomMatXBarsTopLayer = areBottomMatXBarsTopLayer;
			AreSingleMatXBarsTopLayer = areSingleMatXBarsTopLayer;
			Approach = approach;
			BarPatterns = barPatterns;
			TwoMatTopCover = topCover;
			BottomCover = bottomCover;
		}

		public bool UseOneLayer { get; }
		public bool AreTopMatXBarsTopLayer { get; }
		public bool AreBottomMatXBarsTopLayer { get; }
		public bool AreSingleMatXBarsTopLayer { get; }
		public DesignApproach Approach { get; }
		public IXRARIX.Design.Plates.Concrete.OptimizationSets BarPatterns { get; }
		public double TwoMatTopCover { get; }
		public double BottomCover { get; }

		/// <summary>
		/// Every With method copies all the other properties into a new instance and leaves this
		/// one unchanged.
		/// </summary>
		public SlabReinforcement WithUseOneLayer(bool useOneLayer)
		{
			return new SlabReinforcement(useOneLayer, AreTopMatXBarsTopLayer, AreBottomMatXBarsTopLayer, AreSingleMatXBarsTopLayer, Approach, BarPatterns, TwoMatTopCover, BottomCover);
		}

		public SlabReinforcement WithTopMatXBarsTop(bool areTopMatXBarsTopLayer)
		{
			return new SlabReinforcement(UseOneLayer, areTopMatXBarsTopLayer, AreBottomMatXBarsTopLayer, AreSingleMatXBarsTopLayer, Approach, BarPatterns, TwoMatTopCover, BottomCover);
		}

		public SlabReinforcement WithBottomMatXBarsTop(bool areBottomMatXBarsTopLayer)
		{
			return new SlabReinforcement(UseOneLayer, AreTopMatXBarsTopLayer, areBottomMatXBarsTopLayer, AreSingleMatXBarsTopLayer, Approach, BarPatterns, TwoMatTopCover, BottomCover);
		}

		public SlabReinforcement WithSingleMatXBarsTop(bool areSingleMatXBarsTopLayer)
		{
			return new SlabReinforcement(UseOneLayer, AreTopMatXBarsTopLayer, AreBottomMatXBarsTopLayer, areSingleMatXBarsTopLayer, Approach, BarPatterns, TwoMatTopCover, BottomCover);
		}

		/// <summary>
		/// Changing the approach also replaces the bar patterns: Optimize reloads the list parsed
		/// from the preference, and any other approach gets a single REBAR_4 set at 12.0, so
		/// patterns chosen before the switch are discarded.
		/// </summary>
		public SlabReinforcement WithDesignApproach(DesignApproach approach)
		{
			return new SlabReinforcement(UseOneLayer, AreTopMatXBarsTopLayer, AreBottomMatXBarsTopLayer, AreSingleMatXBarsTopLayer, approach, BarPatterns, TwoMatTopCover, BottomCover)
				.WithBarPatterns(approach == DesignApproach.Optimize ? ParseDefaultBars() : new IXRARIX.Design.Plates.Concrete.OptimizationSets(MoreLinq.SequenceOne(new IXRARIX.Design.Plates.Concrete.SlabRebarSet(IXRARIX.Design.Members.Concrete.RebarSize.REBAR_4, 12.0))));
		}

		public SlabReinforcement WithBarPatterns(IXRARIX.Design.Plates.Concrete.OptimizationSets barPatterns)
		{
			return new SlabReinforcement(UseOneLayer, AreTopMatXBarsTopLayer, AreBottomMatXBarsTopLayer, AreSingleMatXBarsTopLayer, Approach, barPatterns, TwoMatTopCover, BottomCover);
		}

		public SlabReinforcement WithTopCover(double topCover)
		{
			return new SlabReinforcement(UseOneLayer, AreTopMatXBarsTopLayer, AreBottomMatXBarsTopLayer, AreSingleMatXBarsTopLayer, Approach, BarPatterns, topCover, BottomCover);
		}

		public SlabReinforcement WithBottomCover(double bottomCover)
		{
			return new SlabReinforcement(UseOneLayer, AreTopMatXBarsTopLayer, AreBottomMatXBarsTopLayer, AreSingleMatXBarsTopLayer, Approach, BarPatterns, TwoMatTopCover, bottomCover);
		}

		/// <summary>
		/// Flattens the patterns for the current layer count; the largest-bar search, the saved
		/// preference text and the optimize report all use this sequence.
		/// </summary>
		private IEnumerable<IXRARIX.Design.Plates.Concrete.SlabRebarSet> FlatPatterns => BarPatterns.Flat(this.UseOneLayer);

		/// <summary>
		/// Picks the size with the greatest RebarDiameter, so the thickness check uses the biggest
		/// bar the patterns can place.
		/// </summary>
		private IXRARIX.Design.Members.Concrete.RebarSize LargestBar => MoreLinq.MaxBy<IXRARIX.Design.Members.Concrete.RebarSize, double>(FlatPatterns.Select(b => b.Size), IXRARIX.Design.Members.Concrete.Rebar.RebarDiameter);

		/// <summary>
		/// Writes each flattened pattern as name@spacing, joined by ';', in the format
		/// ParseDefaultBars accepts; with no patterns the preference keeps its old value.
		/// </summary>
		public void SaveRebarPatternSettting()
		{
			string rebarPatternsCleaned = "";

			foreach (IXRARIX.Design.Plates.Concrete.SlabRebarSet bp in FlatPatterns)
			{
				if (rebarPatternsCleaned.Length > 0)
				{
					rebarPatternsCleaned += ";";
				}

				// The size enum's integer value indexes the name table, which is the reverse of
				// the IndexOf lookup in ParseDefaultBars.
				rebarPatternsCleaned += IXRARIX.Design.Members.Concrete.Rebar.mRebarSizeName[(int)bp.Size];
				rebarPatternsCleaned += "@";
				rebarPatternsCleaned += bp.Spacing.ToString();
			}

			if (rebarPatternsCleaned.Length > 0)
			{
				DefaultBarPatterns.SetValue(rebarPatternsCleaned);
			}
		}

		public double MinimumSlabThickness
		{
			get
			{
				double diameter = IXRARIX.Design.Members.Concrete.Rebar.RebarDiameter(LargestBar);

				// One mat adds 1.0, the bottom cover, one diameter and half a diameter; with
				// BottomCover 1.5 and a diameter of 0.5 this gives 1.0 + 1.5 + 0.5 + 0.25 = 3.25.
				if (UseOneLayer)
				{
					return 1.0 + BottomCover + diameter + diameter / 2;
				}

				// Two mats add both covers and the two bar layers of each mat.
				double cover = TwoMatTopCover + BottomCover;
				// With both covers at 1.5 and a diameter of 0.5 this gives 1.0 + 3.0 + 2 * (0.5 +
				// 0.5) = 6.0.
				return 1.0 + cover + 2 * (diameter + diameter);
			}
		}

		/// <summary>
		/// The depth comes from the shared slab utility, which is given the thickness, the tension
		/// face, the layer count, both covers, all three orientation flags and the patterns.
		/// </summary>
		public double MinD(double thickness, bool bottomTension)
		{
			return IXRARIX.Design.Plates.Concrete.SlabDesign.SlabDesignUtilities.MinD(thickness,
				bottomTension, UseOneLayer, BottomCover, TwoMatTopCover, AreSingleMatXBarsTopLayer,
				AreBottomMatXBarsTopLayer, AreTopMatXBarsTopLayer, BarPatterns, 1);
		}

		private static IXRARIX.Design.Plates.Concrete.OptimizationSets ParseDefaultBars()
		{
			// This fallback set matches the default preference text and is returned whenever the
			// stored text yields nothing usable.
			IXRARIX.Design.Plates.Concrete.OptimizationSets temp = new IXRARIX.Design.Plates.Concrete.OptimizationSets(
				new List<IXRARIX.Design.Plates.Concrete.SlabRebarSet>
				{
					new IXRARIX.Design.Plates.Concrete.SlabRebarSet(IXRARIX.Design.Members.Concrete.RebarSize.REBAR_4, 12.0),
					new IXRARIX.Design.Plates.Concrete.SlabRebarSet(IXRARIX.Design.Members.Concrete.RebarSize.REBAR_5, 12.0),
					new IXRARIX.Design.Plates.Concrete.SlabRebarSet(IXRARIX.Design.Members.Concrete.RebarSize.REBAR_6, 12.0),
				});

			// Empty text resets the preference to the default string before the fallback is
			// returned, so the next read parses that string.
			if (DefaultBarPatterns == null || !DefaultBarPatterns.ValueText.Any())
			{
				DefaultBarPatterns.SetValue("#4@12;#5@12;#6@12");
				return temp;
			}

			List<IXRARIX.Design.Plates.Concrete.SlabRebarSet> bars = new List<IXRARIX.Design.Plates.Concrete.SlabRebarSet>();
			string[] barList = DefaultBarPatterns.ValueText.Split(';');

			if (barList == null || !barList.Any())
			{
				DefaultBarPatterns.SetValue("#4@12;#5@12;#6@12");
				return temp;
			}

			// An entry is skipped silently if it has no '@', does not split into exactly two
			// parts, has a spacing that fails to parse or is not above zero, or has an unknown
			// size name; duplicates are kept. For example, '#5@10;x;#4@0' keeps only the #5 at 10
			// entry, provided '#5' is in the name table.
			foreach (string bar in barList)
			{
				if (bar.Contains('@'))
				{
					string[] nfs = bar.Split('@');

					if (nfs.Count() == 2)
					{
						string size = nfs[0];
						double spacing;

						if (double.TryParse(nfs[1], out spacing) && spacing > 0 && IXRARIX.Design.Members.Concrete.Rebar.mRebarSizeName.Contains(size))
						{

							// The enum value is the name's position in mRebarSizeName.
							bars.Add(new IXRARIX.Design.Plates.Concrete.SlabRebarSet((IXRARIX.Design.Members.Concrete.RebarSize)IXRARIX.Design.Members.Concrete.Rebar.mRebarSizeName.ToList().IndexOf(size), spacing));
						}
					}
				}
			}

			// If every entry was rejected, the preference is reset just as it is for empty text.
			if (!bars.Any())
			{
				DefaultBarPatterns.SetValue("#4@12;#5@12;#6@12");
				return temp;
			}

			return new IXRARIX.Design.Plates.Concrete.OptimizationSets(bars);
		}

		/// <summary>
		/// The stamp is written both before and after the fields. The reading constructor must
		/// consume the fields in exactly this order and with the same widths, including the
		/// approach stored as a 16-bit value.
		/// </summary>
		public void Write(BinaryWriter stream)
		{
			stream.Write(20180831);

			stream.Write(UseOneLayer);
			stream.Write(AreTopMatXBarsTopLayer);
			stream.Write(AreBottomMatXBarsTopLayer);
			stream.Write(AreSingleMatXBarsTopLayer);

			stream.Write((short)Approach);

			BarPatterns.Write(stream);

			stream.Write(TwoMatTopCover);
			stream.Write(BottomCover);

			stream.Write(20180831);
		}

		public SlabReinforcement(BinaryReader stream)
		{
			// The stamp read here is compared by DoubleCheckVersion with the trailing stamp once
			// all the fields have been read.
			int startVersion = IXRARIX.Core.Interfaces.ReadFile.CheckVersion(stream, "SlabReinforcement", 20180831);

			UseOneLayer = stream.ReadBoolean();
			AreTopMatXBarsTopLayer = stream.ReadBoolean();
			AreBottomMatXBarsTopLayer = stream.ReadBoolean();
			AreSingleMatXBarsTopLayer = stream.ReadBoolean();

			Approach = (DesignApproach)stream.ReadInt16();

			// The bar patterns read themselves, mirroring BarPatterns.Write.
			BarPatterns = new IXRARIX.Design.Plates.Concrete.OptimizationSets(stream);

			TwoMatTopCover = stream.ReadDouble();
			BottomCover = stream.ReadDouble();

			IXRARIX.Core.Interfaces.ReadFile.DoubleCheckVersion(stream, startVersion);
		}

		/// <summary>
		/// Returns a message when the patterns are missing or any location for the current layer
		/// count has no option. Otherwise it builds the design reinforcement with fy 60.0 and
		/// returns whatever that object's Error check reports.
		/// </summary>
		public string IsValid()
		{
			if (BarPatterns == null || BarPatterns.Locations(UseOneLayer).Any(loc => !loc.Any()))
			{
				return "At least one rebar option is required in each direction.";
			}

			return InitializeSlabReinforcement(60.0)
				.Error(null);
		}

		public override bool Equals(object obj)
		{
			return Equals(obj as SlabReinforcement);
		}

		/// <summary>
		/// Uses only Approach, which any two equal instances share, so equal instances hash alike.
		/// </summary>
		public override int GetHashCode()
		{
			return (int)Approach;
		}

		/// <summary>
		/// Every property takes part, and the covers are compared through DoubleUtility.Equals
		/// rather than ==.
		/// </summary>
		private bool Equals(SlabReinforcement other)
		{
			return other != null
				&& this.UseOneLayer == other.UseOneLayer
				&& this.AreTopMatXBarsTopLayer == other.AreTopMatXBarsTopLayer
				&& this.AreBottomMatXBarsTopLayer == other.AreBottomMatXBarsTopLayer
				&& this.AreSingleMatXBarsTopLayer == other.AreSingleMatXBarsTopLayer
				&& this.Approach == other.Approach
				&& this.BarPatterns == other.BarPatterns
				&& DoubleUtility.Equals(this.TwoMatTopCover, other.TwoMatTopCover)
				&& DoubleUtility.Equals(this.BottomCover, other.BottomCover);
		}

		/// <summary>
		/// The reference and null checks come first, so a comparison with null never calls Equals
		/// on a null instance.
		/// </summary>
		public static bool operator ==(SlabReinforcement a, SlabReinforcement b)
		{
			if (ReferenceEquals(a, b))
			{
				return true;
			}

			if (ReferenceEquals(a, null) || ReferenceEquals(b, null))
			{
				return false;
			}

			return a.Equals(b);
		}

		public static bool operator !=(SlabReinforcement a, SlabReinforcement b)
		{
			return !(a == b);
		}


		/// <summary>
		/// Joins the general detail lines with either the search pattern list, for Optimize, or the
		/// specified bar report, for any other approach.
		/// </summary>
		public string ReportReinforcement()
		{
			return new UISlabReinforcement(this).Map(ui => string.Join(Environment.NewLine,
				ReportGeneral(ui),
				this.Approach == DesignApproach.Optimize ? ReportOptimize() : ReportSpecify(ui)));
		}

		/// <summary>
		/// Only results under the "Reinforcement Details" heading are listed, each as one "Name:
		/// Value" line.
		/// </summary>
		private static string ReportGeneral(IXRARIX.Data.UIObject ui)
		{
			return string.Join(Environment.NewLine,
				ui.BuildReport().SubCategories
					.Where(c => c.Heading == "Reinforcement Details")
					.SelectMany(c => c.Results)
					.Select(r => r.Name.Trim() + ": " + r.Value));
		}

		private string ReportOptimize()
		{
			return "Search Patterns: " + string.Join(", ", FlatPatterns.Select(p => p.Text(false)));
		}

		private static string ReportSpecify(UISlabReinforcement ui)
		{
			return ui.SpecifiedReinforcing.ReportSlabBars();
		}

		/// <summary>
		/// One mat gets the single-mat orientation and only the bottom cover; two mats each get
		/// their own orientation and both covers. Each mat starts from FoursAtTwelve no matter what
		/// BarPatterns holds, and fy is passed through.
		/// </summary>
		public IXRARIX.Design.Plates.Concrete.ISlabReinforcement InitializeSlabReinforcement(double fy)
		{
			if (UseOneLayer)
			{
				return IXRARIX.Design.Plates.Concrete.SingleMatReinforcement.Default
					.WithMat(DefaultMat(AreSingleMatXBarsTopLayer))
					.WithBottomCover(BottomCover)
					.WithFy(fy);
			}

			return IXRARIX.Design.Plates.Concrete.TwoMatReinforcement.Default
				.WithTopMat(DefaultMat(AreTopMatXBarsTopLayer))
				.WithBottomMat(DefaultMat(AreBottomMatXBarsTopLayer))
				.WithTopCover(TwoMatTopCover)
				.WithBottomCover(BottomCover)
				.WithFy(fy);
		}

		private static IXRARIX.Design.Plates.Concrete.ReinforcingMat DefaultMat(bool isXOnTop)
		{
			return IXRARIX.Design.Plates.Concrete.ReinforcingMat.FoursAtTwelve.WithXOnTop(isXOnTop);
		}
	}
}
