/*
 * Builds, stores and reloads search parameters for cross sections. The static factory gives each
 * parameter type an integer key; Write puts a version stamp, the key, the payload and the stamp
 * again, and Read uses the key to pick a reader delegate. For a new search, a database section
 * gets database parameters built from its category path. Any other section gets parametric
 * parameters, chosen by exact shape class, then by a similar shape family, then through a
 * parametric clone, and finally a rectangle. Spandrel parameters keep four named ranges in an
 * immutable dictionary, and each replacement returns a new instance.
 */
namespace IXRARIX.Design.Members
{
    using System;
    using System.Collections.Generic;
    using System.Collections.Immutable;
    using System.Linq;
    using System.IO;

    using IXRARIX.Core.Interfaces;
    using IXRARIX.Core.Utility;
    using IXRARIX.Data.Materials;
    using IXRARIX.Data.Shapes;
    using IXRARIX.Data.Shapes.Database;
    using IXRARIX.Data.Shapes.Parametric;

    /// <summary>
    /// Static registry that links search parameter types to stored keys and picks starting
    /// parameters for a section.
    /// </summary>
    public static class SearchParametersFactory
    {
        /// <summary>
        /// Written before and after each record by Write, and given to the ReadFile checks in Read.
        /// </summary>
        private const int kFileVersion = 20161005;
        private const string kClassName = "SearchParametersFactory";

        /// <summary>
        /// The keys are the integers written to the stream, so changing a key or its type would
        /// misread stored data. Key and Builder both use Single, so each type and each key must
        /// appear exactly once, or the lookup throws.
        /// </summary>
        private static readonly ImmutableList<Info> mInfo;
        /// <summary>
        /// Keyed by concrete shape class. Each factory casts the section with as, so it depends on
        /// the key and the cast target agreeing.
        /// </summary>
        private static readonly ImmutableDictionary<Type, Func<ISection, ParametricSearchParameters>> mLookupParametric;

        static SearchParametersFactory()
        {
            // Key 0 is built through a constructor that takes the reader. The other keys use each
            // class's static Read.
            mInfo = ImmutableList<Info>.Empty.
                Add(new Info(0, typeof(DatabaseSearchParameters), s => new DatabaseSearchParameters(s))).
                Add(new Info(1, typeof(AngleSearchParameters), AngleSearchParameters.Read)).
                Add(new Info(2, typeof(ChannelSearchParameters), ChannelSearchParameters.Read)).
                Add(new Info(3, typeof(CircleSearchParameters), CircleSearchParameters.Read)).
                Add(new Info(4, typeof(IShapeSearchParameters), IShapeSearchParameters.Read)).
                Add(new Info(5, typeof(PipeSearchParameters), PipeSearchParameters.Read)).
                Add(new Info(6, typeof(RectangleSearchParameters), RectangleSearchParameters.Read)).
                Add(new Info(7, typeof(RectangularTubeSearchParameters), RectangularTubeSearchParameters.Read)).
                Add(new Info(8, typeof(SpandrelSearchParameters), SpandrelSearchParameters.Read)).
                Add(new Info(9, typeof(TeeSearchParameters), TeeSearchParameters.Read)).
                Add(new Info(10, typeof(ZeeSearchParameters), ZeeSearchParameters.Read));

            mLookupParametric = ImmutableDictionary<Type, Func<ISection, ParametricSearchParameters>>.Empty.
                Add(typeof(AngleShape), section => new AngleSearchParameters(section as IAngle)).
                Add(typeof(ChannelShape), section => new ChannelSearchParameters(section as IChannel)).
                Add(typeof(CircleShape), section => new CircleSearchParameters(section as ICircle)).
                Add(typeof(IShape), section => new IShapeSearchParameters(section as I_IShape)).
                Add(typeof(PipeShape), section => new PipeSearchParameters(section as IPipe)).
                Add(typeof(RectangleShape), section => new RectangleSearchParameters(section as IRectangle)).
                Add(typeof(RectangularTubeShape), section => new RectangularTubeSearchParameters(section as IRectangularTube)).
                Add(typeof(SpandrelShape), section => new SpandrelSearchParameters(section as ISpandrel)).
                Add(typeof(TeeShape), section => new TeeSearchParameters(section as ITee)).
                Add(typeof(ZeeShape), section => new ZeeSearchParameters(section as IZee));
        }

        /// <summary>
        /// The order version, key, payload, version must match the order Read consumes.
        /// </summary>
        public static void Write(ISectionSearchParameters parameters, BinaryWriter writer)
        {
            writer.Write(kFileVersion);

            // The match is on the exact runtime type. A subclass that is not registered makes
            // Single throw before any payload is written.
            writer.Write(Key(parameters));
            parameters.Write(writer);

            writer.Write(kFileVersion);
        }

        public static ISectionSearchParameters Read(BinaryReader reader)
        {
            // The version returned here is checked again after the payload, through
            // DoubleCheckVersion.
            int version = ReadFile.CheckVersion(reader, kClassName, kFileVersion);

            int key = reader.ReadInt32();
            // An unknown key makes Single throw, so nothing is built from unrecognised data.
            var builder = Builder(key);
            var instance = builder(reader);

            ReadFile.DoubleCheckVersion(reader, version);

            return instance;
        }

        private static int Key(ISectionSearchParameters parameters)
        {
            return mInfo.Single(i => i.Type == parameters.GetType()).Key;
        }

        private static Func<BinaryReader, ISectionSearchParameters> Builder(int key)
        {
            return mInfo.Single(i => i.Key == key).Builder;
        }

        // entry point for a naive user
        public static ISectionSearchParameters Initial(ISection section, Material material, SizeConstraint constraints)
        {
            // Any DB_Base section goes the database route. Every other section gets parametric
            // parameters.
            if (section is DB_Base)
            {
                return InitialDatabase(section, material, constraints);
            }
            else
            {
                return InitialParametric(section);
            }
        }

        // entry point for to search for a new database shape
        public static DatabaseSearchParameters InitialDatabase(ISection section, Material material, SizeConstraint constraints)
        {
            // A section that is not DB_Base has no category path of its own, so a database
            // category is searched for instead.
            DB_Base db_shape = section as DB_Base;
            if (db_shape == null)
            {
                return SearchForDB(section, material, constraints);
            }

            return Build(db_shape.CategoryPath, constraints);
        }

        private static DatabaseSearchParameters SearchForDB(ISection section, Material material, SizeConstraint constraints)
        {
            // want:
            //   database of the same type of material; and of a similar shape type
            //   database of a similar material; and of a similar shape type
            //   database of the same or a similar material; and of any type of shape
            //   databse of any material with any shape

            Func<Type, bool> sameMaterialType = m => m == material.GetType();
            // True when either type derives from or implements the other, so a base material class
            // matches its subclasses.
            Func<Type, bool> similarMaterialType = m => Similar(m, material.GetType());
            Func<Type, bool> similarType = s => SimilarShapes(s, section.GetType());
            Func<Type, bool> anyType = t => true;

            // The five filters are tried in order, and the first that yields any category wins.
            // Filter drops empty categories, so taking the first element of that category cannot
            // fail. Only an empty result from the last, match-all filter would make First throw.
            var firstAvailableCategory = MoreLinq.Enumerate
            (
                new[] { Filter(sameMaterialType, similarType),
                        Filter(similarMaterialType, similarType),
                        Filter(sameMaterialType, anyType),
                        Filter(similarMaterialType, anyType),
                        Filter(anyType, anyType) }
            ).First(c => c.Any()).First().First();

            return Build(firstAvailableCategory.CategoryPath, constraints);
        }

        /// <summary>
        /// The path is split into a custom flag, a database and a category. The category is passed
        /// as a sequence together with the caller's constraints.
        /// </summary>
        private static DatabaseSearchParameters Build(string path, SizeConstraint constraints)
        {
            var pathInfo = DB_Base.SplitPath(path);
            return new DatabaseSearchParameters(pathInfo.IsCustom, pathInfo.Database, pathInfo.Category.SequenceOne(), constraints);
        }

        private static IEnumerable<ShapeCategory> Filter(Func<Type, bool> materialFilter, Func<Type, bool> shapeFilter)
        {
            // Looks at categories from every DB_Base subtree. Empty categories are skipped because
            // MaterialType reads the first shape's default material.
            return ShapeDatabase.DB.ShapeTreeByType<DB_Base>().
                     SelectMany(sub => sub.Categories).
                     Where(cat => cat.Any() && shapeFilter(cat.ContainedShapeType) && materialFilter(MaterialType(cat)));
        }

        private static Type MaterialType(ShapeCategory category)
        {
            // The first shape's default material name is looked up in the material database. A
            // lookup that yields null gives a null type, which matches only the match-all material
            // filter.
            return category.
                     Select(shape => shape.DefaultMaterial).
                     FirstOrDefault().Map(matName => MaterialDatabase.DB.FindMaterial(matName))?.GetType();
        }

        // ----------
        public static ParametricSearchParameters InitialParametric(ISection section)
        {
            // Four steps, in order: exact class, similar family, parametric clone, rectangle
            // default.
            Type type = section.GetType();

            if (mLookupParametric.ContainsKey(type))
            {
                return mLookupParametric[type](section);
            }

            // Find a shape type similar to this one, if any.
            Type shapeType = mLookupParametric.Keys.FirstOrDefault(t => SimilarShapes(t, type));
            // When several registered classes are similar, the one the dictionary enumerates first
            // is used.
            if (shapeType != null)
            {
                return mLookupParametric[shapeType](section);
            }

            // A database shape that can express itself parametrically is retried as its clone. A
            // null clone falls through to the rectangle default.
            if ((section is DB_Base) && (section is IParametricBase))
            {
                BaseParametricShape clone = ((IParametricBase)section).CloneAsParametric();
                if (clone != null)
                {
                    return InitialParametric(clone);
                }
            }

            // RectangleShape is a lookup key, so the new rectangle resolves at the first step of
            // the recursive call.
            return InitialParametric(typeof(RectangleShape));
        }

        /// <summary>
        /// Creates a fresh shape of the given type and passes it to the section overload.
        /// </summary>
        public static ParametricSearchParameters InitialParametric(Type type)
        {
            return InitialParametric(ParametricShapeManager.NewParametricShape(type));
        }

        /// <summary>
        /// Equal types match, including two nulls. Otherwise a single null never matches, and
        /// non-null types match when either is assignable from the other.
        /// </summary>
        private static bool Similar(Type t1, Type t2)
        {
            if (t1 == t2)
            {
                return true;
            }
            else if ((t1 == null) || (t2 == null))
            {
                return false;
            }

            return t1.IsAssignableFrom(t2) || t2.IsAssignableFrom(t1);
        }

        /// <summary>
        /// Two shape types are similar when their top section interfaces are related. If either
        /// type has no such interface, the result is false.
        /// </summary>
        private static bool SimilarShapes(Type t1, Type t2)
        {
            Type h1 = HighestSectionType(t1);
            Type h2 = HighestSectionType(t2);
            return (h1 != null) && (h2 != null) && Similar(h1, h2);
        }

        /// <summary>
        /// Returns null when no direct interface is an ISection.
        /// </summary>
        private static Type HighestSectionType(Type type)
        {
            // The direct children of cross section specified in the interface.
            return DirectInterfaces(type).Where(DescendantOfCrossSection).FirstOrDefault();
        }

        /// <summary>
        /// Removes every interface that is inherited through another one. Example: if a class's
        /// interfaces are IA and ISection, and IA extends ISection, only IA remains.
        /// </summary>
        private static IEnumerable<Type> DirectInterfaces(Type type)
        {
            var all = type.GetInterfaces();
            return all.Except(all.SelectMany(t => t.GetInterfaces()));
        }

        private static bool DescendantOfCrossSection(Type type)
        {
            // Also true for ISection itself.
            return typeof(ISection).IsAssignableFrom(type);
        }

        // ----------
        private class Info
        {
            private readonly int mKey;
            private readonly Type mType;
            private readonly Func<BinaryReader, ISectionSearchParameters> mBuilder;

            public int Key
            {
                get { return mKey; }
            }

            public Type Type
            {
                get { return mType; }
            }

            public Func<BinaryReader, ISectionSearchParameters> Builder
            {
                get { return mBuilder; }
            }

            /// <summary>
            /// One registry entry: the stored key, the exact parameter type, and the delegate that
            /// reads that type back.
            /// </summary>
            public Info(int key, Type type, Func<BinaryReader, ISectionSearchParameters> builder)
            {
                mKey = key;
                mType = type;
                mBuilder = builder;
            }
        }
    }

    public partial class SpandrelSearchParameters : ParametricSearchParameters<SpandrelShape>
    {
        /// <summary>
        /// Separate from the factory's stamp; it frames only this class's payload inside the
        /// factory record.
        /// </summary>
        private const int kFileVersion = 20161007;
        private const string kClassName = "SpandrelSearchParameters";

        /// <summary>
        /// The short keys tf, bf, d and tw must be the same ones used by MakeDictionary and the
        /// With methods.
        /// </summary>
        public Range FlangeThickness
        {
            get { return Ranges["tf"]; }
        }

        public Range FlangeWidth
        {
            get { return Ranges["bf"]; }
        }

        public Range Depth
        {
            get { return Ranges["d"]; }
        }

        public Range WebThickness
        {
            get { return Ranges["tw"]; }
        }

        /// <summary>
        /// The With methods leave this instance unchanged and return a copy with one range
        /// replaced.
        /// </summary>
        public SpandrelSearchParameters WithFlangeThickness(Range range)
        {
            return InternalReplace("tf", range);
        }

        public SpandrelSearchParameters WithFlangeWidth(Range range)
        {
            return InternalReplace("bf", range);
        }

        public SpandrelSearchParameters WithDepth(Range range)
        {
            return InternalReplace("d", range);
        }

        public SpandrelSearchParameters WithWebThickness(Range range)
        {
            return InternalReplace("tw", range);
        }

        /// <summary>
        /// Seeds the four ranges from an existing spandrel shape.
        /// </summary>
        public SpandrelSearchParameters(ISpandrel shape) : this(MakeDictionary(shape)) { }

        private SpandrelSearchParameters(ImmutableDictionary<string, Range> ranges) : base(ranges)
        {
        }

        private static ImmutableDictionary<string, Range> MakeDictionary(ISpandrel shape)
        {
            // Flange thickness and depth are built through Default. Width and web thickness become
            // ranges made from the single shape value.
            return ImmutableDictionary<string, Range>.Empty.
                Add("tf", Default(shape.FlangeThickness)).
                Add("bf", new Range(shape.Width)).
                Add("d",  Default(shape.Depth)).
                Add("tw", new Range(shape.WebThickness));
        }

        /// <summary>
        /// Enumeration of all ranges
        /// </summary>
        protected override IEnumerable<Pair> Dimensions()
        {
            // Pairs each range with a setter that writes one chosen value into a shape, so a
            // candidate can be built for each combination.
            return MoreLinq.Enumerate
            (
                Join(FlangeThickness, (i, tf) => i.FlangeThickness = tf),
                Join(FlangeWidth,     (i, bf) => i.Width           = bf),
                Join(Depth,           (i, d ) => i.Depth           = d ),
                Join(WebThickness,    (i, tw) => i.WebThickness    = tw )
            );
        }

        // -----
        public override ParametricSearchParameters Replace(string name, Range newRange)
        {
            // Any name is passed on to SetItem, and the result keeps the spandrel type.
            return InternalReplace(name, newRange);
        }

        private SpandrelSearchParameters InternalReplace(string name, Range newRange)
        {
            return new SpandrelSearchParameters(SetItem(name, newRange));
        }

        // ----- Reader/Writer

        public override void Write(BinaryWriter stream)
        {
            // Uses this class's own version stamp around the shared dictionary format.
            WriteTypical(stream, kFileVersion);
        }

        public static SpandrelSearchParameters Read(BinaryReader stream)
        {
            // Reads the stamp, the range dictionary and the closing stamp in the same order
            // WriteTypical writes them. The factory calls this for key 8.
            int version = ReadFile.CheckVersion(stream, kClassName, kFileVersion);
            var d = ReadDictionary(stream);
            ReadFile.DoubleCheckVersion(stream, version);
            return new SpandrelSearchParameters(d);
        }
    }
}
