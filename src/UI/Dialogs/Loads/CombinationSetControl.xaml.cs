/*
 * Code-behind for a user control whose constructor only loads its XAML-defined layout.
 */
using System.Windows;
using System.Windows.Controls;

namespace IXRARIX.UI.Dialogs.Loads
{
    public partial class CombinationSetControl : UserControl
    {
        public CombinationSetControl()
        {
            InitializeComponent();
        }
    }
}
