/*
 * Binary persistence pair and the lookup service used while reading. Objects that implement IID
 * can be found by ID or listed by type, read from a stored project ID, or registered with
 * SetObject. Warnings are collected through SetWarning.
 */
using System.Collections.Generic;
using System.IO;

namespace IXRARIX.Core.Interfaces
{
    public interface IReadWrite
    {
        void Write(BinaryWriter stream);
        void Read(BinaryReader stream);
    }

    public interface IReadReference
    {
        T FindObjectByID<T>(int objectID) where T : class, IID;
        T ReadProjectID<T>(BinaryReader stream) where T : class, IID;
        IEnumerable<T> ObjectsByType<T>() where T : class, IID;

        void SetObject(IID obj);
        void SetWarning(string msg);
    }
}
