/*
 * Builds a table of extreme support reactions, with one row per supported node that has results.
 * For each such node, GenerateTable gathers the node's results from every result case in the
 * report. It then reduces each force and moment component to the value with the largest magnitude.
 * In test mode it returns true at the first matching result without adding rows. For plane
 * structures, a shorter column list goes to the base class.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using IXRARIX.Data.Report;
using IXRARIX.VisualAnalysis.Data.Structure;
using IXRARIX.Core.Utility;
using IXRARIX.VisualAnalysis.Data.Loads;
using IXRARIX.Core.Units;
using IXRARIX.VisualAnalysis.Data.Results;
using IXRARIX.Core.Engineering.Results;

namespace IXRARIX.VisualAnalysis.Data.Reporting
{
	class NodeConnectionExtremeReactionsTable : VAReportTable
	{
		/// <summary>
		/// Each entry repeats a header added in the constructor, so renaming a column there means
		/// renaming it here too.
		/// </summary>
		private static readonly IReadOnlyList<string> PlaneStructureColumns =
			new List<string>()
			{
				"Node",
				"Result Case",
				"Extreme FX",
				"Extreme FY",
				"Extreme MZ"
			};

		public NodeConnectionExtremeReactionsTable()
			: base( "Support Extreme Reactions", TableGroup.Results, false )
		{
			AddTableColumn( "Node", true, false );
			AddTableColumn( "Result Case", false, false );
			AddTableColumn( "Extreme FX", ETUnit.FORCE_UNIT, true, false );
			AddTableColumn( "Extreme FY", ETUnit.FORCE_UNIT, true, false );
			AddTableColumn( "Extreme FZ", ETUnit.FORCE_UNIT, true, false );
			AddTableColumn( "Extreme MX", ETUnit.MOMENT_UNIT, true, false );
			AddTableColumn( "Extreme MY", ETUnit.MOMENT_UNIT, true, false );
			AddTableColumn( "Extreme MZ", ETUnit.MOMENT_UNIT, true, false );

			ResetTableDefaults();
		}

		public override string Description => "Displays one row per node, showing extreme reaction forces and moments.";

		public override ReportTable CloneDefault() => new NodeConnectionExtremeReactionsTable();

		public override Type DataType => typeof( NodeResult );

		public override bool IsAvailableForProject( IReadOnlyVAProject project )
		{
			return project.Results.Any( r => r.Results.Any( res => res is NodeResult && ( res.DataObject as Node ).Support.IsSupported ) );
		}

		protected override bool GenerateTable( IVATextReport report, bool testOnly )
		{
			bool hasResults = false;

			foreach ( Node node in report.AllNodes.ToList().Where( n => n.Support.IsSupported ) )
			{
				List<NodeResult> nodeResults = new List<NodeResult>();
				foreach ( var rc in report.ResultCases )
				{
					foreach ( var nr in rc.NodeResults.Where( nr => nr.DataObject == node ) )
					{
						if ( testOnly )
							return true;

						nodeResults.Add( nr );
						hasResults = true;
					}
				}

				// A supported node with no results gets no row; the table is kept when any
				// supported node has a result.
				if ( nodeResults.Count == 0 )
					continue;

				var row = AddRow( node );
				int i = 0;
				row.AddCell( i++, node.Name );
				// With several result cases, the extremes may come from different cases, so the
				// cell says "varies"; with one case, its name is shown. Zero cases cannot reach
				// this line, since a row needs at least one result.
				if ( report.ResultCases.Count() > 1 )
					row.AddCell( i++, "varies" );
				else
					row.AddCell( i++, report.ResultCases.ElementAt( 0 ).FullName );
				row.AddCell( i++, Extreme( nodeResults.Select( res => res.FX() ) ) );
				row.AddCell( i++, Extreme( nodeResults.Select( res => res.FY() ) ) );
				row.AddCell( i++, Extreme( nodeResults.Select( res => res.FZ() ) ) );
				row.AddCell( i++, Extreme( nodeResults.Select( res => res.MX() ) ) );
				row.AddCell( i++, Extreme( nodeResults.Select( res => res.MY() ) ) );
				row.AddCell( i++, Extreme( nodeResults.Select( res => res.MZ() ) ) );
			}

			return hasResults;
		}

		/// <summary>
		/// Returns whichever of max and min has the larger absolute value, keeping its sign. For
		/// example, max 3 and min -5 give -5, and a tie such as 5 and -5 also gives the min.
		/// Callers pass only non-empty sequences, since Max would throw on an empty one.
		/// </summary>
		static double Extreme( IEnumerable<double> forces )
		{
			var max = forces.Max();
			var min = forces.Min();

			return Math.Abs( max ) > Math.Abs( min ) ? max : min;
		}

		public override void SetPlaneStructureIncludedColumns( bool isPlaneStructure )
		{
			SetColumnsForStructureType( isPlaneStructure, PlaneStructureColumns );
		}
	}
}
