/*
 * Defines the item type nested in CheckedListBox. Each item pairs a display string with a checked
 * flag and raises PropertyChanged when either is set, so a bound check box and the box's
 * SelectedCount and SelectedItems queries read the same state.
 */
using System.ComponentModel;
using IXRARIX.Core.Utility;

namespace IXRARIX.UI.Controls
{
    public partial class CheckedListBox
    {
        public class CheckedListItem : INotifyPropertyChanged
        {
            // Constructors
            public CheckedListItem()
            {}

            public CheckedListItem(string text, bool isChecked = false)
            {
                // The asserted text is stored as given, and this constructor raises no change
                // event.
                Debugging.AssertString(text, nameof(text));
                mText = text;
                mIsChecked = isChecked;

            }

            // Public properties
            public string Text
            {
                get => mText;
                set
                {
                    // A null assignment is ignored, so Text keeps its last value and raises no
                    // notification.
                    if (value != null)
                    {
                        mText = value;
                        OnPropertyChanged("Text");
                    }
                }
            }

            public bool IsChecked
            {
                get => mIsChecked;
                set
                {
                    // The event is raised on every set, even when the value is unchanged.
                    mIsChecked = value;
                    OnPropertyChanged("IsChecked");
                }
            }


            // INotifyPropertyChanged
            // ----------------------
            /// <summary> 
            /// PropertyChangedEventHandler 
            /// </summary> 
            public event PropertyChangedEventHandler PropertyChanged;

            private void OnPropertyChanged(string propName)
            {
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propName));
            }

            private bool mIsChecked;
            private string mText;
        }
    }
}
