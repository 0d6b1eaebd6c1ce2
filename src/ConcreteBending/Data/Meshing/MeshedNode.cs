/*
 * A Node made by meshing that draws no visual, fails a debug check if given a project assignment,
 * and answers any reference notification by deleting itself. Its serialized form wraps the base
 * node data between two copies of one version marker.
 */
using System.IO;
using IXRARIX.ConcreteBending.Data.Structure;
using IXRARIX.Core.Interfaces;
using IXRARIX.Data;
using IXRARIX.Core.Utility;

namespace IXRARIX.ConcreteBending.Data.Meshing
{
	/// <summary>
	/// This node is created by the meshing engine for calculation purposes only.
	/// </summary>
	public class MeshedNode : Node
	{
		public MeshedNode() { }

		public MeshedNode(IPoint3D location, string name)
			: base(location, name)
		{
		}

		public MeshedNode(MeshedNode otherMeshedNode)
			: base(otherMeshedNode)
		{
		}

		public override void PrivateProjectAssignment(IBaseData idata)
		{
			// Reaching this is reported as a failed condition, so meshed nodes are never meant to
			// be assigned to a project this way.
			Debugging.CheckCondition(false);
		}

		protected override void CreateVisual()
		{
			//	do not create visual
		}

		protected override void OnReferenceNotification(object sender, DataChangeEventArgs args)
		{
			// Every notification leads to deletion, whatever kind of change it reports.
			NotifyDelete(args);
		}

		public override void Write(BinaryWriter stream)
		{
			stream.Write(20170622);
			base.Write(stream);
			// The trailing copy lets Read confirm, through DoubleCheckVersion, that the base data
			// consumed exactly what was written.
			stream.Write(20170622);
		}

		public override void Read(BinaryReader stream, IReadReference project)
		{
			int version = ReadFile.CheckVersion(stream, "MeshedNode", 20170622);
			base.Read(stream, project);
			ReadFile.DoubleCheckVersion(stream, version);
		}
	}
}
