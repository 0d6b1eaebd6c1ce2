/*
 * Base class for bindable tree items. IsSelected and IsExpanded raise PropertyChanged on every
 * set, even when the value is unchanged. RestoreExpandedState can re-announce or overwrite the
 * expanded state.
 */
using System.ComponentModel;

namespace IXRARIX.Data.UI
{
    public class TreeViewItemBase : INotifyPropertyChanged
    {
        bool mIsSelected;
        public bool IsSelected
        {
            get { return mIsSelected; }
            set { mIsSelected = value; NotifyPropertyChanged("IsSelected"); }
        }

        bool mIsExpanded;
        public bool IsExpanded
        {
            get { return mIsExpanded; }
            set { mIsExpanded = value; NotifyPropertyChanged("IsExpanded"); }
        }

        /// <summary>
        /// With null, the expansion is left alone and only re-announced; otherwise the field is set
        /// directly, so the notification fires once.
        /// </summary>
        public void RestoreExpandedState(bool? shouldExpand = null)
        {
            //someone collpsed it before so refedine it too
            if (shouldExpand != null)
            {
                mIsExpanded = (bool)shouldExpand;
            }

            NotifyPropertyChanged("IsExpanded");
        }

        public event PropertyChangedEventHandler PropertyChanged;
        public void NotifyPropertyChanged(string propName)
        {
            // Skips raising when there are no subscribers.
            if (this.PropertyChanged != null)
                this.PropertyChanged(this, new PropertyChangedEventArgs(propName));
        }
    }
}
