namespace IXRARIX.Core.Licensing.Web.XmlNetworkFloatingService
{
    /// <summary>
    /// The address of the licence server's network floating web service, through which the
    /// licence client opens, polls, checks out and closes cloud licence sessions.
    /// </summary>
    public class XmlNetworkFloatingService
    {
        public string Url { get; set; }
    }
}
