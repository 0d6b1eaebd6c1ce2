/*
 * Defines a material whose only data beyond the base properties is its name, checked at
 * construction so an invalid instance throws IXRARIXException. Its path puts the name under
 * "General", and a static instance made by the parameterless constructor serves as Default.
 */
using System;
using System.ComponentModel;
using IXRARIX.Core.Utility;
using IXRARIX.Data.Materials.Builders;

namespace IXRARIX.Data.Materials
{
	[DisplayName("General")]
	public class General : Material, IGeneral
	{
		#region Private fields

		private static readonly General mDefault;
		private readonly string mName;
		
		#endregion

		#region Constructor

		public General(string name, double e, double nu, double alpha, double gamma, bool isCustom) : base(e, nu, alpha, gamma, isCustom)
		{
			// This is set before IsValid because IsValid reads Name through the property.
			mName = name;
			string validate = IsValid();
			if (validate != null)
			{
				throw new IXRARIXException(validate);
			}
		}

		#endregion

		#region Public properties

		public static General Default => mDefault;

		#endregion

		#region IMaterial Members

		public override MaterialBuilder ToBuilder() => new GeneralBuilder(this);
		
		public string Name => mName;

		public override string ShortName => Name;

		public override string Path => base.Path + "\\General\\" + Name;

		public override IXRARIXColor Color => IXRARIXColor.Bisque;

		public override string IsValid()
		{
			string baseValidate = base.IsValid();
			if (baseValidate == null)
			{
				// This runs only when the base checks return null; otherwise the base message is
				// returned unchanged.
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

			General gen = mat as General;
			if (gen == null)
			{
				return false;
			}

			// The comparison is ordinal and case-sensitive, so names that differ only in case are
			// different materials.
			if (!string.Equals(Name, gen.Name))
			{
				return false;
			}

			return true;
		}

		#endregion
		#region Default constructor

		public General() : base(29000d, 0.29, 6.389e-06, 0.000284, false)
		{
			mName = "General";
			string validate = IsValid();
			if (validate != null)
			{
				throw new IXRARIXException(validate);
			}
		}

		static General() => mDefault = new General();

		#endregion
	}
}
