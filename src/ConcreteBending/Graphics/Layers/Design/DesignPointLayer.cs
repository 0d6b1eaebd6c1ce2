using System.ComponentModel;
using Ab3d.Visuals;
using IXRARIX.UI.Graphics;

namespace IXRARIX.ConcreteBending.Graphics.Layers.Design
{
	public class DesignPointLayer : GraphicObjectLayer
	{
		/// <summary>
		/// The handler is empty, so filter changes have no effect on this layer.
		/// </summary>
		void Filter_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{

		}
	}
}
