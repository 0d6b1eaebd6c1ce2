/*
 * Defines a material that adds a name and an f'c value to the shared base properties. Both are
 * checked at construction, so an invalid instance throws IXRARIXException instead of being
 * created. IsSameMaterial and Path build on the base class results, and a static instance made by
 * the parameterless constructor serves as Default.
 */
using System;
using System.ComponentModel;
using IXRARIX.Core.Utility;
using IXRARIX.Data.Materials.Builders;

namespace IXRARIX.Data.Materials
{
	[DisplayName("Concrete")]
	public class Concrete : Material, IConcrete
	{
		#region Private fields

		private static readonly Concrete mDefault;
		private readonly string mName;
		private readonly double mFc;

		#endregion

		#region Constructor

		public Concrete(double e, double nu, double alpha, double gamma, string name, double fc, bool isCustom) : base(e, nu, alpha, gamma, isCustom)
		{
			// Both fields are set before IsValid runs, because IsValid reads Fc and Name; if it
			// ran first, it would see an Fc of 0 and fail.
			mFc = fc;
			mName = name;
			string validate = IsValid();
			if (validate != null)
			{
				throw new IXRARIXException(validate);
			}
		}

		#endregion

		#region Public properties

		public static Concrete Default => mDefault;

		#endregion

		#region IMaterial Members

		public override MaterialBuilder ToBuilder() => new ConcreteBuilder(this);
		public string Name => mName;
		public double Fc => mFc;

		public override string Path => base.Path + "\\Concrete\\" + Name;

		public override string ShortName => Name;

		public override IXRARIXColor Color => IXRARIXColor.Gray;

		public override string IsValid()
		{
			string baseValidate = base.IsValid();
			if (baseValidate == null)
			{
				// This is checked only after the base checks pass, and before the name, so a
				// Concrete with Fc 0 and an empty name reports the f'c message.
				if (Fc <= 0)
				{
					return "f'c must be positive";
				}

				if (string.IsNullOrEmpty(Name))
				{
					return "Name cannot be null or empty";
				}
			}

			return baseValidate;
		}

		public override bool IsSameMaterial(Material mat)
		{
			if (!base.IsSameMaterial(mat))
			{
				return false;
			}

			Concrete conc = mat as Concrete;
			if (conc == null)
			{
				return false;
			}

			// string.Equals here is ordinal and case-sensitive, so names that differ only in case
			// count as different materials.
			if (!string.Equals(Name, conc.Name))
			{
				return false;
			}

			if (!DoubleUtility.Equals(Fc, conc.Fc))
			{
				return false;
			}

			return true;
		}

		#endregion
		#region Default constructor

		public Concrete() : base(3122d, 0.17, 7.22e-06, 8.68e-05, false)
		{
			mFc = 3;
			mName = "Concrete (F'c = 3 ksi)";
			string validate = IsValid();
			if (validate != null)
			{
				throw new IXRARIXException(validate);
			}
		}
		static Concrete() => mDefault = new Concrete();

		#endregion
	}
}
