/*
 * Holds a piece of text placed at a 3D point, together with the font used to draw it and an
 * adorner character. New instances take the class-wide default font, which
 * SetDefaultAnnotationFont can replace for instances created later. Mutators call CheckID before
 * changing state, and every font edit replaces the font object rather than altering it. Write and
 * Read handle the same fields in the same order between matching version markers, so the two must
 * change together.
 */
using System;
using System.IO;
using IXRARIX.Core.Geometry;
using IXRARIX.Core.Interfaces;
using IXRARIX.Core.Utility;

namespace IXRARIX.Data.Annotations
{
	/// <summary>Represents text associated with a project.</summary>
	public class TextAnnotation: BaseData
	{
		#region Fields
		/// <summary>
		/// Constructors copy the caller's point, so later changes to that point don't move the
		/// text. TextLocation, however, hands out this instance itself.
		/// </summary>
		private Point3D mLocation;
		private string mText;
		/// <summary>
		/// Always replaced on a font change, never modified in place, so an annotation still
		/// sharing DefaultFont never alters the default.
		/// </summary>
		protected IXRARIXFont mFont;
		/// <summary>
		/// Set to zero by the constructors and carried through copying and serialization.
		/// </summary>
		private char mAdornerMark;

		/// <summary>
		/// Taken by reference when an annotation is constructed, so changing it later affects only
		/// annotations created afterwards.
		/// </summary>
		private static IXRARIXFont DefaultFont;
		#endregion

		#region Methods
		/// <summary>
		/// Only annotations created after this call pick up the font; existing ones keep the font
		/// they were built with.
		/// </summary>
		public static void SetDefaultAnnotationFont(IXRARIXFont f)
		{
			Debugging.AssertCondition(f != null, "Font must be defined");
			DefaultFont = f;
		}
		#endregion

		#region Constructors & Destructor

		static TextAnnotation()
		{
			DefaultFont = new IXRARIXFont("Arial", 12, IXRARIXFontStyle.Regular);
		}

		public TextAnnotation(IPoint3D location, string text)
			: base("textAnnotation")
		{
			Debugging.AssertObject(location, "location point must be defined");
			Debugging.AssertString(text, "text must exist");

			// Copies the point so the annotation doesn't share the caller's object.
			mLocation = new Point3D(location);
			mText = text;
			mFont = DefaultFont;
			mAdornerMark = (char)0;
		}

		public TextAnnotation() : base("textAnnotation")
		{
			mLocation = new Point3D();
			// Read overwrites this placeholder, and because it is non-empty, IsValid passes until
			// then.
			mText = "dummy";		// Used by readfile so need something here
			mFont = DefaultFont;
			mAdornerMark = (char)0;
		}

		public TextAnnotation(TextAnnotation toCopy) : base(toCopy)
		{
			mLocation = new Point3D(toCopy.mLocation);
			mText = toCopy.mText;
			// Builds a separate font from the source's name, size and style instead of sharing its
			// font object.
			mFont = new IXRARIXFont(toCopy.mFont.Name, toCopy.mFont.Size, toCopy.mFont.Style);
			mAdornerMark = toCopy.mAdornerMark;
		}

		public TextAnnotation Clone()
		{
			return new TextAnnotation(this);
		}
		#endregion
		
		#region Properties
		public virtual string Text
		{
			get { return mText; }
			set
			{
				CheckID();
				mText = value;
			}
		}
		/// <summary>Point size of the text in the associated IXRARIXFont structure.</summary>
		public double FontPointSize
		{
			get { return mFont.Size; }
			set
			{
				CheckID();
				// Narrowed to float because the font takes a single-precision size, so for example
				// 10.1 becomes the nearest float value.
				float val = (float)value;
				mFont = new IXRARIXFont(mFont.Name, val, mFont.Style);
			}
		}
		/// <summary>Name of the font associated with the text.</summary>
		public string FontFamily
		{
			get { return mFont.Name; }
			set
			{
				CheckID();
				mFont = new IXRARIXFont(value, mFont.Size, mFont.Style);
			}
		}
		/// <summary>Flags indicating the font style.</summary>
		public IXRARIXFontStyle FontStyle
		{
			get { return mFont.Style; }
			set
			{
				CheckID();
				mFont = new IXRARIXFont(mFont.Name, mFont.Size, value);
			}
		}
		/// <summary>Changes font style from Regular to/from flag.</summary>
		public void ToggleFontFlag(IXRARIXFontStyle flag)
		{
			CheckID();
			IXRARIXFontStyle style = mFont.Style;
			// XOR flips only the given bits: a Bold|Italic style toggled with Bold becomes Italic,
			// and toggling the same flag twice restores the original style.
			style ^= flag;
			mFont = new IXRARIXFont(mFont.Name, mFont.Size, style);
		}

		/// <summary>Returns true if the text has a bold font.</summary>
		public bool IsBold
		{
			get { return mFont.Bold; }
		}

		/// <summary>Returns true if the text has an italic font.</summary>
		public bool IsItalic
		{
			get { return mFont.Italic; }
		}

		public char AdornerMark
		{
			get { return mAdornerMark; }
			set { mAdornerMark = value; }
		}

		/// <summary>
		/// Returns the live internal point, not a copy.
		/// </summary>
		public virtual IPoint3D TextLocation
		{
			get { return mLocation; }
		}
		#endregion

		#region Public Methods

		/// <summary>Changes the x and y location of the text in project units.</summary>
		public void MoveTextTo(double x, double y)
		{
			// Keeps the current Z.
			MoveTextTo(x, y, mLocation.Z);
		}

		/// <summary>Changes the x, y and z location of the text in project units.</summary>
		public void MoveTextTo(double x, double y, double z)
		{
			CheckID();
			mLocation.X = x;
			mLocation.Y = y;
			mLocation.Z = z;            
		}

		/// <summary>Moves the text relative to its current location.</summary>
		public virtual void MoveTextBy(double dx, double dy, double dz = 0.0)
		{
			CheckID();
			// Applies the offset in place. Because dz defaults to 0, two-argument calls stay in
			// the XY plane.
			mLocation.MoveBy(dx, dy, dz);
			Log.Information(string.Format("TextAnnotation.MoveTextBy( {0}, {1} )", dx, dy));
		}
		#endregion

		#region IVerify Members

		/// <summary>
		/// Returns null when valid, otherwise a message for the first problem found; empty text is
		/// reported before a missing location.
		/// </summary>
		public override string IsValid()
		{
			string result = null;

			if (string.IsNullOrEmpty(mText))
				result = "There is no text in the annotation.";

			else if (mLocation == null)
				result = "The text location is missing";

			return result;
		}
		#endregion

		#region IRead/Write Members
		public override void PrivateProjectAssignment(IBaseData data)
		{
			TextAnnotation toCopy = data as TextAnnotation;
			// The cast yields null for anything that is not a TextAnnotation, which the assertion
			// then reports.
			Debugging.AssertObject(toCopy, "data null or not a TextAnnotation");

			base.PrivateProjectAssignment(data);

			// Moves the existing point in place rather than replacing it, so a reference obtained
			// from TextLocation follows the assignment.
			mLocation.MoveTo(toCopy.mLocation);
			mText = toCopy.mText;

			float fontsize = (float)toCopy.FontPointSize;
			// Rebuilds the font from the source's family, size and style, as the copy constructor
			// does.
			mFont = new IXRARIXFont(toCopy.FontFamily, fontsize, toCopy.FontStyle);
		}

		public override void Write(BinaryWriter stream)
		{
			// The same marker is written at both ends so Read can check it before and after the
			// fields.
			stream.Write(20140923);
			base.Write(stream);

			stream.Write(mLocation.X);
			stream.Write(mLocation.Y);
			stream.Write(mLocation.Z);
			stream.Write(mText);

			// Size is widened to double in the stream, and Read narrows it back to float.
			stream.Write((double) mFont.Size);
			stream.Write(mFont.Name);
			// Style is stored as a 16-bit value and read back with ReadInt16.
			stream.Write((short)mFont.Style);

			stream.Write(mAdornerMark);

			stream.Write(20140923);
		}

		public override void Read(BinaryReader stream, IReadReference project)
		{
			// The fields below are read in exactly the order Write emits them, so any change on
			// one side must be mirrored on the other.
			int version = ReadFile.CheckVersion(stream, "TextAnnotation", 20140923);

			base.Read(stream, project);

			double x = stream.ReadDouble();
			double y = stream.ReadDouble();
			double z = stream.ReadDouble();
			// Replaces the point object, unlike PrivateProjectAssignment, which moves the existing
			// one in place.
			mLocation = new Point3D(x, y, z);
			mText = stream.ReadString();

			var fontsize = (float) stream.ReadDouble();
			string fontname = stream.ReadString();
			var style = (IXRARIXFontStyle) stream.ReadInt16();
			mFont = new IXRARIXFont(fontname, fontsize, style);

			mAdornerMark = stream.ReadChar();

			// Checks that the trailing marker matches the version read at the start.
			ReadFile.DoubleCheckVersion(stream, version);
		}
		#endregion
	}
}
