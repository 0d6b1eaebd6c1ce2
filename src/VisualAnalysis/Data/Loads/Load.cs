using IXRARIX.Core.Interfaces;
using IXRARIX.Core.Units;
using IXRARIX.Core.Utility;
using IXRARIX.Data;
using IXRARIX.Data.Load;
using IXRARIX.FEA.Load;
using System;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using System.Security.Policy;
using System.Windows.Forms.Design;
using PlateLoad = IXRARIX.FEA.Load.PlateLoad;

namespace IXRARIX.VisualAnalysis.Data.Loads {
	/// <summary>
	/// All loads derive from here.
	/// </summary>
	public abstract class Load : BaseData {
		
		#region Public Members

		/// <summary>
		/// Deep copy to a new clone
		/// </summary>
		/// <returns></returns>
		public abstract Load Clone();

		/// <summary>
		/// Gets or sets the parent loadcase.
		/// </summary>
		public LoadCase Parent {
			get { return mParent; }
			// Setting the parent decides whether user-load tracking is allowed, so any user-load
			// state is dropped as soon as the new load case cannot hold user loads.
			set {
				mParent = value;

				if(!CanBeUserLoad) {
					mUserLoadHelper = UserLoadHelper.DummyHelper;
				}
			}
		}

		/// <summary>
		/// Obsolete
		/// </summary>
		/// <param name="other"></param>
		/// <returns></returns>
		public virtual bool HasInvalidOverlap(Load other) {
			if(other == null) return false;

			if(other == this) return false;

			if(other.Parent != Parent) return false;

			if(other.DataElement != DataElement) return false;

			return true;
		}

		#region IUserLoadSource Implementation
		/// <summary>
		/// Determines whether or not this load is a user load
		/// </summary>
		public bool IsUserLoad {
			// Both checks are needed: a helper assigned under an allowed load case is ignored if
			// the parent later moves to a load case that cannot hold user loads.
			get { return CanBeUserLoad && !mUserLoadHelper.IsNone; }
		}

		/// <summary>
		/// Gets the helper.
		/// </summary>
		public UserLoadHelper UserLoadHelper {
			get { return mUserLoadHelper; }
		}

		/// <summary>
		/// Gets a value indicating whether this load can be a user load.
		/// </summary>
		public virtual bool CanBeUserLoad {
			get {
				// A null parent, or any load case that is not a service case, falls through and
				// permits user loads.
				var sc = Parent as ServiceCase;
				if(sc != null) {
					var load = sc.LoadSource;
					if(load != LoadSource.Dead_Loads &&
						load != LoadSource.Live_Assembly_Loads &&
						load != LoadSource.Live_Loads)
						return false;
				}
				return true;
			}
		}

		/// <summary>
		/// Assigns the user load.  Invoked by the LoadTree TransformLoad command and RevertUserLoad command
		/// </summary>
		/// <param name="helper">The helper.</param>
		/// <exception cref="VisualAnalysisException">Thrown if this method is called with unreserved id.</exception>
		public virtual void AssignUserLoad(UserLoadHelper helper) {
			Debugging.AssertObject(helper, "helper");
			// CheckID runs before the assignment, so a load without a reserved ID throws and keeps
			// its old helper.
			CheckID();
			mUserLoadHelper = helper;
		}

		/// <summary>
		/// After calling this, the user load info stays the same but the classification might change.
		/// For instance if the Load Case type changes from wind to wave.
		/// </summary>
		protected void UpdateUserLoad() {
			// The ID check is turned off so the existing helper can be assigned again without a
			// reserved ID. The check is turned back on afterwards, but not if the assignment
			// throws.
			PrivateProjectSuppressIDCheck(true);
			AssignUserLoad(UserLoadHelper);
			PrivateProjectSuppressIDCheck(false);
		}

		/// <summary>
		/// When reading in, we might read in before the load case. After all are loaded, we re-set this to make sure
		/// that the user load helper is hooked up.
		/// </summary>
		public void FixUserLoadRead() {
			// Assigning the parent to itself runs the setter again. After the load case has been
			// read, this resets the helper to the dummy when user loads are not allowed.
			Parent = Parent;
		}

		/// <summary>
		/// Determines whether the source of this load is ASCE7.  Based on whether the parent load case is a service case.
		/// </summary>
		public static bool SourceHasASCE7Loads(LoadCase loadCase) {
			var sc = loadCase as ServiceCase;
			if(sc == null) {
				//Only Service Cases can be ASCE7
				return false;
			}

			switch(sc.LoadSource) {
				case LoadSource.Dead_Loads:
				case LoadSource.Live_Loads:
				case LoadSource.Live_Assembly_Loads:
					return true;
			}

			return false;
		}

		#endregion

		#region IO Methods

		/// <summary>
		/// Writes the object to a binary stream
		/// </summary>
		/// <param name="stream">The write stream</param>
		public override void Write(BinaryWriter stream) {
			stream.Write(kVersion);
			base.Write(stream);   // BaseMechanics        
			
		    // The parent must not be null before writing. Only its ID is saved, and the reader
		    // resolves it through the project.
		    stream.Write(mParent.ID);

			mUserLoadHelper.Write(stream);
			stream.Write(kVersion);
		}

		/// <summary>
		/// Loads the object from a saved IXRARIX format binary file. Uses the version to check if the file is read properly. Overload for things like bridge load lane.
		/// </summary>
		public override void Read(BinaryReader stream, IReadReference project) {
			var version = ReadFile.CheckVersion(stream, kStrDescriptor, kVersion);

			base.Read(stream, project);

			mParent = project.ReadProjectID<LoadCase>(stream);

			// Files older than kVersionUserLoadsAdded hold no user-load data and get the dummy
			// helper.
			if(version >= kVersionUserLoadsAdded) {
				bool isUserLoad = true;
				// Only files older than kVersionClassicField carry the user-load flag. Newer files
				// always treat the load as a user load here.
				if(version < kVersionClassicField) {
					isUserLoad = stream.ReadBoolean();
				}

				// Files from before the data name was removed hold a string in this place. It is
				// read only to skip it.
				if(version < kVersionRemovedIXRARIXDataName) {
					stream.ReadString();
					mUserLoadHelper = UserLoadHelper.DummyHelper;
				}
				else {
					mUserLoadHelper = new UserLoadHelper(stream, project);
				}

				// Even when helper data was read, a false flag replaces it with the dummy helper.
				if(!isUserLoad) {
					mUserLoadHelper = UserLoadHelper.DummyHelper;
				}
			}
			else {
				mUserLoadHelper = UserLoadHelper.DummyHelper;
			}

			ReadFile.DoubleCheckVersion(stream, version);
		}
		#endregion

		#endregion

		#region Protected Members

		/// <summary>
		/// Constructor. Creates a load object with the given name and no parent load case.
		/// </summary>
		/// <param name="name">The load name</param>
		[SuppressMessage("Microsoft.Usage", "CA2214:DoNotCallOverridableMethodsInConstructors")]
		protected Load(string name) : base(name) {
			mParent = null;
			mUserLoadHelper = UserLoadHelper.DummyHelper;
		}

		/// <summary>
		/// Copy Constructor
		/// </summary>
		/// <param name="load"></param>
		protected Load(Load load) : base(load) {
			mParent = load.mParent;
			mUserLoadHelper = load.mUserLoadHelper;
		}
		#endregion

		#region BaseMechanics Overrides
		/// <summary>
		/// Assigns the private members of the base mechanics.
		/// </summary>
		/// <param name="idata">Source of the data</param>
		/// <remarks>
		/// this function should not be used for copying load objects - use copy constructor
		/// </remarks>
		public override void PrivateProjectAssignment(IBaseData idata) {
			// This assumes the source is a Load. Any other type gives null, and the later access
			// to Parent throws.
			var data = idata as Load;

			base.PrivateProjectAssignment(data);

			mParent = data.Parent;

			// The helper instance is shared, not copied, so both loads point to the same helper
			// object.
			mUserLoadHelper = data.mUserLoadHelper; //share pointers.
		}

		#endregion

		#region Private Members

		/// <summary>
		/// This equals kVersionClassicField, the newest format change. A future format change needs
		/// a new, higher value here.
		/// </summary>
		private const int kVersion = 20170109;

		private const string kStrDescriptor = "Load";

		private const int kVersionUserLoadsAdded = 20161014;

		private const int kVersionRemovedIXRARIXDataName = 20161020;

		private const int kVersionClassicField = 20170109;

		/// <summary>
		/// Backing field for the <see cref="Parent" /> property.
		/// </summary>
		private LoadCase mParent;

		/// <summary>
		/// Backing field for the IsUserLoad property.
		/// </summary>
		private UserLoadHelper mUserLoadHelper;

	    /// <summary>
	    /// For load scaling
	    /// </summary>
	    public abstract void Scale(double factor, double increment);
        #endregion


	    /// <summary>
	    /// the entity, e.g. Member or Node
	    /// </summary>
	    public abstract BaseData DataElement { get; }
	}
}
