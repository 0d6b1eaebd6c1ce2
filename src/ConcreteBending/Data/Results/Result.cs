/*
 * Abstract root for all result kinds; IsValid returns null for every result, and subclasses state
 * which BaseData object they stand for.
 */
using IXRARIX.Core.Interfaces;

namespace IXRARIX.ConcreteBending.Data.Results
{
    public abstract class Result : IXRARIX.Data.BaseData
    {
        public Result(string name)
            : base(name)
        {
        }

        protected Result(Result toClone)
            : base(toClone)
        {
        }

        public override string IsValid()
        {
            return null;
        }

        public abstract IXRARIX.Data.BaseData DataObject
        {
            get;
        }
    }
}
