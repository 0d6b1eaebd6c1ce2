/*
 * Runs a rename dialog for a unit style. It exposes FinalName with IDataErrorInfo validation,
 * commits on Enter or the accept button, and abandons on Escape or the cancel button. In both
 * cases Finished is raised, and the owner then reads FinalName: the trimmed name after an accept,
 * or null after a cancel.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using IXRARIX.Core.Utility;
using System.Collections.Immutable;

namespace IXRARIX.UI.Dialogs
{
    public partial class UnitStyleRenamer : INotifyPropertyChanged, IDataErrorInfo
    {
        public EventHandler Finished;

        readonly ImmutableList <string> mOtherStyleNames;
        string mFinalName;

        public UnitStyleRenamer (string currentStyle, ImmutableList <string> allStyles)
        {
            DataContext = this;
            // Only the first exact match of the current name is removed, so a style may keep its
            // own name or change only its case. Renaming Feet to feet passes because Feet is no
            // longer in the list.
            mOtherStyleNames = allStyles.Remove (currentStyle);
            mFinalName = currentStyle;
            InitializeComponent ();
            editStyleNameBox.KeyDown += EditStyleNameBox_KeyDown;
            Loaded += (s, e) => InitializeTextBox ();
        }

        void EditStyleNameBox_KeyDown (object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return) {
                Apply ();
                e.Handled = true;
            } else if (e.Key == Key.Escape) {
                Cancel ();
                e.Handled = true;
            }
        }

        public string FinalName {
            get { return
                mFinalName;
            }
            set {
                mFinalName = value;
                OnPropertyChanged("FinalName");
            }
        }

        void AcceptNameChangeClick (object sender, RoutedEventArgs e) => Apply ();

        void CancelNameChangeClick (object sender, RoutedEventArgs e) => Cancel ();

        void Apply ()
        {
            // remove whitespace.
            mFinalName = mFinalName?.Trim ();
            // The trim above writes the field directly, so no FinalName notification is raised. A
            // name of only spaces becomes empty and is rejected, while " Feet " is accepted as
            // Feet.
            if (ValidNameChange ()) {
                Finished?.Invoke (this, new EventArgs ());
            } else {
                MessageBox.Show ("Please enter a unique name.", "Edit Custom Unit Style", MessageBoxButton.OK,
                    MessageBoxImage.Exclamation);
                editStyleNameBox.Focus ();
            }
        }

        void Cancel ()
        {
            // Finished is raised the same way for accept and cancel, so the null name is how the
            // owner tells a cancel apart.
            FinalName = null;
            Finished?.Invoke (this, new EventArgs ());
        }

        void InitializeTextBox ()
        {
            editStyleNameBox.Text = FinalName;
            editStyleNameBox.SelectAll ();
            editStyleNameBox.Focus ();
        }

        bool ValidNameChange ()
        {
            return ValidateName () == null;
        }

        /// <summary>
        /// Apply and the IDataErrorInfo indexer both use this method, so the message shown while
        /// editing matches the check made on accept; null means the name is valid.
        /// </summary>
        string ValidateName () {
            if (string.IsNullOrEmpty (mFinalName)) {
                return "Please enter a style name.";
            }
            if (!StyleNameIsUnique (mFinalName)) {
                return "Style names must be unique.";
            }
            return null;
        }

        bool StyleNameIsUnique (string newName)
        {
            Debugging.AssertObject (newName, "The new style name name was null or empty.");
            return !mOtherStyleNames.Any (name => IsSameName (name, newName));
        }

        /// <summary>
        /// Ignores case and surrounding whitespace, so " Feet " and "feet" count as the same name.
        /// </summary>
        bool IsSameName (string start, string final) {
            return start.ToLower ().Trim () == final.ToLower ().Trim ();
        }

        #region IDataErrorInfo

        /// <summary>
        /// There is no object-level error; only FinalName is validated, through the indexer.
        /// </summary>
        public string Error => null;

        public string this[string propertyName] {
            get {
                if (propertyName == "FinalName") {
                    return ValidateName ();
                }
                return null;
            }
        }

        #endregion

        #region INotifyPropertyChanged

        // Implementing INotifyPropertyChanged
        public event PropertyChangedEventHandler PropertyChanged;

        void OnPropertyChanged (string propertyName)
        {
            PropertyChanged?.Invoke (this, new PropertyChangedEventArgs (propertyName));
        }

        #endregion
    }
}
