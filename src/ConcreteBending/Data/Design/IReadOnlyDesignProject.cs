namespace IXRARIX.ConcreteBending.Data.Design
{
    /// <summary>
    /// Provides a read only view of the project's design data and results.
    /// </summary>
    public interface IReadOnlyDesignProject
    {
    }
}
