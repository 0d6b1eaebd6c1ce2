using IXRARIX.Core.Interfaces;


namespace IXRARIX.FEA.Load
{
  /// <summary>
  /// A wrapper for mode shape calculations that may be later reused
  /// </summary>
  public class ModeShapeCase : LoadCase
  {
        /// <summary>
		/// Constructor
		/// </summary>
		public ModeShapeCase(string id, int modes, string massCase, Cartesian massDirection, double startingFreq) : base(id)
		{
	        // Values are not validated here; mode count and starting frequency are stored as
	        // given.
	        Modes = modes;
            MassCase = massCase;
            MassDirection = massDirection;
            StartingFrequency = startingFreq;
        } // End of ModeShapeCase constructor

        public readonly int Modes;
        public readonly string MassCase;
        public readonly Cartesian MassDirection;
        public readonly double StartingFrequency;
        
   } // End of class ModeShapeCase
}
