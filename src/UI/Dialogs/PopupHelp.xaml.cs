/*
 * Shows a given title and help text in a window owned by the caller's window.
 */
namespace IXRARIX.UI.Dialogs
{
	using System.Windows;

	/// <summary>
	/// Interaction logic for PopupHelp.xaml
	/// </summary>
	public partial class PopupHelp : Window
	{
		public PopupHelp(Window owner, string title, string text)
		{
			InitializeComponent();
			Owner = owner;
			MyTitle.Content = title;
			mText.Text = text;
		}
	}
}
