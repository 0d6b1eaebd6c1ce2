/*
 * Holds all inputs for a seismic demand calculation as an immutable value: SDs, design category,
 * and site, force-system, building and period data. With methods return a copy with one part
 * replaced. Builder is a mutable copy with a nested builder for each part; it converts back
 * through ToImmutable and reads or writes itself as binary. Equality compares every field;
 * validation returns the first error message found, or null.
 */
using IXRARIX.Core.Interfaces;
using IXRARIX.Core.Utility;
using IXRARIX.Core.Utility.Reporting;
using IXRARIX.Data.Load.Building_Codes.ASCE7;
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;

namespace IXRARIX.Data.Load.ASCE7
{
    /// <summary>
    /// Represents all criteria needed to determine seismic demand.
    /// </summary>
    public class SeismicCriteria
    {
        /// <summary>
        /// A shared starting instance with SDs = 0.15, category A and the default of each part.
        /// Because the class is immutable, one shared instance is enough.
        /// </summary>
        private static readonly SeismicCriteria @default = new SeismicCriteria(
            sds: 0.15,
            sdc: IXRARIX.Data.Load.SeismicDesignCategory.A,
            siteInfo: SiteInfo.Default,
            sfrs: SFRSInfo.Default,
            buildingInfo: IXRARIX.Data.Load.ASCE7.BuildingInfo.Default,
            periodInfo: PeriodInfo.Default);

        readonly double sds;
        readonly SeismicDesignCategory sdc;
        readonly SiteInfo siteInfo;
        readonly SFRSInfo sfrs;
        readonly BuildingInfo buildingInfo;
        readonly PeriodInfo periodInfo;

        public static SeismicCriteria Default { get { return @default; } }

        /// <summary>
        /// The asserts require a positive sds and non-null parts. The design category is not
        /// checked.
        /// </summary>
        public SeismicCriteria(double sds,
            SeismicDesignCategory sdc,
            SiteInfo siteInfo,
            SFRSInfo sfrs,
            BuildingInfo buildingInfo,
            PeriodInfo periodInfo)
        {
            Debugging.AssertCondition(sds > 0, "sds must be positive in SeismicCriteria");
            Debugging.AssertObject(siteInfo, "SiteInfo sent to SeismicData");
            Debugging.AssertObject(sfrs, "SFRSInfo sent to SeismicData");
            Debugging.AssertObject(buildingInfo, "BuildingInfo sent to SeismicData");
            Debugging.AssertObject(periodInfo, "PeriodInfo sent to SeismicData");

            this.sds = sds;
            this.sdc = sdc;
            this.siteInfo = siteInfo;
            this.sfrs = sfrs;
            this.buildingInfo = buildingInfo;
            this.periodInfo = periodInfo;
        }

        #region Immutable / Builder pattern

        public Builder ToBuilder()
        {
            return new Builder(this);
        }

        /// <summary>
        /// Each With method builds a new instance and leaves this one unchanged. Every new instance
        /// passes through the constructor asserts again.
        /// </summary>
        public SeismicCriteria WithSDS(double sds)
        {
            return new SeismicCriteria(sds, SeismicDesignCategory,
                Site, SeismicForceSystem, BuildingInfo, Period);
        }

        public SeismicCriteria WithSDC(SeismicDesignCategory sdc)
        {
            return new SeismicCriteria(SDS, sdc,
                Site, SeismicForceSystem, BuildingInfo, Period);
        }

        /// <summary>
        /// This method and the Omega and Rho versions below change only the force-system part,
        /// using that part's own With method.
        /// </summary>
        public SeismicCriteria WithType5Irregularity(bool type5Irreg)
        {
            return new SeismicCriteria(SDS, SeismicDesignCategory,
                Site, SeismicForceSystem.WithType5Irregularity(type5Irreg), BuildingInfo, Period);
        }

        public SeismicCriteria WithOmega(IReadOnlyList<double> omega)
        {
            return new SeismicCriteria(SDS, SeismicDesignCategory,
                Site, SeismicForceSystem.WithOmega(omega), BuildingInfo, Period);
        }

        public SeismicCriteria WithRho(IReadOnlyList<double> rho)
        {
            return new SeismicCriteria(SDS, SeismicDesignCategory,
                Site, SeismicForceSystem.WithRho(rho), BuildingInfo, Period);
        }

        /// <summary>
        /// These With overloads are chosen by argument type, and each replaces the whole matching
        /// part.
        /// </summary>
        public SeismicCriteria With(SiteInfo site)
        {
            return new SeismicCriteria(SDS, SeismicDesignCategory, site, SeismicForceSystem, BuildingInfo, Period);
        }

        public SeismicCriteria With(SFRSInfo sfrs)
        {
            return new SeismicCriteria(SDS, SeismicDesignCategory, Site, sfrs, BuildingInfo, Period);
        }
        public SeismicCriteria With(BuildingInfo bldg)
        {
            return new SeismicCriteria(SDS, SeismicDesignCategory, Site, SeismicForceSystem, bldg, Period);
        }

        public SeismicCriteria With(PeriodInfo period)
        {
            return new SeismicCriteria(SDS, SeismicDesignCategory, Site, SeismicForceSystem, BuildingInfo, period);
        }

        /// <summary>
        /// A mutable editing form of the criteria. It can be saved to and loaded from a binary
        /// stream through IReadWrite.
        /// </summary>
        public class Builder : UIObject, IReadWrite
        {
            /// <summary>
            /// Written before and after the saved fields, and checked on read.
            /// </summary>
            const int FILE_VERSION = 20201022;

            /// <summary>
            /// Each part is turned into its own builder, so edits made through this object stay
            /// separate from the source criteria.
            /// </summary>
            public Builder(SeismicCriteria data)
            {
                SDS = data.SDS;
                SeismicDesignCategory = data.SeismicDesignCategory;
                Site = data.Site.ToBuilder();
                SeismicForceSystem = data.SeismicForceSystem.ToBuilder();
                BuildingInfo = data.BuildingInfo.ToBuilder();
                Period = data.Period.ToBuilder();
            }

            /// <summary>
            /// Builds the parts from their builders, so each part returns to its immutable form
            /// before the constructor checks run.
            /// </summary>
            public SeismicCriteria ToImmutable()
            {
                return new SeismicCriteria(SDS, SeismicDesignCategory,
                    Site.ToImmutable(), SeismicForceSystem.ToImmutable(), BuildingInfo.ToImmutable(), Period.ToImmutable());
            }

            public double SDS { get; set; }
            public SeismicDesignCategory SeismicDesignCategory { get; set; }
            public SiteInfo.Builder Site { get; set; }
            public SFRSInfo.Builder SeismicForceSystem { get; set; }
            public BuildingInfo.Builder BuildingInfo { get; set; }
            public PeriodInfo.Builder Period { get; set; }

            /// <summary>
            /// The layout is: version, SDS as a double, category as an Int32, the four parts in
            /// order, then the version again. Read must follow exactly the same order.
            /// </summary>
            public void Write(BinaryWriter stream)
            {
                stream.Write(FILE_VERSION);
                stream.Write(SDS);
                stream.Write((Int32)SeismicDesignCategory);
                Site.Write(stream);
                SeismicForceSystem.Write(stream);
                BuildingInfo.Write(stream);
                Period.Write(stream);
                stream.Write(FILE_VERSION);
            }

            /// <summary>
            /// Reads the fields in the order Write produced them. The version is checked before the
            /// fields and checked again after them.
            /// </summary>
            public void Read(BinaryReader stream)
            {
                int changeCheck = ReadFile.CheckVersion(stream, "Builder", FILE_VERSION);
                SDS = stream.ReadDouble();
                SeismicDesignCategory = (SeismicDesignCategory)stream.ReadInt32();
                Site = ReadSub<SiteInfo.Builder>(stream);
                SeismicForceSystem = ReadSub<SFRSInfo.Builder>(stream);
                BuildingInfo = ReadSub<BuildingInfo.Builder>(stream);
                Period = ReadSub<PeriodInfo.Builder>(stream);
                ReadFile.DoubleCheckVersion(stream, changeCheck);
            }

            /// <summary>
            /// Creates an empty builder of the given type and lets it fill itself from the stream.
            /// The new() constraint is what allows the parameterless construction.
            /// </summary>
            static T ReadSub<T>(BinaryReader stream) where T : IReadWrite, new()
            {
                var t = new T();
                t.Read(stream);
                return t;
            }
        }

        #endregion // Immutable / Builder pattern

        public double SDS { get { return sds; } }

        public SeismicDesignCategory SeismicDesignCategory { get { return sdc; } }

        public SiteInfo Site { get { return siteInfo; } }

        public SFRSInfo SeismicForceSystem { get { return sfrs; } }

        public BuildingInfo BuildingInfo { get { return buildingInfo; } }

        public PeriodInfo Period { get { return periodInfo; } }

        /// <summary>
        /// Only the risk category and the four parts appear in the report; SDS and the design
        /// category do not. The risk row is added first, and each part is shown through its
        /// builder.
        /// </summary>
        public DataTable GetReportTable(RiskCategory risk)
        {
            IEnumerable<UIObject> items = MoreLinq.Enumerate<IASCE7Data>(Site, SeismicForceSystem, BuildingInfo, Period)
                .Select<IASCE7Data, UIObject>(i => i.ToBuilder())
                .Prepend(new RiskUI(risk));
            IEnumerable<ReportCategory> reports = items.Select(i => i.BuildReport());
            return Utilities.ThreeColumnDataTable("Seismic Criteria", reports);
        }

        /// <summary>
        /// Returns null when the criteria are valid, otherwise a single message. The SDS check runs
        /// first; after that, ?? returns the first non-null message from Site, the force system,
        /// the building and the period, in that order. For example, SDS = 0 returns "SDs must be
        /// positive" without checking the parts.
        /// </summary>
        public string IsValid()
        {
            string ret = SDS > 0 ? null : "SDs must be positive";
            if (ret == null)
            {
                ret = Site.IsValid() ??
                      SeismicForceSystem.IsValid() ??
                      BuildingInfo.IsValid() ??
                      Period.IsValid();
            }
            return ret;
        }

        /// <summary>
        /// If obj is not a SeismicCriteria, the as cast gives null and the typed Equals returns
        /// false.
        /// </summary>
        public override bool Equals(object obj)
        {
            return Equals(obj as SeismicCriteria);
        }

        /// <summary>
        /// Only Site is hashed. Criteria that differ only in other fields therefore share a hash
        /// code. Equal criteria hash alike as long as SiteInfo's hash agrees with its == operator.
        /// </summary>
        public override int GetHashCode()
        {
            return Site.GetHashCode();
        }

        /// <summary>
        /// SDS is compared through DoubleUtility.Equals, and the parts are compared with their own
        /// == operators.
        /// </summary>
        public bool Equals(SeismicCriteria other)
        {
            return !ReferenceEquals(other, null) &&
                   DoubleUtility.Equals(SDS, other.SDS) &&
                   SeismicDesignCategory == other.SeismicDesignCategory &&
                   Site == other.Site &&
                   SeismicForceSystem == other.SeismicForceSystem &&
                   BuildingInfo == other.BuildingInfo &&
                   Period == other.Period;
        }

        /// <summary>
        /// Two null references count as equal; only one null counts as unequal. ReferenceEquals is
        /// used so this operator does not call itself.
        /// </summary>
        public static bool operator ==(SeismicCriteria a, SeismicCriteria b)
        {
            if (ReferenceEquals(a, b)) return true;
            if (ReferenceEquals(a, null) || ReferenceEquals(b, null)) return false;
            return a.Equals(b);
        }

        /// <summary>
        /// Defined as the negation of ==, so the two operators always give opposite answers.
        /// </summary>
        public static bool operator !=(SeismicCriteria a, SeismicCriteria b)
        {
            return !(a == b);
        }
    }
}
