using IXRARIX.Core.Interfaces;
using IXRARIX.Core.Utility;
using IXRARIX.Core.Utility.Reflection;
using IXRARIX.Data;
using System.Collections.Generic;
using System.ComponentModel;

namespace IXRARIX.VisualAnalysis.Data.Structure
{
    // ********************************************************************************
    // Class PlateSplitter
    //  sets plates to split
    // ******************************************************************************** 
    /// <summary>
    /// Provides data that can be used to split plates
    /// </summary>
    public class PlateSplitter : UIObject
    {
        private List<Plate> mPlates;
        private int mDivisionsX;
        private int mDivisionsY;
        private bool mAreTriangles;
        /// <summary>
        /// constructs a plate splitter
        /// </summary>
        /// <param name="plates"></param>
        /// <param name="areTriangles"></param>
        public PlateSplitter(IEnumerable<Plate> plates, bool areTriangles)
        {
            // Keeps its own copy of the list, so later changes to the caller's collection are not
            // seen here.
            Debugging.AssertObject(plates, "plate list sent to PlateSplitter");
            mPlates = new List<Plate>(plates);
            // Two divisions each way is the smallest default that passes IsValid.
            mDivisionsX = 2;
            mDivisionsY = 2;
            mAreTriangles = areTriangles;
        }

        /// <summary>
        /// Gets/sets the number of divisions
        /// </summary>
        [Category("Split Plates")]
        [DisplayName("X Side Parts")]
        [Description("The number of divisions in the local x direction to split the plate in.")]
        [IntValueRange(10000, 1)]
        public int DivisionsX
        {
            get { return mDivisionsX; }
            set { if (mDivisionsX != value) { mDivisionsX = value; } }
        }

        /// <summary>
        /// Gets/sets the number of divisions
        /// </summary>
        [Category("Split Plates")]
        [DisplayName("Y Side Part")]
        [Description("The number of divisions in the local y direction to split the plate in.")]
        [IntValueRange(10000, 1)]
        public int DivisionsY
        {
            get { return mDivisionsY; }
            set { if (mDivisionsY != value) { mDivisionsY = value; } }
        }

        /// <summary>
        /// Gets whether the plate is a triangle
        /// </summary>
        [Browsable(false)]
        public bool AreTriangles { get { return mAreTriangles; } }

        [Browsable(false)]
        public IReadOnlyList<Plate> Plates => mPlates;

        /// <summary>
        /// Clears the plates to split
        /// </summary>
        public void ClearPlates()
        {
            mPlates.Clear();
        }
        /// <summary>
        /// Adds a plate to the list of plates to split
        /// </summary>
        /// <param name="p"></param>
        public void AddPlate(Plate p)
        {
            if (p != null)
            {
                mPlates.Add(p);
            }
        }

        /// <summary>
        /// Checks data members et al. to see if they are valid
        /// </summary>
        /// <returns></returns>
        public string IsValid()
        {
            // A quadrilateral needs at least two divisions in some direction. A triangle uses only
            // DivisionsX, so that value alone must be at least two. Example: a triangle with X = 1
            // and Y = 3 is rejected.
            return mDivisionsX <= 1 && mDivisionsY <= 1 ? "You must have at least two divisions in one direction." : 
                mAreTriangles && mDivisionsX <= 1 ? "You must have at least two divisions to split triangular plates." : 
                null;
        }

        /// <summary>
        /// Determines whether to show the y divisions if there are triangles involved
        /// </summary>
        public override bool Visible(string propertyName, string categoryName)
        {
            // Triangles are split by sides only, so the Y division setting is hidden for them.
            return propertyName == "DivisionsY" ? !mAreTriangles : base.Visible(propertyName, categoryName);
        }

        /// <summary>
        /// Takes the trianglar case into consideration to change the name of "DivisionsX"
        /// </summary>
        public override string DisplayName(string propertyName)
        {
            // For triangles, DivisionsX means parts per side, so its label and description are
            // changed to match.
            return mAreTriangles && propertyName == "DivisionsX" ? "Side Parts" : base.DisplayName(propertyName);
        }

        /// <summary>
        /// Takes the triangular case into consideration to change the description of "DivisionsX"
        /// </summary>
        public override string Description(string propertyName)
        {
            return (mAreTriangles && propertyName == "DivisionsX") ? "The number of divisions along each side of the triangular plate element." : base.Description(propertyName);
        }
    }
}
