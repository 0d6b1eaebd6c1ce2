/*
 * Holds the options a user edits before rotating model objects: what to rotate, the angle, and the
 * center of rotation. The attributed properties are presented by a property editor through the
 * UIObject overrides below. Defaults are taken from the project's current selection and named
 * points when the object is constructed. The center is either a named point from the project or a
 * locally held Point3D, and CenterType picks between them. The enum choices, visibility, dropdown
 * options and read-only state all depend on CenterType and project state, so the editor offers
 * only options that apply.
 */
using IXRARIX.ConcreteBending.Data;
using IXRARIX.ConcreteBending.Data.Structure;
using IXRARIX.ConcreteBending.Management;
using IXRARIX.Core.Geometry;
using IXRARIX.Core.Interfaces;
using IXRARIX.Core.Units;
using IXRARIX.Core.Utility.Reflection;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

namespace IXRARIX.ConcreteBending.Dialogs
{
    public class Rotator : IXRARIX.Data.UIObject
    {
        private RotationMethod mRotationMethod;
        private CenterOfRotation mCenterType;
        private double mRotationAngle;

        private NamedPoint mCenterNode;
        private Point3D mCenterPoint;

        private IReadOnlyList<NamedPoint> mNamedPoints;

        private static Dictionary<string, Enum> mMethodMap;
        private static Dictionary<string, Enum> mMethodMapWithoutSelection;

        private static Dictionary<string, Enum>  mCenterTypeMap;
        private static Dictionary<string, Enum>  mCenterTypeMapWithoutNodes;

        /// <summary>
        /// Selected-items mode is chosen only if at least one selectable model object is selected;
        /// otherwise the rotation defaults to the entire model.
        /// </summary>
        public Rotator()
        {
            // Select entire model if there are no objects selected
            if (CB.Controller.Project.AllSelectableModelObjects.Any(o => o.IsSelected))
                mRotationMethod = RotationMethod.SelectedItems;
            else
                mRotationMethod = RotationMethod.EntireModel;

            // The default angle equals π/2 to nine decimals.
            mRotationAngle = 1.570796327;

            // The named points are captured once here. The dropdown options, name lookups and
            // CenterType choices all use this list, so points added to the project afterwards are
            // not offered.
            mNamedPoints = CB.Controller.Project.GetNamedPoints();
            // The first selected named point becomes the center and switches to Node mode.
            // Otherwise the first named point is kept as a fallback, or null if there are none,
            // and the mode starts as SpecifyPoint.
            mCenterNode = mNamedPoints.FirstOrDefault(n => n.IsSelected);
            if (mCenterNode != null)
                mCenterType = CenterOfRotation.Node;
            else
            {
                mCenterNode = mNamedPoints.FirstOrDefault();
                mCenterType = CenterOfRotation.SpecifyPoint;
            }

            // The custom center starts as a default Point3D, and the X and Y setters write only
            // into this object.
            mCenterPoint = new Point3D();
        }

        #region Public Properties
        [Description("Choose whether to rotate only the selected items or the entire model.")]
        [Category("Rotate Model")]
        [DisplayName("Rotation Method")]
        public RotationMethod Method
        {
            get => mRotationMethod;
            set
            {
                mRotationMethod = value;
            }
        }

        [Category("Rotate Model")]
        [DisplayName("Rotation Angle")]
        [Description("The angle through which to rotate the specified objects.")]
        [Units(ETUnit.ANGLE_UNIT)]
        public double RotationAngle
        {
            get => mRotationAngle;
            set
            {
                if (mRotationAngle != value)
                {
                    mRotationAngle = value;
                }                
            }
        }

        [DisplayName("Center Type")]
        [Description("Choose whether to center the rotation about a model object or about a custom point.")]
        [Category("Center of Rotation")]
        public CenterOfRotation CenterType
        {
            get => mCenterType;
            set
            {
                if (mCenterType != value)
                {
                    mCenterType = value;
                    // CenterPoint is derived from CenterType, so its change is announced here.
                    OnPropertyChanged(nameof(CenterPoint));
                }             
            }
        }

        [Browsable(false)]
        public IPoint3D CenterPoint
        {
            get
            {
                // This returns the named point in Node mode and the locally held point in
                // SpecifyPoint mode. The X and Y getters read through this property.
                switch (CenterType)
                {
                    case CenterOfRotation.Node:
                        return mCenterNode;

                    case CenterOfRotation.SpecifyPoint:
                        return mCenterPoint;

                    default: return null;
                }
            }

        }

        [Category("Center of Rotation")]
        [DisplayName("Center Object")]
        [Description("The model object representing the center of rotation.")]
        [StringComboBox]
        public string CenterNode
        {
            get
            {
                // An empty string stands for having no named point.
                if (mCenterNode != null)
                    return mCenterNode.Name;
                else
                    return "";
            }
            set
            {
                string value1 = value;
                // Names are compared exactly, and FirstOrDefault takes the first match if names
                // repeat. A name not in the captured list leaves the current node unchanged.
                if (CenterNode != value1)
                {
                    var n = mNamedPoints.FirstOrDefault(x => x.Name == value1);
                    if (n != null)
                    {
                        mCenterNode = n;

                    }
                }
            }
        }

        [Category("Center of Rotation")]
        [DisplayName("X")]
        [Description("The global X coordinate of the center of rotation.")]
        [Units(ETUnit.LENGTH_LARGE_UNIT)]
        public double XCoordinate
        {
            get
            {
                // The getter shows the active center, for example the node's X in Node mode. The
                // setter always writes the custom point, and IsPropertyReadOnly keeps X locked in
                // Node mode.
                return CenterPoint.X;
            }
            set
            {
                if(mCenterPoint.X != value)
                {
                    mCenterPoint.X = value;                    
                }
            }
        }

        [Category("Center of Rotation")]
        [DisplayName("Y")]
        [Description("The global Y coordinate of the center of rotation.")]
        [Units(ETUnit.LENGTH_LARGE_UNIT)]
        public double YCoordinate
        {
            get
            {
                // As with X, this reads the active center but the setter below changes only the
                // custom point.
                return CenterPoint.Y;
            }
            set
            {
                if (mCenterPoint.Y != value)
                {
                    mCenterPoint.Y = value;                 
                }
            }
        }

        [Category("Rotation Axis")]
        [DisplayName("Axis")]
        [Description("Select a global axis to rotate about or specify a custom direction.")]
        public string SelectedDirection { get { return "Z-Axis"; }  }


        #endregion

        #region Public Methods

        public string IsValid()
        {            
            return null;
        }

        #endregion

        #region Underlying IEnumerable Converters
        public override IReadOnlyDictionary<string, Enum> EnumConverter(string propertyName)
        {
            if (propertyName == nameof(Method))
            {
                // The selection is checked again on each call. With nothing selected, only "Rotate
                // entire model" is offered, matching the constructor's default in that case.
                if (CB.Controller.Project.AllSelectableModelObjects.Any(o => o.IsSelected))
                    return mMethodMap;
                else
                    return mMethodMapWithoutSelection;
            }

            else if (propertyName == nameof(CenterType))
            {
                // If the captured list is empty, only the custom point choice is offered. This
                // keeps Node mode from being picked when there is no node to use.
                if (mNamedPoints.Any())
                    return mCenterTypeMap;
                else
                    return mCenterTypeMapWithoutNodes;
            }

            return base.EnumConverter(propertyName);

        }
        #endregion

        #region Visibility
        public override bool Visible(string propertyName, string categoryName)
        {
            if(propertyName== nameof(CenterNode))
            {
                // The node dropdown is shown only while the center is a model object.
                return CenterType == CenterOfRotation.Node;
            }

            return base.Visible(propertyName, categoryName);
        }
        #endregion

        #region Dynamic StringComboBox
        public override IReadOnlyList<string> StringDropDownOptions(string propertyName)
        {
            if(propertyName == nameof(CenterNode))
            {
                // The options are the names in list order. These are the same names the CenterNode
                // setter searches, so any option picked resolves to a point.
                return mNamedPoints.Select(pt => pt.Name).ToList();
            }


            return base.StringDropDownOptions(propertyName);
        }
        #endregion

        #region ReadOnly
        public override bool IsPropertyReadOnly(string propertyName)
        {
            if(propertyName == nameof(XCoordinate) || propertyName == nameof(YCoordinate))
            {
                // In Node mode, X and Y display the node's coordinates and must not be edited.
                return CenterType == CenterOfRotation.Node;
            }
            return base.IsPropertyReadOnly(propertyName);
        }
        #endregion
        public enum RotationMethod
        {
            SelectedItems,
            EntireModel
        }

        public enum CenterOfRotation
        {
            Node,
            SpecifyPoint
        }

        static Rotator()
        {
            // Each map pairs display text with an enum value. They are built once for the type and
            // shared by every instance.
            mMethodMap = new Dictionary<string, Enum>
            {
                { "Rotate selected items", RotationMethod.SelectedItems },
                { "Rotate entire model", RotationMethod.EntireModel }
            };

            mMethodMapWithoutSelection = new Dictionary<string, Enum>
            {
                { "Rotate entire model", RotationMethod.EntireModel }
            };

            mCenterTypeMap = new Dictionary<string, Enum>
            {
                { "Model Object", CenterOfRotation.Node },
                { "Specify Point", CenterOfRotation.SpecifyPoint }
            };

            mCenterTypeMapWithoutNodes = new Dictionary<string, Enum>
            {
                { "Custom point", CenterOfRotation.SpecifyPoint}
            };
        }
    }
}
