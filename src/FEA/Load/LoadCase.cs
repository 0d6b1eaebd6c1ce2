namespace IXRARIX.FEA.Load
{
    /// <summary>
    /// LoadCases contain a category of _Load's.
    /// 
    /// time-variant:
    ///     Earthquake
    ///     Wind
    /// 
    /// aggregates:
    ///     Envelope
    /// 
    /// static;  fixed proportions to the global applied coordinate axes:
    ///     Dead
    ///     Live
    /// </summary>
    public abstract class LoadCase : FEAData
    {
        /// <summary>
        /// Creates a load case with the given name.
        /// </summary>
        protected LoadCase(string name) : base(name)
        {

        }
    }
}
