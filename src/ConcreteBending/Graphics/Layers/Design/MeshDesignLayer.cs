using System.ComponentModel;
using IXRARIX.UI.Graphics;

namespace IXRARIX.ConcreteBending.Graphics.Layers.Design
{
	public class MeshDesignLayer : GraphicObjectLayer
	{
		/// <summary>
		/// This layer does not react to filter property changes.
		/// </summary>
		void Filter_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{

		}
	}
}
