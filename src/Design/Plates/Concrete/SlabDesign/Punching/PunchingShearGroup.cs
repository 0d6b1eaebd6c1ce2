/*
 * A set of punchers checked together on one common perimeter, optionally nested inside a parent
 * group. The constructor asserts that the set is non-empty, holds no nulls and lies wholly above
 * or wholly below the slab, and it copies the members into an immutable array. The parent link
 * lets the controller skip perimeters that would enclose parent members left out of this group.
 */
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;

using IXRARIX.Core.Utility;

namespace IXRARIX.Design.Plates.Concrete.SlabDesign.Punching
{
    public class PunchingShearGroup
    {
        private readonly PunchingShearGroup m_parent;
        private readonly IReadOnlyList<Puncher> m_objects;

        public PunchingShearGroup(IReadOnlyList<Puncher> objects, PunchingShearGroup parent)
        {
            Debugging.AssertObject(objects, "bad objects in punching shear group");
            Debugging.AssertCondition(objects.Any(), "empty objects in punching shear group");
            Debugging.AssertCondition(objects.All(o => o != null), "null objects sent to PunchingShearGroup");
            Debugging.AssertCondition(!objects.Select(o => o.AboveSlab).Varies(), "punching shear group should be all above or below the slab");

            m_objects = objects.ToImmutableArray();
            m_parent = parent;
        }

        public PunchingShearGroup Parent => m_parent;

        /// <summary>
        /// Reading the first member is valid because the constructor asserts that all members are
        /// on the same side.
        /// </summary>
        public bool AboveSlab => Objects[0].AboveSlab;

        public IReadOnlyList<Puncher> Objects => m_objects;

        /// <summary>
        /// Names are sorted before joining, so the result does not depend on member order; for
        /// example, members "C2" and "A1" give "A1, C2".
        /// </summary>
        public string Name => string.Join(", ", Objects.Select(o => o.Name).OrderBy(x => x));
    }
}
