/*
 * Models a structural node: its location, support condition, translational mass and scissor flag,
 * which ToFEA turns into an FEA node. The node can attach to a shared area-side collection. Moving
 * the node, attaching a collection, or a Modified event from that collection runs
 * CheckSideSupport. While any overriding side's segment passes through the node, the support
 * becomes the union of those sides' DOFs and is made read-only. Otherwise the support the user had
 * before is restored. Binary persistence brackets the fields with a version marker that Read
 * checks at both ends.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Linq;

using IXRARIX.Core.Interfaces;
using IXRARIX.Core.Geometry;
using IXRARIX.Core.Engineering;
using IXRARIX.Core.Utility;

using IXRARIX.Data;


using IXRARIX.FEA.Model;
using AreaSideCollection = IXRARIX.VisualAnalysis.Data.Structure.VAModel.AreaSideCollection;

namespace IXRARIX.VisualAnalysis.Data.Structure
{
	/// <summary>
	/// This class completely describes a structural node
	/// </summary>
	public class Node : StructureObject, ISupportProvider, IMutablePoint3D, IBoundsProvider, IBox3D, IClone<Node>, Core.Engineering.MemberMesh.INode, INamedPoint
	{
		/// <summary>
		/// Readonly reference but mutated in place through X, Y, Z and MoveTo, so the IBox3D
		/// corners, which return this node, always follow it.
		/// </summary>
		private readonly Point3D			mLocation;
		private double						mTranslationalMass;
		private bool						mIsScissor;

		private readonly SupportCondition	mSupport;
		private AreaSideCollection			mAllSides;
		/// <summary>
		/// Support the user had before sides took over; null means no side override is active.
		/// Written to binary as -1 when null.
		/// </summary>
		private SupportDOFs?				mLastUserSupport;

		/// <summary>
		/// Invoked by CreateVisual, so it must be assigned before any node creates its visual, or
		/// Invoke on null throws NullReferenceException.
		/// </summary>
		public static Action<Node>			GraphicsFactory;

		//-------------------------------------------------
		public Node()
			: base("new node")
		{
			mLocation = new Point3D();
			mSupport = new SupportCondition();
			mLastUserSupport = null;
			mTranslationalMass = 0;
			mIsScissor = false;

			mAllSides = null;
		}

		//-------------------------------------------------
		public Node(double x, double y, double z, string name)
			: base(name)
		{
			mLocation = new Point3D(x, y, z);
			mSupport = new SupportCondition();
			mLastUserSupport = null;
			mTranslationalMass = 0;
			mIsScissor = false;

			mAllSides = null;
		}

		//-------------------------------------------------
		public Node(IPoint3D pt, string name)
			: base(name)
		{
			mLocation = new Point3D(pt);
			mSupport = new SupportCondition();
			mLastUserSupport = null;
			mTranslationalMass = 0;
			mIsScissor = false;

			mAllSides = null;
		}

		//-------------------------------------------------
		public Node(Node n)
			: base(n)
		{
			mLocation = new Point3D(n.mLocation);
			mSupport = new SupportCondition(n.mSupport);
			mLastUserSupport = n.mLastUserSupport;
			mTranslationalMass = n.mTranslationalMass;
			mIsScissor = n.mIsScissor;

			// The copy subscribes to the same side collection as the source rather than to a copy
			// of it.
			Subscribe(n.mAllSides);
		}

		//-------------------------------------------------
		Node IClone<Node>.Clone() { return new Node(this); }
		IMutablePoint3D IMutablePoint3D.Clone() { return new Node(this); }

		//---------------------------------------------------------------
		public override string IsValid()
		{
			// Returns the first error message found, or null when the node is valid.
			if (mLocation == null || mLocation.IsUndefined())
				return "Node locations must be defined.";
			if (mSupport == null)
				return "Node support must be defined.";
			string err = mSupport.IsValid();
			if (err != null)
				return err;
			// Slightly negative masses within DoubleUtility.Tolerance are accepted as zero.
			if (mTranslationalMass < -DoubleUtility.Tolerance)
				return "Node translational mass must be positive.";

			return null;
		}

		//---------------------------------------------------------------
		public override void PrivateProjectAssignment(IBaseData idata)
		{
			// Overwrites this node's state in place from another node, keeping this object's
			// identity, and moves the side subscription to the other node's collection.
			Node d = idata as Node;
			base.PrivateProjectAssignment(d);

			// Moves the point directly, bypassing the X/Y/Z setters, so no CheckID or side-support
			// recomputation happens here.
			mLocation.MoveTo(d);
			mSupport.PrivateProjectAssignment(d.mSupport);
			mLastUserSupport = d.mLastUserSupport;
			mTranslationalMass = d.mTranslationalMass;
			mIsScissor = d.mIsScissor;

			Subscribe(d.mAllSides);
		}

		//-------------------------------------------------
		internal void PrivateProjectAssignment(AreaSideCollection sides, bool updateSupport)
		{
			// Attaches a collection and recomputes support only when asked.
			Subscribe(sides);
			if (updateSupport)
				CheckSideSupport();
		}

		//-------------------------------------------------
		protected override void CreateVisual()
		{
			base.CreateVisual();
			GraphicsFactory.Invoke(this);
		}

		//-------------------------------------------------
		public override void PrivateProjectSetID(int id)
		{
			base.PrivateProjectSetID(id);
			mSupport.PrivateProjectSetID(id);
		}

		/// <summary>
		/// Handles notifications for subscribed events
		/// </summary>
		/// <param name="sender">Object that caused the notification</param>
		/// <param name="args">Argument describing event</param>
		protected override void OnReferenceNotification(object sender, DataChangeEventArgs args)
		{
			// Notifications are ignored while ID is -1 or lower.
			if (ID > -1)
			{
				if (sender != null && sender == mAllSides && args.State == DataState.Modified)
				{
					SupportDOFs before = mSupport.DOFs;
					CheckSideSupport();
					// NotifyModify fires only if the recomputed DOFs changed, so side edits that
					// leave this node's support alone do not propagate.
					if (before != mSupport.DOFs)
						NotifyModify(args);
				}
				else
					base.OnReferenceNotification(sender, args);
			}
		}

		//-------------------------------------------------
		public override void PrivateProjectDelete()
		{
			base.PrivateProjectDelete();

			UnSubscribe();
		}

		//-------------------------------------------------
		public double X
		{
			get { return mLocation.X; }
			set
			{
				CheckID();
				mLocation.X = value;
				// A move can put the node on or off a supported side, so support is recomputed
				// after every coordinate change.
				CheckSideSupport();
			}
		}

		//-------------------------------------------------
		public double Y
		{
			get { return mLocation.Y; }
			set
			{
				CheckID();
				mLocation.Y = value;
				CheckSideSupport();
			}
		}

		//-------------------------------------------------
		public double Z
		{
			get { return mLocation.Z; }
			set
			{
				CheckID();
				mLocation.Z = value;
				CheckSideSupport();
			}
		}

		//-------------------------------------------------
		public void MoveTo(IPoint3D pt)
		{
			// Each setter recomputes side support, so a move evaluates intermediate positions such
			// as new X with old Y and Z. Only the final call determines the resulting support.
			X = pt.X;
			Y = pt.Y;
			Z = pt.Z;
		}

		/// <summary>
		/// Gets the supports attached to this node
		/// </summary>
		public SupportCondition	Support { get { return mSupport; } }

		//-------------------------------------------------
		public double TranslationalMass
		{
			get { return mTranslationalMass; }
			set
			{
				CheckID();
				mTranslationalMass = value;
			}
		}

		//-------------------------------------------------
		public bool IsScissor
		{
			get { return mIsScissor; }
			set
			{
				CheckID();
				mIsScissor = value;
			}
		}

		//-------------------------------------------------
		internal AreaSideCollection	AreaSideReference
		{
			get { return mAllSides; }
			set
			{
				CheckID();
				// Drops any earlier subscription before the immediate support recomputation below.
				Subscribe(value);
				CheckSideSupport();
			}
		}

		/// <summary>
		/// Writes this object to the specified file
		/// </summary>
		/// <param name="stream">Stream to be written to</param>
		public override void Write(BinaryWriter stream)
		{
			// The same marker is written first and last; Read checks it with CheckVersion and
			// DoubleCheckVersion. The field order must match Read exactly.
			stream.Write(20140923);
			base.Write(stream);
			mLocation.Write(stream);
			mSupport.Write(stream);
			// Null is stored as -1; Read treats any negative value as null.
			if (!mLastUserSupport.HasValue)
				stream.Write((short)-1);
			else
				stream.Write( (short)mLastUserSupport.Value);
			stream.Write(mTranslationalMass);
			stream.Write(mIsScissor);
			stream.Write(20140923);
		}

		/// <summary>
		/// Read data from file
		/// </summary>
		/// <param name="stream">Stream to be read from</param>
		/// <param name="project">Project that holds reference information</param>
		public override void Read(BinaryReader stream, IReadReference project)
		{
			int version = ReadFile.CheckVersion(stream, "Node", 20140923);
			base.Read(stream, project);
			mLocation.Read(stream);
			mSupport.Read(stream, project);
			short init = stream.ReadInt16();
			if (init < 0)
				mLastUserSupport = null;
			else
				mLastUserSupport = (SupportDOFs)init;
			mTranslationalMass = stream.ReadDouble();
			mIsScissor = stream.ReadBoolean();
			ReadFile.DoubleCheckVersion(stream, version);
		}

		//-------------------------------------------------
		public override void Read(XElement xNode, IReadReference project)
		{
			base.Read(xNode, project);

			mLocation.X = XML.ParseDouble(xNode, "X");
			mLocation.Y = XML.ParseDouble(xNode, "Y");
			mLocation.Z = XML.ParseDouble(xNode, "Z");

			mSupport.Read(xNode, project);

			// XML carries no saved user support, so the current support is what the next side
			// override will save and later restore.
			mLastUserSupport = null;

			mTranslationalMass = XML.ParseDouble(xNode, "TMass");

			mIsScissor = XML.ParseBool(xNode, "IsScissor");
		}

		/// <summary>
		/// Convert this to a FEA component
		/// </summary>
		/// <returns>FEA component</returns>
		public IXRARIX.FEA.Model.Node ToFEA()
		{
			// Uses the current DOFs, including any support imposed by sides.
			return new IXRARIX.FEA.Model.Node(this.Name, mLocation, mSupport.DOFs, mTranslationalMass, 0, mIsScissor);
		}

		//-------------------------------------------------
		public bool IsSupportedIn(IVector3D direction, DOFType type) { return mSupport.IsSupportedIn(direction, type); }
		public bool IsSupportedIn(SupportDOFs dir) { return mSupport.IsSupportedIn(dir); }

		//-------------------------------------------------
		public bool IsFixed(GlobalDOF dof)
		{
			// Maps the global DOF to its support flag before testing it.
			SupportDOFs sup = DegreesOfFreedom.GlobalToSupport(dof);
			return IsSupportedIn(sup);
		}

		//-------------------------------------------------
		public bool IsFreeIn(SupportDOFs dir) { return !mSupport.IsSupportedIn(dir); }

		//---------------------------------------------------------------
		private void Subscribe(AreaSideCollection sides)
		{
			// Unsubscribing first keeps the handler attached to at most one collection. Passing
			// the same collection again does not add a duplicate handler.
			UnSubscribe();
			if (sides != null)
				sides.ChangeEvent += OnReferenceNotification;
			mAllSides = sides;
		}

		//-------------------------------------------------
		private void UnSubscribe()
		{
			if (mAllSides != null)
				mAllSides.ChangeEvent -= OnReferenceNotification;
			mAllSides = null;
		}

		/// <summary>
		/// Checks to see what this node's support should be based on
		/// unconnected side's support
		/// </summary>
		private void CheckSideSupport()
		{
			SupportDOFs? suggested = FindSideSupport(mAllSides);
			if (suggested.HasValue)
			{
				// Saves the user's support only on the first override, so later recomputations do
				// not replace it with side-imposed DOFs.
				if (!mLastUserSupport.HasValue)
					mLastUserSupport = mSupport.DOFs;
				// Unlocks only long enough to assign, leaving the support read-only while sides
				// control it.
				mSupport.PrivateProjectSetReadOnly(false);
				mSupport.PrivateProjectAssignSupport(suggested.Value);
				mSupport.PrivateProjectSetReadOnly(true);
			}
			else
			{
				// When no side applies any more, the saved user support is restored and forgotten.
				// Example: the user had X-only, a side imposed a full fixity, and the node moved
				// off; support returns to X-only and stays editable, since read-only is left
				// false.
				if (mLastUserSupport.HasValue)
				{
					mSupport.PrivateProjectSetReadOnly(false);
					mSupport.PrivateProjectAssignSupport(mLastUserSupport.Value);
					mLastUserSupport = null;
				}
			}
		}

		/// <summary>
		/// Finds the union of support conditions applied by connected sides
		/// </summary>
		/// <returns>supports</returns>
		private SupportDOFs? FindSideSupport(IEnumerable<AreaSide> sides)
		{
			SupportDOFs? support = null;
			// Tests mAllSides rather than the parameter; the callers pass mAllSides.
			if (mAllSides != null)
			{
				foreach (AreaSide side in sides)
				{
					if (SideSupportApplies(side))
					{
						// Only sides whose segment passes through this node contribute, using the
						// collection's Close tolerance.
						if (side.IsOnSegment(this, true, mAllSides.Close))
						{
							SupportDOFs dof = side.Support.DOFs;
							// Combines the contributing sides by bitwise OR: a side fixing flag A
							// and another fixing flag B give A|B. No contributing side leaves the
							// result null.
							support = support.HasValue ? support.Value | dof : dof;
						}
					}
				}
			}
			return support;
		}

		/// <summary>
		/// Checks to see if this side has an explicit support
		/// </summary>
		/// <param name="side">side to check against</param>
		/// <returns>true if node should use side's support</returns>
		protected virtual bool SideSupportApplies(AreaSide side) { return side.OverrideUserNodeSupports; }

		//---------------------------------------------------------------
		public IBox3D Bounds { get { return this; } }
		/// <summary>
		/// A node acts as a zero-size box whose minimum and maximum corners are both the node
		/// itself.
		/// </summary>
		IPoint3D IBox3D.MinimumPoint { get { return this; } }
		IPoint3D IBox3D.MaximumPoint { get { return this; } }

	}
}
