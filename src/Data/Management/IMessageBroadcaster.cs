/*
 * Contract for a messenger, typed by change kind, that broadcasts change, failure, busy and ready
 * states, reports Ctrl and Shift key state and delete visibility, and reads, writes and shows UI
 * state and preferences.
 */
namespace IXRARIX.Data.Management {
    public interface IMessageBroadcaster<TChange> : Core.Utility.IMessenger {
        void BroadcastChangeMessage(TChange change);
        void BroadcastFailure(string message);
        void BroadcastBusy(bool expectLong);
        void BroadcastReady();
        bool IsControlKeyDown { get; }
        bool IsShiftKeyDown { get; }
        bool IsVisibleForDelete(BaseData dataItem);
        void ReadUI(System.IO.BinaryReader stream);
        void WriteUI(System.IO.BinaryWriter stream);
        void ShowPreferencesUI(Preferences.UserPreferences prefs, Preferences.UserPreferences settings);
    }
}
