/*
 * Keeps a registry of objects keyed by integer ID while a model is read, so that references stored
 * in a binary stream as 4-byte IDs can be turned back into objects. Objects must be registered
 * with SetObject before any ID that refers to them is resolved. The registry also collects error
 * and warning messages and holds the SlabReinforcement read with the model.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using IXRARIX.ConcreteBending.Data.Structure;
using IXRARIX.Core.Interfaces;
using IXRARIX.Data;
using IXRARIX.Core.Utility;

namespace IXRARIX.ConcreteBending.Data
{
    public class ReadReference : IReadReference
    {
        private readonly List<string> mErrorMessages;
        private readonly List<string> mWarningMessages;
        /// <summary>
        /// Objects keyed by their own ID; a key is never stored twice.
        /// </summary>
        private readonly Dictionary<int, IID> mObjects;
        private SlabReinforcement mSlabReinforcement;


        public ReadReference()
        {
            mErrorMessages = new List<string>();
            mWarningMessages = new List<string>();
            mObjects = new Dictionary<int, IID>();
        }

        /// <summary>
        /// Calls the public constructor first so the message lists exist, then swaps in the merged
        /// dictionary.
        /// </summary>
        private ReadReference(Dictionary<int, IID> objects)
            : this()
        {
            mObjects = objects;
        }

        /// <summary>
        /// Throws KeyNotFoundException when the ID is not registered and InvalidCastException when
        /// the object is not a T.
        /// </summary>
        public T FindObjectByID<T>(int objectID) where T : class, IID
        {
            return (T)mObjects[objectID];
        }

        /// <summary>
        /// Matches the exact runtime type only, so objects of classes derived from T are left out.
        /// </summary>
        public IEnumerable<T> ObjectsByType<T>() where T : class, IID
        {
            var objects = new List<T>();
            foreach (var obj in mObjects.Values)
                if (obj.GetType() == typeof(T))
                    objects.Add((T)obj);
            return objects;
        }

        /// <summary>
        /// Consumes one Int32 from the stream, advancing it by 4 bytes, then resolves it through
        /// FindObjectByID.
        /// </summary>
        public T ReadProjectID<T>(BinaryReader stream)
            where T : class, IID
        {
            var id = stream.ReadInt32();
            return FindObjectByID<T>(id);
        }

        /// <summary>
        /// Uses the same exact-type match as ObjectsByType, with each stored object cast to
        /// BaseData as it is visited.
        /// </summary>
        public IEnumerable<BaseData> GetObjectsByType(Type t)
        {
            var objects = new List<BaseData>();
            foreach (BaseData obj in mObjects.Values)
                if (obj.GetType() == t)
                    objects.Add(obj);
            return objects;
        }

        /// <summary>
        /// Registering the same instance under its ID again is ignored, but a different object with
        /// an ID already present makes Dictionary.Add throw ArgumentException.
        /// </summary>
        public void SetObject(IID obj)
        {
            if (mObjects.ContainsKey(obj.ID) && mObjects[obj.ID] == obj)
                return;
            mObjects.Add(obj.ID, obj);
        }

        /// <summary>
        /// Builds a new registry and leaves both inputs unchanged; an ID present in both throws
        /// from ToDictionary, even when it maps to the same object, and messages and
        /// SlabReinforcement are not carried over.
        /// </summary>
        public ReadReference Add(ReadReference toAdd)
        {
            return new ReadReference
                (
                    new[] { mObjects, toAdd.mObjects }.Enumerate()
                        .SelectMany(dict => dict)
                        .ToDictionary(p => p.Key, p => p.Value)
                );
        }


        public SlabReinforcement SlabReinforcement
        {
            get
            {
                return mSlabReinforcement;
            }
            set
            {
                mSlabReinforcement = value;
            }
        }
        public void SetError(string errorMsg)
        {
            mErrorMessages.Add(errorMsg);
        }

        /// <summary>
        /// Null when no error has been recorded; only the earliest error is exposed.
        /// </summary>
        public string FirstError
        {
            get
            {
                if (mErrorMessages.Count > 0)
                    return mErrorMessages[0];
                return null;
            }
        }

        public void SetWarning(string msg)
        {
            mWarningMessages.Add(msg);
        }

        /// <summary>
        /// Null when no warning has been recorded; later warnings stay stored but are not exposed
        /// here.
        /// </summary>
        public string FirstWarning
        {
            get
            {
                if (mWarningMessages.Count > 0)
                    return mWarningMessages[0];
                return null;
            }
        }
    }
}
