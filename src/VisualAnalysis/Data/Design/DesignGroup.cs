using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics.Contracts;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using IXRARIX.Core.Interfaces;
using IXRARIX.Core.Utility;
using IXRARIX.Data;
using IXRARIX.Data.Shapes;
using IXRARIX.Design.Members;
using IXRARIX.Design.Members.Concrete;

namespace IXRARIX.VisualAnalysis.Data.Design
{
    /// <summary>
    /// A group of members that have the same design constraints and design results.
    /// </summary>
    public class DesignGroup : BaseData, IReadOnlyList<DesignMember>
    {
        /// <summary>
        /// The parameters used to construct the designs of the Design Members.
        /// </summary>
        private ParametersBuilder mParameters;

        /// <summary>
        /// List of Design Members in this group.
        /// </summary>
        private readonly List<DesignMember> mMembers;


        /// <summary>
        /// Whether this group has auto-configured its parameters to match the selected members.
        /// </summary>
        private bool mIsAutoGroup;

        /// <summary>
        /// Search Parameters from the most recent optimization run. May be null if never optimized.
        /// </summary>
        private ISectionSearchParameters mLastSearchParameters;

        /// <summary>
        /// Default constructor.
        /// </summary>
        /// <remarks>
        /// DesignGroup is not valid at instantiation due to the null design parameters.
        /// </remarks>
        public DesignGroup()
            : base("Dummy DG")
        {
            // The parameters stay null here, so Parameters, IsValid and Write fail until Read or a
            // project assignment sets them.
            mMembers   = new List<DesignMember>();
            mIsAutoGroup  = false;
            mParameters   = null;
            mLastSearchParameters = null;
        }

        /// <summary>
        /// Initialize a group with name, and original parameters.
        /// </summary>
        /// <param name="name">The group's name.</param>
        /// <param name="designType">The material type to construct.</param>
        /// <param name="autoGroup">whether this group is an autoGroup</param>
        /// <param name="criteria">Initial design parameter criteria.</param>
        public DesignGroup(string name, MemberDesignType designType, bool autoGroup, DesignParameterCriteria criteria)
            : base(name)
        {
            mMembers   = new List<DesignMember>();
            mIsAutoGroup  = autoGroup;
            mParameters   = ParameterFactory.Create(criteria, designType);

            // Parameters are kept frozen; the Parameters getter checks this, and every change goes
            // through a clone that is frozen again.
            mParameters.Freeze();
            mLastSearchParameters = null;
        }

        /// <summary>
        /// Copy constructor.
        /// </summary>
        /// <param name="toCopy">The group to be copied.</param>
        public DesignGroup(DesignGroup toCopy, bool copyMembers = true)
            : base(toCopy)
        {
            Debugging.AssertObject(toCopy, "toCopy sent to DesignGroup");

            mMembers    = new List<DesignMember>();
            if (copyMembers)
            {
                // With copyMembers false the copy keeps the settings but starts empty, so members
                // need not be shared between groups.
                AddMembers(toCopy.mMembers);
            }
            mIsAutoGroup = toCopy.mIsAutoGroup;
            mParameters  = toCopy.Parameters.Clone();
            mParameters.Freeze();
            mLastSearchParameters = toCopy.mLastSearchParameters;
        }

        /// <summary>
        /// Initialize any parameters dependent on the section.
        /// </summary>
        public void Initialize(ISection section)
        {
            // Works on a clone because the stored parameters are frozen; non-concrete groups are
            // left unchanged.
            var concrete = Parameters.Clone() as ConcreteParametersBuilder;
            if (concrete != null)
            {
                concrete.InitializeColumnRebar(section);
                AssignParameterValues(concrete);
            }
        }

        /// <summary>
        /// Checks the Design Group validity.
        /// </summary>
        /// <returns> Error message if invalid, null if valid. </returns>
        public override string IsValid()
        {
            var baseMessage = mParameters.IsValid();
            // The parameter message wins; the stored search parameters are only checked when the
            // parameters pass and a search was saved.
            return baseMessage ?? mLastSearchParameters?.IsValid();
        }

        /// <summary>
        /// Assigns all private members to match input.
        /// </summary>
        /// <param name="toCopy">The input object to copy.</param>
        public override void PrivateProjectAssignment(IBaseData toCopy)
        {
            var group = toCopy as DesignGroup;
            base.PrivateProjectAssignment(group);

            // Goes through the internal setter so no project ID check is made during project
            // assignment.
            InternalAssignParameters(group.Parameters);
            // The old list is cleared first so change handlers are detached from members the
            // source group no longer holds.
            ClearMemberList();
            AddMembers(group.mMembers);
            mIsAutoGroup = group.mIsAutoGroup;
            mLastSearchParameters = group.mLastSearchParameters;
        }

        /// <summary>
        /// Project deletion cleanup.
        /// </summary>
        public override void PrivateProjectDelete()
        {
            ClearMemberList();
            base.PrivateProjectDelete();
        }

        public override bool DefersSelection => mMembers.Any();

        /// <summary>
        /// With members, selection follows them: the group is selected if any member is; an empty
        /// group uses its own flag.
        /// </summary>
        public override bool IsSelected => mMembers.Any(m => m.IsSelected) || (!mMembers.Any() && base.IsSelected);

        public override void PrivateProjectSelect(SelectAction action)
        {
            foreach (var member in mMembers)
            {
                member.PrivateProjectSelect(action);
            }

            // A group with members does not keep its own selection state; only an empty group
            // stores it.
            if (!mMembers.Any())
                base.PrivateProjectSelect(action);
        }

        /// <summary>
        /// Respond to changes in Members.
        /// </summary>
        /// <param name="sender">The object responsible for the update.</param>
        /// <param name="args">The event under consideration.</param>
        protected override void OnReferenceNotification(object sender, DataChangeEventArgs args)
        {
            // update not after being added
            if (ID < 0)
                return;

            var dm = sender as DesignMember;
            // Notifications from anything other than a member currently in this group are ignored.
            if (dm == null || !mMembers.Contains(sender))
                return;

            // transfer removal notify (should occur before project remove)
            if (args.State == DataState.NeedsDelete)
            {
                // The member is dropped and the handler detached before the member itself is
                // deleted, so the saved list never holds a deleted ID.
                InternalRemoveMember(dm);
                NotifyModify(args);
                return;
            }

            base.OnReferenceNotification(sender, args);
        }

        /// <summary>
        /// Serialize for data persistence.
        /// </summary>
        /// <param name="stream">BinaryWriter for writing to the database.</param>
        public override void Write(BinaryWriter stream)
        {
            // The version is written first and repeated last; Read checks both, so any field added
            // between must bump both numbers and Read together.
            stream.Write(20180423); // version last modified

            base.Write(stream);

            stream.Write(mMembers.Count);
            foreach (var member in mMembers)
            {
                var id = member.ID;
                // Members are saved by project ID, so each must already belong to the project.
                Debugging.AssertCondition(id >= 0, "should be project owned");
                stream.Write(id);
            }

            stream.Write(mIsAutoGroup);
            // The design type comes before the parameters because Read needs it to create the
            // right parameter class before reading them.
            stream.Write((short) mParameters.DesignType);
            mParameters.Write(stream);

            // A null marker is written so a group never optimized round-trips with null search
            // parameters.
            ReadFile.WriteNull(mLastSearchParameters, () => SearchParametersFactory.Write(mLastSearchParameters, stream), stream);

            stream.Write(20180423); // duplicate version number for safety
        }

        /// <summary>
        /// De-serialize from database.
        /// </summary>
        /// <param name="stream">Input stream.</param>
        /// <param name="project">Project for project-owned reference matching.</param>
        public override void Read(BinaryReader stream, IReadReference project)
        {
            var version = ReadFile.CheckVersion(stream, nameof(DesignGroup), 20180423);

            base.Read(stream, project);

            // The member list must be read in the same order as Write: count, IDs, auto flag,
            // type, parameters, search parameters.
            var count = stream.ReadInt32();
            for (int i = 0; i < count; i++)
            {
                var member = project.ReadProjectID<DesignMember>(stream);
                InternalAddMember(member);
            }
            mIsAutoGroup = stream.ReadBoolean();

            {
                var type = stream.ReadInt16();
                // Built from default criteria and then overwritten by the stored values.
                mParameters = ParameterFactory.Create(DesignParameterCriteria.Default, (MemberDesignType) type);
                mParameters.Read(stream, project);
                mParameters.Freeze();
            }

            // Files older than this version hold an extra boolean that is read and discarded to
            // keep the stream aligned.
            if (version < 20180423)
            {
                // read autoComplete bool
                stream.ReadBoolean();
            }

            mLastSearchParameters = ReadFile.ReadNull(() => SearchParametersFactory.Read(stream), stream);

            // Fails if the trailing version does not match, catching a read that went out of step
            // with the write.
            ReadFile.DoubleCheckVersion(stream, version);
        }

        /// <summary>
        /// Read from XML legacy
        /// </summary>
        public override void Read(XElement xData, IReadReference project)
        {
            base.Read(xData, project);

            mIsAutoGroup = xData.ParseBool("WasAutoGroup");

            // The design type has to be known before the parameters can be created and filled from
            // the matching element.
            mParameters = ParameterFactory.Create(DesignParameterCriteria.Default, GetMemberDesignType(xData));
            ReadMaterialDesignParameters(xData, project);
            mParameters.Freeze();

            // Descendants matches MemberID at any depth below the group element, not only its
            // direct children.
            foreach (var xMemberID in xData.Descendants("MemberID"))
            {
                var dm = project.ObjectsByType<DesignMember>()
                                .FirstOrDefault(xDataMember => xDataMember.Member.ID == DoubleUtility.TryParse(xMemberID.Value));
                if (dm == null)
                {
                    project.SetWarning("Unable to match a design member(s) with the Legacy 'MemberID'");
                    continue;
                }

                // Members whose material or section do not suit the parameters are left out with a
                // warning rather than failing the load.
                if (mParameters.IsValid(dm.Material, dm.Section))
                {
                    InternalAddMember(dm);
                }
                else
                {
                    project.SetWarning("Unable to add member(s) to a Design Group.");
                }
            }

            // Legacy files hold no search parameters, so a loaded group starts as never optimized.
            mLastSearchParameters = null;
        }

        private MemberDesignType GetMemberDesignType(XElement xData)
        {
            // Takes the first child element whose name ends in "Parameters", case-insensitively; a
            // missing element is fatal.
            var xDtype = xData.Elements().FirstOrDefault(e => e.Name.ToString().EndsWith("Parameters", StringComparison.CurrentCultureIgnoreCase));
            if (xDtype is null) throw new IXRARIXException("Unable to find material design parameters from the Legacy xml Design Group");

            switch (xDtype.Name.ToString())
            {
                case "AluminumDesignParameters":
                    return MemberDesignType.Aluminum;

                case "CFSDesignParameters":
                    return MemberDesignType.ColdForm;

                case "ConcreteDesignParameters":
                    if (!xDtype.Elements("IsColumn").Any()) throw new IXRARIXException("Unable to find 'IsColumn' from the Concrete Design Parameters.");
                    // Concrete needs the IsColumn flag to tell column from beam, so its absence is
                    // an error.
                    return xDtype.ParseBool("IsColumn") ? MemberDesignType.ConcreteColumn : MemberDesignType.ConcreteBeam;

                case "GenericDesignParameters":
                    return MemberDesignType.Generic;

                case "SteelDesignParameters":
                    return MemberDesignType.Steel;

                case "WoodDesignParameters":
                    return MemberDesignType.Wood;

                default:
                    throw new IXRARIXException("");
            }
        }

        private void ReadMaterialDesignParameters(XElement xData, IReadReference project)
        {
            switch (mParameters.DesignType)
            {
                case MemberDesignType.Aluminum:
                    mParameters.Read(xData.Element("AluminumDesignParameters"), project);
                    break;

                case MemberDesignType.ColdForm:
                    mParameters.Read(xData.Element("CFSDesignParameters"), project);
                    break;

                case MemberDesignType.ConcreteColumn:
                case MemberDesignType.ConcreteBeam:
                    mParameters.Read(xData.Element("ConcreteDesignParameters"), project);
                    break;

                case MemberDesignType.Generic:
                    mParameters.Read(xData.Element("GenericDesignParameters"), project);
                    break;

                case MemberDesignType.Steel:
                    mParameters.Read(xData.Element("SteelDesignParameters"), project);
                    break;

                case MemberDesignType.Wood:
                    mParameters.Read(xData.Element("WoodDesignParameters"), project);
                    break;

                default:
                    throw new IXRARIXException("designType type not recognized");
            }
        }

        /// <summary>
        /// Gets the design parameters of this Design Group.
        /// </summary>
        /// <returns>An object producing DesignParameters of the appropriate material type.</returns>
        public ParametersBuilder Parameters
        {
            get
            {
                // Guards the rule that the stored parameters are frozen whenever they are read.
                Debugging.CheckCondition(mParameters.IsFrozen);
                return mParameters;
            }
        }

        /// <summary>
        /// Sets the design parameters of the group.
        /// </summary>
        /// <param name="toCopy">An instance of Design Parameters.</param>
        public void AssignParameterValues(ParametersBuilder toCopy)
        {
            CheckID();
            InternalAssignParameters(toCopy);
        }

        private void InternalAssignParameters(ParametersBuilder toCopy)
        {
            Debugging.AssertObject(toCopy, "parameters sent to AssignParameterValues");
            // The type must not change, since the group's design type and Write depend on the
            // concrete parameter class.
            Debugging.AssertCondition(toCopy.GetType() == mParameters.GetType() , "parameter type must match in AssignParameterValues");

            // Stored as a frozen clone so later edits to the caller's builder do not reach the
            // group.
            mParameters = toCopy.Clone();
            mParameters.Freeze();
        }


        /// <summary>
        /// Gets an enumerator to loop over the DesignMembers.
        /// </summary>
        /// <returns>An enumerator.</returns>
        public IEnumerator<DesignMember> GetEnumerator()
        {
            return mMembers.GetEnumerator();
        }

        /// <summary>
        /// Gets an enumerator to loop over the DesignMembers.
        /// </summary>
        /// <returns>An enumerator.</returns>
        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        public DesignMember this[int index] => mMembers[index];

        public int Count => mMembers.Count;

        /// <summary>
        /// True if no Design Members.
        /// </summary>
        public bool IsEmpty => !HasMembers;

        /// <summary>
        /// True if any Design Members.
        /// </summary>
        public bool HasMembers => mMembers.Any();

        /// <summary>
        /// True if the Design Group has been automatically generated
        /// </summary>
        public bool IsAutoGroup
        {
            get => mIsAutoGroup;
            set
            {
                CheckID();
                mIsAutoGroup = value;
            }
        }

        /// <summary>
        /// Add a Design Member
        /// </summary>
        /// <param name="member">The Design Member to be added to the Design Group.</param>
        public void Add(DesignMember member)
        {
            CheckID();

            Debugging.AssertCondition(member != null, "member does not exist");

            InternalAddMember(member);
        }

        public bool Remove(DesignMember member)
        {
            CheckID();
            return InternalRemoveMember(member);
        }

        public void RemoveRange(IEnumerable<DesignMember> members)
        {
            foreach(var m in members)
                Remove(m);
        }

        /// <summary>
        /// Clears all of the Design Members.
        /// </summary>
        public void Clear()
        {
            CheckID();
            ClearMemberList();
        }

        public ISectionSearchParameters InitializeOptimization()
        {
            // Returns null whenever ValidateForOptimization reports a problem, so callers must
            // handle null.
            if (ValidateForOptimization() is not null)
                return null;

            // parameters before design
            var last = mLastSearchParameters?.With(mParameters.SizeConstraints);
            return last ?? SearchParametersFactory.Initial(mMembers[0].Section, mMembers[0].Material, mParameters.SizeConstraints);
        }

        public void SaveOptimizationParameters(ISectionSearchParameters search)
        {
            CheckID();
            mLastSearchParameters = search;

            // An override in the search replaces the size constraints; it goes through
            // AssignParameterValues so the ID check and freeze apply.
            if (search?.SizeConstraintOverride is SizeConstraint size)
            {
                var p = Parameters.Clone();
                p.SizeConstraints = size;
                AssignParameterValues(p);
            }
        }

        public string ValidateForOptimization()
        {
            var error = IsValid();
            if (error is not null)
                return error;

            if (this.IsEmpty)
            {
                return "Please add members before optimizing the design group.";
            }

            // check design exists
            if (this.Any(m => m.Check == null))
            {
                return "Initial design checks must be finished before optimizing a group.";
            }

            if (this.Any(m => m.Member.IsTapered))
            {
                return "Tapered members cannot be optimized.";
            }

            return null;
        }

        private void InternalAddMember(DesignMember m)
        {
            // Duplicates are only asserted against, not prevented, so callers must not add a
            // member twice.
            Debugging.AssertCondition(!mMembers.Contains(m), "design group shouldn't contain duplicates");

            mMembers.Add(m);
            // Each member added is subscribed once here, matched by exactly one unsubscribe in
            // InternalRemoveMember.
            m.ChangeEvent += OnReferenceNotification;
        }

        private void AddMembers(IEnumerable<DesignMember> members)
        {
            foreach (var m in members)
                InternalAddMember(m);
        }

        private bool InternalRemoveMember(DesignMember m)
        {
            bool removed = mMembers.Remove(m);
            if (removed)
                m.ChangeEvent -= OnReferenceNotification;
            return removed;
        }

        private void ClearMemberList()
        {
            // Goes backwards so removing by index does not skip elements of the list being
            // emptied.
            for (int i = mMembers.Count - 1; i >= 0; i--)
            {
                var m = mMembers[i];
                InternalRemoveMember(m);
            }
        }
    }
}
