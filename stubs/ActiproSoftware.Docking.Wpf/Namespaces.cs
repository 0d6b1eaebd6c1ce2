// Stand-in for ActiproSoftware docking: 
namespace ActiproSoftware.Windows.Controls.Docking { public static class ZzPlaceholder230 { } }
namespace ActiproSoftware.Windows.Controls.Docking.Serialization { public static class ZzPlaceholder61454 { } }
namespace ActiproSoftware.Windows.Extensions { public static class ZzPlaceholder40874 { } }
