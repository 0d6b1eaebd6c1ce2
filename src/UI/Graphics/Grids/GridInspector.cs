/*
 * Lets a property inspector manage the project's grids through a private UIGridManager that lists
 * the stored grids by name, toggles their visibility, opens the add/remove dialog and edits one
 * selected grid as a GridBuilder. When the inspector reports an edit, OnObjectsModified asks
 * GridManager.Manager to replace the stored grid with the builder's immutable form. The
 * broadcaster runs after each accepted change. The selected builder and the name it was loaded
 * under are kept together, because the builder's name can be edited before it is stored.
 */
using IXRARIX.Core.Licensing;
using IXRARIX.Core.Utility.Reflection;
using IXRARIX.Data;
using IXRARIX.Data.Grids;
using IXRARIX.UI.Inspector;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;

namespace IXRARIX.UI.Graphics.Grids;

public class GridInspector : SingleInspector
{
    private readonly UIGridManager mGrid;

    /// <param name="broadCaster">Called after a grid change has been accepted.</param>
    /// <param name="xyOnly">Whether grids are edited in the XY plane only.</param>
    public GridInspector(Action broadCaster, bool xyOnly) : this(new UIGridManager(broadCaster, xyOnly))
    {
    }

    private GridInspector(UIGridManager grid) : base(grid)
    {
        mGrid = grid;
    }

    /// <summary>
    /// Informs the Grid Manager that a modification to a grid has been made.
    /// </summary>
    public override void OnObjectsModified()
    {
        mGrid.Modify();
        base.OnObjectsModified();
    }


    /// <summary>
    /// Refresh runs even when the selection is kept, so the displayed values follow the changed
    /// data.
    /// </summary>
    public void OnChange(bool isProjectChange)
    {
        mGrid.OnChange(isProjectChange);
        Refresh();
    }

    public void AddOrRemoveGrids()
    {
        mGrid.AddOrRemoveGrids();
    }

    protected override List<string> CustomCategoryOrder(IEnumerable<string> categoryNames)
    {
        var cats = categoryNames.ToList();
        // The two moves put Location second and Orientation third. For example, [A, Orientation,
        // B, Location] becomes [A, Location, Orientation, B]. A category is inserted even when it
        // was not in the list.
        MoveToSecondPosition("Orientation", ref cats);
        MoveToSecondPosition("Location", ref cats);
        return cats;
    }

    private static void MoveToSecondPosition(string cat, ref List<string> cats)
    {
        cats.Remove(cat);
        cats.Insert(1, cat);
    }

    private class UIGridManager : UIObject
    {
        private GridBuilder mSelectedGrid;
        /// <summary>
        /// Name of the selected grid when it was last loaded or stored; this is the key Modify uses
        /// to find the stored grid.
        /// </summary>
        private string mSelectedName;
        private readonly Action mBroadCaster;
        private readonly bool mXYOnly;

        public UIGridManager(Action broadCaster, bool xyOnly)
        {
            mBroadCaster = broadCaster;
            mXYOnly = xyOnly;
            Selected = Init();
        }

        public void OnChange(bool isProjectChange)
        {
            // On a project change, the selection falls back to the first grid by name when its
            // immutable form is no longer among the stored grids.
            if (isProjectChange)
                if (!AvailableGrids.Contains(Selected?.ToImmutableBase()))
                    Selected = Init();
        }

        [Description("Select the ellipsis button to bring up a dialog which allows you to add grids to the currently active list.")]
        [Category("Grid Manager"), DisplayName("Add or Remove"), DialogControl]
        public string AddRemoveGridButton => "Edit List";


        [Category("Grid Manager"), Description("Select the grids that you want displayed."), DisplayName("Visible Grids"), BooleanText("Shown", "Hidden")]
        public Dictionary<string, bool> VisList => AvailableGrids.ToDictionary(g => g.Name, g => g.IsVisible);


        [Category("Grid Manager"), StringComboBox]
        [Description("Select the grid whose properties are to be changed.")]
        [DisplayName("Modify Grid")]
        public string CurrentGrid
        {
            get => Selected?.Name;

            // Loads a fresh builder from the stored grid with that name. An unknown or null name
            // clears the selection.
            set => Selected = ByName(value)?.ToBuilder();
        }


        public GridBuilder Selected
        {
            get => mSelectedGrid;

            // Each selected builder gets the inspector's XY-only flag, and the categories are
            // rebuilt for the new object.
            set
            {
                mSelectedGrid = value;
                mSelectedName = value?.Name;
                if (mSelectedGrid != null)
                    mSelectedGrid.XYOnly = mXYOnly;
                InvalidateCategories();
            }
        }

        public void Modify()
        {
            // The stored grid is looked up by the name it had when it was last loaded or stored.
            Modify(ByName(mSelectedName), Selected?.ToImmutableBase());
        }

        /// <summary>
        /// A non-null return from the store is an error message. After showing it, reselecting by
        /// the old name reloads the stored grid and discards the builder's edits.
        /// </summary>
        private void Modify(BaseGrid current, BaseGrid template)
        {
            var rv = GridManager.Manager.Modify(current, template);
            if (rv != null)
            {
                MessageBox.Show(rv, Product.Information.Name, MessageBoxButton.OK, MessageBoxImage.Exclamation);

                CurrentGrid = mSelectedName;
            }
            else
            {
                // The store adds the grid last, under a name made unique among the other grids,
                // which can differ from the name typed in the builder.
                if (current != null && current.Name == mSelectedName)
                    mSelectedName = Selected.Name = GridManager.Manager.Grids.Last().Name;
                mBroadCaster();
            }
        }

        public override IReadOnlyList<string> StringDropDownOptions(string propertyName)
        {
            if (propertyName != nameof(CurrentGrid))
                return base.StringDropDownOptions(propertyName);
            var gridNames = AvailableGrids.Select(g => g.Name).ToList();
            return gridNames;
        }

        public override void SetDynamicValue(string propertyName, string key, object value)
        {
            if (propertyName == nameof(VisList))
            {
                // Visibility is changed on a copy built from the stored grid, so the selected
                // builder's unsaved edits are not stored with it. The selection is then replaced
                // when it is the toggled grid, so it does not keep the old visibility.
                var grd = AvailableGrids.FirstOrDefault(g => g.Name == key)?.ToBuilder();
                if (grd != null)
                {
                    grd.IsVisible = (bool) value;
                    Modify(ByName(key), grd.ToImmutableBase());
                    if (CurrentGrid == key)
                        Selected = grd;
                }
            }
            base.SetDynamicValue(propertyName, key, value);
        }

        public override void ShowDialog(string propertyName)
        {
            AddOrRemoveGrids();
        }


        public void AddOrRemoveGrids()
        {
            // Snapshot taken before the dialog, so grids the dialog adds can be found with Except.
            var vars = GridManager.Manager.Grids.ToList();

            var dlg = new AddRemoveGrids(mXYOnly);
            var temp = dlg.ShowDialog();
            bool correctValue = true;
            if (temp == correctValue)
            {
                // The first newly added grid becomes the selection. If none was added and the
                // selected grid was removed, the first grid by name is selected. Otherwise only
                // the categories are refreshed.
                var variables = GridManager.Manager.Grids.Except(vars).ToList();
                if (variables.Any())
                    Selected = variables[0].ToBuilder();
                else if (ByName(Selected?.Name) == null)
                    Selected = Init();
                else
                    InvalidateCategories();
                mBroadCaster();
            }
        }

        /// <summary>
        /// Sorting by name sets the order of the dropdown and the visibility list, and decides
        /// which grid Init picks.
        /// </summary>
        private IEnumerable<BaseGrid> AvailableGrids => GridManager.Manager.Grids.OrderBy(g => g.Name);

        private GridBuilder Init()
        {
            return AvailableGrids.FirstOrDefault()?.ToBuilder();
        }

        private BaseGrid ByName(string name)
        {
            return AvailableGrids.FirstOrDefault(g => g.Name == name);
        }
    }
}
