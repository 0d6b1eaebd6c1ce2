// Stand-in for SharpDX: the colour and matrix value types that the instanced geometry stores.
namespace SharpDX
{
	public struct Color4
	{
		public float Red;
		public float Green;
		public float Blue;
		public float Alpha;

		public Color4(float red, float green, float blue, float alpha)
		{
			Red = red;
			Green = green;
			Blue = blue;
			Alpha = alpha;
		}
	}

	public struct Matrix
	{
		public float M11, M12, M13, M14;
		public float M21, M22, M23, M24;
		public float M31, M32, M33, M34;
		public float M41, M42, M43, M44;

		public static Matrix Identity => new Matrix { M11 = 1, M22 = 1, M33 = 1, M44 = 1 };
	}
}
