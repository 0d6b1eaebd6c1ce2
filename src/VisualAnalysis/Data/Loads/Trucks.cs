using IXRARIX.Core.Interfaces;
using IXRARIX.Core.Utility;
using IXRARIX.Data;
using IXRARIX.FEA.Load;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace IXRARIX.VisualAnalysis.Data.Loads
{
	/// <summary>
	/// An interface to retrieve the moving load truck database used during the program run
	/// This class is a singleton. There can only be one of this object in the program.
	/// </summary>
	public class Trucks : BaseDatabase
	{
		/// <summary>
		/// Built-in entries; the remove and modify paths refuse to touch these.
		/// </summary>
		private List<Truck> mIXRARIXData;
		/// <summary>
		/// User entries: the only list that is saved back to XML and the only one trucks may be
		/// removed from.
		/// </summary>
		private List<Truck> mUserData;
		/// <summary>
		/// Stays null until a user file has been read; while null, SaveUserChanges writes nothing,
		/// so user edits live only in memory.
		/// </summary>
		private FileInfo mUserPath;
		private static Trucks mDB;

		private Trucks()
				: base("Moving Load Trucks")
		{
			mIXRARIXData = new List<Truck>();
			mUserData = new List<Truck>();
			mUserPath = null;
		}

		/// <summary>
		/// The database of moving load trucks
		/// </summary>
		public static Trucks DB
		{
			get
			{
				Debugging.AssertObject(mDB, "Must load moving load trucks before using them.");
				return mDB;
			}
		}

		/// <summary>
		/// Loads all of the AIM moving load truck types
		/// </summary>
		public static IReadOnlyList<BaseDataError> LoadTrucks()
		{
			// Calling this twice would replace the catalogue, and callers holding trucks from the
			// old one would then be out of step with it.
			Debugging.AssertCondition(mDB == null, "Moving load trucks have already been loaded.");
			mDB = new Trucks();
			return mDB.ReadDatabase();
		}

		#region Read and Write Data

		protected override void SetData(bool user, XElement parent, FileInfo fileInfo)
		{
			// Only the user file is remembered; saving rewrites it with mUserData alone, so
			// built-ins never end up in it.
			if (user)
				mUserPath = fileInfo;
			foreach (var element in parent.Elements("Truck"))
			{
				#region Get the common data from XML
				//parse the type
				string typeStr = XML.ParseString(element, "Type", false);
				FEATruck.ETTruck type;
				// Any Type other than the two HS20 strings, including a missing one, becomes
				// GENERAL_TRUCK; saving writes "General" for it.
				if (typeStr == "HS20Long")
					type = FEATruck.ETTruck.HS_20_LONG;
				else if (typeStr == "HS20Short")
					type = FEATruck.ETTruck.HS_20_SHORT;
				else
					type = FEATruck.ETTruck.GENERAL_TRUCK;

				//parse general data
				string truckName = XML.ParseString(element, "Name", false);
				int axleCount = XML.ParseInt(element, "AxleCount");
				double laneLoad = XML.ParseDouble(element, "LaneLoad");

				//parse axle data
				List<FEAAxleLoad> allAxles = new List<FEAAxleLoad>();
				// Axles are read from flat MagnitudeN/OffsetN elements, N counted from 0; an
				// AxleCount of 3 reads Magnitude0..Magnitude2 and Offset0..Offset2. An AxleCount
				// of 0 or less gives a truck with no axles.
				for (int i = 0; i < axleCount; i++)
				{
					string key = "Magnitude" + i.ToString();
					double mag = XML.ParseDouble(element, key);
					key = "Offset" + i.ToString();
					double off = XML.ParseDouble(element, key);
					FEAAxleLoad temp = new FEAAxleLoad(mag, off);
					allAxles.Add(temp);
				}

				// Create the Moving Load Truck
				Truck mlTruck = new Truck(truckName, type, laneLoad, allAxles);

				#endregion

				if (user)
					mUserData.Add(mlTruck);
				else
					mIXRARIXData.Add(mlTruck);
			}
		}

		public void SaveUserChanges()
		{
			// The file is rebuilt from scratch on each save, so every user truck must still be in
			// mUserData at this point.
			if (mUserPath != null)
			{
				var elements = new XElement("Trucks");

				foreach (Truck truck in mUserData)
				{
					var xeTruck = new XElement("Truck");

					xeTruck.Add(new XElement("Name", truck.Name));
					xeTruck.Add(new XElement("LaneLoad", truck.LaneLoad));
					xeTruck.Add(new XElement("AxleCount", truck.AxleCount.ToString()));

					if (truck.Type == FEATruck.ETTruck.HS_20_SHORT)
						xeTruck.Add(new XElement("Type", "HS20Short"));
					else if (truck.Type == FEATruck.ETTruck.HS_20_LONG)
						xeTruck.Add(new XElement("Type", "HS20Long"));
					else
						xeTruck.Add(new XElement("Type", "General"));

					// Element names must match the MagnitudeN/OffsetN keys that SetData reads.
					for (int i = 0; i < truck.AxleCount; i++)
					{
						xeTruck.Add(new XElement("Magnitude" + i.ToString(), truck.AxleLoads[i].Magnitude));
						xeTruck.Add(new XElement("Offset" + i.ToString(), truck.AxleLoads[i].Offset));
					}

					elements.Add(xeTruck);
				}

				var saveDoc = new XDocument(elements);
				saveDoc.Save(mUserPath.FullName);
			}
		}

		#endregion

		/// <summary>
		/// The size of the database
		/// </summary>
		public override int ItemCount
		{
			get { return mIXRARIXData.Count + mUserData.Count; }
		}

		/// <summary>
		/// IXRARIX loads and user loads combined
		/// </summary>
		public IReadOnlyList<Truck> FullList
		{
			get
			{
				// A new list is built on every call, so callers cannot change the catalogue
				// through it; built-ins come first.
				List<Truck> list = new List<Truck>();
				list.AddRange(mIXRARIXData);
				list.AddRange(mUserData);
				return list;
			}
		}

		/// <summary>
		/// IXRARIX loads only (use FullList to get if it is user or IXRARIX loads)
		/// </summary>
		public IReadOnlyList<Truck> IXRARIXList
		{
			get
			{
				List<Truck> list = new List<Truck>();
				list.AddRange(mIXRARIXData);
				return list;
			}
		}

		/// <summary>
		/// The default database list
		/// </summary>
		public Truck Default
		{
			// The first built-in truck, or the first user truck when there are no built-ins; null
			// when both lists are empty.
			get { return FullList.FirstOrDefault(); }
		}

		/// <summary>
		/// Add a user input truck to the database
		/// </summary>
		/// <param name="truck">The truck to add</param>
		/// <returns>error(s) while trying to add the truck to the database.</returns>
		public string AddTruck(Truck truck)
		{
			string error = CanAddTruck(truck);
			if (error == null)
			{
				mUserData.Add(truck);
				// Each successful add rewrites the user file straight away.
				SaveUserChanges();
			}
			return error;
		}

		private string CanAddTruck(Truck newTruck, string ignoreName = null)
		{
			// Names must be unique across built-in and user trucks; the comparison is exact and
			// case-sensitive.
			foreach (Truck truck in FullList)
			{
				if (newTruck.Name == truck.Name)
				{
					// ignoreName lets a modified truck keep the name of the truck it replaces.
					if (ignoreName == null || ignoreName != truck.Name)
						return "A moving load truck with this name already exists";
				}
			}

			return null;
		}

		/// <summary>
		/// Remove a user truck from the data source and from this list.
		/// </summary>
		/// <param name="truck">The truck to remove.</param>
		/// <returns>Error message(s) for why this shouldn't be done yet</returns>
		public string RemoveTruck(Truck truck)
		{
			string error = CanRemoveTruck(truck);
			if (error == null)
			{
				// Names are unique, so exactly one user truck is expected to match; matching is by
				// name, not by reference.
				Debugging.AssertCondition(mUserData.RemoveAll(t => t.Name == truck.Name) == 1,
						"thought we could remove the truck, but we failed?");
				SaveUserChanges();
			}
			return error;
		}

		private string CanRemoveTruck(Truck truck)
		{
			// The user list is checked first, so a name found there is removable regardless of the
			// built-in list.
			if (mUserData.Any(t => t.Name == truck.Name))
				return null;
			if (mIXRARIXData.Any(t => t.Name == truck.Name))
				return string.Format("{0} is a system truck, only custom (user) trucks can be deleted", truck.Name);
			return string.Format("Could not remove {0}, no trucks with that name exist in the database.", truck.Name);
		}

		/// <summary>
		/// Modify a truck (not related to interface or binding)
		/// </summary>
		/// <param name="original">Original truck to modify</param>
		/// <param name="template">Template with modified values</param>
		/// <param name="error">Error message</param>
		/// <returns>Success.</returns>
		internal bool ModifyTruck(Truck original, Truck template, out string error)
		{
			Debugging.AssertObject(original, "original sent to ModifyTruck");
			Debugging.AssertObject(template, "template sent to ModifyTruck");

			// Can we remove the original?
			error = CanRemoveTruck(original);
			if (error != null)
				return false;

			// Can we add the new version of the truck to it's new spot?
			error = CanAddTruck(template, original.Name);
			if (error != null)
				return false;

			// Remove the truck
			error = RemoveTruck(original);
			Debugging.AssertCondition(error == null, "thought we could modify truck (remove original), but it failed");
			error = AddTruck(template);
			Debugging.AssertCondition(error == null, "thought we could modify truck (add template), but it failed");

			return true;
		}

		protected override void SetNeedToClose(IEnumerable<BaseDataError> errors)
		{
			// Catalogue errors are downgraded so that none of them makes the program close.
			Debugging.AssertObject(errors, "errors sent to SetNeedToClose");

			foreach (var error in errors)
			{
				if (error != null)
					error.ProgramNeedsToClose = false;
			}
		}

		#region Write

		internal void WriteTruck(BinaryWriter stream, Truck truck)
		{
			// The same marker is written before and after the truck; ReadTruck checks both to
			// detect a misaligned stream.
			stream.Write(20150107);
			truck.Write(stream);
			stream.Write(20150107);
		}
		#endregion

		#region Read

		public Truck ReadTruck(BinaryReader stream, IReadReference project)
		{
			int version = ReadFile.CheckVersion(stream, "Trucks", 20150107);
			Truck temp = new Truck(stream, project);
			ReadFile.DoubleCheckVersion(stream, version);
			// The truck read from the project is swapped for the catalogue entry with the same
			// name when one exists.
			return GetOrAdd(temp);
		}

		public Truck ReadTruck(XElement xTruck, IReadReference project)
		{
			Truck temp = new Truck(xTruck, project);
			return GetOrAdd(temp);
		}

		private Truck GetOrAdd(Truck truck)
		{
			// Matching is by name only; if a catalogue entry exists, its values win and the values
			// read from the project are dropped.
			var spectrum = FullList.FirstOrDefault(t => t.Name == truck.Name);
			if (spectrum == null)
			{
				// An unknown truck from a project becomes a user truck and is saved to the user
				// file when a path is set.
				Debugging.AssertCondition(AddTruck(truck) == null, "failed to add moving load truck during read");
				spectrum = truck;
			}
			Debugging.AssertObject(spectrum, "failed to produce a truck in GetOrAdd");
			return spectrum;
		}
		#endregion
	}
}
