// Stand-in for SharpDX: 
namespace SharpDX { public static class ZzPlaceholder27646 { } }
