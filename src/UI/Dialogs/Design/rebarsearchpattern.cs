using System;
using System.ComponentModel;
using IXRARIX.Core.Units;
using IXRARIX.Design.Members.Concrete;
using IXRARIX.Design.Plates.Concrete;

namespace IXRARIX.UI.Dialogs.Design
{
    /// <summary>
    /// Hold every thing needed for a rebar search pattern so it can be displayed and/or edited in the UI datagrid
    /// </summary>
    public class RebarSearchPattern : INotifyPropertyChanged
    {
        #region Construction

        /// <summary>
        /// UseMe is set through the field, so construction raises no PropertyChanged.
        /// </summary>
        public RebarSearchPattern(SlabRebarSet data, bool use, bool isDatabase, Func<double, string> showValuePerUnitWidth)
	    {
            mUseMe      = use;
	        Set         = data;
	        IsDatabase  = isDatabase;
            // Formatted once with the unit style current now; a later unit change needs a new row.
            AreaDisplay = showValuePerUnitWidth(Set.AreaPerInch);
        }

        #endregion

        #region Public Source Properties

        /// <summary>
        /// Save off the SlabRebarSet for later use
        /// </summary>
	    public SlabRebarSet Set { get; }

	    #endregion

        #region Data Bound Public Properties

        /// <summary>
        /// Raises PropertyChanged on every set, even when the value is unchanged.
        /// </summary>
        public bool                 UseMe
        {
            get => mUseMe;
            set
            {
                mUseMe = value;
                OnPropertyChanged(nameof(UseMe));
            }
        }

        /// <summary>
        /// These three read the current unit style on each call but never raise a change.
        /// </summary>
        public string               PatternName         => Set.Text(includeOC: true);                               // Display the pattern as size @ spacing o.c.
        public string               SizeDisplay         => Rebar.RebarSizeName(Set.Size);                           // Display the rebar size
        public string               SpacingDisplay      => Unit.ShowWithUnit(Set.Spacing, ETUnit.LENGTH_SMALL_UNIT);// Format the spacing with the spacing units for display

        // The steel area gets formatted with the supplied per unit width formatter
        public string               AreaDisplay { get; }
        /// <summary>
        /// True when the shared database held the set when the row was built; Add only pushes rows
        /// where this is false.
        /// </summary>
        public bool                 IsDatabase  { get; }

        // Did not used data binding because we convert these units with inverse methods but when sorting we need to use the original values.
        public double               Diameter            => Set.Diameter;
        public double               Spacing             => Set.Spacing;
        /// <summary>
        /// Same raw value that AreaDisplay formats.
        /// </summary>
        public double               Area                => Set.AreaPerInch;

        #endregion

        #region INotifyPropertyChanged

        /// <summary> 
        /// PropertyChangedEventHandler 
        /// </summary> 
        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        #endregion

        #region Private Data

        private                 bool                            mUseMe;

        #endregion
    }
}
