/*
 * Holds the settings for meshing a plate as an immutable value: thickness, material, a weightless
 * flag, stiffness factor, membrane-only flag, element-size override and area, and soil spring
 * options. Changes go through With methods that return a new instance built by the private
 * constructor, or the same instance when the value already matches. Instances come from the shared
 * Default, from a binary stream whose layout depends on its version, or from old-format XML.
 * Weightless is stored as a derived copy of the material with zero Gamma, and Material returns
 * that copy when it exists.
 */
using System.IO;
using IXRARIX.Core.Interfaces;
using IXRARIX.Core.Utility;
using IXRARIX.Data.Materials;
using IXRARIX.Data.Materials.Builders;
using IXRARIX.VisualAnalysis.Data.Structure;
using System.Xml.Linq;

namespace IXRARIX.VisualAnalysis.Data
{
    public sealed class MeshSettings
    {
        #region Fields

        /// <summary>
        /// Shared starting point: thickness 6, default concrete, not weightless, stiffness factor
        /// 1.0, no membrane-only, no size override, element area 100, no soil springs, subgrade
        /// 0.15, springs on the bottom face.
        /// </summary>
        private static readonly MeshSettings mDef = new MeshSettings(6, Concrete.Default, false, 1.0, false, false, 100, false, 0.15, true);

        /// <summary>
        /// The material as chosen; mWeightlessMaterial is a derived copy, null unless weightless
        /// was requested, and Weightless is read from it.
        /// </summary>
        private readonly Material mMaterial;
        private readonly Material mWeightlessMaterial;
        private readonly double mThickness;
        private readonly double mStiffnessFactor; 
        private readonly bool mMembraneOnly;  // Only results are plate resultant forces; no bending stresses
        private readonly bool mOverrideSize;
        private readonly double mMaxElementArea;
        private readonly bool mCreateSoilSprings; 
        private readonly double mSoilSubgrade; 
        private readonly bool mSoilSpringBottomFace; 

        #endregion

        #region Constructors

        public static MeshSettings Default { get { return mDef; } }

        public static MeshSettings GetPreferred()
        {
            // Each With call returns the same instance when the value already matches, so only
            // settings that differ from Default allocate.
            return Default
                .WithThickness(VAModel.DefaultPlateThickness.DoubleValue)
                .WithMaterial(VAModel.PreferredPlateMaterial());
        }

        private MeshSettings(double thickness, Material material, bool weightless,
            double stiffnessFactor, bool membraneOnly, bool overrideSize, double maxElementArea,
            bool createSoilSprings, double soilSubgrade, bool soilSpringBottomFace)
        {
            mThickness = thickness;
            mMaterial = material;
            // The weightless copy is rebuilt from the material passed in, which is why the With
            // methods pass mMaterial, the base material, rather than Material, which may already
            // be the copy.
            mWeightlessMaterial = BuildWeightless(material, weightless);
            mStiffnessFactor = stiffnessFactor;
            mMembraneOnly = membraneOnly;
            mOverrideSize = overrideSize;
            mMaxElementArea = maxElementArea;
            mCreateSoilSprings = createSoilSprings;
            mSoilSubgrade = soilSubgrade; 
            mSoilSpringBottomFace = soilSpringBottomFace; 
        }

        private static Material BuildWeightless(Material m, bool weightless)
        {
            // No material or no weightless request yields null, which Weightless reads as false.
            if (m == null || !weightless)
                return null;

            // A builder copy of the material gets Gamma 0 and is marked custom.
            var wl = m.ToBuilder();
            wl.Gamma = 0;
            wl.IsCustom = true;

            return wl.ToMaterial();
        }

        #endregion

        #region Public

        /// <summary>
        /// Checks run in order and the first failure wins; the null material check must come before
        /// Material.IsValid, whose result is returned when every numeric check passes.
        /// </summary>
        public string IsValid()
        {
            if (Thickness <= 0)
                return "Mesh thickness must be greater than zero.";
            if (MaxElementArea <= 0)
                return "Element area must be greater than zero.";
            if (Material == null)
                return "Mesh must have a material";
            if (StiffnessFactor <= 0.0)
                return "Stiffness factor must be greater than zero.";
            return Material.IsValid();       
        }

        public double Thickness { get { return mThickness; } }
        /// <summary>
        /// Returns the weightless copy when one exists, otherwise the base material.
        /// </summary>
        public Material Material { get { return mWeightlessMaterial ?? mMaterial; } }

        public bool Weightless { get { return mWeightlessMaterial != null; } }

        public double StiffnessFactor
        {
            get { return mStiffnessFactor; }
        }
        /// <summary> Membrane only or normal plate. </summary> 
        public bool MembraneOnly { get { return mMembraneOnly; } }

        /// <summary> VisualAnalysis meshing settings or override. </summary> 
        public bool OverrideSize { get { return mOverrideSize; } }

        /// <summary> The area of each mesh element. </summary> 
        public double MaxElementArea { get { return mMaxElementArea; } }

        public bool CreateSoilSprings { get { return mCreateSoilSprings; } }

        public double SoilSubgrade { get { return mSoilSubgrade; } }

        public bool SoilSpringBottomFace { get { return mSoilSpringBottomFace; } }


        public MeshSettings WithThickness(double t)
        {
            // Thickness, element area and subgrade compare through EqualDouble, so a change
            // smaller than its tolerance returns this unchanged.
            if (!EqualDouble(Thickness, t))
                return new MeshSettings(t, mMaterial, Weightless, StiffnessFactor, MembraneOnly, OverrideSize, MaxElementArea, CreateSoilSprings, SoilSubgrade, SoilSpringBottomFace);
            return this;
        }

        public MeshSettings WithMaterial(Material material)
        {
            // The comparison is against Material, which may be the weightless copy; a new instance
            // keeps the current Weightless flag and rebuilds the copy from the new material.
            if (!EqualMaterials.Instance.Equals(Material, material))
                return new MeshSettings(Thickness, material, Weightless, StiffnessFactor, MembraneOnly, OverrideSize, MaxElementArea, CreateSoilSprings, SoilSubgrade, SoilSpringBottomFace);
            return this;
        }

        public MeshSettings WithWeightless(bool weightless)
        {
            if (Weightless != weightless)
                return new MeshSettings(Thickness, mMaterial, weightless, StiffnessFactor, MembraneOnly, OverrideSize, MaxElementArea, CreateSoilSprings, SoilSubgrade, SoilSpringBottomFace);
            return this;
        }

        public MeshSettings WithStiffnessFactor(double factor)
        {
            // Uses DoubleUtility.Equals directly rather than EqualDouble's tolerance.
            if (!DoubleUtility.Equals(StiffnessFactor, factor))
                return new MeshSettings(Thickness, mMaterial, Weightless, factor, MembraneOnly, OverrideSize, MaxElementArea, CreateSoilSprings, SoilSubgrade, SoilSpringBottomFace);
            return this;
        }

        public MeshSettings WithMembraneOnly(bool isMembraneOnly)
        {
            if (MembraneOnly != isMembraneOnly)
                return new MeshSettings(Thickness, mMaterial, Weightless, StiffnessFactor, isMembraneOnly, OverrideSize, MaxElementArea, CreateSoilSprings, SoilSubgrade, SoilSpringBottomFace);
            return this;
        }

        public MeshSettings WithOverrideSize(bool overrideSize)
        {
            if (OverrideSize != overrideSize)
                return new MeshSettings(Thickness, mMaterial, Weightless, StiffnessFactor, MembraneOnly, overrideSize, MaxElementArea, CreateSoilSprings, SoilSubgrade, SoilSpringBottomFace);
            return this;
        }

        public MeshSettings WithElementArea(double area)
        {
            if (!EqualDouble(MaxElementArea, area))
                return new MeshSettings(Thickness, mMaterial, Weightless, StiffnessFactor, MembraneOnly, OverrideSize, area, CreateSoilSprings, SoilSubgrade, SoilSpringBottomFace);
            return this;
        }

        public MeshSettings WithSoilSubgrade(double soilSubgrade)
        {
            if (!EqualDouble(SoilSubgrade, soilSubgrade))
                return new MeshSettings(Thickness, mMaterial, Weightless, StiffnessFactor, MembraneOnly, OverrideSize, MaxElementArea, CreateSoilSprings, soilSubgrade, SoilSpringBottomFace);
            return this;
        }

        public MeshSettings WithCreateSoilSprings(bool createSoilSprings)
        {
            if (CreateSoilSprings != createSoilSprings)
                return new MeshSettings(Thickness, mMaterial, Weightless, StiffnessFactor, MembraneOnly, OverrideSize, MaxElementArea, createSoilSprings, SoilSubgrade, SoilSpringBottomFace);
            return this;
        }

        public MeshSettings WithSoilSpringsBottomFace(bool soilSpringBottomFace)
        {
            if (SoilSpringBottomFace != soilSpringBottomFace)
                return new MeshSettings(Thickness, mMaterial, Weightless, StiffnessFactor, MembraneOnly, OverrideSize, MaxElementArea, CreateSoilSprings, SoilSubgrade, soilSpringBottomFace);
            return this;
        }

        #endregion

        #region Serialization

        public void Write(BinaryWriter stream)
        {
            // Version tag, then the fields in a fixed order, then the tag again; the stream
            // constructor must read them in this same order.
            stream.Write(20230324);
            stream.Write(Thickness);
            // Only the material's Path string is stored; reading it back resolves the path through
            // the project's material lookup.
            stream.Write(Material.Path);
            stream.Write(StiffnessFactor);
            stream.Write(MembraneOnly);
            stream.Write(OverrideSize);
            stream.Write(MaxElementArea);
            stream.Write(CreateSoilSprings);
            stream.Write(SoilSubgrade);
            stream.Write(SoilSpringBottomFace);
            stream.Write(Weightless);
            stream.Write(20230324);
        }

        public MeshSettings(BinaryReader stream, IReadReference project)
        {
            int version = ReadFile.CheckVersion(stream, "MeshSettings", 20230324);
            // Older streams carry a base data header that ReadFakeBase reads and throws away.
            if (version < 20170114) // fake base read
                ReadFakeBase(stream);
            mThickness = stream.ReadDouble();
            mMaterial = ReadMaterial(stream, project, version);
            // Streams that predate the stiffness factor field default it to 1.0, matching Default.
            mStiffnessFactor = version < 20190404 ? 1.0 : stream.ReadDouble();
            mMembraneOnly = stream.ReadBoolean();
            mOverrideSize = stream.ReadBoolean();
            mMaxElementArea = stream.ReadDouble();
            // Older streams lack the soil spring fields, which then keep their field defaults: no
            // springs, subgrade 0 and bottom face false.
            if (version >= 20180316)
            {
                mCreateSoilSprings = stream.ReadBoolean(); 
                mSoilSubgrade = stream.ReadDouble(); 
                mSoilSpringBottomFace = stream.ReadBoolean(); 
            }
            // The && short-circuits, so the boolean is read only from streams at the current
            // version; older streams give false and no weightless copy.
            bool weightless = version >= 20230324 && stream.ReadBoolean();
            mWeightlessMaterial = BuildWeightless(mMaterial, weightless);
            ReadFile.DoubleCheckVersion(stream, version);
        }

        private static void ReadFakeBase(BinaryReader stream)
        {
            // The first int of the discarded header decides whether one more boolean follows, so
            // it has to be read rather than skipped by a fixed size.
            int presentation = stream.ReadInt32();
            stream.ReadInt32();
            stream.ReadString();
            stream.ReadBoolean();
            if (presentation > 20140923)
                stream.ReadBoolean();
        }

        private static Material ReadMaterial(BinaryReader stream, IReadReference project, int fileVersion)
        {
            // Newer streams store the material path and look it up through the project, which must
            // be a VAReadReference or the cast throws; older streams hold the material data
            // inline.
            if (fileVersion >= 20161207)
                return ((VAReadReference)project).GetMaterial(stream.ReadString());
            return MaterialFactory.Read(stream);
        }

        public MeshSettings(XElement xData, IReadReference project)
        {
            // Built from old-format XML: membrane-only, weightless and soil springs are off,
            // subgrade is 0.15 with springs on the bottom face, and the stiffness factor is 1.0.
            mMembraneOnly = false; 

            mThickness = XML.ParseDouble(xData, "MeshThickness");
            mMaxElementArea = XML.ParseDouble(xData, "MeshElementSize");
            // A positive element size turns the override on; zero or negative leaves it off and
            // substitutes 10, so IsValid's area check still passes.
            mOverrideSize = mMaxElementArea > 0;
            if (mMaxElementArea <= 0)
                mMaxElementArea = 10; // Some value plausible some time
            string xmlWarning;
            mMaterial = LegacyVA.ReadMaterial(xData.Element("Material"), out xmlWarning);
            // A material warning is passed to the project and does not stop the import.
            if (xmlWarning != null)
                project.SetWarning(xmlWarning);

            mCreateSoilSprings = false;
            mSoilSpringBottomFace = true;
            mSoilSubgrade = 0.15;

            mStiffnessFactor = 1.0;
            mWeightlessMaterial = null;
        }

        #endregion

        #region Overrides

        public override bool Equals(object obj)
        {
            return Equals(obj as MeshSettings);
        }

        private bool Equals(MeshSettings other)
        {
            // Compares the base materials and the Weightless flag rather than Material, and
            // compares doubles within EqualDouble's tolerance.
            return other != null &&
                   EqualDouble(Thickness, other.Thickness) &&
                   EqualMaterials.Instance.Equals(mMaterial, other.mMaterial) &&
                   Weightless == other.Weightless &&
                   EqualDouble(StiffnessFactor, other.StiffnessFactor) &&
                   MembraneOnly == other.MembraneOnly &&
                   OverrideSize == other.OverrideSize &&
                   EqualDouble(MaxElementArea, other.MaxElementArea) &&
                   CreateSoilSprings == other.CreateSoilSprings &&
                   SoilSpringBottomFace == other.SoilSpringBottomFace && 
                   EqualDouble(SoilSubgrade, other.SoilSubgrade);
        }

        public override int GetHashCode()
        {
            // Hashes only OverrideSize, which Equals compares exactly, so settings that are equal
            // share a hash even though the doubles compare with a tolerance.
            return OverrideSize.GetHashCode();
        }

        #endregion

        #region Helpers

        static bool EqualDouble(double a, double b)
        {
            // Two doubles count as equal when DoubleUtility finds them within a tolerance of
            // 0.00001.
            return DoubleUtility.EqualsWithTolerance(a, b, 0.00001);
        }

        #endregion
    }
}
