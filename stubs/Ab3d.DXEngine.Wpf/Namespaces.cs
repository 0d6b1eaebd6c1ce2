// Stand-in for Ab3d.DXEngine: 
namespace Ab3d.DirectX { public static class ZzPlaceholder44460 { } }
namespace Ab3d.DirectX.Controls { public static class ZzPlaceholder12236 { } }
namespace Ab3d.DirectX.Client.Settings { public static class ZzPlaceholder88664 { } }
namespace Ab3d.DXEngine { public static class ZzPlaceholder41695 { } }
namespace Ab3d.DXEngine.Wpf { public static class ZzPlaceholder98589 { } }
