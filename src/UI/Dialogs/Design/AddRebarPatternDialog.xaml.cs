/*
 * Runs a modal dialog that edits a slab rebar set through an inspector and returns a new set only
 * once OK passes validation. The constructor puts a builder made from the initial set into a
 * SingleInspector. OK_Click checks inspector errors, then builds the result and checks its Error()
 * before closing. ShowDlg returns null on cancel.
 */
using IXRARIX.Core.Licensing;
using IXRARIX.Core.Utility;
using IXRARIX.Design.Plates.Concrete;
using IXRARIX.UI.Inspector;
using System;
using System.Linq;
using System.Windows;

namespace IXRARIX.UI.Dialogs.Design
{
    /// <summary>
    /// Interaction logic for AddRebarPatternDialog.xaml
    /// </summary>
    public partial class AddRebarPatternDialog : Window
    {
        // This dialog is always modal.
        public static SlabRebarSet ShowDlg( Window owner, SlabRebarSet initial )
        {
            AddRebarPatternDialog dlg = new AddRebarPatternDialog(owner, initial);
            // Only OK_Click sets DialogResult to true, so Cancel or closing the window returns
            // null.
            if (dlg.ShowDialog() != true) return null;

            return dlg.GetResult;
        }

        private AddRebarPatternDialog( Window owner, SlabRebarSet initial )
        {
            InitializeComponent();
            Owner = owner;

            // initial must not be null; the result is later built from this builder.
            mInspector.Inspector = new SingleInspector( initial.ToBuilder() );
            mInspector.NameWidth = 150;
        }

        /// <summary>
        /// Yields null if the inspected object is not a SlabRebarSetBuilder.
        /// </summary>
        private SlabRebarSet GetResult => ((SingleInspector)mInspector.Inspector).Single is SlabRebarSetBuilder b ? b.ToImmutable() : null;

        private void OK_Click( object sender, RoutedEventArgs e )
        {
            if ( mInspector.Inspector.ErrorList().Any() )
            {
                MessageBoxLink.ShowWarning("Please resolve input errors or select Cancel to exit the dialog.", Product.Information.Name);
                return;
            }

            SlabRebarSet immSlab = GetResult;

            if(immSlab == null )
            {
                MessageBoxLink.ShowWarning("Unable to create Rebar Pattern.", Product.Information.Name);
                return;
            }
            
            // A non-null Error() message keeps the dialog open.
            if ( immSlab.Error() is string msg )
            {
                MessageBoxLink.ShowWarning( msg, Product.Information.Name );
                return;
            }

            DialogResult = true;
        }

        private void Cancel_Click( object sender, RoutedEventArgs e ) => DialogResult = false;
    }
}
