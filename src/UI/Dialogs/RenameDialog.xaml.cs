/*
 * Edits a RenameData built from typeOptions through an inspector attached once the window has
 * loaded. OK closes with true only when validation passes, and the caller then reads the result
 * through Data.
 */
namespace IXRARIX.UI.Dialogs
{
	using IXRARIX.Core.Licensing;
	using IXRARIX.Data.Management;
	using IXRARIX.UI.Inspector;
	using IXRARIX.UI.Utilities;
	using System.Collections.Generic;
	using System.Windows;

	/// <summary>
	/// Interaction logic for RenameDialog.xaml
	/// </summary>
	public partial class RenameDialog
	{
		private RenameData mRenameData;

		public RenameDialog(Window owner, IEnumerable<string> typeOptions)
		{
			this.DataContext = this;
			Owner = owner;
			// The data object exists before Loaded fires, so OnLoaded can hand it to the
			// inspector.
			mRenameData = new RenameData(typeOptions);
			InitializeComponent();
		}

		private void OnLoaded(object sender, RoutedEventArgs e)
		{
			// The inspector is attached at Loaded, after the XAML has created mInspector.
			mInspector.Inspector = new SingleInspector(mRenameData);
		}

		private void OnOK(object sender, RoutedEventArgs e)
		{
			// IsValid returns null for valid data or an error message otherwise, and that message
			// keeps the dialog open.
			string errorMessage = mRenameData.IsValid();
			if (errorMessage != null)
			{
				MessageBox.Show(errorMessage, Product.Information.Name, MessageBoxButton.OK,
					MessageBoxImage.Exclamation);
			}
			else
			{
				this.DialogResult = true;
				this.Close();
			}
		}

		private void OnCancel(object sender, RoutedEventArgs e)
		{
			// Setting DialogResult to false on a modal window already closes it, so the Close call
			// that follows adds nothing for a modal dialog.
			this.DialogResult = false;
			this.Close();
		}

		public RenameData Data => mRenameData;
	}
}
