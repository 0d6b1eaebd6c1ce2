/*
 * Changes which BaseData objects are selected, by calling PrivateProjectSelect on them, and
 * reports the result as a Selection-type Change. Each public method first records every object's
 * IsSelected flag, then applies the change, then passes the snapshot to BuildChange, which pairs
 * flags and objects by position. So allObjects must yield the same objects in the same order each
 * time it is enumerated. Ctrl switches from replacing the selection to toggling it; Shift extends
 * a click to matching objects of the same type.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using IXRARIX.Core.Utility;
using IXRARIX.ConcreteBending.Data.Structure;
using IXRARIX.Data;
using IXRARIX.Data.Management;

namespace IXRARIX.ConcreteBending.Data {
    public static class Selection {

        /// <summary>
        /// ToList copies the current matches, so the returned sequence does not shift when
        /// selection changes later.
        /// </summary>
        public static IEnumerable<BaseData> SelectedItems(IEnumerable<BaseData> allObjects) => allObjects.Where(obj => obj.IsSelected).ToList();

        public static Change UnselectAllData(IEnumerable<BaseData> allObjects) {
            List<bool> previous = allObjects.Select(o => o.IsSelected).ToList();
            InternalUnselectAllData(allObjects);
            return BuildChange(previous, allObjects);
        }

        /// <summary>
        /// Only objects that are currently selected receive Unset.
        /// </summary>
        private static void InternalUnselectAllData(IEnumerable<BaseData> allObjects) {
            foreach (BaseData data in allObjects) {
                if (data.IsSelected) {
                    data.PrivateProjectSelect(BaseData.SelectAction.Unset);
                }
            }
        }
        
        
        /// <summary>
        /// Toggles the selection of every item that does not defer selection.
        /// </summary>
        public static Change InvertSelection(IEnumerable<BaseData> allObjects) {
            // Objects that defer selection are still in the snapshot, so the positions stay
            // aligned with allObjects; they are simply not toggled.
            List<bool> previous = allObjects.Select(o => o.IsSelected).ToList();

            foreach (BaseData data in allObjects) {
                if (!data.DefersSelection) {
                    data.PrivateProjectSelect(BaseData.SelectAction.Toggle);
                }
            }

            return BuildChange(previous, allObjects);
        }


        /// <summary>
        /// Without Ctrl, the whole selection is cleared first and the item is then Set. With Ctrl,
        /// the existing selection stays and the item is toggled.
        /// </summary>
        public static Change ChangeSelection(IEnumerable<BaseData> allObjects, BaseData item, bool isCtrlKeyDown, bool isShiftKeyDown) {
            Debugging.AssertObject(item, "item");
            List<bool> previous = allObjects.Select(o => o.IsSelected).ToList();
            
            if (!isCtrlKeyDown) {
                InternalUnselectAllData(allObjects);
            }

            SetDataSelection(allObjects, item, isCtrlKeyDown, isShiftKeyDown);

            return BuildChange(previous, allObjects);
        }

        public static Change ChangeSelection(IEnumerable<BaseData> allObjects, IEnumerable<BaseData> itemList, bool isCtrlKeyDown) {
            Debugging.AssertObject(itemList, "itemList");
            List<bool> previous = allObjects.Select(o => o.IsSelected).ToList();

            if (!isCtrlKeyDown) {
                InternalUnselectAllData(allObjects);
            }

            // With an empty list, the only possible change is the clearing above, made when Ctrl
            // is up.
            if (itemList.Count() == 0) {
                return BuildChange(previous, allObjects);
            }

            SetListSelection(allObjects, itemList, isCtrlKeyDown);

            return BuildChange(previous, allObjects);
        }

        private static void SetListSelection(IEnumerable<BaseData> allObjects, IEnumerable<BaseData> itemList, bool isCtrlKeyDown) {
            foreach (BaseData item in itemList) {
                // Shift is always passed as false here, so a list selection never extends to
                // matching objects.
                SetDataSelection(allObjects, item, isCtrlKeyDown, false);
            }
        }

        private static void SetDataSelection(IEnumerable<BaseData> allObjects, BaseData item, bool isCtrlKeyDown,
            bool isShiftKeyDown) {

            var action = BaseData.SelectAction.Set;
            if (isCtrlKeyDown) {
                action = BaseData.SelectAction.Toggle;
            }

            if (isShiftKeyDown) {

                // The type match is exact (GetType equality), so subclasses of the clicked item's
                // type are not included, and hidden objects are dropped. Members are narrowed
                // further to those with the same Source as the clicked member.
                var type = item.GetType();
                IEnumerable<BaseData> objects = allObjects.Where(obj => obj.GetType() == type).ToList();

                objects = objects.Where(obj => obj.IsGraphicsVisible).ToList();

                if (type == typeof(Member)) {
                    var member = item as Member;
                    objects = objects.Where(m => ((Member) m).Source == member.Source).ToList();
                }



                // With Ctrl and Shift together, the group shrinks to objects that share the
                // clicked item's name prefix, or to the item alone if its name has no prefix. The
                // group is then Set rather than toggled, so objects in it that are already
                // selected stay selected.
                if (isCtrlKeyDown) {
                    string prefix;
                    if (NameComparer.HasNamePrefix(item.Name, out prefix)) {
                        objects = objects.Where(obj => NameComparer.HasSameNamePrefix(obj.Name, prefix)).ToList();
                    } else {
                        objects = new[] {item};
                    }

                    action = BaseData.SelectAction.Set;
                }

                foreach (var data in objects) {
                    data.PrivateProjectSelect(action);
                }
            } else {
                item.PrivateProjectSelect(action);
            }
        }

        /// <summary>
        /// Walks the snapshot and the objects side by side, stopping at the shorter sequence, and
        /// adds each object whose flag changed. For example, with snapshot [true, false, false] and
        /// current flags [false, false, true], the first and third objects are added to the change.
        /// </summary>
        private static Change BuildChange(List<bool> previous, IEnumerable<BaseData> allData) {
            Change change = new Change(ChangeType.Selection);

            using (var firstEnumerator = ((IEnumerable<bool>) previous).GetEnumerator())
            using (var secondEnumerator = allData.GetEnumerator()) {
                while (firstEnumerator.MoveNext() && secondEnumerator.MoveNext()) {
                    if (firstEnumerator.Current != secondEnumerator.Current.IsSelected) {
                        change.Modify(secondEnumerator.Current);
                    }
                }
            }

            return change;
        }
    }
}
