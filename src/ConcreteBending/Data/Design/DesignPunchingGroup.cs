/*
 * Presents one punching check as a named project item whose boundary comes from that check. It
 * exists only in memory: Write and Read throw, it never reports itself as selected, it ignores
 * selection actions and it always reports itself as valid. Drawing is handed to the static
 * GraphicsFactory hook when one is assigned.
 */
using System;
using System.IO;
using IXRARIX.Core.Interfaces;
using IXRARIX.Core.Utility;
using IXRARIX.Data;
using IXRARIX.Design.Plates.Concrete.SlabDesign.Punching;

namespace IXRARIX.ConcreteBending.Data.Design
{
    /// <summary>
    ///     A named punching check shown as a group.
    ///     Not exported or imported
    /// </summary>
    public class DesignPunchingGroup : BaseData
    {
        public static Action<DesignPunchingGroup> GraphicsFactory;

        /// <summary>
        /// The group name becomes the base item's name; the check must be non-null because Boundary
        /// reads through it.
        /// </summary>
        public DesignPunchingGroup(string groupName, PunchingCheck check) : base(groupName)
        {
            Debugging.AssertObject(check, "check sent to DesignPunchingGroup");
            Check = check;
        }

        public IPolygon3D Boundary => Check.Boundary;
        public PunchingCheck Check { get; }

        public override string IsValid()
        {
            return null;
        }

        protected override void CreateVisual()
        {
            GraphicsFactory?.Invoke(this);
        }

        public override void Write(BinaryWriter stream)
        {
            throw new NotImplementedException("not needed");
        }

        public override void Read(BinaryReader stream, IReadReference project)
        {
            throw new NotImplementedException("not needed");
        }


        public override void PrivateProjectSelect(SelectAction action)
        {
        }

        public override bool IsSelected => false;
    }
}
