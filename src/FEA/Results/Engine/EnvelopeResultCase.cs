/*
 * Tracks the low and high extremes of a load case's results as two ExtremeCase objects that
 * EnvelopeResultCase owns. Extremes are built either by passing whole result cases to
 * ExtractExtremes, where each extreme keeps per-object extreme values through SaveExtreme, or by
 * Superimpose, which adds factored results and picks the target extremes from the source's result
 * type. UpdateExtremes rebuilds both extremes from the current pair. RequiresMinimum decides
 * whether GetCases yields the low extreme and whether the extreme names carry a Low/High suffix.
 */
using System.Collections.Generic;

using IXRARIX.FEA.Load;
using IXRARIX.FEA.Model;
using IXRARIX.Core.Utility;
using IXRARIX.Core.Engineering.Results;

namespace IXRARIX.FEA.Results.Engine
{
	public class EnvelopeResultCase // not a ResultCase for C# reasons
	{
		private LoadCase mOwner;
		/// <summary>
		/// UpdateExtremes replaces these objects instead of changing them, so a caller that kept an
		/// earlier Minimum or Maximum still holds the previous object.
		/// </summary>
		private ExtremeCase mMin, mMax;
		/// <summary>
		/// Kept so that UpdateExtremes can build new extremes for the same owner and model.
		/// </summary>
		private StructuralModel theModel;

		public EnvelopeResultCase( LoadCase owner, StructuralModel model )
		{
			mOwner = owner;
			theModel = model;
			mMin = new ExtremeCase( owner, model, true );
			mMax = new ExtremeCase( owner, model, false );
		}

		public LoadCase Owner
		{
			get { return mOwner; }
		}

		public ResultCase Minimum
		{
			get { return mMin; }
		}

		public ResultCase Maximum
		{
			get { return mMax; }
		}

		/// <summary>
		/// Returns the minimum extreme when the owning case requires one, then the maximum extreme.
		/// </summary>
		public IEnumerable<ResultCase> GetCases()
		{
			// For a SuperpositionLoadCase this follows RequiresEnvelope, and any other owner
			// always gets a low extreme.
			if( RequiresMinimum(Owner) )
				yield return Minimum;

			yield return Maximum;
		}


		#region Mutators

		/// <summary>
		/// Both extremes read every result in rc, and each extreme skips rc if rc is that extreme
		/// itself.
		/// </summary>
		public void ExtractExtremes( ResultCase rc )
		{
			mMin.Update( rc );
			mMax.Update( rc );
		}

		public void UpdateExtremes()
		{
			ExtremeCase old_min = mMin;
			ExtremeCase old_max = mMax;
			mMin = new ExtremeCase( mOwner, theModel, true );
			mMax = new ExtremeCase( mOwner, theModel, false );
			// Both old extremes go into both new ones, so each new extreme sees every value that
			// either old extreme held.
			ExtractExtremes( old_min );
			ExtractExtremes( old_max );
		}

		/// <param name="factor">factor to scale the result by before superimposing, will be
		/// reversed for the min extreme for dynamic response cases</param>
		public void Superimpose( ResultCase c, double factor )
		{
			switch( c.ResultsType )
			{
				case ResultCaseType.Static:
				case ResultCaseType.TimeStep:
					mMin.Superimpose( c, factor );
					mMax.Superimpose( c, factor );
					break;
				// Example: a high-extreme source (IsMinimum false) with factor -2 gives false !=
				// true, so it is added to the low extreme.
				case ResultCaseType.Envelope:
					// An envelope source feeds only the extreme of the same kind once scaled, so a
					// negative factor sends a low extreme to the high side and the reverse.
					if( ( (EnvelopeResultCase.ExtremeCase)c ).IsMinimum != ( factor < 0 ) )
						mMin.Superimpose( c, factor );
					else
						mMax.Superimpose( c, factor );
					break;
				// The high extreme takes the response as scaled and the low extreme takes it with
				// the sign flipped, so factor 1.5 adds +1.5 times the response on the high side
				// and -1.5 times on the low side.
				case ResultCaseType.DynamicResponse:
					mMin.Superimpose( c, -factor );
					mMax.Superimpose( c, factor );
					break;
				// Any other type trips the debug assertion and is otherwise ignored.
				default:
					Debugging.AssertCondition( false, "Bad case type to superimpose" );
					break;
			}
		}

		#endregion



		#region Extreme Case Class

		/// <summary>
		/// One side of an envelope: a ResultCase that always reports the Envelope type and whose
		/// entries are built by Update or Superimpose.
		/// </summary>
		public class ExtremeCase : ResultCase
		{
			private bool mIncludesKg;
			private readonly bool mHasNonlinearElements;
			private readonly IWhen mCaseWhen;
			private readonly bool mIsMinimum;

			public ExtremeCase( LoadCase owner, StructuralModel model, bool isMin )
				: base( owner, model )
			{
				mIsMinimum = isMin;
				mHasNonlinearElements = model.HaveNonlinearElements;
				// Starts false and is raised in Update once a source that includes geometric
				// stiffness has changed a value.
				mIncludesKg = false;

				// Example: owner ID "C1" that requires a minimum gives "C1 Low Extreme" or "C1
				// High Extreme", and otherwise just "C1".
				string p = Owner.ProductID;
				if( RequiresMinimum( owner ) )
					p += IsMinimum ? " Low Extreme" : " High Extreme";

				mCaseWhen = new StringWhen(p);
			}

			public override bool IncludesGeometricK
			{
				get { return mIncludesKg; }
			}

			public override bool HasNonlinearElements
			{
				get { return mHasNonlinearElements; }
			}

			public override ResultCaseType ResultsType
			{
				get { return ResultCaseType.Envelope; }
			}

			public override string FullName
			{
				get
				{
					return CaseWhen.ToString();
				}
			}

			public override IWhen CaseWhen
			{
				get
				{
					return mCaseWhen;
				}
			}

			public bool IsMinimum
			{
				get
				{
					return mIsMinimum;
				}
			}

			protected override PlateResult MakeResult( Plate p )
			{
				return new PlateResult( p, true );
			}

			public void Update( ResultCase rcase )
			{
				// Passing the case to itself does nothing, which lets UpdateExtremes pass an
				// extreme without a self comparison.
				if( rcase == this )
					return;

				bool hasChanged = false;

				// Nodal
				foreach( Node n in theModel.Nodes )
				{
					// The target is requested before the source is checked, so every node asks
					// GetOrAddResult whatever the source holds.
					NodalResult target = GetOrAddResult( n );
					NodalResult source = rcase.Result( n );
					if( source != null )
						hasChanged |= target.SaveExtreme( source, rcase, IsMinimum );
				}

				// Members
				foreach( Member m in theModel.Members )
				{
					MemberResult target = GetOrAddResult( m );
					MemberResult source = rcase.Result( m );
					// Removed members, and removed springs below, are left out of the extremes.
					if( source != null && !source.IsRemoved )
						hasChanged |= target.SaveExtreme( source, rcase, IsMinimum );
				}

				// Plates
				foreach( Plate p in theModel.Plates )
				{
					PlateResult target = GetOrAddResult( p );
					PlateResult source = rcase.Result( p );
					if( source != null )
						hasChanged |= target.SaveExtreme( source, rcase, IsMinimum );
				}

				// Cables
				foreach( Cable c in theModel.Cables )
				{
					CableResult target = GetOrAddResult( c );
					CableResult source = rcase.Result( c );
					if( source != null )
						hasChanged |= target.SaveExtreme( source, rcase, IsMinimum );
				}

				// Springs
				foreach( Spring s in theModel.Springs )
				{
					SpringResult target = GetOrAddResult( s );
					SpringResult source = rcase.Result( s );
					if( source != null && !source.IsRemoved )
						hasChanged |= target.SaveExtreme( source, rcase, IsMinimum );
				}

				// Model Areas
				foreach( ModelArea area in theModel.ModelAreas )
				{
					AreaResult target = GetOrAddResult( area );
					AreaResult source = rcase.Result( area );
					// Areas are the only kind whose target is checked for null before use.
					if( source != null && target != null )
						hasChanged |= target.SaveExtreme( source, rcase, IsMinimum );
				}

				// The geometric-stiffness flag and the plate bearing pressures are refreshed only
				// when some SaveExtreme reported a change, so a case that changes nothing leaves
				// both as they were.
				if( hasChanged )
				{
					mIncludesKg |= rcase.IncludesGeometricK;
					CalculatePlateElementBearingPressures();
				}
			}

			/// <summary>
			/// Unlike Update, this fetches a target only when the source has a result, and it
			/// recomputes bearing pressures on every call. A factor of -1 subtracts c.
			/// </summary>
			public void Superimpose( ResultCase c, double factor )
			{
				foreach( Node n in theModel.Nodes )
				{
					NodalResult source = c.Result( n );
					if( source != null )
					{
						NodalResult target = GetOrAddResult( n );
						target.Superimpose( source, factor );
					}
				}

				foreach( Cable m in theModel.Cables )
				{
					CableResult source = c.Result( m );
					if( source != null )
					{
						CableResult target = GetOrAddResult( m );
						target.Superimpose( source, factor );
					}
				}

				foreach( Member m in theModel.Members )
				{
					MemberResult source = c.Result( m );
					if( source != null )
					{
						MemberResult target = GetOrAddResult( m );
						target.Superimpose( source, factor );
					}
				}

				foreach( Plate p in theModel.Plates )
				{
					PlateResult source = c.Result( p );
					if( source != null )
					{
						PlateResult target = GetOrAddResult( p );
						target.Superimpose( source, factor );
					}
				}

				foreach( Spring s in theModel.Springs )
				{
					SpringResult source = c.Result( s );
					if( source != null )
					{
						SpringResult target = GetOrAddResult( s );
						target.Superimpose( source, factor );
					}
				}

				foreach( ModelArea area in theModel.ModelAreas )
				{
					AreaResult source = c.Result( area );
					if( source != null )
					{
						AreaResult t = GetOrAddResult( area );
						if( t != null )
							t.Superimpose( source, factor );
					}
				}

				CalculatePlateElementBearingPressures();
			}
		}
		#endregion



		/// <summary>
		/// The as-cast also yields null for a null owner, so any owner that is not a
		/// SuperpositionLoadCase requires a minimum.
		/// </summary>
		private static bool RequiresMinimum( LoadCase owner )
		{
			SuperpositionLoadCase c = owner as SuperpositionLoadCase;
			return c != null ? c.RequiresEnvelope : true;
		}
	}
}
