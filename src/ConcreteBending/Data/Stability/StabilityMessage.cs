/*
 * Describes one line of a stability summary: a short title, longer fly-over text, a status, and
 * report tables the user can open from it. The calculator builds these with a FAILED, WARNING or
 * COMPLETED status and appends them to a summary. All fields are set once in the constructor.
 */
namespace IXRARIX.ConcreteBending.Data.Stability
{
    using System.Collections.Generic;
    using IXRARIX.Core.Utility;
    using IXRARIX.Data.Report;

    public class StabilityMessage : IStabilityItem
    {
        private readonly string mText;

        private readonly string mFlyOverText;

        private readonly CurrentStatus mStatus;

        private readonly IReadOnlyList<IReportTable> mTables;
        public string Text
        {
            get
            {
                return mText;
            }
        }

        public string FlyOverText
        {
            get
            {
                return mFlyOverText;
            }
        }

        public CurrentStatus Status
        {
            get
            {
                return mStatus;
            }
        }

        public IReadOnlyList<IReportTable> Tables
        {
            get
            {
                return mTables;
            }
        }

        public StabilityMessage(string text, string flyOverText, CurrentStatus status, IEnumerable<IReportTable> tables = null)
        {
            mText = text;
            mFlyOverText = flyOverText;
            mStatus = status;
            // The tables argument is optional and defaults to null; it passes through
            // ToImmutableOrEmpty before it is stored.
            mTables = tables.ToImmutableOrEmpty();
        }
    }
}
