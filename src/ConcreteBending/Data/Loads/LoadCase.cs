/*
 * Groups the loads of one case into three collections, keyed by the PointLoad, MemberLoad and
 * AreaLoad types. The generic add and modify methods find their collection through typeof(T). Each
 * collection validates its loads pairwise for overlaps. Write and Read handle the three
 * collections in a fixed order, followed by the analysis flag. ResultantLoads exposes node and
 * member loads, with each area load replaced by the plate loads it generates.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using IXRARIX.ConcreteBending.Data.Structure;
using IXRARIX.Core.Interfaces;
using IXRARIX.Core.Utility;
using IXRARIX.Data;
using IXRARIX.Data.Load;
using IXRARIX.FEA.Load;
using IXRARIX.FEA.Model;

namespace IXRARIX.ConcreteBending.Data.Loads
{
    /// <summary>
    /// A Load Case containing information about the loading on an object/analysis.
    /// Load Cases contain 3 sets of loads: Node, Member, and Area.  The area loads
    /// generate plate loads which are included in the resultant loads.
    /// </summary>
    public abstract class LoadCase : BaseData
    {

		#region Fields

		/// <summary>
		/// The key is the exact load type, so GetCollection works only for T equal to PointLoad,
		/// MemberLoad or AreaLoad; any other T makes the indexer throw KeyNotFoundException.
		/// </summary>
		private readonly Dictionary<Type, ILoadCollection> mLoads;
        private bool mIncludeInAnalysis;

        #endregion Fields


        #region Constructors

        protected LoadCase(string name, bool includeInAnalysis)
            : base(name)
        {
            mLoads = new Dictionary<Type, ILoadCollection>
            {
                { typeof(PointLoad), new NodeLoadCollection() },
                { typeof(MemberLoad), new MemberLoadCollection() },
                { typeof(AreaLoad), new AreaLoadCollection() }
            };
            mIncludeInAnalysis = includeInAnalysis;
            // This runs the virtual Subscribe hook from the base constructor, so an override runs
            // before the derived constructor body and must not rely on fields set there.
            Subscribe();
        }

        protected LoadCase(string name)
            : this(name, false)
        {
        }

		/// <summary>
		/// The copy gets fresh, empty collections; Copy transfers only the IncludeInAnalysis flag,
		/// so no loads of toCopy come across.
		/// </summary>
		protected LoadCase(LoadCase toCopy)
			: base(toCopy)
		{
			mLoads = new Dictionary<Type, ILoadCollection>
			{
				{ typeof(PointLoad), new NodeLoadCollection() },
				{ typeof(MemberLoad), new MemberLoadCollection() },
				{ typeof(AreaLoad), new AreaLoadCollection() }
			};
            Copy(toCopy);
            Subscribe();
        }

        private void Subscribe()
        {
            foreach (KeyValuePair<Type, ILoadCollection> pair in mLoads)
            {
                IManagingCollection collection = pair.Value;
                // Each collection is handed to the hook as BaseData; the as cast yields null for a
                // collection that is not BaseData.
                Subscribe(collection as BaseData);
            }
        }

        /// <summary>
        /// The default hook does nothing; derived cases override it to react to each collection.
        /// </summary>
        protected virtual void Subscribe(BaseData loadCollection)
        {
        }

        #endregion Constructors


        #region Reading and Writing

        public override void Write(BinaryWriter stream)
        {
            stream.Write(20170921); //Version Number
            base.Write(stream);
            // Write order is point, member and area collections, then the flag; Read must mirror
            // it.
            mLoads[typeof(PointLoad)].Write(stream);
            mLoads[typeof(MemberLoad)].Write(stream);
            mLoads[typeof(AreaLoad)].Write(stream);
            stream.Write(mIncludeInAnalysis);
            stream.Write(20170921); //Version Number
        }

        public override void Read(BinaryReader stream, IReadReference project)
        {
            int version = ReadFile.CheckVersion(stream, "LoadCase", 20170921);
            // Base data is read without the project, then this case is registered with project
            // before any of its loads are read.
            base.Read(stream, null);
            project.SetObject(this);
            mLoads[typeof(PointLoad)].Read(stream, project);

            // Files older than the current version hold eight extra values between the point and
            // member collections. They are read and discarded so the stream sits at the member
            // loads.
            if (version < 20170921)
            {
                int x1 = stream.ReadInt32();
                int x2 = stream.ReadInt32();
                int x3 = stream.ReadInt32();
                string x4 = stream.ReadString();
                bool x5 = stream.ReadBoolean();
                bool x6 = stream.ReadBoolean();
                int x7 = stream.ReadInt32();
                int x8 = stream.ReadInt32();
            }

            mLoads[typeof(MemberLoad)].Read(stream, project);
            mLoads[typeof(AreaLoad)].Read(stream, project);
            mIncludeInAnalysis = stream.ReadBoolean();
            ReadFile.DoubleCheckVersion(stream, version);
        }

        #endregion Reading and Writing


        #region Properties

        public string NameWithStatus
        {
            get
            {
                if (IsEmpty)
                {
                    // Marks a case with no loads. For example, an empty case named "Dead" shows as
                    // "Ø: Dead".
                    return "Ø: " + Name;
                }
                else
                {
                    return Name;
                }
            }
        }

        public bool IncludeInAnalysis
        {
            get { return mIncludeInAnalysis; }
            set { CheckID(); mIncludeInAnalysis = value; }
        }

        /// <summary>
        /// True only when none of the three collections holds a load.
        /// </summary>
        public virtual bool IsEmpty => !mLoads.Values.Any(l => l.Loads.Any());

        /// <summary>
        /// Counts by building the full Loads list on each call.
        /// </summary>
        public virtual int LoadCount => Loads.Count();

        public IReadOnlyList<PointLoad> NodeLoads => GetCollection<PointLoad>();

        public IReadOnlyList<MemberLoad> MemberLoads => GetCollection<MemberLoad>();

        public IReadOnlyList<AreaLoad> AreaLoads => GetCollection<AreaLoad>();

        /// <summary>
        /// Each call returns a new list snapshot, so later adds do not change a list already
        /// returned.
        /// </summary>
        public IEnumerable<Load> Loads => mLoads.Values.SelectMany(l => l.Loads).ToList();

		/// <summary>
		/// Lazily concatenated. Area loads never appear themselves; only their GeneratePlateLoads
		/// results do.
		/// </summary>
		public IEnumerable<IXRARIX.Data.Load.IResultant> ResultantLoads => 
			NodeLoads.Concat<IXRARIX.Data.Load.IResultant>(MemberLoads).Concat(AreaLoads.SelectMany(a => a.GeneratePlateLoads));
		#endregion Properties


		#region Load Modifiers

		public virtual bool AcceptsNewLoads => true;

        public void AddLoad<T>(T load) where T : Load, new()
        {
            GetCollection<T>().Add(load);
            // Parent is set even if Add rejects the load, because this overload has no Change to
            // report an error.
            load.Parent = this;
        }

        public void AddLoad<T>(T load, Change change) where T : Load, new()
        {
            GetCollection<T>().Add(load, change);
            // Parent is set only when the collection accepted the load, so a rejected load keeps
            // its previous parent.
            if (change.ErrorMsg == null)
                load.Parent = this;
        }

        public void AddLoads<T>(IEnumerable<T> loads, Change change) where T : Load, new()
        {
            GetCollection<T>().AddRange(loads, change);
            // The whole range is accepted or reported through one ErrorMsg, and parents are set
            // for all loads or for none.
            if (change.ErrorMsg == null)
            {
                foreach (T l in loads)
                {
                    l.Parent = this;
                }
            }
        }

        public void ModifyLoad<T>(T original, T template, Change change) where T : Load, new()
        {
            Debugging.AssertCondition(original.Parent == this, "Load sent to the wrong case for modification.");
            // The template must already point to this case; Modify does not reassign Parent.
            Debugging.AssertCondition(template.Parent == this, "Modifying a load should not change its parent load case.");

            GetCollection<T>().Modify(original, template, change);
        }

        public void ModifyLoads<T>(ModificationSet<T> loads, Change change) where T : Load, new()
        {
            Debugging.AssertCondition(loads.All(l => l.Original.Parent == this), "Load sent to the wrong case for modification.");
            Debugging.AssertCondition(loads.All(l => l.Template.Parent == this), "Modifying a load should not change its parent load case.");

            GetCollection<T>().Modify(loads, change);
        }

        public bool ContainsLoad(Load load)
        {
            // Searches a freshly built list of all loads, so the cost grows with the load count.
            return Loads.Contains(load);
        }

        /// <summary>
        /// Returns the first error found in any collection; null means all collections are valid.
        /// </summary>
        public override string IsValid()
        {
            foreach (KeyValuePair<Type, ILoadCollection> pair in mLoads)
            {
                String s = pair.Value.IsValid();
                if (s != null)
                {
                    return s;
                }
            }
            return null;
        }

        public override void PrivateProjectAssignment(IBaseData idata)
        {
            LoadCase a = idata as LoadCase;
            base.PrivateProjectAssignment(a);
            // Only the analysis flag is transferred; loads are left as they are.
            Copy(a);
        }

        private void Copy(LoadCase toCopy)
        {
            mIncludeInAnalysis = toCopy.mIncludeInAnalysis;
        }

        private LoadCollection<T> GetCollection<T>() where T : Load, new()
        {
            // The as cast returns null if the stored collection is not a LoadCollection of T.
            return mLoads[typeof(T)] as LoadCollection<T>;
        }

        #endregion Load Modifiers


        #region Load Collections

        /// <summary>
        /// A collection of nodal loads, no two loads can overlap (e.g. same case, same load point and same direction).
        /// </summary>
        private class NodeLoadCollection : LoadCollection<PointLoad>
        {
            public NodeLoadCollection()
                : base("NodeLoad")
            {
            }

            protected override string DefaultPrefix => "NodeLoad";

            protected override string OverlapMessage => "Nodal loads cannot have the same load case, location, and direction.";
        }

        /// <summary>
        /// A collection of member loads, no two loads can overlap in the same case.
        /// </summary>
        private class MemberLoadCollection : LoadCollection<MemberLoad>
        {
            public MemberLoadCollection()
                : base("MemberLoad")
            {
            }

            protected override string DefaultPrefix => "MemberLoad";

            protected override string OverlapMessage => "Member loads cannot overlap.";
        }

        /// <summary>
        /// A collection area loads, no two loads can occur in the same case.
        /// </summary>
        private class AreaLoadCollection : LoadCollection<AreaLoad>
        {
            public AreaLoadCollection()
                : base("AreaLoad")
            {
            }

            protected override string DefaultPrefix => "AreaLoad";

            protected override string OverlapMessage => "Area loads cannot have the same load case and location";
        }

        private interface ILoadCollection : IManagingCollection
        {
            IEnumerable<Load> Loads
            {
                get;
            }
        }

        private abstract class LoadCollection<T> : ManagingCollection<T>, ILoadCollection
           where T : Load, new()
        {
            protected LoadCollection(string name)
                : base(name, false)
            {
            }

            /// <summary>
            /// Called for pairs of loads in one collection; it reports an error only when
            /// HasInvalidOverlap is true for the pair.
            /// </summary>
            protected override string Validate(T iLoad, T jLoad)
            {
                if (!iLoad.HasInvalidOverlap(jLoad))
                    return null;
                return OverlapMessage;
            }

            /// <summary>
            /// The collection itself is the load sequence, so this enumerates live contents.
            /// </summary>
            public IEnumerable<Load> Loads => this;

            protected abstract string OverlapMessage
            {
                get;
            }
        }

        #endregion Load Collections
    }
}
