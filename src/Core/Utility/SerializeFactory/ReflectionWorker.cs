/*
 * Writes each item's full runtime type name as its key and, on reading, resolves that name within
 * the assembly that defines T, then creates an empty instance through the parameterless
 * constructor. Only types from T's assembly can be read back.
 */
using System;
using System.IO;
using System.Reflection;

namespace IXRARIX.Core.Utility.SerializeFactory
{
    public class ReflectionWorker<T> : ISerializeFactoryWorker<T> where T : class
    {
        // interface for serializing to cds file
        public void WriteKey(BinaryWriter stream, T item)
        {
            string typeName = item.GetType().FullName;
            stream.Write(typeName);
        }

        // NewFromKey returns an empty item to give users a chance to consume 
        // everything in GetData
        public T NewFromKey(BinaryReader stream, int fileVersion)
        {
            string typeName = stream.ReadString();
            Type type = GetTypeFromTypeName(typeName, fileVersion);
            return CreateEmptyItem(type);
        }

        protected virtual Type GetTypeFromTypeName(string typeName, int versionNumber)
        {
            Type type = SafeGetType(typeName);
            Debugging.AssertObject(type, "couldn't resolve a type from the serialized type name" );
            return type;
        }

        private T CreateEmptyItem(Type type)
        {
            var newItem = Activator.CreateInstance(type) as T;
            return newItem;
        }

        private Type SafeGetType(string typeName)
        {
            var assembly = Assembly.GetAssembly(typeof(T));
            Type type = null;
            // Assembly.GetType returns null for an unknown name, and any exception is swallowed,
            // so both cases reach the assertion in GetTypeFromTypeName as null.
            try
            {
                type = assembly.GetType(typeName);
            }
            catch (Exception )
            {
            }
            return type;
        }
    }
}
