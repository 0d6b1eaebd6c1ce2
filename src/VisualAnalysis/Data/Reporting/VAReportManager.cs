using System.Collections.Generic;
using System.Collections.Immutable;
using System.IO;
using System.Linq;
using IXRARIX.Core.Interfaces;
using IXRARIX.Core.Utility;
using IXRARIX.Data;
using IXRARIX.Data.Report;
using IXRARIX.Data.Management;

namespace IXRARIX.VisualAnalysis.Data.Reporting
{
	/// <summary>
	/// Manages the current report for a project as well as the project manager list
	/// and handles the serialization of those reports
	/// </summary>
	public class VAReportManager
	{
		//here we need to keep track of the active report and the current project report
		//but also we want to provide the capability to store a limited number of project reports
		private IReadOnlyVAProject mProject;
		private VATextReport mActiveTextReport;
		private List<VATextReport> mProjectReports;

		public VAReportManager(IReadOnlyVAProject project)
		{
			Debugging.AssertObject( project, "project must be defined" );
			mProject = project;
			//here we provide all of the construction information for the ActiveReport
			mActiveTextReport = new VATextReport( project, ReportStatus.Unsaved );
			mProjectReports = new List<VATextReport>();
		}

		/// <summary>
		/// Called by VAProject object for all changes, so the <see cref="ITextReport"/> can handle dirty tables
		/// </summary>
		/// <param name="change">Unknown change type</param>
		public void OnChange( Change change )
		{
			// The whole active report is marked dirty when any of its included tables is affected;
			// the check does not pick out which ones.
			if ( IsDirty( change, mActiveTextReport.IncludedTables, mActiveTextReport.HasSelectionFilter ) )
				mActiveTextReport.SetTablesDirty();
		}

		public static bool IsDirty( Change change, IReportTable table, bool hasSelectionFilter )
		{
			// Wraps the single table in a one-item list so the list overload holds the only copy
			// of the rules.
			return IsDirty( change, table.SequenceOne().ToList(), hasSelectionFilter );
		}

		/// <summary>
		/// Determines which tables are dirty, given the <see cref="Change"/> and <see cref="IReportTable"/> list
		/// </summary>
		public static bool IsDirty( Change change, IReadOnlyList<IReportTable> includedTables, bool hasSelectionFilter )
		{
			// An empty table list is never dirty, even for ReportSettings, ReportCreated, Project,
			// Criteria or Units changes, which otherwise force a refresh.
			if ( includedTables.Count == 0 )
				return false;

			bool dirty = false;
			switch ( change.Type )
			{
				case ChangeType.Selection:
					// A selection change only matters when the report filters by selection;
					// otherwise the rows shown do not depend on it.
					dirty = hasSelectionFilter;
					break;
				case ChangeType.Data:
					// A Data change dirties a table holding any added, modified or removed object
					// type, and also any table holding VAMesh or VAUnity content, whatever the
					// changed objects were.
					dirty = includedTables.Any( tb => change.AddedModifiedOrRemoved.Any( d => tb.TableContains( d.GetType(), false ) ) ||
					                                  tb.TableContains( typeof ( VAMesh ), true ) ||
					                                  tb.TableContains( typeof ( VAUnity ), true ) );
					break;
				case ChangeType.MeshingDone:
					dirty = includedTables.Any( tb => tb.TableContains( typeof ( VAMesh ), true ) );
					dirty |= includedTables.Any( tb => tb.TableContains( typeof ( VAUnity ), true ) );
					break;
				case ChangeType.MemberMeshingDone:
					dirty = includedTables.Any( tb => tb.TableContains( typeof ( VAMemberChecks ), true ) );
					break;
				case ChangeType.ModelCheckDone:
					dirty = includedTables.Any( tb => tb.TableContains( typeof ( VAModelChecks ), false ) );
					break;
				case ChangeType.ResultCheckDone:
					dirty = includedTables.Any( tb => tb.TableContains( typeof ( VAResultChecks ), false ) );
					break;
				case ChangeType.ReportSettings:
				case ChangeType.ReportCreated:
					dirty = true;
					break;
				case ChangeType.AreaLoadsDone:
					dirty = includedTables.Any( tb => tb.TableContains( typeof ( VAAreaLoads ), true ) ||
													  tb.TableContains( typeof ( VAAreaLoad ), true ) );
					break;
				case ChangeType.AnalysisDone:
					dirty = includedTables.Any( tb => tb.TableContains( typeof ( AnalysisTable ), true ) ) ||
							includedTables.Any( tb => tb.TableContains( typeof ( ProfileStatisticsTable ), true ) );
					break;
				case ChangeType.DesignDone:
					/* If the tables we are aware of don't contain a ModifiableDesign table, then design tables other than these
					 * are affected. Otherwise, those tables must be affected
					 */
					dirty = ( includedTables.Any( tb => tb.TableContains( typeof ( ModifiableDesign ), false ) ) ||
							  includedTables.Any( tb => tb.TableContains( typeof ( ModifiableDesignResult ), false ) ) ||
							  includedTables.Any( tb => tb.TableContains( typeof ( DesignReport ), false ) ) ||
							  includedTables.Any( tb => tb.TableContains( typeof ( PlateDesignReport ), false ) ) ) || 
							includedTables.Any( tb => tb.TableContains( typeof ( ExistingDesign ), false ) );
					break;
				case ChangeType.Project:
				case ChangeType.Criteria:
				case ChangeType.Units:
					dirty = true;
					break;
			}

			// The delete flags are applied after the switch and OR-ed in, so a change of any type
			// that also deletes results, checks, loads or meshes still dirties the tables holding
			// that data.
			dirty |= change.DeleteAnalysisResults && includedTables.Any( tb => tb.TableContains( typeof ( AnalysisTable ), true ) );
			// The statics check table (ReportingTables.cs) belongs to the VA report tables, which
			// are not part of this build, so no included table can be one.

			dirty |= change.DeleteUnityChecks && ( includedTables.Any( tb => tb.TableContains( typeof ( ModifiableDesign ), false ) ) ||
				includedTables.Any( tb => tb.TableContains( typeof ( ModifiableDesignResult ), false ) ) ||
				includedTables.Any( tb => tb.TableContains( typeof ( DesignReport ), false ) ) ||
				includedTables.Any( tb => tb.TableContains( typeof ( PlateDesignReport ), false ) ) ||
				includedTables.Any( tb => tb.TableContains( typeof ( ExistingDesign ), false ) ) );

			dirty |= change.DeleteAreaLoads && includedTables.Any( tb => tb.TableContains( typeof ( VAAreaLoads ), true ) );

			dirty |= change.DeleteMemberMesh && includedTables.Any( tb => tb.TableContains( typeof ( VAMemberChecks ), false ) );

			dirty |= change.DeleteMesh && includedTables.Any( tb => tb.TableContains( typeof ( VAMesh ), true ) );
			dirty |= change.DeleteMesh && includedTables.Any( tb => tb.TableContains( typeof ( VAUnity ), true ) );

			dirty |= change.DeleteModelChecks && includedTables.Any( tb => tb.TableContains( typeof ( VAModelChecks ), false ) );
			dirty |= change.DeleteResultChecks && includedTables.Any( tb => tb.TableContains( typeof ( VAResultChecks ), false ) );

			// Any included VAModelResultChecks table makes every change dirty, whatever the change
			// type or flags, so such a report refreshes on each OnChange call.
			dirty |= includedTables.Any( tb => tb.TableContains( typeof ( VAModelResultChecks ), false ) );

			return dirty;
		}

		/// <summary>
		/// Creates a blank Report and sets it to the <see cref="ActiveTextReport"/>
		/// </summary>
		public Change CreateEmptyReport( Change change )
		{
			// The previous active report is discarded; the change is returned unchanged for the
			// caller to continue with.
			mActiveTextReport = new VATextReport( mProject, ReportStatus.Unsaved );
			return change;
		}

		/// <summary>
		/// Creates a new <see cref="ActiveTextReport"/> by using a report style. This could be a <see cref="ITextReport"/> because both are tables.
		/// </summary>
		public Change CreateReport( ITextReport style, Change change )
		{
			Debugging.AssertObject( style, "style or report must exist" );
			// The new report takes its status from the style or report it copies.
			mActiveTextReport = new VATextReport( mProject, style.Status, style );
			return change;
		}

		public IVATextReport ActiveTextReport => mActiveTextReport;

		/// <summary>
		/// Calls the <see cref="VATextReport.OnSelectionChange"/>
		/// </summary>
		public void OnSelectionChange()
		{
			mActiveTextReport.OnSelectionChange();
		}

		/// <summary>
		/// Handles the rearranging of tables in the active report
		/// </summary>
		public void ActiveReportRearrangeTables( IReadOnlyList<IReportTable> includedTables, Change change )
		{
			Debugging.AssertObject( includedTables, "includedTables must be defined" );
			Debugging.AssertObject( mActiveTextReport, "must have an active report" );
			mActiveTextReport.RearrangeTables( includedTables );
			change.AddTables( includedTables );
			FinishChange( change );
		}

		public void ActiveReportAddTable( IReportTable table, int beforeTable, Change change )
		{
			Debugging.AssertObject( table, "table must be defined" );
			Debugging.AssertObject( mActiveTextReport, "must have an active report" );
			ReportTable reportTable = mActiveTextReport.AddTable( table, beforeTable );
			// A null result means the table was not added, so no change is recorded.
			if ( reportTable != null )
				FinishChange( change, reportTable );
		}

		public void ActiveReportRemoveTable( IReportTable table, Change change )
		{
			Debugging.AssertObject( table, "table must be defined" );
			Debugging.AssertObject( mActiveTextReport, "must have an active report" );
			mActiveTextReport.RemoveTable( table );
			FinishChange( change );
		}

		public void ActiveReportChangeFilter<T>( ModelObjectFilter filter, Change change )
		{
			Debugging.AssertObject( mActiveTextReport, "must have an active report" );
			mActiveTextReport.SetFilter<T>(filter);
			FinishChange( change );
		}

		public void ActiveReportChangePrefix<T>( string prefix, Change change )
		{
			Debugging.AssertObject( mActiveTextReport, "must have an active report" );
			mActiveTextReport.SetNameFilter<T>( prefix );	
			FinishChange( change );
		}

		public void ActiveReportClearFilters( Change change )
		{
			// Case name filters are replaced with empty lists rather than null before the object
			// filters are reset to show all.
			mActiveTextReport.ServiceCaseNameFilter = ImmutableList<string>.Empty;
			mActiveTextReport.ResultCaseNameFilter = ImmutableList<string>.Empty;
			mActiveTextReport.SetAllFilters( ModelObjectFilter.ShowAll );
			FinishChange( change );
		}

		public void ActiveReportSelectTable( string tableName, Change change )
		{
			mActiveTextReport.SetSelectedTable( tableName );
			// Nothing is recorded when no table matches the name.
			if ( mActiveTextReport.SelectedTable != null )
				FinishChange( change, ActiveTable );
		}

		public void ActiveReportRenameSelectedTable( string tableName, Change change )
		{
			change.ErrorMsg = mActiveTextReport.RenameActiveTable( tableName );
			FinishChange( change, ActiveTable );
		}

		public void ActiveReportSortTableColumn( string value, Change change )
		{
			int i = 0;
			foreach ( ITableColumn col in ActiveTable.IncludedColumns )
			{
				// A column matches when its header equals the value or appears anywhere within it,
				// so the first such column in included order wins; for example a value "Axial
				// force (kN)" matches a column headed "Axial force".
				if ( col.Header == value || value.Contains( col.Header ) )
				{
					ActiveTable.SortColumn = i;
					FinishChange( change, ActiveTable );
					return;
				}
				i++;
			}
		}

		public void ActiveReportSortOrder( ColumnSortOrder value, Change change )
		{
			ActiveTable.SortOrder = value;
			FinishChange( change, ActiveTable );
		}

		public void ActiveReportWidthType( TableWidthType value, Change change )
		{
			ActiveTable.WidthType = value;
			FinishChange( change, ActiveTable );
		}

		public void ActiveReportDesignConciseness( Conciseness value, Change change )
		{
			ActiveTable.ConcisenessLevel = value;
			FinishChange( change, ActiveTable );
		}

		public void ActiveReportPlane( PlaneFilter value, Change change )
		{
			ActiveTable.PlatePlaneFilter = value; 
			FinishChange( change, ActiveTable );
		}

		/// <summary>
		/// Echo input or not
		/// </summary>
		public void ActiveReportDesignShowInput( bool value, Change change )
		{
			Debugging.AssertObject( mActiveTextReport, "must have an active report" );
			ActiveTable.EchoInput = value;
			FinishChange( change, ActiveTable );
		}

		/// <summary>
		/// show extremes or not
		/// </summary>
		public void ActiveReportShowExtremes( ExtremeFilter value, Change change )
		{
			Debugging.AssertObject( mActiveTextReport, "must have an active report" );
			ActiveTable.ExtremeFilter = value;
			FinishChange( change, ActiveTable );
		}

		/// <summary>
		/// How many rows to show
		/// </summary>
		public void ActiveReportMemberResultLocations( int locs, Change change )
		{
			// Counts outside 2 to 201 are ignored, but the table is still marked changed.
			if ( locs >= 2 && locs <= 201 )
				ActiveTable.MemberResultLocations = locs;
			FinishChange( change, ActiveTable );
		}

		/// <summary>
		/// Show a list of columns to include, which may not be in order or complete
		/// </summary>
		public void ActiveReportColumnsChanged( IReadOnlyList<ITableColumn> newCols, Change change )
		{
			ActiveTable.IncludedColumns = newCols;
			FinishChange( change, ActiveTable );
		}

		/// <summary>
		/// Show the list of service lc/ load cases
		/// </summary>
		public void ActiveReportServiceCaseFilter( IReadOnlyList<string> caseNames, Change change )
		{
			Debugging.AssertObject( mActiveTextReport, "must have an active report" );
			mActiveTextReport.ServiceCaseNameFilter = caseNames;
			FinishChange( change );
		}

		/// <summary>
		/// Show the list of ultimate lc/ load cases
		/// </summary>
		public void ActiveReportResultCaseFilter( IReadOnlyList<string> caseNames, Change change )
		{
			Debugging.AssertObject( mActiveTextReport, "must have an active report" );
			mActiveTextReport.ResultCaseNameFilter = caseNames;
			FinishChange( change );
		}

		/// <summary>
		/// Since a user can sort on any column:
		/// 1) the sort column needs to be selected if different from current
		/// 2) toggle the sort dir
		/// </summary>
		public void ActiveReportSortTableOnColumn( string tableName, int columnIndex, Change change )
		{
			ReportTable t = mActiveTextReport.FindTableOrSubTable( tableName ) as ReportTable;
			if ( t != null )
			{
				// Choosing a new column still toggles the order, so the first click on a column
				// reverses the order left from the previous column.
				if ( columnIndex != t.SortColumn )
					t.SortColumn = columnIndex;
				t.ToggleSortOrder();
				FinishChange( change, t );
			}
		}

		/// <summary>
		/// Called from the table column header justification
		/// </summary>
		public void ActiveReportSetColumnJustification( ITableColumn column, Justification j, Change change )
		{
			ActiveTable.SetJustification( column, j );
			FinishChange( change, ActiveTable );
		}

		/// <summary>
		/// Called after a drag/drop of the header, we need to move the contents of a column
		/// </summary>
		public void ActiveReportMoveTableColumn( string tableName, int iColumnFrom, int iColumnTo, Change change )
		{
			ReportTable t = mActiveTextReport.FindTableOrSubTable( tableName ) as ReportTable;
			if ( t != null )
			{
				t.MoveColumn( iColumnFrom, iColumnTo );
				FinishChange( change, t );
			}
		}

		/// <summary>
		/// Called from the VATextReportWidget AFTER a MouseMove and the table is resized.
		/// </summary>
		public void ActiveReportChangeColumnWidths( string tableName, double[] fractions, Change change )
		{
			ReportTable t = mActiveTextReport.FindTableOrSubTable( tableName ) as ReportTable;
			if ( t != null )
			{
				t.ChangeColumnWidths( fractions );
				FinishChange( change, t );
			}
		}

		private void FinishChange( Change change, ReportTable t = null )
		{
			if ( t != null )
			{
				// A change to a sub-table is recorded against its parent, so the parent table is
				// the one refreshed; a sub-table with no parent is recorded itself.
				if ( t.IsSubTable && t.ParentTable != null )
					change.AddTable( t.ParentTable );
				else
					change.AddTable( t );
			}
			// Only tables recorded in this change are marked dirty, not the whole report.
			mActiveTextReport.SetTablesDirty( change.Tables );
		}

		private ReportTable ActiveTable => mActiveTextReport.SelectedTable as ReportTable;

		public IEnumerable<ITextReport> ProjectReports => mProjectReports;

		/// <summary>
		/// Save the name from the ActiveTextReport, and save it in the projectreports list
		/// </summary>
		public void SaveActiveReportInProject( string name, Change change )
		{
			Debugging.AssertObject(mActiveTextReport, "we must have an active report");
			// Saving under a name already used replaces that project report rather than adding a
			// duplicate.
			VATextReport existing = mProjectReports.FirstOrDefault( r => r.Name == name );
			if ( existing != null )
				mProjectReports.Remove( existing );

			//now create a new project report from the active report, but pass in the name
			VATextReport newProjReport = new VATextReport( mActiveTextReport.Project, ReportStatus.ProjectReport, mActiveTextReport );
			newProjReport.Name = name;
			mProjectReports.Add( newProjReport );
			//now rename the active report with the same name
			mActiveTextReport.Name = name;
		}

		/// <summary>
		/// This problem needs to maintain consistency between names used for project reports vs styles.
		/// Specifically, if the user had named a project report 'X', and then styles attempt to save the
		/// same name, that's an error.
		/// If the user has renamed a project report, then the <see cref="ProjectReports"/> needs to change
		/// </summary>
		public void ActiveReportRename( string name, Change change )
		{
			Debugging.AssertObject( mActiveTextReport, "we must have an active report" );
			string originalName = mActiveTextReport.Name;
			if ( ReportStatus.ProjectReport == mActiveTextReport.Status )
			{
				// FindProjectReportByName returns an error message when the name is taken, so null
				// here means the new name is free.
				if ( FindProjectReportByName( name ) == null )
				{
					// The new entry is saved before the old name is removed; RemoveProjectReport
					// also resets the active report when its name matches the one removed, which
					// it cannot here because the active report already has the new name.
					SaveActiveReportInProject( name, change );
					//we also need to remove the original name from the list
					RemoveProjectReport( originalName, change );
					return;
				}
			}
			else if ( ReportStatus.CustomerStyle == mActiveTextReport.Status && ReportStyleManager.Instance.FindStyleByName( name ) == null )
			{
				BaseTextReport originalStyle = ReportStyleManager.Instance.FindStyleByName( originalName );
				if ( originalStyle != null )
				{
					// The style is saved under the new name before the original is removed, so the
					// original is kept when the save path is not reached.
					SaveActiveReportAsStyle( name, change );
					//assuming this new style is saved, we need to get rid of the original name
					ReportStyleManager.Instance.RemoveStyle( originalStyle );
					return;
				}
			}
			// Reached when the new name is taken or the report is neither a project report nor a
			// customer style; the report keeps its name.
			change.ErrorMsg = "Could not rename active report.";
		}

		//this solves a problem of not being able to have a style and a project report with the same name
		public string FindProjectReportByName( string name )
		{
			if ( mProjectReports.FirstOrDefault( r => r.Name == name ) != null )
				return
					$"There is already a project report named '{name}', please use a different name.";
			return null;
		}

		/// <summary>
		/// Removal of a project report from the list
		/// </summary>
		public void RemoveProjectReport( string name, Change change )
		{
			VATextReport existing = mProjectReports.FirstOrDefault( r => r.Name == name );
			if ( existing != null )
			{
				mProjectReports.Remove( existing );

				//if the removed report, was the Active Report, then we need to null it out, and start a new report
				//Note: this is a calculated guess that the user wants to remove the Active Report permanently. That's
				//going to be the more common scenario of interest. It was the scenario that triggered this check in the first place.
				//This could be revised, if it turns out to be a nuisance.
				if ( mActiveTextReport.Name == existing.Name )
					CreateEmptyReport( change );
			}
		}

		/// <summary>
		/// Called by the UI for the operation of saving the active report with the specified name
		/// to be used as a style in future reports. Before doing so, however, checks are made:
		/// a) if a name already exists as a style or project report, the user sees the modal notice
		/// indicating that the name is taken. Then it's their choice.
		/// </summary>
		public void SaveActiveReportAsStyle( string name, Change change )
		{
			mActiveTextReport.Name = name;
			string result = ReportStyleManager.Instance.AddOrUpdateStyle( mActiveTextReport );
			if ( !string.IsNullOrEmpty( result ) )
				change.ErrorMsg = result;
		}

		/// <summary>
		/// Called by the UI for the removal of one of more styles
		/// </summary>
		public void RemoveStyles( IEnumerable<ITextReport> styles, Change change )
		{
			foreach ( ITextReport r in styles )
				ReportStyleManager.Instance.RemoveStyle( r );
		}

		/// <summary>
		/// Return a style by index (so that the UI doesn't have to be aware of all styles here)
		/// </summary>
		public ITextReport GetStyle( int index )
		{
			// Throws when the index is outside the full style list.
			return ReportStyleManager.Instance.FullList.ElementAt( index );
		}

		public int StyleCount => ReportStyleManager.Instance.FullList.Count();

		public int UserStyleCount => ReportStyleManager.Instance.CustomerList.Count();

		public void ClearProjectReports()
		{
			mProjectReports.Clear();
		}

		/// <summary>
		/// Versioning and serialization
		/// </summary>
		/// <param name="stream"></param>
		//see the RFE 'Decide how to handle the different Parameter Tables' for a detailed discussion. The fact that styles are not serialized prevents us
		//from keeping the units rounded table persistent
		public void Write( BinaryWriter stream )
		{
			//2014_05_09 version isn't changed since these changes are backward compatible
			//2014_06_17 handle version changes for remapping the table
			//2015_12_02 version change for ... report table parameters 
			stream.Write( 20151202 );
			// Layout is version, report count, each project report, the active report, then the
			// version again; Read depends on this order.
			stream.Write( mProjectReports.Count() );
			foreach ( VATextReport p in mProjectReports )
				p.Write( stream );
			mActiveTextReport.Write( stream );

			//add versioning at the end, something we should have been doing when this was created
			stream.Write( 20151202 );
		}

		public void Read( BinaryReader stream )
		{
			// The leading version is checked here and checked again against the trailing copy at
			// the end, so Read must consume exactly what Write wrote, in the same order.
			int nVerCheck = ReadFile.CheckVersion( stream, "VAReportManager", 20151202 );

			// Clearing first keeps reports from an earlier read from mixing with the ones in the
			// stream.
			mProjectReports.Clear();
			int count = stream.ReadInt32();
			// The loop runs from 1 to count inclusive, reading count reports; a count of zero
			// reads none.
			for (int i = 1; i <= count; i++ )
			{
				// Each report read from the stream is given ProjectReport status and this
				// manager's project before its own fields are read.
				VATextReport newProjReport = new VATextReport( mProject, ReportStatus.ProjectReport );
				newProjReport.Read( stream );
				mProjectReports.Add( newProjReport );
			}
			// The active report is read into the existing object, so it keeps its current status.
			mActiveTextReport.Read( stream );

			ReadFile.DoubleCheckVersion( stream, nVerCheck );
		}
	}
}
