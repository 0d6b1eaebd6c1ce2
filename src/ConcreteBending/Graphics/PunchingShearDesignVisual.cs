/*
 * Draws the boundary polygon of a punching-shear design group. In line view it draws a single
 * outline at the polygon's own Z. In picture view it draws a prism: the outline is repeated at
 * h/2+0.5 and -h/2-0.5, with vertical edges at each corner, where h is the model thickness at the
 * polygon centroid. Geometry is added only to an empty group, so Update clears both groups first
 * to force a rebuild. Sizes and colours are static, refreshed on the preferences-changed event,
 * and the flyover text reports the group's worst-case unity.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Media3D;
using IXRARIX.Core.Geometry;
using IXRARIX.Core.Interfaces;
using IXRARIX.Core.Units;
using IXRARIX.Core.Utility;
using IXRARIX.ConcreteBending.Data;
using IXRARIX.ConcreteBending.Data.Structure;
using IXRARIX.ConcreteBending.Management;
using IXRARIX.UI.Graphics;
using IXRARIX.UI.Utilities;
using Point3D = System.Windows.Media.Media3D.Point3D;

namespace IXRARIX.ConcreteBending.Graphics
{
    internal class PunchingShearDesignVisual : CBBaseVisual3D
    {
        public static int lineThickness;
        public static Color lineColor;
        public static SolidColorBrush lineColorBrush;
        public static DiffuseMaterial groupMaterial;
        public static PreferenceData linePreferences;

        /// <summary>
        /// The design group whose boundary and check result are drawn and reported.
        /// </summary>
        private IXRARIX.ConcreteBending.Data.Design.DesignPunchingGroup mGroup;

        private static void OnPreferencesChange(object sender, EventArgs args)
        {
            UpdateStaticObjects();
        }

        static PunchingShearDesignVisual()
        {
            UpdateStaticObjects();
            BaseGraphics.PreferencesChangedEvent += OnPreferencesChange;
        }

        public static void UpdateStaticObjects()
        {
            lineThickness = GraphicSizes.PunchingShearThickness;
            lineColor = ProgramColors.PunchingShearColorPreference.ColorValue.ToMediaColor();
            lineColorBrush = new SolidColorBrush(lineColor);
            linePreferences = new PreferenceData(lineThickness, lineColorBrush, lineColorBrush);
            groupMaterial = new DiffuseMaterial(new SolidColorBrush(ProgramColors.PunchingGroupShearColorPreference.ColorValue.ToMediaColor()));
        }

        public PunchingShearDesignVisual(IXRARIX.ConcreteBending.Data.Design.DesignPunchingGroup n, GraphicObjectLayer supportLayer)
            : base(n, VisualObjectType.DESIGN_OBJECT, supportLayer)
        {
            mGroup = n;

            // Both views share one offset transform instance, so changing one also moves the
            // other.
            lineViewTransform = new VisualTransform(VisualTransform.ETTransformType.OFFSET_TRANSFORM);
            pictureViewTransform = lineViewTransform;

            lineViewVisuals = new Model3DGroup();
            pictureViewVisuals = new Model3DGroup();
        }

        protected override void InitializeClass()
        {
            // A zero thickness is treated as "statics not filled yet". If the preference really is
            // zero, the statics are simply refreshed on each check.
            if (lineThickness == 0)
            {
                UpdateStaticObjects();
            }
        }

        public IPolygon3D Poly
        {
            get
            {
                return mGroup.Boundary;
            }
        }

        protected override PreferenceData Preferences
        {
            get
            {
                if (lineThickness == 0)
                {
                    UpdateStaticObjects();
                }
                return linePreferences;
            }
        }

        protected override void RefreshGeometry()
        {
            base.RefreshGeometry();
            UpdatePolygon();
        }

        /// <summary>
        /// Builds geometry only for an empty group and only when a boundary exists. Callers that
        /// need a redraw must clear the group first, as Update does.
        /// </summary>
        public void UpdatePolygon()
        {
            // Outside picture quality, the line group is built at the polygon's own Z. If the line
            // group already has children, the else branch is checked instead and can fill the
            // picture group.
            if (DrawingQuality != GraphicObjectLayer.DrawingQualityType.PICTURE_VIEW_QUALITY &&
                lineViewVisuals.Children.Count < 1 && Poly != null)
            {
                ClearPixelTransformations();
                List<Point3D> listPoints = new List<Point3D>();
                
                foreach (IPoint3D pt in this.Poly.CornerPoints)
                {
                    listPoints.Add(new Point3D(pt.X, pt.Y, pt.Z));
                }

                CreateLines(listPoints, UnitLine, ref lineViewVisuals);

                lineViewVisuals.Transform = lineViewTransform.Transform;
            }
            else if (pictureViewVisuals.Children.Count < 1 && Poly != null)
            {
                // For example, h = 10 places the top outline at Z 5.5 and the bottom outline at
                // -5.5, half a unit clear of each slab face.
                double h = CB.Controller.Project.Model.Thickness(Poly.Centroid);
                ClearPixelTransformations();
                List<Point3D> listPoints = new List<Point3D>();
                  
                foreach (IPoint3D pt in this.Poly.CornerPoints)
                {
                    listPoints.Add(new Point3D(pt.X, pt.Y, h / 2 + 0.5));
                }

                CreateLines(listPoints, UnitLine, ref pictureViewVisuals);

                listPoints = new List<Point3D>();
                foreach (IPoint3D pt in this.Poly.CornerPoints)
                {
                    listPoints.Add(new Point3D(pt.X, pt.Y, -h / 2 - 0.5));
                }

                CreateLines(listPoints, UnitLine, ref pictureViewVisuals);

                // A fresh two-point list for each corner adds one vertical edge joining the top
                // and bottom outlines.
                foreach (IPoint3D pt in this.Poly.CornerPoints)
                {
                    listPoints = new List<Point3D>();
                    listPoints.Add(new Point3D(pt.X, pt.Y, h / 2 + 0.5));
                    listPoints.Add(new Point3D(pt.X, pt.Y, -h / 2 - 0.5));
                    CreateLines(listPoints, UnitLine, ref pictureViewVisuals);
                }
            }
        }

        protected override void SetTransformation(ETGraphicChangeType type = ETGraphicChangeType.Everything)
        {
            // The transform is frozen before the base call applies the change.
            Transform.Freeze();
            base.SetTransformation(type);
            // Only position, colour and full changes lead to UpdatePolygon, and that still draws
            // only into empty groups.
            switch (type)
            {
                case ETGraphicChangeType.Position:
                case ETGraphicChangeType.Color:
                case ETGraphicChangeType.Everything:
                    UpdatePolygon();
                    break;
            }
        }

        public override void Update()
        {
            // Clearing both groups is what lets UpdatePolygon rebuild them with current data.
            this.lineViewVisuals.Children.Clear();
            this.pictureViewVisuals.Children.Clear();

            UpdatePolygon();
            base.Update();
        }

        /// <summary>
        /// Returns two copies of the worst-case unity.
        /// </summary>
        public double[] PunchingTextureValues()
        {
            double unity = mGroup.Check.WorstCaseUnity;

            return new double[] { unity, unity };
        }

        public override List<GraphicText> Text
        {
            get
            {
                List<GraphicText> ret = new List<GraphicText>();
                return ret;
            }
        }

        public override String FlyOverText
        {
            get
            {
                // Without a boundary, the flyover shows nothing rather than a unity value.
                if (Poly != null)
                {
                    return "Punching Unity: " + Unit.ShowNoUnit(mGroup.Check.WorstCaseUnity, ETUnit.UNITLESS_UNIT);
                }
                else
                {
                    return String.Empty;
                }
            }
        }
    }
}
