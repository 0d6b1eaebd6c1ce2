/*
 * Ties a load to one structure element of type T and listens to that element's ChangeEvent so its
 * changes reach this load's OnReferenceNotification. Subscribe is the single path that sets
 * mElement: it unhooks the old element, then stores and hooks the new one, and the constructors,
 * Element setter, copy and binary Read all go through it. PrivateProjectDelete unhooks without
 * clearing the element. The binary form wraps the base Load data and the element ID between two
 * 20141111 markers.
 */
using System.IO;
using System.Xml.Linq;
using IXRARIX.Core.Utility;
using IXRARIX.Core.Interfaces;
using IXRARIX.Data;
using IXRARIX.VisualAnalysis.Data.Structure;

namespace IXRARIX.VisualAnalysis.Data.Loads
{
    public abstract class Load<T> : Load
        where T : StructureObject
    {
        #region Member Variables

        private T mElement;

        #endregion Member Variables

        #region Construction

        public Load() : base("load") { mElement = default(T); }

        public Load(T element) : base("load") { Subscribe(element); }

        /// <summary>
        /// Copy constructor
        /// </summary>
        /// <param name="toCopy"> to copy </param>
        public Load(Load<T> toCopy) : base(toCopy) { Copy(toCopy); }

        /// <summary>
        /// Copy first subscribes to the copied load's element, then Subscribe moves the handler to
        /// newObj, so only newObj stays hooked.
        /// </summary>
        public Load(Load<T> toCopy, T newObj) : base(toCopy) { Copy(toCopy); Subscribe(newObj); }
        #endregion Construction

        #region Accessors/Mutators

        public T Element
        {
            get { return mElement; }
            protected set { CheckID(); Subscribe(value); }
        }

        public override BaseData DataElement { get { return Element; } }
        #endregion Accessors/Mutators

        #region Methods

        /// <summary>
        /// Private Project Assignment.
        /// </summary>
        /// <param name="idata"> Data container </param>
        public override void PrivateProjectAssignment(IBaseData idata)
        {
            Load<T> toCopy = idata as Load<T>;

            base.PrivateProjectAssignment(toCopy);
            // The base assignment copies parent and user load helper; Copy then moves the
            // subscription to the source load's element.
            Copy(toCopy);

        }

        /// <summary>
        /// This is still public so custom deletion handlers can stop recieving updates
        /// </summary>
        public override void PrivateProjectDelete()
        {
            base.PrivateProjectDelete();
            // Only the handler is removed; mElement stays set, so DataElement still returns the
            // element after deletion.
            UnSubscribe();
        }

        /// <summary>
        /// Catch the change event and pass it up the food chain
        /// </summary>
        /// <param name="sender"> originator </param>
        /// <param name="args"> the change event </param>
        protected override void OnReferenceNotification(object sender, DataChangeEventArgs args)
        {
            base.OnReferenceNotification(sender, args);
        }

        #endregion Methods

        #region Serialization

        public override void Write(BinaryWriter stream)
        {
            stream.Write(20141111);
            base.Write(stream);
            // Write needs an element assigned, since its ID is written directly.
            stream.Write(mElement.ID);
            stream.Write(20141111);
        }

        public override void Read(BinaryReader stream, IReadReference project)
        {
            // The returned version is checked again by DoubleCheckVersion against the trailing
            // marker, so fields must be read in Write's order.
            int itemVersion = ReadFile.CheckVersion(stream, "LoadOfT", 20141111);
            base.Read(stream, project);
            // Going through Subscribe hooks change events for a read load just as for a
            // constructed one.
            T element = project.ReadProjectID<T>(stream);
            Subscribe(element);
            ReadFile.DoubleCheckVersion(stream, itemVersion);
        }

        #endregion Serialization

        #region Xml

        public override void Read(XElement xData, IReadReference project)
        {
            base.Read(xData, project);
        }

        #endregion Xml

        #region Helper

        private void Copy(Load<T> toCopy)
        {
            Subscribe(toCopy.mElement);
        }

        protected void Subscribe(T element)
        {
            // Unhooking first means reassigning even the same element leaves exactly one handler
            // attached.
            UnSubscribe();

            mElement = element;

            if (mElement != null)
                mElement.ChangeEvent += OnReferenceNotification;
        }

        private void UnSubscribe()
        {
            if (mElement != null)
                mElement.ChangeEvent -= OnReferenceNotification;
        }

        #endregion Helper
    }
}
