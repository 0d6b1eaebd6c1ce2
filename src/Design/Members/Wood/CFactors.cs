using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.IO;
using System.Linq;
using IXRARIX.Core.Interfaces;
using IXRARIX.Core.Utility;

namespace IXRARIX.Design.Members.Wood
{
	/// <summary>
	/// Immutable set of per-factor options; every change returns a new instance, so a shared
	/// instance such as Default is never altered by callers.
	/// </summary>
	public sealed class CFactors
	{
		#region local
		private readonly ImmutableDictionary<CFactor, CFactorInfo> mFactorDictionary;
		/// <summary>
		/// Starts from every factor set to Calculate, then sets these five; any factor not listed
		/// here stays Calculate.
		/// </summary>
		private static readonly CFactors Default_cFactors = new CFactors()
			.WithOverride(CFactor.Cincising, CFactorInfo.Ignore)
			.WithOverride(CFactor.Cr, CFactorInfo.Ignore)
			.WithOverride(CFactor.CT, CFactorInfo.Ignore)
			.WithOverride(CFactor.Cc, CFactorInfo.Override(1.0))
			.WithOverride(CFactor.Cb, CFactorInfo.Ignore);
		#endregion

		#region Constructors
		/// <summary>
		/// The constructor that should only be used once.
		/// It defines the default values of the CFactors.
		/// </summary>
		private CFactors()
		{
			// One Calculate entry per enum member, so Info and the Is* checks never miss a key on
			// this path.
			mFactorDictionary = EnumHelpers.EnumerateEnum<CFactor>()
				.Aggregate(ImmutableDictionary<CFactor, CFactorInfo>.Empty,
					(dict, cFactor) => dict.Add(cFactor, CFactorInfo.Calculate));
		}

		private CFactors(ImmutableDictionary<CFactor, CFactorInfo> dictionary)
		{
			mFactorDictionary = dictionary;
		}

		public static CFactors Default
		{
			get => Default_cFactors;
		}
		#endregion

		/// <summary>
		/// Throws KeyNotFoundException if the factor has no entry, which can happen for a set read
		/// from a file that omits it.
		/// </summary>
		public CFactorInfo Info(CFactor factor) => mFactorDictionary[factor];

		/// <summary>
		/// Was a particular CFactor option set to override the value.
		/// </summary>
		public bool IsFactorOverriden(CFactor factor) => mFactorDictionary[factor].UseOption == CFactorOption.Override;

		/// <summary>
		/// Is a particular CFactor Ignored.
		/// This means that the factor is set to 1.0 but will still show up in the DC stress
		/// ration report as being 1.0.
		/// </summary>
		public bool IsFactorIgnore(CFactor factor) => mFactorDictionary[factor].UseOption == CFactorOption.Ignore;

		/// <summary>
		/// Whether any CFactor is being overridden,
		/// </summary>
		public bool AnyOverrides => mFactorDictionary.Any(c => IsFactorOverriden(c.Key));

		/// <summary>
		/// Whether a (Non CC) CFactor is being overridden,
		/// </summary>
		public bool AnyAdvLevelOverrides => mFactorDictionary
			.Select(pair => pair.Key)
			.Any(c => c != CFactor.Cc && IsFactorOverriden(c));

		/// <summary>
		/// Return a new dictionary where the option and given factor have been overridden.
		/// </summary>
		public CFactors WithOverride(CFactor option, CFactorInfo info)
			=> new CFactors(mFactorDictionary.SetItem(option, info));

		/// <summary>
		/// Method used to determine if any CFactor info is valid.
		/// </summary>
		/// <returns>Returns null if all factors are valid.  Otherwise returns string that contains
		/// the reason why the CFactor is not valid.</returns>
		public string IsValid() => mFactorDictionary.Select(i => i.Value.IsValid(i.Key)).FirstOrDefault(e => e != null);
		#region File Methods
		public void Write(BinaryWriter stream)
		{
			// Same version number written before and after the entries so the reader can check
			// both ends of the block.
			stream.Write(20200916); //version number
			// The count is written first because the reader reads exactly this many pairs back.
			stream.Write(mFactorDictionary.Count);
			foreach (var keyValue in mFactorDictionary)
			{
				WoodParameterEnums.WriteCFactor(stream, keyValue.Key);
				keyValue.Value.Write(stream);
			}
			stream.Write(20200916); //version number
		}

		public CFactors(BinaryReader stream)
		{
			//Make sure the correct parameter object is being read
			int vnum = ReadFile.CheckVersion(stream, "CFactors", 20200916);
			// Entries are read in the order Write produced them; a duplicate factor in the file
			// makes dict.Add throw.
			int count = stream.ReadInt32();
			mFactorDictionary = Enumerable.Range(0, count)
				.Aggregate(ImmutableDictionary<CFactor, CFactorInfo>.Empty, (dict, i) =>
				{
					//Read the CFactors until all have been read
					CFactor cFactor = WoodParameterEnums.ReadCFactor(stream);
					CFactorInfo info = new CFactorInfo(stream);
					return dict.Add(cFactor, info);
				});
			// Files older than this version carry no Cb entry, so it is added as Ignore to match
			// Default; for these files Add would throw if Cb were already present.
			if(vnum < 20200916)
			{
				mFactorDictionary = mFactorDictionary.Add(CFactor.Cb, CFactorInfo.Ignore);
			}
			// Must come after all entries are read, since it checks the trailing version number.
			ReadFile.DoubleCheckVersion(stream, vnum);
		}
		#endregion

		#region Equality
		public override bool Equals(Object obj) => Equals(obj as CFactors);

		/// <summary>
		/// Uses only the count, so equal sets always share a hash; it is coarse but stays
		/// consistent with Equals.
		/// </summary>
		public override int GetHashCode() => mFactorDictionary.Count;

		/// <summary>
		/// Compares in enumeration order with SequenceEqual, relying on two dictionaries with the
		/// same keys enumerating them in the same order.
		/// </summary>
		public bool Equals(CFactors other) =>
			Object.ReferenceEquals(other, null)
				? false
				: mFactorDictionary.SequenceEqual(other.mFactorDictionary, CompareCFactors.Instance);

		private class CompareCFactors : IEqualityComparer<KeyValuePair<CFactor, CFactorInfo>>
		{
			public static CompareCFactors Instance { get; } = new CompareCFactors();

			public bool Equals(KeyValuePair<CFactor, CFactorInfo> x, KeyValuePair<CFactor, CFactorInfo> y) => (x.Key == y.Key) && (x.Value == y.Value);

			public int GetHashCode(KeyValuePair<CFactor, CFactorInfo> obj) => (int)obj.Key;
		}

		public static bool operator ==(CFactors a, CFactors b)
		{
			if(ReferenceEquals(a, b))
			{
				return true;
			}
			if(ReferenceEquals(a, null) || ReferenceEquals(b, null))
			{
				return false;
			}
			return a.Equals(b);
		}

		public static bool operator !=(CFactors a, CFactors b) => !(a == b);
		#endregion
	}

	/// <summary>
	/// Container used to record information about a particular CFactor.
	/// </summary>
	public sealed class CFactorInfo
	{
		#region Local
		/// <summary>
		/// Calculate and Ignore are shared single instances; only Override creates a new object
		/// each time.
		/// </summary>
		private static readonly CFactorInfo SCalculateValue = new CFactorInfo(CFactorOption.Calculate, null);

		private static readonly CFactorInfo SIgnoreValue = new CFactorInfo(CFactorOption.Ignore, null);

		private readonly CFactorOption mOption;

		private readonly double? mValue;
		#endregion

		#region Statics
		public static CFactorInfo Calculate => SCalculateValue;

		public static CFactorInfo Ignore => SIgnoreValue;

		public static CFactorInfo Override(double v) => new CFactorInfo(CFactorOption.Override, v);
		#endregion

		#region Constructors
		private CFactorInfo(CFactorOption option, double? value)
		{
			mOption = option;
			mValue = value;
		}
		#endregion

		/// <summary>
		/// Flag to indicate if this CFactor should be ignored or calculated or overridden.
		/// </summary>
		public CFactorOption UseOption => mOption;

		/// <summary>
		/// Value that the CFactor should be if the <see cref="UseOption"/> is Override.
		/// </summary>
		public double? Value => mValue;

		#region Methods
		/// <summary>
		/// Method used to determine if the information in this class is valid.
		/// Null means valid.
		/// Otherwise returns the string containing the reason why it is not valid.
		/// </summary>
		public string IsValid(CFactor factor) => IsValid(WoodParameterEnums.LongName(factor));

		/// <summary>
		/// Method used to determine if the information in this class is valid.
		/// Null means valid.
		/// Otherwise returns the string containing the reason why it is not valid.
		/// </summary>
		public string IsValid(string factorName)
		{
			// Value is null for Calculate and Ignore, and a lifted comparison with null is false,
			// so only Override is checked. Any value at or below tolerance, such as 0 or -0.5, is
			// rejected.
			if(UseOption == CFactorOption.Override &&
				Value <= DoubleUtility.Tolerance)
			{
				return factorName + " must be greater than zero.";
			}

			return null;
		}
		#endregion

		#region File Methods
		public void Write(BinaryWriter stream)
		{
			stream.Write(20161006); //version number
			stream.Write((short)UseOption);
			// The nullable value is written even when not Override, so the read side must always
			// read it back.
			ReadFile.WriteNull(Value, stream);
			stream.Write(20161006); //version number
		}

		public CFactorInfo(BinaryReader stream)
		{
			//Make sure the correct parameter object is being read
			int vnum = ReadFile.CheckVersion(stream, "CFactorInfo", 20161006);
			mOption = (CFactorOption)stream.ReadInt16();
			mValue = ReadFile.ReadNullDouble(stream);
			ReadFile.DoubleCheckVersion(stream, vnum);
		}
		#endregion

		#region Equality
		public override bool Equals(Object obj) => Equals(obj as CFactorInfo);

		/// <summary>
		/// Hash uses the option only, because Equals compares values within a tolerance and exact
		/// value hashes could differ for equal objects.
		/// </summary>
		public override int GetHashCode() => (int)UseOption;

		public bool Equals(CFactorInfo other) =>
			Object.ReferenceEquals(other, null)
				? false
				: UseOption == other.UseOption &&
					DoubleUtility.Equals(Value, other.Value);

		public static bool operator ==(CFactorInfo a, CFactorInfo b)
		{
			if(ReferenceEquals(a, b))
			{
				return true;
			}
			if(ReferenceEquals(a, null) || ReferenceEquals(b, null))
			{
				return false;
			}
			return a.Equals(b);
		}

		public static bool operator !=(CFactorInfo a, CFactorInfo b) => !(a == b);
		#endregion
	}
}
