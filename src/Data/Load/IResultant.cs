/*
 * A load's resultant for each global degree of freedom, its location, its owning data element, and
 * a resultant computed against a boundary polygon.
 */
using IXRARIX.Core.Engineering;
using IXRARIX.Core.Geometry;
using IXRARIX.Core.Interfaces;
using IXRARIX.Core.Utility;
using IXRARIX.Core.Utility.Reflection;

namespace IXRARIX.Data.Load
{
    public interface IResultant
    {
        double Resultant(GlobalDOF dof);
        IPoint3D LoadLocation();

        BaseData DataElement { get; }
        double ResultantOverBoundary(IPolygon3D boundary);
    }
}
