/*
 * Hosts the load-combination and service-case tabs and sets up both when it is built. It refreshes
 * the combination equations when that tab becomes visible while it is still not loaded.
 */
using System.Windows;
using System.Windows.Controls;
namespace IXRARIX.ConcreteBending.Dialogs.LC
{
	///<summary>
	///Interaction logic for LoadCombinationDialog.xaml
	///</summary>
	public partial class LoadCombinationDialog : Window
	{
		public LoadCombinationDialog()
		{			
			InitializeComponent();
			LoadCombinationTab.Setup();
			LoadCombinationTab.IsVisibleChanged += LoadCombinationTabChange;
			ServiceCaseTab.Setup();

		}

		private void LoadCombinationTabChange(object sender, DependencyPropertyChangedEventArgs e)
		{
			if (!LoadCombinationTab.IsLoaded && (bool)e.NewValue)
			{
				LoadCombinationTab.RefreshEquations();
			}
		}
		void CloseButtonClick(object sender, RoutedEventArgs e)
		{
			Close();
		}
	}
}
