using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using IXRARIX.Core.Engineering;
using IXRARIX.Core.Geometry;
using IXRARIX.Core.Interfaces;
using IXRARIX.Core.Mesher;
using IXRARIX.Core.Utility;
using IXRARIX.Data;
using IXRARIX.Data.TwoD;

namespace IXRARIX.ConcreteBending.Data.Structure
{
  /// <summary>
  /// Slab region whose outline is either a free vertex list or a parametric shape rebuilt from
  /// center, radius, width, height, theta and side count. It listens to the change events of every
  /// vertex it references, so each vertex swap must go through Subscribe/Unsubscribe to avoid stale
  /// or doubled handlers.
  /// </summary>
  public class Area:StructureObject, IVertexBoundary, IEnumerable<Vertex>, IArea
  {
    public enum AreaType
    {
      CustomizedVertexList = 0,
      Rectangle = 1,
      Circle = 2,
      EqualSidedPolygon = 3
    } //AreaType : int
    public static Action<Area> GraphicsFactory;
    /// <summary>
    /// Shared across all areas: setting SideCount on any area overwrites this value.
    /// </summary>
    public static int DefaultSideCount = 5;

    private List<Vertex> mVertices;
    private Polygon3D mGeometry;
    private MeshSettings mMesh;
    private bool mIsHole;
    private AreaType mType;
    private Vertex mCenter;
    private double mWidth;
    private double mHeight;
    private double mRadius;
    private double mTheta;
    private int mSideCount;
    private SlabReinforcement mSlabReinforcement;

    public Area():base("area")
    {
      mVertices = new List<Vertex>();
      InitMeshAndBars();

      mIsHole = false;
      mType = AreaType.CustomizedVertexList;
      mCenter = null;
      mWidth = 48.0;
      mHeight = 48.0;
      mTheta = 0.0;
    } //ctor

    /// <summary>
    /// When a template is given, its type, sizes and center are reused, but the outline comes from
    /// the vertices passed in. The center is subscribed to for its events.
    /// </summary>
    public Area(string name, IEnumerable<Vertex> vertices, Area template = null) 
      : base(name)
    {
      Debugging.AssertObject(vertices, "vertices passed to area ctor");
      Debugging.AssertCondition(vertices.Any(), "empty vertices in area ctor");

      mVertices = new List<Vertex>();
      Subscribe(vertices, mVertices);
      InitMeshAndBars();

      mIsHole = false;
      mCenter = null;

      if (template != null)
      {
        CopyData(template);
        Subscribe(template.mCenter, ref mCenter);
      }
      else
        mType = AreaType.CustomizedVertexList;

      SetupBoundary();
    } //ctor

    /// <summary>
    /// The template's name, type, sizes, mesh and reinforcement on a new center and outline, as
    /// when an area is moved.
    /// </summary>
    public Area(Vertex center, IEnumerable<Vertex> vertices, Area template)
      : this(template.Name, vertices, template)
    {
      Subscribe(center, ref mCenter);
    } //ctor

    /// <summary>
    /// Parametric dimensions are derived from the vertices after they are subscribed, so the vertex
    /// order must match what FillInParametricDimensions expects.
    /// </summary>
    public Area(string name, Vertex center, AreaType type, IEnumerable<Vertex> vertices):base(name)
    {
      Debugging.AssertObject(center, "center passed to area ctor");
      Debugging.AssertObject(vertices, "vertices passed to area ctor");
      Debugging.AssertCondition(vertices.Any(), "empty vertices in area ctor");

      mType = type;
      mVertices = new List<Vertex>();
      Subscribe(vertices, mVertices);
      Subscribe(center, ref mCenter);

      FillInParametricDimensions();

      InitMeshAndBars();
      mIsHole = false;
      SetupBoundary();
    } //ctor

    /// <summary>
    /// If we have a parametric shape, then this function gets us close to what we want.
    /// </summary>
    private void FillInParametricDimensions()
    {
      // With the wrong vertex count the stored dimensions are left as they were rather than being
      // recomputed.
      switch (mType)
      {
        case AreaType.Circle:
          //Assume vertices and center are all correct
          if (mVertices.Count() != 4)
            return;

          // Vertices 0 and 2 are taken as opposite points on the circle, so half their distance is
          // the radius. For example, corners at (0,0) and (10,0) give a radius of 5.
          mRadius = mVertices[0].DistanceTo(mVertices[2]) / 2.0;
          break;

        case AreaType.Rectangle:
          //Assume vertices and center are all correct with the exception of theta, width, or height
          if (mVertices.Count() != 4)
            return;

          // Zeroed first so a failed assertion does not leave the old values in place.
          // LocalRectangleSize overwrites all three.
          mTheta = mWidth = mHeight = 0.0;
          LocalRectangleSize(out mWidth, out mHeight);
          break;
        
        case AreaType.EqualSidedPolygon:
          //Assume vertices and center are all correct with the exception of radius and theta
          if (mVertices.Count() < 3)
            return;

          // The side count comes from the vertex count, so a 6-vertex list gives a hexagon.
          mSideCount = mVertices.Count();

          // Theta is the angle of the first vertex about the center. SetupBoundary starts the
          // outline at this angle, so the rebuilt polygon lines up with vertex 0.
          mTheta = Math.Atan2(mVertices[0].Y - mCenter.Y, mVertices[0].X - mCenter.X); //Arctan[y/x] returns theta
          mRadius = mVertices[0].DistanceTo(mCenter);
          break;

        case AreaType.CustomizedVertexList:
          //Nothing we can do
          break;
      } //switch
    } //FillInParametricDimensions

    /// <summary>
    /// Also sets mTheta from the edge running from vertex 0 to vertex 1, and needs mCenter to be
    /// set. Width and height are measured from diagonal corners 0 and 2 after undoing that
    /// rotation. For an axis-aligned 4×2 rectangle centred at the origin with corners ordered
    /// counter-clockwise from (-2,-1), this gives theta 0, width 4 and height 2. Other vertex
    /// orders can give a negative width or height.
    /// </summary>
    private void LocalRectangleSize(out double width, out double height)
    {
      Debugging.AssertCondition(mVertices.Count == 4, "Bad rectangle vertices");

      //First, we need an angle	
      List<Point3D> line = new List<Point3D>();
      double dx = mVertices[1].X - mVertices[0].X;
      double dy = mVertices[1].Y - mVertices[0].Y;

      mTheta = Math.Atan2(dy, dx); //Arctan[y/x] returns theta

      foreach (Vertex item in mVertices)
      {
        Point3D rotated = new Point3D(item);
        rotated.MoveBy(-mCenter.X, -mCenter.Y, 0.0);
        rotated.RotateAbout(Point3D.Origin, -mTheta, Vector3D.GlobalZ);
        line.Add(rotated);
      } //for each line in polygon

      width = line[2].X - line[0].X;
      height = line[2].Y - line[0].Y;
    } //WidthAndHeight

    public Area(Area toCopy):base(toCopy)
    {
      InitMeshAndBars();

      mVertices = new List<Vertex>();
      Subscribe(toCopy.mVertices, mVertices);
      Subscribe(toCopy.mCenter, ref mCenter);
      CopyData(toCopy);
      SetupBoundary();

    } //ctor

    private void InitMeshAndBars()
    {
      // The mesh thickness is at least 12 and never thinner than the minimum slab thickness of the
      // chosen reinforcement.
      mSlabReinforcement = SlabReinforcement.Preferred();
      double thickness = Math.Max(12.0, mSlabReinforcement.MinimumSlabThickness);
      mMesh = new MeshSettings(thickness);
    }

    public AreaType Type
    {
      get { return mType; }
    } //Type

    public Vertex Center
    {
      get { return mCenter; }
      set
      {
        CheckID();
        // Only a real move clears the cached outline. The new center is subscribed to for
        // change events.
        if (value.DistanceSquaredTo(mCenter).NotZero())
        {
          Subscribe(value, ref mCenter);
          mGeometry = null;
        }
      } //set
    } //Center

    public bool IsHole
    {
      get { return mIsHole; }
      set 
      { 
        CheckID();
        mIsHole = value;  
      } //set
    } //IsHole

    public double Radius
    {
      get { return mRadius; }
      set 
      { 
        CheckID();
        // Values that are zero, negative or equal to the current one are ignored, so the cached
        // outline survives.
        if (value > 0.0 && !DoubleUtility.Equals(value, mRadius))
        {
          mRadius = value;
          mGeometry = null;
        } //if 
      } //set
    } //Radius

    public double Width
    {
      get { return mWidth; }
      set
      {
        CheckID();
        if (value > 0.0 && !DoubleUtility.Equals(value, mWidth))
        {
          mWidth = value;
          mGeometry = null;
        } //if 
      } //set
    } //Width

    public double Height
    {
      get { return mHeight; }
      set 
      { 
        CheckID();
        if (value > 0.0 && !DoubleUtility.Equals(value, mHeight))
        {
          mHeight = value;
          mGeometry = null;
        } //if 
      } //set
    } //Height

    public double Theta
    {
      get { return mTheta; }
      set
      {
        CheckID();
        if (!DoubleUtility.Equals(value, mTheta))
        {
          mTheta = value;
          mGeometry = null;
        }
      } //set
    } //Theta

    public int SideCount
    {
      get { return mSideCount; }
      set
      {
        // Fewer than three sides is rejected. Unlike the other setters, this one does not call
        // CheckID.
        if (value > 2 && value != mSideCount)
        {
          mSideCount = value;
          DefaultSideCount = value;
          mGeometry = null;
        }
      } //set
    } //SideCount

    public double SideLength
    {
      get
      {
        if (Type == AreaType.EqualSidedPolygon && SideCount > 2)
        {
          double halfangle = Math.PI/ SideCount;
          // Chord length between adjacent vertices is 2·R·sin(π/n). For n=6 and R=10 the side is
          // 10.
          return 2.0 * Radius * Math.Sin(halfangle);
        }
        return 0.0;
      } //get
      set 
      {
        CheckID();
        if (Type == AreaType.EqualSidedPolygon && SideCount > 2)
        {
          double halfangle = Math.PI / SideCount;
          // Inverts the chord formula, so the side length is stored only indirectly through
          // Radius.
          Radius = value / (2.0 * Math.Sin(halfangle));
        }
      }
    } //SideLength

    public bool NotUserVertexPolygon
    {
      get { return Type != AreaType.CustomizedVertexList; }
    } //NotUserVertexPolygon

    public IPolygon3D OutsideBoundary
    {
      get
      {
        // The outline is built lazily, and any setter that sets mGeometry to null forces a rebuild
        // here.
        if (mGeometry == null)
          UpdateGeometry();
        return mGeometry;
      } //get
    } //OutsideBoundary

    public IPoint3D Centroid
    {
      get { return OutsideBoundary.Centroid; }
    } //Centroid

    public IVector3D NormalDirection
    {
      get { return OutsideBoundary.Normal; }
    } //NormalDirection

    public double GrossArea
    {
      get { return OutsideBoundary.Area; }
    } //GrossArea

    public double MeshedWeight(double gamma)
    {
      return GrossArea * Mesh.Thickness * gamma;
    } //MeshedWeight

    public IEnumerable<Vertex> Vertices
    {
      get { return mVertices; }
    } //Vertices

    public bool UsesVertex(Vertex v)
    {
      return mVertices.Contains(v) || mCenter == v;
    } //UsesVertex

    bool IArea.UsesVertex(IVertex v)
    {
      return UsesVertex((Vertex)v);
    } //UsesVertex

    public bool AutoMeshPlates
    {
      get { return true; }
    } //AutoMeshPlates

    public MeshSettings Mesh
    {
      get { return mMesh; }
      set
      {
        CheckID();
        mMesh.PrivateProjectAssignment(value);
      } //set
    } //Mesh

    public SlabReinforcement SlabReinforcement
    {
      get { return mSlabReinforcement; }
      set 
      { 
        CheckID();
        mSlabReinforcement = value;
      } //set
    } //SlabBars

    /// <summary>
    /// Changes the outside boundary of area.  The list must be in a counter-clockwise order around the outside of area. 
    /// If changetocustomized is set, then this will automatically change to a customized area
    /// </summary>
    /// <param name="newBoundary">List of vertices to define the new boundary in a
    /// counter-clockwise order</param>
    /// <param name="changeToCustomized">If true, Area will be change to the 
    /// customized type</param>
    public void ModifyOutsideBoundary(IEnumerable<Vertex> newBoundary, bool changeToCustomized)
    {
      CheckID();
      InternalModifyBnd(newBoundary, changeToCustomized);
    } //ModifyOutsideBoundary

    void IArea.PrivateProjectModifyBoundary(IReadOnlyList<IVertex> list)
    {
      InternalModifyBnd(list.Cast<Vertex>(), true);
    } //ModifyOutsideBoundary

    private void InternalModifyBnd(IEnumerable<Vertex> newBoundary, bool changeToCustomized)
    {
      // Switching to a free outline drops the center and its subscription, because free outlines
      // never use it.
      if (changeToCustomized && mType != AreaType.CustomizedVertexList)
      {
        Unsubscribe(mCenter);
        mCenter = null;
        mType = AreaType.CustomizedVertexList;
      } //if

      Unsubscribe(mVertices);
      Subscribe(newBoundary, mVertices);

      // Subscribing the same center again unsubscribes it first, so it keeps a single handler.
      if (mType != AreaType.CustomizedVertexList)
        Subscribe(mCenter, ref mCenter);

      UpdateGeometry();
    } //ModifyOutsideBoundary

    /// <summary>
    /// Determines if a test point, which is in global coordinates and
    /// is coplanar with this area, lies within the area.
    /// </summary>
    /// <param name="global">Global coplanar point to test</param>
    /// <returns>ETAreaHit</returns>
    public ETAreaHit HitTest(IPoint3D global)
    {
      // Uses only the cached outline, so it reports no hit until OutsideBoundary or a rebuild has
      // built the polygon.
      if (mGeometry != null)
        if (mGeometry.IsPointContained(global, true))
          return ETAreaHit.AREA_HIT;
      return ETAreaHit.NO_HIT;
    } //HitTest

    /// <summary>
    /// Determines if a test point is on the boundary,
    /// is inside but not on the boundary, or is outside
    /// the boundary.  The point should 
    /// be in global coordinates and is coplanar with 
    /// this area.
    /// </summary>
    /// <param name="global">Global coplanar point to test</param>
    /// <returns>ETAdvancedAreaHit</returns>
    public ETAdvancedAreaHit AdvancedHitTest(IPoint3D global)
    {
      if (mGeometry != null)
        if (mGeometry.IsPointOnBoundary(global))
          return ETAdvancedAreaHit.ON_BOUNDARY_HIT;
      if (mGeometry != null)
        if (mGeometry.IsPointContained(global, false))
          return ETAdvancedAreaHit.INSIDE_BOUNDARY_HIT;
      return ETAdvancedAreaHit.OUTSIDE_AREA;
    } //AdvancedHitTest

    public MeshArea ToMeshArea(double globalElementArea)
    {
      // The area's own element size is used only when the mesh settings override it; otherwise the
      // global size applies.
      return new MeshArea(ID, Name, OutsideBoundary, null, 1)
      {
        MeshElementMaximumArea = mMesh.OverrideSize ? mMesh.MaxElementArea : globalElementArea
      };
    } //ToMeshArea

    public void ConvertToCustomizedVertexList()
    {
      CheckID();
      if (Type == AreaType.CustomizedVertexList)
        return;
      // Only the type changes, while the vertices and center stay subscribed. From then on the
      // outline is built from the vertex list.
      mType = AreaType.CustomizedVertexList;
    } //ToCustomized

    private void CopyData(Area toCopy)
    {
      mMesh.PrivateProjectAssignment(toCopy.mMesh);
      mWidth = toCopy.mWidth;
      mHeight = toCopy.mHeight;
      mType = toCopy.mType;
      mRadius = toCopy.mRadius;
      mSideCount = toCopy.mSideCount;
      mTheta = toCopy.mTheta;
      mIsHole = toCopy.mIsHole;
      mSlabReinforcement = toCopy.mSlabReinforcement;
    } //CopyData

    public override string IsValid()
    {
      // The outline is rebuilt here so that validation judges the current shape.
      if (mGeometry == null)
        UpdateGeometry();

      if (mGeometry == null)
        return "Area does not have a valid outside boundary.";

      string isValid = mMesh.IsValid();
      if (isValid != null)
        return isValid;

      for (int i = 0; i < mVertices.Count; i++)
      {
        for (int j = i + 1; j < mVertices.Count; j++)
        {
          Vertex vi = mVertices[i];
          Vertex vj = mVertices[j];
          if (vi == vj)
            return "Area vertices must be unique.";
        } //for j
      } //for i

      double w, h;

      switch (mType)
      {
        case AreaType.Circle:
          if (mVertices.Count() != 4)
            return "Wrong vertex count for circle";
          // Each parametric check compares the stored dimensions against the live vertices. A
          // vertex moved outside this class makes the area report stale data rather than
          // correcting itself.
          if (!DoubleUtility.Equals(mVertices[0].DistanceTo(mVertices[2]) / 2.0, mRadius))
            return "Radius out of date";
          if (new Point3D((mVertices[0].X + mVertices[2].X) / 2.0, (mVertices[0].Y + mVertices[2].Y) / 2.0, 0.0).DistanceSquaredTo(mCenter).NotZero())
            return "Center is out of date";
          if (mRadius <= 0.0)
            return "Area radius is not > 0";
          break;

        case AreaType.Rectangle:
          if (mVertices.Count() != 4)
            return "Wrong vertex count for rectangle";
          LocalRectangleSize(out w, out h);
          if (!DoubleUtility.Equals(w, mWidth))
            return "Width out of date";
          if (!DoubleUtility.Equals(h, mHeight))
            return "Height out of date";
          if (new Point3D((mVertices[0].X + mVertices[2].X) / 2.0, (mVertices[0].Y + mVertices[2].Y) / 2.0, 0.0).DistanceSquaredTo(mCenter).NotZero())
            return "Center is out of date";
          if (mWidth <= 0.0)
            return "Area width is not > 0";
          if (mHeight <= 0.0)
            return "Area height is not > 0";
          break;

        case AreaType.EqualSidedPolygon:
          if (mVertices.Count() != mSideCount)
            return "Wrong vertex count for polygon";
          if (!DoubleUtility.Equals(Math.Atan2(mVertices[0].Y - mCenter.Y, mVertices[0].X - mCenter.X), mTheta))
            return "Theta out of date";
          foreach (var item in mVertices)
            if (!DoubleUtility.Equals(item.DistanceTo(mCenter), mRadius))
              return "Radius out of date";
          if (mRadius <= 0.0)
            return "Area radius is not > 0";
          if (mSideCount < 3)
            return "Area side count < 3";
          break;
      } //switch

      return mSlabReinforcement.IsValid();
    } //IsValid

    /// <summary>
    /// This virtual function instructs the object to create its visual
    /// representation using a 3D library (e.g. GUI3DObject for Ab3D).  
    /// </summary>
    /// <remarks>GraphicsFactory is called during graphics construction</remarks>
    protected override void CreateVisual()
    {
      GraphicsFactory?.Invoke(this);
    } //CreateVisual

    public void PrivateProjectSetBoundary(Vertex center, IEnumerable<Vertex> verts)
    {
      Debugging.AssertObject(center, "center in PrivateProjectSetBoundary");
      Debugging.AssertObject(verts, "verts in PrivateProjectSetBoundary");
      Subscribe(center, ref mCenter);
      Subscribe(verts, mVertices);
      mGeometry = null;
    } //PrivateProjectSetBoundary

    public override void PrivateProjectAssignment(IBaseData idata)
    {
      Area toCopy = idata as Area;
      base.PrivateProjectAssignment(toCopy);
      Subscribe(toCopy.mVertices, mVertices);
      if (mCenter != null)
        Unsubscribe(mCenter);
      if (toCopy.mCenter != null)
        Subscribe(toCopy.mCenter, ref mCenter);
      CopyData(toCopy);
      SetupBoundary();
    } //prjectassignment

    public override void PrivateProjectSetID(int id)
    {
      base.PrivateProjectSetID(id);
      mMesh.PrivateProjectSetID(id);
    } //PrivateProjectSetID

    public override void PrivateProjectDelete()
    {
      base.PrivateProjectDelete();
      mMesh.PrivateProjectDelete();
    } //PrivateProjectDelete

    protected override void OnReferenceNotification(object sender, DataChangeEventArgs args)
    {
      // No reaction until the area has a project ID.
      if (ID <= -1)
        return;
      if (args.State == DataState.NeedsDelete)
      {
        Vertex v = sender as Vertex;
        if (v != null)
        {
          // Deleting any vertex of a parametric area deletes the whole area.
          if (mType != AreaType.CustomizedVertexList)
          {
            //Parametric areas do not tolerate changes to vertices
            Unsubscribe(mCenter);
            Unsubscribe(mVertices);
            NotifyDelete(args);
          }
          else
          {
            // A free outline just loses that vertex. If what remains no longer validates, for
            // example fewer points than a polygon needs, the area is deleted.
            if (mVertices.Remove(v))
            {
              v.ChangeEvent -= OnReferenceNotification;
              UpdateGeometry(args);
              if (IsValid() == null)
                NotifyModify(args);
              else
                NotifyDelete(args);
            }
          } //if not parametric
        } //if v is not null
      } //if this is a needs-delete message from v
      else if (args.State == DataState.Modified)
      {
        //This is a modification message.
        //Check for movement of an vertex that defines the outside boundary
        //if parametric. Just let it ride if customized.
        Vertex v = sender as Vertex;
        // A moved center is ignored here; only outline vertices trigger a rebuild and a check.
        if (v != null && mVertices.Contains(v))
        {
          UpdateGeometry(args);
          if (IsValid() == null)
            NotifyModify(args);
          else
            NotifyInvalid(args);
        } //if v is my outsideboundary or belongs to bar 
      }
      else
        base.OnReferenceNotification(sender, args);
    } //OnReferenceNotification

    public override void Write(BinaryWriter stream)
    {
      // The same marker opens and closes the record, and Read checks both.
      stream.Write(20180906);
      base.Write(stream); //Uchar, Uint32
      stream.Write((short)(int)mType); //2 bytes
      stream.Write((short)mVertices.Count); //2 bytes
      foreach (var vertex in mVertices)
        stream.Write(vertex.ID);
      mMesh.Write(stream);
      // 0 is written when there is no center. Read treats any ID that is not positive as no
      // center.
      var cent = 0;
      if (mCenter != null)
        cent = mCenter.ID;
      stream.Write(cent);
      stream.Write(mRadius);
      stream.Write(mHeight);
      stream.Write(mWidth);
      stream.Write(mSideCount);
      stream.Write(mTheta);
      stream.Write(mIsHole);
      mSlabReinforcement.Write(stream);
      stream.Write(20180906);
    } //Write

    public override void Read(BinaryReader stream, IReadReference project)
    {
      var version = ReadFile.CheckVersion(stream, "Area", 20180906);
      base.Read(stream, project); //Uchar, Uint32
      mType = (AreaType)stream.ReadInt16(); //2 bytes
      short n = stream.ReadInt16(); //2 bytes
      for (int i = 0; i < n; i++)
      {
        var id = stream.ReadInt32();
        var vert = project.FindObjectByID<Vertex>(id);
        // Vertices are subscribed directly, so the area must be freshly constructed with an empty
        // list, or the vertices would be duplicated.
        vert.ChangeEvent += OnReferenceNotification;
        mVertices.Add(vert);
      } //for i<n
      // Registered before the mesh reads, presumably so that references to this area can resolve
      // while it is still loading.
      project.SetObject(this);
      mMesh.Read(stream, project);

      var idc = stream.ReadInt32();
      if (idc > 0)
      {
        mCenter = project.FindObjectByID<Vertex>(idc);
        mCenter.ChangeEvent += OnReferenceNotification;
      } //if mcenter

      //Parametric data for the shape
      mRadius = stream.ReadDouble();
      mHeight = stream.ReadDouble();
      mWidth = stream.ReadDouble();
      mSideCount = stream.ReadInt32();
      mTheta = stream.ReadDouble();

      mIsHole = stream.ReadBoolean();
      // Older files carry no reinforcement, so the project's reinforcement or the preferred
      // default is used instead.
      mSlabReinforcement = version >= 20180906 ? new SlabReinforcement(stream) : (project as ReadReference)?.SlabReinforcement ?? SlabReinforcement.Preferred();
      ReadFile.DoubleCheckVersion(stream, version);
      SetupBoundary();
    } //Read

    /// <summary>
    /// A rotation moves the vertices, so the parametric dimensions are derived again from them
    /// before the outline is rebuilt.
    /// </summary>
    public void FixupAfterRotation()
    {
      switch (mType)
      {
        case AreaType.Rectangle:
        case AreaType.Circle:
        case AreaType.EqualSidedPolygon:
          FillInParametricDimensions();
          break;
      } //switch
      SetupBoundary();
    } //FixupAfterRotation

    /// <summary>
    /// Returns false when the points cannot form a polygon. In that case the outline stays null and
    /// IsValid reports it.
    /// </summary>
    public bool SetupBoundary()
    {
      mGeometry = null;
      List<IPoint3D> vertices = new List<IPoint3D>();
      switch (mType)
      {
        case AreaType.CustomizedVertexList:
          foreach (var item in mVertices)
            vertices.Add(item);
          break;

        case AreaType.Circle:
        case AreaType.EqualSidedPolygon:
          // Circles are drawn as 30-sided polygons starting at angle 0, so theta does not affect a
          // circle.
          int count = 30; //Default for circles, only use scheme below for EqualSidedPolygon
          if (mType == AreaType.EqualSidedPolygon)
            count = mSideCount; 

          double theta = 0.0;
          if (mType == AreaType.EqualSidedPolygon)
            theta = mTheta;

          double inc = Math.PI * 2.0 / count;
          for (int i = 0; i < count; i++)
          {
            Point3D p = new Point3D(mCenter.X + mRadius * Math.Cos(theta), mCenter.Y + mRadius * Math.Sin(theta), 0.0);
            vertices.Add(p);
            theta += inc;
          } //for each vertex

          break;

        case AreaType.Rectangle:
          List<Point3D> line = new List<Point3D>()
          {
            new Point3D(-mWidth * .5, -mHeight * .5, 0.0),
            new Point3D(mWidth * .5, -mHeight * .5, 0.0),
            new Point3D(mWidth * .5, mHeight * .5, 0.0),
            new Point3D(-mWidth * .5, mHeight * .5, 0.0)
          };

          foreach (Point3D item in line)
          {
            // The rectangle is rotated about its own center before being moved there. Reversing
            // these steps would swing it around the global origin.
            item.RotateAbout(Point3D.Origin, mTheta, Vector3D.GlobalZ);
            item.MoveBy(mCenter);
            vertices.Add(item);
          }

          break;
      } //switch

      mGeometry = Polygon3D.TryConstructPolygon3D(vertices);

      return mGeometry != null;
    } //RebuildGeometry

    private void UpdateGeometry(DataChangeEventArgs args = null)
    {
      SetupBoundary();
    } //UpdateGeometry

    private void Subscribe(IEnumerable<Vertex> newVerts, List<Vertex> collection)
    {
      Unsubscribe(collection);
      collection.Clear();
      foreach (var item in newVerts)
      {
        item.ChangeEvent += OnReferenceNotification;
        collection.Add(item);
      } //foreach
    } //Subscribe

    private void Unsubscribe(IEnumerable<Vertex> verts)
    {
      foreach (var item in verts)
        if (item != null)
          item.ChangeEvent -= OnReferenceNotification;
    } //Unsubscribe

    private void Subscribe(Vertex newVert, ref Vertex vert)
    {
      Unsubscribe(vert);
      if (newVert != null)
        newVert.ChangeEvent += OnReferenceNotification;
      vert = newVert;
    } //Subscribe

    private void Unsubscribe(Vertex vert)
    {
      if (vert != null)
        vert.ChangeEvent -= OnReferenceNotification;
    } //Unsubscribe

    public void UnsubscribeAll()
    {
      Unsubscribe(mVertices);
      if (mType != AreaType.CustomizedVertexList)
        Unsubscribe(mCenter);
    } //UnsubscribeAll

    public IEnumerable<IPoint3D> GetControlPoints()
    {
      List<IPoint3D> vertices = new List<IPoint3D>();
      switch (mType)
      {
        case AreaType.CustomizedVertexList:
          foreach (var item in mVertices)
            vertices.Add(item);
          break;

        case AreaType.Circle:
        case AreaType.EqualSidedPolygon:
          // A circle exposes 4 control points at 90° steps, matching the 4 vertices that
          // FillInParametricDimensions expects.
          int count = 4;
          if (mType == AreaType.EqualSidedPolygon)
            count = mSideCount;

          double theta = 0.0;
          if (mType == AreaType.EqualSidedPolygon || mType == AreaType.Rectangle)
            theta = mTheta;

          double inc = Math.PI * 2.0 / count;
          for (int i = 0; i < count; i++)
          {
            Point3D p = new Point3D(mCenter.X + mRadius * Math.Cos(theta), mCenter.Y + mRadius * Math.Sin(theta), 0.0);
            vertices.Add(p);
            theta += inc;
          } //for each vertex

          break;

        case AreaType.Rectangle:
          List<Point3D> line = new List<Point3D>()
          {
            new Point3D(-mWidth * .5, -mHeight * .5, 0.0),
            new Point3D(mWidth * .5, -mHeight * .5, 0.0),
            new Point3D(mWidth * .5, mHeight * .5, 0.0),
            new Point3D(-mWidth * .5, mHeight * .5, 0.0)
          };

          foreach (Point3D item in line)
          {
            item.RotateAbout(Point3D.Origin, mTheta, Vector3D.GlobalZ);
            item.MoveBy(mCenter);
            vertices.Add(item);
          }

          break;
      } //switch

      return vertices;
    } //GetControlPoints

    bool IVertexBoundary.CanHaveSides
    {
      get { return false; } //Subdividing these boundaries could cause mischief
    }

    IEnumerator<Vertex> IEnumerable<Vertex>.GetEnumerator()
    {
      return mVertices.GetEnumerator();
    } //IEnumerable<Vertex>.GetEnumerator

    System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
    {
      return ((IEnumerable<Vertex>)this).GetEnumerator();
    } //System.Collections.IEnumerable.GetEnumerator
  } //Area
} //IXRARIX.ConcreteBending.Data.Structure
