/*
 * Turns lists of basic combined-analysis loads into a FactoredLoads case tied to a model's nodes,
 * plates and members. The Builder snapshots the three lists as immutable arrays when it is
 * constructed. Build later converts each list through VACombineLoads against the model's matching
 * collection and adds the results to a new case in a fixed order: nodes, then plates, then
 * members.
 */
using System.Collections.Generic;
using System.Collections.Immutable;
using IXRARIX.Core.Utility;
using IXRARIX.Data.Management;

namespace IXRARIX.VisualAnalysis.Data.Loads
{
	// Inside the namespace, so these aliases come before the IXRARIX.VisualAnalysis and IXRARIX.FEA namespaces
	using VisualAnalysis = IXRARIX.VisualAnalysis.Data;
	using FEA = IXRARIX.FEA.Load.Combined;

	public class FactoredLoads : LoadCase
	{
		public FactoredLoads(string name) : base(name, false) { }

		public class Builder
		{
			public Builder(string name, VisualAnalysis.Structure.IReadonlyModel model, IEnumerable<FEA.BasicNodeLoad> node, IEnumerable<FEA.BasicPlateLoad> plate, IEnumerable<FEA.BasicMemberLoad> member)
			{
				CaseName = name;
				this.model = model;
				NodeLoads = node.ToImmutableArray();
				PlateLoads = plate.ToImmutableArray();
				MemberLoads = member.ToImmutableArray();
			}

			private readonly VisualAnalysis.Structure.IReadonlyModel model;

			public string CaseName { get; }
			public IReadOnlyList<FEA.BasicNodeLoad> NodeLoads { get; }
			public IReadOnlyList<FEA.BasicPlateLoad> PlateLoads { get; }
			public IReadOnlyList<FEA.BasicMemberLoad> MemberLoads { get; }

			public FactoredLoads Build()
			{
				var factored = new FactoredLoads(CaseName);
				// Any failure, including an error reported while adding, discards the partly
				// filled case and returns null, so callers must check for null.
				try
				{					
					Add(VACombineLoads.BuildNodeLoads(NodeLoads, model.AllNodes));
					Add(VACombineLoads.BuildPlateLoads(PlateLoads, model.AllPlates));
					Add(VACombineLoads.BuildMemberLoads(MemberLoads, model.Members));
					return factored;
				}
				catch
				{
					return null;
				}

				void Add<T>(IEnumerable<T> loads) where T : Load, new()
				{
					// Each batch gets its own Change, so an error from AddLoads is rethrown right
					// after that batch and the later batches are never added.
					var change = new Change(ChangeType.Data);
					factored.AddLoads(loads, change, true);
					if (change.HasError) throw new IXRARIXException("GetLoads Failed: " + change.ErrorMsg);
				}
			}

		}

	}
}
