using System;
using System.Collections.Generic;
using System.Linq;

using IXRARIX.Core.Utility;
using IXRARIX.Data;
using IXRARIX.Data.Management;

namespace IXRARIX.ConcreteBending.Data
{
    //  This is an abstract class that provides the ability to come to a consensus about
    //  whether an item may be added to, modified in, or removed from all semblances of a collection.
    //  All collections that do not require elements' identities should inherit from this class.
    public abstract class ManagingCollection<T> : DataCollection<T>, IManagingCollection
                                                  where T : BaseData, new()
    {
        private string mPrefixOverride;

        protected readonly string mTypeName;
        private readonly bool mEnforceUniqueNames;
        
        protected abstract string DefaultPrefix { get; }

        //  Checks whether two elements of the collection can coexist
        protected abstract string Validate(T iObject, T jObject);


        //  Creates a ManagingCollection with the given type name used in
        //  error messages for naming issues
        public ManagingCollection(string typeName)
            : base()
        {
            Debugging.AssertString(typeName, "type name can't be empty");
            mPrefixOverride = null;
            mTypeName = typeName;
            mEnforceUniqueNames = true;
        }

        public ManagingCollection(string typeName, bool enforceUniqueNames)
            : this(typeName)
        {
            mEnforceUniqueNames = enforceUniqueNames;
        }


        //  Changes the name prefix used to generate element names automatically
        //  if remove is passed, the prefix will default to one specified in
        //  a derived class
        public string NamePrefix
        {
            get { return mPrefixOverride ?? DefaultPrefix; }
            set
            {
                Debugging.AssertString(value, "name prefix can't be empty");
                mPrefixOverride = value;
                // Setting the default prefix explicitly stores no override, so a later change to
                // the derived default still takes effect.
                if (mPrefixOverride == DefaultPrefix)
                {
                    mPrefixOverride = null;
                }
            }
        }

        //  Resets the name prefix to the default prefix specified by
        //  the derived class
        public void ResetNamePrefix()
        {
            mPrefixOverride = null;
        }


        //  This function generates the next name that wouldn't cause
        //  a conflict for adding to the collection
        public string NextName()
        {
            return NextName(NamePrefix);
        }

        //  This function generates the next name with the given prefix
        //  regardless of current type prefix settings if a conflict would arise
        protected string NextName(string prefix)
        {
            // Names are the prefix plus a three-digit index, so prefix "SN" yields "SN001",
            // "SN002" and so on; existing names are passed so the generated one does not repeat
            // any of them.
            return NameGenerator.Generate(prefix + "{0:000}", this.Select(d => d.Name), true, 1);
        }


        //  This function generates a name from the suggested name
        //  that wouldn't be a duplicate name
        public string NextNameFromSuggestion(string suggestedName)
        {
            // A null, empty or blank suggestion is never returned; a generated name takes its
            // place.
            if (string.IsNullOrWhiteSpace(suggestedName))
            {
                return NextName();
            }

            if (NameComparer.WouldDuplicate(this, suggestedName))
            {
                string prefix;
                if (NameComparer.HasNamePrefix(suggestedName, out prefix))
                {
                    // A taken name with a prefix moves to one past the highest index in use, e.g.
                    // "B003" taken with "B007" present becomes "B008"; the recursive call checks
                    // that result again.
                    return NextNameFromSuggestion(prefix + (MaxNameIndex(prefix) + 1).ToString("000"));
                }
                else
                {
                    // Without a recognisable prefix there is no index to advance, so the
                    // collection's own prefix is used instead.
                    return NextName();
                }
            }

            return suggestedName;
        }

        
        //  Finds the max name index for all names with the given 
        //  name prefix
        public int MaxNameIndex(string prefix)
        {
            return NameComparer.MaxNameIndex(this.Select(o => o.Name), prefix);
        }


        //  Searches the collection for the dataobject with
        //  the given name and returns it
        public T Find(string name)
        {
            return this.FirstOrDefault(n => NameComparer.AreEqual(n, name, false));
        }


        //  This function checks to see whether a candidate element to add
        //  to the collection can be added to the collection
        public string Validate(T newItem)
        {
            // The name check runs before the pairwise checks, so a duplicate name is reported even
            // when the pair rule would also fail.
            if (mEnforceUniqueNames && NameComparer.WouldDuplicate(this, newItem))
            {
                return string.Format("{0} names must be unique.", mTypeName);
            }

            // The candidate is checked against every existing element; the first non-null message
            // wins and later elements are not checked.
            foreach (T o in this)
            {
                string err = Validate(newItem, o);
                if (err != null) return err;
            }

            return null;
        }


        //  Checks to see that the collection is valid after being modified
        public override string IsValid()
        {
            string err = base.IsValid();

            if (err != null) return err;

            if (mEnforceUniqueNames && !NamesAreValid())
            {
                return string.Format("{0} names must be unique.", mTypeName);
            }

            // Each unordered pair is checked once, since j starts after i; an element is never
            // checked against itself.
            for (int i = 0; i < Count; i++)
            {
                T o = this[i];

                err = o.IsValid();
                if (err != null) return err;

                for (int j = i + 1; j < Count; j++)
                {
                    T p = this[j];

                    err = Validate(o, p);
                    if (err != null) return err;
                }
            }

            return null;
        }

        //  Checks for duplicate names
        public bool NamesAreValid()
        {
            return !NameComparer.ContainsDuplicates(this);
        }


        //  This function is the connecting function that interfaces
        //  the GUI interactions and calls to the collections of data
        public void Add(T toAdd, Change change)
        {
            Debugging.AssertObject(toAdd, string.Format("toAdd sent to {0} Add", mTypeName));

            // The item's own validity is checked before collection rules, and it is added to the
            // collection and recorded in the change only when both pass.
            change.ErrorMsg = toAdd.IsValid();
            if (change.ErrorMsg == null)
            {
                change.ErrorMsg = Validate(toAdd);
                if (change.ErrorMsg == null)
                {
                    Add(toAdd);
                    change.Add(toAdd);
                }
            }
        }
        public void AddRange(IEnumerable<T> items, Change change)
        {
            Debugging.AssertObject(items, string.Format("items sent to {0} AddRange", mTypeName));

            // Items added before a failure stay in the collection and in the change; the loop
            // stops at the first error.
            foreach (var item in items)
            {
                Add(item, change);
                if (change.ErrorMsg != null)
                    return;
            }
        }
        public bool Remove(T toRemove, Change change)
        {
            Debugging.AssertObject(toRemove, string.Format("toRemove sent to {0} Remove", mTypeName));

            // The error message is set only when the item was not in the collection; a successful
            // remove leaves an earlier message untouched.
            if (Remove(toRemove))
            {
                change.Remove(toRemove);
                return true;
            }

            change.ErrorMsg = string.Format("{0} to remove does not exist.", mTypeName);
            return false;
        }
        public virtual void Modify(T original, T template, Change change)
        {
            Modify(ModificationSet.Create(original, template), change);
        }


        //  This function handles modifying the data tracking the original
        //  data elements sent for modification
        public virtual void Modify(ModificationSet<T> data, Change change)
        {
            // This string only labels debug assertion messages.
            string typename = string.Format("Validate{0}s", mTypeName);

            ManagingCollection.ModifyData<T>(data, change, this, typename, IsValid);
        }


        public Type DataType { get { return typeof(T); } }
    }


    public static class ManagingCollection
    {
        public static void ModifyData<T>(ModificationSet<T> data, Change change, IEnumerable<T> collection, string specificFunctionName, Func<string> finalValidation) where T : BaseData
        {
            // Sized to the full set, but unused trailing slots stay null when the loop stops
            // early; they are recorded only when no error occurred, in which case every slot was
            // filled.
            BaseData[] BaseData = new BaseData[data.Count];
            int ctr = 0;
            var backups = new List<Tuple<T, T>>();

            foreach (var itemEntry in data)
            {
                T original = itemEntry.Original;
                T template = itemEntry.Template;

                Debugging.AssertObject(original, "original sent to " + specificFunctionName);
                Debugging.AssertObject(template, "template sent to " + specificFunctionName);
                // The original must already belong to this collection; only its contents are
                // changed, never its identity.
                Debugging.AssertCondition(collection.Contains(original), "unknown original sent to " + specificFunctionName);

                change.ErrorMsg = template.IsValid();
                if (change.ErrorMsg != null)
                    break;

                // Templates are copied into the originals as the loop goes; each original is
                // backed up first so that any error restores the earlier values.
                T backup = (T)Activator.CreateInstance(original.GetType());
                backup.PrivateProjectAssignment(original);
                backups.Add(Tuple.Create(original, backup));
                original.PrivateProjectAssignment(template);

                change.ErrorMsg = original.IsValid();
                if (change.ErrorMsg != null)
                    break;

                BaseData[ctr++] = original;
            }

            if (change.ErrorMsg == null)
            {
                // The whole collection is revalidated after all copies, because a single edit can
                // break a pairwise rule such as unique names.
                change.ErrorMsg = finalValidation();

                if (change.ErrorMsg == null)
                {
                    change.ModifyRange(BaseData);
                }
            }

            if (change.ErrorMsg != null)
            {
                backups.Reverse();
                foreach (var entry in backups)
                {
                    entry.Item1.PrivateProjectAssignment(entry.Item2);
                }
            }
        }

    }
}
