using IXRARIX.Core.Units;
using IXRARIX.Core.Interfaces;
using IXRARIX.Core.Utility;
using IXRARIX.FEA.Load;
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows;
using System.Xml.Linq;

using UtilXML = IXRARIX.Core.Utility.XML;
using ETTruck = IXRARIX.FEA.Load.FEATruck.ETTruck;

namespace IXRARIX.VisualAnalysis.Data.Loads {
	/// <summary>
	/// <para>Stores information about trucks a series of axle loads and a lane</para>
	/// <para>Immutable</para>
	/// </summary>
	public class Truck {
		/// <summary>
		/// The name of the truck
		/// </summary>
		public string Name { get { return mName; } }

		/// <summary>
		/// Returns a new truck with new name
		/// </summary>
		/// <param name="name"></param>
		/// <returns>New instance with new name</returns>
		public Truck WithName(string name) {
			return new Truck(name, mType, mUniformLoadMagnitude, mLoads);
		}

		/// <summary>
		/// Lane load magnitude for the truck, FEA_Force / FEA_1 
		/// </summary>
		public double LaneLoad { get { return mUniformLoadMagnitude; } }

		/// <summary>
		/// Returns a new truck with new lane load per length
		/// </summary>
		/// <param name="load"></param>
		/// <returns></returns>
		public Truck WithLaneLoad(double load) {
			return new Truck(mName, mType, load, mLoads);
		}

		/// <summary>
		/// Allowable gross weight for the truck
		/// </summary>
		public ETTruck Type { get { return mType; } }

		/// <summary>
		/// Axle loads for this truck
		/// </summary>
		public IReadOnlyList<FEAAxleLoad> AxleLoads { get { return mLoads; } }

		/// <summary>
		/// The number of axles
		/// </summary>
		public int AxleCount { get { return mLoads.Count; } }

		/// <summary>
		/// Returns true if the truck has loads, whether it is uniform load or axle load.
		/// </summary>
		public bool HasLoads { get {return mLoads.Any(l => !Core.Utility.DoubleUtility.IsZero(l.Magnitude)) || !DoubleUtility.IsZero(mUniformLoadMagnitude); } }

		/// <summary>
		/// Returns a new truck with the axle added at the given offset
		/// </summary>
		/// <param name="magnitude">The magnitude of the axle load</param>
		/// <param name="offset">The offset from origin of truck</param>
		/// <returns></returns>
		public Truck AddAxle(double magnitude, double offset) {
			// Two axles at one offset would have no defined order after sorting, so duplicates are
			// only flagged in debug checks and are not rejected here.
			Debugging.AssertCondition(!mLoads.Any(l => l.Offset == offset), "already have this offset");

			// The stored list is immutable, so the new axle goes into a mutable copy and this
			// truck stays unchanged.
			List<FEAAxleLoad> mList = new List<FEAAxleLoad>(mLoads);

			mList.Add(new FEAAxleLoad(magnitude, offset));

			// Axles are kept in ascending offset order so that IsSameTruck can compare the lists
			// index by index.
			SortLoads(mList);

			return new Truck(mName, mType, mUniformLoadMagnitude, mList);
		}

		/// <summary>
		/// Returns a new truck with an axle load removed
		/// </summary>
		/// <param name="index">The index of the load to delete</param>
		/// <returns></returns>
		public Truck RemoveAxle(int index) {
			// The index counts from the front in offset order, and an index out of range throws
			// from the immutable list.
			var newList = mLoads.RemoveAt(index);

			return new Truck(mName, mType, mUniformLoadMagnitude, newList);
		}

		/// <summary>
		/// The length over which the axle loads are placed. Zero if one or fewer axles.
		/// </summary>
		public double AxleLoadLength {
			get {
				// With one axle, Min and Max both give the same offset, so the result is zero
				// without a special case.
				if(mLoads.Count < 1) {
					return 0d;
				}

				var front = mLoads.Min(l => l.Offset);
				var back = mLoads.Max(l => l.Offset);

				// For example, offsets 0, 4.3 and 8.6 give a length of 8.6.
				return back - front;
			}
		}

		/// <summary>
		/// Compares for equality (except user load parent)
		/// </summary>
		/// <param name="other"></param>
		/// <returns></returns>
		public bool IsSameTruck(Truck other) {
			if(other == null) return false;

			// Exact comparison with no tolerance, so values that differ only by rounding count as
			// different trucks.
			if(other.mUniformLoadMagnitude != this.mUniformLoadMagnitude) return false;

			if(other.mType != mType) return false;

			if(other.mName != mName) return false;

			if(other.mLoads.Count != mLoads.Count) return false;

			// This loop relies on both lists being sorted by offset. Two trucks holding the same
			// axles in another order would not match.
			for(int i = 0; i < other.mLoads.Count; ++i) {
				if(other.mLoads[i].Offset != mLoads[i].Offset) return false;

				if(other.mLoads[i].Magnitude != mLoads[i].Magnitude) return false;
			}

			return true;
		}

		#region Constructors

		/// <summary>
		/// Initializes a truck with the given axles.
		/// </summary>
		/// <param name="name"></param>
		/// <param name="type"></param>
		/// <param name="lane"></param>
		/// <param name="axles"></param>
		public Truck(string name, ETTruck type, double lane, IEnumerable<FEAAxleLoad> axles) {
			mName = name;

			mType = type;

			mUniformLoadMagnitude = lane;

			// An immutable list passed in is reused without copying. Callers must pass axles
			// already sorted, since only AddAxle and the readers sort them.
			mLoads = axles as ImmutableList<FEAAxleLoad>;

			if(mLoads == null) {
				mLoads = axles.ToImmutableList();
			}
		}

		#endregion

		/// <summary>
		/// returns the truck name and the list of loads
		/// </summary>
		/// <returns></returns>
		public override string ToString() {
			return mName + ", " + mLoads.Count.ToString() + " axles, " +
					Unit.ShowWithUnit(mUniformLoadMagnitude, ETUnit.LINEAR_FORCE_UNIT);
		}

		/// <summary>
		/// like To-String but longer
		/// </summary>
		/// <returns>the description</returns>
		public string Description() {
			StringBuilder sb = new StringBuilder();

			sb.AppendLine("Axle Loads:");

			foreach(var l in this.AxleLoads) {
				sb.AppendLine(
				Unit.ShowWithUnit(l.Offset, ETUnit.LENGTH_LARGE_UNIT) + " : " +
				Unit.ShowWithUnit(l.Magnitude, ETUnit.FORCE_UNIT)
				);
			}

			if(DoubleUtility.NotZero(mUniformLoadMagnitude)) {
				sb.AppendLine(
				"Lane: " +
				Unit.ShowWithUnit(mUniformLoadMagnitude, ETUnit.LINEAR_FORCE_UNIT)
				);
			}

			return sb.ToString();
		}

		#region IO

		/// <summary>
		/// Writes the object to a binary stream
		/// </summary>
		public void Write(BinaryWriter stream) {
			// The version is written at both ends so the reader can check that it consumed exactly
			// the bytes this method wrote.
			stream.Write(kVersion);

			stream.Write(mName);

			stream.Write(mUniformLoadMagnitude);

			// The type is stored as a short, so the reader must read it back with ReadInt16 and
			// not change the width.
			stream.Write((short)mType);

			stream.Write(mLoads.Count);

			// Each axle is written as magnitude then offset, and the reader passes them to
			// FEAAxleLoad in that same order.
			foreach(var axleLoad in mLoads) {
				stream.Write(axleLoad.Magnitude);
				stream.Write(axleLoad.Offset);
			}

			stream.Write(kVersion);
		}

		/// <summary>
		/// Loads the object from a saved IXRARIX format binary file. Uses the version to check if the file is read properly.
		/// </summary>
		public Truck(BinaryReader stream, IReadReference project) {

			var version = ReadFile.CheckVersion(stream, kStrDescriptor, kVersion);

			mName = stream.ReadString();

			mUniformLoadMagnitude = stream.ReadDouble();

			mType = (ETTruck)stream.ReadInt16();

			int count = stream.ReadInt32();

			var loads = new List<FEAAxleLoad>();

			for(int i = 0; i < count; ++i) {
				var axleLoad = new FEAAxleLoad(stream.ReadDouble(), stream.ReadDouble());

				loads.Add(axleLoad);
			}

			// Sorting on read keeps the offset ordering even when the file held the axles out of
			// order.
			SortLoads(loads);

			mLoads = loads.ToImmutableList();

			// The closing version must match the opening one, or the stream is out of step.
			ReadFile.DoubleCheckVersion(stream, version);
		}

		/// <summary>
		/// Loads the object from an XML data format.
		/// </summary>
		/// <param name="xData">Root node of the data</param>
		/// <param name="project"></param>
		public Truck(XElement xData, IReadReference project) {

			mName = UtilXML.ParseString(xData, kStrName);

			mUniformLoadMagnitude = UtilXML.ParseDouble(xData, kStrMagnitude);

			mType = (ETTruck)UtilXML.ParseInt(xData, kStrType);

			// The axle elements are read in document order and then sorted, so their order in the
			// XML does not matter.
			var axleElements = xData.Elements(kStrAxleLoad);

			var loads = new List<FEAAxleLoad>();

			foreach(var axleLoad in axleElements) {
				var load = new FEAAxleLoad(UtilXML.ParseDouble(axleLoad, kStrMagnitude), UtilXML.ParseDouble(axleLoad, kStrOffset));

				loads.Add(load);
			}

			SortLoads(loads);

			mLoads = loads.ToImmutableList();
		}

		#endregion

		#region Implementation

		private static void SortLoads(List<FEAAxleLoad> loads) {
			loads.Sort((x, y) => x.Offset.CompareTo(y.Offset));
		}

		/// <summary>
		/// Changing this value breaks the version check for files written with the old value.
		/// </summary>
		private const int kVersion = 20141227;

		private const string kStrDescriptor = "Truck";

		private const string kStrName = "Name";

		private const string kStrMagnitude = "Magnitude";

		private const string kStrType = "Type";

		private const string kStrAxleLoad = "AxleLoad";

		private const string kStrOffset = "Offset";

		private readonly string mName;

		private readonly ETTruck mType;

		private readonly double mUniformLoadMagnitude;

		private readonly ImmutableList<FEAAxleLoad> mLoads;

		#endregion
	}
}
