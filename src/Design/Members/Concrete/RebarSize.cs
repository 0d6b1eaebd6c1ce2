/*
 * Lists imperial bar numbers and then metric sizes, plus the splice types used by the column steel
 * check.
 */
namespace IXRARIX.Design.Members.Concrete
{
	public enum RebarSize
	{
		REBAR_3, REBAR_4, REBAR_5, 	REBAR_6, 
		REBAR_7, REBAR_8, REBAR_9, REBAR_10, 
		REBAR_11, REBAR_14, REBAR_18,
		REBAR_10M, REBAR_15M, REBAR_20M, 
		REBAR_25M, REBAR_30M, REBAR_35M, 
		REBAR_45M, REBAR_55M,
	}

	public enum SpliceType { Normal, Tangential, Bearing, Mechanical }



}
