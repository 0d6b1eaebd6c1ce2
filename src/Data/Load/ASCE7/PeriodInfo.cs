/*
 * Holds the inputs for a building's approximate fundamental period: the calculation mode, a direct
 * period, the coefficient and exponent of the approximate method, and shear-wall data grouped into
 * sets. PeriodInfo is the immutable value that gets checked and compared, and its nested Builder
 * is the editable form shown in a property grid. ToBuilder and ToImmutable convert between the two
 * by copying every field. The Builder also resizes its three parallel wall lists when the set
 * count changes, edits single entries through string keys, and saves and loads itself in a fixed
 * binary order.
 */
#region Using directives
using IXRARIX.Core.Interfaces;
using IXRARIX.Core.Units;
using IXRARIX.Core.Utility;
using IXRARIX.Data.Load.Building_Codes.ASCE7;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using IXRARIX.Core.Utility.Reflection;
#endregion

namespace IXRARIX.Data.Load.ASCE7
{
	[DisplayName("Period Information")]
	public class PeriodInfo : IASCE7Data
	{
		#region Constructors

		/// <summary>
		/// Each sequence is copied with ToArray, so later edits to the caller's list, such as a
		/// Builder's, do not reach this instance; a null sequence throws here.
		/// </summary>
		public PeriodInfo
		(
			PeriodCalculation mode, 
			double ta, 
			double ct, 
			double ctExponent, 
			double baseArea, 
			int wallSets, 
			IEnumerable<int> wallsPerSet, 
			IEnumerable<double> webAreas, 
			IEnumerable<double> wallLengths
		)
		{
			Mode = mode;
			Ta = ta;
			CT = ct;
			CTExponent = ctExponent;
			BaseArea = baseArea;
			WallSets = wallSets;
			WallsPerSet = wallsPerSet.ToArray();
			WebAreas = webAreas.ToArray();
			WallLengths = wallLengths.ToArray();
		}

		#endregion

		#region Creation 

		public Builder ToBuilder() => new Builder(this);

		UIObject IASCE7Data.ToBuilder() => ToBuilder();

		#endregion

		#region Immutable Properties

		public PeriodCalculation Mode { get; }

		public double Ta { get; }

		public double CT { get; }

		public double CTExponent { get; }

		public double BaseArea { get; }

		public int WallSets { get; }

		public IReadOnlyList<int> WallsPerSet { get; }

		public IReadOnlyList<double> WebAreas { get; }

		public IReadOnlyList<double> WallLengths { get; }

		#endregion

		#region Validation

		public string IsValid()
		{
			// Returns the first failing message in the order listed, or null when all pass; for
			// example Ta = 0 yields "Ta must be positive." before any other check runs. The count
			// check comes before the per-item checks so a mismatch is reported as such rather than
			// as a bad item.
			return
				CheckPositive(nameof(Ta), Ta) ??
				CheckPositive(nameof(CT), CT) ??
				CheckPositive(nameof(CTExponent), CTExponent) ??
				CheckPositive(nameof(BaseArea), BaseArea) ??
				CheckPositive(nameof(WallSets), WallSets) ??
				CheckSameCount() ?? 
				CheckPositive(nameof(WallsPerSet), WallsPerSet) ??
				CheckPositive(nameof(WebAreas), WebAreas) ?? 
				CheckPositive(nameof(WallLengths), WallLengths);
		}

		private string CheckPositive(string name, double d)
		{
			return d > 0 ? null : name + " must be positive.";
		}
		/// <summary>
		/// WallSets and each wall count reach the double overload through implicit int-to-double
		/// conversion; every item is reported under the collection's name, not its index.
		/// </summary>
		private string CheckPositive(string name, IEnumerable<int> collection)
		{
			return collection.Select(i => CheckPositive(name, i)).FirstOrDefault(s => s != null);
		}
		private string CheckPositive(string name, IEnumerable<double> collection)
		{
			return collection.Select(i => CheckPositive(name, i)).FirstOrDefault(s => s != null);
		}

		/// <summary>
		/// Also rejects empty lists, so one wall set is the minimum that passes.
		/// </summary>
		private string CheckSameCount()
		{
			return WallsPerSet.Count < 1 || 
				   WallsPerSet.Count != WebAreas.Count || 
				   WallsPerSet.Count != WallLengths.Count ? 
					   "Walls per set, web areas, and wall lengths must have the same number of items." : null;
		}

		#endregion

		#region Equals

		public override bool Equals(object obj) => Equals(obj as PeriodInfo);

		/// <summary>
		/// Uses only WallSets, which Equals also compares, so equal instances always hash alike.
		/// </summary>
		public override int GetHashCode()
		{
			return WallSets;
		}

		public bool Equals(PeriodInfo other)
		{
			return other != null &&
				   Mode == other.Mode &&
				   DoubleUtility.Equals(Ta, other.Ta) &&
				   DoubleUtility.Equals(CT, other.CT) &&
				   DoubleUtility.Equals(CTExponent, other.CTExponent) &&
				   DoubleUtility.Equals(BaseArea, other.BaseArea) &&
				   WallSets == other.WallSets &&
				   WallsPerSet.SequenceEqual(other.WallsPerSet) &&
				   WebAreas.SequenceEqual(other.WebAreas, DoubleUtility.EqualityComparer) &&
				   WallLengths.SequenceEqual(other.WallLengths, DoubleUtility.EqualityComparer);
		}

		public static bool operator ==(PeriodInfo a, PeriodInfo b)
		{
			// ReferenceEquals covers two nulls or the same object; when only a is null the result
			// is false, and when only b is null Equals(null) returns false.
			return ReferenceEquals(a, b) || (a?.Equals(b) ?? false);
		}

		public static bool operator !=(PeriodInfo a, PeriodInfo b) => !(a == b);

		#endregion

		#region Defaults

		public static PeriodInfo Default { get; }

		static PeriodInfo()
		{
			// One set of a single wall with 1440 web area and 120 length, base area 14400, CT 0.02
			// and exponent 0.75, using the approximate-method mode.
			Default = new PeriodInfo(
				PeriodCalculation.Eqn_12_8_7,
				1, 0.02, 0.75,
				14400,
				1,
				new int[] { 1 },
				new double[] { 1440 },
				new double[] { 120 }
			);
		}

		#endregion

		#region Builder

		[DisplayName("Building Period")]
		public class Builder : UIObject, IReadWrite
		{
			#region Fields

			private const int Version = 20201022;

			/// <summary>
			/// The three lists below are parallel: index i of each describes wall set i + 1, and
			/// each holds mWallSets items, which the WallSets setter keeps true.
			/// </summary>
			private int mWallSets;
			private List<int> mWallsPerSet;
			private List<double> mWebAreaPerWallPerSet;
			private List<double> mLengthPerWallPerSet;

			private PeriodCalculation mMode;
			private double mTa;
			private double mCTCoefficient;
			private double mCTExp;
			private double mBaseArea;

			/// <summary>
			/// Built in the static constructor; the map itself is created on the first
			/// EnumConverter call for Mode.
			/// </summary>
			private static readonly Lazy<IReadOnlyDictionary<string, Enum>> mPeriodCalcMap;

			#endregion

			#region Construction

			/// <summary>
			/// A new Builder starts from PeriodInfo.Default.
			/// </summary>
			public Builder() : this(PeriodInfo.Default) { }
			public Builder(PeriodInfo p)
			{
				//  Set defaults to a single 120 ft long wall
				mWallSets = 1;
				mWallsPerSet = new List<int> { 1 };
				mWebAreaPerWallPerSet = new List<double> { 1440 };
				mLengthPerWallPerSet = new List<double> { 120 };

				mMode = PeriodCalculation.Eqn_12_8_7;
				mTa = 1;
				mCTCoefficient = 1;
				mCTExp = 1;
				mBaseArea = 1;

				Mode = p.Mode;
				Ta = p.Ta;
				CT = p.CT;
				CTExponent = p.CTExponent;
				BaseArea = p.BaseArea;
				// The backing field is set directly so the WallSets setter does not resize lists
				// that are replaced wholesale on the next lines.
				mWallSets = p.WallSets;
				mWallsPerSet = p.WallsPerSet.ToList();
				mWebAreaPerWallPerSet = p.WebAreas.ToList();
				mLengthPerWallPerSet =p.WallLengths.ToList();
			}

			#endregion

			#region Create

			public PeriodInfo ToImmutable()
			{
				// Passing the builder's own lists is fine because the PeriodInfo constructor
				// copies them.
				return new PeriodInfo(Mode, Ta, CT, CTExponent, BaseArea, WallSets, mWallsPerSet, mWebAreaPerWallPerSet, mLengthPerWallPerSet);
			}

			#endregion

			#region Properties General

			[DisplayName("Calculation Mode")]
			[Category("General")]
			[Description("The method used to calculate the approximate fundamental period of the structure.")]
			public PeriodCalculation Mode
			{
				get => mMode;
				set => mMode = value;
			}

			[DisplayName("Period, Ta")]
			[Category("General")]
			[Description("The approximate fundamental period of the structure.")]
			[Units(ETUnit.TIME_UNIT, ETUnitRange.POSITIVE_VALUE)]
			public double Ta
			{
				get => mTa;
				set => mTa = value;
			}

			#endregion

			#region Equation 12.8-7 | Approximate Method

			[DisplayName("CT")]
			[Category("Approximate Method")]
			[Description("The building period coefficient.")]
			[Units(ETUnit.UNITLESS_UNIT, ETUnitRange.POSITIVE_VALUE)]
			public double CT
			{
				get => mCTCoefficient;
				set => mCTCoefficient = value;
			}

			[DisplayName("x")]
			[Category("Approximate Method")]
			[Description("The building period exponent value.")]
			[Units(ETUnit.UNITLESS_UNIT, ETUnitRange.POSITIVE_VALUE)]
			public double CTExponent
			{
				get => mCTExp;
				set => mCTExp = value;
			}

			#endregion

			#region Equation 12.8-9 | Masonry/Concrete Shear Wall Structures

			[DisplayName("Base Area")]
			[Category("Masonry/Concrete Shear Wall Structures")]
			[Description("The area of the base of the structure.")]
			[Units(ETUnit.AREA_LARGE_UNIT, ETUnitRange.POSITIVE_VALUE)]
			public double BaseArea
			{
				get => mBaseArea;
				set => mBaseArea = value;
			}

			[DisplayName("Wall sets")]
			[Category("Masonry/Concrete Shear Wall Structures")]
			[Description("The number of shear wall sets within the structure.")]
			[IntValueRange(10, 1)]
			public int WallSets
			{
				get => mWallSets;
				// Shrinking from 3 to 1 removes items 1 and 2 from each list; growing from 1 to 3
				// appends two sets of one wall with 1440 web area and 120 length. A negative value
				// makes RemoveRange throw. InvalidateCategories runs because the number of per-set
				// entries shown has changed.
				set
				{
					if(mWallSets != value)
					{
						if(value < mWallSets)
						{
							mWallsPerSet.RemoveRange(value, mWallSets - value);
							mWebAreaPerWallPerSet.RemoveRange(value, mWallSets - value);
							mLengthPerWallPerSet.RemoveRange(value, mWallSets - value);
						}
						else
						{
							mWallsPerSet.AddRange(Enumerable.Repeat(1, value - mWallSets));
							mWebAreaPerWallPerSet.AddRange(Enumerable.Repeat(1440.0, value - mWallSets));
							mLengthPerWallPerSet.AddRange(Enumerable.Repeat(120.0, value - mWallSets));
						}

						mWallSets = value;

						InvalidateCategories();
					}
				}
			}

			/// <summary>
			/// Gets the total number of shear walls over all sets.
			/// </summary>
			[DisplayName("Total shear walls")]
			[Category("Masonry/Concrete Shear Wall Structures")]
			[Description("The total number of shear walls to consider as part of the Cw factor.")]
			public int TotalNumberOfWalls => mWallsPerSet.Sum();

			[Units(ETUnit.AREA_LARGE_UNIT)]
			[Category("Masonry/Concrete Shear Wall Structures")]
			[DisplayName("Total web area of shear walls")]
			[Description("The sum of web areas of all shear walls.")]
			public double TotalWebAreaOfWalls => mWallsPerSet.Zip(mWebAreaPerWallPerSet, (i, a) => i * a).Sum();

			[DisplayName("Total length of shear walls")]
			[Category("Masonry/Concrete Shear Wall Structures")]
			[Description("The sum of wall lengths of all shear walls.")]
			[Units(ETUnit.LENGTH_LARGE_UNIT)]
			public double TotalLengthOfWalls => mWallsPerSet.Zip(mLengthPerWallPerSet, (i, l) => i * l).Sum();

			#endregion

			#region Add/Remove Walls

			[Category("Number of walls PER SET")]
			[Description("The number of shear walls in each wall set.")]
			[IntValueRange(100, 1)]
			public Dictionary<string, int> WallsPerSet => mWallsPerSet.Select((x, i) => ($"Set {i + 1}: Number of walls", x)).ToDictionary(p => p.Item1, p => p.x);

			[Category("Shear wall web area PER WALL")]
			[Description("The web area of each shear wall within the wall set.")]
			[Units(ETUnit.AREA_LARGE_UNIT, ETUnitRange.POSITIVE_VALUE)]
			public Dictionary<string, double> WebAreas => mWebAreaPerWallPerSet.Select((x, i) => ($"Set {i + 1}: Web area per wall", x)).ToDictionary(p => p.Item1, p => p.x);

			[Category("Shear wall length PER WALL")]
			[Description("The length of each shear wall within the wall set.")]
			[Units(ETUnit.LENGTH_LARGE_UNIT, ETUnitRange.POSITIVE_VALUE)]
			public Dictionary<string, double> WallLengths => mLengthPerWallPerSet.Select((x, i) => ($"Set {i + 1}: Length per wall", x)).ToDictionary(p => p.Item1, p => p.x);

			#endregion

			#region Visible

			/// <summary>
			/// The Ta check runs first so the period is shown only in User mode. The three wall
			/// dictionaries sit in their own categories that the category switch does not match, so
			/// they are tied to the shear-wall mode by property name in the last switch.
			/// </summary>
			public override bool Visible(string propertyName, string categoryName)
			{
				switch(propertyName)
				{
					case nameof(Ta):
						return Mode == PeriodCalculation.User;
				}

				switch(categoryName)
				{
					case "Approximate Method":
						return Mode == PeriodCalculation.Eqn_12_8_7;
					case "Concrete/Steel Moment Frame Structures":
						return Mode == PeriodCalculation.Eqn_12_8_8;
					case "Masonry/Concrete Shear Wall Structures":
						return Mode == PeriodCalculation.Eqn_12_8_9;
				}

				switch(propertyName)
				{
					case nameof(WallsPerSet):
					case nameof(WebAreas):
					case nameof(WallLengths):
						return Mode == PeriodCalculation.Eqn_12_8_9;
				}

				return base.Visible(propertyName, categoryName);
			}

			#endregion

			#region Enum Conversion

			public override IReadOnlyDictionary<string, Enum> EnumConverter(string propertyName)
			{
				if(propertyName == nameof(Mode))
					return mPeriodCalcMap.Value;

				return base.EnumConverter(propertyName);
			}

			#endregion

			#region Set Dynamic Value

			/// <summary>
			/// After the matching list entry is updated, the call still goes on to the base
			/// implementation.
			/// </summary>
			public override void SetDynamicValue(string propertyName, string key, object value)
			{
				switch(propertyName)
				{
					case nameof(WallsPerSet):
						SetDict(mWallsPerSet, ref key, ref value);
						break;
					case nameof(WebAreas):
						SetDict(mWebAreaPerWallPerSet, ref key, ref value);
						break;
					case nameof(WallLengths):
						SetDict(mLengthPerWallPerSet, ref key, ref value);
						break;
				}

				base.SetDynamicValue(propertyName, key, value);
			}

			/// <summary>
			/// Splitting "Set 2: Web area per wall" on spaces and colons gives "Set", "2", "", ...
			/// so item 1 is the one-based set number and index 1 of the list is written. A key
			/// without a number there leaves the list unchanged; a value of another type makes the
			/// cast throw.
			/// </summary>
			private static void SetDict<T>(List<T> collection, ref string key, ref object value)
			{
				if(int.TryParse(key.Split(new[] { ' ', ':' })[1], out var i))
					collection[i - 1] = (T) value;
			}

			#endregion

			#region Read/Write

			public void Write(BinaryWriter stream)
			{
				// The version is written both first and last so Read can confirm the payload was
				// consumed in step; every field must stay in the same order as Read.
				stream.Write(Version);
				stream.Write((int) Mode);
				stream.Write(Ta);
				stream.Write(CT);
				stream.Write(CTExponent);
				stream.Write(BaseArea);
				stream.Write(WallSets);
				stream.WriteSeq(mWallsPerSet); 
				stream.WriteSeq(mWebAreaPerWallPerSet);
				stream.WriteSeq(mLengthPerWallPerSet);
				stream.Write(Version);
			}

			public void Read(BinaryReader stream)
			{
				var check = stream.CheckVersion(nameof(Builder), Version);

				Mode = (PeriodCalculation) stream.ReadInt32();
				Ta = stream.ReadDouble();
				CT = stream.ReadDouble();
				CTExponent = stream.ReadDouble();
				BaseArea = stream.ReadDouble();
				// Going through the WallSets setter resizes the three lists to the stored count
				// before their contents are read.
				WallSets = stream.ReadInt32();
				stream.ReadSeq(mWallsPerSet);
				stream.ReadSeq(mWebAreaPerWallPerSet);
				stream.ReadSeq(mLengthPerWallPerSet);

				// Compares against the version read at the start, using the trailing copy written
				// by Write.
				stream.DoubleCheckVersion(check);
			}

			#endregion

			#region Enum Converters

			static Builder()
			{
				// Maps each PeriodCalculation value from LoadUtilities.PeriodCalculationsTypes to
				// the text produced by its Name extension.
				mPeriodCalcMap = MakeLazyMap<PeriodCalculation>(LoadUtilities.PeriodCalculationsTypes, t => t.Name());
			}

			#endregion
		}

		#endregion
	}
}
