/*
 * Battle game component holding a knight's home object and hut ids, its target entity and its move
 * speed.
 */
using UnityEngine;
using Entitas;

namespace Game.Scripts.Components
{
    [Game]
    public class BattleKnightComponent : IComponent
    {
        public string homeObjectId;
        public long hutUniqueId;
        public Entity target;
        public float moveSpeed;
    }
}
