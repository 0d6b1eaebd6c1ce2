/*
 * Property-grid wrapper around immutable SlabOptimizationSettings. Each setter replaces the
 * wrapped settings with a With copy only when the value changes, and Wrapped exposes the latest
 * copy. The layer flag given at construction decides which optimize toggles are shown. The wrapped
 * metric flag decides which bar-size names the size drop-downs list. Attributes supply the labels,
 * categories, help text and unit handling for the grid.
 */
namespace IXRARIX.Design.Plates.Concrete
{
	using System;
	using System.Collections.Generic;
	using System.ComponentModel;
	using IXRARIX.Core.Utility;
	using IXRARIX.Core.Utility.Reflection;
	using IXRARIX.Design.Members.Concrete;
	using IXRARIX.Data;
	using IXRARIX.Core.Units;
	
	public class UISlabOptimizationParams : UIObject
	{
		/// <summary>
		/// This field is replaced, not mutated, on every accepted edit, so callers must read
		/// Wrapped after editing to get the new settings.
		/// </summary>
		private SlabOptimizationSettings mWrapped;
		/// <summary>
		/// Set only in the constructor, so the toggles shown for one or two layers stay fixed for
		/// the life of this wrapper.
		/// </summary>
		private bool mOneBarLayer;

		[Browsable( false )]
		public SlabOptimizationSettings Wrapped
		{
			get { return mWrapped; }
		}

		public UISlabOptimizationParams( SlabOptimizationSettings parameters, bool oneBarLayer )
		{
			this.mWrapped = parameters;
			this.mOneBarLayer = oneBarLayer;
		}

		/// <summary>
		/// The six optimize toggles share one pattern: compare with the current value, store a With
		/// copy, then raise OnPropertyChanged with the property name.
		/// </summary>
		[DisplayName( "Top x-bars" )]
		[BooleanText( "Optimize", "Keep As-Is" )]
		[Category( "Optimize Bar Direction" )]
		[Description( "Search available bars configurations for optimum size and spacing?  Select \"Keep As-Is\" if you would like to keep the current bar layout." )]
		public bool OptimizeTopX
		{
			get { return mWrapped.OptimizeTopX; }
			set
			{
				// Skipping equal values avoids making a new copy and sending a redundant change
				// notification.
				if( OptimizeTopX != value )
				{
					mWrapped = mWrapped.WithOptimizeTopX( value );
					OnPropertyChanged( "OptimizeTopX" );
				}
			}
		}

		[DisplayName( "Top y-bars" )]
		[BooleanText( "Optimize", "Keep As-Is" )]
		[Category( "Optimize Bar Direction" )]
		[Description( "Search available bars configurations for optimum size and spacing?  Select \"Keep As-Is\" if you would like to keep the current bar layout." )]
		public bool OptimizeTopY
		{
			get { return mWrapped.OptimizeTopY; }
			set
			{
				if( OptimizeTopY != value )
				{
					mWrapped = mWrapped.WithOptimizeTopY( value );
					OnPropertyChanged( "OptimizeTopY" );
				}
			}
		}

		[DisplayName( "Bottom x-bars" )]
		[BooleanText( "Optimize", "Keep As-Is" )]
		[Category( "Optimize Bar Direction" )]
		[Description( "Search available bars configurations for optimum size and spacing?  Select \"Keep As-Is\" if you would like to keep the current bar layout." )]
		public bool OptimizeBottomX
		{
			get { return mWrapped.OptimizeBottomX; }
			set
			{
				if( OptimizeBottomX != value )
				{
					mWrapped = mWrapped.WithOptimizeBottomX( value );
					OnPropertyChanged( "OptimizeBottomX" );
				}
			}
		}

		[DisplayName( "Bottom y-bars" )]
		[BooleanText( "Optimize", "Keep As-Is" )]
		[Category( "Optimize Bar Direction" )]
		[Description( "Search available bars configurations for optimum size and spacing?  Select \"Keep As-Is\" if you would like to keep the current bar layout." )]
		public bool OptimizeBottomY
		{
			get { return mWrapped.OptimizeBottomY; }
			set
			{
				if( OptimizeBottomY != value )
				{
					mWrapped = mWrapped.WithOptimizeBottomY( value );
					OnPropertyChanged( "OptimizeBottomY" );
				}
			}
		}

		/// <summary>
		/// Single-layer toggles, which Visible shows only when the wrapper was built for one bar
		/// layer.
		/// </summary>
		[DisplayName( "x-bars" )]
		[BooleanText( "Optimize", "Keep As-Is" )]
		[Category( "Optimize Bar Direction" )]
		[Description( "Search available bars configurations for optimum size and spacing?  Select \"Keep As-Is\" if you would like to keep the current bar layout." )]
		public bool OptimizeSingleX
		{
			get { return mWrapped.OptimizeSingleX; }
			set
			{
				if( OptimizeSingleX != value )
				{
					mWrapped = mWrapped.WithOptimizeSingleX( value );
					OnPropertyChanged( "OptimizeSingleX" );
				}
			}
		}

		[DisplayName( "y-bars" )]
		[BooleanText( "Optimize", "Keep As-Is" )]
		[Category( "Optimize Bar Direction" )]
		[Description( "Search available bars configurations for optimum size and spacing?  Select \"Keep As-Is\" if you would like to keep the current bar layout." )]
		public bool OptimizeSingleY
		{
			get { return mWrapped.OptimizeSingleY; }
			set
			{
				if( OptimizeSingleY != value )
				{
					mWrapped = mWrapped.WithOptimizeSingleY( value );
					OnPropertyChanged( "OptimizeSingleY" );
				}
			}
		}

		/// <summary>
		/// The bar-size and spacing setters update the wrapped copy without calling
		/// OnPropertyChanged.
		/// </summary>
		[DisplayName( "Max" )]
		[Category( "Reinforcement Range" )]
		[Description( "Max bar size to use for the optimization of the reinforcement during design checks." )]
		public RebarSize MaxDesignBarSize
		{
			get { return mWrapped.MaxBarSize; }
			set
			{
				if( MaxDesignBarSize != value )
				{
					mWrapped = mWrapped.WithMaxBarSize( value );
				}
			}
		}

		[DisplayName( "Min" )]
		[Category( "Reinforcement Range" )]
		[Description( "Min bar size to use for the optimization of the reinforcement during design checks." )]
		public RebarSize MinDesignBarSize
		{
			get { return mWrapped.MinBarSize; }
			set
			{
				if( MinDesignBarSize != value )
				{
					mWrapped = mWrapped.WithMinBarSize( value );
				}
			}
		}

		/// <summary>
		/// Units marks these values as small lengths limited to positive values. The comparison
		/// goes through DoubleUtility.Equals, so an unchanged edit keeps the current copy.
		/// </summary>
		[DisplayName( "Max" )]
		[Units( ETUnit.LENGTH_SMALL_UNIT, ETUnitRange.POSITIVE_VALUE )]
		[Category( "Bar Spacing Limits" )]
		[Description( "Max bar spacing to use for the optimization of the reinforcement during design checks." )]
		public double MaxDesignBarSpacing
		{
			get { return mWrapped.MaxBarSpacing; }
			set
			{
				if( !DoubleUtility.Equals( MaxDesignBarSpacing, value ) )
				{
					mWrapped = mWrapped.WithMaxBarSpacing( value );
				}
			}
		}

		[DisplayName( "Min" )]
		[Units( ETUnit.LENGTH_SMALL_UNIT, ETUnitRange.POSITIVE_VALUE )]
		[Category( "Bar Spacing Limits" )]
		[Description( "Min bar spacing to use for the optimization of the reinforcement during design checks." )]
		public double MinDesignBarSpacing
		{
			get { return mWrapped.MinBarSpacing; }
			set
			{
				if( !DoubleUtility.Equals( MinDesignBarSpacing, value ) )
				{
					mWrapped = mWrapped.WithMinBarSpacing( value );
				}
			}
		}

		[DisplayName( "Increment" )]
		[Units( ETUnit.LENGTH_SMALL_UNIT, ETUnitRange.POSITIVE_VALUE )]
		[Category( "Bar Spacing Limits" )]
		[Description( "Value to increment the spacing by in the optimization of the reinforcement during design checks." )]
		public double DesignSpacingIncrement
		{
			get { return mWrapped.SpacingIncrement; }
			set
			{
				if( !DoubleUtility.Equals( DesignSpacingIncrement, value ) )
				{
					mWrapped = mWrapped.WithSpacingIncrement( value );
				}
			}
		}

		/// <summary>
		/// Matches lowercase substrings of the property name. OptimizeTopX contains "top", so it is
		/// hidden for one layer, while OptimizeSingleY contains "single", so it is shown only for
		/// one layer. Any other name falls back to the base rule. A new property whose name
		/// contains top, bottom or single will also be caught by these checks.
		/// </summary>
		public override bool Visible( string propertyName, string categoryName )
		{
			if( propertyName.ToLower().Contains("top") || propertyName.ToLower().Contains("bottom") )
			{
				return !mOneBarLayer;
			}
			else if( propertyName.ToLower().Contains( "single" ) )
			{
				return mOneBarLayer;
			}
			
			return base.Visible( propertyName, categoryName );
		}

		/// <summary>
		/// Any property whose lowercase name contains "size", such as MaxDesignBarSize, gets the
		/// imperial or metric bar-size map depending on the wrapped UseMetricBars flag. All other
		/// properties use the base converter.
		/// </summary>
		public override IReadOnlyDictionary<string, Enum> EnumConverter( string propertyName )
		{
			if( propertyName.ToLower().Contains( "size" ) )
			{
				if( mWrapped.UseMetricBars == false )
					return Rebar.ImperialSizeMap;
				else
					return Rebar.MetricSizeMap;
			}
			return base.EnumConverter( propertyName );
		}

	}
}
