/*
 * Provides the editable builder behind SteelParameters. It starts from defaults chosen from a load
 * case summary, every setter calls CheckFreeze before storing, and ToImmutable turns the builder
 * into a SteelParameters. It saves and loads itself through a versioned binary layout, and Read
 * must consume fields in exactly the order Write produced them, supplying defaults for fields that
 * older streams lack. It can also load from legacy XML, translating stored integer codes through
 * static lookup tables. The Fy override is applied separately, by rebuilding the member's material
 * in MakeDesignMaterial.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Linq;
using IXRARIX.Core.Interfaces;
using IXRARIX.Core.Licensing;
using IXRARIX.Core.Utility;
using IXRARIX.Data.Materials;
using IXRARIX.Data.Materials.Builders;
using static IXRARIX.Core.Utility.DoubleUtility;
using static IXRARIX.Core.Utility.Debugging;
using static IXRARIX.Core.Utility.XML;
using static IXRARIX.Design.Members.Steel.TorsionBC;
using static IXRARIX.Design.Members.Steel.SteelCodes;
using static IXRARIX.Design.Members.Steel.SeismicDuctility2010;

namespace IXRARIX.Design.Members.Steel
{
    using static ReadFile;
    public partial class SteelParameters
    {
        /// <summary>
        /// Adds the steel settings to the inherited builder state. The field list, Copy, Write,
        /// Read and ToImmutable all have to stay in step whenever a setting is added.
        /// </summary>
        public class Builder : ParametersBuilder
        {
            /// <summary>
            /// Maps the integer codes found in legacy XML to specifications. Only the listed keys
            /// are translated by this table.
            /// </summary>
            private static Dictionary<int, SteelCodes.Specification> mSpecificationMap
                = new Dictionary<int, SteelCodes.Specification>
                {
                    { 2, Specification.CSA2014_LRFD },
                    { 3, Specification.AISC2005_ASD   },
                    { 4, Specification.AISC2005_LRFD  },
                    { 5, Specification.AISC2010_ASD   },
                    { 6, Specification.AISC2010_LRFD  },
                };
            /// <summary>
            /// Translates the legacy integer torsion boundary conditions used for both the starting
            /// and the ending end of a member.
            /// </summary>
            private static Dictionary<int, TorsionBC> sTorsionBCMap
                = new Dictionary<int, TorsionBC>
                {
                    { 0, Pinned },
                    { 1, Fixed  },
                    { 2, Free   },
                };
            /// <summary>
            /// Translates legacy integer seismic ductility codes.
            /// </summary>
            private static Dictionary<int, SeismicDuctility2010> SeismicDuctilityMap
                = new Dictionary<int, SeismicDuctility2010>
                {
                    { 0, Not        },
                    { 1, Highly     },
                    { 2, Moderate   },
                };
            /// <summary>
            /// Translates the legacy integer concrete type into a concrete weight.
            /// </summary>
            private static Dictionary<int, ConcreteWeight> sConcreteWeightMap
                = new Dictionary<int, ConcreteWeight>
                {
                    { 0, ConcreteWeight.N150 },
                    { 1, ConcreteWeight.L120 },
                    { 2, ConcreteWeight.L115 },
                    { 3, ConcreteWeight.L110 },
                    { 4, ConcreteWeight.L105 },
                    { 5, ConcreteWeight.L100 },
                    { 6, ConcreteWeight.L095 },
                    { 7, ConcreteWeight.L090 },
                };
            /// <summary>
            /// Translates the legacy integer deck type.
            /// </summary>
            private static Dictionary<int, MetalDeck> sMetalDeckMap
                = new Dictionary<int, MetalDeck>
                {
                    { 0, MetalDeck.None          },
                    { 1, MetalDeck.Perpendicular },
                    { 2, MetalDeck.Parallel      },
                };
            /// <summary>
            /// Translates the legacy integer stud type.
            /// </summary>
            private static Dictionary<int, Stud> sStudMap
                = new Dictionary<int, Stud>
                {
                    { 0, Stud.C34 },
                    { 1, Stud.C45 },
                    { 2, Stud.C56 },
                    { 3, Stud.H12 },
                    { 4, Stud.H58 },
                    { 5, Stud.H34 },
                    { 6, Stud.H78 },
                };

            /// <summary>
            /// The code type is LRFD when the summary says LRFD design makes sense, otherwise ASD
            /// when that makes sense, and otherwise the library default. Every other setting starts
            /// unset or at its neutral value.
            /// </summary>
            public Builder(LoadCaseSummary summary)
            {
                // This check must come first because summary is dereferenced on the next line.
                AssertObject(summary, "Load case cannot be null");
                mCodeType = summary.LRFDDesignMakesSense ? DefaultLRFD
                            : summary.ASDDesignMakesSense ? DefaultASD : SteelCodes.Default;
                mSeismicCompact2005 = SeismicCompact2005.NoRequirements;
                mSeismicDuctileType = Not;
                // 1.0 is the smallest Ry that SteelParameters.IsValid accepts, so a new builder
                // yields valid parameters on that check.
                mMaterialRy = 1.0;
                mCheckConstrainedFTB = false;
                mCb = null;
                mFy = null;
                mHSStdes = null;
                mCompositeBeam = null;
                mTorsionParameters = AdvancedTorsionParameters.Default;
            }
            /// <summary>
            /// The base constructor copies the inherited state, and Copy then takes every steel
            /// field from the same source.
            /// </summary>
            public Builder(Builder other) : base(other)
            {
                Copy(other);
            }

            // ------------------------------------------------------------ //
                                        // INTERFACE //
            // ------------------------------------------------------------ //
            public override ParametersBuilder Clone() => new Builder(this);

            /// <summary>
            /// The name is recomputed from the current CodeType on each read, so it follows later
            /// changes to the code type.
            /// </summary>
            public override string SpecificationName => SteelCodes.Name(CodeType);

            public override MemberDesignType DesignType => MemberDesignType.Steel;

            private SteelCodes.Specification mCodeType;
            public SteelCodes.Specification CodeType
            {
                get { return mCodeType; }
                set
                {
                    // CheckFreeze runs before the value is stored; the same pattern holds for
                    // every setter in this builder.
                    CheckFreeze();
                    mCodeType = value;
                }
            }
            // ------------------------------------------------------------ //
            public override bool HasOverrides => base.HasOverrides || Fy.HasValue
                                                 || TorsionParameters.PerformAdvancedTorsion;
            // ------------------------------------------------------------ //
            private SeismicCompact2005 mSeismicCompact2005;
            public SeismicDuctility2010 SeismicDuctileType
            {
                get { return mSeismicDuctileType; }
                set
                {
                    CheckFreeze();
                    mSeismicDuctileType = value;
                }
            }
            public double MaterialRy
            {
                get { return mMaterialRy; }
                set
                {
                    CheckFreeze();
                    mMaterialRy = value;
                }
            }
            private SeismicDuctility2010 mSeismicDuctileType;
            public bool CheckConstrainedFTB
            {
                get { return mCheckConstrainedFTB; }
                set
                {
                    CheckFreeze();
                    mCheckConstrainedFTB = value;
                }
            }
            private double mMaterialRy;
            // ------------------------------------------------------------ //
            private bool mCheckConstrainedFTB;
            public SeismicCompact2005 SeismicCompact2005
            {
                get { return mSeismicCompact2005; }
                set
                {
                    CheckFreeze();
                    mSeismicCompact2005 = value;
                }
            }
            // ------------------------------------------------------------ //
            public double? Cb
            {
                get { return mCb; }
                set
                {
                    CheckFreeze();
                    mCb = value;
                }
            }
            private double? mCb;
            private double? mFy;
            /// <summary>
            /// Null keeps the material's own yield stress. A value makes HasOverrides true and
            /// replaces the material's Fy in MakeDesignMaterial.
            /// </summary>
            public double? Fy
            {
                get { return mFy; }
                set
                {
                    CheckFreeze();
                    mFy = value;
                }
            }
            private double? mHSStdes;
            // ------------------------------------------------------------ //
            public double? HSStdes
            {
                get { return mHSStdes; }
                set
                {
                    CheckFreeze();
                    mHSStdes = value;
                }
            }
            /// <summary>
            /// When its PerformAdvancedTorsion flag is set, HasOverrides becomes true and IsValid
            /// requires the advanced licence level.
            /// </summary>
            public AdvancedTorsionParameters TorsionParameters
            {
                get { return mTorsionParameters; }
                set
                {
                    CheckFreeze();
                    mTorsionParameters = value;
                }
            }
            private CompositeBeamParameters mCompositeBeam;
            // ------------------------------------------------------------ //
            public CompositeBeamParameters CompositeBeamParameters
            {
                get { return mCompositeBeam; }
                set
                {
                    CheckFreeze();
                    mCompositeBeam = value;
                }
            }
            private AdvancedTorsionParameters mTorsionParameters;
            // ------------------------------------------------------------ //
            public override void Write(BinaryWriter stream)
            {
                // The same version number is written first and last. This lets Read confirm
                // through DoubleCheckVersion that it consumed exactly the fields written in
                // between.
                int Version = 20180329;
                stream.Write(Version);
                base.Write(stream);
                // Enums are stored as 16-bit integers, and Read casts each one back from ReadInt16
                // in the same position.
                stream.Write((short)mCodeType);
                // WriteNull and ReadNullDouble pair up, so an unset override comes back as null.
                WriteNull(mCb, stream);
                WriteNull(mFy, stream);
                WriteNull(mHSStdes, stream);
                // The composite block is written through the callback, and ReadNull on the read
                // side rebuilds it with the CompositeBeamParameters stream constructor.
                WriteNull(mCompositeBeam, () => mCompositeBeam.Write(stream), stream);
                mTorsionParameters.Write(stream);
                stream.Write((short)mSeismicCompact2005);
                stream.Write((short)mSeismicDuctileType);
                stream.Write(mMaterialRy);
                stream.Write(mCheckConstrainedFTB);
                stream.Write(Version);

            }
            public override void Read(BinaryReader stream, IReadReference project)
            {
                // CheckVersion returns the stream's version, and the branches below use it to
                // default or skip fields whose presence depends on that version.
                int version = CheckVersion(stream, "Builder", 20180329);
                base.Read(stream, project);
                short Code = stream.ReadInt16();
                // A stored code outside the known range, such as -1 or any value at or past
                // Specifications.Count, falls back to DefaultLRFD instead of becoming an undefined
                // enum value.
                mCodeType = Code >= 0 && Code < SteelCodes.Specifications.Count ?
                                (Specification)Code : DefaultLRFD;
                mCb = ReadNullDouble(stream);
                mFy = ReadNullDouble(stream);
                // Streams below this version carry no HSS thickness field, so the override stays
                // unset and nothing is read.
                mHSStdes = version >= 20180306 ? ReadNullDouble(stream) : null;
                mCompositeBeam = ReadNull(() => new CompositeBeamParameters(stream, project), stream);
                mTorsionParameters = new AdvancedTorsionParameters(stream);
                mSeismicCompact2005 = (SeismicCompact2005)stream.ReadInt16();
                // Streams below this version hold an extra 16-bit value at this position. It is
                // read and discarded so the ductility type and later fields stay aligned.
                if (version < 20180306) stream.ReadInt16();
                mSeismicDuctileType = (SeismicDuctility2010)stream.ReadInt16();
                // Ry defaults to 1.0 and the constrained-flange flag defaults to false when the
                // stream version predates them.
                mMaterialRy = version >= 20180315 ? stream.ReadDouble() : 1.0;
                mCheckConstrainedFTB = version >= 20180329 ? stream.ReadBoolean() : false;
                // Compares the trailing version with the one read at the start.
                DoubleCheckVersion(stream, version);
            }
            public override void Read(XElement xSteelDesignParameters, IReadReference project)
            {
                    // The inherited settings are read from the same element before the
                    // steel-specific ones.
                    base.Read(xSteelDesignParameters, project);
                    // The legacy integer code is translated through mSpecificationMap.
                    mCodeType = MapLegacyEnum(xSteelDesignParameters, "Code", mSpecificationMap);
                    // Each override value is parsed only when its matching Override flag is true;
                    // otherwise the override stays null.
                    mCb  = ParseBool(xSteelDesignParameters, "OverrideCb") ? ParseDouble(xSteelDesignParameters, "Cb") : null;
                    mFy  = ParseBool(xSteelDesignParameters, "OverrideFy") ? ParseDouble(xSteelDesignParameters, "Fy") : null;
                    // This path never sets an HSS thickness, Ry or constrained-flange option, so
                    // they take their neutral defaults here and below.
                    mHSStdes = null;
                    mSeismicDuctileType = MapLegacyEnum(xSteelDesignParameters, "SeismicDuctileType", SeismicDuctilityMap);
                    // The legacy flags collapse into one value: without NeedsSeismicCompact2005
                    // the result is NoRequirements, otherwise SpecialMomentFrame wins over
                    // BucklingRestBracedFrame, and when neither is set it becomes OtherSystem.
                    mSeismicCompact2005 = ParseBool(xSteelDesignParameters, "NeedsSeismicCompact2005") ?
                                                                ParseBool(xSteelDesignParameters, "IsSpecialMomentFrame") ?
                                                                SeismicCompact2005.SpecialMomentFrame : ParseBool(xSteelDesignParameters, "IsBucklingRestBracedFrame") ?
                                                                SeismicCompact2005.BucklingRestBracedFrame : SeismicCompact2005.OtherSystem : SeismicCompact2005.NoRequirements;
                    // The value 1.0 matches the constructor default and the minimum accepted by
                    // SteelParameters.IsValid.
                    mMaterialRy = 1.0;
                    mCheckConstrainedFTB = false;
                    // Torsion settings are read from attributes of the main element rather than a
                    // child element.
                    mTorsionParameters = ReadAdvancedTorsionParameters(xSteelDesignParameters);
                    // Composite settings live in a child element and are built only when its
                    // IsCompositeBeam flag is true; otherwise the builder has no composite
                    // parameters.
                    XElement xComposite = xSteelDesignParameters.Element("CompositeBeamParameters");
                    mCompositeBeam = ParseBool(xComposite, "IsCompositeBeam") ?

                        ReadCompositeBeamParameters(xComposite, project) : null;
            }
            // ------------------------------------------------------------ //
            private static CompositeBeamParameters ReadCompositeBeamParameters(XElement xCompositeParameters, IReadReference project)
            {
                // A warning is raised on the project for each composite beam read this way,
                // because the stud settings are rebuilt from StudParameters.Default plus the
                // legacy fields.
                project.SetWarning("Composite beam design parameters (e.g. stud layout) has changed significantly. Design groups have been maintained, but stud parameters should be reviewed in the Design View tab.");
                // Each With call applies one legacy field to the defaults, and the stud type is
                // translated through sStudMap.
                StudParameters studs = StudParameters.Default
                    .WithEMidHt(ParseDouble(xCompositeParameters, "StudEMidHt"))
                    .WithFu(    ParseDouble(xCompositeParameters,     "StudFu"))
                    .WithLength(ParseDouble(xCompositeParameters, "StudLength"))
                    .WithNr(       ParseInt(xCompositeParameters,     "StudNr"))
                    .WithType(MapLegacyEnum(xCompositeParameters,   "StudType", sStudMap));
                // An IsShored flag of true gives Shored; false always gives Unshored_Approximate,
                // the only unshored type this path produces.
                return CompositeBeamParameters.Default
                    .WithBeamSpacing(ParseDouble(xCompositeParameters, "BeamSpacing"))
                    .WithDeckRibHeight(ParseDouble(xCompositeParameters, "DeckRibHeight"))
                    .WithDeckRibWidth(ParseDouble(xCompositeParameters, "DeckRibWidth"))
                    .WithDeckType(MapLegacyEnum(xCompositeParameters, "DeckType", sMetalDeckMap))
                    .WithEdgeDistance(ParseDouble(xCompositeParameters, "EdgeDistance"))
                    .WithFc(ParseDouble(xCompositeParameters, "Fc"))
                    .WithConstructionType(ParseBool(xCompositeParameters, "IsShored") ? CompositeConstructionType.Shored
                                                                                        : CompositeConstructionType.Unshored_Approximate)
                    .WithIsSpandrel(ParseBool(xCompositeParameters, "IsSpandrel"))
                    .WithSlabThickness(ParseDouble(xCompositeParameters, "SlabThickness"))
                    .WithStuds(studs)
                    .WithConcreteWeight(MapLegacyEnum(xCompositeParameters, "ConcreteType", sConcreteWeightMap));
            }
            /// <summary>
            /// Both boundary conditions use sTorsionBCMap, and the advanced check flag is taken
            /// directly as a boolean.
            /// </summary>
            private static AdvancedTorsionParameters ReadAdvancedTorsionParameters(XElement xSteelDesignParameters)
            {
                return AdvancedTorsionParameters.Default
                    .WithAdvancedTorsionCheck(ParseBool(xSteelDesignParameters, "AdvancedTorsionCheck"))
                    .WithStartBC(MapLegacyEnum(xSteelDesignParameters, "StartingTorsionBC", sTorsionBCMap))
                    .WithEndBC(MapLegacyEnum(xSteelDesignParameters, "EndingTorsionBC", sTorsionBCMap));
            }
            // ------------------------------------------------------------ //
            public override string IsValid()
            {
                // These are lifted comparisons, so a null Fy or t_des passes. Only a set value of
                // zero or less fails.
                if (mFy <= 0)
                    return "Fy must be positive.";
                if (mHSStdes <= 0)
                    return "HSS t_des must be greater than zero";
                // Advanced torsion is rejected only when it is requested and the licence lacks the
                // advanced level. An unlicensed builder passes as long as advanced torsion stays
                // off.
                if (!LicenseeInformation.VAHasAdvanced && TorsionParameters.PerformAdvancedTorsion)
                    return "VA Product level does not support Advanced Torsion Checks. Consider upgrading your Product Level.";
                // The base check runs only after all the steel checks pass.
                return base.IsValid();
            }
            /// <summary>
            /// Assigns every steel field in turn; the inherited fields are handled by the base copy
            /// constructor.
            /// </summary>
            public void Copy(Builder toCopy)
            {
                mCodeType = toCopy.mCodeType;
                mCb = toCopy.mCb;
                mFy = toCopy.mFy;
                mHSStdes = toCopy.mHSStdes;
                mCompositeBeam = toCopy.mCompositeBeam;
                mTorsionParameters = toCopy.mTorsionParameters;
                mSeismicCompact2005 = toCopy.mSeismicCompact2005;
                mSeismicDuctileType = toCopy.mSeismicDuctileType;
                mMaterialRy = toCopy.mMaterialRy;
                mCheckConstrainedFTB = toCopy.mCheckConstrainedFTB;

            }
            // ------------------------------------------------------------ //
            public override Material MakeDesignMaterial(Material current)
            {
                // An as-cast yields null for a builder that is not a SteelBuilder, and the assert
                // then rejects it.
                SteelBuilder asSteel = current.ToBuilder() as SteelBuilder;
                AssertObject(asSteel, "wrong material sent to steel parameters");
                // Without an Fy override, the material is rebuilt with its original values.
                if (Fy.HasValue)
                {
                    asSteel.Fy = Fy.Value;
                }
                return asSteel.ToSteel();
            }
            // ------------------------------------------------------------ //
            public override DesignParameters ToImmutable() => new SteelParameters(
                    UnitySuccessLimit, UseSeismicOverstrength, LiveLoadReduction, StrongLimit, WeakLimit, SizeConstraints,
                    CodeType, Cb, HSStdes, TorsionParameters, SeismicDuctileType, MaterialRy,
                    CheckConstrainedFTB, SeismicCompact2005, CompositeBeamParameters, CheckLevel
                );

            /// <summary>
            /// The live-load reduction values are passed straight to the UI object together with
            /// this builder.
            /// </summary>
            public override UIDesignParameters MakeUIObject(IEnumerable<double> LLReductions) => new UISteelParameters(this, LLReductions);
        }
    }
}
