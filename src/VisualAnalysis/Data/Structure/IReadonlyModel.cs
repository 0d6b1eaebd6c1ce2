/*
 * Exposes a read-only view of the structural model. It lists nodes, members, plates, vertices,
 * areas, sides, foundations, cables and springs, along with section and material usage and
 * templates for the next new objects. It also provides naming helpers, extents and centroid, and
 * connectivity queries at nodes, vertices and members. The meshing and member meshing results are
 * reachable here as well.
 */
using System;
using System.Collections.Generic;
using IXRARIX.Data.Materials;
using IXRARIX.Core.Interfaces;
using IXRARIX.Core.Geometry;
using IXRARIX.Core.Engineering.MemberMesh;
using IXRARIX.VisualAnalysis.Data.Meshing;

namespace IXRARIX.VisualAnalysis.Data.Structure
{
    /// <summary>
    /// Provides a read only interface for the client structural model.
    /// </summary>
    public interface IReadonlyModel
    {
        // Structural Data
        IReadOnlyList<Node> Nodes { get; }    // Model Nodes only
        double NodalTolerance { get; }
        /// <summary>
        /// AllNodes and AllPlates sit beside Nodes and Plates; Nodes is marked as model nodes only,
        /// so callers must choose the list that matches what they need.
        /// </summary>
        IReadOnlyList<Node> AllNodes { get; }
        IReadOnlyList<Member> Members { get; }
        IReadOnlyList<Plate> Plates { get; }
        IEnumerable<Plate> AllPlates { get; }
        IEnumerable<MeshedPlate> MeshedPlates { get; }

        // Area Data
        IReadOnlyList<Vertex> Vertices { get; }
        IReadOnlyList<Area> Areas { get; }
        string ValidateAreas();
        IReadOnlyList<AreaSide> AreaSides { get; }
        List<IPoint3D> SelectedFoundationObjects();
        IReadOnlyList<Foundation> Foundations { get; }
        bool HasFoundationAt(IPoint3D pt);

        // Specialty Types
        IReadOnlyList<Cable> Cables { get; }
        IReadOnlyList<Spring> Springs { get; }


        // Section Data
        IReadOnlyList<MemberSection> MemberSections { get; }
        IReadOnlyList<MemberSection> UsedMemberSections { get; }

        // Material Needs
        IReadOnlyList<Material> UsedMaterials { get; }

        // Selection Data
        IEnumerable<StructureObject> AllSelectableObjects { get; }
        
        // Rename Options
        IEnumerable<string> RenameOptions();

        // Templates
        Member NextMemberTemplate { get; }
        Plate NextPlateTemplate { get; }
        Spring NextSpringTemplate { get; }

        // Area Data
        bool AutoGenerateAreaSides { get; }

        // Name Support
        int MaxNameIndex(Type type, string prefix);
        /// <summary>
        /// The generic naming members are constrained to StructureObject types, whereas
        /// MaxNameIndex takes the type at run time as a Type, together with a prefix.
        /// </summary>
        string CurrentPrefix<T>() where T : StructureObject;
        string NextName<T>() where T : StructureObject;

        // Model Information
        Point3D Size { get; }
        /// <summary>
        /// The bool argument chooses whether the box encloses the selected items only or the whole
        /// model.
        /// </summary>
        Box3D BoundingBox(bool selectedItems);
        Point3D GeometricCentroid { get; }
        Point3D MinimumCoordinates { get; }
        Point3D MaximumCoordinates { get; }
        Cartesian VerticalDirection { get; }
        /// <summary>
        /// ElementsAt and UIElementsAt each return a count for a node, while UIElementsConnectedTo
        /// returns the connected objects themselves.
        /// </summary>
        int ElementsAt(Node pN);
        int UIElementsAt(Node pN);
        IEnumerable<StructureObject> UIElementsConnectedTo(Node n);
        /// <summary>
        /// Takes two vertices and returns the matching AreaSide.
        /// </summary>
        AreaSide FindAreaSide(Vertex v1, Vertex v2);
        bool HaveOneWayElements { get; }

        /// <summary>
        /// Reports through two out flags whether the member can be extended backward and forward;
        /// GetMemberExtendCrossings returns one out list of points for each direction.
        /// </summary>
        void CanExtendMember(Member member, out bool backward, out bool forward);
        void GetMemberExtendCrossings(Member member,
                out List<IPoint3D> backwardPoints, out List<IPoint3D> forwardPoints);

        // Mesh Data
        MeshData Mesh { get; }

        // Member Mesh Data
        MemberMeshResult MemberMeshResults { get; }

    }
}
