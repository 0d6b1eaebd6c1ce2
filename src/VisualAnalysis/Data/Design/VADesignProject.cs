using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Xml.Linq;

using IXRARIX.Core.Interfaces;
using IXRARIX.Core.Utility;
using IXRARIX.Data;
using IXRARIX.Design.Members;
using IXRARIX.Design.Members.Results;
using IXRARIX.VisualAnalysis.Data.Design.Connections;
using IXRARIX.VisualAnalysis.Data.Results;
using IXRARIX.VisualAnalysis.Data.Structure;
using IXRARIX.Data.Management;
using Cartesian = IXRARIX.Core.Interfaces.Cartesian;
using MemberMeshResult = IXRARIX.Core.Engineering.MemberMesh.MemberMeshResult;

namespace IXRARIX.VisualAnalysis.Data.Design
{
	/// <summary>
	/// Manages transformation of structural model into groups with design results.
	/// </summary>
	public class VADesignProject : IReadOnlyDesignProject
	{
		readonly MemberDesignManager mMemberManager;
		readonly PlateDesignManager mPlateManager;
		readonly ConnectionManager mConnectionManager;

		ImmutableList<MemberCheckInfo> mMemberCache;
		ImmutableList<PlateCheckInfo> mPlateCache;

		#region ---------- Construction

		public VADesignProject()
		{
			mMemberManager = new MemberDesignManager();
			mPlateManager  = new PlateDesignManager();
			mConnectionManager = new ConnectionManager();

			mMemberCache = null;
			mPlateCache  = null;
		}

		#endregion

		#region ---------- Grouping queries

		/// <summary>
		/// Look up the group a member is a part of, or null.
		/// </summary>
		public DesignGroup FindGroup(Member member)
		{
			return mMemberManager.FindGroup(member);
		}

		/// <summary>
		/// Look up the group a member is a part of, or null.
		/// </summary>
		public DesignGroup FindGroup(DesignMember member)
		{
			return mMemberManager.FindGroup(member);
		}

		public bool HaveUngroupedMembers
		{
			get { return mMemberManager.HaveUngroupedMembers; }
		}

		public bool HaveUngroupedPlates
		{
			get { return mPlateManager.HaveUngroupedPlates; }
		}

		public bool HaveUngroupedConnections
		{
			get { return mConnectionManager.HaveUngroupedConnections; }
		}

		/// <summary>
		/// Look up the mesh a plate is a part of, or null.
		/// </summary>
		public DesignMesh FindMesh(DesignPlate plate)
		{
			return mPlateManager.FindMesh(plate);
		}

		/// <summary>
		/// Look up the group a connection is a part of, or null.
		/// </summary>
		public ConnectionGroup FindGroup(Connection connection)
		{
			return mConnectionManager.FindGroup(connection);
		}

		#endregion

		#region ---------- Design status

		/// <summary>
		/// Take the results of a design analysis and put them onto the
		/// appropriate DesignGroups.
		/// </summary>        
		internal Change DesignDone(DesignResult result)
		{
			mMemberCache = result?.MemberResults;
			mPlateCache = result?.MeshResults;

			if (result != null)
			{
				if (result.MemberResults != null)
				{
					foreach (var check in result.MemberResults)
					{
						if (check != null)
						{
							// lookup member, set new member check
							var member = mMemberManager.DesignMembers
								                       .FirstOrDefault(m => m.ID == check.Check.MemberID);
							if (member != null)
							{
								// ID checking is suppressed only around the assignment, because
								// the Check setter would otherwise validate the ID.
								member.PrivateProjectSuppressIDCheck(true);
								member.Check = check.Check;
								member.PrivateProjectSuppressIDCheck(false);
							}
						}
					}
				}

				if (result.MeshResults != null)
				{
					foreach (var check in result.MeshResults)
					{
						if (check != null)
						{
							// lookup plate, set new plate check
							var plate = mPlateManager.DesignPlates
								                     .FirstOrDefault(p => p.ID == check.Check.PlateID);
							if (plate != null)
							{
								plate.PrivateProjectSuppressIDCheck(true);
								plate.Check = check.Check;
								plate.PrivateProjectSuppressIDCheck(false);
							}
						}
					}
				}
			}
			return new Change(ChangeType.DesignDone) { ErrorMsg = result?.TaskInfo?.Error?.Heading };
		}

		#endregion

		#region ---------- UI actions

		public void ModifyDesignMeshes(ModificationSet<DesignMesh> meshes, Change change)
		{
			mPlateManager.ModifyDesignMeshes(meshes, change);
		}

		public void ModifyDesignGroups(ModificationSet<DesignGroup> group, Change change)
		{
			mMemberManager.ModifyDesignGroups(group, change);
		}

	    /// <summary>
	    /// Apply the results of an optimization: set sections and materials.
	    /// </summary>
	    public void ApplyOptimization(IEnumerable<GroupOptimization> results, Change change)
		{
			mMemberManager.ApplyOptimization(results, change);
		}

	    public void ApplyMeshOptimization(MeshOptimization result, Change change)
		{
			mPlateManager.ApplyMeshOptimization(result, change);
		}

		public void ModifyConnectionGroup(ModificationSet<ConnectionGroup> group, Change change, IReadonlyModel model)
		{
			mConnectionManager.ModifyGroup(group, change, model);
		}

		#endregion

		#region ---------- Data requests (slightly less user action, slightly more programatic event response)

		public void DeleteConnectionGroups(IEnumerable<ConnectionGroup> groups, Change change)
		{
			mConnectionManager.DeleteGroups(groups, change);
		}

		public void DeleteDesignMeshes(IEnumerable<DesignMesh> meshes, Change change)
		{
			mPlateManager.DeleteMeshes(meshes, change);
		}

		/// <summary>
		/// Eliminate groupings and regroup immediately back down to the level
		/// defined by objects in the model, per design material and section.
		/// </summary>
		public void UnGroupSelected(Change change)
		{
			mMemberManager.UnGroupSelected(change);
			mPlateManager.UnGroupSelected(change);
			mConnectionManager.UnGroupSelected(change);
		}

		/// <summary>
		/// Add a new design member group comprised of the given members.
		/// </summary>        
		public void AddGroup(string name, MemberDesignType type, IEnumerable<DesignMember> members, DesignParameterCriteria criteria, Change change)
		{
			mMemberManager.AddGroup(name, type, members, criteria, change);
		}

		public void AddGroups(DesignParameterCriteria criteria, Cartesian vertDir, Change change)
		{
			mMemberManager.AddGroups(criteria, vertDir, change);
		}

		/// <summary>
		/// Add the given design members to the given group. If they aren't already in the
		/// project they will be added. This moves them if they're in another group
		/// already but doesn't change the groups otherwise.
		/// </summary>        
		public void AddToGroup(DesignGroup group, IEnumerable<DesignMember> toAdd, Change change)
		{
			mMemberManager.AddToGroup(group, toAdd, change);
		}

		public void DeleteDesignGroups(IEnumerable<DesignGroup> groups, Change change)
		{
			mMemberManager.DeleteDesignGroups(groups, change);
		}

		/// <summary>
		/// Add a new connection design group of the given name and type containing the given connections.
		/// </summary>
		public void AddConnectionGroup(string name, CxnType type, IEnumerable<Connection> connections, IReadonlyModel model, Change change)
		{
			mConnectionManager.AddGroup(name, type, connections, model, change);
		}

		/// <summary>
		/// Add the given design connections to the given group.
		/// </summary>
		public void AddToCxnGroup(ConnectionGroup group, IEnumerable<Connection> toAdd, IReadonlyModel model, Change change)
		{
			mConnectionManager.AddToCxnGroup(group, toAdd, model, change);
		}

		/// <summary>
		/// Design the connections in this group, possibly using its criteria or checking each connection independently
		/// </summary>
		/// <param name="group"></param>
		/// <param name="show"></param>
		public void DesignCxnGoup(ConnectionGroup group, IReadOnlyVAProject project, Action<string> show)
		{
			mConnectionManager.DesignGroup(group, project, show);
		}

		/// <summary>
		/// Add a new (quad) mesh comprised of the given design plates.
		/// </summary>        
		public void AddMesh(string name, IEnumerable<DesignPlate> plates, int? areaID, Change change)
		{
			mPlateManager.AddMesh(name, plates, areaID, change);
		}

		/// <summary>
		/// Add the given design plates to the given (quad) mesh. If they aren't already in the
		/// project they will be added. This moves them if they're in another mesh
		/// already but doesn't change the meshes otherwise.
		/// </summary>        
		public void AddToMesh(DesignMesh mesh, IEnumerable<DesignPlate> toAdd, Change change)
		{
			mPlateManager.AddToMesh(mesh, toAdd, change);
		}

		#endregion

		#region ---------- Serialization

		/// <summary>
		/// The version stamp brackets the three manager sections; their order must match Read.
		/// </summary>
		public void Write(BinaryWriter stream)
		{
			stream.Write(20190403);

			mMemberManager.Write(stream);
			mPlateManager.Write(stream);
			mConnectionManager.Write(stream);

			stream.Write(20190403);
		}

		public void Read(BinaryReader stream, IReadReference proj)
		{
			// Older files are read by version: stamps from 20170321 on have a connection section,
			// and the 20180423 format has one extra boolean, which is read and discarded.
			var ver = ReadFile.CheckVersion(stream, "VADesignProject", 20190403);
			mMemberManager.Read(stream, proj);
			mPlateManager.Read(stream, proj);
			if (ver >= 20170321)
				mConnectionManager.Read(stream, proj);
			if (ver == 20180423)
				stream.ReadBoolean();
			ReadFile.DoubleCheckVersion(stream, ver);
			// Checks are not restored from the file, so any stale ones are cleared and unity
			// checks are flagged for deletion.
			DeleteResults(new Change(ChangeType.Data));
		}

		/// <summary>
		/// The XML form first creates design objects for every model member and plate and registers
		/// them, so the group and mesh elements can resolve their references.
		/// </summary>
		public void Read(XElement xModel, IReadonlyModel model, IReadReference project, Action<BaseData> RegisterNewObject)
		{
			var change = new Change(ChangeType.Data);
			AddDesignDataObjects(model, true, change);
			foreach (var added in change.Added)
			{
				RegisterNewObject(added);
				project.SetObject(added);
			}

			mMemberManager.Read(xModel.Element("DesignGroups"), project);
			mPlateManager.Read(xModel.Element("DesignMeshes"), project);
		}

		#endregion

		#region ---------- Miscellaneous

		/// <summary>
		/// Remove any existing analysis results
		/// </summary>
		internal void DeleteResults(Change change)
		{
			foreach (var member in DesignMembers)
			{
				member.PrivateProjectSuppressIDCheck(true);
				member.Check = null;
				member.PrivateProjectSuppressIDCheck(false);
			}

			foreach (var plate in DesignPlates)
			{
				plate.PrivateProjectSuppressIDCheck(true);
				plate.Check = null;
				plate.PrivateProjectSuppressIDCheck(false);
			}

			foreach (var connection in Connections)
			{
				connection.PrivateProjectSuppressIDCheck(true);
				connection.Check = null;
				connection.PrivateProjectSuppressIDCheck(false);
			}

			// Current capacities are dependent on results... Unity checks should be deleted as well.
			change.DeleteUnityChecks = true;
		}

		/// <summary>
		/// Drops every optimized section, which removes the "~" flag from member names and ratios.
		/// </summary>
		internal void DeleteOptimizedSections(Change change)
		{
			foreach (var member in DesignMembers)
			{
				member.PrivateProjectSuppressIDCheck(true);
				member.ClearOptimizedSection();
				member.PrivateProjectSuppressIDCheck(false);
			}

			change.DeleteUnityChecks = true;
		}

		internal AutoGroup.Input AutoGroupInput(bool createGenericGroups, DesignParameterCriteria criteria,
			Cartesian verticalDirection, bool copy, IReadReference references)
		{
			return mMemberManager.AutoGroupInput(createGenericGroups, criteria, verticalDirection, copy, references);
		}

		/// <summary>
		/// Update the design project to reflect the results of an AutoGroup or related operation.
		/// </summary>
		/// <param name="history"></param>
		/// <param name="change"></param>
		public void OnAutoGroupFinished(AutoGroup.History history, Change change)
		{
			mMemberManager.OnAutoGroupFinished(history, change);
		}

		internal AutoMesh.Input AutoMeshInput(bool copy, IReadReference references)
		{
			IEnumerable<DesignPlate> plates = mPlateManager.DesignPlates;
			IReadOnlyList<DesignMesh> meshes = mPlateManager.DesignMeshes;

			// With copy set, the managers are cloned so the auto-mesh run works on separate
			// objects instead of the live project.
			if (copy)
			{
				var clone = mPlateManager.DeepClone(references);
				plates = clone.DesignPlates;
				meshes = clone.DesignMeshes;

				// suppress checking for reference ID because design plates must
				// have their ConnectionNodes (reference MemberNodes) added before
				// they are referenceable. Individual plates will have to be checked
				// when output to ensure references are maintained
				foreach (var mesh in meshes.Where(g => g.IsAutoGroup))
					mesh.PrivateProjectSuppressIDCheck(true);
			}

			return new AutoMesh.Input(plates, meshes);
		}

		/// <summary>
		/// Update the design project to reflect the results of an AutoMesh or related operation.
		/// </summary>
		/// <param name="history"></param>
		/// <param name="change"></param>
		public void OnAutoMeshFinished(AutoMesh.History history, Change change)
		{
			// Nothing is applied when the run reports an error.
			if (history.TaskInfo.Error == null)
			{
				// Checks stay off while meshes are added, removed and refilled, since plates may
				// be referenced before their nodes exist.
				foreach (var mesh in DesignMeshes.Where(g => g.IsAutoGroup))
					mesh.PrivateProjectSuppressIDCheck(true);

				// Empty meshes are removed first, then new meshes are added, and only then are
				// plates moved; a plate can only be added to a mesh that already belongs to the
				// project.
				foreach (var mesh in history.EmptyMeshes)
				{
					mPlateManager.RemoveMesh(mesh);
					change.Remove(mesh);
				}

				foreach (var mesh in history.NewMeshes)
				{
					mPlateManager.AddMesh(mesh);
					change.Add(mesh);
				}

				foreach (var pair in history.ToRemove)
				{
					var mesh = pair.Item2;
					mesh.Remove(pair.Item1);
					change.Modify(mesh);
				}

				foreach (var pair in history.ToAdd)
				{
					var mesh = pair.Item2;
					mesh.Add(pair.Item1);
					change.Modify(mesh);
				}

				// Checks are turned back on for all meshes, not only auto groups, so any mesh left
				// suppressed is reset.
				foreach (var mesh in DesignMeshes)
					mesh.PrivateProjectSuppressIDCheck(false);
			}
		}

		public AutoConnections.Input GetAutoConnectionInput(bool copy, bool needGroupWork, IReadReference references, IReadonlyModel model)
		{
			return mConnectionManager.AutoGroupInput(copy, needGroupWork, references, model);
		}

		public void OnAutoConnectionFinished(AutoConnections.History history, Change change)
		{
			mConnectionManager.OnAutoConnectionFinished(history, change);
		}

		/// <summary>
		/// Add design members and plates for anything in the given model that doesn't already have one.
		/// </summary>
		public void AddDesignDataObjects(IReadonlyModel model, bool wantConnections, Change change)
		{
			mMemberManager.AddDesignMembers(model.Members, change);
			mPlateManager.AddDesignPlates(model.AllPlates, change);

			if (wantConnections)
				mConnectionManager.AddConnections(model.Members, change);
		}

		public void DeleteConnections(Change change)
		{
			mConnectionManager.DeleteConnections(change);
		}

		/// <summary>
		/// Returns a new list on every call, so callers may change it without affecting the
		/// project.
		/// </summary>
		public IEnumerable<BaseData> AllSelectableObjects
		{
			get
			{
				var result = new List<BaseData>();

				result.AddRange(DesignMembers);
				result.AddRange(DesignPlates);
				result.AddRange(Connections);
				result.AddRange(mMemberManager.DesignGroups);
				result.AddRange(mPlateManager.DesignMeshes);
				result.AddRange(mConnectionManager.ConnectionGroups);

				return result;
			}
		}

		#endregion

		#region ---------- Read only access to data

		public IReadOnlyList<DesignGroup> DesignGroups
		{
			get { return mMemberManager.DesignGroups; }
		}

		public IReadOnlyList<DesignMesh> DesignMeshes
		{
			get { return mPlateManager.DesignMeshes; }
		}

		public IEnumerable<ConnectionGroup> ConnectionGroups
		{
			get { return mConnectionManager.ConnectionGroups; }
		}

		public IEnumerable<DesignMember> DesignMembers
		{
			get { return mMemberManager.DesignMembers; }
		}

		public IEnumerable<DesignPlate> DesignPlates
		{
			get { return mPlateManager.DesignPlates; }
		}

		public IEnumerable<Connection> Connections
		{
			get { return mConnectionManager.Connections; }
		}

		public bool HaveMemberChecks
		{
			get
			{
				return mMemberManager.HaveMemberChecks;
			}
		}

		public bool HavePlateChecks
		{
			get
			{
				return mPlateManager.HavePlateChecks;
			}
		}

        #endregion

        /// <summary>
        /// Replaces this project's checks with those of another project, matched by ID. Checks
        /// whose ID has no match here are dropped, and the cached result lists are cleared.
        /// </summary>
        internal void AdoptResults(VADesignProject other)
		{
			var change = new Change(ChangeType.Data);
			// Existing checks are cleared first, so an object with no match in the other project
			// ends with no check.
			DeleteResults(change);

			mMemberCache = null;
			mPlateCache  = null;

			foreach (var check in other.mMemberManager.DesignMembers.Select(o => o.Check))
			{
				if (check != null)
				{
					// lookup member, add member check
					var member = mMemberManager.DesignMembers
						.FirstOrDefault(m => m.ID == check.MemberID);
					if (member != null)
					{
						member.PrivateProjectSuppressIDCheck(true);
						member.Check = check;
						member.PrivateProjectSuppressIDCheck(false);
					}
				}
			}

			foreach (var check in other.mPlateManager.DesignPlates.Select(o => o.Check))
			{
				if (check != null)
				{
					// lookup plate, add plate check
					var plate = mPlateManager.DesignPlates
						.FirstOrDefault(p => p.ID == check.PlateID);
					if (plate != null)
					{
						plate.PrivateProjectSuppressIDCheck(true);
						plate.Check = check;
						plate.PrivateProjectSuppressIDCheck(false);
					}
				}
			}

			foreach (var check in other.mConnectionManager.Connections)
			{
				var connect = check.Check;
				if (connect != null)
				{
					// lookup connection, add connection check
					var connection = mConnectionManager.Connections
						.FirstOrDefault(m => m.ID == connect.ConnectionID);
					if (connection != null)
					{
						connection.PrivateProjectSuppressIDCheck(true);
						connection.Check = connect;
						// CanCheck is copied along with the check only when a check exists.
						connection.CanCheck = check.CanCheck;
						connection.PrivateProjectSuppressIDCheck(false);
					}
				}
			}
		}

		internal DesignInput DesignInput(IEnumerable<Node> nodes,
			IEnumerable<Member> members,
			IEnumerable<double> liveLoadReductions,
			IEnumerable<ResultCase> results,
			IReadReference reference,
			bool copy,
			MemberMeshResult memberMesh,
			bool isAISCDirect)
		{
			var memberManager = mMemberManager;
			var plateManager = mPlateManager;
			// With copy set, the groups and meshes are deep-cloned so the design run does not
			// touch live objects; the cached result lists are passed as-is in both cases.
			if(copy)
			{
				memberManager = mMemberManager.DeepClone(reference);
				plateManager = mPlateManager.DeepClone(reference);
			}

			return new DesignInput(nodes, members, memberMesh, liveLoadReductions, results,
				isAISCDirect, memberManager.DesignGroups, plateManager.DesignMeshes, mMemberCache, mPlateCache);
		}

		public string NextMemberGroupName()
		{
			return mMemberManager.NextGroupName();
		}

		public bool ValidateMemberGroupName(string name)
		{
			return mMemberManager.ValidateGroupName(name);
		}

		public string NextPlateMeshName()
		{
			return mPlateManager.NextMeshName();
		}

		public bool ValidatePlateMeshName(string name)
		{
			return mPlateManager.ValidateMeshName(name);
		}

		public string NextConnectionGroupName()
		{
			return mConnectionManager.NextGroupName();
		}

		public bool ValidateConnectionGroupName(string name)
		{
			return mConnectionManager.ValidateGroupName(name);
		}

		public void OnDeleteAnalysisResults()
		{
			mMemberCache = null;
			mPlateCache  = null;
		}
	}
}
