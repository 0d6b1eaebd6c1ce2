/*
 * Records a 3D point together with the mesh areas that touch it, each paired with an
 * ETAdvancedAreaHit value. Areas are kept in insertion order in one list, indexed from zero, and
 * matched by reference. AddArea ignores an area that is already present, and RemoveArea(MeshArea)
 * finds its target with the same reference scan that AreaIndex uses.
 */
using System.Collections.Generic;
using IXRARIX.Core.Geometry;
using IXRARIX.Core.Interfaces;
using IXRARIX.Core.Utility;

namespace IXRARIX.Core.Mesher
{
    public class CommonPoint
    {
        /// <summary>
        /// Holds one entry per distinct area; index i here is the same index that Area, Hit and
        /// RemoveArea(int) accept.
        /// </summary>
        private readonly List<PointConstraintInformation> mAreaArray;

        private readonly Point3D mPoint;

        public CommonPoint(IPoint3D _p1)
        {
            mAreaArray = new List<PointConstraintInformation>();

            // Builds its own Point3D from the argument instead of holding the caller's object.
            mPoint = new Point3D(_p1);
        }

        public void AddArea(MeshArea pArea, ETAdvancedAreaHit hit)
        {
            Debugging.AssertObject(pArea, "pArea in AddArea is null");

            // Duplicate adds are ignored, so the hit value recorded first for an area is the one
            // kept.
            if (AreaIndex(pArea) < 0)
            {
                PointConstraintInformation OBJ = default(PointConstraintInformation);
                OBJ.pArea = pArea;
                OBJ.hit = hit;
                mAreaArray.Add(OBJ);
            }
        }

        public void RemoveArea(MeshArea pArea)
        {
            for (var i = 0; i < Areas(); i++)
            {
                if (ReferenceEquals(this.Area(i), pArea))
                {
                    RemoveArea(i);
                    return;
                }
            }
            // Reached only when no entry matched by reference; the assertion reports the missing
            // area and nothing is removed.
            Debugging.AssertCondition(false, "area to remove does not exist");
        }

        public void RemoveArea(int zeroBasedIndex)
        {
            Debugging.AssertCondition(zeroBasedIndex >= 0 && zeroBasedIndex < Areas(), "bad index in RemoveArea()");
            mAreaArray.RemoveAt(zeroBasedIndex);
        }

        public int Areas() { return mAreaArray.Count; }

        public MeshArea Area(int zeroBasedIndex)
        {
            Debugging.AssertCondition(zeroBasedIndex >= 0 && zeroBasedIndex < Areas(), "bad index in RemoveArea()");
            return mAreaArray[zeroBasedIndex].pArea;
        }

        public int AreaIndex(MeshArea pArea)
        {
            for (var i = 0; i < Areas(); i++)
            {
                if (ReferenceEquals(this.Area(i), pArea))
                {
                    return i;
                }
            }
            return -1;
        }

        public ETAdvancedAreaHit Hit(int zeroBasedIndex)
        {
            Debugging.AssertCondition(zeroBasedIndex >= 0 && zeroBasedIndex < Areas(), "bad index in RemoveArea()");
            return mAreaArray[zeroBasedIndex].hit;
        }

        public Point3D Point()
        {
            return mPoint;
        }
    }
}
