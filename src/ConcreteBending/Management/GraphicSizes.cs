/*
 * Keeps the pixel sizes used to draw structural elements, loads and results as static properties,
 * so one shared set applies wherever they are read. The public SetupSizes turns a size preference
 * into a thickness offset and a length offset. It hands them to the private overload, which adds
 * them to fixed base values, and then sets the grid line thickness and the result member division
 * count directly. Until SetupSizes runs, the properties it assigns read 0, and they change only
 * when it is called again.
 */
using static IXRARIX.ConcreteBending.Data.Preferences;

namespace IXRARIX.ConcreteBending.Management
{
    public static class GraphicSizes
    {
        #region Sizing Setup
        /// <summary>
        /// Small passes (-1, -5) and Large passes (2, 10). For example, LoadArrowLength becomes 40
        /// - 5 = 35 for Small and 40 + 10 = 50 for Large, while LoadArrowThickness becomes 3 and 6.
        /// </summary>
        public static void SetupSizes(IXRARIX.ConcreteBending.Data.Preferences.Sizes option)
        {
            // There is no default case, so a value outside the three listed skips the private
            // overload and leaves every scaled size as it was, which is zero on a first call. Only
            // the two assignments below still run.
            switch (option)
            {
                case Sizes.Small:
                    SetupSizes(-1, -5);
                    break;
                case Sizes.Normal:
                    SetupSizes(0, 0);
                    break;
                case Sizes.Large:
                    SetupSizes(2, 10);
                    break;
            }

            GridLineThickness = 2; //2 wurde durch XYZ Axis Definition gelegt, darf nicht veraendert werden
            // The private overload also sets this, but it is repeated here so the count is 10 even
            // when no case matched.
            ResultMemberDivisions = 10;
        }
        #endregion

        #region Graphic Sizes
        public static int XYZ { get; private set; }
        public static int AdornerSize { get; private set; }
        public static int LoadArrowLength { get; private set; }
        public static int LoadArrowThickness { get; private set; }
        public static int LocalAxisLength { get; private set; }
        public static int LocalAxisThickness { get; private set; }
        public static int HighlightThickness { get; private set; }

        public static int GlobalAxisLength { get; private set; }
        public static int GlobalAxisThickness { get; private set; }
        public static int GridLineThickness { get; private set; }
        public static int GridHighlightSize { get; private set; }
        public static int AxisThickness { get; private set; }
        public static int AreaThickness { get; private set; }
        public static int AreaHighlightThickness { get; private set; }
        public static int PointSupportThickness { get; private set; }

        public static int ConcreteThickness { get; private set; }
        public static int LoadPointThickness { get; private set; }

        public static int MemberSemiRigidRadius { get; private set; }
        public static int MemberSemiRigidThickness { get; private set; }
        public static int MemberEndThickness { get; private set; }
        public static int MemberReleaseRadius { get; private set; }
        public static int MemberReleaseThickness { get; private set; }
        public static int MemberThickness { get; private set; }
        public static int ColumnLineThickness { get; private set; }
        public static int ColumnLineFontSize { get; private set; }
        public static int MemberIntersectionSize { get; private set; }

        public static int MeshSupportSize { get; private set; }
        public static int MeshSupportThickness { get; private set; }

        public static int NodeSupportLength { get; private set; }
        public static int NodeSupportThickness { get; private set; }
        public static int NodeRadius { get; private set; }
        public static int ScissorRadius { get; private set; }
        public static int ScissorThickness { get; private set; }
        public static int PunchingShearThickness { get; private set; }

        public static int PlateThickness { get; private set; }
        public static int PlateReleaseRadius { get; private set; }
        public static int PlateReleaseThickness { get; private set; }

        public static int SpringLength { get; private set; }
        public static int SpringThickness { get; private set; }

        public static int VertexRadius { get; private set; }

        public static int AreaLoadThickness { get; private set; }
        public static int MovingLoadWheelSize { get; private set; }

        public static int LoadPointLoadThickness { get; private set; }
        public static int LoadPointLoadLength { get; private set; }
        public static int PlateLoadThickness { get; private set; }
        public static int PlateLoadLength { get; private set; }

        public static int ResultMemberLineSize { get; private set; }
        public static int ResultMemberAreaSize { get; private set; }
        public static int ResultMemberDivisions { get; private set; }
        public static int NodalReactionLength { get; private set; }
        public static int NodalReactionThickness { get; private set; }
        public static int BraceLength { get; private set; }

        #region Private Methods

        /// <summary>
        /// thick is added to thickness-like sizes, and length is added to lengths and to several
        /// radii and marker sizes; Normal's (0, 0) gives the base values themselves. With Small,
        /// the thinnest bases of 2 drop to 1 and the shortest length-scaled bases of 10 drop to 5,
        /// so no size reaches zero for the three listed options.
        /// </summary>
        private static void SetupSizes(int thick, int length)
        {
            AdornerSize = 6 + thick;
            LocalAxisLength = 30 + length;
            LocalAxisThickness = 6 + thick;
            LoadArrowLength = 40 + length;
            LoadArrowThickness = 4 + thick;
            GlobalAxisLength = 40 + length;
            GlobalAxisThickness = 2 + thick;
            GridHighlightSize = 4 + thick;
            AreaThickness = 2 + thick;
            AreaHighlightThickness = 8 + thick;
            PointSupportThickness = 3 + thick;
            LoadPointThickness = 10 + thick;
            ConcreteThickness = 4 + thick;
            // These radii scale with length rather than thick, so Large grows them by 10.
            MemberSemiRigidRadius = 12 + length;
            MemberSemiRigidThickness = 5 + thick;
            MemberEndThickness = 3 + thick;
            MemberReleaseRadius = 10 + length;
            MemberReleaseThickness = 4 + thick;
            MemberThickness = 4 + thick;
            MemberIntersectionSize = 10 + length;
            // Column line thickness and font size stay fixed whatever the option.
            ColumnLineThickness = 1;
            ColumnLineFontSize = 16;
            MeshSupportSize = 30 + length;
            MeshSupportThickness = 4 + thick;
            NodeSupportLength = 30 + length;
            NodeSupportThickness = 4 + thick;
            NodeRadius = 6 + thick;
            ScissorRadius = 12 + length;
            ScissorThickness = 5 + thick;
            PunchingShearThickness = 8 + thick;
            PlateThickness = 3 + thick;
            PlateReleaseRadius = 10 + length;
            PlateReleaseThickness = 4 + thick;
            SpringLength = 40 + length;
            SpringThickness = 6 + thick;
            VertexRadius = 6 + thick;
            AreaLoadThickness = 2 + thick;
            MovingLoadWheelSize = 8 + thick;
            LoadPointLoadThickness = 6 + thick;
            LoadPointLoadLength = 40 + length;
            PlateLoadThickness = 4 + thick;
            PlateLoadLength = 25 + length;
            ResultMemberLineSize = 3 + thick;
            ResultMemberAreaSize = 30 + length;
            // This is a count of divisions, not a drawing size, so neither offset is applied.
            ResultMemberDivisions = 10;
            NodalReactionLength = 40 + length;
            NodalReactionThickness = 4 + thick;
            BraceLength = 20 + length;
        }
        #endregion


        #endregion
    } //GraphicSizes
}
