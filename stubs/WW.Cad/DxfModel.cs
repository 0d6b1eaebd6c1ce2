// Stand-in for WW.Cad: the DXF model type that ICadProcessor names. The callers use no member of it.
namespace WW.Cad.Model
{
	public class DxfModel
	{
	}
}
