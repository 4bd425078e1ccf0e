/*
 * Shows reserve hero cards placed in a fixed set of child slots. Cards are kept in order in
 * stackImages, and after every add or pop LayoutImages rebuilds the slot assignment from that
 * list, putting card i in slot i. The slots are the direct children found in Awake, so the stack
 * holds at most that many cards.
 */
using BrataRen.MergeKingdom.Controllers;
using BrataRen.MergeKingdom.UI;
using System.Collections.Generic;
using UnityEngine;

namespace BrataRen.MergeKingdom.Battle
{
    public class ChildSlot
    {
        public Transform root;
        public ReserveHeroCardController image;
    }

    public class BattleReserveStackController : MonoBehaviour
    {
        /// <summary>
        /// Cards in stack order: the card at index 0 lands in the first slot and is the one
        /// PopCardFromStack removes.
        /// </summary>
        private List<ReserveHeroCardController> stackImages = new List<ReserveHeroCardController>();
        private List<ChildSlot> childNodes = new List<ChildSlot>();

        public ReserveHeroCardController stackPrefab;

        private void Awake()
        {
            foreach (Transform child in transform) {
                childNodes.Add(new ChildSlot
                {
                    root = child,
                    image = null
                });
            }
            // Slot order follows child names by string comparison, so Slot10 sorts before Slot2.
            childNodes.Sort(delegate (ChildSlot x, ChildSlot y) {
                return x.root.gameObject.name.CompareTo(y.root.gameObject.name);
            });
        }

        public void Clear()
        {
            // Destroys each placed card and empties every slot.
            foreach (ChildSlot child in childNodes) {
                if (child.image != null) {
                    stackImages.Remove(child.image);
                    Destroy(child.image.gameObject);
                }
                child.image = null;
            }
        }

        public void AddCardToStack(string imagePath, BattleSide side, long uniqueId = -1, int starLevel = 1) {
            // With no empty slot the card is dropped, and a stack with no child slots accepts
            // nothing.
            if (!HasEmptySlot()) {
                return;
            }
            ReserveHeroCardController card = Instantiate(stackPrefab);
            card.uniqueId = uniqueId;
            card.reserveHeroCardImage.sprite = BrataRen.Framework.DataBinding.Core.BrataRenAtlasManager.GetSpriteWithImageBindPath(imagePath);
            card.SetStarLevelForHero(starLevel);
            card.SetBattleSide(side);
            stackImages.Add(card);
            LayoutImages();
        }

        public void PopCardFromStack() {
            if (childNodes.Count == 0) {
                return;
            }
            // Pops from the front: with A, B and C in slots 0 to 2, A is destroyed, and the
            // relayout moves B to slot 0 and C to slot 1.
            ChildSlot child = childNodes[0];
            if (child.image != null) {
                stackImages.Remove(child.image);
                Destroy(child.image.gameObject);
                child.image = null;
                LayoutImages();
            }
        }

        public void LayoutImages() {
            // All slots are emptied first, so each index finds its own slot free, and cards beyond
            // the slot count stay unplaced.
            foreach (ChildSlot slot in childNodes) {
                slot.image = null;
            }
            for(int i=0; i< stackImages.Count; i++) {
                ChildSlot child = GetEmptyChildSlot(i);
                ReserveHeroCardController card = stackImages[i];
                if (card != null && child != null) {
                    child.image = card;
                    child.image.transform.SetParent(child.root.transform);
                    child.image.transform.localPosition = Vector3.zero;
                    Vector3 initialScale = i == 0 ? new Vector3(1, 1, 1) : Vector3.one;
                    child.image.transform.localScale = initialScale;
                }
            }
        }

        private ChildSlot GetEmptyChildSlot(int idx) {
            if (idx >= childNodes.Count) {
                return null;
            }
            ChildSlot child = childNodes[idx];
            if (child.image != null) {
                return null;
            }
            return child;
        }

        public bool HasEmptySlot() {
            return childNodes.Find(o => o.image == null) != null;
        }

        /// <summary>
        /// Matches the uniqueId given to AddCardToStack, which defaults to -1.
        /// </summary>
        public bool ContainsHero(long uniqueId)
        {
            if(childNodes.Count == 0)
            {
                return false;
            }
            return childNodes.Find(o => o.image != null && o.image.uniqueId == uniqueId) != null;
        }

        public bool IsEmpty()
        {
            return childNodes.Find(o => o.image != null) == null;
        }
    }
}
