/*
 * A straight member between two structure nodes, either a beam or a line support depending on its
 * source, with a rectangular section, a vertical offset rule and line-support spring settings. It
 * keeps change subscriptions on both nodes, so the nodes must be swapped through SubscribeToNode,
 * and deletion or UnSubscribeNodes must detach them again. Geometry such as length, local axes,
 * the offset centre line and the outline comes from the live node positions each time it is asked
 * for. ToFEA checks IsValid, builds one material and one section, and then emits one analysis
 * member per segment between the two nodes. Write and Read form a binary record with the same
 * marker at both ends.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using IXRARIX.Core.Engineering;
using IXRARIX.Core.Engineering.MemberMesh;
using IXRARIX.Core.Geometry;
using IXRARIX.Core.Interfaces;
using IXRARIX.Core.Utility;
using IXRARIX.Data;
using IXRARIX.Data.Materials;
using IXRARIX.Data.Shapes.Parametric;
using IXRARIX.FEA.Model;
using FEAModel = IXRARIX.FEA.Model;

namespace IXRARIX.ConcreteBending.Data.Structure
{
    public partial class Member : StructureObject, ILine3D, IMember
    {
        /// <summary>
        /// Static hook that CreateVisual calls with this member after the base visual is made, so
        /// it has to be assigned before any member builds its visual.
        /// </summary>
        public static Action<Member> GraphicsFactory;
        private Node mReferencedNode1;
        private Node mReferencedNode2;
        private double mWidth;
        private double mHeight;
        private MemberSource mSource;
        private BeamOffset mBeamOffsetType;
        /// <summary>
        /// Exposed as NeedSelfWeight; when false, AdjustedDensity gives the analysis material zero
        /// density.
        /// </summary>
        private bool mAdditionalSelfWeight;
        private LineSupportType mLineSupportType;
        /// <summary>
        /// Defaults to 180 divided by pi in every constructor, and the setter asserts that it stays
        /// positive.
        /// </summary>
        private double mLineSupportSpringStiffness;
        
        
        /// <summary>
        /// Parameterless form used before Read or Copy fills the fields: a 12 by 12 line support
        /// dropped below the model, with no nodes and self weight off.
        /// </summary>
        public Member() : base("serialization member")
        {
            mLineSupportSpringStiffness = 180.0 / Math.PI;

            mSource = MemberSource.LineSupport;
            mBeamOffsetType = BeamOffset.DropppedBelowConcreteModel;
            mHeight = 12.0;
            mWidth = 12.0;
        }

        /// <summary>
        /// Runs the default constructor first, so every other default stays and only the source is
        /// replaced.
        /// </summary>
        public Member(MemberSource source) : this()
        {
            mSource = source;
        }

        /// <summary>
        /// Unlike the default constructor, this one turns self weight on, and it subscribes to both
        /// nodes straight away.
        /// </summary>
        public Member(string name, Node n1, Node n2, double h, double w, MemberSource source) : base(name)
        {
            mLineSupportSpringStiffness = 180.0 / Math.PI;

            Debugging.AssertObject(n1, $"node 1 sent to Member");
            Debugging.AssertObject(n2, $"node 2 sent to Member");

            SubscribeToNode(ref mReferencedNode1, n1);
            SubscribeToNode(ref mReferencedNode2, n2);
            mSource = source;
            mBeamOffsetType = BeamOffset.DropppedBelowConcreteModel;
            mAdditionalSelfWeight = true;
            mHeight = h;
            mWidth = w;
        }

        /// <summary>
        /// Copy replaces a node only when the source member has one, so a copy of a node-less
        /// member stays node-less.
        /// </summary>
        public Member(Member toCopy) : base(toCopy)
        {
            mLineSupportSpringStiffness = 180.0 / Math.PI;

            Copy(toCopy);
        }

        /// <summary>
        /// Gives a fresh member the template's settings but new nodes and a new name. If either
        /// node is null, neither is set, and the result has no nodes until they are assigned. The
        /// fields are copied directly, so CheckID runs only for the node assignments.
        /// </summary>
        public static Member BuildFromTemplate(Node n1, Node n2, string name, Member template)
        {
            Member result = new Member(template.Source) {Name = name};
            if (n1 != null && n2 != null)
            {
                result.Node1 = n1;
                result.Node2 = n2;
            }
            // Already set by the constructor from template.Source, so this reassignment leaves it
            // unchanged.
            result.mSource = template.mSource;
            result.mBeamOffsetType = template.mBeamOffsetType;
            result.mAdditionalSelfWeight = template.mAdditionalSelfWeight;
            result.mWidth = template.mWidth;
            result.mHeight = template.mHeight;
            result.mLineSupportType = template.mLineSupportType;
            result.mLineSupportSpringStiffness = template.mLineSupportSpringStiffness;

            return result;
        }
         
        public MemberSource Source
        {
            get { return mSource; }
        }

        public BeamOffset BeamOffsetType
        {
            get { return mBeamOffsetType; }
            set
            {
                // Every setter in this class calls CheckID before it changes the stored value.
                CheckID();
                mBeamOffsetType = value;
            }
        }

        public LineSupportType LineSupportType
        {
            get { return mLineSupportType; }
            set
            {
                CheckID();
                mLineSupportType = value;
            }
        }

        public double LineSupportSpringStiffness
        {
            get { return mLineSupportSpringStiffness; }
            set
            {
                CheckID();
                Debugging.AssertCondition(value > 0.0, "line support spring stiffness <= 0");
                mLineSupportSpringStiffness = value;
            }
        }

        public Node Node1
        {
            get { return mReferencedNode1; }
            set
            {
                CheckID();
                Debugging.AssertObject(value, "Must have a node to set");
                // Goes through SubscribeToNode so the change handler moves from the old node to
                // the new one rather than being left attached to both.
                SubscribeToNode(ref mReferencedNode1, value);
            }
        }

        public Node Node2
        {
            get { return mReferencedNode2;}
            set
            {
                CheckID();
                Debugging.AssertObject(value, "Must have a node to set");
                SubscribeToNode(ref mReferencedNode2, value);
            }
        }

        public Node GetNode(bool atStart)
        {
            return atStart ? Node1 : Node2;
        }

        public void SetNode(bool atStart, Node newNode)
        {
            if (atStart)
            {
                Node1 = newNode;
            }
            else
            {
                Node2 = newNode;
            }
        }

        public double Height
        {
            get { return mHeight; }
            set
            {
                CheckID();
                mHeight = value;
            }
        }

        public double Width
        {
            get { return mWidth; }
            set
            {
                CheckID();
                mWidth = value;
            }
        }

        public bool NeedSelfWeight
        {
            get { return mAdditionalSelfWeight; }
            set
            {
                CheckID();
                mAdditionalSelfWeight = value;
            }
        }

        /// <summary>
        /// Vertical shift of the centre line from the node line: zero for line supports and centred
        /// beams, minus half the height when dropped, plus half when raised. For example, a dropped
        /// beam of height 12 gives -6.
        /// </summary>
        public double Offset
        {
            get
            {
                return mSource == MemberSource.LineSupport ? 0.0 : 
                    mBeamOffsetType == BeamOffset.CenteredOnConcreteModel ? 0.0 :
                    mBeamOffsetType == BeamOffset.DropppedBelowConcreteModel ? -Height / 2.0 :
                    mBeamOffsetType == BeamOffset.RaisedAboveConcreteModel ? Height / 2.0 : 
                    0.0;
            }
        }

        public Point3D OffsetPointAtRatio(double ratio)
        {
            // Moves the point at the given ratio along LocalY by Offset. With an offset of -6, the
            // point lies 6 units against LocalY.
            return LocalY.WithMultiply(Offset).Map(shift => this.PointAtRatio(ratio).WithAdd(shift));
        }

        public Point3D OffsetCenterLineLocation(int zeroBasedNode)
        {
            // Any index other than 0 gives the end point, not only 1.
            return zeroBasedNode == 0 ? OffsetPointAtRatio(0.0) : OffsetPointAtRatio(1.0);
        }

        public Line3D OffsetCenterLine()
        {
            return new Line3D(OffsetCenterLineLocation(0), OffsetCenterLineLocation(1));
        }

        /// <summary>
        /// Builds the transformation matrix at a trial angle of pi/2 and returns minus pi/2 when
        /// element [1,2] is negative, otherwise plus pi/2. The local axes and the analysis member
        /// use this angle.
        /// </summary>
        public double Beta
        {
            get
            {
                double[,] transform = new double[3,3];
                // Passes the nodes themselves, so both nodes must be set before this is read.
                FEAModel.Member.MemberTransformationMatrix(mReferencedNode1, mReferencedNode2, 0.5 * Math.PI, transform);
                return transform[1, 2] < 0.0 ? -0.5 * Math.PI : 0.5 * Math.PI;
            }
        }

        public bool ConnectCrossings
        {
            get { return true; }
        }

        /// <summary>
        /// Plain prismatic weight from the unadjusted section. For example, 12 by 12 over a length
        /// of 100 gives 14400 times gamma.
        /// </summary>
        public double Weight(double gamma)
        {
            return mWidth * mHeight * Length * gamma;
        }

        /// <summary>
        /// Each axis is one row of the transformation matrix. The matrix is rebuilt on every call,
        /// and it calls Beta, which builds a second matrix.
        /// </summary>
        public IVector3D LocalX
        {
            get
            {
                double[,] transform = GetTransformationMatrix();
                return new Vector3D(transform[0, 0], transform[0, 1], transform[0, 2]);
            }
        }

        public IVector3D LocalY
        {
            get
            {
                double[,] transform = GetTransformationMatrix();
                return new Vector3D(transform[1, 0], transform[1, 1], transform[1, 2]);
            }
        }

        public IVector3D LocalZ
        {
            get
            {
                double[,] transform = GetTransformationMatrix();
                return new Vector3D(transform[2, 0], transform[2, 1], transform[2, 2]);
            }
        }

        public override void Write(BinaryWriter stream)
        {
            // The same marker is written first and last. Read passes it to ReadFile.CheckVersion
            // and then confirms the end with DoubleCheckVersion, so this field order must match
            // Read exactly.
            stream.Write(20170622);
            base.Write(stream);
            // Only node IDs are stored, and Read resolves them back to objects through the
            // project.
            stream.Write(mReferencedNode1.ID);
            stream.Write(mReferencedNode2.ID);
            stream.Write(mWidth);
            stream.Write(mHeight);
            stream.Write((UInt16)mSource);
            stream.Write(mAdditionalSelfWeight);
            stream.Write((UInt16)mBeamOffsetType);

            stream.Write((UInt16)mLineSupportType);
            stream.Write(mLineSupportSpringStiffness);

            stream.Write(20170622);
        }

        public override void Read(BinaryReader stream, IReadReference project)
        {
            // CheckVersion returns the value that DoubleCheckVersion compares at the end of the
            // record.
            int expectedEnd = ReadFile.CheckVersion(stream, "Member", 20170622);
            base.Read(stream, project);
            int ID = stream.ReadInt32();
            // The node with this ID must already be findable in the project, because
            // SubscribeToNode asserts that it is not null.
            SubscribeToNode(ref mReferencedNode1, project.FindObjectByID<Node>(ID));
            ID = stream.ReadInt32();
            SubscribeToNode(ref mReferencedNode2, project.FindObjectByID<Node>(ID));
            mWidth = stream.ReadDouble();
            mHeight = stream.ReadDouble();
            mSource = (MemberSource) stream.ReadUInt16();
            mAdditionalSelfWeight = stream.ReadBoolean();
            mBeamOffsetType = (BeamOffset) stream.ReadUInt16();
            mLineSupportType = (LineSupportType) stream.ReadUInt16();
            mLineSupportSpringStiffness = stream.ReadDouble();
            ReadFile.DoubleCheckVersion(stream, expectedEnd);
        }

        public double Length
        {
            get
            {
                // Gives 0 when either node is missing, instead of throwing.
                return StartPoint != null && EndPoint != null ? StartPoint.DistanceTo(EndPoint) : 0;
            }
        }

        public IPoint3D StartPoint
        {
            get { return mReferencedNode1; }
        }

        public IPoint3D EndPoint
        {
            get { return mReferencedNode2; }
        }

        public double X
        {
            // End minus start along global X, or 0 when either node is null, because the lifted
            // subtraction then gives null.
            get { return EndPoint?.X - StartPoint?.X ?? 0; }
        }

        public double Y
        {
            get { return EndPoint?.Y - StartPoint?.Y ?? 0; }
        }

        public double Z
        {
            // Always 0, whatever the node heights are.
            get { return 0; }
        }

        IBox3D IBoundsProvider.Bounds
        {
            // Box enclosing the two nodes, ignoring the section size and the offset.
            get { return MoreLinq.Enumerate(Node1, Node2).Bounds(); }
        }

        bool IMember.ConnectCrossings => true;

        INode IMember.Node1 { get { return Node1; } }

        INode IMember.Node2 { get { return Node2; } }

        public enum Orientation
        {
            Column,
            BeamX,
            BeamY,
            BeamZ,
            RoofX,
            RoofY,
            RoofZ,
            VBrace,
            HBrace
        }

        /// <summary>
        /// Classifies the member by the absolute dot products of LocalX with the global axes. The
        /// checks run in order: a vertical part of at least 0.888... is a column, then at least
        /// 0.344... is a vertical brace. A vertical part of at least 0.122... with a horizontal
        /// axis of at least 0.888... is a roof member. A horizontal axis alone at that level is a
        /// beam, and anything else is a horizontal brace.
        /// </summary>
        public Orientation GetOrientation(Cartesian vertical)
        {
            IVector3D pureX = LocalX;

            var lx = Math.Abs(Vector3D.GlobalX.Dot(pureX));
            var ly = Math.Abs(Vector3D.GlobalY.Dot(pureX));
            var lz = Math.Abs(Vector3D.GlobalZ.Dot(pureX));

            // With Y vertical, only the X and Z names for roofs and beams can be returned. For
            // example, ly 0.2 with lx 0.98 gives RoofX, while ly 0.5 gives VBrace whatever the
            // other values are.
            if (vertical == Cartesian.Y)
            {
                if (ly >= 0.8888888888888888)
                {
                    return Orientation.Column;
                }

                if (ly >= 0.34444444444444444)
                {
                    return Orientation.VBrace;
                }

                if (ly >= 0.12222222222222222 && lx >= 0.8888888888888888)
                {
                    return Orientation.RoofX;
                }

                if (ly >= 0.12222222222222222 && lz >= 0.8888888888888888)
                {
                    return Orientation.RoofZ;
                }

                if (lx >= 0.8888888888888888)
                {
                    return Orientation.BeamX;
                }
                if (lz >= 0.8888888888888888)
                {
                    return Orientation.BeamZ;
                }

                return Orientation.HBrace;
            }

            // With Z vertical, only the X and Y names can be returned. For example, lx and ly both
            // near 0.7 with lz 0 fail every test and give HBrace.
            if (vertical == Cartesian.Z)
            {
                if (lz >= 0.8888888888888888)
                {
                    return Orientation.Column;
                }

                if (lz >= 0.34444444444444444)
                {
                    return Orientation.VBrace;
                }

                if (lz >= 0.12222222222222222 && lx >= 0.8888888888888888)
                {
                    return Orientation.RoofX;
                }

                if (lz >= 0.12222222222222222 && ly >= 0.8888888888888888)
                {
                    return Orientation.RoofY;
                }

                if (lx >= 0.8888888888888888)
                {
                    return Orientation.BeamX;
                }
                if (ly >= 0.8888888888888888)
                {
                    return Orientation.BeamY;
                }

                return Orientation.HBrace;
            }

            // X vertical

            if (lx >= 0.8888888888888888)
            {
                return Orientation.Column;
            }

            if (lx >= 0.34444444444444444)
            {
                return Orientation.VBrace;
            }

            if (lx >= 0.12222222222222222 && ly >= 0.8888888888888888)
            {
                return Orientation.RoofY;
            }

            if (lx >= 0.12222222222222222 && lz >= 0.8888888888888888)
            {
                return Orientation.RoofZ;
            }

            if (ly >= 0.8888888888888888)
            {
                return Orientation.BeamY;
            }
            if (lz >= 0.8888888888888888)
            {
                return Orientation.BeamZ;
            }

            return Orientation.HBrace;
        }

        /// <summary>
        /// Asserts validity first. It then builds one material and one section shared by every
        /// segment, and returns one analysis member per segment from Segments, so at least one
        /// member is always returned.
        /// </summary>
        internal IReadOnlyList<FEAModel.Member> ToFEA(Func<IPoint3D, FEAModel.Node> getNode, 
                                                   IEnumerable<double> intermediateNodes, 
                                                   double slabThickness, Concrete material, double eFactor)
        {
            string valid = IsValid();
            Debugging.AssertCondition(valid == null, $"Members must be valid before mapping to FEA. Details: {valid}");

            var feaMaterial = ToFEAMaterial(material, eFactor, slabThickness);
            var feaSection = ToFEASection(slabThickness);
            return Segments(intermediateNodes, getNode).Select(nodePair => MakeFEAMember(nodePair.Item1, nodePair.Item2, 
                feaMaterial, feaSection)).ToList();
        }

        private FEAModel.Member MakeFEAMember(FEAModel.Node node1, FEAModel.Node node2, FEAModel.Material material, MemberShape section)
        {
            // Every segment is created with no end releases and uses Beta as its rotation.
            return new FEAModel.Member(Name, node1, node2, material, section, EndReleases.None, 
                OneWayAction.Normal, Beta, 0.0, 0.0, 1.0, 1.0, 1.0, 1.0, 1.0, null, null);
        }

        /// <summary>
        /// Section depth for analysis. A centred beam counts its height twice plus the slab;
        /// anything else counts its height once plus the slab. For example, height 12 and slab 8
        /// give 32 when centred and 20 otherwise.
        /// </summary>
        public double AdjustedDepth(double slabThickness)
        {
            return Source != MemberSource.Beam || BeamOffsetType != BeamOffset.CenteredOnConcreteModel
                       ? mHeight + slabThickness
                       : 2.0 * mHeight + slabThickness;
        }

        private MemberShape ToFEASection(double slabThickness)
        {
            // Builds the section from the rectangle of AdjustedDepth by width, with the
            // strong-axis inertia raised by StiffenedIx.
            return AdjustedShape(slabThickness).Map(shape => new MemberShape(shape.Area, StiffenedIx(shape), shape.Iy, 
                shape.J.GetValueOrDefault(), shape.Cw, shape.SyPlus, shape.SyPlus, shape.SxPlus, 
                shape.SxPlus, 0.0, 0.0, null));
        }

        private double StiffenedIx(RectangleShape shape)
        {
            // Parallel-axis term using Offset, not the adjusted depth. For example, a dropped beam
            // of height 12 on a 20 by 12 rectangle adds 240 times 36, which is 8640.
            return shape.Ix + shape.Area * Offset * Offset;
        }

        private double AdjustedDensity(double slabThickness, double gamma)
        {
            // The share of the adjusted depth that lies below the slab, so the slab depth is not
            // weighed twice. For example, height 12 and slab 8 give 12/20, or 0.6 of gamma. It is
            // 0 when self weight is off.
            double mul = NeedSelfWeight ? (AdjustedDepth(slabThickness) - slabThickness) / AdjustedDepth(slabThickness) : 0.0;
            return gamma * mul;
            
        }

        private FEAModel.Material ToFEAMaterial(Concrete concrete, double eFactor, double slabThickness)
        {
            // The elastic modulus is scaled by eFactor, and the density comes from
            // AdjustedDensity.
            return new FEAModel.Material(concrete.ShortName, concrete.E*eFactor, concrete.Nu, concrete.Alpha, 
                                AdjustedDensity(slabThickness, concrete.Gamma));
        }
        /// <summary>
        /// Walks the ratios in the order given. Ratios outside the open range 0 to 1 are dropped,
        /// and so is any point whose getNode result is the same object as the current or the final
        /// node. The last pair always closes on Node2. With no usable ratios the result is the
        /// single pair Node1–Node2; with ratios 0.25 and 0.75 it is three pairs.
        /// </summary>
        private IReadOnlyList<Tuple<FEAModel.Node, FEAModel.Node>> Segments(IEnumerable<double> ratios, Func<IPoint3D, FEAModel.Node> getNode)
                    {
            List<Tuple<FEAModel.Node, FEAModel.Node>> pairs = new List<Tuple<FEAModel.Node, FEAModel.Node>>();

            FEAModel.Node rover = getNode(mReferencedNode1);
            FEAModel.Node end = getNode(mReferencedNode2);

            foreach (double ratio in ratios)
            {
                if (ratio <= 0.0 || ratio >= 1.0)
                {
                    continue;
                }

                FEAModel.Node next = getNode(this.PointAtRatio(ratio));
                // Reference checks stop zero-length pairs when getNode returns an existing node
                // for a repeated or coincident point.
                if (ReferenceEquals(rover, next) || ReferenceEquals(next, end))
                {
                    continue;
                }

                pairs.Add(Tuple.Create(rover, next));
                rover = next;
            }

            pairs.Add(Tuple.Create(rover, end));
            return pairs;
        }

        /// <summary>
        /// Rectangle of AdjustedDepth by the stored width, used both for the analysis section and
        /// by callers directly.
        /// </summary>
        public RectangleShape AdjustedShape(double slabThickness)
        {
            return new RectangleShape(AdjustedDepth(slabThickness), mWidth);
        }

        /// <summary>
        /// Returns the first failing rule as a message naming the member kind, or null when all
        /// rules pass; ToFEA asserts on that null.
        /// </summary>
        public override string IsValid()
        {
            // Same-object nodes are rejected before the distance test, and coincident separate
            // nodes are caught by the distance test.
            if (ReferenceEquals(mReferencedNode1, mReferencedNode2))
            {
                return $"{TypeName} cannot be zero length.";
            }
            if (mReferencedNode1.DistanceTo(mReferencedNode2) <= 0.0)
            {
                return $"{TypeName} cannot be zero length.";
            }
            if (mHeight <= 0.0)
            {
                return $"{TypeName} height must be positive.";
            }
            if (mWidth <= 0.0)
            {
                return $"{TypeName} width must be positive.";
            }
            return null;
        }

        private string TypeName => mSource == MemberSource.LineSupport ? "Line Support" : "Beam";

        public override void PrivateProjectAssignment(IBaseData idata)
        {
            // The cast gives null for a non-Member argument, which is then passed on to the base
            // and to Copy.
            Member data = idata as Member;
            base.PrivateProjectAssignment(data);
            Copy(data);
        }

        /// <summary>
        /// Shared by the copy constructor and project assignment. Nodes go through SubscribeToNode
        /// so the handlers follow them, and the scalar settings are copied as they are.
        /// </summary>
        private void Copy(Member toCopy)
        {
            if (toCopy.mReferencedNode1 != null)
            {
                SubscribeToNode(ref mReferencedNode1, toCopy.mReferencedNode1);
            }
            if (toCopy.mReferencedNode2 != null)
            {
                SubscribeToNode(ref mReferencedNode2, toCopy.mReferencedNode2);
                
            }
            mSource = toCopy.mSource;
            mWidth = toCopy.mWidth;
            mHeight = toCopy.mHeight;
            mBeamOffsetType = toCopy.mBeamOffsetType;
            mAdditionalSelfWeight = toCopy.mAdditionalSelfWeight;
            mLineSupportType = toCopy.mLineSupportType;
            mLineSupportSpringStiffness = toCopy.mLineSupportSpringStiffness;
        }

        protected override void CreateVisual()
        {
            base.CreateVisual();
            // Calls the static hook after the base visual exists.
            GraphicsFactory(this);
        }

        /// <summary>
        /// Detaches from both nodes so they no longer notify a deleted member. Both nodes must be
        /// present here.
        /// </summary>
        public override void PrivateProjectDelete()
        {
            base.PrivateProjectDelete();
            mReferencedNode1.ChangeEvent -= OnReferenceNotification;
            mReferencedNode2.ChangeEvent -= OnReferenceNotification;
        }

        /// <summary>
        /// Takes the field by reference so one routine serves both node slots. It detaches the old
        /// node before attaching the new one, so reassigning the same node leaves exactly one
        /// subscription.
        /// </summary>
        private void SubscribeToNode(ref Node currentNode, Node newNode)
        {
            Debugging.AssertObject(newNode, "new node sent to SubscribeToNode");

            if (currentNode != null)
            {
                currentNode.ChangeEvent -= OnReferenceNotification;
            }

            currentNode = newNode;
            currentNode.ChangeEvent += OnReferenceNotification;
        }

        /// <summary>
        /// Uses the live node positions and Beta, so the axes follow any node move.
        /// </summary>
        private double[,] GetTransformationMatrix()
        {
            var transform = new double[3, 3];
            FEAModel.Member.MemberTransformationMatrix(mReferencedNode1, mReferencedNode2, Beta, transform);
            return transform;
        }

        /// <summary>
        /// Same detachment as the delete path but without the base delete, for callers that drop
        /// the member some other way.
        /// </summary>
        public void UnSubscribeNodes()
        {
            Node1.ChangeEvent -= OnReferenceNotification;
            Node2.ChangeEvent -= OnReferenceNotification;
        }

        /// <summary>
        /// Rectangle of the member width laid along the node line. It uses the nodes themselves,
        /// not the offset centre line.
        /// </summary>
        public Polygon3D Outline()
        {
             var boundary = new List<IPoint3D>();
            BoundaryCreator.CreateRectangle(StartPoint, EndPoint, Width, ref boundary);
            return new Polygon3D(boundary);
        }
    }
}
