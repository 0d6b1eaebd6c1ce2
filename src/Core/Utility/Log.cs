namespace IXRARIX.Core.Utility
{
    using System;
    using System.Threading;
    using System.Text;

    /// <summary>
    /// Global static error logging class that manages global error logger and log viewers
    /// </summary>
    public static class Log
    {
        /// <summary>
        /// Level of logging based on severity of error
        /// </summary>
        public enum Level
        {
            /// <summary>
            /// Levels are ordered by how much they let through; IsEnabled compares their integer
            /// values, so the order of these members must not change.
            /// </summary>
            None,             //  0: Don't log anything
            ErrorOnly,        //  1: Log errors only
            WarningAndError,  //  2: Log warnings and errors
            AllInformation,   //  3: Log informational messages, warnings and errors
        }

        /// <summary>
        /// Type of logging message
        /// </summary>
        public enum Type
        {
            Info,
            Warning,
            Error,
        }

        /// <summary>
        /// Defaults to logging everything until SetLevel is called.
        /// </summary>
        private static Level smLevel = Level.AllInformation;
        private static StringBuilder smLogBuilder = new StringBuilder();

        /// <summary>
        /// Object locked to allow for thread-safe logging
        /// </summary>
        private static readonly object smThreadGate = new object();

        /// <summary>
        /// Starts as a no-op so Write can call it without a null check; passing null to
        /// SetBroadcaster would make every enabled Write throw.
        /// </summary>
        static Action smBroadcastUpdate = () => {};

        /// <summary>
        /// Sets the level.
        /// </summary>
        /// <param name="enableLevel">The enable level.</param>
        public static void SetLevel(Level enableLevel)
        {
            // Changing the level also discards everything logged so far.
            lock (smThreadGate)
            {
                smLevel = enableLevel;
                smLogBuilder.Clear();
            }
        }

        /// <summary>
        /// Sets the broadcaster.
        /// </summary>
        /// <param name="caster">The caster.</param>
        public static void SetBroadcaster(Action caster)
        {
            smBroadcastUpdate = caster;
        }

        /// <summary>
        /// Information the specified message.
        /// </summary>
        /// <param name="message">The message.</param>
        public static void Information(string message)
        {
            Write(Type.Info, message);
        }

        /// <summary>
        /// Information the specified format.
        /// </summary>
        /// <param name="format">The format.</param>
        /// <param name="args">The arguments.</param>
        public static void Information(string format, params object[] args)
        {
            // A format string with no matching arguments, or with literal braces, throws
            // FormatException from string.Format before anything is logged.
            Information(string.Format(format, args));
        }

        /// <summary>
        /// Warnings the specified message.
        /// </summary>
        /// <param name="message">The message.</param>
        public static void Warning(string message)
        {
            Write(Type.Warning, message);
        }

        /// <summary>
        /// Errors the specified format.
        /// </summary>
        /// <param name="format">The format.</param>
        /// <param name="args">The arguments.</param>
        public static void Error(string format, params object[] args)
        {
            Error(string.Format(format, args));
        }

        /// <summary>
        /// Errors the specified message.
        /// </summary>
        /// <param name="message">The message.</param>
        public static void Error(string message)
        {
            Write(Type.Error, message);
        }

        /// <summary>
        /// Gets the log.
        /// </summary>
        /// <returns></returns>
        public static string GetLog()
        {
            lock (smThreadGate)
            {
                return smLogBuilder.ToString();
            }
        }

        /// <summary>
        /// Clears the log.
        /// </summary>
        public static void ClearLog()
        {
            lock (smThreadGate)
            {
                smLogBuilder.Clear();
            }
        }

        /// <summary>
        /// Determines whether the specified message type is enabled.
        /// </summary>
        /// <param name="messageType">Type of the message.</param>
        /// <returns></returns>
        private static bool IsEnabled(Type messageType)
        {
            switch (messageType)
            {
                case Type.Info:
                    // Info is the only type that needs the highest level; warnings need
                    // WarningAndError or above, errors anything above None.
                    if (Level.AllInformation == smLevel)
                    {
                        return true;
                    }
                    break;
                case Type.Warning:
                    if ((int)smLevel >= (int)Level.WarningAndError)
                    {
                        return true;
                    }
                    break;
                case Type.Error:
                    if ((int)smLevel >= (int)Level.ErrorOnly)
                    {
                        return true;
                    }
                    break;
            }

            return false;
        }

        /// <summary>
        /// Writes the specified message type.
        /// </summary>
        /// <param name="messageType">Type of the message represents the importance of the message, it is not output but indicates if a message should be output.</param>
        /// <param name="message">The message.</param>
        public static void Write(Type messageType, string message)
        {
            Debugging.AssertObject(message, "message");

            if (IsEnabled(messageType))
            {
                string prefix = "";
                // Info messages carry no prefix; for example a warning is written as "WARNING:
                // text".
                if (Type.Info != messageType)
                {
                    prefix = messageType.ToString().ToUpper() + ": ";
                }

                // The level check runs outside the lock, so a message racing with SetLevel may be
                // judged against the old level.
                lock (smThreadGate)
                {
                    // Named threads get their name appended in brackets, e.g. "ERROR: failed
                    // (Worker)".
                    if (null != Thread.CurrentThread.Name)
                    {
                        // Each entry starts with a line break, so the log text begins with an
                        // empty line.
                        smLogBuilder.AppendFormat("\r\n{0}{1} ({2})", prefix, message, Thread.CurrentThread.Name);
                    }
                    else
                    {
                        smLogBuilder.AppendFormat("\r\n{0}{1}", prefix, message);
                    }
                    // The broadcaster runs while the lock is held; if it calls back into a method
                    // that locks this gate from another thread, the two can deadlock.
                    smBroadcastUpdate();
                }
            }
        }
    }
}
