/*
 * Saves and restores any ISection in a binary stream by tagging it with its ShapeSource and
 * delegating the body to the matching factory or to the section's own Read and Write. Each record
 * is framed by the same version integer at its start and end, so Read must consume the fields in
 * exactly the order Write produces them.
 */
using System.IO;

using IXRARIX.Core.Interfaces;
using IXRARIX.Core.Utility;
using IXRARIX.Data.Shapes.Parametric;
using IXRARIX.Data.Shapes.Database;

namespace IXRARIX.Data.Shapes
{
    public static class ISectionFactory
    {
        private const int INITIAL_SECTION_VERSION = 20140625;

        public static void Write(BinaryWriter stream, ISection shape)
        {
            stream.Write(INITIAL_SECTION_VERSION);

            ShapeSource ss = shape.Source;
            // The enum is narrowed to a 16-bit integer here and widened back with ReadInt16 in
            // Read; changing one side without the other breaks reading of streams written by the
            // other.
            stream.Write((short)ss);
            switch (ss)
            {
                case ShapeSource.StandardParametric:
                    BaseParametricShape bps = shape as BaseParametricShape;
                    ParametricShapeFactory.Write(stream, bps);
                    break;
                case ShapeSource.DatabaseShape:
                    DB_Base db = shape as DB_Base;
                    DBShapeFactory.Write(stream, db);
                    break;
                case ShapeSource.RigidLink:
                    (shape as RigidLinkSection).Write(stream);
                    break;
                case ShapeSource.CustomBlob:
                    (shape as ProjectBlob).Write(stream);
                    break;
                default:
                    // An unhandled source writes the tag with no body between the two version
                    // markers, and Read then also falls to its default and returns null.
                    Debugging.AssertCondition(false, "add new ShapeSource?");
                    break;
            }
            stream.Write(INITIAL_SECTION_VERSION);
        }

        public static ISection Read(BinaryReader stream)
        {
            // The version returned here is handed to DoubleCheckVersion after the body, matching
            // the trailing marker that Write emits.
            int version = ReadFile.CheckVersion(stream, "ISectionFactory", INITIAL_SECTION_VERSION);

            ShapeSource ss = (ShapeSource)stream.ReadInt16();
            ISection shape = null;
            switch (ss)
            {
                case ShapeSource.StandardParametric:
                    shape = ParametricShapeFactory.Read(stream);
                    break;
                case ShapeSource.DatabaseShape:
                    shape = DBShapeFactory.Read(stream);
                    break;
                case ShapeSource.RigidLink:
                    // Rigid links and project blobs are created empty and then fill themselves
                    // from the stream, unlike the two factory cases, which return a new section.
                    var rls = new RigidLinkSection();
                    rls.Read(stream);
                    shape = rls;
                    break;
                case ShapeSource.CustomBlob:
                    var pb = new ProjectBlob();
                    pb.Read(stream);
                    shape = pb;
                    break;
                default:
                    Debugging.AssertCondition(false, "add new ShapeSource?");
                    break;
            }

            ReadFile.DoubleCheckVersion(stream, version);

            return shape;
        }
    }
}
