/*
 * Stores the outcome of a model check in immutable form: error and warning messages, objects to
 * delete, supports to modify, plates to split at a point, and a count of stray vertices. The
 * public constructor copies every input sequence into an immutable list, and the private one backs
 * a shared Empty instance with all lists empty and a zero count. HasMessages looks only at the two
 * message lists, while NeedsFixing looks only at the repair data, so either can be true without
 * the other.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

using IXRARIX.Core.Utility;
using IXRARIX.Core.Interfaces;
using IXRARIX.Core.Engineering;

using System.Collections.Immutable;

namespace IXRARIX.VisualAnalysis.Data
{
    public class ModelCheckInformation
    {
        public IReadOnlyList<string> WarningMessages { get { return this.mWarningMessages; } }
        public IReadOnlyList<string> ErrorMessages { get { return this.mErrorMessages; } }

        public bool HasMessages { get { return this.WarningMessages.Any() || this.ErrorMessages.Any(); } }

        /// <summary>
        /// Each entry pairs an object ID with its type.
        /// </summary>
        public IReadOnlyList<Tuple<int, Type>> Deleted { get { return this.mDelete; } }
        /// <summary>
        /// Each entry pairs an object ID with support degrees of freedom and a flag.
        /// </summary>
        public IReadOnlyList<Tuple<int, SupportDOFs, bool>> Modified { get { return this.mModify; } }
        /// <summary>
        /// Each entry pairs a plate ID with the point where it is split.
        /// </summary>
        public IReadOnlyList<Tuple<int, IPoint3D>> Split { get { return this.mSplit; } }

        public int StrayVertices { get { return this.mStrayVertices; } }

        /// <summary>
        /// True as soon as any repair item exists; for example, one stray vertex and no other
        /// entries is enough.
        /// </summary>
        public bool NeedsFixing { get { return this.StrayVertices > 0 || this.Split.Any() || this.Modified.Any() || this.Deleted.Any(); } }

        public static ModelCheckInformation Empty { get { return ModelCheckInformation.EMPTY; } }

        /// <summary>
        /// Used only to build the shared EMPTY instance, which ModelCheckResult uses for failed
        /// checks.
        /// </summary>
        ModelCheckInformation()
        {
            this.mErrorMessages = ImmutableList<string>.Empty;
            this.mWarningMessages = ImmutableList<string>.Empty;
            this.mDelete = ImmutableList<Tuple<int, Type>>.Empty;
            this.mModify = ImmutableList<Tuple<int, SupportDOFs, bool>>.Empty;
            this.mSplit = ImmutableList<Tuple<int, IPoint3D>>.Empty;
            this.mStrayVertices = 0;
        }

        public ModelCheckInformation(IEnumerable<string> errorMessages, IEnumerable<string> warningMessages, IEnumerable<Tuple<int, Type>> deleteObjects, IEnumerable<Tuple<int, SupportDOFs, bool>> modifyObjects, IEnumerable<Tuple<int, IPoint3D>> platesToSplit, int strayVerts)
        {
            Debugging.AssertObject(errorMessages, "error messages sent to ModelCheckInformation");
            Debugging.AssertObject(warningMessages, "warning messages sent to ModelCheckInformation");
            Debugging.AssertObject(deleteObjects, "deleteObjects sent to ModelCheckInformation");
            Debugging.AssertObject(modifyObjects, "modifyObjects sent to ModelCheckInformation");
            Debugging.AssertObject(platesToSplit, "platesToSplit sent to ModelCheckInformation");
            // The stray vertex count must be zero or more.
            Debugging.AssertCondition(strayVerts > -1, "strayVerts sent to ModelCheckInformation");

            this.mErrorMessages = errorMessages.ToImmutableList();
            this.mWarningMessages = warningMessages.ToImmutableList();
            this.mDelete = deleteObjects.ToImmutableList();
            this.mModify = modifyObjects.ToImmutableList();
            // Each split point is passed through ToImmutable before it is stored, so the list
            // holds that result rather than the caller's point object.
            this.mSplit = ImmutableList.CreateRange(platesToSplit.Select(t => Tuple.Create(t.Item1, (IPoint3D)t.Item2.ToImmutable())));
            this.mStrayVertices = strayVerts;
        }

        private readonly IReadOnlyList<string> mWarningMessages;
        private readonly IReadOnlyList<string> mErrorMessages;

        private readonly IReadOnlyList<Tuple<int, Type>> mDelete;
        private readonly IReadOnlyList<Tuple<int, SupportDOFs, bool>> mModify;
        private readonly IReadOnlyList<Tuple<int, IPoint3D>> mSplit;
        private readonly int mStrayVertices;

        static readonly ModelCheckInformation EMPTY = new ModelCheckInformation();
    }
}
