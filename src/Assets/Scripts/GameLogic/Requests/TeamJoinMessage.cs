/*
 * Plain data holder wrapping a single Member in its data field.
 */
using BrataRen.MergeKingdom.Data;

namespace BrataRen.MergeKingdom.Controllers
{
	public class TeamJoinMessage
	{
		public Member data;
	}
}
