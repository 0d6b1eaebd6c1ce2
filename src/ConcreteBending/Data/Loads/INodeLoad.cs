namespace IXRARIX.ConcreteBending.Data.Loads
{
    /// <summary>
    /// A load at a point: three forces and three moments in global directions.
    /// </summary>
    public interface INodeLoad
    {
        double Fx { get; }
        double Fy { get; }
        double Fz { get; }
        double Mx { get; }
        double My { get; }
        double Mz { get; }
    }
}
