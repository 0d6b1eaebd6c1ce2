/*
 * Keeps one in-memory catalogue of shapes and answers lookups and edits on it. The catalogue is
 * built from XML database files and can also include the set that LoadCFS supplies. Shapes are
 * held twice: mShapeTree groups SubShapeDatabase objects into categories, and mAllShapes is the
 * flat list that the Find methods scan. The edit methods update both and then Save the affected
 * database file. Loading runs once, through LoadDatabase or through a task started by
 * LoadDatabaseAsync, and most public members call CheckLoadingState first so they block until a
 * background load ends. Edits return a message string on failure and null on success, and they
 * refuse any database that is not custom.
 */
using IXRARIX.Core.Utility;
using IXRARIX.Data.Shapes.Database.Builders;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Xml.Linq;

namespace IXRARIX.Data.Shapes.Database
{
    /// <summary>
    /// The constructor is private and the static constructor creates DB, so DB is the one instance
    /// the shown code makes; the static load methods and AddFromText work through it.
    /// </summary>
    public class ShapeDatabase : BaseDatabase
    {
        /// <summary>
        /// Orders databases by DatabaseName so that FinishSafely can sort the tree alphabetically,
        /// whatever order the files were read in.
        /// </summary>
        private class DBComparer : IComparer<SubShapeDatabase>
        {
            private static readonly DBComparer instance = new DBComparer();

            public static DBComparer Instance { get { return instance; } }

            private DBComparer() { }

            /// <summary>
            /// string.Compare uses the current culture, and a null name (or a null database,
            /// through ?.) sorts before any non-null name.
            /// </summary>
            public int Compare(SubShapeDatabase x, SubShapeDatabase y)
            {
                return string.Compare(x?.DatabaseName, y?.DatabaseName);
            }
        }
        //--------------------------------------------------------
        public class Description
        {
            private readonly string mName;
            private readonly string mImage;
            public string Name { get { return mName; } }
            public string Image { get { return mImage; } }
            /// <summary>
            /// The name is checked by Debugging.AssertString and the image is stored as given, so
            /// Image may be null.
            /// </summary>
            public Description(string name, string image)
            {
                Debugging.AssertString(name, "name sent to Description");
                mName = name;
                mImage = image;
            }
        }
        //--------------------------------------------------------
        public class CategoryDescription : Description
        {
            private readonly Type mShapeType;
            public Type ShapeType { get { return mShapeType; } }
            /// <summary>
            /// Adds the shape type that a new category will hold to the name and image of a
            /// Description.
            /// </summary>
            public CategoryDescription(string name, string image, Type shapeType) : base(name, image)
            {
                mShapeType = shapeType;
            }
        }
        //--------------------------------------------------------
        private List<DB_Base> mAllShapes;
        /// <summary>
        /// Databases from every loaded file plus any added later; FinishSafely sorts it once
        /// loading ends, but later additions are appended at the end.
        /// </summary>
        private List<SubShapeDatabase> mShapeTree;
        /// <summary>
        /// Read by FinishSafely to decide whether the CFS databases are added; set by the load
        /// methods before reading starts.
        /// </summary>
        private bool mWantCFS;
        /// <summary>
        /// Concrete shape types that ParseShapeClass searches by simple class name; filled once by
        /// the static constructor.
        /// </summary>
        private static IEnumerable<Type> mDerivedTypes;
        /// <summary>
        /// Managed thread id of the background loader, or -1 before any async load;
        /// CheckLoadingState compares it with the current thread.
        /// </summary>
        private static int mLoaderID;
        //--------------------------------------------------------
        private ShapeDatabase()
            : base("Shapes")
        {
            // Both lists start empty, and CFS loading is on until a load method says otherwise.
            mAllShapes = new List<DB_Base>();
            mShapeTree = new List<SubShapeDatabase>();
            mWantCFS = true;
        }
        //--------------------------------------------------------
        public static IReadOnlyList<BaseDataError> LoadDatabase(bool wantCFS = true)
        {
            // The assertion expects an empty database, so a load is meant to run only once;
            // wantCFS is stored before reading because FinishSafely reads it.
            Debugging.AssertCondition(DB.IsEmpty, "shape database has already been loaded");
            DB.mWantCFS = wantCFS;
            return DB.ReadDatabase();
        }
        //--------------------------------------------------------
        public static bool HasBeenLoaded { get { return !DB.IsEmpty; } }
        //--------------------------------------------------------
        private static Task<IReadOnlyList<BaseDataError>> mBackgroundLoader;
        /// <summary>
        /// Starts the load on a task and calls threadFinish with the error list after the task
        /// ends; calls made to other members meanwhile wait in CheckLoadingState.
        /// </summary>
        public static void LoadDatabaseAsync(Action<IReadOnlyList<BaseDataError>> threadFinish, bool wantCFS = true)
        {
            Debugging.AssertObject(threadFinish, "threadFinish delegate sent to LoadDatabaseAsync");
            Debugging.AssertCondition(DB.IsEmpty, "shape database has already been loaded");
            DB.mWantCFS = wantCFS;
            // The task is created unstarted and assigned to the static field first, so
            // CheckLoadingState can see it (in the Created state) as soon as this method returns.
            mBackgroundLoader = new Task<IReadOnlyList<BaseDataError>>(() => {
                // Records the loader's own thread so that CheckLoadingState does not make the
                // loader wait on itself.
                mLoaderID = Thread.CurrentThread.ManagedThreadId;
                return DB.ReadDatabase();
            });
            // The continuation is attached before Start, so it cannot miss the task's completion.
            mBackgroundLoader.ContinueWith((x) => threadFinish(x.Result));
            mBackgroundLoader.Start();
        }
        //--------------------------------------------------------
        protected override void SetData(bool user, XElement xDatabases, FileInfo file)
        {
            // Takes one parsed file. The root or one of its descendants must be the only Database
            // element, or an IXRARIXException is thrown; for example, a file with two Database
            // elements fails here.
            Debugging.AssertObject(xDatabases, "xdata sent to ShapeDatabase.SetData");
            var allDatabases = xDatabases.DescendantsAndSelf("Database").ToList();
            if (allDatabases.Count != 1)
                throw new IXRARIXException("file must contain one shape database");
            var xDatabase = allDatabases.Single();
            SubShapeDatabase db = ParseDatabaseHeading(user, xDatabase, file);
            if(Include(db))
            {
                // Each ShapeClass anywhere under the database adds one category, and its shapes
                // are also added to mAllShapes.
                foreach (var xShapeClass in xDatabase.Descendants("ShapeClass"))
                    ParseShapeClass(xShapeClass, db,user );
                // The database joins the tree only after all its categories are parsed, and
                // AddSubDatabase throws if a database with the same custom flag and name is
                // already there.
                AddSubDatabase(db);
            }
        }
        //--------------------------------------------------------
        private static bool Include( SubShapeDatabase db)
        {
            // Custom databases are always kept. A non-custom database is dropped when its name is
            // one of those in OldCFS; its shapes are then never parsed.
            return db.IsCustom || !OldCFS(db);
        }
        //--------------------------------------------------------
        private static bool OldCFS(SubShapeDatabase db)
        {
            // Exact, case-sensitive matches on these three names only.
            return db.DatabaseName == "CFS HUD60"
                || db.DatabaseName == "CFS LGSI41"
                || db.DatabaseName == "CFS SSMA60";
        }
        //--------------------------------------------------------
        private SubShapeDatabase ParseDatabaseHeading(bool user, XElement xDatabase, FileInfo file)
        {
            Debugging.AssertObject(xDatabase, "xDatabase sent to ParseDatabaseHeading");
            var name = XML.ParseString(xDatabase, "Name");
            var primaryMaterial = XML.ParseString(xDatabase, "PrimaryMaterial", true);
            var image = XML.ParseString(xDatabase, "ImagePath", true);
            // The image path is resolved against the user or program directory, and it becomes
            // null if no file exists there.
            image = CheckImagePath(user, image);
            return new SubShapeDatabase(name, user, primaryMaterial, image, file);
        }
        //--------------------------------------------------------
        private void ParseShapeClass(XElement xShapeClass, SubShapeDatabase db, bool user, bool areMobile = false)
        {
            Debugging.AssertObject(xShapeClass, "xShapeClass sent to ParseShapeClass");
            Debugging.AssertObject(db, "db (SubDatabase) sent to ParseShapeClass");
            var category = XML.ParseString(xShapeClass, "DatabaseShapeCategory");
            var xtype = XML.ParseString(xShapeClass, "ShapeType");
            // The match is on Type.Name without a namespace; the first derived type with that
            // simple name wins.
            Type shapeType = mDerivedTypes.FirstOrDefault(t => t.Name == xtype);
            // A ShapeClass whose ShapeType matches no known type is skipped without an error, so
            // none of its shapes load.
            if (shapeType == null) return;

            var shapeClassImage = XML.ParseString(xShapeClass, "CategoryImage", true);
            // ReadDatabase(Stream) passes areMobile as true, so its image path is kept as written
            // and not checked on disk.
            if(!areMobile)
                shapeClassImage = CheckImagePath(user, shapeClassImage);

            var shapesInDB = ParseShapes(xShapeClass, shapeType, db.IsCustom, db.DatabaseName, category);
            db.AddCategory(category, shapesInDB, shapeClassImage, shapeType);
            // Keeps the flat search list in step with the category just added.
            mAllShapes.AddRange(shapesInDB);
        }
        //--------------------------------------------------------
        private List<DB_Base> ParseShapes(XElement xShapeClass,Type shapeType, bool isCustom, string dbName, string shapeCategory)
        {
            Debugging.AssertObject(xShapeClass, "xShapeClass sent to ParseShapes");

            var retVal = new List<DB_Base>();
            // Descendants finds Shape elements at any depth under the class. Each one starts from
            // a fresh default shape of the class's type, which its builder reads the XML into and
            // turns back into a shape.
            foreach (var xShape in xShapeClass.Descendants("Shape"))
            {
                var builder = CreateDefaultShape(shapeType).ToBuilder();
                builder.Read(xShape, isCustom, dbName, shapeCategory);
                retVal.Add(builder.ToShape());
            }
            return retVal;
        }
        //--------------------------------------------------------
        private string CheckImagePath(bool user, string imagePath)
        {
            // A null path stays null, so optional images pass through.
            if (imagePath != null)
            {
                if (!Path.IsPathRooted(imagePath))
                {
                    // A relative path is taken as relative to the directory GetDirectory gives for
                    // this user flag; for example, "pic.png" becomes that directory's full name
                    // joined with "pic.png".
                    imagePath = Path.Combine(GetDirectory(user).FullName, imagePath);
                }
                // A path to a file that does not exist becomes null, so callers hold either an
                // existing file path or null.
                imagePath = File.Exists(imagePath) ? imagePath : null;
            }
            return imagePath;
        }
        //--------------------------------------------------------
        protected override void FinishSafely()
        {
            // CFS databases are added before sorting so they take their alphabetical place among
            // the file-based ones.
            if (mWantCFS)
                AddCFS();
            // Sorting happens after all files are read, so the order of file reading does not
            // affect the order of the tree.
            mShapeTree.Sort(DBComparer.Instance);
            base.FinishSafely();
        }
        //--------------------------------------------------------
        private void AddCFS()
        {
            // Each database from LoadCFS goes through the same uniqueness check as file databases,
            // and its shapes are flattened from every category into mAllShapes.
            var cfs = LoadCFS.GetShapeTree();
            foreach (var db in cfs)
            {
                AddSubDatabase(db);
                foreach (var x in db.Categories.SelectMany(c => c))
                    mAllShapes.Add(x);
            }
        }
        //--------------------------------------------------------
        private void AddSubDatabase(SubShapeDatabase toAdd)
        {
            // Uniqueness is on the custom flag plus NameCompare of the name, so a custom and a
            // non-custom database may share a name.
            if (FindDatabase(toAdd.IsCustom, toAdd.DatabaseName) != null )
                throw new IXRARIXException("Database names must be unique.  '" + toAdd.DatabaseName + "' already exists.");
            mShapeTree.Add(toAdd);
        }
        //--------------------------------------------------------
        public override int ItemCount
        {
            get
            {
                // Waits for a background load so the count is not read from a half-filled list.
                CheckLoadingState();
                return mAllShapes.Count;
            }
        }
        //--------------------------------------------------------
        public List<SubShapeDatabase> ShapeTree()
        {
            // The predicates accept everything, so every database and category is copied.
            return ShapeTree(s=>true, c=>true);
        }
        //--------------------------------------------------------
        public List<SubShapeDatabase> ShapeTree(Func<SubShapeDatabase, bool> putDatabaseInTree, Func<ShapeCategory, bool> putShapeCategoryInTree)
        {
            CheckLoadingState();
            // Returns new SubShapeDatabase objects in a new list, so changing the returned list
            // does not change mShapeTree; the edit methods look up their stored counterparts by
            // name.
            return mShapeTree.Where(putDatabaseInTree).Select(d => new SubShapeDatabase(d, putShapeCategoryInTree)).ToList();
        }
        //--------------------------------------------------------
        public SubShapeDatabase FindParentDatabase(ShapeCategory category )
        {
            CheckLoadingState();
            // Uses the Contains of each database's Categories and returns the first database that
            // holds the category, or null.
            return mShapeTree.FirstOrDefault(branch => branch.Categories.Contains(category));
        }
        //--------------------------------------------------------
        public ShapeCategory FindCategory(string categoryPath)
        {
            CheckLoadingState();
            bool isCustom;
            string db, cat, name;
            // SplitPath breaks the path into the custom flag, database, category and shape name;
            // the shape name is not used here.
            DB_Base.SplitPath(categoryPath, out isCustom, out db, out cat, out name);
            // A path without both a database part and a category part gives null.
            if (db != null && cat != null)
            {
                var d = FindDatabase(isCustom, db);
                if (d != null)
                    return FindCategory(d, cat);
            }
            return null;
        }
        //--------------------------------------------------------
        public DB_Base FindShape(string pathOrName, bool tryJustNameMatch, bool ignoreCaseAndSpacing)
        {
            CheckLoadingState();

            Debugging.AssertString(pathOrName, "pathOrName sent to ShapeDatabase.FindShape");
            // Lookup stages run in order, and each later stage runs only while nothing has
            // matched. The first stage is an exact path match, and the first shape in list order
            // wins.
            var retVal = mAllShapes.FirstOrDefault(s => s.Path == pathOrName);
            // Optional exact match on Name alone.
            if (retVal == null && tryJustNameMatch)
                retVal = mAllShapes.FirstOrDefault(s => s.Name == pathOrName);

            // Optional name match with spaces removed and case folded; for example, "hss 4x4"
            // matches a shape named "HSS4X4".
            if (retVal == null && ignoreCaseAndSpacing)
            {
                string lookingFor = pathOrName.Replace(" ", "").ToLowerInvariant();
                retVal = mAllShapes.FirstOrDefault(s =>
                {
                    string name = s.Name.Replace(" ", "").ToLowerInvariant();
                    return lookingFor == name;
                });
            }

            // Removes every '0' from both sides before an uppercase compare, so "HSS4X4X.25"
            // matches a shape named "HSS4X4X.250".
            if(retVal == null && pathOrName.Contains("HSS"))
            {
                string lookingFor = pathOrName.Replace("0", "").ToUpper();
                retVal = mAllShapes.FirstOrDefault(s => s.Name.Replace("0", "").ToUpper() == lookingFor);
                if (retVal == null)
                {
                    // Next it turns the fraction after the last 'X' into decimals, so "HSS4X4X1/4"
                    // is looked up as "HSS4X4X.250".
                    lookingFor = NameWithDecimals(pathOrName.ToUpper(), true);
                    retVal = mAllShapes.FirstOrDefault(s => s.Name.ToUpper() == lookingFor);
                }
            }

            // Retries the whole lookup with the changed name and returns its result directly, so
            // the backslash stage below does not run on this input.
            if (retVal == null && pathOrName.StartsWith("HA"))
                return FindShape(pathOrName.ReplaceAt(1, 'S'), tryJustNameMatch, ignoreCaseAndSpacing);

            // A backslash-separated input gets two more tries: a path rooted at "IXRARIX", then
            // its last part used as a bare name.
            if (retVal == null && pathOrName.Contains('\\'))
            {
                var pathParts = pathOrName.Split('\\');
                if (pathParts.Length >= 2)
                {
                    // A relative path gets the "IXRARIX" root added in front before it is compared
                    // again to the full paths.
                    if (!pathOrName.Contains("IXRARIX"))
                    {
                        string fullPath = Path.Combine("IXRARIX", pathOrName);
                        retVal = mAllShapes.FirstOrDefault(s => s.Path == fullPath);
                    }

                    // For "Db\Cat\Name" this is "Name"; a trailing backslash gives an empty part,
                    // which the next check skips.
                    var justName = pathParts[pathParts.Length - 1];

                    // The bare name is accepted only when exactly one shape has it; two or more
                    // matches leave the result null.
                    if (retVal == null && !string.IsNullOrEmpty(justName))
                    {
                        var tentativeShapes = mAllShapes.Where(s => s.Name == justName).ToList();
                        if (tentativeShapes.Count == 1)
                            return tentativeShapes.First();
                    }
                }
            }
            return retVal;
        }
        //--------------------------------------------------------
        public DB_Base FindShapeByPath(string path, bool ignoreCaseAndSpacing = false)
        {
            CheckLoadingState();

            Debugging.AssertString(path, "path sent to ShapeDatabase.FindShapeByPath");
            // With ignoreCaseAndSpacing, SingleOrDefault throws if two shapes have paths that are
            // equal once whitespace is removed and case is folded.
            if (ignoreCaseAndSpacing)
            {
                string lookingFor = StringHelpers.RemoveWhiteSpace(path).ToLowerInvariant();
                return mAllShapes.SingleOrDefault(s => lookingFor.Equals(StringHelpers.RemoveWhiteSpace(s.Path).ToLowerInvariant()));
            }
            else
            {
                // The exact form returns the first match in list order and never throws on
                // duplicates.
                return mAllShapes.FirstOrDefault(s => s.Path == path);
            }
        }
        //--------------------------------------------------------
        public IEnumerable<DB_Base> FindShapesByName(string name, bool ignoreCase, bool ignoreSpacing)
        {
            CheckLoadingState();

            Debugging.AssertString(name, "name sent to ShapeDatabase.FindShapesByName");
            // Picks one of four comparisons: case and whitespace ignored, case only, whitespace
            // only, or exact. The result is a lazy query, so it reflects mAllShapes at the time it
            // is enumerated.
            if (ignoreCase)
            {
                if (ignoreSpacing)
                {
                    string lookingFor = StringHelpers.RemoveWhiteSpace(name).ToLowerInvariant();
                    return mAllShapes.Where(s => lookingFor.Equals(StringHelpers.RemoveWhiteSpace(s.Name).ToLowerInvariant()));
                }
            }
            if (ignoreCase && !ignoreSpacing)
            {
                string lookingFor = name.ToLowerInvariant();
                return mAllShapes.Where(s => lookingFor.Equals(s.Name.ToLowerInvariant()));
            }
            if (!ignoreCase)
            {
                if (ignoreSpacing)
                {
                    string lookingFor = StringHelpers.RemoveWhiteSpace(name);
                    return mAllShapes.Where(s => lookingFor.Equals(StringHelpers.RemoveWhiteSpace(s.Name)));
                }
            }
            // Reached only when ignoreCase and ignoreSpacing are both false.
            return mAllShapes.Where(s => s.Name.Equals(name));
        }
        /// <summary>
        /// Case-insensitive substring search on Path, evaluated lazily. An empty search text
        /// matches every shape.
        /// </summary>
        public IEnumerable<DB_Base> ShapesFromSearchString(string searchText)
        {
            return mAllShapes.Where(s => s.Path.ToLower().Contains(searchText.ToLower()));
        }
        /// <summary>
        /// Replaces fraction text with decimal text from the two parallel tables below, which share
        /// an index; with justLastFraction only the part after the last 'X' is changed.
        /// </summary>
        private string NameWithDecimals(string _s, bool justLastFraction = false)
        {
            string s = _s;
            String NotChange = "";
            if (justLastFraction)
            {
                // If there is no 'X', or the only one is the first character, the input is
                // returned unchanged.
                int last = _s.ToUpper().LastIndexOf('X');
                if (last <= 0) return s;
                NotChange = s.Substring(0, last + 1);
                // For "HSS4X4X1/4" the last 'X' is at index 6, so NotChange is "HSS4X4X" and s is
                // "1/4".
                s = s.Substring(last + 1, s.Length - 1 - last);
            }
            string[] dec = new string[] {
                    ".063",
                    ".125",
                    ".188",
                    ".250",
                    ".313",
                    ".375",
                    ".438",
                    ".500",
                    ".5625",
                    ".625",
                    ".688",
                    ".750",
                    ".813",
                    ".875",
                    ".938"
            };
            string[] frac = new string[]
            {
                    "1/16",
                    "1/8",
                    "3/16",
                    "1/4",
                    "5/16",
                    "3/8",
                    "7/16",
                    "1/2",
                    "9/16",
                    "5/8",
                    "11/16",
                    "3/4",
                    "13/16",
                    "7/8",
                    "15/16"
            };
            // Each fraction is replaced in table order across the whole string; "1/4" becomes
            // ".250".
            for (int i = 0; i < 15; i++)
            {
                s = s.Replace(frac[i], dec[i]);
            }
            s = s.Replace("11/2", "1-1/2");
            s = s.Replace("21/2", "2-1/2");
            s = s.Replace("31/2", "3-1/2");

            // Puts back the unchanged front, giving "HSS4X4X.250" in the example.
            if (justLastFraction) s = NotChange + s;
            return s;
        }

        //--------------------------------------------------------
        public ShapeType FindShape<ShapeType>(string pathOrName, bool tryJustNameMatch, bool ignoreCaseAndSpacing) where ShapeType : DB_Base
        {
            CheckLoadingState();
            // Returns null both when nothing is found and when the shape found is not a ShapeType.
            return FindShape(pathOrName, tryJustNameMatch, ignoreCaseAndSpacing) as ShapeType;
        }
        //--------------------------------------------------------
        public List<ShapeType> GetAllShapes<ShapeType>() where ShapeType : class, IAnalysisBlob
        {
            CheckLoadingState();
            // Keeps only the shapes that cast to ShapeType, in mAllShapes order.
            return mAllShapes.Select(s => s as ShapeType).Where(s => s != null).ToList();
        }
        //--------------------------------------------------------
        public List<SubShapeDatabase> ShapeTreeByType<ShapeType>() where ShapeType : class, IAnalysisBlob
        {
            CheckLoadingState();
            // Works on copies, so mShapeTree itself is not filtered.
            return FilterByType<ShapeType>(mShapeTree);
        }

        private static List<SubShapeDatabase> FilterByType<ShapeType>(IEnumerable<SubShapeDatabase> tree)
            where ShapeType : class, IAnalysisBlob
        {
            var tShape = typeof(ShapeType);
            // A category is kept when ShapeType is assignable from its contained type, and a
            // database left with no categories is dropped.
            return tree.Select(db => new SubShapeDatabase(db, cat => tShape.IsAssignableFrom(cat.ContainedShapeType)))
                .Where(db => db.Categories.Any()).ToList();
        }
        //--------------------------------------------------------
        public List<string> RebarNames
        {
            get
            {
                CheckLoadingState();
                // Distinct removes repeated names, such as the same bar name appearing in more
                // than one database.
                return mAllShapes.Where(shape => shape is DB_Rebar).Select(shape => shape.Name).Distinct().ToList();
            }
        }
        //--------------------------------------------------------
        public static DB_Base CreateDefaultShape(Type shapeType)
        {
            // The type must derive from DB_Base; DBShapeFactory supplies the default instance for
            // it.
            Debugging.AssertCondition(typeof(DB_Base).IsAssignableFrom(shapeType), "shape type sent to CreateDefaultShape must derive from DB_Base");
            return DBShapeFactory.GetDefault(shapeType);
        }
        //--------------------------------------------------------
        public bool IsLocationOpen(bool isCustom, string databaseName, string databaseCategory, string shapeName)
        {
            CheckLoadingState();

            Debugging.AssertString(databaseName, "databaseName sent to ShapeDatabase.IsLocationOpen");
            Debugging.AssertString(databaseCategory, "databaseCategory sent to ShapeDatabase.IsLocationOpen");
            Debugging.AssertString(shapeName, "shapeName sent to ShapeDatabase.IsLocationOpen");
            var desiredPath = DB_Base.ConstructPath(isCustom, databaseName, databaseCategory, shapeName);
            // Paths are compared case-insensitively with the invariant culture, so a path that
            // differs from an existing one only in case counts as taken.
            return !mAllShapes.Any(s => string.Equals(desiredPath, s.Path, StringComparison.InvariantCultureIgnoreCase));
        }
        //--------------------------------------------------------
        public string AddShape(DB_Base newShape)
        {
            CheckLoadingState();

            Debugging.AssertObject(newShape, "new shape sent to ShapeDatabase.AddShape");
            // Checks run in order: the shape's own validity, then the custom flag, then a free
            // location. The first failure is returned, and nothing is changed.
            var message = newShape.IsValid();
            if (message != null) return message;
            if (!newShape.IsCustom)
                return "Only custom databases can be modified.";
            if (!IsLocationOpen(true, newShape.Database, newShape.DB_ShapeCategory, newShape.Name))
                return "There is already a shape at " + DB_Base.ConstructPath(true, newShape.Database, newShape.DB_ShapeCategory, newShape.Name);

            // The shape enters the flat list before the tree; the three branches below then place
            // it in a new database, a new category, or an existing category.
            mAllShapes.Add(newShape);
            List<DB_Base> newShapeCollection = new List<DB_Base>() { newShape };
            var parentDb = FindDatabase(true, newShape.Database);
            // A shape naming an unknown custom database creates that database with a new file and
            // a single category.
            if (parentDb == null)
            {
                var fileName = GetNewFileName(newShape);
                parentDb = new SubShapeDatabase(newShape.Database, true, null, null, fileName);
                parentDb.AddCategory(newShape.DB_ShapeCategory, newShapeCollection, null, newShape.GetType());
                mShapeTree.Add(parentDb);
            }
            else
            {
                var category = FindCategory(parentDb, newShape.DB_ShapeCategory);
                if (category == null)
                    parentDb.AddCategory(newShape.DB_ShapeCategory, newShapeCollection, null, newShape.GetType());
                else
                    category.Add(newShapeCollection);
            }
            // Writes the whole parent database file, which includes the new shape.
            parentDb.Save();
            return null;
        }
        //--------------------------------------------------------
        public string AddFromText(ShapeCategory category, string text)
        {
            CheckLoadingState();

            Debugging.AssertObject(category, "ShapeCategory sent to ShapeDatabase.AddFromClipboard");
            // Edits must go through the stored tree, so the parent is found by category rather
            // than taken from the caller.
            var db = DB.FindParentDatabase(category);
            if (db == null)
                return "Unknown parent database.";
            if (!db.IsCustom)
                return "Only custom databases can be modified.";

            // The text is parsed for this database, category and contained type; an error, or a
            // result with no shapes, stops before anything is added.
            var r = ShapeText.Parse(db.DatabaseName, category.DatabaseShapeCategory, category.ContainedShapeType, text);
            if (r.Error != null)
                return r.Error;
            if (!r.Item.Any())
                return "No valid shapes were imported. Please check the text format. To learn the format, try exporting an existing category to text.";
            // Stops at the first shape AddShape rejects, and the shapes added before it stay added
            // and saved.
            foreach (var shape in r.Item)
            {
                var error = AddShape(shape);
                if (error != null)
                    return error;
            }
            return null;
        }
        //--------------------------------------------------------
        public string AddCategory(SubShapeDatabase parent, ShapeCategory category)
        {
            CheckLoadingState();

            Debugging.AssertObject(category, "category sent to ShapeDatabase.AddCategory");
            Debugging.AssertObject(parent, "parent sent to ShapeDatabase.AddCategory");
            // Swaps the argument for the stored database with the same flag and name, so a copy
            // returned by ShapeTree() still edits the real tree.
            parent = FindDatabase(parent.IsCustom, parent.DatabaseName);
            if (parent == null)
                return "Unknown database sent to ShapeDatabase.AddCategory";
            if (!parent.IsCustom)
                return "Only custom databases can be modified.";
            if (FindCategory(parent, category.DatabaseShapeCategory) != null )
                return "Category names must be unique.";

            // The category's own name, image and contained type are passed along with the category
            // as its shape collection; mAllShapes is not touched here.
            parent.AddCategory(category.DatabaseShapeCategory, category, category.Image, category.ContainedShapeType);
            parent.Save();
            return null;
        }
        //--------------------------------------------------------
        public string AddDatabase(string name, string image)
        {
            // Only the error text of the result is passed back: null on success, a message on
            // failure.
            return AddDB(name, image).Error;
        }
        //--------------------------------------------------------
        private Return<SubShapeDatabase> AddDB(string name, string image)
        {
            CheckLoadingState();

            Debugging.AssertString(name, "name sent to AddDatabase");
            // A custom database name already in the tree, as judged by NameCompare, is refused.
            if (FindDatabase(true, name) != null)
                return "Database names must be unique.";
            // The new database starts empty and is saved at once, so its file exists before any
            // shape is added.
            var dataBase = new SubShapeDatabase(name, true, null, image, GetNewFileName(name));
            mShapeTree.Add(dataBase);
            dataBase.Save();
            return dataBase;
        }
        //--------------------------------------------------------
        public string EditShape(DB_Base original, DB_Base template)
        {
            CheckLoadingState();

            Debugging.AssertObject(original, "original shape sent to EditShape");
            Debugging.AssertObject(template, "template shape sent to EditShape");
            // Both shapes must be custom, and the template must be valid, before the tree is
            // looked at.
            if (!original.IsCustom || !template.IsCustom)
                return "Only custom databases can be modified.";
            var message = template.IsValid();
            if (message != null) return message;

            // The category is found from the original's database and category names, so the
            // template is placed in the original's category.
            var database = FindDatabase(original.IsCustom, original.Database);
            if (database == null) return "Could not find parent database.";
            var category = FindCategory(database, original.DB_ShapeCategory);
            if (category == null) return "Could not find parent category.";

            // If Add throws, the original shape is put back into the category. mAllShapes still
            // holds it.
            category.Remove(original);
            try
            {
                // MoreLinq.Enumerate wraps the single template so it can be passed as a
                // collection.
                category.Add(MoreLinq.Enumerate(template));
            }
            catch (Exception e)
            {
                category.Add(MoreLinq.Enumerate(original));
                return e.Message;
            }
            // The flat list is changed only after the category accepted the template.
            mAllShapes.Remove(original);
            mAllShapes.Add(template);
            database.Save();
            return null;
        }
        //--------------------------------------------------------
        public string EditCategory(ShapeCategory original, Description description)
        {
            CheckLoadingState();

            Debugging.AssertObject(original, "original sent to EditCategory");
            Debugging.AssertObject(description, "description sent to EditCategory");
            var parent = FindParentDatabase(original);
            if (parent == null) return "Could not find the parent database";

            // Renaming to a name NameCompare treats as equal is allowed, for example when only the
            // image changes; any other name must not be taken in the parent.
            var message = CheckNameChange("Category", original.DatabaseShapeCategory, description.Name, x => FindCategory(parent, x));
            if (message != null) return message;

            // The edit removes the old category and adds a new one, because the shapes have to be
            // rebuilt with the new category name.
            message = RemoveCategory(original);
            if (message != null) return message;

            // The new category keeps the original's contained shape type and starts empty.
            message = AddCategory(parent,
                new ShapeCategory(description.Name, description.Image, original.ContainedShapeType));
            if (message != null) return message;

            // Looks up the category stored in the parent, which is the instance the rebuilt shapes
            // are added to.
            var newCategory = FindCategory(parent, description.Name);
            if (newCategory == null) return "Failed to modify database.";

            // Each shape is rebuilt through its builder with only DbCategory changed, so the paths
            // built from these fields use the new name.
            var newShapes = original.Select(shape =>
            {
                var builder = shape.ToBuilder();
                builder.DbCategory = description.Name;
                return (DB_Base)builder.ToShape();
            }).ToArray();
            try
            {
                newCategory.Add(newShapes);
            }
            catch (Exception e)
            {
                return e.Message;
            }
            // Swaps the old shape objects for the rebuilt ones in the flat search list.
            mAllShapes.RemoveRange(original);
            mAllShapes.AddRange(newCategory);

            parent.Save();
            return null;
        }
        //--------------------------------------------------------
        public string EditDatabase(SubShapeDatabase original, Description description)
        {
            CheckLoadingState();

            Debugging.AssertObject(original, "original sent to EditDatabase");
            Debugging.AssertObject(description, "description sent to EditDatabase");
            // Name uniqueness is checked among databases with the same custom flag, and keeping
            // the same name passes.
            var message = CheckNameChange("Database", original.DatabaseName, description.Name, x => FindDatabase(original.IsCustom, x));
            if (message != null) return message;

            // Removing the old database also deletes its file. AddDB then creates a new file named
            // after the new name and saves it.
            RemoveSubDatabase(original);
            var created = AddDB(description.Name, description.Image);
            if (created.Error != null) return created.Error;
            var db = created.Item;
            // Each category is copied with its name, image and type, and its shapes are rebuilt
            // with the new Database name and added to the flat list.
            foreach (var cat in original.Categories)
            {
                var newShapes = cat.Select(shape => shape.ToBuilder()
                    .Tee(builder => { builder.Database = description.Name; }).ToShape().Item)
                    .ToArray();
                mAllShapes.AddRange(newShapes);
                db.AddCategory(cat.DatabaseShapeCategory, newShapes, cat.Image, cat.ContainedShapeType);
            }
            // Saves once, after all categories are copied.
            db.Save();
            return null;
        }
        //--------------------------------------------------------
        private static string CheckNameChange<T>(string itemName, string currentName, string newName, Func<string, T> search)
        {
            // Returns null when the name does not change or when the search finds nothing under
            // the new name, and an "<itemName> names must be unique." message otherwise.
            if (NameCompare(currentName, newName)) return null;
            if (search(newName) != null) return itemName + " names must be unique.";
            return null;
        }
        //--------------------------------------------------------
        public string RemoveShape(DB_Base shape)
        {
            CheckLoadingState();

            Debugging.AssertObject(shape, "shape sent to RemoveShape");
            if (!shape.IsCustom)
                return "Only custom databases can be modified";
            var database = FindDatabase(true, shape.Database);
            if (database == null)
                return "Count not locate the parent database";
            var category = FindCategory(database, shape.DB_ShapeCategory);
            if (category == null)
                return "Count not locate the parent category";
            // The shape must actually be in the category found from its database and category
            // names.
            if (!category.Remove(shape))
                return "Remove failed.";

            // Removed from the flat list only after the tree accepted the removal, and then the
            // file is rewritten.
            mAllShapes.Remove(shape);
            database.Save();
            return null;
        }
        //--------------------------------------------------------
        public string RemoveCategory(ShapeCategory category)
        {
            CheckLoadingState();

            Debugging.AssertObject(category, "category sent to RemoveCategory");
            var database = FindParentDatabase(category);
            if (database == null)
                return "Could not locate the parent database.";
            if (!database.IsCustom)
                return "Only custom databases can be modified";
            // The database must remove the category before any shapes are dropped from the flat
            // list.
            if (!database.RemoveCategory(category))
                return "Remove failed.";
            // A category enumerates its shapes, so each one leaves the flat list.
            foreach (var c in category)
                mAllShapes.Remove(c);
            database.Save();
            return null;
        }
        //--------------------------------------------------------
        public string RemoveSubDatabase(SubShapeDatabase database)
        {
            CheckLoadingState();

            Debugging.AssertObject(database, "database sent to RemoveSubDatabase");
            if (!database.IsCustom)
                return "Only custom databases can be modified";

            // Takes the shapes from the stored database with that name when one exists, so a copy
            // passed in still clears the real shapes.
            foreach (var c in (FindDatabase(true, database.DatabaseName) ?? database).Categories.SelectMany(cat => cat))
                mAllShapes.Remove(c);
            // Tries removal by reference first, then by custom flag and exact, case-sensitive
            // name; the method fails only if both remove nothing.
            if (!(mShapeTree.Remove(database)
                || mShapeTree.RemoveAll(db => db.IsCustom && db.DatabaseName == database.DatabaseName) > 0))
                return "Remove failed.";

            try
            {
                // Deletes the file of the database passed in; a failure here leaves the tree
                // changes in place and returns a message.
                File.Delete(database.FilePath);
            }
            catch (Exception e)
            {
                return
                    "Deleting the xml file failed, you man need to manually delete the file.  Details: " + e.Message;
            }
            return null;
        }
        //--------------------------------------------------------
        private FileInfo GetNewFileName(DB_Base newShape)
        {
            return GetNewFileName(newShape.Database);
        }
        //--------------------------------------------------------
        private FileInfo GetNewFileName(string name)
        {
            // For example, "My Beams" becomes "My Beams.xml" in the user directory.
            string outputFile = name + ".xml";
            // Removing backslashes keeps the name from pointing into a subfolder.
            outputFile = outputFile.Replace("\\", "");
            var xmlDirectory = GetDirectory(true).FullName;
            FileInfo retVal;
            //make sure the database file doesn't exist already (will get an exception if it does)
            try
            {
                retVal = new FileInfo(Path.Combine(xmlDirectory, outputFile));
                if (retVal.Exists)
                    throw new IXRARIXException("database shouldn't exist, we are creating it");
            }
            catch
            {
                // Used when the file already exists or the path cannot be built. The time string
                // has its ':' characters replaced, so a time shown as 9:05:07 gives
                // "CustomDatabase9_05_07.xml".
                outputFile = "CustomDatabase" + DateTime.Now.ToLongTimeString() + ".xml";
                outputFile = outputFile.Replace(":", "_");
                retVal = new FileInfo(Path.Combine(xmlDirectory, outputFile));
            }
            return retVal;
        }
        //--------------------------------------------------------
        private ShapeCategory FindCategory(SubShapeDatabase database, string catName)
        {
            // Returns the first category whose name matches by NameCompare, or null.
            return database.Categories.FirstOrDefault(c => NameCompare(c.DatabaseShapeCategory, catName));
        }
        //--------------------------------------------------------
        private SubShapeDatabase FindDatabase(bool isCustom, string dbName)
        {
            // Both the custom flag and the name must match; returns the first such database, or
            // null.
            return mShapeTree.FirstOrDefault(s => s.IsCustom == isCustom && NameCompare( s.DatabaseName, dbName ));
        }
        //------------------------
        private static bool NameCompare(string a, string b)
        {
            // All name matching in the tree goes through this helper, so lookups and uniqueness
            // checks agree.
            return NameComparer.AreEqual(a, b, false, false);
        }
        //--------------------------------------------------------
        private static void CheckLoadingState()
        {
            // Does nothing when no async load was started.
            if (mBackgroundLoader != null)
            {
                bool waitForThread =
                    (mBackgroundLoader.Status == TaskStatus.Running)
                    || (mBackgroundLoader.Status == TaskStatus.Created)
                    || (mBackgroundLoader.Status == TaskStatus.WaitingForActivation)
                    || (mBackgroundLoader.Status == TaskStatus.WaitingForChildrenToComplete)
                    || (mBackgroundLoader.Status == TaskStatus.WaitingToRun);
                // Waits only while the task has not finished and the caller is not the loader
                // thread, since the loader waiting on its own task would never return.
                if (waitForThread && Thread.CurrentThread.ManagedThreadId != mLoaderID)
                {
                    try
                    {
                        // A failed load is not rethrown here, and the caller goes on with whatever
                        // data was loaded.
                        mBackgroundLoader.Wait();
                    }
                    catch { }
                }
            }
        }

        //----------------------------------------------------------------------
        public List<ShapeCategory> ReadDatabase(Stream s, out string databaseName)
        {
            // Reads one database from a stream without adding it to the tree. It returns its
            // categories when it has shapes, and null for a parse error, for zero or several
            // Database elements, or for a database with no shapes.
            List<ShapeCategory> retVal = null;
            // databaseName stays empty unless categories are returned.
            databaseName = "";
            try
            {
                XDocument doc = XDocument.Load(s);
                if(doc != null)
                {
                    var root = doc.Root;
                    if(root != null)
                    {
                        var databases = root.DescendantsAndSelf("Database").ToList();
                        if (databases.Count != 1) return null;
                        var xDatabase = databases.Single();
                        var name = XML.ParseString(xDatabase, "Name");
                        var primaryMaterial = XML.ParseString(xDatabase, "PrimaryMaterial", true);
                        var image = XML.ParseString(xDatabase, "ImagePath", true);
                       
                        // This local DB hides the static DB inside this method. It is created as
                        // non-custom, with a FileInfo built from its name alone.
                        SubShapeDatabase DB = new SubShapeDatabase(name, false, primaryMaterial, image, new FileInfo(name));
                        foreach (var xShapeClass in xDatabase.Descendants("ShapeClass"))
                            ParseShapeClass(xShapeClass, DB, false, true);
                        if (DB.ShapeCount > 0)
                        {
                            retVal = new List<ShapeCategory>();
                            databaseName = DB.DatabaseName;
                            foreach (var cat in DB.Categories)
                                retVal.Add(cat);
                            return retVal;
                        }
                        else
                            return null;
                    }
                }
                return retVal;
            }
            catch(Exception e)
            {
                // Any exception is caught, and the method returns null with databaseName left
                // empty.
                var msg = e.Message;
                return null;
            }
        }
        /// <summary>
        /// The single instance, created by the static constructor.
        /// </summary>
        public static readonly ShapeDatabase DB;

        static ShapeDatabase()
        {
            // Derived types are found once and cached as a list, before DB is created and before
            // anything can be parsed.
            mDerivedTypes = ReflectionUtility<DB_Base>.DerivedTypes().Where(t => !t.IsAbstract).ToList();
            mLoaderID = -1;
            mBackgroundLoader = null;
            // Created last, so mDerivedTypes and the loader fields are set before the instance
            // exists.
            DB = new ShapeDatabase();
        }
    }
}
