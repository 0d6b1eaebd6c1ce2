/*
 * Models a cable strung between two nodes and a helper that plans how to split one into segments.
 * Cable holds two end nodes, a diameter, a material and an unstretched catenary length. Shape
 * queries go to the FEA catenary routines, and their results and a local transformation matrix are
 * cached in fields. Setters, copies and node change events clear those caches so they are rebuilt
 * on the next query. CableSplitter reads a Cable's catenary length and shape to fill a list of
 * segment lengths. SplitPoints turns that list into the global points where the cable would be
 * cut.
 */
using IXRARIX.Core.Geometry;
using IXRARIX.Core.Interfaces;
using IXRARIX.Core.Utility;
using IXRARIX.Data;
using IXRARIX.Data.Materials;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace IXRARIX.VisualAnalysis.Data.Structure
{
  public class Cable : StructureObject, IHaveMaterial
  {
    /// <summary>
    /// Written at both the start and the end of the binary record; Read compares the leading value
    /// with it to choose how the material is stored.
    /// </summary>
    const int CableWriteVersion20161207 = 20161207;//v8.0.4 added name to dependent materials

    /// <summary>
    /// Invoked by CreateVisual to build the cable's graphics, so it must be assigned before any
    /// visual is created.
    /// </summary>
    public static System.Action<Cable> GraphicsFactory;//set by the UI to stop references to Ab3d 

    #region Fields
    private Node mReferencedNode1;
    private Node mReferencedNode2;
    private double mDiameter;
    private Material mMaterial;
    private double mCatenaryLength;
    /// <summary>
    /// Lazily built by mTransformationMatrix from the two nodes only, so it is cleared when a node
    /// changes but not when the material, diameter or length changes.
    /// </summary>
    private double[,] mCachedTransformMatrix;
    /// <summary>
    /// Filled by the catenary routine through the ref argument in CatenaryLocation; any change to
    /// nodes, length, diameter or material sets it to null to force a new solve.
    /// </summary>
    private FEA.Model.CatenaryLength.Results mCachedCatenaryResults;
    #endregion
    #region Constructors

    public Cable()
      : base("new cable")
    {
      mReferencedNode1 = null;
      mReferencedNode2 = null;
      // Default diameter of 3 gives an Area of about 7.07 (π·9/4).
      mDiameter = 3;
      mMaterial = IXRARIX.Data.Materials.Steel.Default;
      mCatenaryLength = 0.0;
      mCachedCatenaryResults = null;
      mCachedTransformMatrix = null;
    }

    public Cable(string name, Node n1, Node n2)
      : base(name)
    {
      Debugging.AssertObject(n1, "node 1 sent to Cable");
      Debugging.AssertObject(n2, "node 2 sent to Cable");

      // SubscribeToNode both stores the node and hooks its ChangeEvent, so a moved end node clears
      // this cable's caches.
      SubscribeToNode(ref mReferencedNode1, n1);
      SubscribeToNode(ref mReferencedNode2, n2);
      mDiameter = 3;
      mMaterial = IXRARIX.Data.Materials.Steel.Default;
      // For end nodes 10 apart the starting catenary length is 10.5, which makes CatenaryLength
      // larger than StraightLength so SagLength reports a sag.
      mCatenaryLength = 1.05 * n1.DistanceTo(n2);//slightly longer than end to end for no tension.
      mCachedCatenaryResults = null;
      mCachedTransformMatrix = null;

    }

    public Cable(string name, Node n1, Node n2, double diameter, Material mat, double catLength)
      : base(name)
    {
      Debugging.AssertObject(n1, "node 1 sent to Cable");
      Debugging.AssertObject(n2, "node 2 sent to Cable");
      Debugging.AssertCondition(diameter > 0.0, "Diameter sent to cable must be positive");
      Debugging.AssertObject(mat, "material sent to Cable");
      Debugging.AssertCondition(catLength > 0.0, "Catenary length sent to cable must be positive");

      SubscribeToNode(ref mReferencedNode1, n1);
      SubscribeToNode(ref mReferencedNode2, n2);
      mDiameter = diameter;
      mMaterial = mat;
      mCatenaryLength = catLength;
      mCachedCatenaryResults = null;
    }


    public Cable(Cable toCopy)
      : base(toCopy)
    {
      Debugging.AssertObject(toCopy, "toCopy sent to cable copy ctor");
      // Copy re-subscribes to the source's node objects, so the copy reacts to changes of the same
      // nodes.
      Copy(toCopy);
    }

    #endregion

    #region Properties

    public Node Node1
    {
      get
      {
        return mReferencedNode1;

      }
      set
      {
        // CheckID runs before each setter's change, ahead of the caches being cleared.
        CheckID();
        Debugging.AssertObject(value, "node sent to Cable Node1");
        // Moves the event subscription from the old node to the new one before the caches are
        // dropped.
        SubscribeToNode(ref mReferencedNode1, value);
        mCachedCatenaryResults = null;
        mCachedTransformMatrix = null;
      }
    }




    public Node Node2
    {
      get
      {
        return mReferencedNode2;

      }
      set
      {
        CheckID();
        Debugging.AssertObject(value, "node sent to Cable Node2");
        SubscribeToNode(ref mReferencedNode2, value);
        mCachedCatenaryResults = null;
        mCachedTransformMatrix = null;
      }
    }


    public Material Material
    {
      get { return mMaterial; }
      set
      {
        CheckID();
        // Only the catenary results depend on material stiffness and weight; the transformation
        // matrix depends on the nodes alone and is kept.
        mMaterial = value; mCachedCatenaryResults = null;
      }
    }

    IHaveMaterial IHaveMaterial.Clone() { return new Cable(this); }

    public double SectionDiameter
    {
      get { return mDiameter; }
      set { CheckID(); mDiameter = value; mCachedCatenaryResults = null; }
    }

    public double Area
    {
      get
      {
        // Circular section from the diameter: diameter 3 gives π·3·3/4 ≈ 7.07.
        return System.Math.PI * mDiameter * mDiameter * 0.25;
      }
    }

    /// <summary>
    /// Distance between the end points of the cable
    /// </summary>
    public double StraightLength
    {
      get
      {
        // Chord length between the nodes; a cable in tension has a CatenaryLength greater than
        // this.
        return mReferencedNode1.DistanceTo(mReferencedNode2);
      }
    }

    /// <summary>
    /// The length of the cable
    /// </summary>
    public double CatenaryLength
    {
      get { return mCatenaryLength; }
      set
      {
        CheckID();
        mCatenaryLength = value;
        mCachedCatenaryResults = null;
      }
    }

    /// <summary>
    /// The weight of the cable
    /// </summary>
    public double Weight
    {
      // Unit weight times volume (section area times the unstretched catenary length), so it does
      // not change when nodes move.
      get { return mMaterial.Gamma * Area * mCatenaryLength; }
    }

    /// <summary>
    /// The Vertical Axis of the cable's local coordinate sytem.
    /// </summary>
    public IVector3D LocalY
    {
      get
      {
        // Going through the property builds and caches the matrix on first use.
        double[,] trans = mTransformationMatrix;
        // Row 1 of the 3×3 matrix holds the local Y axis components.
        return new Vector3D(trans[1, 0], trans[1, 1], trans[1, 2]);
      }
    }

    /// <summary>
    /// Returns the maximum vertical distance between the cable and the straight line joining the
    /// two end nodes.
    /// </summary>
    /// <param name="atX">Length along the straight line joining the end nodes
    /// at which the maximum sag occurs.</param>
    /// <returns></returns>
    public double SagLength(out double atX)
    {
      // Stays 0 when the cable is no longer than its chord, where no sag is computed.
      atX = 0.0;
      if (CatenaryLength > StraightLength)
      {
        //http://mathworld.wolfram.com/Catenary.html
        double cX; double cY;
        double maxSag = 0;
        double maxAtX = 0;
        double dx = (Node2.X - Node1.X);
        double dy = (Node2.Y - Node1.Y);
        double dz = (Node2.Z - Node1.Z);
        // Horizontal span in the X-Z plane, used to turn the distance along the straight length
        // into a proportion of the chord.
        double range = System.Math.Sqrt(dx * dx + dz * dz);//doesn't include y axis

        // Samples the catenary at fractions 0.05, 0.10 and onwards below 1.0; the ends are skipped
        // because the cable meets the chord there.
        for (double i = 0.05; i < 1.0; i += 0.05)
        {
          CatenaryLocation(i, out cX, out cY);
          double yc = (cX / range);//proportion of the way along the line X-Z
          double yline = dy * yc;//y value on the line at cX
          // Positive when the catenary lies below the chord; for a chord rising 2 over a span of
          // 10, a point at cX 5 with cY −1 gives yline 1 and sag 2.
          double sag = yline - cY;
          if (sag > maxSag)
          {
            maxSag = sag;
            maxAtX = cX;
          }
        }
        //measure the Y distance between the line we draw between the two end nodes and the catenary line
        atX = maxAtX;
        return maxSag;
      }
      return 0;
    }

    #endregion

    public override void Write(BinaryWriter stream)
    {
      //v8.0.4 added name to dependent materials
      stream.Write(CableWriteVersion20161207);
      base.Write(stream);
      // Nodes are stored by ID and resolved through the project on Read, so the nodes must already
      // carry their IDs.
      stream.Write(mReferencedNode1.ID);
      stream.Write(mReferencedNode2.ID);
      stream.Write(mDiameter);
      // Only the material path is stored; Read resolves it back to a Material through the
      // project's material lookup.
      stream.Write(mMaterial.Path);//V20161207=v8.0.4 changed from writing the entire material to just the file path
      stream.Write(mCatenaryLength);
      // Trailing marker; Read checks it with DoubleCheckVersion to detect a record that was read
      // out of step.
      stream.Write(CableWriteVersion20161207);//v8.0.4 added name to dependent materials
    }

    public override void Read(BinaryReader stream, IReadReference project)
    {
      // The field order below must match Write exactly, since the binary stream has no field
      // names.
      int fileVer = ReadFile.CheckVersion(stream, "Cable", CableWriteVersion20161207);
      base.Read(stream, project);
      int index = stream.ReadInt32();
      SubscribeToNode(ref mReferencedNode1, project.FindObjectByID<Node>(index));
      index = stream.ReadInt32();
      SubscribeToNode(ref mReferencedNode2, project.FindObjectByID<Node>(index));
      mDiameter = stream.ReadDouble();
      // The version read above decides whether a path or a full material record follows the
      // diameter.
      mMaterial = ReadMaterial(stream, project, fileVer);
      mCatenaryLength = stream.ReadDouble();
      ReadFile.DoubleCheckVersion(stream, fileVer);
    }

    private static Material ReadMaterial(BinaryReader stream, IReadReference project, int fileVersion)
    {
      // Records at or after this version hold a path string resolved by the project; older records
      // hold a full material read by MaterialFactory.
      if (fileVersion >= CableWriteVersion20161207)
      {
        var mat = stream.ReadString();
        // The cast requires the reader passed in to be a VAReadReference.
        return ((VAReadReference)project).GetMaterial(mat);
      }
      return MaterialFactory.Read(stream);
    }

    public override void Read(XElement xData, IReadReference project)
    {
      base.Read(xData, project);
      //ignore the orientation angle, it's dependent on the orientation nodes.
      //view must check for invalid members later on....
      int node1Index = XML.ParseInt(xData, "Node1Index");
      // Node IDs come from the Node1Index and Node2Index elements and are resolved through the
      // project like the binary form.
      SubscribeToNode(ref mReferencedNode1, project.FindObjectByID<Node>(node1Index));
      node1Index = XML.ParseInt(xData, "Node2Index");
      SubscribeToNode(ref mReferencedNode2, project.FindObjectByID<Node>(node1Index));
      mCatenaryLength = XML.ParseDouble(xData, "CatenaryLength");
      // Sub nodes in the imported XML are not read; the project gets a warning instead of failing
      // the import.
      if (XML.ParseInt(xData, "SubNodeCount") > 0)
        project.SetWarning("At least one imported cable has sub nodes.  These " +
          " have not been ported.  Check your model carefully.");
      double area = XML.ParseDouble(xData, "Area");
      // The XML stores area, so the diameter is recovered from area = π·d²/4: an area of about
      // 7.07 gives back a diameter of 3.
      mDiameter = System.Math.Sqrt(area * 4 / System.Math.PI);
      string warning;
      // Any message from the material conversion is passed on to the project as a warning.
      mMaterial = LegacyVA.ReadMaterial(xData.Element("Material"), out warning);
      if (warning != null)
        project.SetWarning(warning);
    }

    /// <summary>
    /// Maps the vizulaization member to an FEA member
    /// </summary>
    /// <param name="n1"></param>
    /// <param name="n2"></param>
    /// <returns></returns>
    internal IXRARIX.FEA.Model.Cable ToFEA(FEA.Model.Node n1, FEA.Model.Node n2)
    {      
      // Builds the FEA material from the short name and the E, Nu, Alpha and Gamma values of this
      // cable's material.
      var fea_material = new FEA.Model.Material(this.mMaterial.ShortName, mMaterial.E, mMaterial.Nu, mMaterial.Alpha, mMaterial.Gamma);
      return new IXRARIX.FEA.Model.Cable(this.Name, n1, n2, fea_material, mDiameter, CatenaryLength);
    }

    /// <summary>
    /// Is project in valid state to save.
    /// </summary>
    /// <returns>A string containing the reasons the object is in an invalid state.</returns>
    public override string IsValid()
    {
      // Same node object at both ends means zero length; this check comes first, before the
      // geometric tests below read node coordinates.
      if (mReferencedNode1 == mReferencedNode2)
        return "Cables cannot be zero length.";
      if (mDiameter < DoubleUtility.Tolerance)
        return "Cables must have a diameter greater than zero.";
      // Ends with matching X and Z (within 0.001) lie on one vertical line, where the X-Z span
      // used by the catenary shape would be zero.
      if (EquD(mReferencedNode1.X, mReferencedNode2.X) && (EquD(mReferencedNode1.Z, mReferencedNode2.Z)))
        return "Cables may not be vertical, use a tension-only member for a vertical element.";
      // Last check, so the catenary solver only sees cables that passed the simpler tests.
      if (!IsCatenaryValid())
        return "Unable to define the cable's catenary shape.";
      return null;
    }

    /// <summary>
    /// Fixed 0.001 tolerance used only by the vertical test in IsValid.
    /// </summary>
    private bool EquD(double a, double b) { return DoubleUtility.EqualsWithTolerance(a, b, 0.001); }//enough?


    public override void PrivateProjectAssignment(IBaseData idata)
    {
      // Works from another Cable's state; base is given the same object before this instance takes
      // over its nodes, size, material and length.
      var toCopy = idata as Cable;
      base.PrivateProjectAssignment(toCopy);
      Copy(toCopy);
    }

    void Copy(Cable toCopy)
    {
      // Goes through SubscribeToNode so this cable listens to the same node objects and drops any
      // old subscription.
      SubscribeToNode(ref mReferencedNode1, toCopy.mReferencedNode1);
      SubscribeToNode(ref mReferencedNode2, toCopy.mReferencedNode2);
      mDiameter = toCopy.mDiameter;
      mMaterial = toCopy.mMaterial;
      mCatenaryLength = toCopy.mCatenaryLength;
      // Caches belong to the source's geometry, so this instance starts without them.
      mCachedCatenaryResults = null;
      mCachedTransformMatrix = null;
    }

    protected override void CreateVisual()
    {
      base.CreateVisual();
      // The static delegate supplies the graphics so this data class stays free of rendering code.
      GraphicsFactory(this);//we're in the presentation layer, create the UI graphics      
    }


    /// <summary>
    /// Subscribe to the new node, unsubscribe to the old node.
    /// </summary>
    /// <param name="currentNode"></param>
    /// <param name="newNode"></param>
    private void SubscribeToNode(ref Node currentNode, Node newNode)
    {
      Debugging.AssertObject(newNode, "new node sent to SubscribeToNode");
      // Null only on the first assignment from a constructor or Read; otherwise the old node's
      // handler is removed so the cable is not notified twice or by a node it no longer uses.
      if (currentNode != null)//where we're first setting it.
        currentNode.ChangeEvent -= OnReferenceNotification;
      currentNode = newNode;
      currentNode.ChangeEvent += OnReferenceNotification;
    }

    /// <summary>
    /// Our referenced node had changed in some way.
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="args"></param>
    protected override void OnReferenceNotification(object sender, DataChangeEventArgs args)
    {
      // Caches are cleared only for objects with an ID above −1 and only on Modified events; other
      // states just go to the base handler.
      if (this.ID > -1 && (args.State == DataState.Modified))
      {
        mCachedCatenaryResults = null;//delete catenary calculation
        mCachedTransformMatrix = null;//delete transformation matrix                                      
      }
      base.OnReferenceNotification(sender, args);
    }

    /// <summary>
    /// Location of the cable as a fraction from 0 - 1 
    /// where x[0.0] = node 1, x[0.5] = the mid-point between the
    /// two nodes, and x[1.0] = node 2.
    /// 
    /// returns lx_out & ly_out are the distances along the straight length of the 
    /// cable and the depth of the cable respectively.
    /// 
    /// returns the location in global coordinates.
    /// </summary>
    public Point3D CatenaryLocation(double fraction, out double lx_out, out double ly_out)
    {
      // A new Input is built from the current nodes, length, stiffness, unit weight and area on
      // each call, while the solved shape is reused through the cached results passed by ref.
      var cat_input = new FEA.Model.CatenaryLength.Input(this.mReferencedNode1, this.mReferencedNode2, this.mCatenaryLength, this.mMaterial.E, this.mMaterial.Gamma, this.Area);
      // When the cache is null the catenary routine fills it, so the first call after any change
      // does the solve and later calls only evaluate it.
      var result_point = FEA.Model.CatenaryLength.CatenaryLocation(cat_input, fraction, ref this.mCachedCatenaryResults, out lx_out, out ly_out);
      Debugging.AssertObject(this.mCachedCatenaryResults, "failed to assign catenary results?");
      return result_point;
    }

    public bool IsCatenaryValid()
    {
      var input = new FEA.Model.CatenaryLength.Input(this.mReferencedNode1, this.mReferencedNode2, this.mCatenaryLength, this.mMaterial.E, this.mMaterial.Gamma, this.Area);
      return FEA.Model.CatenaryLength.IsValid(input);
    }

    public Point3D MidPoint()
    {
      double lx_out, ly_out;
      // Fraction 0.5 is the halfway point of the cable length.
      return CatenaryLocation(0.5, out lx_out, out ly_out);
    }

    /// <summary>
    /// Given a fractionX of a straight line bween the two end nodes
    /// return the fraction length of the catenary line with the same
    /// projection.  Useful for finding the mid point of a cable given the 
    /// location of it's projection.
    /// </summary>
    private double fractionCatenary(double fractionX)
    {
      double fractionReturn = 0.0;
      Debugging.AssertCondition(fractionX + DoubleUtility.Tolerance >= 0.0, "fractionX cannot be negative");
      Debugging.AssertCondition(fractionX - DoubleUtility.Tolerance <= 1.0, "fractionX cannot be greater than 1.0");
      // Ends map directly: a zero projection fraction is catenary fraction 0 and a fraction of
      // exactly 1.0 is catenary fraction 1.
      if (DoubleUtility.EqualsWithTolerance(fractionX, 0.0, DoubleUtility.Tolerance))
        return 0.0;
      else if (fractionX.Equals(1.0))
        return 1.0;
      //quick sanity check.
      double lx1; double ly1;
      double lx2; double ly2;
      double currentTestFraction = 0.0;
      double farTestFraction = 1.0;//initial assumption
      CatenaryLocation(currentTestFraction, out lx1, out ly1);
      CatenaryLocation(farTestFraction, out lx2, out ly2);
      // Total projected distance along the straight length from node 1 to node 2, which the
      // bisection below measures against.
      var distance = lx2 - lx1;
      Debugging.AssertCondition(!DoubleUtility.EqualsWithTolerance(distance, 0.0, DoubleUtility.Tolerance), "length cannot be zero");

      // Target distance along the straight length: with lx1 0 and distance 10, fractionX 0.3 aims
      // at 3.
      var length_length = lx1 + fractionX * distance;//value we're aiming for
      var length_current = 0.0;
      // Bisection on the catenary fraction between currentTestFraction and farTestFraction,
      // starting from the middle; it expects lx to grow as the fraction grows.
      fractionReturn = 0.5;//our starting point.
      double lx3; double ly3;
      CatenaryLocation(fractionReturn, out lx3, out ly3);
      //have to make this a little more accurate per design file snapping test
      const double tolerance = 0.0001;
      // Stops once the miss is within 0.0001 of the total distance, which is 0.001 for a distance
      // of 10.
      while ((System.Math.Abs(length_length - lx3) / System.Math.Abs(distance)) > tolerance)
      {
        if (length_length < lx3)
        {
          // The point is already past the target, so the upper bound moves down to the current
          // guess.
          farTestFraction = fractionReturn;
          fractionReturn = (currentTestFraction + farTestFraction) / 2.0;
        }
        else
        {
          // The point is short of the target, so the lower bound moves up to the current guess.
          currentTestFraction = fractionReturn;
          fractionReturn = (currentTestFraction + farTestFraction) / 2.0;
        }
        CatenaryLocation(fractionReturn, out lx3, out ly3);
      }
      return fractionReturn;
    }

    /// <summary>
    /// Returns the length of the between fractionStart and fractionEnd. Useful
    /// for returning the length of a seciton of the original catenary line.
    /// </summary>
    /// <param name="fractionStart"></param>
    /// <param name="fractionEnd"></param>
    public double fractionCatenaryLength(double fractionStart, double fractionEnd)
    {
      Debugging.AssertCondition(fractionStart + DoubleUtility.Tolerance >= 0.0, "fractionStart cannot be negative");
      Debugging.AssertCondition(fractionEnd - DoubleUtility.Tolerance <= 1.0, "fractionEnd cannot be greater than 1.0");
      Debugging.AssertCondition(fractionEnd >= fractionStart, "fractionStart cannot be greater than fractionEnd");
      //need some initial values
      var startLengthFraction = fractionCatenary(fractionStart);
      // Converts both projection fractions to catenary fractions and scales by the full length; if
      // 0.25 and 0.5 mapped to 0.3 and 0.5, a 12 long cable gives (0.5 − 0.3)·12 = 2.4.
      double lengthReturn = (fractionCatenary(fractionEnd) - startLengthFraction) * mCatenaryLength;
      Debugging.AssertCondition(lengthReturn > 0.0, "fraction must be greater than zero");
      return lengthReturn;
    }

    public override void PrivateProjectDelete()
    {
      // Removing both handlers stops the deleted cable from receiving node events and being held
      // by the nodes' event lists.
      base.PrivateProjectDelete();
      //we need to remove the messaging to the nodes.
      mReferencedNode1.ChangeEvent -= OnReferenceNotification;
      mReferencedNode2.ChangeEvent -= OnReferenceNotification;
    }

    private double[,] mTransformationMatrix
    {
      get
      {
        if (mCachedTransformMatrix == null)
        {
          mCachedTransformMatrix = new double[3, 3];
          // Built from the two end nodes with a rotation of 0.0; LocalY reads row 1 of the result.
          FEA.Model.Member.MemberTransformationMatrix(mReferencedNode1, mReferencedNode2, 0.0, mCachedTransformMatrix);
        }
        return mCachedTransformMatrix;
      }
    }
  }

  /// <summary>
  /// Holds a list of catenary segment lengths for one cable, offers it to a property grid, and
  /// turns it into split points along the catenary.
  /// </summary>
  public class CableSplitter : UIObject
  {
    public enum CableSplitMethod
    {
      Equal_Segments,
      Equal_Horizontal_Projections,
      User_Defined
    }
    private CableSplitter.CableSplitMethod mSplitMethod = CableSplitter.CableSplitMethod.Equal_Segments;
    /// <summary>
    /// Its sum should equal the cable's catenary length; in user-defined mode the last entry is
    /// always recalculated as the remainder.
    /// </summary>
    private List<double> mCatenarySegLengths = new List<double>();
    private Cable mCable;
    /// <summary>
    /// Display labels shown for Method, returned through EnumConverter.
    /// </summary>
    private static Dictionary<string, System.Enum> mSplitMethodMap = new Dictionary<string, System.Enum>()
    {
      {"Equal catenary segments", CableSplitter.CableSplitMethod.Equal_Segments},
      {"Equal horizontal projections", CableSplitter.CableSplitMethod.Equal_Horizontal_Projections},
      {"Custom catenary segments", CableSplitter.CableSplitMethod.User_Defined}
    };

    public CableSplitter(Cable cable)
    {
      mCable = cable;
      mCatenarySegLengths = new List<double>();
      mSplitMethod = CableSplitMethod.Equal_Segments;
      // Starts with four equal segments: a 12 long cable gives 3, 3, 3, 3.
      CreateEqualSegments(4);
    }

    #region Properties

    [Category("Split Cable"),
     Description("The method used to split the cable")]
    public CableSplitter.CableSplitMethod Method
    {
      get { return mSplitMethod; }
      set
      {
        // Lengths are only regenerated on a real change of method.
        if (value != mSplitMethod)
        {
          mSplitMethod = value;
          switch (mSplitMethod)
          {
            // Switching to user-defined keeps the current lengths as the starting values.
            case (CableSplitMethod.User_Defined):
              //nothing to do here, we already have the user defined values.
              break;
            case (CableSplitMethod.Equal_Segments):
              CreateEqualSegments(SegmentCount);
              break;
            case (CableSplitMethod.Equal_Horizontal_Projections):
              CreateEqualProjections(SegmentCount);
              break;
            default:
              Debugging.AssertCondition(false, "add a new CableSplitMethod?");
              break;
          }
        }
      }
    }

    [Core.Utility.Reflection.IntValueRange(1, false), Category("Split Cable"),
     DisplayName("Number of segments"), Description("The number of segments you wish to split the cable into.")]
    public int SegmentCount
    {
      // The count is the list length, so it changes only when the list is rebuilt or resized.
      get { return mCatenarySegLengths.Count; }
      set
      {
        if (value != SegmentCount)
        {
          switch (mSplitMethod)
          {
            case (CableSplitMethod.Equal_Segments):
              CreateEqualSegments(value);
              break;
            case (CableSplitMethod.Equal_Horizontal_Projections):
              CreateEqualProjections(value);
              break;
            case (CableSplitMethod.User_Defined):
              ChangeCustomCount(value);
              break;
            default:
              Debugging.AssertCondition(false, "add a new CableSplitMethod?");
              break;
          }
          // Regenerating the list changes how many segment rows exist, so the property grid
          // categories are refreshed.
          InvalidateCategories();
        }
      }
    }

    private void CreateEqualSegments(int count)
    {
      // Equal catenary lengths: 12 split into 4 gives 3 each.
      double singleLength = mCable.CatenaryLength / count;
      mCatenarySegLengths = Enumerable.Repeat(singleLength, count).ToList();
    }

    private void CreateEqualProjections(int count)
    {
      // Equal steps of the straight projection: 4 segments use [0, 0.25], [0.25, 0.5] and so on,
      // each turned into a catenary length, so segments near the lower part of a sagging cable can
      // differ from those near the ends.
      double projectionFrac = 1.0 / count;
      double currentFraction = 0.0;
      List<double> projectionResult = new List<double>();
      for (int i = 0; i < count; i++)
      {
        projectionResult.Add(mCable.fractionCatenaryLength(currentFraction, currentFraction + projectionFrac));
        currentFraction += projectionFrac;
      }
      mCatenarySegLengths = projectionResult;
    }

    private void ChangeCustomCount(int value)
    {
      int oldCount = SegmentCount;
      if (value < oldCount)
      {
        // Shrinking drops entries from the end; the new last entry then becomes the calculated
        // remainder.
        mCatenarySegLengths.RemoveRange(value, oldCount - value);
      }
      else
      {
        // Growing appends zero lengths that the user fills in; the final entry then takes the
        // remaining length.
        IEnumerable<double> range =
          Enumerable.Repeat(0.0, value - oldCount);
        mCatenarySegLengths.AddRange(range);
      }
      CalculateFinalSegment();
    }

    [ReadOnly(true), Category("Segment Catenary Lengths"), DisplayName("Total catenary length"),
     Description("The total catenary length of the cable.")]
    public double TotalCatenaryLength
    {
      get { return mCable.CatenaryLength; }
    }

    [Category("Segment Catenary Lengths"), DisplayName("Segment lengths"), Core.Utility.Reflection.Units(Core.Units.ETUnit.LENGTH_LARGE_UNIT, Core.Units.ETUnitRange.POSITIVE_VALUE),
     Description("The catenary lengths of the segments you wish to create.  (The final segment's length is calculated automatically)")]
    public Dictionary<string, double> SegmentDisplayLengths
    {
      get
      {
        Dictionary<string, double> result = new Dictionary<string, double>();
        // Every entry except the last is editable; the last is shown separately as
        // FinalSegmentLength.
        for (int i = 0; i < SegmentCount - 1; i++)
        {
          //Lengths should be displayed and saved in default file units.
          double value = mCatenarySegLengths[i];
          result.Add("Segment " + (i + 1).ToString(), value);
        }
        return result;
      }
    }

    [Category("Segment Catenary Lengths"), Core.Utility.Reflection.Units(Core.Units.ETUnit.LENGTH_LARGE_UNIT, Core.Units.ETUnitRange.POSITIVE_VALUE), Description("The catenary length of the cable's last segment.")]
    public double FinalSegmentLength
    {
      get { return mCatenarySegLengths.Last(); }
    }

    [Browsable(false)]
    public Cable OriginalCable { get { return mCable; } }

    [Browsable(false)]
    public List<double> CatenarySegmentLengths { get { return mCatenarySegLengths; } }

    #endregion

    public override void SetDynamicValue(string propertyName, string key, object value)
    {
      if (propertyName == "SegmentDisplayLengths")
      {
        // Keys look like "Segment 2": splitting on whitespace takes "2", which becomes list index
        // 1; the shortened key is what reaches the base call.
        key = key.Split(null)[1];
        int index = int.Parse(key) - 1;
        // Out-of-range indices are ignored here and only go to the base call.
        if (index >= 0 && index < mCatenarySegLengths.Count)
        {
          mCatenarySegLengths[index] = (double)value;
          CalculateFinalSegment();
        }
      }
      base.SetDynamicValue(propertyName, key, value);
    }

    private void CalculateFinalSegment()
    {
      // Sum of all entries except the last; with total 12 and entries 3, 4 and the last, the last
      // becomes 12 − 7 = 5.
      var displayCatenarySum = mCatenarySegLengths.Sum() - mCatenarySegLengths.Last();
      mCatenarySegLengths[mCatenarySegLengths.Count - 1] = TotalCatenaryLength - displayCatenarySum;
    }

    public override IReadOnlyDictionary<string, System.Enum> EnumConverter(string propertyName)
    {
      if (propertyName == "Method")
        return mSplitMethodMap;
      return null;
    }

    public List<Point3D> SplitPoints()
    {
      List<Point3D> splitPoints = new List<Point3D>();
      // The first point is node 1, so the result has one more point than there are segments.
      splitPoints.Add(new Point3D(mCable.Node1));
      double lx; double ly;
      double totalCat = mCable.CatenaryLength;
      double currentCat = 0.0;
      foreach (double catLength in mCatenarySegLengths)
      {
        currentCat += catLength;
        // Running sums become fractions of the total length: entries 3, 3, 3, 3 of 12 give 0.25,
        // 0.5, 0.75 and 1.0.
        Point3D splitLocation = mCable.CatenaryLocation(currentCat / totalCat, out lx, out ly);
        splitPoints.Add(splitLocation);
      }
      return splitPoints;
    }

    public override bool IsPropertyReadOnly(string propertyName)
    {
      if (propertyName == "SegmentDisplayLengths")
      {
        // Segment lengths are editable only in user-defined mode; the other methods compute them.
        if (mSplitMethod == CableSplitMethod.User_Defined)
          return false;
        return true;
      }
      return base.IsPropertyReadOnly(propertyName);
    }

    public override string DisplayName(string propertyName)
    {
      if (propertyName == "FinalSegmentLength")
        return string.Format("Segment {0}", SegmentCount);
      return base.DisplayName(propertyName);
    }

    public string IsValid()
    {
      //Catenary length uses zero as a tolerance so mCable.CatenaryLength+
      //tolerance. 
      const double TOLERANCE_PERCENT = 0.01;//one percent
      // Allowed difference is 1% of the total length: 0.12 for a 12 long cable.
      var catSum = mCable.CatenaryLength * TOLERANCE_PERCENT;
      if (!DoubleUtility.EqualsWithTolerance(mCatenarySegLengths.Sum(),
        mCable.CatenaryLength, catSum))
        return "The sum of the catenary lengths must be equal to the original cable's catenary length.";
      if (SegmentCount == 0)
        return "You must specify at least one cable segment.";
      // Any zero or negative segment, such as a remainder pushed negative by large user entries,
      // is reported.
      if (mCatenarySegLengths.Any((l) => l <= 0.0))
        return "Please make sure that all catenary lengths are greater than zero.";
      return null;
    }

  }
}
