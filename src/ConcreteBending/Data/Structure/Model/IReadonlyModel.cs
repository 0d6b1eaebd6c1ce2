namespace IXRARIX.ConcreteBending.Data.Structure.Model
{
    /// <summary>
    /// Provides a read only interface for the structural model.
    /// </summary>
    public interface IReadonlyModel
    {
    }
}
