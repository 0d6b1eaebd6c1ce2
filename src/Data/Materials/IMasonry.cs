/*
 * Masonry material contract with an identifying string, the compressive strength f'm, and
 * block-type and grout-spacing enumerations from Masonry.
 */
using System.ComponentModel;

using IXRARIX.Core.Engineering;
using IXRARIX.Core.Utility.Reflection;
using IXRARIX.Core.Units;

namespace IXRARIX.Data.Materials {
    public interface IMasonry : IMaterial, IMeshMaterial {
        /// <summary>
        /// This is a regular string, so \r\n breaks the line; the braces describe an ID built from
        /// the f'm, block type and grout spacing values joined by underscores.
        /// </summary>
        [Description("Identifies this masonry matrial. Usually in the form:\r\n{f'm_block type_grout spacing}")]
        string ID { get; }

        [Description(@"Specified compressive strength of masonry")]
        [Units(ETUnit.STRESS_UNIT, ETUnitRange.POSITIVE_VALUE)]
        [DisplayName(@"f'm")]
        double Fm { get; }

        [DisplayName(@"Block Type")]
        [Description(@"Categorizes the type of block used.")]
        Masonry.BlockType Type { get; }

        [DisplayName(@"Grout Spacing")]
        [Description(@"How often are cells grouted?")]
        Masonry.Grout GroutSpacing { get; }
    }
}
