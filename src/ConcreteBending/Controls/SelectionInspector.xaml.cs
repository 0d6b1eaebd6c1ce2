/*
 * Shows a drop-down of inspectors built from the subclass's factories, and displays the chosen one
 * in a second inspector control. OnChange drives the flow. With a project open, the first change
 * or any selection or progress change rebuilds the whole list. Other changes go to each cached
 * inspector, and only those that cannot handle the change are dropped. Closing the project empties
 * the list. The drop-down's options and chosen value read the shared list and current inspector,
 * so both must stay in step.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using IXRARIX.Core.Utility.Reflection;
using IXRARIX.Data;
using IXRARIX.UI.Inspector;
using IXRARIX.ConcreteBending.Data;
using IXRARIX.ConcreteBending.Inspectors;
using IXRARIX.ConcreteBending.Management;
using IXRARIX.Data.Management;
using Change = IXRARIX.ConcreteBending.Data.Change;

namespace IXRARIX.ConcreteBending.Controls
{
    public abstract partial class SelectionInspector
    {
        private List<BaseInspector> mCachedInspectors = new List<BaseInspector>();

        protected abstract string DisplayName { get; }
        protected abstract string Category { get; }
        protected abstract string Description { get; }
        protected abstract IEnumerable<Func<BaseInspector>> InspectorFactories { get; }

        public SelectionInspector()
        {
            InitializeComponent();
            // The drop-down control edits a UISelection that reads and writes this instance's
            // cached list and current inspector.
            mSelectionInspector.Inspector = new SingleInspector(new UISelection(this));
        }

        public void OnChange(Change change)
        {
            if (CB.Controller.IsProjectOpen)
            {
                // A null current inspector counts as the first change, so an empty list, whether
                // from the factories or from dropped inspectors, makes the next change build the
                // list afresh.
                if (FirstChangeWithProjectOpen || change.Type == ChangeType.Selection || change.Type == ChangeType.Progress)
                {
                    mCachedInspectors = CreateInspectors();
                    mCurrentInspector = mCachedInspectors.FirstOrDefault();
                }
                else
                {
                    RebuildOrRefresh(change);
                }
                // Refreshing the drop-down afterwards lets it pick up the new list of headings and
                // the chosen heading.
                mSelectionInspector.Inspector.Refresh();
            }
            else
            {
                mCurrentInspector = null;
                mCachedInspectors.Clear();
            }
        }

        private void RebuildOrRefresh(Change change)
        {
            bool rebuild = false;
            // Walks backwards so that RemoveAt does not shift items not yet visited; with three
            // inspectors where index 1 returns false, index 1 is removed and index 0 is still
            // checked at its original place.
            for (int i = mCachedInspectors.Count - 1; i >= 0; i--)
            {
                if (!mCachedInspectors[i].HandleChange(change))
                {
                    rebuild = true;
                    mCachedInspectors.RemoveAt(i);
                }
            }
            // Any removal resets the view to the first remaining inspector, even when the one
            // shown survived, or to null if none remain.
            if (rebuild)
            {
                mCurrentInspector = mCachedInspectors.FirstOrDefault();
            }
        }

        private Inspector mCurrentInspector
        {
            get { return mInspectorControl.Inspector; }
            set
            {
                mInspectorControl.Inspector = value;
                // Each new inspector is refreshed as soon as it is shown; assigning null just
                // clears the control.
                if (mInspectorControl.Inspector != null) { mInspectorControl.Inspector.Refresh(); }
            }
        }

        private bool FirstChangeWithProjectOpen => mCurrentInspector == null;

        private List<BaseInspector> CreateInspectors()
            => InspectorFactories.Select(f => f()).Where(ins => ins != null).ToList();

        private class UISelection : UIObject
        {
            private SelectionInspector mParent;
            public UISelection(SelectionInspector parent) => mParent = parent;

            [StringComboBox]
            public string SelectedInspector
            {
                get => mParent.mCurrentInspector?.Heading;
                set
                {
                    // Matches by heading, so with duplicate headings only the first can be chosen;
                    // an unknown heading, or the inspector already shown, changes nothing and
                    // triggers no refresh.
                    var inspector = mParent.mCachedInspectors.FirstOrDefault(ins => ins.Heading == value);
                    if (inspector != null && inspector != mParent.mCurrentInspector)
                    {
                        mParent.mCurrentInspector = inspector;
                    }
                }
            }

            public override IReadOnlyList<string> StringDropDownOptions(string propertyName)
                => mParent.mCachedInspectors.Select(insp => insp.Heading).ToList();
            public override string DisplayName(string propertyName) => mParent.DisplayName;
            public override string Category(string propertyName) => mParent.Category;
            public override string Description(string propertyName) => mParent.Description;
        }
    }
}
