/*
 * Builds a child graphics layer from the design filter, the "ShowBeams" property name and the
 * parent, and subscribes to the filter's PropertyChanged with a handler that takes no action.
 */
using System.ComponentModel;
using IXRARIX.UI.Graphics;
using IXRARIX.ConcreteBending.Filters;

namespace IXRARIX.ConcreteBending.Graphics.Layers.Design
{
	public class GroupDesignLayer : GraphicObjectLayer
	{
		public GroupDesignLayer(GraphicObjectLayer parent, DesignFilter filter)
			: base("Beam Design Layer", filter, "ShowBeams", parent)
		{
			filter.PropertyChanged += Filter_PropertyChanged;
		}

		public readonly GraphicObjectLayer BraceGroup;
		void Filter_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{

		}
	}
}
