/*
 * Draws a line support member in the 3D view in one of two forms. In line view, every instance
 * reuses one static, frozen unit mesh from Z 0 to 1, and lineViewTransform stretches it between
 * the member's two center-line end points. In picture view, each instance builds its own solid
 * cross-section mesh and wireframe, and pictureViewTransform places them. Sizes, colors and shared
 * meshes are static and are rebuilt whenever the global preferences change. SetTransformation with
 * Everything runs the shape step before the position step. The refreshing flag keeps the shape
 * step from rebuilding the section during RefreshGeometry.
 */
using System;
using System.Collections.Generic;
using System.Windows.Media.Media3D;
using System.Windows.Media;
using System.Windows;
using IXRARIX.Core.Geometry;
using IXRARIX.Core.Interfaces;
using IXRARIX.ConcreteBending.Data.Structure;
using IXRARIX.ConcreteBending.Data;
using IXRARIX.ConcreteBending.Data.Results;
using IXRARIX.ConcreteBending.Graphics;
using IXRARIX.UI.Graphics;
using IXRARIX.ConcreteBending.Management;
using IXRARIX.ConcreteBending.Filters;
using IXRARIX.Core.Units;
using IXRARIX.UI.Utilities;
using Point3D = System.Windows.Media.Media3D.Point3D;

namespace IXRARIX.ConcreteBending.Graphics
{
  public class LineSupportVisual : CBBaseVisual3D
  {
    /// <summary>
    /// Runs once per type. It creates the shared preference data from whatever memberSize and
    /// memberColor hold at that moment. It also subscribes to the global preference event, so each
    /// later preference change rebuilds the static state for every instance at once.
    /// </summary>
    static LineSupportVisual()
    {
      memberPreferences = new IXRARIX.UI.Graphics.BaseVisual3D.PreferenceData(memberSize, Brushes.DimGray, new SolidColorBrush(memberColor), 0.8);
      BaseGraphics.PreferencesChangedEvent += new EventHandler(OnPreferencesChange);
    }
    private static void OnPreferencesChange(object sender, EventArgs args)
    {
      UpdateStaticObjects();
    }
    /// <summary>
    /// Recomputes every static shared by all line supports from the current graphic sizes and
    /// program colors. Both meshes are unit lines from Z 0 to 1. RigidLine gets twice the
    /// thickness, so a member thickness of 3 gives 6. Positions, indices and the mesh itself are
    /// frozen, so the one mesh can be shared by many GeometryModel3D objects without being changed.
    /// </summary>
    public static void UpdateStaticObjects()
    {
      memberSize = GraphicSizes.MemberThickness;
      memberColor = ColorUtility.ToMediaColor(ProgramColors.LineSupport.ColorValue);
      memberPreferences = new IXRARIX.UI.Graphics.BaseVisual3D.PreferenceData(memberSize, Brushes.DimGray, new SolidColorBrush(memberColor), 0.8);

      MemberLine = Line(new Point3D(0, 0, 0), new Point3D(0, 0, 1), memberSize, 4);
      MemberLine.Positions.Freeze();
      MemberLine.TriangleIndices.Freeze();
      MemberLine.Freeze();

      RigidLine = Line(new Point3D(0, 0, 0), new Point3D(0, 0, 1), memberSize * 2, 4);
      RigidLine.Positions.Freeze();
      RigidLine.TriangleIndices.Freeze();
      RigidLine.Freeze();
    }
    /// <summary>
    /// mMember keeps the member as a Member for the rest of the class to read, and Construct then
    /// creates both transforms.
    /// </summary>
    public LineSupportVisual(Member m, VisualObjectType type, GraphicObjectLayer myLayer)
      : base(m, type, myLayer)
    {
      mMember = m;
      Construct();
    }
    /// <summary>
    /// Builds the shared meshes on first use; a null MemberLine means UpdateStaticObjects has not
    /// run yet.
    /// </summary>
    protected override void InitializeClass()
    {
      if (MemberLine == null)
        UpdateStaticObjects();
    }
    private void Construct()
    {
      // The line-view transform carries four flags, including the small selection expander; the
      // picture-view transform carries only the shape-line and offset flags.
      lineViewTransform = new VisualTransform(VisualTransform.ETTransformType.PIXEL_XY_TRANSFORM |
                VisualTransform.ETTransformType.LINE_TRANSFORM | VisualTransform.ETTransformType.SMALL_SELECTION_XY_EXPANDER | 
                VisualTransform.ETTransformType.OFFSET_TRANSFORM);
      pictureViewTransform = new VisualTransform(VisualTransform.ETTransformType.SHAPE_LINE_TRANSFORM | VisualTransform.ETTransformType.OFFSET_TRANSFORM);
    }
    /// <summary>
    /// Returns the static preference object shared by all line supports and adjusts it in place.
    /// The wanted color is the concrete material color in picture view and memberColor in other
    /// views. Brushes are replaced only when NormalBrush's color differs, so repeated reads with no
    /// change allocate nothing. Because the object is shared, a picture-view read also changes the
    /// brush that line-view instances see, until a later read switches it back.
    /// </summary>
    protected override BaseVisual3D.PreferenceData Preferences
    {

      get
      {
        if (MemberLine == null)
          UpdateStaticObjects();

        if (mMember != null)
        {
          Color c;
          if (DrawingQuality == GraphicObjectLayer.DrawingQualityType.PICTURE_VIEW_QUALITY)
            c = ColorUtility.ToMediaColor(ConcreteMaterial.Color);
          else
            c = memberColor;

          if (memberPreferences.NormalBrush.Color != c)
          {
            memberPreferences.NormalBrush = new SolidColorBrush(c);
            memberPreferences.NormalBrush.Opacity = 0.8;
            // The material brush is recreated only when it is missing or its color no longer
            // matches the concrete; its opacity is reset to 0.8 either way.
            if (memberPreferences.MaterialBrush == null || memberPreferences.MaterialBrush.Color != ColorUtility.ToMediaColor(ConcreteMaterial.Color))
            {
              memberPreferences.MaterialBrush = new SolidColorBrush(ColorUtility.ToMediaColor(ConcreteMaterial.Color));
            }
            memberPreferences.MaterialBrush.Opacity = 0.8;

            // LineBrush points at the same brush object as NormalBrush.
            memberPreferences.LineBrush = memberPreferences.NormalBrush;
          }
        }


        return memberPreferences;
      }

    }
    /// <summary>
    /// Every line support reads the single project-wide concrete, so all of them show the same
    /// material name and color.
    /// </summary>
    private IXRARIX.Data.Materials.Concrete ConcreteMaterial
    {
      get
      {
        return CB.Controller.Project.Model.Concrete;
      }
    }
    /// <summary>
    /// Builds the picture-view solid and its wireframe, replacing whatever pictureViewVisuals held
    /// before.
    /// </summary>
    private void SetupCrossSection()
    {
      if (pictureViewObject == null)
        pictureViewObject = new GeometryModel3D();

      // The outline comes from a new Member built from mMember with Height set to 5, so the
      // section mesh uses that fixed height; the assignment is made on the new object, not on
      // mMember.
      MemberShapeController.ShapeOutlineData tempData = MemberShapeController.GetOutlineInformation(new Member(mMember) { Height = 5 });
      pictureViewObject.Geometry = tempData.MeshGeometryWithEnds;

      pictureViewObject.Material = Material;
      pictureViewObject.Transform = pictureViewTransform.Transform;
      pictureViewVisuals.Children.Clear();
      pictureViewVisuals.Children.Add(pictureViewObject);

      // Hole loops are appended to the outline list, so one AddWireFrame call draws edges for both
      // the outer boundary and the holes. The edges run between the center-line end points, with
      // the section turned by the member's local Y.
      tempData.OutlinePoints.AddRange(tempData.HolePoints);
      IVector3D MemberLocalY = SectionToMemberLocalY(mMember);
      Point3D p1;
      Point3D p2;
      EndPositions(out p1, out p2);
      AddWireFrame(tempData.OutlinePoints, p1, p2, MemberLocalY, false);

      ClearPixelTransformations();
    }
    
    /// <summary>
    /// refreshing stays raised for the whole refresh, so any SetTransformation(Shape) reached
    /// meanwhile leaves the section alone; Update rebuilds it directly. In line and transparent
    /// line views, a new model wraps the shared MemberLine mesh and takes its size and placement
    /// from lineViewTransform.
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
        lineObject.Geometry = MemberLine;
        lineObject.Transform = lineViewTransform.Transform;
        this.lineViewVisuals.Children.Add(lineObject);      
      }
      base.RefreshGeometry();
      UpdateSnapPoints();
      refreshing = false;
    }
    /// <summary>
    /// Parameters 0 and 1 give the start and the end of the member's center line.
    /// </summary>
    private void EndPositions(out Point3D loc0, out Point3D loc1)
    {
      loc0 = MemberCenterLineLocation(mMember, 0);
      loc1 = MemberCenterLineLocation(mMember, 1);
    }

    /// <summary>
    /// Everything is handled by recursing, Shape first and then Position, and
    /// base.SetTransformation runs on each of the three calls. The Position step passes the same
    /// end points, section orientation and model-filter shrink option to both transforms, so the
    /// member stays in place when the view changes. The Shape step rebuilds the solid only in
    /// picture view and never while RefreshGeometry runs.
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
        Point3D loc0;
        Point3D loc1;
        EndPositions(out loc0, out loc1);

        lineViewTransform.UpdateLineLocation(loc0, loc1, SectionToMemberLocalY(mMember), false, ModelFilter.Filter.ShowLineSupportShrink);
        pictureViewTransform.UpdateLineLocation(loc0, loc1, SectionToMemberLocalY(mMember), false, ModelFilter.Filter.ShowLineSupportShrink);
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
    /// Rebuilds the section on every call, whatever the drawing quality, before the base update.
    /// </summary>
    public override void Update()
    {
      SetupCrossSection();
      base.Update();
    }

    /// <summary>
    /// Returns at most one label, placed at the center-line midpoint: start (0,0,0) and end
    /// (10,0,4) give (5,0,2). In picture view the line spacing is 1.5 times the member width, so a
    /// width of 12 gives 18; other views use the pixel-based size. The paragraph holds one or two
    /// lines depending on which buffers are filled. When both buffers are empty, the list is empty.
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
          t.Vector = mMember;
          Point3D start = MemberCenterLineLocation(mMember, 0);
          Point3D end = MemberCenterLineLocation(mMember, 1);

          Point3D middlePos = new Point3D((start.X + end.X) / 2, (start.Y + end.Y) / 2, (start.Z + end.Z) / 2);

          if (Filter.DrawingQuality == IXRARIX.UI.Filters.GraphicQuality.PICTURE_VIEW)
            t.LineSpacing = mMember.Width * 1.5;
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
    /// Collects the labels switched on in the model filter, in a fixed order: name, thickness,
    /// material, area, weight. Each goes through addToBuffers with a limit of 256 and the same
    /// bufIndex, which starts at 1 and is passed by reference from call to call. Both buffers start
    /// empty, so with every option off Text returns no label.
    /// </summary>
    private void GetMemberPropertyBuffers(out string buf1, out string buf2)
    {
      buf1 = "";
      buf2 = "";
      int bufIndex = 1;
      ModelFilter filter = ModelFilter.Filter;
      ResultFilter rFilter = ResultFilter.Filter;

      var showEnum = ETShowUnit.SHOW_UNIT;
      string tempText;

      if (filter.ShowLineSupportName)
      {
        string tempName = mMember.Name;
        addToBuffers(ref buf1, ref buf2, 256, ref bufIndex, tempName);
      }

      if (filter.ShowLinrSupportThickness)
      {
        // Thickness is shown from Width, not from Height.
        tempText = Unit.show(ETUnit.LENGTH_SMALL_UNIT, mMember.Width, ETUnitFormat.NICE_UNIT, -1, showEnum);
        addToBuffers(ref buf1, ref buf2, 256, ref bufIndex, tempText);
      }
      if (filter.ShowLineSupportMaterial)
      {
        addToBuffers(ref buf1, ref buf2, 256, ref bufIndex, ConcreteMaterial.ShortName);
      }

      if (filter.ShowLineSupportArea)
      {
        // Area is Length times Height: a length of 100 and a height of 5 give 500, shown in the
        // large area unit.
        tempText = Unit.show(ETUnit.AREA_LARGE_UNIT, this.mMember.Length * mMember.Height, ETUnitFormat.NICE_UNIT, -1, showEnum);
        addToBuffers(ref buf1, ref buf2, 256, ref bufIndex, tempText);
      }
      if (filter.ShowLineSupportWeight)
      {
        // Weight comes from the member, using the unit weight of the project concrete.
        tempText = Unit.show(ETUnit.FORCE_UNIT, mMember.Weight(Gamma), ETUnitFormat.NICE_UNIT, -1, showEnum);
        addToBuffers(ref buf1, ref buf2, 256, ref bufIndex, tempText);
      }

    }

    /// <summary>
    /// A selection change reruns only the position step, so both transforms match the current end
    /// points before the base handles the selection.
    /// </summary>
    public override void UpdateSelection()
    {
      this.SetTransformation(BaseVisual3D.ETGraphicChangeType.Position);
      base.UpdateSelection();
    }
    /// <summary>
    /// Static, so callers can get the orientation without an instance; it passes the member's own
    /// two nodes to the beam calculation.
    /// </summary>
    public static IVector3D SectionToMemberLocalY(Member member)
    {
      return BeamVisual.CalculateSectionToMemberLocalY(member, member.Node1, member.Node2);
    }
    /// <summary>
    /// Type reads as width X height, so a width of 12 and a height of 24 give 12X24 with units.
    /// Length uses the large length unit, while the section sizes use the small one.
    /// </summary>
    public override string FlyOverText
    {
      get
      {
        string buf = "Line Support: " + dataObject.Name + "\n";
        string type = Unit.show(ETUnit.LENGTH_SMALL_UNIT, mMember.Width, ETUnitFormat.NICE_UNIT, -1, ETShowUnit.SHOW_UNIT) + "X" +
          Unit.show(ETUnit.LENGTH_SMALL_UNIT, mMember.Height, ETUnitFormat.NICE_UNIT, -1, ETShowUnit.SHOW_UNIT);
        return buf + " Type: " + type + "\n Material: " +
          ConcreteMaterial.ShortName + "\n Weight: " +
          Unit.show(ETUnit.FORCE_UNIT, mMember.Weight(Gamma), ETUnitFormat.NICE_UNIT, -1, ETShowUnit.SHOW_UNIT) +
          "\n Length: " + Unit.show(ETUnit.LENGTH_LARGE_UNIT, mMember.Length, ETUnitFormat.NICE_UNIT, -1, ETShowUnit.SHOW_UNIT);
      }
    }

    /// <summary>
    /// Unit weight of the project concrete, used for the weight in both the labels and the fly-over
    /// text.
    /// </summary>
    private double Gamma
    {
      get
      {
        return CB.Controller.Project.Model.Concrete.Gamma;
      }
    }
    #region Static properties for the member section and member-2-points geometry
    /// <summary>
    /// Rewritten by UpdateStaticObjects from GraphicSizes.MemberThickness and shared by every
    /// instance.
    /// </summary>
    public static int memberSize; //member square size
    public static Color memberColor;
    #endregion Static properties for the member section and member-2-points geometry

    protected System.Windows.Media.Media3D.Vector3D extrudeVector;
    protected Member mMember;
    /// <summary>
    /// Shared by every line support; Preferences changes its brushes in place.
    /// </summary>
    public static BaseVisual3D.PreferenceData memberPreferences;
    /// <summary>
    /// Null until UpdateStaticObjects first runs; InitializeClass and Preferences test it to
    /// trigger that first build.
    /// </summary>
    protected static MeshGeometry3D MemberLine = null;
    protected static MeshGeometry3D RigidLine = null;
    /// <summary>
    /// True only while RefreshGeometry runs.
    /// </summary>
    private bool refreshing = false;
  }
}
