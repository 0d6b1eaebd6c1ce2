using System.ComponentModel;
using Ab3d.Visuals;
using IXRARIX.Design.Code;
using IXRARIX.Design.CSDManagement;
using IXRARIX.Design.Input;
using IXRARIX.Design.Managers;
using IXRARIX.Properties;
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
