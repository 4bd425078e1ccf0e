
/*
 * Plain data holder pairing a Data.Member target with an integer tryCount.
 */
namespace BrataRen.MergeKingdom.Controllers
{
	public class GetTeamDetailsRequest
	{
		public int tryCount;
		public Data.Member target;
	}
}
