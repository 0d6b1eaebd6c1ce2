/*
 * Records whether a criteria edit needs a new mesh: Compare sets MeshChanged when the element
 * count or the overlap thickness type differs between the two criteria.
 */
using IXRARIX.Data.Management;

namespace IXRARIX.ConcreteBending.Data
{
    public class CriteriaChange : Change
    {
        public bool MeshChanged { get; private set; }

        public CriteriaChange()
            : base(ChangeType.Criteria)
        { }

        public void Compare(Criteria original, Criteria template)
        {
            MeshChanged = original.ElementCount != template.ElementCount || original.OverlapThicknessType != template.OverlapThicknessType;
        }
    }
}
