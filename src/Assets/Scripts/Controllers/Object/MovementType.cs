/*
 * Declares the two movement kinds an object can use: Linear or Bezier.
 */
namespace BrataRen.MergeKingdom.Controllers
{
	public enum MovementType
	{
		Linear,
		Bezier
	}
}
