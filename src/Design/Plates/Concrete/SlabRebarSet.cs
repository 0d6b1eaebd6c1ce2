/*
 * Represents one immutable slab bar pattern, a rebar size at a spacing, and derives its diameter,
 * area per unit width and display text from Rebar. It converts between bar families and writes
 * itself to binary, while SlabRebarSetBuilder gives the editable form.
 */
using System;
using System.IO;

using System.Xml.Linq;

using IXRARIX.Core.Interfaces;
using IXRARIX.Core.Units;
using IXRARIX.Core.Utility;
using IXRARIX.Design.Members.Concrete;

namespace IXRARIX.Design.Plates.Concrete
{
	public sealed class SlabRebarSet
	{
		private readonly RebarSize barSize;
		public RebarSize Size
		{
			get
			{
				return this.barSize;
			}
		}

		private readonly double barSpacing;
		public double Spacing
		{
			get
			{
				return this.barSpacing;
			}
		}

		public double Diameter
		{
			get
			{
				return Rebar.RebarDiameter(this.Size);
			}
		}

		/// <summary>
		/// Equals the bar area divided by the spacing, because the two 100 factors cancel. Example:
		/// an area of 0.2 at spacing 10 gives 0.2 × 10 / 100 = 0.02. Spacings of 0.01 or less give
		/// 0.
		/// </summary>
		public double AreaPerInch
		{
			get
			{
				if (this.Spacing > 0.01)			
					return Rebar.RebarArea(this.Size) * (100.0/this.Spacing) / 100.0;
				else
					return 0.0; 
			}
		}
		
		public static SlabRebarSet FourAtTwelve
		{
			get
			{
				return SlabRebarSet.fourAtTwelve;
			}
		}

		public SlabRebarSet(RebarSize bar, double s)
		{
			IXRARIX.Core.Utility.Debugging.AssertCondition(s > 0, "Spacing <= 0 in SSlabRebarSet");

			this.barSize = bar;
			this.barSpacing = s;
		}

		public SlabRebarSetBuilder ToBuilder()
		{
			return new SlabRebarSetBuilder(this.Size, this.Spacing);
		}
		
		/// <summary>
		/// A spacing above 0.01 shows the size name, the spacing and its small length unit, adding
		/// " o.c." when asked. Otherwise the pattern prints as -None-, matching the zero from
		/// AreaPerInch.
		/// </summary>
		public string Text(bool includeOC)
		{
			string text;
			if (this.Spacing > 0.01)
			{
				string spacing = Unit.show(ETUnit.LENGTH_SMALL_UNIT, this.Spacing, ETUnitFormat.NICE_UNIT, -1, ETShowUnit.NO_UNIT) + "-" + Unit.showUnit(ETUnit.LENGTH_SMALL_UNIT);
				text = string.Format("{0} @ {1}", Rebar.RebarSizeName(this.Size), spacing);
				if (includeOC)
					text += " o.c.";
			}
			else
			{
				text = "-None-";
			}

			return text;
		}

		public SlabRebarSet ToMetric()
		{
			return new SlabRebarSet(Rebar.ClosestMetricRebar(this.Size), this.Spacing);
		}
		
		public SlabRebarSet ToImperial()
		{
			return new SlabRebarSet(Rebar.ClosestUSRebar(this.Size), this.Spacing);
		}

		/// <summary>
		/// Keeps the spacing and the bar family and replaces the size with that family's first bar.
		/// </summary>
		public SlabRebarSet ToSmallestSize()
		{
			return new SlabRebarSet(Rebar.FirstBar(Rebar.IsMetric(this.Size)), this.Spacing);
		}

		public string Error()
		{
			if (this.Spacing <= this.Diameter)
				return "Bar spacing must be greater than the bar diameter";
			
			return null;
		}
		
		private const uint FileVersion = 20160323u;

		public void Write(BinaryWriter stream)
		{
			stream.Write((int)SlabRebarSet.FileVersion);
			
			stream.Write((int)this.Size);
			stream.Write(this.Spacing);
			
			stream.Write((int)SlabRebarSet.FileVersion);
		}

		/// <summary>
		/// Reads the size and then the spacing, the order Write uses; neither this constructor nor
		/// the XML one runs the spacing assertion.
		/// </summary>
		public SlabRebarSet(BinaryReader stream)
		{
			int version = IXRARIX.Core.Interfaces.ReadFile.CheckVersion(stream, "SlabRebarSet", (int)SlabRebarSet.FileVersion);
			
			this.barSize = (RebarSize)stream.ReadInt32();			
			this.barSpacing = stream.ReadDouble();
			
			IXRARIX.Core.Interfaces.ReadFile.DoubleCheckVersion(stream, version);
		}

		public SlabRebarSet(XElement xData)
		{
			// REBAR_3 is passed as the default argument of ParseEnum.
			this.barSize = xData.ParseEnum<RebarSize>("Size", RebarSize.REBAR_3, false);
			this.barSpacing = xData.ParseDouble("Spacing");
		}

		public override bool Equals(object obj)
		{
			return this.Equals(obj as SlabRebarSet);
		}

		public bool Equals(SlabRebarSet other)
		{
			return other != null && this.Size == other.Size && DoubleUtility.Equals(this.Spacing, other.Spacing);
		}

		/// <summary>
		/// Hashes only the size, so sets that Equals treats as equal, which also need matching
		/// spacing, always share a hash.
		/// </summary>
		public override int GetHashCode()
		{
			return this.Size.GetHashCode();
		}

		public static bool operator==(SlabRebarSet a, SlabRebarSet b)
		{
			if (object.ReferenceEquals(a, b))
				return true;

			if (object.ReferenceEquals(a, null) || object.ReferenceEquals(b, null))
				return false;

			return a.Equals(b);
		}

		public static bool operator!=(SlabRebarSet a, SlabRebarSet b)
		{
			return !(a == b);
		}
		

		static SlabRebarSet()
		{
			SlabRebarSet.fourAtTwelve = new SlabRebarSet(RebarSize.REBAR_4, 12.0);
		}
		
		private static readonly SlabRebarSet fourAtTwelve;
	}
}
