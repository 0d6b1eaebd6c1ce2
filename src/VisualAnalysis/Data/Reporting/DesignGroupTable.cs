/*
 * Builds a report table with one row per member design group, filling cells in the order the
 * constructor declares columns. GenerateTable walks the report's design groups. In test mode it
 * returns true at the first group without adding a row, so an empty group list gives false either
 * way. The helpers derive the unity, shape and material cells from each group's members.
 */
using System;
using System.Linq;
using IXRARIX.Core.Engineering.Results;
using IXRARIX.Core.Units;
using IXRARIX.Data.Report;
using IXRARIX.VisualAnalysis.Data.Design;
using IXRARIX.Core.Utility;

namespace IXRARIX.VisualAnalysis.Data.Reporting
{
	// MoreLinq's MaxBy, MinBy and DistinctBy rather than System.Linq's
	using IXRARIX.Core.Utility;
	class DesignGroupTable : VAReportTable
	{
		/// <summary>
		/// The order of columns here fixes the cell indices used in GenerateTable, so inserting or
		/// moving a column also means moving the matching AddCell call.
		/// </summary>
		public DesignGroupTable()
			: base( "Design Groups", TableGroup.Design, true )
		{
			AddTableColumn( "Name", true, false );
			AddTableColumn( "Max Unity", true, false );
			AddTableColumn( "Members", true, true );
			AddTableColumn( "Design Shape", true, false );
			AddTableColumn( "Design Material", true, false );
			AddTableColumn( "Specification", true, false );
			AddTableColumn( "Enabled", true, false );
			AddTableColumn( "Overstrength", true, false );

			ResetTableDefaults();
		}

		protected override bool NeedsDesign => true;

		public override string Description => "Displays one row per each member design group in the project";

		public override ReportTable CloneDefault() => new DesignGroupTable();

		public override Type DataType => typeof( DesignGroup );

		protected override bool GenerateTable( IVATextReport report, bool testOnly )
		{
			bool hasResults = false;

			foreach ( var group in report.DesignGroups )
			{
				if ( testOnly )
					return true;

				hasResults = true;
				var row = AddRow( group );
				int i = 0;
				row.AddCell( i++, group.Name );
				row.AddCell( i++, WorstGroupUnity( group ) );
				row.AddCell( i++, group.Count );
				row.AddCell( i++, Section( group ) );
				row.AddCell( i++, Material( group ) );
				row.AddCell( i++, group.Parameters.SpecificationName );
				row.AddCell( i++, group.Parameters.Enabled ? "Enabled" : "Disabled" );
				row.AddCell( i++, group.Parameters.UseSeismicOverstrength ? "Overstrength" : "Normal" );
			}

			return hasResults;
		}

		public override bool IsAvailableForProject( IReadOnlyVAProject project )
		{
			return project.Design.DesignGroups.Any();
		}

		/// <summary>
		/// Prints the value of the member with the largest WorstUnity. This happens only when the
		/// group has members and every member has a Check. An empty group, or one member with a
		/// null Check, gives "Not Available" rather than a partial answer.
		/// </summary>
		string WorstGroupUnity( DesignGroup dg )
		{
			if ( !dg.Any() || !dg.All( m => m.Check != null ) )
				return "Not Available";

			return dg.MaxBy( m => m.Check.WorstUnity ).PrintMaxUnity;
		}

		static string Section( DesignGroup group )
		{
			return GroupText( group, m => m.SectionName );
		}

		internal static string Material( DesignGroup group )
		{
			return GroupText( group, m => m.Material?.ShortName );
		}

		/// <summary>
		/// Maps each member to a name, which may be null for a member without a material, and
		/// leaves combining the names into one cell text to EmptyVariesFirst.
		/// </summary>
		static string GroupText( DesignGroup group, Func<DesignMember, string> getName )
		{
			return group.Select( m => getName( m ) ).EmptyVariesFirst();
		}
	}
}
