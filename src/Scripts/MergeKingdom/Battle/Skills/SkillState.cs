/*
 * Six skill states, declared IDLE through ENDED, with IDLE as the zero default.
 */
namespace BrataRen.MergeKingdom.Battle.Skills
{
	public enum SkillState
	{
		IDLE,
		AWAKE,
		ACTIVATED,
		TARGETING,
		EXECUTING,
		ENDED
	}
}
