/*
 * Groups a report's members by material path plus section name, and its plates by material path
 * plus thickness rounded to two decimals. For each group it sums a count, a length or area, and a
 * volume, and it gives weight as volume times the material's Gamma. The constructor fills both
 * lists once: each item either starts a new totals object or is added into the existing one whose
 * Id matches. Groups appear in the order their keys first occur in the report's sequences.
 */
using System.Collections.Generic;
using System.Linq;
using IXRARIX.Data.Materials;
using IXRARIX.VisualAnalysis.Data.Structure;

namespace IXRARIX.VisualAnalysis.Data.Reporting
{
    /// <summary>
    /// Class that used to provide materials information totals
    /// </summary>
    class MaterialTakeOff
    {
        /// <summary>
        /// Each entry holds a distinct Id, and finding one is a linear scan by string comparison.
        /// </summary>
        private List<MemberTotals> mMemberData;
        private List<PlateTotals> mPlateData;

        #region constructors
        /// <summary>
        /// Constructor
        /// </summary>        
        /// <param name="report">Defines the report whose members and plates are totalled</param>
        public MaterialTakeOff(IVATextReport report)
        {
            mMemberData = new List<MemberTotals>();
            mPlateData = new List<PlateTotals>();
            SetupMembers(report.Members);
            SetupPlates(report.AllPlates);
        }
        #endregion

        #region Properties;
        public IEnumerable<MemberTotals> Members { get { return mMemberData; } }
        public IEnumerable<PlateTotals> Plates { get { return mPlateData; } }
        #endregion

        #region Classes
        public class MemberTotals
        {
            readonly Material mMaterial;
            readonly MemberSection mMemberSection;

            public MemberTotals(Member m)
            {
                mMaterial = m.Material;
                mMemberSection = m.Section;
                // The constructor counts its first member itself, so the caller must not also call
                // Accumulate for that member.
                Accumulate(m);
            }
            public void Accumulate(Member m)
            {
                Count++;
                Length += m.Length;
                // Volume is length times section area. For example, three members of length 2 with
                // area 0.01 give Count 3, Length 6 and Volume 0.06.
                Volume += m.Length * m.Section.Area;
            }
            public string Id { get { return GetId(Material, Section); } }
            public static string GetId(Material m, MemberSection s) { return m.Path + " " + s.SectionName; }
            public Material Material { get { return mMaterial; } }
            public MemberSection Section { get { return mMemberSection; } }
            public int Count { get; private set; }
            public double Length { get; private set; }
            public double Volume { get; private set; }

            /// <summary>
            /// Computed on each read from the summed volume, so it always reflects the current
            /// totals.
            /// </summary>
            public double Weight { get { return Volume * Material.Gamma; } }
        }

        public class PlateTotals
        {
            readonly Material mMaterial;
            readonly double mThickness;

            public PlateTotals(Plate p)
            {
                mMaterial = p.Material;
                mThickness = p.Thickness;
                Accumulate(p);
            }
            public void Accumulate(Plate p)
            {
                Count++;
                Area += p.SurfaceArea;
                // Uses the thickness stored from the group's first plate. Since the Id rounds
                // thickness to two decimals, plates of 0.251 and 0.249 both key as 0.25 and are
                // multiplied by whichever came first.
                Volume += p.SurfaceArea * Thickness;
            }
            public string Id { get { return GetId(Material, Thickness); } }
            public static string GetId(Material m, double t) { return string.Format("{0} {1:F2}", m.Path, t); }
            public Material Material { get { return mMaterial; } }
            public double Thickness { get { return mThickness; } }
            public int Count { get; private set; }
            public double Area { get; private set; }
            public double Volume { get; private set; }

            public double Weight { get { return Volume * Material.Gamma; } }
        }
        #endregion
        #region private functions
        private void SetupMembers(IEnumerable<Member> members)
        {
            foreach (Member m in members)
            {
                string id = MemberTotals.GetId(m.Material, m.Section);
                // The Id string is the only grouping key, so members whose materials share a Path
                // and whose sections share a name fall into one group.
                MemberTotals mt = mMemberData.FirstOrDefault(x => x.Id == id);
                if (mt == null)
                {
                    mt = new MemberTotals(m);
                    mMemberData.Add(mt);
                }
                else
                {
                    mt.Accumulate(m);
                }
            }
        }

        private void SetupPlates(IEnumerable<Plate> plates)
        {
            foreach (Plate p in plates)
            {
                string id = PlateTotals.GetId(p.Material, p.Thickness);
                // Same pattern as SetupMembers: the first plate with a new key creates the group,
                // and later plates with that key only accumulate into it.
                PlateTotals pt = mPlateData.FirstOrDefault(x => x.Id == id);
                if (pt == null)
                {
                    pt = new PlateTotals(p);
                    mPlateData.Add(pt);
                }
                else
                {
                    pt.Accumulate(p);
                }
            }
        }
        #endregion
    }
}
