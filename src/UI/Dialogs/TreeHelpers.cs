/*
 * Builds and queries a tree of UICategory nodes, where a branch node holds subcategories and a
 * leaf node holds items. Every search runs depth-first in pre-order: a node is tested before its
 * subcategories, and the search stops at the first match. Item membership uses an equality
 * function supplied by the caller. SetExpand rewrites IsExpanded on every node, opening the nodes
 * that lead to a chosen item and closing all others, and each assignment raises PropertyChanged.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Collections.Immutable;

namespace IXRARIX.UI.Dialogs
{
    public static class TreeHelpers
    {
        /// <summary>
        /// True when this node or any of its descendants holds at least one item; a null category
        /// yields false.
        /// </summary>
        public static bool HasItems <T> (UICategory <T> category) where T : class
        {
            return Test <T> (c => c != null && c.Items.Any (), category);
        }

        /// <summary>
        /// Returns the first item of the first category, in pre-order across the given roots, whose
        /// own Items is non-empty, or null when no category has any.
        /// </summary>
        public static T FirstItem <T> (IEnumerable <UICategory <T>> categories) where T : class
        {
            var category = FindCategory <T> (c => c.Items.Any (), categories);
            return category == null ? null : category.Items.FirstOrDefault ();
        }

        /// <summary>
        /// Returns the first category, in pre-order, whose own Items contains item according to
        /// equals, or null; ancestors that only contain it deeper down do not match.
        /// </summary>
        public static UICategory <T> FindCategory <T> (T item, IEnumerable <UICategory <T>> categories, Func <T, T, bool> equals) where T : class
        {
            // The class-name qualifier selects the static three-argument IsInCategory rather than
            // this local function of the same name.
            bool IsInCategory (UICategory <T> c)
                => TreeHelpers.IsInCategory (item, c, equals);

            return FindCategory (IsInCategory, categories);
        }

        /// <summary>
        /// Searches each root in order and returns the first non-null subtree result; an empty
        /// sequence gives null.
        /// </summary>
        static UICategory <T> FindCategory <T> (Func <UICategory <T>, bool> predicate, IEnumerable <UICategory <T>> categories) where T:
            class =>
            categories
                .Select (sub => FindCategory (predicate, sub))
                .FirstOrDefault (c => c != null)
                ;

        static UICategory <T> FindCategory <T> (Func <UICategory <T>, bool> predicate, UICategory <T> root) where T: class
        {
            if (root == null) {
                return null;
            }
            // The node itself is tested first, and its subcategories are searched only when it
            // fails, so a matching parent wins over matching children.
            return !predicate (root) ? FindCategory (predicate, root.SubCategories) : root;
        }

        static bool Test <T> (Func <UICategory <T>, bool> predicate, UICategory <T> root) where T: class =>
            FindCategory (predicate, root) != null;

        static bool IsInCategory <T> (T item, UICategory <T> category, Func <T, T, bool> equals) where T: class
        {
            return category.Items.Any (i => equals (i, item));
        }

        /// <summary>
        /// Sets IsExpanded to true exactly where a node's subtree contains item, and false
        /// elsewhere. For Root &gt; A &gt; leaf holding x, with a sibling B under Root, calling
        /// this with x expands Root, A and the leaf and collapses B.
        /// </summary>
        public static void SetExpand <T> (T item, IEnumerable <UICategory <T>> categories, Func <T, T, bool> equals)
            where T : class
        {
            foreach (var category in categories) {
                SetExpand (item, category, equals);
            }
        }

        static void SetExpand <T> (T item, UICategory <T> root, Func <T, T, bool> equals) where T : class
        {
            // Each node searches its own subtree again, so the same leaves are tested once for
            // each ancestor.
            root.IsExpanded = PathContains (item, root, equals);
            SetExpand (item, root.SubCategories, equals);
        }

        static bool PathContains <T> (T item, UICategory <T> root, Func <T, T, bool> equals) where T: class
        {
            bool IsInCategory (UICategory <T> c) =>
                TreeHelpers.IsInCategory (item, c, equals);

            return Test (IsInCategory, root);
        }

        /// <summary>
        /// Groups keep the order in which their keys first appear, and items keep their input
        /// order: items a(x), b(y), c(x) give rootName &gt; x [a, c], y [b]. The grouping runs at
        /// once because the constructor copies the groups into an immutable list.
        /// </summary>
        public static UICategory <T> Categorize <T> (string rootName, IEnumerable <T> items, Func <T, string> grouper)
            where T : class
        {
            return new UICategory <T> (rootName,
                items.GroupBy (i => grouper (i)).Select (item => new UICategory <T> (item.Key, item, null)));
        }
    }

    /// <summary>
    /// Name, image and both collections are fixed at construction, while IsSelected and IsExpanded
    /// raise PropertyChanged on every assignment, even when the value does not change.
    /// </summary>
    public class UICategory <T> : ICategory, System.ComponentModel.INotifyPropertyChanged where T: class
    {
        readonly string mName;
        readonly string mImage;
        bool mIsSelected;
        bool mIsExpanded;
        readonly IReadOnlyList <T> mItems;
        readonly IReadOnlyList <UICategory <T>> mSubCategories;

        public string Name => mName;
        public string Image => mImage;
        public bool IsSelected {
            get {
                return mIsSelected;
            }
            set {
                mIsSelected = value;
                OnPropertyChanged ("IsSelected");
            }
        }

        public bool IsExpanded {
            get {
                return mIsExpanded;
            }
            set {
                mIsExpanded = value;
                OnPropertyChanged ("IsExpanded");
            }
        }

        public IReadOnlyList <T> Items => mItems;

        /// <summary>
        /// Counts only this node's own items, unlike TreeHelpers.HasItems, which also checks
        /// descendants; a node built by the branch constructor reports false here.
        /// </summary>
        public bool HasItems => Items.Any ();

        public IReadOnlyList <UICategory <T>> SubCategories => mSubCategories;

        System.Collections.IEnumerable ICategory.SubCategories => SubCategories;

        /// <summary>
        /// Leaf constructor: the items are copied into an immutable list, so later changes to the
        /// source are not seen, and the subcategories are empty.
        /// </summary>
        public UICategory (string name, IEnumerable <T> items, string image = null)
        {
            mName = name;
            mItems = items.ToImmutableList ();
            mSubCategories = ImmutableList <UICategory <T>>.Empty;
            mImage = image;
            // This runs before any handler can subscribe, so the notifications it raises reach no
            // one.
            IsSelected = IsExpanded = false;
        }

        /// <summary>
        /// Branch constructor: Items is left empty, so neither constructor builds a node that holds
        /// both items and children.
        /// </summary>
        public UICategory (string name,
            IEnumerable <UICategory <T>> subCategories, string image = null)
        {
            mName = name;
            mItems = ImmutableList <T>.Empty;
            mSubCategories = subCategories.ToImmutableList ();
            mImage = image;
            IsSelected = IsExpanded = false;
        }

        #region Property Changed

        // Implementing INotifyPropertyChanged
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        private void OnPropertyChanged (string info)
        {
            PropertyChanged?.Invoke (this, new System.ComponentModel.PropertyChangedEventArgs (
                info));
        }

        #endregion
    }
}
