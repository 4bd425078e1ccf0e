/*
 * Declares six quest states, from Empty and Available through InProgress and Complete to Cooldown
 * and INACTIVE.
 */
namespace BrataRen.MergeKingdom.Data
{
	public enum QuestState
	{
		Empty,
		Available,
		InProgress,
		Complete,
		Cooldown,
		INACTIVE
	}
}
