/*
 * Holds one shape database: its name, custom flag, a material type resolved from a name, an image
 * path, a backing file and a list of shape categories with distinct headings. Categories come in
 * through AddCategory, which rejects a repeated heading, and leave through RemoveCategory, by
 * instance or by heading. The filtering constructor builds a new list that shares the source's
 * settings and its category objects. Save writes the settings, and each category that has a
 * contained shape type, to the backing file as XML.
 */
using IXRARIX.Core.Utility;
using IXRARIX.Data.Materials;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;


namespace IXRARIX.Data.Shapes.Database
{
	public class SubShapeDatabase
	{
		private readonly string mDBName;
		private readonly bool mIsCustom;
		private readonly Type mPrimaryMaterial;
		private readonly string mImagePath;
		private readonly List<ShapeCategory> mCategories;
		private readonly FileInfo mFilePath;

		public SubShapeDatabase(string dbName, bool user, string primaryMaterialName, string imagePath, FileInfo filePath)
		{
			Debugging.AssertString(dbName, "dbName sent to SubDatabase");

			mDBName = dbName;
			mIsCustom = user;
			// Resolved once here; a null or unmatched name leaves the material null, and Save then
			// omits the PrimaryMaterial element.
			mPrimaryMaterial = FindPrimaryMaterial(primaryMaterialName);
			mImagePath = imagePath;
			mFilePath = filePath;

			mCategories = new List<ShapeCategory>();
		}

		public SubShapeDatabase(SubShapeDatabase toCopy, Func<ShapeCategory, bool> filter)
		{
			Debugging.AssertObject(toCopy, "toCopy sent to SubDatabase");

			mDBName = toCopy.mDBName;
			mIsCustom = toCopy.mIsCustom;
			mPrimaryMaterial = toCopy.mPrimaryMaterial;
			mImagePath = toCopy.mImagePath;
			mFilePath = toCopy.mFilePath;

			// The new list holds the same ShapeCategory objects as toCopy, so edits to a category
			// show in both, while adding or removing categories affects only one list.
			mCategories = toCopy.mCategories.Where(filter).ToList();
		}

		public string DatabaseName => mDBName;

		public string FilePath => mFilePath.FullName;

		public bool IsCustom => mIsCustom;

		public Type PrimaryMaterial => mPrimaryMaterial;

		/// <summary>
		/// Falls back to a built-in pack URI when no image path was given.
		/// </summary>
		public string Image => mImagePath ?? "pack://application:,,,/ConcreteBending;component/Shapes/Images/CustomDB.png";

		public IEnumerable<ShapeCategory> Categories => mCategories;

		public int ShapeCount => mCategories.Select(c => c.Count()).Sum();

		public void AddCategory(string heading, IEnumerable<DB_Base> shapes, string imagePath, Type shapeType)
		{
			Debugging.AssertString(heading, "heading sent to AddCategory");
			Debugging.AssertObject(shapes, "shapes sent to AddCategory");

			// Headings are compared exactly and case-sensitively, so "Beams" and "beams" can both
			// exist.
			if (mCategories.Any(c => c.DatabaseShapeCategory == heading))
			{
				throw new IXRARIXException("Database shape categories must be unique. Database = {0}, Category = {1}", mDBName, heading);
			}

			var cat = new ShapeCategory(heading, imagePath, shapeType);
			cat.Add(shapes);
			mCategories.Add(cat);
		}

		public bool RemoveCategory(ShapeCategory category)
		{
			// Tries removal by reference first; if that instance is not in the list, removes every
			// category with the same heading instead.
			return mCategories.Remove(category) || mCategories.RemoveAll(x => x.DatabaseShapeCategory == category.DatabaseShapeCategory) > 0;			
		}

		private static Type FindPrimaryMaterial(string primaryMaterialName)
		{
			Type primaryMaterial = null;
			if (primaryMaterialName != null)
			{
				var derived = ReflectionUtility<Material>.DerivedTypes();
				foreach (var type in derived)
				{
					// Spaces are stripped before a case-insensitive comparison, so "Steel Beam"
					// matches a type named SteelBeam.
					string materialName = primaryMaterialName.Replace(" ", "");
					if (string.Equals(materialName, type.Name, StringComparison.InvariantCultureIgnoreCase))
					{
						primaryMaterial = type;
						break;
					}

					// This runs after the name test on each type, so the name "wood" ends the
					// search at the first derived type: it yields that type only if it is named
					// Wood, otherwise IWood, and null if there are no derived types.
					if (string.Equals(materialName, "wood", StringComparison.InvariantCultureIgnoreCase))
					{
						// special case, wood materials that aren't listed as such
						primaryMaterial = typeof(IWood);
						break;
					}
				}
			}
			return primaryMaterial;
		}

		public void Save()
		{
			Debugging.AssertCondition(IsCustom, "we should not be saving an internal database this way");

			var root = new XElement("Database");
			root.Add(new XElement("Name", mDBName));
			root.Add(new XElement("IsCustom", IsCustom));
			if (mPrimaryMaterial != null)
			{
				root.Add(new XElement("PrimaryMaterial", mPrimaryMaterial.Name));
			}
			if (mImagePath != null)
			{
				root.Add(new XElement("ImagePath", mImagePath));
			}

			foreach (var cat in Categories)
			{
				// Categories without a contained shape type are not written to the file.
				if (cat.ContainedShapeType != null)
				{
					root.Add(cat.WriteXML());
				}
			}

			var doc = new XDocument();
			doc.Add(root);

			// Replaces any existing file at the stored path.
			doc.Save(mFilePath.FullName);
		}
	}
}
