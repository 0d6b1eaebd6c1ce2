using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using IXRARIX.Core.Utility;
using System.Collections.Immutable;

namespace IXRARIX.Core.Interfaces
{
    /// <summary>
    /// Has static helper methods to read binary streams.
    /// </summary>
    public static class ReadFile
    {
        /// <summary>
        /// Remembers the class name passed to the last CheckVersion call so DoubleCheckVersion can
        /// name it in its error message; it is shared across all readers.
        /// </summary>
        private static String LastClass;
        /// <summary>
        /// Checks that the class version is between 20000101 and last returns it.
        /// </summary>
        public static Int32 CheckVersion(BinaryReader stream, String className, Int32 last)
        {
            Debugging.CheckCondition(stream != null);
            Debugging.CheckCondition(!String.IsNullOrEmpty(className));
            LastClass = className;

            // A version is a stamp no lower than 20000101; anything below that or above last means
            // the stream is not positioned at this class's data.
            Int32 version = stream.ReadInt32();
            if (version < 20000101 || version > last)
            {
                throw new IXRARIXException(String.Format("{0}.Read(): Bad file format? Version number read = {1}", className, version));
            }
            return version;
        }
        /// <summary>
        /// Checks that the class version matches the one provided.
        /// </summary>
        public static void DoubleCheckVersion(BinaryReader stream, Int32 previousReadVersion)
        {
            Debugging.CheckCondition(stream != null);
            // Reads a second stamp that must equal the first, so a reader that consumed too few or
            // too many bytes fails here instead of reading on.
            Int32 version = stream.ReadInt32();
            if (version != previousReadVersion)
            {
                String className = LastClass;
                throw new IXRARIXException(String.Format("{0}.Read() expected version {1}, but found {2}", className, previousReadVersion, version));
            }
        }
        /// <summary>
        /// Consume all bytes in the stream until finding one that is a int with the requested value.
        /// </summary>
        public static void EatTheStream(BinaryReader stream, Int32 oldVersion)
        {
            while (true)
            {
                Int64 position = stream.BaseStream.Position;
                // Stops when fewer than four bytes remain, because ReadInt32 needs four bytes from
                // the current position.
                if (position > stream.BaseStream.Length - sizeof(Int32))
                {
                    throw new IXRARIXException("Failed to read obsolete file that could have been read, so we will crash now.");
                }

                if (stream.ReadInt32() == oldVersion)
                {
                    break;
                }
                else
                {
                    // Steps back to one byte past the last start rather than four, so a matching
                    // value that begins at any offset is still found.
                    stream.BaseStream.Position = position + 1;
                }
            }
        }

        public static void Write<TKey, TValue>(this IEnumerable<KeyValuePair<TKey, TValue>> dictionary,
            BinaryWriter stream,
            Action<TKey, BinaryWriter> writeKey,
            Action<TValue, BinaryWriter> writePair
            )
        {
            // Count() enumerates the source once for the count and again in the loop, so the
            // source must give the same pairs both times.
            stream.Write(dictionary.Count());
            foreach (var pair in dictionary)
            {
                writeKey(pair.Key, stream);
                writePair(pair.Value, stream);
            }
        }

        public static ImmutableDictionary<TKey, TValue> ReadDictionary<TKey, TValue>(BinaryReader stream,
            Func<BinaryReader, TKey> readKey,
            Func<BinaryReader, TValue> readValue)
        {
            // Each key is read before its value, mirroring Write; the count comes first and no
            // items are read when it is zero.
            var numberOfItems = stream.ReadInt32();

            var result = Enumerable.Range(0, numberOfItems).Aggregate(ImmutableDictionary<TKey, TValue>.Empty,
                (dictionary, i) =>
                {
                    // ImmutableDictionary.Add throws on a duplicate key, so a stream that holds
                    // the same key twice fails to load.
                    return dictionary.Add(readKey(stream), readValue(stream));
                });
            return result;
        }

        #region Nullables
        /// <summary>
        /// Write a boolean to represent is non-null, and if non-null write the value.
        /// </summary>
        public static void WriteNull(Double? item, BinaryWriter stream)
        {
            // The flag is written first; the lambda reads item.Value only when the item is
            // non-null.
            WriteNull(item,() => stream.Write(item.Value), stream);
        }
        /// <summary>
        /// Write a boolean to represent is non-null, and if non-null write the value.
        /// </summary>
        public static void WriteNull(Int32? item, BinaryWriter stream)
        {
            WriteNull(item, () => stream.Write(item.Value), stream);
        }
        /// <summary>
        /// Write a boolean to represent is non-null, and if non-null write the value.
        /// </summary>
        public static void WriteNull(Boolean? item, BinaryWriter stream)
        {
            WriteNull(item, () => stream.Write(item.Value), stream);
        }
        /// <summary>
        /// Write a boolean to represent is non-null, and if non-null write the value.
        /// </summary>
        public static void WriteNull(String item, BinaryWriter stream)
        {
            WriteNull(item, () => stream.Write(item), stream);
        }

        /// <summary>
        /// Write a boolean to represent is non-null, and if non-null call the write function.
        /// </summary>
        public static void WriteNull<T>(T item, Action write, BinaryWriter stream)
        {
            // A value type T is never null here, so the flag is always true and write always runs.
            stream.Write(item != null);
            if (item != null)
            {
                write();
            }
        }
        /// <summary>
        /// Write a boolean to represent is non-null, and if non-null call the Write function.
        /// </summary>
        public static void WriteNull<T>(T item, BinaryWriter stream)
            where T : IReadWrite
        {
            WriteNull(item, () => item.Write(stream), stream);
        }

        /// <summary>
        /// If the stream declares the value is non-null, that many bytes will be read from the stream into the output.
        /// </summary>
        public static Double? ReadNullDouble(BinaryReader stream)
        {
            return ReadNull<Double?>(() => stream.ReadDouble(), stream, null);
        }
        /// <summary>
        /// If the stream declares the value is non-null, that many bytes will be read from the stream into the output.
        /// </summary>
        public static Int32? ReadNullInt32(BinaryReader stream)
        {
            return ReadNull<Int32?>(() => stream.ReadInt32(), stream, null);
        }
        /// <summary>
        /// If the stream declares the value is non-null, that many bytes will be read from the stream into the output.
        /// </summary>
        public static Boolean? ReadNullBool(BinaryReader stream)
        {
            return ReadNull<Boolean?>(() => stream.ReadBoolean(), stream, null);
        }
        /// <summary>
        /// If the stream declares the value is non-null, that many bytes will be read from the stream into the output.
        /// </summary>
        public static String ReadNullString(BinaryReader stream)
        {
            return ReadNull<String>(() => stream.ReadString(), stream);
        }

        /// <summary>
        /// If the stream declares the value is non-null, the read function will be called.
        /// </summary>
        public static T ReadNull<T>(Func<T> read, BinaryReader stream)
            where T : class
        {
            return ReadNull(read, stream, default(T));
        }
        /// <summary>
        /// If the stream declares the value is non-null, the read function will be called.
        /// </summary>
        public static T ReadNull<T>(Func<T> read, BinaryReader stream, T @default)
        {
            // The flag must be read even when the caller expects null, otherwise the next read
            // would start one byte early.
            if (!stream.ReadBoolean())
            {
                return @default;
            }

            return read();
        }
        /// <summary>
        /// If the stream declares the value is non-null, a read object will be returned.
        /// </summary>
        public static T ReadNull<T>(BinaryReader stream)
            where T : class, IReadWrite, new()
        {
            return ReadNull(() =>
            {
                var item = new T();
                item.Read(stream);
                return item;
            }, stream);
        }
        #endregion

        #region Blocks
        /// <summary>
        /// Add bytes to the stream corresponding to the length of the block that is going to be written,
        /// and then performs the given write function.
        /// </summary>
        public static void WriteBlock(BinaryWriter stream, Action<BinaryWriter> writeFunction)
        {
            Int64 startOfLength = stream.BaseStream.Position;
            // Reserves eight bytes for the length, to be overwritten after the block is written;
            // the stream must be seekable.
            stream.Write(Int64.MaxValue);
            writeFunction(stream);
            Int64 endPosition = stream.BaseStream.Position;
            stream.BaseStream.Position = startOfLength;
            // The stored length excludes the eight-byte prefix: a block that writes 12 bytes from
            // position 100 ends at 120 and stores 120 - 100 - 8 = 12.
            stream.Write(endPosition - startOfLength - sizeof(Int64));
            // Returns to the end so later writes follow the block instead of overwriting it.
            stream.BaseStream.Position = endPosition;
        }
        /// <summary>
        /// Gets the length of the block and if shouldSkip is true, returns the skipValue and skips the block.
        /// </summary>
        public static T ReadBlock<T>(BinaryReader stream, Boolean skipBlock, Func<BinaryReader, T> blockRead, T skipValue)
        {
            // The length is always consumed, so after a skip the position is just past the block,
            // matching what WriteBlock produced.
            Int64 length = stream.ReadInt64();
            if (skipBlock)
            {
                stream.BaseStream.Position += length;
                return skipValue;
            }
            else
            {
                // When the block is read, the length is not checked against the bytes blockRead
                // consumed.
                return blockRead(stream);
            }
        }
        #endregion

        #region Collections
        /// <summary>
        /// Writes the number of elements, followed by the elements.
        /// </summary>
        public static void WriteSeq(BinaryWriter stream, IEnumerable<Int32> values)
        {
            // Materialised once so the count written matches the number of values written, even
            // for a lazy sequence.
            IReadOnlyList<Int32> buffer = values.Execute();
            stream.Write(buffer.Count);
            foreach (var value in buffer)
            {
                stream.Write(value);
            }
        }
        /// <summary>
        /// Writes the number of elements, followed by the elements.
        /// </summary>
        public static void WriteSeq(BinaryWriter stream, IEnumerable<Double> values)
        {
            IReadOnlyList<Double> buffer = values.Execute();
            stream.Write(buffer.Count);
            foreach (var value in buffer)
            {
                stream.Write(value);
            }
        }
        /// <summary>
        /// Reads the number of elements, followed by the elements.<para>Destroyes the whole collection before reading.</para>
        /// </summary>
        public static void ReadSeq(BinaryReader stream, IList<Int32> list)
        {
            // Clearing first means the list holds only the stored values; an existing list is
            // replaced, not appended to.
            list.Clear();
            Int32 count = stream.ReadInt32();
            for (Int32 i = 0; i < count; i++)
            {
                list.Add(stream.ReadInt32());
            }
        }
        /// <summary>
        /// Reads the number of elements, followed by the elements.<para>Destroyes the whole collection before reading.</para>
        /// </summary>
        public static void ReadSeq(BinaryReader stream, IList<Double> list)
        {
            list.Clear();
            Int32 count = stream.ReadInt32();
            for (Int32 i = 0; i < count; i++)
            {
                list.Add(stream.ReadDouble());
            }
        }
        #endregion

        #region Header
        /// <summary>
        /// Reads and parses a double from the stream, returns null on failre.
        /// </summary>
        public static Double? ReadHeaderVersion(BinaryReader stream)
        {
            try
            {
                // Any failure while reading the string, such as end of stream or a bad length
                // prefix, gives null instead of an exception.
                return ParseHeaderVersion(stream.ReadString());
            }
            catch (Exception) { }
            return null;
        }
        /// <summary>
        /// Parses a header string and returns the raw numeric version or null.
        /// </summary>
        public static Double? ParseHeaderVersion(String header)
        {
            try
            {
                Double value;
                // Takes the first run of digits with an optional decimal part, parsed in invariant
                // culture; for "Version 3.25 beta" this gives 3.25. No digits gives an empty
                // match, so TryParse fails and null is returned.
                if (Double.TryParse(Regex.Match(header, @"\d+(\.\d+)?").Value, NumberStyles.Any, CultureInfo.InvariantCulture, out value))
                {
                    return value;
                }
                else
                {
                    return null;
                }
            }
            catch (Exception) { }
            return null;
        }
        #endregion
    }
}

namespace IXRARIX.Core.Interfaces
{
    /// <summary>
    /// The stream helpers in the form stream.CheckVersion(...); each hands over to ReadFile.
    /// </summary>
    public static class ReadFileExtensions
    {
        public static Int32 CheckVersion(this BinaryReader stream, String className, Int32 last) => ReadFile.CheckVersion(stream, className, last);
        public static void DoubleCheckVersion(this BinaryReader stream, Int32 previousReadVersion) => ReadFile.DoubleCheckVersion(stream, previousReadVersion);
        public static void EatTheStream(this BinaryReader stream, Int32 oldVersion) => ReadFile.EatTheStream(stream, oldVersion);
        public static void WriteNull(this Double? item, BinaryWriter stream) => ReadFile.WriteNull(item, stream);
        public static void WriteNull(this Int32? item, BinaryWriter stream) => ReadFile.WriteNull(item, stream);
        public static void WriteNull(this Boolean? item, BinaryWriter stream) => ReadFile.WriteNull(item, stream);
        public static void WriteNull(this String item, BinaryWriter stream) => ReadFile.WriteNull(item, stream);
        public static Double? ReadNullDouble(this BinaryReader stream) => ReadFile.ReadNullDouble(stream);
        public static Int32? ReadNullInt32(this BinaryReader stream) => ReadFile.ReadNullInt32(stream);
        public static Boolean? ReadNullBool(this BinaryReader stream) => ReadFile.ReadNullBool(stream);
        public static String ReadNullString(this BinaryReader stream) => ReadFile.ReadNullString(stream);
        public static void WriteBlock(this BinaryWriter stream, Action<BinaryWriter> writeFunction) => ReadFile.WriteBlock(stream, writeFunction);
        public static T ReadBlock<T>(this BinaryReader stream, Boolean skipBlock, Func<BinaryReader, T> blockRead, T skipValue) => ReadFile.ReadBlock(stream, skipBlock, blockRead, skipValue);
        public static void WriteSeq(this BinaryWriter stream, IEnumerable<Int32> values) => ReadFile.WriteSeq(stream, values);
        public static void WriteSeq(this BinaryWriter stream, IEnumerable<Double> values) => ReadFile.WriteSeq(stream, values);
        public static void ReadSeq(this BinaryReader stream, IList<Int32> list) => ReadFile.ReadSeq(stream, list);
        public static void ReadSeq(this BinaryReader stream, IList<Double> list) => ReadFile.ReadSeq(stream, list);
    }
}
