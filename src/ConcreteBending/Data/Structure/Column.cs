namespace IXRARIX.ConcreteBending.Data.Structure
{
  /// <summary>
  /// Adds nothing to Member here; the report system uses it to tell line supports from beams.
  /// </summary>
  public class Column:Member
  {
  } //Column
} //IXRARIX.ConcreteBending.Data.Structure
