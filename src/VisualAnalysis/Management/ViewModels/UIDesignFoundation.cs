/*
 * Presents a Foundation in a property grid as a read-only view. Each visible property reads
 * straight through to the wrapped foundation, so the values shown always match its current state.
 * Attributes group the properties and set their units and text for display. A template reference
 * is kept beside the foundation; it starts as null and ClearTemplates resets it to null.
 */
using System.ComponentModel;
using IXRARIX.Core.Interfaces;
using IXRARIX.Core.Units;
using IXRARIX.Core.Utility;
using IXRARIX.Core.Utility.Reflection;
using IXRARIX.Data;
using IXRARIX.VisualAnalysis.Data.Structure;

namespace IXRARIX.VisualAnalysis.Management.ViewModels
{
    [DisplayName("Foundation Design")]
    public class UIDesignFoundation : UIObject
    {
        /// <summary>
        /// The wrapped foundation, which every displayed value is read from. It is fixed at
        /// construction.
        /// </summary>
        private readonly Foundation mOriginal;
        private Foundation mTemplate;

        public UIDesignFoundation(Foundation f)
        {
            // The assertion checks the argument before it is stored, since every getter below
            // dereferences mOriginal.
            Debugging.AssertObject(f, "foundation sent to UIDesignFoundation");
            mOriginal = f;
            mTemplate = null;
        }

        [Category("General")]
        [Description(
             "Enter a descriptive name for the foundation.  Good names make it easier to keep track of results."
         )]
        public string Name => mOriginal.Name;

        [Description("Use VisualFoundation to design this foundation.")]
        [Category("General")]
        [DialogControl]
        [DisplayName("VisualFoundation")]
        public string DesignFoundation
        {
            get { return "Design..."; }
            // Assigned values are discarded, and the getter returns the same fixed text whatever
            // the state. The property's only role is to appear as a grid entry with those
            // attributes.
            set
            {
            }
        }

        [Category("General")]
        [DisplayName("Thickness")]
        [Units(ETUnit.LENGTH_SMALL_UNIT, ETUnitRange.POSITIVE_VALUE)]
        [Description(
             "Specify the thickness used for the foundation."
         )]
        public double Thickness => mOriginal.Thickness;

        [Description(
             "Shows the net area of the selected area."
         )]
        [DisplayName("Net Area")]
        [Category("Information")]
        [Units(ETUnit.AREA_LARGE_UNIT, ETUnitRange.POSITIVE_VALUE)]
        public double NetArea => mOriginal.NetArea;

        [Category("Information")]
        [Description(
             "Shows the centroid of the selected area."
         )]
        [DisplayName("Centroid")]
        [Units(ETUnit.LENGTH_LARGE_UNIT, ETUnitRange.ANY_VALUE)]
        public string Centroid
        {
            get
            {
                IPoint3D point = mOriginal.Centroid;
                // Each coordinate is formatted separately, but only Z asks for the unit suffix, so
                // the unit appears once at the end. For example, a centroid at 1, 2, 3 shows as
                // "(1, 2, 3 <unit>)".
                return $"({Unit.show(ETUnit.LENGTH_LARGE_UNIT, point.X, ETUnitFormat.NICE_UNIT, -1, ETShowUnit.NO_UNIT)}, {Unit.show(ETUnit.LENGTH_LARGE_UNIT, point.Y, ETUnitFormat.NICE_UNIT, -1, ETShowUnit.NO_UNIT)}, {Unit.show(ETUnit.LENGTH_LARGE_UNIT, point.Z, ETUnitFormat.NICE_UNIT, -1, ETShowUnit.SHOW_UNIT)})";
            }
        }

        [Category("Information")]
        [DisplayName("Normal Direction")]
        [Description(
             "Shows the direction of the area's normal vector."
         )]
        public string NormalDirection
        {
            get
            {
                IVector3D vector = mOriginal.NormalDirection;
                // The components are converted with the small length unit and shown without any
                // unit suffix. Angle brackets mark the value as a vector, unlike the parentheses
                // used for the centroid point.
                return $"<{Unit.show(ETUnit.LENGTH_SMALL_UNIT, vector.X, ETUnitFormat.NICE_UNIT, -1, ETShowUnit.NO_UNIT)}, {Unit.show(ETUnit.LENGTH_SMALL_UNIT, vector.Y, ETUnitFormat.NICE_UNIT, -1, ETShowUnit.NO_UNIT)}, {Unit.show(ETUnit.LENGTH_SMALL_UNIT, vector.Z, ETUnitFormat.NICE_UNIT, -1, ETShowUnit.NO_UNIT)}>";
            }
        }

        /// <summary>
        /// Browsable(false) keeps these references out of the grid while code can still reach them.
        /// </summary>
        [Browsable(false)]
        public Foundation WrappedFoundation => mOriginal;

        [Browsable(false)]
        public Foundation Template => mTemplate;

        public void ClearTemplates()
        {
            mTemplate = null;
        }
    }
}
