namespace IXRARIX.ConcreteBending.Management.ViewModels
{
    /// <summary>
    /// Whether stability checks use service or strength loads.
    /// </summary>
    public enum ETCheckLevel
    {
        ServiceLevel,
        StrengthLevel
    }
}
