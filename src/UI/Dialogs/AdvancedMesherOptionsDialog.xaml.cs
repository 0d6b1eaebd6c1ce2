/*
 * Shows a modal dialog that edits mesher options through an inspector bound to a UIMesherOptions
 * wrapper, and returns the edited options or null when the user cancels or closes the window.
 * Pressing OK validates the result first. A non-null message from IsValid is shown to the user and
 * the dialog stays open.
 */
using System.Windows;
using System.Windows.Controls;
using IXRARIX.Core.Licensing;
using IXRARIX.Core.Mesher;
using IXRARIX.UI.Inspector;

namespace IXRARIX.UI.Dialogs;
/// <summary>
/// Interaction logic for AdvancedMesherOptionsDialog.xaml
/// </summary>
public partial class AdvancedMesherOptionsDialog 
{
    private readonly UIMesherOptions mMesherOptions;

    /// <summary>
    /// Returns null unless ShowDialog reports true, and only OKClick sets that, after the options
    /// pass validation.
    /// </summary>
    public static MesherOptions SetMesherOptions(MesherOptions mesherOptions)
    {
        var dlg = new AdvancedMesherOptionsDialog(mesherOptions);
        var res = dlg.ShowDialog();
        if (res != true)
            return null;
        return dlg.GetResult();
    }

    private AdvancedMesherOptionsDialog(MesherOptions mesherOptions)
    {
        mMesherOptions = new UIMesherOptions(mesherOptions);
        Owner = Application.Current.MainWindow;
        DataContext = this;
        InitializeComponent();
        // The inspector is built after InitializeComponent because mInspector only exists once the
        // XAML has been loaded.
        mInspector.Inspector = new SingleInspector(mMesherOptions);
    }

    /// <summary>
    /// Gets the result of the meshing dialog.
    /// </summary>
    /// <returns>
    /// The result.
    /// </returns>
    MesherOptions GetResult()
    {
        return mMesherOptions.GetResult();
    }

    private void OKClick(object sender, RoutedEventArgs e)
    {
        // IsValid returns null for valid options; otherwise its text describes the problem.
        string vm = GetResult().IsValid();
        if (vm == null)
            DialogResult = true;
        else
            MessageBox.Show(vm, Product.Information.Name, MessageBoxButton.OK, MessageBoxImage.Information);
    }

    private void CancelClick(object sender, RoutedEventArgs e)
    {
        DialogResult = false;
    }
}
