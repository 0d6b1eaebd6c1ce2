using System;
using System.Collections.Generic;
using System.Linq;
using IXRARIX.Core.Utility;


namespace IXRARIX.FEA.Load
{
	/// <summary>
	/// Axle load for a moving load truck
	/// </summary>
	public class FEAAxleLoad
	{
		/// <summary>
		/// Constructor
		/// </summary>
		public FEAAxleLoad()
		{
			mMagnitude = 0.0;
			mOffset = 0.0;
		}

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="magnitude">Axle load magnitude</param>
		/// <param name="offset">Axle offset</param>
		public FEAAxleLoad(double magnitude, double offset)
		{
			mMagnitude = magnitude;
			mOffset = offset;
		}

		/// <summary>
		/// Load magnitude
		/// </summary>
		public double Magnitude { get { return mMagnitude; } }

		/// <summary>
		/// Load offset
		/// </summary>
		public double Offset { get { return mOffset; } }

        private readonly double mMagnitude;
        private readonly double mOffset;
	} // End of class FEAAxleLoad


    /// <summary>
    /// A truck that applies loads along a path across the model
    /// </summary>
    /// <remarks>
    /// Defines a group of axle loads that stay in a prescribed spatial relationship to one another.
    /// These axle loads apply to members and plates.  If a plate, for loading it is assumed to be
    /// continuous and have no supports or internal bodies:  think of a Bridge deck, for example. The
    /// axle load magnitude is the current intensity of the load in the plate.  It is assumed that the
    /// axle load acts on a quanity commensurate with its local X-direction.
    /// </remarks>
	public class FEATruck
	{
		/// <summary>
		/// Predefined vehicle types
		/// </summary>
		public enum ETTruck
		{
			/// <summary>
			/// General case, specifically truck for AASHTO HS20 44
			/// </summary>
			GENERAL_TRUCK = 0,

			/// <summary>
			/// Truck for AASHTO HS 20 64, short span
			/// </summary>
			HS_20_SHORT = 1,

			/// <summary>
			/// Truck for AASHTO HS 20 64, long span
			/// </summary>
			HS_20_LONG = 2
		} // End of enum FEATruck.ETTruck

		/// <summary>
		/// Truck names
		/// </summary>
		public string[] TruckNames = 
		{
			"General Truck",
			"HS 20 Short",
			"HS 20 Long"
		};

		/// <summary>
		/// Constructor
		/// </summary>
		public FEATruck()
		{
			mName = "";
			mType = ETTruck.GENERAL_TRUCK;
			mUniformLoadMagnitude = 0.0;
			mLoads = new List<FEAAxleLoad>();
		}


		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="type">Truck type</param>
		/// <param name="laneLoad">Lane load for the truck definition</param>
		/// <param name="axles">List of axle definitions for the truck</param>
		/// <param name="name">User-defined truck name</param>
		/// <remarks>It is highly recommended that each constructor set the lane load to ZERO.  This load should
		/// be set externally.</remarks>
		public FEATruck(ETTruck type, double laneLoad, IEnumerable<FEAAxleLoad> axles, string name)
		{
			// Overwritten by the name assignment a few lines below.
			mName = "";
			mType = type;
			mUniformLoadMagnitude = laneLoad;

			mName = name;
			// SetupLoads runs before the axle list is assigned so that a general truck's axles are
			// not wiped by the reset inside it.
			SetupLoads();

			if (type == ETTruck.GENERAL_TRUCK)
			{
				if (axles != null)
				{
					// Only a general truck takes the caller's axles; for predefined types the
					// axles set by SetupLoads are kept and the argument is ignored.
					mLoads = axles.ToList();
				}
				else
					mLoads = new List<FEAAxleLoad>();
			}


		} // End of FEATruck constructor

		/// <summary>
		/// Uniform load component of this truck structure, normally zero
		/// </summary>
		public double UniformLoad { get { return mUniformLoadMagnitude; } }


		/// <summary>
		/// Truck type
		/// </summary>
		public ETTruck Type
		{
			get { return mType; }
			set
			{
				mType = value;
				// Changing the type rebuilds the axle list, discarding any axles added by hand,
				// and for predefined types also resets the uniform load to zero.
				SetupLoads();
			}
		} // End of property Type

    
		/// <summary>
		/// Number of axle loads defining this truck
		/// </summary>
		public int AxleLoads
		{
			get
			{
				if (mLoads != null)
				{
					return mLoads.Count;
				}
				else
					return 0;
			}
		} // End of property AxleLoads


		/// <summary>
		/// Unload all axle loads from this truck
		/// </summary>
		public void RemoveAxleLoads()
		{
			mLoads = new List<FEAAxleLoad>();
		} // End of RemoveAxleLoads


		/// <summary>
		/// Get the indicated axle load definition
		/// </summary>
		/// <param name="index">Definition index, zero-based</param>
		/// <returns>If available, the indicated axle load; otherwise returns null</returns>
		public FEAAxleLoad GetAxleLoad(int index)
		{
			if (mLoads != null)
			{
				if (index >= 0 && index < mLoads.Count)
				{
					return mLoads[index];
				}
				else
				{
					return null;
				}
			}

			return null;
		} // End of GetAxleLoad


		/// <summary>
		/// Add a new axle load to this vehicle
		/// </summary>
		/// <param name="magnitude">Magnitude</param>
		/// <param name="offset">Offset</param>
		public void AddAxleLoad(double magnitude, double offset)
		{
			FEAAxleLoad newAxle = new FEAAxleLoad(magnitude, offset);

			// An axle at an offset that already exists is dropped silently rather than replacing
			// the existing one; offsets are compared exactly.
			if ((mLoads.FindIndex(l => l.Offset == offset)) == -1)
			{
				mLoads.Add(newAxle);
			}

			// The list is kept sorted by offset after each insertion so index order matches
			// position along the truck.
			mLoads.Sort((x, y) => x.Offset.CompareTo(y.Offset));
		} // End of AddAxleLoad


		/// <summary>
		/// The start of the load data for this truck; used to arrange loads starting at the
		/// first node on the bridge.
		/// </summary>
		public double LoadStart
		{
			get
			{
				if ((mLoads == null) || (mLoads.Count < 1))
				{
					return 0.0;
				}

				// Sorting again here guards against axles arriving unsorted from the constructor's
				// list, so the first entry is the smallest offset.
				mLoads.Sort((x, y) => x.Offset.CompareTo(y.Offset));

				return mLoads[0].Offset;
			}
		} // End of property LoadStart


		/// <summary>
		/// Length of the axle load zone from axle 1 to the last, used to determine the
		/// number of load cases required for a bridge of a given in-plane length
		/// </summary>
		public double LoadLength
		{
			get
			{
				// Fewer than two axles give zero length, since a single axle spans no distance.
				if ((mLoads == null) || (mLoads.Count < 2))
				{
					return 0.0;
				}

				mLoads.Sort((x, y) => x.Offset.CompareTo(y.Offset));

				// For example, axles at 0, 168 and 336 give a length of 336 minus 0, that is 336.
				return mLoads[mLoads.Count - 1].Offset - mLoads[0].Offset;
			}
		} // End of property LoadLength


		/// <summary>
		/// Setup loads for predefined vehicles 
		/// </summary>
		/// <remarks>
		/// Truck types:
		///		HS_20_SHORT = AASHTO 
		///		HS_20_LONG = AASHTO 
		/// </remarks>
		private void SetupLoads()
		{
			// The list is always reset; for a general truck it stays empty until axles are
			// supplied or added.
			mLoads = new List<FEAAxleLoad>();

			switch (mType)
			{
				case ETTruck.HS_20_SHORT:
					FEAAxleLoad ax1 = new FEAAxleLoad(-32.0, 0.0);
					FEAAxleLoad ax2 = new FEAAxleLoad(-32.0, 168.0);
					FEAAxleLoad ax3 = new FEAAxleLoad(-8.0, 336.0);
					mLoads.Add(ax1);
					mLoads.Add(ax2);
					mLoads.Add(ax3);

                    mUniformLoadMagnitude = 0.0;

					break;
				case ETTruck.HS_20_LONG:
					FEAAxleLoad ll1 = new FEAAxleLoad(-32.0, 0.0);
					FEAAxleLoad ll2 = new FEAAxleLoad(-32.0, 360.0);
					FEAAxleLoad ll3 = new FEAAxleLoad(-8.0, 528.0);
					mLoads.Add(ll1);
					mLoads.Add(ll2);
					mLoads.Add(ll3);

                    mUniformLoadMagnitude = 0.0;

					break;
			} // End of switch
		} // End of SetupLoads




		/// <summary>
		/// Vehicle or load name
		/// </summary>
		public string Name
		{
			get
			{
				// Predefined trucks report their fixed entry from TruckNames, indexed by the enum
				// value, so a user-set name is only visible for general trucks.
				if (mType == ETTruck.GENERAL_TRUCK)
				{
					return mName;
				}
				else
					return TruckNames[(int)mType];
			}
			set
			{
				mName = value;
			}
		} // End of property Name


		private ETTruck mType;
		private string mName;
		private List<FEAAxleLoad> mLoads;
        private double mUniformLoadMagnitude;
	} // End of class FEATruck
}
