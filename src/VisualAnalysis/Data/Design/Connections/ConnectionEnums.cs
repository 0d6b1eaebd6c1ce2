/*
 * Extension helpers on CxnType. The list of all connection types is built once, on first access.
 * Name, IsFraming and IsShearOnlyFraming classify single values for display and for the design
 * logic.
 */
namespace IXRARIX.VisualAnalysis.Data.Design.Connections
{
    using Core.Utility;
    using System;
    using System.Collections.Generic;

    public static class ConnectionEnums
    {
        private static readonly Lazy<IReadOnlyList<CxnType>> mCxnTypes =
            EnumHelpers.BuildLazyCollection<CxnType>();

        public static IReadOnlyList<CxnType> ConnectionTypes
        {
            get { return mCxnTypes.Value; }
        }

        /// <summary>
        /// Only the listed types get a display name and any other CxnType value throws, so a new
        /// enum member must be added to this switch.
        /// </summary>
        public static string Name(this CxnType cxn)
        {
            switch (cxn)
            {
                case CxnType.BasePlate:
                case CxnType.ShearTab:
                case CxnType.DoubleAngleBolted:
                case CxnType.DoubleAngleWeldedBolted:
                case CxnType.DoubleAngleWelded:
                case CxnType.DoubleAngleBoltedWelded:
                case CxnType.BoltedEndPlate:
                    return cxn.GetNiceName();
                default:
                    throw new IXRARIXException("Added a new CxnType?");
            }
        }

        /// <summary>
        /// Every type except BasePlate counts as framing, so a new type is framing unless it is
        /// excluded here.
        /// </summary>
        public static bool IsFraming(this CxnType cxn)
        {
            return cxn != CxnType.BasePlate;
        }

        /// <summary>
        /// BoltedEndPlate is framing but not shear-only, so it falls through to false along with
        /// BasePlate.
        /// </summary>
        public static bool IsShearOnlyFraming(this CxnType cxn)
        {
            switch (cxn)
            {
                case CxnType.ShearTab:
                case CxnType.DoubleAngleBolted:
                case CxnType.DoubleAngleWeldedBolted:
                case CxnType.DoubleAngleWelded:
                case CxnType.DoubleAngleBoltedWelded:
                    return true;
            }

            return false;
        }

        public static bool IsShearOnlyFramingNoAxial(this CxnType cxn)
        {
            if (!IsShearOnlyFraming(cxn))
                return false;

            switch (cxn)
            {
                case CxnType.BoltedEndPlate:
                    return true;
            }

            return false;
        }
    }
}
