/*
 * Models a result case for an influence line taken at an offset along one member, together with a
 * parent that groups the moving load cases running over that member. Parents are shared:
 * GetOrAddParent builds a candidate from all cases, then reuses any existing parent holding the
 * same set of cases, so members loaded by identical cases end up with one parent. Cloning resolves
 * the member and every moving load case by ID in the target reference.
 */
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using IXRARIX.FEA;
using IXRARIX.FEA.Load;
using IXRARIX.FEA.Results;
using IXRARIX.Core.Interfaces;
using IXRARIX.Core.Units;
using IXRARIX.Core.Utility;
using IXRARIX.VisualAnalysis.Data.Loads;
using IXRARIX.VisualAnalysis.Data.Structure;

namespace IXRARIX.VisualAnalysis.Data.Results
{
    public class InfluenceLineResultCase: ResultCase
    {
        private Member mMember;
        private readonly double mOffset;
        private InfluenceLineParent mParent;

        /// <summary>
        /// Base receives null for its other three arguments; the member, offset and parent supply
        /// this case's identity and its name.
        /// </summary>
        public InfluenceLineResultCase( ResultSet results, Member m, double offset, InfluenceLineParent parent ) : base(results, null, null, null)
        {
            mMember = m;
            mOffset = offset;
            mParent = parent;
        }

        private InfluenceLineResultCase( InfluenceLineResultCase toClone, IReadReference reference ) : base( toClone, reference )
        {
            mMember = reference.FindObjectByID<Member>( toClone.mMember.ID );
            mOffset = toClone.mOffset;
            // Unlike the member, the parent is rebuilt as a new instance whose cases are resolved
            // in the reference, so the clone does not share a parent object with the source.
            mParent = new InfluenceLineParent(toClone.mParent, reference);
        }

        public override ResultCase DeepClone( IReadReference reference ) { return new InfluenceLineResultCase( this, reference ); }

        public Member Member
        {
            get { return mMember; }
            set
            {
                mMember = value;
            }
        }

        public double Offset => mOffset;

        public override IResultParent Parent => mParent;

        public override void SetParent( IResultParent parent )
        {
            // Only an InfluenceLineParent is accepted; any other parent type casts to null before
            // the assertion check.
            var p = parent as InfluenceLineParent;
            Debugging.AssertObject(p, "parent sent to InfluenceLineResultCase");
            mParent = p;
        }

        public override ResultCaseType ResultCaseType => ResultCaseType.InfluenceLine;

        public override bool HasNonlinearElements => false;

        public override bool IncludesGeometricK => false;

        /// <summary>
        /// Offset is formatted in the large length unit with no unit label appended, so the name
        /// reads as the member name followed by a bare number.
        /// </summary>
        public override string FullName => "Influence by member " + mMember.Name + " @ offset " + Unit.show(ETUnit.LENGTH_LARGE_UNIT, mOffset, ETUnitFormat.NICE_UNIT, -1, ETShowUnit.NO_UNIT);
    }

    /// <summary>
    /// Parent for influence line cases; it always reports inclusion in analysis, a null IsValid
    /// result and a fixed name and ID, so its moving load case list is the only data that tells two
    /// parents apart.
    /// </summary>
    public class InfluenceLineParent : IResultParent
    {
        public ImmutableList<MovingLoadCase> MovingLoadCases { get; set; }

        public InfluenceLineParent( IEnumerable<MovingLoadCase> cases )
        {
            MovingLoadCases = cases.ToImmutableList();
        }

        public InfluenceLineParent( InfluenceLineParent toCopy, IReadReference reference )
        {
            MovingLoadCases = toCopy.MovingLoadCases.Select( c => reference.FindObjectByID<MovingLoadCase>( c.ID ) ).ToImmutableList();
        }

        public bool IncludeInAnalysis { get { return true; } set { } }

        public string Information { get { return Name; } }

        public string TypeName { get { return Name; } }

        /// <summary>
        /// Returns this same instance rather than a copy.
        /// </summary>
        public IResultParent Clone() { return this; }

        /// <summary>
        /// Name of this interface derived type.
        /// </summary>
        public string Name { get { return "Influence Line Parent"; } }

        /// <summary>
        /// This should never return anything else
        /// </summary>
        public int ID => 0;

        public string IsValid() { return null; }

        public void PrivateProjectAssignment(IXRARIX.Data.IBaseData data) { }

        /// <summary>
        /// Compares the case lists as sets: order and duplicates are ignored, so [A, B] and [B, A,
        /// A] count as the same parent, while [A] and [A, B] do not because B is left over in one
        /// direction.
        /// </summary>
        public bool IsSameParent(InfluenceLineParent parent )
        {
            //MovingLoadCases that are in one but not the other
            if( MovingLoadCases.Except( parent.MovingLoadCases ).Any() )
            {
                return false;
            }
            if( parent.MovingLoadCases.Except( MovingLoadCases ).Any() )
            {
                return false;
            }
            return true;
        }

        //Creates a new parent given the set of moving loads. Is fairly expensive.
        public static InfluenceLineParent BuildParent( Member m, IEnumerable<MovingLoadCase> allCases )
        {
            // Keeps every case whose moving load members include m, in the order of allCases; a
            // member loaded by no case gets a parent with an empty list.
            return new InfluenceLineParent( allCases.Where( c => c.MovingLoadMembers.Contains( m ) ) );
        }

        public static InfluenceLineParent GetOrAddParent( Member m, IEnumerable<MovingLoadCase> allCases, List<InfluenceLineParent> existingParents )
        {
            // The candidate is built on every call, even when a matching parent already exists,
            // and the search over existingParents is linear.
            var newParent = BuildParent( m, allCases );
            var existing = existingParents.FirstOrDefault( p => p.IsSameParent( newParent ) );
            if( existing != null )
            {
                return existing;
            }
            // Adds the new parent to the caller's list, so later calls for members loaded by the
            // same cases return this instance.
            existingParents.Add( newParent );
            return newParent;
        }
    }
}
