/*
 * Wraps the result check's messages, stored through ToImmutableOrEmpty, and a flag saying whether
 * issues were found, exactly as the caller gave it.
 */
using IXRARIX.Core.Utility;

using System.Collections.Generic;

namespace IXRARIX.VisualAnalysis.Data
{
    public class ResultCheckInformation
    {
        public IReadOnlyList<string> Messages { get { return this.mMessages; } }

        public bool HasIssues { get { return this.mHasIssues; } }

        public ResultCheckInformation(IEnumerable<string> message, bool hasIssues)
        {
            this.mMessages = message.ToImmutableOrEmpty();
            this.mHasIssues = hasIssues;
        }

        private readonly IReadOnlyList<string> mMessages;
        private readonly bool mHasIssues;
    }
}
