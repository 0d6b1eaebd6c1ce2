using System;
using System.Collections.Generic;

namespace IXRARIX.Core.TriangleNet.Log
{
    /// <summary>
    /// Defines the log level of a log item.
    /// </summary>
    public enum LogLevel
    {
        Info,
        Warning,
        Error
    }

    /// <summary>
    /// Represents a single log item.
    /// </summary>
    public interface ILogItem
    {
        DateTime Time { get; }
        /// <summary>
        /// Level lets a log filter items; Info carries detail beyond the short message.
        /// </summary>
        LogLevel Level { get; }
        string Message { get; }
        string Info { get; }

    }

    /// <summary>
    /// Logging interface.
    /// </summary>
    /// <typeparam name="T">Log item type.</typeparam>
    public interface ILog<T> where T : ILogItem
    {
        /// <summary>
        /// Info, Warning and Error are shortcuts that build and add an item at that level.
        /// </summary>
        void Add(T item);
        void Clear();
        void Info(string message);
        void Error(string message, string info);
        void Warning(string message, string info);
        IList<T> Data { get; }
        /// <summary>
        /// Minimum level this log records.
        /// </summary>
        LogLevel Level { get; }
    }
}
