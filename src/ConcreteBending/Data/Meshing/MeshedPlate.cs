/*
 * A Plate made by meshing that also keeps a list of area IDs, which BelongsTo uses to test
 * membership. Like MeshedNode it draws nothing, fails a debug check if given a project assignment,
 * and deletes itself on any reference notification. Its serialized form puts the area ID count and
 * the IDs after the base plate data, all between two version markers.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using IXRARIX.ConcreteBending.Data.Structure;
using IXRARIX.Core.Interfaces;
using IXRARIX.Core.Utility;
using IXRARIX.Data;
using IXRARIX.Data.Materials;
using System.Collections.Immutable;

namespace IXRARIX.ConcreteBending.Data.Meshing
{
	/// <summary>
	/// This plate is created by the meshing engine for calculation purposes only.
	/// </summary>
	public class MeshedPlate : Plate
	{
		/// <summary>
		/// Empty after the parameterless constructor until Read fills it; the other constructor
		/// asserts a non-empty list.
		/// </summary>
		ImmutableList<int> mAreaIDs;

		public MeshedPlate()
		{
			mAreaIDs = ImmutableList<int>.Empty;
		}

		public MeshedPlate(string name, IEnumerable<Node> nodes, double thickness, bool membraneOnly,
			Material mat, IEnumerable<int> areaIDs)
			: base(name, nodes, thickness, membraneOnly, mat)
		{
			Debugging.AssertObject(areaIDs, "areaIDs sent to MeshedPlate");
			Debugging.AssertCondition(areaIDs.Any(), "empty areaIDs sent to MeshedPlate");
			mAreaIDs = ImmutableList.ToImmutableList(areaIDs);
		}

		public override void PrivateProjectAssignment(IBaseData idata)
		{
			Debugging.CheckCondition(false);
		}

		protected override void CreateVisual()
		{
			//	do not create visual
		}

		protected override void OnReferenceNotification(object sender, DataChangeEventArgs args)
		{
			NotifyDelete(args);
		}

		public override void Write(BinaryWriter stream)
		{
			stream.Write(20170622);
			base.Write(stream);
			stream.Write(mAreaIDs.Count);
			foreach (int id in mAreaIDs)
				stream.Write(id);
			stream.Write(20170622);
		}

		public override void Read(BinaryReader stream, IReadReference project)
		{
			int version = ReadFile.CheckVersion(stream, "MeshedPlate", 20170622);
			base.Read(stream, project);
			// Data older than version 20160707 has no count and holds exactly one ID; for example,
			// version 20160101 gives num 1 and reads one Int32.
			int num = (version < 20160707) ? 1 : stream.ReadInt32();
			// Reads num integers in stream order and appends each to an immutable list, so IDs
			// keep their written order.
			mAreaIDs = Enumerable.Range(0, num).Aggregate(ImmutableList<int>.Empty, (set, i) => set.Add(stream.ReadInt32()));
			ReadFile.DoubleCheckVersion(stream, version);
		}

		public bool BelongsTo(Area area)
		{
			// A null area returns false rather than failing.
			return area != null && mAreaIDs.Contains(area.ID);
		}
	}
}
