/*
 * Groups design plates into one project data object that also holds a frozen set of concrete slab
 * parameters, an optional parent area ID and an auto-group flag. Each plate added through Copy or
 * InternalAddPlate gets this object's OnReferenceNotification attached to its ChangeEvent, and the
 * remove and clear helpers detach it again. Public mutators call CheckID and then use the internal
 * helpers, which the constructors, Copy and the readers call directly. Every parameter assignment
 * clones and freezes the builder it is given. Data is stored through a versioned binary format,
 * and an XML reader matches legacy plate IDs.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using IXRARIX.Core.Engineering.Plate;
using IXRARIX.Core.Geometry;
using IXRARIX.Core.Interfaces;
using IXRARIX.Core.Utility;
using IXRARIX.Data;
using IXRARIX.Design.Plates.Concrete;
using IXRARIX.Design.Plates.Model;
using IXRARIX.VisualAnalysis.Data.Meshing;
using System.Xml.Linq;

namespace IXRARIX.VisualAnalysis.Data.Design
{
	public class DesignMesh : BaseData, IReadOnlyList<DesignPlate>
	{
		#region Fields

		private readonly FastSet<DesignPlate> mPlates;

		private ConcreteSlabParameterBuilder mParameters;

		/// <summary>
		/// Null marks a mesh of manual plates; otherwise IsValid requires every plate's AreaID to
		/// equal this value.
		/// </summary>
		private int? mAreaParent;

		private bool mIsAutoGroup;

		#endregion

		#region Constructors

		/// <summary>
		/// Parameters stay null here, so Read or PrivateProjectAssignment must fill them before
		/// Parameters or IsValid is used.
		/// </summary>
		public DesignMesh() : base("Dummy DesignMesh")
		{
			mPlates = new FastSet<DesignPlate>();

			mParameters = null;
			mAreaParent = null;
			mIsAutoGroup = false;
		}

		public DesignMesh(string name, ConcreteSlabParameterBuilder templateParameters, int? areaParent, bool autoGroup) : base(name)
		{
			mPlates = new FastSet<DesignPlate>();

			// Cloning before freezing keeps the caller's builder separate from the one this mesh
			// holds.
			mParameters = templateParameters.Clone();
			mParameters.Freeze();
			mAreaParent = areaParent;
			mIsAutoGroup = autoGroup;
		}

		public DesignMesh(DesignMesh toCopy) : base(toCopy)
		{
			Debugging.AssertObject(toCopy, $"{nameof(toCopy)} sent to {nameof(DesignMesh)}");

			mPlates = new FastSet<DesignPlate>();

			// Plate references are shared with the source mesh, and this mesh subscribes to each
			// of them.
			Copy(toCopy);
		}

		private void Copy(DesignMesh toCopy)
		{
			Debugging.AssertObject(toCopy, $"{nameof(toCopy)} sent to {nameof(DesignMesh)}");

			// Detaching from the current plates first stops a reassigned mesh from still reacting
			// to plates it no longer holds.
			ClearPlates();

			foreach (var p in toCopy.mPlates)
			{
				mPlates.Add(p);
				Subscribe(p);
			}

			InternalAssignParameters(toCopy.Parameters);
			mAreaParent = toCopy.mAreaParent;
			mIsAutoGroup = toCopy.mIsAutoGroup;
		}

		#endregion

		#region TryConstruct

		public static DesignMesh TryConstruct(string name, DesignPlate templatePlate, bool autoGroup)
		{
			// Gives null when no reinforcement fits the plate's thickness or the plate cannot be
			// checked with the suggested parameters; manual plates give a null area parent.
			return InitParameters(templatePlate)
				.Map(parameters => parameters != null
					? new DesignMesh(name, parameters, (templatePlate.Plate as MeshedPlate)?.AreaID, autoGroup)
					: null);
		}

		private static ConcreteSlabParameterBuilder InitParameters(DesignPlate plate)
		{
			var parameters = new ConcreteSlabParameterBuilder();

			parameters.RebarXVector = SuggestRebarDirection(plate);
			parameters.Reinforcement = FitReinforcement(parameters.Reinforcement, plate.Plate.Thickness);

			return parameters.Reinforcement == null || !DesignController.CouldCheckPlate(parameters, plate) ? null : parameters;
		}

		private static ISlabReinforcement FitReinforcement(ISlabReinforcement initial, double thickness)
		{
			// If a two-mat layout does not fit the thickness, its one-layer form is tried; null
			// means neither fits.
			var fitted = initial.TryFitToThickness(thickness);
			if (fitted == null && initial is TwoMatReinforcement)
				fitted = initial.ToOneLayer().TryFitToThickness(thickness);
			return fitted;
		}

		private static ImmutableVector SuggestRebarDirection(DesignPlate plate)
		{
			var basePlate = new IXRARIX.Design.Plates.Model.DesignPlate(plate.ID, plate.Material, plate.Plate.ToImmutable());
			// Global X, Y and Z are tried in that order before the plate's local X, and the first
			// valid one wins; First throws if none is valid.
			return new[] { ImmutableVector.GlobalX, ImmutableVector.GlobalY, ImmutableVector.GlobalZ, plate.Plate.LocalX.ToImmutable() }
				.First(dir => ConcreteSlabCheckProcess.ReinfDirectionIsValid(basePlate, dir));
		}

		#endregion

		public override string IsValid()
		{
			// Returns null when valid, otherwise a message; parameter errors are reported before
			// plate errors.
			var parentCheck = mParameters.IsValid();
			if (parentCheck != null)
				return parentCheck;

			if (mPlates.Any())
			{
				var areaIDs = mPlates.Select(p => (p.Plate as MeshedPlate)?.AreaID).ToArray();
				var firstID = areaIDs[0];

				// For example, AreaIDs [5, null] give a mix of meshed and manual plates and fail
				// here.
				for (var i = 1; i < areaIDs.Length; i++)
				{
					if (firstID.HasValue != areaIDs[i].HasValue)
						return "Design meshes cannot include a mix of manual and meshed plates";
				}

				// With mAreaParent 5, AreaIDs [5, 7] fail on the second entry; manual plates pass
				// only when mAreaParent is null.
				foreach (var id in areaIDs)
				{
					if (id != mAreaParent)
						return "Meshed plates in a design mesh must all have the same parent area";
				}
			}

			return null;
		}

		public override void PrivateProjectAssignment(IBaseData idata)
		{
			var other = idata as DesignMesh;
			base.PrivateProjectAssignment(other);
			Copy(other);
		}

		public override void PrivateProjectDelete()
		{
			ClearPlates();
			base.PrivateProjectDelete();
		}

		#region Selection

		/// <summary>
		/// A mesh with plates passes selection through to them, and an empty mesh falls back to its
		/// own selection state.
		/// </summary>
		public override bool DefersSelection => mPlates.Any();

		public override bool IsSelected => mPlates.Any(m => m.IsSelected) || (!mPlates.Any() && base.IsSelected);

		public override void PrivateProjectSelect(SelectAction action)
		{
			foreach (var m in mPlates)
				m.PrivateProjectSelect(action);

			if (!mPlates.Any())
				base.PrivateProjectSelect(action);
		}

		#endregion

		#region Notification

		protected override void OnReferenceNotification(object sender, DataChangeEventArgs args)
		{
			// Only notifications from plates this mesh holds are handled, and only while ID is
			// above -1.
			if (ID > -1)
			{
				if (sender is DesignPlate m && mPlates.Contains(m))
				{
					if (args.State == DataState.NeedsDelete)
					{
						// The deleted plate is dropped and unsubscribed, then the change is
						// reported as a change to this mesh.
						InternalRemovePlate(m);
						NotifyModify(args);
					}
					else
					{
						if (args.State == DataState.Modified)
						{
							// Removing and adding the plate directly on the set leaves its event
							// subscription untouched.
							mPlates.Remove(m);
							mPlates.Add(m);
						}
						base.OnReferenceNotification(sender, args);
					}
				}
			}
		}

		#endregion Notification

		#region Read/Write

		private const int CURRENT_VERSION = 20180423;

		public override void Write(BinaryWriter stream)
		{
			//20180423	- PEXC removal.

			stream.Write(CURRENT_VERSION);

			base.Write(stream);

			mParameters.Write(stream);

			// -2 stands for no area parent; meshes with a parent write a plate count of zero, so
			// plate IDs are stored only for manual meshes.
			stream.Write(mAreaParent ?? -2);
			if (mAreaParent == null)
			{
				stream.Write(mPlates.Count);
				foreach (var m in mPlates)
					stream.Write(m.ID);
			}
			else
			{
				stream.Write(0);
			}

			stream.Write(mIsAutoGroup);
			// The version is written at both ends so Read can confirm through DoubleCheckVersion
			// that the whole record was consumed.
			stream.Write(CURRENT_VERSION);
		}

		public override void Read(BinaryReader stream, IReadReference project)
		{
			int version = ReadFile.CheckVersion(stream, nameof(DesignMesh), CURRENT_VERSION);

			base.Read(stream, project);

			mParameters = new ConcreteSlabParameterBuilder();
			mParameters.Read(stream);
			mParameters.Freeze();

			// Each plate ID read here is resolved through the project and subscribed through
			// InternalAddPlate.
			mAreaParent = stream.ReadInt32().Map(i => i == -2 ? null : (int?) i);
			var numPlates = stream.ReadInt32();
			for (var i = 0; i < numPlates; i++)
			{
				var p = project.ReadProjectID<DesignPlate>(stream);
				InternalAddPlate(p);
			}

			mIsAutoGroup = stream.ReadBoolean();

			// Older files hold one more boolean after the flag; it is read and dropped to keep the
			// stream aligned.
			if (version < 20180423)
			{
				var oldHasSlabEffects = stream.ReadBoolean();//discard
			}

			ReadFile.DoubleCheckVersion(stream, version);
		}

		public override void Read(XElement xData, IReadReference project)
		{
			base.Read(xData, project);

			mIsAutoGroup = XML.ParseBool(xData, "AutoGroup");
			// An AreaID of zero or less is read as no parent area.
			mAreaParent = XML.ParseInt(xData, "AreaID") <= 0 ? null : XML.ParseInt(xData, "AreaID");

			mParameters = new ConcreteSlabParameterBuilder();
			mParameters.Read(xData.Element("ConcreteSlabParameters"));
			mParameters.Freeze();

			foreach (var xPlateID in xData.Descendants("PlateID"))
			{
				// Plates are matched on the ID of their underlying plate; unmatched plates or
				// plates that fail CouldCheckPlate add a warning and are skipped.
				var dp = project.ObjectsByType<DesignPlate>()
					.FirstOrDefault(p => p.Plate.ID == DoubleUtility.TryParse(xPlateID.Value));
				if (dp == null)
					project.SetWarning("Unable to match a design plate(s) with the Legacy 'PlateID'");
				else if (DesignController.CouldCheckPlate(mParameters, dp))
					InternalAddPlate(dp);
				else
					project.SetWarning("Unable to add plate(s) to a Design Mesh.");
			}
		}

		#endregion

		#region Parameters

		public ConcreteSlabParameterBuilder Parameters
		{
			get
			{
				Debugging.CheckCondition(mParameters.IsFrozen);
				return mParameters;
			}
		}

		public void AssignParameterValues(ConcreteSlabParameterBuilder toCopy)
		{
			// CheckID guards the public mutators; the internal helpers skip it so construction and
			// reading can fill the mesh.
			CheckID();
			InternalAssignParameters(toCopy);
		}

		private void InternalAssignParameters(ConcreteSlabParameterBuilder toCopy)
		{
			Debugging.AssertObject(toCopy, $"parameters sent to {nameof(AssignParameterValues)}");

			mParameters = toCopy.Clone();
			mParameters.Freeze();
		}

		#endregion

		public int? AreaParent => mAreaParent;

		public bool IsAutoGroup
		{
			get => mIsAutoGroup;
			set
			{
				CheckID();
				mIsAutoGroup = value;
			}
		}

		#region IReadOnlyList Region

		public bool Contains(DesignPlate plate)
		{
			return mPlates.Contains(plate);
		}

		public IEnumerator<DesignPlate> GetEnumerator()
		{
			return mPlates.GetEnumerator();
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}

		public int Count => mPlates.Count;

		public DesignPlate this[int index] => mPlates[index];

		public void Add(DesignPlate plate)
		{
			CheckID();
			Debugging.AssertObject(plate, $"{nameof(plate)} sent to {nameof(DesignMesh)}.{nameof(Add)}");

			InternalAddPlate(plate);
		}

		private void InternalAddPlate(DesignPlate newPlate)
		{
			// Duplicates are caught by an assertion, not skipped.
			Debugging.AssertCondition(!mPlates.Contains(newPlate), "design mesh shouldn't contain duplicates");
			mPlates.Add(newPlate);
			Subscribe(newPlate);
		}

		public bool Remove(DesignPlate pM)
		{
			CheckID();
			return InternalRemovePlate(pM);
		}

		public void RemoveRange(IEnumerable<DesignPlate> plates)
		{
			// Each plate goes through Remove, so CheckID runs once per plate and plates not held
			// are ignored.
			foreach (var p in plates)
				Remove(p);
		}

		public void Clear()
		{
			CheckID();
			ClearPlates();
		}

		private void ClearPlates()
		{
			foreach (var plate in mPlates)
				Unsubscribe(plate);

			mPlates.Clear();
		}

		private bool InternalRemovePlate(DesignPlate plate)
		{
			// Unsubscribes only when the plate was actually held, and the result tells the caller
			// whether it was.
			if (mPlates.Remove(plate))
			{
				Unsubscribe(plate);
				return true;
			}
			else
			{
				return false;
			}
		}

		private void Unsubscribe(DesignPlate plate)
		{
			plate.ChangeEvent -= OnReferenceNotification;
		}

		private void Subscribe(DesignPlate plate)
		{
			plate.ChangeEvent += OnReferenceNotification;
		}

		#endregion
	}
}
