/*
 * Lists the display names of a set of objects, preselects those already in a caller-owned list of
 * names, and on OK rewrites that same list in place with the chosen names; Cancel leaves it
 * untouched.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using IXRARIX.ConcreteBending.Data.Results;
using IXRARIX.Core.Utility;
using IXRARIX.Data;
using IXRARIX.Data.Report;

namespace IXRARIX.ConcreteBending.Dialogs
{
    /// <summary>
    /// Interaction logic for MultipleSelectionListDialog.xaml
    /// </summary>
    public partial class MultipleSelectionListDialog : Window
    {
        List<string> mSelectedObjects;

        public MultipleSelectionListDialog(Window parent, IReadOnlyList<object> fullList, List<string> selectionList, string listName)
        {
            InitializeComponent();
            Owner = parent;

            mSelectedObjects = selectionList;
            foreach (var obj in fullList)
            {
                // Only BaseData (by Name) and ResultCase (by FullName) are shown; objects of any
                // other type are skipped.
                if(obj is BaseData)
                    mList.Items.Add((obj as BaseData).Name);
                else if(obj is ResultCase)
                    mList.Items.Add((obj as ResultCase).FullName);
            }
            // Names matching no displayed item are not selected, so pressing OK drops them from
            // the caller's list.
            foreach (var obj in selectionList)
            {
                // we must select only that which we have displayed.
                if (mList.Items.Contains(obj))
                    mList.SelectedItems.Add(obj);
            }
            mNameText.Content = listName;
            Title = "Select from the list";
        }

        /// <summary>
        /// Clicking on the cancel button.
        /// </summary>
        void OnCancel(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
            Close();
        }

        /// <summary>
        /// Clicking on the OK button.
        /// </summary>
        void OnOK(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
            // The caller's list is cleared and refilled, so the result reaches the caller through
            // the same List instance passed in.
            mSelectedObjects.Clear();
            foreach (var obj in mList.SelectedItems)
                mSelectedObjects.Add((string)obj);
            Close();
        }
    }
}
