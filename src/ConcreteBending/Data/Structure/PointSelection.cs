using System;
using System.Collections.Generic;
using System.Linq;
using ComponentModel = System.ComponentModel;
using IXRARIX.Core.Geometry;
using IXRARIX.Core.Utility.Reflection;
using IXRARIX.Core.Utility;
using IXRARIX.Data;

namespace IXRARIX.ConcreteBending.Data.Structure
{
	//- Selecting a point for a pattern selection command
	//- The point can be specified by either selecting an existing node or a 
	//  custom point
	//- Note that the names and categories of the properties are set dynamically
	//  for specific pattern generation purposes
	public class PointSelection : UIObject
	{
		//- Local declarations
		private PointType mPointType;
		private NamedPoint mNode;
		private Point3D mPoint;
		private string mCategory;
		private string mPointName;
		private IReadOnlyList<NamedPoint> mAvailableNodes;
		private static Dictionary<string, System.Enum> mPointTypeMap = new Dictionary<string, System.Enum> { { "Model Object", PointType.Node }, { "Specify Point", PointType.SpecifiedPoint } };

		//- Makes a selector
		public PointSelection(string category, string pointName, IReadOnlyList<NamedPoint> availableNodes)
			: base()
		{
			//set the default to a specified point
			mPointType = PointType.SpecifiedPoint;
			//set the available nodes in case we need them
			mAvailableNodes = availableNodes;
			//set the available node point
			mNode = mAvailableNodes.FirstOrDefault();
			//make a point to return to hold x and y coordinates
			mPoint = new Point3D();
			//check the category isn't empty
			category.AssertObject("Category passed to PointSelection");
			//set the category
			mCategory = category;
			//set the point name
			mPointName = pointName;
		}

		//- Returns the resulting point
		[ComponentModel.Browsable(false)]
		public Point3D Point
		{
			get
			{
				return mPoint;
			}
		}

		//- Returns the point type
		[ComponentModel.DisplayName("Point Type")]
		[ComponentModel.Category("Model Objects")]
		[ComponentModel.Description("Choose whether to specify a model object location or a custom point.")]
		public PointType TypeOfPoint
		{
			get
			{
				return mPointType;
			}
			set
			{
				if (mPointType != value)
				{
					mPointType = value;
					//make user defined points start at the current node
					if (mPointType == PointType.Node && mNode != null)
					{
						mPoint.X = mNode.X;
						mPoint.Y = mNode.Y;
					}
				}
			}
		}

		//- Returns the current node point if there is one selected otherwise default to the user defined point
		[ComponentModel.DisplayName("Model Location")]
		[StringComboBox]
		[ComponentModel.Description("The model object location corresponding to the point you are interested in.")]
		[ComponentModel.Category("Model Objects")]
		public string Node
		{
			get
			{
				// A chosen node name is shown only in Node mode; otherwise the text "Custom Point"
				// is shown.
				if (mPointType == PointType.Node && mNode != null)
					return mNode.Name;
				return "Custom Point";
			}
			set
			{
				//make sure we don't have to do anything
				if (Node != value)
				{
					//try to find the node associated with this name
					NamedPoint newNode = mAvailableNodes.FirstOrDefault(n => n.Name == value);
					//if we aren't null we have a new node to use
					if (newNode != null)
					{
						//copy the node
						mNode = newNode;
						//change the return point
						mPoint.X = mNode.X;
						// Only X and Y are copied; the stored point's Z is left as is.
						mPoint.Y = mNode.Y;
					}
				}
			}
		}

		//- Returns the point's specific X value
		[ComponentModel.DisplayName("X")]
		[ComponentModel.Category("Model Objects")]
		[ComponentModel.Description("The global X coordinate of the point.")]
		[Units(Core.Units.ETUnit.LENGTH_LARGE_UNIT)]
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

		//- Returns the point's specific Y value
		[ComponentModel.Description("The global Y coordinate of the point.")]
		[ComponentModel.DisplayName("Y")]
		[Units(Core.Units.ETUnit.LENGTH_LARGE_UNIT)]
		[ComponentModel.Category("Model Objects")]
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

		//- Returns a converter for enumerations
		public override IReadOnlyDictionary<string, Enum> EnumConverter(string propertyName)
		{
			if (propertyName == "TypeOfPoint")
				return mPointTypeMap;
			return base.EnumConverter(propertyName);
		}

		//- Returns a string converter for drop downs
		public override IReadOnlyList<string> StringDropDownOptions(string propertyName)
		{
			if (propertyName == "Node")
				return mAvailableNodes.Select(n => n.Name).ToList();
			return base.StringDropDownOptions(propertyName);
		}

		//- Checks visibility status
		public override bool Visible(string propertyName, string categoryName)
		{
			if (propertyName == "Node")
				return mPointType == PointType.Node;
			return base.Visible(propertyName, categoryName);
		}

		//- Checks the read only status
		public override bool IsPropertyReadOnly(string propertyName)
		{
			//the x and y should not be settable if we are using a model node
			if (propertyName == "X" || propertyName == "Y")
				return !(mPointType == PointType.SpecifiedPoint);
			return base.IsPropertyReadOnly(propertyName);
		}

		//- Returns the category of which the property should be seen under
		public override string Category(string propertyName)
		{
			//just returns the custom category
			return mCategory;
		}

		//- Returns the display name for the point modifier
		public override string DisplayName(string propertyName)
		{
			//add text before each property name
			switch (propertyName)
			{
				// Each label is prefixed with the point name, e.g. "Pt. 1:" gives "Pt. 1: X",
				// keeping two selectors apart in one panel.
				case "TypeOfPoint":
					return mPointName + " Type";
				case "Node":
					return mPointName + " Node";
				case "X":
					return mPointName + " X";
				case "Y":
					return mPointName + " Y";
				default:
					return base.DisplayName(propertyName);
			}
		}
	}
}
