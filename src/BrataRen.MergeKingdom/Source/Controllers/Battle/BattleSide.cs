/*
 * Enum naming the two sides of a battle: player and enemy.
 */
namespace BrataRen.MergeKingdom.Controllers
{
    public enum BattleSide
    {
        PLAYER,
        ENEMY
    }
}
