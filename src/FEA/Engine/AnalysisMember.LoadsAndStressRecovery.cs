using System;
using System.Collections.Generic;
using IXRARIX.Core.Engineering;
using IXRARIX.Core.Interfaces;
using IXRARIX.Core.Utility;
using IXRARIX.FEA.Load;
using IXRARIX.FEA.Model;

namespace IXRARIX.FEA.Engine
{
    public partial class AnalysisMember : EngineObject
    {
        #region FEF Creation and management

        /// <summary>
        /// Adds the member's fixed-end force contribution from ML into rLoadVector in global axes.
        /// Entries are added rather than overwritten, so several loads can accumulate into one
        /// vector and the caller clears it first. Each of the six directions yields a local
        /// component load through SetupLocalComponentLoad, and empty components are skipped. When
        /// the member's one-way action is not Normal, nothing is added unless ignoreOneWayAction is
        /// true.
        /// </summary>
        public void CalculateLoadVector(IXRARIX.FEA.Load.MemberLoad ML, double[] rLoadVector,
                                        bool ignoreOneWayAction)
        {
            Check.NullCheck(ML);
            Check.NullCheck(rLoadVector);

            // Return with no contribution if Member is one-way
            if (member.OneWayAction != OneWayAction.Normal && !ignoreOneWayAction)
                return;

            // Created once, outside the direction loop, and shared by all six passes; each pass
            // writes it through LocalFEFtoGlobalFEF and OffsetGlobalFEFMod before its entries are
            // summed into rLoadVector.
            double[] globalFEF = new double[NUMPTDATA];
            foreach (GlobalDOF direction in new GlobalDOF[] {GlobalDOF.DX, GlobalDOF.DY, 
                                                             GlobalDOF.DZ, GlobalDOF.RX,
                                                             GlobalDOF.RY, GlobalDOF.RZ})
            {
                // dof is a local member DOF
                IXRARIX.FEA.Load.MemberLoad componentLoad = ML.SetupLocalComponentLoad(direction);
                Check.NullCheck(componentLoad);
                if (!componentLoad.IsEmpty)
                {
                    double[] localFEF = CalculateFEF(componentLoad, true);

                    //-- Condense the release into the FEF
                    if (!member.HasSemiRigidEnds)
                        ReleasefModification(localFEF);

                    // Releases are condensed while the FEF is still in local member axes, and
                    // members with semi-rigid ends skip that step here. Only after that is the
                    // vector rotated to global axes and then adjusted for end offsets, in that
                    // order.
                    LocalFEFtoGlobalFEF(globalFEF, localFEF);
                    OffsetGlobalFEFMod(globalFEF);

                    for (int i = 0; i < NUMPTDATA; i++)
                    {
                        // Values that DoubleUtility.IsZero treats as zero are added as an exact 0,
                        // so tiny round-off left over from the rotation does not leak into the
                        // assembled load vector.
                        rLoadVector[i] += DoubleUtility.IsZero(globalFEF[i]) ? 0 : globalFEF[i];
                    }
                }
            }
        }

        /// <summary>
        /// Sets every one of the NUMPTDATA entries of mf to 0.0.
        /// </summary>
        private void ZeroLoadVector()
        {
            for ( int i = 0; i < NUMPTDATA; i++ )
                mf[i]=0.0;
        }

        #endregion

        #region Load Calculation for Stress Recovery

        /// <summary>
        /// Appends one self-weight line load per global axis whose gravity factor in LC is nonzero,
        /// so zero to three loads are added to loadArray. Rigid links and drag struts return before
        /// anything is added. Each load is linear, runs from offset 0 to member.Length, and goes
        /// from the start taper shape's area to the end taper shape's area.
        /// </summary>
        public virtual void CreateGravityLoads(IXRARIX.FEA.Load.StaticLoadCase LC,
                                               System.Collections.Generic.List<IXRARIX.FEA.Load.MemberLoad> loadArray)
        {
            // There are no design stresses on rigid links or drag struts.
            if (member.IsARigidLink || member.IsADragStrut)
                return;

            Check.NullCheck(LC);
            Check.NullCheck(loadArray);

            // Create a gravity line load for each axis
            foreach (Cartesian axis in new Cartesian[] {Cartesian.X, Cartesian.Y, Cartesian.Z})
            {
                double factor = LC.GravityFactor(axis);

                // If factor is zero then there is no load in that direction and we continue
                if (!DoubleUtility.IsZero(factor))
                {
                    // With no material, gamma stays 0, so a zero-magnitude load is still created
                    // and added for each axis with a nonzero factor.
                    double gamma = 0;  // Default value

                    // Calculate line load density
                    if (member.Material != null)
                    {
                        gamma = member.Material.Gamma;
                    }

                    // Taper shapes 0 and 3 supply the areas at the two member ends; equal areas
                    // give equal start and end intensities, which is a uniform load in effect.
                    double startTaperArea = member.TaperShape(0).A;
                    double endTaperArea = member.TaperShape(3).A;

                    // Intensity per unit length is gamma × area × factor at each end; for example
                    // gamma 0.5, start area 10, end area 6 and factor -1 give start -5 and end -3.
                    double start = gamma * startTaperArea * factor;
                    double end = gamma * endTaperArea * factor;

                    // Create a member load going along a particular axis
                    Check.NullCheck(member);
                    // The Cartesian axis value is cast straight to GlobalDOF, so X, Y and Z must
                    // share numeric values with DX, DY and DZ for the load to point along the
                    // intended axis.
                    MemberLoad gravityLoad = new MemberLoad("FEAGravityLoad" + member.ProductID,
                                member, MemberLoadType.MEMBER_LINEAR, start, end, 0, member.Length,
                                (IXRARIX.Core.Engineering.GlobalDOF) axis, false, false);

                    Check.NullCheck(gravityLoad);
                    loadArray.Add(gravityLoad);
                }
            }
        }

        /// <summary>
        /// Reports whether pML acts on the 1-based interval resultPt when the member is divided by
        /// numResultPts evenly spaced points, that is the interval ((resultPt-1)·dx, resultPt·dx]
        /// with dx = mlength/(numResultPts-1). For example, mlength 10 with 11 points gives dx 1,
        /// and resultPt 3 covers (2, 3]. Temperature loads always return false, so stress stepping
        /// never adds them point by point.
        /// </summary>
        private bool IsLoadOnSection(IXRARIX.FEA.Load.MemberLoad pML, int numResultPts, int resultPt)
        {
            Check.NullCheck(pML);

            double deltaX = mlength / (numResultPts - 1.0);
            double x1 = pML.StartOffset;
            double x2 = pML.EndOffset;

            double sectionStart = (resultPt - 1) * deltaX;
            double sectionEnd = resultPt * deltaX;

            switch (pML.LoadType)
            {
                // Check to see if our section is completely inside of the limits
                // of the applied load or if one or both of the section ends is
                // inside, then we have a contribution from the load
                case MemberLoadType.MEMBER_CONCENTRATED:
                if (x1 > sectionStart && x1 <= sectionEnd) return true;
                // A concentrated load at exactly 0 fails the strict x1 > sectionStart test, so it
                // is assigned to the first interval here; without this line a load at the member
                // start would never be counted.
                if (DoubleUtility.IsZero(x1) && DoubleUtility.IsZero(sectionStart)) return true;
                return false;
                case MemberLoadType.MEMBER_UNIFORM:
                case MemberLoadType.MEMBER_LINEAR:
                // A distributed load touches the interval if its start or its end falls inside it,
                // or if it spans the whole interval. For example, a load from 2.5 to 5.5 with dx 1
                // matches intervals 3, 4, 5 and 6 and no others.
                if (x1 > sectionStart && x1 <= sectionEnd) return true;
                if (x2 > sectionStart && x2 <= sectionEnd) return true;
                if (x1 <= sectionStart && x2 >= sectionEnd) return true;
                return false;
                case MemberLoadType.MEMBER_TEMPERATURE_CHANGE:
                case MemberLoadType.MEMBER_TEMPERATURE_GRADIENT:
                    return false;
                default:
                // Unknown load types trip the condition check and are then reported as not acting
                // on the interval.
                Check.ConditionCheck(false);
                return false;
            }
        }

        /// <summary>
        /// Computes the internal-force increment that pML adds over the 1-based interval sectionNum
        /// of a member split into numResultPoints points, and writes it into local slots 0 to 5 of
        /// sectionForces_out. Only the slots for pML.Direction are written, so the caller must
        /// clear the array between loads. For transverse loads, shear is the load resultant inside
        /// the interval and bending is that resultant times its lever arm to the interval end. For
        /// axial, torsion and moment directions, the resultant itself is carried in the bending
        /// variable and routed to the matching slot. Returns the array it was given.
        /// </summary>
        private double[] LoadSectionForces(double[] sectionForces_out, IXRARIX.FEA.Load.MemberLoad pML, int sectionNum, int numResultPoints = 11)
        {
            Check.NullCheck(pML);

            double shear = 0.0;
            double bending = 0.0;

            // Max of all load types
            double deltaX = mlength / (numResultPoints - 1.0);
            double p1 = pML.StartMagnitude;
            double p2 = pML.EndMagnitude;
            double x1 = pML.StartOffset;
            double x2 = pML.EndOffset;

            // The total length should not be zero or division by zero errors may result
            Check.ConditionCheck(deltaX > 0);

            // These are 0-based indices of the intervals holding the load start and end, while
            // sectionNum is 1-based, so (sectionNum - 1) == section1 means the current interval
            // contains the load start. For example dx 1, x1 2.5 and x2 5.5 give section1 2 and
            // section2 5.
            int section1 = (int)(pML.StartOffset/deltaX);
            int section2 = (int)(pML.EndOffset / deltaX);

            MemberLoadType type = pML.LoadType;
            switch(type)
            {
                case MemberLoadType.MEMBER_CONCENTRATED: // used for Concentrated loads
                    {
                        // Transverse point load: shear changes by p1, and the moment at the
                        // interval end is p1 times its distance past x1. For example p1 4 at x1
                        // 2.5, with dx 1 and interval 3, gives bending 4 × 0.5 = 2. DZ loads take
                        // the opposite moment sign from DY.
                        if (pML.Direction == GlobalDOF.DY)
                        {
                            shear = p1;
                            bending = p1 * (deltaX * sectionNum - x1);
                        }
                        else if(pML.Direction == GlobalDOF.DZ)
                        {
                            shear = p1;
                            bending = -(p1 * (deltaX * sectionNum - x1));
                        }
                        else
                        {
                            // Axial and moment-type point loads carry no shear; the negated
                            // magnitude goes into the single slot chosen by direction below.
                            bending = -p1;
                        } 
                    }
                    break;
                case MemberLoadType.MEMBER_UNIFORM: // Used for Uniform Loads
                    {
                        if (pML.Direction == GlobalDOF.DY || pML.Direction == GlobalDOF.DZ)
                        {
                            // The whole load lies inside this interval, so the resultant
                            // p1·(x2-x1) acts at the load's midpoint, and the lever arm is the
                            // distance from that midpoint to the interval end.
                            if (section1 == section2)
                            {
                                double tempPointLoad = p1 * (x2 - x1);
                                shear = tempPointLoad;
                                bending = tempPointLoad * ((sectionNum * deltaX - x1) - (x2-x1)/2);
                            }
                            else if ((sectionNum - 1) == section2)
                            {
                                // This interval holds the load end, so only the part from the
                                // interval start to x2 acts. For example p1 2, x2 5.5, dx 1 and
                                // sectionNum 6 give a resultant of 1 and a lever arm of 1 - 0.25 =
                                // 0.75.
                                double tempPointLoad = p1 * (x2 - deltaX * (sectionNum - 1));
                                shear = tempPointLoad;
                                bending = tempPointLoad * (deltaX -
                                    (x2 - deltaX * (sectionNum - 1)) / 2);
                            }
                            else if ((sectionNum - 1) == section1)
                            {
                                // This interval holds the load start, so the loaded part runs from
                                // x1 to the interval end, with its centroid at half that length.
                                // For example p1 2, x1 2.5 and sectionNum 3 give a resultant of 1
                                // and bending of 0.25.
                                double tempPointLoad = p1 * (deltaX * sectionNum - x1);
                                shear = tempPointLoad;
                                bending = tempPointLoad * (deltaX * sectionNum - x1) / 2;
                            }
                            else
                            {
                                // The interval lies fully inside the load, so the loaded length is
                                // capped at dx and the resultant p1·dx acts mid-interval. For
                                // example p1 2 and dx 1 give shear 2 and bending 1.
                                double length = Math.Min(deltaX * sectionNum - x1, deltaX);
                                double tempPointLoad = p1 * length;
                                shear = tempPointLoad;
                                bending = tempPointLoad * length / 2;
                            }
                            if (pML.Direction == GlobalDOF.DZ)
                            {
                                bending = -bending;
                            }
                        }
                        else
                        {
                            // Axial and moment-type uniform loads accumulate only their resultant
                            // over the loaded part of the interval, using the same start, end,
                            // enclosed and interior cases as the transverse branch, and the total
                            // is then negated.
                            if ((sectionNum - 1) == section1 && section1 != section2)
                            {
                                bending = p1 * (deltaX* sectionNum - x1);
                            }
                            else if ((sectionNum - 1) == section2 && section1 != section2)
                            {
                                bending = p1 * (x2 - deltaX*(sectionNum-1));

                            }
                            else if (section1 == section2)
                            {
                                bending = p1 * (x2 - x1);
                            }
                            else
                            {
                                double length = Math.Min(deltaX * sectionNum - x1, deltaX);
                                bending = p1 * length;
                            }
                            bending = -bending;
                        }
                    }
                    break;
                case MemberLoadType.MEMBER_LINEAR: // Used for non-uniform Linear Buildup loads
                    {
                        if (pML.Direction == GlobalDOF.DY || pML.Direction == GlobalDOF.DZ)
                        {
                            if ((sectionNum - 1) == section1 && section1 != section2)
                            {
                                if (!DoubleUtility.IsZero(x1 - x2))
                                {
                                    // Intensity varies linearly with slope m. Here d is the
                                    // intensity at x1 and e the intensity at the interval end, so
                                    // the loaded piece is a trapezoid whose area (d+e)/2·l becomes
                                    // the shear.
                                    double m = (p1 - p2) / (x1 - x2);
                                    double d = p1;
                                    double e = p1 + m * (sectionNum * deltaX - x1);
                                    shear = (d + e) / 2.0 * (sectionNum * deltaX - x1);
                                    double l = sectionNum * deltaX - x1;
                                    if (!DoubleUtility.IsZero(d + e))
                                    {
                                        // f is the distance from the trapezoid's right end (the e
                                        // side) to its centroid, l/3·(2d+e)/(d+e). When d+e is
                                        // zero that formula would divide by zero, so bending is
                                        // set to 0 instead.
                                        double f = l / 3.0 * (2.0 * d + e) / (d + e);
                                        bending = shear * f;
                                    }
                                    else
                                    {
                                        bending = 0;
                                    }
                                }
                            }
                            else if ((sectionNum - 1) == section2 && section1 != section2)
                            {
                                if (!DoubleUtility.IsZero(x1 - x2))
                                {
                                    double m = (p1 - p2) / (x1 - x2);
                                    // In the interval holding the load end, d is the intensity at
                                    // the interval start and e is p2. The lever arm adds the
                                    // unloaded gap from x2 to the interval end onto the centroid
                                    // distance measured from x2.
                                    double d = p1 + m * ((sectionNum - 1.0) * deltaX - x1) ;
                                    double e = p2;
                                    shear = (d + e) / 2.0 * (x2 -  (sectionNum - 1) * deltaX);
                                    double l = x2 - (sectionNum - 1) * deltaX;
                                    if (!DoubleUtility.IsZero(d + e))
                                    {
                                        double f = l / 3.0 * (2.0 * d + e) / (d + e) +
                                            (sectionNum * deltaX - x2);
                                        bending = shear * f;
                                    }
                                    else
                                    {
                                        bending = 0;
                                    }
                                }
                            }
                            else if (section1 == section2)
                            {
                                if (!DoubleUtility.IsZero(x2 - x1))
                                {
                                    // The whole load sits in one interval: the resultant is
                                    // (p1+p2)/2·(x2-x1), acting at its centroid measured from x2,
                                    // plus the gap from x2 to the interval end. A zero-length load
                                    // leaves both shear and bending at 0.
                                    shear = (p2 + p1) / 2.0 * (x2 - x1);
                                    double l = x2 - x1;
                                    if (!DoubleUtility.IsZero(p1 + p2))
                                    {

                                        double f = l / 3.0 * (2.0 * p1 + p2) / (p1 + p2) +
                                            (sectionNum * deltaX - x2);
                                        bending = shear * f;
                                    }
                                    else
                                    {
                                        bending = 0;
                                    }

                                }
                            }
                            else
                            {
                                // For an interior interval the loaded length is capped at dx. e is
                                // d advanced by one length along slope m, and the resultant and
                                // lever arm follow the same trapezoid rule as the other cases.
                                double length = Math.Min(deltaX * sectionNum - x1, deltaX);
                                if (!DoubleUtility.IsZero(x1 - x2))
                                {
                                    double m = (p1 - p2) / (x1 - x2);
                                    double d = (p1 + m * ((sectionNum - 1) * length - x1));
                                    double e = d + (m * length);
                                    shear = (d + e) / 2.0 * length;
                                    if (!DoubleUtility.IsZero(d + e))
                                    {
                                        double f = length / 3.0 * (2.0 * d + e) / (d + e);
                                        bending = shear * f;
                                    }
                                    else
                                    {
                                        bending = 0;
                                    }
                                }

                            }
                            if (pML.Direction == GlobalDOF.DZ)
                            {
                                bending = -bending;
                            }
                        }
                        else
                        {
                        if ((sectionNum - 1) == section1 && section1 != section2) // first section contains part load
                        {
                            if (!DoubleUtility.IsZero(x2 - x1))
                            {
                                // Closed form of the trapezoid area from x1 to the interval end,
                                // with the end intensity interpolated between p1 and p2. A
                                // zero-length load gives 0.
                                bending = ((deltaX * sectionNum - x1) *(2.0 * p1 *
                                   x2- p1 * x1 + p2 * deltaX * sectionNum - p2 * x1 -
                                    p1 * deltaX * sectionNum))/ (x2 - x1) /2.0;
                            }
                            else
                            {
                                bending = 0;
                            }
                           
                        }
                        else if ((sectionNum - 1) == section2 && section1 != section2) // last section contains part load
                        {
                            if (!DoubleUtility.IsZero(x1 - x2))
                            {
                                double m = (p1 - p2) / (x1 - x2);
                                double d = p1 + m * ((sectionNum - 1) * deltaX - x1);
                                double l = x2 - (sectionNum - 1) * deltaX;
                                // Average of the intensity at the interval start and p2, times the
                                // loaded length l from the interval start to x2.
                                bending = (d + p2) / 2.0 * l;
                            }
                            else
                            {
                                bending = 0;
                            }
                        }
                        else if (section1 == section2) // completely enclosed in one section
                        {
                            // The whole load lies in one interval, so its full trapezoid area is
                            // used.
                            bending = (p2 + p1) / 2.0 * (x2 - x1);
                        }
                        else
                        {
                            if (!DoubleUtility.IsZero(-x2 + x1))
                            {
                                double length = Math.Min(deltaX * sectionNum - x1, deltaX);
                                // Closed-form resultant over the capped interior length, divided
                                // by (x1 - x2); a zero-length load falls to 0 instead.
                                bending = (length * (p2 * length - p1 * length - 2.0 * p1 * x2 - 2.0 *
                                    p2 * length * sectionNum + 2.0 * p2 * x1 + 2.0 * p1 * length * sectionNum) / (-x2 + x1)) /
                                    2.0;
                            }
                            else
                            {
                                bending = 0;
                            }
                        }
                        // Axial and moment-type linear loads, like the uniform ones, enter with
                        // reversed sign.
                        bending = -bending;                      
                        }
                    }
                    break;
                case MemberLoadType.MEMBER_TEMPERATURE_CHANGE:
                    {
                        // Uniform temperature change: the value stored is -mEM·mAx·α·ΔT, with ΔT
                        // taken from the start magnitude. mAx carries any AISC-DAM reduction that
                        // RecoverStresses has applied at the time of the call.
                        double alpha = ThermalCoefficient;
                        double deltaT = p1;
                        bending = -mEM * mAx * alpha * deltaT;
                    }
                    break;
                case MemberLoadType.MEMBER_TEMPERATURE_GRADIENT:
                    {
                        double alpha = ThermalCoefficient;
                        double deltaT = p1;
                        // A gradient about RY gives mEM·mIyx·α·ΔT, and a gradient about RZ gives
                        // the negative of mEM·mIzx·α·ΔT. Any other direction leaves bending at 0.
                        if (pML.Direction == GlobalDOF.RY)
                        {
                            bending = mEM * mIyx * alpha * deltaT;
                        }
                        else if (pML.Direction == GlobalDOF.RZ)
                        {
                            bending =- mEM * mIzx * alpha * deltaT;
                        }
                    }
                    break;
                default:
                    Check.ConditionCheck(false);
                    break;
            };

            // Routes results to local slots. DY fills shear slot 1 and moment slot 5, DZ fills
            // slots 2 and 4, and DX, RX, RY and RZ put their single value into slots 0, 3, 4 and
            // 5.
            switch (pML.Direction)
            {
                case GlobalDOF.DX:
                    sectionForces_out[0] = bending;
                    break;

                case GlobalDOF.DY:
                    sectionForces_out[1] = shear;
                    sectionForces_out[5] = bending;
                    break;

                case GlobalDOF.DZ:
                    sectionForces_out[2] = shear;
                    sectionForces_out[4] = bending;
                    break;

                case GlobalDOF.RX:
                    sectionForces_out[3] = bending;
                    break;

                case GlobalDOF.RY:
                    sectionForces_out[4] = bending;
                    break;

                case GlobalDOF.RZ:
                    sectionForces_out[5] = bending;
                    break;

                default:
                    Check.ConditionCheck(false);
                    break;
            };

            sectionForces_out[0] = sectionForces_out[0];
            // Both shear slots are negated on the way out, so when the caller adds these
            // increments, a positive transverse load lowers the running shear.
            sectionForces_out[1] = (-1) * sectionForces_out[1];
            sectionForces_out[2] = (-1) * sectionForces_out[2];

            return sectionForces_out;
        }

        /// <summary>
        /// Appends to localLoads up to six local component loads per input load, one per direction,
        /// and skips any component whose start and end magnitudes both count as zero. A null or
        /// empty loads_in leaves localLoads unchanged. The list is extended in place and never
        /// reassigned.
        /// </summary>
        private void CreateLocalLoadArray(List<IXRARIX.FEA.Load.MemberLoad> loads_in, ref List<IXRARIX.FEA.Load.MemberLoad> localLoads)
        {
            if (loads_in == null || loads_in.Count <1)
                return;
            Check.NullCheck(localLoads);

            GlobalDOF[] axes = new GlobalDOF[] {GlobalDOF.DX, GlobalDOF.DY, GlobalDOF.DZ,
                                                GlobalDOF.RX, GlobalDOF.RY, GlobalDOF.RZ};

            foreach (IXRARIX.FEA.Load.MemberLoad loadIter in loads_in)
            {
                for (int i = 0; i < 6; ++i)
                {
                    // Set this to be local to the member axes if not already
                    Check.NullCheck(loadIter);
                    IXRARIX.FEA.Load.MemberLoad stressLiveLoad = loadIter.SetupLocalComponentLoad(axes[i]);
                    Check.NullCheck(stressLiveLoad);

                    // Only add load if not zero
                    if (!DoubleUtility.IsZero(stressLiveLoad.StartMagnitude) ||
                        !DoubleUtility.IsZero(stressLiveLoad.EndMagnitude))
                    {
                        // Apply load to beam
                        localLoads.Add(stressLiveLoad);
                    }
                }
            }

        }

        /// <summary>
        /// Converts the twelve end values in rDisp (end 1 translations and rotations, then the same
        /// for end 2) into localDisp. When the member has offsets, each end translation is first
        /// carried to the offset point by adding rotation × offset, using small rotations; the
        /// rotations themselves are not changed by the offset. Each translation or rotation triple
        /// is then multiplied by mt.
        /// </summary>
        public void CalculateLocalDisp(double[] rDisp, double[] localDisp)
        {
            double u1x = rDisp[0];
            double u1y = rDisp[1];
            double u1z = rDisp[2];
            double r1x = rDisp[3];
            double r1y = rDisp[4];
            double r1z = rDisp[5];

            double u2x = rDisp[6];
            double u2y = rDisp[7];
            double u2z = rDisp[8];
            double r2x = rDisp[9];
            double r2y = rDisp[10];
            double r2z = rDisp[11];

            if (member.HasOffset)
            {
                // For example, an offset of (0, 0, 2) with r1y 0.01 adds 0.02 to u1x.
                double u1x_temp = u1x + member.GlobalOffsetZ * r1y - member.GlobalOffsetY * r1z;
                double u1y_temp = u1y - member.GlobalOffsetZ * r1x + member.GlobalOffsetX * r1z;
                double u1z_temp = u1z + member.GlobalOffsetY * r1x - member.GlobalOffsetX * r1y;

                double u2x_temp = u2x + member.GlobalOffsetZ * r2y - member.GlobalOffsetY * r2z;
                double u2y_temp = u2y - member.GlobalOffsetZ * r2x + member.GlobalOffsetX * r2z;
                double u2z_temp = u2z + member.GlobalOffsetY * r2x - member.GlobalOffsetX * r2y;

                u1x = u1x_temp;
                u1y = u1y_temp;
                u1z = u1z_temp;

                u2x = u2x_temp;
                u2y = u2y_temp;
                u2z = u2z_temp;
            }

            double t00 = mt[0, 0];
            double t01 = mt[0, 1];
            double t02 = mt[0, 2];
            double t10 = mt[1, 0];
            double t11 = mt[1, 1];
            double t12 = mt[1, 2];
            double t20 = mt[2, 0];
            double t21 = mt[2, 1];
            double t22 = mt[2, 2];

            localDisp[0] = t00 * u1x + t01 * u1y + t02 * u1z;
            localDisp[1] = t10 * u1x + t11 * u1y + t12 * u1z;
            localDisp[2] = t20 * u1x + t21 * u1y + t22 * u1z;

            localDisp[3] = t00 * r1x + t01 * r1y + t02 * r1z;
            localDisp[4] = t10 * r1x + t11 * r1y + t12 * r1z;
            localDisp[5] = t20 * r1x + t21 * r1y + t22 * r1z;

            localDisp[6] = t00 * u2x + t01 * u2y + t02 * u2z;
            localDisp[7] = t10 * u2x + t11 * u2y + t12 * u2z;
            localDisp[8] = t20 * u2x + t21 * u2y + t22 * u2z;

            localDisp[9] = t00 * r2x + t01 * r2y + t02 * r2z;
            localDisp[10] = t10 * r2x + t11 * r2y + t12 * r2z;
            localDisp[11] = t20 * r2x + t21 * r2y + t22 * r2z;
        }

        /// <summary>
        /// Fills s with results at numRsltPts evenly spaced points, each point using NUMPTDATA
        /// consecutive entries. Slots 0 to 5 hold local internal forces, 6 to 8 local
        /// displacements, and 9 to 11 global displacements after the final loop. disp holds global
        /// end displacements, and every load contribution is scaled by scaleLoads. includeGeoK
        /// passes through to end forces and release recovery and also adds a P-delta moment while
        /// stepping. s needs room for numRsltPts·NUMPTDATA values.
        /// </summary>
        public virtual void RecoverStresses(int numRsltPts,
                                            double[] disp,
                                            double[] s,
                                            System.Collections.Generic.List<IXRARIX.FEA.Load.MemberLoad> loads,
                                            double scaleLoads,
                                            bool includeGeoK
                                            )
        {
            Check.ConditionCheck(numRsltPts >0);
            Check.NullCheck(disp);
            Check.NullCheck(s);

            // Loads are split into local components once and reused both for the end fixed-end
            // forces and for the point-by-point stepping below.
            List<IXRARIX.FEA.Load.MemberLoad> localLoads = new List<IXRARIX.FEA.Load.MemberLoad>();
            CreateLocalLoadArray(loads, ref localLoads);

            double[] l_stressfef = new double[NUMPTDATA];
            double[] pDisp= new double[NUMPTDATA];                   //Stores the Member end displacements (local axis)
            double[] localStresses = new double[NUMPTDATA];     //Stores the member end forces (local axis)
            double[] totalfefadj = new double[NUMPTDATA];       //holds the temperature gradient FEF


            Debugging.CheckCondition(m_AISCDAM_I_REDUCTION > 0.0);
            Debugging.CheckCondition(m_AISCDAM_A_REDUCTION > 0.0);

            #region AISC_DAM STIFFNESS REDUCTION

            if (m_AISCDAM_I_REDUCTION > 0.0) mAx *= m_AISCDAM_A_REDUCTION;

            // AISC_DAM Stiffness REDUCTION of PRISMATIC MEMBERS (I-Beams)
            if (m_AISCDAM_I_REDUCTION > 0.0)
            {
                mIyx *= m_AISCDAM_I_REDUCTION;
                mIzx *= m_AISCDAM_I_REDUCTION;
            }

            #endregion AISC_DAM STIFFNESS REDUCTION

            // Each result interval is walked in six sub-steps, giving seven points per interval
            // counting both ends; the Simpson weights below need this count to be even.
            const int numPtsPerSection = 6;

            double sectionLength = mlength / (numRsltPts - 1.0);

            // For example, 11 result points give 10 intervals and 61 stepping points, with
            // pointLength = mlength/60, which equals sectionLength/6.
            int numPoints = ((numRsltPts - 1) * numPtsPerSection)+1;
            double pointLength = mlength / (numPoints - 1.0);

            double maxStress = 0.0;

            CalculateLocalDisp(disp, pDisp);                 //put displacements in member pDisp, local axes

            // Add load contributions to l_stressfef
            foreach (IXRARIX.FEA.Load.MemberLoad pStressML in localLoads)
            {
                // Each component's fixed-end forces are summed after scaling by scaleLoads.
                // Temperature-gradient FEF goes into totalfefadj instead: it is not condensed or
                // used for end forces, and is added as a constant to every point's forces at the
                // end.
                double[] l_localfef = CalculateFEF(pStressML, true);
                for(int i=0;i<NUMPTDATA;i++)
                {
                    // Track different FEF contributions
                    if (pStressML.LoadType != MemberLoadType.MEMBER_TEMPERATURE_GRADIENT)
                        l_stressfef[i] += (scaleLoads * l_localfef[i]);
                    else
                        totalfefadj[i] += scaleLoads * l_localfef[i];
                }
            }

            //-- Condense the releases out of the FEF vector.
            if (!member.HasSemiRigidEnds)
                ReleasefModification(l_stressfef);

            //-- Condensation assumes that forces applied to the release are zero.
            CalculateEndForces(pDisp, l_stressfef, localStresses, includeGeoK);

            // Recover the deflection at the released degree of freedom
            if (!member.HasSemiRigidEnds)
                RecoverReleasedDisp(pDisp,includeGeoK);
            else
              ModifyEndDisplacementsForSemiRigidEnds(pDisp,localStresses);

#region GeoK
            // P-delta terms for stepping; they stay 0 when includeGeoK is false.
            double dVShearK = 0.0, shearKz = 0.0, shearKy = 0.0;
            if (includeGeoK)
            {
                // These start as the relative transverse end displacements in local y and z spread
                // over one stepping length; for example, a difference of 0.6 over 60 steps gives
                // 0.01 per step.
                dVShearK = (pDisp[7] - pDisp[1]) * pointLength / mlength;
                shearKy = (pDisp[8] - pDisp[2]) * pointLength / mlength;
                //-- end points have the same values of geomatric shear
                //-- interior points varies from left to right and should be averaged
                double moment1 = localStresses[0];
                double moment2 = -localStresses[6];
                double shear = moment1 - moment2;
                // shear2 works out to the mean of localStresses[0] and -localStresses[6].
                // Multiplied by the per-step displacements, it gives a moment added to slot 5 and
                // subtracted from slot 4 at every step.
                double shear2 = moment2 + shear / 2.0;
                shearKz = shear2 * dVShearK;
                shearKy = shear2 * shearKy;
            }
#endregion GeoK
#region Declare Locals
            double[] forceArray1 = new double[6];
            double[] forceArray2 = new double[6];
            // The first result point takes the end-1 local forces and the local end values after
            // release recovery, which seeds both the force stepping and the deflection
            // integration.
            for (int i = 0; i < 6; ++i)
            {
                s[i] = localStresses[i];
                s[i + 6] = pDisp[i];
            }

            double maxAISCDAMStress = 0.0;
#endregion Declare Locals

            // Use section data to recover interior displacements
            for (int sectionResult = 1; sectionResult < numRsltPts; ++sectionResult)
            {

                // Recover variable for each segment
                double[] segment = new double[(numPtsPerSection + 1) * 6];

                // Init segment to zero
                for (int i = 0; i < (numPtsPerSection + 1) * 6; ++i)
                {
                    segment[i] = 0.0;
                }

                // Ending forces of the last segment are starting forces for the
                // new segment
                for (int val = 0; val < 6; ++val)
                {
                    // Point 0 of each segment copies the forces of the previous result point, so
                    // forces carry on continuously from one interval to the next.
                    segment[val] = s[((sectionResult - 1) * NUMPTDATA) + val];
                }
                // Create Stress Recovery segments by recovering stress at
                // each point along the beam
                // (we add 1 to 6 for a total of 7 recovery points per segment

                for (int ptAlongSegment = 1; ptAlongSegment < numPtsPerSection + 1; ++ptAlongSegment)
                {
                    // For each new segment we clear the forces to zero because
                    // each segment is a new space
                    for (int val = 0; val < 6; ++val)
                    {
                        forceArray1[val] = 0;
                        forceArray2[val] = 0;
                    }
                    // Create forces in each direction that moves with ptAlongSegment
                    // Add each load contributions to the load array for X, Y, Z, RX, RY, and RZ

                    // If segment has loads then add them to the stress array

                    // Loads can be added in any order so we need to find them all!!
                    if (localLoads.Count > 0)
                    {
                        // Every local load is tested against the current stepping interval,
                        // numbered 1 to 60 for 11 result points, and its increment is added after
                        // scaling by scaleLoads. forceArray2 is cleared after each load because
                        // LoadSectionForces writes only some slots.
                        foreach (IXRARIX.FEA.Load.MemberLoad pStressML in localLoads)
                        {
                            // Is the load on this recovery point
                            if (IsLoadOnSection(pStressML, ((numRsltPts - 1) * numPtsPerSection) + 1,
                                                ((sectionResult - 1) * numPtsPerSection) + ptAlongSegment))
                            {
                                LoadSectionForces(forceArray2, pStressML, (((sectionResult - 1) *
                                    numPtsPerSection) + ptAlongSegment), ((numRsltPts - 1) *
                                    numPtsPerSection) + 1);
                                for (int val = 0; val < 6; val++)
                                {
                                    forceArray1[val] += forceArray2[val] * scaleLoads;
                                    forceArray2[val] = 0;
                                }
                            }
                        }
                    }

                    // Values of internal force along each axis is the sum of
                    // the forces before it and the above load condition at a given point

                    // Calculate Added Forces for each axis
                    segment[ptAlongSegment * 6] = segment[(ptAlongSegment - 1) * 6]
                                                   + forceArray1[0];
                    // Shears and torsion, like the axial force just above, change only by the load
                    // increment found at this step.
                    segment[ptAlongSegment * 6 + 1] = segment[(ptAlongSegment - 1) * 6 + 1]
                                                       + forceArray1[1];
                    segment[ptAlongSegment * 6 + 2] = segment[(ptAlongSegment - 1) * 6 + 2]
                                                       + forceArray1[2];
                    segment[ptAlongSegment * 6 + 3] = segment[(ptAlongSegment - 1) * 6 + 3]
                                                       + forceArray1[3];

                    // Moments step by the previous point's shear times pointLength: My gains +Vz·h
                    // and Mz gains -Vy·h, plus any load moment and the P-delta term. For example,
                    // Vy 5 with h 0.1 lowers Mz by 0.5.
                    double tempSum = segment[(ptAlongSegment - 1) * 6 + 2];
                    double shear = (-1) * (segment[(ptAlongSegment - 1) * 6 + 1]);
                    segment[ptAlongSegment * 6 + 4] = segment[(ptAlongSegment - 1) * 6 + 4] +
                        tempSum * pointLength
                                   + forceArray1[4] - shearKy;

                    segment[ptAlongSegment * 6 + 5] = segment[(ptAlongSegment - 1) * 6 + 5] +
                        shear * pointLength
                                   + forceArray1[5] + shearKz;
                maxAISCDAMStress += (segment[ptAlongSegment * 6 + 5]);
                }

                // Store the forces at the end of the segment for the next one
                s[sectionResult * NUMPTDATA] = segment[numPtsPerSection * 6];
                s[sectionResult * NUMPTDATA + 1] = segment[numPtsPerSection * 6 + 1];
                s[sectionResult * NUMPTDATA + 2] = segment[numPtsPerSection * 6 + 2];
                s[sectionResult * NUMPTDATA + 3] = segment[numPtsPerSection * 6 + 3];
                s[sectionResult * NUMPTDATA + 4] = segment[numPtsPerSection * 6 + 4];
                s[sectionResult * NUMPTDATA + 5] = segment[numPtsPerSection * 6 + 5];
                 
                // After we recover stresses for this point we need to determine
                // the change in displacement for between each point
                // we go to "pointLength" here because we want to see between each
                // point not segment
                // Part One---------------------------------------------------
                // Integrate the section deformations

                {
                    // Weighting factors used by Simpson's rule to integrate
                    // "point" deflections into a beam deflection
                    int[] forceWeight = new int[numPtsPerSection + 1];
                    // Builds the Simpson weights 1,4,2,4,2,4,1 for the seven points: the loop
                    // writes 2,4 pairs, and then both ends are set to 1.
                    for (int i = 0; i < (numPtsPerSection / 2); i++)
                    {
                        // Pt 2, 3 and so on
                        forceWeight[2 * i] = 2;
                        forceWeight[2 * i + 1] = 4;
                    }
                    forceWeight[0] = 1;
                    forceWeight[numPtsPerSection] = 1;
                    
                    // Sub-step length for the integration, equal to pointLength.
                    double deltaX = sectionLength / numPtsPerSection;
                    
                    double tempStretch = 0.0;
                    double tempA = 0.0, tempADef = 0.0;

                    double tempIYStretch = 0.0;
                    double tempIYStrain = 0.0;

                    double tempJ = 0.0;
                    double shearVY = 0.0, shearVZ = 0.0, vay = 0.0, vaz = 0.0;

                    if (member.Shape != null)
                    {
                        // Shear areas used for shear deformation; a missing shape leaves them at
                        // 0, which skips the shear-deformation terms.
                        vay = member.Shape.Vay;
                        vaz = member.Shape.Vaz;
                    }

                    double sheartxzDeltaY = 0.0;
                    if (member.Material != null)
                    {
                        // Set to the material's shear modulus, and left at 0 when there is no
                        // material.
                        sheartxzDeltaY = member.Material.ShearModulus;
                    }

                    for (int subSectionCounter = 0; subSectionCounter <=
                        numPtsPerSection; ++subSectionCounter)
                    {
                        double sectionIz = 0, sectionIy = 0, sectionJz = 0, sectionA = 0;
                        sectionIz = GetSubSecInertia((sectionResult - 1) * sectionLength +
                            subSectionCounter * pointLength, IXRARIX.Core.Interfaces.Cartesian.Z,
                            m_AISCDAM_I_REDUCTION);
                        sectionIy = GetSubSecInertia((sectionResult - 1) * sectionLength +
                            subSectionCounter * pointLength, IXRARIX.Core.Interfaces.Cartesian.Y,
                            m_AISCDAM_I_REDUCTION);
                        sectionJz = GetSubSecInertia((sectionResult - 1) * sectionLength +
                            subSectionCounter * pointLength, IXRARIX.Core.Interfaces.Cartesian.X, 1.0);
                        sectionA = GetSubSecArea((sectionResult - 1) * sectionLength +
                            subSectionCounter * pointLength, m_AISCDAM_A_REDUCTION);

                        #region Debugging Checks

                        // Any zero sampled property throws a BAD_MODEL FEAStopException that names
                        // the member, so the integrals below never divide by a zero section
                        // property.
                        if (DoubleUtility.IsZero(sectionIz))
                        {
                            throw new FEAStopException("Member " + member.ID + " has a zero value for Iz.  " +
                                "Please check member data carefully.", ETTaskError.BAD_MODEL, member);
                        }
                        if (DoubleUtility.IsZero(sectionIy))
                        {
                            throw new FEAStopException("Member " + member.ID + " has a zero value for Iy.  " +
                                "Please check member data carefully.", ETTaskError.BAD_MODEL, member);
                        }
                        if (DoubleUtility.IsZero(sectionJz))
                        {
                            throw new FEAStopException("Member " + member.ID + " has a zero value for J.  " +
                                "Please check member data carefully.", ETTaskError.BAD_MODEL, member);
                        }
                        if (DoubleUtility.IsZero(sectionA))
                        {
                            throw new FEAStopException("Member " + member.ID + " has a zero value for A.  " +
                                "Please check member data carefully.", ETTaskError.BAD_MODEL, member);
                        }
#endregion Debugging Checks


                        if (!DoubleUtility.IsZero(sectionIz))
                        {
                            // Axial deflection due to axial stress
                            tempStretch += (deltaX / 3.0) * (forceWeight[subSectionCounter]
                                * segment[subSectionCounter * 6 + 5]) / (mEM * sectionIz);
                            // tempStretch integrates Mz/(mEM·Iz) over the interval, which gives
                            // the slope change stored in slot 11. tempADef integrates the same
                            // quantity times the distance to the interval end, giving the
                            // deflection term added to slot 7.
                            tempADef += (deltaX / 3.0) * (forceWeight[subSectionCounter]
                                * segment[subSectionCounter * 6 + 5] * (sectionLength
                                - subSectionCounter * pointLength)) / (mEM * sectionIz);
                        }
                        // Bending
                        if (!DoubleUtility.IsZero(sectionIy))
                        {
                            // The same pair for My/(mEM·Iy), feeding the slope in slot 10 and the
                            // deflection in slot 8.
                            tempIYStretch += (deltaX / 3.0) * (forceWeight[subSectionCounter]
                                * segment[subSectionCounter * 6 + 4]) / (mEM * sectionIy);
                            tempIYStrain += (deltaX / 3.0) * (forceWeight[subSectionCounter]
                                * segment[subSectionCounter * 6 + 4] * (sectionLength
                                - subSectionCounter * pointLength)) / (mEM * sectionIy);
                        }
                        // Axial deflection due to shear
                        if (!DoubleUtility.IsZero(sectionA))
                        {
                            // Integrates the slot-0 force over mEM·A, which is the axial change
                            // added to slot 6.
                            tempA += (deltaX / 3.0) * (forceWeight[subSectionCounter]
                                * segment[subSectionCounter * 6]) / (mEM * sectionA);
                        }
                        // Rotation due to torsion
                        if (!DoubleUtility.IsZero(sectionJz))
                        {
                            tempJ += (deltaX / 3.0) * (forceWeight[subSectionCounter]
                                * segment[subSectionCounter * 6 + 3]) / (sheartxzDeltaY * sectionJz);
                        }
                        // Shear due to shear
                        if (!DoubleUtility.IsZero(vay))
                        {
                            // Shear terms V/(G·shear area) for each transverse direction, added to
                            // the deflections in slots 7 and 8; each is skipped when its shear
                            // area is 0.
                            shearVY += (deltaX / 3.0) * (forceWeight[subSectionCounter] *
                                segment[subSectionCounter * 6 + 1]) / (sheartxzDeltaY * vay);
                        }
                        if (!DoubleUtility.IsZero(vaz))
                        {
                            shearVZ += (deltaX / 3.0) * (forceWeight[subSectionCounter] *
                                segment[subSectionCounter * 6 + 2]) / (sheartxzDeltaY * vaz);
                        }
                    }
                    // Calculating stress and deformation
                    // Axial
                    s[sectionResult * NUMPTDATA + 7] = s[(sectionResult - 1) * NUMPTDATA + 7]
                        + s[(sectionResult - 1) * NUMPTDATA + 11] * sectionLength
                        + tempADef + shearVY;

                    // Deflection at the interval end equals the previous deflection plus the
                    // previous slope times the interval length plus the curvature and shear terms;
                    // the slope then advances by the integrated curvature. Slot 8 takes the
                    // opposite signs, matching the negated rotations in
                    // FillMemberDisplacementsUsingShapeFunctions.
                    s[sectionResult * NUMPTDATA + 11] = s[(sectionResult - 1) * NUMPTDATA + 11]
                        + tempStretch;

                    // Bending
                    s[sectionResult * NUMPTDATA + 8] = s[(sectionResult - 1) * NUMPTDATA + 8]
                        - s[(sectionResult - 1) * NUMPTDATA + 10] * sectionLength
                        - tempIYStrain + shearVZ;

                    s[sectionResult * NUMPTDATA + 10] = s[(sectionResult - 1) * NUMPTDATA + 10]
                        + tempIYStretch;

                    // Shear
                    s[sectionResult * NUMPTDATA + 6] = s[(sectionResult - 1) * NUMPTDATA + 6]
                        + tempA;

                    // Part Two------------------------------------------------------
                    // Track the largest displacement magnitude
                    double von1 = Math.Max(Math.Max(Math.Abs(s[sectionResult * NUMPTDATA + 6]),
                        Math.Abs(s[sectionResult * NUMPTDATA + 7])),//axial
                        Math.Max(Math.Abs(s[sectionResult * NUMPTDATA + 6]),
                        Math.Abs(s[sectionResult * NUMPTDATA + 8])));

                    if (von1 > maxStress)
                        maxStress = von1;
                    // Ajustment to roll back the uniformity of the end condition
                    // don't want a constant flat sheared out member at the 
                    // displacements so we have to roll it back to the correct form
                    if (sectionResult == numRsltPts - 1)
                    {
                        // After the last interval, the gap between the stepped end displacements
                        // and the known end-2 local values is removed linearly. Result point val
                        // is shifted by dif·val/sectionResult, so point 0 is untouched and the
                        // last point matches pDisp exactly. For example, with 10 intervals point 5
                        // loses half the gap. Slopes are not adjusted.
                        double difA = s[sectionResult * NUMPTDATA + 6] - pDisp[6];
                        double difY = s[sectionResult * NUMPTDATA + 7] - pDisp[7];
                        double difZ = s[sectionResult * NUMPTDATA + 8] - pDisp[8];

                        for (int val = 1; val <= sectionResult; val++)
                        {
                            double moveUp = val / (double)sectionResult;
                            s[val * NUMPTDATA + 6] = s[val * NUMPTDATA + 6] - difA* moveUp;
                            s[val * NUMPTDATA + 7] = s[val * NUMPTDATA + 7] - difY* moveUp;
                            s[val * NUMPTDATA + 8] = s[val * NUMPTDATA + 8] - difZ* moveUp;
                        }
                    }
                } // Tapered member deflection
            } // Loop to recover the interior section end deflections

            //-- Transform this recovered local stresses global so that the rigid body displacements
            // can be used to shift the member end points.
            //but first store it temporarily in member forces
            for (int i = 0; i < numRsltPts; i++)
            {
                // Multiplies local slots 6 to 8 by the transpose of mt, whereas CalculateLocalDisp
                // multiplies by mt itself. The result overwrites slots 9 to 11, which held local
                // slopes during stepping.
                s[i * NUMPTDATA + 9] = mt[0, 0] * s[i * NUMPTDATA + 6] +
                    mt[1, 0] * s[i * NUMPTDATA + 7] +
                    mt[2, 0] * s[i * NUMPTDATA + 8];

                s[i * NUMPTDATA + 10] = mt[0, 1] * s[i * NUMPTDATA + 6] +
                    mt[1, 1] * s[i * NUMPTDATA + 7] +
                    mt[2, 1] * s[i * NUMPTDATA + 8];

                s[i * NUMPTDATA + 11] = mt[0, 2] * s[i * NUMPTDATA + 6] +
                    mt[1, 2] * s[i * NUMPTDATA + 7] +
                    mt[2, 2] * s[i * NUMPTDATA + 8];

                // the rigid body displacements
                s[i * NUMPTDATA + 0] += totalfefadj[0];
                // The temperature-gradient fixed-end forces are added unchanged at every result
                // point.
                s[i * NUMPTDATA + 1] += totalfefadj[1];
                s[i * NUMPTDATA + 2] += totalfefadj[2];
                s[i * NUMPTDATA + 3] += totalfefadj[3];
                s[i * NUMPTDATA + 4] += totalfefadj[4];
                s[i * NUMPTDATA + 5] += totalfefadj[5];
            }

            // AISC-DAM Recalibration Restore SECTION AREA
            if (m_AISCDAM_I_REDUCTION > 0.0) mAx /= m_AISCDAM_A_REDUCTION;

            // AISC-DAM Recalibration Restore SECTION INERTIAS of PRISMATIC MEMBERS (I-Beams)
            if (m_AISCDAM_I_REDUCTION > 0.0)
            {
                // Divides out the same factors applied on entry, so mIyx and mIzx return to their
                // unreduced values for later calls.
                mIyx /= m_AISCDAM_I_REDUCTION;
                mIzx /= m_AISCDAM_I_REDUCTION;
            }
        }

        /// <summary>
        /// Fills only the displacement slots of s (6 to 8 local, 9 to 11 global) at numRsltPts
        /// evenly spaced points, leaving the force slots untouched. endDisp is converted with
        /// GlobalFEFtolocalFEF first. At least two points are required, because positions are
        /// i/(numRsltPts-1) of the member length.
        /// </summary>
        public void FillMemberDisplacementsUsingShapeFunctions(int numRsltPts,
                                                               double[] endDisp, double[] s)
        {
            Check.ConditionCheck(numRsltPts > 1);
            Check.NullCheck(endDisp);
            Check.NullCheck(s);

            double[] localDisp = new double[NUMPTDATA];
            GlobalFEFtolocalFEF(endDisp, localDisp);

            for (int i = 0; i < numRsltPts; ++i)
            {
                // For example, 5 points give alpha values of 0, 0.25, 0.5, 0.75 and 1.
                double alpha = i / (double)(numRsltPts - 1);
                double x = alpha * mlength;
                double[] ck = new double[4];
                StandardCubicShapeFunctions(x, ck);

                // Fill in local displacements
                double u = (1.0 - alpha) * localDisp[0] + alpha * localDisp[6];
                // Axial displacement is interpolated linearly. The transverse v and w use the four
                // cubic shape values applied to end translations and end rotations, and rotations
                // about y enter w with the opposite sign.
                double v = ck[0] * localDisp[1] + ck[1] * localDisp[5] +
                            ck[2] * localDisp[7] + ck[3] * localDisp[11];
                double w = ck[0] * localDisp[2] - ck[1] * localDisp[4] +
                            ck[2] * localDisp[8] - ck[3] * localDisp[10];

                s[i * NUMPTDATA + 6] = u;
                s[i * NUMPTDATA + 7] = v;
                s[i * NUMPTDATA + 8] = w;

                // Fill in glabal displacements
                double t00 = mt[0, 0];
                double t01 = mt[0, 1];
                double t02 = mt[0, 2];
                double t10 = mt[1, 0];
                double t11 = mt[1, 1];
                double t12 = mt[1, 2];
                double t20 = mt[2, 0];
                double t21 = mt[2, 1];
                double t22 = mt[2, 2];

                // Local to global through the transpose of mt, the same mapping as the last loop
                // of RecoverStresses.
                double gdx = t00 * u + t10 * v + t20 * w;
                double gdy = t01 * u + t11 * v + t21 * w;
                double gdz = t02 * u + t12 * v + t22 * w;

                s[i * NUMPTDATA + 9] = gdx;
                s[i * NUMPTDATA + 10] = gdy;
                s[i * NUMPTDATA + 11] = gdz;
            }
        }

        /// <summary>
        /// Solves the displacements at released DOFs after condensation and writes them into disp.
        /// Released DOF numbers sit at the tail of mReleaseIndex, with release k stored at index
        /// NUMPTDATA-1-k. Returns at once when there are no releases.
        /// </summary>
        private void RecoverReleasedDisp(double[] disp, bool includeGeoK)
        {
            if (mReleaseCount == 0)
                return;

            Check.NullCheck(mStiffnessPivots);
            Check.NullCheck(mGeometricStiffnessPivots);

            // Set all released indices to zero
            for (int releaseCounter = 0; releaseCounter < mReleaseCount; releaseCounter++)
            {
                // All released entries are zeroed first, so each solve's sum leaves out releases
                // not yet found as well as its own entry.
                int index = NUMPTDATA - 1 - releaseCounter;
                int degreeOfFreedom = mReleaseIndex[index];
                disp[degreeOfFreedom] = 0.0;
            }

            // Loop to solve all the released degrees of freedom in the member
            for (int releaseCounter = mReleaseCount - 1; releaseCounter >= 0; releaseCounter--)
            {
                // Get the degree of freedom in the disp vector
                int index = NUMPTDATA - 1 - releaseCounter;
                int degreeOfFreedom = mReleaseIndex[index];
                double rightSide = 0.0;
                // Releases are solved from the last to the first, in back-substitution order, so
                // each one uses the values already found for higher-numbered releases. When
                // includeGeoK is set, the pivot gains the geometric stiffness pivot.
                double totalPivot = mStiffnessPivots[releaseCounter];

                if (includeGeoK)
                    totalPivot += mGeometricStiffnessPivots[releaseCounter];

                // If we have a zero value for the pivot, then we have an unstable
                // release pair or the member is unstable
                if (!DoubleUtility.IsZero(totalPivot))
                {
                    for (int i = 0; i < NUMPTDATA; i++)
                    {
                        // Row releaseCounter of mCondensationFactors times the pivot couples this
                        // release to every DOF. The released value becomes (mOriginalF[dof] - Σ
                        // x_ij·pivot·disp[i]) / pivot.
                        double x_ij = mCondensationFactors[releaseCounter * NUMPTDATA + i];
                        double term = (x_ij * totalPivot);
                        rightSide += (term * disp[i]);
                    }

                    // Now solve for the unknown response at the degree of
                    // freedom
                    disp[degreeOfFreedom] = (mOriginalF[degreeOfFreedom] - rightSide) / totalPivot;
                }

                // else, the value is zero because we have an unstable release pair.
                // Leave disp at zero.
            }
        }
        #endregion Load Calculation for Stress Recovery
    }
}
