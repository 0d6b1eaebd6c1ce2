// Stand-in for WW.Cad and WW.Math: 
namespace WW.Cad.Drawing { public static class ZzPlaceholder8715 { } }
namespace WW.Cad.Model { public static class ZzPlaceholder98759 { } }
namespace WW.Math { public static class ZzPlaceholder31655 { } }
