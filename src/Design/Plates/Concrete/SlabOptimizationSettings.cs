/*
 * Holds the immutable search limits for slab rebar optimization: which bar layers and directions
 * may change, the bar size range, the spacing range and step, and whether metric or imperial sizes
 * are used. Each With method copies every field into a new instance through the private
 * constructor, changing only one value. GetBarSets expands the limits into candidate
 * size-and-spacing pairs. GetOptimizationSets gives those candidates to each slot of the current
 * reinforcement that is flagged for optimization and pins the other slots to their present bars.
 * Write and the BinaryReader constructor keep the fields in one fixed order.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

using IXRARIX.Core.Interfaces;
using IXRARIX.Core.Units;
using IXRARIX.Core.Utility;
using IXRARIX.Design.Members.Concrete;

namespace IXRARIX.Design.Plates.Concrete
{
	public class SlabOptimizationSettings
	{
		/// <summary>
		/// GetOptimizationSets reads the Top, Bottom and Single flags, one flag per bending
		/// direction; Top and Bottom apply to two-mat reinforcement and Single to single-mat
		/// reinforcement.
		/// </summary>
		private readonly bool optimizeTopX;
		public bool OptimizeTopX
		{
			get
			{
				return this.optimizeTopX;
			}
		}

		private readonly bool optimizeTopY;
		public bool OptimizeTopY
		{
			get
			{
				return this.optimizeTopY;
			}
		}

		private readonly bool optimizeBottomX;
		public bool OptimizeBottomX
		{
			get
			{
				return this.optimizeBottomX;
			}
		}

		private readonly bool optimizeBottomY;
		public bool OptimizeBottomY
		{
			get
			{
				return this.optimizeBottomY;
			}
		}

		private readonly bool optimizeSingleX;
		public bool OptimizeSingleX
		{
			get
			{
				return this.optimizeSingleX;
			}
		}

		private readonly bool optimizeSingleY;
		public bool OptimizeSingleY
		{
			get
			{
				return this.optimizeSingleY;
			}
		}

		/// <summary>
		/// GetBarSets and Error compare the size limits by bar diameter, not by enum order.
		/// </summary>
		private readonly RebarSize maxBarSize;
		public RebarSize MaxBarSize
		{
			get
			{
				return this.maxBarSize;
			}
		}

		private readonly RebarSize minBarSize;
		public RebarSize MinBarSize
		{
			get
			{
				return this.minBarSize;
			}
		}

		private readonly double maxBarSpacing;
		public double MaxBarSpacing
		{
			get
			{
				return this.maxBarSpacing;
			}
		}

		private readonly double minBarSpacing;
		public double MinBarSpacing
		{
			get
			{
				return this.minBarSpacing;
			}
		}

		/// <summary>
		/// GetBarSets adds this step to the spacing between MinBarSpacing and MaxBarSpacing; Error
		/// requires it to be positive.
		/// </summary>
		private readonly double spacingIncrement;
		public double SpacingIncrement
		{
			get
			{
				return this.spacingIncrement;
			}
		}

		/// <summary>
		/// Selects which bar family GetBarSets draws from; Error checks that MaxBarSize and
		/// MinBarSize belong to this same family.
		/// </summary>
		private readonly bool useMetricBars;
		public bool UseMetricBars
		{
			get
			{
				return this.useMetricBars;
			}
		}

		public static SlabOptimizationSettings Default
		{
			get
			{
				return SlabOptimizationSettings.defaultSettings;
			}
		}

		/// <summary>
		/// Each With method leaves this instance unchanged and returns a copy with one field
		/// replaced.
		/// </summary>
		public SlabOptimizationSettings WithOptimizeTopX(bool optimizeTopX)
		{
			return new SlabOptimizationSettings(optimizeTopX, this.OptimizeTopY, this.OptimizeBottomX, this.OptimizeBottomY, this.OptimizeSingleX, this.OptimizeSingleY, this.MaxBarSize, this.MinBarSize, this.MaxBarSpacing, this.MinBarSpacing, this.SpacingIncrement, this.UseMetricBars);
		}

		public SlabOptimizationSettings WithOptimizeTopY(bool optimizeTopY)
		{
			return new SlabOptimizationSettings(this.OptimizeTopX, optimizeTopY, this.OptimizeBottomX, this.OptimizeBottomY, this.OptimizeSingleX, this.OptimizeSingleY, this.MaxBarSize, this.MinBarSize, this.MaxBarSpacing, this.MinBarSpacing, this.SpacingIncrement, this.UseMetricBars);
		}

		public SlabOptimizationSettings WithOptimizeBottomX(bool optimizeBottomX)
		{
			return new SlabOptimizationSettings(this.OptimizeTopX, this.OptimizeTopY, optimizeBottomX, this.OptimizeBottomY, this.OptimizeSingleX, this.OptimizeSingleY, this.MaxBarSize, this.MinBarSize, this.MaxBarSpacing, this.MinBarSpacing, this.SpacingIncrement, this.UseMetricBars);
		}

		public SlabOptimizationSettings WithOptimizeBottomY(bool optimizeBottomY)
		{
			return new SlabOptimizationSettings(this.OptimizeTopX, this.OptimizeTopY, this.OptimizeBottomX, optimizeBottomY, this.OptimizeSingleX, this.OptimizeSingleY, this.MaxBarSize, this.MinBarSize, this.MaxBarSpacing, this.MinBarSpacing, this.SpacingIncrement, this.UseMetricBars);
		}

		public SlabOptimizationSettings WithOptimizeSingleX(bool optimizeSingleX)
		{
			return new SlabOptimizationSettings(this.OptimizeTopX, this.OptimizeTopY, this.OptimizeBottomX, this.OptimizeBottomY, optimizeSingleX, this.OptimizeSingleY, this.MaxBarSize, this.MinBarSize, this.MaxBarSpacing, this.MinBarSpacing, this.SpacingIncrement, this.UseMetricBars);
		}

		public SlabOptimizationSettings WithOptimizeSingleY(bool optimizeSingleY)
		{
			return new SlabOptimizationSettings(this.OptimizeTopX, this.OptimizeTopY, this.OptimizeBottomX, this.OptimizeBottomY, this.OptimizeSingleX, optimizeSingleY, this.MaxBarSize, this.MinBarSize, this.MaxBarSpacing, this.MinBarSpacing, this.SpacingIncrement, this.UseMetricBars);
		}

		public SlabOptimizationSettings WithMaxBarSize(RebarSize maxBarSize)
		{
			return new SlabOptimizationSettings(this.OptimizeTopX, this.OptimizeTopY, this.OptimizeBottomX, this.OptimizeBottomY, this.OptimizeSingleX, this.OptimizeSingleY, maxBarSize, this.MinBarSize, this.MaxBarSpacing, this.MinBarSpacing, this.SpacingIncrement, this.UseMetricBars);
		}

		public SlabOptimizationSettings WithMinBarSize(RebarSize minBarSize)
		{
			return new SlabOptimizationSettings(this.OptimizeTopX, this.OptimizeTopY, this.OptimizeBottomX, this.OptimizeBottomY, this.OptimizeSingleX, this.OptimizeSingleY, this.MaxBarSize, minBarSize, this.MaxBarSpacing, this.MinBarSpacing, this.SpacingIncrement, this.UseMetricBars);
		}

		public SlabOptimizationSettings WithMaxBarSpacing(double maxBarSpacing)
		{
			return new SlabOptimizationSettings(this.OptimizeTopX, this.OptimizeTopY, this.OptimizeBottomX, this.OptimizeBottomY, this.OptimizeSingleX, this.OptimizeSingleY, this.MaxBarSize, this.MinBarSize, maxBarSpacing, this.MinBarSpacing, this.SpacingIncrement, this.UseMetricBars);
		}

		public SlabOptimizationSettings WithMinBarSpacing(double minBarSpacing)
		{
			return new SlabOptimizationSettings(this.OptimizeTopX, this.OptimizeTopY, this.OptimizeBottomX, this.OptimizeBottomY, this.OptimizeSingleX, this.OptimizeSingleY, this.MaxBarSize, this.MinBarSize, this.MaxBarSpacing, minBarSpacing, this.SpacingIncrement, this.UseMetricBars);
		}

		public SlabOptimizationSettings WithSpacingIncrement(double spacingIncrement)
		{
			return new SlabOptimizationSettings(this.OptimizeTopX, this.OptimizeTopY, this.OptimizeBottomX, this.OptimizeBottomY, this.OptimizeSingleX, this.OptimizeSingleY, this.MaxBarSize, this.MinBarSize, this.MaxBarSpacing, this.MinBarSpacing, spacingIncrement, this.UseMetricBars);
		}

		/// <summary>
		/// Switching families maps both size limits to the closest bar of the new family, so the
		/// range stays in the family that UseMetricBars names. Asking for the current family
		/// returns this same instance.
		/// </summary>
		public SlabOptimizationSettings WithMetricPreference(bool useMetricBars)
		{
			if (useMetricBars != this.UseMetricBars)
			{
				RebarSize maxBarSize = useMetricBars ? Rebar.ClosestMetricRebar(this.MaxBarSize) : Rebar.ClosestUSRebar(this.MaxBarSize);
				RebarSize minBarSize = useMetricBars ? Rebar.ClosestMetricRebar(this.MinBarSize) : Rebar.ClosestUSRebar(this.MinBarSize);
				return new SlabOptimizationSettings(this.OptimizeTopX, this.OptimizeTopY, this.OptimizeBottomX, this.OptimizeBottomY, this.OptimizeSingleX, this.OptimizeSingleY, maxBarSize, minBarSize, this.MaxBarSpacing, this.MinBarSpacing, this.SpacingIncrement, useMetricBars);
			}
			else
			{
				return this;
			}
		}

		private SlabOptimizationSettings(bool optimizeTopX, bool optimizeTopY, bool optimizeBottomX, bool optimizeBottomY, bool optimizeSingleX, bool optimizeSingleY, RebarSize maxBarSize, RebarSize minBarSize, double maxBarSpacing, double minBarSpacing, double spacingIncrement, bool useMetric)
		{
			this.optimizeTopX = optimizeTopX;
			this.optimizeTopY = optimizeTopY;
			this.optimizeBottomX = optimizeBottomX;
			this.optimizeBottomY = optimizeBottomY;
			this.optimizeSingleX = optimizeSingleX;
			this.optimizeSingleY = optimizeSingleY;
			this.maxBarSize = maxBarSize;
			this.minBarSize = minBarSize;
			this.maxBarSpacing = maxBarSpacing;
			this.minBarSpacing = minBarSpacing;
			this.spacingIncrement = spacingIncrement;
			this.useMetricBars = useMetric;
		}
		
		/// <summary>
		/// Builds a new list on each call. Each size in Rebar.Sizes qualifies when its diameter
		/// lies between the MinBarSize and MaxBarSize diameters and its family matches
		/// UseMetricBars. Each qualifying size gets one set per spacing: MinBarSpacing,
		/// MinBarSpacing + SpacingIncrement, and so on up to MaxBarSpacing. With the defaults (3 to
		/// 18, step 1), each qualifying size gets 16 spacings.
		/// </summary>
		public IEnumerable<SlabRebarSet> GetBarSets()
		{
			List<SlabRebarSet> sets = new List<SlabRebarSet>();
			
			foreach (RebarSize size in Design.Members.Concrete.Rebar.Sizes)
			{
				if (SlabOptimizationSettings.Diameter(size) >= SlabOptimizationSettings.Diameter(this.MinBarSize) && SlabOptimizationSettings.Diameter(size) <= SlabOptimizationSettings.Diameter(this.MaxBarSize) && Design.Members.Concrete.Rebar.IsMetric(size) == this.UseMetricBars)
				{
					// The do-while adds the first spacing before testing, so each qualifying size
					// yields at least one set even when MinBarSpacing exceeds MaxBarSpacing. A
					// zero or negative SpacingIncrement never lets s pass MaxBarSpacing, so call
					// this only when Error returns null.
					double s = this.MinBarSpacing;
					do
					{
						sets.Add(new SlabRebarSet(size, s));							
						s += this.SpacingIncrement;
					}
					while (s <= this.MaxBarSpacing);
				}
			}

			return sets;
		}

		/// <summary>
		/// Returns the message of the first failed check, or null when all pass. The checks run in
		/// this order: size range, spacing range, increment, bar family.
		/// </summary>
		public string Error()
		{
			if (SlabOptimizationSettings.Diameter(this.MaxBarSize) < SlabOptimizationSettings.Diameter(this.MinBarSize))
				return "Minimum bar size must be less than or equal to the maximum bar size.";

			if (this.MinBarSpacing > this.MaxBarSpacing)
				return "Minimum bar spacing must be less than or equal to the maximum bar spacing.";

			if (this.SpacingIncrement <= 0.0)
				return "Spacing increment must be positive.";

			// Checked against UseMetricBars because GetBarSets keeps only sizes of that family.
			if (this.UseMetricBars != Design.Members.Concrete.Rebar.IsMetric(this.MaxBarSize) || this.UseMetricBars != Design.Members.Concrete.Rebar.IsMetric(this.MinBarSize))
				return "Range is defined using the wrong type of bar size (imperial vs metric).";

			return null;
		}

		private static double Diameter(RebarSize size)
		{
			return Design.Members.Concrete.Rebar.RebarDiameter(size);
		}

		private const uint FileVersion = 20160401u;

		/// <summary>
		/// The field order here must match the BinaryReader constructor exactly: six flags, the two
		/// sizes as Int32, three doubles, then the metric flag, with FileVersion written before and
		/// after.
		/// </summary>
		public void Write(BinaryWriter stream)
		{
			stream.Write((int)SlabOptimizationSettings.FileVersion);			

			stream.Write(this.OptimizeTopX);
			stream.Write(this.OptimizeTopY);
			stream.Write(this.OptimizeBottomX);
			stream.Write(this.OptimizeBottomY);
			stream.Write(this.OptimizeSingleX);
			stream.Write(this.OptimizeSingleY);
			stream.Write((int)this.MaxBarSize);
			stream.Write((int)this.MinBarSize);
			stream.Write(this.MaxBarSpacing);
			stream.Write(this.MinBarSpacing);
			stream.Write(this.SpacingIncrement);
			stream.Write(this.UseMetricBars);

			stream.Write((int)SlabOptimizationSettings.FileVersion);
		}

		/// <summary>
		/// Reads the fields in the order Write puts them; changing one side without the other
		/// misreads every later field.
		/// </summary>
		public SlabOptimizationSettings(BinaryReader stream)
		{
			// Note that version 1 was called ConcreteOptimizationParams
			int version = IXRARIX.Core.Interfaces.ReadFile.CheckVersion(stream, "ConcreteOptimizationParams", (int)SlabOptimizationSettings.FileVersion);
			
			this.optimizeTopX = stream.ReadBoolean();
			this.optimizeTopY = stream.ReadBoolean();
			this.optimizeBottomX = stream.ReadBoolean();
			this.optimizeBottomY = stream.ReadBoolean();
			this.optimizeSingleX = stream.ReadBoolean();
			this.optimizeSingleY = stream.ReadBoolean();
			this.maxBarSize = (RebarSize)stream.ReadInt32();
			this.minBarSize = (RebarSize)stream.ReadInt32();
			this.maxBarSpacing = stream.ReadDouble();
			this.minBarSpacing = stream.ReadDouble();
			this.spacingIncrement = stream.ReadDouble();
			this.useMetricBars = stream.ReadBoolean();

			IXRARIX.Core.Interfaces.ReadFile.DoubleCheckVersion(stream, version);
		}
		
		/// <summary>
		/// Returns six candidate sequences: single-mat X and Y first, then top X, top Y, bottom X
		/// and bottom Y for two mats. Slots that do not apply to the current reinforcement type are
		/// empty. Every flagged slot gets the same bar list from GetBarSets, while an unflagged
		/// slot gets only its present bar set through SequenceOne.
		/// </summary>
		public OptimizationSets GetOptimizationSets(ISlabReinforcement current)
		{
			IEnumerable<SlabRebarSet> possibleBars = this.GetBarSets();

			SingleMatReinforcement single = current as SingleMatReinforcement;
			if (single != null)
				return new OptimizationSets(this.OptimizeSingleX ? possibleBars : single.Mat.XBars.SequenceOne(), this.OptimizeSingleY ? possibleBars : single.Mat.YBars.SequenceOne(), Enumerable.Empty<SlabRebarSet>(), Enumerable.Empty<SlabRebarSet>(), Enumerable.Empty<SlabRebarSet>(), Enumerable.Empty<SlabRebarSet>());
			
			// Any reinforcement that is not single-mat is treated as two-mat here.
			TwoMatReinforcement two = current as TwoMatReinforcement;
			return new OptimizationSets(Enumerable.Empty<SlabRebarSet>(), Enumerable.Empty<SlabRebarSet>(), this.OptimizeTopX ? possibleBars : two.Top.XBars.SequenceOne(), this.OptimizeTopY ? possibleBars : two.Top.YBars.SequenceOne(), this.OptimizeBottomX ? possibleBars : two.Bottom.XBars.SequenceOne(), this.OptimizeBottomY ? possibleBars : two.Bottom.YBars.SequenceOne());
		}

		/// <summary>
		/// Default: every layer and direction optimized, imperial bars from REBAR_3 to REBAR_6, and
		/// spacing from 3 to 18 in steps of 1.
		/// </summary>
		static SlabOptimizationSettings()
		{
			SlabOptimizationSettings.defaultSettings = new SlabOptimizationSettings(true, true, true, true, true, true, RebarSize.REBAR_6, RebarSize.REBAR_3, 18.0, 3.0, 1.0, false);
		}

		private static readonly SlabOptimizationSettings defaultSettings;
	}
}
