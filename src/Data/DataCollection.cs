/*
 * Holds an ordered list of data items, which may repeat, and stays subscribed to each item's
 * ChangeEvent for as long as the item is in the list. Add, AddRange, Remove, Clear and Read all
 * pair each list change with subscribing or unsubscribing. OnReferenceNotification turns item
 * events into the collection's own notifications and drops an item that reports NeedsDelete. The
 * collection is itself BaseData and is written as a version tag, its base data, a count, each
 * item, and the tag again, so Read must consume the fields in exactly that order.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;

using IXRARIX.Core.Interfaces;
using IXRARIX.Core.Utility;

namespace IXRARIX.Data
{
    /// <summary>
    /// Base Collection class for a complete collection of IBaseData data.
    /// </summary>
    /// <typeparam name="T">The type of IBaseData that is being collected.</typeparam>
    /// <remarks>This class just manages data. It does not manage IDs so it does not inherit ManagingCollection. 
    /// Because it doesn't manage IDs it can accept duplicate items on the Add method.</remarks>
    public partial class DataCollection<T> : BaseData, IReadOnlyList<T> where T : BaseData, new()
    {
        /// <summary>
        /// Backing list; every entry is expected to have OnReferenceNotification attached to its
        /// ChangeEvent, so change it only through the methods below.
        /// </summary>
        readonly List<T> mData;

        public DataCollection()
            : base("DataCollection")
        {
            mData = new List<T>();
        }

        public DataCollection(IEnumerable<T> items)
            : this()
        {
            // Goes through Add so each item gets its event handler; a null items sequence throws
            // when foreach enumerates it.
            AddRange(items);
        }

        public override string IsValid()
        {
            // Returns the first item's error in list order and stops there; an empty collection,
            // or one whose items all return null, is valid.
            foreach (T item in mData)
            {
                Debugging.AssertObject(item, "items shouldn't be null in DataCollection");
                string error = item.IsValid();
                if (error != null)
                    return error;
            }
            return null;
        }

        public override void PrivateProjectAssignment(IBaseData idata)
        {
            DataCollection<T> sourceCollection = idata as DataCollection<T>;
            base.PrivateProjectAssignment(sourceCollection);
            // Clear detaches from the current items first, then the source's items are added by
            // reference, so this collection subscribes to the same item objects the source holds.
            Clear();
            foreach (T sourceInternalData in sourceCollection.mData)
                Add(sourceInternalData);
        }

        /// <summary>
        /// Set by OnReferenceNotification: true only when the latest notification removed an item,
        /// and reset to false at the start of every notification.
        /// </summary>
        bool lastWasRemove;
        public bool LastWasRemove
        {
            get { return lastWasRemove; }
            private set { lastWasRemove = value; }
        }
        protected override void OnReferenceNotification(object sender, DataChangeEventArgs args)
        {
            LastWasRemove = false;
            switch (args.State)
            {
                case DataState.Unchanged:
                    NotifyUnchanged(args);
                    break;
                case DataState.Modified:
                    NotifyModify(args);
                    break;
                case DataState.NeedsDelete:
                    T changedObject = sender as T;
                    // Only the first occurrence of sender is removed and one handler subscription
                    // dropped; if sender isn't a T or isn't in the list, the collection reports
                    // Unchanged instead of Modified.
                    if(changedObject != null && mData.Remove(changedObject)) {
                        changedObject.ChangeEvent -= OnReferenceNotification;
                        LastWasRemove = true;
                        NotifyModify(args);
                    }
                    else
                        NotifyUnchanged(args);
                    break;
                case DataState.Invalid:
                    NotifyInvalid(args);
                    break;
                default:
                    // Any other state trips a debugging check.
                    Debugging.CheckCondition(false);
                    break;
            }
        }

        #region Collection Methods

        public int Count
        {
            get
            {
                return mData.Count;
            }
        }

        public void Add(T dataItem)
        {
            Debugging.AssertObject(dataItem, "dataItem sent to DataCollection.Add");
            // Adding the same item twice stores it twice and subscribes the handler twice; each
            // Remove undoes one of each.
            dataItem.ChangeEvent += OnReferenceNotification;
            mData.Add(dataItem);
        }

        internal void AddRange(IEnumerable<T> items)
        {
            foreach (var item in items)
            {
                Add(item);
            }
        }

        public bool Remove(T dataItem)
        {
            Debugging.AssertObject(dataItem, "dataItem sent to DataCollection.Remove");
            // Unsubscribes even when the item isn't in the list; the returned bool reports only
            // whether the list held it.
            dataItem.ChangeEvent -= OnReferenceNotification;
            return mData.Remove(dataItem);
        }

        public void Clear()
        {
            // Detaches from every item before emptying, so the removed items no longer raise
            // notifications here.
            foreach (T item in mData)
                item.ChangeEvent -= OnReferenceNotification;
            mData.Clear();
        }

        public T this[int index]
        {
            get { return mData[index]; }
        }
        
        #endregion Collection Methods

        /// <summary>Write this data to a stream.</summary>
        /// <param name="stream">The stream to write to.</param>
        public override void Write(BinaryWriter stream)
        {
            stream.Write(20141006); // Version
            base.Write(stream);
            // Count precedes the items so Read knows how many to construct.
            stream.Write(mData.Count);
            foreach (T dataItem in mData)
                dataItem.Write(stream);
            stream.Write(20141006); // Check
        }

        /// <summary>
        /// Restores this class from data contained in a stream.
        /// </summary>
        /// <param name="stream"></param>
        public override void Read(BinaryReader stream, IReadReference project)
        {            
            int version = ReadFile.CheckVersion(stream, "DataCollection of T", 20141006);
            base.Read(stream, project);
            // Clear detaches from any current items before the stream's items replace them.
            Clear();
            int count = stream.ReadInt32();
            for (int i = 0; i < count; ++i)
            {
                // Each item is built with the parameterless constructor, read, subscribed, and
                // registered with the project through SetObject, mirroring what Add does.
                T item = new T();
                item.Read(stream, project);
                item.ChangeEvent += OnReferenceNotification;
                mData.Add(item);
                project.SetObject(item);
            }
            // The trailing check value must match the version read at the start, which catches a
            // stream read out of step.
            ReadFile.DoubleCheckVersion(stream, version);
        }
               
        public IEnumerator<T> GetEnumerator()
        {
            return mData.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
