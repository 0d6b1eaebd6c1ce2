/*
 * Supplies the one shared Double Angle Welded/Bolted framing connection and the rules it adds to
 * FramingCxn, with shape interfaces brought in by alias. Beam sections must be I-shapes or
 * channels and the connected end must not be released in DY; supports must be I-shapes, channels
 * or rectangular tubes aligned as girder or column. MinimumSupport checks every model member
 * against each connection with IsValidSupport, takes each connection's thinnest support, and
 * returns the thinnest of those over the group, or null when no connection has one.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using IXRARIX.Core.Engineering;
using IXRARIX.Core.Utility;
using IXRARIX.VisualAnalysis.Data.Structure;
using I_IShape = IXRARIX.Data.Shapes.I_IShape;
using IChannel = IXRARIX.Data.Shapes.IChannel;
using IRectangularTube = IXRARIX.Data.Shapes.IRectangularTube;
using ISection = IXRARIX.Data.Shapes.ISection;

namespace IXRARIX.VisualAnalysis.Data.Design.Connections
{
	internal class DoubleAngleWeldedBolted : FramingCxn
	{
		/// <summary>
		/// The single instance is made when the type initialises; the protected constructor means
		/// only subclasses can create another.
		/// </summary>
		private static readonly DoubleAngleWeldedBolted instance = new DoubleAngleWeldedBolted();

		public static DoubleAngleWeldedBolted Instance
		{
			get
			{
				return instance;
			}
		}

		protected DoubleAngleWeldedBolted()
		{
		}

		/// <summary>
		/// Null per-connection results are dropped, then the support with the smallest Thickness
		/// wins. Example: 0.625, null and 0.5 give the 0.5 support; an empty group returns null.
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
			// The flag records whether the beam's LocalX is parallel to the candidate's LocalY;
			// Thickness uses it to choose which plate of the support section to measure, and the
			// support keeps it.
			IEnumerable<FramingCxnSupport> enumerable = from m in (IEnumerable<IXRARIX.VisualAnalysis.Data.Structure.Member>)model.Members
				where IsValidSupport(connection, m, model)
				select ValueTuple.Create(m, FramingCxn.AreParallel(connection.Member.LocalX, m.LocalY)) into p
				select new FramingCxnSupport(p.Item2, p.Item1, ConnectionController.Thickness(p.Item1.Section.BaseShape, p.Item2));
			return enumerable.Map(delegate(IEnumerable<FramingCxnSupport> supports)
			{
				FramingCxnSupport result;
				// Null is returned for no candidates, so MinBy never sees an empty sequence.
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
				return "Double Angle Welded/Bolted";
			}
		}

		protected override string ValidSectionType(ISection section)
		{
			string result;
			// Null signals an accepted section; other sections receive an error message naming
			// this connection.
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
			// The connection is valid only when the beam is not released in DY at the end given by
			// MemberEnd minus one.
			return !connection.Member.IsReleased(connection.MemberEnd - 1, GlobalDOF.DY);
		}

		protected override bool IsValidSupportSection(ISection section)
		{
			return section is I_IShape || section is IChannel || section is IRectangularTube;
		}

		protected override bool IsValidSupportOrientation(IXRARIX.VisualAnalysis.Data.Structure.Member support, IXRARIX.VisualAnalysis.Data.Structure.Member beam)
		{
			// Orientation passes only when the base check holds and the support aligns as a girder
			// or as a column.
			return base.IsValidSupportOrientation(support, beam) && (FramingCxn.HasGirderAlignment(support, beam) || FramingCxn.HasColumnAlignment(support, beam));
		}
	}
}
