/*
 * Models a text note with a location, a placement type, the view it shows in and an optional
 * linked structure object. While linked, the note handles that object's ChangeEvent through
 * OnReferenceNotification. ConnectedTo and PrivateProjectAssignment detach from the old object
 * before attaching the new one. Copying and setting Location move the note's own point with
 * MoveTo, while the constructors store the given point. Write stores the linked object as its ID,
 * and Read resolves it back through the project. The property setters, except IsHighlighted, call
 * CheckID before changing state.
 */
using System;
using System.IO;

using IXRARIX.Core.Geometry;
using IXRARIX.Core.Interfaces;
using IXRARIX.Core.Utility;
using IXRARIX.Data;
using IXRARIX.Data.Management;
using IXRARIX.Data.Report;
using IXRARIX.ConcreteBending.Data.Structure;

namespace IXRARIX.ConcreteBending.Data
{
    public class StickeyNote : BaseData
    {
        public enum NoteType
        {
            /// <summary>
            /// Values are stored as UInt16 in files, so existing numbers must stay fixed.
            /// </summary>
            Absolute3D = 0,
            Absolute2D = 1,
            Relative3D = 2,
            Relative2D = 3,
        }

        public enum NoteView
        {
            /// <summary>
            /// Also written as UInt16; changing a number changes how saved notes are read back.
            /// </summary>
            AllViewsNote = 0,
            ModelViewNote = 1,
            ResultViewNote = 2,
            DesignViewNote = 3,
        }

        private string mText;
        private Point3D mLocation;
        private StructureObject mConnectedObject;
        private NoteType mType;
        private NoteView mViewType;
        private bool mIsHighlighted;
        /// <summary>
        /// The default constructor leaves this false. It becomes true after the Location setter, a
        /// Read, or copying from an initialized note.
        /// </summary>
        private bool mLocationInitialized;


        public StickeyNote()
            : base("new note")
        {
            mText = "A Note";
            mLocation = new Point3D();
            mConnectedObject = null;
            mType = NoteType.Absolute2D;
            mIsHighlighted = false;
            mViewType = NoteView.AllViewsNote;
        }
        public StickeyNote(string name, string text, Point3D location, StructureObject dataObject, NoteType type, NoteView view)
            : base(name)
        {
            mText = text;
            mLocation = location;
            mConnectedObject = dataObject;
            // Subscribing lets the note react when the linked object reports changes.
            if (dataObject != null) { dataObject.ChangeEvent += OnReferenceNotification; }
            mType = type;
            mIsHighlighted = false;
            mViewType = view;
            mLocationInitialized = true;
        }
        public StickeyNote(StickeyNote note)
            : base(note)
        {
            mType = note.mType;
            mText = note.mText;
            mLocation = note.mLocation;
            mConnectedObject = note.mConnectedObject;
            if(mConnectedObject != null) { mConnectedObject.ChangeEvent += OnReferenceNotification; }
            mIsHighlighted = note.mIsHighlighted;
            mLocationInitialized = note.mLocationInitialized;
            mViewType = note.mViewType;
        }

        public override string IsValid()
        {
            // Null or empty text is rejected; whitespace-only text passes.
            if (mText == null || mText.Length < 1) { return "Invalid text"; }
            return null;
        }
        public override void PrivateProjectAssignment(IBaseData idata)
        {
            StickeyNote note = idata as StickeyNote;
            base.PrivateProjectAssignment(note);
            mType = note.mType;
            mText = note.mText;
            // Coordinates are copied into the existing point instead of sharing the source's point
            // object.
            mLocation.MoveTo(note.mLocation);
            // Without detaching first, the old linked object would keep notifying this note.
            if(mConnectedObject != null) { mConnectedObject.ChangeEvent -= OnReferenceNotification; }
            mConnectedObject = note.mConnectedObject;
            if (mConnectedObject != null) { mConnectedObject.ChangeEvent += OnReferenceNotification; }
            mIsHighlighted = note.mIsHighlighted;
            mLocationInitialized = note.mLocationInitialized;
            mViewType = note.mViewType;
        }

        public override void Write(BinaryWriter stream)
        {
            stream.Write(20170622);

            base.Write(stream);
            stream.Write(mText);
            stream.Write((UInt16)mType);
            mLocation.Write(stream);
            // -1 is written when there is no linked object.
            Int32 tempId = -1;
            if (mConnectedObject != null)
            {
                tempId = mConnectedObject.ID;
            }
            stream.Write(tempId);
            stream.Write((UInt16)mViewType);

            stream.Write(20170622);
        }

        public override void Read(BinaryReader stream, IReadReference project)
        {
            Int32 id = ReadFile.CheckVersion(stream, "StickeyNote", 20170622);

            base.Read(stream, project);
            mText = stream.ReadString();
            mType = (NoteType)stream.ReadUInt16();
            mLocation.Read(stream);
            Int32 mConId = stream.ReadInt32();
            // Only positive IDs are looked up, so -1 and 0 give no link. A lookup that returns
            // null also leaves the note unlinked.
            if (mConId > 0) {
                mConnectedObject = project.FindObjectByID<StructureObject>(mConId);
            }
            else { mConnectedObject = null; }
            if (mConnectedObject != null) { mConnectedObject.ChangeEvent += OnReferenceNotification; }
            // The view field is read only when the marker is at least 20160808. For lower markers
            // it defaults to AllViewsNote. Write always stores the view.
            if (id >= 20160808)
            {
                mViewType = (NoteView)stream.ReadUInt16();
            }
            else
            {
                mViewType = NoteView.AllViewsNote;
            }

            ReadFile.DoubleCheckVersion(stream, id);
            // Any note read from a stream counts as having a location.
            mLocationInitialized = true;
        }

        public string Text { 
            get { 
                // One trailing newline is removed and stored back on each read. "abc\n\n" returns
                // "abc\n" the first time and "abc" the next.
                if(!string.IsNullOrEmpty(mText) && mText[mText.Length-1] == '\n') { mText = mText.Remove(mText.Length - 1); }
                return mText; 
            }
            set { CheckID(); mText = value; } 
        }
        public NoteType Type { get { return mType; } set { CheckID(); mType = value; } }
        public NoteView ViewType { get { return mViewType; } set { CheckID(); mViewType = value; } }
        public IPoint3D Location
        {
            get { return mLocation; }
            // Null is ignored and leaves the initialized flag unchanged; otherwise coordinates are
            // copied in.
            set { CheckID(); if (value != null) { mLocation.MoveTo(value); mLocationInitialized = true; } }
        }
        public bool LocationHasBeenInitialized { get { return mLocationInitialized; } }
        public StructureObject ConnectedTo 
        {
            get { return mConnectedObject; }
            // The note detaches from the previous object before attaching, so only the current
            // link notifies the note.
            set { 
                CheckID();
                if(mConnectedObject != null) { mConnectedObject.ChangeEvent -= OnReferenceNotification; }
                mConnectedObject = value;
                if (mConnectedObject != null) { mConnectedObject.ChangeEvent += OnReferenceNotification; }
            }
        }
        /// <summary>
        /// Highlighting skips CheckID and is not written by Write.
        /// </summary>
        public bool IsHighlighted { get { return mIsHighlighted; } set { mIsHighlighted = value; } }
        /// <summary>
        /// Notes report themselves visible regardless of view type or highlight.
        /// </summary>
        public override bool IsGraphicsVisible { get { return true; } }
    }
}
