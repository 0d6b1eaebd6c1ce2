/*
 * Extension helpers over node results, which hold displacements and reactions in one NodeResults
 * index. Convert maps a GlobalDOF to that index, adding 6 for reactions. Every displacement and
 * reaction accessor goes through Displacement or Reaction, which use Convert and the result's
 * indexer. DisplacedLocation builds a fresh point on each call, and HasNanOrInfinity scans both
 * quantities for each DOF in DegreesOfFreedom.DOFs.
 */
using IXRARIX.Core.Engineering.Results;
using IXRARIX.Core.Geometry;
using IXRARIX.Core.Interfaces;
using IXRARIX.Core.Utility;
using System;
using System.Collections.Generic;
using System.Linq;

namespace IXRARIX.Core.Engineering.Results
{
    public static class NodeResultExtensions
    {
        /// <summary>
        /// Lazily built list of NodeResults values, shared by every reader of Results.
        /// </summary>
        private static readonly Lazy<IReadOnlyList<NodeResults>> mResults = EnumHelpers.BuildLazyCollection<NodeResults>();

        public static IReadOnlyList<NodeResults> Results => mResults.Value;

        /// <summary>
        /// Converts between the generic GlobalDOF enum and the NodeResults enum.
        /// Note that the isDisplacement parameter is required to know whether or not to use the reaction results.
        /// if isDisplacement, the index in NodeResults will be the GlobalDOF index; else it will exceed it by 6.
        /// For example, NodeResults.DX is 0 and NodeResults.FX is 6.
        /// </summary>
        public static NodeResults Convert(GlobalDOF dof, Boolean isDisplacement)
        {
            // The cast only works while GlobalDOF and NodeResults keep matching ordinal order;
            // GlobalDOF.DX gives DX as a displacement and FX as a reaction, which FX() relies on.
            Int32 result = (Int32)dof;
            result = isDisplacement ? result : result + 6;
            return (NodeResults)result;
        }

        /// <summary>
        /// Rotations count as displacements; any value outside these twelve throws
        /// IXRARIXException, so a new NodeResults value must be added here.
        /// </summary>
        public static Boolean IsDisplacement(NodeResults result)
        {
            switch (result)
            {
                case NodeResults.DX:
                case NodeResults.DY:
                case NodeResults.DZ:
                case NodeResults.RX:
                case NodeResults.RY:
                case NodeResults.RZ:
                    return true;
                case NodeResults.FX:
                case NodeResults.FY:
                case NodeResults.FZ:
                case NodeResults.MX:
                case NodeResults.MY:
                case NodeResults.MZ:
                    return false;
                default:
                    throw new IXRARIXException("Add a new NodeResult?");
            }
        }

        /// <summary>
        /// Passing true keeps the GlobalDOF's own ordinal as the index.
        /// </summary>
        public static Double Displacement(this INodeResult result, GlobalDOF globalDOF)
        {
            Debugging.AssertObject(result, "result sent to NodeResultExtensions.Displacement");
            NodeResults displacement = Convert(globalDOF, true);
            return result[displacement];
        }

        /// <summary>
        /// Will return the location of the joint after it has been scaled based on its displacements
        /// Each call regenerates these values
        /// </summary>
        public static IPoint3D DisplacedLocation(this INodeResult result)
        {
            Debugging.AssertObject(result, "result sent to NodeResultExtensions.DisplacedLocation");
            // Builds a new Point3D from UndisplacedLocation and moves it by the DX, DY and DZ
            // displacements; the rotations play no part in the position.
            Point3D point = new Point3D(result.UndisplacedLocation);
            point.MoveBy(result.Displacement(GlobalDOF.DX), result.Displacement(GlobalDOF.DY), result.Displacement(GlobalDOF.DZ));
            return point;
        }

        /// <summary>
        /// This accessor and the ones down to RZ each assert and then delegate to Displacement with
        /// the matching DOF.
        /// </summary>
        public static Double DX(this INodeResult result)
        {
            Debugging.AssertObject(result, "result sent to NodeResultExtensions.DX");
            return result.Displacement(GlobalDOF.DX);
        }

        public static Double DY(this INodeResult result)
        {
            Debugging.AssertObject(result, "result sent to NodeResultExtensions.DY");
            return result.Displacement(GlobalDOF.DY);
        }

        public static Double DZ(this INodeResult result)
        {
            Debugging.AssertObject(result, "result sent to NodeResultExtensions.DZ");
            return result.Displacement(GlobalDOF.DZ);
        }

        public static Double RX(this INodeResult result)
        {
            Debugging.AssertObject(result, "result sent to NodeResultExtensions.RX");
            return result.Displacement(GlobalDOF.RX);
        }

        public static Double RY(this INodeResult result)
        {
            Debugging.AssertObject(result, "result sent to NodeResultExtensions.RY");
            return result.Displacement(GlobalDOF.RY);
        }

        public static Double RZ(this INodeResult result)
        {
            Debugging.AssertObject(result, "result sent to NodeResultExtensions.RZ");
            return result.Displacement(GlobalDOF.RZ);
        }

        /// <summary>
        /// Passing false shifts the index by 6 into the reaction half of NodeResults.
        /// </summary>
        public static Double Reaction(this INodeResult result, GlobalDOF globalDOF)
        {
            Debugging.AssertObject(result, "result sent to NodeResultExtensions.Reaction");
            NodeResults reaction = Convert(globalDOF, false);
            return result[reaction];
        }

        /// <summary>
        /// The reaction accessors pass the displacement-named DOF, DX for FX through RZ for MZ,
        /// because Convert adds the offset.
        /// </summary>
        public static Double FX(this INodeResult result)
        {
            Debugging.AssertObject(result, "result sent to NodeResultExtensions.FX");
            return result.Reaction(GlobalDOF.DX);
        }

        public static Double FY(this INodeResult result)
        {
            Debugging.AssertObject(result, "result sent to NodeResultExtensions.FY");
            return result.Reaction(GlobalDOF.DY);
        }

        public static Double FZ(this INodeResult result)
        {
            Debugging.AssertObject(result, "result sent to NodeResultExtensions.FZ");
            return result.Reaction(GlobalDOF.DZ);
        }

        public static Double MX(this INodeResult result)
        {
            Debugging.AssertObject(result, "result sent to NodeResultExtensions.MX");
            return result.Reaction(GlobalDOF.RX);
        }

        public static Double MY(this INodeResult result)
        {
            Debugging.AssertObject(result, "result sent to NodeResultExtensions.MY");
            return result.Reaction(GlobalDOF.RY);
        }

        public static Double MZ(this INodeResult result)
        {
            Debugging.AssertObject(result, "result sent to NodeResultExtensions.MZ");
            return result.Reaction(GlobalDOF.RZ);
        }

        public static Boolean HasNanOrInfinity(this INodeResult result)
        {
            Debugging.AssertObject(result, "result sent to NodeResultExtensions.HasNanOrInfinity");
            // Any stops at the first DOF whose displacement or reaction is NaN or infinite, and
            // only DOFs listed in DegreesOfFreedom.DOFs are checked.
            return DegreesOfFreedom.DOFs.Any(d => result.Displacement(d).IsNanOrInfinity() || result.Reaction(d).IsNanOrInfinity());
        }
    }
}
