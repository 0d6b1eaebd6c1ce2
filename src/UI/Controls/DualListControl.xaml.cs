/*
 * Shows two reorderable string lists inside expanders and lets items be dragged between them. The
 * lists are filled either by Setup or, if Setup has not set them, by the Loaded handler from the
 * default sample lists. Loaded also creates the drag managers, wires the drop handlers and builds
 * the header text blocks that show each list's name and item count. When an item is dropped from
 * one list onto the other, it is removed from its source and PropertyChanged is raised, which also
 * rewrites the header counts; callers read the results through CurrentList1 and CurrentList2.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using IXRARIX.Core.Utility;

namespace IXRARIX.UI.Controls
{
    /// <summary>
    /// Interaction logic for DualListControl.xaml
    /// </summary>
    public partial class DualListControl : UserControl
    {
        /// <summary>
        /// Both managers are created in Loaded, so they are null until the control has loaded.
        /// </summary>
        private ListViewDragDropManager<string> dragMgr1;
        private ListViewDragDropManager<string> dragMgr2;

        private string mList1Name;
        private string mList2Name;

        /// <summary>
        /// These start as sample lists so that the control still has content if Setup is never
        /// called.
        /// </summary>
        List<string> mStartingList1;
        List<string> mStartingList2;

        private double mHeaderHeight;
        private Brush mHeaderBrush;

        public event PropertyChangedEventHandler PropertyChanged;

        public DualListControl()
        {
            mList1Name = "Current Items";
            mList2Name = "Available Items";
            mHeaderHeight = 15;

            //by default
            //make new strings etc.
            mStartingList1 = new List<string>();
            mStartingList1.Add("List1 Item 1");
            mStartingList1.Add("List1 Item 2");
            
            mStartingList2 = new List<string>();
            mStartingList2.Add("List2 Item 1");
            mStartingList2.Add("List2 Item 2");

            InitializeComponent();
            // Drag support and headers are built on Loaded rather than here, because they depend
            // on values Setup may supply after construction.
            this.Loaded += new RoutedEventHandler(Window1_Loaded);
        }

        /// <summary>
        /// Both lists must be non-null, because they are enumerated here. Headers are built in
        /// Loaded, so calling this after the control has loaded changes the lists but leaves the
        /// header names and counts as they were until the next drop.
        /// </summary>
        public void Setup(string _list1Name, List<string> _startingList1Values, string _list2Name, List<string> _startingList2Values, double _headerHeight, Brush _headerBrush)
        {
            mList1Name = _list1Name;
            mList2Name = _list2Name;
            mStartingList1 = _startingList1Values;
            mStartingList2 = _startingList2Values;
            mHeaderHeight = _headerHeight;
            mHeaderBrush = _headerBrush;

            ObservableCollection<string> sampleItems = new ObservableCollection<string>();
            foreach (string s in mStartingList1)
            {
                sampleItems.Add(s);
            }
            listView1.ItemsSource = sampleItems;

            ObservableCollection<string> sampleItems2 = new ObservableCollection<string>();
            foreach (string s in mStartingList2)
            {
                sampleItems2.Add(s);
            }
            // The second list never starts empty. The blank padded entry is a real item, so it is
            // counted in the header and returned by CurrentList2.
            if (sampleItems2.Count < 1)
            {
                sampleItems2.Add("                                                                   ");
            }
            listView1.ItemsSource = sampleItems;
            listView2.ItemsSource = sampleItems2;
        }

        private void Window1_Loaded(object sender, RoutedEventArgs e)
        {
            Debugging.AssertCondition(mStartingList1 != null && mStartingList2 != null, "Setup not called before loading DualListControl");
            if(this.mStartingList1 == null || this.mStartingList2 == null)
            {
                return;
            }

            // A missing ItemsSource means Setup has not run, so the lists are filled from the
            // starting lists, which are the constructor's samples in that case.
            if (listView1.ItemsSource == null || listView2.ItemsSource == null)
            {
                ObservableCollection<string> sampleItems = new ObservableCollection<string>();
                foreach (string s in mStartingList1)
                {
                    sampleItems.Add(s);
                }
                listView1.ItemsSource = sampleItems;

                ObservableCollection<string> sampleItems2 = new ObservableCollection<string>();
                foreach (string s in mStartingList2)
                {
                    sampleItems2.Add(s);
                }
                listView1.ItemsSource = sampleItems;
                listView2.ItemsSource = sampleItems2;
            }

            dragMgr1 = new ListViewDragDropManager<string>(this.listView1);
            dragMgr2 = new ListViewDragDropManager<string>(this.listView2);

            listView1.DragEnter += new DragEventHandler(this.OnListViewDragEnter);
            listView2.DragEnter += new DragEventHandler(this.OnListViewDragEnter);
            listView1.Drop += new DragEventHandler(this.OnListViewDrop);
            listView2.Drop += new DragEventHandler(this.OnListViewDrop);

            TextBlock text1 = new TextBlock();
            // Header text takes the form "Current Items ( 2 )" for the default name and two items.
            text1.Text = mList1Name + " ( " + listView1.Items.Count.ToString() + " )";
            text1.FontWeight = FontWeights.DemiBold;
            text1.HorizontalAlignment = HorizontalAlignment.Left;
            text1.Width = 500;
            text1.Background = mHeaderBrush;
            text1.Height = mHeaderHeight;
            this.mList1Expander.Header = text1;

            TextBlock text2 = new TextBlock();
            text2.Text = mList2Name + " ( " + listView2.Items.Count.ToString() + " )";
            text2.FontWeight = FontWeights.DemiBold;
            text2.HorizontalAlignment = HorizontalAlignment.Left;
            text2.Width = 500;
            text2.Height = mHeaderHeight;
            // The second header reuses the first header's brush, which is null unless Setup
            // supplied one.
            text2.Background = text1.Background;
            this.mList2Expander.Header = text2;
        }

        /// <summary>
        /// Swaps the items at the two indices. For [A,B,C,D] with indices 1 and 3, Move(1,3) gives
        /// [A,C,D,B], and then Move(2,1) moves D and gives [A,D,C,B]. A negative index instead
        /// inserts the dragged item at the higher index.
        /// </summary>
        private void dragMgr_ProcessDrop(object sender, ProcessDropEventArgs<string> e)
        {

            int higherIdx = Math.Max(e.OldIndex, e.NewIndex);
            int lowerIdx = Math.Min(e.OldIndex, e.NewIndex);

            if (lowerIdx < 0)
            {
                e.ItemsSource.Insert(higherIdx, e.DataItem);
            }
            else
            {
                if ((e.ItemsSource[lowerIdx] == null) || (e.ItemsSource[higherIdx] == null))
                {
                    return;
                }

                e.ItemsSource.Move(lowerIdx, higherIdx);
                e.ItemsSource.Move(higherIdx - 1, lowerIdx);
            }

            e.Effects = DragDropEffects.Move;
        }

        private void OnListViewDragEnter(object sender, DragEventArgs e)
        {
            e.Effects = DragDropEffects.Move;
        }

        private void OnListViewDrop(object sender, DragEventArgs e)
        {
            if (e.Effects == DragDropEffects.None)
                return;

            // Remove deletes only the first equal string, so with duplicates only one copy leaves
            // the other list.
            string newItem = e.Data.GetData(typeof(string)) as string;

            if (sender == this.listView1)
            {
                // The source list loses the item only when this list's own manager reports no drag
                // in progress, so a drop that the manager is handling within the list leaves the
                // other list untouched.
                if (!dragMgr1.IsDragInProgress)
                {
                    (this.listView2.ItemsSource as ObservableCollection<string>).Remove(newItem);
                    OnPropertyChanged("ListView Changed");
                }
            }
            else
            {
                if (!dragMgr2.IsDragInProgress)
                {
                    (this.listView1.ItemsSource as ObservableCollection<string>).Remove(newItem);
                    OnPropertyChanged("ListView Changed");
                }
            }
        }

        /// <summary>
        /// Raises PropertyChanged and then rewrites both header texts with the current item counts;
        /// the header casts assume the TextBlocks that Loaded created.
        /// </summary>
        private void OnPropertyChanged(string info)
        {
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(info));
                (this.mList1Expander.Header as TextBlock).Text = mList1Name + " ( " + listView1.Items.Count.ToString() + " )";
                (this.mList2Expander.Header as TextBlock).Text = mList2Name + " ( " + listView2.Items.Count.ToString() + " )";
            }
        }


        public List<string> CurrentList1
        {
            get
            {
                // Returns a fresh copy of the displayed items, so changing the returned list does
                // not change the control.
                List<string> result = new List<string>();
                foreach(string s in this.listView1.Items)
                {
                    result.Add(s);
                }
                return result;
            }
        }

        public List<string> CurrentList2
        {
            get
            {
                List<string> result = new List<string>();
                foreach(string s in this.listView2.Items)
                {
                    result.Add(s);
                }

                return result;
            }
        }

        public void SelectList1Item(string item)
        {
            // With duplicate strings, IndexOf picks the first match, so that is the item that is
            // selected and scrolled into view.
            if (this.listView1.Items.Contains(item))
            {
                int indexOfItem = this.listView1.Items.IndexOf(item);
                if ((indexOfItem >= 0) && (indexOfItem < this.listView1.Items.Count))
                {
                    this.listView1.SelectedIndex = indexOfItem;
                    this.listView1.ScrollIntoView(item);
                }
            }
        }

        public void SelectList2Item(string item)
        {
            if (this.listView2.Items.Contains(item))
            {
                int indexOfItem = this.listView2.Items.IndexOf(item);
                if ((indexOfItem >= 0) && (indexOfItem < this.listView2.Items.Count))
                {
                    this.listView2.SelectedIndex = indexOfItem;
                    this.listView2.ScrollIntoView(item);
                }
            }
        }

        /// <summary>
        /// Passing true collapses the expander and passing false expands it.
        /// </summary>
        public void CollapseList1(bool collapse)
        {
                this.mList1Expander.IsExpanded = !collapse;
        }

        public void CollapseList2(bool collapse)
        {
            this.mList2Expander.IsExpanded = !collapse;
        }
    }
}
