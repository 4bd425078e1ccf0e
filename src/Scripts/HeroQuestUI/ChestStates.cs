/*
 * Two chest states, CLOSED and OPEN; CLOSED is the zero default.
 */
namespace Game.Scripts.Controllers.UI.HeroQuest
{
    public enum ChestStates
    {
        CLOSED,
        OPEN
    }
}
