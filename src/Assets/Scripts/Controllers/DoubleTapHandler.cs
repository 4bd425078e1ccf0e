/*
 * Declares the callback for a double tap on an entity at a touch position.
 */
using Entitas;
using UnityEngine;

namespace BrataRen.MergeKingdom.Controllers
{
    public interface DoubleTapHandler
    {
        bool DoubleTap(Vector2 touchPos, Entity doubleTapped);
    }
}
