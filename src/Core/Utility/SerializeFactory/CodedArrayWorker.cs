/*
 * Serializes the concrete type of each item as a 16-bit index into a fixed type array, followed by
 * the type's full name as readable text, and recreates an empty item of that type when reading.
 * The constructor asserts that every listed type derives from T. WriteKey and NewFromKey must
 * agree on the array order, since only the index selects the type on reading. Subclasses can
 * override the index-to-type lookup and instance creation.
 */
using System;
using System.IO;
using System.Linq;

namespace IXRARIX.Core.Utility.SerializeFactory
{
    public class CodedArrayWorker<T> : ISerializeFactoryWorker<T> where T : class
    {
        /// <summary>
        /// Position in this array is the stored key, so reordering or inserting entries changes
        /// which type existing data maps to.
        /// </summary>
        private readonly Type[] Types;

        public CodedArrayWorker(Type[] types)
        {
            Debugging.AssertObject(types, "types sent to CodedArrayWorker");
            Debugging.AssertCondition(types.Length != 0, "must be at least one type in CodedArrayWorker");

            var parentType = typeof(T);
            foreach (var type in types)
            {
                Debugging.AssertObject(type, "null type sent to CodedArrayWorker");

                var condition = parentType.IsAssignableFrom(type);
                var error = string.Format(
                    "Bad type, {0} must derive from {1} in CodedArrayWorker.", type.Name, parentType.Name);
                Debugging.AssertCondition(condition, error);
            }
            Types = types;
        }

        // interface for serializing to cds file
        public void WriteKey(BinaryWriter stream, T item)
        {
            Debugging.AssertObject(item, "item sent to CodedArrayWorker.WriteKey");
            var itemType = item.GetType();
            // Matches the exact runtime type, so an instance of an unlisted subclass gives -1 and
            // fails the assertion.
            var index = Array.IndexOf(Types, itemType);
            Debugging.AssertCondition(index >= 0, "couldn't resolve the item sent to CodedArrayWorker.WriteKey, did you add a type?");

            // The cast keeps keys to two bytes; an index above 32767 would not round-trip.
            stream.Write((short)index);     // key = integer id, size = 2 bytes (16 bit)
            stream.Write(itemType.FullName);// useless to download, here for domtxt file.
        }

        // the signature said that this should never return null, but empty item
        // instead so it gives users a chance to read everything in GetData
        public T NewFromKey(BinaryReader stream, int fileVersion)
        {
            int type = stream.ReadInt16();
            Type itemType = GetTypeFromKey(type, fileVersion);
            T item = CreateInstance(itemType);
            Debugging.AssertObject(item, "couldn't create a item of type \"T\" in CodedArrayWorker.NewFromKey");

            // Must consume the name string WriteKey wrote after the key, or later reads start
            // mid-record.
            stream.ReadString(); // date written to dom txt file is for debugging and refreshing the user.
            return item;
        }

        protected virtual T CreateInstance(Type type)
        {
            var newItem = Activator.CreateInstance(type) as T;
            return newItem;
        }

        protected virtual Type GetTypeFromKey(int key, int fileVersion)
        {
            Debugging.AssertCondition( key >= 0 && key < Types.Length, "index out of range in CodedArrayWorker.GetTypeFromKey");
            return Types[key];
        }

        /// <summary>
        /// Reports whether the array lists exactly the non-abstract types ReflectionUtility finds
        /// for T: the counts must match and each found type must appear in the array.
        /// </summary>
        protected bool DoubleCheckTypeArray()
        {
            var valid = false;

            var arrayTypes = ReflectionUtility<T>.DerivedTypes().Where(type => !type.IsAbstract);
            if (arrayTypes.Count() == Types.Length)
            {
                valid = true;
                foreach (var arrayType in arrayTypes )
                {
                    if (!Types.Contains(arrayType))
                    {
                        valid = false;
                        break;
                    }
                }
            }

            return valid;
        }
    }
}
