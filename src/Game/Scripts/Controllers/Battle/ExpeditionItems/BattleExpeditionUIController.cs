/*
 * Manages a fixed set of child slot transforms, each able to hold one instantiated expedition item
 * view. Awake collects and hides every direct child and sorts them by name. AddItemToList builds a
 * hidden item from the prefab, sets its sprite and data, hooks an animator trigger to the item's
 * activation, and calls LayoutImages to park it in a slot. PlayAllAnim then reveals placed items
 * in slot order with staggered delays, and Clear destroys placed items and frees their slots.
 * Awake must run before the other calls because it fills the slot list and fetches the data
 * provider.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Game.Scripts.Controllers.Battle;
using BrataRen.Framework;
using BrataRen.Framework.DataBinding.Core;
using BrataRen.Framework.Services;
using BrataRen.MergeKingdom.Battle;
using BrataRen.MergeKingdom.Controllers;
using BrataRen.MergeKingdom.Data;
using BrataRen.MergeKingdom.Events;
using BrataRen.MergeKingdom.Utils;

namespace Game.Scripts.Controllers.Battle.ExpeditionItems
{
    /// <summary>
    /// Pairs a slot transform with the item view placed in it; item is null while the slot is free.
    /// </summary>
    public class BattleExpeditionItemSlot
    {
        public Transform root;
        public BattleExpeditionItemController item;
    }

    public class BattleExpeditionUIController : MonoBehaviour
    {
        public BattleExpeditionItemController prefab;


        private DataProvider dataProvider;
        /// <summary>
        /// Every item made by AddItemToList, in the order added; LayoutImages matches entry i with
        /// slot i.
        /// </summary>
        private List<BattleExpeditionItemController> itemImages = new List<BattleExpeditionItemController>();
        private List<BattleExpeditionItemSlot> itemSlots = new List<BattleExpeditionItemSlot>();


        private void Awake()
        {
            foreach (Transform itemSlot in transform)
            {
                itemSlots.Add(new BattleExpeditionItemSlot{root = itemSlot, item = null});
                itemSlot.gameObject.SetActive(false);
            }

            // Slot order follows child names, not hierarchy order; string comparison puts "Slot10"
            // before "Slot2".
            itemSlots.Sort((x, y) => { return x.root.gameObject.name.CompareTo(y.root.gameObject.name); });
            
            dataProvider = ServiceLocator.Instance.GetService<DataProvider>();
        }

        /// <summary>
        /// Slot roots stay active after clearing, so a later PlayAllAnim passes a null item for
        /// them, which the coroutine tolerates through its null-conditional calls.
        /// </summary>
        public void Clear()
        {
            foreach (var itemSlot in itemSlots)
            {
                if (itemSlot.item != null)
                {
                    itemImages.Remove(itemSlot.item);
                    Destroy(itemSlot.item.gameObject);
                }

                itemSlot.item = null;
            }
        }

        /// <summary>
        /// Delays grow only for active slots: with active slots 0, 2 and 3 the items appear at
        /// 0.3s, 0.6s and 0.9s.
        /// </summary>
        public void PlayAllAnim(string introId)
        {
            float delay = 0.3f;
            foreach (var slot in itemSlots)
            {
                if (slot.root.gameObject.activeSelf)
                {
                    StartCoroutine(PlayAnimationWithDelay(slot.item, introId, delay));
                    delay += 0.3f;
                }
            }
        }

        /// <summary>
        /// Shows the item, then plays the animation, after the wait; a null item is skipped
        /// silently.
        /// </summary>
        private IEnumerator PlayAnimationWithDelay(BattleExpeditionItemController item, string animId, float delay)
        {
            yield return new WaitForSeconds(delay);
            item?.gameObject.SetActive(true);
            item?.PlayAnim(animId);
        }
        
        /// <summary>
        /// Does nothing when every slot is taken. Sprite and data link are set only when the object
        /// data has an image path, while the activation handler is attached whenever expedition
        /// data exists.
        /// </summary>
        public void AddItemToList(string itemId, BattleSide side)
        {
            if (!HasEmptySlot())
            {
                return;
            }
            
            var itemData = dataProvider.GetObject(itemId);
            var expeditionItemData = dataProvider.GetExpeditionItemData(itemId);
            
            BattleExpeditionItemController itemImageObject = Instantiate(prefab);

            if (itemData != null && !string.IsNullOrEmpty(itemData.imagePath))
            {
                itemImageObject.expeditionItemImage.sprite =
                    BrataRenAtlasManager.GetSpriteWithImageBindPath(itemData.imagePath);
                itemImageObject.itemData = expeditionItemData;
                if (expeditionItemData != null)
                {
                    expeditionItemData.itemController = itemImageObject;
                }
            }

            if (expeditionItemData != null)
            {
                // Fires the "OnUseExpeditionItem" trigger on the Animator of the controller passed
                // to the event, if it has one.
                expeditionItemData.OnItemActivatedEvent += (id, controller, itemController) =>
                {
                    var animator = itemController.GetComponent<Animator>();
                    if (animator != null)
                    {
                        animator.SetTrigger("OnUseExpeditionItem");
                    }
                };
            }
            
            // Kept hidden until PlayAnimationWithDelay activates it.
            itemImageObject.gameObject.SetActive(false);
            itemImages.Add(itemImageObject);
            LayoutImages();
        }

        public bool HasEmptySlot()
        {
            return itemSlots.Find(o => o.item == null) != null;
        }
        
        /// <summary>
        /// Returns the slot at idx only when it exists and is free, otherwise null, so LayoutImages
        /// leaves that item unplaced.
        /// </summary>
        private BattleExpeditionItemSlot GetEmptyChildSlot(int idx)
        {
            if (idx >= itemSlots.Count)
            {
                return null;
            }
            
            BattleExpeditionItemSlot slot = itemSlots[idx];
            if (slot.item != null)
            {
                return null;
            }

            return slot;
        }
        
        /// <summary>
        /// Parents each item to its slot, zeroes its local position, sets unit scale and activates
        /// the slot root. For example, if slot 0 already holds A and B was just added, i=0 is
        /// skipped as occupied and B lands in slot 1.
        /// </summary>
        public void LayoutImages()
        {
            for (int i = 0; i < itemImages.Count; i++)
            {
                BattleExpeditionItemSlot slot = GetEmptyChildSlot(i);
                BattleExpeditionItemController item = itemImages[i];
                
                if (item != null && slot != null)
                {
                    slot.item = item;
                    slot.item.transform.SetParent(slot.root.transform);
                    slot.item.transform.localPosition = Vector3.zero;
                    Vector3 vect = i == 0 ? new Vector3(1, 1, 1) : Vector3.one;
                    slot.item.transform.localScale = vect;
                    slot.root.gameObject.SetActive(true);
                }
            }
        }
    }
}
