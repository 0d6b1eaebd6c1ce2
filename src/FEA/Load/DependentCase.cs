using IXRARIX.Core.Interfaces;
using IXRARIX.Core.Utility;
using System;
using System.IO;

namespace IXRARIX.FEA.Load
{
    /// <summary>
    /// A dependent case can be a member of a suppositition case or an independent case.
    /// In a superpostion case mNativeCase is the independent case, while in an independent
    /// case it is nativecase itsel
    /// </summary>
    public class DependentCase
    {

        private readonly SuperpositionCaseType mType;	// type of the dependent case
        private readonly string mCaseName;		// name of the dependent case
        private readonly double mFactor;		// factor with which it affects the superposition case
        private readonly StaticAnalysisMethod mMemberAnalysisMethod; // analysis method (thie is not used for DYNAMICRESPONSE)
        private readonly double mTime;		// time (t < 0 indicates MAX) (this is not used for DYNAMICRESPONSE)

        /// <summary>
        /// Dependent case ctor
        /// </summary>
        /// <param name="type">type of the dependent case</param>
        /// <param name="name">name of the dependent case in superposition case</param>
        /// <param name="factor">factor of thie dependent case in super postition case</param>
        /// <param name="method">analysis method</param>
        /// <param name="time">time in SEQUENTIAL_TIME_HISTORY (t &lt; 0) means max of all sequential time history cases</param>
        public DependentCase(SuperpositionCaseType type, string name, double factor,
                  StaticAnalysisMethod method, double time)
        {
            mType = type;
            mCaseName = name;
            mFactor = factor;
            mMemberAnalysisMethod = method;
            mTime = time;
        }

        public SuperpositionCaseType Type
        {
            get
            {
                return mType;
            }
        }

        public string CaseName
        {
            get
            {
                return mCaseName;
            }
        }

        public double Factor
        {
            get
            {
                return mFactor;
            }
        }

        public StaticAnalysisMethod Method
        {
            get
            {
                return mMemberAnalysisMethod;
            }
        }

        public double Time
        {
            get
            {
                return mTime;
            }
        }

        /// <summary>
        /// Cases are immutable, so any change returns a new instance with the other fields copied.
        /// </summary>
        public DependentCase WithCaseName(string newName)
        {
            return new DependentCase(Type, newName, Factor, Method, Time);
        }

        public DependentCase WithFactor(double factor)
        {
            return new DependentCase(Type, CaseName, factor, Method, Time);
        }

        public string ResultType
        {
            get
            {
                // The method names the result only for DEAD and FactoredCombination. Any other
                // method value falls through to "Undefined".
                if (mType == SuperpositionCaseType.ServiceCase || mType == SuperpositionCaseType.FactoredCombination)
                {
                    if (mMemberAnalysisMethod == StaticAnalysisMethod.AISCDirect)
                    {
                        return "AISC Direct";
                    }
                    else if (mMemberAnalysisMethod == StaticAnalysisMethod.FirstOrder)
                    {
                        return "First Order";
                    }
                    else if (mMemberAnalysisMethod == StaticAnalysisMethod.PDelta)
                    {
                        return "Second Order";
                    }
                }
                else if (mType == SuperpositionCaseType.DynamicResponse)
                {
                    return "First Order";
                }
                else if (mType == SuperpositionCaseType.MovingLoadEnvelope || mType == SuperpositionCaseType.TimeHistoryEnvelope)
                {
                    return "Envelope";
                }
                else if (mType == SuperpositionCaseType.TimeHistoryTime)
                {
                    // A negative time is printed as written and is not shown as a maximum.
                    return "@ t = " + mTime.ToString();
                }
                return "Undefined";
            }
        }


        /// <summary>
        /// DEAD and FactoredCombination match any type that has the same name. When this case is
        /// one of them, the analysis method must also match.
        /// </summary>
        public bool IsSameAs(DependentCase c)
        {
            if(c.CaseName!=CaseName)
            {
                return false;
            }
            if (c.Type != SuperpositionCaseType.ServiceCase && c.Type != SuperpositionCaseType.FactoredCombination)
            {
                if (mType != SuperpositionCaseType.ServiceCase && mType != SuperpositionCaseType.FactoredCombination)
                {
                    if (c.Type != mType)
                    {
                        return false;
                    }
                }
            }

            if (mType == SuperpositionCaseType.FactoredCombination || mType == SuperpositionCaseType.ServiceCase)
            {
                if (c.Method != Method)
                {
                    return false;
                }
            }

            // Time is compared only when this case is TimeHistoryTime, and the comparison uses
            // DoubleUtility tolerance.
            if (mType == SuperpositionCaseType.TimeHistoryTime)
            {
                if (!DoubleUtility.Equals(c.Time, Time))
                {
                    return false;
                }
            }

            return true;


        }

        public void Write(BinaryWriter stream)
        {
            // The version marker is written both before and after the fields. The reader checks
            // both, so a field added without a version change is caught on read.
            stream.Write(20150106);

            stream.Write((UInt16)mType);
            stream.Write(mCaseName);

            stream.Write(mFactor);

            stream.Write((UInt16)mMemberAnalysisMethod);

            stream.Write(mTime);
            stream.Write(20150106);
        }

        public DependentCase(BinaryReader stream)
        {
            int iVersion = ReadFile.CheckVersion(stream, "SuperpositionCase", 20150106);

            mType = (SuperpositionCaseType)stream.ReadUInt16();
            mCaseName = stream.ReadString();

            mFactor = stream.ReadDouble();

            // The method is written as UInt16 but read as Int16. Both give the same enum value for
            // values up to 32767.
            mMemberAnalysisMethod = (StaticAnalysisMethod)stream.ReadInt16();

            mTime = stream.ReadDouble();
            ReadFile.DoubleCheckVersion(stream, iVersion);

        }
    }
}
