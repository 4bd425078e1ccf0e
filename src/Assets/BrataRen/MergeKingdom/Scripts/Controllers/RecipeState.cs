/*
 * Enumerates the five states a recipe can be in.
 */
namespace BrataRen.MergeKingdom.Data
{
	public enum RecipeState
	{
		ACTIVE,
		DEACTIVE,
		COOLDOWN,
		READY_TO_UPGRADE,
		COMPLETE
	}
}
