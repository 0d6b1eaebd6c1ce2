using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using IXRARIX.Core.Interfaces;
using IXRARIX.Core.Utility;
using IXRARIX.Data;
using IXRARIX.FEA.LoadGeneration;
using IXRARIX.VisualAnalysis.Data.Structure;
using IXRARIX.Core.Geometry;
using IXRARIX.Data.Management;

namespace IXRARIX.VisualAnalysis.Data.Loads
{
	/// <summary>
	/// Represents a load case containing specific forces, pressures, and etc
	/// </summary>
	public abstract class LoadCase : BaseData
	{
		// VARIABLES
		const int CURRENTVERSION = 20170213;

		/// <summary>
		/// One collection per concrete load type, keyed by that type; GetCollection and the binary
		/// and XML readers all look collections up by these exact keys, so a new load type needs an
		/// entry here.
		/// </summary>
		readonly Dictionary<Type, ILoadCollection> mLoads;
		bool mIncludeInAnalysis;

		// FUNCTIONS

		/// <summary>
		/// Readies the instance before its inherited instances are constructed
		/// </summary>
		/// <param name="name">load case title</param>
		/// <param name="includeInAnalysis">When set true all loads contained in this case are included in the analysis, otherwise all loads in the 
		/// case will be ignored during the analysis</param>
		protected LoadCase(string name, bool includeInAnalysis)
			: base(name)
		{
			// The set of keys must match the copy constructor, or GetCollection returns null for a
			// missing type.
			mLoads = new Dictionary<Type, ILoadCollection>()
				{
					{ typeof(NodeLoad), new NodeLoadCollection() },
					{ typeof(PlateLoad), new PlateLoadCollection() },
					{ typeof(MemberLoad), new MemberLoadCollection() },
					{ typeof(AreaLoad), new AreaLoadCollection() },
					{ typeof(AreaSideLoad), new AreaSideLoadCollection() }
				};

			mIncludeInAnalysis = includeInAnalysis;

			// Runs after the collections exist, so derived classes see every collection in their
			// Subscribe override.
			Subscribe();
		}

		/// <summary>
		/// Readies the instance before its inherited instances are constructed using the <c>LoadCase</c> constructor
		/// with default values instead (See <see cref="LoadCase(string, bool)"/>). 
		/// </summary>
		/// <param name="name">the name of this <c>LoadCase</c></param>
		protected LoadCase(string name) : this(name, false) { }

		/// <summary>
		/// Readies the instance before its inherited instances are constructed using an existing instance of
		/// <c>LoadCase</c>.
		/// </summary>
		/// <param name="toCopy">any <c>LoadCase</c> derived object</param>
		protected LoadCase(LoadCase toCopy) : base(toCopy)
		{
			// Loads are not copied; a copied case starts with empty collections and takes only the
			// analysis flag from the source.
			mLoads = new Dictionary<Type, ILoadCollection>()
				{
					{ typeof(NodeLoad), new NodeLoadCollection() },
					{ typeof(PlateLoad), new PlateLoadCollection() },
					{ typeof(MemberLoad), new MemberLoadCollection() },
					{ typeof(AreaLoad), new AreaLoadCollection() },
					{ typeof(AreaSideLoad), new AreaSideLoadCollection() }
				};

			Copy(toCopy);

			// Subscribing after Copy means derived handlers do not see the copied settings as
			// changes.
			Subscribe();
		}

		void Subscribe()
		{
			foreach (var item in mLoads)
			{
				var col = item.Value;

				// Subscribe to the collection
				Subscribe(col as BaseData);
			}
		}

		/// <summary>
		/// Offering the inheriting classes the the opportunity to subscribe to collection events
		/// </summary>
		/// <param name="loadCollection"></param>
		protected virtual void Subscribe(BaseData loadCollection)
		{

		}

		/// <summary>
		/// Writes the <see cref="LoadCase"/> to a stream and stores the information so it can be read again
		/// </summary>
		/// <param name="stream">The stream to write to</param>
		public override void Write(BinaryWriter stream)
		{
			// The version is written both before and after the payload so the reader can check
			// that every field was consumed.
			stream.Write(CURRENTVERSION);

			base.Write(stream);

			// This order is the file format; Read consumes the collections in the same order, so
			// both sides must change together.
			mLoads[typeof(NodeLoad)].Write(stream);
			mLoads[typeof(PlateLoad)].Write(stream);
			mLoads[typeof(MemberLoad)].Write(stream);
			mLoads[typeof(AreaLoad)].Write(stream);
			mLoads[typeof(AreaSideLoad)].Write(stream);

			stream.Write(mIncludeInAnalysis);

			stream.Write(CURRENTVERSION);
		}

		/// <summary>
		/// Reads the data from a stream so it can be used
		/// </summary>
		/// <param name="stream">The stream to read from</param>
		/// <param name="project">the ReferenceReader that contains all of the references to other objects in the project</param>
		public override void Read(BinaryReader stream, IReadReference project)
		{
			var version = ReadFile.CheckVersion(stream, "LoadCase", CURRENTVERSION);

			// The project is not passed to the base class; this case registers itself right after,
			// so loads read later can resolve it as their parent.
			base.Read(stream, null);

			project.SetObject(this);

            mLoads[typeof(NodeLoad)].Read(stream, project);
            mLoads[typeof(PlateLoad)].Read(stream, project);
            mLoads[typeof(MemberLoad)].Read(stream, project);
            mLoads[typeof(AreaLoad)].Read(stream, project);
            mLoads[typeof(AreaSideLoad)].Read(stream, project);

			mIncludeInAnalysis = stream.ReadBoolean();

			// Files of this version carry five extra doubles after the flag; they are read and
			// discarded only to keep the stream aligned.
			if (version == 20160729)
			{
				stream.ReadDouble();
				stream.ReadDouble();
				stream.ReadDouble();
				stream.ReadDouble();
				stream.ReadDouble();
			}

			// Fails if the trailing version does not match the leading one, which shows a read
			// that went out of step.
			ReadFile.DoubleCheckVersion(stream, version);
		}

		/// <summary>
		/// Read from an <see cref="XElement"/> to get all of the data for the <see cref="LoadCase"/>
		/// </summary>
		/// <param name="xData"></param>
		/// <param name="project"></param>
		public override void Read(XElement xData, IReadReference project)
		{
			base.Read(xData, project);

			// XML stores the inverse flag, so a missing or false "IgnoreDuringAnalysis" means the
			// case is included.
			mIncludeInAnalysis = !XML.ParseBool(xData, "IgnoreDuringAnalysis");

			mLoads[typeof(NodeLoad)].Read(xData, "NodalLoad", this, project);
			mLoads[typeof(PlateLoad)].Read(xData, "PlanarLoad", this, project);
			mLoads[typeof(MemberLoad)].Read(xData, "MemberLoad", this, project);
			mLoads[typeof(AreaLoad)].Read(xData, "AreaLoad", this, project);
			mLoads[typeof(AreaSideLoad)].Read(xData, "AreaSideLoad", this, project);
		}

		/// <summary>
		/// Determines if a <see cref="LoadCase"/> has a load and is a valid load case
		/// </summary>
		/// <returns>An error message, or null if this LoadCase is valid</returns>
		public override string IsValid()
		{
			// Returns the first collection's error in dictionary order and stops; a null result
			// means no collection reported a problem.
			foreach (var item in mLoads)
			{
				string msg = item.Value.IsValid();
				if (msg != null)
				{
					return msg;
				}
			}

			return null;
		}

		public override void PrivateProjectAssignment(IBaseData idata)
		{
			var toCopy = idata as LoadCase;

			base.PrivateProjectAssignment(toCopy);
			// Only the analysis flag is taken over here; the loads stay as they are.
			Copy(toCopy);
		}

		private void Copy(LoadCase toCopy)
		{
			mIncludeInAnalysis = toCopy.mIncludeInAnalysis;
		}

		/// <summary>
		/// Shared base for the per-type collections; T needs a parameterless constructor so XML
		/// reading can create empty loads before filling them.
		/// </summary>
		private abstract class LoadCollection<T> : ManagingCollection<T>, ILoadCollection
			where T : Load, new()
		{
			protected abstract string OverlapMessage { get; }

			/// <summary>
			/// When true, the load collection will ignore any overlapping checks
			/// Used when reading data
			/// </summary>
			public bool SkipOverlapCheck { get; set; }

			protected LoadCollection(string name) : base(name, false) { }

			public void Read(XElement xData, string tag, LoadCase parent, IReadReference project)
			{
				foreach (var lElement in xData.Elements(tag))
				{
					// A load that fails to read is skipped with a warning naming the tag and the
					// load's "Name" attribute, so one bad entry does not stop the rest of the
					// file.
					try
					{
						T newLoad = new T();

						newLoad.Read(lElement, project);
						// The parent is set before Add, so the overlap check sees the load as part
						// of this case.
						newLoad.Parent = parent;
						Add(newLoad);
					}
					catch
					{
						project.SetWarning("Unable to read in " + tag + ": " + XML.ParseString(lElement, "Name", false));
					}
				}
			}

			protected override string Validate(T iLoad, T jLoad)
			{
				// Returns null to accept the pair and the type's overlap message to reject it.
				if (SkipOverlapCheck || !iLoad.HasInvalidOverlap(jLoad))
					return null;

				return OverlapMessage;
			}

			/// <summary>
			/// An enumerable list of loads
			/// </summary>
			public IEnumerable<Load> Loads
			{
				get { return this; }
			}

			public void AddLoad(T toAdd, Change change)
			{
				Add(toAdd, change);
			}

			public void AddLoads(IEnumerable<T> items, Change change)
			{
				AddRange(items, change);
			}
		}

		private class NodeLoadCollection : LoadCollection<NodeLoad>
		{
			public NodeLoadCollection() : base("NodeLoad") { }

			protected override string DefaultPrefix
			{
				get { return "NodeLoad"; }
			}

			protected override string OverlapMessage
			{
				get { return "Nodal loads cannot have the same load case, location, and direction."; }
			}
		}

		private class PlateLoadCollection : LoadCollection<PlateLoad>
		{
			public PlateLoadCollection() : base("PlateLoad") { }

			protected override string DefaultPrefix
			{
				get { return "PlateLoad"; }
			}

			protected override string OverlapMessage
			{
				get { return "Plate loads cannot have the same load case and location"; }
			}
		}

		private class MemberLoadCollection : LoadCollection<MemberLoad>
		{
			public MemberLoadCollection() : base("MemberLoad") { }

			protected override string DefaultPrefix
			{
				get { return "MemberLoad"; }
			}

			protected override string OverlapMessage
			{
				get { return "Member loads cannot overlap."; }
			}
		}

		private class AreaLoadCollection : LoadCollection<AreaLoad>
		{
			public AreaLoadCollection() : base("AreaLoad") { }

			protected override string DefaultPrefix
			{
				get { return "AreaLoad"; }
			}

			protected override string OverlapMessage
			{
				get { return "Area loads cannot have the same load case and location"; }
			}
		}

		private class AreaSideLoadCollection : LoadCollection<AreaSideLoad>
		{
			public AreaSideLoadCollection() : base("AreaSideLoad") { }

			protected override string DefaultPrefix
			{
				get { return "AreaSideLoad"; }
			}

			protected override string OverlapMessage
			{
				get { return "Area side loads cannot have the same load case, location, and direction."; }
			}
		}

		private interface ILoadCollection : IManagingCollection
		{
			void Read(XElement xData, string tag, LoadCase parent, IReadReference project);

			IEnumerable<Load> Loads { get; }
		}

		#region Properties

		/// <summary>
		/// Get a load case name that informs the user of its validity
		/// </summary>
		public string NameWithStatus
		{
			get
			{
				if (IsEmpty)
				{
					// The prefix marks a case with no loads at all in any collection.
					return "Ø: " + Name;
				}

				return Name;
			}
		}

		/// <summary>
		/// Contains a value on whether this load case will be included in the analysis
		/// </summary>
		public bool IncludeInAnalysis
		{
			get
			{
				return mIncludeInAnalysis;
			}
			set
			{
				// Checks the ID before the flag may change.
				this.CheckID();

				mIncludeInAnalysis = value;
			}
		}

		public virtual bool IsEmpty
		{
			// True only when every collection is empty; generated member and plate loads are not
			// counted.
			get { return !mLoads.Values.Any(l => l.Loads.Any()); }
		}

		/// <summary>
		/// A value indicating the total collection of loads in the load case
		/// </summary>
		public virtual int LoadCount
		{
			get { return Loads.Count(); }
		}

		public IReadOnlyList<NodeLoad> NodeLoads
		{
			get { return GetCollection<NodeLoad>(); }
		}

		public IReadOnlyList<PlateLoad> PlateLoads
		{
			get { return GetCollection<PlateLoad>(); }
		}

		public IReadOnlyList<MemberLoad> MemberLoads
		{
			get { return GetCollection<MemberLoad>(); }
		}

		public IReadOnlyList<AreaLoad> AreaLoads
		{
			get { return GetCollection<AreaLoad>(); }
		}

		public IReadOnlyList<AreaSideLoad> AreaSideLoads
		{
			get { return GetCollection<AreaSideLoad>(); }
		}

		public IEnumerable<AreaMemberLoad> GeneratedMemberLoads
		{
			// Both generated lists are rebuilt on every get, so callers get a snapshot.
			get { return AreaLoads.SelectMany(a => a.GeneratedMemberLoads).ToList(); }
		}

		public IEnumerable<AreaPlateLoad> GeneratedPlateLoads
		{
			get { return AreaLoads.SelectMany(a => a.GeneratedPlateLoads).ToList(); }
		}

		#endregion

		#region Utility

		/// <summary>
		/// Allows the creator to retrieve a collection based on the type that is being requested
		/// </summary>
		/// <typeparam name="TLoad">Load type contained within this load case</typeparam>
		/// <returns>a collection that holds loads of specific types</returns>
		public IReadOnlyList<TLoad> GetLoads<TLoad>() where TLoad : Load, new()
		{
			return GetCollection<TLoad>();
		}

		/// <summary>
		/// A flattened copy in dictionary order; it does not follow later adds.
		/// </summary>
		public IEnumerable<Load> Loads => mLoads.Values.SelectMany(l => l.Loads).ToList();

		/// <summary>
		/// Determines if a <see cref="LoadCase"/> can accept new loads
		/// </summary>
		public virtual bool AcceptsNewLoads => true;

		public void AddLoad<T>(T load, Change change) where T : Load, new()
		{
			// The parent must be set before adding, because the overlap check compares loads that
			// share a case; it is cleared again if the add reports an error.
			load.Parent = this;

			GetCollection<T>().AddLoad(load, change);

			if (change.ErrorMsg != null)
			{
				load.Parent = null;
			}
		}

		public void AddLoads<T>(IEnumerable<T> _loads, Change change, bool skipOverlapCheck = false) where T : Load, new()
		{
			// Materialized once so parents are set and reset on the same instances that are added.
			IReadOnlyList<T> loadsToAdd = _loads.Execute();
			foreach (var load in loadsToAdd)
				load.Parent = this;

			var col = GetCollection<T>();
			// Saves the collection's own setting and restores it after the add, so the option
			// applies only to this call.
			var isOverlap = col.SkipOverlapCheck;
			col.SkipOverlapCheck = skipOverlapCheck;
			col.AddLoads(loadsToAdd, change);
			col.SkipOverlapCheck = isOverlap;

			// On an error every load in the batch loses its parent, including any the collection
			// may have kept.
			if (change.ErrorMsg != null)
			{
				foreach (var load in loadsToAdd)
					load.Parent = null;
			}
		}

		public void ModifyLoad<T>(T original, T template, Change change) where T : Load, new()
		{
			// Modify keeps the parent: the original and the template must both already belong to
			// this case.
			Debugging.AssertCondition(original.Parent == this, "Load sent to the wrong case for modification.");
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
			return Loads.Contains(load);
		}

		LoadCollection<T> GetCollection<T>() where T : Load, new()
		{
			// Returns null if T has no collection registered in mLoads.
			return mLoads[typeof(T)] as LoadCollection<T>;
		}

		#endregion
	}
}
