/*
 * Models materials as an abstract base that holds and checks the shared elastic and thermal
 * constants, with subclasses such as Steel, SCL and the abstract Glulam that add grade data and
 * checks of their own. Each constructor stores its fields and then validates, throwing
 * IXRARIXException with the first failing message, so no instance holds invalid values.
 * MaterialFactory serializes a material as its path, a type key and the data of its builder, and
 * reads it back through a builder. It also hands out one shared default instance per concrete
 * type.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.IO;
using System.Linq;
using IXRARIX.Core.Engineering;
using IXRARIX.Core.Interfaces;
using IXRARIX.Core.Utility;
using IXRARIX.Data.Materials.Builders;

namespace IXRARIX.Data.Materials
{
    public abstract class Material : IMaterial, IMeshMaterial, IDatabaseItem
    {
        private readonly double mE;
        private readonly double mNu;
        private readonly double mAlpha;
        private readonly double mGamma;
        private readonly bool mIsCustom;
        /// <summary>
        /// Root path, "Custom" or "IXRARIX", fixed at construction; subclasses build their longer
        /// paths from it.
        /// </summary>
        private readonly string mPath;

        /// <summary>
        /// Validation runs after every field is set, and a failure throws, so a half-valid material
        /// never escapes the constructor.
        /// </summary>
        protected Material(double e, double nu, double alpha, double gamma, bool isCustom)
        {
            mE = e;
            mNu = nu;
            mAlpha = alpha;
            mGamma = gamma;
            mIsCustom = isCustom;
            // Must follow the assignment of mIsCustom, because GetPath reads IsCustom.
            mPath = GetPath();

            // Uses the private check rather than the virtual IsValid. A virtual call here would
            // run, for example, Steel's override before Steel's constructor has set Fy, so Fy
            // would read 0 and the check would fail.
            var message = MaterialIsValid();
            if (message != null)
                throw new IXRARIXException(message);
        }

        public double E { get { return mE; } }
        public double Nu { get { return mNu; } }
        public double Alpha { get { return mAlpha; } }
        public double Gamma { get { return mGamma; } }
        public bool IsCustom { get { return mIsCustom; } }

        /// <summary>
        /// Subclasses override this to append their own segments to the root.
        /// </summary>
        public virtual string Path { get { return mPath; } }

        /// <summary>
        /// The material's display name as resolved by MaterialFactory.TypeName from the runtime
        /// type.
        /// </summary>
        public string TypeName { get { return MaterialFactory.TypeName(this); } }

        private string GetPath()
        {
            return IsCustom ? "Custom" : "IXRARIX";
        }

        /// <summary>
        /// Compares the four constants with DoubleUtility.Equals, then the custom flag; null gives
        /// false. Subclass overrides call this first, then compare their own fields.
        /// </summary>
        public virtual bool IsSameMaterial(Material mat)
        {
            if (mat == null)
                return false;
            if (!DoubleUtility.Equals(E, mat.E))
                return false;
            if (!DoubleUtility.Equals(Nu, mat.Nu))
                return false;
            if (!DoubleUtility.Equals(Alpha, mat.Alpha))
                return false;
            if (!DoubleUtility.Equals(Gamma, mat.Gamma))
                return false;
            if (IsCustom != mat.IsCustom)
                return false;
            return true;
        }

        /// <summary>
        /// Implementations of IMaterial that do not derive from Material never count as the same.
        /// </summary>
        public bool IsSameMaterial(IMaterial material)
        {
            if (material is Material)
                return IsSameMaterial((Material)material);
            return false;
        }

        /// <summary>
        /// Subclasses override this to append their own checks, calling the base first so the
        /// shared rules are reported before any others.
        /// </summary>
        public virtual string IsValid()
        {
            return MaterialIsValid();
        }
    
        /// <summary>
        /// Returns null when valid, otherwise the first failing message, checked in the order E,
        /// Nu, Alpha, Gamma. E must be above 0 and Nu strictly between 0 and 1, so 0.29 passes
        /// while 0 or 1 fails.
        /// </summary>
        private string MaterialIsValid()
        {
            if (E <= 0.0)
                return "Modulus of elasticity must be greater than zero.";
            if (Nu <= 0.0 || Nu >= 1.0)
                return "ν must be greater than zero and less one.";
            // Zero passes for Alpha and Gamma; only negative values are rejected.
            if (Alpha < 0.0)
                return "α must be greater than zero.";
            if (Gamma < 0.0)
                return "γ must be greater than zero.";
            return null;
        }

        /// <summary>
        /// The builder is the mutable form the factory uses to read and write a material's data.
        /// </summary>
        public abstract MaterialBuilder ToBuilder();

        public abstract string ShortName { get; }

        public abstract IXRARIXColor Color { get; }
    }

    /// <summary>
    /// Serializes materials and supplies default instances by type or by display name.
    /// </summary>
    public class MaterialFactory
    {
        /// <summary>
        /// Key worker built from the listed concrete types; the factory uses it to write a key for
        /// a material's type and to create a material of that type from a key on reading.
        /// </summary>
        private class MaterialCodedArrayWorker : Core.Utility.SerializeFactory.CodedArrayWorker<Material>
        {
            public MaterialCodedArrayWorker() : base(materials) { }

            private static Type[] materials;

            static MaterialCodedArrayWorker()
            {
                materials = new[]
                {
                    typeof(Aluminum),
                    typeof(Concrete),
                    typeof(General),
                    typeof(Steel),
                    typeof(SCL),
                    typeof(Lumber),
                    typeof(PilesAndPoles),
                    typeof(Timber),
                    typeof(GlulamHardwoodAxial),
                    typeof(GlulamHardwoodBending),
                    typeof(GlulamSoftwoodAxial),
                    typeof(GlulamSoftwoodBending),
                    typeof(Masonry)
                };
            }
        }

        private static Core.Utility.SerializeFactory.ISerializeFactoryWorker<Material> smWorker = new MaterialCodedArrayWorker();

        /// <summary>
        /// Layout is the version int, the Path string, a block holding the type key and the builder
        /// data, and the version again as a trailing check.
        /// </summary>
        public static void Write(BinaryWriter stream, Material material)
        {
            const int VERSION_2016_06_21 = 20161206;
            // ReSharper disable InconsistentNaming
            stream.Write(VERSION_2016_06_21);
            stream.Write(material.Path);
            // The key must come before the builder data, because ReadKeyAndMaterial uses it to
            // choose the builder that reads the rest.
            stream.WriteBlock(block =>
            {
                smWorker.WriteKey(block, material);
                material.ToBuilder().Write(block);
            });
            stream.Write(VERSION_2016_06_21);
            // ReSharper restore InconsistentNaming
        }

        /// <summary>
        /// CheckVersion yields the version found in the stream. At or above the current version,
        /// the path and the block are read. Below it, the key and the builder data are read
        /// directly with no path. DoubleCheckVersion then consumes the trailing version that Write
        /// emits.
        /// </summary>
        public static Material Read(BinaryReader stream)
        {
            const int VERSION_2016_06_21 = 20161206;
            // ReSharper disable InconsistentNaming
            var fileVersion = stream.CheckVersion("MaterialFactory", VERSION_2016_06_21);
            var retval = fileVersion >= VERSION_2016_06_21 ? ReadCurrent(stream, fileVersion) : ReadKeyAndMaterial(stream, fileVersion);
            stream.DoubleCheckVersion(fileVersion);
            return retval;
            // ReSharper restore InconsistentNaming
        }

        /// <summary>
        /// Reads the path written by Write and looks it up in MaterialDatabase.DB. ReadBlock is
        /// given whether a database material matched and that material, along with the reader for
        /// the key and data.
        /// </summary>
        private static Material ReadCurrent(BinaryReader stream, int fileVersion)
        {
            var name = stream.ReadString();
            var defaultMaterial = MaterialDatabase.DB.MaterialFromPath(name);
            return stream.ReadBlock(defaultMaterial != null, block => ReadKeyAndMaterial(block, fileVersion), defaultMaterial);
        }

        /// <summary>
        /// Creates the default material for the key, turns it into a builder, lets the builder read
        /// its fields, and builds a new validated material from it.
        /// </summary>
        private static Material ReadKeyAndMaterial(BinaryReader stream, int fileVersion)
        {
            var builder = smWorker.NewFromKey(stream, fileVersion).ToBuilder();
            builder.Read(stream);
            return builder.ToMaterial();
        }

        /// <summary>
        /// Reads builder data with no type key, so the caller must already know the type that was
        /// written. If the builder yields some other type, the as-cast returns null.
        /// </summary>
        public static T Read<T>(BinaryReader stream)
            where T : Material
        {
            var builder = Default(typeof(T)).ToBuilder();
            builder.Read(stream);
            return builder.ToMaterial() as T;
        }

        /// <summary>
        /// Display names of all concrete material types, sorted alphabetically.
        /// </summary>
        public static IReadOnlyList<string> TypeNames
        {
            get
            {
                return MaterialTypes.Select(type => TypeName(type)).OrderBy(s => s).ToList();
            }
        }

        public static string TypeName(Material mat)
        {
            return TypeName(mat.GetType());
        }

        public static string TypeName(Type matType)
        {
            return ReflectionUtility.DisplayName(matType);
        }

        /// <summary>
        /// Finds the first concrete type whose display name equals typeName exactly; an unknown
        /// name gives null.
        /// </summary>
        public static Material Default(string typeName)
        {
            var type = MaterialTypes.FirstOrDefault(t => TypeName(t) == typeName);
            return type?.Map(t => Default(t));
        }

        /// <summary>
        /// Prefers the shared instance from mDefaults and falls back to the type's parameterless
        /// constructor only for types missing from that table.
        /// </summary>
        public static Material Default(Type type)
        {
            return CachedDefault(type) ?? ActivatorDefault(type);
        }
        
        /// <summary>
        /// A type without a usable parameterless constructor, or one whose defaults fail
        /// validation, trips a debug check and yields null.
        /// </summary>
        private static Material ActivatorDefault(Type type)
        {
            try
            {
                return Activator.CreateInstance(type) as Material;
            }
            catch
            {
                Debugging.CheckCondition(false);
                return null;
            }
        }

        private static Material CachedDefault(Type type)
        {
            return !mDefaults.ContainsKey(type) ? null : mDefaults[type];
        }

        /// <summary>
        /// Every non-abstract subclass of Material found by reflection, so Glulam itself is
        /// excluded while its concrete subclasses are included.
        /// </summary>
        public static IEnumerable<Type> MaterialTypes
        {
            get { return Core.Utility.ReflectionUtility<Material>.DerivedTypes().Where(type => !type.IsAbstract); }
        }

        /// <summary>
        /// Each entry reads the static Default of its class, which builds that class's default
        /// instance through its parameterless constructor.
        /// </summary>
        private static ImmutableDictionary<Type, Material> mDefaults = ImmutableDictionary<Type, Material>.Empty
            .Add(typeof(Aluminum), Aluminum.Default)
            .Add(typeof(Concrete), Concrete.Default)
            .Add(typeof(General), General.Default)
            .Add(typeof(Steel), Steel.Default)
            .Add(typeof(SCL), SCL.Default)
            .Add(typeof(Lumber), Lumber.Default)
            .Add(typeof(PilesAndPoles), PilesAndPoles.Default)
            .Add(typeof(Timber), Timber.Default)
            .Add(typeof(GlulamHardwoodAxial), GlulamHardwoodAxial.Default)
            .Add(typeof(GlulamHardwoodBending), GlulamHardwoodBending.Default)
            .Add(typeof(GlulamSoftwoodAxial), GlulamSoftwoodAxial.Default)
            .Add(typeof(GlulamSoftwoodBending), GlulamSoftwoodBending.Default)
            .Add(typeof(Masonry), Masonry.Default);
    }

    /// <summary>
    /// Steel adds a yield strength, an ultimate strength and an ASTM designation.
    /// </summary>
    [System.ComponentModel.DisplayName("Steel")]
    public class Steel : Material, ISteel, IYield
    {
        /// <summary>
        /// Shared default; it is built by the parameterless constructor and must pass validation.
        /// </summary>
        private static readonly Steel smDefault = new Steel();
        private readonly double mFy;
        private readonly double mFu;
        private readonly string mASTMDesignation;

        public Steel(double e, double nu, double alpha, double gamma, string astmDesig, double fy, double fu, bool isCustom)
            : base(e, nu, alpha, gamma, isCustom)
        {
            mFy = fy;
            mFu = fu;
            mASTMDesignation = astmDesig;

            // The virtual IsValid runs here once Steel's fields are set, repeating the base checks
            // and then adding Steel's own.
            var message = IsValid();
            if (message != null)
                throw new IXRARIXException(message);
        }

        public static Steel Default { get { return smDefault; } }

        /// <summary>
        /// Defaults pass the checks: Fy 50 is above 0, Fu 65 is above Fy, and the designation is
        /// non-empty.
        /// </summary>
        public Steel()
            : base(29000.0, 0.29, 6.389E-06, 0.000284, false)
        {
            mFy = 50.0;
            mFu = 65.0;
            mASTMDesignation = "ASTM A992 Grade 50";

            var message = IsValid();
            if (message != null)
                throw new IXRARIXException(message);
        }

        public override MaterialBuilder ToBuilder()
        {
            return new SteelBuilder(this);
        }

        public double Fy { get { return mFy; } }
        public double Fu { get { return mFu; } }
        public string ASTMDesignation { get { return mASTMDesignation; } }
        /// <summary>
        /// Built on each call; the default steel gives IXRARIX\Steel\ASTM A992 Grade 50.
        /// </summary>
        public override string Path { get { return base.Path + @"\Steel\" + ASTMDesignation; } }
        public override string ShortName { get { return ASTMDesignation; } }
        public override IXRARIXColor Color { get { return IXRARIXColor.SteelRed; } }
        /// <summary>
        /// Explicit IYield member that exposes Fy as the minimum yield strength.
        /// </summary>
        double IYield.FyMin { get { return Fy; } }

        /// <summary>
        /// Checks only after the base rules pass; Fu must exceed Fy strictly, so equal values fail.
        /// </summary>
        public override string IsValid()
        {
            var message = base.IsValid();
            if (message == null)
            {
                if (Fy <= 0.0)
                    return "Fy must be greater than zero";
                if (Fu <= Fy)
                    return "Fu must be greater than Fy";
                if (string.IsNullOrEmpty(ASTMDesignation))
                    return "ASTM designation cannot be null or empty";
            }
            return message;
        }

        /// <summary>
        /// After the shared constants, also requires a Steel with the same strengths and the same
        /// designation, compared ordinally.
        /// </summary>
        public override bool IsSameMaterial(Material mat)
        {
            if (!base.IsSameMaterial(mat))
                return false;
            var steel = mat as Steel;
            if (steel == null)
                return false;
            if (!DoubleUtility.Equals(Fy, steel.Fy))
                return false;
            if (!DoubleUtility.Equals(Fu, steel.Fu))
                return false;
            if (!string.Equals(ASTMDesignation, steel.ASTMDesignation))
                return false;
            return true;
        }
    }

    public static class WoodExtensions
    {
        /// <summary>
        /// SCL always returns 0.5. Otherwise gd = Gamma × 1000 × 12³. For example, Gamma 1.806E-05
        /// gives gd ≈ 31.21, so the result is 31.21 / (68.64 − 2.81) ≈ 0.474.
        /// </summary>
        public static double SpecificGravity(this IWood wood)
        {
            if (wood is SCL)
                return 0.5;
            var gd = wood.Gamma*1000.0*Math.Pow(12.0, 3.0);
            return gd/(68.64 - gd*0.09);
        }
    }

    /// <summary>
    /// Structural composite lumber with a name, a manufacturer, Emin, and per-axis strengths for
    /// tension, compression, bending, shear and bearing.
    /// </summary>
    [System.ComponentModel.DisplayName("Structural Composite Lumber")]
    public class SCL : Material, ISCL
    {
        private static readonly SCL smDefault = new SCL();
        private readonly string mName;
        private readonly string mManufacturer;
        private readonly double mEmin;
        private readonly double mFt;
        private readonly double mFc;
        private readonly double mFbz;
        private readonly double mFby;
        private readonly double mFvy;
        private readonly double mFvz;
        private readonly double mFcpz;
        private readonly double mFcpy;
        /// <summary>
        /// Full path cached once Name is known; the Path override returns it.
        /// </summary>
        private readonly string mPath;

        /// <summary>
        /// The bearing values come in the order fcpy and then fcpz.
        /// </summary>
        public SCL(double e, double nu, double alpha, double gamma, string name, string manufacturer,
            double emin, double ft, double fc, double fbz, double fby, double fvy, double fvz, double fcpy, double fcpz, bool isCustom)
            : base(e, nu, alpha, gamma, isCustom)
        {
            mName = name;
            mManufacturer = manufacturer;
            mEmin = emin;
            mFt = ft;
            mFc = fc;
            mFbz = fbz;
            mFby = fby;
            mFvy = fvy;
            mFvz = fvz;
            mFcpy = fcpy;
            mFcpz = fcpz;
            // Set after mName, because GetPath appends Name.
            mPath = GetPath();

            var message = IsValid();
            if (message != null)
                throw new IXRARIXException(message);
        }

        public static SCL Default { get { return smDefault; } }

        /// <summary>
        /// Defaults pass the checks, with Emin 1020 at or below E 2000 and every strength above
        /// zero.
        /// </summary>
        public SCL()
            : base(2000.0, 0.123, 2.5E-06, 1.806E-05, false)
        {
            mName = "VERSA-LAM 2.0E-3100 (Bm 3.5+)";
            mManufacturer = "Boise Cascade";
            mEmin = 1020.0;
            mFt = 1.505;
            mFc = 3.0;
            mFbz = 3.1;
            mFby = 2.8;
            mFvy = 0.19;
            mFvz = 0.285;
            mFcpy = 0.75;
            mFcpz = 0.45;
            mPath = GetPath();

            var message = IsValid();
            if (message != null)
                throw new IXRARIXException(message);
        }

        public override MaterialBuilder ToBuilder()
        {
            return new SCLBuilder(this);
        }

        public string Name { get { return mName; } }
        public string Manufacturer { get { return mManufacturer; } }
        public double Emin { get { return mEmin; } }
        public double Ft { get { return mFt; } }
        public double Fc { get { return mFc; } }
        public double Fbz { get { return mFbz; } }
        public double Fby { get { return mFby; } }
        public double Fvy { get { return mFvy; } }
        public double Fvz { get { return mFvz; } }
        public double Fcpz { get { return mFcpz; } }
        public double Fcpy { get { return mFcpy; } }
        public override string Path { get { return mPath; } }
        public override string ShortName { get { return Name; } }
        /// <summary>
        /// Always false for SCL.
        /// </summary>
        public bool IsSouthernPine { get { return false; } }
        public override IXRARIXColor Color { get { return IXRARIXColor.BurlyWood; } }

        private string GetPath()
        {
            // base.Path here is the cached "Custom" or "IXRARIX" root, not this override. That
            // keeps it from recursing.
            return base.Path + @"\Wood\SCL\" + Name;
        }

        public override string IsValid()
        {
            var message = base.IsValid();
            if (message == null)
            {
                if (string.IsNullOrEmpty(Name))
                    return "Name cannot be null or empty";
                // Emin may equal E but not exceed it, and must be above 0.
                if (Emin <= 0 || Emin > E)
                    return "Emin must be positive and cannot be greater than E";
                if (Ft <= 0)
                    return "Ft must be positive";
                if (Fc <= 0)
                    return "Fc must be positive";
                if (Fbz <= 0)
                    return "Fbz must be positive";
                if (Fby <= 0)
                    return "Fby must be positive";
                if (Fvy <= 0)
                    return "Fvy must be positive";
                if (Fvz <= 0)
                    return "Fvz must be positive";
                if (Fcpy <= 0)
                    return "Fcpy must be positive";
                if (Fcpz <= 0)
                    return "Fcpz must be positive";
            }
            return message;
        }   
        
        /// <summary>
        /// Besides the shared constants, compares Name and Manufacturer ordinally and every
        /// strength value.
        /// </summary>
        public override bool IsSameMaterial(Material mat)
        {
            if (!base.IsSameMaterial(mat))
                return false;
            var scl = mat as SCL;
            if (scl == null)
                return false;
            if (!string.Equals(Name, scl.Name))
                return false;
            if (!string.Equals(Manufacturer, scl.Manufacturer))
                return false;
            if (!DoubleUtility.Equals(Emin, scl.Emin))
                return false;
            if (!DoubleUtility.Equals(Ft, scl.Ft))
                return false;
            if (!DoubleUtility.Equals(Fc, scl.Fc))
                return false;
            if (!DoubleUtility.Equals(Fbz, scl.Fbz))
                return false;
            if (!DoubleUtility.Equals(Fby, scl.Fby))
                return false;
            if (!DoubleUtility.Equals(Fvz, scl.Fvz))
                return false;
            if (!DoubleUtility.Equals(Fvy, scl.Fvy))
                return false;
            if (!DoubleUtility.Equals(Fcpz, scl.Fcpz))
                return false;
            if (!DoubleUtility.Equals(Fcpy, scl.Fcpy))
                return false;
            return true;
        }
    }

    /// <summary>
    /// Abstract base for the glulam types; it adds Ft, and subclasses decide IsSouthernPine.
    /// </summary>
    public abstract class Glulam : Material, IGlulam
    {
        private readonly double mFt;
        private readonly string mPath;

        protected Glulam(double e, double nu, double alpha, double gamma, double ft, bool isCustom)
            : base(e, nu, alpha, gamma, isCustom)
        {
            mFt = ft;
            // Every glulam with the same root gets the same path, \Wood\Glulam under it, with no
            // name segment.
            mPath = GetPath();

            // Calls the private check, not the virtual IsValid, so a subclass override does not
            // run before that subclass has set its fields.
            var message = GlulamIsValid();
            if (message != null)
                throw new IXRARIXException(message);
        }

        public double Ft { get { return mFt; } }
        public override string Path { get { return mPath; } }
        public abstract bool IsSouthernPine { get; }
        public override IXRARIXColor Color { get { return IXRARIXColor.DarkGoldenrod; } }

        private string GetPath()
        {
            return base.Path + @"\Wood\Glulam";
        }

        private string GlulamIsValid()
        {
            // base.IsValid is a direct call to Material's check, so the shared rules run first and
            // only then is Ft tested.
            var message = base.IsValid();
            if (message == null)
            {
                if (Ft <= 0)
                    return "Ft must be positive";
            }
            return message;
        }

        public override string IsValid()
        {
            return GlulamIsValid();
        }

        /// <summary>
        /// Adds a match on Ft to the shared comparison; a subclass that holds more data must
        /// override this again.
        /// </summary>
        public override bool IsSameMaterial(Material mat)
        {
            if (!base.IsSameMaterial(mat))
                return false;
            var glulam = mat as Glulam;
            if (glulam == null)
                return false;
            if (!DoubleUtility.Equals(Ft, glulam.Ft))
                return false;
            return true;
        }
    }
}
