/*
 * Declares start, move and end callbacks for dragging an entity, each given the touch position.
 */
using Entitas;
using UnityEngine;

namespace BrataRen.MergeKingdom.Controllers
{
    public interface DragHandler
    {
        bool StartDrag(Vector2 touchPos, Entity dragged);
        bool Drag(Vector2 touchPos, Entity dragged);
        bool EndDrag(Vector2 touchPos, Entity dragged);
    }
}
