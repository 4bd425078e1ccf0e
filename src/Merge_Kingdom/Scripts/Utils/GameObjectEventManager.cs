/*
 * Switches every GameObject in gameObjects on or off together through two public parameterless
 * methods, walking the list in order; a null entry throws.
 */
using System.Collections.Generic;
using UnityEngine;

namespace BrataRen.MergeKingdom.Utils
{
    public class GameObjectEventManager : MonoBehaviour
    {
        public List<GameObject> gameObjects;
    
        public void OnEnableGameObjects()
        {
            foreach (var go in gameObjects)
            {
                go.SetActive(true);
            }
        }
    
        public void OnDisableGameObjects()
        {
            foreach (var go in gameObjects)
            {
                go.SetActive(false);
            }
        }
    }
}
