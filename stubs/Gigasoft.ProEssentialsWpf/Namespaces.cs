// Stand-in for Gigasoft.ProEssentials: 
namespace Gigasoft.ProEssentials { public static class ZzPlaceholder22017 { } }
namespace Gigasoft.ProEssentials.Enums { public static class ZzPlaceholder22609 { } }
namespace Gigasoft.ProEssentials.EventArg { public static class ZzPlaceholder79007 { } }
namespace Gigasoft.ProEssentials.Structs { public static class ZzPlaceholder56647 { } }
