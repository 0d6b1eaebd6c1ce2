/*
 * Keeps design-side state on top of an analysis project: design members built from beam members,
 * design points built from point supports and load points, and the plate and punching-shear
 * results of the last design run. AddDesignObjects wraps any model items not yet wrapped and
 * records them in a Change. DesignDone or AdoptResults replace the stored results, and
 * DeleteResults wipes them. Only members and points are persisted, between two version markers,
 * and reading ends by clearing results. Deep clones reuse the same binary write and read path.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using IXRARIX.ConcreteBending.Data.Design.Plates;
using IXRARIX.ConcreteBending.Data.Design.Beams;
using IXRARIX.ConcreteBending.Data.Structure.Model;
using IXRARIX.Data;
using IXRARIX.Data.Management;
using IXRARIX.ConcreteBending.Data.Structure;
using IXRARIX.Core.Interfaces;
using IXRARIX.Core.Utility;
using IXRARIX.Design.Plates.Concrete.SlabDesign.Punching;

namespace IXRARIX.ConcreteBending.Data.Design
{
	public class DesignProject : IReadOnlyDesignProject
    {
		private readonly Project mAnalysisProject;
		private readonly List<DesignPlate> mDesignPlates;
		private readonly DesignMemberCollection mDesignMembers;
        private readonly DesignPointCollection mDesignPoints;
		private readonly List<DesignPunchingGroup> mPunchingShearGroups;

		public DesignProject(Project project, Criteria criteria)
		{
			mAnalysisProject = project;
			mDesignPlates = new List<DesignPlate>();
			mDesignMembers = new DesignMemberCollection();
            mDesignPoints = new DesignPointCollection();
            mPunchingShearGroups = new List<DesignPunchingGroup>();
		}

	    /// <summary>
	    /// IsValid returns an error message. Only a null message lets the project's concrete
	    /// criteria take the template's values and be registered as modified. Otherwise the message
	    /// stays on the change and nothing is altered.
	    /// </summary>
	    public void ModifyParameters(ConcreteParameters template, Change change)
	    {
	        Debugging.AssertObject(template, "template sent to ModifyConcreteParameters");

	        change.ErrorMsg = template.IsValid();
	        if (change.ErrorMsg == null)
	        {
	            ConcreteParameters newCriteria = mAnalysisProject.Criteria.ConcreteCriteria;
	            newCriteria.PrivateProjectAssignment(template);
	            change.Modify(newCriteria);
	        }
	    }

		public void AddDesignObjects(IReadonlyModel model, Change change)
		{
			// Only members whose source is Beam get a design member.
			AddMissing(model.AllMembers.Where(m => m.Source == MemberSource.Beam), mDesignMembers,
				x => x.Member,
				x => new DesignMember(x));
			// Point supports and load points share one design point collection, so both are
			// handled as IDataPoint.
			AddMissing(model.PointSupports.Concat<IDataPoint>(model.LoadPoints), mDesignPoints,
				x => x.Item,
				x => new DesignPoint(x));

			// Each model item already wrapped is found through getModel. A design object is built
			// only for items not yet wrapped, so repeated calls add just the new ones. Except uses
			// default equality and also drops duplicates in the input.
			void AddMissing<TModel, TDesign>(IEnumerable<TModel> all, ManagingCollection<TDesign> current, Func<TDesign, TModel> getModel,
				Func<TModel, TDesign> build)
				where TDesign : BaseData, new()
			{
				foreach (TModel leftover in all.Except(current.Select(getModel)))
				{
				    TDesign newItem = build(leftover);
		            current.Add(newItem);
	                // Each new item is recorded in the change as well as added to the collection.
	                change.Add(newItem);
	            }
			}
		}

		public void ModifyDesignMembers(ModificationSet<DesignMember> members, Change change)
		{
			mDesignMembers.Modify(members, change);
		}

        public void ModifyDesignPoint(ModificationSet<DesignPoint> points, Change change)
        {
            mDesignPoints.Modify(points, change);
        }

		/// <summary>
		/// The marker written before and after the children lets Read confirm the stream is
		/// aligned. Members are written before points, and Read must consume them in that order.
		/// </summary>
		public void Write(BinaryWriter stream)
		{
			// !! changing anything of no consequence is a bad idea
			stream.Write(20211005);
            // write child classes down here
			mDesignMembers.Write(stream);
			mDesignPoints.Write(stream);
			// !! changing anything of no consequence is a bad idea
			stream.Write(20211005);
		}

		public void Read(BinaryReader stream, IReadReference proj)
		{
			// !! changing anything of no consequence is a bad idea
			int v = ReadFile.CheckVersion(stream, "DesignProject", 20211005);
            // read child classes down here
			mDesignMembers.Read(stream, proj);
		    // Streams older than the marker version carry no design points, so the point
		    // collection is read only when the version allows it.
		    if (v >= 20211005)
		    {
                mDesignPoints.Read(stream, proj);
            }
            // !! changing anything of no consequence is a bad idea
            ReadFile.DoubleCheckVersion(stream, v);
			// Plate and punching results are not persisted, so results are cleared after loading.
			// The throwaway Change only receives the DeleteUnityChecks flag.
			DeleteResults(new Change(ChangeType.Data));
		}

        /// <summary>
        /// Makes an independent copy by writing the members to memory and reading them back against
        /// the given project reference.
        /// </summary>
        public IEnumerable<DesignMember> DeepCloneMembers(IReadReference project)
        {
            DesignMemberCollection clone;
            using (var mem = new MemoryStream())
            {
                var writer = new BinaryWriter(mem);
                mDesignMembers.Write(writer);
                // Rewinds so the reader starts at the first byte written.
                mem.Seek(0, SeekOrigin.Begin);
                var reader = new BinaryReader(mem);
                clone = new DesignMemberCollection();
                clone.Read(reader, project);
            }
            return clone;
        }
		
		/// <summary>
		/// Same memory round-trip as DeepCloneMembers, applied to the design points.
		/// </summary>
		internal IEnumerable<DesignPoint> DeepClonePoints(IReadReference project)
		{
			DesignPointCollection clone;
			using (var mem = new MemoryStream())
			{
				var writer = new BinaryWriter(mem);
				mDesignPoints.Write(writer);
				mem.Seek(0, SeekOrigin.Begin);
				var reader = new BinaryReader(mem);
				clone = new DesignPointCollection();
				clone.Read(reader, project);
			}
			return clone;
		}

        public IEnumerable<DesignPunchingGroup> DesignPunchingGroups => mPunchingShearGroups;
        public IEnumerable<DesignMember> DesignMembers => mDesignMembers;
        public IEnumerable<DesignPlate> DesignPlates => mDesignPlates;
        /// <summary>
        /// Design members exist before any design run, so member results are detected by a non-null
        /// Check rather than by count.
        /// </summary>
        public bool HaveMemberChecks => mDesignMembers.Any(m => m.Check != null);
        public bool HavePlateChecks => mDesignPlates.Any();
        /// <summary>
        /// ToList gives callers a snapshot instead of a live view over the three collections.
        /// </summary>
        public IEnumerable<BaseData> AllSelectableObjects =>
            mDesignMembers.Concat<BaseData>(mDesignPlates).Concat(mDesignPoints).ToList();
        public IEnumerable<DesignPoint> DesignPoints => mDesignPoints;
        /// <summary>
        /// Clears plates and punching groups and nulls every member's Check, but keeps the design
        /// members themselves. It then flags the change so unity checks are dropped.
        /// </summary>
        internal void DeleteResults(Change change)
		{
			mDesignPlates.Clear();
			foreach (var designMember in DesignMembers)
			{
                designMember.PrivateProjectSuppressIDCheck(true);
				designMember.Check = null;
                designMember.PrivateProjectSuppressIDCheck(false);
            }
			mPunchingShearGroups.Clear();
			change.DeleteUnityChecks = true;
		}

		internal void DesignDone(DesignResult result)
		{
			SetDesign(result);
		}

		/// <summary>
		/// Clears this project's results, then rebuilds them from the other project's member, plate
		/// and punching checks.
		/// </summary>
		internal void AdoptResults(DesignProject other)
		{
			DeleteResults(new Change(ChangeType.Data));
			SetDesign(new DesignResult(other.mDesignMembers.Select(x => x.Check), other.mDesignPlates.Select(x => x.Check), other.mPunchingShearGroups.Select(x => x.Check)));
		}

		/// <summary>
		/// Plates and punching groups are rebuilt wholesale. Member checks are attached to existing
		/// design members matched by model member ID. Null checks and checks with no matching
		/// member are skipped, and members not named keep their current Check.
		/// </summary>
		private void SetDesign(DesignResult result)
		{
			SetDesign(mDesignPlates, result.MeshResults, MakeDesignPlate);
			foreach (var check in result.MemberResults)
			{
				if (check != null)
				{
					DesignMember match = mDesignMembers.FirstOrDefault(m => m.Member.ID == check.MemberID);
					if (match != null)	// don't know why this would be null because its a constructed collection...
                    {
                        match.PrivateProjectSuppressIDCheck(true);
                        match.Check = check;
                        match.PrivateProjectSuppressIDCheck(false);
                    }
				}
			}
			SetDesign(mPunchingShearGroups, result.PunchingResults, MakePunchingGroup);
		}
		
		/// <summary>
		/// Replaces the list contents with one transformed item per check, so an empty check
		/// sequence leaves the list empty.
		/// </summary>
		private static void SetDesign<TCheck, TDesign>(List<TDesign> collection, IEnumerable<TCheck> checks, Func<TCheck, TDesign> transform)
		{
			collection.Clear();
			collection.AddRange(checks.Select(check => transform(check)));
		}

		private DesignPlate MakeDesignPlate(PlateDesign check)
		{
			// If no model plate has the check's PlateID, FindModelPlate yields null and that null
			// is passed to the DesignPlate.
			return new DesignPlate(FindModelPlate(check.PlateID), check);
		}

		private DesignPunchingGroup MakePunchingGroup(PunchingCheck check)
		{
			return new DesignPunchingGroup(check.GroupName, check);
		}

		private Plate FindModelPlate(int id)
		{
			return mAnalysisProject.Model.Plates.FirstOrDefault(plate => plate.ID == id);
		}

        /// <summary>
        /// Validate returns no error for any pair, so no constraint is enforced between design
        /// members.
        /// </summary>
        private class DesignMemberCollection : ManagingCollection<DesignMember>
        {
            public DesignMemberCollection() : base("Design Member")
			{
			}
			
			protected override string DefaultPrefix => "DM";

            protected override string Validate(DesignMember a, DesignMember b)
            {
                return null;
            }
        }

        /// <summary>
        /// Validate likewise returns no error for any pair of design points.
        /// </summary>
        private class DesignPointCollection : ManagingCollection<DesignPoint>
        {
            public DesignPointCollection() : base("Design Point")
            {
            }

            protected override string DefaultPrefix => "DesignPoint";

            protected override string Validate(DesignPoint a, DesignPoint b)
            {
                return null;
            }
        }
	}
}
