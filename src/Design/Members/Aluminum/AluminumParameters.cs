/*
 * Holds immutable aluminum design settings and the mutable Builder that edits, copies, saves and
 * loads them. The Builder starts from a level chosen from the load cases and keeps the material
 * stress overrides. It writes both after the base settings in a versioned binary block, and
 * MakeDesignMaterial applies the overrides to a rebuilt material. WithLevel and WithSize copy
 * every other setting into a new instance.
 */
using System.Collections.Generic;
using System.IO;
using IXRARIX.Core.Interfaces;
using IXRARIX.Core.Utility;
using IXRARIX.Data.Materials;
using IXRARIX.Data.Materials.Builders;
using IXRARIX.Data.Shapes;

namespace IXRARIX.Design.Members.Aluminum
{
	/// <summary>
	/// Immutable parameters for aluminum member design to the Aluminum Design Manual 2020, at the
	/// allowable (ASD) or strength (LRFD) level. The material overrides stay with the Builder and
	/// act only through its design material.
	/// </summary>
	public sealed class AluminumParameters : DesignParameters
	{
		public AluminumParameters(double unitySuccessLimit, SpecificationLevel specLevel, bool useSeismicOverstrength, double? liveLoadReduction,
			DeflectionLimit strong, DeflectionLimit weak, SizeConstraint sizeLimits, CheckLevel checkLevel)
			: base(unitySuccessLimit, specLevel, useSeismicOverstrength, liveLoadReduction, strong, weak, sizeLimits, checkLevel)
		{
		}

		public override DesignParameters WithLevel(CheckLevel level)
		{
			return new AluminumParameters(UnitySuccessLimit, SpecLevel, UseSeismicOverstrength, LiveLoadReduction, StrongDeflectionLimit, WeakDeflectionLimit, SizeConstraints, level);
		}

		public override DesignParameters WithSize(SizeConstraint constraint)
		{
			return new AluminumParameters(UnitySuccessLimit, SpecLevel, UseSeismicOverstrength, LiveLoadReduction, StrongDeflectionLimit, WeakDeflectionLimit, constraint, CheckLevel);
		}

		public override string Validate(ISection shape)
		{
			return AluminumShape.ValidateShape(shape);
		}

		public override string Validate(Material material)
		{
			return Validate<IAluminum>(material, "aluminum");
		}

		public override bool Equals(object obj)
		{
			return Equals(obj as AluminumParameters);
		}

		public override int GetHashCode()
		{
			// The hash uses only the spec level, so parameters that differ in other settings share
			// a hash; Equals decides equality.
			return (int)SpecLevel;
		}

		public bool Equals(AluminumParameters other)
		{
			// A non-aluminum object reaches here as null through the as cast, so it is never
			// equal.
			return other != null && base.Equals(other);
		}

		public class Builder : ParametersBuilder
		{
			/// <summary>
			/// Written before and after the payload and checked when reading, so a stream laid out
			/// differently is told apart by this value.
			/// </summary>
			private const int CLASS_VERSION = 20201001;

			/// <summary>
			/// One shared set of all-null overrides, which HasOverrides counts as none. Sharing it
			/// works because the object cannot change.
			/// </summary>
			private static readonly AluminumMaterialOverrides NoOverrides = new AluminumMaterialOverrides(null, null, null, null, null, null, null, null);

			private SpecificationLevel mSpecLevel;
			private AluminumMaterialOverrides mMaterialOverrides;

			public Builder(LoadCaseSummary summary)
			{
				Debugging.AssertObject(summary, "Load case cannot be null");

				// Strength (LRFD) is the default. Allowable is chosen only when the load cases
				// suit ASD and not LRFD, so when both or neither make sense the level stays
				// Strength.
				mSpecLevel = SpecificationLevel.Strength;

				if (!summary.LRFDDesignMakesSense && summary.ASDDesignMakesSense)
				{
					mSpecLevel = SpecificationLevel.Allowable;
				}

				mMaterialOverrides = NoOverrides;
			}

			public Builder(Builder toCopy)
				: base(toCopy)
			{
				mSpecLevel = toCopy.mSpecLevel;
				// Sharing the reference is enough because the overrides object never changes.
				mMaterialOverrides = toCopy.mMaterialOverrides;
			}

			public override ParametersBuilder Clone()
			{
				return new Builder(this);
			}

			public override string SpecificationName
			{
				get { return mSpecLevel == SpecificationLevel.Allowable ? "ADM 2020 ASD" : "ADM 2020 LRFD"; }
			}

			public override MemberDesignType DesignType
			{
				get { return MemberDesignType.Aluminum; }
			}

			public SpecificationLevel Specification
			{
				get { return mSpecLevel; }
				set { CheckFreeze(); mSpecLevel = value; }
			}

			public AluminumMaterialOverrides MaterialOverrides
			{
				get { return mMaterialOverrides; }
				set
				{
					CheckFreeze();
					// Null is refused because HasOverrides, Write and MakeDesignMaterial read the
					// properties with no null check; to clear every override, set an all-null
					// object.
					Debugging.AssertObject(value, "don't set MaterialOverrides to null");
					mMaterialOverrides = value;
				}
			}

			public override bool HasOverrides
			{
				get
				{
					// True if the base settings or any single stress is overridden; setting only
					// FcyWeld is enough.
					return base.HasOverrides
						|| mMaterialOverrides.Ftu.HasValue || mMaterialOverrides.Fty.HasValue
						|| mMaterialOverrides.Fcy.HasValue || mMaterialOverrides.Fsu.HasValue
						|| mMaterialOverrides.FtuWeld.HasValue || mMaterialOverrides.FtyWeld.HasValue
						|| mMaterialOverrides.FcyWeld.HasValue || mMaterialOverrides.FsuWeld.HasValue;
				}
			}

			/// <summary>
			/// The version goes before and after the payload so Read can detect a misaligned
			/// stream. The field order here must match Read exactly.
			/// </summary>
			public override void Write(BinaryWriter stream)
			{
				stream.Write(CLASS_VERSION);

				base.Write(stream);
				// Stored as a short, matching ReadInt16 in Read.
				stream.Write((short)mSpecLevel);
				// The eight stresses go in constructor order, and each WriteNull must pair one for
				// one with a ReadNullDouble in Read.
				ReadFile.WriteNull(mMaterialOverrides.Ftu, stream);
				ReadFile.WriteNull(mMaterialOverrides.Fty, stream);
				ReadFile.WriteNull(mMaterialOverrides.Fcy, stream);
				ReadFile.WriteNull(mMaterialOverrides.Fsu, stream);
				ReadFile.WriteNull(mMaterialOverrides.FtuWeld, stream);
				ReadFile.WriteNull(mMaterialOverrides.FtyWeld, stream);
				ReadFile.WriteNull(mMaterialOverrides.FcyWeld, stream);
				ReadFile.WriteNull(mMaterialOverrides.FsuWeld, stream);

				stream.Write(CLASS_VERSION);
			}

			public override void Read(BinaryReader stream, IReadReference project)
			{
				// The leading version is read and returned for the check at the end.
				int version = ReadFile.CheckVersion(stream, "AluminumParameters.Builder", CLASS_VERSION);

				base.Read(stream, project);

				mSpecLevel = (SpecificationLevel)stream.ReadInt16();
				// C# evaluates arguments left to right, so the eight reads fill Ftu through
				// FsuWeld in the order Write wrote them.
				mMaterialOverrides = new AluminumMaterialOverrides(
					ReadFile.ReadNullDouble(stream), ReadFile.ReadNullDouble(stream), ReadFile.ReadNullDouble(stream), ReadFile.ReadNullDouble(stream),
					ReadFile.ReadNullDouble(stream), ReadFile.ReadNullDouble(stream), ReadFile.ReadNullDouble(stream), ReadFile.ReadNullDouble(stream));

				ReadFile.DoubleCheckVersion(stream, version);
			}

			/// <summary>
			/// Each stress that is overridden replaces the material's own; without overrides the
			/// material is rebuilt unchanged.
			/// </summary>
			public override Material MakeDesignMaterial(Material current)
			{
				AluminumBuilder asAluminum = current.ToBuilder() as AluminumBuilder;
				// The as cast gives null for a non-aluminum material, and the assertion reports
				// it.
				Debugging.AssertObject(asAluminum, "wrong material sent to aluminum parameters");

				// The ?? operator keeps the material's value wherever the override is null. With
				// only Fty overridden, Fty alone changes and the other seven stay as the material
				// had them.
				asAluminum.Ftu = mMaterialOverrides.Ftu ?? asAluminum.Ftu;
				asAluminum.Fty = mMaterialOverrides.Fty ?? asAluminum.Fty;
				asAluminum.Fcy = mMaterialOverrides.Fcy ?? asAluminum.Fcy;
				asAluminum.Fsu = mMaterialOverrides.Fsu ?? asAluminum.Fsu;
				asAluminum.Ftuw = mMaterialOverrides.FtuWeld ?? asAluminum.Ftuw;
				asAluminum.Ftyw = mMaterialOverrides.FtyWeld ?? asAluminum.Ftyw;
				asAluminum.Fcyw = mMaterialOverrides.FcyWeld ?? asAluminum.Fcyw;
				asAluminum.Fsuw = mMaterialOverrides.FsuWeld ?? asAluminum.Fsuw;
				return asAluminum.ToAluminum();
			}

			public override DesignParameters ToImmutable()
			{
				// Takes the base builder's settings plus the current level.
				return new AluminumParameters(UnitySuccessLimit, mSpecLevel, UseSeismicOverstrength, LiveLoadReduction, StrongLimit, WeakLimit, SizeConstraints, CheckLevel);
			}

			public override UIDesignParameters MakeUIObject(IEnumerable<double> LLReductions)
			{
				return new UIAluminumParameters(this, LLReductions);
			}
		}
	}
}
