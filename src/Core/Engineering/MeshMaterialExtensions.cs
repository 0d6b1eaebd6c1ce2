/*
 * Derives material values: minimum yield stress, zero when the material has no yield data, and
 * shear modulus G = E / (2(1 + Nu)).
 */
namespace IXRARIX.Core.Engineering
{
    /// <summary>
    ///    Material properties.
    /// </summary>
    public static class MeshMaterialExtensions
    {
        public static double FyMin(this IMeshMaterial mat)
        {
            return (mat as IYield)?.FyMin ?? 0;
        }

        public static double G(this IMeshMaterial mat)
        {
            return mat.E / (2.0 * (1.0 + mat.Nu));
        }
    }
}
