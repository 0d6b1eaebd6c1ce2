using System;
using System.Linq;

using IXRARIX.FEA.Model;
using IXRARIX.Core.Utility;
using IXRARIX.Core.Engineering;
using IXRARIX.Core.Engineering.Results;
using IXRARIX.Core.Interfaces;

namespace IXRARIX.FEA.Results.Engine
{
	/// <summary>
	/// Mutable result for one member, with a builder holding values and an immutable snapshot made
	/// lazily.
	/// </summary>
	public class MemberResult : IMemberResult
	{
		private ImmutableMemberResult mCore;
		private readonly ImmutableMemberResult.Builder mBuilder;
		private readonly Member mMember;
		private bool mIsRemoved;

		public MemberResult( Member member, int locations, IWhen when )
		{
			Debugging.AssertObject( member, "member sent to MemberResult" );
			mMember = member;			
			mIsRemoved = false;
			mBuilder = new ImmutableMemberResult.Builder( mMember.ProductID, locations, member );
			mBuilder.SetSimpleWhen( when );
			mCore = null;
		}

		public Member Member
		{
			get { return mMember; }
		}

		public bool IsRemoved
		{
			get { return mIsRemoved; }
			set { mIsRemoved = value;}
		}

		public ImmutableMemberResult Core
		{
			get
			{
				// The snapshot is cached until a setter or SaveExtreme clears it; every mutator
				// must reset it to null.
				mCore = mCore ?? mBuilder.ToImmutable();
				return mCore;
			}
		}

		public void ToggleSignConvention()
		{
			mCore = null;
			mBuilder.ToggleSignConvention();
		}



		#region ILineResult Members
		public string MemberName { get { return mMember.ProductID; } }

		public double Length { get { return mMember.Length; } }

		public ILine3D UndisplacedLocation { get { return mMember; } }

		public int Locations
		{
			get { return mBuilder.Locations; }
		}
		public double Offset( int location ) { return this.EvenlySpacedOffset( location ); }

		public double this[MemberDisplacement type, int location]
		{
			get
			{
				return mBuilder[type, location ];
			}
		}

		public double this[MemberForce type, int location]
		{
			get { return mBuilder[type, location ]; }
		}

		public double this[MemberStress type, int location]
		{
			get { return mBuilder[type, location ]; }
		}
		#endregion



		#region Mutators

		/// <summary>
		/// Superimposes the given result within a factor.
		/// </summary>
		/// <remarks>
		/// Assumes that the results are related by types and can be directly added.
		/// </remarks>
		/// <param name="cr">the result to superimpose</param>
		/// <param name="factor">the factor to multiply by before superimposing</param>
		internal void Superimpose( MemberResult cr, double factor )
		{
			// Now do displacements
			double[] my_displace = this.GetRawDisplacementVector();
			double[] your_displace = cr.GetRawDisplacementVector();
			if( my_displace.Length == your_displace.Length )
			{
				for( int i = 0; i < my_displace.Length; i++ )
					my_displace[i] += your_displace[i] * factor;			
			}
			else
			{
				// they are different so interpolate= sum from the smaller (other) member.

				// take rows from Your's matrix and interpolate them to the number of rows my member has
				int other_forces = your_displace.Length / cr.Locations;

				for( int a = 0; a < other_forces; a++ )
				{
					// take the next row of your matrix
					double[] y = new double[cr.Locations];
					for( int b = 0; b < cr.Locations; b++ )
						y[b] = your_displace[a + b * other_forces];

					Func<int, double> function = k => y[k];

					// for each row, interpolate and add it in the my matrix
					for( int b = 0; b < Locations; b++ )
					{
						// 1st convert my value for b to a similar value in your member
						double c = (double)b / (Locations - 1);
						double result = LineResultExtensions.Interpolate( function, c, y.Length, 1.0 );

						// now sum the interpolated value into my row
						my_displace[a + b * other_forces] += result * factor;
					}
				}
			}
			// finally add them back into my results
			this.SetRawDisplacements( my_displace );



			// Now do forces
			double[] my_forces = this.GetRawForceVector();
			double[] your_forces = cr.GetRawForceVector();
			if( my_forces.Length == your_forces.Length )
			{
				for( int i = 0; i < my_forces.Length; i++ )
					my_forces[i] += your_forces[i] * factor;
			}
			else						// else interpolate.
			{
				// they are different so interpolate= sum from the smaller (other) member.

				// take rows from Your's matrix and interpolate them to the number of rows my member has
				int other_forces = your_forces.Length / cr.Locations;

				for( int a = 0; a < other_forces; a++ )
				{
					// take the next row of your matrix
					double[] y = new double[cr.Locations];
					for( int b = 0; b < cr.Locations; b++ )
						y[b] = your_forces[a + b * other_forces];

					Func<int, double> function = k => y[k];

					// for each row, interpolate and add it in the my matrix
					for( int b = 0; b < Locations; b++ )
					{
						// 1st convert my value for b to a similar value in your member
						double c = (double)b / (Locations - 1);
						double result = LineResultExtensions.Interpolate( function, c, y.Length, 1.0 );

						// now sum the interpolated value into my row
						my_forces[a + b * other_forces] += result * factor;
					}
				}
			}
			// finally add them back into my results
			this.SetRawForces( my_forces );
		}

		internal double[,] GetRawDisplacements()
		{
			int numDisplacements = MemberResultExtensions.Displacements.Count();
			double[,] result = new double[Locations, numDisplacements];
			for( int i = 0; i < Locations; i++ )
				for( int j = 0; j < numDisplacements; j++ )
				{
					MemberDisplacement theType = (MemberDisplacement)j;
					result[i, j] = mBuilder[theType, i];
				}

			return result;
		}

		internal double[] GetRawDisplacementVector()
		{
			return DoubleUtility.VectorConverter( this.GetRawDisplacements(), Locations, MemberResultExtensions.Displacements.Count() );
		}

		internal void SetRawDisplacements( double[,] displacements )
		{
			int numDisplacements = MemberResultExtensions.Displacements.Count();
			DoubleUtility.AssertArraySize( displacements, Locations, numDisplacements, "displacements in MemberResult.SetRawDisplacements" );

			mCore = null;
			for( int i = 0; i < Locations; i++ )
				for( int j = 0; j < numDisplacements; j++ )
				{
					MemberDisplacement theType = (MemberDisplacement)j;
					mBuilder[theType, i] = displacements[i, j];
				}
		}

		internal void SetRawDisplacements( double[] displacements )
		{
			this.SetRawDisplacements( DoubleUtility.ArrayConverter( displacements, Locations, MemberResultExtensions.Displacements.Count() ) );
		}

		internal double[,] GetRawForces()
		{
			int numForces = MemberResultExtensions.Forces.Count();
			double[,] result = new double[Locations, numForces];
			for( int i = 0; i < Locations; i++ )
				for( int j = 0; j < numForces; j++ )
				{
					MemberForce theType = (MemberForce)j;
					result[i, j] = mBuilder[theType, i];
				}

			return result;
		}

		internal double[] GetRawForceVector()
		{
			return DoubleUtility.VectorConverter( this.GetRawForces(), Locations, MemberResultExtensions.Forces.Count() );
		}

		internal void SetRawForces( double[,] forces )
		{
			int numForces = MemberResultExtensions.Forces.Count();
			DoubleUtility.AssertArraySize( forces, Locations, numForces, "forces in MemberResult.SetRawForces" );

			mCore = null;
			for( int i = 0; i < Locations; i++ )
				for( int j = 0; j < numForces; j++ )
				{
					MemberForce theType = (MemberForce)j;
					mBuilder[theType, i] = forces[i, j];
				}
			// Stresses follow from the forces, so they are rebuilt whenever the forces change.
			CalculateStresses();
		}

		internal void SetRawForces( double[] forces )
		{
            SetRawForces(DoubleUtility.ArrayConverter( forces, Locations, MemberResultExtensions.Forces.Count() ) );
		}

		internal void SetRawResult( double value, MemberForce mf, int iLoc )
		{
			Debugging.AssertCondition( iLoc >= 0 && iLoc < Locations, "Bad location in meber SetRawForces" );

			mCore = null;
			mBuilder[mf, iLoc] = value;
			CalculateStresses();
		}

		internal void SetRawResult( double value, MemberDisplacement md, int iLoc )
		{
			Debugging.AssertCondition( iLoc >= 0 && iLoc < Locations, "Bad location in meber SetRawForces" );

			mCore = null;
			mBuilder[md, iLoc] = value;
		}

		internal bool SaveExtreme( MemberResult other, ResultCase rcase, bool isMinimum )
		{
			mCore = null;
			// The snapshot is cleared before comparing because the builder may take new extreme
			// values.
			return mBuilder.SaveExtreme( other.mBuilder, isMinimum );
		}

		private void CalculateStresses()
		{
			for( int i = 0; i < Locations; i++ )
			{
				// Locations are evenly spaced along the length; with 5 locations on a member 8
				// long, i = 1 lies at 2.
				double position = (double)i / (Locations - 1) * Length;
				MemberShape shape = Member.ShapeAtOffset( position );
				foreach( MemberStress ms in MemberResultExtensions.Stresses )
					mBuilder[ms,i] = mMember.IsARigidLink ? 0.0 : CalculateStress( i, ms, shape );
			}
		}

		/// <summary>
		/// calculates the given stress
		/// </summary>
		/// <remarks>used in the result engine</remarks>
		/// <param name="loc">the output location index</param>
		/// <param name="type">the type of stress to calculate</param>
		/// <param name="shape">the properties of the section at the location</param>
		/// <returns>the value of the stress</returns>
		private double CalculateStress( int loc, MemberStress type, MemberShape shape )
		{
			Debugging.AssertCondition( loc >= 0, "negative location sent to MemberForceResult.CalculateStress" );
			Debugging.AssertCondition( loc < Locations, "out of bounds location sent to MemberForceResult.CalculateStress" );

			switch( type )
			{
				case MemberStress.Fa:
					return mBuilder[MemberForce.Fx, loc] / shape.A;

				case MemberStress.Fbpz:
					// Bending about one axis gives opposite signs on the two faces, so the bottom
					// face terms are negated against the top ones.
					return mBuilder[MemberForce.My, loc] / shape.SYTop;

				case MemberStress.Fbmz:
					return -mBuilder[MemberForce.My, loc] / shape.SYBot;

				case MemberStress.Fbpy:
					return -mBuilder[MemberForce.Mz, loc] / shape.SZTop;

				case MemberStress.Fbmy:
					return mBuilder[MemberForce.Mz, loc] / shape.SZBot;

				// Combined stress at each corner is the axial stress plus the bending stress on
				// the matching faces; for example Fa = 10, Fbpz = 5 and Fbpy = -3 give 12.
				case MemberStress.Fcpzpy:
					double fcpzpy = CalculateStress( loc, MemberStress.Fa, shape );
					fcpzpy += CalculateStress( loc, MemberStress.Fbpz, shape );
					fcpzpy += CalculateStress( loc, MemberStress.Fbpy, shape );
					return fcpzpy;

				case MemberStress.Fcpzmy:
					double fcpzmy = CalculateStress( loc, MemberStress.Fa, shape );
					fcpzmy += CalculateStress( loc, MemberStress.Fbpz, shape );
					fcpzmy += CalculateStress( loc, MemberStress.Fbmy, shape );
					return fcpzmy;

				case MemberStress.Fcmzpy:
					double fcmzpy = CalculateStress( loc, MemberStress.Fa, shape );
					fcmzpy += CalculateStress( loc, MemberStress.Fbmz, shape );
					fcmzpy += CalculateStress( loc, MemberStress.Fbpy, shape );
					return fcmzpy;

				case MemberStress.Fcmzmy:
					double fcmzmy = CalculateStress( loc, MemberStress.Fa, shape );
					fcmzmy += CalculateStress( loc, MemberStress.Fbmz, shape );
					fcmzmy += CalculateStress( loc, MemberStress.Fbmy, shape );
					return fcmzmy;

				// The maximum and minimum combined stresses are taken over the four corner
				// combinations.
				case MemberStress.Fcmax:
					return DoubleUtility.Max( CalculateStress( loc, MemberStress.Fcpzpy, shape ),
					                          CalculateStress( loc, MemberStress.Fcpzmy, shape ),
					                          CalculateStress( loc, MemberStress.Fcmzpy, shape ),
					                          CalculateStress( loc, MemberStress.Fcmzmy, shape ) );

				case MemberStress.Fcmin:
					return DoubleUtility.Min( CalculateStress( loc, MemberStress.Fcpzpy, shape ),
					                          CalculateStress( loc, MemberStress.Fcpzmy, shape ),
					                          CalculateStress( loc, MemberStress.Fcmzpy, shape ),
					                          CalculateStress( loc, MemberStress.Fcmzmy, shape ) );
			}

			// Reached only for a stress type with no case in the switch.
			throw new IXRARIXException( "add a new MemberStress?" );
		}
		#endregion



        public IWhen When(MemberDisplacement type, int location)
        {
            return mBuilder.When(type, location);
        }

        public IWhen When(MemberForce type, int location)
        {
            return mBuilder.When(type, location);
        }

        public IWhen When(MemberStress type, int location)
        {
            return mBuilder.When(type, location);
        }
    }
}
