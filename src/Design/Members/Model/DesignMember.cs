/*
 * Holds an immutable description of one structural member for design: its material, section,
 * optional taper, bracing, K-factors, framing and analysis demands. Changes are made by building
 * modified copies, not by mutating. The constructor checks its inputs through Debugging assertions
 * and stores the demands as an immutable array. CacheEquals decides whether two members can share
 * cached results, using EqualSection for shapes and MemberDemands.Comparer for the demand lists.
 */
using IXRARIX.Core.Engineering;
using IXRARIX.Core.Engineering.Results;
using IXRARIX.Core.Utility;
using IXRARIX.Data.Materials;
using IXRARIX.Data.Shapes;
using IXRARIX.Data.Shapes.Database;
using IXRARIX.Design.Members.KFactors;
using System.Linq;

using Res = IXRARIX.Design.Members.Results;
using Core = IXRARIX.Core.Engineering.Results;
using System.Collections.Generic;
using System.Collections.Immutable;

namespace IXRARIX.Design.Members.Model
{
	public sealed class DesignMember
	{
		private readonly IDesignTaper mTaper;
		/// <summary>
		/// material.IsValid() returns null when the material is valid, and otherwise a message that
		/// is appended to the assertion text. Length must be strictly positive.
		/// </summary>
		public DesignMember(int id, Material material, ISection section, double length, IDesignTaper taper, Bracing bracing, KPair kFactors, Framing framing, IEnumerable<MemberDemands> results) {
			Debugging.AssertObject(material, "material sent to DesignMember");

			var valid = material.IsValid();
			Debugging.AssertCondition(valid is null, "Bad material sent to DesignMember: " + valid);

			Debugging.AssertObject(section, "section sent to DesignMember");
			Debugging.AssertObject(bracing, "bracing sent to DesignMember");
			Debugging.AssertObject(kFactors, "kfactors sent to DesignMember");
			Debugging.AssertObject(results, "results sent to DesignMember");
			Debugging.AssertCondition(length > 0, "zero length DesignMember");
			this.ID = id;
			this.Material = material;
			this.Section = section.CloneIfMutable();
			this.Length = length;
			this.mTaper = taper?.Clone();
			this.Bracing = bracing;
			this.KFactors = kFactors;
			this.Framing = framing;
			// ToImmutableArray snapshots the demands, so later changes to the caller's sequence do
			// not reach AnalysisResults.
			this.AnalysisResults = results.ToImmutableArray();
		}

		public int ID { get; }
		public Material Material { get; }
		public ISection Section { get; }

		public bool IsTapered => mTaper != null;
		/// <summary>
		/// A tapered member asks its taper for the shape at the given offset. Otherwise Section
		/// applies at every offset along the length.
		/// </summary>
		public ISection SectionAtOffset(double offset) => mTaper == null ? Section : mTaper.TaperedShape(offset);

		public Bracing Bracing { get; }
		public KPair KFactors { get; }
		public Framing Framing { get; }

		public IReadOnlyList<MemberDemands> AnalysisResults { get; }
		public double Length { get; }

		/// <summary>
		/// Keeps every other input, including the taper and the demands. The demands are not
		/// rescaled for the new section here; MemberDemands.WithDeflectionScales does that
		/// separately.
		/// </summary>
		public DesignMember WithSection(ISection section) {
			return new DesignMember(ID, Material, section, Length, mTaper, Bracing, KFactors, Framing, AnalysisResults);
		}

		public DesignMember WithResults(IEnumerable<MemberDemands> results) {
			return new DesignMember(ID, Material, Section, Length, mTaper, Bracing, KFactors, Framing, results);
		}

		/// <summary>
		/// If either member is tapered the result is false, so a tapered member never matches a
		/// cached entry. The demand lists must match in count and order. other must not be null,
		/// because other.ID is read first.
		/// </summary>
		public bool CacheEquals(DesignMember other) {
			return ID == other.ID &&
				Material.IsSameMaterial(other.Material) &&
				EqualSection(Section, other.Section) &&
				IsTapered == false && other.IsTapered == false &&
				Bracing == other.Bracing &&
				KFactors == other.KFactors &&
				Framing == other.Framing &&
				AnalysisResults.SequenceEqual(other.AnalysisResults, MemberDemands.Comparer) &&
				DoubleUtility.Equals(Length, other.Length);
		}

		/// <summary>
		/// Two database shapes match on Path alone. Any other pair, including one database shape
		/// with one that is not, falls back to IsSameShape.
		/// </summary>
		private static bool EqualSection(ISection a, ISection b) {
			if (ReferenceEquals(a, b)) return true;
			if (a is null || b is null) return false;

			if (a is DB_Base shapeA && b is DB_Base shapeB)
				return shapeA.Path == shapeB.Path;

			return a.IsSameShape(b);
		}
	}
}
