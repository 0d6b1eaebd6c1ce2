/*
 * User control whose Inspector property reads from and writes to the inner element named Control.
 */
#region using directives

using System.Windows;
using System.Windows.Controls;
using System.Xml.Serialization;
using System.Management;

#endregion

namespace IXRARIX.ConcreteBending.Controls
{
	public partial class ScrollingInspector : UserControl
	{
		public ScrollingInspector()
		{
			// This runs before Inspector is used, because it sets up the Control field from the
			// markup.
			this.InitializeComponent();
		}

		public IXRARIX.UI.Inspector.Inspector Inspector
		{
			get
			{
				return Control.Inspector;
			}
			set
			{
				Control.Inspector = value;
			}
		}
	}
}
