/*
 * Change record that exposes read-only Added and Removed lists of BaseData and lets callers mark
 * items as modified or removed, one at a time or as a range.
 */
namespace IXRARIX.Data.Management {
    public interface ITrackingChange : IChange {
        System.Collections.Generic.IReadOnlyList<BaseData> Added { get; }
        System.Collections.Generic.IReadOnlyList<BaseData> Removed { get; }
        void Modify(BaseData data);
        void ModifyRange(System.Collections.Generic.IEnumerable<BaseData> data);
        void Remove(BaseData data);
        void RemoveRange(System.Collections.Generic.IEnumerable<BaseData> data);
    }
}
