/*
 * Builds the property inspector for member loads selected in the visible service load case, with
 * each load wrapped in a UIMemberLoad. It adds two read-only Placement rows that list the loaded
 * members and their length range. The constructor picks wall or beam labels from the first load's
 * element source. CalculateTotals fills both rows whenever the items are built or the
 * inspector-level items are refreshed. Edits go to the controller, or in just-build mode the
 * edited templates replace the wrapped loads directly.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using IXRARIX.ConcreteBending.Data.Loads;
using IXRARIX.ConcreteBending.Data.Structure;
using static IXRARIX.ConcreteBending.Filters.ModelFilter;
using IXRARIX.ConcreteBending.Management;
using static IXRARIX.ConcreteBending.Management.CB;
using IXRARIX.ConcreteBending.Management.ViewModels.Loads;
using IXRARIX.Core.Units;
using IXRARIX.Data;
using IXRARIX.UI.Inspector;

namespace IXRARIX.ConcreteBending.Inspectors.Load
{
    public class MemberLoadInspector : BaseInspector<UIMemberLoad>
    {
        /// <summary>
        /// When true, edits stay in the UI wrappers instead of going to the controller.
        /// TryConstruct always passes false.
        /// </summary>
        private bool mJustBuild;
        private readonly ReadOnlyPropertyInfo mOnMembers;
        private readonly ReadOnlyPropertyInfo mLength;
        /// <summary>
        /// Set from the first load only. It stays false when the list is empty.
        /// </summary>
        private bool isWall;
        public static MemberLoadInspector TryConstruct()
        {
            var loads = GetUIMemberLoads();

            if (loads.Any())
            {
                return new MemberLoadInspector(loads, false);
            }

            return null;
        }

        private static IEnumerable<UIMemberLoad> GetUIMemberLoads()
        {
            LoadCase serviceCase = Filters.ModelFilter.Filter.VisibleServiceCase;

            if (CB.Controller.IsProjectOpen && serviceCase != null)
            {
                return serviceCase.MemberLoads.Where(d => d.IsSelected).Select(d => new UIMemberLoad(d, false)).ToList();
            }

            return Enumerable.Empty<UIMemberLoad>();
        }

        public MemberLoadInspector(IEnumerable<UIMemberLoad> uiMemberLoads, bool justBuild) : base(uiMemberLoads)
        {
            mJustBuild = justBuild;
            if (uiMemberLoads.Count() > 0)
            {
                // Only element 0 is checked, so a mixed selection of walls and beams uses the
                // labels of whichever load comes first.
                isWall = uiMemberLoads.ElementAt(0).WrappedLoad.Element.Source == MemberSource.LineSupport;
            }

            if (isWall)
            {
                mOnMembers = new ReadOnlyPropertyInfo("OnMembers", "On Wall(s)", "Wall(s) loaded",
                   "Placement", "error");
                mLength = new ReadOnlyPropertyInfo("Length", "Wall Length(s)", "Length of selected wall(s)",
                    "Placement", "error");
            }
            else
            {
                mOnMembers = new ReadOnlyPropertyInfo("OnMembers", "On Beam(s)", "Beam(s) loaded", "Placement", "error");
                mLength = new ReadOnlyPropertyInfo("Length", "Beam Length(s)", "Length of selected beams(s)",
                    "Placement", "error");
            }
        }

        protected override IEnumerable<UIMemberLoad> GetUIObjects()
        {
            return GetUIMemberLoads();
        }

        public override void OnObjectsModified()
        {
            var modified =
                InspectorUtilites.CollectModifiedObjects<MemberLoad, UIMemberLoad>(mObjects, GetPair);

            if (modified.Count > 0)
            {
                // In just-build mode each pair's template is swapped into the wrapper whose
                // WrappedLoad equals the pair's original. Pairs with no matching wrapper are
                // skipped.
                if (mJustBuild)
                {
                    foreach (var pair in modified)
                    {
                        var ui = mObjects.FirstOrDefault((candidate) => candidate.WrappedLoad == pair.Original);
                        if (ui != null)
                        {
                            ui.WrappedLoad = pair.Template;
                        }
                    }
                }
                else
                {
                    CB.Controller.ModifyLoads(modified);
                }
            }

            base.OnObjectsModified();
        }

        protected override List<IXRARIXPropertyInfo> InspectorItems()
        {
            List<IXRARIXPropertyInfo> uiProperties = base.InspectorItems();
            // Totals are computed before the two rows are appended, so the rows carry current
            // values when shown.
            CalculateTotals();

            uiProperties.Add(mOnMembers);
            uiProperties.Add(mLength);

            return uiProperties;
        }

        protected override void RefreshInspectorLevelItems()
        {
            // Recomputed before the base refresh so that the refreshed rows reflect the current
            // selection.
            CalculateTotals();
            base.RefreshInspectorLevelItems();
        }

        private void CalculateTotals()
        {
            string memberSum = "";
            // Min and max start at opposite extremes, so the first length replaces both.
            double min = double.MaxValue;
            double max = double.MinValue;
            foreach (var ui in mObjects)
            {
                memberSum += ui.WrappedLoad.Element.Name + ", ";
                min = Math.Min(min, ui.WrappedLoad.Element.Length);
                max = Math.Max(max, ui.WrappedLoad.Element.Length);
            }

            // Drops the trailing ", " left by the loop; for example, names B1 and B2 give "B1,
            // B2". Past 20 characters the list is replaced by a count such as "7 Beams".
            memberSum = memberSum.Substring(0, memberSum.Length - 2);
            if (memberSum.Length > 20)
            {
                if (isWall)
                {
                    memberSum = $"{mObjects.Count} Walls";
                }
                else
                {
                    memberSum = $"{mObjects.Count} Beams";
                }
            }

            // The minimum is printed without a unit and the maximum with one, so a range reads as
            // min-> max followed by a single unit. A single load shows only its length.
            string minString =
                Unit.show(ETUnit.LENGTH_LARGE_UNIT, min, ETUnitFormat.NICE_UNIT, -1, ETShowUnit.NO_UNIT);
            string maxString =
                Unit.show(ETUnit.LENGTH_LARGE_UNIT, max, ETUnitFormat.NICE_UNIT, -1, ETShowUnit.SHOW_UNIT);

            if (mObjects.Count > 1)
            {
                mLength.UpdateValue($"{minString}-> {maxString}");
            }
            else
            {
                mLength.UpdateValue($"{maxString}");
            }

            mOnMembers.UpdateValue($"{memberSum}");
        }

        private ModificationPair<MemberLoad> GetPair(UIMemberLoad uiLoad)
        {
            // Pairs the live load with its edited template. A wrapper with no template yields
            // null.
            if (uiLoad != null && uiLoad.Template != null)
            {
                return new ModificationPair<MemberLoad>(uiLoad.WrappedLoad, uiLoad.Template);
            }

            return null;
        }
    }
}
