namespace IXRARIX.Core.Licensing
{
	/// <summary>
	/// Something a task uses that the licence may not allow. Problem tells why it is not allowed,
	/// or gives null when it is not used or the licence allows it.
	/// </summary>
	public abstract class Feature
	{
		protected Feature(string name)
		{
			Name = name;
		}

		public string Name { get; }

		public abstract string Problem();
	}

	/// <summary>
	/// A feature of the Advanced level.
	/// </summary>
	public class AdvancedFeature : Feature
	{
		private readonly bool mUsed;

		public AdvancedFeature(string name, bool used) : base(name)
		{
			mUsed = used;
		}

		public override string Problem()
		{
			if (mUsed && !LicenseeInformation.VAHasAdvanced)
			{
				return $"{Name} need the {LicenseeInformation.LevelText(ProductLevel.Advanced)} level, and the licence is for {LicenseeInformation.LevelText(LicenseeInformation.VALevel)}.";
			}
			return null;
		}
	}

	/// <summary>
	/// A feature that the 2D Design level does not include.
	/// </summary>
	public class SimpleDesignProhibits : Feature
	{
		private readonly bool mUsed;

		public SimpleDesignProhibits(string name, bool used) : base(name)
		{
			mUsed = used;
		}

		public override string Problem()
		{
			if (mUsed && LicenseeInformation.VALevel == ProductLevel.TwoDDesign)
			{
				return $"{Name} are not part of the {LicenseeInformation.LevelText(ProductLevel.TwoDDesign)} level.";
			}
			return null;
		}
	}

	/// <summary>
	/// A feature that an educational licence leaves out, or allows only up to a count.
	/// </summary>
	public class EducationFeature : Feature
	{
		private readonly int mCount;
		private readonly int mLimit;

		public EducationFeature(string name, bool used) : this(name, used ? 1 : 0, 0)
		{
		}

		public EducationFeature(string name, int count, int limit) : base(name)
		{
			mCount = count;
			mLimit = limit;
		}

		public override string Problem()
		{
			if (LicenseeInformation.License != LicenseType.Educational || mCount <= mLimit)
			{
				return null;
			}
			if (mLimit == 0)
			{
				return $"{Name} is not part of the {LicenseeInformation.LicenseText(LicenseType.Educational)} licence.";
			}
			return $"The {LicenseeInformation.LicenseText(LicenseType.Educational)} licence allows at most {mLimit} of {Name}, and there are {mCount}.";
		}
	}
}
