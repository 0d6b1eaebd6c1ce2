/*
 * Builds a child graphics layer from the design filter and the "ShowPunchingBoundaries" property
 * name under the given parent; unlike its sibling design layers, it does not subscribe to filter
 * changes.
 */
using Ab3d.Visuals;
using IXRARIX.ConcreteBending.Data.Loads;
using IXRARIX.ConcreteBending.Data.Structure;
using IXRARIX.ConcreteBending.Management;
using IXRARIX.Data.Load;
using IXRARIX.Data.UI;
using IXRARIX.UI.Graphics;
using IXRARIX.ConcreteBending.Filters;

namespace IXRARIX.ConcreteBending.Graphics.Layers.Design

{
	//The punching design layer in the graphics layers
	public class PunchingDesignLayer : GraphicObjectLayer
	{
		public PunchingDesignLayer(GraphicObjectLayer parent, DesignFilter filter)
			: base("Punching Design Layer", filter, "ShowPunchingBoundaries", parent)
		{
		}
	}
}
