using System.Xml.Linq;
using IXRARIX.Core.Utility;
using IXRARIX.Data.Materials;
using IXRARIX.Data.Shapes;
using IXRARIX.Data.Shapes.Database;

namespace IXRARIX.VisualAnalysis.Data
{
    /// <summary>
    /// Reads a material of a legacy VisualAnalysis file, in the elements that WriteLegacyVAP writes:
    /// Name, E, Gamma, Nu and Alpha.
    /// </summary>
    internal static class LegacyVAMaterials
    {
        public static Material Read(XElement xMaterial, out string warningMessage)
        {
            warningMessage = null;
            string name = XML.ParseString(xMaterial, "Name", true);
            // A material of the database is taken by its name; any other is made from its properties.
            Material material = MaterialDatabase.DB.FindMaterial(name);
            if (material != null)
                return material;
            warningMessage = $"Material {name} is not in the material database, a general material with its properties is used.";
            return new General(name, XML.ParseDouble(xMaterial, "E"), XML.ParseDouble(xMaterial, "Nu"),
                XML.ParseDouble(xMaterial, "Alpha"), XML.ParseDouble(xMaterial, "Gamma"), true);
        }
    }

    /// <summary>
    /// Reads the section of a legacy VisualAnalysis file, in the elements that WriteLegacyVAP writes:
    /// a DBShape with its DatabaseName, or a Shape with its section properties.
    /// </summary>
    internal static class LegacyVAShapes
    {
        public static (ISection Shape, string Warning) Read(XElement xProperty)
        {
            XElement xShape = xProperty.Element("DBShape");
            if (xShape != null)
            {
                string dbName = XML.ParseString(xShape, "DatabaseName");
                DB_Base dbShape = ShapeDatabase.DB.FindShape(dbName, true, false);
                if (dbShape != null)
                    return (dbShape, null);
                return (Blob(dbName, xShape), $"Shape {dbName} is not in the shape database, a custom shape with its properties is used.");
            }
            return (Blob(XML.ParseString(xProperty, "Name", true) ?? "Legacy Shape", xProperty.Element("Shape")), null);
        }

        // The properties as WriteLegacyVAP writes them from the analysis shape (see MemberSection.ToFEA).
        private static ProjectBlob Blob(string name, XElement xShape)
        {
            return new ProjectBlob(name)
            {
                Area = XML.ParseDouble(xShape, "Ax"),
                ShearArea2 = XML.ParseDouble(xShape, "Ay"),
                ShearArea1 = XML.ParseDouble(xShape, "Az"),
                J = XML.ParseDouble(xShape, "Ix"),
                I2 = XML.ParseDouble(xShape, "Iy"),
                I1 = XML.ParseDouble(xShape, "Iz"),
                Cw = XML.ParseDouble(xShape, "Cw"),
                S2Plus = XML.ParseDouble(xShape, "SyTop"),
                S2Minus = XML.ParseDouble(xShape, "SyBot"),
                S1Minus = XML.ParseDouble(xShape, "SzTop"),
                S1Plus = XML.ParseDouble(xShape, "SzBot"),
            };
        }
    }
}
