/*
 * Builds, parses and stores glue-laminated rectangular section records, adding a lamination count
 * to the rectangle data the base builder handles. BuildFromText turns a text line into a builder,
 * and ToGlulam produces the finished shape from it. StringFromBuilder and TextHeader write the
 * same column order back out. The binary and XML Write and Read pairs handle the base data first
 * and Laminations after it, so each Read must consume fields in the order its Write produced them.
 */
using IXRARIX.Core.Interfaces;
using IXRARIX.Core.Utility;
using IXRARIX.Core.Utility.Reflection;
using IXRARIX.Core.Units;
using System.Collections.Generic;
using System.IO;
using System.ComponentModel;
using System.Xml.Linq;

namespace IXRARIX.Data.Shapes.Database.Builders
{
    public partial class DB_GlulamBuilder : DB_RectangleBuilder
    {
        /// <summary>
        /// Delegates to the full constructor with both shear areas set to 0 and four laminations.
        /// </summary>
        public DB_GlulamBuilder() : this("Glulam Default", true, "user", "Glulam (Southern Pine)", "16F-1.3E", 3.5, 5.5, 48.591667, 9.507613, 0, 0, 4) { }

        public DB_GlulamBuilder(string name, bool isCustom, string database, string dbCategory, string defaultMaterial, double width, double depth, double j, double? cw, double sa1, double sa2, int laminations)
            : base(name, isCustom, database, dbCategory, defaultMaterial, width, depth, j, cw, sa1, sa2)
        {
            Laminations = laminations;
        }

        public DB_GlulamBuilder(string name, bool isCustom, string database, string dbCategory, string defaultMaterial, double width, double depth, double j, double? cw, int laminations)
            : this(name, isCustom, database, dbCategory, defaultMaterial, width, depth, j, cw, 0, 0, laminations) { }

        /// <summary>
        /// The base copy constructor copies the rectangle data, and the lamination count is then
        /// taken from the shape.
        /// </summary>
        public DB_GlulamBuilder(DB_Glulam shape) : base(shape)
        {
            Laminations = shape.Laminations;
        }

        /// <summary>
        /// J and Cw pass through CheckJ and CheckCw before the shape is constructed, and TryBuild
        /// wraps the construction so its outcome comes back as the result.
        /// </summary>
        public Return<DB_Glulam> ToGlulam() => TryBuild<DB_Glulam>(() => new DB_Glulam(Name, IsCustom, Database, DbCategory, DefaultMaterial, Width, Depth, CheckJ(J), CheckCw(Cw), ShearArea1, ShearArea2, Laminations));

        public override Return<DB_Base> ToShape() => ToBase(ToGlulam());

        [Category("Dimensions")]
        [IntValueRange(1, false)]
        public int Laminations { get; set; }

        public static Return<DB_Glulam> BuildFromText(string database, string category, string line) => TryParse<DB_Glulam>(() =>
        {
            var parameterUnits = new ETUnit[] { ETUnit.LENGTH_SMALL_UNIT, ETUnit.LENGTH_SMALL_UNIT, ETUnit.INERTIA_UNIT, ETUnit.WARPING_CONSTANT_UNIT };

            char[] spliter = { '\t' };
            // Tabs split the columns and empty entries are dropped, so repeated tabs between
            // values act as one separator.
            var temp = line.Split(spliter, System.StringSplitOptions.RemoveEmptyEntries);
            var name = temp[0];

            // The expected count is the four unit-bearing values plus one for the lamination
            // column.
            var error = ParameterCountCheck(parameterUnits.Length + 1, temp.Length);

            if (error != null) return error;

            // A non-integer lamination column returns this message as the failure before any unit
            // parsing is done.
            if (!int.TryParse(temp[1], out var laminations)) return "Laminations must be an integer.";

            var parameters = new List<double>();

            // Columns from index 2 on are parsed in the order of parameterUnits, and the unit
            // parser's message is returned at the first value that fails.
            for (var i = 0; i < parameterUnits.Length; i++)
            {
                ETUnitError parseError = ETUnitError.NO_UNIT_ERROR;
                parameters.Add(IXRARIX.Core.Units.Unit.parse(parameterUnits[i], temp[i + 2], ref parseError, ETUnitRange.ANY_VALUE));
                if (parseError != ETUnitError.NO_UNIT_ERROR) return Unit.LastParseMessage;
            }

            // The text columns run Depth then Width, so the indices are swapped for this
            // width-first constructor: for a line with depth 12 and width 5, parameters[0] is 12
            // and becomes Depth. Records read from text are marked custom and get a fixed default
            // material.
            return new DB_GlulamBuilder(name, true, database, category, "16F-1.3E", parameters[1], parameters[0], parameters[2], parameters[3], laminations).ToGlulam();
        });

        /// <summary>
        /// The column order matches TextHeader and BuildFromText, and a null J or Cw is written as
        /// 0.
        /// </summary>
        public override string StringFromBuilder() => Name + '\t' + Laminations.ToString() + Report(Depth, ETUnit.LENGTH_SMALL_UNIT) + Report(Width, ETUnit.LENGTH_SMALL_UNIT) + Report(J ?? 0, ETUnit.INERTIA_UNIT) + Report(Cw ?? 0, ETUnit.WARPING_CONSTANT_UNIT);

        public static string TextHeader() => BuildTextHeader("Name", "Laminations", "Depth", "Width", "J", "Cw");

        public override void Write(BinaryWriter stream)
        {
            // A version marker is written before and after the data so that Read can check both
            // ends.
            stream.Write(20210318);
            // Orientation cannot change and is not saved
            // Dimensions are saved in Glulam orientation
            base.Write(stream);
            stream.Write(Laminations);
            stream.Write(20210318);
        }

        public override void Read(BinaryReader stream)
        {
            // CheckVersion consumes the leading marker, and DoubleCheckVersion at the end checks
            // the trailing one using v.
            var v = ReadFile.CheckVersion(stream, nameof(DB_Glulam), 20210318);
            // Orientation cannot change and is not saved
            // Dimensions are saved in Glulam orientation
            base.Read(stream);
            Laminations = stream.ReadInt32();

            ReadFile.DoubleCheckVersion(stream, v);
        }

        public override XElement Write()
        {
            var glulam = base.Write();
           
            // Laminations is appended as a child of the element the base produces.
            glulam.Add(new XElement("Laminations", Laminations));
            return glulam;
        }

        public override void Read(XElement xGlulam, bool isCustom, string dbName, string shapeCategory)
        {
            // Orientation cannot change and is not saved
            // Dimensions are saved in Glulam orientation
            base.Read(xGlulam, isCustom, dbName, shapeCategory);
            Laminations = xGlulam.ParseInt("Laminations");
        }
    }
}
