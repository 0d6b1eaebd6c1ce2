/*
 * Exposes three ResultRange values for a point support reaction, the force along Z and the moments
 * about X and Y, as read-only properties. System.ComponentModel attributes give each one a
 * category, display name and description, and Units tags each with a unit kind that allows any
 * sign.
 */
using System.ComponentModel;
using WPF = System.Windows.Media;
using IXRARIX.Core;
using IXRARIX.Core.Engineering.Results;
using IXRARIX.Core.Utility;
using IXRARIX.Core.Utility.Reflection;
using IXRARIX.Core.Units;

namespace IXRARIX.ConcreteBending.Management.ViewModels.Results
{
    public class UIPointSupportReaction : UIBaseResult
    {
        /// <summary>
        /// Set only by the constructor and never replaced, so each getter returns the same instance
        /// it was given.
        /// </summary>
        private readonly ResultRange mForceZ;
        private readonly ResultRange mMomentX;
        private readonly ResultRange mMomentY;

        public UIPointSupportReaction(ResultRange fz, ResultRange mx, ResultRange my)
        {
            this.mForceZ = fz;
            this.mMomentX = mx;
            this.mMomentY = my;
        }

        /// <summary>
        /// The force uses FORCE_UNIT, while both moments below use MOMENT_UNIT.
        /// </summary>
        [Category("Point Support Reactions"), Description("The reaction force in the global Z direction"), DisplayName("Force Z"), Units(ETUnit.FORCE_UNIT, ETUnitRange.ANY_VALUE)]
        public ResultRange ForceZ
        {
            get
            {
                return this.mForceZ;
            }
        }

        [Category("Point Support Reactions"), DisplayName("Moment X"), Units(ETUnit.MOMENT_UNIT, ETUnitRange.ANY_VALUE), Description("The reaction moment about the global X axis")]
        public ResultRange MomentX
        {
            get
            {
                return this.mMomentX;
            }
        }

        [DisplayName("Moment Y"), Category("Point Support Reactions"), Units(ETUnit.MOMENT_UNIT, ETUnitRange.ANY_VALUE), Description("The reaction moment about the global Y axis")]
        public ResultRange MomentY
        {
            get
            {
                return this.mMomentY;
            }
        }
    }
}
