/*
 * Edits one piece of text in a modal window and hands it back through TextResult only when OK is
 * pressed with non-blank text.
 */
namespace IXRARIX.UI.Dialogs
{
	using IXRARIX.Core.Licensing;
	using System;
	using System.Windows;

	/// <summary>
	/// Interaction logic for AnnotationEditor.xaml
	/// </summary>
	public partial class AnnotationEditor
	{
		private String mTextResult;

		public AnnotationEditor(String text)
		{
			InitializeComponent();
			Owner = Application.Current.MainWindow;
			mText.Text = text;
			// Seeding the result with the input means a cancelled edit still reports the original
			// text.
			TextResult = text;
		}

		public string TextResult { get { return mTextResult; } private set { mTextResult = value; } }

		private void OnOK(object sender, RoutedEventArgs e)
		{
			// Empty or whitespace-only text keeps the dialog open and shows a warning instead.
			if (!String.IsNullOrWhiteSpace(mText.Text))
			{
				TextResult = mText.Text;
				this.DialogResult = true;
				this.Close();
			}
			else
			{
				MessageBox.Show("Some text is required...please.", Product.Information.Name, MessageBoxButton.OK,
					MessageBoxImage.Exclamation);
			}
		}

		private void OnCancel(object sender, RoutedEventArgs e)
		{
			this.Close();
		}
	}
}
