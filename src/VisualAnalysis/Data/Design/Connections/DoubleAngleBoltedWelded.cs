/*
 * Supplies the one shared Double Angle Bolted/Welded framing connection and the rules it adds to
 * FramingCxn: beam sections must be I-shapes or channels, the beam end must not be released in DY,
 * and supports must be I-shapes, channels or rectangular tubes aligned as a girder or column.
 * MinimumSupport scans every model member for each connection, keeps those that pass
 * IsValidSupport, and returns the thinnest support across a group, or null when none qualify.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using IXRARIX.Core.Engineering;
using IXRARIX.Core.Utility;
using IXRARIX.Data.Shapes;
using IXRARIX.VisualAnalysis.Data.Structure;

namespace IXRARIX.VisualAnalysis.Data.Design.Connections
{
	internal class DoubleAngleBoltedWelded : FramingCxn
	{
		/// <summary>
		/// Built once when the type initialises; the protected constructor leaves subclasses as the
		/// only other way to create one.
		/// </summary>
		private static readonly DoubleAngleBoltedWelded instance = new DoubleAngleBoltedWelded();

		public static DoubleAngleBoltedWelded Instance
		{
			get
			{
				return instance;
			}
		}

		protected DoubleAngleBoltedWelded()
		{
		}

		/// <summary>
		/// Takes each connection's thinnest support, skips connections with none, and returns the
		/// thinnest of the rest. Example: per-connection results of 0.5, null and 0.375 give the
		/// 0.375 support, and an empty group gives null.
		/// </summary>
		public FramingCxnSupport MinimumSupport(ConnectionGroup group, IReadonlyModel model)
		{
			return group.Select((Connection conn) => MinimumSupport(conn, model)).Where((FramingCxnSupport support) => support != null)
				.Map(delegate(IEnumerable<FramingCxnSupport> supports)
				{
					FramingCxnSupport result;
					if (!supports.Any())
					{
						result = null;
					}
					else
					{
						result = MoreLinq.MinBy(supports, (FramingCxnSupport s) => s.Thickness);
					}
					return result;
				});
		}

		private FramingCxnSupport MinimumSupport(Connection connection, IReadonlyModel model)
		{
			// Each member's flag is true when the beam's LocalX is parallel to that member's
			// LocalY; the same flag goes to Thickness and into the support, so the thickness
			// matches that orientation.
			IEnumerable<FramingCxnSupport> enumerable = from m in (IEnumerable<IXRARIX.VisualAnalysis.Data.Structure.Member>)model.Members
				where IsValidSupport(connection, m, model)
				select ValueTuple.Create(m, FramingCxn.AreParallel(connection.Member.LocalX, m.LocalY)) into p
				select new FramingCxnSupport(p.Item2, p.Item1, ConnectionController.Thickness(p.Item1.Section.BaseShape, p.Item2));
			return enumerable.Map(delegate(IEnumerable<FramingCxnSupport> supports)
			{
				FramingCxnSupport result;
				// Returning null here keeps an empty sequence away from MinBy.
				if (!supports.Any())
				{
					result = null;
				}
				else
				{
					result = MoreLinq.MinBy(supports, (FramingCxnSupport support) => support.Thickness);
				}
				return result;
			});
		}

		public override string Name
		{
			get
			{
				return "Double Angle Bolted/Welded";
			}
		}

		protected override string ValidSectionType(ISection section)
		{
			string result;
			// Null means the section is accepted; any other section gets a message naming this
			// connection.
			if (section is I_IShape || section is IChannel)
			{
				result = null;
			}
			else
			{
				result = "Invalid section for " + Name + " design.";
			}
			return result;
		}

		protected override bool ValidReleases(Connection connection)
		{
			// Valid only while the beam end is not released in DY; MemberEnd is lowered by one
			// before it is passed as the end.
			return !connection.Member.IsReleased(connection.MemberEnd - 1, GlobalDOF.DY);
		}

		protected override bool IsValidSupportSection(ISection section)
		{
			return section is I_IShape || section is IChannel || section is IRectangularTube;
		}

		protected override bool IsValidSupportOrientation(IXRARIX.VisualAnalysis.Data.Structure.Member support, IXRARIX.VisualAnalysis.Data.Structure.Member beam)
		{
			// The support must pass the base orientation check and also have girder or column
			// alignment with the beam.
			return base.IsValidSupportOrientation(support, beam) && (FramingCxn.HasGirderAlignment(support, beam) || FramingCxn.HasColumnAlignment(support, beam));
		}
	}
}
