/*
 * Adds shape-family tests and a torsion helper to ISection. IsRound and IsRectangleOrSquare only
 * check which interfaces the object implements, and CalcBeta1 checks its inputs before handing one
 * mesh area and the shear center to SimpleCalculator.
 */
using System.Collections.Generic;

using IXRARIX.Core.Geometry;
using IXRARIX.Core.Interfaces;
using IXRARIX.Core.Mesher;
using IXRARIX.Core.ShapeCalculator;

namespace IXRARIX.Data.Shapes
{
    public static class ISectionExtensions
    {
        public static bool IsRound(this ISection sect)
        {
            bool circ = sect is ICircle;
            return circ || sect is IPipe;
        }

        public static bool IsRectangleOrSquare(this ISection sect)
        {
            bool rect = sect is IRectangle;
            return rect || sect is IRectangularTube || sect is IRolledRectangularTube;
        }

        /// <summary>
        /// beta1 is here for torsinoal constant calculations, especially for non-rectangular HSS/pipe - but otherwise if there
        /// is a section it can be calculated
        /// </summary>
        /// <param name="section"></param>
        /// <returns></returns>
        public static double CalcBeta1(this ISection section)
        {
            if (section == null)
            {
                throw new System.ArgumentNullException(nameof(section));
            }
            // A section that is not ICrossSectionProperties leaves prop null, so the
            // null-conditional test throws the same InvalidOperationException as a missing shear
            // center coordinate.
            var prop = section as ICrossSectionProperties;
            if (prop?.ShearCenterX == null || prop.ShearCenterY == null)
            {
                throw new System.InvalidOperationException("section must have a defined shear center in CalcBeta1");
            }
            IReadOnlyList<MeshArea> m = section.ToMeshArea();
            // Shapes that mesh into zero areas or into several separate areas are rejected here.
            if (m.Count != 1)
            {
                throw new System.InvalidOperationException("section must have one outside boundary CalcBeta1");
            }
            // Only the single mesh area, both shear center coordinates, the principal angle and I1
            // are passed; the two zero arguments are constant.
            double b1 = SimpleCalculator.CalcBeta1(m[0], prop.ShearCenterX.Value, prop.ShearCenterY.Value, 0, 0,
                                                    section.PrincipalAngle, section.I1);
            return b1;
        }
    }
}
