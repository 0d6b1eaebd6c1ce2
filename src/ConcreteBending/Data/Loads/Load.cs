/*
 * Load data objects for a concrete bending model, each kept in binary project files between
 * matching version markers, with the base class's fields written before the subclass's. Load
 * records the owning load case, and Load<T> binds a load to one structural element and listens to
 * that element's change events. MemberLoad keeps five load components as either total resultants
 * or per-length intensities, converts between the two using the member length, and remembers the
 * last values entered as defaults for new loads. It also turns itself into uniform FEA member
 * loads. PointLoad and FactoredCombination are thin subclasses that add copying, cloning and
 * serialization.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Media3D;
using System.Xml.Linq;
using IXRARIX.ConcreteBending.Data.Structure;
using IXRARIX.ConcreteBending.Data.Analysis;
using IXRARIX.ConcreteBending.Graphics;
using IXRARIX.ConcreteBending.Data.Loads;
using IXRARIX.Core;
using IXRARIX.Core.Engineering;
using IXRARIX.Core.Geometry;
using IXRARIX.Core.Interfaces;
using IXRARIX.Core.Utility;
using IXRARIX.Data;
using IXRARIX.Data.Load;
using IXRARIX.FEA.Model;
using IXRARIX.FEA.Load;
using PointLoad = IXRARIX.ConcreteBending.Data.Loads.PointLoad;
using MemberLoad = IXRARIX.ConcreteBending.Data.Loads.MemberLoad;
using Member = IXRARIX.ConcreteBending.Data.Structure.Member;

namespace IXRARIX.ConcreteBending.Data.Loads
{
    /// <summary>
    /// Generic load tied to one element of type T; the load stays subscribed to that element's
    /// ChangeEvent until it is replaced or the load is deleted.
    /// </summary>
    public abstract class Load<T> : Load where T : StructureObject
    {
        public Load() : base("load")
        {
            mElement = null;
        }
        public Load(T obj) : base("load")
        {
            Subscribe(obj);
        }
        public Load(Load<T> toCopy) : base(toCopy)
        {
            Copy(toCopy);
        }
        /// <summary>
        /// Copy subscribes to the copied element first; the later Subscribe then detaches from it
        /// and attaches to newObj instead.
        /// </summary>
        public Load(Load<T> toCopy, T newObj) : base(toCopy)
        {
            Copy(toCopy);
            Subscribe(newObj);
        }

        T mElement;
        public T Element
        {
            get { return mElement; }
            // Subscribe drops the handler on the old element before storing the new one, so each
            // load listens to at most one element.
            set { CheckID(); Subscribe(value); }
        }
        public override BaseData DataElement { get { return Element; } }
        public override void PrivateProjectAssignment(IBaseData idata)
        {
            Load<T> toCopy = idata as Load<T>;
            base.PrivateProjectAssignment(toCopy);
            this.Copy(toCopy);
        }
        /// <summary>
        /// Detaching the handler here stops a deleted load from still receiving the element's
        /// change notifications.
        /// </summary>
        public override void PrivateProjectDelete()
        {
            base.PrivateProjectDelete();
            UnSubscribe();
        }
        protected override void OnReferenceNotification(object sender, DataChangeEventArgs args)
        {
            base.OnReferenceNotification(sender, args);
        }
        /// <summary>
        /// Layout: marker, base fields, element ID (or -1 when there is no element), marker; Read
        /// must consume fields in this same order.
        /// </summary>
        public override void Write(BinaryWriter stream)
        {
            stream.Write(20170622);
            base.Write(stream);
            if (mElement != null)
            {
                stream.Write(mElement.ID);
            }
            else
            {
                stream.Write(-1);
            }
            stream.Write(20170622);
        }
        public override void Read(BinaryReader stream, Core.Interfaces.IReadReference project)
        {
            int version = Core.Interfaces.ReadFile.CheckVersion(stream, "LoadOfT", 20170622);
            base.Read(stream, project);
            int elemID = stream.ReadInt32();
            // Only positive IDs are resolved, so the -1 that Write stores for a missing element
            // leaves the load unbound.
            if (elemID > 0)
            {
                T elem = project.FindObjectByID<T>(elemID);
                Subscribe(elem);
            }
            else
            {
                mElement = null;
            }
            Core.Interfaces.ReadFile.DoubleCheckVersion(stream, version);
        }
        void Copy(Load<T> toCopy)
        {
            this.Subscribe(toCopy.mElement);
        }
        protected void Subscribe(T element)
        {
            UnSubscribe();
            mElement = element;
            if (mElement != null)
            {
                mElement.ChangeEvent += OnReferenceNotification;
            }
        }
        private void UnSubscribe()
        {
            if (mElement != null)
            {
                mElement.ChangeEvent -= OnReferenceNotification;
            }
        }
    }

    /// <summary>
    /// Factored combination of service cases; it passes false as the last base-constructor argument
    /// and clones through the copy constructor.
    /// </summary>
    public class FactoredCombination : 
        BaseFactoredCombination<ServiceCase>
    {
        public const string CUSTOM_CODE = "Custom";

        public FactoredCombination()
        {  
        }

        /// <summary>
        /// Create a new FactoredCombination
        /// </summary>
        /// <param name="name">Display name of combination</param>
        /// <param name="codename">Code name of combination</param>
        /// <param name="type">Combination type specification</param>
        /// <param name="isautogenerated">Autogenerated flag</param>
        /// <param name="includeinanalysis">Include in analysis</param>
        public FactoredCombination(string name, string codename, CombinationType type, 
                                   bool isautogenerated, bool includeinanalysis) : 
            base(name, codename, type, isautogenerated, includeinanalysis, false)
        { }
        public FactoredCombination(FactoredCombination combo) : base(combo)
        {}
        public override BaseFactoredCombination<ServiceCase> Clone()
        {
            return new FactoredCombination(this);
        }
    }

    /// <summary>
    /// Root of all loads: adds cloning, scaling and the element the load acts on to BaseData, and
    /// records the LoadCase that owns the load.
    /// </summary>
    public abstract class Load : BaseData
    {
        public abstract Load Clone();
        public abstract void Scale(double factor, double increment);
        public abstract BaseData DataElement { get; }

        protected Load(string name) : base(name)
        {
            mParent = null;
        }
        /// <summary>
        /// The copy shares the source's parent load case instead of copying it.
        /// </summary>
        protected Load(Load load) : base(load)
        {
            mParent = load.mParent;
        }

        private LoadCase mParent;
        public LoadCase Parent
        {
            get { return mParent; }
            set { mParent = value; }
        }

        /// <summary>
        /// Check if other is invalid to add to the same load case.
        /// </summary>
        /// <param name="other">Load to check</param>
        /// <returns>True if other is invalid and should not be added 
        /// to this's load case; false o.w.</returns>
        public virtual bool HasInvalidOverlap(Load other)
        {
            // Two different loads conflict when they sit in the same load case and act on the same
            // element; for example, two loads on one member in one case give true.
            return other != null && other != this
                && other.Parent == this.Parent
                && other.DataElement == this.DataElement;

        }

        /// <summary>
        /// Writes the parent's ID, so Parent must be set before saving.
        /// </summary>
        public override void Write(BinaryWriter stream)
        {
            stream.Write(20170622);
            base.Write(stream);
            stream.Write(mParent.ID);
            stream.Write(20170622);
        }
        public override void Read(BinaryReader stream, Core.Interfaces.IReadReference project)
        {
            int version = Core.Interfaces.ReadFile.CheckVersion(stream, "Load", 20170622);
            base.Read(stream, project);
            mParent = project.ReadProjectID<LoadCase>(stream);
            Core.Interfaces.ReadFile.DoubleCheckVersion(stream, version);
        }
    }

    /// <summary>
    /// Load spread along a member, held as five components in mLoads; IsResultantLoad decides
    /// whether those numbers are totals or per-length intensities.
    /// </summary>
    public class MemberLoad : 
        Load<Member>, 
        IResultant
    {
		#region Graphics
        public static Action<MemberLoad> GraphicsFactory;
        #endregion Graphics

        /// <summary>
        /// Every constructor starts from the modes last chosen on any MemberLoad; the copy
        /// constructor then overwrites them from the source in Copy.
        /// </summary>
        public MemberLoad()
        {
            mResultantValues = mLastResultantValues;
            mLocalValues = mLastLocalValues;
            mLoads = new Components();
        }
        public MemberLoad(Member m) : base(m)
        {
            mResultantValues = mLastResultantValues;
            mLocalValues = mLastLocalValues;
            mLoads = new Components();
        }
        public MemberLoad(MemberLoad toCopy) : base(toCopy)
        {
            mResultantValues = mLastResultantValues;
            mLocalValues = mLastLocalValues;
            mLoads = new Components();
            Copy(toCopy);
        }
        public override Load Clone()
        {
            return new MemberLoad(this);
        }

        // TRUE means specify load as force with load quantities interpreted as resultants; FALSE means specifying as intensity, with load quantities expected to be load intensity
        // as changed, will preserve resultant values and display coordinates/scale appropriately
        private static bool mLastResultantValues = true;
        private bool mResultantValues;
        public bool IsResultantLoad
        {
            get { return mResultantValues; }
            // Switching mode rescales the stored numbers so the total force stays the same:
            // intensity 2.5 on a member 4 long becomes resultant 10, and going back divides by 4.
            // The static field makes the choice the default for later loads.
            set
            {
                CheckID();
                var was = IsResultantLoad;
				mResultantValues = value;
				mLastResultantValues = value;
                if (was != IsResultantLoad)
                {
                    // Needs Element to be set, because MemberLength reads the element's length.
                    mLoads.Scale(IsResultantLoad ? MemberLength : 1.0 / MemberLength);
                }
            }
        }

        // true <=> local values, false <=> project coordinates
        private static bool mLastLocalValues = false;
        private bool mLocalValues;
        public bool EditInLocalCoordinates
        {
            get { return mLocalValues; }
            set
            {
                CheckID();
                mLocalValues = value;
				mLastLocalValues = value;
            }
        }

        // works for both IsResultantValues true and false
        readonly Components mLoads;
        /// <summary>
        /// Converts whatever is stored into a total force: resultants are returned as they are,
        /// intensities are multiplied by member length.
        /// </summary>
        public double Resultant(GlobalDOF dof)
        {
            var lengthFactor = IsResultantLoad ? 1.0 : MemberLength;
            return mLoads[dof] * lengthFactor;
        }
        public IPoint3D LoadLocation()
        {
            return Element.MidPoint();
        }
        /// <summary>
        /// Only the vertical DZ resultant counts, and only when the member's midpoint lies inside
        /// the boundary or on its edge; otherwise this returns 0.
        /// </summary>
        public double ResultantOverBoundary(IPolygon3D boundary)
        {
            return boundary.IsPointContained(LoadLocation(), includeSides: true) ? Resultant(GlobalDOF.DZ) : 0;
        }
        public void SetResultant(GlobalDOF dof, double resultant)
        {
            CheckID();
            // In intensity mode the total is divided back to per-length, e.g. 10 on a member 4
            // long is stored as 2.5.
            var setVal = IsResultantLoad ? resultant : resultant / MemberLength;
            SetAndPersist(dof, setVal);
        }

        // if IsResultantLoad is true, intensity will give F/l; if it is false, intensity just gives FF as is
        public double Distribution(GlobalDOF dof)
        {
            return Resultant(dof) / MemberLength;
        }
        public void SetDistributed(GlobalDOF dof, double dist)
        {
            CheckID();
            var setVal = IsResultantLoad ? dist * MemberLength : dist;
            SetAndPersist(dof, setVal);
        }
        /// <summary>
        /// Adds the other load's totals component by component, so the sum is correct even when the
        /// two loads use different modes or member lengths.
        /// </summary>
        public void Add(MemberLoad other)
        {
            foreach (var dof in Components.DOFs)
            {
                Add(dof, other.Resultant(dof));
            }
        }
        public void Add(GlobalDOF dof, double resultant)
        {
            SetResultant(dof, Resultant(dof) + resultant);
        }

        /// <summary>
        /// Projects the in-plane X/Y part of the force or moment onto the member's LocalX
        /// (parallel) or LocalZ (perpendicular) axis; Z components are left out because
        /// PlanarVector sets Z to 0.
        /// </summary>
        public double GetLocal(bool isForce, bool isParallel, bool wantUniform)
        {
            var base_ = isForce ? this.ForceVector(wantUniform) : this.MomentVector(wantUniform);
            var vec = isParallel ? Parallel : Perpendicular;
            return base_.Dot(vec);
        }
        public void SetLocal(bool isForce, bool isParallel, bool wantUniform, double value)
        {
            CheckID();

            var (primaryXY, secondaryXY) = (isForce ? (GlobalDOF.DX, GlobalDOF.DY)
                                                    : (GlobalDOF.RX, GlobalDOF.RY));
            // Both local parts are read before either global component is written, because writing
            // X first would change the value read back for the other part.
            var primary = isParallel ? value : this.GetLocalParallel(isForce, wantUniform);
            var secondary = isParallel ? this.GetLocalPerpendicular(isForce, wantUniform) : value;
            // Rebuilds the global X and Y parts from the two local parts, which reverses the
            // projection when both axes are perpendicular unit vectors in the XY plane. For
            // example, with Parallel (0,1) and Perpendicular (1,0), parallel 3 and perpendicular 2
            // give X 2 and Y 3.
            var projX = primary * Parallel.X + secondary * Perpendicular.X;
            var projY = primary * Parallel.Y + secondary * Perpendicular.Y;
            this.SetComponent(primaryXY, projX, wantUniform);
            this.SetComponent(secondaryXY, projY, wantUniform);
        }

        /// <summary>
        /// Returns an error message, or null when the load has a member and at least one non-zero
        /// component.
        /// </summary>
        public override string IsValid()
        {
            if (Element == null)
            {
                return "Loaded member must be defined";
            }
            if (this.mLoads.Values.All((v) => v.IsZero()))
            {
                return "Member loads must have non-zero magnitude";
            }
            return null;
        }
        /// <summary>
        /// Only another MemberLoad can conflict; loads of any other kind never overlap with this
        /// one.
        /// </summary>
        public override bool HasInvalidOverlap(Load load)
        {
            var member = load as MemberLoad;
            return member != null && base.HasInvalidOverlap(member);
        }

        public override void PrivateProjectAssignment(IBaseData idata)
        {
            MemberLoad toCopy = idata as MemberLoad;
            base.PrivateProjectAssignment(toCopy);
            this.Copy(toCopy);
        }
        protected override void CreateVisual()
        {
            GraphicsFactory?.Invoke(this);
        }
        /// <summary>
        /// Works on the stored numbers, so in intensity mode the intensities are scaled; e.g.
        /// factor 2 and increment 0.5 turn -1 into -1.5. The static defaults are left unchanged.
        /// </summary>
        public override void Scale(double factor, double increment)
        {
            CheckID();
            foreach (var dof in Components.DOFs)
            {
                mLoads[dof] *= factor;
                mLoads[dof] += increment;
            }
        }

        /// <summary>
        /// Writes the five components in DOFs order, then the resultant flag and the local flag.
        /// </summary>
        public override void Write(BinaryWriter stream)
        {
            stream.Write(20180723);
			base.Write(stream);
            foreach (var dof in Components.DOFs)
            {
                stream.Write(mLoads[dof]);
            }
            stream.Write(mResultantValues);
            stream.Write(mLocalValues);
            stream.Write(20180723);
        }
        public override void Read(BinaryReader stream, Core.Interfaces.IReadReference project)
        {
            var version = Core.Interfaces.ReadFile.CheckVersion(stream, "MemberLoad", 20180723);
            base.Read(stream, project);

            foreach (var dof in Components.DOFs)
            {
                mLoads[dof] = stream.ReadDouble();
            }
            // Files older than this version store one extra double after the components, which is
            // read and discarded.
            if (version < 20160616)
            {
                stream.ReadDouble();
            }
            // Files from before 20180723 have no flags: they load as resultant mode with global
            // editing, and short-circuiting skips ReadBoolean so no bytes are read.
            mResultantValues = (version < 20180723 ||
								stream.ReadBoolean());
            mLocalValues = (version >= 20180723 &&
							stream.ReadBoolean());
            Core.Interfaces.ReadFile.DoubleCheckVersion(stream, version);
        }

        /// <summary>
        /// Makes one uniform load per non-zero component per FEA member, each spanning the whole
        /// FEA member. Every piece gets the same intensity, so a resultant of -10 on a member 4
        /// long with factor 1.2 gives -3 on each piece.
        /// </summary>
        public IEnumerable<FEA.Load.MemberLoad> ToFEA(string feaID,
                                                      IEnumerable<FEA.Model.Member> feaMembers,
                                                      double factor)
        {
            // ToList runs the lazy query at once, so the loads are built against the current
            // component values.
            return Components.DOFs
                             .Where((dof) => !this.Resultant(dof).IsZero())
                             .SelectMany(GetMemberLoads)
                             .ToList();

            IEnumerable<FEA.Load.MemberLoad> GetMemberLoads(GlobalDOF dof)
            {
                var dist = factor * this.Distribution(dof);
                foreach (var feaMember in feaMembers)
                {
                    var memberLoad = CreateMemberLoad(feaMember, dist, dof);
                    yield return memberLoad;
                }
            }

            FEA.Load.MemberLoad CreateMemberLoad(FEA.Model.Member feaMember,
                                                 double mag,
                                                 GlobalDOF dof)
            {
                // Load IDs join feaID and the FEA member's product ID, so IDs are unique only if
                // product IDs are.
                return new FEA.Load.MemberLoad(
                    $"{feaID}-{feaMember.ProductID}",
                    feaMember,
                    FEA.Load.MemberLoadType.MEMBER_UNIFORM,
                    mag, mag, 0, feaMember.Length,
                    dof, false, false);
            }
        }

        /// <summary>
        /// Copies values only; the element subscription is handled by the base class's Copy.
        /// </summary>
        void Copy(MemberLoad toCopy)
        {
            foreach (var dof in Components.DOFs)
            {
                mLoads[dof] = toCopy.mLoads[dof];
            }
            mResultantValues = toCopy.mResultantValues;
            mLocalValues = toCopy.mLocalValues;
        }

        #region class Components
        /// <summary>
        /// Holds the first five degrees of freedom as a dictionary. The static mLast holds the last
        /// values entered and seeds each new instance.
        /// </summary>
        class Components
        {
            static Dictionary<GlobalDOF, double> mLast;
            Dictionary<GlobalDOF, double> mComps;

            static public IEnumerable<GlobalDOF> DOFs 
			{ 
				get 
				{ 
					return DegreesOfFreedom.DOFs.Take(5); 
				} 
			}

            static Components()
            {
				// Before anything has been persisted, the defaults are a unit downward load: DZ is
				// -1 and every other component is 0.
				mLast = Defaults();
            }
            static Dictionary<GlobalDOF, double> Defaults()
            {
                var defaults = DOFs.ToDictionary((dof) => dof, (dof) => 0.0);
                defaults[GlobalDOF.DZ] = -1;
                return defaults;
            }

            public Components()
            {
                // New loads copy the last values entered; if those are all zero, they fall back to
                // the unit downward default, so a new load never starts with zero magnitude.
                mComps = mLast.Values.All((x) => x.IsZero()) ? Defaults() : new Dictionary<GlobalDOF, double>(mLast);
            }
            public double this[GlobalDOF dof]
            {
                get
                {
                    // A DOF outside the five tracked ones reads as 0.
                    if ( ! mComps.TryGetValue(dof, out var val)) return 0;
                    return val;
                }
                set { Set(mComps, dof, value); }
            }
            public static void Persist(GlobalDOF dof, double value)
            {
                Set(mLast, dof, value);
            }
            private static void Set(Dictionary<GlobalDOF, double> dictionary, GlobalDOF dof, double value)
            {
                // Writes to DOFs outside the five tracked ones are ignored, both for instances and
                // for the static defaults.
                if ( ! dictionary.ContainsKey(dof)) return;
                dictionary[dof] = value;
            }

            public IEnumerable<double> Values
            {
                get { return DOFs.Select((dof)=>this[dof]); }
            }

            public void Scale(double x)
            {
                foreach (var dof in DOFs)
                {
                    this[dof] *= x;
                }
            }
        }
        #endregion class Components

        /// <summary>
        /// Throws if Element is null; the mode conversions and Distribution all depend on it.
        /// </summary>
        double MemberLength
        {
            get { return Element.Length; }
        }

        /// <summary>
        /// Besides storing the value, this makes it the starting value for the next MemberLoad
        /// created.
        /// </summary>
        void SetAndPersist(GlobalDOF dof, double value)
        {
            mLoads[dof] = value;
            Components.Persist(dof, value);
        }

        Core.Geometry.Vector3D ForceVector(bool wantUniform)
        {
            return this.PlanarVector(GlobalDOF.DX, GlobalDOF.DY, wantUniform);
        }
        Core.Geometry.Vector3D MomentVector(bool wantUniform)
        {
            return this.PlanarVector(GlobalDOF.RX, GlobalDOF.RY, wantUniform);
        }
        Core.Geometry.Vector3D PlanarVector(GlobalDOF x,
                                   GlobalDOF y,
                                   bool wantUniform)
        {
            return new Core.Geometry.Vector3D(this.GetComponent(x, wantUniform),
                       this.GetComponent(y, wantUniform),
                       0.0);
        }

        /// <summary>
        /// wantUniform picks per-length intensity; otherwise the total resultant is used.
        /// </summary>
        double GetComponent(GlobalDOF dof,
                   bool wantUniform)
        {
            return wantUniform ? Distribution(dof) : Resultant(dof);
        }

        double GetLocalParallel(bool isForce,
                   bool wantUniform)
        {
            return this.GetLocal(isForce, isParallel: true, wantUniform: wantUniform);
        }
        double GetLocalPerpendicular(bool isForce,
                   bool wantUniform)
        {
            return this.GetLocal(isForce, isParallel: false, wantUniform: wantUniform);
        }

        /// <summary>
        /// Writes back through the mode-aware setters, which also persist the value as the default
        /// for new loads.
        /// </summary>
        void SetComponent(GlobalDOF dof,
                 double v,
                 bool wantUniform)
        {
            if (wantUniform)
            {
                this.SetDistributed(dof, v);
            }
            else
            {
                this.SetResultant(dof, v);
            }
        }

        /// <summary>
        /// The perpendicular direction is the element's LocalZ axis.
        /// </summary>
        IVector3D Parallel { get { return Element.LocalX; } }
        IVector3D Perpendicular { get { return Element.LocalZ; } }

    }
    /// <summary>
    /// Load at a LoadPoint; node handling comes from BaseNodeLoad, and this class adds cloning, a
    /// graphics hook and version-marked serialization.
    /// </summary>
    public class PointLoad : BaseNodeLoad<LoadPoint>
    {
		#region Graphics
        /// <summary>
        /// CreateVisual invokes this static hook and does nothing when it is unset.
        /// </summary>
        public static Action<PointLoad> GraphicsFactory;
        #endregion Graphics

        public PointLoad()
        {

        }
        public PointLoad(LoadPoint n) : base(n)
        {
        }
        public PointLoad(PointLoad load) : base(load)
        {
        }
        public PointLoad(PointLoad load, LoadPoint n) : base(load, n)
        {
        }
        public override Load Clone()
        {
            return new PointLoad(this);
        }

        public override void PrivateProjectAssignment(IBaseData idata)
        {
            PointLoad toCopy = idata as PointLoad;
            base.PrivateProjectAssignment(toCopy);
        }
        protected override void CreateVisual()
        {
            GraphicsFactory?.Invoke(this);
        }
        /// <summary>
        /// Adds only a pair of markers around the base fields; Read checks them under the tag
        /// "NodeLoad".
        /// </summary>
        public override void Write(BinaryWriter stream)
        {
            stream.Write(20170622);
            base.Write(stream);
            stream.Write(20170622);
        }
        public override void Read(BinaryReader stream, Core.Interfaces.IReadReference project)
        {
            var version = Core.Interfaces.ReadFile.CheckVersion(stream, "NodeLoad", 20170622);
            base.Read(stream, project);
            Core.Interfaces.ReadFile.DoubleCheckVersion(stream, version);
        }
    }
}
