/*
 * Describes a section search drawn from shape database categories: a custom flag, a database name,
 * one or more category names and a size constraint. Each category becomes a database path, and
 * both IsValid and Options resolve those paths through the shared shape database. As a result,
 * validity and the listed shapes rest on the same lookups. Instances write a versioned binary
 * record and can be read back from the current layout or from an older single-path layout.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.IO;
using System.Linq;
using System.Threading;
using IXRARIX.Core.Interfaces;
using IXRARIX.Core.Utility;
using IXRARIX.Data.Shapes;
using IXRARIX.Data.Shapes.Database;

namespace IXRARIX.Design.Members
{
	public class DatabaseSearchParameters : ISectionSearchParameters
	{
		/// <summary>
		/// Written at both the start and the end of every record; the leading value read back
		/// chooses which layout the reader expects.
		/// </summary>
		private const int VERSION = 20190314;

		private readonly bool isCustom;
		private readonly string database;
		private readonly IReadOnlyList<string> categories;
		private readonly SizeConstraint constraint;

		public bool IsCustom => isCustom;
		public string Database => database;
		public IReadOnlyList<string> Categories => categories;
		public SizeConstraint SizeConstraintOverride => constraint;

		public DatabaseSearchParameters(bool isCustom,
		                                string database,
		                                IEnumerable<string> categories,
		                                SizeConstraint constraint)
		{
			Debugging.AssertString(database, $"{nameof(database)} sent to {nameof(DatabaseSearchParameters)}");
			Debugging.AssertObject(categories, $"{nameof(categories)} sent to {nameof(DatabaseSearchParameters)}");
			Debugging.AssertCondition(categories.Any(), $"empty {nameof(categories)} sent to {nameof(DatabaseSearchParameters)}");
			Debugging.AssertCondition(categories.All(c => !String.IsNullOrWhiteSpace(c)), $"category sent to {nameof(DatabaseSearchParameters)}");
			Debugging.AssertObject(constraint, $"{nameof(constraint)} sent to {nameof(DatabaseSearchParameters)}");
			this.isCustom   = isCustom;
			this.database   = database;
			// Copied to an immutable array, so later changes to the caller's sequence do not reach
			// this instance.
			this.categories = categories.ToImmutableArray();
			this.constraint = constraint;
		}

		public ISectionSearchParameters With(SizeConstraint constraint)
			=> new DatabaseSearchParameters(IsCustom, Database, Categories, constraint);

		public void Write(BinaryWriter stream)
		{
			stream.Write(VERSION);
			stream.Write(isCustom);
			stream.Write(database);
			// The count precedes the names so the reader knows how many strings to take.
			stream.Write(categories.Count);
			foreach (string c in categories)
				stream.Write(c);
			constraint.Write(stream);
			stream.Write(VERSION);
		}

		public DatabaseSearchParameters(BinaryReader stream)
		{
			int version = stream.CheckVersion(nameof(DatabaseSearchParameters), VERSION);
			if (version < VERSION)
			{
				// Older records hold one combined path, so they always produce exactly one
				// category.
				var p = DB_Base.SplitPath(stream.ReadString());
				isCustom = p.IsCustom;
				database = p.Database;
				categories = MoreLinq.SequenceOne(p.Category).ToImmutableArray();
			}
			else
			{
				isCustom = stream.ReadBoolean();
				database = stream.ReadString();
				categories = Enumerable.Range(0, stream.ReadInt32()).Select(i => stream.ReadString())
				                       .ToImmutableArray();
			}
			// A record at version 20190311 still uses the single-path layout above but carries a
			// constraint; anything older gets SizeConstraint.None.
			constraint = version >= 20190311 ? new SizeConstraint(stream) : SizeConstraint.None;
			stream.DoubleCheckVersion(version);
		}

		public IEnumerable<string> Paths => Categories.Select(category => DB_Base.ConstructPath(IsCustom, Database, category, null));

		public string IsValid()
		{
			// Every path must resolve; the first missing one is named in the message and ends the
			// check before emptiness or the constraint is tested.
			foreach (string path in Paths)
				if (ShapeDatabase.DB.FindCategory(path) == null)
					return $"Could not find {path}.";
			if (!Options().Any())
				return "Database categories are empty";
			return constraint.IsValid();
		}

		/// <summary>
		/// Distinct means two paths resolving to the same category contribute its shapes only once.
		/// Null categories and null shapes are dropped, so the result can be empty.
		/// </summary>
		public IEnumerable<ISection> Options(TaskProgress progress = default,
		                                     CancellationToken cancel = default)
			=> Paths
			  .Select(p => ShapeDatabase.DB.FindCategory(p))
			  .Where(category => category != null)
			  .Distinct()
			  .SelectMany(category => category)
			  .Where(shape => shape != null);
	}
}
