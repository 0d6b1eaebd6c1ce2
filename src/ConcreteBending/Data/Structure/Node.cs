using System.IO;
using ComponentModel = System.ComponentModel;
using Drawing = System.Drawing;
using System.Linq;
using IXRARIX.Core.Engineering;
using IXRARIX.Core.Engineering.MemberMesh;
using IXRARIX.Core.Geometry;
using IXRARIX.Core.Interfaces;
using IXRARIX.Core.Units;
using IXRARIX.Core.Utility;
using IXRARIX.Core.Utility.Reflection;
using IXRARIX.Data;
using IXRARIX.FEA.Model;

namespace IXRARIX.ConcreteBending.Data.Structure
{
	//LOCATIONS/NODES: Locations where components can connect--the endpoints of components

	//Properties describing a point

	//NOTE: a node holds not only its location, but its FEA boundary condition.  The reason for this
	//is because the node holds a single point, and each node can only have one FEA support.
	//This class does not perform any calculation at all.
	public class Node : StructureObject, IMutablePoint2D, IBox3D, INode
	{
		// Location
		private readonly Point3D mLocation;

		//- Makes a new node initialised to (0,0,0)
		public Node()
			: base("new node")
		{
			//Location = zero initially--make a new point to hold the information
			mLocation = new Point3D();
		}

		//- Makes a new node at a specified global locations (not regarded as a literal position in the world
		//  but rather a virtual location defined by the reframing node map)
		// x - X position in feet
		// y - Y position in feet
		// name - The name of the node
		public Node(double x, double y, string name)
			: base(name)
		{
			//Assign internal structure data
			mLocation = new Point3D(x, y);
		}

		//- Makes a node from a point
		public Node(IPoint3D pt, string name)
			: base(name)
		{
			//make a new point from the location
			mLocation = new Point3D(pt);
		}

		//- Makes a node from a node
		public Node(Node n)
			: base(n)
		{
			//make a new point from the location
			mLocation = new Point3D(n.mLocation);
		}

		//- Clones a node (called for copy paste)
		IMutablePoint2D IMutablePoint2D.Clone()
		{
			return new Node(this);
		}

		//-------------------------------------------------
		//* Overrides
		//-------------------------------------------------
		//- A node is always valid
		public override string IsValid()
		{
			return null;
		}

		//-------------------------------------------------
		//* ProjectAssignment:
		//-----------------------
		//- Project Assignment copies the DEEP data from another object
		//  to this class.  The passed parameter class must already be 
		//  type casted to the correct value
		public override void PrivateProjectAssignment(IBaseData idata)
		{
			//make a more conveinent pointer
			Node n = idata as Node;
			//assign the base class
			base.PrivateProjectAssignment(n);
			// The whole location is taken from the source node through its point interface, which
			// reports Z as zero.
			mLocation.MoveTo(n);
		}

		//-------------------------------------------------
		//* Properties and IExtremeValues Handling
		//-------------------------------------------------

		//- LOCATION: the default point coordinates of the location
		//  Restrict its setting to only allow double, there is no logical reason
		//  for these to be stored as a float
		public double X
		{
			get
			{
				return mLocation.X;
			}
			set
			{
				// CheckID runs before every coordinate change, so a move through MoveTo goes
				// through it twice, once per axis.
				CheckID();
				mLocation.X = value;
			}
		}

		public double Y
		{
			get
			{
				return mLocation.Y;
			}
			set
			{
				CheckID();
				mLocation.Y = value;
			}
		}

		//- You can't edit the Z coordinate
		double IPoint3D.Z => 0;

		//- Moves the node to the point 
		public void MoveTo(IPoint3D pt)
		{
			X = pt.X;
			Y = pt.Y;
		}

		//- Converts the node to FEA equivalently--done at the structural clusters
		public FEA.Model.Node ToFEA()
		{
			// The analysis node always gets DX, DY and RZ support flags together with the node's
			// name and location.
			return new FEA.Model.Node(Name, mLocation, SupportDOFs.DX | SupportDOFs.DY | SupportDOFs.RZ, 0, 0, false);
		}
		public override void Write(BinaryWriter stream)
		{
			//write a unique header for this class
			stream.Write(20170906);

			//write base data
			base.Write(stream);

			//Write this type
			mLocation.Write(stream);

			//dual check with another header
			stream.Write(20170906);
		}

		public override void Read(BinaryReader stream, IReadReference project)
		{
			//check the file version
			int version = ReadFile.CheckVersion(stream, "Node", 20170906);

			//Read base data
			base.Read(stream, project);

			//Read this type
			mLocation.Read(stream);

			// Files older than this header carry extra fields after the location; they are read
			// and dropped in this exact order and size so the closing check lines up.
			if (version < 20170906)
			{
				//skip the data stored by older file versions
				stream.ReadInt32();
				stream.ReadInt32();
				stream.ReadInt32();
				stream.ReadString();
				stream.ReadBoolean();
				stream.ReadBoolean();
				stream.ReadInt16();
				stream.ReadBoolean();
				stream.ReadInt32();
				stream.ReadInt16();
				stream.ReadDouble();
				stream.ReadBoolean();
			}
			//dual check with another header
			ReadFile.DoubleCheckVersion(stream, version);
		}

		//-------------------------------------------------
		//* IBox3D
		//-------------------------------------------------

		public IBox3D Bounds => this;

		/// <summary>
		/// A node is its own box, so minimum and maximum are the same point.
		/// </summary>
		IPoint3D IBox3D.MinimumPoint => this;

		IPoint3D IBox3D.MaximumPoint => this;
	}
}
