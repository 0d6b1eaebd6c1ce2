namespace IXRARIX.VisualAnalysis.Data
{
    /// <summary>
    /// The version stamps of the VisualAnalysis file layout. Each is the date on which a layout
    /// changed, so a later layout has a larger stamp.
    /// </summary>
    public static class FileVersion
    {
        public const int VISUALANALYSIS_VERSION_20150709 = 20150709;
        public const int VISUALANALYSIS_VERSION_20161207 = 20161207;
        public const int VISUALANALYSIS_VERSION_20170222 = 20170222;
        public const int VISUALANALYSIS_VERSION_20200909 = 20200909;
        public const int VISUALANALYSIS_VERSION_20230322 = 20230322;
    }
}
