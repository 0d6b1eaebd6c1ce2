/*
 * Lets a user give one 3D point either by picking a named node from a supplied list or by typing
 * coordinates, and keeps the result in a single Point3D that owners read through Point.
 * TypeOfPoint chooses the mode, and choosing a node copies its coordinates into that point. The
 * Visible and IsPropertyReadOnly overrides hide the node picker or lock X, Y and Z to match the
 * mode. The owner's category and point name, given at construction, replace the grid category and
 * prefix the display names, so several selections can sit in one grid.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using IXRARIX.Core.Utility.Reflection;

namespace IXRARIX.VisualAnalysis.Data.Structure
{
    public class PointSelection : IXRARIX.Data.UIObject
    {
        #region Private Members
        private PointType mPointType;
        private INamedPoint mNode;
        //for Custom Point
        private IXRARIX.Core.Geometry.Point3D mPoint;
        private static Dictionary<string, Enum> mPointTypeMap =
            new Dictionary<string, Enum>
            {
                { "Node or Vertex",PointType.Node},
                { "Specify point",PointType.SpecifiedPoint}
            };
        
        private string mCategory;
        private string mPointName;
        private IReadOnlyList<INamedPoint> mAvailableNodes;
        #endregion
        #region Constructors
        /// <summary>
        /// Starts in typed-coordinate mode. mNode is preset to the first available node, or to null
        /// for an empty list, so that a later switch to Node mode has coordinates to copy.
        /// </summary>
        public PointSelection(string category, string pointName, IReadOnlyList<INamedPoint> availableNodes)
            : base()
        {
            mPointType = PointType.SpecifiedPoint;
            mAvailableNodes = availableNodes;
            mNode = availableNodes.FirstOrDefault();
            mPoint = new IXRARIX.Core.Geometry.Point3D();
            IXRARIX.Core.Utility.Debugging.AssertObject(category, "Category passed to PointSelection");
            mCategory = category;
            mPointName = pointName;
        }

        #endregion
        #region Properties
        [Browsable(false)]
        public IXRARIX.Core.Geometry.Point3D Point
        {
            get
            {
                return mPoint;
            }
        }
        [DisplayName("Point Type")]
        [Description("Choose whether to specify a predefined node/vertex or a custom point.")]
        [Category("Model Objects")]
        public PointType TypeOfPoint
        {
            get
            {
                return mPointType;
            }
            // Switching to Node copies the current node's coordinates into mPoint. With no node,
            // as for an empty list, the coordinates stay as they were. Switching back to
            // SpecifiedPoint keeps the last coordinates, so typing starts from the node's
            // position.
            set
            {
                if (mPointType != value)
                {
                    if (value == PointType.Node && mNode != null)
                    {
                        mPoint.X = mNode.X;
                        mPoint.Y = mNode.Y;
                        mPoint.Z = mNode.Z;
                    }
                    mPointType = value;
                }
            }
        }
        [DisplayName("Node")]
        [Description("The node or vertex corresponding to the point you are interested in.")]
        [Category("Model Objects")]
        [StringComboBox()]
        public string Node
        {
            // Reads "Custom Point" in typed mode, even when mNode is set, or when no node is held.
            get
            {
                if (mPointType == PointType.Node && mNode != null)
                {
                    return mNode.Name;
                }
                return "Custom Point";
            }
            // Takes the first node whose name matches, so with duplicate names the earlier one
            // wins, and an unknown name changes nothing. The mode is not checked, so assigning a
            // node name in typed mode still overwrites the coordinates.
            set
            {
                if (this.Node != value)
                {
                    var node = mAvailableNodes.FirstOrDefault(n => n.Name == value);
                    if (node != null)
                    {
                        mNode = node;
                        mPoint.X = mNode.X;
                        mPoint.Y = mNode.Y;
                        mPoint.Z = mNode.Z;
                    }
                }
            }
        }
        [Units(IXRARIX.Core.Units.ETUnit.LENGTH_LARGE_UNIT)]
        [DisplayName("X")]
        [Description("The global X coordinate of the point.")]
        [Category("Model Objects")]
        public double X
        {
            get
            {
                return mPoint.X;
            }
            set
            {
                if (mPoint.X != value)
                {
                    mPoint.X = value;
                }
            }
        }
        [Units(IXRARIX.Core.Units.ETUnit.LENGTH_LARGE_UNIT)]
        [DisplayName("Y")]
        [Description("The global Y coordinate of the point.")]
        [Category("Model Objects")]
        public double Y
        {
            get
            {
                return mPoint.Y;
            }
            set
            {
                if (mPoint.Y != value)
                {
                    mPoint.Y = value;
                }
            }
        }
        [Units(IXRARIX.Core.Units.ETUnit.LENGTH_LARGE_UNIT)]
        [DisplayName("Z")]
        [Description("The global Z coordinate of the point.")]
        [Category("Model Objects")]
        public double Z
        {
            get
            {
                return mPoint.Z;
            }
            set
            {
                if (mPoint.Z != value)
                {
                    mPoint.Z = value;
                }
            }
        }

        #endregion
        #region Overrides
        public override IReadOnlyDictionary<string, Enum> EnumConverter(string propertyName)
        {
            if(propertyName=="TypeOfPoint")
            {
                return mPointTypeMap;
            }
            return base.EnumConverter(propertyName);
        }
        /// <summary>
        /// The drop-down lists every available node name in list order, including duplicates.
        /// </summary>
        public override IReadOnlyList<string> StringDropDownOptions(string propertyName)
        {
            if (propertyName == "Node")
            {
                return mAvailableNodes.Select(n => n.Name).ToList();
            }
            return base.StringDropDownOptions(propertyName);
        }
        public override bool Visible(string propertyName, string categoryName)
        {
            if(propertyName=="Node")
            {
                return mPointType == PointType.Node;
            }
            return base.Visible(propertyName, categoryName);
        }
        /// <summary>
        /// In Node mode the coordinates are locked and change only through node selection.
        /// </summary>
        public override bool IsPropertyReadOnly(string propertyName)
        {
            if (propertyName == "X" || propertyName == "Y" || propertyName == "Z")
            {
                return mPointType != PointType.SpecifiedPoint;
            }
            return base.IsPropertyReadOnly(propertyName);
        }
        /// <summary>
        /// Every property gets the owner's category, which overrides the Category attributes above.
        /// </summary>
        public override string Category(string propertyName)
        {
            return mCategory;
        }
        /// <summary>
        /// Prefixes the owner's point name; for example, "Pt. 1:" and "X" give "Pt. 1: X".
        /// </summary>
        public override string DisplayName(string propertyName)
        {
            switch(propertyName)
            {
                case "TypeOfPoint":
                    return mPointName + " Type";
                case "Node":
                    return mPointName + " Node/Vertex";
                case "X":
                    return mPointName + " X";
                case "Y":
                    return mPointName + " Y";
                case "Z":
                    return mPointName + " Z";
                default:
                    return base.DisplayName(propertyName);
            }
        }
        #endregion
    }
}
