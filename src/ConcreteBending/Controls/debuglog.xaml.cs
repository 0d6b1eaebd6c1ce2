/*
 * Shows the global log in an always-on-top window at the lower right of the primary screen,
 * colouring each line by its level. The constructor turns on all log levels and registers
 * LogMessageUpdated as the broadcaster, so each new message raises PropertyChanged for DisplayLog
 * and the binding reads the whole log again.
 */
using IXRARIX.ConcreteBending.Management;
using IXRARIX.Core.Utility;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Media;

namespace IXRARIX.ConcreteBending.Controls
{
    public partial class DebugLog : Window, System.ComponentModel.INotifyPropertyChanged
    {
        private void OnPropertyChanged(String propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
            }
        }
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        public DebugLog()
        {
            InitializeComponent();

            this.Topmost = true;
            // Sets the window 50 units above the bottom of the primary screen and flush with its
            // right edge, using the window's own Height and Width.
            Top = SystemParameters.PrimaryScreenHeight - this.Height - 50;
            Left = SystemParameters.PrimaryScreenWidth - this.Width;

            this.DataContext = this;

            Log.SetLevel(Log.Level.AllInformation);
            Log.SetBroadcaster(LogMessageUpdated);
        }

        public List<Run> DisplayLog
        {
            get
            {
                // Each carriage return starts a new line; the linefeed of a CRLF pair stays at the
                // start of the next piece and is removed below.
                var messages = Log.GetLog().Split(new char[]{'\r'});
                var displayLog = new List<Run>();

                foreach (var message in messages)
                {
                    var run = new Run(message.Replace("\n", ""));
                    var color = Colors.Black;
                    // A line containing "Error:" is dark red, one containing "Warning:" dark
                    // orange, and any other line black.
                    if (message.Contains("Error:"))
                    {
                        color = Colors.DarkRed;
                    }
                    else if (message.Contains("Warning:"))
                    {
                        color = Colors.DarkOrange;
                    }
                    run.Foreground = new SolidColorBrush(color);
                    displayLog.Add(run);
                }
                scrollViewer.ScrollToEnd();

                return displayLog;
            }
        }

        void LogMessageUpdated()
        {
            OnPropertyChanged("DisplayLog");
        }
    }
}
