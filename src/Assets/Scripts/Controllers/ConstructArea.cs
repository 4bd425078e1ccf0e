/*
 * One enum value, CLOUD, with the explicit number 2.
 */
namespace BrataRen.MergeKingdom.Controllers
{
	public enum ConstructArea
	{
		CLOUD = 2
	}
}
