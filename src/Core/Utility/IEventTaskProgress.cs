/*
 * Progress source for a named task. Its state, message and percent can be polled. Start, close,
 * progress and log-message events tell subscribers how the work is going.
 */
using System;

namespace IXRARIX.Core.Utility
{
    public interface IEventTaskProgress
    {
        string TaskName { get; }
        string CurrentTask { get; }
        bool IsOpen { get; }
        string ProgressMessage { get; }
        int ProgressPercent { get; }
        bool Cycle { get; }
        event EventHandler StartEvent;
        event EventHandler CloseEvent;
        event EventHandler<ProgressEventArgs> ProgressEvent;
        event EventHandler<string> LogMessageEvent;

    }

    
}
