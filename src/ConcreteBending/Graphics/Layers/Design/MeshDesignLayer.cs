/*
 * Builds a child graphics layer from the design filter, the "ShowPlates" property name and the
 * parent, and subscribes to filter changes with a handler that takes no action.
 */
using System.ComponentModel;
using IXRARIX.UI.Graphics;
using IXRARIX.ConcreteBending.Filters;

namespace IXRARIX.ConcreteBending.Graphics.Layers.Design
{
	public class MeshDesignLayer : GraphicObjectLayer
	{
		public MeshDesignLayer(GraphicObjectLayer parent, DesignFilter filter)
			: base("Plate Design Layer", filter, "ShowPlates", parent)
		{
			filter.PropertyChanged += Filter_PropertyChanged;
		}

		void Filter_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{

		}
	}
}
