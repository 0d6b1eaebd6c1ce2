namespace IXRARIX.Design.Members
{
	using System;
	using System.IO;
	using Core.Interfaces;
	using Core.Utility;

	/// <summary>
	/// <c>SizeConstraint</c> describes height and width constraints imposed upon <em>in silico</em> design.
	/// </summary>
	public sealed class SizeConstraint
	{
		/// <summary>
		/// Gets a <c>SizeConstraint</c> without any size constraint.
		/// </summary>
		public static SizeConstraint None
		{
			get { return none; }
		}

		private SizeConstraint(Constraint width, Constraint depth)
		{
			mWidth = width;
			mDepth = depth;
		}

		/// <summary>
		/// Gets a value indicating whether the design has width constraints.
		/// </summary>
		public bool HasWidthConstraint { get { return HasConstraint(Direction.Width); } }
		
		/// <summary>
		/// Gets the minimum width limit.
		/// </summary>
		public double? MinimumWidth { get { return Minimum(Direction.Width); } }

		/// <summary>
		/// Gets the maximum width limit.
		/// </summary>
		public double? MaximumWidth { get { return Maximum(Direction.Width); } }

		/// <summary>
		/// Determines whether the supplied <paramref name="testWidth"/> is OK.
		/// </summary>
		/// <param name="testWidth">Width value to test.</param>
		public bool WidthOK(double testWidth)
		{
			return OK(Direction.Width, testWidth);
		}

		/// <summary>
		/// Creates a new <c>SizeConstraint</c> without width constraints.
		/// </summary>
		public SizeConstraint WithUnConstrainedWidth()
		{
			return WithUnConstrained(Direction.Width);
		}

		/// <summary>
		/// Creates a new <c>SizeConstraint</c> with a width constraint.
		/// </summary>
		public SizeConstraint WithConstrainedWidth()
		{
			return WithConstrained(Direction.Width);
		}

		/// <summary>
		/// Creates a new <c>SizeConstraint</c> with a width constraint.
		/// </summary>
		/// <param name="min">Minimum width limit.</param>
		public SizeConstraint WithMinimumWidth(double min)
		{
			return WithMinimum(Direction.Width, min);
		}

		/// <summary>
		/// Creates a new <c>SizeConstraint</c> with a width constraint.
		/// </summary>
		/// <param name="max">Maximum width limit.</param>
		public SizeConstraint WithMaximumWidth(double max)
		{
			return WithMaximum(Direction.Width, max);
		}

		/// <summary>
		/// Creates a new <c>SizeConstraint</c> with a width constraint.
		/// </summary>
		/// <param name="min">Minimum width limit.</param>
		/// <param name="max">Maximum width limit.</param>
		public SizeConstraint WithWidth(double min, double max)
		{
			return With(Direction.Width, min, max);
		}

		/// <summary>
		/// Gets a value indicating whether the design has depth constraints.
		/// </summary>
		public bool HasDepthConstraint { get { return HasConstraint(Direction.Depth); } }

		/// <summary>
		/// Gets the minimum depth limit.
		/// </summary>
		public double? MinimumDepth { get { return Minimum(Direction.Depth); } }

		/// <summary>
		/// Gets the maximum depth limit.
		/// </summary>
		public double? MaximumDepth { get { return Maximum(Direction.Depth); } }

		/// <summary>
		/// Determines whether the supplied <paramref name="testDepth"/> is OK.
		/// </summary>
		/// <param name="testDepth">Depth value to test.</param>
		public bool DepthOK(double testDepth)
		{
			return OK(Direction.Depth, testDepth);
		}

		/// <summary>
		/// Creates a new <c>SizeConstraint</c> without depth constraints.
		/// </summary>
		public SizeConstraint WithUnConstrainedDepth()
		{
			return WithUnConstrained(Direction.Depth);
		}

		/// <summary>
		/// Creates a new <c>SizeConstraint</c> with a depth constraint.
		/// </summary>
		public SizeConstraint WithConstrainedDepth()
		{
			return WithConstrained(Direction.Depth);
		}

		/// <summary>
		/// Creates a new <c>SizeConstraint</c> with a depth constraint.
		/// </summary>
		/// <param name="min">Minimum depth limit.</param>
		public SizeConstraint WithMinimumDepth(double min)
		{
			return WithMinimum(Direction.Depth, min);
		}

		/// <summary>
		/// Creates a new <c>SizeConstraint</c> with a depth constraint.
		/// </summary>
		/// <param name="max">Maximum depth limit.</param>
		public SizeConstraint WithMaximumDepth(double max)
		{
			return WithMaximum(Direction.Depth, max);
		}

		/// <summary>
		/// Creates a new <c>SizeConstraint</c> with a depth constraint.
		/// </summary>
		/// <param name="min">Minimum depth limit.</param>
		/// <param name="max">Maximum depth limit.</param>
		public SizeConstraint WithDepth(double min, double max)
		{
			return With(Direction.Depth, min, max);
		}

		/// <summary>
		/// Returns a valid complaint as a <c>String</c> if <c>this</c> is invalid, <c>null</c> otherwise.
		/// </summary>
		public string IsValid()
		{
			// Width is validated first; a width complaint hides any depth problem, and no
			// constraints yields null.
			return mWidth?.IsValid("width") ?? mDepth?.IsValid("depth");
		}

		/// <summary>
		/// The version number brackets the two constraints so a truncated or shifted read is
		/// detected on load.
		/// </summary>
		public void Write(BinaryWriter stream)
		{
			stream.Write(20160824);

			WriteConstraint(mWidth, stream);
			WriteConstraint(mDepth, stream);

			stream.Write(20160824);
		}

		/// <summary>
		/// A presence flag precedes each constraint, so a null one takes one byte and Read must
		/// mirror this order: width then depth.
		/// </summary>
		private static void WriteConstraint(Constraint constraint, BinaryWriter stream)
		{
			stream.Write(constraint != null);

			if (constraint != null)
			{
				stream.Write(constraint.Minimum);
				stream.Write(constraint.Maximum);
			}
		}

		/// <summary>
		/// Field order must match Write exactly.
		/// </summary>
		public SizeConstraint(BinaryReader stream)
		{
			int expected = ReadFile.CheckVersion(stream, nameof(SizeConstraint), 20160824);

			mWidth = ReadConstraint(stream);
			mDepth = ReadConstraint(stream);

			ReadFile.DoubleCheckVersion(stream, expected);
		}

		private static Constraint ReadConstraint(BinaryReader stream)
		{
			if (stream.ReadBoolean())
			{
				double min = stream.ReadDouble();
				double max = stream.ReadDouble();
				return new Constraint(min, max);
			}

			return null;
		}

		private bool OK(Direction direction, double testValue)
		{
			// An unconstrained direction accepts any value.
			return Get(direction)?.OK(testValue) ?? true;
		}

		private bool HasConstraint(Direction direction)
		{
			return Get(direction) != null;
		}

		private double? Minimum(Direction direction)
		{
			return Get(direction)?.Minimum;
		}

		private double? Maximum(Direction direction)
		{
			return Get(direction)?.Maximum;
		}

		private SizeConstraint WithUnConstrained(Direction direction)
		{
			return HasConstraint(direction) ? Update(direction, null) : this;
		}

		private SizeConstraint WithConstrained(Direction direction)
		{
			// An existing constraint is kept; otherwise the 1 to 100 initial range is applied.
			return HasConstraint(direction) ? this : Update(direction, Initial);
		}

		/// <summary>
		/// An existing maximum is kept; without one the maximum becomes ten times the minimum, e.g.
		/// min 12 gives max 120.
		/// </summary>
		private SizeConstraint WithMinimum(Direction direction, double min)
		{
			return With(direction, min, InitMax(min, direction));
		}

		/// <summary>
		/// Without an existing minimum it becomes a tenth of the maximum, e.g. max 120 gives min
		/// 12.
		/// </summary>
		private SizeConstraint WithMaximum(Direction direction, double max)
		{
			return With(direction, InitMin(max, direction), max);
		}

		private SizeConstraint With(Direction direction, double min, double max)
		{
			// Returns this unchanged when both bounds are within 0.001 of the current ones,
			// avoiding a new instance.
			return this.EqualConstraint(direction, min, max) ? this : Update(direction, new Constraint(min, max));
		}

		private static bool IsWidth(Direction direction)
		{
			return direction == Direction.Width;
		}

		private Constraint Get(Direction direction)
		{
			return IsWidth(direction) ? mWidth : mDepth;
		}

		private SizeConstraint Update(Direction direction, Constraint constraint)
		{
			return IsWidth(direction) ? new SizeConstraint(constraint, mDepth) : new SizeConstraint(mWidth, constraint);
		}

		private double InitMin(double max, Direction direction)
		{
			return Get(direction)?.Minimum ?? max / 10;
		}

		private double InitMax(double min, Direction direction)
		{
			return Get(direction)?.Maximum ?? min * 10;
		}

		private bool EqualConstraint(Direction direction, double min, double max)
		{
			return EqualConstraint(Get(direction), min, max);
		}

		private static bool EqualConstraint(Constraint existing, double min, double max)
		{
			return existing != null && EqualConstraint(existing.Minimum, min) && EqualConstraint(existing.Maximum, max);
		}

		private static bool EqualConstraint(double? a, double? b)
		{
			return DoubleUtility.EqualsWithTolerance(a, b, 0.001);
		}

		public override bool Equals(object obj)
		{
			return Equals(obj as SizeConstraint);
		}

		public bool Equals(SizeConstraint other)
		{
			return !ReferenceEquals(other, null) && ConstraintEquals(mWidth, other.mWidth) && ConstraintEquals(mDepth, other.mDepth);
		}

		private static bool ConstraintEquals(Constraint x, Constraint y)
		{
			return x == y || (x != null && y != null && ValueEquals(x, y));
		}

		private static bool ValueEquals(Constraint x, Constraint y)
		{
			return EqualConstraint(x.Minimum, y.Minimum) && EqualConstraint(x.Maximum, y.Maximum);
		}

		/// <summary>
		/// A constant is required because Equals uses a tolerance; tolerant-equal objects could
		/// otherwise hash differently. All instances land in one hash bucket.
		/// </summary>
		public override int GetHashCode()
		{
			return 0;
		}

		/// <summary>
		/// Reference check first so two nulls compare equal without calling Equals.
		/// </summary>
		public static bool operator ==(SizeConstraint x, SizeConstraint y)
		{
			return ReferenceEquals(x, y) || (!ReferenceEquals(x, null) && !ReferenceEquals(y, null) && x.Equals(y));
		}

		public static bool operator !=(SizeConstraint x, SizeConstraint y)
		{
			return !(x == y);
		}

		/// <summary>
		/// None has both directions null, meaning every width and depth passes.
		/// </summary>
		static SizeConstraint()
		{
			none = new SizeConstraint(null, null);
			Initial = new Constraint(1, 100);
		}

		private enum Direction
		{
			Width, Depth
		}

		private class Constraint
		{
			public Constraint(double min, double max)
			{
				mMinimum = min;
				mMaximum = max;
			}

			public double Minimum
			{
				get { return mMinimum; }
			}

			public double Maximum
			{
				get { return mMaximum; }
			}

			/// <summary>
			/// Both bounds are inclusive.
			/// </summary>
			public bool OK(double v)
			{
				return Minimum <= v && v <= Maximum;
			}

			public string IsValid(string id)
			{
				// Checks run in this order, so only the first problem is reported.
				if (Minimum <= 0)
				{
					return String.Format("Minimum {0} must be positive.", id);
				}
				else if (Maximum <= 0)
				{
					return String.Format("Maximum {0} must be positive.", id);
				}
				else if (Maximum < Minimum)
				{
					return String.Format("Maximum {0} must be greater than or equal to minimum {0}.", id);
				}
				else
				{
					return null;
				}
			}

			private readonly double mMinimum;
			private readonly double mMaximum;
		}

		private readonly Constraint mWidth;
		private readonly Constraint mDepth;

		private static readonly SizeConstraint none;
		private static readonly Constraint Initial;
	}
}
