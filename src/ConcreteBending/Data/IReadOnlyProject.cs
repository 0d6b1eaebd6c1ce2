namespace IXRARIX.ConcreteBending.Data
{
    /// <summary>
    /// Provides a read only view of the project, for reports and views.
    /// </summary>
    public interface IReadOnlyProject
    {
    }
}
