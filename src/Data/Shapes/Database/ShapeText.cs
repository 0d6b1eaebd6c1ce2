/*
 * Converts shape records between line-based semicolon text and DB_Base objects, in both
 * directions. Parse checks its arguments, reads the text lazily line by line, skips blank lines
 * and lines starting with "//", and hands each trimmed line to the builder chosen by the requested
 * type; it stops at the first failure. Print writes "//" comment lines describing the export, then
 * one serialized line per shape. Because every line Print adds before the shapes starts with "//",
 * Parse skips them when the exported text is read back. Both methods catch exceptions and turn
 * them into error messages instead of throwing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using IXRARIX.Core.Utility;
using IXRARIX.Data.Shapes.Database.Builders;

namespace IXRARIX.Data.Shapes.Database
{
    /// <summary>
    /// Provides facilities for parsing shape data to and from text.
    /// </summary>
    public class ShapeText
    {
        /// <summary>
        /// Attemts to construct shapes from semi-colon seperated data.
        /// </summary>
        /// <param name="db">Database name for built shapes to reference.</param>
        /// <param name="category">Shape category name. For database file reading, this is the shape file name.</param>
        /// <param name="t">Shape type which was built.</param>
        /// <param name="text">Text containing semi-colon seperated shape data.</param>
        /// <returns>Returns error or a list of DB_Base.</returns>
		public static Return<IReadOnlyList<DB_Base>> Parse(string db, string category, Type t, string text)
        {
            // Exceptions from the line reader or any builder become a "Parse Failed:" message, so
            // callers only ever get a Return with an error or a list.
            try
            {
                // Arguments are checked in order, and only the first one that fails is reported;
                // text that is empty or all whitespace is an error, not an empty list.
                if(db == null)
                {
                    return "Database must be defined.";
                }

                if(category == null)
                {
                    return "Category must be defined.";
                }

                if(t == null)
                {
                    return "Shape type must be defined.";
                }

                if(string.IsNullOrWhiteSpace(text))
                {
                    return "Text does not contain any shape data.";
                }

                var lineNumber = 0;
                var db_bases = new List<DB_Base>();
                foreach(var line in getLines())
                {
                    lineNumber++;
                    // The "//" test runs on the untrimmed line, so only lines whose first two
                    // characters are "//" count as comments; an indented "//" line is trimmed and
                    // passed to the builder.
                    if (string.IsNullOrWhiteSpace(line) || line.StartsWith("//"))
                    {
                        continue;
                    }

                    // The first failing line ends the whole parse with no partial list, and the
                    // line number is appended to the builder's message.
                    var b = build(line.Trim());
                    if(b.Error != null)
                    {
                        return $"{b.Error} (line {lineNumber})";
                    }

                    db_bases.Add(b.Item);
                }

                return db_bases;
            }
            catch(Exception ex)
            {
                return "Parse Failed: " + ex.Message;
            }

            // A lazy iterator over the text, so lines are read as the foreach asks for them.
            // Returning early from the loop disposes the enumerator, which also disposes the
            // reader. ReadLine accepts "\n", "\r\n" and "\r" endings.
            IEnumerable<string> getLines()
            {
                using (var reader = new System.IO.StringReader(text))
                {
                    string line;
                    while ((line = reader.ReadLine()) != null)
                    {
                        yield return line;
                    }
                }
            }

            // Picks the builder by exact type equality, so a type derived from one of those listed
            // falls through to the unsupported message. That error is reported with the number of
            // the first data line, not before reading.
            Return<DB_Base> build(string txt)
            {
                if (t == typeof(DB_AnalysisBlob))
                {
                    return buildShape(DB_AnalysisBlobBuilder.BuildFromText);
                }

                if (t == typeof(DB_Angle))
                {
                    return buildShape(DB_AngleBuilder.BuildFromText);
                }

                if (t == typeof(DB_Channel))
                {
                    return buildShape(DB_ChannelBuilder.BuildFromText);
                }

                if (t == typeof(DB_Circle))
                {
                    return buildShape(DB_CircleBuilder.BuildFromText);
                }

                if (t == typeof(DB_DoubleAngle))
                {
                    return buildShape(DB_DoubleAngleBuilder.BuildFromText);
                }

                if (t == typeof(DB_Glulam))
                {
                    return buildShape(DB_GlulamBuilder.BuildFromText);
                }

                if (t == typeof(DB_IShape))
                {
                    return buildShape(DB_IShapeBuilder.BuildFromText);
                }

                if (t == typeof(DB_Pipe))
                {
                    return buildShape(DB_PipeBuilder.BuildFromText);
                }

                if (t == typeof(DB_Post))
                {
                    return buildShape(DB_PostBuilder.BuildFromText);
                }

                if (t == typeof(DB_Rebar))
                {
                    return buildShape(DB_RebarBuilder.BuildFromText);
                }

                if (t == typeof(DB_Rectangle))
                {
                    return buildShape(DB_RectangleBuilder.BuildFromText);
                }

                if (t == typeof(DB_RectangularTube))
                {
                    return buildShape(DB_RectangleTubeBuilder.BuildFromText);
                }

                if (t == typeof(DB_Rod))
                {
                    return buildShape(DB_RodBuilder.BuildFromText);
                }

                if (t == typeof(DB_SawnLumber))
                {
                    return buildShape(DB_SawnLumberBuilder.BuildFromText);
                }

                if (t == typeof(DB_SCL))
                {
                    return buildShape(DB_SCLBuilder.BuildFromText);
                }

                if (t == typeof(DB_Tee))
                {
                    return buildShape(DB_TeeBuilder.BuildFromText);
                }

                if (t == typeof(DB_Zee))
                {
                    return buildShape(DB_ZeeBuilder.BuildFromText);
                }

                return "Shape type does not support text import";

                // Each builder returns Return of its own concrete shape type. This adapter passes
                // db, category and the line in that order, then re-wraps either the error or the
                // item as Return<DB_Base>, because the generic Return types do not convert to each
                // other.
                Return<DB_Base> buildShape<T>(Func<string, string, string, Return<T>> f) where T : DB_Base
                {
                    var r = f(db, category, txt);
                    if (r.Error != null)
                    {
                        return r.Error;
                    }

                    return r.Item;
                }
            }
        }

        /// <summary>
        /// Attempts to construct shape data as semi-colon seperated data.
        /// </summary>
        /// <param name="db">Database to export</param>
        /// <param name="category"> Database Category to export.</param> 
        /// <param name="isError">True if error. False if result.</param>
        /// <returns></returns>
		public static string Print(SubShapeDatabase db, ShapeCategory category, out bool isError)
        {
            // Every path, including the catch, assigns isError before returning, so callers can
            // tell a message from exported text.
            try
            {
                // With no shape type there is no header or builder to choose from, so the export
                // stops here. A null category would throw, and the catch reports it as "Export
                // Failed".
                if(category.ContainedShapeType == null)
                {
                    isError = true;
                    return "The Database Shape Category does not have a defined shape type.";
                }

                var sb = new StringBuilder();
                // Every descriptive line is prefixed with "//" so the text can be re-imported
                // through Parse unchanged.
                sb.AppendLine("//Lines beginning with '//' are comments and not considered during import.");
                // Records the global unit style in effect at the time of the call, so the same
                // data can export differently under another setting.
                sb.AppendLine("//Current Unit Style = " + IXRARIX.Core.Units.Unit.UnitStyle);

                sb.AppendLine();
                sb.AppendLine("//" + DB_Base.ConstructPath(db.IsCustom, db.DatabaseName, category.DatabaseShapeCategory, null));
                sb.AppendLine("//Shape Type = " + ReflectionUtility.DisplayName(category.ContainedShapeType));
                // A null header means the type has no entry in getHeader; the shapes are still
                // written, only the column line is left out.
                var header = getHeader(ref category);
                if(header != null)
                {
                    sb.AppendLine("//" + header);
                }
                // Each shape is turned back into its builder and serialized to one line, in the
                // category's enumeration order, matching the one-shape-per-line layout Parse
                // expects.
                foreach(var shape in category)
                {
                    sb.AppendLine(shape.ToBuilder().StringFromBuilder());
                }

                isError = false;
                return sb.ToString();
            }
            catch (Exception ex)
            {
                isError = true;
                return "Export Failed: " + ex.Message;
            }
        }

        #region Helpers

        /// <summary>
        /// Maps the category's shape type to its builder's column header line. It is a separate
        /// chain of type checks from build in Parse, so a new shape type needs an entry in both.
        /// </summary>
        private static string getHeader(ref ShapeCategory category)
        {
            var t = category.ContainedShapeType;
            if (t == typeof(DB_AnalysisBlob))
            {
                return DB_AnalysisBlobBuilder.TextHeader();
            }

            if (t == typeof(DB_Angle))
            {
                return DB_AngleBuilder.TextHeader();
            }

            if (t == typeof(DB_Channel))
            {
                return DB_ChannelBuilder.TextHeader();
            }

            if (t == typeof(DB_Circle))
            {
                return DB_CircleBuilder.TextHeader();
            }

            if (t == typeof(DB_DoubleAngle))
            {
                return DB_DoubleAngleBuilder.TextHeader();
            }

            if (t == typeof(DB_Glulam))
            {
                return DB_GlulamBuilder.TextHeader();
            }

            if (t == typeof(DB_IShape))
            {
                return DB_IShapeBuilder.TextHeader();
            }

            if (t == typeof(DB_Pipe))
            {
                return DB_PipeBuilder.TextHeader();
            }

            if (t == typeof(DB_Post))
            {
                return DB_PostBuilder.TextHeader();
            }

            if (t == typeof(DB_Rebar))
            {
                return DB_CircleBuilder.TextHeader();
            }

            if (t == typeof(DB_Rectangle))
            {
                return DB_RectangleBuilder.TextHeader();
            }

            if (t == typeof(DB_RectangularTube))
            {
                return DB_RectangleTubeBuilder.TextHeader();
            }

            if (t == typeof(DB_Rod))
            {
                return DB_RodBuilder.TextHeader();
            }

            if (t == typeof(DB_SawnLumber))
            {
                return DB_SawnLumberBuilder.TextHeader();
            }

            if (t == typeof(DB_SCL))
            {
                return DB_SCLBuilder.TextHeader();
            }

            if (t == typeof(DB_Tee))
            {
                return DB_TeeBuilder.TextHeader();
            }

            if (t == typeof(DB_Zee))
            {
                return DB_ZeeBuilder.TextHeader();
            }

            // Types not listed get no header; Print treats null as "omit the header line".
            return null;
        }
        #endregion
    }
}
