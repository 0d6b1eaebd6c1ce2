/*
 * Holds the selection and expansion flags of an item shown in a tree view and reports each change
 * of either through INotifyPropertyChanged, so a bound view can refresh. Both setters and
 * RestoreExpandedState store the value first and then raise PropertyChanged with the property's
 * name, even when the new value equals the old one.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace IXRARIX.ConcreteBending.Controls
{
    /// <summary>
    /// The base class of items of type <see cref="TreeView" />.
    /// </summary>
    public class TreeViewItemBase : INotifyPropertyChanged
    {
        //------------------------------------------------------------------------	
        private bool mIsSelected;
        private bool mIsExpanded;

        //------------------------------------------------------------------------
        // Public interfaces

        public bool IsSelected
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return this.mIsSelected; }

            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                this.mIsSelected = value;
                // The string must match the property name exactly, or bindings listening for
                // IsSelected will not refresh.
                this.NotifyPropertyChanged("IsSelected");
            }
        }

        public bool IsExpanded
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return this.mIsExpanded; }

            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                this.mIsExpanded = value;
                this.NotifyPropertyChanged("IsExpanded");
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void RestoreExpandedState(bool shouldExpand)
        {
            // Has the same effect as assigning IsExpanded: the field is set and IsExpanded is
            // raised, whatever the previous value was.
            this.mIsExpanded = shouldExpand;
            this.NotifyPropertyChanged("IsExpanded");
        }

        //------------------------------------------------------------------------
        // INotifyPropertyChanged members

        public event PropertyChangedEventHandler PropertyChanged;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void NotifyPropertyChanged(string propName)
        {
            // With no subscribers the event is null, so the call does nothing.
            if (this.PropertyChanged != null)
                this.PropertyChanged(this, new PropertyChangedEventArgs(propName));
        }
    }
}
