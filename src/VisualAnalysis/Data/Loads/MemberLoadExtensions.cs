/*
 * Extension methods that translate the data layer's member load directions and load types into
 * what the finite-element layer and the unit system need: a display name, translation versus
 * rotation, local versus global axes, the GlobalDOF axis, the FEA load type and the display unit.
 * Location combines these with the member's ID, length and transformation to build a
 * MemberLoadLocation, choosing its offsets by load type. The cached Directions and Types lists
 * drive the reverse lookups Parse, ToMemberLoadDirection and DataType, which search them through
 * the forward switches, so a new enum value has to be added to every switch for those lookups to
 * find it.
 */
using IXRARIX.Core.Engineering;
using IXRARIX.Core.Utility;
using System;
using System.Collections.Generic;
using System.Linq;
using IXRARIX.FEA.Load;
using IXRARIX.FEA.Load.Combined;
using IXRARIX.Core.Units;
using IXRARIX.Core.Interfaces;
using MemberLoadType_FEA = IXRARIX.FEA.Load.MemberLoadType;
namespace IXRARIX.VisualAnalysis.Data.Loads
{
    public static class MemberLoadExtensions
    {
        /// <summary>
        /// Built on first access of Directions; this collection of direction values is what Parse
        /// and ToMemberLoadDirection search.
        /// </summary>
        private static readonly Lazy<IReadOnlyList<MemberLoadDirection>> mDirections = EnumHelpers.BuildLazyCollection<MemberLoadDirection>();

        public static IReadOnlyList<MemberLoadDirection> Directions
        {
            get
            {
                return mDirections.Value;
            }
        }

        /// <summary>
        /// These strings are exactly what Parse matches, so renaming one changes which text parses
        /// back. Lowercase y and z mark member-local axes, uppercase X, Y and Z global ones. An
        /// unrecognized value throws.
        /// </summary>
        public static string Name(this MemberLoadDirection direction)
        {
            switch (direction)
            {
                case MemberLoadDirection.AxialForce:
                    return "Axial Force";
                case MemberLoadDirection.ShearLocalY:
                    return "Shear y";
                case MemberLoadDirection.ShearLocalZ:
                    return "Shear z";
                case MemberLoadDirection.Torsion:
                    return "Torsion";
                case MemberLoadDirection.MomentLocalY:
                    return "Moment y";
                case MemberLoadDirection.MomentLocalZ:
                    return "Moment z";
                case MemberLoadDirection.ForceGlobalX:
                    return "Force X";
                case MemberLoadDirection.ForceGlobalY:
                    return "Force Y";
                case MemberLoadDirection.ForceGlobalZ:
                    return "Force Z";
                case MemberLoadDirection.MomentGlobalX:
                    return "Moment X";
                case MemberLoadDirection.MomentGlobalY:
                    return "Moment Y";
                case MemberLoadDirection.MomentGlobalZ:
                    return "Moment Z";
                default:
                    throw new IXRARIXException("Add a new MemberLoadDirection?");
            }
        }

        public static MemberLoadDirection? Parse(string direction)
        {
            MemberLoadDirection temp;
            // The comparison is culture-invariant but case-sensitive, so "shear y" does not match
            // "Shear y". A null direction never equals a name, so it yields no match.
            var matched = Directions.SingleOrFalse(dir => String.Equals(direction, dir.Name(), StringComparison.InvariantCulture), out temp);
            // A null result means no direction name matched.
            return matched ? temp : default(MemberLoadDirection?);
        }

        /// <summary>
        /// Forces, shears and axial force are translations; torsion and moments are rotations. Unit
        /// relies on this to choose between force and moment units.
        /// </summary>
        public static DOFType GetDOFType(this MemberLoadDirection direction)
        {
            switch (direction)
            {
                case MemberLoadDirection.AxialForce:
                case MemberLoadDirection.ShearLocalY:
                case MemberLoadDirection.ShearLocalZ:
                case MemberLoadDirection.ForceGlobalX:
                case MemberLoadDirection.ForceGlobalY:
                case MemberLoadDirection.ForceGlobalZ:
                    return DOFType.Translation;
                case MemberLoadDirection.Torsion:
                case MemberLoadDirection.MomentLocalY:
                case MemberLoadDirection.MomentLocalZ:
                case MemberLoadDirection.MomentGlobalX:
                case MemberLoadDirection.MomentGlobalY:
                case MemberLoadDirection.MomentGlobalZ:
                    return DOFType.Rotation;
                default:
                    throw new IXRARIXException("Add a new MemberLoadDirection?");
            }
        }

        /// <summary>
        /// Splits the twelve directions into six on the member's own axes and six on the global
        /// axes.
        /// </summary>
        public static bool IsLocal(this MemberLoadDirection direction)
        {
            switch (direction)
            {
                case MemberLoadDirection.AxialForce:
                case MemberLoadDirection.ShearLocalY:
                case MemberLoadDirection.ShearLocalZ:
                case MemberLoadDirection.Torsion:
                case MemberLoadDirection.MomentLocalY:
                case MemberLoadDirection.MomentLocalZ:
                    return true;
                case MemberLoadDirection.ForceGlobalX:
                case MemberLoadDirection.ForceGlobalY:
                case MemberLoadDirection.ForceGlobalZ:
                case MemberLoadDirection.MomentGlobalX:
                case MemberLoadDirection.MomentGlobalY:
                case MemberLoadDirection.MomentGlobalZ:
                    return false;
                default:
                    throw new IXRARIXException("New MemberLoadDirection?");
            }
        }

        /// <summary>
        /// Each axis is shared by one local and one global direction: AxialForce and ForceGlobalX
        /// both give DX, Torsion and MomentGlobalX both give RX. IsLocal is what tells each pair
        /// apart.
        /// </summary>
        public static GlobalDOF DOF(this MemberLoadDirection direction)
        {
            switch (direction)
            {
                case MemberLoadDirection.AxialForce:
                case MemberLoadDirection.ForceGlobalX:
                    return GlobalDOF.DX;
                case MemberLoadDirection.ShearLocalY:
                case MemberLoadDirection.ForceGlobalY:
                    return GlobalDOF.DY;
                case MemberLoadDirection.ShearLocalZ:
                case MemberLoadDirection.ForceGlobalZ:
                    return GlobalDOF.DZ;
                case MemberLoadDirection.Torsion:
                case MemberLoadDirection.MomentGlobalX:
                    return GlobalDOF.RX;
                case MemberLoadDirection.MomentLocalY:
                case MemberLoadDirection.MomentGlobalY:
                    return GlobalDOF.RY;
                case MemberLoadDirection.MomentLocalZ:
                case MemberLoadDirection.MomentGlobalZ:
                    return GlobalDOF.RZ;
                default:
                    throw new IXRARIXException("New MemberLoadDirection?");
            }
        }

        public static MemberLoadDirection ToMemberLoadDirection(this GlobalDOF dof, bool isLocal)
        {
            // Inverse of DOF plus IsLocal: each (dof, isLocal) pair matches exactly one direction,
            // e.g. (DY, true) gives ShearLocalY and (DY, false) gives ForceGlobalY. A dof that no
            // direction maps to makes First throw InvalidOperationException.
            return
                Directions
                .First(dir => DOF(dir) == dof && IsLocal(dir) == isLocal);
        }

        private static readonly Lazy<IReadOnlyList<MemberLoadType>> mTypes = EnumHelpers.BuildLazyCollection<MemberLoadType>();

        public static IReadOnlyList<MemberLoadType> Types
        {
            get
            {
                return mTypes.Value;
            }
        }

        /// <summary>
        /// Uniform, WindOnIce and IceWeight all become MEMBER_UNIFORM, so this mapping cannot be
        /// reversed one-to-one.
        /// </summary>
        public static MemberLoadType_FEA FEAType(this MemberLoadType dataType)
        {
            switch (dataType)
            {
                case MemberLoadType.SinglePoint:
                    return MemberLoadType_FEA.MEMBER_CONCENTRATED;
                case MemberLoadType.Linear:
                    return MemberLoadType_FEA.MEMBER_LINEAR;
                case MemberLoadType.TempChange:
                    return MemberLoadType_FEA.MEMBER_TEMPERATURE_CHANGE;
                case MemberLoadType.TempGradient:
                    return MemberLoadType_FEA.MEMBER_TEMPERATURE_GRADIENT;
                case MemberLoadType.Uniform:
                case MemberLoadType.WindOnIce:
                case MemberLoadType.IceWeight:
                    return MemberLoadType_FEA.MEMBER_UNIFORM;
                default:
                    throw new IXRARIXException("Add a new MemberLoadType?");
            }
        }

        public static MemberLoadType DataType(this MemberLoadType_FEA feaType)
        {
            // The ice types are excluded so that MEMBER_UNIFORM maps back to Uniform whatever
            // order Types holds them in. An FEA type that no remaining type maps to makes First
            // throw.
            return
                Types
                .Where(t => t != MemberLoadType.WindOnIce && t != MemberLoadType.IceWeight)
                .First(t => FEAType(t) == feaType);
        }

        /// <summary>
        /// Temperature and ice loads always span the whole member, from 0 to Length. A point load
        /// uses StartOffset for both ends, e.g. StartOffset 60 on a 240 member gives start 60 and
        /// end 60. Uniform, Linear and any other type span 0 to Length when IsFullLength is set,
        /// and their own StartOffset and EndOffset otherwise.
        /// </summary>
        public static MemberLoadLocation Location(this MemberLoad load)
        {
            double startOffset;
            switch (load.LoadType)
            {
                case MemberLoadType.TempChange:
                case MemberLoadType.TempGradient:
                case MemberLoadType.WindOnIce:
                case MemberLoadType.IceWeight:
                    startOffset = 0;
                    break;
                case MemberLoadType.SinglePoint:
                    startOffset = load.StartOffset;
                    break;
                case MemberLoadType.Uniform:
                case MemberLoadType.Linear:
                default:
                    startOffset = load.IsFullLength ? 0 : load.StartOffset;
                    break;
            }

            double endOffset;
            switch (load.LoadType)
            {
                case MemberLoadType.TempChange:
                case MemberLoadType.TempGradient:
                case MemberLoadType.WindOnIce:
                case MemberLoadType.IceWeight:
                    endOffset = load.Member.Length;
                    break;
                case MemberLoadType.SinglePoint:
                    endOffset = load.StartOffset;
                    break;
                case MemberLoadType.Uniform:
                case MemberLoadType.Linear:
                default:
                    endOffset = load.IsFullLength ? load.Member.Length : load.EndOffset;
                    break;
            }
            // The direction's axis and its local or global flag travel with the span, so the FEA
            // location knows both the axis and the frame it is measured in.
            return new MemberLoadLocation(load.Member.ID,
                load.Member.Length,
                load.Member.Transformation,
                startOffset,
                endOffset,
                load.Direction.DOF(), load.Direction.IsLocal());
        }

        /// <summary>
        /// A point load takes a force or moment unit and a distributed load its per-length form,
        /// both chosen by the direction's DOFType. Temperature types ignore the direction, and ice
        /// loads are always a linear force. GetDOFType runs before the switch, so an unrecognized
        /// direction throws even for a temperature load.
        /// </summary>
        public static ETUnit Unit(this MemberLoadType loadType, MemberLoadDirection dir)
        {
            ETUnit unit = ETUnit.FORCE_UNIT;
            DOFType type = dir.GetDOFType();

            switch (loadType)
            {
                case MemberLoadType.SinglePoint:
                    if (type == DOFType.Translation)
                    {
                        unit = ETUnit.FORCE_UNIT;
                    }
                    else
                    {
                        unit = ETUnit.MOMENT_UNIT;
                    }
                    break;
                case MemberLoadType.Uniform:
                case MemberLoadType.Linear:
                    if (type == DOFType.Translation)
                    {
                        unit = ETUnit.LINEAR_FORCE_UNIT;
                    }
                    else
                    {
                        unit = ETUnit.LINEAR_MOMENT_UNIT;
                    }
                    break;
                case MemberLoadType.TempChange:
                    unit = ETUnit.TEMPERATURE_UNIT;
                    break;
                case MemberLoadType.TempGradient:
                    unit = ETUnit.TEMPERATURE_GRADIENT_UNIT;
                    break;
                case MemberLoadType.WindOnIce:
                case MemberLoadType.IceWeight:
                    unit = ETUnit.LINEAR_FORCE_UNIT;
                    break;
                default:
                    // After the assertion an unknown load type returns the initial FORCE_UNIT.
                    Debugging.AssertCondition(false, "add new NodeLoadType?");
                    break;
            }
            return unit;
        }
    }
}
