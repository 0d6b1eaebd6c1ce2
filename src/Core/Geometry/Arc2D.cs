using IXRARIX.Core.Interfaces;

namespace IXRARIX.Core.Geometry
{
    /// <summary>
    /// This interface represents an arc in 2d cartesian space.
    /// An arc that has a radius anchored at a center with a certain sweep angle.
    /// An arc that does not bend, but is a chord is a straight line.
    ///
    /// The center point is defined by the local Z-axis (by the right hand rule) from
    /// the start point to the end point.
    /// </summary>
    public interface IArc2D
    {
        /// <summary>
        /// For a straight arc, length equals chord length and the radius and center have no finite
        /// meaning.
        /// </summary>
        double ArcLength { get; }
        bool IsStraightLine { get; }
        double Radius { get; }
        IPoint3D CenterPoint { get; }
        IPoint3D StartPoint { get; }
        IPoint3D EndPoint { get; }
        IPoint3D MidPoint { get; }
        ILine3D Chord { get; }
        /// <summary>
        /// Angle subtended at the center from start to end; ThetaAngle and Height describe the same
        /// bend otherwise.
        /// </summary>
        double SweepAngle { get; }
        double ThetaAngle { get; }
        double Height { get; }
        /// <summary>
        /// Together with the start to end order this fixes which side of the chord the center lies
        /// on.
        /// </summary>
        Sweep SweepDirection { get; }
    }

    /// <summary>
    /// This enum represents the direction the arc will sweep in.
    /// </summary>
    public enum Sweep
    {
        CounterClockwise,
        Clockwise
    }
}
