/*
 * Gives the visual analysis model its naming helpers, its XML loading and its copy engine. The
 * smart-name methods hand every call to the collection for the requested object type. Read fills
 * the model in a fixed order: the area model, nodes, springs, member properties, members, cables,
 * plates and foundations. Properties come before members because members are read with the beta
 * angles gathered from them. The nested ModelCopier turns one copy request into translated,
 * rotated or mirrored objects and returns a CopyMap. The nodal-line helpers add or reshape members
 * around new break nodes.
 */
using IXRARIX.Core.Geometry;
using IXRARIX.Core.Interfaces;
using IXRARIX.Core.Licensing;
using IXRARIX.Core.Units;
using IXRARIX.Core.Utility;
using IXRARIX.Data;
using IXRARIX.Data.Management;
using IXRARIX.Data.Preferences;
using IXRARIX.Data.Shapes;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;


namespace IXRARIX.VisualAnalysis.Data.Structure
{
    /// <summary>
    /// VAModel is the finite element model used in VA (Visual Analysis)
    /// </summary>
    public partial class VAModel : IReadonlyModel
    {
        #region Smart Name Methods

        /// <summary>
        /// Returns the next generated name from the collection for T, so each object type has its
        /// own name sequence.
        /// </summary>
        public string NextName<T>() where T : StructureObject
        {
            return GetCollection(typeof(T)).NextName();
        }

        /// <summary>
        /// Returns the same prefix as SmartNamePrefix, with the type taken from the generic
        /// argument.
        /// </summary>
        public string CurrentPrefix<T>() where T : StructureObject
        {
            return SmartNamePrefix(typeof(T));
        }

        public string SmartNamePrefix(Type objectType)
        {
            return GetCollection(objectType).NamePrefix;
        }

        /// <summary>
        /// Only the prefix of the collection for objectType changes; other types keep their own
        /// prefixes.
        /// </summary>
        public void SetSmartNamePrefix(Type objectType, string prefix)
        {
            GetCollection(objectType).NamePrefix = prefix;
        }

        /// <summary>
        /// Asks the collection for objectType for the highest index it has used with this prefix.
        /// </summary>
        public int MaxNameIndex(Type objectType, string prefix)
        {
            return GetCollection(objectType).MaxNameIndex(prefix);
        }

        /// <summary>
        /// Every collection in mAllCollections resets its name prefix, not just the structural ones
        /// this file reads.
        /// </summary>
        public void ResetSmartNames()
        {
            foreach (IModelCollection collection in mAllCollections)
            {
                collection.ResetNamePrefix();
            }
        }

        #endregion


        #region File IO Methods

        /// <summary>
        /// Elements that fail to read add a warning to readProject and are skipped, so one bad
        /// element never stops the load. meshMaximumAreaSize is set on every path.
        /// </summary>
        public void Read(XElement xModel, IReadReference readProject, Change change, out double meshMaximumAreaSize)
        {
            // The area model is read first so the later area work (SetAreaSides and the mesh-size
            // step) has areas to use.
            mAreaModel.Read(xModel, readProject, change);

            // Read in Nodes
            XElement xNodes = xModel.Element("Nodes");

            // Nodes are read only from inside a Nodes child element. Descendants also finds Node
            // elements nested deeper under it.
            if (xNodes != null)
            {
                foreach (XElement xNode in xNodes.Descendants("Node"))
                {
                    try
                    {
                        Node node = new Node();
                        // Registering each node with readProject comes after it is added to
                        // mNodes. The members, cables and plates read later use the same
                        // readProject.
                        node.Read(xNode, readProject);
                        mNodes.Add(node);
                        readProject.SetObject(node);
                    }
                    catch
                    {
                        // Any exception lands here. The element's Name is read only to label the
                        // warning.
                        string name = XML.ParseString(xNode, "Name");
                        readProject.SetWarning("Unable to read in a node: " + name);
                    }
                }
            }

            // Runs once all nodes are loaded and before any other element type, so it sees the
            // full node list.
            SetAreaSides(mNodes, false);

            // Read in Springs
            foreach (XElement xSpring in xModel.Descendants("Spring"))
            {
                try
                {
                    Spring spring = new Spring();
                    spring.Read(xSpring, readProject);
                    mSprings.Add(spring);
                }
                catch
                {
                    string name = XML.ParseString(xSpring, "Name");
                    readProject.SetWarning("Unable to read in a spring: " + name);
                }
            }

            // Read in Member Properties
            Dictionary<MemberSection, double> betaAngles = new Dictionary<MemberSection, double>();
            XElement xProperties = xModel.Element("Properties");
            if (xProperties != null)
            {
                foreach (XElement xProperty in xProperties.Descendants("Property"))
                {
                    try
                    {
                        string DBName = XML.ParseString(xProperty, "DBName", true);
                        double beta = XML.ParseDouble(xProperty, "Beta");

                        // At most one rigid-link section exists. Once one is in mMemberSections,
                        // later rigid-link properties are skipped: their ID is not registered and
                        // their beta is not recorded.
                        if (DBName == "Rigid Link")
                        {
                            if (!mMemberSections.Any(mp => mp.Source == ShapeSource.RigidLink))
                            {
                                // A rigid link is built from defaults, not read from the element.
                                // Only its ID comes from the file, and it is set before SetObject
                                // registers it.
                                MemberSection temp = MemberSection.CreateDefault(ShapeSource.RigidLink);
                                mMemberSections.Add(temp);
                                temp.PrivateProjectSetID(XML.ParseInt(xProperty, "ID"));
                                readProject.SetObject(temp);
                                betaAngles.Add(temp, beta);
                            }
                        }
                        else
                        {
                            // Other sections read themselves from the element, then get registered
                            // and given their beta angle, as the rigid link does.
                            MemberSection temp = new MemberSection();
                            temp.Read(xProperty, readProject);
                            mMemberSections.Add(temp);
                            readProject.SetObject(temp);
                            betaAngles.Add(temp, beta);
                        }
                    }
                    catch
                    {
                        // The warning names the property by its DBName, since properties have no
                        // Name attribute read here.
                        string name = XML.ParseString(xProperty, "DBName", true);
                        readProject.SetWarning("Unable to read in a member property: " + name);
                    }
                }
            }

            // Read in Members
            foreach (XElement xMember in xModel.Descendants("Members").Descendants("Member"))
            {
                try
                {
                    Member member = new Member();
                    // The member reads with betaAngles, which is complete only because all
                    // properties were read before this loop.
                    member.Read(xMember, readProject, betaAngles);
                    mMembers.Add(member);
                    readProject.SetObject(member);
                }
                catch
                {
                    string name = XML.ParseString(xMember, "Name");
                    readProject.SetWarning("Unable to read in a member: " + name);
                }
            }

            // Read in Cables
            foreach (XElement xCable in xModel.Descendants("Cabels").Descendants("Cable"))
            {
                try
                {
                    Cable cable = new Cable();
                    cable.Read(xCable, readProject);
                    mCables.Add(cable);
                    readProject.SetObject(cable);
                }
                catch
                {
                    string name = XML.ParseString(xCable, "Name");
                    readProject.SetWarning("Unable to read in a cable: " + name);
                }
            }


            // Read in Planar
            foreach (XElement xPlate in xModel.Descendants("Plates").Descendants("Planar"))
            {
                try
                {
                    Plate plate = new Plate();
                    plate.Read(xPlate, readProject);
                    mPlates.Add(plate);
                    readProject.SetObject(plate);
                }
                catch
                {
                    string name = XML.ParseString(xPlate, "Name");
                    readProject.SetWarning("Unable to read in a plate: " + name);
                }
            }

            // Read in foundations
            foreach (XElement xFou in xModel.Descendants("Foundations").Descendants("Foundation"))
            {
                try
                {
                    Foundation foundation = new Foundation();
                    foundation.Read(xFou, readProject);
                    mFoundations.Add(foundation);
                    readProject.SetObject(foundation);
                }
                catch
                {
                    string name = XML.ParseString(xFou, "Name");
                    readProject.SetWarning("Unable to read in a foundation: " + name);
                }
            }

            // Compute the appropriate maximum mesh element size for plates
            meshMaximumAreaSize = 0; // no plates exist; 0 => dont care
            // The target size spreads the total gross area of auto-meshed areas evenly over
            // LegacyElementCount elements. Example: auto-meshed areas of 60 and 40 with a count of
            // 50 give 100 / 50 = 2.
            if (mAreaModel.LegacyElementCount > 0)
            {
                double areaOfMeshablePlates = 0;
                foreach (Area p in mAreaModel.Areas)
                {
                    // Areas with AutoMeshPlates off add nothing to the sum, though
                    // LegacyElementCount still divides the total.
                    if (p.AutoMeshPlates)
                    {
                        areaOfMeshablePlates += p.GrossArea;
                    }
                }

                if (areaOfMeshablePlates > 0)
                {
                    meshMaximumAreaSize = areaOfMeshablePlates / mAreaModel.LegacyElementCount;
                }
            }
        }



        #endregion


        #region Copy Feature

        /// <summary>
        /// class to handle the specifics of copying Visual Analysis Models
        /// </summary>
        private partial class ModelCopier
        {

            #region Member Variables

            /// <summary>
            /// The model that receives the copies. Copies are added through its Add methods and
            /// collections.
            /// </summary>
            private readonly VAModel mModel;
            /// <summary>
            /// The user's copy settings: the method, plus the pattern or mirror settings that go
            /// with it.
            /// </summary>
            private readonly CopyInformation mOptions;
            //StructureObject2StructureObject
            private readonly CopyMap mMap;
            private readonly Dictionary<StructureObject, int> mCounts;

            #endregion


            #region Main Method

            /// <summary>
            /// Single entry point. Each call builds a new copier, so the returned map holds only
            /// the copies made by this call.
            /// </summary>
            public static CopyMap Generate(VAModel model, IEnumerable<StructureObject> objectsToCopy, CopyInformation options, Change change, CancelTaskProgress progress)
            {
                ModelCopier mc = new ModelCopier(model, options);
                mc.GenerateCopies(objectsToCopy, change, progress);
                return mc.mMap;
            }

            #endregion


            #region Constructors

            private ModelCopier(VAModel model, CopyInformation options)
            {
                this.mModel = model;
                this.mOptions = options;
                this.mMap = new CopyMap();
                this.mCounts = new Dictionary<StructureObject, int>();
            }

            #endregion


            #region Copying

            /// <summary>
            /// Copies the selected objects based on the currently selected copy method
            /// </summary>
            /// <param name="objectsToCopy"></param>
            /// <param name="change"></param>
            /// <param name="progress"></param>
            private void GenerateCopies(IEnumerable<StructureObject> objectsToCopy, Change change, CancelTaskProgress progress)
            {
                // Exactly one branch runs, chosen by the copy method. A method matching no branch
                // copies nothing.
                if (mOptions.Method == CopyInformation.CopyMethod.LinearPattern)
                {
                    // Offsets add up, so copy i sits i spacings from the source. Example: 3 copies
                    // with SpacingX 2 give X offsets 2, 4 and 6. Zero copies give no offsets.
                    List<IPoint3D> positions = new List<IPoint3D>();
                    double currentX = 0;
                    double currentY = 0;
                    double currentZ = 0;
                    for (int i = 0; i < mOptions.LinearPattern.Copies; i++)
                    {
                        currentX += mOptions.LinearPattern.SpacingX;
                        currentY += mOptions.LinearPattern.SpacingY;
                        currentZ += mOptions.LinearPattern.SpacingZ;

                        positions.Add(new Point3D(currentX, currentY, currentZ));
                    }

                    // The outer loop runs over offsets, so every selected object is copied at the
                    // first offset before any is copied at the second. Cancellation is checked
                    // before each single copy.
                    foreach (Point3D p in positions)
                    {
                        foreach (StructureObject objectToCopy in objectsToCopy)
                        {
                            progress.ThrowIfCanceled();
                            GenerateTranslatedObject(objectToCopy, p, change);
                        }
                    }
                }
                else if (mOptions.Method == CopyInformation.CopyMethod.RectangularPattern)
                {
                    // spots are colored-in that would be copied in this method
                    // 0 indicates a gap
                    //
                    // Example:
                    // 3x3x2 =
                    //         * * *      * * *      0 0 0
                    //         * * * ,    * * * ,    0 0 0 ,
                    //         * * *      * * *      0 0 0
                    //
                    // 2x2x0 = * *
                    //         * *

                    double x = 0;
                    double y = 0;
                    double z = 0;

                    // Holds the origin plus one point per CopiesX step, so it has CopiesX + 1
                    // points, all at y = 0 and z = 0.
                    List<Point3D> first = new List<Point3D>();
                    first.Add(new Point3D(x, y, z));

                    // easy filling of the x-direction

                    for (int i = 0; i < mOptions.RectangularPattern.CopiesX; i++)
                    {
                        x += mOptions.RectangularPattern.SpacingX;
                        first.Add(new Point3D(x, y, z));
                    }

                    // Starts with the x row, then adds one shifted row per CopiesY step, giving
                    // (CopiesX + 1) × (CopiesY + 1) points.
                    List<Point3D> second = new List<Point3D>();
                    foreach (Point3D original in first)
                    {
                        second.Add(original);
                    }

                    // y-direction is not too bad either
                    for (int i = 0; i < mOptions.RectangularPattern.CopiesY; i++)
                    {
                        y += mOptions.RectangularPattern.SpacingY;

                        // copy in the x direction (using our added tiles)
                        foreach (Point3D p in first)
                        {
                            second.Add(new Point3D(p.X, y, p.Z));
                        }
                    }

                    // and now we just need to copy z
                    List<Point3D> copies = new List<Point3D>();
                    foreach (Point3D original in second)
                    {
                        copies.Add(original);
                    }

                    // Repeats the whole x-y grid at each z step, giving (CopiesX + 1) × (CopiesY +
                    // 1) × (CopiesZ + 1) points in total.
                    for (int i = 0; i < mOptions.RectangularPattern.CopiesZ; i++)
                    {
                        z += mOptions.RectangularPattern.SpacingZ;

                        // copy in the x,y direction (using our added copies)
                        foreach (Point3D p in second)
                        {
                            copies.Add(new Point3D(p.X, p.Y, z));
                        }
                    }

                    // remove the first place copy since we don't want to re-copy the first object
                    copies.RemoveAt(0);

                    foreach (Point3D p in copies)
                    {
                        // for each object copy it
                        foreach (StructureObject objectToCopy in objectsToCopy)
                        {
                            progress.ThrowIfCanceled();
                            GenerateTranslatedObject(objectToCopy, p, change);
                        }
                    }

                }

                else if (mOptions.Method == CopyInformation.CopyMethod.CircularPattern)
                {
                    // Each object goes to a spin helper for its type. Objects of any other type
                    // are skipped without an error.
                    foreach (StructureObject objectToCopy in objectsToCopy)
                    {
                        progress.ThrowIfCanceled();
                        if (objectToCopy is Node)
                        {
                            spinNode((Node)objectToCopy, change);
                        }
                        else if (objectToCopy is Vertex)
                        {
                            spinVert((Vertex)objectToCopy, change);
                        }
                        else if (objectToCopy is Spring)
                        {
                            spinSpring((Spring)objectToCopy, change);
                        }
                        else if (objectToCopy is Cable)
                        {
                            spinCable((Cable)objectToCopy, change);
                        }
                        else if (objectToCopy is Member)
                        {
                            spinMember((Member)objectToCopy, change);
                        }
                        else if (objectToCopy is Plate)
                        {

                            spinPlate((Plate)objectToCopy, change);
                        }
                        else if (objectToCopy is Area)
                        {
                            spinArea((Area)objectToCopy, change);
                        }
                        else if (objectToCopy is Foundation)
                        {
                            spinFoundation((Foundation)objectToCopy, change);
                        }
                    }
                }
                else if (mOptions.Method == CopyInformation.CopyMethod.MirrorCopy)
                {
                    // The educational license sets ErrorMsg and returns before any object is
                    // mirrored, so the map stays empty.
                    if (LicenseeInformation.License == LicenseType.Educational)
                    {
                        change.ErrorMsg = "Mirror copies are not supported in the educational version of VA.";
                        return;
                    }

                    // Mirror copies use the same type dispatch as the circular pattern. Unmatched
                    // types are skipped.
                    foreach (StructureObject objectToCopy in objectsToCopy)
                    {   progress.ThrowIfCanceled();
                        if (objectToCopy is Node)
                        {
                            mirrorNode((Node)objectToCopy, change);
                        }
                        else if (objectToCopy is Vertex)
                        {
                            mirrorVertex((Vertex)objectToCopy, change);
                        }
                        else if (objectToCopy is Spring)
                        {
                            mirrorSpring((Spring)objectToCopy, change);
                        }
                        else if (objectToCopy is Cable)
                        {
                            mirrorCable((Cable)objectToCopy, change);
                        }
                        else if (objectToCopy is Member)
                        {
                            mirrorMember((Member)objectToCopy, change);
                        }
                        else if (objectToCopy is Plate)
                        {

                            mirrorPlate((Plate)objectToCopy, change);
                        }
                        else if (objectToCopy is Area)
                        {
                            mirrorArea((Area)objectToCopy, change);
                        }
                        else if (objectToCopy is Foundation)
                        {
                            mirrorFoundation((Foundation)objectToCopy, change);
                        }
                    }
                }

            }

            /// <summary>
            /// Given a structure object and a vector, moves the objects based on the correct type
            /// </summary>
            /// <param name="o"></param>
            /// <param name="moveBy"></param>
            /// <param name="change"></param>
            private void GenerateTranslatedObject(StructureObject o, IPoint3D moveBy, Change change)
            {
                // Each branch shifts the geometry by moveBy. Connected objects first ask GetNode
                // for nodes at their shifted ends or corners, then add themselves, and are mapped
                // only if the add succeeds.
                if (o is Node)
                {
                    Node n = o as Node;
                    // The node's position is copied into a new point, so the shift never moves the
                    // source node.
                    Point3D p = new Point3D(n);

                    p.MoveBy(moveBy.X, moveBy.Y, moveBy.Z);
                    this.GetNode(p, n, change);
                }
                else if (o is Vertex)
                {
                    Vertex v = o as Vertex;
                    Point3D p = new Point3D(v);

                    p.MoveBy(moveBy.X, moveBy.Y, moveBy.Z);
                    this.GetVertex(p, v, change);
                }
                else if (o is Cable)
                {
                    Cable c = o as Cable;
                    // GetNode returns the nodes at the shifted ends, and AddCable takes them
                    // directly, along with the source cable as a template.
                    Point3D p1 = new Point3D(c.Node1);
                    p1.MoveBy(moveBy.X, moveBy.Y, moveBy.Z);
                    Node n1 = this.GetNode(p1, c.Node1, change);
                    Point3D p2 = new Point3D(c.Node2);
                    p2.MoveBy(moveBy.X, moveBy.Y, moveBy.Z);
                    Node n2 = this.GetNode(p2, c.Node2, change);

                    Cable copyC = mModel.AddCable(n1, n2, change, c);
                    // A null result means no cable was added, so nothing is mapped and the method
                    // ends.
                    if (copyC != null)
                    {
                        this.Map(c, copyC, mModel.Cables);
                        return;
                    }
                }
                else if (o is Spring)
                {
                    Spring s = o as Spring;
                    Point3D p = new Point3D(s.Node);

                    p.MoveBy(moveBy.X, moveBy.Y, moveBy.Z);
                    Node n = this.GetNode(p, s.Node, change);
                    // The copy gets the next spring name and the source's direction, stiffness,
                    // type and action, but sits on the node found at the shifted point.
                    Spring copy = new Spring(mModel.mSprings.NextName(), n, s.Direction, s.Stiffness);
                    copy.SpringType = s.SpringType;
                    copy.Action = s.Action;

                    if (copy != null)
                    {
                        // Success is judged by change.ErrorMsg still being null after the add,
                        // since AddSpring returns nothing.
                        mModel.AddSpring(copy, change);
                        if (change.ErrorMsg == null)
                        {
                            this.Map(s, copy, mModel.Springs);
                            return;
                        }
                    }
                }
                else if (o is Member)
                {
                    Member m = o as Member;
                    Point3D p1 = new Point3D(m.Node1);
                    p1.MoveBy(moveBy.X, moveBy.Y, moveBy.Z);
                    // GetNode is called for the shifted ends before AddMemberCopy, which takes the
                    // points, not the nodes it returns.
                    this.GetNode(p1, m.Node1, change);
                    Point3D p2 = new Point3D(m.Node2);
                    p2.MoveBy(moveBy.X, moveBy.Y, moveBy.Z);
                    this.GetNode(p2, m.Node2, change);

                    AddMemberCopy(p1, p2, m, change);
                    if (change.ErrorMsg == null)
                    {
                        // The new member is taken to be the last one in mMembers. That holds only
                        // if AddMemberCopy appends to the end.
                        Member mCopy = mModel.mMembers.Last();
                        this.Map(m, mCopy, mModel.Members);
                        return;
                    }

                }
                else if (o is Plate)
                {
                    Plate p = o as Plate;
                    List<Point3D> points = new List<Point3D>();
                    // Corners come from ReferencedNodes, in that order. Each shifted corner gets a
                    // node from GetNode before AddPlate receives the point list.
                    foreach (Node n in p.ReferencedNodes)
                    {
                        Point3D pc = new Point3D(n);
                        pc.MoveBy(moveBy.X, moveBy.Y, moveBy.Z);
                        points.Add(pc);
                        this.GetNode(pc, n, change);
                    }

                    // The source plate is passed as a template. As with members, the copy is read
                    // back as the last plate in the collection.
                    mModel.AddPlate(points, p, change);
                    if (change.ErrorMsg == null)
                    {
                        Plate pCopy = mModel.mPlates.Last();
                        this.Map(p, pCopy, mModel.Plates);
                        return;
                    }
                }
                else if (o is Area)
                {
                    Area p = o as Area;
                    List<Point3D> points = new List<Point3D>();
                    // Area vertices are only shifted. No GetNode call is made, because areas are
                    // built from points by the area model.
                    foreach (Vertex v in p.Vertices)
                    {
                        Point3D pc = new Point3D(v);
                        pc.MoveBy(moveBy.X, moveBy.Y, moveBy.Z);
                        points.Add(pc);
                    }

                    var subRegions = new List<Tuple<IEnumerable<IPoint3D>, AreaEmbedType>>();
                    // Each sub region is shifted by the same offset and keeps its embed type, in
                    // the same tuple shape that ToSubRegion builds.
                    foreach (AreaEmbed area in p.SubRegions)
                    {
                        var subPoints = new List<IPoint3D>();
                        foreach (Vertex v in area.Vertices)
                        {
                            Point3D pc = new Point3D(v.X, v.Y, v.Z);
                            pc.MoveBy(moveBy.X, moveBy.Y, moveBy.Z);
                            subPoints.Add(pc);
                        }

                        subRegions.Add(Tuple.Create<IEnumerable<IPoint3D>, AreaEmbedType>(subPoints, area.Type));
                    }

                    mModel.mAreaModel.AddArea(points, subRegions, p, change);
                    if (change.ErrorMsg == null)
                    {
                        Area pCopy = mModel.mAreaModel.Areas.Last();
                        this.Map(p, pCopy, mModel.Areas);
                        return;
                    }
                }
                else if (o is Foundation)
                {
                    Foundation f = o as Foundation;
                    List<Point3D> points = new List<Point3D>();

                    foreach (IPoint3D v in f.Vertices)
                    {
                        Point3D pc = new Point3D(v);
                        pc.MoveBy(moveBy.X, moveBy.Y, moveBy.Z);
                        points.Add(pc);
                    }

                    // Only the shifted outline and the thickness carry over. Unlike other types,
                    // no source object is passed as a template.
                    mModel.AddFoundation(points, f.Thickness, change);
                    if (change.ErrorMsg == null)
                    {
                        Foundation fCopy = this.mModel.mFoundations.Last();
                        this.Map(f, fCopy, mModel.Foundations);
                    }
                }
            }

            #endregion

            #region Circular Pattern

            /// <summary>
            /// Computes the distance and starting angle of a point from the center, in the plane perpendicular to the rotation axis.
            /// </summary>
            /// <param name="axis"></param>
            /// <param name="pN"></param>
            /// <param name="point"></param>
            /// <param name="d"></param>
            /// <param name="a"></param>
            private void circularGeometry(Cartesian axis, IPoint3D pN, Point3D point, out double d, out double a)
            {
                // Deltas run from the center to the object point. d is the distance in the plane
                // square to the axis, and a is the angle of the point about the center in that
                // plane.
                double deltaX = pN.X - point.X, deltaY = pN.Y - point.Y, deltaZ = pN.Z - point.Z;
                d = 0.0;
                a = 0.0;

                switch (axis)
                {
                    // About X the angle runs from +Y toward +Z. A point straight above or below
                    // the center (deltaY zero) gets ±π/2, and a point on the axis gets 0 with d =
                    // 0.
                    case Cartesian.X:
                        d = Math.Sqrt((deltaY * deltaY) + (deltaZ * deltaZ));
                        if (DoubleUtility.Equals(deltaY, 0) == true)
                        {
                            if (DoubleUtility.Equals(deltaZ, 0) == true)
                                a = 0;
                            else if (deltaZ > 0)
                                a = Math.PI / 2;
                            else
                                a = -Math.PI / 2;
                        }
                        else
                        {
                            //Rotation is about the x axis. Work in y-z plane.
                            a = Math.Atan2(deltaZ, deltaY);
                        }
                        break;
                    case Cartesian.Y:
                        // About Y the angle is Atan2(deltaX, deltaZ), measured from +Z toward +X.
                        // This matches nextCircularPoint, which puts the cosine on Z and the sine
                        // on X.
                        d = Math.Sqrt((deltaX * deltaX) + (deltaZ * deltaZ));
                        if (DoubleUtility.Equals(deltaX, 0.0) == true)
                        {
                            if (DoubleUtility.Equals(deltaZ, 0.0) == true)
                                a = 0.0;
                            else if (deltaZ > 0.0)
                                a = 0.0;
                            else
                                a = Math.PI;
                        }
                        else
                        {
                            //Rotation is about the y axis. Work in the x-z plane.
                            a = Math.Atan2(deltaX, deltaZ);
                        }
                        break;
                    case Cartesian.Z:
                        // About Z the angle runs from +X toward +Y, as in the usual x-y plane.
                        d = Math.Sqrt((deltaX * deltaX) + (deltaY * deltaY));
                        //Rotation is about the z axis. Work in x-y plane.
                        if (DoubleUtility.Equals(deltaX, 0.0) == true)
                        {
                            if (DoubleUtility.Equals(deltaY, 0.0) == true)
                                a = 0.0;
                            else if (deltaY > 0.0)
                                a = Math.PI / 2.0;
                            else
                                a = -Math.PI / 2.0;
                        }
                        else
                        {
                            //Rotation is about the z axis. Work in x-y plane.
                            a = Math.Atan2(deltaY, deltaX);
                        }
                        break;
                    
                }
            }

            /// <summary>
            /// Computes next point x,y,z given an initial point, rotation axis, a cosine, and a sine, if pattern is circular
            /// (Either circular O'M'' or circular M''O'''), circular component c is either cos(theta), or r*cos(theta) where
            /// r is the distance from center to initial point and theta is the angle of circular translation given by the copy information(deltaTheta * copyNumber);
            /// similarly, circular component s is either sin(theta), or r*sin(theta).
            /// </summary>
            /// <param name="op"></param>
            /// <param name="axis"></param>
            /// <param name="c"></param>
            /// <param name="s"></param>
            /// <param name="np"></param>
            private void nextCircularPoint(Point3D op, Cartesian axis, double c, double s, ref Point3D np)
            {
                // Only the two coordinates in the rotation plane are written. The coordinate along
                // the axis keeps whatever np already holds, which is how a spin keeps the source's
                // axial position.
                switch (axis)
                {
                    case Cartesian.X:
                        np.Y = c + op.Y;
                        np.Z = s + op.Z;
                        break;
                    case Cartesian.Y:
                        np.Z = c + op.Z;
                        np.X = s + op.X;
                        break;
                    case Cartesian.Z:
                        np.X = c + op.X;
                        np.Y = s + op.Y;
                        break;
                }
            }

            /// <summary>
            /// Copies in a circular path around an axis through the specified center point for Nodes.
            /// </summary>
            /// <param name="n"></param>
            /// <param name="change"></param>
            private void spinNode(Node n, Change change)
            {
                // With fewer than one copy, nothing is made and no geometry is computed.
                if (mOptions.CircularPattern.Copies < 1) return;
                double radius = 0, theta = 0;
                circularGeometry(mOptions.CircularPattern.RotationAxis, n, mOptions.CircularPattern.CenterPoint.Point, out radius, out theta);
                // Starts as the node's own position, so the axial coordinate stays the node's
                // while the in-plane pair is rewritten for each copy.
                Point3D copy = new Point3D(n);
                double dtheta = mOptions.CircularPattern.IncrementAngle;

                
                // Copy i sits at the start angle plus i increments, on the same radius. Example:
                // axis Z, center at the origin, node (1,0,5), 90° steps and 2 copies give (0,1,5)
                // and then (-1,0,5).
                for (int i = 1; i <= mOptions.CircularPattern.Copies; i++)
                {
                    double s = theta + (i * dtheta);
                    double component1 = radius * Math.Cos(s), component2 = radius * Math.Sin(s);
                    // The same copy point is rewritten for each i before it is passed to GetNode
                    // with the source node.
                    nextCircularPoint(mOptions.CircularPattern.CenterPoint.Point, mOptions.CircularPattern.RotationAxis, component1, component2, ref copy);                
                    this.GetNode(copy, n, change);
                }
            }

            #endregion

        }

        #endregion

        #region Nodal Line Adjustment

        /// <summary>
        /// Adds a member between two points like the template member, naming it after the template's name prefix
        /// </summary>
        /// <param name="one"></param>
        /// <param name="two"></param>
        /// <param name="temp"></param>
        /// <param name="change"></param>
        private void NodeBreakMember(IPoint3D one, IPoint3D two, Member temp, Change change)
        {
            // The member is added first. Renaming and framing only follow if the add left no
            // error.
            AddMember(one, two, temp, change);

            string name;
            // Runs only if the template's name has a prefix. The new last member then gets the
            // next name in that prefix's sequence instead of the name AddMember gave it.
            if (!change.HasError && NameComparer.HasNamePrefix(temp.Name, out name))
            {
                Member member = this.mMembers.Last();
                member.Name = this.mMembers.NextName(name);
                if (temp != null)
                {
                    member.FramingType = temp.FramingType;
                }
            }
        }

        /// <summary>
        /// Puts a node at the given ratio along a member and moves the nearer end of the member onto it
        /// </summary>
        /// <param name="member"></param>
        /// <param name="ratio"></param>
        /// <param name="change"></param>
        private void NodeBreakMemberAtRatio(Member member, double ratio, Change change)
        {
            // Finds or creates a node at the point, and stops if that fails, before any member is
            // changed.
            IPoint3D point = ILine3DExtensions.PointAtRatio(member, ratio);
            Node node = FindOrCreateNode(point, change);
            if (change.HasError)
            {
                return;
            }

            // Works on a copy of the member, so the original stays untouched until ModifyMember
            // swaps it.
            Member modified = new Member(member);
            // Below 0.5 the start moves to the new node. At 0.5 or above the end moves. Example:
            // ratio 0.25 moves Node1, and ratio 0.5 moves Node2.
            if (ratio < 0.5)
            {
                modified.Node1 = node;
            }
            else
            {
                modified.Node2 = node;
            }

            ModifyMember(member, modified, change);
        }

        /// <summary>
        /// True when the object is no longer part of the model
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="item"></param>
        /// <returns></returns>
        private bool IsNotInModel<T>(T item) where T : StructureObject
        {
            // Checks membership in the model's current list for T, so an item removed earlier in
            // an operation reports true.
            return !this.GetAll<T>().Contains(item);
        }

        /// <summary>
        /// Describes an area sub region by its corner points and type
        /// </summary>
        /// <param name="embed"></param>
        /// <returns></returns>
        internal static Tuple<IEnumerable<IPoint3D>, AreaEmbedType> ToSubRegion(AreaEmbed embed)
        {
            // Uses the embed's corner points with its type, the same tuple shape AddArea takes for
            // its sub regions.
            return Tuple.Create<IEnumerable<IPoint3D>, AreaEmbedType>(embed.CornerPoints, embed.Type);
        }

        #endregion


    }
}
