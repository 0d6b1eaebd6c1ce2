/*
 * Shows two lists of named items and lets the user move items between them with add and remove
 * buttons or drag and drop, and reorder the second list with move buttons. The constructor stores
 * each unique tuple once in mData and puts only the string keys into the two list views. The List1
 * and List2 getters later map the displayed keys back to their tuples in on-screen order.
 * Selection changes drive updateButtonStatus, which enables buttons by selection and mode. In
 * sorted-numeric mode both lists use SortedObservableCollection, so inserted keys land in natural
 * order and moves are disabled.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

namespace IXRARIX.UI.Controls
{
    public partial class DualListDialog : Window
    {
        private string mTitle;
        private string mList1Name;
        private string mList2Name;
        /// <summary>
        /// Every tuple accepted from either input list, keyed by Item1. It is not changed after the
        /// constructor, so the List1 and List2 getters can find each displayed key here.
        /// </summary>
        private List<Tuple<string, object>> mData;
        private ListViewDragDropManager<string> dragMgr1;
        private ListViewDragDropManager<string> dragMgr2;

        /// <summary>
        /// Chosen once in the constructor. When true, both lists are SortedObservableCollection
        /// instances, and move up/down is turned off in updateButtonStatus and moveItem.
        /// </summary>
        private bool mSortNumericData;

        /// <summary>
        /// This keyword can only be used when both lists are whole numbers that are
        /// greater than 0 and do not overlap.  In this case the lists are organized
        /// by their natural sort order and do not contain 'move' functionality.
        /// </summary>
        public DualListDialog(string titleName, string list1Name, List<Tuple<string, object>> list1, string list2Name,
            List<Tuple<string, object>> list2, Window parent, bool containsSortedNumericData = false)
        {
            mTitle = titleName;
            this.Owner = parent;

            mList1Name = list1Name;
            mData = new List<Tuple<string, object>>();
            mSortNumericData = containsSortedNumericData;
            List<string> items1 = new List<string>();
            foreach (Tuple<string, object> tup in list1)
            {
                // A key already taken is skipped, including duplicates within list1, so each key
                // appears once overall. Because list1 is scanned first, a key present in both
                // inputs stays in list 1. For example, list1 [("A",x)] and list2 [("A",y),("B",z)]
                // give list 1 "A" with x, and list 2 only "B".
                if (!mData.Any(t => t.Item1 == tup.Item1))
                {
                    mData.Add(tup);
                    items1.Add(tup.Item1);
                }
            }

            mList2Name = list2Name;
            List<string> items2 = new List<string>();
            foreach (Tuple<string, object> tup in list2)
            {
                // Keys already kept from list1 are dropped here, so the two lists start with no
                // key in common.
                if (!mData.Any(t => t.Item1 == tup.Item1))
                {
                    mData.Add(tup);
                    items2.Add(tup.Item1);
                }
            }

            // Set before InitializeComponent so that bindings in the markup resolve against this
            // dialog's public properties such as TaskTitle and the list names.
            DataContext = this;
            InitializeComponent();

            if (mSortNumericData)
            {
                // Items are added one at a time so each passes through the sorted InsertItem. A
                // key that NaturalSort rates equal to one already present throws
                // InvalidOperationException here.
                SortedObservableCollection<string> items1Sorted = new SortedObservableCollection<string>();
                foreach (string s in items1)
                {
                    items1Sorted.Add(s);
                }
                mListView1.ItemsSource = items1Sorted;

                SortedObservableCollection<string> items2Sorted = new SortedObservableCollection<string>();
                foreach (string s in items2)
                {
                    items2Sorted.Add(s);
                }
                mListView2.ItemsSource = items2Sorted;
            }
            else
            {
                // Plain collections keep the input order. removeItem, addItem and moveItem cast
                // ItemsSource to ObservableCollection, and that cast also covers the sorted
                // subclass.
                System.Collections.ObjectModel.ObservableCollection<string> items1Oc =
                    new System.Collections.ObjectModel.ObservableCollection<string>(items1);
                mListView1.ItemsSource = items1Oc;

                System.Collections.ObjectModel.ObservableCollection<string> items2Oc =
                    new System.Collections.ObjectModel.ObservableCollection<string>(items2);
                mListView2.ItemsSource = items2Oc;
            }

            // Each list view gets its own drag manager, and OnListViewDrop asks the target's
            // manager whether the drag began in that same list.
            dragMgr1 = new ListViewDragDropManager<string>(mListView1);
            dragMgr2 = new ListViewDragDropManager<string>(mListView2);
            this.mListView1.DragEnter += new System.Windows.DragEventHandler(this.OnListViewDragEnter);
            this.mListView2.DragEnter += new System.Windows.DragEventHandler(this.OnListViewDragEnter);
            this.mListView1.Drop += new System.Windows.DragEventHandler(this.OnListViewDrop);
            this.mListView2.Drop += new System.Windows.DragEventHandler(this.OnListViewDrop);
        }

        public List<Tuple<string, object>> List1
        {
            get
            {
                List<Tuple<string, object>> retVal = new List<Tuple<string, object>>();
                // Rebuilds the result on every call from the items as currently shown, so the
                // order is the on-screen order after any moves. Keys are mapped back to their
                // original tuples through mData.
                foreach (string s in this.mListView1.Items)
                {
                    Tuple<string, object> tup = mData.FirstOrDefault(tu => tu.Item1 == s);
                    if (tup != null)
                    {
                        retVal.Add(tup);
                    }
                }
                return retVal;
            }
        }

        public List<Tuple<string, object>> List2
        {
            get
            {
                List<Tuple<string, object>> retVal = new List<Tuple<string, object>>();
                foreach (string s in this.mListView2.Items)
                {
                    Tuple<string, object> tup = mData.FirstOrDefault(tu => tu.Item1 == s);
                    if (tup != null)
                    {
                        retVal.Add(tup);
                    }
                }
                return retVal;
            }
        }

        public string TaskTitle
        {
            get
            {
                return mTitle;
            }
        }

        public string List1Name
        {
            get
            {
                return mList1Name;
            }
        }

        public string List2Name
        {
            get
            {
                return mList2Name;
            }
        }

        private void OnCancel(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
            Close();
        }

        private void OnOK(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
            Close();
        }

        private void mListView1_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            updateButtonStatus();
        }

        private void mListView2_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            updateButtonStatus();
        }

        /// <summary>
        /// Recomputes all four button states from the current selections. It runs on load and on
        /// every selection change, including those caused by UnselectAll and by moveItem's
        /// reselect.
        /// </summary>
        private void updateButtonStatus()
        {
            if (this.mListView1.SelectedItems.Count > 0)
            {
                mAddButton.IsEnabled = true;
            }
            else
            {
                mAddButton.IsEnabled = false;
            }

            if (this.mListView2.SelectedItems.Count > 0)
            {
                mRemoveButton.IsEnabled = true;
            }
            else
            {
                mRemoveButton.IsEnabled = false;
            }

            // Move up needs exactly one selected item in list 2 that is not first. For example,
            // with three items and index 2 selected, up is enabled and down is not, since 2 is not
            // below 3 - 1.
            if (this.mListView2.SelectedItems.Count == 1 && this.mListView2.SelectedIndex > 0 && !mSortNumericData)
            {
                mMoveUpButton.IsEnabled = true;
            }
            else
            {
                mMoveUpButton.IsEnabled = false;
            }

            if (this.mListView2.SelectedItems.Count == 1 && this.mListView2.SelectedIndex < (this.mListView2.Items.Count - 1)
                && !mSortNumericData)
            {
                mMoveDownButton.IsEnabled = true;
            }
            else
            {
                mMoveDownButton.IsEnabled = false;
            }

        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            updateButtonStatus();
        }

        /// <param name="obj">The item that was selected.</param>
        private void removeItem(string obj)
        {
            // Acts only when the key is in list 2 and not already in list 1, so calling it again
            // for the same key does nothing. In sorted mode the Add places the key in natural
            // order rather than at the end.
            if (mListView2.Items.Contains(obj) && !mListView1.Items.Contains(obj))
            {
                ((System.Collections.ObjectModel.ObservableCollection<string>)mListView2.ItemsSource).Remove(obj);
                ((System.Collections.ObjectModel.ObservableCollection<string>)mListView1.ItemsSource).Add(obj);
            }
        }

        /// <param name="obj">The item that was selected.</param>
        private void addItem(string obj)
        {
            // Mirror of removeItem, moving a key from list 1 to list 2 under the same guard.
            if (mListView1.Items.Contains(obj) && !mListView2.Items.Contains(obj))
            {
                ((System.Collections.ObjectModel.ObservableCollection<string>)mListView1.ItemsSource).Remove(obj);
                ((System.Collections.ObjectModel.ObservableCollection<string>)mListView2.ItemsSource).Add(obj);
            }
        }

        /// <param name="obj">The item that was selected.</param>
        /// <param name="moveAmount">Move amount (-1 or 1).</param>
        private void moveItem(string obj, int moveAmount)
        {
            if (mListView2.Items.Contains(obj) && !mSortNumericData)
            {
                // The bounds are checked before removal, and Insert then uses the index in the
                // shortened list. For [a,b,c], moving b by +1 gives newIndex 2; removal leaves
                // [a,c], and inserting at 2 gives [a,c,b].
                int newIndex = mListView2.Items.IndexOf(obj) + moveAmount;
                if (newIndex >= 0 && newIndex < mListView2.Items.Count)
                {
                    ((System.Collections.ObjectModel.ObservableCollection<string>)mListView2.ItemsSource).Remove(obj);
                    ((System.Collections.ObjectModel.ObservableCollection<string>)mListView2.ItemsSource).Insert(newIndex, obj);

                    // Reselecting the moved item keeps it selected, and the selection change
                    // reruns updateButtonStatus so the user can press move again.
                    this.mListView2.UnselectAll();
                    this.mListView2.SelectedIndex = newIndex;
                }
            }
        }

        private void mAddButton_Click(object sender, RoutedEventArgs e)
        {
            // Selected keys are copied first because clearing the selection and removing items
            // from list 1 would change SelectedItems while it was being enumerated.
            List<string> addItems = new List<string>();
            foreach (object item in this.mListView1.SelectedItems)
            {
                addItems.Add((string)item);
            }

            // Both selections are cleared before the move so no moved item stays selected, and the
            // resulting selection change disables the buttons through updateButtonStatus.
            this.mListView1.UnselectAll();
            this.mListView2.UnselectAll();

            foreach (string item in addItems)
            {
                addItem(item);
            }

            // Forces both list views to lay out again after their collections changed.
            this.mListView1.InvalidateArrange();
            this.mListView2.InvalidateArrange();
        }

        private void mRemoveButton_Click(object sender, RoutedEventArgs e)
        {
            List<string> removeItems = new List<string>();
            foreach (object item in this.mListView2.SelectedItems)
            {
                removeItems.Add((string)item);
            }

            this.mListView1.UnselectAll();
            this.mListView2.UnselectAll();

            foreach (string item in removeItems)
            {
                removeItem(item);
            }
        }

        private void mMoveDownButton_Click(object sender, RoutedEventArgs e)
        {
            // The guard matches updateButtonStatus, which enables these buttons only for a single
            // selection. moveItem rechecks the bounds.
            if (this.mListView2.SelectedItems.Count == 1)
            {
                string item = (string)this.mListView2.SelectedItems[0];
                moveItem(item, 1);
            }
        }

        private void mMoveUpButton_Click(object sender, RoutedEventArgs e)
        {
            if (this.mListView2.SelectedItems.Count == 1)
            {
                string item = (string)this.mListView2.SelectedItems[0];
                moveItem(item, -1);
            }
        }

        void dragMgr_ProcessDrop(object sender, ProcessDropEventArgs<string> e)
        {
            // Swaps the items at the two indices using two moves. For [a,b,c,d] with indices 1 and
            // 3, Move(1,3) gives [a,c,d,b], and Move(2,1) then gives [a,d,c,b].
            int higherIdx = Math.Max(e.OldIndex, e.NewIndex);
            int lowerIdx = Math.Min(e.OldIndex, e.NewIndex);

            // If the lower index is -1 then it means the item was dropped at the end of the list.
            if (lowerIdx < 0)
            {
                // Move the item to the end of the collection.
                e.ItemsSource.Insert(higherIdx, e.DataItem);
            }
            else
            {
                // Move the item to the new index.
                // Don't do anything if the source and target are the same item.
                if (e.ItemsSource[lowerIdx] == null || e.ItemsSource[higherIdx] == null)
                {
                    // Just to be safe.
                    return;
                }

                // Remove the lower one from its position and insert it at the higher one's position.
                e.ItemsSource.Move(lowerIdx, higherIdx);

                // Remove the higher one from its position and insert it at the lower one's position.
                e.ItemsSource.Move(higherIdx - 1, lowerIdx);
            }
            // Reports a move effect back through the event arguments.
            e.Effects = DragDropEffects.Move;
        }

        void OnListViewDragEnter(object sender, System.Windows.DragEventArgs e)
        {
            // Setting Move on entry makes both list views accept the drag as a move.
            e.Effects = DragDropEffects.Move;
        }

        void OnListViewDrop(object sender, System.Windows.DragEventArgs e)
        {
            if (e.Effects == DragDropEffects.None)
            {
                return;
            }

            // The payload is read as a string. If that key is not in the other list, Remove finds
            // nothing and the collections stay unchanged.
            String selectedItem = e.Data.GetData(typeof(string)) as String;

            if (sender == mListView1)
            {
                // Drop occured in first list
                if (dragMgr1.IsDragInProgress)
                {
                    // Moving items within first list - automatic handling so don't need to handle here.
                    return;
                }
                // Moving items between lists so remove from second list just before the drop
                (this.mListView2.ItemsSource as System.Collections.ObjectModel.ObservableCollection<string>).Remove(selectedItem);
            }
            else
            {
                // Drop occured in second list
                if (dragMgr2.IsDragInProgress)
                {
                    // Moving items within second list - automatic handling so don't need to handle here.
                    return;
                }
                // Moving items between lists so remove from first list just before the drop
                (this.mListView1.ItemsSource as System.Collections.ObjectModel.ObservableCollection<string>).Remove(selectedItem);
            }
        }
    }

    /// <summary>
    /// An ObservableCollection that keeps its items in the order given by StringHelpers.NaturalSort
    /// on their ToString values, and rejects an item that compares equal to one already present.
    /// </summary>
    public class SortedObservableCollection<T> : System.Collections.ObjectModel.ObservableCollection<T> where T : IComparable
    {
        /// <summary>
        /// The index argument is ignored. The loop keeps scanning while NaturalSort returns -1,
        /// throws on 0, and on 1 inserts before that element. When no element qualifies, the item
        /// is appended, so Add and Insert both place it in sorted position.
        /// </summary>
        protected override void InsertItem(int index, T item)
        {
            for (int i = 0; i < this.Count; i++)
            {
                switch (IXRARIX.Core.Utility.StringHelpers.NaturalSort(base[i].ToString(), item.ToString()))
                {
                    case -1:
                        continue;
                    case 0:
                        throw new InvalidOperationException("Cannot insert duplicated items");
                    case 1:
                        base.InsertItem(i, item);
                        return;
                }
            }
            base.InsertItem(this.Count, item);
        }

        /// <summary>
        /// Since the base is not called, Move calls, including the two in dragMgr_ProcessDrop,
        /// change nothing and raise no collection change notification.
        /// </summary>
        protected override void MoveItem(int oldIndex, int newIndex)
        {
            // Moving is not allowed; the order is kept by InsertItem.
        }
    }
}
