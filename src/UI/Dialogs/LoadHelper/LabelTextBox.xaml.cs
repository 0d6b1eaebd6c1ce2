/*
 * User control that shows a label beside a text box, exposing the label text, box content and
 * label width as change-notifying properties that its own XAML binds to.
 */
using System.Windows.Controls;
using System.ComponentModel;
using System.Windows;

namespace IXRARIX.UI.Dialogs.LoadHelper {
  /// <summary>
  /// Interaction logic for LabelTextBox.xaml
  /// </summary>
  public partial class LabelTextBox : UserControl, INotifyPropertyChanged {
    private string mLabelText;
    private string mTextBoxContent;
    private double mLabelWidth;

    public LabelTextBox() {
      // The control is its own DataContext, set before InitializeComponent so the XAML bindings
      // resolve against these properties.
      DataContext = this;
      mLabelText = "Label";
      mTextBoxContent = string.Empty;
      // NaN is the WPF value for automatic width, so the label sizes to its text until a width is
      // set.
      mLabelWidth = double.NaN;
      InitializeComponent();
    }

    //
    // Properties
    //

    public string LabelText {
      get => mLabelText;
      set {
        mLabelText = value;
        OnPropertyChanged(nameof(LabelText));
      }
    }

    public string TextBoxContent {
      get => mTextBoxContent;
      set {
        mTextBoxContent = value;
        OnPropertyChanged(nameof(TextBoxContent));
      }
    }

    public double LabelWidth {
      get => mLabelWidth;
      set {
        mLabelWidth = value;
        OnPropertyChanged(nameof(LabelWidth));
      }
    }

    //
    // INotifyPropertyChanged implementation
    //

    public event PropertyChangedEventHandler PropertyChanged;

    private void OnPropertyChanged(string propertyName) {
      PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }
  }
}
