/*
 * Represents a service load case that adds its own settings on top of the base load case: load
 * source, building-code flag, pattern number, self-weight mode, three gravity factors, a
 * user-defined flag and cached full-boundary pressure and moments. The full-boundary values mirror
 * the first area load of type AllBoundariesLoad. Their getters re-read that load, and
 * SetFullBoundaryLoad creates, modifies or removes it through a Change. Write and Read must keep
 * the same field order, bracketed by a version marker. Read also skips legacy wind data and an old
 * boolean in older files. Most setters call CheckID before changing state.
 */
using System;
using System.IO;
using System.Linq;
using IXRARIX.Core.Interfaces;
using IXRARIX.Core.Mesher;
using IXRARIX.Core.Utility;
using IXRARIX.Data;
using IXRARIX.Data.Load;

namespace IXRARIX.ConcreteBending.Data.Loads
{
	#nullable enable
	/// <summary>
	/// Service load cases are the combination of all the loads.
	/// </summary>
	[System.Diagnostics.DebuggerDisplay("{Name}, {LoadSource}, {LoadCount} Loads")]
	public class ServiceCase : LoadCase, IServiceCase, IID
	{
		/// <summary>
		/// These help define which self weight to add to the case.
		/// </summary>
		public enum SelfWeight {
			/// <summary>
			/// Do not add any self weight on this load case.
			/// </summary>
			Exclude,
			/// <summary>
			/// Adds the nodal weight in the vertical direction.
			/// </summary>
			VerticalDirection }


		private LoadSource mLoadSource;
		private bool mIncludeInBuildingCodes;
		private int mLoadPattern;
		private SelfWeight mSelfWeightType;
		/// <summary>
		/// Three factors indexed by the integer value of a Cartesian direction; they start at zero
		/// and are filled by SelfWeightFactor(factor, dir), copied, written and read.
		/// </summary>
		private readonly double[] mGravityFactors;
		private bool mIsUserDefined;
		/// <summary>
		/// Cached values that UpdateFullBoundaryValues overwrites from the boundary area load
		/// whenever a full-boundary getter runs, so the stored numbers only matter for
		/// serialization.
		/// </summary>
		private double mFullBoundaryPressure;
		private double mFullBoundaryMomentX;
		private double mFullBoundaryMomentY;

		/// <summary>
		/// The chained constructor already picks VerticalDirection for a Dead_Loads source, so the
		/// body sets the same value again.
		/// </summary>
		public ServiceCase() : this("new service case", LoadSource.Dead_Loads, false, true, false) {
			mSelfWeightType = SelfWeight.VerticalDirection;
		}
		/// <summary>
		/// Self weight defaults to Exclude for every source except Dead_Loads; the gravity factors
		/// and full-boundary values start at zero.
		/// </summary>
		public ServiceCase(string name, LoadSource source, bool includeInAnalysis, bool includeInBC, bool isUserDefined) : base(name, includeInAnalysis) {
			mLoadSource=source;
			mIncludeInBuildingCodes=includeInBC;
			mLoadPattern=0;
			mSelfWeightType=SelfWeight.Exclude;
			if (source==LoadSource.Dead_Loads) {
				mSelfWeightType=SelfWeight.VerticalDirection;
			}

			mGravityFactors = new double[3];

			mIsUserDefined = isUserDefined;

			mFullBoundaryMomentX = 0.0;
			mFullBoundaryMomentY = 0.0;
			mFullBoundaryPressure = 0.0;
		}
		/// <summary>
		/// The array must be allocated before Copy, because Array.Copy writes into an existing
		/// array of length 3 rather than creating one.
		/// </summary>
		public ServiceCase(ServiceCase toCopy) : base(toCopy) {
			mGravityFactors = new double[3];
			Copy(toCopy);
		}
		/// <summary>
		/// Shared by the copy constructor and PrivateProjectAssignment; it copies only this class's
		/// fields, and base state is left to the base class.
		/// </summary>
		private void Copy(ServiceCase toCopy) {
			mLoadSource = toCopy.mLoadSource;
			mIncludeInBuildingCodes = toCopy.mIncludeInBuildingCodes;
			mLoadPattern = toCopy.mLoadPattern;
			mSelfWeightType = toCopy.mSelfWeightType;
			Array.Copy(toCopy.mGravityFactors, mGravityFactors, 3);

			mIsUserDefined = toCopy.mIsUserDefined;

			mFullBoundaryMomentX = toCopy.mFullBoundaryMomentX;
			mFullBoundaryMomentY = toCopy.mFullBoundaryMomentY;
			mFullBoundaryPressure = toCopy.mFullBoundaryPressure;
		}
		#region ReadingWriting

		/// <summary>
		/// The same marker is written before and after the body so that Read can check it with
		/// CheckVersion and DoubleCheckVersion; SelfWeight is stored as a short, and the field
		/// order must match Read exactly.
		/// </summary>
		public override void Write(BinaryWriter stream) {
			stream.Write(20170622);
			base.Write(stream);
			stream.Write((int)mLoadSource);
			stream.Write(mIncludeInBuildingCodes);
			stream.Write(mLoadPattern);
			stream.Write((short)mSelfWeightType);
			foreach (double grav in mGravityFactors) {
				stream.Write(grav);
			}
			stream.Write(mIsUserDefined);
			stream.Write(mFullBoundaryPressure);
			stream.Write(mFullBoundaryMomentX);
			stream.Write(mFullBoundaryMomentY);
			stream.Write(20170622);
		}

		public override void Read(BinaryReader stream, IReadReference project) {
			int version = ReadFile.CheckVersion(stream, "ServiceCase", 20170622);
			base.Read(stream, project);
			// Hands this instance to project.SetObject after the base data and before this class's
			// own fields are read.
			project.SetObject(this);
			mLoadSource = (LoadSource)stream.ReadInt32();
			mIncludeInBuildingCodes = stream.ReadBoolean();
			mLoadPattern = stream.ReadInt32();
			mSelfWeightType = (SelfWeight)stream.ReadInt16();
			for (int i = 0; i < 3; ++i) {
				mGravityFactors[i] = stream.ReadDouble();
			}
			mIsUserDefined = stream.ReadBoolean();
			// Files older than 20160621 with a wind source carry a wind load block at this point;
			// ReadWind consumes it so the following fields stay aligned.
			if (version < 20160621 && LoadUtilities.IsWind(mLoadSource)) {
				ReadWind(stream,project);
			}
			// Files older than 20160429 hold one extra boolean here, which is read and dropped.
			if (version < 20160429) {
				stream.ReadBoolean();
			}
			mFullBoundaryPressure = stream.ReadDouble();
			mFullBoundaryMomentX = stream.ReadDouble();
			mFullBoundaryMomentY = stream.ReadDouble();
			ReadFile.DoubleCheckVersion(stream, version);
		}

		/// <summary>
		/// Reads a fixed sequence of fields between its own version markers and keeps none of them;
		/// the sequence must be exact or every later read in the stream is misaligned.
		/// </summary>
		private static void ReadWind(BinaryReader stream, IReadReference project) {
			int version = ReadFile.CheckVersion(stream, "WindLoad", 20170622);
			stream.ReadInt16();
			stream.ReadInt16();
			stream.ReadDouble();
			stream.ReadDouble();
			stream.ReadInt16();
			stream.ReadInt16();
			stream.ReadDouble();
			stream.ReadBoolean();
			stream.ReadInt16();
			stream.ReadDouble();
			stream.ReadDouble();
			stream.ReadDouble();
			stream.ReadBoolean();
			stream.ReadDouble();
			stream.ReadDouble();
			stream.ReadBoolean();
			stream.ReadDouble();

			ReadFile.DoubleCheckVersion(stream, version);
		}
		#endregion

		#region Properties
		public LoadSource LoadSource {
			get => mLoadSource;
			set {
				CheckID();
				mLoadSource=value;
			}
		}
		public bool IncludeInBuildingCodes {
			get => mIncludeInBuildingCodes;
			set {
				CheckID();
				mIncludeInBuildingCodes=value;
			}
		}
		/// <summary>
		/// Gets if the service case has a load pattern.
		/// </summary>
		public bool IsLoadPattern => LoadPattern!=0;
		/// <summary>
		/// Get/sets the load pattern value for the service case.
		/// </summary>
		public int LoadPattern {
			// Directional sources always report 0, so IsLoadPattern is false for them even when a
			// nonzero pattern is stored; the stored value is still written and validated.
			get => IsDirectional ? 0 : mLoadPattern;
			set {
				CheckID();
				mLoadPattern=value;
			}
		}
		/// <summary>
		/// The self weight type of the case.
		/// </summary>
		public SelfWeight SelfWeightType {
			get => mSelfWeightType;
			set {
				CheckID();
				mSelfWeightType = value;
			}
		}
		/// <summary>
		/// Is the self weight used with this case.
		/// </summary>
		public bool HasSelfWeight => SelfWeightType != SelfWeight.Exclude && SelfWeightType == SelfWeight.VerticalDirection;
		/// <summary>
		/// Gets if the load case has a vectorial direction, which would be X/Y direction only.
		/// </summary>
		public bool IsDirectional => LoadUtilities.IsDirectionalSource(mLoadSource);
		/// <summary>
		/// Gets if the loads are empty, including if self weight is allowed.
		/// </summary>
		public override bool IsEmpty => base.IsEmpty && !HasSelfWeight;
		/// <summary>
		/// If empty, include self weight.
		/// </summary>
		public bool Empty(ETProjectType type) => base.IsEmpty && (!HasSelfWeight || type==ETProjectType.NoSelfWeight);
		
		/// <summary>
		/// For a non-directional case with 3 loads, pattern 2 and vertical self weight, this yields
		/// "3 Loads. Pattern = 2. Includes self weight when specified."
		/// </summary>
		public virtual string Information {
			get {
				string info = string.Format(LoadCount.ToString() + " Loads.");
				if (IsDirectional) {
					info += " Dir. = " + LoadUtilities.SourceDirectionVector(mLoadSource).PrintVector(-1);
				}
				if (IsLoadPattern) {
					info += " Pattern = " + LoadPattern.ToString() + ".";
				}
				if (HasSelfWeight) {
					info += " Includes self weight when specified.";
				}
				return info;
			}
		}

		public bool IsUserDefined => mIsUserDefined;

		public string LoadSourceName => LoadUtilities.LoadSourceNameLong(LoadSource);

		/// <summary>
		/// Refreshes from the boundary area load first, so the result reflects the current loads
		/// rather than stale fields.
		/// </summary>
		public bool HasFullBoundaryLoad {
			get {
				UpdateFullBoundaryValues();
				return mFullBoundaryPressure.NotZero() || mFullBoundaryMomentX.NotZero() || mFullBoundaryMomentY.NotZero();
			}
		}

		public double FullBoundaryLoadPressure {
			get {
				UpdateFullBoundaryValues();
				return mFullBoundaryPressure;
			}
		}

		public double FullBoundaryLoadMomentX {
			get {
				UpdateFullBoundaryValues();
				return mFullBoundaryMomentX;
			}
		}

		public double FullBoundaryLoadMomentY {
			get {
				UpdateFullBoundaryValues();
				return mFullBoundaryMomentY;
			}
		}


		/// <summary>
		/// Stores the values, then looks for an existing AllBoundariesLoad. If one exists, it is
		/// removed when hasFullLoad is false and otherwise modified to match the new load. If none
		/// exists, a new load is added only when hasFullLoad is true and its IsValid returns null.
		/// </summary>
		public void SetFullBoundaryLoad(bool hasFullLoad,double pressure, double mx, double my
			, Func<AreaLoad, System.Collections.Generic.IEnumerable<IMeshArea>> geometryGenerator, Change change) {
			mFullBoundaryPressure = pressure;
			mFullBoundaryMomentX = mx;
			mFullBoundaryMomentY = my;
			AreaLoad? newLoad = null;
			if (hasFullLoad) {
				newLoad = new AreaLoad(pressure, mx, my, geometryGenerator);
				newLoad.Parent = this;
			}

			var existingLoad = AreaLoads.FirstOrDefault(al => al.Type == AreaLoad.AreaLoadType.AllBoundariesLoad);
			if (existingLoad!=null) {
				if (!hasFullLoad) {
					change.Remove(existingLoad);
					return;
				}
				// newLoad is non-null here, because the branch above returns whenever hasFullLoad
				// is false.
				ModifyLoad(existingLoad, newLoad!,change);
				return;
			}
			if (hasFullLoad && newLoad!.IsValid()==null) {
				AddLoad(newLoad, change);
			}
		}

		/// <summary>
		/// Clears the values first, so a case without an AllBoundariesLoad reports zero pressure
		/// and moments.
		/// </summary>
		public void UpdateFullBoundaryValues() {
			mFullBoundaryMomentX = 0.0;
			mFullBoundaryMomentY = 0.0;
			mFullBoundaryPressure = 0.0;
			var foundLoad = AreaLoads.FirstOrDefault(al => al.Type == AreaLoad.AreaLoadType.AllBoundariesLoad);
			if (foundLoad != null) {
				mFullBoundaryPressure = foundLoad.StartPressure;
				mFullBoundaryMomentX = foundLoad.Mx;
				mFullBoundaryMomentY = foundLoad.My;
			}
		}
		#endregion

		#region Methods
		/// <summary>
		/// Sets gravity loading to be used on every element of the type in the model.
		/// </summary>
		/// <param name="factor"></param>
		/// <param name="dir"></param>
		public void SelfWeightFactor(double factor, Cartesian dir) {
			// Setting any factor also switches the mode to VerticalDirection; dir must cast to 0,
			// 1 or 2, or the array index throws.
			CheckID();
			mSelfWeightType=SelfWeight.VerticalDirection;
			mGravityFactors[(int)dir]=factor;
		}
		/// <summary>
		/// Gets the gravity loading for the direction.
		/// </summary>
		public double SelfWeightFactor(Cartesian dir, Cartesian vertDirection) {
			// Returns -1.0 only when the mode is VerticalDirection and dir equals vertDirection;
			// for example, dir Z with vertDirection Z gives -1.0, and dir X gives 0.0. The stored
			// gravity factors are not consulted.
			double ret = 0.0;
			if (mSelfWeightType == SelfWeight.VerticalDirection && dir==vertDirection) {
				ret=-1.0;
			}
			return ret;
		}

		#endregion

		#region UtilityFunctions

		/// <summary>
		/// A base error takes precedence; a null return means the case is valid.
		/// </summary>
		public override string? IsValid() {
			var ret = base.IsValid();
			if (ret != null)
				return ret;
			if (mLoadPattern < 0) {
				return "Pattern cannot be negative.";
			}
			return null;
		}

        public override void PrivateProjectAssignment(IBaseData idata) {
			base.PrivateProjectAssignment(idata);
			// A non-ServiceCase argument makes the cast null, and Copy then throws when it
			// dereferences it.
			var plc = idata as ServiceCase;
			Copy(plc!);
		}

		#endregion

        protected override void Subscribe(BaseData loadCollection) {
			// Subscribes to the collection's change events so OnReferenceNotification can react to
			// them.
			loadCollection.ChangeEvent += OnReferenceNotification;
		}

		protected override void OnReferenceNotification(object sender, DataChangeEventArgs args) {
			//If this isn't empty, we do not want the load case to self delete.
			if (args.State == DataState.Modified && IsEmpty) {
				NotifyModify(args);
			}
		}
	}
}
