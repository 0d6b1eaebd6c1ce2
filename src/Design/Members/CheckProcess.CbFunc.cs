namespace IXRARIX.Design.Members
{
    public abstract partial class CheckProcess<TParameters>
    {
        /// <summary>
        /// A Cb formula over the moments of one bay.
        /// </summary>
        protected delegate double CbFunc(MomentDistribution moments);
    }
}
