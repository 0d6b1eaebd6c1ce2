using System;
using IXRARIX.Core.Utility;
using IXRARIX.ConcreteBending.Data;
using IXRARIX.Data;
using IXRARIX.Data.Management;
using IXRARIX.Data.Preferences;
using System.IO;
using Change = IXRARIX.ConcreteBending.Data.Change;

namespace IXRARIX.ConcreteBending.Validation
{ /// <summary>
	/// An interface to the UI for validation.  During validation there is no UI but this will handle the messaging.
	/// </summary>
	public class ValidationUI : IMessageBroadcaster<Change>, IMessenger
  {
    /// <summary>
    /// Singleton access to the validation UI.
    /// </summary>
    public static ValidationUI Instance { get; }

    /// <summary>
    /// The message event for listeners to listen to.
    /// </summary>
    public event EventHandler<Change> MessageEvent;

    #region Constructors
    /// <summary>
    /// Hide the constructor for singleton access.
    /// </summary>
    private ValidationUI()
    {
    }

    /// <summary>
    /// Static constructor to instantiate the singleton UI.
    /// </summary>
    static ValidationUI()
    {
      // Created in the static constructor, so the instance exists before any caller can read
      // Instance.
      Instance = new ValidationUI();
    }
    #endregion

    #region IMessageBroadcaster
    /// <summary>
    /// Broadcast the given change to all subscribed listeners.
    /// </summary>
    /// <param name="change">the change the broadcast.</param>
    public void BroadcastChangeMessage(Change change)
    {
      // Change messages are still forwarded so listeners can react during unattended runs; with no
      // subscribers nothing happens.
      MessageEvent?.Invoke(this, change);
    }
    #endregion

    #region IMessenger
    /// <summary>
    /// Unsupported.
    /// </summary>
    public void BroadcastFailure(string message)
    { }

    /// <summary>
    /// Unsupported.
    /// </summary>
    public void BroadcastMessage(string format, params object[] args)
    { }

    /// <summary>
    /// Unsupported.
    /// </summary>
    public void BroadcastBusy(bool expectLong)
    { }

    /// <summary>
    /// Unsupported.
    /// </summary>
    public void BroadcastReady()
    { }

    /// <summary>
    /// Unsupported.
    /// </summary>
    public bool IsControlKeyDown
    {
      // Modifier keys always read as released, so no code path changes behaviour based on key
      // state.
      get
      {
        return false;
      }
    }

    /// <summary>
    /// Unsupported.
    /// </summary>
    public bool IsShiftKeyDown
    {
      get
      {
        return false;
      }
    }

    /// <summary>
    /// Unsupported.
    /// </summary>
    public void ReadUI(BinaryReader stream)
    { }

    /// <summary>
    /// Unsupported.
    /// </summary>
    public void WriteUI(BinaryWriter stream)
    { }

    /// <summary>
    /// Unsupported.
    /// </summary>
    public void ShowPreferencesUI(UserPreferences prefs, UserPreferences settings)
    { }

    /// <summary>
    /// Unsupported.
    /// </summary>
    public bool AskQuestion(string format, params object[] args)
    {
      // Questions need an answer from the user, so calling this throws rather than guessing a
      // reply that would silently steer the run.
      throw new IXRARIXException(Msg(nameof(AskQuestion)));
    }

    /// <summary>
    /// Unsupported.
    /// </summary>
    public int? AskMultipleChoice(string question, string[] options)
    {
      throw new IXRARIXException(Msg(nameof(AskMultipleChoice)));
    }

    /// <summary>
    /// Unsupported.
    /// </summary>
    public bool IsObjectVisible(BaseData dataItem)
    {
      // Visibility depends on a viewport, which does not exist here; callers must not reach this
      // during validation.
      throw new IXRARIXException(Msg(nameof(IsObjectVisible)));
    }

    /// <summary>
    /// Unsupported.
    /// </summary>
    private string Msg(string funcName)
    {
      return "Shouldn't call " + funcName + " during validation.";
    }

    /// <summary>
    /// Unsupported.
	/// </summary>
    public bool IsVisibleForDelete(BaseData dataItem)
    {
      throw new IXRARIXException(Msg(nameof(IsVisibleForDelete)));
    }
    #endregion
  }
}
