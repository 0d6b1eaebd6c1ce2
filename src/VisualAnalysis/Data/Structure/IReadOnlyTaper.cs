using IXRARIX.Core.Geometry;
using IXRARIX.Core.Interfaces;
using IXRARIX.Data.Shapes;
using IXRARIX.FEA.Model;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;


namespace IXRARIX.VisualAnalysis.Data.Structure
{
    /// <summary>
    /// Provides an interface for an immutable version of the taper class.
    /// </summary>
    public interface IReadOnlyTaper
    {
        /// <summary>
        /// Gets the deep copy of the current Taper.
        /// </summary>
        Taper Clone();

        /// <summary>
        /// Gets the taper type.
        /// </summary>
        Taper.TaperType DepthTaper { get; }

        /// <summary>
        /// Gets the originating shape depth.
        /// </summary>
        double StartingDepth { get; }

        /// <summary>
        /// Gets the new shape depth.
        /// </summary>
        double TaperDepth { get; }

        /// <summary>
        /// Gets the fractional (betweeen zero and one) starting location of the taper.
        /// </summary>
        double StartFraction { get; }

        /// <summary>
        /// Gets the fractional (between zero and one) ending location of the taper.
        /// </summary>
        double EndFraction { get; }

        /// <summary>
        /// Gets the starting length of the member at which the taper starts.
        /// </summary>
        double StartLength { get; }

        /// <summary>
        /// Gets the ending length of the member at which the taper ends.
        /// </summary>
        double EndLength { get; }

        /// <summary>
        /// Gets if the two ends should switch.
        /// </summary>
        bool SwapEnds { get; }

        /// <summary>
        /// Gets the drawing geometry for the cross-section at the given fractional offset. This method will
        /// create the shape using the taper settings.
        /// </summary>
        /// <param name="p">The fractional offset.</param>
        /// <returns>The cross-section geometry and location.</returns>
        IShapePolygons DrawingGeometryAtOffset(double p);

        /// <summary>
        /// Gets the list of defined transition points.
        /// </summary>
        List<double> TransitionFractions { get; }

        /// <summary>
        /// Gets the taper transition for the given length.
        /// </summary>
        /// <param name="x">The length to get the taper.</param>
        /// <returns></returns>
        ISection TaperedShape(double x);

        /// <summary>
        /// Gets the converted shape for a finite element model.
        /// </summary>
        /// <param name="x">A normalized length from zero to one.</param>
        /// <returns>A finite element model shape.</returns>
        FEA.Model.MemberShape Shape(double x);

        /// <summary>
        /// Gets if the given fraction is a base shape.
        /// </summary>
        /// <remarks>
        /// The fraction is a location along the member for determining if there is a change
        /// in the cross-section.  A value of 0.0 or 1.0 is the start and end of the shape.
        /// If the check fails then it is at least considered a transition point.
        /// </remarks>
        /// <param name="x">The fractional location of the cross-section.</param>
        /// <returns></returns>
        bool IsBaseSection(double x);

        /// <summary>
        /// Gets the split tapers that represent the original taper but at independent
        /// locations.  The components will be clones of the original. This is only
        /// interesting for a taper that does not have evenly spaced fraction.
        /// </summary>
        /// <returns>A collection of tapers, usually one.</returns>
        List<Taper> Split();      // This could be done with a series of clone calls.
    }
}
