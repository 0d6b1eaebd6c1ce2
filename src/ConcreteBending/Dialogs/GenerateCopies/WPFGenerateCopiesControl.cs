/*
 * Provides the WPF side of IGenerateCopiesControl. It opens the copy dialog owned by a given
 * window, shows a plain message when there is nothing to copy, exposes the load case supplied at
 * construction, and opens a multiple-selection list dialog for picking items. A busy callback is
 * switched off while the modal copy dialog is up and switched back on afterwards.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using IXRARIX.ConcreteBending.Data;
using IXRARIX.ConcreteBending.Data.Structure;
using IXRARIX.ConcreteBending.Data.Loads;

namespace IXRARIX.ConcreteBending.Dialogs.GenerateCopies
   {
   public class WPFGenerateCopiesControl : IGenerateCopiesControl
      {
      Window mOwner;
      Action<bool> mBroadcastBusy;
      LoadCase mActiveCase;

      public WPFGenerateCopiesControl ( Window owner, Action<bool> broadcastBusy, LoadCase activeCase )
         {
         this.mOwner = owner;
         this.mBroadcastBusy = broadcastBusy;
         this.mActiveCase = activeCase;

         if (this.mBroadcastBusy == null)
            this.mBroadcastBusy = (x) => { };   // Did this as a shortcut instead of checking for null every time we call this
         }

      public CopyInformation CollectCopyInformation ( IEnumerable<StructureObject> model, IEnumerable<Load> loads, bool loadsToOtherObjects )
         {
         CopyObjectsDialog dlg = new CopyObjectsDialog ( this, model, loads, loadsToOtherObjects );
         dlg.Owner = this.mOwner;

         // Busy is reported false while the user works in the modal dialog and true again once it
         // closes.
         this.mBroadcastBusy ( false );
         bool? results = dlg.ShowDialog ();
         this.mBroadcastBusy ( true );

         // ShowDialog gives false or null when the dialog is cancelled or closed without OK; both
         // return null here, so a null result means nothing is to be copied.
         if (results != true)
            return null;

         return dlg.CopyData;
         }

      public void ReportNothingToCopy ()
         {
         MessageBox.Show ( "Please select something to copy." );
         }

      public LoadCase ActiveLoadCase
         {
         get { return this.mActiveCase; }
         }

      public bool UserSelect ( System.Collections.Generic.IReadOnlyList<object> fullList, System.Collections.Generic.List<string> selectionList, string listName )
         {
         MultipleSelectionListDialog dlg = new MultipleSelectionListDialog ( this.mOwner, fullList, selectionList, listName );
         return dlg.ShowDialog ().Value;
         }
      }
   }
