/*
 * Holds the settings for designing a concrete column on top of the shared design parameters, and
 * always passes the strength specification level to the base. Every field is readonly, so each
 * With method builds a new instance through the constructor with one value replaced and leaves the
 * original unchanged. IsValid returns the first error it finds, or the base result. Equals
 * compares every stored value, and GetHashCode hashes only the splice type.
 */
using System;
using IXRARIX.Core.Utility;
using IXRARIX.Data.Materials;
using IXRARIX.Data.Shapes;
using static IXRARIX.Design.Members.Concrete.ConcreteCodes;
using IXRARIX.Design.Members.Concrete.Column;

namespace IXRARIX.Design.Members.Concrete
{
	public sealed class ConcreteColumnParameters : DesignParameters
	{
		private readonly Specification mCodeType;
		private readonly bool mMetricRebarSizes;
		private readonly bool mHighSeismic;
		private readonly IColumnReinforcement mReinforcement;
		private readonly double mColumnCover;
		private readonly SpliceType mSpliceType;
		private readonly bool mAllowSlender;
		private readonly double mParmeBeta;
		private readonly double mMagnifierZ;
		private readonly double mMagnifierY;

		/// <summary>
		/// The caller supplies no specification level: SpecificationLevel.Strength is passed to the
		/// base for every column parameter set.
		/// </summary>
		public ConcreteColumnParameters(double unityLimit, bool useSeismicOverstrength, double? liveLoadReduction, DeflectionLimit strong, DeflectionLimit weak, SizeConstraint sizeLimits, Specification code, bool metricRebarSizes, bool highSeismic, IColumnReinforcement reinforcement, double columnCover, SpliceType spliceType, bool allowSlender, double parmeBeta, double magnifierZ, double magnifierY, CheckLevel checkLevel)
			: base(unityLimit, SpecificationLevel.Strength, useSeismicOverstrength, liveLoadReduction, strong, weak, sizeLimits, checkLevel)
		{
			mCodeType = code;
			mMetricRebarSizes = metricRebarSizes;
			mHighSeismic = highSeismic;
			mReinforcement = reinforcement;
			mColumnCover = columnCover;
			mSpliceType = spliceType;
			mAllowSlender = allowSlender;
			mParmeBeta = parmeBeta;
			mMagnifierZ = magnifierZ;
			mMagnifierY = magnifierY;
		}

		public Specification CodeType { get { return this.mCodeType; } }
		public bool MetricRebarSizes { get { return this.mMetricRebarSizes; } }
		public bool HighSeismic { get { return this.mHighSeismic; } }
		public IColumnReinforcement Reinforcement { get { return this.mReinforcement; } }
		public double ColumnCover { get { return this.mColumnCover; } }
		public SpliceType SpliceType { get { return this.mSpliceType; } }
		public bool AllowSlender { get { return this.mAllowSlender; } }
		public double ParmeBeta { get { return this.mParmeBeta; } }
		public double MagnifierZ { get { return this.mMagnifierZ; } }
		public double MagnifierY { get { return this.mMagnifierY; } }

		public ConcreteColumnParameters WithReinforcement(IColumnReinforcement reinforcement)
		{
			// Every value except the reinforcement is read back from this instance, including
			// CheckLevel, so the copy matches in everything else.
			return new ConcreteColumnParameters(UnitySuccessLimit, UseSeismicOverstrength, LiveLoadReduction, StrongDeflectionLimit, WeakDeflectionLimit, SizeConstraints, CodeType, MetricRebarSizes, HighSeismic, reinforcement, ColumnCover, SpliceType, AllowSlender, ParmeBeta, MagnifierZ, MagnifierY, CheckLevel);
		}

		/// <summary>
		/// Although the declared return type is DesignParameters, the object returned is always a
		/// ConcreteColumnParameters.
		/// </summary>
		public override DesignParameters WithLevel(CheckLevel level)
		{
			return new ConcreteColumnParameters(UnitySuccessLimit, UseSeismicOverstrength, LiveLoadReduction, StrongDeflectionLimit, WeakDeflectionLimit, SizeConstraints, CodeType, MetricRebarSizes, HighSeismic, Reinforcement, ColumnCover, SpliceType, AllowSlender, ParmeBeta, MagnifierZ, MagnifierY, level);
		}

		public override DesignParameters WithSize(SizeConstraint constraint)
		{
			return new ConcreteColumnParameters(UnitySuccessLimit, UseSeismicOverstrength, LiveLoadReduction, StrongDeflectionLimit, WeakDeflectionLimit, constraint, CodeType, MetricRebarSizes, HighSeismic, Reinforcement, ColumnCover, SpliceType, AllowSlender, ParmeBeta, MagnifierZ, MagnifierY, CheckLevel);
		}

		public override string IsValid()
		{
			// Reinforcement is checked first, so its error hides later ones. For example, with
			// faulty reinforcement and a cover of 0, only the reinforcement message comes back.
			var error = Reinforcement.Error();
			if (error != null)
				return error;
			// Zero fails as well as negatives, because the test is <= 0; the next three checks
			// follow the same rule.
			if (ColumnCover <= 0)
				return "ColumnCover must be positive";
			if (ParmeBeta <= 0)
				return "ParmeBeta must be positive";
			if (MagnifierZ <= 0)
				return "MagnifierZ must be positive";
			if (MagnifierY <= 0)
				return "MagnifierY must be positive";
			return base.IsValid();
		}

		public override string Validate(ISection shape)
		{
			// Shape checks are handed to ConcreteColumnShape.ValidateShape, and its result is
			// returned as it stands.
			return ConcreteColumnShape.ValidateShape(shape);
		}

		public override string Validate(Material material)
		{
			// The material is checked against the Concrete type, with "concrete" passed as the
			// label.
			return Validate<IXRARIX.Data.Materials.Concrete>(material, "concrete");
		}

		public override bool Equals(object obj)
		{
			return this.Equals(obj as ConcreteColumnParameters);
		}

		/// <summary>
		/// Hashing only SpliceType keeps the hash consistent with Equals. Equal objects always
		/// share a SpliceType, and the doubles, which compare through DoubleUtility, are left out
		/// of the hash.
		/// </summary>
		public override int GetHashCode()
		{
			return (int)SpliceType;
		}

		public bool Equals(ConcreteColumnParameters other)
		{
			// The null test comes first, so a null or non-column object cast in Equals(object)
			// yields false before any member is read.
			return
				other != null &&
				base.Equals(other) &&
				CodeType == other.CodeType &&
				MetricRebarSizes == other.MetricRebarSizes &&
				HighSeismic == other.HighSeismic &&
				Reinforcement.Equals(other.Reinforcement) &&
				DoubleUtility.Equals(ColumnCover, other.ColumnCover) &&
				SpliceType == other.SpliceType &&
				AllowSlender == other.AllowSlender &&
				DoubleUtility.Equals(ParmeBeta, other.ParmeBeta) &&
				DoubleUtility.Equals(MagnifierZ, other.MagnifierZ) &&
				DoubleUtility.Equals(MagnifierY, other.MagnifierY);
		}
	}
}
