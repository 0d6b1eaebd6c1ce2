/*
 * Supplies the one shared Double Angle Welded framing connection and the rules it adds to
 * FramingCxn: I-shape or channel beams, no DY release at the connected end, and I-shape, channel
 * or rectangular tube supports with girder or column alignment. MinimumSupport finds, for every
 * connection, the thinnest model member that passes IsValidSupport, then picks the thinnest of
 * those across the group, giving null if nothing qualifies.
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
	internal class DoubleAngleWelded : FramingCxn
	{
		/// <summary>
		/// Created once during type initialisation and handed out through Instance.
		/// </summary>
		private static readonly DoubleAngleWelded instance = new DoubleAngleWelded();

		public static DoubleAngleWelded Instance
		{
			get
			{
				return instance;
			}
		}

		protected DoubleAngleWelded()
		{
		}

		/// <summary>
		/// Connections without a valid support are filtered out before the minimum is taken.
		/// Example: results of null and 0.25 give the 0.25 support; a group where every result is
		/// null gives null.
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
			// The parallel test between the beam's LocalX and the candidate's LocalY fixes which
			// thickness Thickness reports and is kept in the support.
			IEnumerable<FramingCxnSupport> enumerable = from m in (IEnumerable<IXRARIX.VisualAnalysis.Data.Structure.Member>)model.Members
				where IsValidSupport(connection, m, model)
				select ValueTuple.Create(m, FramingCxn.AreParallel(connection.Member.LocalX, m.LocalY)) into p
				select new FramingCxnSupport(p.Item2, p.Item1, ConnectionController.Thickness(p.Item1.Section.BaseShape, p.Item2));
			return enumerable.Map(delegate(IEnumerable<FramingCxnSupport> supports)
			{
				FramingCxnSupport result;
				// An empty candidate list yields null instead of reaching MinBy.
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
				return "Double Angle Welded";
			}
		}

		protected override string ValidSectionType(ISection section)
		{
			string result;
			// A null result marks the section as valid; other sections get a message built from
			// Name.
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
			// A DY release at the connected end rejects the connection; the end passed is
			// MemberEnd minus one.
			return !connection.Member.IsReleased(connection.MemberEnd - 1, GlobalDOF.DY);
		}

		protected override bool IsValidSupportSection(ISection section)
		{
			return section is I_IShape || section is IChannel || section is IRectangularTube;
		}

		protected override bool IsValidSupportOrientation(IXRARIX.VisualAnalysis.Data.Structure.Member support, IXRARIX.VisualAnalysis.Data.Structure.Member beam)
		{
			// Both the base orientation test and one of the two alignment tests must hold.
			return base.IsValidSupportOrientation(support, beam) && (FramingCxn.HasGirderAlignment(support, beam) || FramingCxn.HasColumnAlignment(support, beam));
		}
	}
}
