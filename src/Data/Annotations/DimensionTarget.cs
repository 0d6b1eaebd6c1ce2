/*
 * Represents a point that annotations measure to. It stores no coordinates and asks its resolver
 * for a location on every read, so a null location means the target does not currently resolve. It
 * records when it became selected, and only base data is serialized between two version markers.
 * The resolver is supplied by whichever constructor is used, and project assignment is refused.
 */
namespace IXRARIX.Data.Annotations
{
    using IXRARIX.Core.Geometry;
    using IXRARIX.Core.Interfaces;
    using IXRARIX.Core.Utility;
    using System;
    using System.IO;

    public class DimensionTarget : IXRARIX.Data.BaseData
    {
        private IDimensionTargetResolver mTargetResolver;
        private long mSelectionTime;
        /// <summary>
        /// Static hook used by CreateVisual to build graphics for a target. When it is unset, no
        /// visual is created.
        /// </summary>
        public static Action<DimensionTarget> GraphicsFactory;

        public DimensionTarget(IDimensionTargetResolver resolver) : 
            base("target")
        {
            Debugging.AssertObject(resolver, "resolver sent to DimensionTarget");
            this.mTargetResolver = resolver;
            this.mSelectionTime = -1L;
        }

        /// <summary>
        /// Read runs before the resolver is assigned, and it does not use the resolver.
        /// </summary>
        public DimensionTarget(BinaryReader stream, IReadReference project, IDimensionTargetResolver resolver) : 
            base("readTarget")
        {
            this.Read(stream, project);
            this.mTargetResolver = resolver;
        }

        protected override void CreateVisual()
        {
            GraphicsFactory?.Invoke(this);
        }

        public bool HasValidCurrentLocation =>
            this.CurrentLocation != null;

        /// <summary>
        /// Not cached, so each read calls the resolver again and may return null.
        /// </summary>
        public IPoint3D CurrentLocation
        {
            get
            {
                Debugging.AssertObject(this.mTargetResolver, "project (annotation target resolver) must be defined");
                return this.mTargetResolver.GetTargetLocation(this);
            }
        }

        public long SelectionTime =>
            this.mSelectionTime;

        public IDimensionTargetResolver TargetResolver =>
            this.mTargetResolver;

        public override string IsValid() => 
            null;

        public bool References(IDimensionTargetResolver d) => 
            ReferenceEquals(d, this.mTargetResolver);

        public override void PrivateProjectAssignment(IBaseData data)
        {
            throw new IXRARIXException("Dimension targets are supposed to be immutable");
        }

        /// <summary>
        /// Compares the selection state before and after the base call, so the time only changes on
        /// an actual transition. It holds local-time ticks while selected and -1 otherwise.
        /// </summary>
        public override void PrivateProjectSelect(SelectAction action)
        {
            bool isSelected = base.IsSelected;
            base.PrivateProjectSelect(action);
            if (isSelected != base.IsSelected)
            {
                if (base.IsSelected)
                {
                    this.mSelectionTime = DateTime.Now.Ticks;
                }
                else
                {
                    this.mSelectionTime = -1L;
                }
            }
        }

        public override void Write(BinaryWriter stream)
        {
            stream.Write(20140923);
            base.Write(stream);
            stream.Write(20140923);
        }

        public override void Read(BinaryReader stream, IReadReference project)
        {
            Debugging.AssertObject(project, "project must be defined");
            int num = ReadFile.CheckVersion(stream, "DimensionTarget", 20140923);
            base.Read(stream, project);
            ReadFile.DoubleCheckVersion(stream, num);
        }
    }
}
