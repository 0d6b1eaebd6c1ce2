/*
 * Builds a child graphics layer from the design filter, the "ShowDesignPoints" property name and
 * the parent, and subscribes to the filter's PropertyChanged with a handler that takes no action.
 */
using System.ComponentModel;
using Ab3d.Visuals;
using IXRARIX.UI.Graphics;
using IXRARIX.ConcreteBending.Filters;

namespace IXRARIX.ConcreteBending.Graphics.Layers.Design
{
	public class DesignPointLayer : GraphicObjectLayer
	{
		public DesignPointLayer(GraphicObjectLayer parent, DesignFilter filter)
			: base("Design Point Layer", filter, "ShowDesignPoints", parent)
		{
			filter.PropertyChanged += Filter_PropertyChanged;
		}

		void Filter_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{

		}
	}
}
