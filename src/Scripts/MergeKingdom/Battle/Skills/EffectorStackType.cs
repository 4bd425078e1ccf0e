/*
 * Names five stacking modes, from NONE, the zero default, to REPLACE.
 */
namespace BrataRen.MergeKingdom.Data
{
	public enum EffectorStackType
	{
		NONE,
		MULTIPLIER,
		NEW_INSTANCE,
		ADDITION,
		REPLACE
	}
}
