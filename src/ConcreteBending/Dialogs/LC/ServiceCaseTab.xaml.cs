/*
 * Lists the project's service cases in a data grid and lets the user create, edit, delete and
 * pattern them. The Cases collection is refilled from Controller.Project.ServiceCases after each
 * change, hiding empty internal cases unless Show Empty is checked. The grid selection decides
 * which buttons are enabled: delete and modify act on user-defined cases, and pattern creation
 * acts on a single internal case. The constructor does not fill the list, so Setup has to run
 * before cases appear.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using IXRARIX.ConcreteBending.Data;
using IXRARIX.ConcreteBending.Data.Loads;
using IXRARIX.ConcreteBending.Data.Structure;
using static IXRARIX.ConcreteBending.Filters.ModelFilter;
using IXRARIX.ConcreteBending.Graphics;
using static IXRARIX.ConcreteBending.Management.CB;
using IXRARIX.Core.Utility;
using IXRARIX.Data.Load;
using IXRARIX.UI.Graphics;

namespace IXRARIX.ConcreteBending.Dialogs.LC
   {
   /// <summary>
   /// Interaction logic for ServiceCaseTab.xaml
   /// </summary>
   public partial class ServiceCaseTab : UserControl
      {
      public ObservableCollection<IServiceCase> Cases { get; private set; }

      public ServiceCaseTab ()
         {
         InitializeComponent ();

         this.Cases = new ObservableCollection<IServiceCase> ();
         this.ServiceCaseDataGrid.ItemsSource = this.Cases;

         // Nothing is selected at start, so every selection-dependent control begins disabled; the
         // pattern count defaults to 3.
         this.IncludeInAnalysis.IsChecked = false;
         this.IncludeInAnalysis.IsEnabled = false;
         this.ShowEmpty.IsChecked = false;
         this.ShowEmpty.IsEnabled = true;
         this.Delete.IsEnabled = false;
         this.Modify.IsEnabled = false;
         this.CreatePatternCases.IsEnabled = false;
         this.PatternCount.Text = "3";
         this.PatternCount.IsEnabled = false;
         }

      public void Setup ()
         {
         UpdateCaseList ();
         }

      private void ServiceCaseGrid_SelectionChanged ( object sender, SelectionChangedEventArgs e )
         {
         this.IncludeInAnalysis.IsChecked = false;
         this.IncludeInAnalysis.IsEnabled = false;
         if (this.ServiceCaseDataGrid.SelectedItems.Count > 0)
            {
            this.IncludeInAnalysis.IsEnabled = true;
            // IsChecked receives true when all selected cases are included, false when none are,
            // and null for a mix.
            this.IncludeInAnalysis.IsChecked = GetIncludeInAnalysis ();

            e.Handled = true;
            }
         this.Delete.IsEnabled = CanDelete;
         this.Modify.IsEnabled = CanModify;
         this.CreatePatternCases.IsEnabled = CanCreatePatterns;
         this.PatternCount.IsEnabled = CanCreatePatterns;
         }

      private void IncludeInAnalysis_Click ( object sender, RoutedEventArgs e )
         {
         // A null (mixed) state is turned into false, so ModifyServiceCases always gets a definite
         // true or false.
         this.IncludeInAnalysis.IsChecked = this.IncludeInAnalysis.IsChecked.GetValueOrDefault ();
         List<ServiceCase> serviceCases = GetSelectedCases ().ToList ();
         if (serviceCases.Any ())
            {
            Controller.ModifyServiceCases ( serviceCases, this.IncludeInAnalysis.IsChecked.Value );

            // The selection is captured before UpdateCaseList clears and refills Cases, which
            // drops the grid selection. It is re-added afterwards so the same rows stay selected.
            List<ServiceCase> selected = GetSelectedCases ().ToList ();
            UpdateCaseList ();
            foreach (ServiceCase sc in selected)
               this.ServiceCaseDataGrid.SelectedItems.Add ( sc );
            }
         }

      public bool CanDelete
         {
         get
            {
            return GetSelectedUserDefinedCases ().Any ();
            }
         }

      public bool CanModify
         {
         get
            {
            // Modify needs exactly one selected user-defined case; a selection that also holds an
            // internal case disables it, even when one user-defined case is present.
            return (!GetSelectedInternalCases ().Any () &&
                GetSelectedUserDefinedCases ().Count () == 1);
            }
         }

      public bool CanCreatePatterns
         {
         get
            {
            // Patterns are derived from one internal case only; user-defined cases and multiple
            // selections give false.
            if (ServiceCaseDataGrid.SelectedItems.Count != 1)
               return false;
            if (((ServiceCase)ServiceCaseDataGrid.SelectedItems [0]).IsUserDefined)
               return false;

            return true;
            }
         }

      private void UpdateCaseList ()
         {
         if (Controller.IsProjectOpen == false)
            return;

         this.Cases.Clear ();
         foreach (ServiceCase sc in Controller.Project.ServiceCases)
            {
            // A case is listed when Show Empty is checked, when it is not empty, or when it is
            // user-defined, so user-defined cases appear even while empty.
            if (this.ShowEmpty.IsChecked.Value || !sc.IsEmpty || sc.IsUserDefined)
               this.Cases.Add ( sc );
            }
         }

      private void ShowEmpty_Click ( object sender, RoutedEventArgs e )
         {
         UpdateCaseList ();
         }

      private void CreateServiceCase_Click ( object sender, RoutedEventArgs e )
         {
         // The new case gets the next free case name and Live_Loads as its source before the
         // dialog lets the user edit it; the list is refreshed only when the dialog returns true.
         ServiceCaseDialog dlg = new ServiceCaseDialog ( new ServiceCase ( Controller.Project.NextCaseName<ServiceCase> (),
                                                                           LoadSource.Live_Loads,
                                                                           false,
                                                                           true, true ), Window.GetWindow ( this ) );
         bool? result = dlg.ShowDialog ();
         if (result.HasValue && result.Value)
            {
            UpdateCaseList ();
            // In the model view the filter is switched to the new case, so it becomes the case
            // displayed.
            if (BaseGraphics.ActiveViewType == GraphicMode.Model)
               {
               Filter.VisibleServiceCase = dlg.CreatedCase;
               }
            }
         }

      private void Modify_Click ( object sender, RoutedEventArgs e )
         {
         if (CanModify == false)
            return;

         object selectedItem = this.ServiceCaseDataGrid.SelectedItems [ 0 ];
         if (selectedItem is ServiceCase)
            {
            ServiceCaseDialog dlg = new ServiceCaseDialog ( (ServiceCase)selectedItem, Window.GetWindow ( this ) );
            dlg.ShowDialog ();
            UpdateCaseList ();
            }
         }

      private void Delete_Click ( object sender, RoutedEventArgs e )
         {
         DeleteSelectedCases ();
         }

      private void OnKeyDown ( object sender, KeyEventArgs e )
         {
         if (e.Key == Key.Delete)
            DeleteSelectedCases ();
         }

      private void DeleteSelectedCases ()
         {
         // Only user-defined cases are removed; internal cases in the selection are left in place.
         List<ServiceCase> serviceCases = GetSelectedUserDefinedCases ().ToList ();
         if (serviceCases.Any ())
            {
            Controller.RemoveServiceCases ( serviceCases );
            UpdateCaseList ();
            }
         }

      private void ServiceCaseDataGrid_MouseUp ( object sender, MouseButtonEventArgs args )
         {
         DependencyObject source = args.OriginalSource as DependencyObject;

         // A mouse-up whose source is the grid's ScrollViewer, rather than a row element, clears
         // the selection.
         if (source is ScrollViewer)
            this.ServiceCaseDataGrid.UnselectAll ();
         }

      private void ServiceCaseDataGrid_MouseDoubleClick ( object sender, MouseButtonEventArgs e )
         {
         if (CanModify)
            Modify_Click ( sender, e );
         }

      private void CreatePatternCases_Click ( object sender, RoutedEventArgs e )
         {
         if (CanCreatePatterns == false)
            return;

         int patternCount = 0;
         // The count must parse as an integer from 1 to 100; anything else shows the warning below
         // and creates nothing.
         if (Int32.TryParse ( PatternCount.Text, out patternCount ) && patternCount > 0 && patternCount <= 100)
            {
            ServiceCase servCase = (ServiceCase)ServiceCaseDataGrid.SelectedItems [ 0 ];

            int i = 0;
            int iCurrent = 1;
            // i counts the cases created and iCurrent is the pattern number to try next. Numbers
            // already used by a pattern case of the same load source are skipped: with pattern 1
            // taken and a count of 3, the new cases get patterns 2, 3 and 4.
            while (i < patternCount)
               {
               if (Controller.Project.LoadManager.ServiceCases.Where ( c => c.LoadSource == servCase.LoadSource ).Any ( c => c.IsLoadPattern && c.LoadPattern == iCurrent ))
                  {
                  iCurrent++;
                  continue;
                  }

               string name = servCase.Name + " #" + iCurrent.ToString ();
               int addition = 0;
               // When the name is taken, the suffix number is raised until the name is unique, but
               // LoadPattern stays iCurrent. For a case X, a clash on "X #2" gives "X #3" carrying
               // pattern 2.
               while (Controller.Project.LoadManager.ServiceCases.Any ( c => c.Name == name ))
                  {
                  addition++;
                  name = servCase.Name + " #" + ( iCurrent + addition ).ToString ();
                  }
               ServiceCase addCase = new ServiceCase ( name, servCase.LoadSource, false, true, true );
               addCase.LoadPattern = iCurrent;
               Controller.AddServiceCase ( addCase );
               i++;
               iCurrent++;
               }

            UpdateCaseList ();
            }
         else 
            {
            MessageBox.Show ( "Please enter a valid number of pattern cases to create (1-100)", IXRARIX.Data.Management.Controller<Project, Change>.ProductName, MessageBoxButton.OK, MessageBoxImage.Warning );
            }
         }

      private bool? GetIncludeInAnalysis ()
         {
         List<ServiceCase> serviceCases = GetSelectedCases ().ToList ();
         // With an empty selection both All tests are true, so the first returns true; the
         // selection handler calls this only when rows are selected.
         if (serviceCases.All ( sc => sc.IncludeInAnalysis ))
            return true;
         if (serviceCases.All ( sc => !sc.IncludeInAnalysis ))
            return false;

         return null;
         }

      private IEnumerable<ServiceCase> GetSelectedUserDefinedCases ()
         {
         return GetSelectedCases ().Where ( sc => sc.IsUserDefined );
         }

      private IEnumerable<ServiceCase> GetSelectedInternalCases ()
         {
         // Internal cases are the selected ones left after removing the user-defined subset.
         return GetSelectedCases ().Except ( GetSelectedUserDefinedCases () );
         }

      private IEnumerable<ServiceCase> GetSelectedCases ()
         {
         // OfType skips any selected item that is not a ServiceCase instead of throwing.
         return this.ServiceCaseDataGrid.SelectedItems.OfType<ServiceCase> ();
         }
      }
   }
