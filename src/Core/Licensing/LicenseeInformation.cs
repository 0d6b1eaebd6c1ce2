/*
 * LicenseeResult holds one licence-check outcome that cannot change once built, and
 * LicenseeInformation keeps whichever result was last passed to Set in a static field that every
 * static property reads. When no result has been set, the properties fall back: License to None,
 * LicenseID to 0, the level to AnalysisOnly, and the text properties to null. The Feature checks
 * read VALevel and License through these properties. ValidateFeatures turns the first refusal into
 * a message, and LicenseText and LevelText give the enums their user-facing words.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace IXRARIX.Core.Licensing
{
    /// <summary>
    /// The outcome of a licence check: who may use the program, how, and until when.
    /// </summary>
    public class LicenseeResult
    {
        public LicenseeResult(LicenseType license, string company, string engineer, string email, int licenseID, DateTime expiration, bool offline, ProductLevel level)
        {
            License = license;
            Company = company;
            Engineer = engineer;
            Email = email;
            LicenseID = licenseID;
            Expiration = expiration;
            Offline = offline;
            Level = level;
        }

        public LicenseType License { get; }
        public string Company { get; }
        public string Engineer { get; }
        public string Email { get; }
        public int LicenseID { get; }
        public DateTime Expiration { get; }
        public bool Offline { get; }
        public DateTime? MaintenanceExpires => Expiration;
        public ProductLevel Level { get; }
    }

    /// <summary>
    /// The licence in force for this process. It stays at LicenseType.None until a licence manager
    /// sets a result.
    /// </summary>
    public static class LicenseeInformation
    {
        /// <summary>
        /// Null until Set is called; Set replaces the whole result without merging, and passing
        /// null returns every property to its fallback.
        /// </summary>
        private static LicenseeResult mResult;

        public static void Set(LicenseeResult result)
        {
            mResult = result;
        }

        public static LicenseType License => mResult?.License ?? LicenseType.None;
        public static string Company => mResult?.Company;
        public static string Engineer => mResult?.Engineer;
        public static string Email => mResult?.Email;
        public static int LicenseID => mResult?.LicenseID ?? 0;
        public static bool IsFreeTrial => License == LicenseType.FreeTrial;
        /// <summary>
        /// Formatted with the current culture's short date pattern on each read; null when no
        /// result is set.
        /// </summary>
        public static string Expiration => mResult?.Expiration.ToShortDateString();
        public static string ExpirationLong => mResult?.Expiration.ToLongDateString();
        /// <summary>
        /// With no result this is AnalysisOnly, so each VAHas flag below is true only when the
        /// level's enum value is at least that of the named level.
        /// </summary>
        public static ProductLevel VALevel => mResult?.Level ?? ProductLevel.AnalysisOnly;
        public static bool VAHas2DDesign => VALevel >= ProductLevel.TwoDDesign;
        public static bool VAHasDesign => VALevel >= ProductLevel.FullDesign;
        public static bool VAHasAdvanced => VALevel >= ProductLevel.Advanced;

        public static string LicenseText(LicenseType license)
        {
            switch (license)
            {
                case LicenseType.SingleUser: return "Single-User";
                case LicenseType.NetworkUser: return "Network";
                case LicenseType.FreeTrial: return "Free Trial";
                case LicenseType.BetaTest: return "Beta Test";
                case LicenseType.Educational: return "Educational";
                case LicenseType.CCNFL: return "Cloud";
                // None and any type not listed above both read "None".
                default: return "None";
            }
        }

        /// <summary>
        /// The first feature that the licence does not allow gives the message, with the task that
        /// needs it; null when the licence allows every feature.
        /// </summary>
        public static string ValidateFeatures(string task, IEnumerable<Feature> features)
        {
            // Select is lazy, so features after the first refusal are never asked for Problem; no
            // features, or no refusal, gives null. A task "Export" with a refusal "X" gives
            // "Export: X".
            string problem = features.Select(f => f.Problem()).FirstOrDefault(p => p != null);
            return problem == null ? null : $"{task}: {problem}";
        }

        public static string LevelText(ProductLevel level)
        {
            switch (level)
            {
                case ProductLevel.TwoDDesign: return "2D Design";
                case ProductLevel.FullDesign: return "Design";
                case ProductLevel.Advanced: return "Advanced";
                // AnalysisOnly and any level not listed above read "Analysis Only".
                default: return "Analysis Only";
            }
        }
    }
}
