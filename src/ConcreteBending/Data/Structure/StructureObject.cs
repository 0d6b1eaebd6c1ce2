/*
 * Abstract base for structural model objects. It adds helpers for reading a legacy binary layout,
 * a fallback annotation point chosen by the object's geometric kind, and shared enums. IsLegacy
 * peeks at the first integer and rewinds the stream, so a caller can choose between ReadLegacy and
 * the current Read before anything is consumed. ReadLegacyVertex reads the legacy header, then a
 * vertex block with its own version stamp and three coordinates.
 */
using IXRARIX.Data;
using IXRARIX.FEA.Model;
using System;
using System.IO;
using IXRARIX.Core.Geometry;
using IXRARIX.Core.Interfaces;
using IXRARIX.Core.Utility;

namespace IXRARIX.ConcreteBending.Data.Structure
{
	public abstract class StructureObject : BaseData
	{
		protected StructureObject(string name)
			: base(name)
		{
		}

		protected StructureObject(StructureObject d)
			: base(d)
		{
		}

		// ------------
		// Legacy Methods
		// ------------

		private static int LegacyVersion = 20140122;

		public static bool IsLegacy(BinaryReader stream)
		{
			// Peeking requires a seekable stream; the position is restored before returning.
			long oldPos = stream.BaseStream.Position;
			int version = stream.ReadInt32();
			stream.BaseStream.Seek(oldPos, SeekOrigin.Begin);
			// Only these two stamps count as legacy; any other value means the current format.
			if (version == StructureObject.LegacyVersion || version == 20090203)
				return true;
			return false;
		}

		public void ReadLegacy(BinaryReader stream, string className)
		{
			int version = stream.ReadInt32();
			// Accepts versions from 1 up to LegacyVersion and otherwise throws with the class name
			// in the message.
			if (version < 1 || version > StructureObject.LegacyVersion)
			{
				throw new IXRARIXException(String.Format(
					"{0}.Read(): Bad file format? Version number read = {1}.", className, version));
			}
			Name = stream.ReadString();
			uint tmp32 = stream.ReadUInt32();
			// The ID is stored unsigned and assigned as a signed value.
			PrivateProjectSetID((Int32)tmp32);
			// The next value and the boolean after it are read and discarded only to keep the
			// stream aligned.
			stream.ReadUInt32();
			stream.ReadBoolean();
			// Older files store these three values as 32-bit integers and newer ones as 64-bit;
			// reading the wrong width would misalign everything after them.
			if (version < 20140122)
			{
				// recordingID, element ID of first node of first record added, dofID
				stream.ReadInt32();
				stream.ReadInt32();
				stream.ReadInt32();
			}
			else
			{
				// recordingID, element ID of first node of first record added, dofID
				stream.ReadInt64();
				stream.ReadInt64();
				stream.ReadInt64();
			}
		}

		public void ReadLegacyVertex(BinaryReader stream, string className, out double x, out double y, out double z)
		{
			ReadLegacy(stream, className);
			int version = stream.ReadInt32();
			// The vertex block carries its own version, which is checked separately from the
			// header version.
			if (version < 1 || version > 20090203)
			{
				throw new IXRARIXException(String.Format(
					"{0}.Read(): Bad vertex file format? Version number read = {1}.", className, version));
			}
			x = stream.ReadDouble();
			y = stream.ReadDouble();
			z = stream.ReadDouble();
		}

		// ------------
		// Virtual Methods
		// ------------

		public virtual IPoint3D AnnotationPoint
		{
			get
			{
				// The casts are tried in order (point, line, plate, area) and the first match
				// wins; a Plate returns its centroid through IPlate unless an earlier cast
				// matches.
				IPoint3D pt = this as IPoint3D;
				if (pt != null)
					return pt;
				ILine3D ln = this as ILine3D;
				if (ln != null)
					return ln.MidPoint();
				Core.Engineering.Plate.IPlate p = this as Core.Engineering.Plate.IPlate;
				if (p != null)
					return p.Centroid;
				Area a = this as Area;
				if (a != null)
					return a.Centroid;
				// Objects of none of these kinds have no annotation point.
				return null;
			}
		}

		// -----------------
		// Global Enums
		// -----------------

		public enum MoveMethod
		{
			MoveOrigin,
		  Selected,
			EntireModel,
			EntireModelToGeometricCenter,
			EntireModelOriginAtMinCoordinate
		}

		public enum NameOrder
		{
			X_Y_Z,
			Y_X_Z,
			Polar_Z,
			Y_Z_X,
			Z_X_Y,
			X_Z_Y,
			Z_Y_X,
			Polar_X,
			Polar_Y,
		}
	}
}
