/*
 * Builds a report table with one row per plate design group, reading the name, plate count and
 * design parameters of each mesh. In test mode GenerateTable returns true at the first mesh before
 * adding any row, and it returns false when there are no meshes.
 */
using System;
using System.Linq;
using IXRARIX.Core.Engineering.Results;
using IXRARIX.Core.Units;
using IXRARIX.Data.Report;
using IXRARIX.VisualAnalysis.Data.Design;

namespace IXRARIX.VisualAnalysis.Data.Reporting
{
	class DesignMeshTable : VAReportTable
	{
		public DesignMeshTable()
			: base( "Plate Design Groups", TableGroup.Design, true )
		{
			AddTableColumn( "Name", true, false );
			AddTableColumn( "Plates", true, true );
			AddTableColumn( "Specification", true, false );
			AddTableColumn( "High Seismic", true, false );
			AddTableColumn( "Overstrength", true, false );
			AddTableColumn( "Enabled", true, false );

			ResetTableDefaults();
		}

		protected override bool NeedsDesign => true;

		public override string Description => "Displays one row per each plate design group in the project";

		public override ReportTable CloneDefault() => new DesignMeshTable();

		public override Type DataType => typeof( DesignMesh );

		protected override bool GenerateTable( IVATextReport report, bool testOnly )
		{
			bool hasResults = false;

			foreach ( var mesh in report.DesignMeshes )
			{
				if ( testOnly )
					return true;

				hasResults = true;
				var row = AddRow( mesh );
				// Cells follow the constructor's column order. The seismic flags print Yes/No,
				// while the enabled flag prints Enabled/Disabled.
				int i = 0;
				row.AddCell( i++, mesh.Name );
				row.AddCell( i++, mesh.Count );
				row.AddCell( i++, mesh.Parameters.SpecificationName );
				row.AddCell( i++, mesh.Parameters.HighSeismic ? "Yes" : "No" );
				row.AddCell( i++, mesh.Parameters.UseSeismicOverstrength ? "Yes" : "No" );
				row.AddCell( i++, mesh.Parameters.Enabled ? "Enabled" : "Disabled" );
			}

			return hasResults;
		}

		public override bool IsAvailableForProject( IReadOnlyVAProject project )
		{
			return project.Design.DesignMeshes.Any();
		}
	}
}
