#region Using Directives
using System;
using System.Collections.Generic;
using System.Linq;
using IXRARIX.Core.Interfaces;
using IXRARIX.Core;
using IXRARIX.Core.Geometry;
using IXRARIX.Core.Utility;
using IXRARIX.Core.Engineering;
using static IXRARIX.Core.Engineering.MemberEnums;
#endregion

namespace IXRARIX.FEA.Model {
    /// <summary>
    /// Structural member with two nodes. Member types include beam, column, tension member, and truss.
    /// </summary>
    public class Member : FEAData, ILine3D, IVector3D {
        #region Fields
        private Node mNode1;
        private Node mNode2;
        private double mLength;

        private Material mMaterial;    // non-null for all members

        private MemberShape mShape;
        private IAnalysisTaper mTaper;
        private MemberShape[] mCachedTaperShapes; // only used when tapered

        private EndReleases mEndReleases;   // Default is EndReleases.None

        private bool mIsRigidLink;
        private double mRotation;           // Rotation about centroidal axis.
        private Line3D mCachedLine;

        private OneWayAction mAction; // default value is Normal, meaning no one-way action

        /// <summary>
        /// A dictionary of stiffness multipliers that gets applied to the appropriate modifying factors
        /// before calculating the resulting stiffnesses.
        /// </summary>
        private Dictionary<MemberStiffness, double> mStiffnessFactor;
        private double mMaterialStiffnessFactor;

        /// <summary>
        /// Set of semi-rigid connections at each end of the member.
        /// </summary>
        private SemiRigidSet mSemiRigidEnds;

        /// <summary>
        /// Optional member transform. When present, it is used for the member transformation matrix.
        /// </summary>
        public readonly MemberTransform Transform;
        #endregion

        /// <summary>
        /// Construct a structural member. Set EndReleases to None if no end releases are desired. 
        /// 
        /// If a transform is sent, the transform is used for the member transformation matrix.
        /// </summary>
        /// <param name="LocalYOffset">Offset perpendicular to centroidal axis, before rotation</param>
        /// <param name="LocalZOffset">Offset perpendicular to centroidal axis, before rotation</param>
        /// <exception cref="FEAStopException"></exception>
        public Member(string id, 
            Node n1, 
            Node n2, 
            Material m, 
            MemberShape s, 
            EndReleases releases, 
            OneWayAction action,
            double rotationAngle, double LocalYOffset, double LocalZOffset,
            double aStiffnessFactor, double jStiffnessFactor, double yStiffnessFactor, double zStiffnessFactor, double materialStiffnessFactor,
            SemiRigidSet semiRigid,
            MemberTransform transfrom = null)
           : base(id)
        {
            // The defaults are set before CommonConstruct runs, so every field has a value even if
            // that method throws. A null material passed here still leaves Material.Default in
            // place.
            mMaterial = Material.Default;
            // Every MemberStiffness direction starts at a multiplier of 1, so StiffnessFactor
            // never misses a key.
            mStiffnessFactor = MemberEnums.Directions.ToDictionary(i => i, i => 1d);
            mMaterialStiffnessFactor = 1d;
            mSemiRigidEnds = SemiRigidSet.None;

            Debugging.AssertCondition(s != null, "member shape does not exist");       // material can be null because a member can be a rigid link

            CommonConstruct(n1, n2, m, releases, rotationAngle, LocalYOffset, LocalZOffset);

            // The shape is assigned after CommonConstruct, which would otherwise leave the
            // placeholder unit shape in place.
            mShape = s;
            mTaper = null;
            mCachedTaperShapes = null;
            mIsRigidLink = false;
            // The action must be set after CommonConstruct, which resets it to Normal.
            mAction = action;

            mStiffnessFactor[MemberStiffness.Axial] = aStiffnessFactor;
            mStiffnessFactor[MemberStiffness.Torsion] = jStiffnessFactor;
            mStiffnessFactor[MemberStiffness.WeakBending] = yStiffnessFactor;
            mStiffnessFactor[MemberStiffness.StrongBending] = zStiffnessFactor;
            mMaterialStiffnessFactor = materialStiffnessFactor;

            mSemiRigidEnds = semiRigid ?? SemiRigidSet.None;
            Transform = transfrom;
        }

        /// <summary>
        /// Rigid link element
        /// </summary>
        /// <exception cref="FEAStopException"></exception>
        public Member(string id, Node n1, Node n2, EndReleases releases, OneWayAction action, 
            MemberTransform transfrom = null)
           : base(id) {
            // force initialization
            mMaterial = Material.Default;
            mStiffnessFactor = MemberEnums.Directions.ToDictionary(i => i, i => 1d);
            mMaterialStiffnessFactor = 1d;
            mSemiRigidEnds = SemiRigidSet.None;

            // Passing a null material makes CommonConstruct mark this member as a rigid link, with
            // no rotation and no offsets. The stiffness factors all stay at 1.
            CommonConstruct(n1, n2, null, releases, 0, 0, 0);
            // The rigid-link flag is set again explicitly, independent of how CommonConstruct
            // reads the null material.
            mIsRigidLink = true;
            mTaper = null;
            mCachedTaperShapes = null;
            mAction = action;
            Transform = transfrom;
        }

        /// <summary>
        /// Construct a tapered structural member.
        /// If a transform is sent, the transform is used.
        /// </summary>
        /// <exception cref="FEAStopException"></exception>
        public Member(string id, 
            Node n1, 
            Node n2, 
            Material m, 
            IAnalysisTaper taper, 
            EndReleases releases, 
            OneWayAction action,
            double rotationAngle, double LocalYOffset, double LocalZOffset,
            SemiRigidSet semiRigid,
            MemberTransform transfrom = null)
           : base(id) {
            // force initialization
            mMaterial = Material.Default;
            mStiffnessFactor = MemberEnums.Directions.ToDictionary(i => i, i => 1d);
            mMaterialStiffnessFactor = 1d;
            mSemiRigidEnds = SemiRigidSet.None;

            CommonConstruct(n1, n2, m, releases, rotationAngle, LocalYOffset, LocalZOffset);

            // The assert runs after CommonConstruct, so node, release and rotation checks come
            // first.
            Debugging.AssertCondition(taper != null, "member taper does not exist");

            mTaper = taper;
            // The taper is sampled at 0, L/3, 2L/3 and L. These four shapes are the only indices
            // TaperShape accepts. For L = 9, the samples are at 0, 3, 6 and 9.
            mCachedTaperShapes = new MemberShape[4];
            mCachedTaperShapes[0] = mTaper.Shape(0);
            mCachedTaperShapes[1] = mTaper.Shape(mLength / 3);
            mCachedTaperShapes[2] = mTaper.Shape(2 * mLength / 3);
            mCachedTaperShapes[3] = mTaper.Shape(mLength);
            mIsRigidLink = false;

            mAction = action;
            // This is reassigned here because CommonConstruct sets the action back to Normal; the
            // semi-rigid set is also only given its final value here.
            mSemiRigidEnds = semiRigid ?? SemiRigidSet.None;
            Transform = transfrom;
        }

        /// <summary>
        /// Starting node of the member. The member extends from node1 to node2.
        /// </summary>
        public Node Node1 => mNode1;

        /// <summary>
        /// Ending node of the member. The member extends from node1 to node2.
        /// </summary>
        public Node Node2 => mNode2;

        /// <summary>
        /// Length of the member.
        /// </summary>
        public double Length => mLength;

        /// <summary>
        /// Direction cosines of the member centroidal axes with respect to the global axes.
        /// </summary>
        /// <summary>
        /// The analysis element made for this member by the engine's element setup.
        /// </summary>
        public IXRARIX.FEA.Engine.EngineObject EngineObject { get; private set; }

        internal void SetEngineObject(IXRARIX.FEA.Engine.EngineObject engineObject) {
            EngineObject = engineObject;
        }

        public double[] MemberDirectionCosines {
            get {
                var v = new double[3];
                // A zero-length member would divide by zero below, so the check rejects it.
                Check.ConditionCheck(mLength > 0);
                var xl = Node2.X - Node1.X;
                var yl = Node2.Y - Node1.Y;
                var zl = Node2.Z - Node1.Z;
                var L = mLength;
                v[0] = xl / L;
                v[1] = yl / L;
                v[2] = zl / L;
                return v;
            }
        }

        public bool IsARigidLink => mIsRigidLink;

        /// <summary>
        /// Material for the structural member.
        /// Rigid links do not have a material.
        /// </summary>
        public Material Material => mMaterial;

        /// <summary>
        /// Shape for the structural member.
        /// Tapered members do not have a shape.
        /// Rigid links do not have a shape.
        /// </summary>
        public MemberShape Shape => mShape;

        public bool HasEndReleases => mEndReleases != EndReleases.None;

        /// <summary>
        /// End releases for the structural member, which are none by default.
        /// </summary>
        public EndReleases EndReleases => mEndReleases;

        /// <summary>
        /// Weight of the member.
        /// </summary>
        public double Weight {
            get {
                double cubicfeet;
                // Rigid links weigh zero. Tapered members use the taper's volume; prismatic
                // members use A × length. With A = 0.5 and length 10, the volume is 5, and the
                // weight is 5 × Gamma.
                if (mIsRigidLink)
                    cubicfeet = 0;
                else if (IsTapered)
                    cubicfeet = mTaper.Volume;
                else
                    cubicfeet = mShape.A * mLength;
                return mMaterial.Gamma * cubicfeet;
            }
        }

        public bool IsTapered => mTaper != null;


        /// <summary>
        /// Member rotation in radians. 
        /// If a nodal coordinate system is used, RY, RZ, and RX correspond to X, Y, and Z axes of the nodal coordinate system.
        /// </summary>
        public double RotationAngle => mRotation;

        /// <summary>
        /// Perpendicular offset of the member, before rotation of the element.
        /// </summary>
        public double LocalOffsetZ { get; private set; }

        /// <summary>
        /// Perpendicular offset of the member, before rotation of the element.
        /// </summary>
        public double LocalOffsetY { get; private set; }

        /// <summary>
        /// Offset transformed by the member transformation matrix, along global X.
        /// </summary>
        public double GlobalOffsetX { get; private set; }

        /// <summary>
        /// Offset transformed by the member transformation matrix, along global Y.
        /// </summary>
        public double GlobalOffsetY { get; private set; }

        /// <summary>
        /// Offset transformed by the member transformation matrix, along global Z.
        /// </summary>
        public double GlobalOffsetZ { get; private set; }

        public bool HasOffset => !DoubleUtility.IsZero(LocalOffsetY) || !DoubleUtility.IsZero(LocalOffsetZ);

        /// <summary>
        /// OneWayAction is one of None, Tension, or Compression, depending on if the member is acting
        /// as a tension member, compression member, or both.
        /// </summary>
        public OneWayAction OneWayAction => mAction;


        /// <summary>
        /// True if the member needs to be considered as a nonlinear element. Rigid link is never nonlinear.
        /// </summary>
        public bool IsNonlinear => mAction != OneWayAction.Normal || HasNonlinearSemiRigidEnds;

        /// <summary>
        /// Indicates that at least one end of the member has a semi-rigid connection. The presence of
        /// a semi-rigid connection does not always mean DOF reduction, because there may not be a rigid set.
        /// </summary>
        public bool HasSemiRigidEnds => mSemiRigidEnds.Any;

        public bool RequiresNonlinearMatrices => HasNonlinearSemiRigidEnds;

        /// <summary>
        /// Null entries and connections of type None do not count as nonlinear.
        /// </summary>
        public bool HasNonlinearSemiRigidEnds => mSemiRigidEnds.Connections.Any(c => c != null && c.Type != SemiRigid.Constant);

        /// <summary>
        /// Is a drag strut.
        /// </summary>
        public bool IsADragStrut => false;

        // *************** Multipliers for Modifying Factors ******************
        /// <summary>
        /// Retrieves the multiplier for a specific modifying factor.
        /// </summary>
        /// <param name="dir"></param>
        public double StiffnessFactor(MemberStiffness dir) => mStiffnessFactor[dir];
        public double MaterialMultiplier => mMaterialStiffnessFactor;



        /// <summary>
        /// Shape of the member at the specified tapered member index, where 0 &lt;= index &lt;= 3.
        /// </summary>
        public MemberShape TaperShape(int index) {
            // A prismatic member returns its single shape for any index, so the range check
            // applies only to tapered members.
            if (!IsTapered)
                return mShape;
            if (index < 0 || index > 3)
                throw new IXRARIXException("Index out of range in Member.TaperShape");
            return mCachedTaperShapes[index];
        }

        /// <summary>
        /// Adjusted shape area.
        /// </summary>
        /// <param name="index">Only required for nonprismatic members.</param>
        public double AdjA(int index = 0) => TaperShape(index).A * StiffnessFactor(MemberStiffness.Axial);
        /// <summary>
        /// Adjusted shape torsional moment.
        /// </summary>
        /// <param name="index">Only required for nonprismatic members.</param>
        public double AdjJ(int index = 0) => TaperShape(index).J * StiffnessFactor(MemberStiffness.Torsion);
        /// <summary>
        /// Adjusted shape strong axis moment.
        /// </summary>
        /// <param name="index">Only required for nonprismatic members.</param>
        public double AdjIz(int index = 0) => TaperShape(index).Iz * StiffnessFactor(MemberStiffness.StrongBending);
        /// <summary>
        /// Adjusted shape weak axis moment.
        /// </summary>
        /// <param name="index">Only required for nonprismatic members.</param>
        public double AdjIy(int index = 0) => TaperShape(index).Iy * StiffnessFactor(MemberStiffness.WeakBending);

        /// <summary>
        /// Shape of the member at the specified offset from node 1.
        /// </summary>
        /// <param name="offset"></param>
        /// <returns>the member shape at the offset</returns>
        public MemberShape ShapeAtOffset(double offset) {
            // A tapered member evaluates its shape at any offset within [0, length]; a prismatic
            // member ignores the offset.
            if (IsTapered) {
                Debugging.AssertCondition(offset >= 0.0, "negative offset sent to Member.ShapeAtOffset");
                Debugging.AssertCondition(offset <= mLength, "offset greater than length sent to Member.ShapeAtOffset");
                return mTaper.Shape(offset);
            }
            return mShape;
        }

        /// <summary>
        /// Calculate the 3x3 member transformation matrix for a straight member. The direction cosines must
        /// be calculated first.
        /// </summary>
        /// <param name="n1">node 1</param>
        /// <param name="n2">node 2</param>
        /// <param name="beta">rotation in radians</param>
        /// <param name="t">transformation matrix, 3x3, modified</param>
        public static void MemberTransformationMatrix(IPoint3D n1, IPoint3D n2, double beta, double[,] t) {
            Debugging.AssertObject(n1, "node 1 sent to MemberTransformationMatrix");
            Debugging.AssertObject(n2, "node 2 sent to MemberTransformationMatrix");
            var length = n1.DistanceTo(n2);
            Debugging.AssertCondition(length > 0, "zero length in MemberTransformationMatrix");
            // All nine cells are zeroed first, because the caller's array may still hold values
            // from an earlier call.
            int i, j;
            for (i = 0; i < 3; i++)
                for (j = 0; j <= 2; j++)
                    t[i, j] = 0.0;

            t[0, 0] = (n2.X - n1.X) / length;
            t[0, 1] = (n2.Y - n1.Y) / length;
            t[0, 2] = (n2.Z - n1.Z) / length;

            var s = Math.Sin(beta);
            var c = Math.Cos(beta);
            // d is the length of the member's projection on the global X-Z plane, and e = d /
            // length is the cosine of the angle between the member axis and that plane. For a
            // member running along X, d = length and e = 1; for a vertical member, d = 0 and e =
            // 0.
            var d = Math.Sqrt(t[0, 0] * length * t[0, 0] * length + t[0, 2] * length * t[0, 2] * length);
            var e = d / length;
            // Atan(e) equals e only when e is near zero, so this branch handles members that are
            // not parallel to global Y. Vertical members fall through to the fixed matrix below,
            // because h and j1 would divide by d = 0.
            if (!DoubleUtility.IsZeroWithTolerance(Math.Abs(e - Math.Atan(e)), 1e-09)) {
                // h and j1 are the Z and X components of the member's unit projection on the X-Z
                // plane; i1 is the Y direction cosine.
                var h = t[0, 2] * length / d;
                var i1 = t[0, 1];
                var j1 = t[0, 0] * length / d;

                // The local y row comes from the projection components, tilted by the member's Y
                // slope and rotated by beta about the member axis. For beta = 0 and a member along
                // +X, this row becomes (0, 1, 0).
                t[1, 0] = -h * s - j1 * i1 * c;
                t[1, 1] = e * c;
                t[1, 2] = j1 * s - h * i1 * c;

                // The local z row is the cross product of the x row and the y row, which makes a
                // right-handed orthonormal set.
                t[2, 0] = t[0, 1] * t[1, 2] - t[0, 2] * t[1, 1];
                t[2, 1] = t[0, 2] * t[1, 0] - t[0, 0] * t[1, 2];
                t[2, 2] = t[0, 0] * t[1, 1] - t[0, 1] * t[1, 0];
                return;
            }
            // k is +1 or -1, the sign of the Y direction cosine, so the member axis points up or
            // down along Y. The earlier length > 0 assert guarantees t[0, 1] is nonzero at this
            // point, so k never becomes NaN.
            var k = Math.Abs(t[0, 1]) / t[0, 1];
            t[0, 0] = 0;
            t[0, 1] = k;
            t[0, 2] = 0;
            // For a vertical member, beta rotates local y and z within the global X-Z plane. With
            // beta = 0 and k = 1, y maps to (-1, 0, 0) and z maps to (0, 0, 1).
            t[1, 0] = -c * k;
            t[1, 1] = 0;
            t[1, 2] = s;
            t[2, 0] = s * k;
            t[2, 1] = 0;
            t[2, 2] = c;
        }
        
        /// <summary>
        /// Fill the member transformation matrix
        /// </summary>
        /// <param name="t"></param>
        public void TransformationMatrix(double[,] t) {
            // A supplied MemberTransform takes priority over the transform computed from the node
            // geometry and the rotation.
            if (Transform != null)
                Transform.FillArray(t);
            else
                MemberTransformationMatrix(Node1, Node2, mRotation, t);            
        }

        /// <summary>
        /// true if the member is released from node # at the given dof.
        /// </summary>
        /// <param name="node">0 or 1</param>
        /// <param name="d"></param>
        public bool IsReleased(int node, GlobalDOF d) {
            Debugging.AssertCondition(node == 0 || node == 1, "node index out of range");
            // A DOF that is not listed leaves del as None, so the method returns false.
            EndReleases del = EndReleases.None;
            switch (d) {
            case GlobalDOF.DX: del = node == 0 ? EndReleases.Dx1 : EndReleases.Dx2; break;
            case GlobalDOF.DY: del = node == 0 ? EndReleases.Dy1 : EndReleases.Dy2; break;
            case GlobalDOF.DZ: del = node == 0 ? EndReleases.Dz1 : EndReleases.Dz2; break;
            case GlobalDOF.RX: del = node == 0 ? EndReleases.Rx1 : EndReleases.Rx2; break;
            case GlobalDOF.RY: del = node == 0 ? EndReleases.Ry1 : EndReleases.Ry2; break;
            case GlobalDOF.RZ: del = node == 0 ? EndReleases.Rz1 : EndReleases.Rz2; break;
            }
            // The release value is a flag set; this tests only the bit for the given end and DOF.
            return (mEndReleases & del) != 0;
        }
        /// <summary>
        /// Multiplies a vector of direction cosines by the transformation matrix to convert local
        /// direction cosines to global.
        /// </summary>
        /// <param name="dCos"></param>
        public void LocalToGlobal(double[] dCos) {
            var xformMatrix = new double[3, 3];
            TransformationMatrix(xformMatrix);
            var dCosOld = new double[3];
            const int dir0 = 0;
            const int dir1 = 1;
            const int dir2 = 2;
            dCosOld[dir0] = dCos[dir0];
            dCosOld[dir1] = dCos[dir1];
            dCosOld[dir2] = dCos[dir2];
            // This uses the transpose of the matrix: each global component sums one column,
            // weighting each local axis row by the matching local cosine. The old values are
            // copied first because dCos is overwritten in place.
            dCos[dir0] = dCosOld[dir0] * xformMatrix[dir0, dir0] + dCosOld[dir1] * xformMatrix[dir1, dir0] + dCosOld[dir2] * xformMatrix[dir2, dir0];
            dCos[dir1] = dCosOld[dir0] * xformMatrix[dir0, dir1] + dCosOld[dir1] * xformMatrix[dir1, dir1] + dCosOld[dir2] * xformMatrix[dir2, dir1];
            dCos[dir2] = dCosOld[dir0] * xformMatrix[dir0, dir2] + dCosOld[dir1] * xformMatrix[dir1, dir2] + dCosOld[dir2] * xformMatrix[dir2, dir2];
        }

        /// <summary>
        /// True if a member has semi rigid end for a 3-way connection using end releases.
        /// </summary>
        /// <param name="i">node index. 0 for node 1, 1 for node 2. Other values return false.</param>
        /// <param name="d">strong bending or weak bending</param>
        /// <returns>true if member has a nonrigid behavior at the end, or false if the end is rigid</returns>
        public bool IsSemiRigid(int i, GlobalDOF d) {
            // Only the bending rotations RY and RZ can be semi-rigid. Any other DOF, or any node
            // index outside 0–1, returns false and never reaches the set.
            if (d != GlobalDOF.RY && d != GlobalDOF.RZ) return false;
            if (i < 0 || i > 1) return false;
            return mSemiRigidEnds.IsSemiRigid(i, d);
        }

        /// <summary>
        /// For newer 4-way or future 6-way semi-rigid models
        /// </summary>
        public SemiRigidConnection SemiRigidConnection(int i, GlobalDOF d) {
            // This uses the same filtering as IsSemiRigid, but returns null instead of false.
            if (d != GlobalDOF.RY && d != GlobalDOF.RZ) return null;
            if (i < 0 || i > 1) return null;
            return mSemiRigidEnds.Get(i, d);
        }

        /// <summary>
        /// Gets the entire set of semi rigid connections attached to this member.
        /// </summary>
        public SemiRigidSet SemiRigidEnds => mSemiRigidEnds;

        /// <summary>
        /// Common initialization shared by the constructors.
        /// </summary>
        /// <param name="rotationAngle">in radians</param>
        /// <param name="offsetY">positive along Y axis, in MEMBER coordinates, before rotation</param>
        /// <param name="offsetZ">positive along Z axis, in MEMBER coordinates, before rotation</param>
        /// <exception cref="FEAStopException"></exception>
        private void CommonConstruct(Node n1, Node n2, Material m, EndReleases releases, double rotationAngle, double offsetY, double offsetZ) {
            Debugging.AssertCondition(n1 != null, "node 1 does not exist");
            Debugging.AssertCondition(n2 != null, "node 2 does not exist");
            Debugging.AssertCondition(n1 != n2, "node 1 cannot be the same as node 2");

            // This throws on release patterns that make the member a mechanism, before any state
            // is stored.
            if (!IsStable(releases))
                throw new FEAStopException($"{ProductID} has too many end releases.", ETTaskError.BAD_MODEL, this);

            // The rotation angle is limited to one full turn in either direction.
            Debugging.AssertCondition(Math.Abs(rotationAngle) <= 2 * Math.PI, "rotation angle must be between -2pi and 2pi");

            mNode1 = n1;
            mNode2 = n2;
            mLength = n1.DistanceTo(n2);

            // Every member starts with a placeholder unit shape, so Shape and Weight never see
            // null. The prismatic constructor later overwrites it. Rigid links and tapered members
            // keep this placeholder.
            mShape = new MemberShape(1, 1, 1, 1, 1, 1, 1, 1, 1);

            // A null material marks the member as a rigid link. mMaterial then keeps the default
            // assigned by the constructor, so Weight can still read Gamma.
            if (m == null) {
                mIsRigidLink = true;
            }
            else {
                mMaterial = m;
                mIsRigidLink = false;
            }
            mEndReleases = releases;
            mAction = OneWayAction.Normal; //default is "normal"
            mRotation = rotationAngle;
            LocalOffsetY = offsetY;
            LocalOffsetZ = offsetZ;

            // The global offsets are computed from the local offsets using rows 1 and 2 of the
            // transform, that is, the local y and z axes. This step must come after mNode1, mNode2
            // and mRotation are set, because TransformationMatrix reads them. Transform is still
            // null while construction is in progress, so the offsets always come from node
            // geometry and rotation, never from a supplied MemberTransform.
            var transform = new double[3, 3];
            TransformationMatrix(transform);
            GlobalOffsetX = offsetY * transform[1, 0] + offsetZ * transform[2, 0];
            GlobalOffsetY = offsetY * transform[1, 1] + offsetZ * transform[2, 1];
            GlobalOffsetZ = offsetY * transform[1, 2] + offsetZ * transform[2, 2];
            mCachedLine = new Line3D(n1, n2);
        }

        /// <summary>
        /// True if the member is stable (not a mechanism).
        /// </summary>
        /// <param name="releases"></param>
        public static bool IsStable(EndReleases releases) {
            // Each pair below is unstable when both flags are set. The pairs are the same
            // translation at both ends, torsion at both ends, or a shear translation at one end
            // together with its coupled bending rotation at the other end. For example, Dy1
            // together with Rz2 leaves the member with no stiffness against that mode. HasFlag
            // requires both bits of each pair to be set.
            if (releases == EndReleases.None)
                return true;
            if (releases.HasFlag(EndReleases.Dx1 | EndReleases.Dx2))
                return false;
            if (releases.HasFlag(EndReleases.Dy1 | EndReleases.Dy2))
                return false;
            if (releases.HasFlag(EndReleases.Dz1 | EndReleases.Dz2))
                return false;
            if (releases.HasFlag(EndReleases.Rx1 | EndReleases.Rx2))
                return false;
            if (releases.HasFlag(EndReleases.Dy1 | EndReleases.Rz2))
                return false;
            if (releases.HasFlag(EndReleases.Rz1 | EndReleases.Dy2))
                return false;
            if (releases.HasFlag(EndReleases.Dz1 | EndReleases.Ry2))
                return false;
            if (releases.HasFlag(EndReleases.Ry1 | EndReleases.Dz2))
                return false;
            return true;
        }


        #region ILine3D
        public IPoint3D StartPoint => mCachedLine.StartPoint;
        public IPoint3D EndPoint => mCachedLine.EndPoint;
        #endregion ILine3D

        #region IVector3D
        public double X => mCachedLine.X;
        public double Y => mCachedLine.Y;
        public double Z => mCachedLine.Z;
        #endregion Vector3D
    } // end class Member

    /// <summary>
    /// Cross-sectional properties of a structural member.
    /// </summary>
    public sealed class MemberShape {
        private readonly double mA;
        private readonly double mIz;
        private readonly double mIy;
        private readonly double mJ;
        private readonly double? mCw;
        private readonly double mVay;
        private readonly double mVaz;
        private readonly double mSYTop;
        private readonly double mSYBot;
        private readonly double mSZTop;
        private readonly double mSZBot;
        private readonly string mDBName;

        /// <summary>
        /// Cross-sectional area.
        /// </summary>
        public double A => mA;
        /// <summary>
        /// Moment of inertia about STRONG AXIS (Z), even when the strong axis is different from the Cartesian Z. 
        /// </summary>
        public double Iz => mIz;
        /// <summary>
        /// Moment of inertia about WEAK AXIS (Y), even when the weak axis is different from the Cartesian Y. 
        /// </summary>
        public double Iy => mIy;
        /// <summary>
        /// Torsional moment of inertia.
        /// </summary>
        public double J => mJ;
        /// <summary>
        /// Warping constant. If a constant greater than zero is not present, Cw is null and the calculator 
        /// using the class will substitute a reasonable warping constant for the shape.
        /// </summary>
        public double? Cw => mCw;
        /// <summary>
        /// Effective shear area for Vy
        /// </summary>
        public double Vay => mVay;
        /// <summary>
        /// Effective shear area for Vz
        /// </summary>
        public double Vaz => mVaz;
        /// <summary>
        /// Elastic section modulus for the cross section about the STRONG AXIS at the top of the section, even when the strong axis different from the Cartesian Z.
        /// </summary>
        public double SYTop => mSYTop;
        /// <summary>
        /// Elastic section modulus for the cross section about the STRONG AXIS at the bottom of the section, even when the strong axis different from the Cartesian Z.
        /// </summary>
        public double SYBot => mSYBot;
        /// <summary>
        /// Elastic section modulus for the cross section about the WEAK AXIS at the top of the section, even when the weak axis different from the Cartesian Y.
        /// </summary>
        public double SZTop => mSZTop;
        /// <summary>
        /// Elastic section modulus for the cross section about the WEAK AXIS at the bottom of the section, even when the weak axis different from the Cartesian Y.
        /// </summary>
        public double SZBot => mSZBot;
        /// <summary>
        /// Original step section database name for this shape, if not equal to <see langword="null"/>.
        /// </summary>
        public string DBName => mDBName;

        public MemberShape(double a, double iz, double iy, double j, double? cw, double Syt, double Syb, double Szt, double Szb, double SAy = 0, double SAz = 0, string dbName = null) {
            Debugging.AssertCondition(a > 0, "Area must be positive");
            Debugging.AssertCondition(iz > 0, "Moment of inertia must be positive");
            Debugging.AssertCondition(iy > 0, "Moment of inertia must be positive");
            Debugging.AssertCondition(j > 0, "Torsional moment of inertia must be positive");
            Debugging.AssertCondition(cw == null || cw >= 0, "If it exists, Cw cannot be negative");
            Debugging.AssertCondition(Syt > 0, "Section modulus must be positive");
            Debugging.AssertCondition(Syb > 0, "Section modulus must be positive");
            Debugging.AssertCondition(Szt > 0, "Section modulus must be positive");
            Debugging.AssertCondition(Szb > 0, "Section modulus must be positive");
            Debugging.AssertCondition(SAy >= 0, "Shear area cannot be negative");
            Debugging.AssertCondition(SAz >= 0, "Shear area cannot be negative");
            mA = a;
            mIz = iz;
            mIy = iy;
            mJ = j;
            mCw = cw;
            mSYTop = Syt;
            mSYBot = Syb;
            mSZTop = Szt;
            mSZBot = Szb;
            mVay = SAy;
            mVaz = SAz;
            // Blank or whitespace-only names are stored as null, so Equals and GetHashCode treat
            // them the same as having no name.
            mDBName = string.IsNullOrWhiteSpace(dbName) ? null : dbName;
        }
        #region Equals
        public override bool Equals(object obj) => Equals(obj as MemberShape);
        /// <summary>
        /// The hash uses only DBName, which is consistent with Equals because equal shapes must
        /// have equal names. All unnamed shapes hash to 0.
        /// </summary>
        public override int GetHashCode() => DBName?.GetHashCode() ?? 0; // dbName is the unique ID. don't need other fields

        /// <summary>
        /// Shapes are equal when their names match and all of their properties are equal under
        /// DoubleUtility.Equals. Two shapes with the same name but different properties are not
        /// equal.
        /// </summary>
        public bool Equals(MemberShape other) =>
                   (object)other != null
                   && DBName == other.DBName
                   && EquD(A, other.A)
                   && EquD(Iz, other.Iz)
                   && EquD(Iy, other.Iy)
                   && EquD(J, other.J)
                   && EquD(Cw, other.Cw)
                   && EquD(Vay, other.Vay)
                   && EquD(Vaz, other.Vaz)
                   && EquD(SYTop, other.SYTop)
                   && EquD(SYBot, other.SYBot)
                   && EquD(SZTop, other.SZTop)
                   && EquD(SZBot, other.SZBot);

        private static bool EquD(double a, double b) => DoubleUtility.Equals(a, b);

        private static bool EquD(double? a, double? b) => DoubleUtility.Equals(a, b);

        public static bool operator ==(MemberShape a, MemberShape b) {
            // This handles the case where both references are the same object, including both
            // being null. The object casts avoid calling this operator recursively.
            if (a == (object)b) return true;
            if (((object)a) == null || ((object)b) == null) return false;
            return a.Equals(b);
        }

        public static bool operator !=(MemberShape a, MemberShape b) => !(a == b);

        #endregion
    }
} // end namespace IXRARIX.FEA.Model
