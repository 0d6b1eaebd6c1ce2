/*
 * Converts finite-element loads into the data model's node, plate and member load objects, and
 * builds FEA materials from data materials. Each load kind follows the same path. Convert turns
 * FEA loads into basic combined loads keyed by data-model IDs. CombineLoads.Combine processes that
 * list, and each result is rebuilt into a data-model load by looking up its owner by ID. Member
 * loads need extra work because memberMap lets one data member stand for several FEA members, so
 * their offsets are re-expressed along the data member.
 */
using IXRARIX.Core.Engineering;
using IXRARIX.Core.Geometry;
using IXRARIX.Core.Interfaces;
using IXRARIX.Core.Utility;
using IXRARIX.FEA.Load;
using IXRARIX.FEA.Load.Combined;
using IXRARIX.VisualAnalysis.Data.Loads;
using IXRARIX.VisualAnalysis.Data.Structure;
using System;
using System.Collections.Generic;
using System.Linq;
using MemberLoadType = IXRARIX.FEA.Load.MemberLoadType;
using MemberLoad = IXRARIX.VisualAnalysis.Data.Loads.MemberLoad;
using PlateLoad = IXRARIX.VisualAnalysis.Data.Loads.PlateLoad;

namespace IXRARIX.VisualAnalysis.Data
{
    public class VACombineLoads
    {
        /// <summary>
        /// Converts the FEA loads through map, then restores the combined results against the map's
        /// values.
        /// </summary>
        public static IReadOnlyList<NodeLoad> BuildNodeLoads(IEnumerable<NodalLoad> feaLoads, IReadOnlyDictionary<int, Node> map)
        {
            return BuildNodeLoads(Convert(feaLoads, map), map.Values);
        }

        public static IReadOnlyList<NodeLoad> BuildNodeLoads(IEnumerable<BasicNodeLoad> loads, IEnumerable<Node> nodes)
        {
            // ToDictionary throws on a duplicate node ID, and the indexer below throws if a
            // combined load names a node missing from nodes.
            var restore = nodes.ToDictionary(n => n.ID, n => n);

            // LoadLocation.ModelObject holds the data-model node ID that Map produced during
            // Convert.
            return CombineLoads.Combine(loads).Select(l => new NodeLoad(restore[l.LoadLocation.ModelObject])
            {
                Type = GetType(l),
                Magnitude = l.Magnitude,
            }).ToList();
        }

        public static IEnumerable<BasicNodeLoad> Convert(IEnumerable<NodalLoad> feaLoads, IReadOnlyDictionary<int, Node> map)
        {
            // Each load's FEA node ID is translated by Map into the ID of the data-model node
            // stored under it.
            return CombineLoads.Convert(feaLoads, l => Map(l.Node.ID, map));
        }

        /// <summary>
        /// The keys of map are FEA IDs, and the data object's own ID is returned. An FEA ID that is
        /// not a key yields null.
        /// </summary>
        private static int? Map<T>(int feaID, IReadOnlyDictionary<int, T> map)
            where T : IID
        {
            if (!map.TryGetValue(feaID, out var model)) return null;

            return model.ID;
        }

        /// <summary>
        /// Translational DOFs give Settlement or Force types, and rotational DOFs give Rotation or
        /// Moment types. For example, RY with IsSettlement true gives RotationY. Any other DOF
        /// value throws.
        /// </summary>
        private static NodeLoadType GetType(BasicNodeLoad load)
        {
            var isSettle = load.LoadLocation.IsSettlement;

            return load.LoadLocation.DOF switch
            {
                GlobalDOF.DX =>   isSettle ? NodeLoadType.SettlementX : NodeLoadType.ForceX,
                GlobalDOF.DY =>   isSettle ? NodeLoadType.SettlementY : NodeLoadType.ForceY,
                GlobalDOF.DZ =>   isSettle ? NodeLoadType.SettlementZ : NodeLoadType.ForceZ,
                GlobalDOF.RX =>   isSettle ? NodeLoadType.RotationX : NodeLoadType.MomentX,
                GlobalDOF.RY =>   isSettle ? NodeLoadType.RotationY : NodeLoadType.MomentY,
                GlobalDOF.RZ =>   isSettle ? NodeLoadType.RotationZ : NodeLoadType.MomentZ,
                _ => throw new IXRARIXException("add a new GlobalDOF?")
            };
        }

        /// <summary>
        /// Same two-step path as the node overload, using plates instead of nodes.
        /// </summary>
        public static IReadOnlyList<PlateLoad> BuildPlateLoads(IEnumerable<FEA.Load.PlateLoad> feaLoads, IReadOnlyDictionary<int, Plate> map)
        {
            return BuildPlateLoads(Convert(feaLoads, map), map.Values);
        }

        public static IReadOnlyList<PlateLoad> BuildPlateLoads(IEnumerable<BasicPlateLoad> loads, IEnumerable<Plate> plates)
        {
            // Plate IDs must be unique; an ID missing here makes restoreMap[load.Plate] throw.
            var restoreMap = plates.ToDictionary(v => v.ID, v => v);

            return CombineLoads.Combine(loads).Select(load =>
            {
                var plate = new PlateLoad(restoreMap[load.Plate])
                {
                    LoadType = load.LoadType
                };
                // Magnitude is read per type: Uniform and the two thermal types use only index 0,
                // and Linear copies every entry. An empty Magnitude throws on index 0.
                switch (load.LoadType)
                {
                    case PlateLoadType.Uniform:
                        plate.SetNodePressure(0, load.Magnitude[0]);
                        break;
                    case PlateLoadType.Linear:
                        // Entry i becomes the pressure at plate node i, so a three-entry Magnitude
                        // sets nodes 0, 1 and 2.
                        for (int i = 0; i < load.Magnitude.Count; i++)
                        {
                            plate.SetNodePressure(i, load.Magnitude[i]);
                        }
                        break;
                    case PlateLoadType.TemperatureChange:
                        plate.ThermalIncrease = load.Magnitude[0];
                        break;
                    case PlateLoadType.ThermalGradient:
                        plate.ThermalGradient = load.Magnitude[0];
                        break;
                    default:
                        throw new IXRARIXException("bad PlateLoadType in Restore");
                }
                return plate;
            }).ToList();
        }

        public static IEnumerable<BasicPlateLoad> Convert(IEnumerable<FEA.Load.PlateLoad> feaLoads, IReadOnlyDictionary<int, Plate> map)
        {
            return CombineLoads.Convert(feaLoads, l => Map(l.Plate.ID, map));
        }

        /// <summary>
        /// memberMap keys are data member IDs, and its values are the FEA member IDs that make up
        /// each data member. Loads on an FEA member that no data member lists are dropped by the
        /// final Where.
        /// </summary>
        public static IEnumerable<BasicMemberLoad> Convert(IEnumerable<FEA.Load.MemberLoad> _loads, IReadOnlyList<Member> dataMembers, IReadOnlyList<FEA.Model.Member> feaMembers, IReadOnlyDictionary<int, int[]> memberMap)
        {
            var loads = _loads.Execute();

            // Each distinct FEA member ID is resolved once; the value is null when no data member
            // claims it.
            var memberLookup = loads.Select(l => l.Member.ID).Distinct().ToDictionary(i => i, i => FindDataMember(i));

            var feaMemberLookup = feaMembers.ToDictionary(m => m.ID, m => m);

            // Select is deferred, so the lookups run only when the result is enumerated;
            // BuildMemberLoads forces this with ToList.
            return loads.Select(load =>
            {
                var member = memberLookup[load.Member.ID];

                if (member == null) return null;

                var (mSTart, mStop) = GetLocation(member, load);

                return ConvertML(load, member, mSTart, mStop);
            }).Where(m => m != null);

            // Returns the first data member whose memberMap entry contains feaID. Members with no
            // entry are skipped by TryGetValue.
            Member FindDataMember(int feaID) => dataMembers.FirstOrDefault(member => memberMap.TryGetValue(member.ID, out var a) && a.Contains(feaID));

            (double start, double stop) GetLocation(Member model, FEA.Load.MemberLoad fea)
            {
                // Thermal loads cover the full data member whatever their FEA offsets are.
                if (fea.LoadType == MemberLoadType.MEMBER_TEMPERATURE_CHANGE || fea.LoadType == MemberLoadType.MEMBER_TEMPERATURE_GRADIENT)
                {
                    return (0, model.Length);
                }
                // Example of the else branch: data member starts at (0,0,0), FEA member at
                // (4,0,0), load from 1 to 2 on the FEA member gives 5 to 6 on the data member.
                if (JoinedMembers(model))
                {
                    var start = VACombineLoads.CalculateFER(fea.StartOffset, fea.Member, model);
                    var stop = VACombineLoads.CalculateFER(fea.EndOffset, fea.Member, model);
                    return (start, stop);
                }
                else
                {
                    var bias = model.StartPoint.DistanceTo(fea.Member.StartPoint);

                    return (fea.StartOffset + bias, fea.EndOffset + bias);
                }
            }

            bool JoinedMembers(Member member)
            {
                // member came from FindDataMember, so its memberMap entry exists. An FEA ID absent
                // from feaMembers throws. The test is strict, so equal total lengths take the
                // offset-shift path.
                return memberMap[member.ID].Select(feaID => feaMemberLookup[feaID]).Sum(fea => fea.Length) > member.Length;
            }
        }

        public static IReadOnlyList<MemberLoad> BuildMemberLoads(IEnumerable<FEA.Load.MemberLoad> _loads, IReadOnlyList<Member> dataMembers, IReadOnlyList<FEA.Model.Member> feaMembers, IReadOnlyDictionary<int, int[]> memberMap)
        {
            // ToList makes the deferred conversion run once before combining.
            return BuildMemberLoads(Convert(_loads, dataMembers, feaMembers, memberMap).ToList(), dataMembers);
        }

        private static FEA.Load.Combined.BasicMemberLoad ConvertML(FEA.Load.MemberLoad load, Member member, double start, double stop)
        {
            // Both magnitudes are scaled by the same ProjectLoadFactor. The location records the
            // data member's ID, length and transformation, so Combine can compare loads on the
            // same member.
            var factor = load.ProjectLoadFactor();

            return new FEA.Load.Combined.BasicMemberLoad(load.LoadType, factor * load.StartMagnitude, factor * load.EndMagnitude, new MemberLoadLocation(member.ID, member.Length, member.Transformation, start, stop, load.Direction, load.IsLocal));
        }

        public static IReadOnlyList<MemberLoad> BuildMemberLoads(IEnumerable<FEA.Load.MemberLoad> loads, IReadOnlyDictionary<int, Member> members)
        {
            // members is keyed by FEA member ID. Loads on unlisted members are skipped, and their
            // offsets are used without adjustment.
            return BuildMemberLoads(loads.Where(load => members.ContainsKey(load.Member.ID)).Select(load => ConvertML(load, members[load.Member.ID], load.StartOffset, load.EndOffset)).ToList(), members.Values);
        }

        public static IReadOnlyList<MemberLoad> BuildMemberLoads(IReadOnlyList<FEA.Load.Combined.BasicMemberLoad> all, IEnumerable<Member> members)
        {
            // Keyed by data member ID, matching Location.Member written by ConvertML.
            var restoreMap = members.ToDictionary(m => m.ID, m => m);

            return CombineLoads.Combine(all).Select(load =>
            {
                var member = restoreMap[load.Location.Member];

                return new MemberLoad(member)
                {
                    LoadType = load.LoadType.DataType(),
                    Direction = load.Location.DOF.ToMemberLoadDirection(load.Location.IsLocal),
                    StartOffset = load.Location.StartOffset,
                    EndOffset = load.Location.EndOffset,
                    IsFullLength = load.Location.IsFullLength(member.Length),
                    StartMagnitude = load.StartMagnitude,
                    EndMagnitude = load.EndMagnitude
                };
            }).ToList();
        }

        /// <summary>
        /// Maps a distance along segment to a distance along total. Example: local 1 on a segment
        /// of length 4 gives ratio 0.25. The vector between that point and total's start is dotted
        /// with total and divided by total.Length. The result is passed to CorrectForRange2 with
        /// range 0 to total.Length and tolerance 0.00001.
        /// </summary>
        internal static double CalculateFER(double local, ILine3D segment, ILine3D total)
        {
            double ratio = local / segment.Length;
            return DoubleUtility.CorrectForRange2(new Vector3D(segment.PointAtRatio(ratio), total.StartPoint, false).Dot(total) / total.Length, 0, total.Length, 0.00001);
        }
    }

    /// <summary>
    /// Builds FEA material objects from data-model materials.
    /// </summary>
    internal static class MaterialFEAMapper
    {
        public static IXRARIX.FEA.Model.Material Map(IXRARIX.Data.Materials.Material m, bool weightless)
        {
            // fyMin is null when the material does not implement IYield.
            var fyMin = (m as IYield)?.FyMin;
            // weightless sets the unit weight to 0, and a zero yield is passed on as null.
            return new IXRARIX.FEA.Model.Material(m.ShortName, m.E, m.Nu, m.Alpha, weightless ? 0 : m.Gamma, DoubleUtility.IsZero(fyMin) ? null : fyMin);
        }
    }
}
