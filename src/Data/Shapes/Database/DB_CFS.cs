/*
 * Holds a cold-formed steel section as an immutable set of arc chains plus fixed section
 * properties, and sorts those chains into outlines and holes only when they are first asked for.
 * The constructor copies the input chains and passes the properties to the base with the fixed
 * material. It then sets up a thread-safe lazy Geometry, validates, and throws on the first error.
 * Hole and outline queries read that lazily built Geometry, while Depth, Width and validation read
 * the raw chains directly.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.ComponentModel;
using System.Linq;
using Newtonsoft.Json;
using IXRARIX.Data.Shapes.Database.Builders;
using IXRARIX.Core.Geometry;
using IXRARIX.Core.Interfaces;
using IXRARIX.Core.Utility;

namespace IXRARIX.Data.Shapes.Database
{
	[DisplayName("Cold Formed Steel")]
	public class DB_CFS : DB_Base, IColdFormedShape, IAnalysisBlob
	{
		public const string DefaultCFSMaterial = "ASTM A653 Grade 33";

		public static DB_CFS Default { get { return mDefault.Value; } }

		public override DB_BaseBuilder ToBuilder()
		{
			return new DB_CFSBuilder(this);
		}

		/// <summary>
		/// One inner list per closed chain, in input order; Geometry later classifies each chain as
		/// an outline or a hole.
		/// </summary>
		private readonly ImmutableList<ImmutableList<Arc2D>> mTotalGeometry;

		public string CFSPath { get { return _cfsPath; } }

		/// <summary>
		/// Both come from the bounding box of each arc's start, mid and end points, recomputed on
		/// every access; only those three points per arc are measured, not the full curve.
		/// </summary>
		public double Depth => Points.Bounds().Height();
		public double Width => Points.Bounds().Width();

		/// <summary>
		/// Reading either count builds the lazy Geometry on the first call.
		/// </summary>
		public override int Holes => mGeometry.Value.HolePolygons.Count;
		public override int Outlines => mGeometry.Value.OutlinePolygons.Count;

		/// <summary>
		/// partNumber indexes the hole list and must lie from 0 to Holes - 1; any other index
		/// throws.
		/// </summary>
		public override IEnumerable<IArc2D> Hole(int partNumber)
		{
			return mGeometry.Value.Holes[partNumber];
		}

		public override IPolygon3D HolePolygon(int partNumber)
		{
			return mGeometry.Value.HolePolygons[partNumber];
		}

		public override IEnumerable<IArc2D> Outline(int partNumber)
		{
			return mGeometry.Value.Outlines[partNumber];
		}

		public override IPolygon3D OutlinePolygon(int partNumber)
		{
			return mGeometry.Value.OutlinePolygons[partNumber];
		}

		public IEnumerable<IEnumerable<IArc2D>> TotalGeometry => mTotalGeometry;

		private Lazy<Geometry> LazyGeometry()
		{
			// Passing true makes the lazy value thread-safe, so concurrent first reads build
			// Geometry once.
			return new Lazy<Geometry>(() => new Geometry(mTotalGeometry), true);
		}

		private static ImmutableList<ImmutableList<Arc2D>> BuildGeometry(IEnumerable<IEnumerable<IArc2D>> geometry)
		{
			return geometry.Select(part => part.Select(a => new Arc2D(a)).ToImmutableList()).ToImmutableList();
		}

		private IEnumerable<IPoint3D> Points => mTotalGeometry.SelectMany(a => a).SelectMany(ArcPoints);

		private static IEnumerable<IPoint3D> ArcPoints(IArc2D arc)
		{
			return MoreLinq.Enumerate<IPoint3D>(new IPoint3D[] { arc.StartPoint, arc.MidPoint, arc.EndPoint });
		}

		private static readonly Lazy<DB_CFS> mDefault;

		static DB_CFS()
		{
			mDefault = new Lazy<DB_CFS>(() => new DB_CFSBuilder().ToCFS().Item);
		}

		private readonly string _cfsPath;

		public DB_CFS(string name, bool isCustom, string database, string dbCategory, string cfsPath, double area, double i1, double i2, double j,
			double s1Plus, double s1Minus, double s2Plus, double s2Minus, double principalAngle, IEnumerable<IEnumerable<IArc2D>> geometry)
			: base(name, isCustom, database, dbCategory, DefaultCFSMaterial, area, i1, i2, j, principalAngle, null, s1Plus, s1Minus, s2Plus, s2Minus, 0, 0)
		{
			// mTotalGeometry must be assigned before IsValid runs, because the geometry rule reads
			// it; mGeometry is only prepared here, not built.
			_cfsPath = cfsPath;
			mTotalGeometry = BuildGeometry(geometry);
			mGeometry = LazyGeometry();

			string error = IsValid();
			if (error != null)
				throw new IXRARIXException(error);
		}

		/// <summary>
		/// Returns the first failing rule's message, or null when every rule passes; base rules are
		/// checked first. The geometry rule passes if any chain has an arc, even when other chains
		/// are empty.
		/// </summary>
		public override string IsValid()
		{
			var validResult = base.IsValid();
			if (!string.IsNullOrEmpty(validResult)) return validResult;

			if (string.IsNullOrWhiteSpace(CFSPath)) return "CFS path must be defined.";
			if (S1Plus <= 0) return "S1Plus must be positive";
			if (S1Minus <= 0) return "S1Minus must be positive";
			if (S2Plus <= 0) return "S2Plus must be positive";
			if (S2Minus <= 0) return "S2Minus must be positive";

			if (!mTotalGeometry.SelectMany(t => t).Any())
				return "CFS Shape must contain geometry.";

			return null;
		}

		private readonly Lazy<Geometry> mGeometry;

		/// <summary>
		/// Example: chains outer, hole and an island drawn inside the hole. GetHoles over all three
		/// gives hole and island; over those two it gives island. So outlines are [outer], holes
		/// are [hole], and island lands in neither list.
		/// </summary>
		private class Geometry
		{
			private readonly ImmutableList<ImmutableList<Arc2D>> mOutlines;
			private readonly ImmutableList<ImmutableList<Arc2D>> mHoles;

			private readonly ImmutableList<IPolygon3D> mOutlinePolygons;
			private readonly ImmutableList<IPolygon3D> mHolePolygons;

			public ImmutableList<ImmutableList<Arc2D>> Outlines => mOutlines;
			public ImmutableList<ImmutableList<Arc2D>> Holes => mHoles;

			public ImmutableList<IPolygon3D> OutlinePolygons => mOutlinePolygons;
			public ImmutableList<IPolygon3D> HolePolygons => mHolePolygons;

			public Geometry(ImmutableList<ImmutableList<Arc2D>> totalPart)
			{
				// Each chain becomes a polygon boundary once, and every containment test reuses
				// it.
				var internalGeometries = totalPart.Select(t => new InternalGeometry(t)).ToImmutableList();

				var holes = GetHoles(internalGeometries);
				var nonholes = internalGeometries.Except(holes).ToImmutableList();

				//remove holes contained in other holes - they don't exist in the CFS shapes, but this allows us to grab one attribute.
				var trueHoles = RemoveNestedHoles(holes);

				mOutlines = nonholes.Select(o => o.Chain).ToImmutableList();
				mOutlinePolygons = nonholes.Select(o => o.Boundary).ToImmutableList();

				mHoles = trueHoles.Select(o => o.Chain).ToImmutableList();
				mHolePolygons = trueHoles.Select(o => o.Boundary).ToImmutableList();
			}

			/// <summary>
			/// SelfCompare applies Contained to the list's elements; non-null results are chains
			/// lying inside another chain, and Distinct keeps a chain nested in several others only
			/// once.
			/// </summary>
			private static List<InternalGeometry> GetHoles(IReadOnlyList<InternalGeometry> totalPart)
			{
				return totalPart.SelfCompare(Contained).Where(g => g != null).Distinct().ToList();
			}

			private static List<InternalGeometry> RemoveNestedHoles(IReadOnlyList<InternalGeometry> allholes)
			{
				var holes = GetHoles(allholes);
				return allholes.Except(holes).ToList();
			}

			/// <summary>
			/// Returns whichever chain lies inside the other, or null when neither contains the
			/// other.
			/// </summary>
			private static InternalGeometry Contained(InternalGeometry a, InternalGeometry b)
			{
				if (Contains(a, b)) return b;
				if (Contains(b, a)) return a;
				return null;
			}

			private static bool Contains(InternalGeometry outside, InternalGeometry inside)
			{
				return outside.Boundary.IsPolygonContained(inside.Boundary, true);
			}

			private class InternalGeometry
			{
				private readonly ImmutableList<Arc2D> mChain;
				private readonly IPolygon3D mBoundary;

				public ImmutableList<Arc2D> Chain => mChain;
				public IPolygon3D Boundary => mBoundary;

				public InternalGeometry(ImmutableList<Arc2D> chain)
				{
					mChain = chain;
					mBoundary = new Polygon3D(chain);
				}
			}
		}
	}
}
