/*
 * Builds a table with one row per result case that has both real results and self weight. Each row
 * lists the X, Y and Z components of the weight and the X, Y and Z of its location. In test mode
 * GenerateTable returns true at the first such case without adding a row.
 */
using System;
using System.Linq;
using IXRARIX.Core.Engineering.Results;
using IXRARIX.Core.Units;
using IXRARIX.Data.Report;
using IXRARIX.VisualAnalysis.Data.Results;

namespace IXRARIX.VisualAnalysis.Data.Reporting
{
	class SelfWeightCenterOfMass : VAReportTable
	{
		public SelfWeightCenterOfMass()
			: base( "Self Weight, Center of Mass", TableGroup.Results, false )
		{
			AddTableColumn( "Result Case Name", true, false );
			AddTableColumn( "Weight-X", ETUnit.FORCE_UNIT, true, false );
			AddTableColumn( "Weight-Y", ETUnit.FORCE_UNIT, true, false );
			AddTableColumn( "Weight-Z", ETUnit.FORCE_UNIT, true, false );
			AddTableColumn( "X C.M.", ETUnit.LENGTH_LARGE_UNIT, true, false );
			AddTableColumn( "Y C.M.", ETUnit.LENGTH_LARGE_UNIT, true, false );
			AddTableColumn( "Z C.M.", ETUnit.LENGTH_LARGE_UNIT, true, false );

			ResetTableDefaults();
		}

		public override Type DataType => typeof( ResultCase );

		public override string Description => "Displays information about the self weight and center of mass for each result case.";

		public override ReportTable CloneDefault() => new SelfWeightCenterOfMass();

		/// <summary>
		/// Availability checks every project result case for self weight, while GenerateTable also
		/// requires real results, so the table can be offered yet produce no rows.
		/// </summary>
		public override bool IsAvailableForProject( IReadOnlyVAProject project ) => project.Results.Any( r => r.HasSelfWeight );

		protected override bool GenerateTable( IVATextReport report, bool testOnly )
		{
			bool hasResults = false;

			foreach ( ResultCase c in report.ResultCasesWithRealResults.Where( c => c.HasSelfWeight ) )
			{
				hasResults = true;
				if ( testOnly )
					return hasResults;

				// Rows carry no data object, and cells follow the constructor's column order,
				// weights first and then location.
				var row = AddRow( null );
				int i = 0;
				row.AddCell( i++, c.FullName );
				row.AddCell( i++, c.SelfWeight.X );
				row.AddCell( i++, c.SelfWeight.Y );
				row.AddCell( i++, c.SelfWeight.Z );
				row.AddCell( i++, c.SelfWeightLocation.X );
				row.AddCell( i++, c.SelfWeightLocation.Y );
				row.AddCell( i++, c.SelfWeightLocation.Z );
			}

			return hasResults;
		}
	}
}
