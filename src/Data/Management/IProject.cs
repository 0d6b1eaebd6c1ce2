/*
 * Project contracts: the non-generic interface covers work control (stop, restart, blast), binary
 * Write and a string-returning Read, jumps that take the previous project, selection presence and
 * vertical direction. The generic one adds selection edits, each returning a TChange constrained
 * to IChange.
 */
namespace IXRARIX.Data.Management {
    public interface IProject {
        void BlastAllWork();
        void RestartAllWork();
        void Write(System.IO.BinaryWriter writer);
        string Read(System.IO.BinaryReader reader);
        void StopAllWork();

        void JumpAll(IProject previous);

        void JumpToDesign(IProject previous);

        bool HaveSelection { get; }

        Core.Interfaces.Cartesian VerticalDirection { get; }
    }

    public interface IProject<TChange> : IProject where TChange: IChange {
        TChange UnselectAllData();
        TChange InvertSelection();
        TChange ChangeSelection(BaseData item, bool isCtrlKeyDown, bool isShiftKeyDown);
        TChange ChangeSelection(System.Collections.Generic.IEnumerable<BaseData> itemList, bool isCtrlKeyDown);
    }
}
