/*
 * Holds the wind pressure coefficients found for one wind direction as read-only values: external
 * wall Cp values, enclosure, an optional large volume factor Ri, internal GCpi and one Cp per roof
 * region. Attributes give each property its category, label and units. The UIObject overrides
 * adjust how values are shown: Enclosure goes through a name map, GCpi gets a plus-or-minus prefix
 * and Ri is hidden when absent. GetReportTable lays the same data out as a three-column table.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Linq;
using IXRARIX.Core.Units;
using IXRARIX.Core.Utility;
using IXRARIX.Core.Utility.Reflection;

namespace IXRARIX.Data.Load.ASCE7.Wind
{
    public class PressureCoefficients : UIObject
    {
        /// <summary>
        /// The roof argument must not be null, because its Regions are read here.
        /// </summary>
        public PressureCoefficients(BaseGustResult g, double cpWind, double cpLee, double cpSide, Enclosure e, double? ri, double gcpi, RoofCp roof)
        {
            mGust = g;
            mCpWindward = cpWind;
            mCpLeeward = cpLee;
            mCpSide = cpSide;
            mEnclosure = e;
            mRi = ri;
            mGCpi = gcpi;
            // Flattens the roof regions into keys numbered from 1. For example, regions -0.9 and
            // -0.5 give "Region 1: Cp" = -0.9 and "Region 2: Cp" = -0.5. This is the same key
            // format that RoofCp.Builder.CpValues produces.
            mRoofCps = roof.Regions.Select((x, i) => (Name: $"Region {i + 1}: Cp", Value: x))
                .ToDictionary(p => p.Name, p => p.Value);
        }

        public BaseGustResult Gust => mGust;

        [Description("The external pressure coefficient for the windward wall."), Category("External Wall"), DisplayName("Cp - Windward"), Units(ETUnit.UNITLESS_UNIT)]
        public double CpWindward => mCpWindward;

        [Category("External Wall"), DisplayName("Cp - Leeward"), Units(ETUnit.UNITLESS_UNIT), Description("The external pressure coefficient for the leeward wall.")]
        public double CpLeeward => mCpLeeward;

        [Description("The external pressure coefficient for the side walls."), DisplayName("Cp - Side"), Units(ETUnit.UNITLESS_UNIT), Category("External Wall")]
        public double CpSide => mCpSide;

        [Category("Internal"), DisplayName("Enclosure"), Description("The building enclosure when this direction receives positive external wind pressure.")]
        public Enclosure Enclosure => mEnclosure;

        [Category("Internal"), Description("The large volume factor as defined in Section 26.13.1."), DisplayName("Large Volume, Ri"), Units(ETUnit.UNITLESS_UNIT)]
        public double? Ri => mRi;

        [Category("Internal"), DisplayName("GCpi"), Units(ETUnit.UNITLESS_UNIT), Description("The internal pressure coefficient.")]
        public double GCpi => mGCpi;

        [ReadOnly(true), Category("External Roof"), Description("The external pressure coefficients for the defined roof regions."), Units(ETUnit.UNITLESS_UNIT)]
        public Dictionary<string, double> RoofCps => mRoofCps;

        public override IReadOnlyDictionary<string, Enum> EnumConverter(string propertyName)
        {
            // Enclosure values are shown through a name map that is built from
            // Utilities.Enclosures and shared by all instances.
            if (propertyName == "Enclosure")
            {
                return mEnclosureMap.Value;
            }
            return base.EnumConverter(propertyName);
        }

        public override string DisplayValue(string propertyName, bool showUnit)
        {
            // Only GCpi gets the prefix, so a stored 0.18 shows as "+/- " followed by the base
            // formatting of 0.18.
            return (propertyName == "GCpi" ? "+/- " : string.Empty) + base.DisplayValue(propertyName, showUnit);
        }
        public override bool Visible(string propertyName, string categoryName)
        {
            // Ri is nullable, and it is hidden rather than shown empty when no large volume factor
            // was supplied.
            if (propertyName == "Ri")
            {
                return Ri.HasValue;
            }
            return base.Visible(propertyName, categoryName);
        }

        /// <summary>
        /// Builds a fresh report on each call and puts its subcategories under the given title.
        /// </summary>
        public DataTable GetReportTable(string title) => Utilities.ThreeColumnDataTable(title, BuildReport().SubCategories);

        private readonly BaseGustResult mGust;

        private readonly double mCpWindward;

        private readonly double mCpLeeward;

        private readonly double mCpSide;

        private readonly Enclosure mEnclosure;

        private readonly double? mRi;

        private readonly double mGCpi;

        private readonly Dictionary<string, double> mRoofCps;

        /// <summary>
        /// Lazy, so the enclosure map is built at most once, on the first EnumConverter call for
        /// Enclosure.
        /// </summary>
        private static readonly Lazy<IReadOnlyDictionary<string, Enum>> mEnclosureMap = MakeLazyMap(Utilities.Enclosures, i => Utilities.Name(i));
    }
}
