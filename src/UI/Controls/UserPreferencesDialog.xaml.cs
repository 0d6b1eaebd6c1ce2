/*
 * Shows a WPF dialog that lists preference categories and, for the selected category, builds one
 * row of controls per preference item, choosing a builder by the item's interface type. Edits flow
 * back into the preference objects through LostFocus handlers and through the font, color, file
 * and dialog buttons, and each of these sets mChanged when it changes a value. A change of the
 * category selection rebuilds the rows. The static last index brings back the chosen category the
 * next time the dialog opens. Closing saves only when something changed, while restoring defaults
 * resets and saves both preference sets and clears plot settings files.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Collections.ObjectModel;
using System.Linq;
using System.Drawing;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using IXRARIX.Core.Utility;
using IXRARIX.Data.Annotations;
using IXRARIX.Data.Preferences;
using IXRARIX.UI.Graphics.Plotting;
using IXRARIX.UI.Utilities;
using System.Windows.Controls.Primitives;

namespace IXRARIX.UI.Controls
{
   public partial class UserPreferencesDialog : Window, INotifyPropertyChanged
   {
      /// <summary>
      /// Preference set that is shown and edited; its categories fill the list, and it is saved on
      /// close only when mChanged is true.
      /// </summary>
      private readonly UserPreferences mPreferences;
      /// <summary>
      /// Second preference set, not asserted and handled null-safely; it is used only when defaults
      /// are restored, where it is reset and saved.
      /// </summary>
      private readonly UserPreferences mSettings;
      /// <summary>
      /// Becomes true once any handler applies a changed value and is never cleared afterwards; it
      /// decides whether OnClose saves.
      /// </summary>
      private bool mChanged;
      private readonly ObservableCollection<string> mCategoryNames;
      /// <summary>
      /// Indentation depth for category names; names are padded by three characters per level.
      /// </summary>
      private int mLevel;
      private IPreferenceCategory mCurrentCategory;
      /// <summary>
      /// Called after the "Color Scheme" option changes; a true result makes the dialog rebuild its
      /// rows so color boxes show the new colors.
      /// </summary>
      private readonly Func<bool> mUpdateColors;
      /// <summary>
      /// Shared by the label width and the checkbox left margin, so checkboxes start in the same
      /// column as the other value controls.
      /// </summary>
      private const int LabelWidth = 150;
      

      /// <summary>
      /// Category names are collected before InitializeComponent so the list has items when the
      /// window is built. Selecting smLastIndex afterwards restores the category that was selected
      /// when the previous instance closed. settings is not asserted and may be null.
      /// </summary>
      public UserPreferencesDialog(string title, UserPreferences preferences, UserPreferences settings, Func<bool> updateColors)
      {
         Debugging.AssertString(title, "title");
         Debugging.AssertObject(preferences, "preferences");
         Debugging.AssertObject(updateColors, "updateColors");
         DataContext = this;
         mSettings = settings;
         mPreferences = preferences;
         mCategoryNames = new ObservableCollection<string>();
         foreach ( IPreferenceCategory pc in mPreferences.Categories )
         {
            AddCategoryNames(pc);
         }
         WindowOwner.TrySetOwner(this);
         WindowStartupLocation = WindowStartupLocation.CenterOwner;
         mUpdateColors = updateColors;
         mChanged = false; // don't call OnPropertyChanged but set member var - to keep from triggering constructor bindings
         InitializeComponent();
         Title = title;
         mCategoryListBox.SelectedIndex = smLastIndex;
         mCategoryListBox.Focus();
      }

      /// <summary>
      /// Lets the caller learn, after the dialog closes, whether any preference value was changed.
      /// </summary>
      public bool HasChanged
      {
         get
         {
            return mChanged;
         }
      }

      /// <summary>
      /// Set only by the color picker when it applies a different color; option changes such as the
      /// color scheme do not set it.
      /// </summary>
      public bool ColorsChanged
      {
         get;
         private set;
      }

      public ObservableCollection<string> CategoryNames
      {
         get
         {
            return mCategoryNames;
         }
      }

      /// <summary>
      /// PadLeft pads to a total width rather than adding that many spaces: at level 2, "Fonts"
      /// becomes PadLeft(6) and gains one leading space.
      /// </summary>
      private void AddCategoryNames(IPreferenceCategory category)
      {
         string name = category.Name;
         if ( mLevel > 0 )
         {
            name = name.PadLeft(3 * mLevel);
         }

         mCategoryNames.Add(name);
      }

      /// <summary>
      /// Uses exact name equality; a null or unknown name yields null, which SetupCategoryItems
      /// turns into the placeholder label.
      /// </summary>
      private IPreferenceCategory FindCategoryByName(string name)
      {
         return mPreferences.Categories.FirstOrDefault(c => c.Name == name);
      }

      /// <summary>
      /// Resetting tabIndex makes each rebuild number its controls from 3 upward instead of
      /// continuing from the last build, and clearing first keeps rows from piling up.
      /// </summary>
      private void SetupCategoryItems()
      {
         tabIndex = 2;
         CategoryControls.Items.Clear();
         if ( mCurrentCategory != null && mCurrentCategory.HasPreferences )
         {
            foreach ( StackPanel sp in BuildPreferenceItems() )
            {
               CategoryControls.Items.Add(sp);
            }
         }
         else
         {
            Label empty = new Label { Content = "Select a category with items." };
            CategoryControls.Items.Add(empty);
         }
      }

      /// <summary>
      /// The Select is lazy; rows are created as the foreach in SetupCategoryItems enumerates them.
      /// </summary>
      private IEnumerable<StackPanel> BuildPreferenceItems()
      {
         return mCurrentCategory.Preferences.Select(SetupPreference);
      }

      private StackPanel SetupPreference(IPreferenceItem p)
      {
         StackPanel sp = new StackPanel() { Orientation = Orientation.Horizontal, Margin = new Thickness(5, 1, 5, 1) };
         GetAction(p)(sp ,p);
         return sp;
      }

      /// <summary>
      /// The first matching interface wins, so an item that implements several of them gets the
      /// earliest builder in this order; all other items become text boxes via OtherSetup.
      /// </summary>
      private Action<StackPanel, IPreferenceItem> GetAction(IPreferenceItem p)
      {
         if ( p is IBoolPreference )
         {
            return BooleanSetup;
         }

         if ( p is IOptionPreference ) 
         {
            return OptionSetup;
         }

         if ( p is IFontPreference )
         {
            return FontSetup;
         }

         if ( p is IColorPreference )
         {
            return ColorSetup;
         }

         if ( p is IDialogPreference )
         {
            return DialogSetup;
         }

         return OtherSetup;
      }


      /// <summary>
      /// For a name such as "Width (pixels)", the label shows the part before the parenthesis,
      /// trimmed and followed by a colon, and the parenthesized rest is returned as the hint to
      /// show after the value control.
      /// </summary>
      private static string AddLabel(StackPanel sp, IPreferenceItem p)
      {
         var (content, hint, tooltip) = (BuildContent(p.Name), BuildHint(p.Name), p.ToolTip);
         Label label = new Label { Width = LabelWidth, HorizontalContentAlignment = HorizontalAlignment.Right, Content = content, ToolTip = tooltip };
         sp.Children.Add(label);
         return hint;
      }

      private static string BuildContent(string name)
      {
         // A blank name fails this check.
         Debugging.CheckCondition(!string.IsNullOrWhiteSpace(name));
         string content = name.Before('(');
         content = content.TrimEnd(' ') + ":";
         return content;
      }

      /// <summary>
      /// The "(" is put back in front of the text after it; with no text there, it returns null and
      /// AddHint adds nothing.
      /// </summary>
      private static string BuildHint(string name)
      {
         string hint = name.After('(');
         if ( !string.IsNullOrEmpty(hint) )
         {
            return "(" + hint;
         }

         return null;
      }

      private static void AddHint(StackPanel sp, string hint)
      {
         if ( !string.IsNullOrEmpty(hint) )
         {
            Label hintLabel = new Label { Content = hint };
            sp.Children.Add(hintLabel);
         }
      }

      /// <summary>
      /// Static, so it outlives the dialog; it is updated only in OnClose, not when defaults are
      /// restored.
      /// </summary>
      private static int smLastIndex = 0;
      /// <summary>
      /// Pre-incremented for each created control, giving consecutive tab order within one build.
      /// </summary>
      private int tabIndex = 0;

      /// <summary>
      /// The combo starts at CurrentOption, and the choice is applied on LostFocus, so it only
      /// takes effect once focus leaves the combo.
      /// </summary>
      private void OptionSetup(StackPanel sp, IPreferenceItem p)
      {
         IOptionPreference op = p as IOptionPreference;
         if ( op != null )
         {
            string hint = AddLabel(sp, op);
            ComboBox combo = new ComboBox { ItemsSource = op.Options, TabIndex = ++tabIndex };
            combo.SelectedIndex = op.CurrentOption;
            combo.DataContext = op;
            combo.ToolTip = op.ToolTip;
            combo.LostFocus += OnOptionChange;
            sp.Children.Add(combo);
            AddHint(sp, hint);
         }
      }

      /// <summary>
      /// Gets no separate label; the full name, including any parenthesized part, becomes the
      /// checkbox text, and the LabelWidth margin lines it up with the other rows.
      /// </summary>
      private void BooleanSetup(StackPanel sp, IPreferenceItem p)
      {
         IBoolPreference bp = p as IBoolPreference;
         if ( bp != null )
         {
            CheckBox cb = new CheckBox { TabIndex = ++tabIndex }; ;
            cb.Margin = new Thickness(LabelWidth, 0, 0, 0);
            cb.Content = bp.Name;
            cb.ToolTip = bp.ToolTip;
            cb.IsChecked = bp.BoolValue;
            cb.DataContext = bp;
            cb.LostFocus += OnBoolChange;
            sp.Children.Add(cb);
         }
      }

      /// <summary>
      /// The text box is Hidden rather than Collapsed, so it still takes up its 140 width and
      /// pushes the button into the value column; it gets no label either.
      /// </summary>
      private void DialogSetup(StackPanel sp, IPreferenceItem p)
      {
         IDialogPreference dp = p as IDialogPreference;
         if ( dp != null )
         {
            TextBox tb = new TextBox { TabIndex = ++tabIndex };
            tb.DataContext = dp;
            tb.Width = 140;
            tb.Text = "";
            tb.Visibility = Visibility.Hidden;
            sp.Children.Add(tb);

            Button button = new Button() { Content = dp.Name, TabIndex = ++tabIndex };
            button.Margin = new Thickness(3, 0, 0, 0);
            button.DataContext = dp;
            button.ToolTip = dp.ToolTip;
            button.Click += ShowDialogDialog;
            sp.Children.Add(button);
         }
      }

      /// <summary>
      /// The button's DataContext is the text box, not the preference; the handlers reach the
      /// preference through the text box's DataContext and can then refresh that box.
      /// </summary>
      private void AddButton(StackPanel sp, TextBox tb, RoutedEventHandler handler)
      {
         Button button = new Button() { Content = "...", TabIndex = ++tabIndex };
         button.Width = 30;
         button.Height = 24;
         button.MinWidth = 30;
         button.MinHeight = 0;
         button.Margin = new Thickness(3, 0, 0, 0);
         button.DataContext = tb;
         button.Click += handler;
         sp.Children.Add(button);
      }

      /// <summary>
      /// The text box shows the font name in the font itself; there is no LostFocus handler here,
      /// so the value changes only through the "..." button.
      /// </summary>
      private void FontSetup(StackPanel sp, IPreferenceItem p)
      {
         IFontPreference fp = p as IFontPreference;
         if ( fp != null )
         {
            string hint = AddLabel(sp, fp);
            TextBox tb = new TextBox { TabIndex = ++tabIndex };
            tb.DataContext = fp;
            tb.Width = 140 ;
            SetupTextBoxFont(tb, fp);
            sp.Children.Add(tb);
            AddButton(sp, tb, ShowFontDialog);
            AddHint(sp, hint);
         }
      }

      /// <summary>
      /// The box's background shows the stored color, and its text is drawn in a foreground color
      /// derived from it, so it stays readable. It changes only through the button.
      /// </summary>
      private void ColorSetup(StackPanel sp, IPreferenceItem p)
      {
         IColorPreference cp = p as IColorPreference; ;
         if ( cp != null )
         {
            string hint = AddLabel(sp, cp);
            TextBox tb = new TextBox { TabIndex = ++tabIndex };
            tb.DataContext = cp;
            tb.Width = 110;
            tb.ToolTip = cp.ToolTip;
            SetupTextBoxColor(tb, cp);
            sp.Children.Add(tb);
            AddButton(sp, tb, ShowColorDialog);
            AddHint(sp, hint);
         }
      }

      /// <summary>
      /// Text box width depends on the kind: 200 for file paths, 40 for integers and 100 for
      /// everything else; only file preferences get a browse button.
      /// </summary>
      private void OtherSetup(StackPanel sp, IPreferenceItem p)
      {
         string hint = AddLabel(sp, p);
         
         IStringPreference sp2 = p as IStringPreference;
         bool isFile = sp2 != null && sp2.IsFile;
         bool isInt = p is IIntPreference;

         TextBox tb = new TextBox { TabIndex = ++tabIndex };
         tb.Text = p.ValueText;
         tb.Width = isFile ? 200 : isInt ? 40 : 100;
         tb.Height = 24;
         tb.ToolTip = p.ToolTip;
         tb.VerticalContentAlignment = VerticalAlignment.Center;
         tb.DataContext = p;
         sp.Children.Add(tb);

         if ( isFile )
         {
            AddButton(sp, tb, ShowFileDialog);
         }

         tb.LostFocus += OnStringChange;
         AddHint(sp, hint);
      }

      /// <summary>
      /// Reapplied after the font dialog sets a new value, so the box previews the new font.
      /// </summary>
      private static void SetupTextBoxFont(TextBox tb, IFontPreference fp)
      {
         tb.Text = fp.ValueText;
         tb.VerticalContentAlignment = VerticalAlignment.Center;
         tb.VerticalAlignment = VerticalAlignment.Center;
         tb.Height = 24;
         tb.FontFamily = new System.Windows.Media.FontFamily(fp.FontValue.Name);
         tb.FontWeight = fp.FontValue.Bold ? FontWeights.Bold : FontWeights.Normal;
         tb.FontStyle = fp.FontValue.Italic ? FontStyles.Italic : FontStyles.Normal;
         tb.FontSize = fp.FontValue.Size;
         tb.ToolTip = fp.ToolTip;
      }

      private static void SetupTextBoxColor(TextBox tb, IColorPreference cp)
      {
         tb.Text = cp.ValueText;
         tb.VerticalAlignment = VerticalAlignment.Center;
         // GetForgroundColor picks the text color from the background color, so the value text
         // stays readable on it.
         var color = cp.ColorValue.ToMediaColor();
         tb.Background = new SolidColorBrush(color);
         var fg = color.GetForgroundColor();
         tb.Foreground = new SolidColorBrush(fg);
      }

      public event PropertyChangedEventHandler PropertyChanged;
      public void OnPropertyChanged(string name)
      {
         PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
      }
      
      /// <summary>
      /// A null selection finds no category and leaves the placeholder row.
      /// </summary>
      private void OnChangeCategory(object sender, SelectionChangedEventArgs e)
      {
         ListBox lb = sender as ListBox;
         if ( lb != null )
         {
            string categoryName = lb.SelectedItem as string;
            mCurrentCategory = FindCategoryByName(categoryName);
            SetupCategoryItems();
         }
      }

      /// <summary>
      /// A null IsChecked (indeterminate state) is ignored, and the value is written only when it
      /// differs, so leaving an unchanged checkbox does not mark the dialog changed.
      /// </summary>
      private void OnBoolChange(object sender, RoutedEventArgs e)
      {
         CheckBox cb = sender as CheckBox;
         IBoolPreference bp = cb?.DataContext as IBoolPreference;

         if ( bp != null )
         {
            if ( cb.IsChecked.HasValue )
            {
               bool isChecked = cb.IsChecked.Value;
               if ( bp.BoolValue != isChecked )
               {
                  bp.BoolValue = isChecked;
                  mChanged = true;
               }
            }
         }
      }

      /// <summary>
      /// SetValue reports whether the value was applied. mUpdateColors runs only for an applied
      /// change of the option named exactly "Color Scheme", because &amp;&amp; short-circuits, and
      /// a true result rebuilds every row, including this combo.
      /// </summary>
      private void OnOptionChange(object sender, RoutedEventArgs e)
      {
         ComboBox cb = sender as ComboBox;
         IOptionPreference op = cb?.DataContext as IOptionPreference;

         if ( op != null )
         {
            string newValue = cb.SelectedItem as string;
            bool setValue = op.SetValue(newValue);
            if ( setValue )
            {
               if ( op.Name == "Color Scheme" && mUpdateColors() )
               {
                  SetupCategoryItems();
               }
            }
            // OR-ing keeps an earlier true when this change was not applied.
            mChanged |= setValue;
         }
      }

      /// <summary>
      /// Only text that differs from the stored value is applied; if SetValue rejects it, the box
      /// goes back to the stored ValueText and mChanged stays as it was.
      /// </summary>
      private void OnStringChange(object sender, RoutedEventArgs e)
      {
         TextBox tb = sender as TextBox;
         IPreferenceItem pref = tb?.DataContext as IPreferenceItem;

         if ( pref != null )
         {
            if ( pref.ValueText != tb.Text && tb.Text != null )
            {
               if ( !pref.SetValue(tb.Text) )
               {
                  tb.Text = pref.ValueText;
               }
               else
               {
                  mChanged = true;
               }
            }
         }

      }

      /// <summary>
      /// mChanged is set whenever the callback runs, whatever it did; a thrown exception becomes a
      /// warning box instead of leaving the handler.
      /// </summary>
      private void ShowDialogDialog(object sender, RoutedEventArgs e)
      {
         try
         {
            Button button = sender as Button;
            if ( button == null )
            {
               return;
            }

            IDialogPreference dp = button.DataContext as IDialogPreference;
            if ( dp != null )
            {
               if ( dp.DialogValue != null )
               {
                  dp.DialogValue();
                  mChanged = true;
               }
            }
         }
         catch ( Exception ex )
         {
            MessageBox.Show("Error in  Dialog, you may wish to reset default preferences, or manually edit the preferences file in the Custom Data folder. Error: " + ex.Message, Core.Licensing.Product.Information.Name, MessageBoxButton.OK, MessageBoxImage.Warning);
         }
      }

      /// <summary>
      /// Uses the Windows Forms font dialog. For FixedSize preferences, setting both MinSize and
      /// MaxSize to 12 pins the size. The new font is applied only on OK and only when it differs,
      /// and it passes through FontToString and SetValue so the preference can still reject it.
      /// </summary>
      private void ShowFontDialog(object sender, RoutedEventArgs e)
      {
         try
         {
            Button button = sender as Button;
            if ( button == null )
            {
               return;
            }

            TextBox tb = button.DataContext as TextBox;
            if ( tb == null )
            {
               return;
            }

            IFontPreference fp = tb.DataContext as IFontPreference;
            if ( fp != null )
            {
               System.Windows.Forms.FontDialog fd = new System.Windows.Forms.FontDialog();
               fd.FontMustExist = true;
               fd.Font = fp.FontValue.ToDrawingFont();
               if ( fp.FixedSize )
               {
                  fd.MinSize = 12;
                  fd.MaxSize = 12;
               }
               System.Windows.Forms.DialogResult result = fd.ShowDialog();
               IXRARIXFont newFont = fd.Font.ToIXRARIXFont();
               if ( System.Windows.Forms.DialogResult.OK == result && newFont != fp.FontValue )
               {
                  string value = FontPreference.FontToString(newFont);
                  if ( fp.SetValue(value) )
                  {
                     SetupTextBoxFont(tb, fp);
                     mChanged = true;
                  }
               }
            }

         }
         catch ( Exception ex )
         {
            MessageBox.Show("Error in Font Dialog, you may wish to reset default preferences, or manually edit the preferences file in the Custom Data folder. Error: " + ex.Message, Core.Licensing.Product.Information.Name, MessageBoxButton.OK, MessageBoxImage.Warning);
         }
      }

      /// <summary>
      /// Seeds the first custom color slot with the current color (ToOle gives the Win32 BGR form).
      /// ARGB values are compared, so picking the same color marks nothing changed.
      /// </summary>
      private void ShowColorDialog(object sender, RoutedEventArgs e)
      {
         Button button = sender as Button;
         if ( button == null )
         {
            return;
         }

         TextBox tb = button.DataContext as TextBox;
         if ( tb == null )
         {
            return;
         }

         IColorPreference cp = tb.DataContext as IColorPreference;
         if ( cp != null )
         {
            var cd = new System.Windows.Forms.ColorDialog();
            cd.Color = cp.ColorValue.ToDrawingColor();
            cd.AnyColor = true;
            cd.CustomColors = new int[] { ColorTranslator.ToOle(cp.ColorValue.ToDrawingColor()) };
            var result = cd.ShowDialog();
            if ( System.Windows.Forms.DialogResult.OK == result )
            {
               if ( cd.Color.ToArgb() != cp.ColorValue.ToArgb() )
               {
                  cp.ColorValue = IXRARIXColor.FromArgb(cd.Color.ToArgb());
                  SetupTextBoxColor(tb, cp);
                  mChanged = true;
                  ColorsChanged = true;
               }
            }
         }
      }

      /// <summary>
      /// FileExtensions is passed on as a Windows Forms filter string, so it has to use the
      /// "description|pattern" form. The box text is updated only when SetValue accepts the chosen
      /// path.
      /// </summary>
      private void ShowFileDialog(object sender, RoutedEventArgs e)
      {
         Button button = sender as Button;
         if ( button == null )
         {
            return;
         }


         TextBox tb = button.DataContext as TextBox;
         if ( tb == null )
         {
            return;
         }

         IStringPreference sp = tb.DataContext as IStringPreference;
         if ( sp != null && sp.IsFile )
         {
            var fd = new System.Windows.Forms.OpenFileDialog();
            fd.Title = "Select a File";
            fd.CheckFileExists = true;
            fd.Filter = sp.FileExtensions;
            var result = fd.ShowDialog();
            string file = null;
            if ( System.Windows.Forms.DialogResult.OK == result )
            {
               file = fd.FileName;
               if ( sp.SetValue(file) )
               {
                  tb.Text = file;
                  mChanged = true;
               }
            }
         }
      }

      /// <summary>
      /// The selected index is stored before closing so the next dialog opens on the same category;
      /// saving is skipped when nothing changed.
      /// </summary>
      private void OnClose(object sender, EventArgs e)
      {
         smLastIndex = mCategoryListBox.SelectedIndex;
         if ( mChanged )
         {
            mPreferences.Save();
         }
         Close();
      }

      /// <summary>
      /// Both sets are reset and saved at once, and plot settings files are cleared; the dialog
      /// then closes without storing the category index or checking mChanged.
      /// </summary>
      private void OnRestoreDefaults(object sender, RoutedEventArgs e)
      {
         mSettings?.ResetDefaults();
         mSettings?.Save();
         mPreferences.ResetDefaults();
         mPreferences.Save();
         PlotBase.ClearSettingsFiles();
         MessageBox.Show("Preferences were reset to default values. You may need to restart " + Core.Licensing.Product.Information.Name + " to see all changes.", Core.Licensing.Product.Information.Name, MessageBoxButton.OK, MessageBoxImage.Information);
         Close();
      }
   }
}
