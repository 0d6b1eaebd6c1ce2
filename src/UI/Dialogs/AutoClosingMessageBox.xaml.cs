/*
 * Shows a modal message window with an error or warning icon that counts down once a second and
 * closes itself when the count runs out, unless the user presses OK first. The countdown runs on a
 * DispatcherTimer on the application dispatcher, started in the constructor before the window is
 * shown. Each tick raises PropertyChanged for CountdownText so the bound text follows
 * mSecondsRemaining.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Threading;

namespace IXRARIX.UI.Dialogs;

public partial class AutoClosingMessageBox : INotifyPropertyChanged
{
    /// <summary>
    /// Seconds left before the window closes, lowered by one on each timer tick.
    /// </summary>
    private int mSecondsRemaining;
    private readonly DispatcherTimer mTimer;
    private readonly string _message;
    private readonly string _image;

    private AutoClosingMessageBox(string message, string title, bool isError, int secondsToClose)
    {
        mSecondsRemaining = secondsToClose;
        mTimer = new DispatcherTimer(new TimeSpan(0, 0, 1), DispatcherPriority.Normal, Timer_Tick, Application.Current.Dispatcher);
        mTimer.Start();
        DataContext = this;
        Owner = Application.Current.MainWindow;
        Title = title;
        _message = message;
        // The pack URIs point at resources of the ConcreteBending assembly, and isError selects
        // which icon is shown.
        _image = isError ? "pack://application:,,,/ConcreteBending;component/Utilities/Images/Error_32x32_72.png" : "pack://application:,,,/ConcreteBending;component/Utilities/Images/Warning_32x32_72.png";
        InitializeComponent();
    }

    private void Timer_Tick(object sender, EventArgs e)
    {
        // Update countdown text
        OnPropertyChanged(nameof(CountdownText));

        // The test reads the value before the decrement. With secondsToClose 3, the ticks see 3,
        // 2, 1 and 0 and close on the fourth tick, leaving mSecondsRemaining at -1.
        if (mSecondsRemaining-- <= 0)
        {
            mTimer.Stop();  // Stop the timer
            Close();        // Close the window when seconds reach 0
        }
        
        // Update countdown text
        OnPropertyChanged(nameof(CountdownText));
    }

    public string Message => _message;
    public string CountdownText => $"Closing in {mSecondsRemaining} seconds...";
    public string ImageSource => _image;

    /// <summary>
    /// This method will create and display an error message window.
    /// </summary>
    /// <param name="message">Body of the information message</param>
    /// <param name="title">Title of the information message</param>
    /// <param name="secondsToClose">How many seconds are left before the window closes automatically</param>
    public static void ShowError(string message, string title, int secondsToClose = 20)
    {
        var win = new AutoClosingMessageBox(message, title, true, secondsToClose);

        // ShowDialog returns true only when OK_Click has set DialogResult; a close by the timer
        // leaves it false.
        var good = win.ShowDialog();
        if (good != true)
            win.Close();
    }

    /// <summary>
    /// Same as ShowError, except that it uses the warning icon.
    /// </summary>
    public static void ShowWarning(string message, string title, int secondsToClose = 20)
    {
        var win = new AutoClosingMessageBox(message, title, false, secondsToClose);

        var good = win.ShowDialog();
        if (good != true)
            win.Close();
    }
    
    private void OK_Click(object sender, RoutedEventArgs e)
    {
        DialogResult = true;
    }

    public event PropertyChangedEventHandler PropertyChanged;
    private void OnPropertyChanged(string propertyName)
    {
        // Copying the delegate to a local means the null check and the call use the same handler
        // list.
        var handler = PropertyChanged;
        handler?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }
}
