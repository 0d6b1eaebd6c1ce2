using System;
using System.Collections.Generic;
using System.Linq;
using IXRARIX.Core.Utility;
namespace IXRARIX.Data.Management
{
    /// <summary>
    /// Keeps track of selection changes. Project implementations are responsible for notifying the UI about
    /// the the changes via a SelectionChanger.
    /// </summary>
    public abstract class Selection<TChange> where TChange : IChange
    {
        protected abstract TChange BuildSelectionChange();
        protected abstract void Modify(TChange change, BaseData item);
        protected abstract bool IsGraphicsVisible(BaseData item);

        /// <summary>
        /// See class comments.
        /// allObjects should not include new objects 
        /// </summary>
        public TChange UnselectAllData(IEnumerable<BaseData> allObjects)
        {
            // The previous flags are captured as a list before any change, so later comparison is
            // positional; allObjects must enumerate in the same order each time it is walked.
            var previous = allObjects.Select(o => o.IsSelected).ToList(); //previous selection items
            InternalUnselectAllData(allObjects);

            return BuildChange(previous, allObjects);
        }

        private void InternalUnselectAllData(IEnumerable<BaseData> allObjects)
        {
            foreach (var item in allObjects)
            {
                if (item.IsSelected)
                {
                    item.PrivateProjectSelect(BaseData.SelectAction.Unset);
                }
            }
        }

        /// <summary>
        /// See class comments.
        /// allObjects should not include new objects 
        /// </summary>
        public TChange InvertSelection(IEnumerable<BaseData> allObjects)
        {
            //we wait to set selection in case allObjects is realized
            var previous = allObjects.Select(o => o.IsSelected).ToList(); //previous selection items
            foreach (var item in allObjects)
            {
                // Items that defer selection keep their state here, while all other items flip.
                if (!item.DefersSelection)
                {
                    item.PrivateProjectSelect(BaseData.SelectAction.Toggle);
                }
            }

            return BuildChange(previous, allObjects);
        }

        /// <summary>
        /// See class comments.
        /// allObjects should not include new objects and item passed into parameters should also be included in allObjects 
        /// </summary>
        public TChange ChangeSelection(IEnumerable<BaseData> allObjects, BaseData item, bool isCtrlKeyDown, bool isShiftKeyDown)
        {
            item.AssertObject("item");

            //we wait to set selection in case allObjects is realized
            var previous = allObjects.Select(o => o.IsSelected).ToList(); //previous selection items
            // Without Ctrl, the new selection replaces the old one; with Ctrl, it adds to or
            // toggles the existing selection.
            if (!isCtrlKeyDown)
            {
                InternalUnselectAllData(allObjects);
            }
            SetDataSelection(allObjects, item, isCtrlKeyDown, isShiftKeyDown);

            return BuildChange(previous, allObjects);
        }

        /// <summary>
        /// See class comments.
        /// allObjects should not include new objects and all items in itemList should also be included in allObjects 
        /// </summary>
        public TChange ChangeSelection(IEnumerable<BaseData> allObjects, IEnumerable<BaseData> itemList, bool isCtrlKeyDown)
        {
            itemList.AssertObject("itemList");
            //we wait to set selection in case allObjects is realized
            var previous = allObjects.Select(o => o.IsSelected).ToList(); //previous selection items
            if (!isCtrlKeyDown)
            {
                InternalUnselectAllData(allObjects);                
            }
            // An empty list still returns a change, which records the unselect-all when Ctrl is up
            // and is empty otherwise.
            if (itemList.Count() == 0)
            {
                //nothing else to do--selection change is internal unselect all
                return BuildChange(previous, allObjects);
            }

            SetListSelection(allObjects, itemList, isCtrlKeyDown);
            return BuildChange(previous, allObjects);
        }

        private void SetListSelection(IEnumerable<BaseData> allObjects, IEnumerable<BaseData> itemList, bool isCtrlKeyDown)
        {
            foreach (var item in itemList)
            {
                SetDataSelection(allObjects, item, isCtrlKeyDown, false);
            }
        }

        private void SetDataSelection(IEnumerable<BaseData> allObjects, BaseData item, bool isCtrlKeyDown, bool isShiftKeyDown)
        {
            var action = isCtrlKeyDown ? BaseData.SelectAction.Toggle : BaseData.SelectAction.Set;
            if (isShiftKeyDown)
            {
                var type = item.GetType();
                //Visibility affects ShiftKey behaviour because the user should NOT be able to select/toggle geometry that they can't see
                var allOfType = allObjects.Where(obj => obj.GetType() == type).ToList();
                var skipInvisibleList = allOfType.Where(obj => IsGraphicsVisible(obj)).ToList();

                IEnumerable<BaseData> dataList = skipInvisibleList;
                // With Ctrl and Shift together, the action becomes Set rather than Toggle, and the
                // set narrows to visible items sharing the clicked item's name prefix, or just the
                // item itself when it has no prefix.
                if (isCtrlKeyDown)
                {
                    //Only items with the same name prefix as item can be toggled
                    string prefix;
                    dataList = HasNamePrefix(item, out prefix) 
                        ? dataList.Where(obj => HasSameNamePrefix(obj, prefix)).ToList()
                        : new[] { item };
                    action = BaseData.SelectAction.Set;
                }
                foreach (var data in dataList)
                {
                    data.PrivateProjectSelect(action);
                }
            }
            else
            {
                item.PrivateProjectSelect(action);
            }
        }

        private bool HasNamePrefix(BaseData item, out string prefix)
        {
            prefix = Prefix(item);
            return !string.IsNullOrWhiteSpace(prefix);
        }

        private bool HasSameNamePrefix(BaseData item, string prefix)
        {
            var otherPrefix = Prefix(item);
            // Two items match only when both prefixes are non-blank and equal, so items without a
            // prefix never match each other.
            return !string.IsNullOrWhiteSpace(otherPrefix) && !string.IsNullOrWhiteSpace(prefix) && otherPrefix == prefix;
        }

        private string Prefix(BaseData item)
        {
            try
            {
                // Trailing characters that are not letters are dropped, so a name like "Beam 12"
                // gives the prefix "Beam"; a name that is null or empty ends in a caught exception
                // or an empty prefix, and either counts as no prefix.
                return PrefixName(item).Reverse().SkipWhile(c => Char.IsWhiteSpace(c) || !Char.IsLetter(c))
                    .Reverse().Map((seq) => String.Concat(seq));
            }
            catch
            {
                return null;
            }
        }

        protected virtual string PrefixName(BaseData item)
        {
            return item.Name;
        }

        private TChange BuildChange(List<bool> previous, IEnumerable<BaseData> allData)
        {
            //need separate build function to minimize boiler-plate code for leaf classes
            var change = BuildSelectionChange();
            using (var pIter = previous.GetEnumerator())
            using (var dataIter = allData.GetEnumerator())
            {
                // Items are compared pairwise by position, so a change is recorded only for an
                // item whose IsSelected differs from its captured flag; if the sequences differ in
                // length, the extra items are ignored.
                while (pIter.MoveNext() && dataIter.MoveNext())
                {
                    if (pIter.Current != dataIter.Current.IsSelected)
                    {
                        Modify(change, dataIter.Current);
                    }
                }
            }

            return change;
        }
    }
}
