namespace IXRARIX.Core.Engineering
{
    /// <summary>
    /// A material with a yield stress; FyMin is the smallest of its yield stresses.
    /// </summary>
    public interface IYield
    {
        double FyMin { get; }
    }
}
