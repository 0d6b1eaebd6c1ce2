/*
 * Holds an ordered list of data items and is itself a BaseData, so a collection can be validated,
 * copied and serialized like a single object. While an item is held, the collection listens to
 * that item's ChangeEvent. Add, AddRange and Read subscribe, and Remove and Clear unsubscribe.
 * Item notifications are forwarded as the collection's own. A NeedsDelete notice removes the
 * sender and reports the collection as modified. Write and Read store the base data, then the
 * count, then each item, between two version markers.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using IXRARIX.Core.Interfaces;
using IXRARIX.Core.Utility;
using IXRARIX.Data;

namespace IXRARIX.ConcreteBending.Data
{
    public partial class DataCollection<T> : BaseData, IReadOnlyList<T> where T : BaseData, new()
    {
        /// <summary>
        /// Every item in this list should be subscribed through OnReferenceNotification, so direct
        /// changes to the list must keep the subscriptions in step.
        /// </summary>
        private List<T> mData;


        public DataCollection()
            : base(typeof(T).Name + " collection")
        {
            mData = new List<T>();
        }

        public DataCollection(IEnumerable<T> items)
            : this()
        {
            AddRange(items);
        }

        public override string IsValid()
        {
            foreach (var item in mData)
            {
                // Returns the first item error in list order; an empty collection is valid.
                Debugging.AssertObject(item, "items shouldn't be null in DataCollection");

                string err = item.IsValid();
                if (err != null)
                    return err;
            }

            return null;
        }

        public override void PrivateProjectAssignment(IBaseData idata)
        {
            var dataCollection = idata as DataCollection<T>;
            base.PrivateProjectAssignment(dataCollection);
            // Clear comes first so the old items stop notifying this collection. The source's item
            // objects themselves are then added and subscribed, not copies.
            Clear();
            foreach (var item in dataCollection.mData)
            {
                Add(item);
            }
        }

        public bool LastWasRemove { get; private set; }

        protected override void OnReferenceNotification(Object sender, DataChangeEventArgs args)
        {
            // The flag is reset on each notification, so it is true only right after this
            // collection removed a member.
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
                    var dataSender = sender as T;
                    // A sender that is not a T, or is no longer in the list, is reported as
                    // Unchanged instead of Modified.
                    if (dataSender != null && mData.Remove(dataSender))
                    {
                        // The collection unsubscribes so the removed item no longer reaches this
                        // collection.
                        dataSender.ChangeEvent -= OnReferenceNotification;
                        LastWasRemove = true;
                        NotifyModify(args);
                    }
                    else
                    {
                        NotifyUnchanged(args);
                    }
                    break;

                case DataState.Invalid:
                    NotifyInvalid(args);
                    break;

                default:
                    // Unknown states fail the debug check and nothing is forwarded.
                    Debugging.CheckCondition(false);
                    break;
            }
        }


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
            // Adding the same item twice subscribes it twice. Each Remove call then unsubscribes
            // once and removes one occurrence.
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
            dataItem.ChangeEvent -= OnReferenceNotification;
            return mData.Remove(dataItem);
        }

        public void Clear()
        {
            foreach (var item in mData)
            {
                item.ChangeEvent -= OnReferenceNotification;
            }

            mData.Clear();
        }

        public T this[int index]
        {
            get { return mData[index]; }
        }

        public override void Write(BinaryWriter stream)
        {
            // The same marker is written at both ends. Read checks the first with CheckVersion and
            // the last with DoubleCheckVersion.
            stream.Write(20170622);

            base.Write(stream);

            stream.Write(mData.Count);
            foreach (var item in mData)
            {
                item.Write(stream);
            }

            stream.Write(20170622);
        }

        public override void Read(BinaryReader stream, IReadReference project)
        {
            Int32 id = ReadFile.CheckVersion(stream, "DataCollection of T", 20170622);

            base.Read(stream, project);

            // Old items are unsubscribed before the stream's items replace them.
            Clear();
            Int32 count = stream.ReadInt32();
            for (Int32 i = 0; i < count; ++i)
            {
                T newItem = new T();
                newItem.Read(stream, project);
                // Read items are subscribed directly here instead of through Add, and each one is
                // handed to project.SetObject after being read.
                newItem.ChangeEvent += OnReferenceNotification;
                mData.Add(newItem);
                project.SetObject(newItem);
            }

            ReadFile.DoubleCheckVersion(stream, id);
        }


        public IEnumerator<T> GetEnumerator() { return mData.GetEnumerator(); }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
