/*
 * Builds the rows of a design status list. Each row pairs a check name with a status, display
 * text, tooltip, icon, font weight, color, underline and cursor. The unity constructor sets the
 * status by comparing a unity ratio with the preferred success limit, then formats the text and
 * tooltip from that status. The second constructor takes a status directly, and three shared
 * static instances serve as section headings. Every constructor sets all display fields once, and
 * none of them changes after that.
 */
using IXRARIX.Core.Units;
using IXRARIX.Data.Report;
using IXRARIX.Design.Members;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using static IXRARIX.Core.Utility.FunctionalExtensions;

namespace IXRARIX.ConcreteBending.Controls
{
    internal sealed class DesignItem : StatusItem
    {
        private readonly double mUnity;
        /// <summary>
        /// These heading rows come from the private constructor. Their unity is NaN and their
        /// status is Seperator, their tooltip stays null, and the base receives a null control and
        /// null tables.
        /// </summary>
        private static readonly DesignItem sDesignSeperator = new DesignItem("Design");
        private static readonly DesignItem sPlateSeperator = new DesignItem("Plate Checks");
        private static readonly DesignItem sMemberSeperator = new DesignItem("Beam Checks");

        public static DesignItem Seperator => sDesignSeperator;

        public static DesignItem PlateSeperator => sPlateSeperator;

        public static DesignItem MemberSeperator => sMemberSeperator;

        /// <summary>
        /// wantPassFail switches the label from the numeric unity to Pass or Fail. The status
        /// itself comes from the unity either way.
        /// </summary>
        public DesignItem(string name, IReadOnlyList<IReportTable> tables, double unity,  bool wantPassFail = false)
            :base(name, null, null, tables) 
        {
            // Unity and status must be set before the text and tooltip steps below, because
            // TextFromUnity and GetCheckToolTip read StatusType and mUnity.
            mUnity = unity;
            mStatusType = StatusFromUnity(unity);
            mStatusText = TextFromUnity(name, unity, wantPassFail);
            mToolTip = GetCheckToolTip(name);

            mImageName = GetImage(StatusType);
            mFontWeight = GetFontWeight(StatusType);
            mStatusColor = GetStatusColor(StatusType);
            // Decorations must be computed before the cursor, because GetCursor reads the
            // Decorations property.
            mDecorations = GetDecorations();
            mCursor = GetCursor(Decorations);
        }

        public DesignItem(StatusType statusType, string name, string control, string toolTip, IReadOnlyList<IReportTable> tables = null)
            : base(name, control, toolTip, tables) 
        {
            // This constructor leaves mUnity at its default of 0, not NaN. GetDecorations
            // therefore underlines whenever tables exist or a control is named.
            mStatusType = statusType;
            mStatusText = name;
            mToolTip = toolTip;

            mImageName = GetImage(StatusType);
            mFontWeight = GetFontWeight(StatusType);
            mStatusColor = GetStatusColor(StatusType);
            mDecorations = GetDecorations();
            mCursor = GetCursor(Decorations);
        }

        /// <summary>
        /// The constructor is private, so headings exist only as the three static instances.
        /// </summary>
        private DesignItem(string name)
            : base(name, null, null, null)
        {
            mUnity = double.NaN;
            mStatusType = StatusType.Seperator;
            mStatusText = name;

            mImageName = GetImage(StatusType);
            mFontWeight = GetFontWeight(StatusType);
            mStatusColor = GetStatusColor(StatusType);
            mDecorations = GetDecorations();
            mCursor = GetCursor(Decorations);
        }


        private readonly StatusType mStatusType;
        public override StatusType StatusType => mStatusType;

        private readonly string mStatusText;
        public override string StatusText => mStatusText;
        private readonly string mToolTip;
        public override string ToolTip => mToolTip;

        private readonly string mImageName;
        public override string ImageName => mImageName;
        private readonly FontWeight mFontWeight;
        public override FontWeight FontWeight => mFontWeight;
        private readonly Brush mStatusColor;
        public override Brush StatusColor => mStatusColor;
        private readonly TextDecorationCollection mDecorations;
        public override TextDecorationCollection Decorations => mDecorations;
        private readonly Cursor mCursor;
        public override Cursor Cursor => mCursor;

        protected override TextDecorationCollection GetDecorations()
        {
            // The text is underlined unless the item has no unity or no tables and also has no
            // control. The || short-circuits, so Tables is not read when unity is NaN. A heading
            // (NaN unity, null control) therefore gets an empty collection.
            if (double.IsNaN(mUnity) || !Tables.Any())
            {
                if (string.IsNullOrWhiteSpace(Control))
                {
                    return new TextDecorationCollection();
                }
            }

            return TextDecorations.Underline;
        }

        private static StatusType StatusFromUnity(double unity)
        {
            // A unity equal to the limit counts as Okay. NaN compares false, so a NaN unity passed
            // here becomes Failure.
            if (unity <= DesignParameters.GetPreferedSuccessLimit())
            {
                return StatusType.Okay;
            }
            else
            {
                return StatusType.Failure;
            }
        }

        /// <summary>
        /// Without wantPassFail, the unity is shown as a fixed two-decimal number with no unit; for
        /// example, Shear with 0.857 gives "Shear (0.86)". With wantPassFail, the label shows only
        /// Pass or Fail, taken from StatusType.
        /// </summary>
        private string TextFromUnity(string name, double unity, bool wantPassFail)
        {
            if (!wantPassFail)
                return $"{name} ({Unit.show(ETUnit.UNITLESS_UNIT, unity, ETUnitFormat.FIXED_UNIT, 2, ETShowUnit.NO_UNIT)})";
            else
                return $"{name} ({(StatusType == StatusType.Okay ? "Pass" : "Fail")})";
        }

        /// <summary>
        /// The click hint is added only when unity is positive and tables exist. A zero, negative
        /// or NaN unity gets the plain message.
        /// </summary>
        private string GetCheckToolTip(string checkName)
        {
            return (StatusType == StatusType.Okay
                ? $"Unity checks for {checkName} are less than or equal to {DesignParameters.GetPreferedSuccessLimit()}"
                : $"Some unity checks for {checkName} have exceeded {DesignParameters.GetPreferedSuccessLimit()}")
                .MapIf(mUnity > 0 && Tables.Any(), toolTip => toolTip + "\nClick for table information");
        }
    }

}
