/*
 * Provides the inspector for the selected beams, built the same way as the area inspector. Each
 * beam is wrapped with the service case currently visible in the model filter. Edits are committed
 * as whole-beam templates through ModifyBeams, or otherwise passed to BaseInspector.MemberMove,
 * and templates are then cleared. When more than one beam is selected, read-only total length and
 * total weight rows are added.
 */
using System.Collections.Generic;
using System.Linq;
using IXRARIX.UI.Inspector;
using IXRARIX.Data;
using IXRARIX.ConcreteBending.Management;
using IXRARIX.ConcreteBending.Management.ViewModels.Model;
using IXRARIX.Core.Units;
using IXRARIX.ConcreteBending.Data.Structure;

namespace IXRARIX.ConcreteBending.Inspectors.Model
{
    public class BeamInspector : BaseInspector<UIBeam>
    {
        readonly ReadOnlyPropertyInfo mTotalLength;
        readonly ReadOnlyPropertyInfo mTotalWeight;

        /// <summary>
        /// Returns null when no project is open or no beam is selected.
        /// </summary>
        public static BeamInspector TryConstruct()
        {
            var uiMembers = GetUIMembers();
            if (uiMembers.Any())
                return new BeamInspector(uiMembers);
            else
                return null;
        }

        private static IEnumerable<UIBeam> GetUIMembers() 
        {
            // Each wrapper is tied to the service case visible in the model filter at the moment
            // the selection is read.
            if (CB.Controller.IsProjectOpen)
                return CB.Controller.Project.Beams.Where(d => d.IsSelected).Select(d => new UIBeam(d, Filters.ModelFilter.Filter.VisibleServiceCase, false)).ToList();
            else
                return Enumerable.Empty<UIBeam>();
        }

        public BeamInspector(IEnumerable<UIBeam> uiMembers) : 
            base(uiMembers)
        {
            mTotalLength = new ReadOnlyPropertyInfo("TotalLength", "Total Length", "Cumulative length of all the selected members", "Information", "error");
            mTotalWeight = new ReadOnlyPropertyInfo("TotalWeight", "Total Weight", "Cumulative weight of all the selected members", "Information", "error");
        }

        protected override IEnumerable<UIBeam> GetUIObjects()
        {
            return GetUIMembers();
        }

        public override void OnObjectsModified()
        {
            var modifications = InspectorUtilites.CollectModifiedObjects(mObjects, GetPair);

            // Whole-beam templates and member moves never apply in the same pass: any template
            // pair sends the batch to ModifyBeams and skips MemberMove.
            if (modifications.Count > 0)
            {
                CB.Controller.ModifyBeams(modifications);
            }
            else
            {
                BaseInspector.MemberMove(mObjects);
            }

            mObjects.ForEach(o => o.ClearTemplates());

            base.OnObjectsModified();
        }

        private ModificationPair<Member> GetPair(UIBeam member)
        {
            // Pairs the live member with its edited template copy; a beam without a template gives
            // null.
            if (member != null && member.Template != null)
                return new ModificationPair<Member>(member.WrappedMember, member.Template);

            return null;
        }

        protected override List<IXRARIXPropertyInfo> InspectorItems()
        {
            List<IXRARIXPropertyInfo> items = base.InspectorItems();
            // Totals are added only when two or more beams are selected.
            if (mObjects.Count > 1)
            {
                CalculateTotals();
                items.Add(mTotalLength);
                items.Add(mTotalWeight);
            }
                
            return items;
        }

        protected override void RefreshInspectorLevelItems()
        {
            CalculateTotals();
            base.RefreshInspectorLevelItems();
        }

        private void CalculateTotals()
        {
            double len = 0;
            double wt = 0;
            foreach (UIBeam b in mObjects)
            {
                len += b.WrappedMember.Length;
                // Weight depends on the project concrete's Gamma, so changing that value changes
                // the total even when no member was edited.
                wt += b.WrappedMember.Weight(CB.Controller.Project.Model.Concrete.Gamma);
            }

            // Length is shown in the large length unit and weight in the force unit, both with the
            // unit label.
            string totalLenAsString = Unit.show(ETUnit.LENGTH_LARGE_UNIT, len, ETUnitFormat.NICE_UNIT, -1, ETShowUnit.SHOW_UNIT);
            mTotalLength.UpdateValue(totalLenAsString);

            string totalWtAsString = Unit.show(ETUnit.FORCE_UNIT, wt, ETUnitFormat.NICE_UNIT, -1, ETShowUnit.SHOW_UNIT);
            mTotalWeight.UpdateValue(totalWtAsString);

        }
    }
}
