/*
 * Contract for handlers that get tap-down and tap-up events, each with the screen touch position
 * and the Entitas entity under it.
 */
using Entitas;
using UnityEngine;

namespace BrataRen.MergeKingdom.Controllers
{
    public interface TapHandler
    {
        bool TapDown(Vector2 touchPos, Entity tapped);
        bool TapUp(Vector2 touchPos, Entity tapped);
    }
}
