using System;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using IXRARIX.Core.Geometry;
using IXRARIX.Core.Interfaces;
using IXRARIX.Core.Utility;
using IXRARIX.VisualAnalysis.Data.Structure;
using IXRARIX.Data;

namespace IXRARIX.VisualAnalysis.Data.Loads
{
	/// <summary>
	/// Load on the edge of an Area
	/// </summary>
	public class AreaSideLoad : BaseNodeLoad<AreaSide>
	{
		/// <summary>
		/// Written before and after the base data; bump it only together with a change in the read
		/// path.
		/// </summary>
		const int CURRENTVERSION = 20141009;

		/// <summary>
		/// Some applications are able to render loads graphically. If they want to, they may provide a factory to allow
		/// loads to render themselves as appropriate.
		/// </summary>
		public static Action<AreaSideLoad> GraphicsFactory;

		#region Constructors

		/// <summary>
		/// Creates a new AreaSideLoad
		/// </summary>
		public AreaSideLoad()
		{
		}

		/// <summary>
		/// Creates a new AreaSideLoad
		/// </summary>
		/// <param name="s">The area side that is to receive the load</param>
		public AreaSideLoad(AreaSide s) : base(s)
		{
		}

		/// <summary>
		/// Creates a deep copy of an existing AreaSideLoad
		/// </summary>
		/// <param name="load">The AreaSideLoad to copy</param>
		public AreaSideLoad(AreaSideLoad load) : base(load)
		{
		}

		/// <summary>
		/// Creates a deep copy of an existing AreaSideLoad, but with a different
		/// Area Side.
		/// </summary>
		/// <param name="load">The AreaSideLoad to copy</param>
		/// <param name="s">The Area Side that is to be loaded</param>
		public AreaSideLoad(AreaSideLoad load, AreaSide s) : base(load, s)
		{
		}

		/// <summary>
		/// Creates a new invalid AreaSideLoad.
		/// </summary>
		/// <param name="s">The area side to be loaded.</param>
		/// <param name="parent">The loadcase that the load is to be a part of.</param>
		public AreaSideLoad(AreaSide s, LoadCase parent) : base(s)
		{
			// The parent is assigned directly, without going through LoadCase.AddLoad, so the
			// case's collection does not hold this load.
			Parent = parent;
		}

		#endregion

		#region IsValid Methods

		public override Load Clone()
		{
			return new AreaSideLoad(this);
		}

		public string SideName
		{
			get { return Side.Name; }
		}

		public AreaSide Side
		{
			get { return Element; }
		}

		#endregion

		public override void PrivateProjectAssignment(IBaseData idata)
		{
			var toCopy = idata as AreaSideLoad;

			base.PrivateProjectAssignment(toCopy);
		}

		/// <summary>
		/// Determines if this load can overlap with another load.
		/// </summary>
		/// <param name="other">The other load</param>
		/// <returns>False if the loads can overlap, otherwise true</returns>
		public override bool HasInvalidOverlap(Load other)
		{
			var loadOther = other as AreaSideLoad;
			// Two side loads clash only when the base check finds a clash and both have the same
			// Type; side loads of different types may share a side.
			return base.HasInvalidOverlap(loadOther) && (loadOther.Type == this.Type);
		}

		#region Graphical Functions

		protected override void CreateVisual()
		{
			if (GraphicsFactory != null)
				GraphicsFactory(this);
		}

		#endregion Graphical Functions

		#region I/O

		public override void AssignUserLoad(UserLoadHelper load)
		{
			base.AssignUserLoad(load);

			if (IsUserLoad)
			{
				// The pressure is turned into a side force: pressure × side length × width × sign.
				// For example, 2 × 5 × 0.5 × −1 gives −5.
				Magnitude = (load.PressureMagnitude * Side.Length * load.Width * load.Sign);
			}
		}

		public override bool CanBeUserLoad
		{
			get
			{
				if (!base.CanBeUserLoad)
					return false;

				// Only force-type side loads can be user loads.
				return IsForce;
			}
		}

		/// <summary>
		/// Write the protected data to a <see cref="BinaryWriter"/>
		/// </summary>
		/// <param name="stream">The BinaryWriter to write to</param>
		public override void Write(BinaryWriter stream)
		{
			stream.Write(CURRENTVERSION);
			base.Write(stream);
			stream.Write(CURRENTVERSION);
		}

		/// <summary>
		/// Read the protected data to a <see cref="BinaryReader"/>
		/// </summary>
		/// <param name="stream">The BinaryReader to read from</param>
		/// <param name="project">the ReferenceReader that contains all of the references to other objects in the project</param>
		public override void Read(BinaryReader stream, IReadReference project)
		{
			var version = ReadFile.CheckVersion(stream, "AreaSideLoad", CURRENTVERSION);
			base.Read(stream, project);
			// UpdateUserLoad runs after the version check, once the base data is fully read.
			ReadFile.DoubleCheckVersion(stream, version);

			// Update the user load information.
			UpdateUserLoad();
		}

		/// <summary>
		/// Reads the data from a .Vis project file.
		/// </summary>
		/// <param name="xData">The root of the XElement to read from</param>
		/// <param name="project">The ReferenceReader that holds all of the necessay references to objects in the project.</param>
		public override void Read(XElement xData, IReadReference project)
		{
			base.Read(xData, project);

			// Lookup by ID comes first; when no side has that ID, the side is found by matching
			// its end points.
			var ID = XML.ParseInt(xData, "SideID");

			// Find the side by ID.
			var side = project.FindObjectByID<AreaSide>(ID);
			if (side != null)
			{
				Subscribe(side);
				return;
			}

			// Find the side by coordinates.
			var sides = project.ObjectsByType<AreaSide>();
			double x1 = XML.ParseDouble(xData, "X1");
			double y1 = XML.ParseDouble(xData, "Y1");
			double z1 = XML.ParseDouble(xData, "Z1");
			var sp1 = new Point3D(x1, y1, z1);
			double x2 = XML.ParseDouble(xData, "X2");
			double y2 = XML.ParseDouble(xData, "Y2");
			double z2 = XML.ParseDouble(xData, "Z2");
			var sp2 = new Point3D(x2, y2, z2);

			// Matches in either direction, since an edge may be stored reversed. The loop does not
			// stop on a match, so every matching side is subscribed.
			foreach (var s in sides)
			{
				if (s.StartPoint.DistanceTo(sp1).IsZero() && s.EndPoint.DistanceTo(sp2).IsZero())
				{
					Subscribe(s);
				}
				else if (s.StartPoint.DistanceTo(sp2).IsZero() && s.EndPoint.DistanceTo(sp1).IsZero())
				{
					Subscribe(s);
				}
			}
		}

		#endregion
	}
}
