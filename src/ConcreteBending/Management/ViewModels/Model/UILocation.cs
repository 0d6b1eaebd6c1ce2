/*
 * Edits a 2D point either through X and Y or through polar R and Theta, showing whichever set
 * suits the open project's coordinate system. As in the other wrappers, setters leave the wrapped
 * point untouched and store a changed clone as Template, which the owning wrapper reads. Only the
 * most recent edit is kept. Polar edits are turned back into X and Y about an axis chosen from the
 * coordinate system. The owner's name sets the category of every property and appears, lowercased,
 * in the descriptions.
 */
using System;
using System.ComponentModel;
using IXRARIX.Core.Interfaces;
using IXRARIX.Core.Utility;
using IXRARIX.Core.Utility.Reflection;
using IXRARIX.Data;

namespace IXRARIX.ConcreteBending.Management.ViewModels.Model
{
	public class UILocation : UIObject
	{
		private IMutablePoint2D mWrappedNode;
		private IMutablePoint2D mTemplate;
		/// <summary>
		/// Lowercased name, used inside description sentences; mCategoryName keeps the original
		/// casing.
		/// </summary>
		private string mObjectName;
		private string mCategoryName;

		public UILocation(IMutablePoint2D node, string objectName)
		{
			mWrappedNode = node;
			mCategoryName = objectName;
			mObjectName = objectName.ToLower();
			mTemplate = null;
		}

		[Browsable(false)]
		public IMutablePoint2D Wrapped
		{
			get { return mWrappedNode; }
			// Replacing the point also drops any pending template, since that template was cloned
			// from the old point.
			set
			{
				Debugging.AssertObject(value, "Value sent to UILocation.Wrapped");
				mWrappedNode = value;
				mTemplate = null;
			}
		}

		[Browsable(false)]
		public IMutablePoint2D Template
		{
			get { return mTemplate; }
			set { mTemplate = value; }
		}

		[Category("Location"), DisplayName("X"), Units(Core.Units.ETUnit.LENGTH_SMALL_UNIT, Core.Units.ETUnitRange.ANY_VALUE)]
		public double X
		{
			get { return mWrappedNode.X; }
			set 
			{
				mTemplate = null;
				if (!IXRARIX.Core.Utility.DoubleUtility.Equals(value, X))
				{
					mTemplate = mWrappedNode.Clone();
					mTemplate.X = value;
				}
			}
		}

		[Category("Location"), DisplayName("Y"), Units(Core.Units.ETUnit.LENGTH_SMALL_UNIT, Core.Units.ETUnitRange.ANY_VALUE)]
		public double Y
		{
			get { return mWrappedNode.Y; }
			set
			{
				mTemplate = null;
				if (!IXRARIX.Core.Utility.DoubleUtility.Equals(value, Y))
				{
					mTemplate = mWrappedNode.Clone();
					mTemplate.Y = value;
				}
			}
		}

		[Category("Location"), DisplayName("R"), Units(Core.Units.ETUnit.LENGTH_SMALL_UNIT, Core.Units.ETUnitRange.ANY_VALUE)]
		public double R
		{
			// Outside spherical mode, this is the cylindrical radius about CylindricalAxis; in
			// spherical mode, it is the spherical rho.
			get 
			{
				if (System != DefaultCoordinateSystem.Spherical)
					return mWrappedNode.CylindricalRadius(CylindricalAxis);
				return mWrappedNode.SphericalRho();
			}
			set
			{
				mTemplate = null;
				if (!IXRARIX.Core.Utility.DoubleUtility.Equals(value, R))
				{
					mTemplate = mWrappedNode.Clone();
					// The point is rebuilt from the new radius and the current Theta, both read
					// from the wrapped point. Only X and Y are kept, because the wrapped point is
					// 2D.
					IPoint3D temp = CylindricalAxis.SetCylindrical(value, Theta);
					mTemplate.X = temp.X;
					mTemplate.Y = temp.Y;
				}
			}
		}

		[Category("Location"), DisplayName("Theta"), Units(Core.Units.ETUnit.ANGLE_UNIT, Core.Units.ETUnitRange.ANY_VALUE)]
		public double Theta
		{
			get 
			{
				if (System != DefaultCoordinateSystem.Spherical)
					return mWrappedNode.CylindricalTheta(CylindricalAxis);
				return mWrappedNode.SphericalTheta();
			}
			set
			{
				mTemplate = null;
				if (!IXRARIX.Core.Utility.DoubleUtility.Equals(value, Theta))
				{
					mTemplate = mWrappedNode.Clone();
					// Mirrors the R setter: it keeps the current R and substitutes the new angle.
					IPoint3D temp = CylindricalAxis.SetCylindrical(R, value);
					mTemplate.X = temp.X;
					mTemplate.Y = temp.Y;
					
				}
			}
		}

		private DefaultCoordinateSystem System
		{
			get
			{
				// With no project open, there are no criteria to read, so Cartesian is used.
				if (CB.Controller.IsProjectOpen)
					return CB.Controller.Project.Criteria.CoordinateSystem;
				return DefaultCoordinateSystem.Cartesian;
			}
		}

		private Cartesian CylindricalAxis
		{
			get
			{
				// Spherical R and Theta lie in the XY plane, about Z; Cartesian falls back to X.
				switch (System)
				{
					case DefaultCoordinateSystem.PolarX: return Cartesian.X;
					case DefaultCoordinateSystem.PolarY: return Cartesian.Y;
					case DefaultCoordinateSystem.PolarZ:
					case DefaultCoordinateSystem.Spherical: return Cartesian.Z;
					default: return Cartesian.X;
				}
			}
		}

		/// <summary>
		/// Cartesian shows only X and Y. PolarX adds R and Theta to X, and PolarY adds them to Y.
		/// PolarZ and Spherical show only R and Theta. Names a case does not match go to the base
		/// class.
		/// </summary>
		public override bool Visible(string propertyName, string categoryName)
		{
			switch (System)
			{
				case DefaultCoordinateSystem.Cartesian:
					if (propertyName == "X" || propertyName == "Y") return true;
					if (propertyName == "R" || propertyName == "Theta") return false;
					break;

				case DefaultCoordinateSystem.PolarX:
					if (propertyName == "X" || propertyName == "R" || propertyName == "Theta") return true;
					if (propertyName == "Y") return false;
					break;

				case DefaultCoordinateSystem.PolarY:
					if (propertyName == "Y" || propertyName == "R" || propertyName == "Theta") return true;
					if (propertyName == "X" || propertyName == "Phi") return false;
					break;

				case DefaultCoordinateSystem.PolarZ:
					if (propertyName == "R" || propertyName == "Theta") return true;
					if (propertyName == "X" || propertyName == "Y") return false;
					break;

				case DefaultCoordinateSystem.Spherical:
					if (propertyName == "R" || propertyName == "Theta") return true;
					if (propertyName == "X" || propertyName == "Y") return false;
					break;
			}

			return base.Visible(propertyName, categoryName);
		}

		public override string Category(string propertyName)
		{
			// A non-empty owner name replaces every property's category, so a location built with
			// "Load Point" groups its fields under that heading.
			if (mCategoryName != null && mCategoryName.Length > 0)
				return mCategoryName;

			return base.Category(propertyName);
		}

		public override string Description(string propertyName)
		{
			// For a location built with "Load Point", this yields "The global X coordinate of the
			// load point."
			if (propertyName == "X")
				return string.Format("The global X coordinate of the {0}.", mObjectName);
			else if (propertyName == "Y")
				return string.Format("The global Y coordinate of the {0}.", mObjectName);
			else if (propertyName == "R")
				return string.Format("The radial coordinate of the {0}.", mObjectName);
			else if (propertyName == "Theta")
				return string.Format("The theta coordinate of the {0}.", mObjectName);
			
			return base.Description(propertyName);
		}
	}
}
