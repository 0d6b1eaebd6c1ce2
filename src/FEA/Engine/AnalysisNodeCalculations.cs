using System;
using System.Collections.Generic;
using System.Linq;
using IXRARIX.Core.Engineering;
using IXRARIX.FEA.Model;

namespace IXRARIX.FEA.Engine
{
	/// <summary>
	/// Numbers the equations of the structure. Each FEA node (the model nodes, then one virtual
	/// node per extra member at a scissor node) gets one equation per degree of freedom that the
	/// structure type lets it move in; id[node, dof] holds the 1-based equation number, 0 where
	/// the node cannot move. Supported directions keep their equations and are held by stiff
	/// support springs, so reactions and prescribed motions act through them. Nodes are numbered
	/// in reverse Cuthill-McKee order to keep the stiffness profile narrow. DoConnectivitySetup
	/// then builds the sparse pattern of the stiffness matrix from the elements.
	/// </summary>
	public class AnalysisNodeCalculations
	{
		private readonly AnalysisEngine theEngine;
		private int[,] mId;
		private int mDofCount;
		private int mSparseCount;
		private readonly List<ScissorNode> mScissorNodes = new List<ScissorNode>();
		private readonly List<NodalConstraint> mNodeConstraints = new List<NodalConstraint>();
		private Dictionary<Node, int> mNodeIndex;
		private matrixData mMatrixData;
		/// <summary>
		/// For each equation (0-based) the FEA node index and degree of freedom it belongs to.
		/// </summary>
		private int[] mEquationNode;
		private int[] mEquationDof;

		public AnalysisNodeCalculations(AnalysisEngine theEngine)
		{
			this.theEngine = theEngine;
		}

		private StructuralModel theModel => theEngine.theModel;

		public int[,] id => mId;

		public int DofCount => mDofCount;

		/// <summary>
		/// Model nodes plus the virtual nodes of scissor joints.
		/// </summary>
		public int FEANodeCount => theModel.Nodes.Count + mScissorNodes.Count;

		/// <summary>
		/// Equations that follow others through constraints.
		/// </summary>
		public int SlaveCount => mNodeConstraints.Count;

		public int SparseCount => mSparseCount;

		public List<ScissorNode> ScissorNodes => mScissorNodes;

		public List<NodalConstraint> NodeConstraints => mNodeConstraints;

		public matrixData MatrixData => mMatrixData;

		public int EquationNode(int zeroBasedEquation) => mEquationNode[zeroBasedEquation];

		public int EquationDof(int zeroBasedEquation) => mEquationDof[zeroBasedEquation];

		/// <summary>
		/// The FEA node index a member uses at one of its nodes: the virtual node when the member
		/// meets a scissor node as one of its later members, otherwise the model node.
		/// </summary>
		public int NodeIndex(Node n, Member m)
		{
			for (int i = 0; i < mScissorNodes.Count; i++)
			{
				if (mScissorNodes[i].Node == n && mScissorNodes[i].Member2 == m)
					return theModel.Nodes.Count + i;
			}
			return mNodeIndex.TryGetValue(n, out int index) ? index : theModel.Index(n);
		}

		/// <summary>
		/// The model node an FEA node index stands for.
		/// </summary>
		public Node FEANode(int index)
		{
			return index < theModel.Nodes.Count ? theModel.Nodes[index] : mScissorNodes[index - theModel.Nodes.Count].Node;
		}

		public void DoNodalSetup()
		{
			mNodeIndex = new Dictionary<Node, int>();
			for (int i = 0; i < theModel.Nodes.Count; i++)
				mNodeIndex[theModel.Nodes[i]] = i;

			// Every member after the first one at a scissor node turns about its own rotations.
			mScissorNodes.Clear();
			mNodeConstraints.Clear();
			foreach (Node n in theModel.Nodes.Where(n => n.IsScissor))
			{
				List<Member> members = theModel.Members.Where(m => m.Node1 == n || m.Node2 == n).ToList();
				for (int k = 1; k < members.Count; k++)
				{
					ScissorNode sn = new ScissorNode(members[0], members[k], n);
					sn.SetDirection(GlobalDOF.RX);
					sn.SetDirection(GlobalDOF.RY);
					sn.SetDirection(GlobalDOF.RZ);
					mScissorNodes.Add(sn);
				}
			}

			int nodeCount = FEANodeCount;
			int dofPerNode = EngineObject.DofPerNode;
			mId = new int[nodeCount, 6];
			var equationNode = new List<int>();
			var equationDof = new List<int>();
			int eq = 0;
			foreach (int iNode in NodeOrder())
			{
				bool isVirtual = iNode >= theModel.Nodes.Count;
				for (int dof = 0; dof < 6; dof++)
				{
					if (dof >= dofPerNode || (dofPerNode == 6 && !theModel.CanNodesDisplace((GlobalDOF)dof)))
						continue;
					// A scissor's virtual node shares the translations of its real node.
					if (isVirtual && dof < 3)
						continue;
					mId[iNode, dof] = ++eq;
					equationNode.Add(iNode);
					equationDof.Add(dof);
				}
			}
			for (int s = 0; s < mScissorNodes.Count; s++)
			{
				int real = mNodeIndex[mScissorNodes[s].Node];
				for (int dof = 0; dof < 3; dof++)
					mId[theModel.Nodes.Count + s, dof] = mId[real, dof];
			}
			mDofCount = eq;
			mEquationNode = equationNode.ToArray();
			mEquationDof = equationDof.ToArray();
			if (mDofCount < 1)
				throw new FEAStopException("The model has no degrees of freedom to analyze.", ETTaskError.EQUATION_SETUP_FAILED, null);
		}

		/// <summary>
		/// The FEA node lists of every element, as the assembly passes them.
		/// </summary>
		public IEnumerable<int[]> ElementNodes()
		{
			foreach (Member m in theModel.Members)
				yield return new[] { NodeIndex(m.Node1, m), NodeIndex(m.Node2, m) };
			foreach (Plate p in theModel.Plates)
				yield return Enumerable.Range(0, 4).Select(p.Node).Where(n => n != null).Select(n => mNodeIndex[n]).ToArray();
			foreach (Cable c in theModel.Cables)
				yield return new[] { mNodeIndex[c.Node1], mNodeIndex[c.Node2] };
		}

		/// <summary>
		/// Reverse Cuthill-McKee order of the FEA nodes over the element connections; each
		/// component starts from a node of least degree. Virtual nodes follow their real node.
		/// </summary>
		private List<int> NodeOrder()
		{
			int modelNodes = theModel.Nodes.Count;
			var neighbours = new HashSet<int>[modelNodes];
			for (int i = 0; i < modelNodes; i++)
				neighbours[i] = new HashSet<int>();
			foreach (int[] nodes in ElementNodes())
			{
				int[] real = nodes.Select(RealIndex).ToArray();
				foreach (int a in real)
					foreach (int b in real)
						if (a != b)
							neighbours[a].Add(b);
			}

			var order = new List<int>(modelNodes);
			var visited = new bool[modelNodes];
			foreach (int start in Enumerable.Range(0, modelNodes).OrderBy(i => neighbours[i].Count))
			{
				if (visited[start])
					continue;
				var queue = new Queue<int>();
				queue.Enqueue(start);
				visited[start] = true;
				while (queue.Count > 0)
				{
					int n = queue.Dequeue();
					order.Add(n);
					foreach (int next in neighbours[n].Where(x => !visited[x]).OrderBy(x => neighbours[x].Count))
					{
						visited[next] = true;
						queue.Enqueue(next);
					}
				}
			}
			order.Reverse();

			var result = new List<int>(FEANodeCount);
			foreach (int n in order)
			{
				result.Add(n);
				for (int s = 0; s < mScissorNodes.Count; s++)
				{
					if (mNodeIndex[mScissorNodes[s].Node] == n)
						result.Add(modelNodes + s);
				}
			}
			return result;
		}

		private int RealIndex(int feaIndex)
		{
			return feaIndex < theModel.Nodes.Count ? feaIndex : mNodeIndex[mScissorNodes[feaIndex - theModel.Nodes.Count].Node];
		}

		/// <summary>
		/// The equations of one element, as EngineObject's location vector gives them.
		/// </summary>
		private IEnumerable<int> ElementEquations(int[] nodes)
		{
			foreach (int n in nodes)
			{
				for (int dof = 0; dof < 6; dof++)
				{
					int e = mId[n, dof];
					if (e > 0)
						yield return e;
				}
			}
		}

		/// <summary>
		/// The sparse pattern of the structure stiffness: each column holds its diagonal first,
		/// then the larger equations that share an element with it, in order.
		/// </summary>
		public void DoConnectivitySetup()
		{
			var columns = new SortedSet<int>[mDofCount + 1];
			for (int i = 1; i <= mDofCount; i++)
				columns[i] = new SortedSet<int>();
			foreach (int[] nodes in ElementNodes())
			{
				int[] eqs = ElementEquations(nodes).Distinct().ToArray();
				foreach (int a in eqs)
					foreach (int b in eqs)
						if (b > a)
							columns[a].Add(b);
			}
			// A spring or support couples the translations (or rotations) of its node through its
			// direction cosines.
			foreach (Spring s in theModel.Springs)
			{
				int n = mNodeIndex[s.Node];
				int start = s.Type == DOFType.Translation ? 0 : 3;
				for (int a = start; a < start + 3; a++)
					for (int b = start; b < start + 3; b++)
						if (mId[n, a] > 0 && mId[n, b] > mId[n, a])
							columns[mId[n, a]].Add(mId[n, b]);
			}

			mMatrixData = new matrixData();
			mMatrixData.mStiffnessStorageType = StiffnessStorageType.SPARSE_CSC;
			mMatrixData.mDofs = mDofCount;
			mMatrixData.mMasterDofCount = 0;
			mMatrixData.mSparseStarts = new int[mDofCount + 1];
			var rows = new List<int>();
			int band = 0;
			for (int c = 1; c <= mDofCount; c++)
			{
				mMatrixData.mSparseStarts[c - 1] = rows.Count + 1;
				rows.Add(c);
				rows.AddRange(columns[c]);
				if (columns[c].Count > 0)
					band = Math.Max(band, columns[c].Max - c);
			}
			mMatrixData.mSparseStarts[mDofCount] = rows.Count + 1;
			mMatrixData.mSparseColumns = rows.ToArray();
			mMatrixData.mBandWidth = band + 1;
			mSparseCount = rows.Count;
		}
	}
}
