/*
 * Lays out the current Inspector as one expander per category, each holding a two-column grid of
 * names and editors, and turns what the user enters into SetValue calls. Either inspector event
 * schedules a full rebuild that recreates every row from current values while keeping the
 * per-category expanded state. Typed text goes through Commit, which parses it by the property's
 * type and reports failures to the inspector's error list.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using IXRARIX.Data;

namespace IXRARIX.UI.Inspector
{
	/// <summary>
	/// Shows the properties of an Inspector by category, a name and an editor on each row, and
	/// hands what the user enters back to the inspected objects.
	/// </summary>
	public class InspectorControl : UserControl
	{
		private readonly StackPanel mPanel;
		/// <summary>
		/// The expanded state per category as the user last left it, so rebuilds keep it; cleared
		/// when another inspector is set, where categories fall back to StartsExpanded.
		/// </summary>
		private readonly Dictionary<string, bool> mExpanded = new Dictionary<string, bool>();
		private Inspector mInspector;
		private double mNameWidth = 140;
		/// <summary>
		/// True while a rebuild is queued on the dispatcher, so a burst of inspector events yields
		/// one rebuild.
		/// </summary>
		private bool mRebuildPending;

		public static ETColorTheme ProgramDefaultColorTheme { get; set; } = ETColorTheme.VATheme;

		public InspectorControl()
		{
			mPanel = new StackPanel();
			Content = new ScrollViewer
			{
				VerticalScrollBarVisibility = ScrollBarVisibility.Auto,
				HorizontalScrollBarVisibility = ScrollBarVisibility.Disabled,
				Content = mPanel
			};
		}

		public Inspector Inspector
		{
			get => mInspector;
			set
			{
				// Unhooks the old inspector so its later events no longer rebuild this control.
				if (mInspector != null)
				{
					mInspector.Refreshed -= OnInspectorChanged;
					mInspector.CategoriesChanged -= OnInspectorChanged;
				}
				mInspector = value;
				mExpanded.Clear();
				if (mInspector != null)
				{
					mInspector.Refreshed += OnInspectorChanged;
					mInspector.CategoriesChanged += OnInspectorChanged;
				}
				Rebuild();
			}
		}

		/// <summary>
		/// The width of the name column.
		/// </summary>
		public double NameWidth
		{
			get => mNameWidth;
			set
			{
				mNameWidth = value;
				Rebuild();
			}
		}

		/// <summary>
		/// The entries that could not be taken, one message each.
		/// </summary>
		public List<string> ErrorList => mInspector?.ErrorList().ToList() ?? new List<string>();

		/// <summary>
		/// A new brush on each call, picked by the static theme; VATheme and any other unlisted
		/// theme take the default colour.
		/// </summary>
		private Brush HeaderBrush
		{
			get
			{
				switch (ProgramDefaultColorTheme)
				{
					case ETColorTheme.BlueTheme: return new SolidColorBrush(Color.FromRgb(0xD5, 0xE4, 0xF2));
					case ETColorTheme.GrayTheme: return new SolidColorBrush(Color.FromRgb(0xE4, 0xE4, 0xE4));
					default: return new SolidColorBrush(Color.FromRgb(0xE8, 0xEC, 0xE0));
				}
			}
		}

		private void OnInspectorChanged()
		{
			// A value set from an editor's own event refreshes the inspector, so the rows are
			// rebuilt after that event has finished.
			if (mRebuildPending)
				return;
			mRebuildPending = true;
			Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() =>
			{
				mRebuildPending = false;
				Rebuild();
			}));
		}

		/// <summary>
		/// Drops every row and editor and makes them anew from the inspector's current values.
		/// </summary>
		private void Rebuild()
		{
			mPanel.Children.Clear();
			if (mInspector == null)
				return;

			// Categories come from shown items only, so each expander gets at least one row.
			var items = mInspector.Items.Where(mInspector.IsShown).ToList();
			foreach (string category in mInspector.Categories)
			{
				// A category the user has not toggled uses the inspector's starting state.
				if (!mExpanded.TryGetValue(category, out bool expanded))
					expanded = mInspector.StartsExpanded(category);

				var grid = new Grid();
				grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(mNameWidth) });
				grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
				foreach (var item in items.Where(i => i.Category == category))
					AddRow(grid, item);

				var expander = new Expander
				{
					Header = new TextBlock { Text = category, FontWeight = FontWeights.Bold },
					Background = HeaderBrush,
					IsExpanded = expanded,
					Content = grid
				};
				string cat = category;
				// Records user toggles so the next rebuild reopens each category as it was left.
				expander.Expanded += (s, e) => mExpanded[cat] = true;
				expander.Collapsed += (s, e) => mExpanded[cat] = false;
				mPanel.Children.Add(expander);
			}
		}

		private void AddRow(Grid grid, IXRARIXPropertyInfo item)
		{
			// Each call appends a row, its index being the number of rows so far.
			int row = grid.RowDefinitions.Count;
			grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

			var name = new TextBlock
			{
				Text = item.DisplayName,
				ToolTip = string.IsNullOrEmpty(item.Description) ? null : item.Description,
				Margin = new Thickness(4, 2, 4, 2),
				VerticalAlignment = VerticalAlignment.Center,
				TextTrimming = TextTrimming.CharacterEllipsis,
				Background = Brushes.White
			};
			Grid.SetRow(name, row);
			grid.Children.Add(name);

			var editor = CreateEditor(item);
			editor.Margin = new Thickness(0, 1, 2, 1);
			Grid.SetRow(editor, row);
			Grid.SetColumn(editor, 1);
			grid.Children.Add(editor);
		}

		private FrameworkElement CreateEditor(IXRARIXPropertyInfo item)
		{
			// The text shown when the editor is made; text boxes commit only when their text
			// differs from it.
			string text = item.GetValue()?.ToString() ?? string.Empty;

			// The first matching case picks the editor: dialog button, read-only text, check box,
			// enum list, string list, else a text box; so a read-only bool shows as text.
			if (item.IsDialogControl)
			{
				var panel = new DockPanel();
				var button = new Button { Content = "...", Width = 24 };
				button.Click += (s, e) => item.ShowDialog();
				DockPanel.SetDock(button, Dock.Right);
				panel.Children.Add(button);
				panel.Children.Add(new TextBlock { Text = text, VerticalAlignment = VerticalAlignment.Center, Margin = new Thickness(2, 0, 2, 0) });
				return panel;
			}

			if (item.IsPropertyReadOnly)
				return new TextBlock { Text = text, VerticalAlignment = VerticalAlignment.Center, Margin = new Thickness(2, 0, 2, 0), TextWrapping = TextWrapping.Wrap };

			if (item.PropertyType == typeof(bool))
			{
				object raw = item.GetRawValue();
				// A raw value that is not a bool leaves the box indeterminate, and a null one
				// shows no label.
				var check = new CheckBox
				{
					IsChecked = raw is bool b ? b : null,
					Content = raw == null ? string.Empty : item.DisplayBoolean(),
					VerticalAlignment = VerticalAlignment.Center
				};
				// Any state other than checked, including indeterminate, sets false.
				check.Click += (s, e) => item.SetValue(check.IsChecked == true);
				return check;
			}

			var enumOptions = item.DropDownOptions;
			if (enumOptions != null && enumOptions.Count > 0)
			{
				object raw = item.GetRawValue();
				var combo = new ComboBox { ItemsSource = enumOptions.Keys.ToList() };
				// Set before the handler is attached, so the initial selection writes nothing;
				// with no matching option the default pair's null key selects nothing.
				combo.SelectedItem = enumOptions.FirstOrDefault(o => Equals(o.Value, raw)).Key;
				combo.SelectionChanged += (s, e) =>
				{
					// Writes only when the chosen option differs from the value captured when the
					// editor was made.
					if (combo.SelectedItem is string key && enumOptions.TryGetValue(key, out Enum value) && !Equals(value, raw))
						item.SetValue(value);
				};
				return combo;
			}

			if (item.IsStringComboBox)
			{
				object raw = item.GetRawValue();
				var combo = new ComboBox { ItemsSource = item.StringDropDownOptions, SelectedItem = raw as string };
				combo.SelectionChanged += (s, e) =>
				{
					if (combo.SelectedItem is string value && value != raw as string)
						item.SetValue(value);
				};
				return combo;
			}

			var box = new TextBox { Text = text, VerticalContentAlignment = VerticalAlignment.Center };
			// Losing focus or pressing Enter commits, but only changed text; for example, shown 5
			// and typed "5 " differs, is trimmed and sets 5 again.
			box.LostKeyboardFocus += (s, e) =>
			{
				if (box.Text != text)
					Commit(item, box);
			};
			box.KeyDown += (s, e) =>
			{
				if (e.Key == Key.Enter && box.Text != text)
				{
					Commit(item, box);
					e.Handled = true;
				}
			};
			return box;
		}

		/// <summary>
		/// Takes the text of an editor as the property's value; text that cannot be taken is
		/// marked and listed in ErrorList.
		/// </summary>
		private void Commit(IXRARIXPropertyInfo item, TextBox box)
		{
			string error = null;
			object value = null;
			string text = box.Text.Trim();
			// A nullable property parses as its underlying type, so int? goes through the int
			// case.
			Type type = Nullable.GetUnderlyingType(item.PropertyType) ?? item.PropertyType;

			if (item.HasUnits)
			{
				double d = item.Parse(text, out error);
				if (string.IsNullOrEmpty(error))
					value = d;
			}
			else if (type == typeof(int))
			{
				// With IntRange 1 to 10, "12" parses but fails the range test, and the message
				// names both bounds.
				if (!int.TryParse(text, NumberStyles.Integer, CultureInfo.CurrentCulture, out int i))
					error = $"{item.DisplayName}: please enter a whole number.";
				else if (item.IntRange != null && (i < item.IntRange.Minimum || i > item.IntRange.Maximum))
					error = $"{item.DisplayName}: please enter a number from {item.IntRange.Minimum} to {item.IntRange.Maximum}.";
				else
					value = i;
			}
			else if (type == typeof(double))
			{
				if (double.TryParse(text, NumberStyles.Float, CultureInfo.CurrentCulture, out double d))
					value = d;
				else
					error = $"{item.DisplayName}: please enter a number.";
			}
			else if (type == typeof(string))
			{
				value = box.Text;
			}
			else
			{
				try
				{
					// Other types go through Convert.ChangeType with the current culture; its
					// exception message becomes the error.
					value = Convert.ChangeType(text, type, CultureInfo.CurrentCulture);
				}
				catch (Exception e)
				{
					error = $"{item.DisplayName}: {e.Message}";
				}
			}

			// A null error removes this item's earlier entry, so a corrected entry leaves
			// ErrorList.
			mInspector.SetError(item.ID, error);
			if (error != null)
			{
				box.BorderBrush = Brushes.Red;
				box.ToolTip = error;
				return;
			}

			box.ClearValue(Control.BorderBrushProperty);
			box.ToolTip = null;
			try
			{
				// A setter that throws is reported under the same ID, and the border turns red
				// again.
				item.SetValue(value);
			}
			catch (Exception e)
			{
				mInspector.SetError(item.ID, $"{item.DisplayName}: {e.Message}");
				box.BorderBrush = Brushes.Red;
				box.ToolTip = e.Message;
			}
		}
	}
}
