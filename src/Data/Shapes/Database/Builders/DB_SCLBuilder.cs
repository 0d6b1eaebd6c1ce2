/*
 * Holds the editable data of an SCL database shape: a rectangle builder that adds the unitless Cv
 * to the width, depth, J, Cw and shear areas its base keeps. ToSCL turns the fields into a DB_SCL,
 * and ToShape passes that result on through ToBase. The same five values travel through a text
 * line, a binary stream and an XML element. In the binary and XML forms the base's data comes
 * first and Cv follows it.
 */
using System.ComponentModel;
using System.IO;
using System.Xml.Linq;

using IXRARIX.Core.Interfaces;
using IXRARIX.Core.Units;
using IXRARIX.Core.Utility;
using IXRARIX.Core.Utility.Reflection;
using IXRARIX.Data.Shapes.Parametric;

namespace IXRARIX.Data.Shapes.Database.Builders
{
    public partial class DB_SCLBuilder : DB_RectangleBuilder
    {
        public DB_SCLBuilder() : this("Default SCL", true, "User", "PSL 2.0E", "TimberStrand LSL 1.3E (Bm/Clm)",
            3.5, 9.25, 1.024, 102.18542, 132.05942, 0, 0) { }

        /// <summary>
        /// Width, depth, J, Cw and both shear areas go to the rectangle base; only cv is stored by
        /// this class.
        /// </summary>
        public DB_SCLBuilder(string name, bool isCustom, string database, string dbCategory, string defaultMaterial, double width, double depth, double cv, double j, double? cw, double sa1, double sa2)
            : base(name, isCustom, database, dbCategory, defaultMaterial, width, depth, j, cw, sa1, sa2)
        {
            Cv = cv;
        }

        /// <summary>
        /// Form used for text lines, where both shear areas are set to 0.
        /// </summary>
        public DB_SCLBuilder(string name, bool isCustom, string database, string dbCategory, string defaultMaterial, double width, double depth, double cv, double j, double? cw)
            : this(name, isCustom, database, dbCategory, defaultMaterial, width, depth, cv, j, cw, 0, 0) { }

        public DB_SCLBuilder(DB_SCL shape) : base(shape)
        {
            Cv = shape.Cv;
        }

        public IXRARIX.Core.Utility.Return<DB_SCL> ToSCL()
        {
            return TryBuild<DB_SCL>(() => new DB_SCL(this.Name, this.IsCustom, this.Database, this.DbCategory, this.DefaultMaterial, this.Width, this.Depth, this.Cv, CheckJ(this.J), CheckCw(this.Cw), this.ShearArea1, this.ShearArea2));
        }

        public override IXRARIX.Core.Utility.Return<DB_Base> ToShape()
        {
            return ToBase<DB_SCL>(ToSCL());
        }

        [DisplayName("Cv")]
        [Category("Cross-Section Properties")]
        [Description("Volume factor for reference bending design values, unitless.")]
        [Units(ETUnit.UNITLESS_UNIT)]
        public double Cv { get; set; }

        public static IXRARIX.Core.Utility.Return<DB_SCL> BuildFromText(string database, string category, string line)
        {
            return DB_BaseBuilder.TryParse<DB_SCL>(() =>
            {
                ETUnit[] units = { ETUnit.LENGTH_SMALL_UNIT, ETUnit.LENGTH_SMALL_UNIT, ETUnit.UNITLESS_UNIT, ETUnit.INERTIA_UNIT, ETUnit.WARPING_CONSTANT_UNIT };
                // The units array gives both the column count (5) and each column's unit, in the
                // order Width, Depth, Cv, J, Cw that StringFromBuilder writes and TextHeader
                // names; a parse error is returned as is, before any builder exists.
                var return5List = ParametersFromText(line, units.Length, out string name, units);
                if (return5List.Error != null) return return5List.Error;
                var list = return5List.Item;

                // Parsed shapes are marked custom and get the fixed default material string.
                return new DB_SCLBuilder(name, true, database, category, "TimberStrand LSL 1.3E (Bm/Clm)", list[0], list[1], list[2], list[3], list[4]).ToSCL();
            });
        }

        public override string StringFromBuilder()
        {
            string output = this.Name;

            output += this.Report(this.Width, ETUnit.LENGTH_SMALL_UNIT);
            output += this.Report(this.Depth, ETUnit.LENGTH_SMALL_UNIT);
            output += this.Report(this.Cv, ETUnit.UNITLESS_UNIT);
            // A null J or Cw is written as 0, so after a text round trip it comes back as 0 rather
            // than null.
            output += this.Report(this.J ?? 0, ETUnit.INERTIA_UNIT);
            output += this.Report(this.Cw ?? 0, ETUnit.WARPING_CONSTANT_UNIT);
            
            return output;
        }

        public static string TextHeader() => DB_BaseBuilder.BuildTextHeader("Name", "Width", "Depth", "Cv", "J", "Cw");

        public override void Write(BinaryWriter stream)
        {
            // The stamp goes both before and after the fields; Read takes the leading one through
            // CheckVersion and ends with DoubleCheckVersion where this trailing one sits, so both
            // methods must keep the order stamp, base fields, Cv, stamp.
            const int _version = 20210318;
            stream.Write(_version);

            base.Write(stream);

            stream.Write(this.Cv);

            stream.Write(_version);
        }

        public override void Read(BinaryReader stream)
        {
            const string _class = "DB_SCL";
            const int _minVersion = 20210318;
            int _version = ReadFile.CheckVersion(stream, _class, _minVersion);

            base.Read(stream);

            this.Cv = stream.ReadDouble();

            ReadFile.DoubleCheckVersion(stream, _version);
        }

        public override XElement Write()
        {
            XElement shape = base.Write();

            // Cv is appended after everything base.Write produced, and Read likewise reads the
            // base part before looking up Cv.
            shape.Add(new XElement("Cv", Cv));

            return shape;
        }

        public override void Read(XElement xSCL, bool isCustom, string dbName, string shapeCategory)
        {
            base.Read(xSCL, isCustom, dbName, shapeCategory);

            this.Cv = XML.ParseDouble(xSCL, "Cv");
        }
    }
}
