using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using IXRARIX.ConcreteBending.Data.Structure;
using IXRARIX.ConcreteBending.Management;
using IXRARIX.Core.Units;
using IXRARIX.Core.Utility.Reflection;
using IXRARIX.UI.Inspector;

namespace IXRARIX.ConcreteBending.Dialogs
{
    /// <summary>
    /// Asks how to move the model or the selected items: the inspector shows a Mover.
    /// </summary>
    public class MoveObjectsDialog : InspectorDialog
    {
        public MoveObjectsDialog(Window owner)
            : this(owner, new Mover())
        {
        }

        private MoveObjectsDialog(Window owner, Mover mover)
            : base(owner, "Move Model", new SingleInspector(mover))
        {
            Data = mover;
        }

        public Mover Data { get; }
    }

    /// <summary>
    /// What to move and by how much. Moving the center or the minimum corner of the model to the
    /// origin needs no distances, so they are hidden then.
    /// </summary>
    public class Mover : IXRARIX.Data.UIObject
    {
        private static readonly Dictionary<string, Enum> mMethodMap = new Dictionary<string, Enum>
        {
            { "Move selected items", StructureObject.MoveMethod.Selected },
            { "Move entire model", StructureObject.MoveMethod.EntireModel },
            { "Move model center to origin", StructureObject.MoveMethod.EntireModelToGeometricCenter },
            { "Move model minimum corner to origin", StructureObject.MoveMethod.EntireModelOriginAtMinCoordinate },
        };

        public Mover()
        {
            // Without a selection the entire model is moved.
            MoveType = CB.Controller.Project.AllSelectableModelObjects.Any(o => o.IsSelected)
                ? StructureObject.MoveMethod.Selected
                : StructureObject.MoveMethod.EntireModel;
        }

        [Category("Move Model")]
        [DisplayName("Move Method")]
        [Description("Choose whether to move the selected items or the entire model, or to bring the model to the origin.")]
        public StructureObject.MoveMethod MoveType { get; set; }

        [Category("Move Model")]
        [DisplayName("Distance X")]
        [Description("The distance to move in the global X direction.")]
        [Units(ETUnit.LENGTH_LARGE_UNIT)]
        public double DistanceX { get; set; }

        [Category("Move Model")]
        [DisplayName("Distance Y")]
        [Description("The distance to move in the global Y direction.")]
        [Units(ETUnit.LENGTH_LARGE_UNIT)]
        public double DistanceY { get; set; }

        public override IReadOnlyDictionary<string, Enum> EnumConverter(string propertyName)
        {
            if (propertyName == nameof(MoveType))
            {
                // Moving the selection is offered only while something is selected.
                if (CB.Controller.Project.AllSelectableModelObjects.Any(o => o.IsSelected))
                    return mMethodMap;
                return mMethodMap.Where(m => !m.Value.Equals(StructureObject.MoveMethod.Selected)).ToDictionary(m => m.Key, m => m.Value);
            }
            return base.EnumConverter(propertyName);
        }

        public override bool Visible(string propertyName, string categoryName)
        {
            if (propertyName == nameof(DistanceX) || propertyName == nameof(DistanceY))
                return MoveType == StructureObject.MoveMethod.Selected || MoveType == StructureObject.MoveMethod.EntireModel;
            return base.Visible(propertyName, categoryName);
        }
    }
}
