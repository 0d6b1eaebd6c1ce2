using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.ComponentModel;
using IXRARIX.Core.Utility.Reflection;

namespace IXRARIX.Design.Members.Concrete
{
	/// <summary>
	/// The UI wrapper over the concrete parameters that beams and columns share. Each setter
	/// starts a fresh template from the original and changes only its own value.
	/// </summary>
	public abstract class UIBaseConcreteParams : UIDesignParameters<ConcreteParametersBuilder>
	{
		static readonly Lazy<IReadOnlyDictionary<string, Enum>> mCodeTypeMap = MakeLazyMap(ConcreteCodes.MemberSpecifications, s => ConcreteCodes.Name(s));

		protected UIBaseConcreteParams(ConcreteParametersBuilder parameters, IEnumerable<double> LLReductions)
			: base(parameters, LLReductions)
		{
		}

		protected override void UpdateTemplate() { mTemplate = new ConcreteParametersBuilder(mOriginal); }

		[DisplayName("Code")]
		[Category("Concrete")]
		[Description("The concrete design specification.")]
		public ConcreteCodes.Specification CodeType
		{
			get { return mOriginal.CodeType; }
			set
			{
				mTemplate = null;
				if (mOriginal.CodeType != value)
				{
					UpdateTemplate();
					mTemplate.CodeType = value;
				}
			}
		}

		[DisplayName("High Seismic?")]
		[Category("Concrete")]
		[Description("Use the resistance factors and limits for structures in high seismic regions?")]
		[BooleanText("Yes", "No")]
		public bool HighSeismic
		{
			get { return mOriginal.HighSeismic; }
			set
			{
				mTemplate = null;
				if (mOriginal.HighSeismic != value)
				{
					UpdateTemplate();
					mTemplate.HighSeismic = value;
				}
			}
		}

		[DisplayName("Metric Bars?")]
		[Description("Use metric bar sizes for the reinforcement?")]
		[BooleanText("Yes", "No")]
		public bool UseMetricBars
		{
			get { return mOriginal.UseMetricBars; }
			set
			{
				mTemplate = null;
				if (mOriginal.UseMetricBars != value)
				{
					UpdateTemplate();
					mTemplate.UseMetricBars = value;
				}
			}
		}

		public override IReadOnlyDictionary<string, Enum> EnumConverter(string propertyName)
		{
			if (nameof(CodeType) == propertyName) return mCodeTypeMap.Value;
			return base.EnumConverter(propertyName);
		}

		/// <summary>
		/// The bar-size switch has no category of its own: it answers its own name, and each
		/// derived class places it in its details category.
		/// </summary>
		public override string Category(string propertyName)
		{
			if (propertyName == nameof(UseMetricBars))
				return nameof(UseMetricBars);
			return base.Category(propertyName);
		}

		public override ImmutableList<string> GetOrderedCategories() => mCategoryOrder;

		static readonly ImmutableList<string> mCategoryOrder = ImmutableList<string>.Empty
			.Add("Concrete")
			.Add("Beam Details")
			.Add("Column Details")
			.Add("Reinforcement")
			.Add("Bracing")
			.Add("Deflections - Strong (dy)")
			.Add("Deflections - Weak (dz)")
			.Add("Axial")
			.Add("Size Constraints")
			.Add("Change This");
	}
}
