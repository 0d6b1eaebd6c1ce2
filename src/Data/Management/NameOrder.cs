/*
 * Orderings of X, Y and Z axis names, plus three Polar variants.
 */
namespace IXRARIX.Data.Management {
    public enum NameOrder {
        X_Y_Z, Y_X_Z, Polar_Z, Y_Z_X, Z_X_Y, X_Z_Y, Z_Y_X, Polar_X, Polar_Y
    }
}
