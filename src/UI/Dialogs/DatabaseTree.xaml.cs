/*
 * Provides a reusable tree of ICategory items. The non-generic partial base owns the XAML, the
 * data context and the scrolling, while the generic subclass holds the typed category list and
 * passes selection changes to a callback supplied by the caller. TreeTemplateSelector picks one of
 * four templates for each node, based on whether it is a root and whether it has an image.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace IXRARIX.UI.Dialogs
{
    /// <summary>
    /// Interaction logic for DatabaseTree.xaml
    /// </summary>
    public abstract class DatabaseTree<T> : DatabaseTree where T: class, ICategory
    {
        public IEnumerable<T> TreeCategories { get; protected set; }
        public T SelectedCategory { get; protected set; }

        protected Action<T> mOnCategoryChanged = (s) => { };

        protected DatabaseTree(IEnumerable<T> treeCategories)
        {
            TreeCategories = treeCategories;
            // The base constructor has already run InitializeComponent, so the binding to
            // TreeCategories needs this notification to pick up the list.
            OnPropertyChanged(nameof(TreeCategories));
        }

        public void SetChangeDelegate(Action<T> onCategoryChanged)
        {
            mOnCategoryChanged = onCategoryChanged;
        }

        protected override void SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            if (SelectedCategory != Tree.SelectedItem)
            {
                // The as cast yields null when the selected item is not a T, and that null is
                // still passed to the callback.
                SelectedCategory = Tree.SelectedItem as T;
                mOnCategoryChanged(SelectedCategory);
            }
        }
    }

    public abstract partial class DatabaseTree : UserControl, INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected DatabaseTree()
        {
            // The control is its own data context, set before InitializeComponent so the XAML
            // bindings resolve against the subclass's properties.
            DataContext = this;
            InitializeComponent();
            // Keeps the selected item highlighted in light sky blue when the tree loses focus.
            Resources.Add(SystemColors.InactiveSelectionHighlightBrushKey, System.Windows.Media.Brushes.LightSkyBlue);
        }

        protected abstract void SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e);

        private void TreeViewSelectedItemChanged(object sender, RoutedEventArgs e)
        {
            if (sender is TreeViewItem item)
            {
                item.BringIntoView();
                // Marking the event handled keeps it from reaching further handlers up the tree.
                e.Handled = true;
            }
        }

        protected void OnPropertyChanged(string info)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(info));
        }
    }


    public class TreeTemplateSelector : DataTemplateSelector
    {
        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            FrameworkElement element = container as FrameworkElement;
            ICategory node = item as ICategory;

            if (element == null || node == null)
                return null;

            bool hasImage = !string.IsNullOrEmpty(node.Image);
            // Root detection is an exact, case-sensitive match on the name: a node named "Custom"
            // with an empty Image gets "RootTemplate", and any other name with an image gets
            // "SubItemImageTemplate".
            bool isRoot = node.Name.Equals("IXRARIX") || node.Name.Equals("Custom");

            return FindResource(element, isRoot ? (hasImage ? "RootImageTemplate" : "RootTemplate") :
                (hasImage ? "SubItemImageTemplate" : "SubItemTemplate"));
        }

        private DataTemplate FindResource(FrameworkElement e, string templateKey)
        {
            return e.FindResource(templateKey) as DataTemplate;
        }
    }
}
