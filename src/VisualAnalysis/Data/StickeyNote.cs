/*
 * Represents a text note placed at a point and optionally attached to a structure object, whose
 * ChangeEvent the note subscribes to while attached. The constructors, PrivateProjectAssignment,
 * the ConnectedTo setter and Read keep that subscription in step with mConnectedObject, and the
 * setter and assignment unsubscribe the old object before subscribing the new one. In streams the
 * attached object is stored by its ID, with -1 for none, and Read resolves it through the project.
 * A note built by default or from a screen point starts with its location not initialized until
 * Location is set or the note is read.
 */
using System;
using System.Drawing;
using System.IO;

using IXRARIX.VisualAnalysis.Data.Structure;
using IXRARIX.Data;
using IXRARIX.Core.Geometry;
using IXRARIX.Core.Interfaces;

namespace IXRARIX.VisualAnalysis.Data
{
    public class StickeyNote : BaseData
    {
        #region Fields

        string mText;
        IPoint3D mLocation;
        StructureObject mConnectedObject;
        NoteType mType;
        NoteView mViewType;
        bool mIsHighlighted;
        /// <summary>
        /// False after the default and screen-point constructors; set true by the other
        /// constructors, the Location setter and Read.
        /// </summary>
        bool mLocationInitialized;

        #endregion

        #region Constructors

        public StickeyNote()
            : base("new note")
        {
            mText = "A Note";
            // The default note is 2D, visible in all views, unattached, at a new Point3D, and
            // leaves mLocationInitialized false.
            mLocation = new Point3D();
            mConnectedObject = null;
            mType = NoteType.Absolute2D;
            mIsHighlighted = false;
            mViewType = NoteView.AllViewsNote;
        }

        public StickeyNote(string name, string text, IPoint3D location, StructureObject dataObject, NoteType type, NoteView view)
            : base(name)
        {
            mText = text;
            mLocation = location;
            mConnectedObject = dataObject;
            if (dataObject != null)
                dataObject.ChangeEvent += OnReferenceNotification;
            mType = type;
            mViewType = view;
            mIsHighlighted = false;
            mLocationInitialized = true;
        }

        public StickeyNote(string name, string text, Point screenLocation, StructureObject dataObject, NoteType type, NoteView view)
            : base(name)
        {
            mText = text;
            // Screen X and Y become the point's coordinates; the flag below stays false until a
            // real location is assigned.
            mLocation = new Point3D(screenLocation.X, screenLocation.Y);
            mConnectedObject = dataObject;
            if (dataObject != null)
                dataObject.ChangeEvent += OnReferenceNotification;
            mType = type;
            mViewType = view;
            mIsHighlighted = false;
            mLocationInitialized = false;
        }

        public StickeyNote(StickeyNote note)
            : base(note)
        {
            mType = note.mType;
            mText = note.mText;
            // The location object is shared with the source note; the connected object is shared
            // too and gets a second subscription, one for each note.
            mLocation = note.mLocation;
            mConnectedObject = note.mConnectedObject;
            if (mConnectedObject != null)
                mConnectedObject.ChangeEvent += OnReferenceNotification;
            mIsHighlighted = note.mIsHighlighted;
            mViewType = note.mViewType;
            mLocationInitialized = note.mLocationInitialized;
        }

        #endregion Constructors

        public override string IsValid()
        {
            if (mText == null || mText.Length < 1)
                return "Invalid text";
            return null;
        }

        public override void PrivateProjectAssignment(IBaseData idata)
        {
            StickeyNote sourceNote = idata as StickeyNote;
            base.PrivateProjectAssignment(sourceNote);
            mType = sourceNote.mType;
            mText = sourceNote.mText;
            mLocation = sourceNote.mLocation;
            // Detaches from the current object before taking the source's, so reassignment leaves
            // no stale or duplicate subscription.
            if (mConnectedObject != null)
                mConnectedObject.ChangeEvent -= OnReferenceNotification;
            mConnectedObject = sourceNote.mConnectedObject;
            if (mConnectedObject != null)
                mConnectedObject.ChangeEvent += OnReferenceNotification;
            mIsHighlighted = sourceNote.mIsHighlighted;
            mLocationInitialized = sourceNote.mLocationInitialized;           
            mViewType = sourceNote.mViewType;
        }

        #region Write
        /// <summary>Write this data to a stream.</summary>
        /// <param name="stream">The stream to write to.</param>
        public override void Write(BinaryWriter stream)
        {
            stream.Write(20160627);     // Version
            base.Write(stream);
            stream.Write(mText);
            stream.Write((ushort)mType);
            stream.Write(mLocation.X);
            stream.Write(mLocation.Y);
            stream.Write(mLocation.Z);
            // The attached object is stored as its ID, or -1 when there is none.
            int index = -1;
            if (mConnectedObject != null)
                index = mConnectedObject.ID;
            stream.Write(index);
            stream.Write((ushort)mViewType);
            stream.Write(20160627);     // Check
        }
        #endregion

        #region Read
        /// <summary>
        /// Restores this class from data contained in a stream.
        /// </summary>
        /// <param name="stream"></param>
        public override void Read(BinaryReader stream, Core.Interfaces.IReadReference project)
        {
            int version = ReadFile.CheckVersion(stream, "StickeyNote", 20160627);
            base.Read(stream, project);
            mText = stream.ReadString();
            mType = (NoteType)stream.ReadUInt16();
            double x = stream.ReadDouble();
            double y = stream.ReadDouble();
            double z = stream.ReadDouble();
            mLocation = new Point3D(x, y, z);
            int id = stream.ReadInt32();
            // Only positive IDs are looked up, so -1 and 0 mean unattached; a lookup that throws
            // also leaves the note unattached.
            if (id > 0)
            {
                try
                {
                    mConnectedObject = project.FindObjectByID<StructureObject>(id);
                }
                catch // given id not found in project
                {
                    mConnectedObject = null;
                    id = 0;
                }
            }
            else
                mConnectedObject = null;
            // Subscribes to the resolved object just as the constructors do.
            if (mConnectedObject != null)
                mConnectedObject.ChangeEvent += OnReferenceNotification;
            // Streams older than the current version have no view type and default to all views.
            if (version >= 20160627)
                mViewType = (NoteView)stream.ReadUInt16();
            else
                mViewType = NoteView.AllViewsNote;
            ReadFile.DoubleCheckVersion(stream, version);
            // Every note read from a stream counts as having a real location.
            mLocationInitialized = true;
        }
        #endregion Read

        #region Public Members

        public string Text
        {
            get
            {
                // The getter removes one trailing newline and stores the trimmed text, so
                // "abc\n\n" returns "abc\n" on the first read and "abc" on the next.
                if (!string.IsNullOrEmpty(mText) && mText[mText.Length - 1] == '\n')
                    mText = mText.Remove(mText.Length - 1);
                return mText;
            }
            set { CheckID(); mText = value; }
        }

        public NoteType Type
        {
            get { return mType; }
            set { CheckID(); mType = value; }
        }

        public NoteView ViewType
        {
            get { return mViewType; }
            set { CheckID(); mViewType = value; }
        }

        public IPoint3D Location
        {
            get { return mLocation; }
            set
            {
                CheckID();
                // A null value is ignored; a non-null one also marks the location as initialized.
                if (value != null)
                {
                    mLocation = value;
                    mLocationInitialized = true;
                }
            }
        }

        public bool LocationHasBeenInitialized
        {
            get { return mLocationInitialized; }
        }

        public StructureObject ConnectedTo
        {
            get { return mConnectedObject; }
            set
            {
                CheckID();
                // Moves the subscription from the old object to the new one; assigning null
                // detaches the note.
                if (mConnectedObject != null)
                    mConnectedObject.ChangeEvent -= OnReferenceNotification;
                mConnectedObject = value;
                if (mConnectedObject != null)
                    mConnectedObject.ChangeEvent += OnReferenceNotification;
            }
        }

        public bool IsHighlighted
        {
            get { return mIsHighlighted; }
            set { mIsHighlighted = value; }
        }

        public override bool IsGraphicsVisible
        {
            // Notes report themselves visible in graphics regardless of their state.
            get { return true; }
        }

        #endregion Public Members

        #region Nested Types

        /// <summary>
        /// Both enums are written as ushort casts of their values, so reordering members changes
        /// what stored notes read back as.
        /// </summary>
        public enum NoteType
        {
            Absolute3D,
            Absolute2D,
            Relative3D,
            Relative2D
        }

        public enum NoteView
        {
            AllViewsNote,
            ModelViewNote,
            ResultViewNote,
            DesignViewNote
        }

        #endregion
    }
}
