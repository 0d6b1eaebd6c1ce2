using System.Collections.Generic;
using System.Linq;
using IXRARIX.Core.Engineering;
using IXRARIX.Core.Geometry;
using IXRARIX.Core.Interfaces;
using IXRARIX.Core.Utility;
using IXRARIX.FEA.Engine;
using IXRARIX.FEA.Load;
using IXRARIX.FEA.Model;

namespace IXRARIX.FEA.Load
{
    /// <summary>
    /// Line loads on sides of areas, both normal to the area (energy method) and not normal (tributary method)
    /// </summary>
    public static class AreaSideLoad
    {
        /// <summary>
        /// Entry point for creating loads on an area side, will use energy method if possible and tributary otherwise
        /// </summary>
        /// <param name="side">side along which to create the load</param>
        /// <param name="sideName">A name for the side to be used for the created loads</param>
        /// <param name="magnitude">The magnitude of the load</param>
        /// <param name="dof">The direction of the load or the dregree of freedom to settle</param>
        /// <param name="isSettlement"><code>True</code> for settlement loads, <code>false</code> for regular loads</param>
        /// <param name="areaNormal">vector normal to area along which the load will be applied.
        /// If this vector is null, the tributary method will be used</param>
        /// <param name="allNodes">all nodes in the area. Needed to determine which nodes lie on the side. 
        /// Not all of these nodes need to lie on the side</param>
        public static IEnumerable<NodalLoad> GenerateLoads(ILine3D side, string sideName, double magnitude,
            GlobalDOF dof, bool isSettlement,
            IVector3D areaNormal, IEnumerable<Node> allNodes, CombinationCase info)
        {
            Debugging.AssertObject(side, "side sent to GenerateLoads");
            Debugging.AssertString(sideName, "sideName sent to GenerateLoads");
            // A zero magnitude returns no loads before the node checks run, so a null node list is
            // never asserted in that case.
            if (DoubleUtility.IsZero(magnitude))
                return Enumerable.Empty<NodalLoad>();
            Debugging.AssertObject(allNodes, "allNodes sent to GenerateLoads");
            Debugging.AssertCondition(allNodes.All(n => n != null), "null node sent to GenerateLoads");

            // The energy method is used only for ordinary loads on an area with a known normal,
            // and only when the direction passes HasEnergy. Settlements and out-of-plane forces
            // fall through to tributary sharing.
            if (areaNormal != null && !isSettlement && HasEnergy(magnitude, dof, areaNormal))
                return GenerateEnergyLoads(side, sideName, magnitude, dof, areaNormal, allNodes, info);

            return GenerateTributaryLoads(side, sideName, magnitude, dof, isSettlement, allNodes, info);
        }

        #region loads with no energy
        /// <summary>
        /// Generates loads on a side of an area, assumes loads are not energy
        /// </summary>
        static IEnumerable<NodalLoad> GenerateTributaryLoads(ILine3D side, string sideName, double magnitude, GlobalDOF dof, bool isSettlement, IEnumerable<Node> allNodes, CombinationCase info)
        {
            Debugging.AssertObject(side, "side sent to GenerateNodalLoads");
            Debugging.AssertString(sideName, "sideName sent to GenerateNodalLoads");
            Debugging.AssertObject(allNodes, "allNodes sent to GenerateNodalLoads");
            Debugging.AssertCondition(allNodes.All(n => n != null), "null node sent to GenerateNodalLoads");

            // Shares that round to zero are dropped, so a node can end up with no load at all.
            return from node in GetNodesAndTribSplit()
                   select Load(sideName, node.Item1, magnitude * node.Item2, dof, isSettlement, info) into nodalLoad
                   where DoubleUtility.NotZero(nodalLoad.Magnitude)
                   select nodalLoad;

            List<(Node, double)> GetNodesAndTribSplit()
            {
                var loadedNodes = LoadedNodes(side, allNodes).ToList();
                // A settlement is a prescribed displacement, not a force to share, so every node
                // on the side gets the full magnitude. A lone node on the side also takes the
                // whole load.
                if (isSettlement || loadedNodes.Count == 1)
                    return loadedNodes.Select(n => (n, 1.0)).ToList();

                var offsets = OrderedNodes(side.StartPoint, loadedNodes).ToList();
                var ret = new List<(Node, double)>();
                // This is the reciprocal of the side length, so each share below is a fraction of
                // the total load.
                double len = 1.0 / side.Length;

                for (int i = 0; i < offsets.Count - 1; i++)
                {
                    var start = GetOffset(i);
                    var end = GetOffset(i + 1);
                    var dist = end - start;
                    // Each gap between neighbouring nodes gives half its length fraction to each
                    // end. For a side of length 4 with nodes at 0, 1 and 4, the gap 0–1 gives
                    // 0.125 to each end and the gap 1–4 gives 0.375 to each end. The middle node
                    // gets two separate loads of 0.125 and 0.375.
                    var diam = len * dist / 2;
                    var tribCurrent = diam;
                    var tribLast = diam;

                    ret.Add((offsets[i].Item1, tribCurrent));
                    ret.Add((offsets[i + 1].Item1, tribLast));
                }

                return ret;

                double GetOffset(int index) => offsets[index].Item2;
            }
        }
        #endregion

        #region Loads with energy
        /// <summary>
        /// Generates nodal loads on a side of an area following the energy method
        /// </summary>
        static IEnumerable<NodalLoad> GenerateEnergyLoads(ILine3D side, string sideName, double magnitude, GlobalDOF dof, IVector3D areaNormal, IEnumerable<Node> allnodes, CombinationCase info)
        {
            Debugging.AssertObject(areaNormal, "area normal sent to GenerateEnergyLoads");
            Vector3D localX = new Vector3D(side.EndPoint, side.StartPoint, true);
            IVector3D localZ = areaNormal;
            Vector3D localY = localZ.Cross(localX);
            localY.Normalize();
            Vector3D W = Vector3D.GlobalVector(dof.GlobalToCartesian()).WithMultiply(magnitude);
            // A rotational dof is taken only as a moment about the area normal. Any other rotation
            // cannot be spread along the side.
            if (dof.IsRotation() && !localZ.IsParallel(W))
                throw new IXRARIXException("Rotations should only be ovt moment in GenerateEnergyLoads");

            var nodes = LoadedNodes(side, allnodes);
            var cs = OrderedNodes(side.StartPoint, nodes);
            return GetIntegratedLoads(cs).SelectMany(NodalLoads);

            #region local helpers
            double Fx(double x)
            { return W.Dot(localX) / side.Length; }
            double Fyz(double x)
            {
                if (dof.IsRotation())
                {
                    var moment = W.Dot(localZ);
                    var L = side.Length;
                    // This is a linear line force running from moment0 at x = 0 to -moment0 at x =
                    // L. Its resultant force is zero, and its first moment ∫(moment0 -
                    // 2·moment0·x/L)·x dx = -moment0·L²/6 equals the applied moment.
                    var moment0 = -6 * moment / (L * L);
                    return moment0 - 2 * moment0 / L * x;
                }
                else return W.Dot(localY) / side.Length;
            }
            IEnumerable<(Node node, double[] v)> GetIntegratedLoads(IEnumerable<(Node node, double x)> orderedNodes)
            {
                var nodeList = MoreLinq.Execute(orderedNodes);
                // Interior nodes are visited twice, once per adjacent segment, so they receive two
                // separate load sets.
                for (int i = 0; i < nodeList.Count - 1; i++)
                {
                    var xStart = nodeList[i].x;
                    var xEnd = nodeList[i + 1].x;

                    var local = IntegrateLoad(xStart, xEnd);
                    // Entries 0–2 belong to the segment's start node. The remaining entries begin
                    // with the end node's 3 values, and GlobalLoad reads only indices 0–2.
                    yield return (nodeList[i].node, local.Take(3).ToArray());
                    yield return (nodeList[i + 1].node, local.Skip(3).ToArray());
                }
            }
            double[] IntegrateLoad(double xStart, double xEnd)
            {
                // The reference triangle has its first two vertices on the loaded segment, from
                // xStart to xEnd along local x. Integration runs only along that edge (y = 0).
                var plate = new[]
                {
                    new Point3D(xStart, 0), new Point3D(xEnd, 0), new Point3D(xStart, 1)
                };
                return DoubleUtility.Integrate(xStart, xEnd, x =>
                {
                    // Each of the 9 shape-function columns is 3 dofs for one triangle vertex. Row
                    // 0 weights the local-x force and row 1 the local y/z line force.
                    var N = AnalysisPlate.N_Allman(plate, x, 0);
                    var v = new double[9];
                    for (int i = 0; i < 9; i++)
                        v[i] = N[0][i] * Fx(x) + N[1][i] * Fyz(x);
                    return v;
                }, 5, 9);
            }
            double[] GlobalLoad(double[] local)
            {
                var lX = localX.WithMultiply(local[0]);
                var lY = localY.WithMultiply(local[1]);
                var lZ = localZ.WithMultiply(local[2]);
                // Local x and y form the in-plane force, projected onto global X, Y, Z. The
                // local-z component is a moment about the normal and goes to the three rotational
                // slots.
                return new[] {lX.Dot(Vector3D.GlobalX) + lY.Dot(Vector3D.GlobalX),
                    lX.Dot(Vector3D.GlobalY) + lY.Dot(Vector3D.GlobalY),
                    lX.Dot(Vector3D.GlobalZ) + lY.Dot(Vector3D.GlobalZ),
                    lZ.Dot(Vector3D.GlobalX), lZ.Dot(Vector3D.GlobalY), lZ.Dot(Vector3D.GlobalZ)};
            }
            IEnumerable<NodalLoad> NodalLoads((Node node, double[] v) load)
            {
                double[] global = GlobalLoad(load.v);
                // Indexing global by (int)d assumes the DOFs enumerate as DX, DY, DZ, RX, RY, RZ
                // in the order 0–5.
                return (from d in DegreesOfFreedom.DOFs
                        select Load(sideName, load.node, global[(int)d], d, false, info)
                        into nl
                        where DoubleUtility.NotZero(nl.Magnitude)
                        select nl);
            }
            #endregion
        }
        #endregion

        #region common
        /// <summary>
        /// Generates a nodal load with common arguments
        /// </summary>
        static NodalLoad Load(string sideName, Node node, double magnitude, GlobalDOF dof, bool isSettlement, CombinationCase info)
        { return new NodalLoad("SideLoad-" + sideName + "@" + node.ProductID + "in" + dof, node, magnitude, dof, isSettlement) { CaseInfo = info }; }

        #region side node query
        static IEnumerable<Node> LoadedNodes(ILine3D side, IEnumerable<Node> nodes)
        { return nodes.Where(n => side.IsOnSegment(n, true)); }

        static IEnumerable<(Node, double)> OrderedNodes(IPoint3D startPoint, IEnumerable<Node> nodes)
        { return nodes.Select(n => (n, n.DistanceTo(startPoint))).OrderBy(x => x.Item2); }
        #endregion

        /// <summary>
        /// Returns <code>true</code> if <paramref name="dof"/> has energy for a plate with normal <paramref name="areaNormal"/>
        /// </summary>
        static bool HasEnergy(double magnitude, GlobalDOF dof, IVector3D areaNormal)
        {
            var ld = Vector3D.GlobalVector(dof.GlobalToCartesian());
            // A force has plate energy when it lies in the plane (orthogonal to the normal). A
            // moment has it only about the normal.
            return dof.IsRotation() ? areaNormal.IsParallel(ld) : areaNormal.IsOrthogonal(ld);
        }
        #endregion
    }
}
