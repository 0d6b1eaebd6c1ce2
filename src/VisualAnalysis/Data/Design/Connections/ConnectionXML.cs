/*
 * Holds string constants: a project tag for each of thirteen connection kinds, tags for reactions,
 * and names for force and moment components. Because they are public const, their values are
 * copied into any code compiled against them, so a changed value only reaches that code after it
 * is rebuilt.
 */
namespace IXRARIX.VisualAnalysis.Data.Design.Connections
{
	public static class ConnectionXML
	{
		public const string BP_PROJECT_TAG = "BasePlateProject";
		public const string ST_PROJECT_TAG = "ShearTabProject";
		public const string DAB_PROJECT_TAG = "DoubleAngleBoltedProject";
		public const string WFP_PROJECT_TAG = "WeldedFlangePlateProject";
		public const string BFP_PROJECT_TAG = "BoltedFlangePlateProject";
		public const string BEP_PROJECT_TAG = "BoltedEndPlateProject";
		public const string DAWB_PROJECT_TAG = "DoubleAngleWeldedBoltedProject";
		public const string DAW_PROJECT_TAG = "DoubleAngleWeldedProject";
		public const string DABW_PROJECT_TAG = "DoubleAngleBoltedWeldedProject";
		public const string ColSplice_PROJECT_TAG = "ColumnSpliceProject";
		public const string BOH_PROJECT_TAG = "BeamOverHSSProject";
		public const string WBS_PROJECT_TAG = "WoodBoltedShearProject";
		public const string FW_PROJECT_TAG = "WoodFastenerWithdrawalProject";
		#region Connections Reactions
		/// <summary>
		/// Three reaction tags carry the prefix of one connection kind each, while REACTION_TAG has
		/// no prefix.
		/// </summary>
		public const string BP_REACTION_TAG = "ColumnReactions";
		public const string ST_REACTION_TAG = "ShearTabReactions";
		public const string WFP_REACTION_TAG = "WeldedFlangePlateReactions";
		public const string REACTION_TAG = "ConnectionReactions";

		/// <summary>
		/// Five component names, three forces and two moments; there is no Mz among them.
		/// </summary>
		public const string BP_MEMBERFORCE_FX = "Fx";
		public const string BP_MEMBERFORCE_FY = "Fy";
		public const string BP_MEMBERFORCE_FZ = "Fz";
		public const string BP_MEMBERFORCE_MX = "Mx";
		public const string BP_MEMBERFORCE_MY = "My";

		/// <summary>
		/// Axial, shear and moment names that carry no axis letter.
		/// </summary>
		public const string MEMBERFORCE_FAXIAL = "FAxial";
		public const string MEMBERFORCE_FSHEAR = "FShear";
		public const string MEMBERFORCE_FMOMENT = "FMoment";


		#endregion
	}
}
