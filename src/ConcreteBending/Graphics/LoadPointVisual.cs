/*
 * Draws a load point as a vertical column at the load's X and Y, reaching VisualLength above the
 * plane. Line view reuses one static, frozen unit mesh, which lineViewTransform stretches from p1
 * to p2 of EndPoints. Picture view extrudes the load's local section polygon and places it with
 * pictureViewTransform from p3 and p4. SetupCrossSection writes modelOffset, which EndPoints
 * reads, and SetTransformation with Everything runs the shape step before the position step. The
 * shared size, color and mesh are rebuilt whenever the global preferences change.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Media.Media3D;
using System.Windows.Media;
using System.Windows;
using IXRARIX.Core.Utility;
using IXRARIX.Core.Geometry;
using IXRARIX.ConcreteBending.Data.Structure;
using IXRARIX.ConcreteBending.Data;
using IXRARIX.ConcreteBending.Graphics;
using IXRARIX.UI.Graphics;
using IXRARIX.ConcreteBending.Data.Results;
using IXRARIX.Core.Units;
using IXRARIX.ConcreteBending.Management;
using IXRARIX.ConcreteBending.Filters;
using IXRARIX.UI.Utilities;
using Point3D = System.Windows.Media.Media3D.Point3D;
using GeometryUtility = IXRARIX.UI.Utilities.PointUtility;

namespace IXRARIX.ConcreteBending.Graphics
{
  public class LoadPointVisual : CBBaseVisual3D
  {
    /// <summary>
    /// Runs once per type; the event subscription makes each later preference change rebuild the
    /// shared statics for all load points.
    /// </summary>
    static LoadPointVisual()
    {
      loadPointPreferences = new IXRARIX.UI.Graphics.BaseVisual3D.PreferenceData(loadPointSize, Brushes.DimGray, new SolidColorBrush(loadPointColor), 0.8);
      BaseGraphics.PreferencesChangedEvent += new EventHandler(OnPreferencesChange);
    }
    private static void OnPreferencesChange(object sender, EventArgs args)
    {
      UpdateStaticObjects();
    }
    /// <summary>
    /// The column is three times the member thickness, so a thickness of 2 gives 6. The shared line
    /// mesh runs from Z 0 to 1 and is frozen, positions and indices first, so one mesh can sit
    /// inside every load's model unchanged.
    /// </summary>
    public static void UpdateStaticObjects()
    {
      loadPointSize = GraphicSizes.MemberThickness * 3;
      loadPointColor = ColorUtility.ToMediaColor(ProgramColors.LoadPointColorPreference.ColorValue);

      loadPointPreferences = new IXRARIX.UI.Graphics.BaseVisual3D.PreferenceData(loadPointSize, Brushes.DimGray, new SolidColorBrush(loadPointColor), 0.8);

      loadPointLine = Line(new Point3D(0, 0, 0), new Point3D(0, 0, 1), loadPointSize, 16, true);
      loadPointLine.Positions.Freeze();
      loadPointLine.TriangleIndices.Freeze();
      loadPointLine.Freeze();
    }
    /// <summary>
    /// maxMemberDimension is read from LongestSide only here, so the label spacing keeps the size
    /// the load had when the visual was created.
    /// </summary>
    public LoadPointVisual(LoadPoint c, VisualObjectType type, GraphicObjectLayer myLayer)
      : base(c, type, myLayer)
    {
      mLoadPoint = c;
      maxMemberDimension = mLoadPoint.LongestSide;
      Construct();
    }
    /// <summary>
    /// Builds the shared statics on first use; a null loadPointLine means they have not been built
    /// yet.
    /// </summary>
    protected override void InitializeClass()
    {
      if (loadPointLine == null)
        UpdateStaticObjects();
    }
    /// <summary>
    /// Unlike the line support, the line-view transform here has no small selection expander flag.
    /// </summary>
    private void Construct()
    {
      lineViewTransform = new VisualTransform(VisualTransform.ETTransformType.PIXEL_XY_TRANSFORM |
                VisualTransform.ETTransformType.LINE_TRANSFORM | VisualTransform.ETTransformType.OFFSET_TRANSFORM);
      pictureViewTransform = new VisualTransform(VisualTransform.ETTransformType.SHAPE_LINE_TRANSFORM | VisualTransform.ETTransformType.OFFSET_TRANSFORM);
    }
    /// <summary>
    /// Returns the static preference object shared by all load points. Only NormalBrush and
    /// LineBrush are replaced, and only when the brush color differs from loadPointColor; LineBrush
    /// then points at the same brush object. Picture view uses no separate material color here.
    /// </summary>
    protected override BaseVisual3D.PreferenceData Preferences
    {
      get
      {
        if (loadPointLine == null)
          UpdateStaticObjects();

        if (mLoadPoint != null)
        {
          Color c = loadPointColor;
          if (loadPointPreferences.NormalBrush.Color != c)
          {
            loadPointPreferences.NormalBrush = new SolidColorBrush(c);
            loadPointPreferences.LineBrush = loadPointPreferences.NormalBrush;
          }
        }

        return loadPointPreferences;
      }
    }
    /// <summary>
    /// Builds the picture-view solid. modelOffset is first set to the load's X and Y at Z 0, which
    /// gives the EndPoints call below the right location. The section points become one outer loop
    /// with no holes, extruded by VisualLength. The wireframe uses the forced picture-view end
    /// points and passes the circle flag only for circular loads.
    /// </summary>
    private void SetupCrossSection()
    {
      modelOffset.X = mLoadPoint.X;
      modelOffset.Y = mLoadPoint.Y;
      modelOffset.Z = 0;

      if (pictureViewObject == null)
        pictureViewObject = new GeometryModel3D();
      List<List<System.Windows.Point>> loopPoints = new List<List<System.Windows.Point>>();
      List<System.Windows.Point> points = new List<System.Windows.Point>();
      // Only X and Y of each section point are kept, which flattens the section into a single
      // plane loop.
      foreach (var p in mLoadPoint.LocalSection)
        points.Add(new System.Windows.Point(p.X, p.Y));
      loopPoints.Add(points);

      MeshGeometry3D mg = CreateExtrudedMeshGeometry(loopPoints, new List<List<System.Windows.Point>>(), true, VisualLength, false, 0);
      pictureViewObject.Geometry = mg;
      pictureViewObject.Material = Material;
      pictureViewObject.Transform = pictureViewTransform.Transform;
      pictureViewVisuals.Children.Clear();
      pictureViewVisuals.Children.Add(pictureViewObject);

      Point3D p1;
      Point3D p2;
      Point3D p3;
      Point3D p4;
      EndPoints(out p1, out p2, out p3, out p4, true);
      AddWireFrame(new List<List<System.Windows.Point>>() { points }, p1, p2, localY, mLoadPoint.Shape == LoadPointShape.Circle);

      ClearPixelTransformations();
    }
    
    /// <summary>
    /// refreshing stays raised during the refresh, so a Shape change reached meanwhile does not
    /// rebuild the section. In line views, a new model wraps the shared loadPointLine and
    /// lineViewTransform places it.
    /// </summary>
    protected override void RefreshGeometry()
    {
      refreshing = true;
      if (DrawingQuality == GraphicObjectLayer.DrawingQualityType.LINE_VIEW_QUALITY ||
        DrawingQuality == GraphicObjectLayer.DrawingQualityType.TRANSPARENT_LINE_VIEW_QUALITY)
      {
        GeometryModel3D lineObject = new GeometryModel3D();
        this.SetMaterial(false);

        lineViewVisuals.Children.Clear();
        lineObject.Material = Material;
        lineObject.Geometry = loadPointLine;
        lineObject.Transform = lineViewTransform.Transform;
        this.lineViewVisuals.Children.Add(lineObject);      
      }
      base.RefreshGeometry();
      UpdateSnapPoints();
      refreshing = false;
    }
    /// <summary>
    /// Computed on every read, so the extrusion and the label midpoint both follow later changes to
    /// slab thickness.
    /// </summary>
    public double VisualLength
    {
      get
      {
        // The length is 12 above the thickest slab in the project, e.g. 12 + 8 = 20 for a max
        // thickness of 8. With no areas the thickness counts as zero.
        double extrudeLength = 12;
        double maxThickness = CB.Controller.Project.Areas.MaxOrZero(a => a.Mesh.Thickness);
        return extrudeLength + maxThickness;
      }
    }

    /// <summary>
    /// A fixed global Y axis sets the section orientation for both transforms and the wireframe, so
    /// the section never turns with anything else.
    /// </summary>
    private IXRARIX.Core.Geometry.Vector3D localY
    {
      get
      {
        return new IXRARIX.Core.Geometry.Vector3D(0, 1, 0);
      }
    }
    /// <summary>
    /// When a boundary exists at that X and Y, p1 starts half a slab thickness plus 0.5 below
    /// modelOffset. With Z 0 and a thickness of 8, z0 is 4 and p1.Z is -4.5; with no boundary it is
    /// -0.5. p2 sits VisualLength above. In line or transparent line view, unless forcePictureView
    /// is set, p1.Z becomes 0, so the line starts on the plane.
    /// </summary>
    public void EndPoints(out Point3D p1, out Point3D p2, out Point3D p3, out Point3D p4, bool forcePictureView)
    {
      double z0 = 0;
      if (CB.Controller.Project.HasBoundaryAt(modelOffset.X, modelOffset.Y))
        z0 = CB.Controller.Project.BoundaryAt(modelOffset.X, modelOffset.Y).Mesh.Thickness / 2;
      p1 = new Point3D(modelOffset.X, modelOffset.Y, modelOffset.Z - z0 - .5);
      p2 = new Point3D(modelOffset.X, modelOffset.Y, modelOffset.Z + VisualLength);
      // p3 and p4 span one unit about Z zero; the picture-view transform uses them to place the
      // solid, which is already extruded to its full length.
      p3 = new Point3D(modelOffset.X, modelOffset.Y, modelOffset.Z - .5);
      p4 = new Point3D(modelOffset.X, modelOffset.Y, modelOffset.Z + .5);

      if (!forcePictureView && (DrawingQuality == GraphicObjectLayer.DrawingQualityType.LINE_VIEW_QUALITY || DrawingQuality == GraphicObjectLayer.DrawingQualityType.TRANSPARENT_LINE_VIEW_QUALITY))
      {
        p1.Z = 0;
      }
    }

    /// <summary>
    /// Everything recurses into Shape and then Position, and the base call is repeated on each
    /// pass. In picture view, Shape runs SetupCrossSection, which sets the modelOffset that
    /// Position reads, so the order matters. Position passes forcePictureView false, so in line
    /// views the line begins at Z 0, while the one-unit p3 to p4 segment places the picture-view
    /// solid.
    /// </summary>
    protected override void SetTransformation(ETGraphicChangeType type = ETGraphicChangeType.Everything)
    {
      Transform.Freeze();
      base.SetTransformation(type);
      if (type == ETGraphicChangeType.Everything)
      {
        this.SetTransformation(ETGraphicChangeType.Shape);
        this.SetTransformation(ETGraphicChangeType.Position);
      }
      else if (type == ETGraphicChangeType.Position)
      {
        Point3D p1;
        Point3D p2;
        Point3D p3;
        Point3D p4;

        EndPoints(out p1, out p2, out p3, out p4, false);
        lineViewTransform.UpdateLineLocation(p1, p2, localY);
        pictureViewTransform.UpdateLineLocation(p3, p4, localY);
      }
      else if (type == ETGraphicChangeType.Shape)
      {
        if (DrawingQuality == GraphicObjectLayer.DrawingQualityType.PICTURE_VIEW_QUALITY && !refreshing)
        {
          SetupCrossSection();
        }

      }
    }
    /// <summary>
    /// Always rebuilds the section, so modelOffset is current whatever the drawing quality.
    /// </summary>
    public override void Update()
    {
      SetupCrossSection();
      base.Update();
    }

    /// <summary>
    /// The label sits halfway up the column, with its text direction along +Z: a load at Z 0 with a
    /// VisualLength of 20 gets its text at Z 10. Picture view spaces the lines at 1.5 times the
    /// longest side stored at construction, so 10 gives 15; other views use the pixel-based size.
    /// </summary>
    public override List<GraphicText> Text
    {
      get
      {
        List<GraphicText> texts = new List<GraphicText>();
        string buf1;
        string buf2;
        GetMemberPropertyBuffers(out buf1, out buf2);

        if (buf1.Length > 0 || buf2.Length > 0)
        {
          GraphicText t = new GraphicText();
          t.Vector = new IXRARIX.Core.Geometry.Vector3D(0, 0, 1);
          Point3D start = GeometryUtility.ToMediaPoint3D(mLoadPoint);

          Point3D end = new Point3D(start.X, start.Y, start.Z);
          end.Z += VisualLength;
          Point3D middlePos = new Point3D((start.X + end.X) / 2, (start.Y + end.Y) / 2, (start.Z + end.Z) / 2);
          
          if (Filter.DrawingQuality == IXRARIX.UI.Filters.GraphicQuality.PICTURE_VIEW)
            t.LineSpacing = maxMemberDimension * 1.5;
          else
            t.LineSpacing = Preferences.PixelSize * BaseGraphics.PixelSize * 2;

          t.Location3D = middlePos;

          if (buf1.Length > 0 && buf2.Length > 0)
          {
            t.Paragraph = new String[2];
            t.Paragraph[0] = buf1;
            t.Paragraph[1] = buf2;
            texts.Add(t);
          }
          else if (buf1.Length > 0)
          {
            t.Paragraph = new String[1];
            t.Paragraph[0] = buf1;
            texts.Add(t);
          }
          else if (buf2.Length > 0)
          {
            t.Paragraph = new String[1];
            t.Paragraph[0] = buf2;
            texts.Add(t);
          }
        }
        return texts;
      }
    }

    /// <summary>
    /// Loads have only name and shape labels, in that order. Both go through addToBuffers with the
    /// 256 limit and the same bufIndex passed by reference. With both options off, Text returns an
    /// empty list.
    /// </summary>
    private void GetMemberPropertyBuffers(out string buf1, out string buf2)
    {
      buf1 = "";
      buf2 = "";
      int bufIndex = 1;
      ModelFilter filter = ModelFilter.Filter;
      ResultFilter rFilter = ResultFilter.Filter;


      if (filter.ShowLoadPointName)
      {
        string tempName = mLoadPoint.Name;
        addToBuffers(ref buf1, ref buf2, 256, ref bufIndex, tempName);
      }


      if (filter.ShowLoadPointShape)
      {
        addToBuffers(ref buf1, ref buf2, 256, ref bufIndex, ModelEnumns.Name(mLoadPoint.Shape));
      }

    }

    /// <summary>
    /// Selection reruns the position step, so the transforms match the current end points before
    /// the base selection update.
    /// </summary>
    public override void UpdateSelection()
    {
      this.SetTransformation(BaseVisual3D.ETGraphicChangeType.Position);
      base.UpdateSelection();
    }
    /// <summary>
    /// The second line depends on the shape: circles and octagons show Radius, and squares show
    /// Size from Width. Rectangles show Width and Height on separate lines. Any other shape leaves
    /// only the name line.
    /// </summary>
    public override string FlyOverText
    {
      get
      {

        var showEnum = ETShowUnit.SHOW_UNIT;
        string buf = "Load Point: " + dataObject.Name + "\n";
        if (mLoadPoint.Shape == LoadPointShape.Circle || mLoadPoint.Shape == LoadPointShape.Octagon)
          buf += " Radius = " + IXRARIX.Core.Units.Unit.show(ETUnit.LENGTH_SMALL_UNIT, mLoadPoint.Radius, ETUnitFormat.NICE_UNIT, -1, showEnum);
        else if (mLoadPoint.Shape == LoadPointShape.Square)
          buf += " Size = " + IXRARIX.Core.Units.Unit.show(ETUnit.LENGTH_SMALL_UNIT, mLoadPoint.Width, ETUnitFormat.NICE_UNIT, -1, showEnum);
        else if (mLoadPoint.Shape == LoadPointShape.Rectangle)
          buf += " Width = " + IXRARIX.Core.Units.Unit.show(ETUnit.LENGTH_SMALL_UNIT, mLoadPoint.Width, ETUnitFormat.NICE_UNIT, -1, showEnum) + "\n" +
            " Height = " + IXRARIX.Core.Units.Unit.show(ETUnit.LENGTH_SMALL_UNIT, mLoadPoint.Height, ETUnitFormat.NICE_UNIT, -1, showEnum);

        return buf;
      }
    }



    public static int loadPointSize; //Load visual diameter
    public static Color loadPointColor; //load visual color

    /// <summary>
    /// Largest side of the load, captured once in the constructor.
    /// </summary>
    protected double maxMemberDimension;
    protected System.Windows.Media.Media3D.Vector3D extrudeVector;
    protected LoadPoint mLoadPoint; //Represents the load
    /// <summary>
    /// Preferences changes it in place, so every load point sees the same brushes.
    /// </summary>
    public static BaseVisual3D.PreferenceData loadPointPreferences; //stores preferences
    /// <summary>
    /// Null until UpdateStaticObjects first runs; InitializeClass and Preferences test it to
    /// trigger that first build.
    /// </summary>
    protected static MeshGeometry3D loadPointLine = null;
    /// <summary>
    /// True only while RefreshGeometry runs.
    /// </summary>
    private bool refreshing = false;
  }
}
