/*
 * Adapts MesherOptions for a property-grid style editor: attributes supply the category, label,
 * description, unit range and Yes/No text, and every setter replaces Options with the result of
 * the matching With* call. Two Boolean override flags map onto nullable settings, where null means
 * no override, and Visible hides each value property until its flag is set. EnumConverter supplies
 * display names for the triangulation algorithm, and GetResult returns the options as last
 * replaced.
 */
using IXRARIX.Core.Mesher;
using IXRARIX.Core.Units;
using IXRARIX.Core.Utility;
using IXRARIX.Core.Utility.Reflection;
using IXRARIX.Data;
using IXRARIX.UI.Controls;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Threading;

namespace IXRARIX.UI.Dialogs
{
    public class UIMesherOptions : UIObject
    {
        /// <summary>
        /// Keys are the display strings offered for TriangulationAlgorithm, so "Sweep Line" maps to
        /// SweepLine.
        /// </summary>
        private static readonly Dictionary<string, Enum> mAlgorithmMap = new Dictionary<string, Enum>()
        {
            {"Dwyer", MesherOptions.Algorithm.Dwyer},
            {"Incremental", MesherOptions.Algorithm.Incremental},
            {"Sweep Line", MesherOptions.Algorithm.SweepLine}

        };

        public UIMesherOptions(MesherOptions options)
        {
            Options = options;
        }

        [Browsable(false)]
        public MesherOptions Options { get; private set; }

        /// <summary>
        /// Read this after editing ends, because setters reassign Options and a reference taken
        /// earlier may not reflect later edits.
        /// </summary>
        public MesherOptions GetResult()
        {
            return Options;
        }

        [Description("The algorithm method used to triangulate the area into a plate mesh.")]
        [Category("Advanced Options"), DisplayName("Triangulation Method")]
        public MesherOptions.Algorithm TriangulationAlgorithm
        {
            get => Options.TriangulationAlgorithm;
            set => Options = Options.WithAlgorithm(value);
        }

        [Description("Should the auto-mesher smooth the plate mesh?\r\n" +
            "If set to 'Yes', the auto-mesher will make a second pass\r\n" +
            "on the initial mesh to refine element sizes and angles.\r\n" +
            "For large plate meshes, this may affect performance.")]
        [Category("Advanced Options"), DisplayName("Smooth Mesh")]
        [BooleanText("Yes", "No")]
        public bool SmoothMesh
        {
            get => Options.SmoothMesh;
            set => Options = Options.WithSmoothMesh(value);
        }

        /// <summary>
        /// Its allowed range, 0.01 to 0.5235987755982988, sits inside MaximumAngle's range of 0.01
        /// to Math.PI.
        /// </summary>
        [DisplayName("Min Element Angle")]
        [Category("Advanced Options")]
        [Description("The minimum angle (approximate) for an individual triangular plate element within the mesh.")]
        [Units(ETUnit.ANGLE_UNIT, ETUnitRange.SPECIFIED_RANGE, 0.01,
            0.5235987755982988)]
        public double MinimumAngle
        {
            get => Options.MinimumAngle;
            set => Options = Options.WithMinAngle(value);
        }

        [Description("Should the maximum triangular element angle be overridden with a user supplied value?")]
        [DisplayName("Override Max Element Angle")]
        [BooleanText("Yes", "No")]
        [Category("Advanced Options")]
        public bool OverrideMaxAngle
        {
            get => Options.MaximumAngle != null;
            // Turning the flag on stores 2.356194490192345, the same value the MaximumAngle getter
            // falls back to, so the displayed angle doesn't change; turning it off stores null.
            set => Options = Options.WithMaxAngle(value ? 2.356194490192345 : default(double?));
        }


        [Category("Advanced Options")]
        [Units(ETUnit.ANGLE_UNIT, ETUnitRange.SPECIFIED_RANGE, 0.01, Math.PI)]
        [Description("The maximum angle (approximate) for an individual triangular plate element within the mesh.")]
        [DisplayName("Max Element Angle")]
        public double MaximumAngle
        {
            get => Options.MaximumAngle ?? 2.356194490192345;
            set => Options = Options.WithMaxAngle(value);
        }

        [Description("Override the spacing of point constraints along\r\n" +
                     "lines in the mesh (e.g. members or area edges).")]
        [Category("Advanced Options")]
        [DisplayName("Override Segment Constraint")]
        [BooleanText("Yes", "No")]
        public bool OverrideSegmentConstraintSpacing
        {
            get => Options.SegmentConstraintSpacing != null;
            // Follows the same pattern as OverrideMaxAngle: turning it on stores 12.0, which
            // matches the SegmentConstraintSpacing fallback, and turning it off stores null.
            set => Options =
                Options.WithSegmentConstraintSpacing(value ? 12.0 : default(double?));
        }

        [Description("The maximum spacing of point constraints along lines in the mesh (e.g." +
                     "members or area edges).")]
        [Category("Advanced Options")]
        [DisplayName("Segment Constraint Spacing")]
        [Units(ETUnit.LENGTH_SMALL_UNIT, ETUnitRange.POSITIVE_VALUE)]
        public double SegmentConstraintSpacing
        {
            get => Options.SegmentConstraintSpacing ?? 12.0;
            set => Options = Options.WithSegmentConstraintSpacing(value);
        }

        public override IReadOnlyDictionary<string, Enum> EnumConverter(string propertyName)
        {
            // Matching uses the literal property name, so renaming TriangulationAlgorithm without
            // updating this string makes it fall through to the base converter.
            return propertyName switch
            {
                "TriangulationAlgorithm" => mAlgorithmMap,
                _ => base.EnumConverter(propertyName)
            };
        }

        public override bool Visible(string propertyName, string categoryName)
        {
            // Each value property is shown only while its override flag is on. For example, with
            // SegmentConstraintSpacing null, OverrideSegmentConstraintSpacing is false and the
            // spacing row is hidden. Other names defer to the base class.
            return propertyName switch
            {
                "SegmentConstraintSpacing" => OverrideSegmentConstraintSpacing,
                "MaximumAngle" => OverrideMaxAngle,
                _ => base.Visible(propertyName, categoryName)
            };
        }
    }

}
