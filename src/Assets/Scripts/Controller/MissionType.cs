/*
 * Enumerates seven mission kinds; GameTracker sends the member name as the mission type.
 */
namespace BrataRen.MergeKingdom.Data
{
	public enum MissionType
	{
		CREATE,
		MERGE,
		MERGE_ACTION,
		HEAL_LAND,
		HAVE_CP,
		GO_ON_QUEST,
		HARVEST_FROM
	}
}
