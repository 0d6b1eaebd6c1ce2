/*
 * Models a stirrup as an immutable value made of bar size, leg count, yield stress and a closed
 * flag. The With methods and the metric and US conversions each return a new instance with one
 * part changed. Equality compares all four parts.
 */
namespace IXRARIX.Design.Members.Concrete
{
    public sealed class Stirrup
	{
		public RebarSize Size { get; }
		public int Legs { get; }
		public double Fy { get; }
		public bool AreClosed { get; }

		public static Stirrup Default => _default;
		public Stirrup(RebarSize size, int legs, double fy, bool areClosed)
		{
			Size = size;
			Legs = legs;
			Fy = fy;
			AreClosed = areClosed;
		}

		/// <summary>
		/// Only the first failed check is returned, so Fy of 0 with one leg reports the yield
		/// stress message; null means valid.
		/// </summary>
		public string Error
		{
			get
			{
				if (Fy <= 0)
				{
					return "Stirrup yield stress must be positive.";
				}
				if (Legs < 2)
				{
					return "Stirrups must have two or more legs.";
				}
				return null;
			}
		}

		public double Diameter => Rebar.RebarDiameter(Size);
		/// <summary>
		/// Area of all legs together: one bar's area times Legs, so three legs give three times a
		/// single bar's area.
		/// </summary>
		public double Av => Rebar.RebarArea(Size) * Legs;

		public Stirrup WithSize(RebarSize size)
		{
			return new Stirrup(size, Legs, Fy, AreClosed);
		}

		public Stirrup WithLegs(int legs)
		{
			return new Stirrup(Size, legs, Fy, AreClosed);
		}

		public Stirrup WithFy(double fy)
		{
			return new Stirrup(Size, Legs, fy, AreClosed);
		}

		public Stirrup WithClosed(bool areClosed)
		{
			return new Stirrup(Size, Legs, Fy, areClosed);
		}

		public Stirrup ToMetric() { return new Stirrup(Rebar.ClosestMetricRebar(Size), Legs, Fy, AreClosed); }
		public Stirrup ToUS() { return new Stirrup(Rebar.ClosestUSRebar(Size), Legs, Fy, AreClosed); }

		public override bool Equals(object obj)
		{
			return Equals(obj as Stirrup);
		}

		public override int GetHashCode()
		{
			// Equal stirrups always share Size, so hashing on Size alone keeps the hash contract;
			// stirrups that differ only in Legs or Fy share a hash.
			return (int)Size;
		}

		public bool Equals(Stirrup other)
		{
			return other != null
				   && Size == other.Size
				   && Legs == other.Legs
				   && Core.Utility.DoubleUtility.Equals(Fy, other.Fy)
				   && AreClosed == other.AreClosed;
		}

		public static bool operator ==(Stirrup a, Stirrup b)
		{
			// This also covers two null operands, which compare equal before the null checks
			// below.
			if (ReferenceEquals(a, b))
			{
				return true;
			}
			if (a is null || b is null)
			{
				return false;
			}
			return a.Equals(b);
		}

		public static bool operator !=(Stirrup a, Stirrup b)
		{
			return !(a == b);
		}

		private static readonly Stirrup _default = new Stirrup(RebarSize.REBAR_3, 2, 40, false);
	}
}
