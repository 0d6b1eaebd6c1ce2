namespace IXRARIX.ConcreteBending.Data.Reporting
{
    /// <summary>
    /// A text report of this program: the tables of a project shown in the report view.
    /// </summary>
    public interface IProgramTextReport
    {
    }
}
