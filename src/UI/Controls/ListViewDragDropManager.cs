using System;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;

namespace IXRARIX.UI.Controls
{
	/// <summary>
	/// What a drop on a ListView would do; a ProcessDrop handler does it and sets Effects.
	/// OldIndex is -1 for an item that comes from elsewhere.
	/// </summary>
	public class ProcessDropEventArgs<T> : EventArgs where T : class
	{
		internal ProcessDropEventArgs(ObservableCollection<T> itemsSource, T dataItem, int oldIndex, int newIndex, DragDropEffects allowedEffects)
		{
			ItemsSource = itemsSource;
			DataItem = dataItem;
			OldIndex = oldIndex;
			NewIndex = newIndex;
			AllowedEffects = allowedEffects;
		}

		public ObservableCollection<T> ItemsSource { get; }
		public T DataItem { get; }
		public int OldIndex { get; }
		public int NewIndex { get; }
		public DragDropEffects AllowedEffects { get; }
		public DragDropEffects Effects { get; set; } = DragDropEffects.None;
	}

	/// <summary>
	/// Lets the user reorder the items of a ListView, whose ItemsSource is an
	/// ObservableCollection&lt;T&gt;, by dragging them, and drop items dragged from another list.
	/// </summary>
	public class ListViewDragDropManager<T> where T : class
	{
		private readonly ListView mListView;
		private readonly bool mShowDragAdorner;
		private readonly bool mAcceptsOtherItems;
		private Point mStartPoint;
		private int mStartIndex = -1;
		private DragAdorner mAdorner;

		public ListViewDragDropManager(ListView listView) : this(listView, true, true)
		{
		}

		/// <param name="showDragAdorner">Whether a picture of the dragged item follows the mouse.</param>
		/// <param name="acceptsOtherItems">Whether items dragged from elsewhere may be dropped in.</param>
		public ListViewDragDropManager(ListView listView, bool showDragAdorner, bool acceptsOtherItems)
		{
			mListView = listView;
			mShowDragAdorner = showDragAdorner;
			mAcceptsOtherItems = acceptsOtherItems;

			mListView.AllowDrop = true;
			mListView.PreviewMouseLeftButtonDown += OnPreviewMouseLeftButtonDown;
			mListView.PreviewMouseMove += OnPreviewMouseMove;
			mListView.DragOver += OnDragOver;
			mListView.Drop += OnDrop;
		}

		/// <summary>
		/// True while an item of this list is being dragged.
		/// </summary>
		public bool IsDragInProgress { get; private set; }

		/// <summary>
		/// Raised on a drop; without a handler the item is moved (or inserted) where it is
		/// dropped.
		/// </summary>
		public event EventHandler<ProcessDropEventArgs<T>> ProcessDrop;

		private ObservableCollection<T> Items => mListView.ItemsSource as ObservableCollection<T>;

		private void OnPreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{
			mStartPoint = e.GetPosition(mListView);
			mStartIndex = IndexUnderMouse(e.GetPosition);
		}

		private void OnPreviewMouseMove(object sender, MouseEventArgs e)
		{
			if (IsDragInProgress || mStartIndex < 0 || e.LeftButton != MouseButtonState.Pressed || Items == null)
				return;

			Vector moved = e.GetPosition(mListView) - mStartPoint;
			if (Math.Abs(moved.X) < SystemParameters.MinimumHorizontalDragDistance &&
				Math.Abs(moved.Y) < SystemParameters.MinimumVerticalDragDistance)
				return;

			if (mStartIndex >= Items.Count)
				return;
			T item = Items[mStartIndex];
			var itemContainer = mListView.ItemContainerGenerator.ContainerFromIndex(mStartIndex) as ListViewItem;

			IsDragInProgress = true;
			try
			{
				if (mShowDragAdorner && itemContainer != null)
					ShowAdorner(itemContainer);

				var data = new DataObject(typeof(T), item);
				DragDrop.DoDragDrop(mListView, data, DragDropEffects.Move | DragDropEffects.Copy);
			}
			finally
			{
				RemoveAdorner();
				IsDragInProgress = false;
				mStartIndex = -1;
			}
		}

		private void OnDragOver(object sender, DragEventArgs e)
		{
			bool own = IsDragInProgress;
			e.Effects = e.Data.GetDataPresent(typeof(T)) && (own || mAcceptsOtherItems) ? DragDropEffects.Move : DragDropEffects.None;
			if (mAdorner != null)
				mAdorner.SetPosition(e.GetPosition(mListView));
			e.Handled = true;
		}

		private void OnDrop(object sender, DragEventArgs e)
		{
			var items = Items;
			if (items == null || !(e.Data.GetData(typeof(T)) is T item))
			{
				e.Effects = DragDropEffects.None;
				return;
			}

			int oldIndex = items.IndexOf(item);
			if (oldIndex < 0 && !mAcceptsOtherItems)
			{
				e.Effects = DragDropEffects.None;
				return;
			}

			int newIndex = IndexUnderMouse(e.GetPosition);
			if (newIndex < 0 || newIndex >= items.Count)
				newIndex = oldIndex < 0 ? items.Count : items.Count - 1;

			if (ProcessDrop != null)
			{
				var args = new ProcessDropEventArgs<T>(items, item, oldIndex, newIndex, e.AllowedEffects);
				ProcessDrop(this, args);
				e.Effects = args.Effects;
			}
			else
			{
				if (oldIndex < 0)
					items.Insert(newIndex, item);
				else if (oldIndex != newIndex)
					items.Move(oldIndex, newIndex);
				e.Effects = DragDropEffects.Move;
			}
		}

		/// <summary>
		/// The index of the item under the mouse, or -1.
		/// </summary>
		private int IndexUnderMouse(Func<IInputElement, Point> position)
		{
			for (int i = 0; i < mListView.Items.Count; i++)
			{
				if (mListView.ItemContainerGenerator.ContainerFromIndex(i) is ListViewItem container)
				{
					Point p = position(container);
					if (new Rect(0, 0, container.ActualWidth, container.ActualHeight).Contains(p))
						return i;
				}
			}
			return -1;
		}

		private void ShowAdorner(ListViewItem itemContainer)
		{
			var layer = AdornerLayer.GetAdornerLayer(mListView);
			if (layer == null)
				return;
			mAdorner = new DragAdorner(mListView, itemContainer);
			layer.Add(mAdorner);
		}

		private void RemoveAdorner()
		{
			if (mAdorner == null)
				return;
			AdornerLayer.GetAdornerLayer(mListView)?.Remove(mAdorner);
			mAdorner = null;
		}

		/// <summary>
		/// A faint picture of the dragged item at the mouse.
		/// </summary>
		private class DragAdorner : Adorner
		{
			private readonly Rectangle mPicture;
			private Point mPosition;

			public DragAdorner(UIElement adornedElement, FrameworkElement item) : base(adornedElement)
			{
				IsHitTestVisible = false;
				mPicture = new Rectangle
				{
					Width = item.ActualWidth,
					Height = item.ActualHeight,
					Fill = new VisualBrush(item),
					Opacity = 0.6
				};
				AddVisualChild(mPicture);
			}

			public void SetPosition(Point position)
			{
				mPosition = position;
				InvalidateArrange();
			}

			protected override int VisualChildrenCount => 1;
			protected override Visual GetVisualChild(int index) => mPicture;

			protected override Size MeasureOverride(Size constraint)
			{
				mPicture.Measure(constraint);
				return mPicture.DesiredSize;
			}

			protected override Size ArrangeOverride(Size finalSize)
			{
				mPicture.Arrange(new Rect(new Point(mPosition.X, mPosition.Y - mPicture.Height / 2), mPicture.DesiredSize));
				return finalSize;
			}
		}
	}
}
