using System;
using System.IO;
using IXRARIX.Core.Interfaces;
using IXRARIX.Core.Units;
using IXRARIX.Core.Utility;
using IXRARIX.Data;
using IXRARIX.VisualAnalysis.Data.Structure;

namespace IXRARIX.VisualAnalysis.Data.Design.Connections {
    /// <summary>
    /// Implementation of a member connection. Contains the member
    /// and the end of the member. The connection is uniquely described
    /// by this combination. The composite connection is held in a connection
    /// group.
    /// </summary>
    public class Connection : BaseData {

        /// <summary>
        /// Setting this will cause the created visuals to actually be drawn in a 3D scene.
        /// The setter should also add whatever objects are needed for hit testing.
        /// </summary>
        public static Action<Connection> GraphicsFactory;

        #region Fields
        /// <summary>
        /// The connected member.
        /// </summary>
        private Member mMember;

        /// <summary>
        /// True if the connection is at the start of the member.
        /// </summary>
        private bool mStart;

        /// <summary>
        /// An optional link to a design check. These are usually members of the connection type
        /// but are allowed to be individual here.
        /// </summary>
        private ConnectionCheck mCheck;

        /// <summary>
        /// True if the member designer can check this connection.
        /// </summary>
        private bool mCanCheck;
        #endregion

        #region Constructors
        /// <summary>
        /// Empty connection for project resurrection.
        /// </summary>
        public Connection() : base("Connection") {
            // This is a blank shell for Read to fill in. It has no member, so Node and
            // MemberEnd-based lookups cannot be used until Read has run.
            mMember = null;
            mStart = true;
            mCheck = null;
            mCanCheck = false;
        }

        /// <summary>
        /// Subscribes to the member's changes so that deleting or editing the member reaches this
        /// connection. PrivateProjectDelete removes the subscription again.
        /// </summary>
        public Connection(Member member, bool start) : base("Connection") {
            Debugging.AssertObject(member, "member sent to Connection");
            mMember = member;
            mMember.ChangeEvent += OnReferenceNotification;
            mStart = start;
            mCheck = null;
            mCanCheck = false;
        }
        #endregion

        #region Properties and Derived Data
        /// <summary>
        /// Gets or sets the check.
        /// </summary>
        /// <value>The check.</value>
        public ConnectionCheck Check {
            get {
                return mCheck;
            }
            set {
                // CheckID runs before the field changes, so any guard it applies happens before
                // the value is stored.
                CheckID();
                mCheck = value;
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this <see cref="IXRARIX.VisualAnalysis.Data.Design.Connections.Connection"/> can check.
        /// </summary>
        /// <value><c>true</c> if can check; otherwise, <c>false</c>.</value>
        public bool CanCheck {
            get {
                return mCanCheck;
            }
            set {
                CheckID();
                mCanCheck = value;
            }
        }

        /// <summary>
        /// Gets the member.
        /// </summary>
        /// <value>The member.</value>
        public Member Member {
            get {
                return mMember;
            }
        }

        /// <summary>
        /// Gets a value indicating whether this <see cref="IXRARIX.VisualAnalysis.Data.Design.Connections.Connection"/> is start.
        /// </summary>
        /// <value><c>true</c> if is start; otherwise, <c>false</c>.</value>
        public bool Start {
            get {
                return mStart;
            }
        }

        /// <summary>
        /// Gets the member end this connection attaches to.
        /// </summary>
        /// <value>The end of the member.</value>
        public int MemberEnd {
            get {
                // Maps Start to the 1-based end number used for comparisons, so the start gives 1
                // and the far end gives 2.
                return Start ? 1 : 2;
            }
        }

        /// <summary>
        /// Gets the node that this connection attaches to.
        /// </summary>
        /// <value>The node.</value>
        public Node Node {
            get {
                return Start ? Member.Node1 : Member.Node2;
            }
        }

        /// <summary>
        /// Determines whether connections are at the same location.
        /// </summary>
        /// <returns><c>true</c>, if same location was ised, <c>false</c> otherwise.</returns>
        /// <param name="other">Other.</param>
        public bool IsSameLocation(Connection other) {
            // Passing a null other throws before any comparison is made.
            return IsSameLocation(other.Member, other.MemberEnd);
        }

        /// <summary>
        /// Determines whether are same location the specified member and end.
        /// </summary>
        /// <returns><c>true</c> if are same location the specified member end; otherwise, <c>false</c>.</returns>
        /// <param name="member">Member.</param>
        /// <param name="end">End.</param>
        public bool IsSameLocation(Member member, int end) {
            // Compares the member by reference, so equal location means the same Member object at
            // the same end.
            return Member == member && MemberEnd == end;
        }

        /// <summary>
        /// Gets a prebuilt string of the maximum unity.
        /// </summary>
        /// <value>The print unity.</value>
        public string PrintUnity {
            // Returns null rather than an empty string when there is no check. Callers must handle
            // null.
            get {
                if (Check != null) {
                    return Unit.show(ETUnit.UNITLESS_UNIT, Check.Unity, ETUnitFormat.FIXED_UNIT, 2, ETShowUnit.NO_UNIT);
                } else {
                    return null;
                }
            }
        }
        #endregion

        #region 3D Graphics
        /// <summary>
        /// Redraws the connection against current model. Creates new geo model on first call after deletion.
        /// </summary>
        protected override void CreateVisual() {
            // GraphicsFactory must be assigned before any visual is created; if it is unset, this
            // call throws.
            GraphicsFactory(this);
        }
        #endregion

        #region Abstracts
        /// <summary>
        /// Determines whether this instance is valid.
        /// </summary>
        /// <returns><c>null</c> if valid, error string otherwise.</returns>
        public override string IsValid() {
            return null;
        }

        /// <summary>
        /// Gets or sets the name of the connection which is really just a string of the member name
        /// and start/end.
        /// </summary>
        /// <value>Name: Member + ST/END + ' CXN'.</value>
        public override string Name {
            get {
                // A missing member still yields a name, just without the member part, for example
                // "-Start Connection".
                return Member?.Name + "-" + (mStart ? "Start" : "End") + " Connection";
            }
            // The name is always derived from the member and end, so it can never be set directly.
            set {
                throw new IXRARIXException("cannot set a connection's name");
            }
        }

        protected override void OnReferenceNotification(object sender, DataChangeEventArgs args) {
            // Objects with an ID of -1 are not yet project owned, so their notifications are
            // ignored.
            if (ID > -1) {                                                      // Don't worry about this if just being made.
                if (sender == mMember) {
                    if (args.State == DataState.NeedsDelete) {
                        // Deleting the member also deletes this connection. Any other change to
                        // the member is passed on as a modify.
                        NotifyDelete(args);
                    } else {
                        NotifyModify(args);
                    }
                }
            }
        }

        #endregion

        #region IBaseData
        /// <summary>
        /// Deletion intercepted here so we can delete the geometry and notify listeners.
        /// </summary>
        public override void PrivateProjectDelete() {
            // The member is null on an unread blank shell, so the guard avoids a null dereference
            // during unsubscription.
            if (mMember!=null) {
                mMember.ChangeEvent -= OnReferenceNotification;
            }
            base.PrivateProjectDelete();
        }

        /// <summary>
        /// Writes a binary representation of this data member to the output stream.
        /// </summary>
        /// <param name="stream">Stream.</param>
        public override void Write(BinaryWriter stream) {
            // The same constant is written before and after the fields. Read checks both, so any
            // field added here must also be read in the same position.
            const int curVersion = 20170322;                                    // YYYYMMDD
            stream.Write(curVersion);                                           // Detect changes
            base.Write(stream);
            // Only the member's ID is saved, so the member must be resolvable by that ID when the
            // file is loaded.
            stream.Write(mMember.ID);                                           // Write the member ID
            stream.Write(mStart);
            stream.Write(curVersion);                                           // Detect corruption
        }
        #region IReadFile

        /// <summary>
        /// Reads the binary file stream and initializes this data.
        /// </summary>
        /// <param name="stream">Stream.</param>
        /// <param name="project">Project node.</param>
        public override void Read(BinaryReader stream, IReadReference project) {
            int curVersion = ReadFile.CheckVersion(stream, "Connection", 20170322);
            base.Read(stream, project);
            // The member is resolved from its saved ID before subscribing, in the same order Write
            // used.
            mMember = project.ReadProjectID<Member>(stream);                    // ... read the member ...
            mMember.ChangeEvent += OnReferenceNotification;
            mStart = stream.ReadBoolean();
            // Check and CanCheck are not stored in the file, so every loaded connection starts
            // without a check.
            mCheck = null;
            mCanCheck = false;
            ReadFile.DoubleCheckVersion(stream, curVersion);
        }
        #endregion
        #endregion
    }
}
