/*
 * List box that shows a fixed snapshot of database shapes and tracks one selected shape, acting as
 * its own binding source. Changing SelectedShape raises PropertyChanged and then calls the
 * delegate registered through SetChangeDelegate, so the owner hears about every new selection.
 * SetSelectedShape selects from outside by shape identity rather than by reference and scrolls the
 * match into view.
 */
using IXRARIX.Data.Shapes.Database;
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.ComponentModel;
using System.Linq;
using System.Windows.Controls;

namespace IXRARIX.UI.Dialogs.Shapes
{
    public partial class ShapeList : ListBox, INotifyPropertyChanged
    {
        private ImmutableList<DB_Base> mShapes;
        private DB_Base mSelectedShape;
        private Action<DB_Base> mOnShapeChanged;

        public ShapeList(IEnumerable<DB_Base> shapes)
        {
            mShapes = shapes.ToImmutableList();
            // A no-op default lets the SelectedShape setter call the delegate without a null check
            // before SetChangeDelegate is used.
            mOnShapeChanged = s => { };
            mSelectedShape = mShapes.FirstOrDefault();

            DataContext = this;
            InitializeComponent();
            ItemsSource = mShapes;
        }

        #region Functions
        public void SetSelectedShape(DB_Base shape)
        {
            // Matches with IsSameShape because the given object may be a different instance; with
            // no match it falls back to the first shape, and First throws when the list is empty.
            SelectedShape = mShapes.FirstOrDefault(s => s.IsSameShape(shape)) ?? mShapes.First();
            ScrollIntoView(SelectedShape);
        }

        public void SetChangeDelegate(Action<DB_Base> onShapeChanged)
        {
            mOnShapeChanged = onShapeChanged;
        }
        #endregion

        #region Properties
        public DB_Base SelectedShape
        {
            get => mSelectedShape;
            set
            {
                // Reference comparison, so assigning the current shape again raises nothing and
                // does not call the delegate.
                if (mSelectedShape != value)
                {
                    mSelectedShape = value;
                    OnPropertyChanged(nameof(SelectedShape));
                    mOnShapeChanged(SelectedShape);
                }
            }
        }
        #endregion

        #region Handle PropertyChanged
        public event PropertyChangedEventHandler PropertyChanged;
        private void OnPropertyChanged(string info)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(info));
        }
        #endregion
    }
}
