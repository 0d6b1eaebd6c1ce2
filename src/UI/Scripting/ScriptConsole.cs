using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using IXRARIX.Data.Management;

namespace IXRARIX.UI.Scripting
{
	/// <summary>
	/// The script console: a command typed into the input line is evaluated by the script, and
	/// the command and its result are written to the output. Its owner quits the script when it
	/// drops the console; hiding or unloading the console (a tab switch) leaves a command running.
	/// </summary>
	public class ScriptConsole : UserControl
	{
		private readonly IScript mScript;
		private readonly TextBox mOutput;
		private readonly TextBox mInput;
		private bool mRunning;

		public ScriptConsole(IScript script)
		{
			mScript = script;

			mOutput = new TextBox
			{
				IsReadOnly = true,
				TextWrapping = TextWrapping.Wrap,
				VerticalScrollBarVisibility = ScrollBarVisibility.Auto,
				FontFamily = new FontFamily("Consolas"),
				BorderThickness = new Thickness(0)
			};
			mInput = new TextBox { FontFamily = new FontFamily("Consolas"), AcceptsReturn = false };
			mInput.PreviewKeyDown += OnInputKeyDown;

			var dock = new DockPanel();
			DockPanel.SetDock(mInput, Dock.Bottom);
			dock.Children.Add(mInput);
			dock.Children.Add(mOutput);
			Content = dock;

			Append("Type Help() for a command line overview.");
		}

		public void OnChange(IChange change)
		{
			mScript.OnChange(change);
		}

		public void OnError()
		{
			mScript.OnError();
		}

		public void Quit()
		{
			mScript.Quit();
		}

		private async void OnInputKeyDown(object sender, KeyEventArgs e)
		{
			if (e.Key != Key.Enter)
				return;
			e.Handled = true;
			if (mRunning || string.IsNullOrWhiteSpace(mInput.Text))
				return;

			string command = mInput.Text;
			mInput.Clear();
			Append("> " + command);
			mRunning = true;
			try
			{
				string result = await mScript.Evaluate(command);
				if (result != null)
					Append(result);
			}
			finally
			{
				mRunning = false;
			}
		}

		private void Append(string text)
		{
			mOutput.AppendText(text + Environment.NewLine);
			mOutput.ScrollToEnd();
		}
	}
}
