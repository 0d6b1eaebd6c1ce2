/*
 * Records how two criteria sets differ, as a Change of the Criteria kind. The constructor compares
 * the original against the template once and stores the first pipeline stage at which they differ,
 * plus three flags: vertical direction, member placement and connection design. The properties
 * only return those stored values.
 */
using IXRARIX.Core.Utility;
using IXRARIX.Data.Management;

namespace IXRARIX.VisualAnalysis.Data
{
    public class CriteriaChange : Change
    {        
        /// <summary>
        /// Stages are ordered from earliest to latest, so a lower value means the difference starts
        /// earlier in the pipeline.
        /// </summary>
        public enum PipelineLevel
        {
            Model = 0,
            Loads = 1,
            Design = 2,
            Nothing = 3
        }
        private readonly PipelineLevel level;
        private readonly bool verticalDirection;
        private readonly bool memberLocation;
        private readonly bool connections;

        public CriteriaChange(VACriteria original, VACriteria template) : base(ChangeType.Criteria)
        {
            Debugging.AssertObject(original, "original sent to CriteriaChange");
            Debugging.AssertObject(template, "template sent to CriteriaChange");

            this.level = GetLevel(original, template);
            this.verticalDirection = original.VerticalDirection != template.VerticalDirection;
            // Member placement counts as changed if either the beam-top-at-nodes setting or the
            // offsets setting differs.
            this.memberLocation = original.BeamTopAtNodes != template.BeamTopAtNodes || original.IgnoreOffsets != template.IgnoreOffsets;
            this.connections = original.EnableConnectionDesign != template.EnableConnectionDesign;
        }

        public PipelineLevel Level
        {
            get
            {
                return this.level;
            }
        }

        public bool VerticalDirection
        {
            get
            {
                return this.verticalDirection;
            }
        }

        public bool MemberLocation
        {
            get
            {
                return this.memberLocation;
            }
        }

        public bool ChangedConnections
        {
            get
            {
                return this.connections;
            }
        }

        /// <summary>
        /// Checks stages in order and stops at the first mismatch. Loads and analysis are tested
        /// together, so a difference in either gives Loads. For example, equal model, loads and
        /// analysis with different design gives Design, and all equal gives Nothing.
        /// </summary>
        private static PipelineLevel GetLevel(VACriteria a, VACriteria b)
        {
            PipelineLevel retval = PipelineLevel.Model;

            if (a.ModelEqual(b))
            {
                retval = PipelineLevel.Loads;

                if (a.LoadEqual(b) && a.AnalysisEqual(b))
                {
                    retval = PipelineLevel.Design;

                    if (a.DesignEqual(b))
                    {
                        retval = PipelineLevel.Nothing;
                    }
                }
            }

            return retval;
        }
    }
}
