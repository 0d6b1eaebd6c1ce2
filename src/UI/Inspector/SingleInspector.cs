/*
 * Inspectors over exactly one UI object. SingleInspector<T> wraps the object in a one-element
 * array that backs both the base Objects sequence and Single. ShowDialog forwards to that object
 * before the base inspector runs, and NotifyInspector runs a supplied callback whenever
 * OnObjectsModified is invoked, before the base handling.
 */
using System.Collections;
using System.Collections.Generic;

namespace IXRARIX.UI.Inspector
{
    public class SingleInspector<T>  : Inspector where T : Data.UIObject
    {
        private readonly T[] mObjects;
        public SingleInspector(T obj) : base()
        {
            mObjects = new[] { obj };
        }

        protected override IEnumerable<Data.UIObject> Objects => this.mObjects;

        public T Single => mObjects[0];

        public override void ShowDialog(string propertyName)
        {
            Single.ShowDialog(propertyName);
            base.ShowDialog(propertyName);
        }
    }

    public class SingleInspector : SingleInspector<Data.UIObject>
    {
        public SingleInspector(Data.UIObject obj) : base(obj)
        {
        }
    }

    public class NotifyInspector : SingleInspector
    {
        private readonly System.Action mOnChange;
        public NotifyInspector(Data.UIObject obj, System.Action onChange) : base(obj)
        {
            mOnChange = onChange;
        }

        public override void OnObjectsModified()
        {
            // onChange is invoked with no null check, so the constructor must receive a non-null
            // action.
            mOnChange();
            base.OnObjectsModified();
        }
    }
}
