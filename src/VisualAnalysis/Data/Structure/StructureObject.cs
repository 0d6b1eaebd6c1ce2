using System.Xml.Linq;
using IXRARIX.Core.Engineering.Results;
using IXRARIX.Core.Geometry;
using IXRARIX.Core.Interfaces;
using IXRARIX.Core.Utility;
using IXRARIX.Data;
using IXRARIX.Data.Materials;
using IXRARIX.VisualAnalysis.Data.Meshing;

namespace IXRARIX.VisualAnalysis.Data.Structure
{
    /// <summary>
    /// Base class for model objects, giving the point where a label is placed.
    /// </summary>
    public abstract class StructureObject : BaseData
    {
        #region Properties

        /// <summary>
        /// Returns the object itself for points, the midpoint for lines and the centroid for plates
        /// and areas. Any other type returns null, so callers must handle a missing label point.
        /// </summary>
        public virtual IPoint3D AnnotationPoint
        {
            get
            {
                if (this is IPoint3D)
                    return this as IPoint3D;

                else if (this is ILine3D)
                    return (this as ILine3D).MidPoint();

                else if (this is Core.Engineering.Plate.IPlate)
                    return (this as Core.Engineering.Plate.IPlate).Centroid;

                else if (this is Area)
                    return (this as Area).Centroid;

                else
                    return null;
            }
        }
        #endregion
        #region C'tor

        protected StructureObject(string name)
            : base(name)
        {
        }

        protected StructureObject(StructureObject d)
            : base(d)
        {
        }
        #endregion

        #region Move methods
        /// <summary>
        /// Enumerates various method by which the selected structure items can be moved.
        /// </summary>
        public enum MoveMethod
        {
            /// <summary>
            /// Offset the coordinates of an item by an amount specified by the user.
            /// </summary>
            MoveOrigin,

            /// <summary>
            /// Only selected items are offset.
            /// </summary>
            Selected,

            /// <summary>
            /// All object in the model are offset.
            /// </summary>
            EntireModel,

            /// <summary>
            /// All object in the model are offset so that the geometric center (bounds) of the model is at the origin.
            /// </summary>
            EntireModelToGeometricCenter,

            /// <summary>
            /// This method is used to zero-out the z-coordinates of every item in the model, to model stuff on the 
            /// X-Z plane (e.g., bridges, beams, etc.).
            /// </summary>
            EntireModelOriginAtMinCoordinate
        }
        #endregion
    }
}
