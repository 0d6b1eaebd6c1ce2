/*
 * Keeps the state shared while a project is read: objects registered by ID as they are loaded,
 * materials keyed by path, and the error and warning messages raised along the way. Readers call
 * SetObject once an object's ID is known and later resolve references through FindObjectByID or
 * ReadProjectID. An object must therefore be registered before anything that refers to it is
 * resolved.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

using IXRARIX.Core.Interfaces;
using IXRARIX.Core.Utility;
using IXRARIX.Data;
using IXRARIX.Data.Materials;

namespace IXRARIX.VisualAnalysis.Data
{
    public class VAReadReference : IReadReference
    {
        private readonly List<string> mErrorMessages;
        private readonly List<string> mWarningMessages;

        private readonly Dictionary<int, IID> mObjects; // project relevant *new* objects (ones that are read (in that order)
        private readonly Dictionary<string, Material> mMaterials;

        public VAReadReference()
        {
            mErrorMessages = new List<string>();
            mWarningMessages = new List<string>();

            mObjects = new Dictionary<int, IID>();
            mMaterials = new Dictionary<string, Material>();
        }
        /// <summary>
        /// Takes over the given maps, while the chained constructor supplies fresh, empty message
        /// lists.
        /// </summary>
        private VAReadReference(Dictionary<int, IID> objects, Dictionary<string, Material> materials) : this()
        {
            mObjects = objects;
            mMaterials = materials;
        }

        /// <summary>
        /// Throws KeyNotFoundException for an unregistered ID and InvalidCastException when the
        /// stored object is not a T.
        /// </summary>
        public T FindObjectByID<T>(int objectID) where T : class, IID
        {
            return (T)mObjects[objectID];
        }

        /// <summary>
        /// Matches the exact runtime type, so subclasses of T are left out.
        /// </summary>
        public IEnumerable<T> ObjectsByType<T>() where T : class, IID
        {
            List<T> retval = new List<T>();
            foreach (IID i in mObjects.Values)
            {
                if (i.GetType() == typeof(T))
                {
                    retval.Add((T)i);
                }
            }
            return retval;
        }

        /// <summary>
        /// Reads a 32-bit ID from the stream and resolves it through FindObjectByID.
        /// </summary>
        public T ReadProjectID<T>(System.IO.BinaryReader stream) where T : class, IID
        {
            int objectID = stream.ReadInt32();
            return FindObjectByID<T>(objectID);
        }

        public IEnumerable<BaseData> GetObjectsByType(Type t)
        {
            List<BaseData> retval = new List<BaseData>();
            foreach (BaseData i in mObjects.Values)
            {
                if (i.GetType() == t)
                {
                    retval.Add(i);
                }
            }
            return retval;
        }

        /// <summary>
        /// Registering the same instance twice is ignored; a different object with an ID already
        /// taken throws.
        /// </summary>
        public void SetObject(IID obj)
        {
            if (mObjects.ContainsKey(obj.ID))
            {
                IID orig = mObjects[obj.ID];
                if (ReferenceEquals(orig, obj))
                    return;

                throw new IXRARIXException(
                    $"Set object failed: id = {obj.ID} new type = {obj.GetType()} existing type = {orig.GetType()}");
            }
            mObjects.Add(obj.ID, obj);
        }

        /// <summary>
        /// Returns a new reference built from both object maps and both material maps; messages
        /// from either side are not carried into it.
        /// </summary>
        public VAReadReference Add(VAReadReference toAdd)
        {
            return new VAReadReference(mObjects.Append(toAdd.mObjects), mMaterials.Append(toAdd.mMaterials));
        }

        public void SetError(string errorMsg)
        {
            mErrorMessages.Add(errorMsg);
        }

        public string FirstError
        {
            get
            {
                return mErrorMessages.Count > 0 ? mErrorMessages[0] : null;
            }
        }

        /// <summary>
        /// Exact duplicates are ignored, so each distinct warning is kept once, in arrival order.
        /// </summary>
        public void SetWarning(string msg)
        {
            //don't add booger if it's a dupe.
            if (mWarningMessages.Any(s => s == msg))
            {
                return;
            }
            mWarningMessages.Add(msg);
        }

        public string FirstWarning
        {
            get
            {
                return mWarningMessages.Count > 0 ? mWarningMessages[0] : null;
            }
        }

        /// <summary>
        /// Each warning is followed by a newline; null when there are none.
        /// </summary>
        public string AllWarnings
        {
            get
            {
                if (mWarningMessages.Count > 0)
                {
                    string retval = "";
                    foreach (string s in mWarningMessages)
                    {
                        retval += s + "\n";
                    }
                    return retval;
                }
                return null;
            }
        }

        public Material GetMaterial(string path)
        {
            return mMaterials.TryGetExpression(path);
        }

        /// <summary>
        /// Dictionary.Add throws for a path already present; the failure is logged and rethrown.
        /// </summary>
        public void SetMaterial(Material material)
        {
            try
            {
                mMaterials.Add(material.Path, material);
            }
            catch (Exception e)
            {
                Log.Error("SetMaterial: " + material.Path + ". " + e.Message);
                throw e;
            }
        }
    }
}
