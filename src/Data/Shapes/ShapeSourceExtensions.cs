/*
 * Lists ShapeSource values lazily, turns them into display names and back again ignoring case, and
 * builds a default section for each source.
 */
using System.Collections.Generic;
using System.Linq;
using IXRARIX.Core.Utility;
using IXRARIX.Data.Shapes.Database;
using System;

namespace IXRARIX.Data.Shapes
{
	public static class ShapeSourceExtensions
	{
		/// <summary>
		/// Built on first access and then reused by Sources, Parse and DBAndParametricOnly.
		/// </summary>
		private static readonly Lazy<IReadOnlyList<ShapeSource>> mSources = EnumHelpers.BuildLazyCollection<ShapeSource>();
		public static IReadOnlyList<ShapeSource> Sources { get { return mSources.Value; } }

		/// <summary>
		/// Used when creating composite sections and shapes that should NOT be parametric
		/// </summary>
		public static IReadOnlyList<ShapeSource> DBAndParametricOnly { get { return mSources.Value.Take(2).ToArray(); } }

		public static string Name(this ShapeSource source)
		{
			return source.ToString().SplitCamelCase();
		}

        public static ShapeSource? Parse(string name)
		{
			// Casting to nullable makes FirstOrDefault yield null when no display name matches.
			return Sources.Select(source => (ShapeSource?)source).FirstOrDefault((source) => string.Equals(source.Value.Name(), name, StringComparison.CurrentCultureIgnoreCase));
		}

		public static ISection CreateDefault(ShapeSource source)
		{
			ISection shape = null;

			switch (source)
			{
				case ShapeSource.StandardParametric:
					shape = new Parametric.RectangleShape();
					break;
				case ShapeSource.DatabaseShape:
					// default to W16x31; but if it can't be found, use something that's guaranteed to exist
					shape = ShapeDatabase.DB.FindShape("W16x31", true, true);
					// Falls back to the database's default I-shape when the named shape is not
					// found.
					if (shape == null)
						shape = ShapeDatabase.CreateDefaultShape(typeof(DB_IShape));
					break;
				case ShapeSource.RigidLink:
					shape = new RigidLinkSection();
					break;
				case ShapeSource.CustomBlob:
					shape = new ProjectBlob();
					break;
				// Any source without a case here throws, so new enum values need a branch.
				default:
					throw new IXRARIXException("add a new shape source?");
			}

			return shape;
		}
	}
}
