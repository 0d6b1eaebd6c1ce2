/*
 * Implements part of the project class: repairs requested by a model check, merging of nodes that
 * lie within the nodal tolerance together with their node loads, node dragging, selection changes
 * that can widen to whole design groups, binary and XML loading and saving, and thin wrappers that
 * route report edits to the report manager. Model edits open a Change with StartModelChange, fill
 * it, and close it with FinishModelChange. Report methods instead create a Change of a
 * report-specific ChangeType and let the report manager fill it. The selectable-object caches are
 * shared by every selection method and are reset after a project is read. Binary Write and Read
 * must visit the sections in the same order.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Xml.Linq;
using IXRARIX.Core.Engineering;
using IXRARIX.Core.Interfaces;
using IXRARIX.Core.Utility;
using IXRARIX.Data;
using IXRARIX.Data.Management;
using IXRARIX.Data.Report;
using IXRARIX.VisualAnalysis.Data.Analysis;
using IXRARIX.VisualAnalysis.Data.Design;
using IXRARIX.VisualAnalysis.Data.Design.Connections;
using IXRARIX.VisualAnalysis.Data.Loads;
using IXRARIX.VisualAnalysis.Data.Reporting;
using IXRARIX.VisualAnalysis.Data.Results;
using IXRARIX.VisualAnalysis.Data.Structure;

// Simplify things a little by adding this using to the db classes that call the VAProject functions.
using IVAP = IXRARIX.VisualAnalysis.Data.IReadOnlyVAProject;
// Same with a Design Project
using DesignProject = IXRARIX.VisualAnalysis.Data.Design.VADesignProject;
using Criteria = IXRARIX.VisualAnalysis.Data.VACriteria;
using ITextReport = IXRARIX.Data.Report.ITextReport;
using BaseTextReport = IXRARIX.Data.Report.BaseTextReport;

namespace IXRARIX.VisualAnalysis.Data
{
	public partial class VAProject : IReadOnlyVAProject, IProjectData, IProject<Change>, IProject
	{
		//-------------------------     Checking             --------------------------------
		public Change FixCheckModelErrors(ModelCheckInformation info)
		{
			// Fixes run in a set order. Member loads are removed and committed with
			// FinishLoadChange first. Then node supports are changed and plates split. Then
			// plates, members and nodes are deleted, with plates, which reference nodes, removed
			// before nodes. Stray vertices are removed last.
			Change ret = StartModelChange();
			// Passed by ref to SplitPlate. It is checked after the try block, so the warning is
			// still set when an exception cut the fixes short.
			int numUnableSplit = 0;

			try
			{
				// IsSubclassOf matches only types derived from MemberLoad, not MemberLoad itself.
				// IDs with no matching load are skipped.
				if (info.Deleted.Where(x => x.Item2.IsSubclassOf(typeof(MemberLoad))).Count() > 0) 
				{
					foreach (Tuple<int, Type> tup in info.Deleted.Where(x => x.Item2.IsSubclassOf(typeof(MemberLoad))))
					{
						MemberLoad load = (MemberLoad)LoadManager.Loads.FirstOrDefault(x => x.ID == tup.Item1);
						if (load != null)
							ret.Remove(load);
					}
				}

				FinishLoadChange(ret);

				if (info.Modified.Count() > 0)
				{
					foreach (Tuple<int, SupportDOFs, bool> tup in info.Modified)
					{
						// The replacement node copies the old one and changes only its support
						// DOFs and scissor flag. ModifyNode records the swap in ret.
						Node oldNode = mModel.Nodes.FirstOrDefault(x => x.ID == tup.Item1);
						if (oldNode != null)
						{
							Node newNode = new Node(oldNode);
							newNode.Support.DOFs	= tup.Item2;
							newNode.IsScissor = tup.Item3;
							if (oldNode != null && newNode != null)
								mModel.ModifyNode(oldNode, newNode, ret);	
						}
					}
				}

				if (info.Split.Count() > 0)
				{
					// Squared distances avoid square roots. For example, a tolerance of 0.01 gives
					// 0.0001 to compare against.
					double closeSquared = mCriteria.NodalTolerance * mCriteria.NodalTolerance;
					foreach (Tuple<int, IPoint3D> tu in info.Split)
					{
						Plate plate = mModel.Plates.FirstOrDefault(x => x.ID == tu.Item1);
						var point = tu.Item2;
						if (plate != null && point != null)
						{
							// A plate is split only when the point lies inside it and is not
							// already within tolerance of one of the plate's nodes.
							if (plate.IsPointContained(point) && !plate.ReferencedNodes.Any(x => x.DistanceSquaredTo(point) < closeSquared))
							{
								SplitPlate(plate, point, ret, ref numUnableSplit);
							}
						}
					}
				}

				if (info.Deleted.Where(x => x.Item2 == typeof(Plate)).Count() > 0)
				{
					foreach (Tuple<int, Type> tup in info.Deleted.Where(x => x.Item2 == typeof(Plate)))
					{
						Plate plate = mModel.Plates.FirstOrDefault(x => x.ID == tup.Item1);
						if (plate != null)
							ret.Remove(plate);
					}
				}

				if (info.Deleted.Where(x => x.Item2 == typeof(Member)).Count() > 0)
				{
					foreach (Tuple<int, Type> tup in info.Deleted.Where(x => x.Item2 == typeof(Member)))
					{
						Member mem = mModel.Members.FirstOrDefault(x => x.ID == tup.Item1);
						if (mem != null)
							ret.Remove(mem);
					}
				}

				if (info.Deleted.Where(x => x.Item2 == typeof(Node)).Count() > 0)
				{
					foreach (Tuple<int, Type> tup in info.Deleted.Where(x => x.Item2 == typeof(Node)))
					{
						Node un = mModel.Nodes.FirstOrDefault(x => x.ID == tup.Item1);
						if (un != null)
							ret.Remove(un);
					}
				}

				// After the deletions, the vertices CheckManager reports as stray in Model are
				// removed in one call.
				BaseData[] bds = CheckManager.StrayVertices(Model).ToArray();
				ret.RemoveRange(bds);
			}
			catch (Exception exc)
			{
				// Any exception stops the remaining fixes. The change is still finished below with
				// whatever was added before the failure.
				ret.ErrorMsg = "Unable to fix problems reported in the Model Check (" + exc.Message + ").";
			}
			if (numUnableSplit > 0)
				ret.Warning = string.Format("{0} plates were not split due to geometry problems.", numUnableSplit);

			FinishModelChange(ret);
			return ret;
		}

		public Change ConsolidateCloseNodes(NodeConsolidator nc)
		{
			// The model merges each close group and returns a map from group to surviving node.
			// The node loads on the group's nodes are then moved to that node, and loads that
			// share a name are summed into one.
			Change ret = StartModelChange();
			Dictionary<Tuple<List<Node>, List<Vertex>, IPoint3D>, Node> groupedNodes = mModel.ConsolidateCloseNodes(nc, ret);

			if (ret.ErrorMsg == null)
			{ 
				List<Tuple<List<Node>, List<Vertex>, IPoint3D>> closeNodes = nc.CloseGroups;
				if (closeNodes != null && closeNodes.Count > 0 && ret.ErrorMsg == null)
				{
					foreach (Tuple<List<Node>, List<Vertex>, IPoint3D> group in closeNodes)
					{
						if (groupedNodes.ContainsKey(group))
						{
							Node targetNode = groupedNodes[group];
							if (targetNode != null)
							{
								// Collects every node load that sits on any node of this group.
								List<Load> loads = mLoadManager.Loads.Where(x => x is NodeLoad && group.Item1.Contains(((NodeLoad)x).Node)).ToList();
								// Each pass takes the first load and folds in every other load
								// with the same name, then drops all of them from the list. The
								// loop ends when the list is empty. For example, two "Dead" loads
								// of 3 and -1 become one load of 2 on the target node.
								while (loads.Count() > 0)
								{
									NodeLoad nl = (NodeLoad)loads[0];
									List<Load> matchingName = loads.Where(x => x is NodeLoad && x != nl && x.Name == nl.Name).ToList();
									NodeLoad newNodeLoad = new NodeLoad(nl, targetNode);
									if (matchingName.Count() > 0)
									{
										while (matchingName.Count() > 0)
										{
											NodeLoad oldNodeLoad = (NodeLoad)matchingName[0];
											newNodeLoad.Magnitude += oldNodeLoad.Magnitude;
											loads.Remove(oldNodeLoad);
											ret.Remove(oldNodeLoad);
											matchingName.Remove(oldNodeLoad);
										}
									}

									// A summed magnitude of zero leaves no load. For example, 3
									// and -3 remove both the folded load and nl, instead of
									// keeping a zero load.
									if (DoubleUtility.IsZero(Math.Abs(newNodeLoad.Magnitude)))
									{
										ret.Remove(nl);
									}
									else
									{
										mLoadManager.ModifyLoad(nl, newNodeLoad, ret);
									}

									// Stops at the first error so the change is not built further.
									if (ret.ErrorMsg != null) break;
									loads.Remove(nl);
								}
							}
						}
						if (ret.ErrorMsg != null) break;
					}
				}
			}

			FinishModelChange(ret);
			return ret;
		}

		public Change DragNode(Node node, IPoint3D destination)
		{
			// If another node already lies within tolerance of the destination, the node is moved
			// in place and consolidation merges it. Otherwise a moved copy replaces it through
			// ModifyNode.
			if (mModel.Nodes.AnyAt(destination, mCriteria.NodalTolerance))
			{
				// shifting a node to a position where another node is
				DataUtilities.ModifyData(node, x => x.MoveTo(destination));
				NodeConsolidator nc = new NodeConsolidator(mModel.Nodes, mCriteria.NodalTolerance, new List<Vertex>());
				Change ret = ConsolidateCloseNodes(nc);
				// Adds the moved node itself to the change returned by consolidation.
				ret.Modify(node);
				return ret;
			}
			else
			{
				Node newNode = new Node(node);
				newNode.MoveTo(destination);
				return ModifyNode(node, newNode);
			}
		}

		public IEnumerable<BaseData> AllSelectableObjects
		{
			get {
				// Built on first use. Rebuilding it also clears the result cache, so both stay in
				// step. Read sets this cache to null, which forces both to rebuild on the next
				// access.
				if (mAllSelectableObjectCache == null)
				{
					mAllSelectableResultObjectCache = null;
					mAllSelectableObjectCache = this.GetAllSelectableObjects();
				}
				return mAllSelectableObjectCache;
			}
		}

		public IEnumerable<BaseData> AllSelectableResultObjects {
			get {
				if (mAllSelectableResultObjectCache == null)
					mAllSelectableResultObjectCache = this.GetAllAllSelectableResultObjects();
				return mAllSelectableResultObjectCache;
			}
		}

		/// <summary>
		/// True when at least one item is selected.
		/// </summary>
		bool IProject.HaveSelection => this.SelectedItems().Any();

		public Change UnselectAllData()
		{
			// Every selection method works on the cached selectable objects through the shared
			// VASelection instance, then passes through FinishSelectionChange.
			Change change = VASelection.Instance.UnselectAllData(AllSelectableObjects);
			FinishSelectionChange(change, null);
			return change;
		}

		public Change InvertSelection()
		{
			Change change = VASelection.Instance.InvertSelection(AllSelectableObjects);
			FinishSelectionChange(change, null);
			return change;
		}

		public Change ChangeSelection(BaseData item, bool isCtrlKeyDown, bool isShiftKeyDown)
		{
			Change change = VASelection.Instance.ChangeSelection(AllSelectableObjects, item, isCtrlKeyDown, isShiftKeyDown);
			// A single item is wrapped as a one-element sequence so group expansion can look at
			// it.
			FinishSelectionChange(change, item.SequenceOne());
			return change;
		}

		public Change ChangeSelection(IEnumerable<BaseData> itemList, bool isCtrlKeyDown)
		{
			Change change = VASelection.Instance.ChangeSelection(AllSelectableObjects, itemList, isCtrlKeyDown);
			FinishSelectionChange(change, itemList);
			return change;
		}


		/// <summary>
		/// Always notifies the report manager. Expansion happens only when originals are given and
		/// mSelectGroup() is true, so unselect-all and invert never expand. For members, plates and
		/// connections, only the first original that belongs to a group or mesh is expanded, and
		/// all objects of that group or mesh are added to the selection.
		/// </summary>
		public void FinishSelectionChange(Change change, IEnumerable<BaseData> originals)
		{
			mReportManager.OnSelectionChange();

			if (originals != null && mSelectGroup())
			{
				var firstPrimaryMember = originals.OfType<DesignMember>().FirstOrDefault(z => mDesignProject.FindGroup(z) != null);
				if (firstPrimaryMember != null)
				{
					IEnumerable<BaseData> objects = mDesignProject.FindGroup(firstPrimaryMember);
					change.SelectMore(objects);
				}

				var firstPrimaryPlate = originals.OfType<DesignPlate>().FirstOrDefault(z => mDesignProject.FindMesh(z) != null);
				if (firstPrimaryPlate != null)
				{
					var objects = mDesignProject.FindMesh(firstPrimaryPlate);
					change.SelectMore(objects);
				}

				var firstPrimaryConnection = originals.OfType<Connection>().FirstOrDefault(z => mDesignProject.FindGroup(z) != null);
				if (firstPrimaryConnection != null)
				{
					IEnumerable<BaseData> objects = mDesignProject.FindGroup(firstPrimaryConnection);
					change.SelectMore(objects);
				}
			}
		}

		#region Read/Write

        /// <summary>
        /// Written at both the start and the end of the binary stream. Read uses the value it finds
        /// to decide which sections are present.
        /// </summary>
        private const int CurrentVersion = 20220121;

		public void Write(BinaryWriter stream)
		{
			stream.Write(CurrentVersion);

			// The next ID is written right after the version, and Read restores it in the same
			// position.
			stream.Write(mNextID);

			mCriteria.Write(stream);
			mModel.Write(stream);
			mLoadManager.Write(stream);
			mDesignProject.Write(stream);
			mReportManager.Write(stream);
			mStickeyNotes.Write(stream);

			// Added to validate the file
			stream.Write(CurrentVersion);
		}


		public string Read(BinaryReader stream)
		{
			// Everything is invalidated and the clipboard emptied before any section is read, so
			// nothing from the previous project survives.
			InvalidateAll(new Change(ChangeType.Data));
			mClipBoard.Clear();
			// The version returned here decides which optional sections below are read.
			int version = ReadFile.CheckVersion(stream, "VAProject", CurrentVersion);

			mNextID = stream.ReadInt32();

			// One read reference is shared across all sections. Its first warning is the return
			// value.
			VAReadReference readRef = new VAReadReference();
			mCriteria.Read(stream, readRef);
			mModel.Read(stream, readRef);
			mLoadManager.Read(stream, readRef);

			// In case somebody tries to read the same thing twice
			mReportManager.ClearProjectReports();

			// For these two I need to still read the bool, even if we are ignoring it.  Since I am throwing away
			// The value, I will just throw a away a read at the top instead of a conditional on the read
			bool readIt = true;
			// Files older than this version store a flag before each of the design and report
			// sections. Newer files always contain both sections without the flag.
			if (version < 20180214)
				readIt = stream.ReadBoolean();
			if (readIt)
				mDesignProject.Read(stream, readRef);

			// Older files have no report section, and the sticky notes section exists only from
			// the later version checked below.
			if (version > 20140221)
			{
				bool readIt2 = true;
				if (version < 20180214)
					readIt2 = stream.ReadBoolean();
				if (readIt2)
					mReportManager.Read(stream);
			}

			if (version >= 20160128)
			{
				mStickeyNotes.Read(stream, readRef);
				// Result-related sticky notes are dropped right after loading.
				DeleteResultStickyNotes();
			}
			// Checks the trailing version written by Write against the one read at the start.
			ReadFile.DoubleCheckVersion(stream, version);
			mAllSelectableObjectCache = null;
			return readRef.FirstWarning;
		}

		/// <summary>
		/// Reads the XML project format. Problems are reported through error and warning instead of
		/// being thrown, and any exception's message becomes the error.
		/// </summary>
		public void Read(XElement xmlData, out string error, out string warning)
		{
			Change change = new Change(ChangeType.Project);
			InvalidateAll(change);
			this.mClipBoard.Clear();

			error = null;
			warning = null;

			// All Ids are out of bounds to start
			try
			{
				// For example, if the largest ID element anywhere in the document is 12, new IDs
				// start at 13. With no ID elements, they start at 2.
				mNextID = LargestLegacyID(xmlData) + 1;
				VAReadReference readRef = new VAReadReference();

				// Setup is completely different in this format
				XElement structure = xmlData.Element("Structure");
				bool truss = structure.ParseBool("IsATruss");
				bool frame = structure.ParseBool("IsAPlane");

				XElement model = xmlData.Element("Model");
				// The def value produced by the model read is passed on to the criteria read
				// below.
				mModel.Read(model, readRef, change, out double def);

				if (truss || frame)
				{
					// We need to add support manually from the truss/frame bools
					foreach (Node node in mModel.Nodes)
					{
						int oldId = node.ID;
						node.PrivateProjectSetID(-1);
						// Supports are added by OR-ing flags. A truss adds RX, RY and RZ, and a
						// plane frame adds DZ, RX and RY. When both flags are set, each node gains
						// DZ, RX, RY and RZ. The node's ID is set to -1 while its supports change
						// and is restored afterwards.
						if (truss)
						{
							node.Support.DOFs |= SupportDOFs.RX;
							node.Support.DOFs |= SupportDOFs.RY;
							node.Support.DOFs |= SupportDOFs.RZ;
						}
						if (frame)
						{
							node.Support.DOFs |= SupportDOFs.DZ;
							node.Support.DOFs |= SupportDOFs.RX;
							node.Support.DOFs |= SupportDOFs.RY;
						}
						node.PrivateProjectSetID(oldId);
					}
				}

				// Look for old xml format (VA33 or less) has the data on Model node
				// otherwise it is in the new VA34 format with the data in Project node
				XElement project = model.Element("Project");
				// Criteria and loads are read only when the Project element is present under
				// Model.
				if (project != null)
				{
					mCriteria.Read(project, readRef, def);
					// The criteria and envelope parent get ID -1 and are added to the change
					// before FinishChange runs.
					mCriteria.PrivateProjectSetID(-1);
					change.Add(mCriteria);

					mLoadManager.Read(project, readRef, change);
					mLoadManager.EnvelopeParent.PrivateProjectSetID(-1);
					change.Add(mLoadManager.EnvelopeParent);
				}

				// The lambda gives every design element read here an ID of -1.
				mDesignProject.Read(model, Model, readRef, d => d.PrivateProjectSetID(-1)); // All design elements need to refer to the one in this project

				mAllSelectableObjectCache = null;
				// Only the first error is returned, but all warnings are.
				error = readRef.FirstError;
				warning = readRef.AllWarnings;
				FinishChange(change);
			}
			catch (Exception exc)
			{
				error = exc.Message;
			}
			FinishChange(change);
		}

		// The old xml format used different ids for each structural object and load instead of just an unique id across the objects.
		private int LargestLegacyID(XElement xmlData) 
        {
			// Every ID element anywhere in the XML counts. The explicit int conversion throws on a
			// non-integer value, and Read's catch turns that into the error.
			return xmlData.Descendants("ID").Select(x => (int)x).Map(z => z.Any() ? z.Max() : 1);
        }

		public static void WriteHeader(BinaryWriter writer)
		{
			// Writes exactly 27 characters. ReadHeader must read the same count, or the rest of
			// the stream will be misaligned.
			writer.Write("VisualAnalysis 23.0 Project".ToCharArray(0, 27));
		}

		public static string ReadHeader(BinaryReader reader)
		{
            return new string(reader.ReadChars(27));
        }

        #endregion


        #region Implementation of IVAProject

		public IReadOnlyDesignProject Design => mDesignProject;

		public IVATextReport ActiveTextReport => mReportManager.ActiveTextReport;


		public IEnumerable<ITextReport> ProjectReports => mReportManager.ProjectReports;


		/// <summary>
		/// Each report wrapper creates a Change whose ChangeType matches the kind of edit and lets
		/// the report manager fill it.
		/// </summary>
		public Change CreateNewReport()
		{
			Change ret = new Change(ChangeType.ReportCreated);
			mReportManager.CreateEmptyReport(ret);
			return ret;
		}

		public Change CreateReport(ITextReport style)
		{
			Change ret = new Change(ChangeType.ReportCreated);
			mReportManager.CreateReport(style, ret);
			return ret;			
		}
		
		public Change SaveActiveReportInProject(string name)
		{
			Change ret = new Change(ChangeType.ReportTemplate);
			mReportManager.SaveActiveReportInProject(name, ret);
			return ret;
		}
		
		public Change ActiveReportRename(string name)
		{
			Change ret = new Change(ChangeType.ReportTemplate);
			mReportManager.ActiveReportRename(name, ret);
			return ret;
		}

		public Change RemoveProjectReport(string name)
		{
			Change ret = new Change(ChangeType.ReportTemplate);
			mReportManager.RemoveProjectReport(name, ret);
			return ret;
		}
		
		/// <summary>
		/// The selected model objects and loads are gathered. A report is created only if something
		/// is selected and the built report includes at least one table. Otherwise an error Change
		/// is returned, and a null loadCase is named "loads" in the message.
		/// </summary>
		public Change CreateSelectedModelReport(LoadCase loadCase)
		{
			// Gather the items to report on
			List<IBaseData> available = new List<IBaseData>();
			available.AddRange(this.SelectedModelObjects());
			available.AddRange(this.SelectedLoads());

			// Create the report 
			if (available.Any())
			{
				BaseTextReport report = new VATextReport(this, loadCase, available);
				if (report.IncludedTables.Any())
					return CreateReport(report);
			}

			Change ret = new Change(ChangeType.ReportCreated);
			ret.ErrorMsg = "Nothing was found to report in the structure or " + (loadCase?.Name ?? "loads");
			return ret;
		}

		public Change CreateSelectedResultReport(ResultCase resultCase)
		{
			// resultCase must not be null, because its FullName is used in the failure message.
			Debugging.CheckCondition(resultCase != null);

			if (this.SelectedResultObjects().Any())
			{
				BaseTextReport report = new VATextReport(this, resultCase, this.SelectedResultObjects());
				if (report.IncludedTables.Any())
					return CreateReport(report);
			}

			Change ret = new Change(ChangeType.ReportCreated);
			ret.ErrorMsg = $"Nothing was found to report in '{resultCase.FullName}'?";
			return ret;
		}

		public Change CreateSelectedDesignReport()
		{
			// Works the same way as the model report, but for selected design objects, with no
			// case involved.
			if (this.SelectedDesignObjects().Any())
			{
				BaseTextReport report = new VATextReport(this, this.SelectedDesignObjects());
				if (report.IncludedTables.Any())
					return CreateReport(report);
			}

			Change ret = new Change(ChangeType.ReportCreated);
			ret.ErrorMsg = $"Nothing was found to report?";
			return ret;
		}

		/// <summary>
		/// Table-level edits use ReportTableSelect, ReportSettings or ReportTables, depending on
		/// whether they pick, format or add and remove tables.
		/// </summary>
		public Change ActiveReportSelectTable(string tableName)
		{
			Change ret = new Change(ChangeType.ReportTableSelect);
			mReportManager.ActiveReportSelectTable(tableName, ret);
			return ret;
		}

		public Change ActiveReportSortTableColumn(string tableName, int columnIndex)
		{
			Change ret = new Change(ChangeType.ReportSettings);
			mReportManager.ActiveReportSortTableOnColumn(tableName, columnIndex, ret);
			return ret;
		}

		public Change ActiveReportSetColumnJustification(ITableColumn column, Justification j)
		{
			Change ret = new Change(ChangeType.ReportSettings);
			mReportManager.ActiveReportSetColumnJustification(column, j, ret);
			return ret;
		}

		public Change ActiveReportRenameSelectedTable(string tableName)
		{
			Change ret = new Change(ChangeType.ReportSettings);
			mReportManager.ActiveReportRenameSelectedTable(tableName, ret);
			return ret;
		}

		/// <summary>
		/// The column indexes and table name are passed to the report manager unchanged.
		/// </summary>
		public Change ActiveReportMoveTableColumn(string tableName, int iColumnFrom, int iColumnTo)
		{
			Change ret = new Change(ChangeType.ReportSettings);
			mReportManager.ActiveReportMoveTableColumn(tableName, iColumnFrom, iColumnTo, ret);
			return ret;
		}

		/// <summary>
		/// One fraction per column is forwarded unchanged for the named table.
		/// </summary>
		public Change ActiveReportChangeColumnWidths(string tableName, double[] fractions)
		{
			Change ret = new Change(ChangeType.ReportSettings);
			mReportManager.ActiveReportChangeColumnWidths(tableName, fractions, ret);
			return ret;
		}
		
		/// <summary>
		/// The given list is forwarded as the active report's new table order.
		/// </summary>
		public Change ActiveReportRearrangeTables(IReadOnlyList<IReportTable> includedTables)
		{
			Change ret = new Change(ChangeType.ReportTables);
			mReportManager.ActiveReportRearrangeTables(includedTables, ret);
			return ret;
		}

		public Change ActiveReportAddTable(IReportTable table, int beforeTable)
		{
			Change ret = new Change(ChangeType.ReportTables);
			mReportManager.ActiveReportAddTable(table, beforeTable, ret);
			return ret;
		}
        
		public Change ActiveReportRemoveTable(IReportTable table)
		{
			Change ret = new Change(ChangeType.ReportTables);
			mReportManager.ActiveReportRemoveTable(table, ret);
			return ret;
		}
		
		/// <summary>
		/// The type argument T is forwarded unchanged to the report manager together with the
		/// filter.
		/// </summary>
		public Change ActiveReportChangeFilter<T>(ModelObjectFilter filter)
		{
			Change ret = new Change(ChangeType.ReportSettings);
			mReportManager.ActiveReportChangeFilter<T>(filter, ret);
			return ret;
		}

		public Change ActiveReportChangePrefix<T>(string prefix)
		{
			Change ret = new Change(ChangeType.ReportSettings);
			mReportManager.ActiveReportChangePrefix<T>(prefix, ret);
			return ret;
		}

		public Change ActiveReportClearFilters()
		{
			Change ret = new Change(ChangeType.ReportSettings);
			mReportManager.ActiveReportClearFilters(ret);
			return ret;
		}

		public Change ActiveReportSortColumn(string header)
		{
			Change ret = new Change(ChangeType.ReportSettings);
			mReportManager.ActiveReportSortTableColumn(header, ret);
			return ret;
		}

		public Change ActiveReportSortOrder(ColumnSortOrder option)
		{
			Change ret = new Change(ChangeType.ReportSettings);
			mReportManager.ActiveReportSortOrder(option, ret);
			return ret;
		}

		public Change ActiveReportWidthType(TableWidthType width)
		{
			Change ret = new Change(ChangeType.ReportSettings);
			mReportManager.ActiveReportWidthType(width, ret);
			return ret;
		}

		#endregion
	}
}
