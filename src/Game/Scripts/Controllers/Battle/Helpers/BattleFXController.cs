/*
 * An Entitas system that creates floating texts and particle effects through ObjectFactory. It
 * records each effect with its owner id, effect id and type, so effects can later be looked up,
 * hidden or moved to another sorting layer. Initialize must run before any create call, because it
 * fetches the factory those calls use. Cleanup deactivates every recorded effect, but records stay
 * in the list, so later calls still find them.
 */
using System.Collections.Generic;
using Entitas;
using BrataRen.Framework;
using BrataRen.Framework.Services;
using BrataRen.MergeKingdom.Data;
using UnityEngine;

namespace BrataRen.MergeKingdom.Battle
{
    /// <summary>
    /// One record per created effect, found by owner id together with effect id or type.
    /// </summary>
    public class EffectInstanceData
    {
        public long ownerUniqueId;
        public string effectId;
        public GameObject effect;
        public BattleFXType fxType;
    }
    
    
    public class BattleFXController : IInitializeSystem, ICleanupSystem
    {
        
        private ObjectFactory objectFactory;

        /// <summary>
        /// Rotating horizontal slot for floating texts, cycling 0, 1, 2, so consecutive texts are
        /// spread side by side.
        /// </summary>
        private int currTextSlot = 0;
        
        private List<EffectInstanceData> effects = new List<EffectInstanceData>();

        // ------------------- INITIALIZATION ------------------- //
        
        public void Initialize()
        {
            objectFactory = ServiceLocator.Instance.GetService<ObjectFactory>();
        }
        
        // ------------------- PARTICLES AND ANIMATIONS ------------------- //

        public GameObject CreateFloatingTextObject(string id, long ownerUniqueId, Vector3 position, string displayText, Color color, float width = 1.0f, float height = 1.0f, string textPrefab = "battleFloatingTextAnimated")
        {
            // Example: with position.x = 10 and width = 1, slots 0, 1 and 2 give x = 9.5, 10.5 and
            // 11.5, and the fourth text returns to 9.5.
            float initialPosition = position.x - (width / 2);
            position.x = initialPosition + (currTextSlot * width);

            ++currTextSlot;
            if (currTextSlot >= 3) currTextSlot = 0;
            
            
            GameObject textMesh = objectFactory.ShowFloatingTextInWorld(displayText, position, 1.0f, color, 32, 40, LeanTweenType.easeInQuad, textPrefab, false);

            AddEffect(ownerUniqueId, id, textMesh, BattleFXType.TEXT);
            return textMesh;
        }

        
        /// <summary>
        /// The factory's object is activated explicitly before it is recorded, so it shows even if
        /// it came back inactive.
        /// </summary>
        public GameObject CreateParticleEffect(string id, long ownerUniqueId, Vector3 position)
        {
            GameObject particle = objectFactory.CreateParticleFX(id, position);
            particle.gameObject.SetActive(true);
            AddEffect(ownerUniqueId, id, particle, BattleFXType.PARTICLE);
            return particle;
        }

        /// <summary>
        /// Acts on the first record matching both owner and id; the effect is hidden but kept in
        /// the list.
        /// </summary>
        public void DisableParticle(long ownerUniqueId, string id)
        {
            EffectInstanceData data = effects.Find(o => o.ownerUniqueId == ownerUniqueId && o.effectId == id);
            data.effect.SetActive(false);
        }
        
        private void AddEffect(long ownerUniqueId, string effectId, GameObject particle, BattleFXType type)
        {
            EffectInstanceData item = new EffectInstanceData();
            item.ownerUniqueId = ownerUniqueId;
            item.effect = particle.gameObject;
            item.effectId = effectId;
            item.fxType = type;

            effects.Add(item);
        }
        
        /// <summary>
        /// Collects the owner's records of the given type and sends them to the matching layer
        /// setter; types other than PARTICLE and TEXT change nothing.
        /// </summary>
        public void SetLayerAllEffects(long ownerUniqueId, string layerName, BattleFXType type)
        {
            List<EffectInstanceData> ownerEffects = effects.FindAll(o => o.ownerUniqueId == ownerUniqueId && o.fxType == type);
            if (type == BattleFXType.PARTICLE)
            {
                SetLayerParticleEffects(ownerEffects, layerName);
            }
            else if(type == BattleFXType.TEXT)
            {
                SetLayerTextEffects(ownerEffects, layerName);
            }
        }

        /// <summary>
        /// Text effects sort through their Canvas; overrideSorting must be on for the canvas to use
        /// its own sorting layer instead of its parent's.
        /// </summary>
        private void SetLayerTextEffects(List<EffectInstanceData> effects, string layerName)
        {
            foreach (EffectInstanceData data in effects)
            {
                Canvas effectCanvas = data.effect.GetComponent<Canvas>();
                effectCanvas.overrideSorting = true;
                effectCanvas.sortingLayerName = layerName;
            }
        }
        
        
        /// <summary>
        /// Changes every ParticleSystemRenderer on the effect and its active children, so nested
        /// sub-emitters follow the same layer.
        /// </summary>
        private void SetLayerParticleEffects(List<EffectInstanceData> ownerEffects, string layerName)
        {
            foreach (EffectInstanceData data in ownerEffects)
            {
                ParticleSystemRenderer[] particleRenderer =
                    data.effect.GetComponentsInChildren<ParticleSystemRenderer>();

                foreach (ParticleSystemRenderer renderer in particleRenderer)
                {
                    renderer.sortingLayerName = layerName;
                }
            }
        }


        /// <summary>
        /// Deactivate all effects
        /// </summary>
        public void Cleanup()
        {
            // Effects are only deactivated, not destroyed or removed from the list.
            foreach (EffectInstanceData effect in effects)
            {
                effect.effect.SetActive(false);
            }
        }
    }
}
