namespace IXRARIX.Core.Interfaces
{
    /// <summary>
    /// This interface defines an immutable 3D point.
    /// </summary>
    public interface IPoint3D
    {
        /// <summary>
        /// Immutable; use IMutablePoint3D for editable coordinates.
        /// </summary>
        double X { get; }
        double Y { get; }
        double Z { get; }
    }
}
