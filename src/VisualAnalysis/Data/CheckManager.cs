/*
 * Validates a structural model before analysis and checks analysis results afterwards. CheckModel
 * runs node, member, plate, load, area and design checks in a fixed order. Each check reports into
 * the shared m_messageArray through REPORT_TYPE and REPORT_THIS, and may queue proposed deletions,
 * support changes, plate splits or member load removals, which fixAnyProblems turns into ID
 * tuples. warningMessages and errorMessages flatten the message groups into display lines, and
 * ValidateResults does likewise for the result cases given to the second constructor. Parallel
 * loops share BlockingCollection fields and Interlocked counters, and resetMessages must precede
 * each run because flattening completes the message collection for adding.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.Threading;
using System.Threading.Tasks;

using IXRARIX.Core;
using IXRARIX.Core.Engineering;
using IXRARIX.Core.Engineering.Results;
using IXRARIX.Core.Geometry;
using IXRARIX.Core.Pipeline;
using IXRARIX.Core.Interfaces;
using IXRARIX.Core.Utility;
using IXRARIX.Data.Materials;

using IXRARIX.VisualAnalysis.Data.Loads;
using IXRARIX.VisualAnalysis.Data.Meshing;
using IXRARIX.VisualAnalysis.Data.Results;
using IXRARIX.VisualAnalysis.Data.Structure;

namespace IXRARIX.VisualAnalysis.Data
{
    /// <summary>
    /// One instance holds the state of a checking run: the message groups and change queues are
    /// fields, not locals. CheckModel and ValidateResults on the same instance each start by
    /// replacing the message collection, and CheckModel also replaces all six change queues before
    /// the checks that fill them.
    /// </summary>
    public class CheckManager
    {
        /// <summary>
        /// Category of a message group. REPORT_TYPE picks it from the prefix string, and the
        /// flattening methods route groups by it: PROBLEM groups go to errorMessages, WARNING and
        /// INFORMATION groups to warningMessages, and SOLUTION groups to neither list as separate
        /// groups.
        /// </summary>
        public enum ETCheckMessageType
        {
            PROBLEM_MESSAGE,
            WARNING_MESSAGE,
            SOLUTION_MESSAGE,
            INFORMATION_MESSAGE
        }

        /// <summary>
        /// CHECK_EVERYTHING is the lowest value. CheckModel tests level &lt;= CHECK_EVERYTHING,
        /// which holds only for CHECK_EVERYTHING, so CHECK_ONLY_REQUIRED_FOR_ANALYSIS runs just the
        /// critical and design phases and skips every minor phase.
        /// </summary>
        public enum ETCheckLevel
        {
            CHECK_EVERYTHING,
            CHECK_ONLY_REQUIRED_FOR_ANALYSIS
        }

        /// <summary>
        /// Used to keep checks sorted right.
        /// </summary>
        public enum ETCheckType
        {
            /// <summary>
            /// The numeric value of each member indexes the phases array in CheckModel, so
            /// reordering or inserting members shifts the progress share read by every later phase.
            /// For example PLATE_MINOR_CHECK is 3 and reads phases[3], which holds one third of the
            /// plate weight, and DESIGN_CHECK is 10 and reads the fixed 0.1 share.
            /// </summary>
            NODE_MINOR_CHECK,
            NODE_CRITICAL_CHECK,        // Blocks analysis
            MEMBER_MINOR_CHECK,
            PLATE_MINOR_CHECK,
            MEMBER_CRITICAL_CHECK,      // Blocks analysis
            PLATE_CRITICAL_CHECK,       // Blocks analysis
            LOAD_MINOR_CHECK,
            LOAD_CRITICAL_CHECK,        // Blocks analysis
            AREA_MINOR_CHECK,
            AREA_CRITICAL_CHECK,        // Blocks analysis
            DESIGN_CHECK
        }

        /// <summary>
        /// checkMessage is used to do parallelized checking.
        /// </summary>
        public class checkMessage
        {
            /// <summary>
            /// One message group. The first line is normally the text passed to REPORT_TYPE, and
            /// later lines come from REPORT_THIS. The lines sit in a BlockingCollection so that
            /// several parallel loop bodies can append to the same group without a lock.
            /// </summary>
            public ETCheckMessageType messageType;                          // type of message
            public BlockingCollection<string> message;                      // message's text
            public int threadID;
            public checkMessage(ETCheckMessageType theType) 
            {
                message = new BlockingCollection<string>();
                messageType = theType; 
            }
        }

        /// <summary>
        /// A member load that fixAnyProblems offers for deletion. Only the load's ID reaches the
        /// result, but an entry with a null case or a null load is skipped and not counted.
        /// </summary>
        public struct memberLoadRemoval
        {
            public ServiceCase serviceCase;
            public MemberLoad load;
        }

        /// <summary>
        /// A support or scissor change for a node. newNode is a copy made with new
        /// Node(existingNode) and then altered. fixAnyProblems reports existingNode.ID together
        /// with newNode's support DOFs and scissor flag, so within this class the copy is never
        /// inserted into the model.
        /// </summary>
        public struct nodeModification
        {
            public Node existingNode;
            public Node newNode;
        }

        /// <summary>
        /// A point at which a plate could be split: either where a member passes through it
        /// (minorMemberChecks) or where a node the plate does not reference lies inside it
        /// (minorPlateChecks).
        /// </summary>
        public struct plateModification
        {
            public Plate existingPlate;
            public IPoint3D crossingPoint;
        }


        /// <summary>
        /// Message groups in the order they were added. The default BlockingCollection store is a
        /// first-in first-out queue, so flattening keeps that order, though groups added from
        /// parallel loops interleave in whatever order the threads ran.
        /// </summary>
        BlockingCollection<checkMessage> m_messageArray;                    // our check messages
        /// <summary>
        /// Queues of proposed model changes filled by the checks and drained by fixAnyProblems. The
        /// same object can be queued more than once, for example a member that is found flying and
        /// also overlapping another member.
        /// </summary>
        BlockingCollection<Node> m_delNodes;                                // for fixing the model
        BlockingCollection<Member> m_delMembers;
        BlockingCollection<Plate> m_delPlates;
        BlockingCollection<nodeModification> m_nodeModifications;
        BlockingCollection<memberLoadRemoval> m_memberLoadRemoval;          // a list of member loads to remove
        BlockingCollection<plateModification> m_plateModifications;

        /// <summary>
        /// Output buffers reused by errorMessages, warningMessages and fixAnyProblems.
        /// errorMessages and warningMessages return the list object itself, so a later call clears
        /// what an earlier caller still holds.
        /// </summary>
        List<string> m_errorMessages;
        List<string> m_warningMessages;
        List<string> m_fixMessages;
        /// <summary>
        /// Prefix strings used two ways: as the type argument of REPORT_TYPE, which matches them
        /// with Contains, and as whole lines that the flattening methods copy without indentation.
        /// </summary>
        private string PROBLEM, WARNING, SOLUTION, INFORMATION, DISCLAIMER;
        IReadonlyModel mModel;
        Loads.IReadonlyLoadManager mLoadManager;
        VACriteria mCriteria;
        IEnumerable<ResultCase> mResults;
        /// <summary>
        /// Progress sink for the current run. CheckModel or ValidateResults sets it before any
        /// check uses it, and reportCancel clears it.
        /// </summary>
        EventTaskProgress mProgress;
        System.Threading.CancellationToken mCancel;
        /// <summary>
        /// Fractions of total progress that the current phase occupies, set by
        /// SetCurrentProcessRange before each phase of CheckModel.
        /// </summary>
        double mCurrentStart, mCurrentEnd;

        /// <summary>
        /// Throws OperationCanceledException once the token is cancelled. Cancellation therefore
        /// leaves CheckModel and ValidateResults as an exception, not as a false return from a
        /// check method.
        /// </summary>
        void CheckCancel()
        {
            mCancel.ThrowIfCancellationRequested();
        }

        /// <summary>
        /// Constructor for model checking only. mResults stays null, so ValidateResults needs the
        /// other constructor. The reset call at the end replaces the change queues just created
        /// with fresh ones and clears the output lists.
        /// </summary>
        public CheckManager(IReadonlyModel model, Loads.IReadonlyLoadManager  loadManager, VACriteria criteria, System.Threading.CancellationToken cancel)
        {
            PROBLEM = "PROBLEM:";
            WARNING = "WARNING:";
            SOLUTION = "SOLUTION:";
            INFORMATION = "INFORMATION:";
            DISCLAIMER = "DISCLAIMER:";

            m_delNodes = new BlockingCollection<Node>();
            m_delMembers = new BlockingCollection<Member>();
            m_delPlates = new BlockingCollection<Plate>();
            m_nodeModifications = new BlockingCollection<nodeModification>();
            m_memberLoadRemoval = new BlockingCollection<memberLoadRemoval>();
            m_plateModifications = new BlockingCollection<plateModification>();

            m_errorMessages = new List<string>();
            m_warningMessages = new List<string>();
            m_fixMessages = new List<string>();
            m_messageArray = new BlockingCollection<checkMessage>();

            mModel = model;
            mLoadManager = loadManager;
            mCriteria = criteria;
            mCancel = cancel;
            reset();
        }

        /// <summary>
        /// Constructor that also keeps the result cases read by ValidateResults and its result
        /// checks.
        /// </summary>
        public CheckManager(IReadonlyModel model, Loads.IReadonlyLoadManager loadManager, VACriteria criteria, IEnumerable<ResultCase> results, System.Threading.CancellationToken cancel)
        {
            PROBLEM = "PROBLEM:";
            WARNING = "WARNING:";
            SOLUTION = "SOLUTION:";
            INFORMATION = "INFORMATION:";
            DISCLAIMER = "DISCLAIMER:";

            m_delNodes = new BlockingCollection<Node>();
            m_delMembers = new BlockingCollection<Member>();
            m_delPlates = new BlockingCollection<Plate>();
            m_nodeModifications = new BlockingCollection<nodeModification>();
            m_memberLoadRemoval = new BlockingCollection<memberLoadRemoval>();
            m_plateModifications = new BlockingCollection<plateModification>();

            m_errorMessages = new List<string>();
            m_warningMessages = new List<string>();
            m_fixMessages = new List<string>();
            m_messageArray = new BlockingCollection<checkMessage>();

            mModel = model;
            mResults = results;
            mCriteria = criteria;
            mLoadManager = loadManager;
            mCancel = cancel;
            reset();
        }

        /// <summary>
        /// Read-only views over the constructor arguments, used throughout the checks.
        /// </summary>
        IReadonlyModel Model
        {
            get { return mModel; }
        }
        Loads.IReadonlyLoadManager LoadManager
        {
            get { return mLoadManager; }
        }
        VACriteria Criteria
        {
            get { return mCriteria; }
        }
        IEnumerable<ResultCase> Results
        {
            get { return mResults; }
        }

        /// <summary>
        /// This method returns a list of error messages from a model check which can be displayed in 
        /// an error Window.
        /// </summary>
        /// <returns></returns>
        private IEnumerable<string> errorMessages()
        {
            // Builds the error list from PROBLEM groups only. CompleteAdding first freezes
            // m_messageArray, so any later REPORT_TYPE on this collection throws until
            // resetMessages replaces it. Each group yields a PROBLEM: heading and then its lines.
            // For a group holding "Member 'M1' has invalid material properties." the output is
            // "PROBLEM:" followed by that sentence indented by three spaces.
            m_errorMessages.Clear();
            m_messageArray.CompleteAdding(); // stop adding items to queue
            for (int i = 0; i < m_messageArray.Count(); i++)
            {
                checkMessage thisCheck = m_messageArray.ElementAt(i);
                if (thisCheck != null)
                {
                    switch (thisCheck.messageType)
                    {
                        case ETCheckMessageType.PROBLEM_MESSAGE:
                            m_errorMessages.Add(PROBLEM);
                            for (int j = 0; j < thisCheck.message.Count; j++)
                            {
                                // A line that equals one of the four prefixes stays flush left, so
                                // it reads as a sub-heading inside the group. Every other line is
                                // indented, whether it came from REPORT_TYPE or REPORT_THIS.
                                if (thisCheck.message.ElementAt(j) == PROBLEM || thisCheck.message.ElementAt(j) == WARNING ||
                                    thisCheck.message.ElementAt(j) == SOLUTION || thisCheck.message.ElementAt(j) == INFORMATION)
                                    m_errorMessages.Add(thisCheck.message.ElementAt(j));
                                else
                                {
                                    string theString = "   ";
                                    theString += thisCheck.message.ElementAt(j);

                                    m_errorMessages.Add(theString);
                                }
                            }
                            break;

                        default:
                            break;
                    }
                }
            }
            return m_errorMessages;
        }

        /// <summary>
        /// This method returns a list of warning messages from a model check which can be displayed in 
        /// an warning Window.
        /// </summary>
        /// <returns></returns>
        private IEnumerable<string> warningMessages()
        {
            // Builds the warning list from every group that is not PROBLEM or SOLUTION, after
            // freezing m_messageArray in the same way as errorMessages. The heading is WARNING:
            // for warning groups and INFORMATION: for everything else, which includes disclaimer
            // groups because REPORT_TYPE stores them with the information type.
            m_warningMessages.Clear();
            m_messageArray.CompleteAdding(); // stop adding items to queue
            for (int i = 0; i < m_messageArray.Count(); i++)
            {
                checkMessage thisCheck = m_messageArray.ElementAt(i);
                if (thisCheck != null)
                {
                    switch (thisCheck.messageType)
                    {
                        // continue here applies to the enclosing for loop, so PROBLEM and SOLUTION
                        // groups skip both the heading and the line copy below.
                        case ETCheckMessageType.PROBLEM_MESSAGE:
                            continue;

                        case ETCheckMessageType.SOLUTION_MESSAGE:
                            continue;

                        case ETCheckMessageType.WARNING_MESSAGE:
                            m_warningMessages.Add(WARNING);
                            break;

                        case ETCheckMessageType.INFORMATION_MESSAGE:
                        default:
                            m_warningMessages.Add(INFORMATION);
                            break;
                    }

                    for (int j = 0; j < thisCheck.message.Count; j++)
                    {
                        // As in errorMessages, prefix lines stay flush left. ValidateResults
                        // relies on this when it appends a bare WARNING: or PROBLEM: line before a
                        // finding inside its disclaimer group.
                        if (thisCheck.message.ElementAt(j) == PROBLEM || thisCheck.message.ElementAt(j) == WARNING ||
                            thisCheck.message.ElementAt(j) == SOLUTION || thisCheck.message.ElementAt(j) == INFORMATION)
                            m_warningMessages.Add(thisCheck.message.ElementAt(j));
                        else
                        {
                            string theString = "   ";
                            theString += thisCheck.message.ElementAt(j);

                            m_warningMessages.Add(theString);
                        }
                    }
                }
            }

            return m_warningMessages;
        }

        public void reset()
        {
            // Replaces the change queues rather than clearing them, because fixAnyProblems calls
            // CompleteAdding on them, and a completed BlockingCollection cannot accept further
            // items.
            resetMessages();
            
            m_delNodes = new BlockingCollection<Node>();
            m_delMembers = new BlockingCollection<Member>();
            m_delPlates = new BlockingCollection<Plate>();
            m_nodeModifications = new BlockingCollection<nodeModification>();
            m_memberLoadRemoval = new BlockingCollection<memberLoadRemoval>();
            m_plateModifications = new BlockingCollection<plateModification>();

            m_errorMessages.Clear();
            m_warningMessages.Clear();
            m_fixMessages.Clear();
        }

        private void resetMessages()
        {
            // A new collection is needed before each run, because after errorMessages or
            // warningMessages the old one rejects Add.
            m_messageArray = new BlockingCollection<checkMessage>();
        }

        /// <summary>
        /// Adds a note group, returns a result that carries a pipeline error with the same text,
        /// and drops the progress sink. CheckModel returns this whenever a check method returns
        /// false.
        /// </summary>
        private ModelCheckResult reportCancel()
        {
            checkMessage problemMessage;
            REPORT_TYPE(out problemMessage, PROBLEM, "Note!");
            REPORT_THIS(problemMessage, "Checking was stopped.  Checks are incomplete.");
            var info = new ModelCheckResult(new IXRARIX.Core.Pipeline.PipelineError("Checking was stopped.  Checks are incomplete."));
            mProgress = null;
            return info;
        }

        private void SetCurrentProcessRange(double start, double end)
        {
            mCurrentStart = start;
            mCurrentEnd = end;
        }

        public ModelCheckResult CheckModel(ETCheckLevel _level, EventTaskProgress progress)
        {
            // The asserts state the preconditions: model, load manager, criteria and progress must
            // all be set before any check touches them.
            Debugging.AssertCondition(Model != null && LoadManager != null && Criteria != null, "Null data in CheckModel");
            Debugging.AssertObject(progress, "Null EventTaskProgress in CheckModel");
            mProgress = progress;
            resetMessages();

            bool problemsReported = false;          // we can ignore any solution messages if no problems/warnings reported.
            // Weights the work by object counts. Each node counts three, each member, plate and
            // area counts one, and each service case counts ten, and another 10% is then added.
            // For 100 nodes, 50 members, 20 plates, 2 service cases and no areas the sum is
            // 300+50+20+20 = 390, and 429 after the increase.
            double totalCalcCount = 3 * Model.AllNodes.Count() + Model.Members.Count() + Model.AllPlates.Count() + 10 * LoadManager.ServiceCases.Count() + Model.Areas.Count();
            totalCalcCount += totalCalcCount * 0.1;

            // now figure out our progress %s:
            double[] phases = new double[11];
            for (int i = 0; i < 11; i++)
                phases[i] = 0.0;

            // the progress phases are:
            //  node minor, node critical, member minor, plate minor, member critical, plate critical, load minor, load critical, area minor, area critical, design check

            double sumNode = 3 * Model.AllNodes.Count() / totalCalcCount;                                           // node checks usually take the longest; 
            // Each family's share of total progress is its weighted count over the total, divided
            // between a minor phase and a critical phase. With the numbers above sumNode is
            // 300/429, about 0.70, so phases[0] is a fifth of it (about 0.14) and phases[1] four
            // sixths (about 0.47). Members, plates, loads and areas split one third to minor and
            // two thirds to critical.
            phases[0] = sumNode / 5;
            phases[1] = 4 * sumNode / 6;
            double sumMember = Model.Members.Count() / totalCalcCount;                                              // member checking is second most expensive
            phases[2] = sumMember / 3;
            phases[4] = 2 * sumMember / 3;
            double sumPlate = Model.AllPlates.Count() / totalCalcCount;               
            phases[3] = sumPlate / 3;
            phases[5] = 2 * sumPlate / 3;
            double sumLoad = 10 * LoadManager.ServiceCases.Count() / totalCalcCount;
            phases[6] = sumLoad / 3;
            phases[7] = 2 * sumLoad / 3;
            double sumArea = Model.Areas.Count() / totalCalcCount;
            phases[8] = sumArea / 3;
            phases[9] = 2 * sumArea / 3;
            // The design phase gets a fixed 0.1 share regardless of model size.
            phases[10] = 0.1;              // last phase, which are checks in GeneratedLoads

            // current and next walk through the phases. A skipped minor phase does not advance
            // them, so the next phase starts where the last phase that ran ended.
            double current = 0.0f;
            double next = 0.0f;

            CheckCancel();

            #region restart node check

            m_delNodes = new BlockingCollection<Node>();      // make sure this is reset.
            m_nodeModifications = new BlockingCollection<nodeModification>();
            if (_level <= ETCheckLevel.CHECK_EVERYTHING)
            {
                next = current + phases[(int)ETCheckType.NODE_MINOR_CHECK]; 
                SetCurrentProcessRange(current, next);
                // Minor node checks queue unconnected nodes in m_delNodes, and the critical node
                // checks add more. Both must write into the fresh queue created just above, so
                // that only this run's findings reach fixAnyProblems.
                if (minorNodeChecks() == false)   // only checks the structure and fixes the structure
                {
                    return reportCancel();
                }
            }

            CheckCancel();

            current = next;
            next = current + phases[(int)ETCheckType.NODE_CRITICAL_CHECK];
            SetCurrentProcessRange(current, next);
            if (criticalNodeChecks() == false)
            {
                return reportCancel();
            }

            // Any group at all, including warnings and information, sets problemsReported. Once
            // set it stays set, and it alone decides whether fixAnyProblems runs.
            if (m_messageArray.Any())
                problemsReported= true;

            #endregion restart node check                   

            #region member and plate checks            

            CheckCancel();

            // next check members and plates
            m_delMembers = new BlockingCollection<Member>();      // make sure this is reset.
            m_delPlates = new BlockingCollection<Plate>();
            m_plateModifications = new BlockingCollection<plateModification>();
            // Both minor checks and both critical checks in this region write to the member and
            // plate queues reset above, so those resets must stay ahead of all four calls.
            if (_level <= ETCheckLevel.CHECK_EVERYTHING)
            {
                current = next;
                next = current + phases[(int)ETCheckType.MEMBER_MINOR_CHECK];            
                SetCurrentProcessRange(current, next);
                if (minorMemberChecks() == false)
                {
                    return reportCancel();
                }

                current = next;
                next = current + phases[(int)ETCheckType.PLATE_MINOR_CHECK];                
                SetCurrentProcessRange(current, next);
                if (minorPlateChecks() == false)
                {
                    return reportCancel();
                }
            }

            CheckCancel();

            current = next;
            next = current + phases[(int)ETCheckType.MEMBER_CRITICAL_CHECK];
            SetCurrentProcessRange(current, next);
            if (criticalMemberChecks() == false)
            {
                return reportCancel();
            }

            CheckCancel();

            current = next;
            next = current + phases[(int)ETCheckType.PLATE_CRITICAL_CHECK];            
            SetCurrentProcessRange(current, next);
            if (criticalPlateChecks() == false)
            {
                return reportCancel();
            }

            if (m_messageArray.Any())
                problemsReported = true;

            #endregion member and plate checks

            #region load checks

            CheckCancel();

            // Only minorLoadChecks queues member loads, so skipping it at the reduced level leaves
            // this queue empty.
            m_memberLoadRemoval = new BlockingCollection<memberLoadRemoval>();
            if (_level <= ETCheckLevel.CHECK_EVERYTHING)
            {
                current = next;
                next = current + phases[(int)ETCheckType.LOAD_MINOR_CHECK];                
                SetCurrentProcessRange(current, next);
                if (minorLoadChecks() == false)
                {
                    return reportCancel();
                }
            }

            CheckCancel();

            current = next;
            next = current + phases[(int)ETCheckType.LOAD_CRITICAL_CHECK];            
            SetCurrentProcessRange(current, next);
            if (criticalLoadChecks() == false)
            {
                return reportCancel();
            }

            if (m_messageArray.Any())
                problemsReported = true;

            #endregion load checks

            #region area checks

            CheckCancel();

            if (_level <= ETCheckLevel.CHECK_EVERYTHING)
            {
                current = next;
                next = current + phases[(int)ETCheckType.AREA_MINOR_CHECK];                
                SetCurrentProcessRange(current, next);
                if (minorAreaChecks() == false)
                {
                    return reportCancel();
                }
            }

            CheckCancel();

            current = next;
            next = current + phases[(int)ETCheckType.AREA_CRITICAL_CHECK];            
            SetCurrentProcessRange(current, next);
            if (criticalAreaChecks() == false)
            {
                return reportCancel();
            }

            #endregion area checks

            #region design checks

            CheckCancel();

            current = next;
            next = current + phases[(int)ETCheckType.DESIGN_CHECK];            
            SetCurrentProcessRange(current, next);
            if (designChecks() == false)
            {
                return reportCancel();
            }

            if (m_messageArray.Any())
                problemsReported = true;                        

            #endregion design checks
            CheckCancel();

            // now gather up our fix it list into lists of objects to delete and such

            List<Tuple<int, Type>> objectsToDelete = new List<Tuple<int, Type>>();
            List<Tuple<int, SupportDOFs, bool>> supportsToModify = new List<Tuple<int, SupportDOFs, bool>>();
            List<Tuple<int, IPoint3D>> platesToSplit = new List<Tuple<int, IPoint3D>>();

            if (problemsReported) fixAnyProblems(objectsToDelete, supportsToModify, platesToSplit);
            // warningMessages runs before errorMessages. Both freeze m_messageArray, so no check
            // may report after this point in the run.
            IEnumerable<string> warnings = warningMessages();
            IEnumerable<string> errors = errorMessages();
            // Three successive LogMessage assignments. The last one is null when both lists are
            // empty.
            mProgress.LogMessage = $"Check model finished with {warnings.Count()} warnings.";
            mProgress.LogMessage = $"Check model finished with {errors.Count()} errors.";
            mProgress.LogMessage = ((warnings.Any() || errors.Any()) ? "Full model check information can be found in the Report View Tab." : null);
            // The stray vertex count is recomputed here, so it is returned even at the reduced
            // level where minorAreaChecks did not run.
            return new ModelCheckResult(errors, warnings, objectsToDelete, supportsToModify, platesToSplit, StrayVertices(mModel).Count());
        }

        private bool fixAnyProblems(List<Tuple<int, Type>> objectsToDelete, List<Tuple<int, SupportDOFs, bool>> supportsToModify, List<Tuple<int, IPoint3D>> platesToSplit)
        {
            // The return value is true on every path; callers learn what to change from the three
            // output lists.
            bool bSomethingToFix = true;
            m_fixMessages.Clear();
            // Marks each queue complete, so nothing more can be added to it while the loops below
            // read it with Count and ElementAt.
            m_memberLoadRemoval.CompleteAdding();
            m_nodeModifications.CompleteAdding();
            m_delMembers.CompleteAdding();
            m_delNodes.CompleteAdding();
            m_delPlates.CompleteAdding();
            m_plateModifications.CompleteAdding();

            // If all six queues are empty there is nothing to translate, and the method returns
            // before any summary line is written.
            if (m_memberLoadRemoval.Count() + m_nodeModifications.Count() + m_delPlates.Count() + m_delMembers.Count() + m_delNodes.Count() + m_plateModifications.Count() < 1)
                return bSomethingToFix;

            #region member loads
            if (m_memberLoadRemoval.Count() > 0)
            {
                int totalMemberLoads = 0;
                for (int i = 0; i < m_memberLoadRemoval.Count(); i++)
                {
                    CheckCancel();
                    ServiceCase sCase = m_memberLoadRemoval.ElementAt(i).serviceCase; 
                    MemberLoad mLoad = m_memberLoadRemoval.ElementAt(i).load;
                    if (sCase != null && mLoad != null)
                    {
                        // Each removable load becomes an (ID, MemberLoad) entry. The summary
                        // counts only entries whose case and load were both set.
                        objectsToDelete.Add(new Tuple<int, Type>(mLoad.ID, typeof(MemberLoad)));
                        totalMemberLoads++;
                    }
                }
                string theMessage = string.Format("{0} member loads can be removed.", totalMemberLoads.ToString());
                m_fixMessages.Add(theMessage);
            }

            #endregion member loads

            #region node changes
            if (m_nodeModifications.Count() > 0)
            {
                int totalNodeMods = 0;
                for (int i = 0; i < m_nodeModifications.Count(); i++)
                {
                    CheckCancel();
                    Node existingNode = m_nodeModifications.ElementAt(i).existingNode;
                    Node replaceNode = m_nodeModifications.ElementAt(i).newNode;
                    if (existingNode != null && replaceNode != null)
                    {
                        // The replacement node's support DOFs and scissor flag are passed under
                        // the existing node's ID. A settlement restraint and a scissor change for
                        // the same node produce two separate tuples.
                        supportsToModify.Add(new Tuple<int, SupportDOFs, bool>(existingNode.ID, replaceNode.Support.DOFs, replaceNode.IsScissor));
                        totalNodeMods++;
                    }
                }
                string theMessage = string.Format("{0} node supports can be modified.", totalNodeMods.ToString());
                m_fixMessages.Add(theMessage);
            }

            #endregion node changes

            #region plate changes
            if (m_plateModifications.Count () > 0)
            {
                int totalPlateSplit = 0;
                for (int i = 0; i < m_plateModifications.Count(); i++)
                {
                    CheckCancel();
                    Plate existingPlate = m_plateModifications.ElementAt(i).existingPlate;
                    IPoint3D crossingNode = m_plateModifications.ElementAt(i).crossingPoint;

                    if (existingPlate != null && crossingNode != null)
                    {
                        // A plate already queued for deletion is not also offered for splitting,
                        // even if a split request exists for it.
                        if (!m_delPlates.Contains(existingPlate))
                        {
                            platesToSplit.Add(new Tuple<int, IPoint3D>(existingPlate.ID, crossingNode));
                            totalPlateSplit++;
                        }
                    }
                }
                string theMessage = string.Format("{0} plates can be split.", totalPlateSplit.ToString());
                m_fixMessages.Add(theMessage);
            }
            #endregion plate changes

            #region plate deletion
            if (m_delPlates.Count() > 0)
            {
                int totalPlatesDel = 0;
                // Corner nodes of deleted plates are gathered once each. A plate has three
                // corners, or four when NodeCount is 4.
                List<Node> plateNodes = new List<Node>();
                for (int i = 0; i < m_delPlates.Count(); i++)
                {
                    CheckCancel();
                    Plate curPlate = m_delPlates.ElementAt(i);
                    if (curPlate != null)
                    {
                        if (!(plateNodes.Contains(curPlate.ReferencedNode(0))))
                            plateNodes.Add(curPlate.ReferencedNode(0));
                        if (!(plateNodes.Contains(curPlate.ReferencedNode(1))))
                            plateNodes.Add(curPlate.ReferencedNode(1));
                        if (!(plateNodes.Contains(curPlate.ReferencedNode(2))))
                            plateNodes.Add(curPlate.ReferencedNode(2));
                        if (curPlate.NodeCount == 4 && !(plateNodes.Contains(curPlate.ReferencedNode(3))))
                            plateNodes.Add(curPlate.ReferencedNode(3));

                        objectsToDelete.Add(new Tuple<int, Type>(curPlate.ID, typeof(Plate)));
                        
                        totalPlatesDel++;
                    }
                }
                if (plateNodes.Count() > 0) // usually nodes don't get deleted, but ones with plates do
                {
                    // Worked case for the test below: a corner node used by two plates that are
                    // both queued has ElementsAt 2 and QueuedElementsAt 2, so 2 <= 2 and it is
                    // offered for deletion. If a member also ends there, ElementsAt is 3 against 2
                    // queued, and the node is kept.
                    for (int i = 0; i < plateNodes.Count(); i++)
                    {
                        // A corner node is offered for deletion only if every element at it is
                        // also queued for deletion. Nodes still used by other elements are kept.
                        if(plateNodes.ElementAt(i) != null && Model.ElementsAt((plateNodes.ElementAt(i))) <= QueuedElementsAt(plateNodes.ElementAt(i)))
                            objectsToDelete.Add(new Tuple<int, Type>(plateNodes.ElementAt(i).ID, typeof(Node)));
                    }
                }

                string theMessage = string.Format("{0} plates can be removed.", totalPlatesDel.ToString());
                m_fixMessages.Add(theMessage);
            }

            #endregion plate deletion

            #region member deletion
            if (m_delMembers.Count() > 0)
            {
                int totalMembersDel = 0;
                // Both end nodes of each deleted member are gathered once each and tested with the
                // same element-count rule as plate corners. No check is made across passes, so a
                // node can be offered both here and in the plate pass above.
                List<Node> memberNodes = new List<Node>();
                for (int i = 0; i < m_delMembers.Count(); i++)
                {
                    CheckCancel();
                    Member curMember = m_delMembers.ElementAt(i);
                    if (curMember != null)
                    {
                        if (!(memberNodes.Contains(curMember.Node1)))
                            memberNodes.Add(curMember.Node1);
                        if (!(memberNodes.Contains(curMember.Node2)))
                            memberNodes.Add(curMember.Node2);

                        objectsToDelete.Add(new Tuple<int, Type>(curMember.ID, typeof(Member)));
                        totalMembersDel++;
                    }
                }
                if (memberNodes.Count() > 0) // usually nodes don't get deleted, but ones with plates do
                {
                    for (int i = 0; i < memberNodes.Count(); i++)
                    {
                        CheckCancel();
                        // The same rule as for plate nodes: only nodes whose elements are all
                        // queued for deletion are offered for deletion.
                        if (memberNodes.ElementAt(i) != null && Model.ElementsAt((memberNodes.ElementAt(i))) <= QueuedElementsAt(memberNodes.ElementAt(i)))
                            objectsToDelete.Add(new Tuple<int, Type>(memberNodes.ElementAt(i).ID, typeof(Node))); 
                    }
                }

                string theMessage = string.Format("{0} members can be removed.", totalMembersDel.ToString());
                m_fixMessages.Add(theMessage);
            }

            #endregion member deletion

            #region node deletion
            // Nodes queued directly, such as unconnected nodes, are offered without the
            // element-count test.
            if (m_delNodes.Count() > 0)
            {
                int totalNodesDel = 0;
                for (int i = 0; i < m_delNodes.Count(); i++)
                {
                    CheckCancel();
                    Node curNode = m_delNodes.ElementAt(i);
                    if (curNode != null)
                    {
                        objectsToDelete.Add(new Tuple<int, Type>(curNode.ID, typeof(Node)));
                        totalNodesDel++;
                    }
                }
                string theMessage = string.Format("{0} nodes can be removed.", totalNodesDel.ToString());
                m_fixMessages.Add(theMessage);
            }

            #endregion node deletion

            // Fresh queues are installed, because the completed ones cannot accept further items.
            m_memberLoadRemoval = new BlockingCollection<memberLoadRemoval>();
            m_nodeModifications = new BlockingCollection<nodeModification>();
            m_delPlates = new BlockingCollection<Plate>();
            m_delMembers = new BlockingCollection<Member>();
            m_delNodes = new BlockingCollection<Node>();
            return bSomethingToFix;
        }

        /// <summary>
        /// Starts a new message group and returns it through message. The type string is matched
        /// with Contains in the order problem, warning, solution, information, disclaimer, and a
        /// disclaimer is stored as an information group. An unknown type asserts and leaves message
        /// null, so later REPORT_THIS calls on it do nothing.
        /// </summary>
        private void REPORT_TYPE(out checkMessage message, string type, string buffer)
        {            
            message = null;
            ETCheckMessageType newType;
			if (type.Contains(PROBLEM))
			{
                newType = ETCheckMessageType.PROBLEM_MESSAGE;
            }
			else if (type.Contains(WARNING))
			{
                newType = ETCheckMessageType.WARNING_MESSAGE;
            }
			else if (type.Contains(SOLUTION))
			{
                newType = ETCheckMessageType.SOLUTION_MESSAGE;
            }
			else if (type.Contains(INFORMATION))
			{
                newType = ETCheckMessageType.INFORMATION_MESSAGE;
            }
		
			else if (type.Contains(DISCLAIMER))
			{
                newType = ETCheckMessageType.INFORMATION_MESSAGE;
            }
            else
            {
                Debugging.AssertCondition(false, "Bad report type");
                return;
            }

            message = new checkMessage(newType);
            // An empty buffer gives a group with no lines, to be filled by REPORT_THIS.
            // minorNodeChecks uses this to start its unconnected-node group.
            if (buffer.Length > 0)
            {
                message.message.Add(buffer);
            }

            // Adding throws InvalidOperationException if a flattening method has already frozen
            // m_messageArray. This is why each run starts with resetMessages.
            m_messageArray.Add(message);
        }
        
        private void REPORT_THIS(checkMessage message, string buffer)
        {
            // A null group is ignored, so callers need not test what REPORT_TYPE returned.
            if (message == null)
            {
                return;
            }

			// The same text is added only once per group. For example, in ValidateResults the
			// second three-space spacer added to the disclaimer group is dropped, because the
			// group already holds one.
			if (!message.message.Contains(buffer))
			{
                message.message.Add(buffer);
            }
        }

        private bool minorNodeChecks()
        {            
            // this just checks unconnected nodes
            // check nodes for unconnected
            string buffer = "";

            // Each parallel body adds nodes that Model.ElementsAt reports with zero elements to
            // m_delNodes, and skips null entries.
            var pOptions = GetParallelOptions();
            mProgress.ReportProgress("Minor Node Checks", 0.05);
            Parallel.ForEach(Model.Nodes, pOptions, (node) =>
            {
                CheckCancel();
                if (node != null && Model.ElementsAt(node) < 1)
                {
                    m_delNodes.Add(node);
                }
            });            

            if (m_delNodes.Count() > 0)
            {
                buffer = "";
                checkMessage theMessage;
                REPORT_TYPE(out theMessage, PROBLEM, buffer);
                // Builds comma-separated lines of node names, taken from the end of the queue,
                // starting each line with the heading sentence. When a line grows past 100
                // characters it is reported, and the next name starts a new line with the heading
                // again. The heading alone is 51 characters, so with 10-character names the fifth
                // name brings the line to 109 and it is flushed.
                for (int j = m_delNodes.Count(); j >= 1; j--) 
                {
                    if (buffer == "")
                    {
                        string toBuffer = "The following nodes are not connected to anything: ";

                        buffer = toBuffer;
                    }
                    else
                        buffer += ", ";
                    buffer += m_delNodes.ElementAt(j - 1).Name;
                    if (buffer.Length > 100)
                    {
                        REPORT_THIS(theMessage, buffer);
                        buffer = "";
                    }
                }

                if (buffer.Length > 0)
                {
                    REPORT_THIS(theMessage, buffer);
                    buffer = "";
                }

                // The solution group gets a single-space line, which flattens to an indented blank
                // line separating it from the next group.
                REPORT_TYPE(out theMessage, SOLUTION, "You should delete each unconnected node, or connect something to it.");
                REPORT_THIS(theMessage, " ");
            }

            // see if nodes are coincident
            BlockingCollection<string> names = new BlockingCollection<string>();
            mProgress.ReportProgress("Minor Node Checks", 0.1);
            // Finds coincident nodes. Each node is compared only with nodes after it in list
            // order, so each pair is tested once, and the inner loop stops at the first close
            // partner. Only the first collected pair is named in the warning, and which pair comes
            // first depends on thread timing.
            Parallel.ForEach(Model.Nodes, GetParallelOptions(), (pN) =>
            {
                CheckCancel();
                int index = Model.Nodes.ToList().IndexOf(pN);                
                foreach (var pN2 in Model.Nodes.ToList().GetRange(index + 1, Model.Nodes.Count() - index - 1))
                {
                    if (pN != null && pN2 != null && pN.IsClose(pN2, Criteria.NodalTolerance))
                    {
                        names.Add(string.Format("{0} and {1}", pN.Name, pN2.Name));
                        break; // out of the for loop
                    }
                }
            });

            if (names.Count > 0)
            {
                buffer = string.Format("At least two nodes {0} are closer than your coordinate tolerance setting.", names.ElementAt(0));
                checkMessage theMessage;
                REPORT_TYPE(out theMessage, WARNING, buffer);
                REPORT_THIS(theMessage, "This is usually an error, unless you have done this for a specific reason.");

                buffer = "Use the 'Model | Consolidate Close Nodes' command to merge these nodes.";
                REPORT_TYPE(out theMessage, SOLUTION, buffer);
                REPORT_THIS(theMessage, "You may want to adjust the coordinate tolerance setting under ");
                REPORT_THIS(theMessage, "'Edit | Preferences, and select the Behavior...Data tree item,");
                REPORT_THIS(theMessage, "before running this command.");
            }

            // see if nodes are near a member, point load, etc.
            // build a list of nodes with nonzero loads
            mProgress.ReportProgress("Minor Node Checks", 0.7);
            // Search radius for each member: the shortest and longest sides of the section's first
            // outline polygon are added, divided by eight, and the nodal tolerance is added. Sides
            // of 0.2 and 0.4 give 0.6/8 = 0.075 plus the tolerance. Members without an outline get
            // 0 and are dropped by the filter below.
            var closeDistance = new Func<Member, double>((member) =>
            {
                if (member?.Section?.BaseShape?.Outlines > 0) // only if the member has a shape (area load don't count here)
                {
                    return member.Section.BaseShape.OutlinePolygon(0).Map(outline =>
                    {
                        return (outline.ShortestSide + outline.LongestSide) / 8 + Criteria.NodalTolerance;
                    });
                }
                return 0; 
            });
            var membersWithSizes = Model.Members
                .Select(member => new { Member = member, DistTol = closeDistance(member) })
                .Where(pair => pair.Member != null && pair.DistTol > 0d)
                .ToList();

            // A node counts as close to a member only when all of these hold: the member has
            // ConnectCrossings set, the node is neither end, and the perpendicular distance is
            // under the tolerance. That distance must also differ by more than 1e-05 from the
            // distance to either end point, which rules out nodes whose nearest point is a member
            // end. Finally, no existing mesh station of the member may already sit on the node.
            var areClose = new Func<Member, Node, double, bool>((member, node, closeTolerance) =>
            {
                if(member.ConnectCrossings && !ReferenceEquals(node, member.Node1) && !ReferenceEquals(node, member.Node2))
                {
                    var shortestDistance = member.ShortestDistanceToSegment(node);
                    return shortestDistance < closeTolerance &&
                        !DoubleUtility.EqualsWithTolerance(shortestDistance, member.StartPoint.DistanceTo(node), 1e-05) &&
                        !DoubleUtility.EqualsWithTolerance(shortestDistance, member.EndPoint.DistanceTo(node), 1e-05) &&
                        !Model.MemberMeshResults.Results(member.ID).Any(offset => member.PointAtRatio(offset).IsClose(node, Criteria.NodalTolerance));
                }
                return false;
            });

            names = new BlockingCollection<string>();
            //each node
            Parallel.ForEach(Model.Nodes, GetParallelOptions(), (node) =>
            {
                CheckCancel();

                foreach (var pair in membersWithSizes)
                {
                    var member = pair.Member;
                    if (areClose(pair.Member, node, pair.DistTol))
                        names.Add(node.Name + " and " + member.Name);
                }
            });
            if (names.Count > 0)
            {
                buffer = string.Format("{0} nodes are close to a member and not connected to it (this may not be a problem):\n", names.Count());
                buffer += string.Join("\n", names);
                checkMessage theMessage;
                REPORT_TYPE(out theMessage, WARNING, buffer);
                REPORT_TYPE(out theMessage, SOLUTION, "Check your members and make sure they lie in the plane you want.");
            }

            // The two mesh checks run only when a mesh exists.
            if(Model.Mesh != null)
            {
                // check mesh nodes before moving on
                names = new BlockingCollection<string>();
                mProgress.ReportProgress("Minor Node Checks", 0.8);
                // Unlike the model node check above, this loop has no break, so every close pair
                // of mesh nodes is listed and counted.
                Parallel.ForEach(Model.Mesh.DataNodes, GetParallelOptions(), (pN) =>
                {
                    CheckCancel();
                    int index = Model.Mesh.DataNodes.ToList().IndexOf(pN);
                    foreach (var pN2 in Model.Mesh.DataNodes.ToList().GetRange(index + 1, Model.Mesh.DataNodes.Count() - index - 1))
                    {
                        if (pN != null && pN2 != null && pN.IsClose(pN2, Criteria.NodalTolerance))
                        {
                            names.Add(string.Format("{0} and {1}", pN.Name, pN2.Name));
                        }
                    }
                });

                if (names.Count > 0)
                {
                    buffer = string.Format("{0} meshed nodes are closer than your coordinate tolerance setting to another meshed node.", names.Count());
                    checkMessage theMessage;
                    foreach (string s in names)
                    {
                        buffer += string.Format("\n   {0}", s);
                    }
                    REPORT_TYPE(out theMessage, WARNING, buffer);
                    REPORT_THIS(theMessage, "This can lead to plates not connected to other model objects.");

                    buffer = "Check your areas you are meshing and make sure they lie in the plane you want.";
                    REPORT_TYPE(out theMessage, SOLUTION, buffer);
                    REPORT_THIS(theMessage, "You may want to adjust the coordinate tolerance setting under ");
                    REPORT_THIS(theMessage, "'Edit | Preferences, and select the Behavior...Data tree item,");
                    REPORT_THIS(theMessage, "before running this command.");
                }

                // lastly check mesh nodes
                names = new BlockingCollection<string>();
                mProgress.ReportProgress("Minor Node Checks", 0.9);
                // Mesh nodes are tested against all members using the plain nodal tolerance, not
                // the size-based radius used for model nodes.
                Parallel.ForEach(Model.Mesh.DataNodes, GetParallelOptions(), (node) =>
                {
                    CheckCancel();
                    foreach (var member in Model.Members)
                    {
                        if (areClose(member, node, Criteria.NodalTolerance))
                            names.Add(node.Print() + " and " + member.Name);
                    }
                });
                if (names.Count > 0)
                {
                    buffer = string.Format("{0} meshed nodes are close to a member and not connected to it (this may not be a problem).\n", names.Count());
                    buffer += string.Join("\n", names);
                    checkMessage theMessage;
                    REPORT_TYPE(out theMessage, WARNING, buffer);
                    REPORT_THIS(theMessage, "This can lead to plates not connected to other model objects.");
                    buffer = "Check the areas you are meshing and make sure they lie in the plane you want.";
                    REPORT_TYPE(out theMessage, SOLUTION, buffer);
                }
            }

            // check for elements in which all connected members have moments released; these elements will rotate freely in 3-D space and may show up
            // as unstable on results GUI
            mProgress.ReportProgress("Minor Node Checks", 0.95);
            names = new BlockingCollection<string>();
            // Finds free nodes that would spin. A node qualifies when its rotation is not
            // supported and it has no plate, rotational spring or member mesh station. It is
            // listed when every member ending there releases both My and Mz at that end. For
            // example, two members whose second ends meet at the node, each with ReleaseMy2 and
            // ReleaseMz2 set, give relCount 0, so the node is reported.
            Parallel.ForEach(Model.Nodes, GetParallelOptions(), (pN) =>
            {
                SupportCondition realCondition = new SupportCondition(pN.Support);
                // For a plane structure, rotations about X and Y are treated as fixed, so only
                // rotation about Z decides.
                if (Criteria.IsPlaneStructure)
                {
                    realCondition.FixRX = true;
                    realCondition.FixRY = true;
                }
                if (!realCondition.IsSupportedIn(SupportDOFs.Rotation))
                {
                    // see if plates are attached
                    bool thisPlate = Model.AllPlates.Where(p => p.ReferencedNodes.Any(n => ReferenceEquals(n, pN))).Any();
                    // see if rotational springs are attached
                    bool thisSpring = Model.Springs.Where(s => ReferenceEquals(s.Node, pN) && s.SpringType == DOFType.Rotation).Any();
                    // see if nodes are touching a meshed member -- check the 'kinks'
                    bool thisMeshPoint = Model.MemberMeshResults.Information.Where(inf => inf.Location.IsClose(pN, Criteria.NodalTolerance)).Any();
                    if (thisPlate == false && thisSpring == false && thisMeshPoint == false)
                    {
                        var connectMem = Model.Members.Where(m => ReferenceEquals(m.Node1, pN) || ReferenceEquals(m.Node2, pN)); // find all members connected to this node
                        if (connectMem != null && connectMem.Count() > 0)
                        {
                            int relCount = 0;
                            string membersFound = "";
                            foreach (Member m in connectMem)
                            {
                                // relCount counts members that are still moment-connected at this
                                // end, meaning at least one of their two moment releases at this
                                // end is off.
                                if (ReferenceEquals(m.Node1, pN))
                                    { if (m.ReleaseMy1 != true || m.ReleaseMz1 != true) relCount++; } // we only want members that have an uncoupling at this end
                                else if (ReferenceEquals(m.Node2, pN))
                                    { if (m.ReleaseMy2 != true || m.ReleaseMz2 != true) relCount++; }
                                if (membersFound.Length > 0) membersFound += ", ";
                                membersFound += m.Name;
                            }
                            if (relCount == 0)
                                names.Add(string.Format("Node {0} is connected members: {1}", pN.Name, membersFound));
                        }
                    }
                }
            });
            // All spinning nodes go into one warning: a count sentence, then one indented line per
            // node.
            if (names.Count() > 0)
            {
                buffer = string.Format("{0} nodes are free and all connected members have moments released.  The node will spin.", names.Count());
                checkMessage theMessage;
                foreach (string s in names)
                {
                    buffer += string.Format("\n    {0}", s);
                }
                REPORT_TYPE(out theMessage, WARNING, buffer);
                REPORT_THIS(theMessage, "This can lead to a failed analysis due to a singular stiffness matrix.");
                buffer = "Check your member releases and only release those members that are on the release side of the connection.";
                REPORT_TYPE(out theMessage, SOLUTION, buffer);
            }

            return true;
        }

        private bool criticalNodeChecks()
        {
            // there should be two checks here:  there are enough nodes -> show a message to a user if not
            // plus enough nodes to do an analysis.

            int totalNodes = Model.Nodes.Count();
            // Mesh data nodes are counted together with model nodes, both for the minimum-size
            // test and as the range of the parallel loop below.
            if (Model.Mesh != null) totalNodes += Model.Mesh.DataNodes.Count();
            checkMessage problemMessage = null;

            int numMembers = Model.Members.Count();
            int numPlates = Model.Plates.Count();
            if (mModel.Mesh != null && mModel.Mesh.DataPlates != null)
                numPlates += Model.Mesh.DataPlates.Count();

            int numNodes = totalNodes;
            int numMembersOrPlates = numMembers;
            int totPlates = numPlates;
            int numCables = Model.Cables.Count();
            // Fewer than two nodes, or no member, plate or cable at all, is reported as a problem,
            // but the remaining checks still run.
            if (numNodes < 2 || numMembersOrPlates + totPlates + numCables < 1) // just a couple nodes, no members or plates?
            {
                string buffer = "There are not enough nodes or elements to perform an analysis.";
                REPORT_TYPE(out problemMessage, PROBLEM, buffer);
                buffer = "Open or create a model.";
                REPORT_TYPE(out problemMessage, SOLUTION, buffer);
            }

            // this region referes to node free, support, spring and total degrees of freedom.  We have to know a lot about
            // this stuff before checking load cases
            BlockingCollection<IPoint3D> rx = new BlockingCollection<IPoint3D>();
            BlockingCollection<IPoint3D> ry = new BlockingCollection<IPoint3D>();
            BlockingCollection<IPoint3D> rz = new BlockingCollection<IPoint3D>();
            BlockingCollection<IPoint3D> dx = new BlockingCollection<IPoint3D>();
            BlockingCollection<IPoint3D> dy = new BlockingCollection<IPoint3D>();
            BlockingCollection<IPoint3D> dz = new BlockingCollection<IPoint3D>();

            // The six collections above gather, for each global DOF, every node point restrained
            // in an active direction by a support or a spring. A node with both a support and a
            // spring in one direction is added twice, which raises both the counts used by the
            // rigid-body tests and the supported total in the DOF estimate.
            var pOptions = GetParallelOptions();
            mProgress.ReportProgress("Critical Node Checks", 0.15);
            // Indices below the model node count address model nodes. The rest address mesh data
            // nodes at ni minus that count.
            Parallel.For(0, numNodes, pOptions, (ni) =>
            {   
                string buffer = "";  
                CheckCancel();
                Node pN = null;
                if (ni < Model.Nodes.Count())
                    pN = Model.Nodes.ElementAt(ni);
                else if (Model.Mesh != null && Model.Mesh.DataPlates != null)
                    pN = Model.Mesh.DataNodes.ElementAt(ni - Model.Nodes.Count());
                
                if (pN != null)
                {
                    // let's do node loads and accelerations and anything else we can think of here...if we are checking unrestrained nodes,
                    // then we can say what I want by stuffing a node support, but we need to warn the user.
                    foreach (var serLoad in LoadManager.ServiceCases)
                    {
                        if (serLoad != null)
                        {
                            // Settlement and rotation loads need a restraint in their direction.
                            // For each of the six global DOFs in which nodes may move but this
                            // node is not supported, a matching load in this service case queues a
                            // copy of the node fixed in that DOF, and the change is reported as
                            // information.
                            if (serLoad.NodeLoads.Count(nl => nl.IsSettlement || nl.IsRotation) > 0)
                            {
                                // settlement loads can only be applied to restrained nodes.
                                for (int i = 0; i < 6; i++)
                                {
                                    GlobalDOF GLDIR = (GlobalDOF)i;                                    
                                    SupportDOFs SUPDIR = DegreesOfFreedom.GlobalToSupport(GLDIR);
                                    if (Criteria.CanNodesDisplace(GLDIR) && !pN.IsSupportedIn(SUPDIR))
                                    {
                                        foreach (var nodeLoad in serLoad.NodeLoads)
                                        {
                                            CheckCancel();
                                            if (nodeLoad.IsSettlement || nodeLoad.IsRotation)
                                            {
                                                if (ReferenceEquals(nodeLoad.Node, pN) && nodeLoad.Direction == GLDIR)
                                                {
                                                    Node newNode = new Node(pN);                                                    
                                                    newNode.Support.Fix(GLDIR); 

                                                    nodeModification nodModification;
                                                    nodModification.existingNode = pN;
                                                    nodModification.newNode = newNode;
                                                    m_nodeModifications.Add(nodModification);
                                                    buffer = string.Format("Node {0} will be automatically fixed in the {1} direction (for a settlement load).", pN.Name, GLDIR.ToString());
                                                    checkMessage theMessage;
                                                    REPORT_TYPE(out theMessage, INFORMATION, buffer); 
                                                    // The break leaves only the load loop, so each
                                                    // service case adds at most one modification per
                                                    // direction. Two service cases that settle the same
                                                    // node in the same direction queue two
                                                    // modifications.
                                                    break; // if we know this creates a support, we don't need to check so many loads.
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }

                    // rotations - NodeFree, NodeRestrained (for checking) directions to the view or controller so they can be set if desired.
                    if (Criteria.CanNodesDisplace(GlobalDOF.RX) && pN.IsSupportedIn(SupportDOFs.RX))
                        rx.Add(pN);
                    if (Criteria.CanNodesDisplace(GlobalDOF.RY) && pN.IsSupportedIn(SupportDOFs.RY))
                        ry.Add(pN);
                    if (Criteria.CanNodesDisplace(GlobalDOF.RZ) && pN.IsSupportedIn(SupportDOFs.RZ))
                        rz.Add(pN);

                    // translations
                    if (Criteria.CanNodesDisplace(GlobalDOF.DX) && pN.IsSupportedIn(SupportDOFs.DX))
                        dx.Add(pN);
                    if (Criteria.CanNodesDisplace(GlobalDOF.DY) && pN.IsSupportedIn(SupportDOFs.DY))
                        dy.Add(pN);
                    if (Criteria.CanNodesDisplace(GlobalDOF.DZ) && pN.IsSupportedIn(SupportDOFs.DZ))
                        dz.Add(pN);

                    // A node with no elements that can still move in any active DOF is a problem
                    // and is queued for deletion once. A node with no elements that is fixed in
                    // every active DOF is not flagged here.
                    if (Model.ElementsAt(pN) <= 0) // if node is not connected. let's see...
                    {
                        if ((Criteria.CanNodesDisplace(GlobalDOF.DX) && pN.IsFreeIn(SupportDOFs.DX)) ||
                        (Criteria.CanNodesDisplace(GlobalDOF.DY) && pN.IsFreeIn(SupportDOFs.DY)) ||
                        (Criteria.CanNodesDisplace(GlobalDOF.DZ) && pN.IsFreeIn(SupportDOFs.DZ)) ||
                        (Criteria.CanNodesDisplace(GlobalDOF.RX) && pN.IsFreeIn(SupportDOFs.RX)) ||
                        (Criteria.CanNodesDisplace(GlobalDOF.RY) && pN.IsFreeIn(SupportDOFs.RY)) ||
                        (Criteria.CanNodesDisplace(GlobalDOF.RZ) && pN.IsFreeIn(SupportDOFs.RZ)))
                        {
                            buffer = string.Format("Node {0} is not connected to anything and is not totally fixed.", pN.Name);                             
                            checkMessage theMessage;
                            REPORT_TYPE(out theMessage, PROBLEM, buffer);    // NODE MUST BE CONNECTED TO SOMETHING OR REMOVED.
                            buffer = "The node should probably be connected to something, or removed.";
                            REPORT_TYPE(out theMessage, SOLUTION, buffer);
                            if (!m_delNodes.Contains(pN))
                                m_delNodes.Add(pN);
                        }
                    }

                    // a scissor node must not be rotation restrained
                    if (pN.IsScissor)
                    {
                        // A scissor node with a rotational support in any active direction gets a
                        // copy with the scissor flag cleared, queued as a node modification.
                        if ((Criteria.CanNodesDisplace(GlobalDOF.RX) && pN.IsSupportedIn(SupportDOFs.RX)) ||
                            (Criteria.CanNodesDisplace(GlobalDOF.RY) && pN.IsSupportedIn(SupportDOFs.RY)) ||
                            (Criteria.CanNodesDisplace(GlobalDOF.RZ) && pN.IsSupportedIn(SupportDOFs.RZ)))
                        {
                            buffer = string.Format("Node {0} is rotation restrained and declared to be a scissor.  This is not allowed.", pN.Name);
                            checkMessage theMessage;
                            REPORT_TYPE(out theMessage, PROBLEM, buffer);
                            buffer = "The node's scissor status can be be removed.";
                            REPORT_TYPE(out theMessage, SOLUTION, buffer);
                            Node replaceNode = new Node(pN);
                            replaceNode.IsScissor = false;

                            nodeModification nodModification;
                            nodModification.existingNode = pN;
                            nodModification.newNode = replaceNode;
                            m_nodeModifications.Add(nodModification);
                        }
                    }

                }
            });

            int dxSpringCount, dySpringCount, dzSpringCount;
            dxSpringCount = dySpringCount = dzSpringCount = 0;
            mProgress.ReportProgress("Critical Node Checks", 0.2);
            int bSpringProblem = 0;
            // Springs also count as restraints. A translational spring with a nonzero X, Y or Z
            // direction component adds its node to dx, dy or dz and raises the matching counter. A
            // problem is reported if the node is already supported in that direction, or if that
            // direction is not active. Rotational springs add to rx, ry or rz in the same way,
            // without counters, and Interlocked keeps the counters consistent across threads.
            Parallel.ForEach(Model.Springs, pOptions, (pS) =>
            {
                CheckCancel();
                Debugging.AssertCondition(pS != null, "Null spring");
                if (pS != null)
                {
                    string buffer = "";

                    Node pN = pS.Node;
                    Debugging.AssertCondition(pN != null, "Null node");
                    if (pN != null)
                    {
                        // translations
                        if (Criteria.CanNodesDisplace(GlobalDOF.DX) && pS.SpringType == DOFType.Translation && !DoubleUtility.IsZero(pS.DirectionX))
                        {
                            dx.Add(pN);
                            Interlocked.Increment(ref dxSpringCount);
                            if (pN.IsSupportedIn(SupportDOFs.DX))
                            {
                                buffer = string.Format("Spring {0} at node {1} is applied in a supported direction.", pS.Name, pN.Name);
                                checkMessage theMessage;
                                REPORT_TYPE(out theMessage, PROBLEM, buffer);
                                Interlocked.Increment(ref bSpringProblem);
                            }
                        }
                        else if (pS.SpringType == DOFType.Translation && !DoubleUtility.IsZero(pS.DirectionX))
                        {
                            Interlocked.Increment(ref dxSpringCount);
                            buffer = string.Format("Spring {0} at node {1} is applied in a supported direction.", pS.Name, pN.Name);
                            checkMessage theMessage;
                            REPORT_TYPE(out theMessage, PROBLEM, buffer);
                            Interlocked.Increment(ref bSpringProblem);
                        }
                        if (Criteria.CanNodesDisplace(GlobalDOF.DY) && pS.SpringType == DOFType.Translation && !DoubleUtility.IsZero(pS.DirectionY))
                        {                            
                            dy.Add(pN);
                            Interlocked.Increment(ref dySpringCount);
                            if (pN.IsSupportedIn(SupportDOFs.DY))
                            {
                                buffer = string.Format("Spring {0} at node {1} is applied in a supported direction.", pS.Name, pN.Name);
                                checkMessage theMessage;
                                REPORT_TYPE(out theMessage, PROBLEM, buffer);
                                Interlocked.Increment(ref bSpringProblem);
                            }
                        }
                        else if (pS.SpringType == DOFType.Translation && !DoubleUtility.IsZero(pS.DirectionY))
                        {
                            Interlocked.Increment(ref dySpringCount);
                            buffer = string.Format("Spring {0} at node {1} is applied in a supported direction.", pS.Name, pN.Name);
                            checkMessage theMessage;
                            REPORT_TYPE(out theMessage, PROBLEM, buffer);
                            Interlocked.Increment(ref bSpringProblem);
                        }
                        if (Criteria.CanNodesDisplace(GlobalDOF.DZ) && pS.SpringType == DOFType.Translation && !DoubleUtility.IsZero(pS.DirectionZ))
                        {                            
                            dz.Add(pN);
                            Interlocked.Increment(ref dzSpringCount);
                            if (pN.IsSupportedIn(SupportDOFs.DZ))
                            {
                                buffer = string.Format("Spring {0} at node {1} is applied in a supported direction.", pS.Name, pN.Name);
                                checkMessage theMessage;
                                REPORT_TYPE(out theMessage, PROBLEM, buffer);
                                Interlocked.Increment(ref bSpringProblem);
                            }
                        }
                        else if (Criteria.CanNodesDisplace(GlobalDOF.DZ) && pS.SpringType == DOFType.Translation && !DoubleUtility.IsZero(pS.DirectionZ))
                        {
                            Interlocked.Increment(ref dzSpringCount);
                            if (pN.IsSupportedIn(SupportDOFs.DZ))
                            {
                                buffer = string.Format("Spring {0} at node {1} is applied in a supported direction.", pS.Name, pN.Name);
                                checkMessage theMessage;
                                REPORT_TYPE(out theMessage, PROBLEM, buffer);
                                Interlocked.Increment(ref bSpringProblem);
                            }
                        }
                        else if (pS.SpringType == DOFType.Translation && !DoubleUtility.IsZero(pS.DirectionZ))
                        {
                            Interlocked.Increment(ref dzSpringCount);
                            buffer = string.Format("Spring {0} at node {1} is applied in a supported direction.", pS.Name, pN.Name);
                            checkMessage theMessage;
                            REPORT_TYPE(out theMessage, PROBLEM, buffer);
                            Interlocked.Increment(ref bSpringProblem);
                        }

                        // rotations				
                        if (Criteria.CanNodesDisplace(GlobalDOF.RX) && pS.SpringType == DOFType.Rotation && !DoubleUtility.IsZero(pS.DirectionX))
                        {
                            rx.Add(pN);                            
                            if (pN.IsSupportedIn(SupportDOFs.RX))
                            {
                                buffer = string.Format("Spring {0} at node {1} is applied in a supported direction.", pS.Name, pN.Name);
                                checkMessage theMessage;
                                REPORT_TYPE(out theMessage, PROBLEM, buffer);
                                Interlocked.Increment(ref bSpringProblem);
                            }
                        }
                        if (Criteria.CanNodesDisplace(GlobalDOF.RY) && pS.SpringType == DOFType.Rotation && !DoubleUtility.IsZero(pS.DirectionY))
                        {                            
                            ry.Add(pN);
                            if (pN.IsSupportedIn(SupportDOFs.RY))
                            {
                                buffer = string.Format("Spring {0} at node {1} is applied in a supported direction.", pS.Name, pN.Name);
                                checkMessage theMessage;
                                REPORT_TYPE(out theMessage, PROBLEM, buffer);
                                Interlocked.Increment(ref bSpringProblem);
                            }
                        }
                        if (Criteria.CanNodesDisplace(GlobalDOF.RZ) && pS.SpringType == DOFType.Rotation && !DoubleUtility.IsZero(pS.DirectionZ))
                        {                            
                            rz.Add(pN);
                            if (pN.IsSupportedIn(SupportDOFs.RZ))
                            {
                                buffer = string.Format("Spring {0} at node {1} is applied in a supported direction.", pS.Name, pN.Name);
                                checkMessage theMessage;
                                REPORT_TYPE(out theMessage, PROBLEM, buffer);
                                Interlocked.Increment(ref bSpringProblem);
                            }
                        }

                        // duplicate nodes
                        foreach (var spring in Model.Springs)
                        {
                            CheckCancel();
                            // Two different springs on the same node with the same type and the
                            // same Direction object are reported as duplicates. Each spring scans
                            // all the others, so a duplicate pair is reported from both sides.
                            if (!ReferenceEquals(spring, pS) && ReferenceEquals(spring.Node, pS.Node) && spring.SpringType == pS.SpringType && ReferenceEquals(pS.Direction, spring.Direction))
                            {
                                buffer = string.Format("Spring {0} at node {1} duplicates spring {2} at the same node.", pS.Name, pN.Name, spring.Name);
                                checkMessage theMessage;
                                REPORT_TYPE(out theMessage, PROBLEM, buffer);
                                Interlocked.Increment(ref bSpringProblem);
                            }
                        }
                    }
                }
            });

            // One shared solution group is added when any spring problem was counted.
            if (bSpringProblem > 0)
            {
                string buffer = string.Format("Either remove the nodal support, or remove the spring support, or change the spring support direction.", new object[] { });
                checkMessage theMessage;
                REPORT_TYPE(out theMessage, SOLUTION, buffer);
                buffer = string.Format(" ", new object[] { });
                REPORT_THIS(problemMessage, buffer);
            }

            // now see what nodes are supported in which directions by either supports or springs, and then see if there is enough
            // structure supported to do an analysis
            bool bProblem = false;
            checkMessage spotlightMessage = null;
            // Rigid-body translation: each active translational direction needs at least one
            // restrained point. The first missing direction starts a PROBLEM group held in
            // spotlightMessage, and later rigid-body findings are appended to that same group.
            bool bSomeDX = dx.Count > 0;
            bool bSomeDY = dy.Count > 0;
            bool bSomeDZ = dz.Count > 0;
            if (Criteria.CanNodesDisplace(GlobalDOF.DX) && !bSomeDX)
            {
                string buffer = string.Format("The model is not supported against rigid body translation in the X direction.", new object[] { });
                REPORT_TYPE(out spotlightMessage, PROBLEM, buffer);
                bProblem = true;
            }
            if (Criteria.CanNodesDisplace(GlobalDOF.DY) && !bSomeDY)
            {
                string buffer = string.Format("The model is not supported against rigid body translation in the Y direction.", new object[] { });

                if (bProblem && spotlightMessage != null)
                    REPORT_THIS(spotlightMessage, buffer);
                else
                    REPORT_TYPE(out spotlightMessage, PROBLEM, buffer);
                bProblem = true;
            }
            if (Criteria.CanNodesDisplace(GlobalDOF.DZ) && !bSomeDZ)
            {
                string buffer = string.Format("The model is not supported against rigid body translation in the Z direction.", new object[] { });
                if (bProblem && spotlightMessage != null)
                    REPORT_THIS(spotlightMessage, buffer);
                else
                    REPORT_TYPE(out spotlightMessage, PROBLEM, buffer);
                bProblem = true;
            }
            // and that these supports/springs are in different directions to each other.

            bool bSomeRX = rx.Count > 0;
            // Extents of the restrained points along the two perpendicular axes. Rotation about X
            // counts as held if DY restraints are spread in Z or DZ restraints are spread in Y.
            // For example, with Y translation active, DY supports at Z = 0 and Z = 3 give 3 > 0,
            // so no X-rotation problem is reported. With no points the extents stay 0.
            double dxMaxZ = 0.0, dxMinZ = 0.0, dxMaxY = 0.0, dxMinY = 0.0;
            if (dx.Count > 0)
            {
                dxMaxZ = dx.Select(p => p.Z).Max();
                dxMinZ = dx.Select(p => p.Z).Min();
                dxMaxY = dx.Select(p => p.Y).Max();
                dxMinY = dx.Select(p => p.Y).Min();
            }
            bool bSomeRY = ry.Count > 0;
            double dyMaxZ = 0.0, dyMinZ = 0.0, dyMaxX = 0.0, dyMinX = 0.0;
            if (dy.Count > 0)
            {
                dyMaxZ = dy.Select(p => p.Z).Max();
                dyMinZ = dy.Select(p => p.Z).Min();
                dyMaxX = dy.Select(p => p.X).Max();
                dyMinX = dy.Select(p => p.X).Min();
            }
            bool bSomeRZ = rz.Count > 0;
            double dzMaxY = 0.0, dzMinY = 0.0, dzMaxX = 0.0, dzMinX = 0.0;
            if (dz.Count > 0)
            {
                dzMaxY = dz.Select(p => p.Y).Max();
                dzMinY = dz.Select(p => p.Y).Min();
                dzMaxX = dz.Select(p => p.X).Max();
                dzMinX = dz.Select(p => p.X).Min();
            }
            // X rotation is reported only when all of these hold: it is active, nothing restrains
            // RX directly, neither perpendicular translation set has spread, and there is no DY or
            // DZ translational spring. Y and Z rotations below follow the same pattern with their
            // own axes.
            if (Criteria.CanNodesDisplace(GlobalDOF.RX) && !bSomeRX)
            {
                if (!Criteria.CanNodesDisplace(GlobalDOF.DY) || !((dyMaxZ - dyMinZ) > 0.0))
                {
                    if (!Criteria.CanNodesDisplace(GlobalDOF.DZ) || !((dzMaxY - dzMinY) > 0.0))
                    {
                        if (dzSpringCount <= 0 && dySpringCount <= 0)
                        {
                            string buffer = string.Format("The model is not supported against rigid body X axis rotation.", new object[] { });
                            if (bProblem && spotlightMessage != null)
                                REPORT_THIS(spotlightMessage, buffer);
                            else
                                REPORT_TYPE(out spotlightMessage, PROBLEM, buffer);
                            bProblem = true;
                        }
                    }
                }
            }
            if (Criteria.CanNodesDisplace(GlobalDOF.RY) && !bSomeRY)
            {
                if (!Criteria.CanNodesDisplace(GlobalDOF.DX) || !((dxMaxZ - dxMinZ) > 0.0))
                {
                    if (!Criteria.CanNodesDisplace(GlobalDOF.DZ) || !((dzMaxX - dzMinX) > 0.0))
                    {
                        if (dxSpringCount <= 0 && dzSpringCount <= 0)
                        {
                            string buffer = string.Format("The model is not supported against rigid body Y axis rotation.", new object[] { });
                            if (bProblem && spotlightMessage != null)
                                REPORT_THIS(spotlightMessage, buffer);
                            else
                                REPORT_TYPE(out spotlightMessage, PROBLEM, buffer);
                            bProblem = true;
                        }
                    }
                }
            }
            if (Criteria.CanNodesDisplace(GlobalDOF.RZ) && !bSomeRZ)
            {
                if (!Criteria.CanNodesDisplace(GlobalDOF.DY) || !((dyMaxX - dyMinX) > 0.0))
                {
                    if (!Criteria.CanNodesDisplace(GlobalDOF.DX) || !((dxMaxY - dxMinY) > 0.0))
                    {
                        if (dxSpringCount <= 0 && dySpringCount <= 0)
                        {
                            string buffer = string.Format("The model is not supported against rigid body Z axis rotation.", new object[] { });
                            if (bProblem && spotlightMessage != null)
                                REPORT_THIS(spotlightMessage, buffer);
                            else
                                REPORT_TYPE(out spotlightMessage, PROBLEM, buffer);
                            bProblem = true;
                        }
                    }
                }
            }
            if (bProblem)
            {
                string buffer = string.Format("Add enough nodal supports to prevent the structure from 'sinking' or 'spinning'", new object[] { });
                checkMessage theMessage;
                REPORT_TYPE(out theMessage, SOLUTION, buffer);
                buffer = string.Format(" ", new object[] { });
                REPORT_THIS(problemMessage, buffer);
            }

            // Counts stiffness units for the DOF estimate. A member with mesh stations contributes
            // the stations plus one, so two stations give 3, and an unmeshed member contributes 1.
            int numMeshMembs = 0;
            foreach (var mem in Model.Members)
            {
                CheckCancel();
                var meshResults = Model.MemberMeshResults.Results(mem.ID);
                if (meshResults != null && meshResults.Count > 0)
                    numMeshMembs += (meshResults.Count + 1); // every member has extra stations to try mesh plus its node
                else
                    numMeshMembs += 1; // or the member and its nodes in its stiffness add one each for total DOF count
            }
            int totalSprings = 0;
            // Counts translational end releases at both ends, in directions members may move. The
            // frame formulas below subtract them.
            foreach (Member m in Model.Members)
            {
                if (Criteria.CanMembersDisplace(SupportDOFs.DX) && m.IsReleased(0, GlobalDOF.DX))
                    totalSprings++;
                if (Criteria.CanMembersDisplace(SupportDOFs.DX) && m.IsReleased(1, GlobalDOF.DX))
                    totalSprings++;
                if (Criteria.CanMembersDisplace(SupportDOFs.DY) && m.IsReleased(0, GlobalDOF.DY))
                    totalSprings++;
                if (Criteria.CanMembersDisplace(SupportDOFs.DY) && m.IsReleased(1, GlobalDOF.DY))
                    totalSprings++;
                if (Criteria.CanMembersDisplace(SupportDOFs.DZ) && m.IsReleased(0, GlobalDOF.DZ))
                    totalSprings++;
                if (Criteria.CanMembersDisplace(SupportDOFs.DZ) && m.IsReleased(1, GlobalDOF.DZ))
                    totalSprings++;
            }

            int numdof = 0;
            int supported = dx.Count + dy.Count + dz.Count + rx.Count + ry.Count + rz.Count;
            // The estimate is units times DOFs per unit, plus the restraint entries, minus the
            // DOFs of the model nodes, with frames also subtracting releases. For a plane frame of
            // 3 unmeshed members, 4 nodes and 4 restraint entries with no releases, numdof = 9 + 4
            // - 12 - 0 = 1, so no mechanism is reported. Mesh data nodes are not subtracted.
            switch (Criteria.StructureType)
            {
                case StructureType.PlaneTruss:
                    numdof = numMeshMembs + supported - 2 * Model.Nodes.Count();
                    break;
                case StructureType.PlaneFrame:
                    numdof = 3 * numMeshMembs + supported - 3 * Model.Nodes.Count() - totalSprings;
                    break;
                case StructureType.SpaceTruss:
                    numdof = numMeshMembs + supported - 3 * Model.Nodes.Count();
                    break;
                case StructureType.SpaceFrame:
                    numdof = 6 * numMeshMembs + supported - 6 * Model.Nodes.Count() - totalSprings;
                    break;
                default:
                    Debugging.AssertCondition(false, "Bad structure type:");
                    break;
            }

            // The mechanism message appears only when no rigid-body problem was found, the
            // estimate is negative, and there are no plates (mesh plates included) and no cables,
            // since the count leaves those out.
            if (!bProblem && numdof < 0 && numPlates == 0 && numCables == 0)
            {
                string buffer = string.Format("The model is internally unstable: a mechanism exists.", new object[] { });
                REPORT_TYPE(out problemMessage, PROBLEM, buffer);
                buffer = string.Format("1) You may have too many member end-releases, you might start with none and add them gradually.", new object[] { });
                REPORT_TYPE(out problemMessage, SOLUTION, buffer);
                buffer = string.Format("2) Not enough support? For example, could a column rotate about it's own axis?", new object[] { });
                REPORT_THIS(problemMessage, buffer);
                buffer = string.Format("3) No stability exists in rigid diaphragms or areas, insure your model is stable without these items.", new object[] { });
                REPORT_THIS(problemMessage, buffer);
                buffer = string.Format("4) There could be nodes that appear to connect to members or plates, but really are not connected.", new object[] { });
                REPORT_THIS(problemMessage, buffer);
                buffer = string.Format("   While we normally protect & check for this, it is possible to import or create the condition.", new object[] { });
                REPORT_THIS(problemMessage, buffer);
                buffer = string.Format(" ", new object[] { });
                REPORT_THIS(problemMessage, buffer);
            }

            return true;
        }

        private bool minorMemberChecks()
        {
            // Runs serially over member mesh information, keeping only entries that mark a plate
            // crossing, grouped by member ID.
            mProgress.ReportProgress("Minor Member Checks", 0.3);
            var memberCrossPlates = new List<Tuple<Member, Plate>>();
            var memberCrossParallelPlates = new List<Tuple<Member, Plate>>();
            var meshInfo = Model.MemberMeshResults.Information.Where(i => i.PlateCrossing).GroupBy(i => i.MemberID);

            //each member and plate
            //we ignore member concurrency because we're trying to figure out problem locations on a single member in this check
            foreach (var group in meshInfo)
            {
                CheckCancel();
                var mem = Model.Members.FirstOrDefault(m => m.ID == group.Key);
                if (null != mem)
                {
                    // Tracks the plates already handled for this member, so several crossing
                    // entries between the same member and plate give one finding.
                    var platesToIgnore = new HashSet<int>();
                    foreach (var item in group)
                        {
                            var plate = Model.Plates.FirstOrDefault(pl => pl.ID == item.CrossingObjectID);
                            if (null != plate && platesToIgnore.Add(plate.ID))
                            {
                                // A non-null intersection point is treated as an out-of-plane
                                // crossing and also queues a plate split at that point. A null
                                // result is treated as a parallel crossing, which is reported
                                // without queuing a split.
                                var pt = OutOfPlaneCrossing(mem, plate);
                                if (null != pt) //they cross out of plane
                                {
                                    memberCrossPlates.Add(Tuple.Create(mem, plate));
                                    AddPlateModification(plate, pt);
                                }
                                else //they cross parallel
                                {
                                    memberCrossParallelPlates.Add(Tuple.Create(mem, plate));
                                }
                            }
                        }
                }
            }

            if (memberCrossPlates.Any())
            {
                checkMessage buffer;
                // The group's first line is the short heading text. Each member and plate pair
                // follows as its own line.
                REPORT_TYPE(out buffer, WARNING, "Plate Crossing");
                REPORT_THIS(buffer, "The following members and plates intersect (this may not be a problem).");
                REPORT_THIS(buffer, "Consider placing a node at the intersection and splitting the plate.");
                REPORT_THIS(buffer, "You can also choose to 'Fix Model' from the Structure Ribbon, which may do this automatically for you.");
                foreach(var pair in memberCrossPlates)
                    REPORT_THIS(buffer, pair.Item1.Name + ", " + pair.Item2.Name);
            }
            if (memberCrossParallelPlates.Any())
            {
                checkMessage buffer;
                REPORT_TYPE(out buffer, WARNING, "Plate Crossing");
                REPORT_THIS(buffer, "The following members and plates intersect in what appears to be a parallel crossing (this may not be a problem).");
                REPORT_THIS(buffer, "Consider placing several nodes along the member and splitting the plate at these nodes.");
                foreach(var pair in memberCrossParallelPlates)
                    REPORT_THIS(buffer, pair.Item1.Name + ", " + pair.Item2.Name);
            }

            return true;
        }

        private static IPoint3D OutOfPlaneCrossing(Member m, Plate p)
        {
            // minorMemberChecks reads a null result from here as a parallel crossing.
            return p.InfiniteIntersection(m, true);
        }
        private void AddPlateModification(Plate p, IPoint3D pt)
        {
            // Queues a split request. fixAnyProblems later drops it if the same plate is also
            // queued for deletion.
            plateModification plateMod;
            plateMod.existingPlate = p;
            plateMod.crossingPoint = pt;
            m_plateModifications.Add(plateMod);
        }

        private bool criticalMemberChecks()
        {
            // ingrain flying member/bad section property check below
            bool removeFlyingMembers = true;
            // queue up for deletion or something
            BlockingCollection<System.Tuple<string, string>> errors = new BlockingCollection<System.Tuple<string, string>>();
            BlockingCollection<Member> flyingMembers = new BlockingCollection<Member>();
            bool bReportedFlyingMembers = false;
            // removeMembersWithBadProperties is false, so members with zero section properties are
            // reported but not queued. removeFlyingMembers above is true, so flying members are
            // queued.
            bool removeMembersWithBadProperties = false;
            int bReportedBadPropertyMembers = 0;
            BlockingCollection<string> sectionErrors = new BlockingCollection<string>();
            BlockingCollection<string> unstableEndReleases = new BlockingCollection<string>();
            BlockingCollection<string> unconnected = new BlockingCollection<string>();
            // Plane structures need only a free Z rotation to qualify. Space structures qualify
            // with a free rotation about any axis.
            Func<Node, bool> isBadNode = n => mCriteria.IsPlaneStructure ? badPlaneNode(n) : badNode(n);

            var parallelOption = GetParallelOptions();
            mProgress.ReportProgress("Critical Member Checks", 0.35);
            Parallel.ForEach(Model.Members, parallelOption, (pM) =>
            {
                CheckCancel();
                // IsValid returns null for a valid member; otherwise its message is listed with
                // the member's name.
                string message = pM.IsValid();
                if (message != null)
                {
                    errors.Add(new Tuple<string, string>(pM.Name, message));
                }

                if (!IXRARIX.FEA.Model.Member.IsStable(pM.Releases))
                {
                    unstableEndReleases.Add(pM.Name);
                }

                var meshResults = Model.MemberMeshResults.Results(pM.ID);

                // check if we do not have a flying member at hand...
                Node pN1 = pM.Node1;
                Node pN2 = pM.Node2;
                if (pN1 != null && pN2 != null)
                {
                    // A flying member has at least one end with a free support, and each end node
                    // carries only this member. It is queued once and listed if it has no mesh
                    // stations and either both ends are free or the supported end is free to
                    // rotate according to isBadNode. For example, a lone member pinned at one end
                    // with rotations free and free at the other end is queued, while one fully
                    // fixed at its supported end is kept.
                    if (pN1.Support.IsFree || pN2.Support.IsFree)
                    {
                        if (Model.ElementsAt(pN1) == 1 && Model.ElementsAt((pN2)) == 1)
                        {
                            // we have a flying member, won't be legal unless someone braces it along it's length...we don't know
                            // how to check that, but we know if one end is braced against translations the other end violates the code.

                            // check that either end is supported for DX/DY/DZ I can't think of a good way to check if its laterally supported still
                            bool anyFaultyNodes = pN1.Support.IsFree && pN2.Support.IsFree;
                            bool canBeResolvedByMeshing = meshResults.Count() > 0;
                            bool anyNodeSufficientlySupported = false;

                            if (!anyFaultyNodes)
                            {
                                if (pN1.Support.IsFree)
                                    anyNodeSufficientlySupported = isBadNode(pN2);
                                else
                                    anyNodeSufficientlySupported = isBadNode(pN1);
                            }

                            if ((anyFaultyNodes || anyNodeSufficientlySupported) && !canBeResolvedByMeshing)
                            {
                                if (removeFlyingMembers && !m_delMembers.Contains(pM))
                                {
                                    m_delMembers.Add(pM);
                                }
                                bReportedFlyingMembers = true;
                                unconnected.Add(pM.Name);
                            }
                        }
                    }
                }

                // check if we are missing a property that will have us pulling I or area from other members that can result
                // in damned odd errors
                var area = pM.Section.Area;
                var J = 0.0;
                if (pM.Section.J.HasValue)
                    J = pM.Section.J.Value;
                var Iy = pM.Section.Iy;
                var Iz = pM.Section.Iz;
                // Zero area, torsion constant, Iy or Iz is flagged only for directions in which
                // members may move. A missing J defaults to 0 above, so it is flagged whenever RX
                // is active.
                if ((Criteria.CanMembersDisplace(SupportDOFs.DX) && DoubleUtility.IsZero(area)) ||
                    (Criteria.CanMembersDisplace(SupportDOFs.RX) && DoubleUtility.IsZero(J)) ||
                    (Criteria.CanMembersDisplace(SupportDOFs.RY) && DoubleUtility.IsZero(Iy)) ||
                    (Criteria.CanMembersDisplace(SupportDOFs.RZ) && DoubleUtility.IsZero(Iz)))
                {
                    if (removeMembersWithBadProperties && !m_delMembers.Contains(pM))
                        m_delMembers.Add(pM);
                    Interlocked.Increment(ref bReportedBadPropertyMembers);
                    sectionErrors.Add(pM.Name);
                }
            });

            if (errors.Count > 0)
            {
                checkMessage memberMessage;
                REPORT_TYPE(out memberMessage, PROBLEM, "These members are invalid:");
                foreach (var tup in errors)
                {
                    REPORT_THIS(memberMessage, tup.Item1 + " => " + tup.Item2);
                }
            }
            if (sectionErrors.Count > 0)
            {
                checkMessage memberMessage;
                REPORT_TYPE(out memberMessage, PROBLEM, "These members have an invalid section:");
                foreach (string msg in sectionErrors)
                {
                    REPORT_THIS(memberMessage, msg);
                }
            }
            if (unstableEndReleases.Count > 0)
            {
                checkMessage memberMessage;
                REPORT_TYPE(out memberMessage, PROBLEM, "These members have unstable end releases:");
                foreach (var msg in unstableEndReleases)
                {
                    REPORT_THIS(memberMessage, msg);
                }
            }

            if (unconnected.Count > 0)
            {
                checkMessage memberMessage;
                REPORT_TYPE(out memberMessage, PROBLEM, "These members are not connected and are not supported:");                
                foreach (var msg in unconnected)
                {
                    REPORT_THIS(memberMessage, msg);
                }
            }

			if (bReportedFlyingMembers || bReportedBadPropertyMembers > 0) // anything?
            {
                checkMessage memberMessage;
                if (!removeFlyingMembers && bReportedFlyingMembers)
                {
                    REPORT_TYPE(out memberMessage, SOLUTION, "You will need to remove these members, or provide sufficient external support for them.");
                    REPORT_THIS(memberMessage, " ");
                }
                else if (bReportedFlyingMembers)
                {
                    REPORT_TYPE(out memberMessage, SOLUTION, "These members & stray nodes can be automatically removed.");
                    REPORT_THIS(memberMessage, " ");
                }

                if (!removeFlyingMembers && bReportedBadPropertyMembers > 0)
                {
                    REPORT_TYPE(out memberMessage, SOLUTION, "You will need to remove these members, or fix their cross section properties.");
                    REPORT_THIS(memberMessage, " ");
                }
                else if (bReportedBadPropertyMembers > 0 && removeFlyingMembers)
                {
                    REPORT_TYPE(out memberMessage, SOLUTION, "These members & stray nodes can be automatically removed.");
                    REPORT_THIS(memberMessage, " ");
                }
            }

            // check to see if end zone lengths will leave an ANALYSIS MODEL member with negative length in the analysis model
            string memberString = "";
            foreach (var item in Model.Members)
            {
                if (item.HasEndZone == true)
                {
                    double totCheck = 0.0;
                    // The widths of the ends that have a zone are summed. A sum equal to or
                    // greater than the length is reported.
                    if (item.EndZone1 != EndZoneType.None)
                        totCheck += item.EndZoneWidth1;
                    if (item.EndZone2 != EndZoneType.None)
                        totCheck += item.EndZoneWidth2;
                    // Example: a member 3.0 long with end zones of 1.6 and 1.5 sums to 3.1, which
                    // is not less than 3.0, so it is listed. An end whose zone type is None adds
                    // nothing, even if it has a width.
                    if (totCheck >= item.Length)
                    {
                        if (memberString.Length > 0)
                            memberString = memberString + ", ";
                        memberString = memberString + item.Name;
                    }
                }
            }
            if (memberString.Length > 0)
            {
                checkMessage memberMessage;
                REPORT_TYPE(out memberMessage, PROBLEM, "The following members have end zones that are longer than the member.");
                // Two spaces are prefixed to the name list, on top of the three-space indent added
                // when the group is flattened.
                memberString = "  " + memberString;
                REPORT_THIS(memberMessage, memberString);
                REPORT_THIS(memberMessage, "You will need to reduce the endzone lengths for these members for the analysis to proceed.");
            }

            // SEE IF MEMBERS OVERLAY EACH OTHER!
            mProgress.ReportProgress("Critical Member Checks", 0.4);
            // Members are sorted by their minimum X and passed to IterateParallel with the nodal
            // tolerance. Each pair it yields is tested with IsOverlapping, and pairs that do not
            // overlap become null and are filtered out.
            var xSorted = Model.Members.SortByMinimum(Cartesian.X);
            var overlaps = xSorted.IterateParallel(Cartesian.X, Criteria.NodalTolerance, (member, member2) =>
            {
                if (!member.IsOverlapping(member2, Criteria.NodalTolerance))
                    return null;
                return new Tuple<Member, Member>(member, member2);
            }, mCancel, MaxDegreeOfParallelism()).Where(msg => msg != null).ToList();
            if(overlaps.Count > 0)
            {
                checkMessage memberMessage;
                REPORT_TYPE(out memberMessage, PROBLEM, "Overlapping Members");

                foreach (var item in overlaps)
                {
                    REPORT_THIS(memberMessage, item.Item1.Name + " & " + item.Item2.Name);
                    // Only the first member of each overlapping pair is queued, so the second one
                    // remains. A member that appears in several pairs can be queued several times;
                    // QueuedElementsAt removes such repeats with Distinct.
                    m_delMembers.Add(item.Item1);
                }

                checkMessage nextMessage;
                REPORT_TYPE(out nextMessage, SOLUTION, "Delete any overlapping or overlapped members.");
                REPORT_THIS(nextMessage, "You may need to move loads or recreate loads after removing members.");
            }

            // see if a member has an invalid section - isn't constructed properly?
            int bMemberProblem = 0;
            mProgress.ReportProgress("Critical Member Checks", 0.45);
            // Rigid links are skipped. Each bad material or section value gets its own PROBLEM
            // group, and a single solution group follows if any was found.
            Parallel.ForEach(Model.Members, parallelOption, (pM) =>
            {
                if (!pM.IsARigidLink)
                {
                    checkMessage memberMessage;
                    if (pM.Material.E <= 0.0 || pM.Material.Nu <= 0.0)
                    {
                        string buffer = string.Format("Member '{0}' has invalid material properties.", pM.Name);
                        REPORT_TYPE(out memberMessage, PROBLEM, buffer);
                        Interlocked.Increment(ref bMemberProblem);
                    }

                    var area = pM.Section.Area;
                    var J = 0.0;
                    if (pM.Section.J.HasValue)
                        J = pM.Section.J.Value;
                    var Iy = pM.Section.Iy;
                    var Iz = pM.Section.Iz;

                    if (Criteria.CanMembersDisplace(SupportDOFs.DX) && area <= 0.0)
                    {
                        string buffer = string.Format("Member '{0}' has an invalid area.", pM.Name);
                        REPORT_TYPE(out memberMessage, PROBLEM, buffer);
                        Interlocked.Increment(ref bMemberProblem);
                    }
                    if (Criteria.CanMembersDisplace(SupportDOFs.RX))
                    {
                        // Torsion is checked only when members may rotate about X, and an absent J
                        // counts as invalid here, just like a value of zero or less.
                        if (!pM.Section.J.HasValue || J <= 0.0)
                        {
                            string buffer = string.Format("Member '{0}' has an invalid torsional inertia.", pM.Name);
                            REPORT_TYPE(out memberMessage, PROBLEM, buffer);
                            Interlocked.Increment(ref bMemberProblem);
                        }
                    }
                    if (Criteria.CanMembersDisplace(SupportDOFs.RY) && Iy <= 0.0)
                    {
                        string buffer = string.Format("Member '{0}' has an invalid Y inertia.", pM.Name);
                        REPORT_TYPE(out memberMessage, PROBLEM, buffer);
                        Interlocked.Increment(ref bMemberProblem);
                    }
                    if (Criteria.CanMembersDisplace(SupportDOFs.RZ) && Iz <= 0.0)
                    {
                        string buffer = string.Format("Member '{0}' has an invalid Z inertia.", pM.Name);
                        REPORT_TYPE(out memberMessage, PROBLEM, buffer);
                        Interlocked.Increment(ref bMemberProblem);
                    }
                }
            });

            if (bMemberProblem > 0)
            {
                string buffer = string.Format("Edit the member shape to select a different one.  You may need to fix the shape database.", new object[] { });
                checkMessage theMessage;
                REPORT_TYPE(out theMessage, SOLUTION, buffer);
                buffer = string.Format(" ", new object[] { });
                REPORT_THIS(theMessage, buffer);
            }

            return true;
        }

        private bool minorPlateChecks()
        {
            mProgress.ReportProgress("Minor Plate Checks", 0.3);
            // Plates and nodes are both sorted by minimum X and passed to IterateParallel with the
            // nodal tolerance, which yields the plate and node pairs to test.
            Cartesian primaryDirection = Cartesian.X;
            var sortedPlates = Model.Plates.SortByMinimum(primaryDirection);
            var sortedNodes = Model.Nodes.SortByMinimum(primaryDirection);

            var results = sortedPlates.IterateParallel(sortedNodes, primaryDirection, Criteria.NodalTolerance, (plate, node) =>
            {
                // A node the plate does not reference gives a warning if it lies on a plate side.
                // If it lies inside the plate, it gives a warning plus a split request at the
                // node. Sides are tested first, so a node on an edge never gets a split request.
                if(!plate.ReferencedNodes.Contains(node))
                {
                    foreach (var side in plate.Sides)
                    {
                        if (side.IsOnSegment(node))
                        {
                            return new Tuple<string, plateModification?>("Node '" + node.Name + "' lies on the edge of plate '" + plate.Name + "'.", null);
                        }
                    }
                    if (plate.IsPointContained(node))
                    {
                        plateModification plateMod;
                        plateMod.existingPlate = plate;
                        plateMod.crossingPoint = node;

                        return new Tuple<string, plateModification?>("Node '" + node.Name + "' lies on the surface of plate '" + plate.Name + "'. You should consider splitting the plate at this location if you want a connection. You can also choose to 'Fix Model Problems' which may do this automatically for you.", plateMod);
                    }
                }
                return null;
            }, mCancel, MaxDegreeOfParallelism()).Where(result => result != null).ToList();

            if(results.Count > 0)
            {
                checkMessage nextMessage;
                // Each finding becomes its own WARNING group. The split requests are queued here,
                // on the calling thread, in result order.
                foreach(var item in results)
                {
                    REPORT_TYPE(out nextMessage, WARNING, item.Item1);
                    if(item.Item2.HasValue)
                        m_plateModifications.Add(item.Item2.Value);
                }

                REPORT_TYPE(out nextMessage, SOLUTION, "You should split or create new plate elements to connect these nodes.");
                REPORT_THIS(nextMessage, " ");
            }

            return true;
        }

        private bool criticalPlateChecks()
        {
            mProgress.ReportProgress("Critical Plate Checks", 0.0);
            int inValidCount = 0;
            BlockingCollection<string> badPlates = new BlockingCollection<string>();
            // Invalid plates are listed and queued for deletion. A valid plate that is not a
            // MeshedPlate is also queued, with no message, when none of its nodes is supported or
            // shared with another element.
            Parallel.ForEach(Model.AllPlates, GetParallelOptions(), (plate) =>
            {
                CheckCancel();
                string message = (plate != null) ? plate.IsValid() : null;
                if (message != null)
                {
                    badPlates.Add(string.Concat(plate.Name, ": ", message));
                    Interlocked.Increment(ref inValidCount);
                    m_delPlates.Add(plate);
                }
                else if (!(plate is MeshedPlate) && !plate.ReferencedNodes.Any(pN => pN.Support.IsSupported || Model.ElementsAt(pN) > 1))
                {
                    m_delPlates.Add(plate);
                }
            });
            if (inValidCount > 0)
            {
                checkMessage buffer;
                REPORT_TYPE(out buffer, PROBLEM, "The following plates are not valid:");
                string theString = string.Join("\n ", badPlates);
                theString = "  " + theString;
                // The names of all invalid plates are joined with a newline and space into one
                // line, which is prefixed with two spaces.
                REPORT_THIS(buffer, theString);
                REPORT_THIS(buffer, "You should delete these plates.");
            }

            //see if plates overlap or overlay each other
            mProgress.ReportProgress("Critical Plate Checks", 0.5);
            Cartesian primaryDirection = Cartesian.X;
            // The overlap test leaves out plates already queued for deletion and walks the rest
            // serially. All overlapping pairs are reported together on one comma-separated line.
            var sortedPlates = Model.Plates.Where(p => !m_delPlates.Contains(p)).SortByMinimum(primaryDirection);
            var overlaps = sortedPlates.IterateSerial(primaryDirection, Criteria.NodalTolerance, (plate, plate2) =>
            {
                if (!plate.Overlaps(plate2))
                    return null;
                return plate.Name + " & " + plate2.Name;
            }, mCancel).Where(msg => msg != null).ToList();
            
            if (overlaps.Count > 0)
            {
                string buffer = string.Join(", ", overlaps);
                checkMessage message;
                REPORT_TYPE(out message, PROBLEM, "The following plates intersect each other:");
                buffer = "  " + buffer;
                REPORT_THIS(message, buffer);
                REPORT_THIS(message, "You should move one of the two plates.");

            }

            mProgress.ReportProgress("Critical Plate Checks", 1.0);
            return true;
        }

        private bool minorLoadChecks()
        {
            // The three flags select the solution groups added after the loop, while each finding
            // inside the loop is reported on its own.
            bool bOneWayMemberLoadProblem = false;
            bool bOneWayMemberProblem = false;
            bool areaLoadSpanProblem = false;
            mProgress.ReportProgress("Minor Load Checks", 0.7);
            foreach (var loadCase in LoadManager.ServiceCases)
            {
                CheckCancel();
                string buffer = "";
                checkMessage message = null;
                for (int i = 0; i < loadCase.MemberLoads.Count; ++i)
                {
                    CheckCancel();
                    MemberLoad load = loadCase.MemberLoads[i];
                    if (load != null)
                    {
                        // A member load on a member whose Action is not Normal is a problem. The
                        // first such load starts a PROBLEM group, and later ones are appended with
                        // REPORT_THIS to the group currently held in message.
                        if (load.Member.Action != OneWayAction.Normal)
                        {
                            buffer = string.Format("The load case '{0}' has member loads on one-way member '{1}'.", loadCase.Name, load.Member.Name);
                            if (bOneWayMemberLoadProblem || bOneWayMemberProblem)
                                REPORT_THIS(message, buffer);
                            else
                                REPORT_TYPE(out message, PROBLEM, buffer);
                            bOneWayMemberProblem = true;
                        }

                        bool deleteLoad = false;
                        // Uniform and linear loads whose start and end offsets are equal are
                        // queued for removal and reported, and are then left out of the overlap
                        // test.
                        if (MemberLoadType.Uniform == load.LoadType || MemberLoadType.Linear == load.LoadType)
                        {
                            if (DoubleUtility.IsZero(load.EndOffset - load.StartOffset))
                            {
                                memberLoadRemoval memloadRemoval;
                                memloadRemoval.serviceCase = loadCase;
                                memloadRemoval.load = load;
                                m_memberLoadRemoval.Add(memloadRemoval);

                                buffer = string.Format("The load case '{0}' has a zero-length member load on member '{1}'.", loadCase.Name, load.Member.Name);
                                REPORT_TYPE(out message, PROBLEM, buffer);
                                deleteLoad = true;
                            }
                        }

                        if (!deleteLoad)
                        {
                            // Each load is compared with every earlier load of the same case, so
                            // each pair is tested once, and each invalid overlap gives its own
                            // warning.
                            for (int j = i - 1; j >= 0; --j)
                            {
                                MemberLoad loadToCompare = loadCase.MemberLoads[j];
                                if (load.HasInvalidOverlap(loadToCompare))
                                {
                                    buffer = string.Format("The load case '{0}' has overlapping distributed loads on member '{1}'.", loadCase.Name, load.Member.Name);
                                    REPORT_TYPE(out message, WARNING, buffer);
                                }
                            }
                        }
                    }
                }
            }

            if (bOneWayMemberLoadProblem)
            {   
                string buffer = string.Format("Use the Edit | Find tool and the Project Manager's Modify tab to find member loads that are ill-defined.", new object[] { });

                checkMessage theMessage;
                REPORT_TYPE(out theMessage, SOLUTION, buffer);
            }
            if (bOneWayMemberProblem)
            {                
                string buffer = string.Format("Remove member loads from one-way members, or change the members into a two-way members.", new object[] { });

                checkMessage theMessage;
                REPORT_TYPE(out theMessage, SOLUTION, buffer);
                buffer = string.Format(" ", new object[] { });
                REPORT_THIS(theMessage, buffer);
            }
            if (areaLoadSpanProblem)
            {
                string buffer = string.Format("Remove or change the area loads so their span directions are in the plane of the area", new object[] { });
                checkMessage theMessage;
                REPORT_TYPE(out theMessage, SOLUTION, buffer);
                buffer = string.Format("or increase the node tolerance in the project criteria.", new object[] { });
                REPORT_TYPE(out theMessage, SOLUTION, buffer);
            }
            mProgress.ReportProgress("Minor Load Checks", 0.8);
            // A response case needs a spectrum with at least two curve points and a mode shape
            // case with at least two modes. A missing spectrum or a missing mode shape case counts
            // as failing.
            foreach (ResponseCase responseCase in LoadManager.ResponseCases)
            {
                CheckCancel();
                // see if any response cases don't have spectra
                // and the spectra attached to the response cases don't have enough (2) curve points
                if(responseCase.Spectrum == null || responseCase.Spectrum.CurvePoints < 2)
                {
                    string buffer = string.Format("The response spectrum for '{0}'. has less than 2 data points.", (responseCase.Name));
                    checkMessage theMessage;
                    REPORT_TYPE(out theMessage, PROBLEM, buffer);
                    buffer = string.Format("Select a different response spectrum, or correct this one to include more data.", new object[] { });
                    REPORT_TYPE(out theMessage, SOLUTION, buffer);
                    buffer = string.Format(" ", new object[] { });
                    REPORT_THIS(theMessage, buffer);
                }

                if(responseCase.ModeShapeCase == null || responseCase.ModeShapeCase.Modes < 2)
                {
                    // is to run yet mode shapes are not being calculated
                    string buffer = string.Format("Response spectra analysis is to be done yet less than 2 mode shapes are to be calculated.", new object[] { });
                    checkMessage theMessage;
                    REPORT_TYPE(out theMessage, PROBLEM, buffer);
                    buffer = string.Format("Select at least 2 mode shapes to be solved for in the analysis options dialog.", new object[] { });
                    REPORT_TYPE(out theMessage, SOLUTION, buffer);
                    buffer = string.Format(" ", new object[] { });
                    REPORT_THIS(theMessage, buffer);
                }
            }

            // see if any combinations are worthless
            List<FactoredCombination> combCases = new List<FactoredCombination>();
            var emptyCombo = false;
            mProgress.ReportProgress("Minor Load Checks", 0.85);
            for (int i = 0; i < LoadManager.FactoredCombinations.Count(); i++)
            {
                CheckCancel();
                FactoredCombination thisComb = LoadManager.FactoredCombinations.ElementAt(i);
                // combCases keeps every combination in order for the duplicate test below, empty
                // ones included; that test then ignores them.
                combCases.Add(thisComb);

                // Only empty combinations that are included in analysis count, and one problem
                // group covers all of them.
                if (thisComb.CasesAndFactors.Count() < 1)
                {
                    if (thisComb.IncludeInAnalysis)
                    {
                        emptyCombo = true;
                    }
                }
            }

            if (emptyCombo)
            {
                string buffer = string.Format("Load combinations exist that are effectively empty.", new object[] { });
                checkMessage theMessage;
                REPORT_TYPE(out theMessage, PROBLEM, buffer);
                buffer = string.Format("Update or remove the load combinations that will have no results or exclude them from analysis.", new object[] { });
                REPORT_TYPE(out theMessage, SOLUTION, buffer);
                buffer = string.Format(" ", new object[] { });
                REPORT_THIS(theMessage, buffer);
            }

            // we can't do moving loads on load cases unless the model is linear
            if (Model.HaveOneWayElements && LoadManager.MovingLoadCases.Count() > 0)
            {                
                // Any one-way element together with any moving load case gives a problem.
                string buffer = string.Format("Moving load analysis does not work with a nonlinear model.", new object[] { });

                checkMessage theMessage;
                REPORT_TYPE(out theMessage, PROBLEM, buffer);
                buffer = string.Format("Remove the nonlinear features from the model or exclude the moving load cases from analysis.", new object[] { });
                REPORT_TYPE(out theMessage, SOLUTION, buffer);
                buffer = string.Format(" ", new object[] { });
                REPORT_THIS(theMessage, buffer);
            }
            mProgress.ReportProgress("Minor Load Checks", 0.9);

            // look for combinations that duplicate each other
            for (int i = 0; i < combCases.Count(); i++)
            {
                CheckCancel();
                FactoredCombination thisCase1 = combCases[i];
                string thisComb1 = thisCase1.EffectiveEquation;

                for (int j = i + 1; j < combCases.Count(); j++)
                {
                    FactoredCombination thisCase2 = combCases[j];
                    string thisComb2 = thisCase2.EffectiveEquation;

                    // Two combinations match when they are non-empty and share the effective
                    // equation text, the combination type and the code name. Because of the break
                    // after the first match, three identical combinations A, B and C give warnings
                    // for A and B and for B and C, but not for A and C.
                    if (thisCase1.CasesAndFactors.Count() > 0 && thisComb1 == thisComb2 && thisCase1.CombinationType == thisCase2.CombinationType && thisCase1.CodeName == thisCase2.CodeName)
                    {                        
                        string buffer = string.Format("Load combinations '{0}' and '{1}' appear to be the same.  One should be removed.", combCases[i].Name, combCases[j].Name);
                        checkMessage theMessage;
                        REPORT_TYPE(out theMessage, WARNING, buffer);
                        buffer = string.Format(" ", new object[] { });
                        REPORT_THIS(theMessage, buffer);
                        break;
                    }
                }
            }

            return true;
        }

        private bool criticalLoadChecks()
        {
            // see if any mass cases are empty, or are all 0.
            foreach (var msCase in mLoadManager.ModeShapeCases)
            {
                // CheckMassCase returns null for an acceptable mode shape case, and otherwise the
                // text to report as a problem.
                string message = mLoadManager.CheckMassCase(msCase);
                if (message != null)
                {
                    checkMessage theMessage;
                    REPORT_TYPE(out theMessage, PROBLEM, message);
                }
            }

            return true;
        }

        private bool minorAreaChecks()
        {
            // Vertices used by no area are listed in one warning. StrayVertices below also feeds
            // the count returned by CheckModel.
            var strayVertices = StrayVertices(Model).ToArray();
            if (strayVertices.Length != 0)
            {
                checkMessage message;
                REPORT_TYPE(out message, WARNING, "The following vertices are not connected to anything and can be removed:");
                REPORT_THIS(message, string.Join(", ", strayVertices.Select(s => s.Name)));
            }
            return true;
        }

        public static IEnumerable<Vertex> StrayVertices(IReadonlyModel model)
        {
            // A vertex is stray when no area reports using it. The query is lazy, so it is
            // evaluated again each time it is enumerated.
            return model.Vertices.Where(v => !model.Areas.Any(a => a.UsesVertex(v)));
        }

        private bool criticalAreaChecks()
        {
            mProgress.ReportProgress("Critical Area Checks", 0.95);
            // look for areas with invalid boundaries
            foreach (Area area in Model.Areas) // no parallel here
            {
                // IsValid returns null for a valid area, and each invalid area gets its own
                // problem group. This loop stays serial.
                string message = area.IsValid();
                if (message != null)
                {                    
                    checkMessage theMessage;
                    REPORT_TYPE(out theMessage, PROBLEM, "Area " + area.Name + " is invalid: " + message);
                }
            }

            if (Model.Mesh != null)
            {
                bool areasBad = false;
                string badAreaList = "";
                foreach (Area area in Model.Areas)
                {
                    // check if areas have meshed plates with area being more than some % different
                    double totPArea = 0.0;
                    // Sums the areas of the mesh plates tagged with this area's ID and compares
                    // the sum with the net area as a percentage. For a net area of 100 and plates
                    // summing to 98.5 the difference is 1.5%, above the 1% limit, so the area is
                    // named if it auto-meshes.
                    foreach (var plate in Model.Mesh.DataPlates)
                    {
                        if (plate.AreaID == area.ID)
                        {
                            totPArea += plate.Area;
                        }
                    }
                    double ratDiff = Math.Abs(totPArea - area.NetArea) / area.NetArea * 100.0;
                    if (area != null && area.AutoMeshPlates && ratDiff > 1d)
                    {
                        areasBad = true;
                        if (badAreaList.Length > 0) badAreaList += ", ";
                        badAreaList += area.Name;
                        // The loop stops at the first bad area, so the message names at most one
                        // area.
                        break;  // don;t report too many
                    }
                }
                // area has LOT of false positive erorrs, better messages below
                if (areasBad)
                {
                    string thestr = string.Format("Areas:  {0} have meshed elements whose area is more than ", badAreaList);
                    checkMessage theMessage;
                    REPORT_TYPE(out theMessage, WARNING, thestr);
                    REPORT_THIS(theMessage, "1% different than the area's area itself.");
                    REPORT_THIS(theMessage, "This means your automeshed model does not match the actual structure and should be fixed.");
                    thestr = string.Format("Use the project manager to increase 'Auto. Mesh Count' or try triangular elements or move", new object[] { } );
                    REPORT_TYPE(out theMessage, SOLUTION, thestr);
                    REPORT_THIS(theMessage, "holes which could be close to other holes or boundaries.");
                }
            }
            return true;
        }

        private bool designChecks()
        {
            return true;
        }

        // Look for large displacements (> 5% of the overall dimensions of the model),
        // because big errors, like initial model or loads not in the expected units, exist in models.
        // Also checks that applied loads and reactions balance.
        private bool CheckResultsForLargeDisplacementsAndStaticsProblems(out string msg_out)
        {
            msg_out = "";
            double scaleFactor = 0.05;
            double balanceFactor = 5.0;    // % error in statics
            // The displacement limit is 5% of the largest model dimension, so a model 20 by 10 by
            // 4 gives 1.0. Statics are flagged when the percent error in an active DOF exceeds 5.
            double lengthFactor = Math.Max(Math.Max(Model.Size.X, Model.Size.Y), Model.Size.Z) * scaleFactor;
            double cur_event = 0.0;

            foreach (ResultCase rc in Results)
            {
                CheckCancel();
                // Progress advances by one over the number of result cases for each case, so it
                // reaches 1.0 after the last one.
                mProgress.ReportProgress("Checking Large Delta and Staics", (cur_event += (1.0 / Results.Count())), true);
                // Empty result cases and mode shape cases are skipped. Time-step cases are checked
                // for displacement but not for statics.
                if (rc.Results.Count() > 0 && rc.ResultCaseType != IXRARIX.FEA.ResultCaseType.ModeShape)
                {
                    double maxTrans = rc.AbsMaximumDisplacement();
                    if (maxTrans > lengthFactor)
                    {
                        msg_out = string.Format("The maximum translation for '{0}' is {1}.\r\n   This exceeds {2} times the maximum structure dimension.\r\n", rc.FullName,
                            IXRARIX.Core.Units.Unit.show(IXRARIX.Core.Units.ETUnit.LENGTH_SMALL_UNIT, maxTrans, IXRARIX.Core.Units.ETUnitFormat.NICE_UNIT, -1, IXRARIX.Core.Units.ETShowUnit.SHOW_UNIT),
                            scaleFactor);
                        return true;
                    }

                    // check statics
                    if (rc.ResultCaseType != IXRARIX.FEA.ResultCaseType.TimeStep && rc.StaticsCheck != null)
                    {
                        // The first result case and DOF that fail return at once with a single
                        // message. Indices 0 to 2 are forces named X, Y and Z. Indices 3 to 5 are
                        // moments named with dofs[j - 3], so RX reads as the X axis.
                        for (int j = 0; j < 6; j++)
                        {
                            GlobalDOF theDOF = (GlobalDOF)j;
                            if (Criteria.CanNodesDisplace(theDOF))
                            {
                                double applied = rc.StaticsCheck.Applied(theDOF);
                                double reaction = rc.StaticsCheck.Reaction(theDOF);
                                if (rc.StaticsCheck.PercentError(theDOF, out string msg) > balanceFactor)
                                {
                                    string[] dofs = { "X", "Y", "Z" };
                                    if (j >= 0 && j <= 2)
                                        msg_out = string.Format("The total applied force in {0} direction for '{1}' is {2}.\r\n    The total reaction force " +
                                            "in the {3} direction for this result case is {4}.\r\n    The imbalance exceeds {5} %.\r\n    {6} ",
                                             dofs[j], rc.FullName, IXRARIX.Core.Units.Unit.show(IXRARIX.Core.Units.ETUnit.FORCE_UNIT, applied, IXRARIX.Core.Units.ETUnitFormat.NICE_UNIT, -1, IXRARIX.Core.Units.ETShowUnit.SHOW_UNIT),
                                              dofs[j], IXRARIX.Core.Units.Unit.show(IXRARIX.Core.Units.ETUnit.FORCE_UNIT, reaction, IXRARIX.Core.Units.ETUnitFormat.NICE_UNIT, -1, IXRARIX.Core.Units.ETShowUnit.SHOW_UNIT),
                                              IXRARIX.Core.Units.Unit.show(IXRARIX.Core.Units.ETUnit.UNITLESS_UNIT, balanceFactor, IXRARIX.Core.Units.ETUnitFormat.NICE_UNIT, -1, IXRARIX.Core.Units.ETShowUnit.NO_UNIT), msg);
                                    else
                                        msg_out = string.Format("The total applied moment about origin {0} axis for '{1}' is {2}.\r\n    The total reaction moment" +
                                            " about this axis for this result case is {3}.\r\n    The relative moment error exceeds {4} %.\r\n    {5} \r\n    Relative moment errors are subjective." +
                                            " The error may or may not indicate a problem. \r\n    Please consider the absolute error as well.",
                                             dofs[j - 3], rc.FullName, IXRARIX.Core.Units.Unit.show(IXRARIX.Core.Units.ETUnit.MOMENT_UNIT, applied, IXRARIX.Core.Units.ETUnitFormat.NICE_UNIT, -1, IXRARIX.Core.Units.ETShowUnit.SHOW_UNIT),
                                              IXRARIX.Core.Units.Unit.show(IXRARIX.Core.Units.ETUnit.MOMENT_UNIT, reaction, IXRARIX.Core.Units.ETUnitFormat.NICE_UNIT, -1, IXRARIX.Core.Units.ETShowUnit.SHOW_UNIT),
                                              IXRARIX.Core.Units.Unit.show(IXRARIX.Core.Units.ETUnit.UNITLESS_UNIT, balanceFactor, IXRARIX.Core.Units.ETUnitFormat.NICE_UNIT, -1, IXRARIX.Core.Units.ETShowUnit.NO_UNIT), msg);
                                    return true;
                                }
                            }
                        }
                    }
                }
            }

            return false;
        }


        // Post results for compressive failure analysis need a P-Delta check for
        // the difference between the P-Delta result and the 1st order result.
        private bool CheckResultsForLargePDeltaChanges(double percentFactor, out string msg_out)
        {
            msg_out = "";
            // P-Delta cases are those with geometric stiffness at scale 1.0. Each one is paired
            // with the first case of the same parent that has no geometric stiffness and scale
            // 1.0; a case with no partner is skipped.
            IEnumerable<ResultCase> pDeltaCases = GetPDeltaCases();
            double cur_event = 0.0;

            foreach (ResultCase rCPDelta in pDeltaCases)
            {
                mProgress.ReportProgress("Checking Large P-Delta Changes", (cur_event += (1.0 / pDeltaCases.Count())), true);
                CheckCancel();
                ResultCase rC1 = Results.FirstOrDefault(rc => rc.Parent == rCPDelta.Parent && !rc.IncludesGeometricK && DoubleUtility.Equals(1.0, rc.Scale));
                if (rC1 != null)
                {
                    string[] dofs = { "X", "Y", "Z", "RX", "RY", "RZ" };
                    foreach (Node pN in Model.Nodes)
                    {
                        CheckCancel();
                        // First throws if a node has no result in either case, so both cases must
                        // hold a result for every model node.
                        NodeResult resC1 = rC1.NodeResults.First(r => r.NodeName == pN.Name);
                        NodeResult resCPDelta = rCPDelta.NodeResults.First(r => r.NodeName == pN.Name);
                        for (int j = 0; j < 6; j++)
                        {
                            GlobalDOF theDOF = (GlobalDOF)j;
                            if (Criteria.CanNodesDisplace(theDOF))
                            {
                                // The displacement difference at a node is divided by the larger
                                // of the two cases' largest absolute displacements in that DOF; a
                                // zero maximum gives a ratio of 0. With a maximum of 0.05 and a
                                // difference of 0.006 the ratio is 0.12, above the 0.10 that
                                // ValidateResults passes, so the case is reported.
                                double max = Math.Max(rC1.AbsMaximumDisplacement(theDOF), rCPDelta.AbsMaximumDisplacement(theDOF));
                                double deltaDisp = resC1.Displacement(theDOF) - resCPDelta.Displacement(theDOF);
                                double ratio = 0.0;
                                if (DoubleUtility.NotZero(max))
                                    ratio = Math.Abs(deltaDisp) / max;

                                if (ratio > percentFactor)
                                {
                                    if (j < 3) // a deflection..
                                    {
                                        msg_out = string.Format("The P-Delta result for '{0}' differs from the first order result by {1}" +
                                            "% in the {2} direction at node {3}.\r\n    This exceeds {4}% of the maximum nodal deflection of {5}.\r\n",
                                             rC1.Parent.Name,
                                             IXRARIX.Core.Units.Unit.show(IXRARIX.Core.Units.ETUnit.UNITLESS_UNIT, ratio * 100.0, IXRARIX.Core.Units.ETUnitFormat.NICE_UNIT, -1, IXRARIX.Core.Units.ETShowUnit.NO_UNIT),
                                             dofs[j],
                                             pN.Name,
                                             IXRARIX.Core.Units.Unit.show(IXRARIX.Core.Units.ETUnit.UNITLESS_UNIT, percentFactor * 100.0, IXRARIX.Core.Units.ETUnitFormat.NICE_UNIT, -1, IXRARIX.Core.Units.ETShowUnit.NO_UNIT),
                                             IXRARIX.Core.Units.Unit.show(IXRARIX.Core.Units.ETUnit.LENGTH_SMALL_UNIT, max, IXRARIX.Core.Units.ETUnitFormat.NICE_UNIT, -1, IXRARIX.Core.Units.ETShowUnit.SHOW_UNIT));
                                        return true;
                                    }
                                    else
                                    {
                                        // A rotation difference is reported only when the largest
                                        // rotation exceeds one degree, so large relative changes
                                        // in very small rotations are ignored.
                                        if (Math.Abs(max * 180.0 / Math.PI) > 1.0)
                                        {
                                            msg_out = string.Format("The P-Delta result for '{0}' differs from the first order result by {1}% " +
                                                "about the {2} axis at node {3}.\r\n    This exceeds {4}% of the maximum nodal rotation of {5}.\r\n",
                                                 rC1.Parent.Name,
                                                 IXRARIX.Core.Units.Unit.show(IXRARIX.Core.Units.ETUnit.UNITLESS_UNIT, ratio * 100.0, IXRARIX.Core.Units.ETUnitFormat.NICE_UNIT, -1, IXRARIX.Core.Units.ETShowUnit.NO_UNIT),
                                                 dofs[j],
                                                 pN.Name,
                                                 IXRARIX.Core.Units.Unit.show(IXRARIX.Core.Units.ETUnit.UNITLESS_UNIT, percentFactor * 100.0, IXRARIX.Core.Units.ETUnitFormat.NICE_UNIT, -1, IXRARIX.Core.Units.ETShowUnit.NO_UNIT),
                                                 IXRARIX.Core.Units.Unit.show(IXRARIX.Core.Units.ETUnit.ANGLE_UNIT, max, IXRARIX.Core.Units.ETUnitFormat.NICE_UNIT, -1, IXRARIX.Core.Units.ETShowUnit.SHOW_UNIT));
                                            return true;
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }

            return false;
        }

        private IEnumerable<ResultCase> GetPDeltaCases()
        {
            // ToList materialises the filtered cases, so the Count call made for each progress
            // step in the caller does not run the query again.
            return Results.Where(r => r != null && r.IncludesGeometricK && DoubleUtility.Equals(1.0, r.Scale)).ToList();
        }


        // The stupid little stress check, you know, one stress too big and the whole
        // thing ships out. Hardly says the thing is ready for engineering though...
        // kind of a poor check, but hey what can one do?
        private bool CheckResultsForLargeStresses(out string msg_out)
        {
            msg_out = "";
            double cur_event = 0.0;

            foreach (ResultCase resultCase in Results)
            {
                mProgress.ReportProgress("Checking For Large Stresses", (cur_event += 1.0 / Results.Count()), true);
                CheckCancel();
                if (resultCase.Results.Count() > 0 && resultCase.ResultCaseType != IXRARIX.FEA.ResultCaseType.ModeShape)
                {
                    foreach (Member theMember in Model.Members)
                    {
                        CheckCancel();
                        // Rigid links and members without a result in the case are skipped. The
                        // first member or plate over its limit ends the search with one message.
                        if (theMember != null && !theMember.IsARigidLink)
                        {
                            MemberResult theResult = resultCase.MemberResults.FirstOrDefault(r => r.MemberName == theMember.Name);
                            if (theResult != null)
                            {
                                double maxStress = theResult.MaximumStress();
                                // Concrete, steel and wood compare against their material limit.
                                // Any other material compares against the fixed value 1000.0.
                                if (HasWarningStressLimit(theMember.Material))
                                {
                                    double limitStress = WarningStressLimit(theMember.Material);
                                    if (Math.Abs(maxStress) > limitStress)
                                    {
                                        msg_out = string.Format("The maximum stress for member '{0}' is {1} in result case '{2}'.\r\n   This exceeds " +
                                            "the maximum material stress of {3}.\r\n", theMember.Name, IXRARIX.Core.Units.Unit.show(IXRARIX.Core.Units.ETUnit.STRESS_UNIT, maxStress, IXRARIX.Core.Units.ETUnitFormat.NICE_UNIT, -1, IXRARIX.Core.Units.ETShowUnit.SHOW_UNIT), resultCase.FullName,
                                             IXRARIX.Core.Units.Unit.show(IXRARIX.Core.Units.ETUnit.STRESS_UNIT, limitStress, IXRARIX.Core.Units.ETUnitFormat.NICE_UNIT, -1, IXRARIX.Core.Units.ETShowUnit.SHOW_UNIT));
                                        return true;
                                    }
                                }
                                else if (Math.Abs(maxStress) > 1000.0)
                                {
                                    msg_out = string.Format("The maximum stress for member '{0}' is {1} in result case '{2}'.\r\n   This exceeds " +
                                        "the (arbitrary!) warning level stress of {3}.\r\n", theMember.Name, IXRARIX.Core.Units.Unit.show(IXRARIX.Core.Units.ETUnit.STRESS_UNIT, maxStress, IXRARIX.Core.Units.ETUnitFormat.NICE_UNIT, -1, IXRARIX.Core.Units.ETShowUnit.SHOW_UNIT), resultCase.FullName,
                                         IXRARIX.Core.Units.Unit.show(IXRARIX.Core.Units.ETUnit.STRESS_UNIT, 1000.0, IXRARIX.Core.Units.ETUnitFormat.NICE_UNIT, -1, IXRARIX.Core.Units.ETShowUnit.SHOW_UNIT));
                                    return true;
                                }
                            }
                        }
                    }

                    foreach (Plate thePlate in Model.Plates)
                    {
                        CheckCancel();
                        if (thePlate != null)
                        {
                            // Plates use First, so every model plate must have a result in each
                            // checked case, matched by reference to the model object.
                            PlateResult theResult = resultCase.PlateResults.First(r => r.ModelObject == thePlate);
                            if (theResult != null)
                            {
                                double maxStress = theResult.ExtremeStress();
                                if (HasWarningStressLimit(thePlate.Material))
                                {
                                    double limitStress = WarningStressLimit(thePlate.Material);
                                    if (Math.Abs(maxStress) > limitStress)
                                    {
                                        msg_out = string.Format("The maximum stress for plate '{0}' is {1} in result case '{2}'.\r\n   This exceeds the maximum material stress of {3}.\r\n", thePlate.Name, IXRARIX.Core.Units.Unit.show(IXRARIX.Core.Units.ETUnit.STRESS_UNIT, maxStress, IXRARIX.Core.Units.ETUnitFormat.NICE_UNIT, -1, IXRARIX.Core.Units.ETShowUnit.SHOW_UNIT), resultCase.FullName,
                                        IXRARIX.Core.Units.Unit.show(IXRARIX.Core.Units.ETUnit.STRESS_UNIT, limitStress, IXRARIX.Core.Units.ETUnitFormat.NICE_UNIT, -1, IXRARIX.Core.Units.ETShowUnit.SHOW_UNIT));
                                        return true;
                                    }
                                }
                                else if (Math.Abs(maxStress) > 1000.0)
                                {
                                    msg_out = string.Format("The maximum stress for plate '{0}' is {1} in result case '{2}'.\r\n   This exceeds the (arbitrary!) warning level stress of {3}.\r\n", thePlate.Name, IXRARIX.Core.Units.Unit.show(IXRARIX.Core.Units.ETUnit.STRESS_UNIT, maxStress, IXRARIX.Core.Units.ETUnitFormat.NICE_UNIT, -1, IXRARIX.Core.Units.ETShowUnit.SHOW_UNIT), resultCase.FullName,
                                    IXRARIX.Core.Units.Unit.show(IXRARIX.Core.Units.ETUnit.STRESS_UNIT, 1000.0, IXRARIX.Core.Units.ETUnitFormat.NICE_UNIT, -1, IXRARIX.Core.Units.ETShowUnit.SHOW_UNIT));
                                    return true;
                                }
                            }
                        }
                    }
                }
            }

            return false;
        }

        private bool HasWarningStressLimit(IMaterial material)
        {
            // Decides which materials get a material-based limit in CheckResultsForLargeStresses.
            return material.IsConcrete() || material.IsSteel() || material.IsWood();
        }

        public double WarningStressLimit(IMaterial material)
        {
            // A material exposing IYield uses FyMin, and this is tested before any type test.
            // Concrete uses Fc, and wood uses E divided by 200. Anything else asserts and returns
            // 0.
            IYield yieldMaterial = material as IYield;
            if (yieldMaterial != null)
                return yieldMaterial.FyMin;
            else if (material.IsConcrete())
                return (material as Concrete).Fc;
            else if (material.IsWood())
                return material.E / 200.0; // some arbitrary yield strength for wood that I don't have a clue about
            Debugging.CheckCondition(false);
            return 0.0;
        }

        public ResultCheckResult ValidateResults(EventTaskProgress progress)
        {
            Debugging.AssertCondition(Model != null && Results != null && Criteria != null && LoadManager != null, "Null data in ValidateResults");
            Debugging.AssertObject(progress, "Null EventTaskProgress in ValidateResults");

            mProgress = progress;
            mProgress.Cycle = true;

            // resetMessages must run before the disclaimer group is reported, because an earlier
            // flattening may have frozen the collection.
            resetMessages();   // reset our results state

            checkMessage spotlightMessage = null;
            string buffer = "";
            bool bProblemos = false;

            buffer = string.Format("Analysis results could be inaccurate. This report might assist your validation efforts.", new object[] { });
            // The disclaimer group becomes an information group, so it and every finding appended
            // to it come out through warningMessages. Every group created here is a disclaimer or
            // information group, so the errors list returned is empty.
            REPORT_TYPE(out spotlightMessage, DISCLAIMER, buffer);
            REPORT_THIS(spotlightMessage, "The following are heuristic and may or may not indicate problems.");
            REPORT_THIS(spotlightMessage, "Please check your results carefully.");
            REPORT_THIS(spotlightMessage, "   ");

            CheckCancel();

            // check for any sign of a nan or something gone awry
            if (CheckForNansInResults(out buffer))
            {
                // Non-finite values end the checking: the other checks are skipped, and a bare
                // PROBLEM: line plus the joined text go into the disclaimer group.
                bProblemos = true;
                REPORT_THIS(spotlightMessage, PROBLEM);
                REPORT_THIS(spotlightMessage, buffer);
            }
            else
            {
                REPORT_THIS(spotlightMessage, "   ");

                // check for large displacements, and also equilibriums
                CheckCancel();
                // When a check finds something, a bare WARNING: line and its text are appended to
                // spotlightMessage. When it passes, REPORT_TYPE starts a new information group and
                // spotlightMessage moves to it, so later findings and spacer lines land in that
                // newer group.
                if (CheckResultsForLargeDisplacementsAndStaticsProblems(out buffer))
                {
                    bProblemos = true;
                    REPORT_THIS(spotlightMessage, WARNING);
                    REPORT_THIS(spotlightMessage, buffer);
                }
                else
                {
                    buffer = string.Format("Displacements appear to be within reason.", new object[] { });
                    REPORT_TYPE(out spotlightMessage, INFORMATION, buffer);
                }

                // p-delta stuff compare to first order results
                CheckCancel();
                // The P-Delta comparison runs only when such cases exist, with a threshold of 10%.
                if (GetPDeltaCases().Any())
                {
                    REPORT_THIS(spotlightMessage, "   ");
                    if (CheckResultsForLargePDeltaChanges(0.10, out buffer))
                    {
                        bProblemos = true;
                        REPORT_THIS(spotlightMessage, WARNING);
                        REPORT_THIS(spotlightMessage, buffer);
                    }
                    else
                    {
                        buffer = string.Format("P-Delta results are within {0}% of first order results.",
                            IXRARIX.Core.Units.Unit.show(IXRARIX.Core.Units.ETUnit.UNITLESS_UNIT, 0.1 * 100.0, IXRARIX.Core.Units.ETUnitFormat.NICE_UNIT, -1, IXRARIX.Core.Units.ETShowUnit.NO_UNIT));
                        REPORT_TYPE(out spotlightMessage, INFORMATION, buffer);
                    }
                }

                // large stresses, exceeding material capacities
                CheckCancel();
                REPORT_THIS(spotlightMessage, "   ");
                if (CheckResultsForLargeStresses(out buffer))
                {
                    bProblemos = true;
                    REPORT_THIS(spotlightMessage, WARNING);
                    REPORT_THIS(spotlightMessage, buffer);
                }
                else
                {
                    buffer = string.Format("Stresses are less than yield or crushing strength.", new object[] { });
                    REPORT_TYPE(out spotlightMessage, INFORMATION, buffer);
                }
            }

            REPORT_THIS(spotlightMessage, "   ");

            // now gather up our fix it list into lists of objects to delete and such
            var warnings = warningMessages();
            var errors = errorMessages();
            mProgress.LogMessage = (bProblemos ? "Check results finished with one or more warnings." : null);
            mProgress.LogMessage = $"Check results finished with {errors.Count()} errors.";
            mProgress.LogMessage = "Full result check information can be found in the Report View Tab.";
            // bProblemos is true when any of the four result checks found something.
            return new ResultCheckResult(bProblemos, errors, warnings);
        }

        private bool CheckForNansInResults(out string msg)
        {
            // Scans every result of every kind for NaN or infinity. msg stays null when none is
            // found.
            bool hasNans = mResults.Any(result =>
                result.NodeResults.Any(nr => nr.HasNanOrInfinity()) ||
                result.SpringResults.Any(sr => sr.HasNanOrInfinity()) ||
                result.MemberResults.Any(mr => mr.HasNanOrInfinity()) ||
                result.CableResults.Any(cr => cr.HasNanOrInfinity()) ||
                result.PlateResults.Any(pr => pr.HasNanOrInfinity()) ||
                result.AreaSideResults.Any(sr => sr.HasNanOrInfinity()));
            msg = null;
            if (hasNans)
            {
                List<string> lines = new List<string>();
                lines.Add("PROBLEM:");
                lines.Add("Numbers which lie outside the range of acceptable precision have been found.  Check your results very carefully.");
                lines.Add("SOLUTION:");
                lines.Add("Correct ill-defined data, check the Find Tool and Reports for bad input/settings.");
                lines.Add("Minor adjustments to the model might solve numerical instability issues.");
                lines.Add("Exiting and restarting may clear out memory-related issues.");
                // The prefix words and advice are joined into one string, so REPORT_THIS stores
                // them as a single line, which the flattening methods indent as one entry.
                msg = string.Join("\n", lines);
            }
            return hasNans;
        }

        #region model checking methods

        // true when the node is free to rotate about any axis
        static bool badNode(Node n)
        {
            return (n.IsFreeIn(SupportDOFs.RX) || n.IsFreeIn(SupportDOFs.RY) || n.IsFreeIn(SupportDOFs.RZ));
        }
        // the below routine is used if we are a planar stucture only
        static bool badPlaneNode(Node n)
        {
            return n.IsFreeIn(SupportDOFs.RZ); // node is free to rotate about Z
        }

        // number of distinct plates and members at the node that are queued for deletion
        private int QueuedElementsAt(Node n)
        {
            // Distinct counts each queued object once, even when it was queued several times, as
            // overlapping members can be. fixAnyProblems compares this sum with Model.ElementsAt.
            return m_delPlates.Distinct().Count(p => p != null && p.ReferencedNodes.Any(r => ReferenceEquals(r, n)))
                + m_delMembers.Distinct().Count(m => m != null && (ReferenceEquals(m.Node1, n) || ReferenceEquals(m.Node2, n)));
        }

        private string currentFixMessage()
        {
            // Builds a one-string summary of the queued change counts, with one line per non-empty
            // queue. The counts are raw queue sizes, repeats included.
            string totalMessage = "Changes should be made to your model: ";
            if (m_memberLoadRemoval.Count() > 0)
            {
                string buffer = string.Format("\n  {0} member loads should be removed.", m_memberLoadRemoval.Count());
                totalMessage += buffer;
            }
            if (m_nodeModifications.Count() > 0)
            {
                string buffer = string.Format("\n  {0} node supports should be changed.", m_nodeModifications.Count());
                totalMessage += buffer;
            }
            if (m_plateModifications.Count() > 0)
            {
                string buffer = string.Format("\n {0} plates should be split.", m_plateModifications.Count());
                totalMessage += buffer;
            }
            if (m_delPlates.Count() > 0)
            {
                string buffer = string.Format("\n  {0} plates should be removed.", m_delPlates.Count());
                totalMessage += buffer;
            }
            if (m_delMembers.Count() > 0)
            {
                string buffer = string.Format("\n  {0} members should be removed.", m_delMembers.Count());
                totalMessage += buffer;
            }
            if (m_delNodes.Count() > 0)
            {
                string buffer = string.Format("\n  {0} nodes should be removed.", m_delNodes.Count());
                totalMessage += buffer;
            }
            return totalMessage;
        }

        private ParallelOptions GetParallelOptions()
        {
            // Every parallel loop here uses the run's cancellation token and the same thread
            // limit.
            return new ParallelOptions() { CancellationToken = mCancel, MaxDegreeOfParallelism = MaxDegreeOfParallelism()};
        }

        /// <summary>
        /// Performance testing shows that parallelizing this type of calculation pretty much saturates pipeline bandwidth,
        /// so we don't need to use *all* the processing power we have to get the job done in a snap.
        /// Use about a third of the processors, and at least one.
        /// </summary>
        /// <returns></returns>
        private int MaxDegreeOfParallelism()
        {
            // Uses integer division: 8 processors give 2, while 1 or 2 processors give 0, which
            // Math.Max raises to 1.
            return Math.Max(1, Environment.ProcessorCount / 3);
        }
        #endregion //model checking methods
    }
}
