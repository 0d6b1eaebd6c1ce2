/*
 * Display filter for one type of item: whether items are shown, and matching by name.
 */
namespace IXRARIX.Core.Utility
{
    public interface IDataFilter
    {
        string FilterType { get; }
        bool AreShown { get; }
        bool ShowName { get; }
        string NameFilterString { get; }
        bool IsNameMatch(string name);
    }
}
