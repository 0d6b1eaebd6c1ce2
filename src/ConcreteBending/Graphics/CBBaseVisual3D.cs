/*
 * Base class for this module's 3D visuals, linking the generic BaseVisual3D to the ConcreteBending
 * filters, the active view mode and the open project. It decides visibility from the object type,
 * its filter and the view mode, and picks brushes from the filter's colour mode. It also assigns
 * materials down model groups, builds snap points for members and areas, and limits load arrow
 * counts. It provides helpers for member centre-line positions and two-line member labels that
 * derived visuals such as BeamVisual use. The static constructor reads colours and sizes from the
 * program preferences before any instance exists.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Media.Media3D;
using System.Windows;
using System.Windows.Media;
using Ab3d.Visuals;
using IXRARIX.UI.Utilities;
using System.Windows.Controls;
using IXRARIX.UI.Graphics;
using IXRARIX.Core.Interfaces;
using IXRARIX.UI.Filters;
using IXRARIX.Core.Utility;
using IXRARIX.ConcreteBending.Data;
using IXRARIX.Core.Units;
using IXRARIX.ConcreteBending.Management;
using IXRARIX.ConcreteBending.Data.Structure;
using IXRARIX.ConcreteBending.Data.Results;
using IXRARIX.ConcreteBending.Data.Loads;
using IXRARIX.ConcreteBending.Graphics.Layers;
using IXRARIX.ConcreteBending.Graphics.Layers.Design;
using IXRARIX.ConcreteBending.Graphics.Layers.Model;
using IXRARIX.ConcreteBending.Graphics.Layers.Results;
using IXRARIX.ConcreteBending.Filters;
using IXRARIX.UI;

using Point3D = System.Windows.Media.Media3D.Point3D;
using Vector3D = System.Windows.Media.Media3D.Vector3D;
using Material = System.Windows.Media.Media3D.Material;

namespace IXRARIX.ConcreteBending.Graphics
{
    public abstract class CBBaseVisual3D : BaseVisual3D
    {
        protected Vector3D modelOffset;
        static CBBaseVisual3D()
        {
            UpdatePreferenceSizes();
        }
        private static void UpdatePreferenceSizes()
        {
            selectedMaterialColor = ProgramColors.SelectedMaterialColorPreference.ColorValue.ToMediaColor();
            highlightedColor = ProgramColors.HighlightedColorPreference.ColorValue.ToMediaColor();
            adornerColor = ProgramColors.AdornerColorPreference.ColorValue.ToMediaColor();
            AdornerPixelSize = GraphicSizes.AdornerSize;
            loadArrowPixelLength = GraphicSizes.LoadArrowLength;
            loadArrowPixelLineThickness = GraphicSizes.LoadArrowThickness;
            UpdateStaticObjects();
        }
        public CBBaseVisual3D(IXRARIX.Data.BaseData o, VisualObjectType type, GraphicObjectLayer layer) :
            base(o, type, layer)
        {
        }

        /// <summary>
        /// A visual shows only if its filter and its layer allow it and the active view matches its
        /// object type. Loads show only for the visible service case. Results show only when their
        /// case is the visible result case, and are hidden if no project is open. Any object type
        /// not listed is hidden.
        /// </summary>
        public override bool CurrentlyVisible
        {
            get
            {
                if (FilterVisible && IsLayerVisible(myLayer))
                {
                    switch (ObjectType)
                    {
                        case VisualObjectType.MODEL_OBJECT:
                            if (ActiveViewType == GraphicMode.Model)
                            {
                                Load load = dataObject as Load;
                                return load == null || load.Parent == ModelFilter.Filter.VisibleServiceCase;
                            }
                            return false;
                        case VisualObjectType.RESULT_OBJECT:
                            if (ActiveViewType == GraphicMode.Results)
                            {
                                IXRARIX.ConcreteBending.Data.Results.Result result = dataObject as Data.Results.Result;
                                if (result != null)
                                {
                                    ResultCase resultCase = CB.Controller.IsProjectOpen ? CB.Controller.Project.FindCase(result) : null;
                                    return resultCase != null && resultCase == ResultFilter.Filter.VisibleResultCase;
                                }
                                return true;
                            }
                            return false;
                        case VisualObjectType.DESIGN_OBJECT:
                            return ActiveViewType == GraphicMode.Design;
                    }
                }
                return false;
            }
        }
        /// <summary>
        /// Displacements are magnified only for visuals in a results layer group; everywhere else
        /// the factor is 0.
        /// </summary>
        protected override double DisplacementAmplificationFactor
        {
            get
            {
                if (myLayer != null && myLayer.Parent != null)
                {
                    if (myLayer.Parent is ResultLayers)
                    {
                        return ((ResultLayers)myLayer.Parent).DisplacementAmplificationFactor;
                    }
                }
                return 0.0;
            }
        }
        /// <summary>
        /// Uses 2 arrows per load when the visible service case has more than 100 member and area
        /// loads, else the maximum. The count drops if the arrows would be spaced closer than one
        /// arrow length, and is never below 3. Example: 150 loads, length 10, arrow length 4 gives
        /// 2; 10/2 = 5 is not below 4, so the result is Max(3, 2) = 3. A zero-length load also
        /// gives 3.
        /// </summary>
        public override int loadArrowCount(double loadLength, double loadArrowLength)
        {
            int loadArrowsPerLoad;
            if (ModelFilter.Filter.VisibleServiceCase != null &&
                ModelFilter.Filter.VisibleServiceCase.MemberLoads.Count() + ModelFilter.Filter.VisibleServiceCase.AreaLoads.Count() > 100)
            {
                loadArrowsPerLoad = 2;
            }
            else
            {
                loadArrowsPerLoad = maximumLoadArrowCount;
            }
            if (loadLength / loadArrowsPerLoad < loadArrowLength)
            {
                loadArrowsPerLoad = (int)(loadLength / loadArrowLength + 0.5);
            }
            return Math.Max(3, loadArrowsPerLoad);
        }
        /// <summary>
        /// Returns true only when this is a ColumnLineVisual that handled the highlight itself. If
        /// it did not, the given material is stored when setMaterial is set, and false is returned.
        /// </summary>
        bool HandleColumnLineHighlight(System.Windows.Media.Media3D.DiffuseMaterial mat, bool setMaterial)
        {
            if (!(this is ColumnLineVisual))
            {
                return false;
            }
            if (!((ColumnLineVisual)this).HandleHighlight(mat))
            {

                if (setMaterial)
                    myMaterial = mat;
                return false;
            }
            return true;
        }
        public override IBaseFilter Filter
        {
            get
            {
                switch (ObjectType)
                {
                    case VisualObjectType.MODEL_OBJECT:
                        return ModelFilter.Filter;
                    case VisualObjectType.RESULT_OBJECT:
                        return ResultFilter.Filter;
                    case VisualObjectType.DESIGN_OBJECT:
                        return DesignFilter.Filter;
                    default:
                        Debugging.AssertCondition(false, "Fitler");
                        return ModelFilter.Filter;
                }
            }
        }
        /// <summary>
        /// In Default_Colors mode only the plain line quality uses LineBrush, so the transparent
        /// line quality gets NormalBrush. Material mode falls back to NormalBrush when no material
        /// brush is set.
        /// </summary>
        protected override Brush DrawingBrush
        {
            get
            {
                switch (Filter.ColorMode)
                {
                    case ColorMode.Default_Colors:
                        if (DrawingQuality == GraphicObjectLayer.DrawingQualityType.LINE_VIEW_QUALITY)
                            return Preferences.LineBrush;
                        return Preferences.NormalBrush;
                    case ColorMode.Material_Colors:
                        if (Preferences.MaterialBrush != null)
                            return Preferences.MaterialBrush;
                        return Preferences.NormalBrush;
                    case ColorMode.Name_Colors:
                        return Preferences.NormalBrush;
                }
                return Preferences.NormalBrush;
            }
        }
        public override bool FilterVisible
        {
            get
            {
                switch (ObjectType)
                {
                    case VisualObjectType.MODEL_OBJECT:
                        return ModelFilter.Filter.Visible(dataObject);
                    case VisualObjectType.RESULT_OBJECT:
                        return ResultFilter.Filter.Visible(dataObject);
                    case VisualObjectType.DESIGN_OBJECT:
                        return DesignFilter.Filter.Visible(dataObject);
                }
                return true;
            }
        }
        /// <summary>
        /// Walks Model3DGroup children recursively. A geometry model receives myMaterial only if
        /// its current material is null or frozen, the model itself is not frozen, and it is not a
        /// PlateVisual. Unfrozen materials already set on a model are left untouched.
        /// </summary>
        protected override void AssignMaterial(Model3D m3)
        {
            if (m3 is Model3DGroup)
            {
                foreach (Model3D m in (m3 as Model3DGroup).Children)
                {
                    AssignMaterial(m);
                }
            }
            else if (m3 is GeometryModel3D)
            {
                GeometryModel3D gm3 = m3 as GeometryModel3D;
                if (gm3.Material == null || gm3.Material.IsFrozen)
                {
                    if (!gm3.IsFrozen)
                    {
                        if (gm3.Material != myMaterial)
                        {
                            if (this as PlateVisual == null)
                                gm3.Material = myMaterial;
                        }
                    }
                }
            }
        }
        public override bool DrawLoadsAway
        {
            get { return true; }
        }
        protected override bool HaveSnapPoints
        {
            get
            {
                return dataObject is Member ||
                    dataObject is Plate ||
                    dataObject is Area;
            }
        }
        public override GraphicQuality ModelDrawingQuality
        {
            get { return IXRARIX.ConcreteBending.Filters.ModelFilter.Filter.DrawingQuality; }
        }
        protected override System.Windows.Point GetTextCanvasPoint(Point3D pt)
        {
            return ((MainWindow)Application.Current.MainWindow).TabbedWindowFrame.GraphicController.GetTextCanvasPoint(pt);
        }
        public override GraphicMode ActiveViewType
        {
            get { return BaseGraphics.ActiveViewType; }
        }
        public virtual void UpdateResult(Result r)
        {
            Debugging.AssertCondition(false, "Derived classes need to implement");
        }
        /// <summary>
        /// Transparent qualities get no snap points. For a member, the two centre-line ends are the
        /// inputs, with spacing from the beam or line-support setting. For an area, the outer
        /// boundary corners are the inputs. A spacing of 0 or less adds nothing.
        /// </summary>
        public override void UpdateSnapPoints()
        {
            if (DrawingQuality == GraphicObjectLayer.DrawingQualityType.TRANSPARENT_LINE_VIEW_QUALITY ||
                DrawingQuality == GraphicObjectLayer.DrawingQualityType.TRANSPARENT_PICTURE_VIEW_QUALITY)
            {
                return;
            }
            List<Point3D> pts = new List<Point3D>();
            if (HaveSnapPoints)
            {
                // Runs with no points and zero spacing for every member, plate or area, before any
                // points of its own are added.
                CreateSnapPoints(null, 0.0);
            }
            if (dataObject is Member)
            {
                Member member = (Member)dataObject;
                if (member.Source == MemberSource.Beam && ModelFilter.Filter.BeamSnapPoints > 0.0)
                {
                    pts.Add(MemberCenterLineLocation(member, 0));
                    pts.Add(MemberCenterLineLocation(member, 1));
                    CreateSnapPoints(pts, ModelFilter.Filter.BeamSnapPoints);
                }
                else if (member.Source == MemberSource.LineSupport && ModelFilter.Filter.LineSupportSnapPoints > 0.0)
                {
                    pts.Add(MemberCenterLineLocation(member, 0));
                    pts.Add(MemberCenterLineLocation(member, 1));
                    CreateSnapPoints(pts, ModelFilter.Filter.LineSupportSnapPoints);
                }
            }
            else if (dataObject is Area)
            {
                if (ModelFilter.Filter.AreaSnapPoints > 0.0)
                {
                    foreach (Core.Interfaces.IPoint3D p in ((Area)dataObject).OutsideBoundary.CornerPoints.ToList())
                    {
                        Point3D pt = new Point3D(p.X, p.Y, p.Z);
                        pts.Add(pt);
                    }
                    CreateSnapPoints(pts, ModelFilter.Filter.AreaSnapPoints);
                }
            }
        }
        /// <summary>
        /// Ends come from the member's offset centre line. Both line qualities flatten Z to 0
        /// unless forcePictureView is set, so line views draw on the base plane.
        /// </summary>
        protected Point3D MemberCenterLineLocation(Data.Structure.Member m, int zeroBasedNode, bool forcePictureView = false)
        {
            Core.Geometry.Point3D result = m.OffsetCenterLineLocation(zeroBasedNode);
            if (!forcePictureView)
            {
                if (DrawingQuality == IXRARIX.UI.Graphics.GraphicObjectLayer.DrawingQualityType.LINE_VIEW_QUALITY ||
                    DrawingQuality == IXRARIX.UI.Graphics.GraphicObjectLayer.DrawingQualityType.TRANSPARENT_LINE_VIEW_QUALITY)
                {
                    result.Z = 0;
                }
            }

            return result.ToMediaPoint3D();
        }
        protected Core.Geometry.Line3D MemberCenterLine(Data.Structure.Member m)
        {
            // Uses the default, unforced positions, so text in line views sits at Z = 0.
            Func<int, Core.Geometry.Point3D> f = i => MemberCenterLineLocation(m, i).ToIXRARIXPoint3D();
            return new Core.Geometry.Line3D(f(0), f(1));
        }
        /// <summary>
        /// Returns an empty list when both buffers are empty, otherwise one text with one or two
        /// paragraph lines. In picture view the line spacing follows the member width (width 12
        /// gives 15). Otherwise it is twice the preference pixel size times the graphics pixel
        /// size.
        /// </summary>
        protected List<UI.Graphics.GraphicText> MemberText(Data.Structure.Member member, string buf1, string buf2)
        {
            List<UI.Graphics.GraphicText> textList = new List<UI.Graphics.GraphicText>();

            if (buf1.Length > 0 || buf2.Length > 0)
            {
                UI.Graphics.MemberText text = new UI.Graphics.MemberText(MemberCenterLine(member));
                if (DrawingQuality == GraphicObjectLayer.DrawingQualityType.PICTURE_VIEW_QUALITY)
                {
                    text.LineSpacing = member.Width * 1.25;
                }
                else
                {
                    text.LineSpacing = Preferences.PixelSize * BaseGraphics.PixelSize * 2;
                }
                text.Vector = member;
                if (buf1.Length > 0 && buf2.Length > 0)
                {
                    text.Paragraph = new string[2];
                    text.Paragraph[0] = buf1;
                    text.Paragraph[1] = buf2;
                    textList.Add(text);
                }
                else if (buf1.Length > 0)
                {
                    text.Paragraph = new string[1];
                    text.Paragraph[0] = buf1;
                    textList.Add(text);
                }
                else if (buf2.Length > 0)
                {
                    text.Paragraph = new string[1];
                    text.Paragraph[0] = buf2;
                    textList.Add(text);
                }
            }
            return textList;
        }
    }
}
