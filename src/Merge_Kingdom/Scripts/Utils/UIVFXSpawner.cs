/*
 * Looks up ObjectFactory once in Awake; PlayVFX asks it to create the particle effect VFXId at
 * this object's world position, and does nothing if the lookup returned null.
 */
using BrataRen.Framework.Services;
using UnityEngine;

namespace BrataRen.MergeKingdom.Utils
{
    public class UIVFXSpawner : MonoBehaviour
    {
        public string VFXId;
        private ObjectFactory objectFactory;
    
        private void Awake()
        {
            objectFactory = ServiceLocator.Instance.GetService<ObjectFactory>();
        }
    
        public void PlayVFX()
        {
            if (objectFactory != null)
            {
                objectFactory.CreateParticleFX(VFXId, transform.position);
            }
        }
    }
}
