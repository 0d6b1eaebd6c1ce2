// Stand-in for SoftwareKey licence client: 
namespace com.softwarekey.Client.Licensing { public static class ZzPlaceholder54791 { } }
namespace com.softwarekey.Client.Licensing.Network { public static class ZzPlaceholder44787 { } }
namespace com.softwarekey.Client.Utils { public static class ZzPlaceholder92345 { } }
namespace com.softwarekey.Client.WebService { public static class ZzPlaceholder63235 { } }
namespace PLUS_Management { public static class ZzPlaceholder82228 { } }
