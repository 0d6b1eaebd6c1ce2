/*
 * Turns one area load into generated loads on either plates or line members. GenerateLoads is the
 * entry point. It clears earlier results and then takes one of two paths. On the plate path, each
 * plate parallel to the area gets corner magnitudes, either read directly or sampled on a grid. On
 * the member path, in-plane members are projected onto span and perpendicular-span axes and
 * shifted so their bounding box starts at zero. integrateLoads then walks a sample grid, hands
 * each strip of load to the nearest member through closestMembers, crossX, crossY and
 * addToMemberLoad, and fills per-member section arrays. createLoads checks totals and fits linear
 * member loads in generateMemberLoads. Both phases rely on shared fields (mMemberArray, mWidth,
 * mHeight, mShiftX, mShiftY, mTotalLoad) set earlier in GenerateLoads.
 */
using IXRARIX.Core.Engineering.Plate;
using IXRARIX.Core.Geometry;
using IXRARIX.Core.Interfaces;
using IXRARIX.Core.Units;
using IXRARIX.Core.Utility;
using System.Collections.Generic;
using System.Linq;

namespace IXRARIX.FEA.LoadGeneration
{
	/// <summary>
	/// This class generates the loads on the members in an AreaLoad.
	/// </summary>
	/// <remarks>
	/// A small structure is there to record the orientation and other bits of information about a member.
	/// </remarks>
	public class AreaLoadGenerator<TLoad, TMember, TPlate>
		where TLoad : IAreaLoad
		where TMember : IID, ILine3D, IName
		where TPlate : IID, IPlate
	{
		/// <summary>
		/// Selects the axis along which a sample travels to reach a member. SPAN_DIRECTION looks
		/// along local x (the span) at a fixed y, using crossX. PERPENDICULAR_DIRECTION looks along
		/// local y at a fixed x, using crossY.
		/// </summary>
		private enum ETSpanDirection
		{
			SPAN_DIRECTION, PERPENDICULAR_DIRECTION
		}

		private readonly TLoad mAreaLoad;
		/// <summary>
		/// One entry per member chosen for loading, holding its local coordinates and its load
		/// section array. It is built only on the member path of GenerateLoads, and integrateLoads
		/// and createLoads index it by position.
		/// </summary>
		private MemberData[] mMemberArray;
		/// <summary>
		/// Extent, along the span and perpendicular axes, of the combined bounding box of the
		/// loaded members and the area corners. The integration grid runs from 0 to these limits.
		/// </summary>
		private double mWidth, mHeight;
		/// <summary>
		/// Minimum span and perpendicular coordinates of that box. They are subtracted from member
		/// coordinates and added back whenever a grid point is mapped to a global point.
		/// </summary>
		private double mShiftX, mShiftY;
		/// <summary>
		/// Global X, Y and Z sums of the generated force. They are zeroed at the start of each
		/// GenerateLoads call, not in ClearResults.
		/// </summary>
		private readonly double[] mResultants = new double[3];
		/// <summary>
		/// mTotalLoad sums the force integrateLoads assigned to some member. mTotalMissingLoad sums
		/// the force at samples where no member was found in any searched direction.
		/// </summary>
		private double mTotalLoad, mTotalMissingLoad;
		private readonly List<string> mErrors = new List<string>();
		private readonly List<string> mWarnings = new List<string>();
		/// <summary>
		/// Largest relative mismatch between expected and generated member totals seen by
		/// createLoads. ClearResults resets it to zero.
		/// </summary>
		private double mMaxMissing;
		private readonly List<AreaPlateLoad> mPlateLoads = new List<AreaPlateLoad>();
		private readonly List<AreaMemberLoad> mMemberLoads = new List<AreaMemberLoad>();
		/// <summary>
		/// mSmall and mSmallLoad are tolerances used by the member-load fitting and by NoNoise.
		/// createLoads reassigns them from the load per unit member length before any fitting runs.
		/// </summary>
		private double mSmall = 0.00005;
		private double mSmallLoad = 0.001;
		/// <summary>
		/// Target number of grid samples over the member bounding box. It is the square of a
		/// density chosen in GetIntegrationPointCount.
		/// </summary>
		private int mIntegrationPointCount;
		private readonly AreaLoadDirection mLoadDirection;
		/// <summary>
		/// mPerpSpan is the area normal crossed with the span direction, giving the second in-plane
		/// axis of the local frame.
		/// </summary>
		private readonly IVector3D mAreaNormal, mSpanDirection, mPerpSpan;
		/// <summary>
		/// Area normal components scaled by the plane's distance to origin. Adding them to a point
		/// rebuilt from span and perpendicular coordinates moves it off the origin plane and onto
		/// the area's plane.
		/// </summary>
		private readonly double mAreaNormalXPlaneD, mAreaNormalYPlaneD, mAreaNormalZPlaneD;
		/// <summary>
		/// Nullable tolerance passed to the area hit test. InPlane substitutes 0.1 when it is null,
		/// and CrossesArea substitutes 0.
		/// </summary>
		private readonly double? mInPlaneTolerance;
		private readonly ILoadCriteria mCriteria;

		/// <summary>
		/// Create a new instance of the AreaLoadGenerator class.
		/// </summary>
		/// <param name="load">The area load to be generated.  Has a member LoadItems array.</param>
		/// <param name="inPlaneTolerance">Tolerance for testing if a line is in the plane.</param>
		/// <param name="criteria">The load criteria used for load generation.</param>
		public AreaLoadGenerator( TLoad load, double? inPlaneTolerance, ILoadCriteria criteria )
		{
			// Both the load and the criteria are dereferenced right away (Direction, Boundary) or
			// on every magnitude lookup, so they are asserted first.
			IXRARIX.Core.Utility.Debugging.AssertObject( load, "area load sent to AreaLoadGenerator" );
			IXRARIX.Core.Utility.Debugging.AssertObject( criteria, "criteria load sent to AreaLoadGenerator" );

			mAreaLoad = load;
			mWidth = 0;
			mHeight = 0;
			mShiftX = 0;
			mShiftY = 0;
			mTotalLoad = 0;
			mTotalMissingLoad = 0;

			mLoadDirection = mAreaLoad.Direction;
			mAreaNormal = mAreaLoad.Boundary.Normal;
			// The span direction must be known before mPerpSpan, because the perpendicular axis is
			// derived from it.
			mSpanDirection = GetSpanDirection( mAreaLoad );
			mPerpSpan = mAreaNormal.Cross( mSpanDirection );

			// The three offset components are computed once here because every grid point, in both
			// the plate and member paths, adds them.
			double areaNormalDistanceToOrigin = mAreaLoad.Boundary.Plane.DistanceToOrigin;
			this.mAreaNormalXPlaneD = mAreaNormal.X * areaNormalDistanceToOrigin;
			this.mAreaNormalYPlaneD = mAreaNormal.Y * areaNormalDistanceToOrigin;
			this.mAreaNormalZPlaneD = mAreaNormal.Z * areaNormalDistanceToOrigin;

			this.mInPlaneTolerance = inPlaneTolerance;
			this.mCriteria = criteria;
		}

		/// <summary>
		/// Accesses a list of the member loads.
		/// </summary>
		public IEnumerable<AreaMemberLoad> MemberLoads { get { return mMemberLoads; } }

		/// <summary>
		/// Accesses a list of the plate loads.
		/// </summary>
		public IEnumerable<AreaPlateLoad> PlateLoads { get { return mPlateLoads; } }

		/// <summary>
		/// Get the error messages after load generation has finished.
		/// </summary>
		public IReadOnlyList<string> Errors { get { return mErrors; } }

		/// <summary>
		/// The biggest disagreement between expected load total and generated load total.
		/// </summary>
		public double MaxMissing { get { return mMaxMissing; } }

		/// <summary>
		/// List of warnings generated during load generation.
		/// </summary>
		public IReadOnlyList<string> Warnings { get { return mWarnings; } }

		/// <summary>
		/// Accesses the load to be generated.
		/// </summary>
		public TLoad Load { get { return mAreaLoad; } }

		/// <summary>
		/// Generates the load to be generated.
		/// </summary>
		/// <param name="plates"> The plates in the model</param>
		/// <param name="members">The members in the model</param>
		/// <param name="checkStopFlag">Callback to perform checks and cancel button that can stop the generation mid-way</param>
		/// <returns>true if loading worked, false if there was an error</returns>
		/// <exception cref="IXRARIX.Core.Utility.IXRARIXCancelException">Thrown if stopping button is notified</exception>
		public bool GenerateLoads( IEnumerable<TPlate> plates, IEnumerable<TMember> members, Performance level, System.Action checkStopFlag )
		{
			// Empties the error, warning and load lists from any earlier call, so results of a
			// previous GenerateLoads on this instance are lost.
			ClearResults();

			for( int j = 0; j < 3; j++ )
			{
				mResultants[j] = 0;
			}

			// The density depends on the member count even when plates are loaded. For example,
			// Auto with 1500 members gives 100 squared, or 10000 samples.
			mIntegrationPointCount = GetIntegrationPointCount( members.Count(), level );

			// member positioning and direction vectors...
			int plateCount = 0;
			// An area load feeds either plates or members, never both. LoadPlates selects the
			// branch.
			if( mAreaLoad.LoadPlates )
			{
				int nPlates = plates.Count();

				foreach( TPlate thePlate in plates )
				{
					checkStopFlag();
					if( thePlate != null )
					{
						// Corners are copied into an array sized by NodeCount. The four-entry load
						// arrays below hold one value per corner, so this path expects at most
						// four nodes.
						IPoint3D[] platePoints = new IPoint3D[ thePlate.NodeCount() ];
						int pI = 0;
						foreach( IPoint3D corner in thePlate.CornerPoints )
						{
							platePoints[ pI ] = corner;
							++pI;
						}

						// Plates whose normal is not parallel to the area normal (either sense)
						// are skipped without a warning.
						Vector3D platePlaneNormal = new Vector3D( thePlate.Normal );

						if( platePlaneNormal.IsParallel( mAreaNormal ) )
						{
							int n = thePlate.NodeCount();
							ETAreaHit[] hitResults = new ETAreaHit[ thePlate.NodeCount() ];

							int hitFieldCount = 0;
							// Each corner is classified against the area. A null corner stays
							// NO_HIT, and only area or corridor hits count toward hitFieldCount.
							for( int j = 0; j < thePlate.NodeCount(); j++ )
							{
								hitResults[ j ] = ETAreaHit.NO_HIT;
								if( platePoints[ j ] != null )
								{
									hitResults[ j ] = HitTest( platePoints[ j ] );
								}
								if( hitResults[ j ] == ETAreaHit.AREA_HIT || hitResults[ j ] == ETAreaHit.CORRIDOR_HIT )
								{
									hitFieldCount++;
								}
							}

							int totalCount = thePlate.NodeCount();
							int inPlateCount = 0;

							// The plate polygon is used twice: for the area-corner containment
							// test and for keeping only samples that fall inside the plate.
							Polygon3D pyg = Polygon3D.TryConstructPolygon3D( platePoints );
							Debugging.CheckCondition( pyg != null );
							Debugging.CheckCondition( pyg.IsWellDefined );

							// When no plate corner lies in the field, the area may still sit
							// inside the plate. Counting area corners that the plate contains
							// catches that case.
							if( hitFieldCount == 0 )
							{
								for( int areaCorner = 0; areaCorner < mAreaLoad.Boundary.CornerCount; areaCorner++ )
								{
									IPoint3D point = mAreaLoad.Boundary.Corner( areaCorner );
									if( point != null )
									{
										if( pyg.IsPointContained( point, true ) )
										{
											inPlateCount++;
										}
									}
								}
							}

							// Every corner lies in the field, so the load is read directly at each
							// corner with no sampling.
							if( hitFieldCount == totalCount )
							{
								plateCount++;
								Plane3D platePlane = new Plane3D( platePoints[ 0 ], platePoints[ 1 ], platePoints[ 2 ] );
								// The sign is +1 when the plate's winding normal agrees with the
								// area normal and -1 when it is opposite. It keeps the applied
								// pressure pointing along the area's sense.
								double platePlaneSign = System.Math.Sign( platePlane.Normal.Dot( mAreaNormal ) );

								double[] newLoad = new double[ 4 ];
								double newLoadSum = 0;
								int numberOfLoadSections = 0;

								for( int pointIndex = 0; pointIndex < totalCount; pointIndex++ )
								{
									if( platePoints[ pointIndex ] != null )
									{
										// Corner magnitudes are summed for the average used in the
										// resultant below.
										newLoad[ pointIndex ] = mAreaLoad.MagnitudeAtPoint( platePoints[ pointIndex ], hitResults[ pointIndex ], mCriteria );
										newLoadSum += newLoad[ pointIndex ];
										numberOfLoadSections++;
									}
								}

								for( int pointIndex = 0; pointIndex < totalCount; pointIndex++ )
								{
									newLoad[ pointIndex ] *= platePlaneSign;
								}

								// AddPlateLoad drops this entry when every corner magnitude is
								// zero.
								AreaPlateLoad theLoad = new AreaPlateLoad( thePlate, thePlate.ID, mAreaLoad.ID, newLoad );
								AddPlateLoad( theLoad );

								if( numberOfLoadSections > 0 )
								{
									newLoadSum /= numberOfLoadSections;
									// The average corner intensity times the plate area gives the
									// force. For example, corners 2, 2, 3 and 3 on a plate of area
									// 4 give 2.5 × 4 = 10 along the plate normal, times the sign.
									double resultant = newLoadSum * thePlate.Area * platePlaneSign;
									mResultants[ 0 ] += resultant * platePlane.Normal.X;
									mResultants[ 1 ] += resultant * platePlane.Normal.Y;
									mResultants[ 2 ] += resultant * platePlane.Normal.Z;
								}
							}
							else if( ( ( inPlateCount > 0 ) || ( hitFieldCount > 0 ) ) )
							{
								// the plate spans the area boundary...
								// do numeric solution...
								plateCount++;

								// Partial coverage: the plate straddles the area boundary or
								// contains part of it. The covered force is found by sampling a
								// grid over the plate's rectangle in the area's local frame.
								double areaNormalX = mAreaNormal.X;
								double areaNormalY = mAreaNormal.Y;
								double areaNormalZ = mAreaNormal.Z;

								// Large sentinels, so the first projected corner sets the min and
								// max.
								double minDot = 100000000000000000000.0; //1e20
								double maxDot = -minDot;
								double minCrossDot = minDot;
								double maxCrossDot = maxDot;
								double spanDirectionX = mSpanDirection.X;
								double spanDirectionY = mSpanDirection.Y;
								double spanDirectionZ = mSpanDirection.Z;
								double mat00 = spanDirectionX;
								double mat01 = spanDirectionY;
								double mat02 = spanDirectionZ;
								// mat03 to mat05 equal normal × span. These are the same
								// components as mPerpSpan, written out so the inner loop avoids
								// vector calls.
								double mat03 = areaNormalY * spanDirectionZ - areaNormalZ * spanDirectionY;
								double mat04 = areaNormalZ * spanDirectionX - areaNormalX * spanDirectionZ;
								double mat05 = areaNormalX * spanDirectionY - areaNormalY * spanDirectionX;

								double[] newLoad = new double[ 4 ];
								double[] dots = new double[ 4 ];
								double[] crossDots = new double[ 4 ];
								for( int pointIndex = 0; pointIndex < platePoints.Length; pointIndex++ )
								{
									newLoad[ pointIndex ] = 0;

									if( platePoints[ pointIndex ] != null )
									{
										double x = platePoints[ pointIndex ].X;
										double y = platePoints[ pointIndex ].Y;
										double z = platePoints[ pointIndex ].Z;

										// dots holds each corner's span coordinate and crossDots
										// its perpendicular coordinate. Their ranges give the
										// plate's bounding rectangle in the local frame.
										dots[ pointIndex ] = mSpanDirection.X * x + mSpanDirection.Y * y + mSpanDirection.Z * z;
										crossDots[ pointIndex ] = mat03 * x + mat04 * y + mat05 * z;

										minDot = System.Math.Min( minDot, dots[ pointIndex ] );
										maxDot = System.Math.Max( maxDot, dots[ pointIndex ] );
										minCrossDot = System.Math.Min( minCrossDot, crossDots[ pointIndex ] );
										maxCrossDot = System.Math.Max( maxCrossDot, crossDots[ pointIndex ] );
									}
								}

								double dotGridSize = maxDot - minDot;
								double crossDotGridSize = maxCrossDot - minCrossDot;
								double totalGridSize = dotGridSize * crossDotGridSize;

								// Aims at about 1000 cells over the rectangle. For example, a 4 by
								// 2.5 rectangle (area 10) gives sqrt(100) = 10 samples per unit,
								// so 40 × 25 = 1000 cells.
								double numberOfPointsPerArea = System.Math.Sqrt( 1000.0 / totalGridSize );

								// mat03..05 is normal × span. Projecting onto it and onto the span
								// gives in-plane coordinates. The offset along the normal is
								// added back below, so the sample points lie in the area's plane.
								double totalints = ( int ) ( dotGridSize * numberOfPointsPerArea );
								double vertints = ( int ) ( crossDotGridSize * numberOfPointsPerArea );

								// A floor of 10 cells per axis keeps thin plates sampled. For
								// example, a 100 by 0.1 strip would otherwise get a single row.
								if( totalints < 10 )
									totalints = 10;
								if( vertints < 10 )
									vertints = 10;

								// proportional grid...
								double dotIncrement = dotGridSize / totalints;
								double crossDotIncrement = crossDotGridSize / vertints;

								double loadSum = 0;
								// Samples sit at cell centres, half an increment in from the
								// minimum. Each one stands for a dotIncrement by crossDotIncrement
								// patch.
								double dotFirst = minDot + ( dotIncrement / 2.0 ),
									 crossDotFirst = minCrossDot + ( crossDotIncrement / 2.0 );

								for( double dotIndex = dotFirst; dotIndex <= maxDot; dotIndex += dotIncrement )
								{
									for( double crossDotIndex = crossDotFirst; crossDotIndex <= maxCrossDot; crossDotIndex += crossDotIncrement )
									{
										// The local coordinates are mapped back to a global point
										// on the area plane through the span axis, the
										// perpendicular axis and the plane offset.
										double xPoint = dotIndex * mat00 + crossDotIndex * mat03 + mAreaNormalXPlaneD;
										double yPoint = dotIndex * mat01 + crossDotIndex * mat04 + mAreaNormalYPlaneD;
										double zPoint = dotIndex * mat02 + crossDotIndex * mat05 + mAreaNormalZPlaneD;

										Point3D pnt = new Point3D( xPoint, yPoint, zPoint );

										double loadIntensity = 0;
										// Samples outside the field, such as misses or holes,
										// carry no load and are skipped before the plate
										// containment test.
										ETAreaHit hitResult = HitTest( pnt );
										if( hitResult == ETAreaHit.AREA_HIT || hitResult == ETAreaHit.CORRIDOR_HIT )
										{
											loadIntensity = mAreaLoad.MagnitudeAtPoint( pnt, hitResult, mCriteria );
										}
										else
										{
											continue;
										}

										if( pyg.IsPointContained( pnt, true ) )
										{
											// Force for this cell is the sampled intensity times
											// the cell area. loadSum accumulates the force that
											// falls on the plate.
											double pointLoadValue = loadIntensity * dotIncrement * crossDotIncrement;
											loadSum += pointLoadValue;
											// Corner weights favour nearer corners. For example,
											// distances 1, 2, 3 and 4 (sum 10) give weights (9, 8,
											// 7, 6) / 10 / 4, that is 0.225, 0.2, 0.175 and 0.15.
											double[] tempLoadForDistributions = new double[ 4 ];
											double distSum = 0;
											for( int pIndex = 0; pIndex < platePoints.Length; pIndex++ )
											{
												if( platePoints[ pIndex ] != null )
												{
													tempLoadForDistributions[ pIndex ] = pnt.DistanceTo( platePoints[ pIndex ] );
												}
												else
												{
													tempLoadForDistributions[ pIndex ] = 0;
												}
												distSum += tempLoadForDistributions[ pIndex ];
											}

											for( int pIndex = 0; pIndex < platePoints.Length; pIndex++ )
											{
												double dist = ( distSum - tempLoadForDistributions[ pIndex ] ) / distSum / totalCount;
												newLoad[ pIndex ] += pointLoadValue * dist;
											}
										}
									}
								}

								// The sampled force is spread as a uniform pressure over the whole
								// plate area. Each non-null corner gets the same value and null
								// corners stay zero.
								if( !DoubleUtility.IsZero( loadSum ) && thePlate.Area > 0 )
								{
									double faceLoad = loadSum / thePlate.Area;

									Plane3D platePlane = new Plane3D( platePoints[ 0 ], platePoints[ 1 ], platePoints[ 2 ] );
									double platePlaneSign = System.Math.Sign( platePlane.Normal.Dot( mAreaNormal ) );

									double[] loadsToApply = new double[ 4 ];

									for( int pointIndex = 0; pointIndex < platePoints.Length; pointIndex++ )
									{
										if( platePoints[ pointIndex ] != null )
										{
											loadsToApply[ pointIndex ] = faceLoad;
										}
										loadsToApply[ pointIndex ] *= platePlaneSign;
									}

									AreaPlateLoad theLoad = new AreaPlateLoad( thePlate, thePlate.ID, mAreaLoad.ID, loadsToApply );
									AddPlateLoad( theLoad );

									// The resultant uses the sampled force directly, signed and
									// directed along the plate normal as in the full-coverage
									// case.
									mResultants[ 0 ] += loadSum * platePlaneSign * platePlane.Normal.X;
									mResultants[ 1 ] += loadSum * platePlaneSign * platePlane.Normal.Y;
									mResultants[ 2 ] += loadSum * platePlaneSign * platePlane.Normal.Z;
								} // if load sum...
							}
						}// if normals... 
					} // if plate != null
				} // loop plates

				// Loading no plate is reported as a warning, and the call still returns true.
				if( plateCount == 0 )
				{
					mWarnings.Add( "Area Load on area '" + mAreaLoad.AreaName + "' of load case '" + mAreaLoad.LoadCaseName + "' is " +
									 "set up to load plates, but no plates have been loaded." );
					return true;
				}
			}
			else // it must be loading members...
			{
				// make sure the span direction lies in the plane of the area...
				double spanDotArea = mSpanDirection.Dot( mAreaNormal );
				// A span direction with a normal component beyond the boundary's close tolerance
				// cannot be projected consistently, so generation stops with an error.
				if( !spanDotArea.IsZeroWithTolerance( mAreaLoad.Boundary.CloseTolerance ) )
				{
					mErrors.Add( "The span direction of '" + mSpanDirection.PrintVector() + "' for the area load on area '" + mAreaLoad.AreaName + "' of load case '" + mAreaLoad.LoadCaseName + "' does not lie in the plane of the area." );
					return false;
				}

				List<TMember> membersToLoad = new List<TMember>();

				// LoadMember keeps a member only if it lies in the area plane and either has both
				// ends in the field or crosses the boundary. The stop callback is checked for each
				// member.
				foreach( TMember mem in members )
				{
					checkStopFlag();
					Debugging.AssertObject( mem, "member in AreaLoadGenerator" );
					if( LoadMember( mem ) )
					{
						membersToLoad.Add( mem );
					}
				}

				// As with plates, finding nothing to load is a warning and not a failure.
				if( membersToLoad.Count == 0 )
				{
					mWarnings.Add( "Area Load on area '" + mAreaLoad.AreaName + "' of load case '" + mAreaLoad.LoadCaseName + "' is " +
									 "set up to load members, but no members have been loaded." );
					return true;
				}

				// The bounding box starts with large sentinels and grows over member ends and area
				// corners in the local frame.
				double minSpan = 100000000000000000000.0; //1e20
				double maxSpan = -minSpan;
				double minPerpSpan = minSpan;
				double maxPerpSpan = maxSpan;
				mMemberArray = new MemberData[ membersToLoad.Count ];

				for( int i = 0; i < membersToLoad.Count; i++ )
				{
					checkStopFlag();

					TMember mem = membersToLoad[ i ];

					Debugging.AssertCondition( mem != null, "line does not exist" );

					double[] memberSpanCoords = new double[ 2 ];
					double[] memberPerpSpanCoords = new double[ 2 ];

					for( int pointIndex = 0; pointIndex < 2; pointIndex++ )
					{
						// Both ends are projected onto the span axis (x) and the perpendicular
						// axis (y). MemberData stores these untranslated values.
						IPoint3D p = pointIndex == 0 ? mem.StartPoint : mem.EndPoint;

						memberSpanCoords[ pointIndex ] = mSpanDirection.X * p.X + mSpanDirection.Y * p.Y + mSpanDirection.Z * p.Z;

						memberPerpSpanCoords[ pointIndex ] = mPerpSpan.X * p.X + mPerpSpan.Y * p.Y + mPerpSpan.Z * p.Z;

						minSpan = System.Math.Min( minSpan, memberSpanCoords[ pointIndex ] );
						maxSpan = System.Math.Max( maxSpan, memberSpanCoords[ pointIndex ] );
						minPerpSpan = System.Math.Min( minPerpSpan, memberPerpSpanCoords[ pointIndex ] );
						maxPerpSpan = System.Math.Max( maxPerpSpan, memberPerpSpanCoords[ pointIndex ] );
					}

					mMemberArray[ i ] = new MemberData( mem, memberSpanCoords, memberPerpSpanCoords );
				}

				// Area corners are included so the grid covers the whole area, even parts no
				// member reaches. Load found there ends up in mTotalMissingLoad.
				for( int cornerIndex = 0; cornerIndex < mAreaLoad.Boundary.CornerCount; cornerIndex++ )
				{
					IPoint3D p = mAreaLoad.Boundary.Corner( cornerIndex );
					Debugging.AssertCondition( p != null, "point at corner does not exist" );

					double memberSpanCoords = p.X * mSpanDirection.X + p.Y * mSpanDirection.Y + p.Z * mSpanDirection.Z;

					double memberPerpSpanCoords = p.X * mPerpSpan.X + p.Y * mPerpSpan.Y + p.Z * mPerpSpan.Z;

					minSpan = System.Math.Min( minSpan, memberSpanCoords );
					maxSpan = System.Math.Max( maxSpan, memberSpanCoords );
					minPerpSpan = System.Math.Min( minPerpSpan, memberPerpSpanCoords );
					maxPerpSpan = System.Math.Max( maxPerpSpan, memberPerpSpanCoords );
				}

				// Shifting every member by the box minimum makes local coordinates run from 0 to
				// mWidth and mHeight. This matches the grid in integrateLoads, which adds mShiftX
				// and mShiftY back.
				foreach( MemberData memberData in mMemberArray )
				{
					memberData.Translate( -minSpan, -minPerpSpan );
				}
				checkStopFlag();

				mWidth = maxSpan - minSpan;
				mHeight = maxPerpSpan - minPerpSpan;
				mShiftX = minSpan;
				mShiftY = minPerpSpan;

				// integrateLoads returns null on success or an error text. Its member section
				// arrays must be filled before createLoads reads them.
				var errorMessage = integrateLoads( checkStopFlag );
				if( errorMessage != null )
				{
					checkStopFlag();
					// integration error...
					mErrors.Add( errorMessage );
					return false;
				}
				checkStopFlag();

				createLoads( checkStopFlag );
				checkStopFlag();
			}
			return true;
		}


		/// <summary>
		/// Samples the member bounding box on a grid. Each sample cell is split into thin strips,
		/// and each strip's force goes to the nearest member found along the span or, for two-way
		/// spans, along the perpendicular axis. Forces accumulate in each MemberData's load
		/// sections, and totals go to mTotalLoad and mTotalMissingLoad.
		/// </summary>
		private string integrateLoads( System.Action CheckStopFlag )
		{
			double x, y;
			double xStart = 0;
			double yStart = 0;
			double xLimit = mWidth;
			double yLimit = mHeight;

			double w2 = xLimit - xStart;
			double h2 = yLimit - yStart;
			double a = w2 * h2;
			// A zero-height or zero-width box, such as all members and corners on one line, would
			// make the density below divide by zero.
			Debugging.AssertCondition( a > 0, "area must be positive" );

			int areaInts = ( int ) ( ( xLimit - xStart ) + 0.5 );
			int areaVerts = ( int ) ( ( yLimit - yStart ) + 0.5 );

			// Gives samples per unit length so the two counts multiply to about
			// mIntegrationPointCount. For example, 22500 points over a 10 by 5 box give sqrt(450)
			// ≈ 21.2 per unit, that is 212 by 106.
			double numberOfPointsPerArea = System.Math.Sqrt( mIntegrationPointCount / a );

			areaInts = ( int ) ( ( xLimit - xStart ) * numberOfPointsPerArea );
			areaVerts = ( int ) ( ( yLimit - yStart ) * numberOfPointsPerArea );

			// At least 25 cells per axis, whatever the density gives.
			if( areaInts < 25 )
				areaInts = 25;
			if( areaVerts < 25 )
				areaVerts = 25;

			if( areaInts <= 0 || areaVerts <= 0 )
				return "Integration counts were less than 1.";

			// proportional grid...
			double xIncrement = ( xLimit - xStart ) / areaInts;
			double yIncrement = ( yLimit - yStart ) / areaVerts;

			// Section arrays are sized from the grid increments and must exist before any
			// addToMemberLoad call writes into them. Any earlier array is replaced.
			for( int n2 = 0; n2 < mMemberArray.Length; n2++ )
			{
				CheckStopFlag();
				mMemberArray[ n2 ].SetupLoadVector( xIncrement, yIncrement );
			}

			mTotalLoad = 0;
			mTotalMissingLoad = 0;
			// The first sample sits half an increment in, so samples are cell centres.
			xStart += xIncrement / 2;
			yStart += yIncrement / 2;

			ETAreaHit mHit = ETAreaHit.NO_HIT;

			// The inner body moves y through the strip centres and restores it to the cell centre
			// at the end, so the loop increment still steps whole cells.
			for( x = xStart; x <= xLimit; x += xIncrement )
			{
				for( y = yStart; y <= yLimit; y += yIncrement )
				{
					CheckStopFlag();
					mHit = ETAreaHit.NO_HIT;

					double xPos = x + mShiftX;
					double yPos = y + mShiftY;

					// Local grid coordinates are shifted back and mapped onto the area plane to
					// test the hit and read the magnitude.
					double xp2 = mSpanDirection.X * xPos + mPerpSpan.X * yPos + mAreaNormalXPlaneD;
					double yp2 = mSpanDirection.Y * xPos + mPerpSpan.Y * yPos + mAreaNormalYPlaneD;
					double zp2 = mSpanDirection.Z * xPos + mPerpSpan.Z * yPos + mAreaNormalZPlaneD;

					Point3D pnt = new Point3D( xp2, yp2, zp2 );
					ETAreaHit hitResult = HitTest( pnt );

					// The hit kind found at the cell centre is reused for every strip in this
					// cell.
					if( hitResult == ETAreaHit.AREA_HIT || hitResult == ETAreaHit.CORRIDOR_HIT )
					{
						mHit = hitResult;
					}
					else
					{
						continue;
					}

					// in the 1-D direction one of the lines...
					double distanceMinusSpanDirection = 0;
					double distancePlusSpanDirection = 0;

					// yMidpoint holds the cell's lower edge, that is the centre minus half an
					// increment.
					double yMidpoint = y - yIncrement / 2;
					int theMemberMinusSpanMinus = -1, theMemberPlusSpanMinus = -1;
					// These two searches probe one hundredth of a cell inside the lower and upper
					// edges.
					closestMembers( x, yMidpoint + yIncrement / 100, ETSpanDirection.SPAN_DIRECTION, ref theMemberMinusSpanMinus, ref theMemberPlusSpanMinus, ref distanceMinusSpanDirection, ref distancePlusSpanDirection );

					double yMidpoint2 = y + yIncrement / 2;
					int theMemberMinusSpanMinus2 = -1, theMemberPlusSpanMinus2 = -1;
					closestMembers( x, yMidpoint2 - yIncrement / 100, ETSpanDirection.SPAN_DIRECTION, ref theMemberMinusSpanMinus2, ref theMemberPlusSpanMinus2, ref distanceMinusSpanDirection, ref distancePlusSpanDirection );

					// Each cell is split into 20 strips across y. For example, yIncrement 0.2
					// gives strips 0.01 tall, centred at lower edge + 0.005, + 0.015, and so on up
					// to + 0.195.
					int divCnt = 20;
					double yFirst = yIncrement / divCnt;
					y = yMidpoint - yFirst / 2;
					for( int yDivIndex = 1; yDivIndex <= divCnt; yDivIndex++ )
					{
						y += yFirst;

						int theMemberMinus = -1, theMemberPlus = -1;
						// The ref order swaps names. theMemberPlus receives the nearest member
						// crossing at smaller x, paired with distanceMinusSpanDirection.
						// theMemberMinus receives the nearest at larger or equal x, paired with
						// distancePlusSpanDirection.
						closestMembers( x, y, ETSpanDirection.SPAN_DIRECTION, ref theMemberPlus, ref theMemberMinus, ref distanceMinusSpanDirection, ref distancePlusSpanDirection );

						int theMember = -1;
						double dist = 100000000000000000000.0; //1e20
						ETSpanDirection theSpan = ETSpanDirection.SPAN_DIRECTION;
						double theXp = 0;
						double theY = 0;

						// With members on both sides, the nearer one is chosen and theXp is set to
						// its crossing. For example, x = 3 with crossings at 1 and 4 gives
						// distances 2 and 1, so the member at 4 is chosen.
						if( theMemberMinus >= 0 && theMemberPlus >= 0 )
						{
							if( distanceMinusSpanDirection < distancePlusSpanDirection )
							{
								theMember = theMemberPlus;
								dist = distanceMinusSpanDirection;
								theY = y;
								theXp = x - distanceMinusSpanDirection;
							}
							else
							{
								theMember = theMemberMinus;
								dist = distancePlusSpanDirection;
								theY = y;
								theXp = x + distancePlusSpanDirection;
							}
						}
						else if( theMemberPlus >= 0 )
						{
							// Only a member at smaller x was found.
							theMember = theMemberPlus;
							dist = distanceMinusSpanDirection;
							theY = y;
							theXp = x - distanceMinusSpanDirection;
						}
						else if( theMemberMinus >= 0 )
						{
							theMember = theMemberMinus;
							dist = distancePlusSpanDirection;
							theY = y;
							theXp = x + distancePlusSpanDirection;
						}
						else if( !mAreaLoad.IsTwoWaySpan )
						{
							// see if we can use the one way span...
							if( theMemberMinus > 0 && theMemberPlus < 0 )
							{
								theMember = theMemberMinus;
								dist = distancePlusSpanDirection;
								theY = y;
								theXp = x + distancePlusSpanDirection;
							}
							else if( theMemberPlus > 0 && theMemberMinus < 0 )
							{
								theMember = theMemberPlus;
								dist = distanceMinusSpanDirection;
								theY = y;
								theXp = x - distanceMinusSpanDirection;
							}
						}

						// For two-way spans the perpendicular search uses the same swapped naming.
						// theMemberPlusPerpDiv is the member below (smaller y), at distance
						// perpDistanceMinus.
						int theMemberMinusPerpDiv = -1, theMemberPlusPerpDiv = -1;
						double perpDistanceMinus = 0, perpDistancePlus = 0;
						if( mAreaLoad.IsTwoWaySpan )
						{
							// now check to see if there is something in the other direction...
							closestMembers( x, y, ETSpanDirection.PERPENDICULAR_DIRECTION, ref theMemberPlusPerpDiv, ref theMemberMinusPerpDiv, ref perpDistanceMinus, ref perpDistancePlus );

							// A perpendicular member replaces the span choice only when strictly
							// nearer. dist stays at 1e20 when no span member was found, so any
							// perpendicular member then wins.
							if( theMemberPlusPerpDiv >= 0 && theMemberMinusPerpDiv >= 0 )
							{
								if( perpDistanceMinus < perpDistancePlus && perpDistanceMinus < dist )
								{
									theMember = theMemberPlusPerpDiv;
									dist = perpDistanceMinus;

									theSpan = ETSpanDirection.PERPENDICULAR_DIRECTION;
									theXp = x;
									theY = y - perpDistanceMinus;
								}
								else if( perpDistancePlus < dist )
								{
									theMember = theMemberMinusPerpDiv;
									dist = perpDistancePlus;

									theSpan = ETSpanDirection.PERPENDICULAR_DIRECTION;
									theXp = x;
									theY = y + perpDistancePlus;
								}
							}
							else if( theMemberPlusPerpDiv >= 0 && perpDistanceMinus < dist )
							{
								theMember = theMemberPlusPerpDiv;
								dist = perpDistanceMinus;

								theSpan = ETSpanDirection.PERPENDICULAR_DIRECTION;
								theXp = x;
								theY = y - perpDistanceMinus;
							}
							else if( theMemberMinusPerpDiv >= 0 && perpDistancePlus < dist )
							{
								theMember = theMemberMinusPerpDiv;
								dist = perpDistancePlus;

								theSpan = ETSpanDirection.PERPENDICULAR_DIRECTION;
								theXp = x;
								theY = y + perpDistancePlus;
							}
						}

						if( theMember >= 0 )
						{
							// Intensity is evaluated at the strip centre, using the cell-centre
							// hit kind.
							double tempForce = determineLoadIntensity( x, y, mHit != ETAreaHit.NO_HIT, mHit );

							// Multiplying by the cell area divided by 20 gives the force on this
							// one strip.
							tempForce *= xIncrement * yIncrement / divCnt;

							// When two span members bracket the strip and no perpendicular member
							// exists, the force is split by the lever rule. The nearer member gets
							// the larger share.
							if( theMemberMinus >= 0 && theMemberPlus >= 0 && distanceMinusSpanDirection + distancePlusSpanDirection > 0 && theMemberMinusPerpDiv < 0 && theMemberPlusPerpDiv < 0 )
							{
								// plusForce goes to theMemberPlus (the smaller-x member) and is
								// weighted by the other side's distance. For example, distances 2
								// and 1 give that member F/3 and the member at distance 1 gets
								// 2F/3.
								double plusForce = tempForce * distancePlusSpanDirection / ( distanceMinusSpanDirection + distancePlusSpanDirection );

								double minusForce = tempForce - plusForce;
								addToMemberLoad( theMemberMinus, theSpan, theXp, theY, xIncrement, yIncrement, minusForce );
								addToMemberLoad( theMemberPlus, theSpan, theXp, theY, xIncrement, yIncrement, plusForce );
							}
							else
							{
								addToMemberLoad( theMember, theSpan, theXp, theY, xIncrement, yIncrement, tempForce );
							}

							// mTotalLoad counts only assigned force, so createLoads can compare it
							// with the missing total.
							mTotalLoad += tempForce;
						}
						else
						{
							// No member found in any searched direction. The strip's force is
							// evaluated without a hit kind and recorded as missing.
							double tempForce = determineLoadIntensity( x, y );
							tempForce *= xIncrement * yIncrement / divCnt;
							mTotalMissingLoad += tempForce;
						}
					} // for yDiv...
					// Restores y to the cell centre, so the outer y loop's increment lands on the
					// next cell centre.
					y = yMidpoint + yIncrement / 2;
				} // for y...
			} // for x...

			return null;
		}

		/// <summary>
		/// Compares generated and expected totals, sets the fitting tolerances from the load per
		/// unit length, then fits member loads along the load direction and adds the result to
		/// mResultants.
		/// </summary>
		private void createLoads( System.Action CheckStopFlag )
		{
			Debugging.AssertCondition( mMemberArray.Length != 0, "There are no members to load in area" + mAreaLoad.AreaName );

			double forceResultant = 0;
			double loadIntegralSum = 0;

			// forceResultant sums every section force over all members, and loadIntegralSum sums
			// member lengths for the tolerance choice below.
			for( int i = 0; i < mMemberArray.Length; i++ )
			{
				MemberData m = mMemberArray[ i ];
				Debugging.AssertCondition( m != null, "members do not exist" );

				for( int j = 0; j < m.load_sections; j++ )
				{
					forceResultant += m.load[ j ];
				}
				loadIntegralSum += m.member.Length;
			}

			// since we integrate over the member lengths, we only have to multiply
			// in the transverse direction...

			double transverseSpan = 1;
			// Projected directions act on the area's projection, so totals are scaled by the
			// matching normal component. For example, GLOBAL_Z_PROJ with normal (0, 0.6, 0.8)
			// scales by 0.8.
			if( mLoadDirection == AreaLoadDirection.GLOBAL_X_PROJ )
			{
				transverseSpan = System.Math.Abs( mAreaNormal.X );
			}
			else if( mLoadDirection == AreaLoadDirection.GLOBAL_Y_PROJ )
			{
				transverseSpan = System.Math.Abs( mAreaNormal.Y );
			}
			else if( mLoadDirection == AreaLoadDirection.GLOBAL_Z_PROJ )
			{
				transverseSpan = System.Math.Abs( mAreaNormal.Z );
			}

			CheckStopFlag();

			// The expected total comes from the load's own resultant under the same criteria and
			// projection scaling as the generated sum.
			double expectedLoadSum = mAreaLoad.CalculateResultant( mCriteria ) * transverseSpan;
			forceResultant *= transverseSpan;

			// The mismatch is relative to the larger of the two magnitudes. Generated 94 against
			// expected 100 gives 0.06, which is over 5%: it warns and raises mMaxMissing to 0.06.
			// A value of 95 gives exactly 0.05 and does not warn.
			double resultantMagnitudeForMaxExpected = System.Math.Max( System.Math.Abs( forceResultant ), System.Math.Abs( expectedLoadSum ) );
			System.Func<double, string> show = force => IXRARIX.Core.Units.Unit.show( ETUnit.FORCE_UNIT, force, ETUnitFormat.NICE_UNIT, -1, ETShowUnit.SHOW_UNIT );
			if( !resultantMagnitudeForMaxExpected.IsZero() && ( System.Math.Abs( expectedLoadSum - forceResultant ) / resultantMagnitudeForMaxExpected > 0.05 ) )
			{
				mMaxMissing = System.Math.Max( mMaxMissing, System.Math.Abs( expectedLoadSum - forceResultant ) / resultantMagnitudeForMaxExpected );
				mWarnings.Add( "Generated loads on area " + mAreaLoad.AreaName + " for load case " + mAreaLoad.LoadCaseName + " sum to " + show( forceResultant ) + ".\n" +
								 "This differs from the expected total of " + show( expectedLoadSum ) + "." );
			}
			else
			{
				// Share of the sampled force that found no member. For example, 10 missing and 90
				// assigned give 0.1, which warns. When both are zero the ratio is NaN and the
				// comparison fails, so there is no warning.
				double maybeMixedUpMissingWithTotal = System.Math.Abs( mTotalMissingLoad ) / System.Math.Abs( mTotalMissingLoad + mTotalLoad );
				if( maybeMixedUpMissingWithTotal > 0.05 )
				{
					mWarnings.Add( string.Format( "Some of the generated loads on area '{0}', for load case {1},\n" +
												  "are not being applied to an member. The total missing load is {2} (or {3:p2}).",
												  mAreaLoad.AreaName, mAreaLoad.LoadCaseName, show( mTotalMissingLoad ), maybeMixedUpMissingWithTotal ) );
				}
			}

			// Force per unit member length picks the tolerance tier. For example, a total of 50
			// over members of total length 100 gives 0.5, the middle tier.
			double loadToleranceSource = resultantMagnitudeForMaxExpected / loadIntegralSum;
			if( System.Math.Abs( loadToleranceSource ) >= 1.0 )
			{
				mSmall = 0.00005;
				mSmallLoad = 0.001;
			}
			else if( System.Math.Abs( loadToleranceSource ) >= 0.1 )
			{
				mSmall = 0.0000005;
				mSmallLoad = 0.00001;
			}
			else
			{
				mSmall = 0.000000005;
				mSmallLoad = 0.0000001;
			}

			CheckStopFlag();

			for( int i = 0; i < mMemberArray.Length; i++ )
			{
				CheckStopFlag();
				MemberData m = mMemberArray[ i ];
				Debugging.AssertCondition( m != null, "members do not exist" );

				// Members whose every section is within mSmallLoad of zero get no load objects.
				int LOAD_SECTIONS = m.load_sections;
				bool hasNonNegligibleLoad = false;
				for( int j = 0; j < LOAD_SECTIONS; j++ )
				{
					if( !m.load[ j ].IsZeroWithTolerance( mSmallLoad ) )
					{
						hasNonNegligibleLoad = true;
						break;
					}
				}
				if( !hasNonNegligibleLoad )
				{
					continue;
				}

				// generate member object distributed loads...
				switch( mLoadDirection )
				{
					// A load perpendicular to the plane is emitted as up to three global
					// components, each scaled by the normal component. Components under mSmall are
					// skipped inside generateMemberLoads.
					case AreaLoadDirection.PERPENDICULAR_TO_PLANE:
						generateMemberLoads( m.load, m.member, mAreaNormal.X, Cartesian.X, LOAD_SECTIONS );
						generateMemberLoads( m.load, m.member, mAreaNormal.Y, Cartesian.Y, LOAD_SECTIONS );
						generateMemberLoads( m.load, m.member, mAreaNormal.Z, Cartesian.Z, LOAD_SECTIONS );
						break;
					case AreaLoadDirection.GLOBAL_X:
						generateMemberLoads( m.load, m.member, 1, Cartesian.X, LOAD_SECTIONS );
						break;
					case AreaLoadDirection.GLOBAL_Y:
						generateMemberLoads( m.load, m.member, 1, Cartesian.Y, LOAD_SECTIONS );
						break;
					case AreaLoadDirection.GLOBAL_Z:
						generateMemberLoads( m.load, m.member, 1, Cartesian.Z, LOAD_SECTIONS );
						break;
					// Projected loads use the absolute normal component as the scale, matching the
					// transverseSpan used for the totals.
					case AreaLoadDirection.GLOBAL_X_PROJ:
						generateMemberLoads( m.load, m.member, System.Math.Abs( mAreaNormal.X ), Cartesian.X, LOAD_SECTIONS );
						break;
					case AreaLoadDirection.GLOBAL_Y_PROJ:
						generateMemberLoads( m.load, m.member, System.Math.Abs( mAreaNormal.Y ), Cartesian.Y, LOAD_SECTIONS );
						break;
					case AreaLoadDirection.GLOBAL_Z_PROJ:
						generateMemberLoads( m.load, m.member, System.Math.Abs( mAreaNormal.Z ), Cartesian.Z, LOAD_SECTIONS );
						break;
					default:
						break;
				} // switch on load direction...
			} // for loop on members...

			// forceResultant already includes the projection scaling. Here it is only directed
			// into the global components.
			switch( mLoadDirection )
			{
				case AreaLoadDirection.PERPENDICULAR_TO_PLANE:
					mResultants[ 0 ] += forceResultant * mAreaNormal.X;
					mResultants[ 1 ] += forceResultant * mAreaNormal.Y;
					mResultants[ 2 ] += forceResultant * mAreaNormal.Z;
					break;
				case AreaLoadDirection.GLOBAL_X:
				case AreaLoadDirection.GLOBAL_X_PROJ:
					mResultants[ 0 ] += forceResultant;
					break;
				case AreaLoadDirection.GLOBAL_Y:
				case AreaLoadDirection.GLOBAL_Y_PROJ:
					mResultants[ 1 ] += forceResultant;
					break;
				case AreaLoadDirection.GLOBAL_Z:
				case AreaLoadDirection.GLOBAL_Z_PROJ:
					mResultants[ 2 ] += forceResultant;
					break;
				default:
					break;
			}// switch on load direction...
		}

		/// <summary>
		/// Helper function to figure out which member is closest.
		/// </summary>
		private void closestMembers(
			 double x, double y, ETSpanDirection s,
			 ref int minusMember, ref int plusMember,
			 ref double distanceMinus, ref double distancePlus )
		{
			// Members not found stay -1 with distance 1e20. Callers test the index before using
			// the distance.
			minusMember = -1;
			plusMember = -1;

			distanceMinus = 100000000000000000000.0; //1e20
			distancePlus = 100000000000000000000.0; //1e20
			for( int i = 0; i < mMemberArray.Length; i++ )
			{
				MemberData m = mMemberArray[ i ];

				if( s == ETSpanDirection.SPAN_DIRECTION )
				{
					bool isBetween = false;
					// crossX returns the x where the member meets the horizontal line at y. A
					// crossing exactly at x counts on the plus side with distance 0. Strict
					// comparisons keep the earlier member on equal distances.
					double crossing = crossX( m, y, ref isBetween );

					if( isBetween )
					{
						// is it in the postive direction...
						if( crossing >= x )
						{
							// check for best closeness...
							if( crossing - x < distancePlus )
							{
								distancePlus = crossing - x;
								plusMember = i;
							}
						}
						else
						{
							// check for best closeness...
							if( x - crossing < distanceMinus )
							{
								distanceMinus = x - crossing;
								minusMember = i;
							}
						}
					} // if in between the coordinates...
				}
				else
				{
					bool isBetween = false;
					// Same search along y at fixed x, using crossY.
					double crossing = crossY( m, x, ref isBetween );

					if( isBetween )
					{
						// is it in the postive direction...
						if( crossing >= y )
						{
							// check for best closeness...
							if( crossing - y < distancePlus )
							{
								distancePlus = crossing - y;
								plusMember = i;
							}
						}
						else
						{
							// check for best closeness...
							if( y - crossing < distanceMinus )
							{
								distanceMinus = y - crossing;
								minusMember = i;
							}
						}
					} // if in between the coordinates...
				}

			}// for all members...
		}

		/// <summary>
		/// Helper function to determine if a line crosses at a given point.
		/// </summary>
		private double crossX( MemberData md, double yp, ref bool isBetween )
		{
			// Returns the local x where the member meets the horizontal line at yp, with both ends
			// inclusive. isBetween is false when yp lies outside the member's y range or the end y
			// values agree within 0.1, an absolute tolerance in model units.
			double resu = 0;

			if( yp < md.y1 && yp < md.y2 )
			{
				isBetween = false;
				return resu;
			}

			if( yp > md.y1 && yp > md.y2 )
			{
				isBetween = false;
				return resu;
			}

			if( DoubleUtility.EqualsWithTolerance( md.y1, md.y2, 0.1 ) )
			{
				isBetween = false;
				return resu;
			}

			isBetween = true;
			// Members with end x values within 0.1 report x1 directly, which avoids an infinite
			// slope.
			if( DoubleUtility.EqualsWithTolerance( md.x1, md.x2, 0.1 ) )
			{
				resu = md.x1;
				return resu;
			}

			// Line through both ends. For example, member (0,0)–(4,2) at yp = 1 gives slope 0.5,
			// intercept 0, crossing x = 2.
			double m = ( md.y2 - md.y1 ) / ( md.x2 - md.x1 );
			double b = md.y1 - m * md.x1;
			resu = ( yp - b ) / m;

			return resu;
		}

		/// <summary>
		/// Helper function to determine if a line crosses at a given point.
		/// </summary>
		private double crossY( MemberData md, double xp, ref bool isBetween )
		{
			// Returns the local y where the member meets the vertical line at xp. Members whose
			// end x values agree within 0.1 are rejected, and members with level y report y1.
			double resu = 0;

			if( xp < md.x1 && xp < md.x2 )
			{
				isBetween = false;
				return resu;
			}

			if( xp > md.x1 && xp > md.x2 )
			{
				isBetween = false;
				return resu;
			}

			if( DoubleUtility.EqualsWithTolerance( md.x1, md.x2, 0.1 ) )
			{
				isBetween = false;
				return resu;
			}

			isBetween = true;
			if( DoubleUtility.EqualsWithTolerance( md.y1, md.y2, 0.1 ) )
			{
				resu = md.y1;
				return resu;
			}

			// For example, member (0,0)–(4,2) at xp = 2 gives y = 1.
			double m = ( md.y2 - md.y1 ) / ( md.x2 - md.x1 );
			double b = md.y1 - m * md.x1;
			resu = m * xp + b;

			return resu;
		}

		/// <summary>
		/// A wrapped function to do the most complex type of force determination.
		/// </summary>
		private double determineLoadIntensity( double x, double y )
		{
			// Used for missing load, where no hit kind is passed and the load computes the
			// magnitude by itself.
			return determineLoadIntensity( x, y, false, ETAreaHit.NO_HIT );
		}

		/// <summary>
		/// A wrapped function to do the most complex type of force determination.
		/// </summary>
		private double determineLoadIntensity( double x, double y, bool useHitResult, ETAreaHit hitResult )
		{
			// Grid coordinates are relative to the box minimum, so the shift is added back before
			// mapping onto the area plane.
			double xPos = x + mShiftX;
			double yPos = y + mShiftY;

			double xp = mSpanDirection.X * xPos + mPerpSpan.X * yPos + mAreaNormalXPlaneD;
			double yp = mSpanDirection.Y * xPos + mPerpSpan.Y * yPos + mAreaNormalYPlaneD;
			double zp = mSpanDirection.Z * xPos + mPerpSpan.Z * yPos + mAreaNormalZPlaneD;

			Point3D pnt = new Point3D( xp, yp, zp );

			double loadMagnitude;
			if( !useHitResult )
			{
				loadMagnitude = mAreaLoad.MagnitudeAtPoint( pnt, mCriteria );
			}
			else
			{
				loadMagnitude = mAreaLoad.MagnitudeAtPoint( pnt, hitResult, mCriteria );
			}

			return loadMagnitude;
		}

		/// <summary>
		/// Adds a resultant force to the load sections of a member.
		/// </summary>
		private void addToMemberLoad( int theMember, ETSpanDirection theSpan, double xp, double yp, double xWidth, double yWidth, double resultant )
		{
			// Sections sit at member parameters n/dM from 0 (start) to 1 (end), so dM is the
			// number of intervals. For example, 11 sections give dM = 10.
			MemberData m = mMemberArray[ theMember ];
			int dM = m.load_sections - 1;

			double divX = m.dx;
			double divY = m.dy;

			// Span direction: the force is spread uniformly over a band yWidth tall centred on yp.
			// Each section gets the overlap of that band with its tent function along the member.
			if( theSpan == ETSpanDirection.SPAN_DIRECTION )
			{
				// crossX already rejects members whose end y values agree within 0.1, so span
				// assignments do not normally reach this throw.
				if( divY.IsZeroWithTolerance( 0.1 ) )
				{
					throw new IXRARIXException( "Can't load x-parallel member in Area Load for Area " + mAreaLoad.AreaName );
				}

				double eN = yp - yWidth / 2;
				double eP = eN + yWidth;

				double yStartEx = 0;
				double yEndEx = 0;

				// Any part of the band beyond the member's start or end is measured, so its force
				// can go to the end section. For example, member y from 0 to 10 with band -1..1
				// gives yStartEx = 1.
				if( divY < 0 )
				{
					if( eP > m.y1 )
					{
						yStartEx = eP - m.y1;
					}
					if( eN < m.y2 )
					{
						yEndEx = m.y2 - eN;
					}
				}
				else
				{
					if( eN < m.y1 )
					{
						yStartEx = m.y1 - eN;
					}
					if( eP > m.y2 )
					{
						yEndEx = eP - m.y2;
					}
				}

				// d and d2 are the member parameters of the band edges. They are swapped so d ≤ d2
				// even when the member runs toward smaller y.
				double d = ( eN - m.y1 ) / divY;
				double d2 = ( eP - m.y1 ) / divY;
				if( d > d2 )
				{
					double temp = d;
					d = d2;
					d2 = temp;
				}

				// Finds the first and last sections whose tents can touch the band, clamped to
				// 0..dM. For example, dM = 10, d = 0.23, d2 = 0.31 gives n2 = 2 and m2 = 4.
				int n2 = ( int ) System.Math.Floor( d * dM );
				if( n2 < 0 )
				{
					n2 = 0;
				}
				if( n2 > dM )
				{
					n2 = dM;
				}

				int m2 = ( int ) System.Math.Floor( d2 * dM + 1 );
				if( m2 < 0 )
				{
					m2 = 0;
				}
				if( m2 > dM )
				{
					m2 = dM;
				}

				// Nothing is added when the clamped range is empty.
				if( m2 - n2 + 1 <= 0 )
				{
					return;
				}

				// f is force per unit of local y. t3 is the local y length of one interval. For
				// example, patchLen 10 with dM = 10 gives t3 = 1.
				double f = resultant / yWidth;
				double patchLen = System.Math.Abs( divY );

				double t3 = patchLen / dM;
				int n3;
				for( n3 = n2; n3 <= m2; n3++ )
				{
					// v1 is this section's parameter, and v2 and v3 are its neighbours. The tent
					// rises over [v2,v1] and falls over [v1,v3].
					double v1 = n3 / ( ( double ) dM );
					double v2 = ( ( double ) n3 - 1 ) / dM;
					double v3 = ( ( double ) n3 + 1 ) / dM;

					double areaUnderClosestPoint = 0;
					// Right half of the tent. Each case adds the force in the overlap times the
					// tent's mean height there. Full cover adds t3/2 × f, so f = 5 and t3 = 1 give
					// 2.5.
					if( v1 < 1 )
					{
						// make sure we are inside the triangle...
						if( d <= v1 && d2 >= v3 )
						{
							areaUnderClosestPoint += t3 / 2 * f;
						}
						else if( d > v1 && d < v3 && d2 >= v3 )
						{
							double temp = ( v3 - d ) * patchLen * f;
							double temp2 = ( v3 - d ) * patchLen / 2;
							areaUnderClosestPoint += temp * temp2 / t3;
						}
						else if( d <= v1 && d2 <= v3 && d2 > v1 )
						{
							double temp = ( d2 - v1 ) * patchLen * f;
							double temp2 = t3 - ( d2 - v1 ) * patchLen / 2;
							areaUnderClosestPoint += temp * temp2 / t3;
						}
						else if( d >= v1 && d2 <= v3 )
						{
							double temp = ( d2 - d ) * patchLen * f;
							double temp2 = t3 - ( ( d - v1 ) * patchLen ) - ( d2 - d ) * patchLen / 2;
							areaUnderClosestPoint += temp * temp2 / t3;
						}
					}

					// Left half of the tent, mirroring the four overlap cases above.
					if( v1 > 0 )
					{
						// make sure we are inside the triangle...
						if( d <= v2 && d2 >= v1 )
						{
							areaUnderClosestPoint += t3 / 2 * f;
						}
						else if( d >= v2 && d < v1 && d2 >= v1 )
						{
							double temp = ( v1 - d ) * patchLen * f;
							double temp2 = t3 - ( ( v1 - d ) * patchLen / 2 );
							areaUnderClosestPoint += temp * temp2 / t3;
						}
						else if( d2 < v1 && d2 > v2 && d <= v2 )
						{
							double temp = ( d2 - v2 ) * patchLen * f;
							double temp2 = ( d2 - v2 ) * patchLen / 2;
							areaUnderClosestPoint += temp * temp2 / t3;
						}
						else if( d > v2 && d2 < v1 )
						{
							double temp = ( d2 - d ) * patchLen * f;
							double temp2 = t3 - ( ( v1 - d2 ) * patchLen ) - ( d2 - d ) * patchLen / 2;
							areaUnderClosestPoint += temp * temp2 / t3;
						}
					}

					// Band portions beyond the member ends go entirely to the first or last
					// section, so that force is not lost.
					if( n3 == 0 && yStartEx > 0 )
					{
						areaUnderClosestPoint += f * yStartEx;
					}
					else if( n3 == dM && yEndEx > 0 )
					{
						areaUnderClosestPoint += f * yEndEx;
					}

					m.load[ n3 ] += areaUnderClosestPoint;
				}
			}
			else
			{
				// crossY already rejects members whose end x values agree within 0.1.
				if( divX.IsZeroWithTolerance( 0.1 ) )
				{
					throw new IXRARIXException( "Can't load y-parallel member in Area Load for Area " + mAreaLoad.AreaName );
				}

				double eN = xp - xWidth / 2;
				double eP = eN + xWidth;

				// Band edges at xp ± xWidth/2 are converted to member parameters by the x extent,
				// then ordered.
				double d = ( eN - m.x1 ) / divX;
				double d2 = ( eP - m.x1 ) / divX;
				if( d > d2 )
				{
					double temp = d;
					d = d2;
					d2 = temp;
				}

				// Perpendicular assignments round each edge to its nearest section and share the
				// force equally. For example, dM = 10, d = 0.23, d2 = 0.31 gives sections 2 and 3,
				// each with half.
				int n2 = ( int ) ( d * dM + 0.5 );
				if( n2 < 0 )
				{
					n2 = 0;
				}
				if( n2 > dM )
				{
					n2 = dM;
				}

				int m2 = ( int ) ( d2 * dM + 0.5 );
				if( m2 < 0 )
				{
					m2 = 0;
				}
				if( m2 > dM )
				{
					m2 = dM;
				}

				int howMany = m2 - n2 + 1;

				double f = resultant / howMany;
				if( howMany <= 0 )
				{
					return;
				}

				for( int n3 = n2; n3 <= m2; n3++ )
				{
					m.load[ n3 ] += f;
				}
			}
		}

		/// <summary>
		/// Fits piecewise linear distributed loads to one member's section forces along axis d,
		/// scaled by fact. It smooths the values, finds knot sections where the slope changes, and
		/// solves a start and end intensity between consecutive knots that match each run's force
		/// and first moment. It also warns when the fitted total drifts from the raw total.
		/// </summary>
		private void generateMemberLoads( double[] newLoad, TMember m, double fact, Cartesian d, int LOAD_SECTIONS )
		{
			Debugging.AssertCondition( m != null, "line m does not exist" );

			// Fewer than two sections give no spacing to work with. SetupLoadVector normally
			// creates at least five.
			if( LOAD_SECTIONS < 2 )
			{
				return;
			}

			// Skips components that are practically zero, such as a normal component of 0 in the
			// perpendicular case.
			if( System.Math.Abs( fact ) < mSmall )
			{
				return;
			}

			// total length...
			double v = m.Length;
			if( v <= 0 )
			{
				return;
			}

			// Section spacing uses the member's true 3D length, not its projected local extent.
			double u = v / ( LOAD_SECTIONS - 1 ); // segment length...

			double[] myLoad = new double[ LOAD_SECTIONS ];
			double loadTotal = 0;

			for( int i = 0; i < LOAD_SECTIONS; i++ )
			{
				myLoad[ i ] = newLoad[ i ] * fact;
				loadTotal += myLoad[ i ];
			}

			// No load objects are made when the scaled forces sum to zero within IsZero's
			// tolerance.
			if( loadTotal.IsZero() )
			{
				myLoad = null;
				return;
			}

			double[] vec = new double[ 3 ];
			Point3D a, b;

			a = new Point3D( m.StartPoint );
			b = new Point3D( m.EndPoint );

			Debugging.AssertCondition( a != null && b != null, "point pN1 or pN2 is not valid" );

			vec[ 0 ] = b.X - a.X;
			vec[ 1 ] = b.Y - a.Y;
			vec[ 2 ] = b.Z - a.Z;

			double mag = System.Math.Sqrt( vec[ 0 ] * vec[ 0 ] + vec[ 1 ] * vec[ 1 ] + vec[ 2 ] * vec[ 2 ] );
			vec[ 0 ] /= mag;
			vec[ 1 ] /= mag;
			vec[ 2 ] /= mag;

			// One difference per interval. Interior entries are plain forward differences. The end
			// entries use the end value doubled: a constant 3 gives -3 first, 0 inside and +3
			// last.
			double[] diffs = new double[ LOAD_SECTIONS - 1 ];

			// Flattens a three-section bump whose mean matches the values two away. For example,
			// 5, 5, 4, 6, 5 has mean (5 + 4 + 6) / 3 = 5, so it becomes all 5s.
			for( int i = 2; i < LOAD_SECTIONS - 2; i++ )
			{
				double midLoad = ( myLoad[ i - 1 ] + myLoad[ i ] + myLoad[ i + 1 ] ) / 3;
				if( DoubleUtility.Equals( midLoad, myLoad[ i - 2 ] ) &&
					DoubleUtility.Equals( midLoad, myLoad[ i + 2 ] ) )
				{
					myLoad[ i - 1 ] = midLoad;
					myLoad[ i ] = midLoad;
					myLoad[ i + 1 ] = midLoad;
				}
			}

			// it is easier to work with 1st difference than with 2nd difference...
			for( int i = 0; i < LOAD_SECTIONS - 1; i++ )
			{
				// calculates 1st difference...
				if( i == 0 )
				{
					diffs[ i ] = myLoad[ i + 1 ] - 2 * myLoad[ i ];
				}
				else if( i == LOAD_SECTIONS - 2 )
				{
					diffs[ i ] = 2 * myLoad[ i + 1 ] - myLoad[ i ];
				}
				else
				{
					diffs[ i ] = myLoad[ i + 1 ] - myLoad[ i ];
				}
			}

			// NoNoise sets a pair of differences to their average when a third lies within mSmall
			// of it. The adjacent pair is tried first, then the pair one further on.
			for( int i = 1; i < LOAD_SECTIONS - 3; i++ )
			{
				// when the loads are too small, there 
				// can be difference errors...
				// this is a clean-up routine...

				if( !NoNoise( diffs, i, i + 1, i - 1 ) )
				{
					NoNoise( diffs, i, i + 2, i + 1 );
				}
			}

			// A single difference that breaks from two agreeing neighbours is replaced by their
			// mean. For example, 1, 1.5, 1 becomes 1, 1, 1.
			for( int i = 2; i < LOAD_SECTIONS - 2; i++ )
			{
				// if the preceding and following diffs are
				// nearly equal, the this diff is probably
				// also...

				if( System.Math.Abs( diffs[ i - 1 ] - diffs[ i + 1 ] ) < mSmall &&
					System.Math.Abs( diffs[ i + 1 ] - diffs[ i ] ) > mSmall )
				{
					diffs[ i ] = ( diffs[ i - 1 ] + diffs[ i + 1 ] ) / 2;
				}
			}

			// Knots mark sections where one linear run ends and the next begins.
			bool[] knots = new bool[ LOAD_SECTIONS ];
			for( int i = 0; i < LOAD_SECTIONS; i++ )
			{
				knots[ i ] = false;
			}

			// don't start loading until we hit something...
			int firstLoad = 0;
			// firstLoad is the section before the first one above mSmall, and lastLoad the one
			// after the last. For example, load only in sections 4 to 6 of 11 gives 3 and 7.
			for( int i = 1; i < LOAD_SECTIONS; i++ )
			{
				if( System.Math.Abs( myLoad[ i ] ) > mSmall )
				{
					firstLoad = i - 1;
					break;
				}
			}
			knots[ firstLoad ] = true;

			int lastLoad = LOAD_SECTIONS - 1;
			for( int i = LOAD_SECTIONS - 2; i > firstLoad; --i )
			{
				if( System.Math.Abs( myLoad[ i ] ) > mSmall )
				{
					lastLoad = i + 1;
					break;
				}
			}
			knots[ lastLoad ] = true;

			/* find the knot positions */
			for( int i = firstLoad + 2; i < lastLoad - 2; i++ )
			{
				// Differences are normalised by the largest of three neighbours, so the change
				// tests below are relative.
				double d1 = System.Math.Max( System.Math.Abs( diffs[ i - 1 ] ),
					 System.Math.Abs( diffs[ i - 2 ] ) );
				d1 = System.Math.Max( d1, System.Math.Abs( diffs[ i ] ) );

				if( d1 > mSmall )
				{
					double m1 = System.Math.Abs( diffs[ i - 1 ] - diffs[ i - 2 ] ) / d1;
					double m2 = System.Math.Abs( diffs[ i - 1 ] - diffs[ i ] ) / d1;
					double m3 = System.Math.Abs( diffs[ i - 2 ] - diffs[ i ] ) / d1;

					// A knot is set on a curvature change, on a flat-to-sloped or sloped-to-flat
					// change, or on a sign change in slope. A knot directly before it blocks the
					// first three tests.
					if( ( m1 > mSmall && m2 > mSmall && m3 > mSmall && !knots[ i - 1 ] ) )
					{
						knots[ i ] = true;
					}
					else if( System.Math.Abs( diffs[ i - 2 ] ) < mSmall &&
							 System.Math.Abs( diffs[ i - 1 ] ) < mSmall &&
							 System.Math.Abs( diffs[ i ] ) > mSmall &&
							 System.Math.Abs( diffs[ i + 1 ] ) > mSmall && !knots[ i - 1 ] )
					{
						knots[ i ] = true;
					}
					else if( System.Math.Abs( diffs[ i - 2 ] ) > mSmall &&
							System.Math.Abs( diffs[ i - 1 ] ) > mSmall &&
							System.Math.Abs( diffs[ i ] ) < mSmall &&
							System.Math.Abs( diffs[ i + 1 ] ) < mSmall && !knots[ i - 1 ] )
					{
						knots[ i ] = true;
					}
					else
					{
						// Sign-change tests. A knot is set where the slope sign flips with a step
						// larger than mSmall.
						int s1 = System.Math.Sign( diffs[ i - 1 ] );
						int s2 = System.Math.Sign( diffs[ i ] );
						int s3 = System.Math.Sign( diffs[ i + 1 ] );

						if( s1 == s2 && s2 != s3 && System.Math.Abs( diffs[ i ] - diffs[ i + 1 ] ) > mSmall )
						{
							knots[ i ] = true;
						}
						else if( s2 == s3 && s1 != s2 && System.Math.Abs( diffs[ i - 1 ] - diffs[ i ] ) > mSmall )
						{
							knots[ i ] = true;
						}
					}
				} // if not zero...
			}// for i...

			// knots can't be too close together (in plate-space)...
			for( int i = 3; i < LOAD_SECTIONS - 3; i++ )
			{
				// Knots two apart merge into the section between them.
				if( knots[ i ] && knots[ i + 2 ] )
				{
					knots[ i ] = false;
					knots[ i + 2 ] = false;
					knots[ i + 1 ] = true;
				}
			}

			// Of two adjacent knots, the second is cleared.
			for( int i = 0; i < LOAD_SECTIONS - 2; i++ )
			{
				if( knots[ i ] && knots[ i + 1 ] )
				{
					knots[ i + 1 ] = false;
				}
			}

			/* find min and max knot index */
			int minLoad = LOAD_SECTIONS + 1;
			// minLoad starts past the end, so with no knots the fitting loop below does not run.
			int maxLoad = 0;

			for( int i = 0; i < LOAD_SECTIONS; i++ )
			{
				if( knots[ i ] )
				{
					if( i < minLoad )
						minLoad = i;

					if( i > maxLoad )
						maxLoad = i;
				}
			}

			int imax2 = -1;
			double ploadTotal = 0;

			int i3;
			// Walks from each knot to the next. i3 stops at the following knot and becomes the
			// next start.
			for( int i = minLoad; i < maxLoad; i = i3 )
			{
				for( i3 = i + 1; i3 < LOAD_SECTIONS; i3++ )
				{
					if( knots[ i3 ] )
					{
						imax2 = i3;
						break;
					}
				}

				// sum1 is the run's force and sum2 its first moment about the run start. Shared
				// interior knots count half to each neighbouring run, while member end sections
				// count in full. For example, 2, 4, 4, 2 between interior knots give 10.
				double sum1 = 0;
				double sum2 = 0;
				for( int j = i; j <= imax2; j++ )
				{
					double load = myLoad[ j ];

					// average of two loads at two knots...
					// the actual calculation uses the end loads 
					// at full value...
					if( j == i || j == imax2 )
					{
						// the loads right at the ends must be considered as full
						// loads at end points not half ploads at the ends...
						if( j != 0 && j != LOAD_SECTIONS - 1 )
						{
							load /= 2;
						}
					}

					sum1 += load;
					double x2 = ( j - i ) * u;
					sum2 += load * x2;
				}

				double x = i * u;
				double x2b = imax2 * u;

				double dx = x2b - x;
				// Runs of 0.01 length or less are skipped, and their force is left out of
				// ploadTotal.
				if( dx > 0.01 )
				{
					// equal end moments running solution...
					double som2 = -2 * ( 3 * sum2 - 2 * dx * sum1 ) / dx / dx;
					// A linear load from start intensity a to end b over length L has total
					// (a+b)L/2 and moment L²(a+2b)/6. Solving gives som2 = a and som1 = b. For
					// example, total 10 and moment 25 over L = 5 give a = b = 2.
					double som1 = 2 * ( 3 * sum2 - dx * sum1 ) / dx / dx;
					double som = System.Math.Max( System.Math.Abs( som2 ), System.Math.Abs( som1 ) );

					if( som > 0 )
					{
						// When one end is tiny relative to the larger, it is folded into the other
						// end and set to zero.
						ploadTotal += sum1;
						// load adjusting required goes here...
						if( System.Math.Abs( som2 / som ) < mSmallLoad )
						{
							som1 += som2;
							som2 -= som2;
						}
						else if( System.Math.Abs( som1 / som ) < mSmallLoad )
						{
							som2 += som1;
							som1 -= som1;
						}

						// Testing for tolerence here...
						if( System.Math.Abs( som2 - som1 ) / som < 0.02 )
						{
							// Ends within 2% of each other are averaged, which makes the next test
							// choose the uniform form.
							som1 = som2 = ( som2 + som1 ) / 2;
						}

						AreaMemberLoad theLoad;
						// Unequal ends give a varying load from x to x2b. Otherwise one uniform
						// intensity is emitted.
						if( System.Math.Abs( som2 - som1 ) / som > 0.02 )
						{
							theLoad = new AreaMemberLoad( mAreaLoad.ID, m.ID, m.Name,
																  m, d, x, x2b, som2, som1 );
						}
						else
						{
							double force = ( som2 + som1 ) / 2;
							theLoad = new AreaMemberLoad( mAreaLoad.ID, m.ID,
																  m.Name, m, d, x, x2b, force );
						}

						AddMemberLoad( theLoad );
					}
				}
			}//for imin...

			// The gap between raw and fitted totals is measured against mTotalLoad, the area-wide
			// assigned force, and not against this member's total. For example, 12 against 10 with
			// mTotalLoad 100 gives 0.02 and no warning.
			if( System.Math.Abs( ( loadTotal - ploadTotal ) / mTotalLoad ) > 0.05 )
			{
				double relativeError = System.Math.Abs( ( loadTotal - ploadTotal ) / mTotalLoad );
				mWarnings.Add( string.Format( "Generated loads on member {0} --> {1} do not sum to the total load (difference = {2:p2}).",
											  m.StartPoint.Print(), m.EndPoint.Print(),
											  relativeError ) );
			}

			diffs = null;
			knots = null;
			myLoad = null;
		}

		/// <summary>
		/// Sets a[i1] and a[i2] to their mean when a[i3] lies within mSmall of that mean, and
		/// reports whether it did.
		/// </summary>
		private bool NoNoise( double[] a, int i1, int i2, int i3 )
		{
			Debugging.AssertObject( a, "averages do not exist" );

			double avg = ( a[ i1 ] + a[ i2 ] ) / 2;

			if( System.Math.Abs( a[ i3 ] - avg ) < mSmall )
			{
				a[ i1 ] = avg;
				a[ i2 ] = avg;
				return true;
			}
			return false;
		}

		/// <summary>
		/// For two-way spans, the direction runs from the boundary centroid toward a point on a
		/// side. It starts as the corner 0 to corner 1 edge, and each side whose foot point from
		/// the centroid lies on the segment replaces it as the loop runs. One-way spans use the
		/// load's own direction.
		/// </summary>
		private static IVector3D GetSpanDirection( TLoad areaLoad )
		{
			if( areaLoad.IsTwoWaySpan )
			{
				IPoint3D centroid = areaLoad.Boundary.Centroid;
				double currentClosestDistanceSquared = double.MaxValue;
				var closestPointVector = new Vector3D( areaLoad.Boundary.Corner( 0 ), areaLoad.Boundary.Corner( 1 ), true );
				foreach( var side in areaLoad.Boundary.Sides )
				{
					IPoint3D potentialClosestPoint = side.InfiniteLineIntersectionPoint( centroid );
					if( side.IsOnSegment( potentialClosestPoint ) &&
						potentialClosestPoint.DistanceSquaredTo( centroid ) < currentClosestDistanceSquared )
					{
						closestPointVector = new Vector3D( centroid, potentialClosestPoint, true );
					}
				}
				return closestPointVector;
			}

			return areaLoad.OneWaySpanDirection;
		}

		/// <summary>
		/// Maps the performance level to a grid density and returns its square. Auto lowers density
		/// to 100 above 1000 members and to 75 above 2000. Academic gives 300 squared, or 90000.
		/// The 25 floor keeps at least 625 points.
		/// </summary>
		private static int GetIntegrationPointCount( int nMembers, Performance level )
		{
			int density = 150;
			switch( level )
			{
				case Performance.Auto:
					if( nMembers > 2000 )
					{
						density = 75;
					}
					else if( nMembers > 1000 )
					{
						density = 100;
					}
					break;
				case Performance.Fast:
					density = 75;
					break;
				case Performance.Normal:
					density = 150;
					break;
				case Performance.Academic:
					density = 300;
					break;
				default:
					break;
			}

			// better minimum maintained through logic refactoring...
			if( density < 25 )
			{
				density = 25;
			}

			return density * density;
		}

		/// <summary>
		/// Every hit test goes through here so the nullable in-plane tolerance is applied the same
		/// way.
		/// </summary>
		private ETAreaHit HitTest( IPoint3D global )
		{
			return mAreaLoad.HitTest( global, mInPlaneTolerance );
		}

		/// <summary>
		/// A member is loaded only if it lies in the area plane and either has both ends in the
		/// field or crosses the boundary.
		/// </summary>
		private bool LoadMember( ILine3D line )
		{
			return InPlane( line ) && ( EndsInField( line ) || CrossesArea( line ) );
		}

		private bool InPlane( ILine3D line )
		{
			// With no tolerance given, 0.1 is used.
			return mAreaLoad.Boundary.Plane.IsLineInPlane( line, mInPlaneTolerance ?? 0.1 );
		}

		private bool EndsInField( ILine3D line )
		{
			// Both ends must hit the area or a corridor. An end in a hole or outside fails.
			return HitField( HitTest( line.StartPoint ) ) && HitField( HitTest( line.EndPoint ) );
		}

		private static bool HitField( ETAreaHit hit )
		{
			return hit == ETAreaHit.AREA_HIT || hit == ETAreaHit.CORRIDOR_HIT;
		}

		/// <summary>
		/// Does this line cross over the boundary of the area?
		/// </summary>
		/// <remarks>
		/// When performing intersections, our lines can be off by up to <see cref="ILine3DExtensions.LineTolerance"/>. Often, these lines might intersect
		/// at what is clearly (to IXRARIX Engineers) the endpoints, but be off by a small amount that the line tolerance doesn't count as a true intersection.
		/// To compat this, we try to see if a member intersects but with greater tolerance than the computed line tolerance for that member - or simply,
		/// we see if the member would be considered an intersection, but off by a tiny amount. If the member intersects with some greater tolerance (0.1 is a good, 
		/// experimentally tested value), then we must intersection, it's just the normal off-by-a-hair thing. 
		/// </remarks>
		private bool CrossesArea( ILine3D line )
		{
			// If both ends hit something, whether area, corridor or hole, the member counts unless
			// both ends are in holes.
			ETAreaHit startHitResult = HitTest( line.StartPoint );
			ETAreaHit endHitResult = HitTest( line.EndPoint );
			if( startHitResult != ETAreaHit.NO_HIT && endHitResult != ETAreaHit.NO_HIT )
			{
				return !( startHitResult == ETAreaHit.HOLE_HIT && endHitResult == ETAreaHit.HOLE_HIT );
			}

			// Otherwise a member counts if any side intersects it within the widened tolerance or
			// overlaps it.
			return mAreaLoad.Boundary.Sides.Any( side =>
			   {
				   return sideStrictlyIntersectsWithPadding() || side.IsOverlapping( line );

				   bool sideStrictlyIntersectsWithPadding()
				   {
					   return side.SegmentIntersection( line, false, lineToleranceExpansedByDefaultInPlanePointTolerance() ) != null;
				   }

				   double lineToleranceExpansedByDefaultInPlanePointTolerance()
				   {
					   // The tolerance is the largest of the member's and the side's LineTolerance
					   // and the in-plane tolerance, with 0 when that is null.
					   return MoreLinq.Enumerate( new[] { line, side } ).Select( l => l.LineTolerance() ).Append( mInPlaneTolerance ?? 0.00 ).Max();
				   }
			   } );
		}

		private void AddPlateLoad( AreaPlateLoad load )
		{
			// Plate loads with every magnitude zero are not recorded.
			if( load.Magnitudes.Any( DoubleUtility.NotZero ) ) mPlateLoads.Add( load );
		}

		private void AddMemberLoad( AreaMemberLoad load )
		{
			mMemberLoads.Add( load );
		}

		private void ClearResults()
		{
			// Only outputs are cleared. Resultants and integration totals are reset where they are
			// computed.
			mErrors.Clear();
			mWarnings.Clear();
			mMaxMissing = 0;
			mPlateLoads.Clear();
			mMemberLoads.Clear();
		}

		/// <summary>
		/// This is the structure that contains the information about what forces are being loaded
		/// into which members.
		/// </summary>
		private class MemberData
		{
			/// <summary>
			/// Local x holds the span coordinate and local y the perpendicular one. The ends stay
			/// untranslated until Translate moves them into box-relative coordinates.
			/// </summary>
			public readonly TMember member;
			public double x2, x1, y2, y1;
			/// <summary>
			/// dx and dy are end-minus-start differences fixed at construction. Translation does
			/// not change them.
			/// </summary>
			public readonly double dx, dy;
			/// <summary>
			/// Force per section, filled by addToMemberLoad. It is null until SetupLoadVector runs.
			/// </summary>
			public double[] load;
			public int load_sections;

			public MemberData( TMember _member, double[] _x, double[] _y )
			{
				member = _member;
				x2 = _x[ 1 ];
				x1 = _x[ 0 ];
				y2 = _y[ 1 ];
				y1 = _y[ 0 ];

				dx = x2 - x1;
				dy = y2 - y1;
				// A member that projects to a single point in the local frame has no direction for
				// crossX or crossY.
				Debugging.AssertCondition( dx * dx + dy * dy > 0, "Zero Length Member sent to MemberData" );

				load = null;
				load_sections = 0;
			}

			public void Translate( double deltaX, double deltaY )
			{
				x1 += deltaX;
				x2 += deltaX;
				y1 += deltaY;
				y2 += deltaY;
			}

			/// <summary>
			/// Allocates about one section per grid cell along whichever local extent is longer,
			/// with a minimum of five. Calling it again replaces any accumulated load.
			/// </summary>
			public void SetupLoadVector( double xSize, double ySize )
			{
				load = null;
				load_sections = 0;

				double absDx = System.Math.Abs( dx );
				double absDy = System.Math.Abs( dy );

				if( xSize < 0 || ySize < 0 )
				{
					throw new IXRARIXException( "xSize and ySize cannot be negative" );
				}
				// Rounding plus one. For example, |dx| = 4 with xSize 0.5 gives 9, while |dy| = 1
				// with ySize 0.5 gives 3, which is raised to 5. Nine sections are used.
				int num1 = ( int ) ( absDx / xSize * 1 + 1.5 );
				if( num1 < 5 )
				{
					num1 = 5;
				}
				int num2 = ( int ) ( absDy / ySize * 1 + 1.5 );
				if( num2 < 5 )
				{
					num2 = 5;
				}

				int num = System.Math.Max( num1, num2 );
				Debugging.AssertCondition( num >= 3, "num cannot be less than 3" );

				load = new double[ num ];
				load_sections = num;
			}
		}
	}
}
