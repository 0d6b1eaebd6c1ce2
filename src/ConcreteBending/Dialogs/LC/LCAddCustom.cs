/*
 * Two WPF dialogs edit load data through an inspector bound to a UI wrapper object. The
 * factored-combination dialog shows one grid row per project service case, and every factor edit
 * rebuilds the wrapped combination's case-factor map and refreshes the inspector. On OK it either
 * modifies the original combination or adds a new one through the controller. If the controller
 * refuses, it re-resolves the cases by ID and rebuilds the rows, so the dialog stays open. The
 * service case dialog checks inspector errors, then modifies or adds the case, depending on its
 * original ID.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;


using IXRARIX.ConcreteBending.Management.ViewModels.Loads;
using IXRARIX.ConcreteBending.Management;
using IXRARIX.ConcreteBending.Data.Loads;
using IXRARIX.UI.Inspector;
namespace IXRARIX.ConcreteBending.Dialogs.LC
{
    // Factored Case Dialog
    public partial class CustomFactoredCaseDialog : Window
	{

		private FactoredCombination mCase = null;
		private UIFactoredCombination mData;
		public CustomFactoredCaseDialog(FactoredCombination rc, Window owner)
		{
			DataContext = this;
			InitializeComponent();
			Owner = owner;
			Cases = new System.Collections.ObjectModel.ObservableCollection<CaseAndFactor>();
			SetupCases(rc);
			FactoredCaseDataGrid.ItemsSource = Cases;
			// An ID of -1 or below marks a combination not yet in the project, so a null mCase
			// makes OK add rather than modify.
			mCase = rc.ID > -1 ? rc : null;
			mData = new UIFactoredCombination(new FactoredCombination(rc));
			mInspector.Inspector = new SingleInspector(mData);
		}
		private void SetupCases(FactoredCombination rc)
		{
			// Cases missing from rc get factor 0, e.g. rc holding {A: 1.2} with project cases A
			// and B gives rows A = 1.2 and B = 0.
			Cases.Clear();
			foreach (ServiceCase sc in CB.Controller.Project.ServiceCases)
			{
				double factor = 0.0;
				if (rc.CasesAndFactors.Keys.Contains(sc))
				{
					factor = rc.CasesAndFactors[sc];
				}
				var caseAndFactor = new CaseAndFactor(sc, factor);
				caseAndFactor.PropertyChanged += OnFactorChanged;
				Cases.Add(caseAndFactor);
			}
		}

		private void OnFactorChanged(object sender, EventArgs e)
		{
			// Clearing and re-adding drops any row set to zero (within IsZero's tolerance) from
			// the combination.
			mData.WrappedCombination.CasesAndFactors.Clear();
			foreach (CaseAndFactor C in Cases)
			{
				if (!IXRARIX.Core.Utility.DoubleUtility.IsZero(C.Factor))
				{
					mData.WrappedCombination.AddServiceCase(C.Case, C.Factor);
				}
			}
			mInspector.Inspector.Refresh();
		}


		// UI
		public ObservableCollection<CaseAndFactor> Cases { get; private set; }


		#region event handlers
		/// <summary>
		/// Grid row pairing a service case with its factor. It raises change notifications and
		/// reports a negative factor as an error, which OKClick reads through Error.
		/// </summary>
		public class CaseAndFactor : System.ComponentModel.INotifyPropertyChanged, 
            System.ComponentModel.IDataErrorInfo
		{
			private ServiceCase mCase;
			private double mFactor;

			public CaseAndFactor(ServiceCase sc, double factor)
			{
				mCase = sc;
				mFactor = factor;
			}

			public string CaseName
			{
				get { return mCase.Name; }
			}

			public double Factor
			{
				get { return mFactor; }
				set { mFactor = value; OnPropertyChanged(); }
			}
			public ServiceCase Case
			{
				get { return mCase; }
			}
			
			public event PropertyChangedEventHandler PropertyChanged;
			private void OnPropertyChanged()
			{
				PropertyChangedEventHandler handler = PropertyChanged;
				if (handler != null)
				{
					// Always names Factor, since that is the only settable property.
					handler(this, new PropertyChangedEventArgs("Factor"));
				}
			}


			#region IDataErrorInfo Members

			public string Error
			{
				get { return this["Factor"]; }
			}

			public string this[string columnName]
			{
				get
				{
					// Zero passes; only a negative factor is an error.
					if(columnName == "Factor" && mFactor < 0.0)
					{
						return "Please enter a positive value";
					}
					return null;
				}
			}

			#endregion

		}
		private void OKClick(object sender, System.Windows.RoutedEventArgs e)
		{
			// Blocks saving while any row holds a negative factor.
			if (Cases.Any(c => c.Error != null))
			{
				System.Windows.MessageBox.Show("Please correct the highlighted errors.", 
					IXRARIX.Data.Management.Controller<Data.Project, Data.Change>.ProductName,
					System.Windows.MessageBoxButton.OK,
					System.Windows.MessageBoxImage.Warning);
				return;
			}
			if (mCase != null)
			{
				if (CB.Controller.ModifyCustomCombinations(IXRARIX.Data.ModificationSet.Create(mCase, mData.WrappedCombination)))
				{
					DialogResult = true;
					return;
				}
			}
			else
			{
				if (CB.Controller.AddCustomCombination(mData.WrappedCombination))
				{
					DialogResult = true;
					return;
				}
			}
			if(mCase != null)
			{
				// After a refusal, the original is fetched again by ID; it becomes null if it is
				// gone, so the next OK adds instead.
				mCase = CB.Controller.Project.LoadManager.FactoredCombinations.FirstOrDefault(rc => rc.ID == mCase.ID);
			}
			// Each key is swapped for the project's current case with the same ID; Single throws
			// if no case, or more than one, matches.
			var pairs = mData.WrappedCombination.CasesAndFactors.ToDictionary(p => p.Key.ID, p => p.Value);
			mData.WrappedCombination.CasesAndFactors.Clear();
			foreach (var pair in pairs)
			{
				ServiceCase sc = CB.Controller.Project.ServiceCases.Single(c => c.ID == pair.Key);
				mData.WrappedCombination.AddServiceCase(sc, pair.Value);
			}
			// Rebuilding the rows makes the grid show the re-resolved cases with their factors.
			SetupCases(mData.WrappedCombination);
			mInspector.Inspector.Refresh();
		}

		private void CancelClick(object sender, System.Windows.RoutedEventArgs e)
		{
			DialogResult = false;
		}
		#endregion
	}
	public partial class ServiceCaseDialog : Window
	{
		private UIServiceCase mData;
		private readonly int mOriginalID;

		public ServiceCaseDialog(ServiceCase rc, Window owner)
		{
			DataContext = this;
			Owner = owner;
			InitializeComponent();

			mData = new UIServiceCase(rc);
			// On OK, this ID decides whether an existing case is modified or a new one is added.
			mOriginalID = rc.ID;
			mInspector.Inspector = new SCInspector(mData);
		}
		
		private void OnLoaded(object sender, System.Windows.RoutedEventArgs e)
		{
			// Gives the name column three fifths of the inspector's width, e.g. 500 px gives 300
			// px.
			mInspector.NameWidth = 3*mInspector.ActualWidth/5;
		}
		private class SCInspector : SingleInspector
		{
			private readonly UIServiceCase mCase;
			public SCInspector(UIServiceCase uiCase)
				: base(uiCase)
			{
				mCase = uiCase;
			}

			public override void OnObjectsModified()
			{
				// When a template has been picked, it replaces the wrapped case and the templates
				// are cleared before the base handling runs.
				if(mCase.Template != null)
				{
					mCase.WrappedCase = mCase.Template;
					mCase.ClearTemplates();

				}
				base.OnObjectsModified();
			}
		}
		private void OKClick(object sender, System.Windows.RoutedEventArgs e)
		{
			#region error feedback
			// Lists every inspector error on its own indented line in one message.
			if (mInspector.ErrorList != null && mInspector.ErrorList.Count > 0)
			{
				string message = "Please correct these errors:";
				foreach (string s in mInspector.ErrorList)
				{
					message += "\n  " + s;
				}
				System.Windows.MessageBox.Show(message,
					IXRARIX.Data.Management.Controller<IXRARIX.ConcreteBending.Data.Project, IXRARIX.ConcreteBending.Data.Change>.ProductName,
					System.Windows.MessageBoxButton.OK,
					System.Windows.MessageBoxImage.Exclamation);
				return;
			} 
			#endregion
			// A lookup by ID rather than by reference; when no case matches, the case is added.
			ServiceCase existingCase = CB.Controller.Project.LoadManager.ServiceCases.FirstOrDefault(s => s.ID == mOriginalID);
			bool success;
			if (existingCase != null)
			{
				success = CB.Controller.ModifyServiceCase(existingCase, mData.WrappedCase);
			}
			else
			{
				success = CB.Controller.AddServiceCase(mData.WrappedCase);
			}
			// When the controller rejects the change, the dialog stays open.
			if (!success)
			{
				return;
			}
			DialogResult = true;
			Close();
		}

		/// <summary>
		/// The wrapped case, which a chosen template may have replaced.
		/// </summary>
		public ServiceCase CreatedCase
		{
			get { return mData.WrappedCase; }
		}

		private void CancelClick(object sender, System.Windows.RoutedEventArgs e)
		{
			DialogResult = false;
			Close();
		}
	}
}
