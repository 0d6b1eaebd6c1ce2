/*
 * A spring support attached to one node holds a direction vector, a translation or rotation degree
 * of freedom, a stiffness or infinite flag, and a one-way action. The spring subscribes to its
 * node's ChangeEvent whenever it takes a node, and moves that subscription when the node is
 * replaced, copied over or deleted. It validates itself against the node's supports and saves and
 * loads through binary and XML. It converts to an FEA model spring with a normalized direction and
 * either its stored stiffness or the infinite form.
 */
using System;
using IXRARIX.Core.Utility;
using IXRARIX.Core.Geometry;
using IXRARIX.Core.Interfaces;
using IXRARIX.Core.Engineering;
using IXRARIX.Core.Engineering.Results;
using System.IO;
using System.Xml.Linq;
using IXRARIX.Data;

namespace IXRARIX.VisualAnalysis.Data.Structure
{
    public class Spring : StructureObject, ISpring
    {
        /// <summary>
        /// Static hook that builds a spring's graphics; CreateVisual calls it without a null check,
        /// so it must be assigned before visuals are created.
        /// </summary>
        public static Action<Spring> GraphicsFactory;

        private Node mNode;
        private Vector3D mDirection;
        private DOFType mType;
        private double mStiffness;
        private bool mInfinitelyStiff;
        private OneWayAction mSpringAction;

        public const double DirectionTolerance = 0.034906585;

        public Spring()
            : base("new spring")
        {
            mNode = null;
            mDirection = new Vector3D(VectorDirection.MinusY);
            mType = DOFType.Translation;
            mStiffness = 1;
            mInfinitelyStiff = false;
            mSpringAction = OneWayAction.Normal;
        }

        public Spring(string name, Node node)
            : base(name)
        {
            Debugging.AssertObject(node, "node sent to spring constructor");
            Debugging.AssertString(name, "string name sent to spring constructor");

            mNode = node;
            mNode.ChangeEvent += OnReferenceNotification;
            mDirection = new Vector3D(VectorDirection.MinusY);
            mType = DOFType.Translation;
            mStiffness = 1;
            mInfinitelyStiff = false;
            mSpringAction = OneWayAction.Normal;
        }

        public Spring(string name, Node node, IVector3D dir, double stiffness)
            : base(name)
        {
            Debugging.AssertObject(node, "node sent to spring constructor");
            Debugging.AssertString(name, "string name sent to spring constructor");
            Debugging.AssertObject(dir, "direction vector sent to spring constructor");
            Debugging.AssertCondition(stiffness > 0, "spring stiffness cannot be negative");

            mNode = node;
            mNode.ChangeEvent += OnReferenceNotification;
            // The given vector is normalized here, but the DirectionX, DirectionY and DirectionZ
            // setters later change single components without normalizing.
            mDirection = new Vector3D(dir);
            mDirection.Normalize();
            mStiffness = stiffness;
            mType = DOFType.Translation;
            mInfinitelyStiff = false;
            mSpringAction = OneWayAction.Normal;
        }

        public Spring(string name, Node node, IVector3D dir, double stiffness, DOFType type, bool isInfinite, OneWayAction action)
            : base(name)
        {
            Debugging.AssertObject(node, "node sent to spring constructor");
            Debugging.AssertString(name, "string name sent to spring constructor");
            Debugging.AssertObject(dir, "direction vector sent to spring constructor");

            mNode = node;
            mNode.ChangeEvent += OnReferenceNotification;
            mDirection = new Vector3D(dir);
            mDirection.Normalize();
            mStiffness = stiffness;
            mType = type;
            mInfinitelyStiff = isInfinite;
            mSpringAction = action;
        }

        public Spring(Spring toCopy)
            : base(toCopy)
        {
            Debugging.AssertObject(toCopy, "toCopy sent to Spring copy ctor");

            Copy(toCopy);
        }

        public Node Node
        {
            get { return mNode; }
            set
            {
                CheckID();
                Debugging.AssertObject(value, "Must have a node to set");

                // Unsubscribing from the old node first keeps a node this spring has left from
                // still sending it changes.
                if (mNode != null)
                    mNode.ChangeEvent -= OnReferenceNotification;

                mNode = value;
                mNode.ChangeEvent += OnReferenceNotification;
            }
        }

        #region ISpring Members

        /// <summary>
        /// The node itself serves as the spring's location.
        /// </summary>
        IPoint3D ISpring.Location { get { return mNode; } }

        public IVector3D Direction
        {
            get { return mDirection; }
        }

        public double DirectionX
        {
            get { return mDirection.X; }
            set
            {
                CheckID();
                // Setting one component leaves the vector unnormalized; ToFEA normalizes a copy
                // before use.
                mDirection.X = value;
            }
        }

        public double DirectionY
        {
            get { return mDirection.Y; }
            set
            {
                CheckID();
                mDirection.Y = value;
            }
        }

        public double DirectionZ
        {
            get { return mDirection.Z; }
            set
            {
                CheckID();
                mDirection.Z = value;
            }
        }

        public DOFType SpringType
        {
            get { return mType; }
            set
            {
                CheckID();
                mType = value;
            }
        }

        public double Stiffness
        {
            // An infinitely stiff spring reports 1e30 whatever is stored: with the flag set and 5
            // stored, this returns 1e30, and setting Stiffness changes only the stored 5.
            get { return mInfinitelyStiff ? 1e30 : mStiffness; }
            set
            {
                CheckID();
                mStiffness = value;
            }
        }

        public bool InfinitelyStiff
        {
            get { return mInfinitelyStiff; }
            set
            {
                CheckID();
                mInfinitelyStiff = value;
            }
        }

        public OneWayAction Action
        {
            get { return mSpringAction; }
            set
            {
                CheckID();
                mSpringAction = value;
            }
        }

        public VectorDirection SpringDirection
        {
            get { return mDirection.Direction(); }
            set
            {
                CheckID();
                // Skewed gets a fixed vector with equal negative X and Y parts and zero Z; any
                // other value is turned into a vector by the Vector3D constructor.
                if (value == VectorDirection.Skewed)
                    mDirection.MoveTo(-0.5, -0.5, 0, true);
                else
                    mDirection.MoveTo(new Vector3D(value));
            }
        }
        #endregion

        public override string IsValid()
        {
            // Checks run in order and the first failure message is returned, with null meaning
            // valid; the null checks come first because the support test uses both node and
            // direction.
            if (mNode == null)
                return "The spring must be attached to a node.";
            if (mDirection == null)
                return "The spring must have a direction.";
            // This tests the stored stiffness, so an infinite spring passes as long as its stored
            // value is positive, which XML loading ensures by storing 1.
            if (mStiffness <= 0)
                return "Spring stiffness must be positive.";

            // A spring along a direction and DOF type that the node already supports is rejected.
            if (mNode.IsSupportedIn(mDirection, mType) == true)
                return "The spring cannot be in the same direction as a nodal support.";

            return null;
        }

        public override void PrivateProjectAssignment(IBaseData idata)
        {
            var toCopy = idata as Spring;
            base.PrivateProjectAssignment(toCopy);

            Copy(toCopy);
        }

        private void Copy(Spring toCopy)
        {
            // The event subscription follows the node: it is dropped from the current node and
            // added to the source's node, either of which may be null.
            if (mNode != null)
                mNode.ChangeEvent -= OnReferenceNotification;

            mNode = toCopy.mNode;

            if (mNode != null)
                mNode.ChangeEvent += OnReferenceNotification;

            // The direction becomes a new Vector3D object built from the source's, not the
            // source's own object.
            mDirection = new Vector3D(toCopy.mDirection);
            mType = toCopy.mType;
            mStiffness = toCopy.mStiffness;
            mInfinitelyStiff = toCopy.mInfinitelyStiff;
            mSpringAction = toCopy.mSpringAction;
        }

        protected override void CreateVisual()
        {
            base.CreateVisual();
            GraphicsFactory(this);
        }

        // If the new spring has the same position and type, return true.
        public bool IsSameLocation(Spring newSpring)
        {
            // Nodes are compared by reference and directions must agree within DirectionTolerance,
            // so nearly parallel springs of one DOF type on one node count as the same.
            return newSpring.mNode == mNode &&
                newSpring.SpringType == mType &&
                newSpring.mDirection.IsSameDirection(mDirection, DirectionTolerance);
        }

        public override void PrivateProjectDelete()
        {
            base.PrivateProjectDelete();

            // Removing the handler stops a deleted spring from receiving its node's changes.
            mNode.ChangeEvent -= OnReferenceNotification;
        }

        #region Data I/O
        public override void Write(BinaryWriter stream)
        {
            stream.Write(20180627);

            base.Write(stream);

            // The node is stored by ID only; Read looks it up in the project, so the node must
            // already be found there when the spring is read.
            stream.Write(mNode.ID);
            mDirection.Write(stream);
            // Enums are written as shorts and read back with ReadInt16, and the field order here
            // must match Read exactly.
            stream.Write((short)mType);
            stream.Write(mStiffness);
            stream.Write(mInfinitelyStiff);
            stream.Write((short)mSpringAction);

            stream.Write(20180627);
        }

        public override void Read(BinaryReader stream, IReadReference project)
        {
            int version = ReadFile.CheckVersion(stream, "Spring", 20180627);

            base.Read(stream, project);

            int nodeID = stream.ReadInt32();
            mNode = project.FindObjectByID<Node>(nodeID);
            mNode.ChangeEvent += OnReferenceNotification;

            // This reads into the existing direction object, which every constructor has already
            // created.
            mDirection.Read(stream);

            mType = (DOFType)stream.ReadInt16();
            mStiffness = stream.ReadDouble();
            mInfinitelyStiff = stream.ReadBoolean();
            mSpringAction = (OneWayAction)stream.ReadInt16();

            // Files with a version from 20160323 up to, but not including, the current one carry
            // one extra boolean after the action. It is read and discarded so the stream stays
            // aligned for the trailing marker.
            if (version >= 20160323 && version < 20180627)
                stream.ReadBoolean();
            ReadFile.DoubleCheckVersion(stream, version);
        }

        public override void Read(XElement xData, IReadReference project)
        {
            base.Read(xData, project);

            int nodeID = XML.ParseInt(xData, "NodeID");
            mNode = project.FindObjectByID<Node>(nodeID);
            mNode.ChangeEvent += OnReferenceNotification;

            // Any DirectionType other than 0 is read as rotation.
            if (XML.ParseInt(xData, "DirectionType") == 0)
                mType = DOFType.Translation;
            else
                mType = DOFType.Rotation;

            mStiffness = XML.ParseDouble(xData, "Stiffness");

            mInfinitelyStiff = XML.ParseBool(xData, "IsInfinite");
            // A negative stiffness also marks the spring infinite, and an infinite spring stores
            // 1: Stiffness -3 with IsInfinite false gives the flag true, a stored 1 and a reported
            // 1e30.
            if (mStiffness < 0)
                mInfinitelyStiff = true;
            if (mInfinitelyStiff)
                mStiffness = 1;

            mSpringAction = (OneWayAction)XML.ParseInt(xData, "OneWay");

            double x = XML.ParseDouble(xData, "CosineX");
            double y = XML.ParseDouble(xData, "CosineY");
            double z = XML.ParseDouble(xData, "CosineZ");
            // The direction cosines are used as read, without normalizing.
            mDirection = new Vector3D(x, y, z);
        }
        #endregion

        internal FEA.Model.Spring ToFEA(FEA.Model.Node feaNode, bool ignoreNonlinear)
        {
            // A normalized copy is passed, so the stored direction, which may be unnormalized
            // after component edits, stays unchanged.
            var direction = new Vector3D(mDirection);
            direction.Normalize();
            // With ignoreNonlinear set, the one-way action is replaced by Normal.
            var action = ignoreNonlinear ? OneWayAction.Normal : mSpringAction;
            if (mInfinitelyStiff)
                return FEA.Model.Spring.BuildInfinite(Name, feaNode, direction, mType, action);
            // A finite spring is built from the stored stiffness, not the Stiffness property;
            // infinite springs took the branch above with no stiffness.
            return FEA.Model.Spring.Build(Name, feaNode, direction, mType, action, mStiffness);
        }
    }
}
