/*
 * Holds a shape's section properties in two arrays indexed by enum value: plain doubles for the
 * Prop members and nullable doubles for the PlasticProp members, where null means the value was
 * not set. A mutable Builder fills the arrays through its indexers and flags. ToImmutable then
 * copies both arrays into a read-only SimpleProperties, so later writes to the builder don't reach
 * objects already built. The named properties each read one slot of those arrays.
 */
using System;
using System.Linq;

namespace IXRARIX.Core.ShapeCalculator
{
	/// <summary>
	/// The section properties of a shape as SimpleCalculator works them out; the plastic ones are
	/// null when they could not be worked out. Built with its Builder.
	/// </summary>
	public sealed class SimpleProperties
	{
		public sealed class Builder
		{
			public Builder()
			{
				// Both arrays get one slot per enum member and are indexed by the member's integer
				// value, so this relies on the values running from 0 without gaps; a Prop slot
				// that is never set reads 0.
				mValues = new double[Enum.GetValues(typeof(Prop)).Length];
				// Plastic slots start null; the getter below turns a null into an exception, and
				// the built object passes it on as null.
				mPlastic = new double?[Enum.GetValues(typeof(PlasticProp)).Length];
			}

			public double this[Prop prop]
			{
				get { return mValues[(int)prop]; }
				set { mValues[(int)prop] = value; }
			}

			/// <summary>
			/// Reading a plastic property that was never set throws.
			/// </summary>
			public double this[PlasticProp prop]
			{
				get { return mPlastic[(int)prop].Value; }
				set { mPlastic[(int)prop] = value; }
			}

			public bool HadMultipleModuli { get; set; }
			public bool HadMultipleFy { get; set; }

			public SimpleProperties ToImmutable()
			{
				// ToArray copies both arrays, so the builder can still be changed or reused after
				// this call without touching what was already built.
				return new SimpleProperties(mValues.ToArray(), mPlastic.ToArray(), HadMultipleModuli, HadMultipleFy);
			}

			readonly double[] mValues;
			readonly double?[] mPlastic;
		}

		/// <summary>
		/// Private, so only the Builder creates instances; the arrays it passes in are kept as they
		/// are and not copied again.
		/// </summary>
		SimpleProperties(double[] values, double?[] plastic, bool hadMultipleModuli, bool hadMultipleFy)
		{
			mValues = values;
			mPlastic = plastic;
			HadMultipleModuli = hadMultipleModuli;
			HadMultipleFy = hadMultipleFy;
		}

		public double this[Prop prop] => mValues[(int)prop];
		/// <summary>
		/// Unlike the builder's indexer, this returns null for a plastic property that was never
		/// set instead of throwing.
		/// </summary>
		public double? this[PlasticProp prop] => mPlastic[(int)prop];

		/// <summary>
		/// True when the shape's parts have different moduli, so the properties are transformed to
		/// the base modulus.
		/// </summary>
		public bool HadMultipleModuli { get; }
		public bool HadMultipleFy { get; }

		public double Depth => mValues[(int)Prop.Depth];
		public double Width => mValues[(int)Prop.Width];
		public double Perimeter => mValues[(int)Prop.Perimeter];
		public double Weight => mValues[(int)Prop.Weight];
		public double EBase => mValues[(int)Prop.EBase];
		public double FyBase => mValues[(int)Prop.FyBase];
		public double Area => mValues[(int)Prop.Area];
		public double Ix => mValues[(int)Prop.Ix];
		public double Iy => mValues[(int)Prop.Iy];
		public double Ixy => mValues[(int)Prop.Ixy];
		public double rx => mValues[(int)Prop.rx];
		public double ry => mValues[(int)Prop.ry];
		public double SxPlus => mValues[(int)Prop.SxPlus];
		public double SxMinus => mValues[(int)Prop.SxMinus];
		public double SyPlus => mValues[(int)Prop.SyPlus];
		public double SyMinus => mValues[(int)Prop.SyMinus];
		public double CentroidX => mValues[(int)Prop.CentroidX];
		public double CentroidY => mValues[(int)Prop.CentroidY];
		public double I1 => mValues[(int)Prop.I1];
		public double I2 => mValues[(int)Prop.I2];
		public double PrincipalAngle => mValues[(int)Prop.PrincipalAngle];
		public double r1 => mValues[(int)Prop.r1];
		public double r2 => mValues[(int)Prop.r2];
		public double S1Plus => mValues[(int)Prop.S1Plus];
		public double S1Minus => mValues[(int)Prop.S1Minus];
		public double S2Plus => mValues[(int)Prop.S2Plus];
		public double S2Minus => mValues[(int)Prop.S2Minus];
		public double Ip => mValues[(int)Prop.Ip];
		public double rp => mValues[(int)Prop.rp];
		public double? Zx => mPlastic[(int)PlasticProp.Zx];
		public double? Zy => mPlastic[(int)PlasticProp.Zy];
		public double? Xpna => mPlastic[(int)PlasticProp.Xpna];
		public double? Ypna => mPlastic[(int)PlasticProp.Ypna];

		readonly double[] mValues;
		readonly double?[] mPlastic;
	}
}
