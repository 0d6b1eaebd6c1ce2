using System;
using System.Collections.Generic;
using System.Linq;
using IXRARIX.Core.Engineering.Results;
using IXRARIX.Core.Interfaces;
using IXRARIX.Core.Utility;
using IXRARIX.VisualAnalysis.Data.Structure;

namespace IXRARIX.VisualAnalysis.Data.Results
{
    /// <summary>
    /// The results for a side of an area.
    /// </summary>
    public class AreaSideResult : Result<AreaSide>, ISideResult
    {
        /// <summary>
        /// Assigned from outside; when it is null, CreateVisual does nothing.
        /// </summary>
        public static Action<AreaSideResult> GraphicsFactory;

        private Area mArea;
        /// <summary>
        /// Holds the computed side values; the properties below forward to it.
        /// </summary>
        private readonly ImmutableSideResult mCore;

        public AreaSideResult( string name, AreaSide modelSide, Area modelArea, ImmutableSideResult core )
          : base( name, modelSide )
        {
            Debugging.AssertObject( modelArea, "modelArea sent to AreaSideResult" );
            Debugging.AssertObject( core, "core sent to AreaSideResult" );

            mArea = modelArea;
            mCore = core;
        }

        /// <summary>
        /// Returns a deep clone of an area result by cloning all the sub-results it contains.
        /// The cloned area result is resolved in the specified reference object.
        /// </summary>
        /// <param name="reference">The read reference that the cloned result will be resolved to.</param>
        /// <returns>A cloned area result.</returns>
        private AreaSideResult( IReadReference reference, AreaSideResult toClone ) :
          base( reference, toClone )
        {
            Debugging.AssertObject( reference, "reference sent to AreaSideResult" );
            Debugging.AssertObject( toClone, "toClone sent to AreaSideResult" );

            // Looks up the area in the new reference so the clone does not keep the source model's
            // object.
            mArea = reference.FindObjectByID<Area>( toClone.Area.ID );
            mCore = toClone.mCore;
        }

        public AreaSideResult DeepClone( IReadReference reference )
        {
            Debugging.AssertObject( reference, "reference sent to AreaSideResult.DeepClone" );

            return new AreaSideResult( reference, this );
        }

        /// <summary>
        /// Gets or sets the area on which the area results are calculated
        /// </summary>
        public Area Area
        {
            get { return mArea; }
            set
            {
                // Runs CheckID before the area is replaced.
                CheckID();
                mArea = value;
            }
        }

        protected override void CreateVisual()
        {
            GraphicsFactory?.Invoke( this );
        }

        public IReadOnlyList<ISideResultLocation> UnitResults => mCore.UnitResults;

        public double OverturningMoment => mCore.OverturningMoment;

        public double Resultant( SideUnitResult type ) => mCore.Resultant( type );

        public double Average( SideUnitResult type ) => mCore.Average( type );

        /// <summary>
        /// Comes from the model side, not the core.
        /// </summary>
        public string SideName => ModelObject.Name;

        public IPoint3D StartPoint => mCore.StartPoint;

        public IPoint3D EndPoint => mCore.EndPoint;

        public double X => mCore.X;

        public double Y => mCore.Y;

        public double Z => mCore.Z;

        public double W => mCore.W;

        public double Length => mCore.Length;
    }
}
