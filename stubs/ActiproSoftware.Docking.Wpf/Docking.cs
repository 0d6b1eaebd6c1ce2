// Stand-in for ActiproSoftware docking: plain WPF controls that host their content (tabs in split panels); no floating or drag docking.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Media;

[assembly: XmlnsDefinition("http://schemas.actiprosoftware.com/winfx/xaml/docking", "ActiproSoftware.Windows.Controls.Docking")]

namespace ActiproSoftware.Windows.Controls.Docking
{
	public enum DockingWindowState
	{
		Docked,
		AutoHide
	}

	public class DockingWindowEventArgs : EventArgs
	{
		public DockingWindowEventArgs(DockingWindow window)
		{
			Window = window;
		}

		public DockingWindow Window { get; private set; }
	}

	/// <summary>A host of docking windows outside the dock site's own layout.</summary>
	public class DockHost : ContentControl
	{
	}

	/// <summary>The root of the docking layout: it shows its one child (a SplitContainer).</summary>
	public class DockSite : ContentControl
	{
		public event EventHandler<DockingWindowEventArgs> WindowAutoHidePopupOpened;
		public event EventHandler<DockingWindowEventArgs> WindowActivated;

		/// <summary>Always empty: the stand-in has no floating windows.</summary>
		public IList<DockHost> FloatingDockHosts { get; } = new List<DockHost>();

		/// <summary>The document windows; the stand-in layout has tool windows only.</summary>
		public IList<DockingWindow> Documents { get; } = new List<DockingWindow>();

		/// <summary>Every docking window under the site, in layout order.</summary>
		public IEnumerable<DockingWindow> DockingWindows => Find(this);

		private static IEnumerable<DockingWindow> Find(DependencyObject parent)
		{
			foreach (var child in LogicalTreeHelper.GetChildren(parent).OfType<DependencyObject>())
			{
				if (child is DockingWindow window)
					yield return window;
				foreach (var inner in Find(child))
					yield return inner;
			}
		}

		internal void OnWindowActivated(DockingWindow window)
		{
			WindowActivated?.Invoke(this, new DockingWindowEventArgs(window));
		}
	}

	/// <summary>Lays its shown children side by side (Horizontal) or one above the other (Vertical), sharing the space equally.</summary>
	public class SplitContainer : Panel
	{
		public static readonly DependencyProperty OrientationProperty = DependencyProperty.Register("Orientation", typeof(Orientation),
			typeof(SplitContainer), new FrameworkPropertyMetadata(Orientation.Horizontal, FrameworkPropertyMetadataOptions.AffectsMeasure));

		public Orientation Orientation
		{
			get { return (Orientation)GetValue(OrientationProperty); }
			set { SetValue(OrientationProperty, value); }
		}

		private Size Share(Size size)
		{
			int n = Math.Max(1, InternalChildren.Cast<UIElement>().Count(c => c.Visibility != Visibility.Collapsed));
			return Orientation == Orientation.Horizontal ? new Size(size.Width / n, size.Height) : new Size(size.Width, size.Height / n);
		}

		protected override Size MeasureOverride(Size availableSize)
		{
			var share = Share(availableSize);
			double w = 0, h = 0;
			foreach (UIElement child in InternalChildren)
			{
				child.Measure(share);
				if (Orientation == Orientation.Horizontal)
				{
					w += child.DesiredSize.Width;
					h = Math.Max(h, child.DesiredSize.Height);
				}
				else
				{
					h += child.DesiredSize.Height;
					w = Math.Max(w, child.DesiredSize.Width);
				}
			}
			return new Size(w, h);
		}

		protected override Size ArrangeOverride(Size finalSize)
		{
			var share = Share(finalSize);
			double offset = 0;
			foreach (UIElement child in InternalChildren)
			{
				if (child.Visibility == Visibility.Collapsed)
					continue;
				if (Orientation == Orientation.Horizontal)
				{
					child.Arrange(new Rect(offset, 0, share.Width, share.Height));
					offset += share.Width;
				}
				else
				{
					child.Arrange(new Rect(0, offset, share.Width, share.Height));
					offset += share.Height;
				}
			}
			return finalSize;
		}
	}

	/// <summary>Shows its tool windows as tabs; it selects a shown tab when the selected one is hidden, and hides itself while none is shown.</summary>
	public class ToolWindowContainer : TabControl
	{
		internal void UpdateShown()
		{
			var shown = Items.OfType<DockingWindow>().Where(w => w.Visibility == Visibility.Visible).ToList();
			Visibility = shown.Count > 0 ? Visibility.Visible : Visibility.Collapsed;
			if (shown.Count > 0 && !shown.Contains(SelectedItem))
				SelectedItem = shown[0];
		}
	}

	/// <summary>A tab of a container; selecting it activates it, AutoHide hides the tab, Dock shows it again.</summary>
	public abstract class DockingWindow : TabItem
	{
		public static readonly DependencyProperty TitleProperty = DependencyProperty.Register("Title", typeof(string),
			typeof(DockingWindow), new PropertyMetadata(null, (d, e) => ((DockingWindow)d).Header = e.NewValue));

		public string Title
		{
			get { return (string)GetValue(TitleProperty); }
			set { SetValue(TitleProperty, value); }
		}

		public DockingWindowState State { get; private set; } = DockingWindowState.Docked;

		public DockSite DockSite
		{
			get
			{
				DependencyObject o = this;
				while (o != null && !(o is DockSite))
					o = LogicalTreeHelper.GetParent(o) ?? (o is Visual ? VisualTreeHelper.GetParent(o) : null);
				return o as DockSite;
			}
		}

		/// <summary>The host that holds the window: null while it sits in the dock site's layout.</summary>
		public DockHost DockHost => null;

		public void Activate()
		{
			if (State == DockingWindowState.AutoHide)
				Dock();
			if (IsSelected)
				DockSite?.OnWindowActivated(this);
			else
				IsSelected = true;
		}

		protected override void OnSelected(RoutedEventArgs e)
		{
			base.OnSelected(e);
			DockSite?.OnWindowActivated(this);
		}

		public void Dock()
		{
			State = DockingWindowState.Docked;
			Visibility = Visibility.Visible;
			(ItemsControl.ItemsControlFromItemContainer(this) as ToolWindowContainer)?.UpdateShown();
		}

		public void AutoHide()
		{
			State = DockingWindowState.AutoHide;
			Visibility = Visibility.Collapsed;
			(ItemsControl.ItemsControlFromItemContainer(this) as ToolWindowContainer)?.UpdateShown();
		}
	}

	public class ToolWindow : DockingWindow
	{
	}
}

namespace ActiproSoftware.Windows.Controls.Docking.Serialization
{
	public enum DockSiteSerializationBehavior
	{
		All,
		ToolWindowsOnly
	}

	/// <summary>Saves and restores the state (docked or auto-hidden) of each named docking window as XML.</summary>
	public class DockSiteLayoutSerializer
	{
		public DockSiteSerializationBehavior SerializationBehavior { get; set; }

		public string SaveToString(DockSite dockSite)
		{
			var root = new System.Xml.Linq.XElement("DockSiteLayout");
			foreach (var window in dockSite.DockingWindows.Where(w => !string.IsNullOrEmpty(w.Name)))
				root.Add(new System.Xml.Linq.XElement("Window", new System.Xml.Linq.XAttribute("Name", window.Name),
					new System.Xml.Linq.XAttribute("State", window.State)));
			return root.ToString();
		}

		public void LoadFromString(string layout, DockSite dockSite)
		{
			var root = System.Xml.Linq.XElement.Parse(layout);
			var windows = dockSite.DockingWindows.Where(w => !string.IsNullOrEmpty(w.Name)).ToDictionary(w => w.Name);
			foreach (var element in root.Elements("Window"))
			{
				if (!windows.TryGetValue((string)element.Attribute("Name") ?? "", out var window))
					continue;
				if (Enum.TryParse((string)element.Attribute("State"), out DockingWindowState state) && state == DockingWindowState.AutoHide)
					window.AutoHide();
				else
					window.Dock();
			}
		}
	}
}
