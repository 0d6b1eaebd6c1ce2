/*
 * Holds one service load case on top of the loads kept by the LoadCase base: its load source,
 * building-code inclusion, live load pattern, self-weight settings and optional wind parameters.
 * Binary persistence uses a version marker written before and after the fields, so Write and Read
 * must keep the same field order and types. Legacy XML is read with remapped source numbers and
 * different defaults. Changing the load source creates or drops the wind parameters. Self-weight
 * is reported either as a unit downward factor on the vertical axis or as three stored per-axis
 * factors.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Xml.Linq;
using IXRARIX.Core.Interfaces;
using IXRARIX.Core.Utility;
using IXRARIX.Data;
using IXRARIX.Data.Load;

namespace IXRARIX.VisualAnalysis.Data.Loads
{
    [DebuggerDisplay("{Name}, {LoadSource}, {LoadCount} Loads")]
    public class ServiceCase : LoadCase, IServiceCase, IID
    {
        private LoadSource mLoadSource;
        private bool mIncludeInBuildingCodes;
        private int mLoadPattern;
        private SelfWeight mSelfWeightType;
        /// <summary>
        /// Three self-weight factors indexed by (int)Cartesian; readonly, so every copy path fills
        /// it in place rather than replacing it.
        /// </summary>
        private readonly double[] mGravityFactors;
        private bool mIsUserDefined;
        private WindLoadParameters mWindLoad;
        /// <summary>
        /// Defaults to a dead-load case excluded from analysis, included in building codes and not
        /// user defined.
        /// </summary>
        public ServiceCase()
            : this("new service case", LoadSource.Dead_Loads, false, true, false)
        {
        }
        public ServiceCase(string name, LoadSource source, bool includeInAnalysis, bool includeInBC, bool isUserDefined)
            : base(name, includeInAnalysis)
        {
            mLoadSource = source;
            mIncludeInBuildingCodes = includeInBC;
            mLoadPattern = 0;
            mSelfWeightType = SelfWeight.Exclude;
            mGravityFactors = new double[3];
            mIsUserDefined = isUserDefined;
            // Wind parameters exist only for wind or ice-weight sources, so the default dead-load
            // case starts with none.
            mWindLoad = NeedWindParameters ? new WindLoadParameters() : null;
        }
        public ServiceCase(ServiceCase toCopy)
            : base(toCopy)
        {
            // The readonly array must be allocated here before Copy, which fills it through
            // Array.Copy.
            mGravityFactors = new double[3];
            Copy(toCopy);
        }
        private void Copy(ServiceCase toCopy)
        {
            mLoadSource = toCopy.mLoadSource;
            mIncludeInBuildingCodes = toCopy.mIncludeInBuildingCodes;
            mLoadPattern = toCopy.mLoadPattern;
            mSelfWeightType = toCopy.mSelfWeightType;
            Array.Copy(toCopy.mGravityFactors, mGravityFactors, 3);
            mIsUserDefined = toCopy.mIsUserDefined;
            InternalSetWindParams(toCopy.mWindLoad);
        }
        public override void Write(System.IO.BinaryWriter stream)
        {
            // Read checks this marker at both ends, so the fields between must be read back in
            // exactly this order and these types, e.g. the source as int32 and the self-weight
            // type as int16.
            stream.Write(20190924);
            base.Write(stream);
            stream.Write((int)mLoadSource);
            stream.Write(mIncludeInBuildingCodes);
            stream.Write(mLoadPattern);
            stream.Write((short)mSelfWeightType);
            foreach (double factor in mGravityFactors)
                stream.Write(factor);
            stream.Write(mIsUserDefined);
            // Wind parameters are written null-aware, so a current-version Read restores an absent
            // set as null.
            ReadFile.WriteNull(mWindLoad, () => mWindLoad.Write(stream), stream);
            stream.Write(20190924);
        }
        public override void Read(System.IO.BinaryReader stream, IReadReference project)
        {
            int version = ReadFile.CheckVersion(stream, "ServiceCase", 20190924);
            base.Read(stream, project);
            // Registers this object with the project right after the base data and before the
            // service-case fields are read.
            project.SetObject(this);
            mLoadSource = (LoadSource)stream.ReadInt32();
            mIncludeInBuildingCodes = stream.ReadBoolean();
            mLoadPattern = stream.ReadInt32();
            mSelfWeightType = (SelfWeight)stream.ReadInt16();
            for (int i = 0; i < 3; ++i)
                mGravityFactors[i] = stream.ReadDouble();
            mIsUserDefined = stream.ReadBoolean();
            // Streams older than the current marker hold wind parameters without a null flag, and
            // only for wind sources, so their presence is inferred from the source just read.
            if (version < 20190924)
            {
                mWindLoad = LoadUtilities.IsWind(mLoadSource) ? new Func<WindLoadParameters>(() => { var i = new WindLoadParameters(); i.Read(stream, project); return i; })() : null;
            }
            else
            {
                mWindLoad = ReadFile.ReadNull<WindLoadParameters>(() => { var i = new WindLoadParameters(); i.Read(stream, project); return i; }, stream);
            }
            foreach (Load ld in Loads)
                ld.FixUserLoadRead();
            // Compares the trailing marker with the version read at the start.
            ReadFile.DoubleCheckVersion(stream, version);
        }
        public override void Read(XElement xData, IReadReference project)
        {
            base.Read(xData, project);
            // Legacy numbers up to 41 are cast directly, and larger ones become Other_Loads; e.g.
            // 7 gives (LoadSource)7 and 42 gives Other_Loads.
            mLoadSource = MapLegacySource(XML.ParseInt(xData, "Source"));
            // The XML stores exclusion, so the flag is inverted: ExcludeBCC true means not
            // included.
            mIncludeInBuildingCodes = !XML.ParseBool(xData, "ExcludeBCC");
            mLoadPattern = XML.ParseInt(xData, "LiveLoadPattern");
            // Only dead-load cases take self-weight settings from XML; other sources reset to
            // Exclude with all three factors zero.
            if (mLoadSource == LoadSource.Dead_Loads)
            {
                mSelfWeightType = (SelfWeight)XML.ParseInt(xData, "SelfWeightType");
                mGravityFactors[0] = XML.ParseDouble(xData, "GravityX");
                mGravityFactors[1] = XML.ParseDouble(xData, "GravityY");
                mGravityFactors[2] = XML.ParseDouble(xData, "GravityZ");
            }
            else
            {
                mSelfWeightType = SelfWeight.Exclude;
                mGravityFactors[0] = mGravityFactors[1] = mGravityFactors[2] = 0.0;
            }
            // A case named exactly as its source's short name is treated as built in; any other
            // name marks it user defined.
            string name = LoadUtilities.LoadSourceNameShort(mLoadSource);
            if (Name == name)
                mIsUserDefined = false;
            else
                mIsUserDefined = true;
            mWindLoad = null;
            // When the source needs wind parameters they are created even if the WindLoadDesign
            // element is missing, and then keep their constructed values.
            if (NeedWindParameters)
            {
                mWindLoad = new WindLoadParameters();
                XElement xWind = xData.Element("WindLoadDesign");
                Debugging.CheckCondition(xWind != null);
                if (xWind != null)
                    mWindLoad.Read(xWind, project);
            }
            // After reading, each load for which IsValid returns a message gets NotifyDelete.
            foreach (Load ld in Loads.Where(l => l.IsValid() != null))
                ld.NotifyDelete();
        }
        private static LoadSource MapLegacySource(int legacy)
        {
            if (legacy <= 41)
                return (LoadSource)legacy;
            return LoadSource.Other_Loads;
        }
        public LoadSource LoadSource
        {
            set
            {
                CheckID();
                mLoadSource = value;
                // Switching between two sources that both need wind parameters keeps the existing
                // set; switching to any other source discards it.
                if (NeedWindParameters)
                {
                    if (mWindLoad == null)
                        mWindLoad = new WindLoadParameters();
                }
                else
                    mWindLoad = null;
            }
            get { return mLoadSource; }
        }
        private bool NeedWindParameters { get { return LoadUtilities.IsWind(mLoadSource) || mLoadSource == LoadSource.Ice_Weight_Loads; } }
        public bool IncludeInBuildingCodes { get { return mIncludeInBuildingCodes; } set { CheckID(); mIncludeInBuildingCodes = value; } }
        public bool IsLoadPattern { get { return LoadPattern != 0; } }
        /// <summary>
        /// Directional cases always report pattern 0, so IsLoadPattern is false for them even when
        /// a nonzero pattern is stored; e.g. a stored 2 on a directional source reads back as 0.
        /// </summary>
        public int LoadPattern { get { return IsDirectional ? 0 : mLoadPattern; } set { CheckID(); mLoadPattern = value; } }
        public SelfWeight SelfWeightType { get { return mSelfWeightType; } set { CheckID(); mSelfWeightType = value; } }
        public bool HasSelfWeight
        {
            get
            {
                switch (mSelfWeightType)
                {
                    case SelfWeight.VerticalDirection:
                        return true;
                    case SelfWeight.CustomFactors:
                        // Custom factors count as self-weight only if at least one is nonzero,
                        // e.g. {0, 0, -1} yes and {0, 0, 0} no.
                        return mGravityFactors.Any(f => !DoubleUtility.IsZero(f));
                    default:
                        return false;
                }
            }
        }
        public bool IsDirectional { get { return LoadUtilities.IsDirectionalSource(mLoadSource); } }
        /// <summary>
        /// A case with no loads but with self-weight is not empty.
        /// </summary>
        public override bool IsEmpty { get { return base.IsEmpty && !HasSelfWeight; } }
        public virtual string Information
        {
            get
            {
                // Produces text such as "3 Loads. Pattern = 2. Includes self weight."
                string info = string.Format("{0} Loads.", LoadCount);
                if (IsDirectional)
                    info += " Directional separation for load combinations.";
                if (IsLoadPattern)
                    info += " Pattern = " + LoadPattern + ".";
                if (HasSelfWeight)
                    info += " Includes self weight.";
                return info;
            }
        }
        public bool IsUserDefined { get { return mIsUserDefined; } }
        public string LoadSourceName { get { return LoadUtilities.LoadSourceNameLong(LoadSource); } }
        public WindLoadParameters WindLoadParameters { set { CheckID(); InternalSetWindParams(value); } get { return mWindLoad; } }
        /// <summary>
        /// Never stores the passed reference: it builds a new instance from value when none exists,
        /// assigns into the existing one otherwise, and clears it when value is null.
        /// </summary>
        private void InternalSetWindParams(WindLoadParameters value)
        {
            if (mWindLoad == null && value == null)
                return;
            if (value == null)
                mWindLoad = null;
            else
            {
                if (mWindLoad == null)
                    mWindLoad = new WindLoadParameters(value);
                else
                    mWindLoad.Assign(value);
            }
        }
        public void SelfWeightFactor(double factor, Cartesian dir)
        {
            CheckID();
            // Setting one axis switches the type to CustomFactors and leaves the other two factors
            // as they were, including values from earlier calls.
            mSelfWeightType = SelfWeight.CustomFactors;
            mGravityFactors[(int)dir] = factor;
        }
        public double SelfWeightFactor(Cartesian dir, Cartesian vertDirection)
        {
            double result = 0.0;
            switch (mSelfWeightType)
            {
                case SelfWeight.VerticalDirection:
                    // Vertical self-weight gives -1 on the vertical axis and 0 elsewhere; e.g.
                    // with Z vertical, Z gives -1 and X gives 0.
                    if (dir == vertDirection)
                        result = -1.0;
                    break;
                case SelfWeight.CustomFactors:
                    result = mGravityFactors[(int)dir];
                    break;
                case SelfWeight.Exclude:
                default:
                    break;
            }
            return result;
        }
        public override string IsValid()
        {
            string prior = base.IsValid();
            if (prior != null)
                return prior;
            // Checks the stored pattern, not the LoadPattern getter, so a negative value fails
            // even on directional cases.
            if (mLoadPattern < 0)
                return "Pattern cannot be negative.";
            return null;
        }
        public override void PrivateProjectAssignment(IBaseData idata)
        {
            base.PrivateProjectAssignment(idata);
            ServiceCase other = idata as ServiceCase;
            // After the base assignment, takes over every service-case field, including gravity
            // factors and wind parameters, from the assigned object.
            Copy(other);
        }
        protected override void Subscribe(BaseData loadCollection)
        {
            loadCollection.ChangeEvent += OnReferenceNotification;
        }
        /// <summary>
        /// If the the loads in the service case are removed then emit a empty warning to notify the service case is empty
        /// </summary>
        protected override void OnReferenceNotification(object sender, DataChangeEventArgs args)
        {
            // Reacts only to modifications of the subscribed load collection, and forwards them
            // through NotifyModify only when they leave this case empty.
            if (args.State == DataState.Modified)
            {
                if (IsEmpty)
                    NotifyModify(args);
            }
        }
        /// <summary>
        /// Members are stored as numbers, an int16 in binary and an integer in XML, so reordering
        /// them would change the meaning of saved data.
        /// </summary>
        public enum SelfWeight
        {
            Exclude,
            VerticalDirection,
            CustomFactors
        }
    }
}
