using System;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;

namespace IXRARIX.UI.Validation
{
	/// <summary>
	/// The window of a validation run: it runs the script of each project in the test folder,
	/// lists what passed and what failed, and at the end writes the report. Closing it ends the program.
	/// </summary>
	public class ValidationWindow : Window
	{
		private readonly ObservableCollection<string> mResults = new ObservableCollection<string>();
		private readonly TextBlock mStatus;
		private readonly ProgressBar mProgress;

		public ValidationWindow(string productName)
		{
			Title = productName + " Validation";
			Width = 800;
			Height = 600;
			WindowStartupLocation = WindowStartupLocation.CenterScreen;

			mStatus = new TextBlock { Margin = new Thickness(6) };
			mProgress = new ProgressBar { Height = 16, Margin = new Thickness(6, 0, 6, 6) };

			var list = new ListBox { ItemsSource = mResults, Margin = new Thickness(6, 0, 6, 0) };

			var dock = new DockPanel();
			DockPanel.SetDock(mStatus, Dock.Top);
			DockPanel.SetDock(mProgress, Dock.Top);
			dock.Children.Add(mStatus);
			dock.Children.Add(mProgress);
			dock.Children.Add(list);
			Content = dock;

			Closed += (s, e) => Application.Current?.Shutdown();
		}

		/// <summary>
		/// Runs the validation script of every project file in the test folder, one after another.
		/// </summary>
		public async Task ValidateAll()
		{
			var files = Validator.Process.GetProjectFiles();
			mProgress.Maximum = Math.Max(1, files.Count);
			int failed = 0;
			for (int i = 0; i < files.Count; i++)
			{
				mStatus.Text = $"Validating {i + 1} of {files.Count}: {files[i].Name}";
				string error = await Validator.Process.RunValidationScript(files[i]);
				if (error == null)
				{
					mResults.Add("Passed: " + files[i].FullName);
				}
				else
				{
					failed++;
					mResults.Add("FAILED: " + files[i].FullName);
					foreach (string line in error.Split('\n'))
						mResults.Add("    " + line);
				}
				mProgress.Value = i + 1;
			}
			mStatus.Text = $"{files.Count} projects validated, {failed} failed.";
		}

		public void SetFinalRunTime(TimeSpan runTime)
		{
			mStatus.Text += $" Run time {runTime:hh\\:mm\\:ss}.";
			Validator.Process.CreateReport(Validator.Process.DefaultReportLocation);
			mResults.Add("Report written to " + Validator.Process.DefaultReportLocation);
		}
	}
}
