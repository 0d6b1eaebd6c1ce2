/*
 * Models a point support at a node that restrains vertical translation (DZ) and rotation about X
 * and Y, each through an immutable Support value holding a type and a stiffness. Newly created
 * supports take each restraint from static "last used" fields that every instance shares and that
 * the property setters update. The support serialises its three Support values between version
 * markers and can still read the older inline layout. ToFEA turns each restraint that is not Free
 * into an FEA spring, and the Shape value selects the boundary and outline geometry.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using IXRARIX.Core.Engineering;
using IXRARIX.Core.Geometry;
using IXRARIX.Core.Interfaces;
using IXRARIX.Core.Utility;
using IXRARIX.Data;
using IXRARIX.FEA.Model;

namespace IXRARIX.ConcreteBending.Data.Structure
{
    public class PointSupport : DataPoint<PointSupportShape>
    {
        /// <summary>
        /// Invoked by CreateVisual when set; while it stays null, no visual is created.
        /// </summary>
        public static Action<PointSupport> GraphicsFactory = null;

        /// <summary>
        /// Has no setters, so a change means creating a new instance (With returns one).
        /// </summary>
        public class Support
        {
            private readonly PointSupportType mType;
            private readonly double mK;
            public PointSupportType Type => mType;
            /// <summary>
            /// Only SpecifiedK reports the stored mK; Free reports 0 and any other type reports
            /// 87000. For example, a Fixed support built with k = 500 still reports K = 87000.
            /// </summary>
            public double K => (Type == PointSupportType.SpecifiedK) ? mK : (Type == PointSupportType.Free ? 0 : 87000);

            public Support(PointSupportType type, double k)
            {
                mType = type;
                mK = k;
            }

            /// <summary>
            /// Carries the stored mK across, so switching back to SpecifiedK brings back the
            /// earlier stiffness.
            /// </summary>
            public Support With(PointSupportType type)
            {
                return new Support(type, mK);
            }

            public Support With(double k)
            {
                return new Support(Type, k);
            }

            /// <summary>
            /// Writes the raw mK rather than K, so a stiffness kept under another type survives a
            /// round trip; the reading constructor below must match this order exactly.
            /// </summary>
            public void Write(BinaryWriter stream)
            {
                stream.Write(PointSupport.CurrentVersion);
                stream.Write((short)Type);
                stream.Write(mK);
                stream.Write(PointSupport.CurrentVersion);
            }

            public Support(BinaryReader stream)
            {
                var version = ReadFile.CheckVersion(stream, "Support", PointSupport.CurrentVersion);
                mType = (PointSupportType)stream.ReadInt16();
                mK = stream.ReadDouble();
                ReadFile.DoubleCheckVersion(stream, version);
            }
        }

        private static readonly Support Fixed;
        private static readonly Support Free;
        /// <summary>
        /// Shared by all instances and set to Fixed by the static constructor; the DZ/RX/RY setters
        /// overwrite these, so each new support starts like the last one edited.
        /// </summary>
        private static Support mLastFz;
        private static Support mLastRx;
        private static Support mLastRy;

        private Support mFz;
        private Support mRx;
        private Support mRy;

        static PointSupport()
        {
            Fixed = new Support(PointSupportType.Fixed, 87000);
            Free = new Support(PointSupportType.Free, 0);
            mLastFz = Fixed;
            mLastRx = Fixed;
            mLastRy = Fixed;
        }

        /// <summary>
        /// Placeholder used for deserialisation; Read then replaces the name, location and
        /// restraints.
        /// </summary>
        public PointSupport() : this("serialization point support", new Point3D(0, 0, 0))
        {
        }

        public PointSupport(string name, IPoint3D node) : base (name, node)
        {
            mFz = mLastFz;
            mRx = mLastRx;
            mRy = mLastRy;
        }

        public PointSupport(string name, IPoint3D node, PointSupport support) : base(name, node, support)
        {
            Copy(support);
        }

        public PointSupport(PointSupport support) : base(support)
        {
            Copy(support);
        }

        /// <summary>
        /// Uses the given Support values as they are and leaves the shared last-used defaults
        /// untouched, unlike the property setters.
        /// </summary>
        public PointSupport(PointSupport support, Support fz, Support rx, Support ry) : base(support)
        {
            mFz = fz;
            mRx = rx;
            mRy = ry;
        }

        protected override DataPoint<PointSupportShape> Clone()
        {
            return new PointSupport(this);
        }

        public Support DZ
        {
            get
            {
                return mFz;
            }
            set
            {
                CheckID();
                mFz = value;
                // Makes this the default DZ for the next support created with the name/node
                // constructor.
                mLastFz = value;
            }
        }

        public Support RX
        {
            get
            {
                return mRx;
            }
            set
            {
                CheckID();
                mRx = value;
                mLastRx = value;
            }
        }

        public Support RY
        {
            get
            {
                return mRy;
            }
            set
            {
                CheckID();
                mRy = value;
                mLastRy = value;
            }
        }

        public Support GetSupport(GlobalDOF dof)
        {
            switch (dof)
            {
                case GlobalDOF.DZ:
                    return DZ;
                case GlobalDOF.RX:
                    return RX;
                case GlobalDOF.RY:
                    return RY;
                default:
                    // Any other degree of freedom is reported as unrestrained through the shared
                    // Free instance.
                    return Free;
            }
        }

        protected override void CreateVisual()
        {
            GraphicsFactory?.Invoke(this);
        }

        public override void PrivateProjectAssignment(IBaseData idata)
        {
            PointSupport jobj = idata as PointSupport;

            // Inherited data is assigned first, then the three Support references are copied;
            // because Support has no setters, sharing a reference does not couple the two
            // supports.
            base.PrivateProjectAssignment(jobj);

            Copy(jobj);
        }

        private void Copy(PointSupport toCopy)
        {
            mFz = toCopy.mFz;
            mRx = toCopy.mRx;
            mRy = toCopy.mRy;
        }

        public override string ToString()
        {
            return "Point Support " + base.ToString() + " " + Shape.ToString();
        }

        /// <summary>
        /// Used both as the outer marker and inside every nested Support block.
        /// </summary>
        private const int CurrentVersion = 20170828;

        /// <summary>
        /// Layout: version, inherited data, three self-delimited Support blocks (DZ, RX, RY),
        /// version again.
        /// </summary>
        public override void Write(BinaryWriter stream)
        {
            stream.Write(CurrentVersion);
            base.Write(stream);
            mFz.Write(stream);
            mRx.Write(stream);
            mRy.Write(stream);

            stream.Write(CurrentVersion);
        }

        public override void Read(BinaryReader stream, IReadReference project)
        {
            //Version checking
            int version = ReadFile.CheckVersion(stream, "PointSupport", CurrentVersion);

            // Reads the inherited data with the version just read, before the restraints that
            // follow it.
            Read(stream, project, version);

            // Streams older than this version hold each restraint inline as an Int32 type and a
            // double with no markers; newer ones use Support's own block with an Int16 type.
            if (version < 20170828)
            {
                mFz = new Support((PointSupportType)stream.ReadInt32(), stream.ReadDouble());
                mRx = new Support((PointSupportType)stream.ReadInt32(), stream.ReadDouble());
                mRy = new Support((PointSupportType)stream.ReadInt32(), stream.ReadDouble());
            }
            else
            {
                mFz = new Support(stream);
                mRx = new Support(stream);
                mRy = new Support(stream);
            }

            //Double Version Check
            ReadFile.DoubleCheckVersion(stream, version);
        }

        protected override IPolygon3D GetBoundary()
        {
            var arr = new List<IPoint3D>();

            // The boundary is built around the origin, whereas OutlineWithOffset places its shape
            // at (X, Y).
            double joistW = Width;
            double joistH = Height;
            double joistR = Radius;

            if (Shape == PointSupportShape.Circle)
            {
                BoundaryCreator.CreateCircle(Point3D.Origin, joistR, ref arr);
            }
            else if (Shape == PointSupportShape.Rectangle)
            {
                BoundaryCreator.CreateRectangle(Point3D.Origin, joistW, joistH, ref arr, Theta);
            }
            else if (Shape == PointSupportShape.Square)
            {
                BoundaryCreator.CreateSquare(Point3D.Origin, joistW, ref arr, Theta);
            }
            else if (Shape == PointSupportShape.IShape)
            {
                // Both I-section proportions come from the width, and the second is clamped
                // against the height. For W = 400, H = 300: h = 100 and 2h = 200 < 300, so it
                // stays. For H = 150: 200 ≥ 150, so h becomes 37.5.
                double w = joistW * 0.15;
                double h = joistW * 0.25;

                if (h * 2 >= joistH)
                {
                    h = 0.25 * joistH;
                }

                BoundaryCreator.CreateISection(Point3D.Origin, joistW, joistH, w, h, ref arr, Theta);
            }

            return Polygon3D.TryConstructPolygon3D(arr);
        }

        /// <summary>
        /// Grows each side by dOffset, so widths and heights gain 2·dOffset while the circle radius
        /// gains dOffset. The I-shape uses its enclosing rectangle here.
        /// </summary>
        public override Polygon3D OutlineWithOffset(double dOffset)
        {
            var arr = new List<IPoint3D>();

            if (Shape == PointSupportShape.Circle)
            {
                BoundaryCreator.CreateCircle(new Point3D(X, Y), Radius + dOffset, ref arr);
            }
            else if (Shape == PointSupportShape.Rectangle)
            {
                BoundaryCreator.CreateRectangle(new Point3D(X, Y), Width + 2 * dOffset, Height + 2 * dOffset, ref arr,
                    Theta);
            }
            else if (Shape == PointSupportShape.Square)
            {
                BoundaryCreator.CreateSquare(new Point3D(X, Y), Width + 2 * dOffset, ref arr, Theta);
            }
            else if (Shape == PointSupportShape.IShape)
            {
                BoundaryCreator.CreateRectangle(new Point3D(X, Y), Width + 2 * dOffset, Height + 2 * dOffset, ref arr,
                    Theta);
            }

            return new Polygon3D(arr);
        }

        /// <summary>
        /// Appended to the support's Name to form spring names; for example, a support named "S1"
        /// gives "S1FzAxialName".
        /// </summary>
        public const string AxialName = "FzAxialName";
        public const string MomentXName = "RxMomentXName";
        public const string MomentYName = "RyMomentYName";

        /// <summary>
        /// Yields up to three springs, one per restrained direction. The axial spring acts along
        /// minus global Z, and BuildSpring returns null for Free restraints, which are filtered
        /// out.
        /// </summary>
        internal IEnumerable<Spring> ToFEA(IXRARIX.FEA.Model.Node feaNode)
        {
            return new[]
            {
                BuildSpring(AxialName, feaNode, ImmutableVector.MinusGlobalZ, DOFType.Translation, DZ),
                BuildSpring(MomentXName, feaNode, ImmutableVector.GlobalX, DOFType.Rotation, RX),
                BuildSpring(MomentYName, feaNode, ImmutableVector.GlobalY, DOFType.Rotation, RY)
            }.Where(s => s != null);
        }

        private Spring BuildSpring(string dirName, IXRARIX.FEA.Model.Node feaNode, IVector3D dir, DOFType type, Support support)
        {
            if (support.Type == PointSupportType.Free)
                return null;

            string sName = Name + dirName;

            // Only SpecifiedK gives a finite spring using K; every other non-Free type, such as
            // Fixed, becomes an infinite spring, so the 87000 reported by K is not used here.
            if (support.Type == PointSupportType.SpecifiedK)
                return Spring.Build(sName, feaNode, dir, type, OneWayAction.Normal, support.K);
            else
                return Spring.BuildInfinite(sName, feaNode, dir, type, OneWayAction.Normal);
        }
    }
}
