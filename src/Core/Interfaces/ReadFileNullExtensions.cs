using System;
using System.IO;

namespace IXRARIX.Core.Interfaces
{
    /// <summary>
    /// The nullable object helpers in the form item.WriteNull(...) and stream.ReadNull(...); each
    /// hands over to ReadFile.
    /// </summary>
    public static class ReadFileNullExtensions
    {
        public static void WriteNull<T>(this T item, Action write, BinaryWriter stream) => ReadFile.WriteNull(item, write, stream);
        public static T ReadNull<T>(this BinaryReader stream, Func<T> read) where T : class => ReadFile.ReadNull(read, stream);
    }
}
