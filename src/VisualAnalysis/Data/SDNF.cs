using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using IXRARIX.Core.Engineering;
using IXRARIX.Core.Geometry;
using IXRARIX.Core.Interfaces;
using IXRARIX.Core.Utility;
using IXRARIX.Data.Materials;
using IXRARIX.Data.Shapes.Database;
using IXRARIX.Data.Shapes.Parametric;
using IXRARIX.VisualAnalysis.Data.Structure;

namespace IXRARIX.VisualAnalysis.Data
{
    /// <summary>
    /// Reads the linear members (Packet 10) of a Steel Detailing Neutral File, version 2.0 or 3.0.
    /// Each member brings its end nodes, section, grade, orientation, framing type and end
    /// releases. Cardinal points, cross-section and end offsets, cutbacks, mirroring and all
    /// other packets (plates, holes, loads, connections, grids, arcs) are not read.
    /// </summary>
    public static class SDNF
    {
        /// <summary>
        /// Inches (the internal length unit) per length unit of the file.
        /// </summary>
        private static readonly Dictionary<string, double> LengthUnits = new Dictionary<string, double>(StringComparer.OrdinalIgnoreCase)
        {
            { "millimeters", 1.0 / 25.4 }, { "millimetres", 1.0 / 25.4 }, { "mm", 1.0 / 25.4 },
            { "centimeters", 1.0 / 2.54 }, { "centimetres", 1.0 / 2.54 }, { "cm", 1.0 / 2.54 },
            { "meters", 1.0 / 0.0254 }, { "metres", 1.0 / 0.0254 }, { "m", 1.0 / 0.0254 },
            { "inches", 1.0 }, { "inch", 1.0 }, { "in", 1.0 },
            { "feet", 12.0 }, { "foot", 12.0 }, { "ft", 12.0 },
        };

        private const int TitlePacket = 0;
        private const int LinearMemberPacket = 10;

        /// <summary>
        /// Records 1 to 6 of a member are the same in versions 2.0 and 3.0; version 3.0 adds four
        /// more, which are skipped.
        /// </summary>
        private const int MemberRecords = 6;

        /// <summary>
        /// A quoted string (which may hold blanks) or a run of non-blank characters.
        /// </summary>
        private static readonly Regex Field = new Regex("\"[^\"]*\"|\\S+");

        /// <summary>
        /// Reads the file into a new data project that has a copy of the project's criteria, so
        /// applying the imported criteria leaves the project's own unchanged.
        /// </summary>
        public static Return<IReadOnlyVAProject> Import(string filePath, IReadOnlyVAProject project)
        {
            if (!File.Exists(filePath))
            {
                return new Return<IReadOnlyVAProject>("The requested SDNF file could not be found.");
            }

            DataOnlyProject imported = new DataOnlyProject();
            string error = imported.Modify(new VACriteria(project.Criteria));
            if (error == null)
            {
                try
                {
                    error = ReadMembers(File.ReadAllLines(filePath), imported);
                }
                catch (Exception ex)
                {
                    error = "Unable to read the SDNF file: " + ex.Message;
                }
            }
            if (error == null && imported.Model.Members.Count == 0)
            {
                error = "The SDNF file holds no linear members (Packet 10) to import.";
            }
            return error == null ? new Return<IReadOnlyVAProject>(imported) : new Return<IReadOnlyVAProject>(error);
        }

        /// <summary>
        /// Adds the members of every linear member packet; returns null on success.
        /// </summary>
        private static string ReadMembers(IEnumerable<string> lines, DataOnlyProject imported)
        {
            List<Tuple<int, List<string>>> packets = SplitPackets(lines);
            List<string> title = packets.Where(p => p.Item1 == TitlePacket).SelectMany(p => p.Item2).ToList();
            Dictionary<string, MemberSection> sections = new Dictionary<string, MemberSection>();
            SortedSet<string> unknownSections = new SortedSet<string>();

            foreach (List<string> packet in packets.Where(p => p.Item1 == LinearMemberPacket).Select(p => p.Item2))
            {
                if (packet.Count == 0)
                {
                    continue;
                }

                // Record 0 holds the length units and the number of members, e.g. "meters" 25.
                // Files that give the units only in the title packet are read with those.
                string[] header = Fields(packet[0]);
                int count = int.Parse(header.Last(), CultureInfo.InvariantCulture);
                if (count == 0)
                {
                    continue;
                }
                double? scale = LengthScale(header) ?? LengthScale(title.SelectMany(l => Fields(l)));
                if (scale == null)
                {
                    return "The SDNF file gives no length units for its members.";
                }

                // Every member has the same number of records, which tells the versions apart.
                int perMember = (packet.Count - 1) / count;
                if (perMember < MemberRecords || (packet.Count - 1) % count != 0)
                {
                    return "The linear member packet of the SDNF file is not in a recognized layout.";
                }

                for (int i = 0; i < count; i++)
                {
                    string memberError = ReadMember(packet.GetRange(1 + i * perMember, MemberRecords), scale.Value, imported, sections, unknownSections);
                    if (memberError != null)
                    {
                        return memberError;
                    }
                }
            }

            if (unknownSections.Count > 0)
            {
                return "The SDNF file uses sections that are not in the shape database: " + string.Join(", ", unknownSections);
            }
            return null;
        }

        /// <summary>
        /// Records: 1 id, cardinal point, status, class, type, piece mark, revision; 2 section,
        /// grade, rotation, mirror x, mirror y; 3 orientation vector, start, end, cutbacks;
        /// 4 cross-section offsets; 5 end offsets; 6 twelve end release flags.
        /// </summary>
        private static string ReadMember(List<string> records, double scale, DataOnlyProject imported,
            Dictionary<string, MemberSection> sections, SortedSet<string> unknownSections)
        {
            string[] identity = Fields(records[0]);
            string[] shape = Fields(records[1]);
            double[] geometry = Numbers(records[2]);
            double[] releaseFlags = Numbers(records[5]);
            string id = identity.FirstOrDefault();
            if (identity.Length == 0 || shape.Length < 3 || geometry.Length < 9 || releaseFlags.Length < 12)
            {
                return $"Member {id} of the SDNF file is not in a recognized layout.";
            }

            MemberSection section = FindSection(shape[0], sections);
            if (section == null)
            {
                unknownSections.Add(shape[0].Length == 0 ? "(none)" : shape[0]);
                return null;
            }

            Cartesian vertical = imported.Criteria.VerticalDirection;
            Point3D start = new Point3D(ToModel(geometry[3], geometry[4], geometry[5], vertical) * scale);
            Point3D end = new Point3D(ToModel(geometry[6], geometry[7], geometry[8], vertical) * scale);
            Member member = new Member(id, new Node(start, "start"), new Node(end, "end"), section);

            // The orientation vector is the web (local y) direction of the section, and the
            // rotation (degrees) turns the section further about the member axis.
            double rotation = ParseNumber(shape[2]) * Math.PI / 180.0;
            if (start.DistanceTo(end) > 0.0)
            {
                Vector3D web = ToModel(geometry[0], geometry[1], geometry[2], vertical);
                FEA.Model.MemberTransform axes = FEA.Model.MemberTransform.Create(start, end, 0.0);
                member.Beta = Math.Atan2(web.Dot(axes.LocalZ), web.Dot(axes.LocalY)) + rotation;
            }

            Material material = MaterialDatabase.DB.FindMaterial(shape[1]) ?? MaterialDatabase.DB.FindMaterial((section.BaseShape as DB_Base)?.DefaultMaterial);
            if (material != null)
            {
                member.Material = material;
            }

            string type = identity.Length > 4 ? identity[4].ToLowerInvariant() : string.Empty;
            member.FramingType = type == "column" ? Framing.Column : type == "beam" ? Framing.Beam
                : type.Contains("brace") ? Framing.Bracing : VAModel.GetFraming(start, end, vertical);

            // The flags run Dx, Dy, Dz, Rx, Ry, Rz at the start, then at the end: the bit order
            // of EndReleases.
            EndReleases releases = EndReleases.None;
            for (int i = 0; i < 12; i++)
            {
                if (releaseFlags[i] != 0.0)
                {
                    releases |= (EndReleases)(1 << i);
                }
            }
            member.Releases = releases;

            string error = imported.Add(member);
            return error == null ? null : $"Member {id}: {error}";
        }

        /// <summary>
        /// Looks a section up once per name, as the model does for its default section: shape
        /// database, then parametric name. Returns null for an unknown name.
        /// </summary>
        private static MemberSection FindSection(string name, Dictionary<string, MemberSection> sections)
        {
            if (!sections.TryGetValue(name, out MemberSection section))
            {
                DB_Base dbShape = name.Length == 0 ? null : ShapeDatabase.DB.FindShape(name, true, true);
                BaseParametricShape parametric = dbShape != null || name.Length == 0 ? null : ParametricFromName.Build(name);
                section = dbShape != null ? new MemberSection(dbShape) : parametric != null ? new MemberSection(parametric) : null;
                sections[name] = section;
            }
            return section;
        }

        /// <summary>
        /// SDNF coordinates have Z up; they are turned so that Z becomes the project's vertical
        /// axis, with Y vertical as in the DXF import: (x, y, z) to (x, z, -y).
        /// </summary>
        private static Vector3D ToModel(double x, double y, double z, Cartesian vertical)
        {
            switch (vertical)
            {
                case Cartesian.X:
                    return new Vector3D(z, x, y);
                case Cartesian.Y:
                    return new Vector3D(x, z, -y);
                default:
                    return new Vector3D(x, y, z);
            }
        }

        private static double? LengthScale(IEnumerable<string> fields)
        {
            foreach (string field in fields)
            {
                if (LengthUnits.TryGetValue(field, out double scale))
                {
                    return scale;
                }
            }
            return null;
        }

        /// <summary>
        /// Groups the lines under their "Packet nn" records. Blank lines and comment cards (#)
        /// are dropped.
        /// </summary>
        private static List<Tuple<int, List<string>>> SplitPackets(IEnumerable<string> lines)
        {
            List<Tuple<int, List<string>>> packets = new List<Tuple<int, List<string>>>();
            foreach (string line in lines.Select(l => l.Trim()))
            {
                if (line.Length == 0 || line[0] == '#')
                {
                    continue;
                }
                if (line.StartsWith("Packet", StringComparison.OrdinalIgnoreCase)
                    && int.TryParse(line.Substring(6).Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out int number))
                {
                    packets.Add(Tuple.Create(number, new List<string>()));
                }
                else if (packets.Count > 0)
                {
                    packets.Last().Item2.Add(line);
                }
            }
            return packets;
        }

        /// <summary>
        /// The blank-separated fields of a record, with quotes removed.
        /// </summary>
        private static string[] Fields(string record)
        {
            return Field.Matches(record).Cast<Match>().Select(m => m.Value.Trim('"').Trim()).ToArray();
        }

        private static double[] Numbers(string record)
        {
            return Fields(record).Select(ParseNumber).ToArray();
        }

        private static double ParseNumber(string text)
        {
            return double.Parse(text, NumberStyles.Float, CultureInfo.InvariantCulture);
        }
    }
}
