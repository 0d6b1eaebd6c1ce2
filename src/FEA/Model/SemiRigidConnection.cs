/*
 * Describes one semi-rigid member end rotation as a type tag plus three doubles whose meaning
 * depends on the tag, built through the three As* factories or read back from a binary stream. The
 * typed getters return a parameter only for the matching type and 0 otherwise, and IsValid reads
 * through those getters. Write and the stream constructor share one order: an Int32 type, then P1,
 * P2 and P3.
 */
using System;
using System.IO;

namespace IXRARIX.FEA.Model
{
	/// <summary>
	/// One semi-rigid member end rotation: a constant spring, a bilinear spring that changes slope
	/// at a break moment, or a power model that goes from an initial stiffness to the limit moment
	/// Mu. Immutable; equal when type and parameters are equal.
	/// </summary>
	public sealed class SemiRigidConnection : IEquatable<SemiRigidConnection>
	{
		private readonly SemiRigid mType;
		/// <summary>
		/// Constant uses only mP1 as its stiffness; Bilinear holds break moment, first and second
		/// stiffness; PowerModel holds initial stiffness, Mu and n. Slots a type does not use hold
		/// 0.
		/// </summary>
		private readonly double mP1, mP2, mP3;

		private SemiRigidConnection(SemiRigid type, double p1, double p2, double p3)
		{
			mType = type;
			mP1 = p1;
			mP2 = p2;
			mP3 = p3;
		}

		public static SemiRigidConnection AsConstant(double stiffness)
		{
			return new SemiRigidConnection(SemiRigid.Constant, stiffness, 0, 0);
		}

		public static SemiRigidConnection AsBilinear(double momentBreak, double stiffness1, double stiffness2)
		{
			return new SemiRigidConnection(SemiRigid.Bilinear, momentBreak, stiffness1, stiffness2);
		}

		public static SemiRigidConnection AsPowerModel(double initialStiffness, double mu, double n)
		{
			return new SemiRigidConnection(SemiRigid.PowerModel, initialStiffness, mu, n);
		}

		/// <summary>
		/// Reads the layout Write produces: a 4-byte type, then three 8-byte doubles, 28 bytes in
		/// all.
		/// </summary>
		public SemiRigidConnection(BinaryReader stream, bool versionZero)
		{
			mType = (SemiRigid)stream.ReadInt32();
			mP1 = stream.ReadDouble();
			mP2 = stream.ReadDouble();
			mP3 = stream.ReadDouble();
		}

		public void Write(BinaryWriter stream)
		{
			stream.Write((int)mType);
			stream.Write(mP1);
			stream.Write(mP2);
			stream.Write(mP3);
		}

		public SemiRigid Type => mType;

		/// <summary>
		/// For example, AsBilinear(50, 1000, 200).ConstantStiffness is 0 because the tag is
		/// Bilinear.
		/// </summary>
		public double ConstantStiffness => mType == SemiRigid.Constant ? mP1 : 0;

		public double BilinearMomentBreak => mType == SemiRigid.Bilinear ? mP1 : 0;

		public double BilinearStiffness1 => mType == SemiRigid.Bilinear ? mP2 : 0;

		public double BilinearStiffness2 => mType == SemiRigid.Bilinear ? mP3 : 0;

		public double PowerModelInitialStiffness => mType == SemiRigid.PowerModel ? mP1 : 0;

		public double PowerModelMu => mType == SemiRigid.PowerModel ? mP2 : 0;

		public double PowerModelN => mType == SemiRigid.PowerModel ? mP3 : 0;

		/// <summary>
		/// A message naming the first bad parameter, or null when the connection can be analyzed.
		/// </summary>
		public string IsValid()
		{
			// The checks run in the order shown and the first failure wins. A bilinear second
			// stiffness of 0 passes, while every other parameter must be strictly positive. A tag
			// outside the three cases returns null.
			switch (mType)
			{
				case SemiRigid.Constant:
					return ConstantStiffness > 0 ? null : "Semi-rigid constant stiffness must be positive.";
				case SemiRigid.Bilinear:
					if (BilinearStiffness1 <= 0) return "Semi-rigid bilinear initial stiffness must be positive.";
					if (BilinearStiffness2 < 0) return "Semi-rigid bilinear second stiffness cannot be negative.";
					return BilinearMomentBreak > 0 ? null : "Semi-rigid bilinear break moment must be positive.";
				case SemiRigid.PowerModel:
					if (PowerModelInitialStiffness <= 0) return "Semi-rigid power model initial stiffness must be positive.";
					if (PowerModelMu <= 0) return "Semi-rigid power model limit moment must be positive.";
					return PowerModelN > 0 ? null : "Semi-rigid power model exponent must be positive.";
			}
			return null;
		}

		public bool Equals(SemiRigidConnection other)
		{
			// Doubles are compared exactly, so parameters that differ only by rounding make two
			// connections unequal. GetHashCode combines the same four fields so that equal
			// connections hash alike.
			return other is not null && mType == other.mType && mP1 == other.mP1 && mP2 == other.mP2 && mP3 == other.mP3;
		}

		public override bool Equals(object obj) => Equals(obj as SemiRigidConnection);

		public override int GetHashCode() => HashCode.Combine(mType, mP1, mP2, mP3);

		/// <summary>
		/// Two nulls are equal, and a null is never equal to a connection.
		/// </summary>
		public static bool operator ==(SemiRigidConnection a, SemiRigidConnection b) => a is null ? b is null : a.Equals(b);

		public static bool operator !=(SemiRigidConnection a, SemiRigidConnection b) => !(a == b);
	}
}
