using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using IXRARIX.Core.Utility;

namespace IXRARIX.Data.Materials
{
	public class MaterialDatabase : BaseDatabase
	{
		#region Private fields

		/// <summary>
		/// Keyed by material path with case-insensitive comparison, so paths differing only in
		/// letter case count as duplicates.
		/// </summary>
		private readonly Dictionary<string, Material> mAllMaterials;
		private static MaterialDatabase mDB;

		#endregion

		#region Private properties

		/// <summary>
		/// XML file to which to write new custom materials.
		/// </summary>
		private string UserPath => Path.Combine(GetDirectory(true).FullName, "Custom.xml");

		/// <summary>
		/// Does the file exist to write to?
		/// </summary>
		private bool UserFileExists => File.Exists(UserPath);

		#endregion

		#region Private constructors
		
		private MaterialDatabase() :
			base("Materials")
		{
			mAllMaterials = new Dictionary<string, Material>(StringComparer.InvariantCultureIgnoreCase);
		}

		#endregion
		#region Public properties

		public static MaterialDatabase DB
		{
			get
			{
				Debugging.AssertCondition(mDB != null, "must load material database before using it");
				return mDB;
			}
		}

		public static bool HasBeenLoaded => mDB != null;

		#endregion
		#region Public methods

		/// <summary>
		/// Must be called exactly once before DB is used; the returned list carries per-file read
		/// errors.
		/// </summary>
		public static IReadOnlyList<BaseDataError> LoadDatabase()
		{
			Debugging.AssertCondition(mDB == null, "material database has already been loaded");
			mDB = new MaterialDatabase();
			return mDB.ReadDatabase();
		}

		/// <summary>
		/// A category whose type is unknown yields a null material and is skipped; a duplicate path
		/// aborts loading with an exception.
		/// </summary>
		protected override void SetData(bool user, XElement xdata, FileInfo file)
		{
			Debugging.AssertObject(xdata, "xdata sent to SetData");
			foreach (Material mat in FlatMaterials(xdata).Select(pair => Read(pair.Item2, pair.Item1, user)))
			{
				if (mat != null)
				{
					if (mAllMaterials.ContainsKey(mat.Path))
					{
						throw new IXRARIXException("Materials must have a unique path in the database.\n" + mat.Path + " is already occupied.");
					}
					mAllMaterials.Add(mat.Path, mat);
				}
			}
		}

		public override int ItemCount => mAllMaterials.Count;

		public IEnumerable<Material> AllMaterials => mAllMaterials.Values;

		public IEnumerable<Material> MaterialsFromSearchString(string searchText)
		{
			return MaterialsFromSearchString(searchText, m => true);
		}

		public IEnumerable<Material> MaterialsFromSearchString(string searchText, Func<Material, bool> filter)
		{
			// Case-insensitive substring match on the full path; an empty search text matches
			// every material that passes the filter.
			return AllMaterials.Where(m => filter(m) && m.Path.ToLower().Contains(searchText.ToLower()));
		}

		public Material MaterialFromPath(string path)
		{
			return mAllMaterials.TryGetExpression(path);
		}

		public Material MaterialFromShortName(string shortName)
		{
			// Returns the first match in dictionary order, so with duplicate short names the
			// result is not defined by the name alone.
			return AllMaterials.FirstOrDefault(m => m.ShortName == shortName);
		}

		public T FromShortName<T>(string name) where T : Material
		{
			return MaterialFromShortName(name) as T;
		}

		/// <summary>
		/// Tries, in order: exact path, short name, path with the "IXRARIX" prefix added, then a
		/// unique match on the last path segment, then a unique path containing every segment.
		/// Ambiguous matches give null.
		/// </summary>
		public Material FindMaterial(string pathOrName)
		{
			if (string.IsNullOrEmpty(pathOrName))
			{
				return null;
			}

			Material rv = MaterialFromPath(pathOrName);
			if (rv != null)
			{
				return rv;
			}

			rv = MaterialFromShortName(pathOrName);
			if (rv != null)
			{
				return rv;
			}

			string[] parts = pathOrName.Split('\\');
			if (parts.Length >= 2)
			{
				if (!pathOrName.Contains("IXRARIX"))
				{
					// Path.Combine inserts the platform separator, which matches the backslash
					// used by Path on Windows.
					string path = System.IO.Path.Combine("IXRARIX", pathOrName);
					rv = MaterialFromPath(path);
					if (rv != null)
					{
						return rv;
					}
				}

				string justName = parts[parts.Length - 1];
				if (!string.IsNullOrEmpty(justName))
				{
					List<Material> search = AllMaterials.Where(m => m.ShortName == justName).ToList();
					if (search.Count == 1)
					{
						return search.First();
					}

					List<Material> search2 = AllMaterials.Where(m => m.Path.Contains(justName)).ToList();
					if (search2.Any())
					{
						for (int p = 0; p < parts.Length - 1; p++)
						{
							// Each earlier segment narrows the candidates; for example
							// "Concrete\\X" keeps only paths containing both "X" and "Concrete".
							search2 = search2.Where(m => m.Path.Contains(parts[p])).ToList();
						}

						if (search2.Count == 1)
						{
							return search2.First();
						}
					}
				}
			}

			return null;
		}

		/// <summary>
		/// Add a new material to the database, and write to xml
		/// </summary>
		/// <param name="add">Custom material to add</param>
		/// <returns>null for success, error message otherwise</returns>
		public string Add(Material add)
		{
			Debugging.AssertObject(add, "Material to add sent to MaterialDatabase.DB.AddMaterial");
			Debugging.AssertCondition(add.IsCustom, "Do not add internal database materials this way.");

			try
			{
				string validate = add.IsValid();
				if (validate != null)
				{
					return validate;
				}

				if (mAllMaterials.ContainsKey(add.Path))
				{
					return "Materials must have a unique path in the database.\n" + add.Path + " is already occupied.";
				}

				// A missing user file gives a new empty root, so the first custom material creates
				// Custom.xml on save.
				var userDB = GetOrMakeDatabase();
				if (userDB.Error != null)
				{
					return userDB.Error;
				}

				// The XML is written before the in-memory dictionary is updated, so a save failure
				// leaves the dictionary unchanged.
				XElement category = GetOrMakeCategory(add, (XElement)userDB);
				XElement xMaterial = add.ToBuilder().Write();
				category.Add(xMaterial);
				SaveXML((XElement)userDB);
				mAllMaterials.Add(add.Path, add);
				return null;
			}
			catch (Exception e)
			{
				return "Failed to add material: " + e.Message;
			}
		}

		/// <summary>
		/// Remove a material from the database.
		/// Does not delete files because it cannot be certain that the material exists at the time that that happens.
		/// </summary>
		/// <param name="toRemove">Custom material to remove</param>
		/// <returns>null for success, error message otherwise</returns>
		public string Remove(Material toRemove)
		{
			// Searches every user file and removes only the first matching element; the dictionary
			// entry is dropped only after a file was saved.
			Debugging.AssertCondition(toRemove.IsCustom, "Do not remove internal database materials this way.");

			try
			{
				bool success = false;
				foreach (FileInfo file in GetFiles(true))
				{
					var db = GetDatabase(file.FullName);
					if (db.Error != null)
					{
						return db.Error;
					}

					XElement element = Find(toRemove, (XElement)db);
					if (element != null)
					{
						RemoveMaterial(element);
						SaveXML((XElement)db, file.FullName);

						success = true;
						break;
					}
				}

				if (!success)
				{
					return "Couldn't find the material in the database";
				}

				mAllMaterials.Remove(toRemove.Path);
				return null;
			}
			catch (Exception e)
			{
				return "Failed to remove material from database: " + e.Message;
			}
		}

		public string ReplaceMaterial(Material delete, Material add)
		{
			// Add runs only if Remove succeeded; if Add then fails, the old material is already
			// gone from disk and memory.
			return Remove(delete) ?? Add(add);
		}

		#endregion
		#region Private methods

		/// <summary>
		/// Read the user database, or return an empty database if the file doesn't exist
		/// </summary>
		private Return<XElement> GetOrMakeDatabase()
		{
			if (!UserFileExists)
			{
				return new Return<XElement>(new XElement("Materials"));
			}
			else
			{
				return GetDatabase(UserPath);					   
			}
		}

		/// <summary>
		/// Read the material database from an XML file
		/// </summary>
		/// <param name="path">Path of the file to read</param>
		/// <returns>Return object of the database XElement if no errors, otherwise error message</returns>
		private Return<XElement> GetDatabase(string path)
		{
			try
			{
				return (Return<XElement>)XDocument.Load(path).Root;
			}
			catch (Exception e)
			{
				return (Return<XElement>)("Failed to load file " + path + ": " + e.Message + ".");
			}
		}

		/// <summary>
		/// Find this material's type category in the userDB, or create a new MaterialCategory element and add it to the userDB
		/// </summary>
		/// <param name="material">Material to find/add the category for</param>
		/// <param name="userDB">XElement for the materials database from which to read</param>
		/// <returns>MaterialCategory XElement for the userDB</returns>
		private XElement GetOrMakeCategory(Material material, XElement userDB)
		{
			XElement category = FindCategory(CategoryName(material), userDB);
			if (category == null)
			{
				category = MakeCategory(material);
				userDB.Add(category);
			}

			return category;
		}

		private static XElement FindCategory(string typeName, XElement userDB)
		{
			return userDB.Descendants("MaterialCategory").FirstOrDefault(mc => CategoryMatches(mc, typeName));
		}

		private XElement MakeCategory(Material material)
		{
			XElement element = new XElement("name", CategoryName(material));
			XElement category = new XElement("MaterialCategory");
			category.AddFirst(element);
			return category;
		}

		private XElement Find(Material material, XElement userDB)
		{
			// Matching rebuilds each stored material and compares by value, not by path.
			return FlatMaterials(userDB).FirstOrDefault(pair => Matches(material, pair.Item1, pair.Item2))?.Item2;
		}

		/// <summary>
		/// Get every combination of a material category name and material element in the database
		/// </summary>
		private IEnumerable<Tuple<string, XElement>> FlatMaterials(XElement xdata)
		{
			foreach (XElement category in xdata.Descendants("MaterialCategory"))
			{
				string categoryName = CategoryName(category);
				foreach (XElement material in category.Descendants("Material"))
				{
					yield return Tuple.Create(categoryName, material);
				}
			}
		}

		/// <summary>
		/// Does the material read from xMaterial match the parameters?
		/// </summary>
		/// <param name="material">Material to find</param>
		/// <param name="categoryName">Category (type) of the material</param>
		/// <param name="xMaterial">XElement to read material from</param>
		/// <returns>True if matches, False if not</returns>
		private bool Matches(Material material, string categoryName, XElement xMaterial)
		{
			return Read(xMaterial, categoryName, true).IsSameMaterial(material);
		}

		private static bool CategoryMatches(XElement xCategory, string typeName)
		{
			return string.Equals(CategoryName(xCategory), typeName, StringComparison.InvariantCultureIgnoreCase);
		}

		private static string CategoryName(XElement xCategory)
		{
			// Accepts either "name" or "Name"; spaces are stripped so a category like "Con crete"
			// maps to the type name Concrete.
			XElement nameElement = xCategory.Element("name") ?? xCategory.Element("Name");
			Debugging.AssertCondition(nameElement != null && nameElement.Value != null, "all material categories should have a name");
			return nameElement.Value.Replace(" ", "");
		}

		private static string CategoryName(Material m)
		{
			return CategoryName(m.GetType());
		}

		private static string CategoryName(Type type)
		{
			return type.Name;
		}

		private static Material Read(XElement xMaterial, string categoryName, bool isCustom)
		{
			// Category names are matched to material type names ignoring case; unknown names give
			// null rather than an error.
			Type type = MaterialType(categoryName);
			if (type == null)
			{
				return null;
			}

			// The type's default instance supplies a builder that is then filled from the XML.
			var read = MaterialFactory.Default(type).ToBuilder();
			read.Read(xMaterial, isCustom);
			return read.ToMaterial();
		}

		private static Type MaterialType(string categoryName)
		{
			return MaterialFactory.MaterialTypes.FirstOrDefault(type => string.Equals(type.Name, categoryName, StringComparison.InvariantCultureIgnoreCase));
		}

		private void RemoveMaterial(XElement element)
		{
			// If this is the last material in its category, the whole category is removed so no
			// empty category is left behind.
			if (element.Parent.Descendants("Material").Count() == 1)
			{
				element.Parent.Remove();
			}
			else
			{
				element.Remove();
			}
		}

		/// <summary>
		/// Wrap up the userDB and save it over top of the existing saved file
		/// </summary>
		/// <param name="userDB">XElement containing the user material database</param>
		private void SaveXML(XElement userDB)
		{
			SaveXML(userDB, UserPath);
		}

		/// <summary>
		/// Wrap up the userDB and save it over top of the existing saved file
		/// </summary>
		/// <param name="userDB">XElement containing the user material database</param>
		private void SaveXML(XElement userDB, string path)
		{
			// Overwrites the whole file at path with userDB as root.
			XDocument xDoc = new XDocument(userDB);
			xDoc.Save(path);
		}

		#endregion
	}
}
