/*
 * Contract for handlers that react to a two-finger pinch, given both touch positions and returning
 * a bool.
 */
using UnityEngine;

namespace BrataRen.MergeKingdom.Controllers
{
    public interface PinchHandler
    {
        bool Pinch(Vector2 firstTouchPos, Vector2 secondTouchPos);
    }
}
