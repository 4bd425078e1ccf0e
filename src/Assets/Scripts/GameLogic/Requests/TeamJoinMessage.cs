using BrataRen.MergeKingdom.Data;
using BrataRen.MergeKingdom.Systems;

namespace BrataRen.MergeKingdom.Controllers
{
	public class TeamJoinMessage
	{
		public Member data;
	}
}
