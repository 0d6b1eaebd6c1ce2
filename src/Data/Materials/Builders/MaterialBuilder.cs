/*
 * Holds an editable copy of a material's values for a property grid, and turns it back into an
 * immutable Material through the abstract ToMaterial. The base class keeps E, Nu, Alpha, Gamma and
 * IsCustom. It gives every property one category, hides IsCustom, and orders browsable properties
 * by each subclass's PreferedPropertyOrder. Binary and XML Write/Read are virtual and chained:
 * each override handles its base first and then its own fields, so each Write and its Read must
 * stay exact mirrors.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using IXRARIX.Core.Interfaces;
using IXRARIX.Core.Engineering;
using IXRARIX.Core.Utility;
using IXRARIX.Core.Utility.Reflection;

namespace IXRARIX.Data.Materials.Builders
{
	public abstract class MaterialBuilder : UIObject, IMaterial
	{
		/// <summary>
		/// Copies the shared values from any IMaterial. Because a builder is itself an IMaterial,
		/// one builder can seed another.
		/// </summary>
		protected MaterialBuilder(IMaterial material)
		{
			E = material.E;
			Nu = material.Nu;
			Alpha = material.Alpha;
			Gamma = material.Gamma;
			IsCustom = material.IsCustom;
		}

		public abstract Material ToMaterial();

		public double E { get; set; }

		public double Alpha { get; set; }

		public double Gamma { get; set; }

		public double Nu { get; set; }

		public bool IsCustom { get; set; }

		public override string Category(string propertyName)
		{
			return "Defining Properties";
		}

		public override bool Visible(string propertyName, string categoryName)
		{
			switch (propertyName)
			{
				case "IsCustom":
					return false;
				default:
					return base.Visible(propertyName, categoryName);
			}
		}

		/// <summary>
		/// Sorts property IDs so that listed names come first, in list position, and unlisted names
		/// follow, ordered by culture-sensitive string.CompareTo. For example, with the list [Fy,
		/// Fu], Fu sorts after Fy, and both sort before any unlisted name.
		/// </summary>
		private class PropertyComparer : IComparer<string>
		{
			private List<string> mOrderedProperties;
			public PropertyComparer(IEnumerable<string> orderedList)
			{
				mOrderedProperties = orderedList.ToList();
			}

			public int Compare(string x, string y)
			{
				if (ReferenceEquals(x, y))
					return 0;
				// A null ID sorts before any non-null one.
				if (x == null)
					return -1;
				if (y == null)
					return 1;
				if (mOrderedProperties.Contains(x) && !mOrderedProperties.Contains(y))
					return -1;
				if (!mOrderedProperties.Contains(x) && mOrderedProperties.Contains(y))
					return 1;
				if (mOrderedProperties.Contains(x) && mOrderedProperties.Contains(y))
					return mOrderedProperties.IndexOf(x).CompareTo(mOrderedProperties.IndexOf(y));
				return x.CompareTo(y);
			}
		}

		public override string DisplayName(string propertyName)
		{
			switch (propertyName)
			{
				case "Alpha":
					return "Alpha, α";
				case "Gamma":
					return "Gamma, γ";
				case "Nu":
					return "Nu, ν";
				default:
					return base.DisplayName(propertyName);
			}

		}

		public override IEnumerable<IXRARIXPropertyInfo> BrowsableProperties()
		{
			// A new comparer is built on each call from the subclass's list, and OrderBy keys each
			// property on its ID.
			return base.BrowsableProperties().OrderBy(p => p.ID, new PropertyComparer(PreferedPropertyOrder));
		}

		protected abstract IReadOnlyList<string> PreferedPropertyOrder { get; }

		public virtual void Write(BinaryWriter stream)
		{
			// The same marker int brackets the fields so that ReadFile can check both ends of the
			// block. The field order here must match Read exactly.
			stream.Write(20140923);
			stream.Write(E);
			stream.Write(Nu);
			stream.Write(Alpha);
			stream.Write(Gamma);
			stream.Write(IsCustom);
			stream.Write(20140923);
		}
		public virtual void Read(BinaryReader stream)
		{
			var v = ReadFile.CheckVersion(stream, "Material", 20140923);
			E = stream.ReadDouble();
			Nu = stream.ReadDouble();
			Alpha = stream.ReadDouble();
			Gamma = stream.ReadDouble();
			IsCustom = stream.ReadBoolean();
			ReadFile.DoubleCheckVersion(stream, v);
		}

		/// <summary>
		/// IsCustom is not written to XML; the XML Read takes it from its caller instead.
		/// </summary>
		public virtual XElement Write()
		{
			XElement xMaterial = new XElement("Material");
			xMaterial.Add(new XElement("E", E));
			xMaterial.Add(new XElement("Nu", Nu));
			xMaterial.Add(new XElement("Alpha", Alpha));
			xMaterial.Add(new XElement("Gamma", Gamma));
			return xMaterial;
		}

		public virtual void Read(XElement xMaterial, bool isCustom)
		{
			E = XML.ParseDouble(xMaterial, "E");
			Nu = XML.ParseDouble(xMaterial, "Nu");
			Alpha = XML.ParseDouble(xMaterial, "Alpha");
			Gamma = XML.ParseDouble(xMaterial, "Gamma");
			IsCustom = isCustom;
		}
	}
}
