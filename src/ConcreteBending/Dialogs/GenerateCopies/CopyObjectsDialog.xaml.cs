/*
 * Shows a modal dialog that gathers copy settings through a property inspector bound to one
 * CopyInformation object. The constructor builds that object from the caller's selected objects
 * and loads, plus the open project's load points, beams, supports, areas, service cases and named
 * points. OK closes the dialog only once IsValid reports no problem, and callers read CopyData
 * afterwards.
 */
using System.Collections.Generic;
using System.Windows;
using IXRARIX.ConcreteBending.Data;
using IXRARIX.ConcreteBending.Data.Structure;
using IXRARIX.ConcreteBending.Data.Loads;
using static IXRARIX.ConcreteBending.Management.CB;
using IXRARIX.UI.Graphics;
using IXRARIX.UI.Inspector;

namespace IXRARIX.ConcreteBending.Dialogs.GenerateCopies
   {
   /// <summary>
   /// Interaction logic for CopyObjectsDialog.xaml
   /// </summary>
   public partial class CopyObjectsDialog : Window
      {
      private CopyInformation mCopyData;

      public CopyObjectsDialog ( IGenerateCopiesControl control, IEnumerable<StructureObject> model, IEnumerable<Load> loads, bool loadsToObjects )
         {
         // The DataContext is set before InitializeComponent, so bindings in the markup resolve
         // against this window as they are created.
         this.DataContext = this;
         InitializeComponent ();

         this.mCopyData = new CopyInformation ( control, model, loads,
                                             Controller.Project.LoadPoints, Controller.Project.Beams, Controller.Project.LineSupports,
                                             Controller.Project.PointSupports, Controller.Project.Areas, Controller.Project.ServiceCases,
                                             Controller.Project.GetNamedPoints (),
                                             loadsToObjects );
         this.mInspector.Inspector = new SingleInspector ( this.mCopyData );
         }

      public CopyInformation CopyData
         {
         get { return this.mCopyData; }
         }

      private void OnOK ( object sender, RoutedEventArgs e )
         {
         // IsValid returns null when the settings are acceptable and a message otherwise; on a
         // message the dialog stays open so the user can correct the inspector values.
         string validated = this.mCopyData.IsValid ();
         if (validated != null)
            {
            MessageBox.Show ( validated, IXRARIX.Data.Management.Controller<Project, Change>.ProductName, MessageBoxButton.OK, MessageBoxImage.Warning );
            return;
            }

         this.DialogResult = true;
         this.Close ();
         }

      private void OnCancel ( object sender, RoutedEventArgs e )
         {
         this.DialogResult = false;
         this.Close ();
         }
      }
   }
