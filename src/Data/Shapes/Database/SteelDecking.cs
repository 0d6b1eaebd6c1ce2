/*
 * Keeps the steel deck catalog in memory: SteelDeck is an immutable record of one deck, and
 * SteelDecking is a single global database of them. LoadDecking must be called once before DB is
 * read; it creates the instance and hands the read to the base class. The SetData override turns
 * each Deck XML element into a SteelDeck and appends it to either the built-in or the user list.
 * FullList and ItemCount report both lists together.
 */
#region Usings

using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

using IXRARIX.Core.Utility;

#endregion

namespace IXRARIX.Data.Shapes.Database
{
    /// <summary>
    /// All steel decking information.
    /// </summary>
    public class SteelDeck
    {
        public SteelDeck(string manufacturer,
                         string profile,
                         int gauge,
                         double weight,
                         double ribHeight,
                         double ribWidth,
                         double ribSpacing)
        {
            Manufacturer = manufacturer;
            Profile      = profile;
            Gauge        = gauge;
            Weight       = weight;
            RibHeight    = ribHeight;
            RibWidth     = ribWidth;
            RibSpacing   = ribSpacing;
        }

        public string Manufacturer { get; }
        public string Profile { get; }
        public int Gauge { get; }
        public double RibHeight { get; }
        public double RibWidth { get; }
        public double RibSpacing { get; }
        public double Weight { get; }
    }

    /// <summary>
    ///     Database class for manually entered list of steel decking information.
    /// </summary>
    public class SteelDecking : BaseDatabase
    {
        #region Private Fields

        /// <summary>
        /// Built-in and user entries are kept apart so FullList can put every built-in deck ahead
        /// of every user deck.
        /// </summary>
        private readonly List< SteelDeck > mIXRARIXData;
        private readonly List< SteelDeck > mUserData;

        /// <summary>
        /// Stays null until LoadDecking runs; the DB getter asserts on that.
        /// </summary>
        private static SteelDecking mDB;

        #endregion

        #region Public Methods

        /// <summary>
        ///     Gets the global steel decking list.
        /// </summary>
        public static SteelDecking DB
        {
            get
            {
                Debugging.AssertObject( mDB, "Must load steel decking before using them." );

                return mDB;
            }
        }

        /// <summary>
        ///     Loads the steel decking database.
        /// </summary>
        public static IReadOnlyList<BaseDataError> LoadDecking()
        {
            Debugging.AssertCondition( mDB == null, "Steel decking has already been loaded." );

            // The instance is stored before reading, so DB stays set even when the read reports
            // errors, and a second LoadDecking still trips the assertion.
            mDB = new SteelDecking();

            return (mDB.ReadDatabase());
        }

        /// <summary>
        /// Builds a new list on each call: with 3 built-in and 2 user decks it returns 5 items, the
        /// built-in ones at indexes 0 to 2.
        /// </summary>
        public IReadOnlyList< SteelDeck > FullList => mIXRARIXData.Concat( mUserData ).ToList();

        #endregion

        #region Private Construction and Helper Methods

        private SteelDecking() : base( "Steel Decking" )
        {
            mIXRARIXData = new List< SteelDeck >();
            mUserData = new List< SteelDeck >();
        }

        protected override void SetData( bool user, XElement xdata, System.IO.FileInfo fileInfo )
        {
            // Select is deferred, so each Deck element is parsed only when AddRange enumerates the
            // query, exactly once; a parse exception surfaces at that AddRange call.
            IEnumerable< SteelDeck > decking = xdata.Elements( "Deck" ).Select( xd =>
            {
                var manufacturer = XML.ParseString( xd, "Manufacturer" , false );
                var profile      = XML.ParseString( xd, "Profile"      , false );
                var gauge        = XML.ParseInt(    xd, "Gauge"        );
                var weight       = XML.ParseDouble( xd, "Weight"       );
                var ribHeight    = XML.ParseDouble( xd, "RibHeight"    );
                var ribWidth     = XML.ParseDouble( xd, "RibWidth"     );
                var ribSpacing   = XML.ParseDouble( xd, "RibSpacing"   );

                return ( new SteelDeck( manufacturer , profile , gauge , weight , ribHeight , ribWidth , ribSpacing ) );
            } );

            // The user flag alone decides the target list; entries are appended, so repeated calls
            // add duplicates rather than replacing them.
            if ( user )
                mUserData.AddRange( decking );
            else
                mIXRARIXData.AddRange( decking );
        }

        /// <summary>
        /// Equals FullList.Count without building the combined list.
        /// </summary>
        public override int ItemCount => mIXRARIXData.Count + mUserData.Count;

        #endregion
    }
}
