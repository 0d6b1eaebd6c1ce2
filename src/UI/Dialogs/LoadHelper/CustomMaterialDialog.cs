/*
 * Modal dialog that collects a name and a pressure magnitude for a custom dead-load material.
 * Display builds the dialog and shows it. It returns GetResult's material only when OnOK passes
 * validation and sets DialogResult true; otherwise it returns the default value.
 */
using IXRARIX.Core.Licensing;
using IXRARIX.Core.Units;
using IXRARIX.Core.Utility;

using IXRARIX.Data.Load;

using IXRARIX.UI.Controls;

using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

using static IXRARIX.Core.Utility.MessageBoxLink;

namespace IXRARIX.UI.Dialogs.LoadHelper
{
    using DeadLoadTab;

    /// <summary>
    /// Interaction logic for CustomMaterialDialog.xaml
    /// </summary>
    public partial class CustomMaterialDialog : Window
    {
        public static DeadLoadMaterial Display(Window owner, IEnumerable<string> existingNames)
        {
            CustomMaterialDialog dialog = new CustomMaterialDialog(owner, existingNames);
            bool success = dialog.ShowDialog() ?? false;

            return success ? dialog.GetResult() : default;
        }

        private CustomMaterialDialog(Window owner, IEnumerable<string> existingNames)
        {
            Owner = owner;
            InitializeComponent();
            mName.LabelWidth = 100d;
            mName.LabelText = "Name";
            mMagnitude.SetUnitTypeAndRange(ETUnit.PRESSURE_UNIT, ETUnitRange.POSITIVE_VALUE, double.MinValue, double.MaxValue);
            // GetResult multiplies this value by 144000, so the starting value yields a stored
            // magnitude of 100.
            mMagnitude.Value = 1d / 1440d;

            mExistingNames = existingNames;
        }

        public DeadLoadMaterial GetResult() => new DeadLoadMaterial(mName.TextBoxContent, Categories.Custom, mMagnitude.Value * 144000d, false);

        private void OnOK(object sender, RoutedEventArgs e)
        {
            // Blank names are rejected, and so are duplicates that differ only in case under the
            // current culture, so "brick" is refused if "Brick" exists.
            if (string.IsNullOrWhiteSpace(mName.TextBoxContent) || mExistingNames.Any(v => string.Equals(v, mName.TextBoxContent, StringComparison.CurrentCultureIgnoreCase)))
            {
                ShowWarning("Please enter a unique name for this material.", Product.Information.Name);
                return;
            }

            // The lower bound keeps the stored magnitude (Value × 144000) at 1 or more.
            if (mMagnitude.HasError || mMagnitude.Value < 1d / 144000d)
            {
                ShowWarning("Please enter a positive value.", Product.Information.Name);
                return;
            }

            // Setting DialogResult closes the window and makes ShowDialog return true.
            DialogResult = true;
        }

        private void OnCancel(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }

        private readonly IEnumerable<string> mExistingNames;
    }
}
