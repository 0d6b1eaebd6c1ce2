/*
 * Pairs original structure objects with their new copies, keeping a separate list for each kind of
 * object: nodes, members, vertices, areas, point supports and load points.
 */
using IXRARIX.Data;

using System.Collections.Generic;

namespace IXRARIX.ConcreteBending.Data.Structure
{
    /// <summary>
    /// Copy item for copy-paste purposes
    /// </summary>
    /// <typeparam name="T"></typeparam>
    public class CopyItem<T> where T : StructureObject { public T Original; public T New; }

    /// <summary>
    /// Translation for cloned items
    /// </summary>
    public class CopyMap
    {
        /// <summary>
        /// These fields are readonly, so each list reference stays fixed after construction, but
        /// callers can still add and remove pairs.
        /// </summary>
        public readonly List<CopyItem<Node>> Nodes;
        public readonly List<CopyItem<Member>> Members;
        public readonly List<CopyItem<Vertex>> Vertices;
        public readonly List<CopyItem<Area>> Areas;
        public readonly List<CopyItem<PointSupport>> PointSupports;
        public readonly List<CopyItem<LoadPoint>> LoadPoints;

        /// <summary>
        /// Creates all six lists empty, so callers can add pairs without checking for null.
        /// </summary>
        public CopyMap()
        {
            Nodes = new List<CopyItem<Node>>();
            Members = new List<CopyItem<Member>>();
            Vertices = new List<CopyItem<Vertex>>();
            Areas = new List<CopyItem<Area>>();
            PointSupports = new List<CopyItem<PointSupport>>();
            LoadPoints = new List<CopyItem<LoadPoint>>();
        }
    }
}
