/*
 * Outcome of a direction search: within, or collinear on the left or the right.
 */
using System.Runtime.CompilerServices;
using IXRARIX.Core.TriangleNet.Geometry;

namespace IXRARIX.Core.TriangleNet
{
    internal enum FindDirectionResult
    {
        Within,
        Leftcollinear,
        Rightcollinear,
    }
}
