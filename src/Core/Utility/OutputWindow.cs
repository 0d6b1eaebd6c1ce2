namespace IXRARIX.Core.Utility
{
  using System;
  using System.Runtime.InteropServices;
  using System.Text;

  /// <summary>
  /// Allows runtime output windows to be generated for console storage and use
  /// </summary>
  public class OutputWindow
  {
    private IntPtr mOutHandle;
    private IntPtr mIn;

    private uint mNumberWritten;

    /// <summary>
    /// Opens a console window and gets its output handle
    /// </summary>
    public OutputWindow()
    {
      // A WPF process has no console, so one is allocated; this fails if the process already has
      // one.
      AllocConsole();
      // -11 is STD_OUTPUT_HANDLE, so text goes to the newly opened console.
      this.mOutHandle = GetStdHandle(-11);
      // Zero is passed as lpReserved, which has to be null.
      this.mIn = 0;
    }

    [DllImport("Kernel32.dll")]
    private static extern bool AllocConsole();

    [DllImport("Kernel32.dll", SetLastError = true)]
    static extern IntPtr GetStdHandle(int nStdHandle);

    [DllImport("Kernel32.dll")]
    private static extern bool WriteConsole(IntPtr hConsoleOutput, string lpBuffer, uint nNumberOfCharsToWrite, out uint lpNumberOfCharsWritten, IntPtr lpReserved);

    [DllImport("Kernel32.dll")]
    private static extern bool ReadConsole(IntPtr hConsoleInput, [Out] StringBuilder lpBuffer, uint nNumberOfCharsToRead, out uint lpNumberOfCharsRead, IntPtr lpReserved);

    [DllImport("Kernel32.dll", ExactSpelling = true, SetLastError = true)]
    static extern bool FreeConsole();

    /// <summary>
    /// Writes a line to the current console window
    /// </summary>
    /// <param name="text">text to write</param>
    public void WriteLine(string text)
    {
      Write(text);
      // The character count equals the string length because the default character set is used.
      var s = (uint)Environment.NewLine.Length;
      WriteConsole(this.mOutHandle, Environment.NewLine, s, out this.mNumberWritten, this.mIn);
    }

    /// <summary>
    /// Writes a string to the current console window
    /// </summary>
    /// <param name="text">text to write</param>
    public void Write(string text)
    {
      // A null text throws here before anything is written.
      var s = (uint)text.Length;
      WriteConsole(this.mOutHandle, text, s, out this.mNumberWritten, this.mIn);
    }
  }
}
