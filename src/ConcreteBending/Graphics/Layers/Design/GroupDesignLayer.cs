using System.ComponentModel;
using IXRARIX.UI.Graphics;

namespace IXRARIX.ConcreteBending.Graphics.Layers.Design
{
	public class GroupDesignLayer : GraphicObjectLayer
	{
		/// <summary>
		/// BraceGroup has no initializer in this class.
		/// </summary>
		public readonly GraphicObjectLayer BraceGroup;
		void Filter_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{

		}
	}
}
