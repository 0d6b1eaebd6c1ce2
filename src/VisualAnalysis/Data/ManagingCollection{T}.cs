/*
 * A base collection for named items that hands out unique names, checks items against each other,
 * and records adds, removals and edits into a Change. Generated names are a prefix plus a
 * three-digit number; the prefix is an override if one is set, otherwise the subclass's default.
 * Add, AddRange, Remove and Modify report failure through change.ErrorMsg. Modify passes IsValid
 * to ManagingCollection.ModifyData as its final check. Subclasses supply DefaultPrefix and may
 * override the pairwise Validate(T, T), which both Validate(T) and IsValid use.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using IXRARIX.Core.Interfaces;
using IXRARIX.Core.Utility;
using IXRARIX.Data;
using IXRARIX.Data.Management;
namespace IXRARIX.VisualAnalysis.Data
{
	public abstract class ManagingCollection<T> : DataCollection<T>, IManagingCollection where T : BaseData, new()
	{
		/// <summary>
		/// Null means NamePrefix falls back to DefaultPrefix.
		/// </summary>
		private string mPrefixOverride;

		protected readonly string mTypeName;

		private readonly bool mEnforceUniqueNames;

		protected abstract string DefaultPrefix
		{
			get;
		}

		public string NamePrefix
		{
			get
			{
				return this.mPrefixOverride ?? this.DefaultPrefix;
			}
			set
			{
				Debugging.AssertString(value, "name prefix can't be empty");
				this.mPrefixOverride = value;
				// Setting the prefix to the default stores null, the same state ResetNamePrefix
				// gives.
				if (this.mPrefixOverride == this.DefaultPrefix)
				{
					this.mPrefixOverride = null;
				}
			}
		}

		public Type DataType
		{
			get
			{
				return typeof(T);
			}
		}

		public string TypeName
		{
			get
			{
				return this.mTypeName;
			}
		}

		public ManagingCollection(string typeName)
		{
			Debugging.AssertString(typeName, "type name can't be empty");
			this.mPrefixOverride = null;
			this.mTypeName = typeName;
			this.mEnforceUniqueNames = true;
		}

		public ManagingCollection(string typeName, bool enforceUniqueNames) : this(typeName)
		{
			this.mEnforceUniqueNames = enforceUniqueNames;
		}

		public void ResetNamePrefix()
		{
			this.mPrefixOverride = null;
		}

		public string NextName()
		{
			return this.NextName(this.NamePrefix);
		}

		public string NextName(string prefix)
		{
			// The format pads the number to three digits, so prefix "M" with number 7 gives
			// "M007".
			return NameGenerator.Generate(prefix + "{0:000}", from n in this select n.Name, true, 1);
		}

		public string NextNameFromSuggestion(string suggestedName)
		{
			if (string.IsNullOrWhiteSpace(suggestedName))
			{
				return this.NextName();
			}
			// A suggestion that no existing name matches is returned unchanged.
			if (!NameComparer.WouldDuplicate(this, suggestedName))
			{
				return suggestedName;
			}
			string text;
			// A taken name with no prefix to build on falls back to the current prefix.
			if (!NameComparer.HasNamePrefix(suggestedName, out text))
			{
				return this.NextName();
			}
			// For example, if "M007" is taken and the highest existing index under "M" is 12, the
			// result is "M013".
			int startIndex = this.MaxNameIndex(text) + 1;
			return text + startIndex.ToString("000");
		}

		public string NameOf(string name)
		{
			// The prefix of a name, e.g. "M" of "M012"; null when the name has none.
			return NameComparer.HasNamePrefix(name, out string prefix) ? prefix : null;
		}

		public int MaxNameIndex(string prefix)
		{
			return NameComparer.MaxNameIndex(from o in this select o.Name, prefix);
		}

		public T Find(string name)
		{
			// Returns the first match, or null when no item matches.
			return (from n in this
			where NameComparer.AreEqual(n, name, false)
			select n).FirstOrDefault<T>();
		}

		public string Validate(T newItem)
		{
			// With uniqueness turned off by the constructor, only the pairwise checks apply.
			if (this.mEnforceUniqueNames && NameComparer.WouldDuplicate(this, newItem))
			{
				return string.Format("{0} names must be unique.", this.mTypeName);
			}
			// Returns the first pairwise error against any existing item, or null when all pass.
			foreach (T iObject in this)
			{
				string text = this.Validate(newItem, iObject);
				if (text != null)
				{
					return text;
				}
			}
			return null;
		}

		public override string IsValid()
		{
			string text = base.IsValid();
			if (text != null)
			{
				return text;
			}
			// Checks run in order: base rules, then name uniqueness, then pairwise rules; the
			// first failure is returned.
			if (this.mEnforceUniqueNames && !this.NamesAreValid())
			{
				return this.mTypeName + " names must be unique.";
			}
			return this.SelfCompare();
		}

		protected virtual string SelfCompare()
		{
			// Each unordered pair is compared once; for example, 4 items give 6 calls.
			for (int i = 0; i < base.Count; i++)
			{
				T iObject = this[i];
				for (int j = i + 1; j < base.Count; j++)
				{
					T jObject = this[j];
					string text2 = this.Validate(iObject, jObject);
					if (text2 != null)
					{
						return text2;
					}
				}
			}
			return null;
		}

		private bool NamesAreValid()
		{
			return !NameComparer.ContainsDuplicates(this);
		}

		protected virtual string Validate(T iObject, T jObject)
		{
			// By default, every pair is accepted.
			return null;
		}

		public void Add(T toAdd, Change change)
		{
			Debugging.AssertObject(toAdd, string.Format("toAdd sent to {0} Add", this.mTypeName));
			// On failure, the item is not added and the change gets only the error message.
			change.ErrorMsg = toAdd.IsValid();
			if (change.ErrorMsg == null)
			{
				change.ErrorMsg = this.Validate(toAdd);
				if (change.ErrorMsg == null)
				{
					this.Add(toAdd);
					change.Add(toAdd);
				}
			}
		}

		public void AddRange(IEnumerable<T> items, Change change)
		{
			Debugging.AssertObject(items, string.Format("items sent to {0} AddRange", this.mTypeName));
			// Stops at the first failure; items added before it stay in both the collection and
			// the change.
			foreach (T item in items)
			{
				this.Add(item, change);
				if (change.ErrorMsg != null)
				{
					break;
				}
			}
		}

		public bool Remove(T toRemove, Change change)
		{
			Debugging.AssertObject(toRemove, string.Format("toRemove sent to {0} Remove", this.mTypeName));
			if (this.Remove(toRemove))
			{
				change.Remove(toRemove);
				return true;
			}
			change.ErrorMsg = string.Format("{0} to remove does not exist.", this.mTypeName);
			return false;
		}

		public virtual void Modify(T original, T template, Change change)
		{
			this.Modify(ModificationSet.Create<T>(original, template), change);
		}

		public virtual void Modify(ModificationSet<T> data, Change change)
		{
			// For example, type name "Member" gives "ValidateMembers", used in assertion messages.
			string specificFunctionName = string.Format("Validate{0}s", this.mTypeName);
			ManagingCollection.ModifyData<T>(data, change, this, specificFunctionName, new Func<string>(this.IsValid));
		}
	}
}
