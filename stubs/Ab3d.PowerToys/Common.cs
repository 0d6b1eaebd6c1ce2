// Stand-in for Ab3d.PowerToys (Ab3d.Common): the up and down direction constants.
using System.Windows.Media.Media3D;

namespace Ab3d.Common
{
	public static class Constants
	{
		public static readonly Vector3D UpVector = new Vector3D(0, 1, 0);
		public static readonly Vector3D DownVector = new Vector3D(0, -1, 0);
	}
}
