/*
 * Writes a key for an object and builds a new object from a stored key and file version; under the
 * enabled nullable context, the result may be null.
 */
using System.IO;
using IXRARIX.Core.Interfaces;
#nullable enable

namespace IXRARIX.Core.Utility.SerializeFactory
{
    public interface ISerializeFactoryWorker<T> where T : class
    {
        void WriteKey(BinaryWriter stream, T shape);
        T? NewFromKey(BinaryReader stream, int fileVersion);
    }
}
