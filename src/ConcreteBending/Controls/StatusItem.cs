using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using IXRARIX.ConcreteBending.Data.Stability;
using IXRARIX.Data.Report;

namespace IXRARIX.ConcreteBending.Controls
{
    /// <summary>
    /// How an entry of the project status ended; a separator heads a section.
    /// </summary>
    public enum StatusType
    {
        Okay,
        Warning,
        Failure,
        Seperator,
    }

    /// <summary>
    /// One entry of the project status: its text, tooltip and look by status type, the view it
    /// switches to (Control) and the report tables it opens. An entry with tables or a view to switch
    /// to is underlined and takes the hand cursor.
    /// </summary>
    public abstract class StatusItem
    {
        private readonly StatusType mType;
        private readonly string mToolTip;

        protected StatusItem(string name, string control, string toolTip, IReadOnlyList<IReportTable> tables)
            : this(StatusType.Okay, name, control, toolTip, tables)
        {
        }

        protected StatusItem(StatusType type, string name, string control, string toolTip, IReadOnlyList<IReportTable> tables)
        {
            mType = type;
            Name = name;
            Control = control;
            mToolTip = toolTip;
            Tables = tables ?? Array.Empty<IReportTable>();
        }

        public string Name { get; }
        public string Control { get; }
        public IReadOnlyList<IReportTable> Tables { get; }

        public virtual StatusType StatusType => mType;
        public virtual string StatusText => Name;
        public virtual string ToolTip => mToolTip;
        public virtual string ImageName => GetImage(StatusType);
        public virtual FontWeight FontWeight => GetFontWeight(StatusType);
        public virtual Brush StatusColor => GetStatusColor(StatusType);
        public virtual TextDecorationCollection Decorations => GetDecorations();
        public virtual Cursor Cursor => GetCursor(Decorations);

        protected virtual TextDecorationCollection GetDecorations()
        {
            return Tables.Any() || !string.IsNullOrWhiteSpace(Control) ? TextDecorations.Underline : new TextDecorationCollection();
        }

        protected static string GetImage(StatusType type)
        {
            return type == StatusType.Seperator ? null : "Status" + type;
        }

        protected static FontWeight GetFontWeight(StatusType type)
        {
            return type == StatusType.Seperator ? FontWeights.Bold : FontWeights.Normal;
        }

        protected static Brush GetStatusColor(StatusType type)
        {
            switch (type)
            {
                case StatusType.Okay: return Brushes.DarkGreen;
                case StatusType.Warning: return Brushes.DarkOrange;
                case StatusType.Failure: return Brushes.Red;
                default: return Brushes.Black;
            }
        }

        protected static Cursor GetCursor(TextDecorationCollection decorations)
        {
            return decorations == TextDecorations.Underline ? Cursors.Hand : Cursors.Arrow;
        }

        /// <summary>
        /// The list shows the status text, and a click finds its entry by that text.
        /// </summary>
        public override string ToString() => StatusText;
    }

    /// <summary>
    /// An entry of the meshing section.
    /// </summary>
    internal sealed class GenericItem : StatusItem
    {
        public static GenericItem Seperator { get; } = new GenericItem(StatusType.Seperator, "Meshing", null, null);

        public GenericItem(StatusType type, string name, string control, string toolTip, IReadOnlyList<IReportTable> tables = null)
            : base(type, name, control, toolTip, tables)
        {
        }
    }

    /// <summary>
    /// An entry of the analysis section.
    /// </summary>
    internal sealed class AnalysisItem : StatusItem
    {
        public static AnalysisItem Seperator { get; } = new AnalysisItem(StatusType.Seperator, "Analysis", null, null);

        public AnalysisItem(StatusType type, string name, string control, string toolTip, IReadOnlyList<IReportTable> tables = null)
            : base(type, name, control, toolTip, tables)
        {
        }
    }

    /// <summary>
    /// An entry for one line of the stability summary.
    /// </summary>
    internal sealed class StabilityItem : StatusItem
    {
        public StabilityItem(IStabilityItem item)
            : base(TypeOf(item.Status), item.Text, null, item.FlyOverText, item.Tables)
        {
        }

        private static StatusType TypeOf(CurrentStatus status)
        {
            switch (status)
            {
                case CurrentStatus.COMPLETED: return StatusType.Okay;
                case CurrentStatus.WARNING: return StatusType.Warning;
                default: return StatusType.Failure;
            }
        }
    }
}
