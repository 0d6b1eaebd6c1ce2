/*
 * Builds the unit-load cases used for moving-load influence analysis and folds their results into
 * envelopes. SetupFEA scans every project load case that has moving loads. For each distinct end
 * node of a loaded member, it queues one unit nodal load per free, displaceable direction. For
 * each distinct loaded member, it makes InfluencePointsPerMember cases, each with a unit
 * concentrated load. SetupInfluenceCase and InfluenceTime map an integer time step to one queued
 * nodal load, so this case can be solved once per load. AddUniformLoadEffect adds scaled influence
 * areas to an envelope's maximum and minimum, and the truck helpers turn a time step into axle
 * positions along the chain of loaded members.
 */
using System;
using IXRARIX.FEA.Model;
using System.Collections.Generic;
using System.Linq;
using IXRARIX.Core.Engineering;
using IXRARIX.Core.Engineering.Results;
using IXRARIX.Core.Interfaces;
using IXRARIX.FEA.Results.Engine;
using IXRARIX.Core.Utility;

namespace IXRARIX.FEA.Load
{

    /// <summary>
    /// Acts as a load case itself: in this code its own load list is emptied by Reset and
    /// SetupInfluenceCase, and SetupInfluenceCase leaves at most one unit nodal load in it.
    /// </summary>
    public class MovingLoadManager : StaticLoadCase
    {
        /// <summary>
        /// Pairs one unit nodal load with the linear static result case created for it in SetupFEA;
        /// the result case is built with this manager as its load case.
        /// </summary>
        public struct NodalLoadInfluence
        {
            public LinearStaticResultCase ResultCase;
            public NodalLoad NodalLoad;
        }

        /// <summary>
        /// Static, so all managers share one value, and each constructor overwrites it from the
        /// project criteria. It is the number of time steps per member in the truck arithmetic and
        /// the number of influence points per member in SetupFEA.
        /// </summary>
        public static int InfluencePointsPerMember;
        //Output Variables
        private List<NodalLoadInfluence> mNodalLoadInfluences;
        /// <summary>
        /// One entry per loaded member and influence point, grouped by member in the order members
        /// were first met, then by point index; AddUniformLoadEffect passes this whole list to
        /// every influence-area routine.
        /// </summary>
        private List<InfluenceLineResultCase> mInfluenceLineValues;

        public MovingLoadManager(string id, IXRARIX.FEA.Model.StructuralModel theModel) : base(id, theModel)								
        {
            // The nodal list holds the queued unit loads; a load's position in it is the time step
            // that SetupInfluenceCase takes and InfluenceTime returns.
            mNodalLoadInfluences = new List<NodalLoadInfluence>();
            mInfluenceLineValues = new List<InfluenceLineResultCase>();
            // Overwrites the shared static count, so creating a manager for another model changes
            // the value that every manager and the static truck methods use.
            InfluencePointsPerMember = theModel.theProject.Criteria.InfluencePointsPerMember;
        }
        

        public int NodalLoadInfluenceCaseCount
        {
            get { return mNodalLoadInfluences.Count; }
        }


        /// <summary>
        /// Returns the field itself, so a caller's reference sees later changes made by SetupFEA
        /// and Reset.
        /// </summary>
        public List<NodalLoadInfluence> NodalLoadInfluences
        {
            get { return mNodalLoadInfluences; }
        }
        
        public int InfluenceLineValueCount
        {
            get { return mInfluenceLineValues.Count; }
        }

        public List<InfluenceLineResultCase> InfluenceLineValues
        {
            get { return mInfluenceLineValues; }
        }

        /// <summary>
        /// Rebuilds both influence lists from scratch, and must run before SetupInfluenceCase,
        /// InfluenceTime or AddUniformLoadEffect, which read what it fills. A node or member shared
        /// by several moving loads or load cases gets its influence cases only once.
        /// </summary>
        public void SetupFEA()
        {

            // Clears this case's loads and both lists so that a second call does not append a
            // second set of influence cases.
            Reset();

            List<Member> memberList = new List<Member>(); // this will be the member list of where I need to do influence lines
            foreach (StaticLoadCase sc in this.theModel.theProject.StaticLoadCases)
            {
                // Null entries and load cases without moving loads are skipped.
                if (sc != null && sc.HaveMovingLoads)
                {
                    foreach (MovingLoad ml in sc.MovingLoads)
                    {
                        Debugging.AssertCondition(ml != null, "null moving load");
                        Debugging.AssertCondition(ml.Member != null, "null moving load member");
                        Node loadNode1 = ml.Member.Node1;
                        Node loadNode2 = ml.Member.Node2;
                        Debugging.AssertCondition(loadNode1 != null && loadNode2 != null, "null moving load member nodes");
                        // create the nodal loads
                        bool haveNode1 = false;
                        bool haveNode2 = false;
                        // Linear scan over the loads queued so far; a node already loaded for an
                        // earlier moving load, such as the shared node of two adjacent members, is
                        // not loaded again.
                        for (int i = 0; i < this.NodalLoadInfluenceCaseCount; i++)
                        {
                            // get the nodal load
                            NodalLoad l = this.influenceCaseNodalLoad(i);
                            if (l.Node == loadNode1)
                                haveNode1 = true;
                            if (l.Node == loadNode2)
                                haveNode2 = true;
                            if (haveNode1 && haveNode2)
                                break;
                        }
                        // do I have the moving load member in the list of members already?
                        bool haveMember = false;
                        {
                            // Compares by reference, so each member is listed once even when
                            // several moving loads or load cases use it.
                            for (int i = 1; i <= memberList.Count; i++)
                            {
                                if (memberList[i - 1] == ml.Member)
                                {
                                    haveMember = true;
                                    break;
                                }
                            }
                        }
                        // Member order in the list sets the order of the influence-line entries
                        // built below.
                        if (!haveMember)
                        {
                            // add this member to the member list
                            Member _pM = ml.Member;
                            memberList.Add(_pM);
                        }
                        // make any nodal load cases that are necessary
                        if (!haveNode1)
                        {
                            // Walks DX through RZ. A direction gets a unit load only if the model
                            // lets nodes displace in it and this node is not fixed in it, so a
                            // node fixed in all six directions adds nothing and is checked again
                            // for the next moving load.
                            for (int i = (int)GlobalDOF.DX; i <= (int)GlobalDOF.RZ; i++)
                            {
                                this.theModel.theProject.CheckStopFlag();
                                GlobalDOF d = (GlobalDOF)i;
                                if (this.theModel.CanNodesDisplace(d) && !loadNode1.IsFixed(d))
                                {
                                    // Magnitude 1 makes each solved result an influence
                                    // coefficient for that node and direction.
                                    NodalLoad nl = new NodalLoad(this.objectName, loadNode1, 1D, d, false);
                                    NodalLoadInfluence _item;
                                    _item.NodalLoad = nl;
                                    _item.ResultCase = new LinearStaticResultCase(this);
                                    mNodalLoadInfluences.Add(_item);
                                }
                            }
                        }
                        if (!haveNode2)
                        {
                            for (int i = (int)GlobalDOF.DX; i <= (int)GlobalDOF.RZ; i++)
                            {
                                this.theModel.theProject.CheckStopFlag();
                                GlobalDOF d = (GlobalDOF)i;
                                if (this.theModel.CanNodesDisplace(d) && !loadNode2.IsFixed(d))
                                {
                                    NodalLoad nl = new NodalLoad(this.objectName, loadNode2, 1D, d, false);
                                    NodalLoadInfluence _item;
                                    _item.NodalLoad = nl;
                                    _item.ResultCase = new LinearStaticResultCase(this);
                                    mNodalLoadInfluences.Add(_item);
                                }
                            }
                        }
                    }
                }
            }
            int count = 0;
            foreach(Member _pM in memberList)
            {
                // Point indexes run from 0 to InfluencePointsPerMember minus 1, and
                // influenceLineCoordinate turns each index into the distance x along the member.
                for (int i = 0; i < InfluencePointsPerMember; i++)
                {
                    this.theModel.theProject.CheckStopFlag();
                    double xCoord = InfluenceLineCalculations.influenceLineCoordinate(_pM, i);
                    // make the load case
                    StaticLoadCase sc = new StaticLoadCase(string.Format("Influence Case for Member {0} at X = {1}",
                                                                         _pM.ProductID, xCoord.ToString()), this.theModel);
                    MemberLoad ml = new MemberLoad(this.objectName, _pM, MemberLoadType.MEMBER_CONCENTRATED, 1D, 1D,
                        xCoord, xCoord, GlobalDOF.DY, false, false);
                    sc.AddMemberLoad(ml);
                    // make the result
                    InfluenceLineResultCase ilr = new InfluenceLineResultCase(sc, this.theModel, _pM, xCoord, i);
                    mInfluenceLineValues.Add(ilr);
                    count++;
                }
            }
            // release memory related to static moving load analysis
            memberList.Clear();
        }

        /// <summary>
        /// Also run at the start of SetupFEA; it leaves the shared InfluencePointsPerMember
        /// untouched.
        /// </summary>
        private void Reset()
        {
            this.RemoveAllLoads();
            mNodalLoadInfluences.Clear();
            mInfluenceLineValues.Clear();
        }

        /// <summary>
        /// Returns true at the first non-null moving load, in any project load case, that reports a
        /// uniform load; a project with no moving loads gives false.
        /// </summary>
        private bool projectHasMovingUniformLoads()
        {
            foreach (StaticLoadCase sc in this.theModel.theProject.StaticLoadCases)
            {
                if (sc != null && sc.HaveMovingLoads)
                {
                    foreach (MovingLoad ml in sc.MovingLoads)
                    {
                        if (ml != null && ml.HasUniformLoad)
                            return true;
                    }
                }
            }

            return false;
            
        }

        /// <summary>
        /// Gives null for an index outside the list instead of throwing; the loops in this class
        /// only pass indexes from 0 to the count minus 1.
        /// </summary>
        private NodalLoad influenceCaseNodalLoad(int index)
        {
            NodalLoad l = null;
            if (index >= 0 && index < mNodalLoadInfluences.Count)
            {
                l = mNodalLoadInfluences[index].NodalLoad;
            }
            return l;
        }

        /// <summary>
        /// Adds a uniform moving load of intensity u on member pM to an envelope. For every node,
        /// member station, spring and plate, it gets a smaller and a larger influence area from
        /// mInfluenceLineValues and adds area times u to the current maximum and minimum. With u
        /// positive, the larger area goes to the maximum; with u zero or negative, the two swap.
        /// SetupFEA must have filled mInfluenceLineValues first.
        /// </summary>
        public void AddUniformLoadEffect(double u, Member pM, EnvelopeResultCase pRc)
        {
            ResultCase pMaxRc = pRc.Maximum;
            ResultCase pMinRc = pRc.Minimum;

            foreach (Node pN in this.theModel.Nodes)
            {
                NodalResult pRes = pMaxRc.GetOrAddResult(pN);
                NodalResult pMinRes = pMinRc.GetOrAddResult(pN);

                for (int i = (int)GlobalDOF.DX; i <= (int)GlobalDOF.RZ; i++)
                {
                    GlobalDOF d = (GlobalDOF)i;
                    if (this.theModel.CanNodesDisplace(d))
                    {
                        // The first pair comes from the nodal force influence area and the second
                        // from the nodal displacement area; which pair is used depends on whether
                        // the direction is restrained.
                        double bigUDL = 0.0, bigUDLWithContraflexure = 0.0;
                        double smallUDL = 0.0, smallUDLWithContraflexure = 0.0;
                        // ok if bigUDL is positive that is different than if u is negative
                        // for forces
                        InfluenceLineCalculations.nodalForceInfluenceArea(pN, d, pM, out smallUDL, out bigUDL, this.mInfluenceLineValues);
                        InfluenceLineCalculations.nodalDisplacementInfluenceArea(pN, d, pM, out smallUDLWithContraflexure, out bigUDLWithContraflexure, this.mInfluenceLineValues);
                        
                        double force = pRes.Reaction(d);
                        double disp = pRes.Displacement(d);
                        // A restrained direction (not free) carries a reaction, so it takes the
                        // force areas; a free direction adds the displacement areas to its
                        // displacement.
                        bool isForce = !pN.IsFree(d);
                        // Example: with bigUDL 3, smallUDL -2 and u -4, the else branch runs, so
                        // the maximum gains -2 × -4 = 8 and, below, the minimum gains 3 × -4 =
                        // -12.
                        if (u > 0D)
                        {
                            // bigUDL goes to the max and smallUDL goes to the min
                            if (isForce)
                                pRes.SetRawResult(force + bigUDL * u, d);
                            else
                                pRes.SetRawResult(disp + bigUDLWithContraflexure * u, d);
                        }
                        else
                        {
                            // bigUDL goes to the min and smallUDL goes to the max
                            if (isForce)
                                pRes.SetRawResult(force + smallUDL * u, d);
                            else
                                pRes.SetRawResult(disp + smallUDLWithContraflexure * u, d);
                        }
                        // minimum goes the opposite way
                        force = pMinRes.Reaction(d);
                        // The minimum is read from its own current value and then gets the other
                        // area of the pair.
                        disp = pMinRes.Displacement(d);
                        if (u > 0D)
                        {
                            if (isForce)
                                pMinRes.SetRawResult(force + smallUDL * u, d);
                            else
                                pMinRes.SetRawResult(disp + smallUDLWithContraflexure * u, d);
                        }
                        else
                        {
                            if (isForce)
                                pMinRes.SetRawResult(force + bigUDL * u, d);
                            else
                                pMinRes.SetRawResult(disp + bigUDLWithContraflexure * u, d);
                        }                        
                    }
                }

            }
            // Applies the same rule at each stored station of every member, for both its forces
            // and its displacements.
            foreach (Member pMem in this.theModel.Members)
            {
                MemberResult pRes = pMaxRc.GetOrAddResult(pMem);
                MemberResult pMinRes = pMinRc.GetOrAddResult(pMem);
                int locations = pRes.Locations;
                // At least two stations are needed because the station spacing below divides by
                // locations minus 1.
                Debugging.AssertCondition(locations >= 2, "Member locations < 2");
                Debugging.AssertCondition(locations == pMinRes.Locations, "Min and max results must have same locations");

                // The same integer serves as MemberForce for forces, as GlobalDOF for the
                // displacement-permission check and as MemberDisplacement for displacements.
                for (int direction = (int)MemberForce.Fx; direction <= (int)MemberForce.Mz; direction++)
                {
                    // forces
                    if (this.theModel.CanMembersDisplace((GlobalDOF)direction))
                    {
                        for (int loc = 0; loc < locations; loc++)
                        {
                            double bigUDL = 0.0, smallUDL = 0.0;
                            double bigDisp = 0.0, smallDisp = 0.0;
                            // Stations are spaced evenly from end to end: for Length 6 and 4
                            // locations, x is 0, 2, 4 and 6, so the first and last stations sit on
                            // the member ends.
                            double x = (pMem.Length * loc) / ((double)locations - 1);
                            // force
                            InfluenceLineCalculations.memberForceInfluenceArea(pMem, x, (MemberForce)direction, pM, out smallUDL, out bigUDL, this.mInfluenceLineValues);
                            //displacement
                            InfluenceLineCalculations.memberDisplacementInfluenceArea(pMem, x, (MemberDisplacement)direction, pM, out smallDisp, out bigDisp, this.mInfluenceLineValues);
                            
                            // Values are read at offset x but written by station index loc, so the
                            // stored station value is replaced by the sum.
                            double force = pRes.ValueAtOffset((MemberForce)direction, x);
                            double disp = pRes.ValueAtOffset((MemberDisplacement)direction, x);

                            if (u > 0D)
                            {
                                // big UDL goes the normal way and small UDL goes the other way
                                pRes.SetRawResult(force + bigUDL * u, (MemberForce)direction, loc);
                                pRes.SetRawResult(disp + bigDisp * u, (MemberDisplacement)direction, loc);
                            }
                            else
                            {
                                pRes.SetRawResult(force + smallUDL * u, (MemberForce)direction, loc);
                                pRes.SetRawResult(disp + smallDisp * u, (MemberDisplacement)direction, loc);
                            }
                            // ok now get my results for the minimum result case
                            force = pMinRes.ValueAtOffset((MemberForce)direction, x);
                            disp = pMinRes.ValueAtOffset((MemberDisplacement)direction, x);
                            if (u > 0D)
                            {
                                pMinRes.SetRawResult(force + smallUDL * u, (MemberForce)direction, loc);
                                pMinRes.SetRawResult(disp + smallDisp * u, (MemberDisplacement)direction, loc);
                            }
                            else
                            {
                                pMinRes.SetRawResult(force + bigUDL * u, (MemberForce)direction, loc);
                                pMinRes.SetRawResult(disp + bigDisp * u, (MemberDisplacement)direction, loc);
                            }
                        }
                    }                    
                }
            }

            // now do it for springs
            foreach (Spring pSpring in this.theModel.Springs)
            {
                // Springs follow the same swap rule per direction. Their displacements are edited
                // in the arrays from GetRawDisplacements and written back in one call at the end,
                // together with an axial force.
                SpringResult pRes = pMaxRc.GetOrAddResult(pSpring);
                SpringResult pMinRes = pMinRc.GetOrAddResult(pSpring);
                double[] maxDisps = pRes.GetRawDisplacements();
                double[] minDisps = pMinRes.GetRawDisplacements();
                // Six slots indexed by GlobalDOF 0 to 5, seeded with the current forces; only
                // directions that pass the checks below change.
                double[] maxForces = new double[6];
                double[] minForces = new double[6];

                for (int j = 0; j < 6; j++)
                {
                    GlobalDOF dof = (GlobalDOF)j;
                    maxForces[j] = pRes.Force(dof);
                    minForces[j] = pMinRes.Force(dof);
                }
                double smallAxialForce = 0.0, bigAxialForce = 0.0;
                for (int dof = 0; dof < 6; dof++)
                {
                    // A rotational spring takes only directions 3 to 5, and a translational one
                    // takes only directions 0 to 2.
                    if (!(pSpring.Type == DOFType.Rotation && dof < 3)
                        && !(pSpring.Type == DOFType.Translation && dof > 2))
                    {

                        GlobalDOF j = (GlobalDOF)dof;
                        if (this.theModel.CanNodesDisplace(j))
                        {
                            // ok get the min and max influence lines for this dof
                            double bigUDL = 0.0, smallUDL = 0.0;
                            double disp = 0.0, dispWithContraflexure = 0.0;
                            InfluenceLineCalculations.springForceInfluenceArea(pSpring, j, pM, out smallUDL, out bigUDL, this.mInfluenceLineValues);
                            InfluenceLineCalculations.springDisplacementInfluenceArea(pSpring, j, pM, out disp, out dispWithContraflexure, this.mInfluenceLineValues);
                            double maxForce = pRes.Force(j);
                            double maxDisp = pRes.Displacement(j);
                            // For u zero or negative, the larger area scales into the minimum
                            // arrays and the smaller into the maximum arrays.
                            if (u > 0D)
                            {
                                // big UDL goes the normal way and small UDL goes the other way
                                maxForces[dof] += bigUDL * u;
                                maxDisps[dof] += dispWithContraflexure * u;
                                minForces[dof] += smallUDL * u;
                                minDisps[dof] += disp * u;
                            }
                            else
                            {
                                minForces[dof] += bigUDL * u;
                                minDisps[dof] += dispWithContraflexure * u;
                                maxForces[dof] += smallUDL * u;
                                maxDisps[dof] += disp * u;
                            }

                            // Each updated force is projected with a spring direction cosine, and
                            // rotational directions use index dof minus 3. smallAxialForce sums
                            // the maximum forces and bigAxialForce the minimum forces.
                            if (dof < 3)
                            {
                                smallAxialForce += maxForces[dof] * pSpring.Cosine((Cartesian)dof);
                                bigAxialForce += minForces[dof] * pSpring.Cosine((Cartesian)dof);
                            }
                            else
                            {
                                smallAxialForce += maxForces[dof] * pSpring.Cosine((Cartesian)(dof - 3));
                                bigAxialForce += minForces[dof] * pSpring.Cosine((Cartesian)(dof - 3));
                            }
                        } // end if dof can be displaced

                    } // end if dof is valid for this spring
                } // end for each dof

                // setRawResults also stores the axial force
                pRes.SetRawResults(maxDisps, smallAxialForce);
                // smallAxialForce goes to the maximum case and bigAxialForce to the minimum,
                // matching the arrays each was summed from.
                pMinRes.SetRawResults(minDisps, bigAxialForce);
            } // end for each spring
            // ok now do it for all the plates
            foreach (Plate pP in this.theModel.Plates)
            {
                // Plate forces are copied into arrays, updated entry by entry with their own
                // influence areas and the same swap rule, and written back before the
                // displacements get the same treatment.
                PlateResult pRes = pMaxRc.GetOrAddResult(pP);
                PlateResult pMinRes = pMinRc.GetOrAddResult(pP);
                double[] maxForces = pRes.GetAllRawForces().ToArray();
                double[] minForces = pMinRes.GetAllRawForces().ToArray();

                // sum the forces first
                for (int j = 0; j < maxForces.Length; j++)
                {
                    double bigUDL = 0.0, smallUDL = 0.0;
                    InfluenceLineCalculations.plateForceInfluenceArea(pP, j, pM, out smallUDL, out bigUDL, this.mInfluenceLineValues);
                    double force = maxForces[j];
                    // big UDL goes the normal way and small UDL goes the other way
                    if (u > 0D)
                        maxForces[j] = force + bigUDL * u;
                    else
                        maxForces[j] = force + smallUDL * u;

                    force = minForces[j];
                    // big UDL goes the normal way and small UDL goes the other way
                    if (u > 0D)
                        minForces[j] = force + smallUDL * u;
                    else
                        minForces[j] = force + bigUDL * u;
                }

                // set the new raw results
                pRes.SetAllRawForces(maxForces);
                pMinRes.SetAllRawForces(minForces);

                // n is the displacement count the maximum result reports, and the assert checks
                // that the array it returned has that length.
                int n = pRes.AllRawDisplacementsCount;
                double[] maxDisps = pRes.GetAllRawDisplacements();
                double[] minDisps = pMinRes.GetAllRawDisplacements();
                // ok now sum the displacements
                Debugging.AssertCondition(maxDisps.Length == n, "Raw displacement vector length wrong");
                for (int j = 0; j < n; j++)
                {
                    double bigUDL = 0.0, smallUDL = 0.0;
                    InfluenceLineCalculations.plateDisplacementInfluenceArea(pP, j, pM, out smallUDL, out bigUDL, this.mInfluenceLineValues);
                    double disp = maxDisps[j];
                    if (u > 0D)
                        maxDisps[j] = disp + bigUDL * u;
                    else
                        maxDisps[j] = disp + smallUDL * u;

                    disp = minDisps[j];
                    if (u > 0D)
                        minDisps[j] = disp + smallUDL * u;
                    else
                        minDisps[j] = disp + bigUDL * u;
                }

                // set the new displacements
                pRes.SetAllRawDisplacements(maxDisps);
                pMinRes.SetAllRawDisplacements(minDisps);
            } // end for each plate
        }
		
        /// <summary>
        /// Replaces this case's loads with a copy of the queued unit load at index time, truncated
        /// toward zero, so 2.9 selects index 2. An index out of range leaves the case with no
        /// loads. A new NodalLoad with the same id, node, magnitude, direction and settlement flag
        /// is added, not the queued object.
        /// </summary>
        public void SetupInfluenceCase(double time)
        {
            this.RemoveAllLoads();
            int t = (int)time;
			
            if (t >= 0 && t < this.NodalLoadInfluenceCaseCount)
            {
                NodalLoad il = this.influenceCaseNodalLoad(t);
                if (il != null)
                {
                    NodalLoad nl = new NodalLoad(il.ProductID, il.Node, il.Magnitude, il.Direction, il.IsSettlement);
                    this.AddNodalLoad(nl);
                }
            }
        }
		
        /// <summary>
        /// Inverse of SetupInfluenceCase: the index of the first queued unit load on node pN in
        /// direction d, returned as a double, or -1 when there is none, for example in a fixed
        /// direction.
        /// </summary>
        public double InfluenceTime(Node pN, GlobalDOF d)
        {
            double result = -1D;
            for (int i = 0; i < this.NodalLoadInfluenceCaseCount; i++)
            {
                NodalLoad nl = this.influenceCaseNodalLoad(i);
                this.NullCheck(nl);
                if (nl.Node == pN && nl.Direction == d)
                {
                    result = i;
                    return result;
                }
            }
            return result;
        }

        /// <summary>
        /// One time step per influence point per moving load, doubled when the first moving load is
        /// reversible to cover the return pass. For example, 3 moving loads with 10 points give 30
        /// steps, or 60 if reversible. The result is 0 when the first moving load's truck has no
        /// axle loads.
        /// </summary>
        public int TruckTimeSteps(StaticLoadCase pSC)
        {
            Debugging.AssertCondition(pSC != null && pSC.HaveMovingLoads, "bad pSC in truck time steps");
            if (pSC != null && pSC.HaveMovingLoads && pSC.MovingLoads.ElementAt(0).Truck.AxleLoads > 0)
            {
                int result = pSC.MovingLoads.Count * InfluencePointsPerMember;
                if (pSC.MovingLoads.ElementAt(0).IsReversible)
                    result *= 2;

                return result;
            }
            return 0;
        }

        // a dummy load case with axle loads
        public StaticLoadCase CreateAxleLoadCase(double time, StaticLoadCase pMovingCase)
        {
            // Builds a separate case with one concentrated DY member load per axle, placed where
            // truckLocation puts that axle at this time step. Only the first moving load's truck
            // is used, and axles that fall off the member chain are left out. A null case or one
            // without moving loads gets the empty case back.
            StaticLoadCase pTempSC = new StaticLoadCase("Dummy Moving Load Case" + this.objectName, this.theModel);
            Debugging.AssertCondition(pMovingCase != null && pMovingCase.HaveMovingLoads, "Bad moving case sent to createAxleLoadCase");
            if (pMovingCase == null  || !pMovingCase.HaveMovingLoads)
            {
                return pTempSC;
            }
            MovingLoad pML = pMovingCase.MovingLoads.ElementAt(0);
            if (pML == null)
            {
                return pTempSC;
            }
            FEATruck pTruck = pML.Truck;
            if (pTruck.AxleLoads > 0)
            {
                for (int i = 0; i < pTruck.AxleLoads; i++)
                {
                    FEAAxleLoad pAxle = pTruck.GetAxleLoad(i);
                    // Axle offsets are taken relative to the truck's load start, so an axle whose
                    // offset equals LoadStart sits at the point truckLocationFromStart returns.
                    double axlOffset = pAxle.Offset - pTruck.LoadStart;
                    MovingLoad pL;
                    double lOffset;
                    bool isReversed;
                    if (truckLocation(pMovingCase, time, axlOffset, out pL, out lOffset, out isReversed))
                    {
                        this.NullCheck(pL);
                        // Equal magnitudes and positions at both ends make this a point load of
                        // the axle's magnitude at lOffset on that member.
                        MemberLoad m = new MemberLoad(this.objectName, pL.Member, MemberLoadType.MEMBER_CONCENTRATED, pAxle.Magnitude, pAxle.Magnitude, lOffset, lOffset, GlobalDOF.DY, false, false);
                        pTempSC.AddMemberLoad(m);
                    }
                }
            }
            return pTempSC;
        }

		private string objectName
		{
			get
			{
				// Each read builds a new name from the current clock ticks, so loads made in one
				// pass can carry different names, and two reads within one tick get the same name.
				return "MvLoadObject" + DateTime.Now.Ticks.ToString();
			}
		}

		/// <summary>
		/// Reports the member and offset of the truck's reference point at an integer time step,
		/// plus a text template whose {0} and {1} are not filled here. A negative distance, meaning
		/// the point is before the chain's start, is reported on the last moving load's member as a
		/// positive offset. If truckLocation finds no member, the last member and the raw distance
		/// are used.
		/// </summary>
		public static MovingLoadWhen truckLocationDescription(StaticLoadCase pSC, int time, bool shortDesc)
		{
			Debugging.AssertCondition(pSC != null && pSC.HaveMovingLoads, "Invalid pSC in truckLocatinDescription");
			Debugging.AssertCondition(pSC.MovingLoads[0].Truck.AxleLoads > 0, "Should have axle loads in truckLocatinDescription");

			string loc = "";
			bool isReversed = false;
			// Sets isReversed for the template choice below; the truckLocation call later
			// overwrites it again.
			double locFromStart = truckLocationFromStart(pSC, time, ref isReversed);

			loc = LocationFormat(shortDesc, isReversed);
			Member m;
			double o;
			if (locFromStart < 0.0)
			{
				m = pSC.MovingLoads[pSC.MovingLoads.Count - 1].Member;
				o = (-1.0 * locFromStart);
			}
			else
			{
				MovingLoad ml;
				bool locFound = truckLocation(pSC, time, 0.0, out ml, out o, out isReversed);

				if (locFound)
				{
					m = ml.Member;
				}
				else
				{
					m = pSC.MovingLoads[pSC.MovingLoads.Count - 1].Member;
					o = locFromStart;
				}
			}

			return new MovingLoadWhen(pSC.ID, pSC.ProductID, time, m.ProductID, o, loc);
		}

		private static string LocationFormat(bool shortDesc, bool isReversed)
		{
			// Placeholder {0} takes the member and {1} the offset; the reversed texts describe the
			// return pass.
			string loc = shortDesc ? "On {0} @ {1}." : "The truck is going across with its first axle off of member {0} by {1}.";

			if (isReversed)
			{
				loc = shortDesc ? "On {0} @ {1}(Rev.)" : "The truck is going back across with its first axle off of member {0} by {1}.";
			}
			return loc;
		}

        /// <summary>
        /// Maps a time step to a distance along the chain of moving-load members. In the forward
        /// pass, each member gets InfluencePointsPerMember time units, over which the point moves
        /// from truckLoadLength before the member's start to the member's end, so the whole truck
        /// crosses it. After the forward total, a reverse pass repeats this from the last member
        /// back, with the distance measured from the far end and isReversed set.
        /// </summary>
        private static double truckLocationFromStart(StaticLoadCase pSC, double time, ref bool isReversed)
        {
            double result = 0.0;
            Debugging.AssertCondition(pSC.HaveMovingLoads, "Bad pSC in truckLocationFromStart");
            if (pSC == null || !pSC.HaveMovingLoads)
            {
                return result;
            }
            // get the truck
            double truckLoadLength = pSC.MovingLoads[pSC.MovingLoads.Count - 1].Truck.LoadLength;

            double startMemberLimit = 0.0;
            double startTimeLimit = 0.0;
            // for each member
            foreach (MovingLoad ml in pSC.MovingLoads)
            {
                double memLength = ml.Member.Length;
                double endMemberLimit = startMemberLimit + memLength;
                double endTimeLimit = startTimeLimit;

                // add the number of time we divide up the member
                endTimeLimit += InfluencePointsPerMember;

                // Because the test is <=, a time exactly on a member boundary belongs to the
                // earlier member and puts the point at that member's end.
                if (time <= endTimeLimit)
                {
                    double fractionalTime = time - startTimeLimit;
                    // Example: with 10 points, members 20 and 30 long and load length 10, time 5
                    // gives 5/10 × 30 − 10 = 5; time 15 gives 20 + 5/10 × 40 − 10 = 30.
                    double locOnMember = 1.0 * fractionalTime / MovingLoadManager.InfluencePointsPerMember * (memLength + truckLoadLength) - truckLoadLength;
                    result = startMemberLimit + locOnMember;
                    isReversed = false;
                    return result;
                }

                startMemberLimit = endMemberLimit;
                startTimeLimit = endTimeLimit;
            }

            // for each member in reverse
            startMemberLimit = 0.0;
            for (int i = pSC.MovingLoads.Count - 1; i >= 0; i--)
            {
                MovingLoad ml = pSC.MovingLoads[i];
                double memLength = ml.Member.Length;
                double endMemberLimit = startMemberLimit + memLength;
                double endTimeLimit = startTimeLimit;

                // add the number of time we divide up the member
                endTimeLimit += InfluencePointsPerMember;

                if (time <= endTimeLimit)
                {
                    double fractionalTime = time - startTimeLimit;
                    double locOnMember = 1.0 * fractionalTime / MovingLoadManager.InfluencePointsPerMember * (memLength + truckLoadLength) - truckLoadLength;
                    result = startMemberLimit + locOnMember;
                    isReversed = true;
                    return result;
                }

                startMemberLimit = endMemberLimit;
                startTimeLimit = endTimeLimit;
            }

            // A time past both passes returns 0 and leaves isReversed as the caller passed it.
            return result;
        }

		/// <summary>
		/// Finds the member and the offset on it for a point axlOffset ahead of the truck's
		/// reference point. It returns false, with pL null, when that point is before the chain's
		/// start or past its end.
		/// </summary>
		private static bool truckLocation(StaticLoadCase pSC, double time, double axlOffset, out MovingLoad pL, out double loadOffset, out bool isReversed)
		{
			pL = null;
			loadOffset = 0.0;
			isReversed = false;
			Debugging.AssertCondition(pSC != null && pSC.HaveMovingLoads, "Bad pSC in truckLocation");
			if (pSC == null || !pSC.HaveMovingLoads)
			{
				return false;
			}

			double locOnBridge = truckLocationFromStart(pSC, time, ref isReversed) + axlOffset;
			// A negative location means this axle has not yet reached the first member.
			if (locOnBridge < 0.0)
			{
				return false;
			}
			double startLimit = 0.0;
			if (!isReversed)
			{
				foreach (MovingLoad ml in pSC.MovingLoads)
				{
					double memLength = ml.Member.Length;
					double endLimit = startLimit + memLength;

					if (locOnBridge <= endLimit)
					{
						pL = ml;
						loadOffset = locOnBridge - startLimit;
						return true;
					}

					startLimit = endLimit;
				}
			}
			else
			{
				// go in reverse
				for (int i = pSC.MovingLoads.Count - 1; i >= 0; i--)
				{
					MovingLoad ml = pSC.MovingLoads[i];
					double memLength = ml.Member.Length;
					double endLimit = startLimit + memLength;

					if (locOnBridge <= endLimit)
					{
						pL = ml;
						// The reverse pass measures distance from the last member's far end, so
						// the offset is turned back. For example, with lengths 20 and 30 and
						// locOnBridge 10, the point lands on the 30-long member at offset 30 − 10
						// = 20.
						loadOffset = endLimit - locOnBridge;
						return true;
					}
					startLimit = endLimit;
				}
			}

			return false;
		}
	}
}
