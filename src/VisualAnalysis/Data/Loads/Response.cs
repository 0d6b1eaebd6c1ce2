using System;
using System.IO;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using IXRARIX.Core.Utility;
using IXRARIX.Core.Interfaces;
using IXRARIX.Data;
using IXRARIX.Data.Load;
using IXRARIX.FEA;
using IXRARIX.FEA.Load;

namespace IXRARIX.VisualAnalysis.Data.Loads
{
    #region Mode Shapes

    /// <summary>
    /// This class allows for storing a mode shape load case - all modes!?
    /// </summary>
    public class ModeShapeCase : BaseData, IResultParent, IID
    {
        #region Member Variables
        private int mModes;
        private string mMassCombination;
        private Cartesian mLoadDirection;
        private bool mInclude;
        private double mStartingFrequency;
        #endregion Member Variables

        #region Constructor/Clone
        /// <summary>
        /// Constructor
        /// </summary>
        public ModeShapeCase() : this("Mode Shapes", 1, null, Cartesian.Y, 0) { }

        /// <summary>
        /// Fancy constructor
        /// </summary>
        /// <param name="name"> String for name </param>
        /// <param name="modes"> (int) Number of modes </param>
        /// <param name="massCase"> (string) name of mass combination </param>
        /// <param name="direction"> Direction for mass load </param>
        public ModeShapeCase(string name, int modes, string massCase, Cartesian direction, double startingFrequency)
            : base(name)
        {
            mInclude = true;
            mModes = modes;
            mMassCombination = massCase;
            mLoadDirection = direction;
            mStartingFrequency = startingFrequency;
        }

        /// <summary>
        /// Copy constructor
        /// </summary>
        /// <param name="toCopy"> to copy </param>
        public ModeShapeCase(ModeShapeCase toCopy) : base(toCopy) { Copy(toCopy); }
        #endregion Constructor/Clone

        #region Virtuals
        public ModeShapeCase Clone()
        {
            return new ModeShapeCase(this);
        }
        IResultParent IResultParent.Clone()
        {
            return Clone();
        }
        #endregion Virtuals

        #region Properities for Interface
        public int Modes
        {
            get { return mModes; }
            set { CheckID(); mModes = value; }
        }

        public double StartingFrequency
        {
            get { return mStartingFrequency; }
            set { CheckID(); mStartingFrequency = value; }
        }

        public string MassCombination
        {
            get { return mMassCombination; }
            set { CheckID(); mMassCombination = value; }
        }

        public Cartesian MassLoadDirection
        {
            get { return mLoadDirection; }
            set { CheckID(); mLoadDirection = value; }
        }

        public bool IncludeInAnalysis
        {
            get { return mInclude; }
            set { CheckID(); mInclude = value; }
        }

        public string TypeName
        {
            get { return "Mode Shapes"; }
        }

        public string Information
        {
            get
            {
                // StartingFrequency 0 means the lowest modes, e.g. "Lowest 3 mode shape(s)"; any
                // other value gives "3 mode shape(s) starting at 2.5".
                return (StartingFrequency == 0 ? "Lowest " + Modes + " mode shape(s)"
                                               : Modes + " mode shape(s) starting at " + StartingFrequency) +
                    ", " + (MassCombination != null ? "Mass combination: " + MassCombination + ", Mass load direction " + MassLoadDirection
                                                    : "Mass combination: None");

            }
        }
        #endregion Properities for Interface

        #region Methods
        public override void PrivateProjectAssignment(IBaseData idata)
        {
            ModeShapeCase toCopy = idata as ModeShapeCase;
            base.PrivateProjectAssignment(toCopy);
            Copy(toCopy);
        }

        /// <summary>
        /// Copy function
        /// </summary>
        /// <param name="toCopy"> to copy </param>
        private void Copy(ModeShapeCase toCopy)
        {
            mModes = toCopy.mModes;
            mMassCombination = toCopy.mMassCombination;
            mLoadDirection = toCopy.mLoadDirection;
            mInclude = toCopy.mInclude;
            mStartingFrequency = toCopy.mStartingFrequency;
        }

        public override string IsValid()
        {
            // Valid only with at least one mode and a starting frequency of zero or more; null
            // means valid.
            if (mModes < 1)
                return "Mode shape cases must have at least one mode shape.";

            if (mStartingFrequency < 0)
                return "Starting frequency cannot be negative.";

            return null;
        }
        #endregion Methods

        #region Serialization
        public override void Write(BinaryWriter stream)
        {
            stream.Write(20161216);
            base.Write(stream);

            stream.Write(mModes);
            // A null mass combination is stored as an empty string, and Read turns empty or
            // whitespace back into null.
            stream.Write(mMassCombination ?? ""); // No nulls in file - sad
            stream.Write((short)mLoadDirection);
            stream.Write(mInclude);
            stream.Write(mStartingFrequency);
            stream.Write(20161216);
        }

        public override void Read(BinaryReader stream, IReadReference project)
        {
            int itemVersion = ReadFile.CheckVersion(stream, "ModeShapeCase", 20161216);
            base.Read(stream, project);

            mModes = stream.ReadInt32();
            mMassCombination = stream.ReadString();

            if (string.IsNullOrWhiteSpace(mMassCombination))
                mMassCombination = null; // No nulls in file - sad

            mLoadDirection = (Cartesian)stream.ReadInt16();
            // Newer files store the bool as one byte; older ones store extra filler, which is
            // skipped below.
            mInclude = stream.ReadBoolean(); // Prior to version 1.6015, this was 16 bit, 1 byte of filler followed and byte 0 had the bool

            // Files older than 20160707 carry no starting frequency, so it stays 0, meaning the
            // lowest modes.
            mStartingFrequency = 0.0;
            if (itemVersion >= 20160707)
            {
                if (itemVersion < 20161216)
                    stream.ReadInt16(); //Prior to version 1.6015
                mStartingFrequency = stream.ReadDouble();
            }
            ReadFile.DoubleCheckVersion(stream, itemVersion);
        }
        #endregion Serialization
    }
    #endregion Mode Shapes

    #region Dependent Cases

    /// <summary>
    /// Combines other load cases' results, each through a DependentCase holding a case name, a
    /// factor and, by type, an analysis method or a time.
    /// </summary>
    public class ResultSuperpositionCase : BaseData, IResultParent, IID
    {
        #region Member Variables

        private bool mIncludeInAnalysis;
        private CombinationType mDesignCategory;
        private bool mIsSeismicOverStrength;
        private readonly List<DependentCase> mCases;

        #endregion Member Variables

        #region Construction

        /// <summary>
        /// Constructor
        /// </summary>
        public ResultSuperpositionCase()
            : base("A Result Superposition Case")
        {
            mCases = new List<DependentCase>();
            mDesignCategory = CombinationType.Strength;
            mIsSeismicOverStrength = false;
            mIncludeInAnalysis = true;
        }
        /// <summary>
        /// Copy constructor
        /// </summary>
        /// <param name="rc"> to copy </param>
        public ResultSuperpositionCase(ResultSuperpositionCase rc) : base(rc) { mCases = new List<DependentCase>(); Copy(rc); }
        #endregion Construction

        #region Virtuals

        public IResultParent Clone()
        {
            return new ResultSuperpositionCase(this);
        }

        #endregion Virtuals

        #region Methods

        public override string IsValid()
        {
            // At least one dependent must be a dynamic response, moving load or time history;
            // service cases and factored combinations alone fail.
            if (!mCases.Any(c => c.Type != SuperpositionCaseType.ServiceCase && c.Type != SuperpositionCaseType.FactoredCombination))
                return "A superposition case requires at least one dynamic response, moving load, or time-history dependent.";

            // After that, at least one factor must be nonzero.
            return !mCases.Any(c => DoubleUtility.NotZero(c.Factor)) ? "A superposition case requires at least one dependent case with a nonzero factor." : null;
        }

        public override void PrivateProjectAssignment(IBaseData idata)
        {
            ResultSuperpositionCase toCopy = idata as ResultSuperpositionCase;

            base.PrivateProjectAssignment(toCopy);

            Copy(toCopy);
        }

        private void Copy(ResultSuperpositionCase toCopy)
        {
            mIncludeInAnalysis = toCopy.mIncludeInAnalysis;
            mDesignCategory = toCopy.mDesignCategory;
            mIsSeismicOverStrength = toCopy.mIsSeismicOverStrength;

            mCases.Clear();
            foreach (DependentCase dc in toCopy.mCases)
            {
                // The entries themselves are shared, not copied; ModifyDependentCase replaces an
                // entry instead of editing it, so the two lists stay apart.
                mCases.Add(dc);
            }
        }

        #endregion Methods

        #region Accessors
        public bool IncludeInAnalysis
        {
            get { return mIncludeInAnalysis; }
            set { CheckID(); mIncludeInAnalysis = value; }
        }

        public CombinationType DesignType
        {
            get { return mDesignCategory; }
            set { CheckID(); mDesignCategory = value; }
        }

        public bool IsSeismicOverstrength
        {
            get { return mIsSeismicOverStrength; }
            set { CheckID(); mIsSeismicOverStrength = value; }
        }

        public string TypeName { get { return "Result Superposition Case"; } }

        public string Information { get { return mCases.Count + " cases included"; } }

        public int CaseCount => mCases.Count;

        public IReadOnlyList<DependentCase> DependentCases => mCases;

        #endregion Accessors

        #region Mutators

        /// <summary>
        /// Assigned a set of cases
        /// </summary>
        /// <param name="cases"> to assign </param>
        public void AssignCases(IEnumerable<DependentCase> cases)
        {
            CheckID();
            mCases.Clear();
            mCases.AddRange(cases);
        }

        /// <summary>
        /// Remove a dependent case
        /// </summary>
        /// <param name="caseRemoved"> name of the removed dependent case </param>
        /// <returns> whether or not it removed a dependent case </returns>
        public bool RemoveDependentCase(string caseRemoved)
        {
            CheckID();

            // Removes every entry with that name, not only the first.
            return mCases.RemoveAll(c => c.CaseName == caseRemoved) > 0;
        }

        /// <summary>
        /// Remove any orphaned dependent cases from superposition case.  Pair for Optimize function within DataCoordinator
        /// </summary>
        /// <param name="availableCases"> available cases that are linked to a result superposition case </param>
        /// <returns> true if a dependent case is removed </returns>
        public bool RemoveOrphanedCases(IEnumerable<DependentCase> availableCases)
        {
            CheckID();
            // An entry is kept only if some available case IsSameAs it; an empty availableCases
            // removes all of them.
            return mCases.RemoveAll(ourCase => !availableCases.Any(ac => ac.IsSameAs(ourCase))) > 0;
        }

        /// <summary>
        /// Modify name of dependent case. 
        /// </summary>
        /// <param name="originalCase"> original dependent case name</param>
        /// <param name="newCase"> new dependent case name</param>
        /// <returns>return if the name has been modified or not</returns>
        public bool ModifyDependentCase(string originalCase, string newCase) 
        {
            CheckID();
            bool modified = false;
            for (int i = 0; i < mCases.Count; i++)
            {
                if (mCases[i].CaseName == originalCase) 
                {
                    // Each matching entry is replaced by a renamed copy from WithCaseName.
                    mCases[i] = mCases[i].WithCaseName(newCase);
                    modified = true;
                }
            }
            return modified;
        }

        #endregion Mutators

        #region Serialization

        public override void Write(BinaryWriter stream)
        {
            stream.Write(20150107);
            base.Write(stream);

            stream.Write(mIncludeInAnalysis);
            stream.Write((ushort)mDesignCategory);
            stream.Write(mIsSeismicOverStrength);

            stream.Write(mCases.Count());

            foreach (DependentCase c in mCases)
            {
                c.Write(stream);
            }

            stream.Write(20150107);
        }

        public override void Read(BinaryReader stream, IReadReference project)
        {
            int itemVersion = ReadFile.CheckVersion(stream, "ResultSuperpositionCase", 20150107);
            // Passes null instead of project to the base read.
            base.Read(stream, null);

            mIncludeInAnalysis = stream.ReadBoolean();
            mDesignCategory = (CombinationType)stream.ReadUInt16();
            mIsSeismicOverStrength = stream.ReadBoolean();

            int componentCount = stream.ReadInt32();
            mCases.Clear();
            for (int i = 0; i < componentCount; ++i)
            {
                // Each DependentCase reads its own data in the same order DependentCase.Write
                // wrote it.
                DependentCase comp = new DependentCase(stream);
                mCases.Add(comp);
            }

            ReadFile.DoubleCheckVersion(stream, itemVersion);
        }

        public void Read(XElement superpositionCase, IReadReference project, List<Tuple<BaseData, int>> caseIDs)
        {
            base.Read(superpositionCase, project);

            CombinationType combinationType = (CombinationType)XML.ParseInt(superpositionCase, "CombinationType");
            bool ignore = XML.ParseBool(superpositionCase, "IgnoreDuringAnalysis");

            // ID checks are off while the setters below run during loading, and are turned back on
            // at the end.
            PrivateProjectSuppressIDCheck(true);

            DesignType = combinationType;
            IncludeInAnalysis = !ignore;

            bool haveError = false;
            int numberOfComponents = XML.ParseInt(superpositionCase, "ComponentCount");

            for (int i = 1; i <= numberOfComponents; ++i)
            {
                string name = "Component" + i;

                var xcomponent = superpositionCase.Element(name);

                var resultFactor = XML.ParseDouble(xcomponent, "Factor");
                bool resultContributes = XML.ParseBool(xcomponent, "Contributes");
                var timeValue = XML.ParseDouble(xcomponent, "Time");

                // Components with a zero factor or that do not contribute are skipped without a
                // warning.
                if (!resultFactor.IsZero() & resultContributes)
                {
                    int index = XML.ParseInt(xcomponent, "CaseIndex");
                    // CaseIndex is matched against the Item2 indices in caseIDs; if nothing
                    // matches, a warning is raised.
                    if (caseIDs.Any(c => c.Item2 == index))
                    {
                        var data = caseIDs.FirstOrDefault(c => c.Item2 == index).Item1;

                        if (data is ServiceCase || data is FactoredCombination)
                        {
                            StaticAnalysisMethod method = StaticAnalysisMethod.FirstOrder;
                            // The time field also encodes the static method for service and
                            // factored cases: below -2 is AISCDirect, -2 up to just under -1 is
                            // PDelta, anything else is FirstOrder. For example, -3 gives
                            // AISCDirect and -1.5 gives PDelta.
                            if (timeValue < -1)
                            {
                                if (timeValue < -2)
                                    method = StaticAnalysisMethod.AISCDirect;
                                else
                                    method = StaticAnalysisMethod.PDelta;
                            }

                            AddDependentCase(data, resultFactor, method);
                        }
                        else if (data is MovingLoadCase || data is Loads.ResponseCase)
                            AddDependentCase(data, resultFactor);

                        else if (data is TimeHistoryCase)
                            AddDependentCase(data, resultFactor, timeValue);
                        else
                        {
                            // Only one warning per superposition case, however many components
                            // cannot be resolved.
                            if (!haveError)
                                project.SetWarning("Result superposition case: " + Name + " cannot find at least one of its contributing cases.  The setup for this case needs to be checked.");

                            haveError = true;
                        }
                    }
                    else
                    {
                        if (!haveError)
                            project.SetWarning("Result superposition case: " + Name + " cannot find at least one of its contributing cases.  The setup for this case needs to be checked.");

                        haveError = true;
                    }
                }
            }
            // The value is read but not used.
            XML.ParseBool(superpositionCase, "ComponentHasEnvelope");

            PrivateProjectSuppressIDCheck(false);
        }

        private void AddDependentCase(BaseData c, double factor)
        {
            // Matching is by name only; a second component with the same case name is not added,
            // and the assert fires.
            DependentCase caseDef = mCases.FirstOrDefault(cd => cd.CaseName == c.Name);

            if (caseDef == null)
            {
                if (c is MovingLoadCase)
                    caseDef = Make(c as MovingLoadCase, factor);

                else if (c is Loads.ResponseCase)
                    caseDef = Make(c as Loads.ResponseCase, factor);

                if (caseDef != null)
                    mCases.Add(caseDef);
                else
                    Debugging.AssertCondition(false, "Bad case type sent to AddDependentCase");
                return;
            }
            Debugging.AssertCondition(false, "Case is already defined in AddDependentCase");
        }

        /// <summary>
        /// Make a dependent case and add it to our list
        /// </summary>
        /// <param name="c"> Data that defines the case </param>
        /// <param name="factor"> of the case </param>
        /// <param name="method"> NL type used in analysis </param>
        private void AddDependentCase(BaseData c, double factor, StaticAnalysisMethod method)
        {
            DependentCase caseDef = mCases.FirstOrDefault(cd => cd.CaseName == c.Name);

            if (caseDef == null)
            {
                if (c is ServiceCase)
                    caseDef = Make(c as ServiceCase, method, factor);
                else if (c is FactoredCombination)
                    caseDef = Make(c as FactoredCombination, method, factor);
                
                if (caseDef != null)
                    mCases.Add(caseDef);
                else
                    Debugging.AssertCondition(false, "Bad case type sent to AddDependentCase");

                return;
            }

            Debugging.AssertCondition(false, "Case is already defined in AddDependentCase");
        }

        /// <summary>
        /// Add a dependent case with a time
        /// </summary>
        /// <param name="c"> data the defines the case </param>
        /// <param name="factor"> of the case </param>
        /// <param name="time"> designator </param>
        private void AddDependentCase(BaseData c, double factor, double time)
        {
            DependentCase caseDef = mCases.FirstOrDefault(cd => cd.CaseName == c.Name);

            if (caseDef == null)
            {
                if (c is TimeHistoryCase)
                {
                    // A negative time means the whole time-history envelope; zero or more picks
                    // that one time.
                    if (time < 0.0)
                        caseDef = Make(c as TimeHistoryCase, factor);
                    else
                        caseDef = Make(c as TimeHistoryCase, time, factor);
                }

                if (caseDef != null)
                    mCases.Add(caseDef);
                else
                    Debugging.AssertCondition(false, "Bad case type sent to AddDependentCase");

                return;
            }

            Debugging.AssertCondition(false, "Case is already defined in AddDependentCase");
        }

        public override void Read(XElement xData, IReadReference project)
        {
            // A superposition case needs the caseIDs table to resolve components, so only the
            // three-argument overload can be used.
            throw new NotImplementedException("Use the ResultSuperpositionCase specific xml read function.");
        }

        #region Helpers

        /// <summary>
        /// Make a Dependent Case
        /// </summary>
        /// <param name="sc"> Data that defines the cases </param>
        /// <param name="method"> pdelta, AISC, etc </param>
        /// <param name="factor"> of the case </param>
        /// <returns> the built dependent case </returns>
        public static DependentCase Make(ServiceCase sc, StaticAnalysisMethod method, double factor)
        {
            return Make(sc, SuperpositionCaseType.ServiceCase, factor, method);
        }

        /// <summary>
        /// Make a Dependent Case
        /// </summary>
        /// <param name="fc"> Data that defines the cases </param>
        /// <param name="method"> pdelta, AISC, etc </param>
        /// <param name="factor"> of the case </param>
        /// <returns> the built dependent case </returns>
        public static DependentCase Make(FactoredCombination fc, StaticAnalysisMethod method, double factor)
        {
            return Make(fc, SuperpositionCaseType.FactoredCombination, factor, method);
        }

        public static DependentCase Make(ResponseCase rc, double factor)
        {
            // Response cases are stored as the DynamicResponse type.
            return Make(rc, SuperpositionCaseType.DynamicResponse, factor);
        }

        /// <summary>
        /// Make a Dependent Case
        /// </summary>
        /// <param name="tc"> Data that defines the cases </param>
        /// <param name="time"> domain value </param>
        /// <param name="factor"> of the case </param>
        /// <returns> the built dependent case </returns>
        public static DependentCase Make(TimeHistoryCase tc, double time, double factor)
        {
            return Make(tc, SuperpositionCaseType.TimeHistoryTime, factor, StaticAnalysisMethod.FirstOrder, time);
        }

        /// <summary>
        /// Make a Dependent Case
        /// </summary>
        /// <param name="tc"> Data that defines the cases </param>
        /// <param name="factor"> of the case </param>
        /// <returns> the built dependent case </returns>
        public static DependentCase Make(TimeHistoryCase tc, double factor)
        {
            return Make(tc, SuperpositionCaseType.TimeHistoryEnvelope, factor);
        }

        /// <summary>
        /// Make a Dependent Case
        /// </summary>
        /// <param name="mc"> Data that defines the cases </param>
        /// <param name="factor"> of the case </param>
        /// <returns> the built dependent case </returns>
        public static DependentCase Make(MovingLoadCase mc, double factor)
        {
            return Make(mc, SuperpositionCaseType.MovingLoadEnvelope, factor);
        }

        /// <summary>
        /// Helper to make a dependent case
        /// </summary>
        /// <param name="data"> Data that describes the case </param>
        /// <param name="type"> Type of dependent case to make </param>
        /// <param name="factor"> of the case </param>
        /// <param name="method"> static analysis method </param>
        /// <param name="time"> domain value </param>
        /// <returns> the built dependent case </returns>
        private static DependentCase Make(BaseData data, SuperpositionCaseType type, double factor, StaticAnalysisMethod method = StaticAnalysisMethod.FirstOrder, double time = 0)
        {
            // Service, factored and time-history-time cases pass their own method and time; all
            // others get FirstOrder and time 0.
            return new DependentCase(type, data.Name, factor, method, time);
        }

        #endregion Helpers

        #endregion Serialization
    }

    #endregion Dependent Cases
}
