/*
 * Gives a mutable copy of a slab bar pattern that can be edited through its ComponentModel
 * attributes. These attributes group Size and Spacing under Pattern Info and give Spacing a
 * positive small-length unit. ToImmutable turns the edited values back into a SlabRebarSet, whose
 * constructor asserts that the spacing is positive.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;

using IXRARIX.Core.Units;
using IXRARIX.Core.Utility;
using IXRARIX.Design.Members.Concrete;
using IXRARIX.Data;

namespace IXRARIX.Design.Plates.Concrete
{
	public class SlabRebarSetBuilder : UIObject
	{
		private RebarSize size;
		[Category("Pattern Info"), DisplayName("Bar Size")]
		public RebarSize Size
		{
			get
			{
				return this.size;
			}
			set
			{
				this.size = value;
			}
		}
		
		private double spacing;
		[DisplayName("Bar Spacing"), IXRARIX.Core.Utility.Reflection.Units(ETUnit.LENGTH_SMALL_UNIT, ETUnitRange.POSITIVE_VALUE), Category("Pattern Info")]
		public double Spacing
		{
			get
			{
				return this.spacing;
			}
			set
			{
				this.spacing = value;
			}
		}

		public SlabRebarSetBuilder(RebarSize size, double spacing)
		{
			IXRARIX.Core.Utility.Debugging.AssertCondition(spacing > 0, "Spacing cannot be negative in SlabRebarSetBuilder");

			this.Size = size;
			this.Spacing = spacing;
		}
		
		public SlabRebarSet ToImmutable()
		{
			return new SlabRebarSet(this.Size, this.Spacing);
		}

		/// <summary>
		/// Gives the Size property the Rebar.SizeMap names; other properties fall back to the base
		/// class.
		/// </summary>
		public override IReadOnlyDictionary<string, Enum> EnumConverter(string propertyName)
		{
			if (propertyName == "Size")
				return Rebar.SizeMap;

			return base.EnumConverter(propertyName);
		}
	}
}
