/*
 * Detects and strips an embedded preview image at the start of a file stream. The expected layout
 * is the key's bytes, an Int32 byte count, a three-character format, then that many image bytes.
 * GetImageInformation parses this header from position 0. ScrapeOffFileImage then copies the
 * remaining bytes into a MemoryStream and hands the caller a new reader over them, so later reads
 * start at the real file content.
 */
using System;
using System.IO;

namespace IXRARIX.Data.UI
{
    public static class FileImageSupport
    {
        /// <summary>
        /// Matched byte for byte against the start of the stream, with each character cast to a
        /// byte.
        /// </summary>
        public static readonly string imageFileKey = "IXRARIXImage";
        public static readonly string imageFileType = "PNG";
        public static readonly int pixelSize = 150;

        /// <summary>
        /// Checks for an image at the start of an RC file and removes it.
        /// </summary>
        public static bool ScrapeOffFileImage(ref BinaryReader s)
        {
            string imageFormat;
            byte[] bits;
            // Restored if no image header is found, so the caller's reader is left where it was.
            long startingPos = s.BaseStream.Position;
            if (GetImageInformation(s, out imageFormat, out bits))
            {
                // If nothing follows the image, the original reader is kept, positioned at its
                // end, and true is still returned.
                long bytesLeft = s.BaseStream.Length - s.BaseStream.Position;
                if (bytesLeft > 0)
                {
                    byte[] remainData = new byte[bytesLeft];
                    remainData = s.ReadBytes((int)bytesLeft);
                    // Closing the reader closes its underlying stream as well; that is why the
                    // caller's reader is replaced through the ref parameter.
                    s.Close();

                    MemoryStream newStream = new MemoryStream();
                    newStream.Write(remainData, 0, (int)bytesLeft);
                    s = new BinaryReader(newStream);
                    s.BaseStream.Position = 0;
                }
                return true;
            }
            else
            {
                s.BaseStream.Position = startingPos;
                return false;
            }
        }

        public static bool GetImageInformation(BinaryReader stream, out string imageFormat, out byte[] imageBytes)
        {
            imageFormat = "Bad";
            imageBytes = null;

            // Seeks to 0 whatever the current position is, so a header is only recognized at the
            // very start of the stream.
            stream.BaseStream.Position = 0;
            int keyLength = imageFileKey.Length;
            byte[] fileHeader = new byte[keyLength];
            fileHeader = stream.ReadBytes(keyLength);
            for (int i = 0; i < keyLength; i++)
            {
                if (fileHeader[i] != (byte)imageFileKey[i])
                {
                    stream.BaseStream.Position = 0;
                    return false;
                }
            }

            int numBytes = stream.ReadInt32();
            // Only counts from 1 to 999999 are accepted; on this path the position is not reset
            // here and is left after the count.
            if (numBytes <= 0 || numBytes >= 1000000)
                return false;

            char[] charType = new char[3];
            // Reads three characters using the reader's text encoding.
            stream.Read(charType, 0, 3);

            //don't handle these yet
            imageFormat = new string(charType);
            // The format comparison ignores case, and only PNG is accepted.
            if (imageFormat.ToUpper() != "PNG")
                return false;

            imageBytes = new byte[numBytes];
            stream.Read(imageBytes, 0, numBytes);
            return true;
        }

        /// <summary>
        /// Does not restore the stream position, which is left wherever GetImageInformation
        /// stopped.
        /// </summary>
        public static bool HasAFileImage(BinaryReader stream)
        {
            long imagePos = stream.BaseStream.Position;
            string imageFormat;
            byte[] data;
            // read the image there
            return GetImageInformation(stream, out imageFormat, out data);
        }
    }
}
