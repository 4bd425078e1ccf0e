/*
 * Controls how one game object's sprite view looks: it plays the pick-up and drop animations,
 * tints every child sprite grey or back to full colour, sets the default sorting layer, and gives
 * world positions for anchor points. Its anchors fall back to the object's own transform when they
 * are not assigned, and isGreyScale records which tint was applied last. Other code can subscribe
 * to disableEvent and have it raised through FireDisableEvent.
 */
using System;
using UnityEngine;

namespace BrataRen.MergeKingdom.Rendering
{
    public class ObjectViewController : MonoBehaviour
    {
        public const string DEFAULT_SORTING_LAYER = "ObjectLayer";

        public SpriteRenderer spriteRenderer;
        public Transform contextAnchor;
        public Transform dragAnchor;
        public Animator animator;
        public Color greyScaleColor = new Color(0.5f, 0.5f, 0.5f, 1f);
        public Action disableEvent;

        public bool isGreyScale { get; private set; }

        /// <summary>
        /// Falls back to this object's own transform when no context anchor is assigned, so callers
        /// always get a usable position.
        /// </summary>
        public Transform ContextAnchor
        {
            get { return contextAnchor != null ? contextAnchor : transform; }
        }

        public void FireDisableEvent()
        {
            if (disableEvent != null)
            {
                disableEvent();
            }
        }

        /// <summary>
        /// Does nothing when no Animator is assigned; otherwise it jumps straight to the state
        /// named PickedUp, and Drop below works the same way.
        /// </summary>
        public void PickedUp()
        {
            if (animator != null)
            {
                animator.Play("PickedUp");
            }
        }

        public void Drop()
        {
            if (animator != null)
            {
                animator.Play("Drop");
            }
        }

        public void SetGreyScale()
        {
            SetColor(greyScaleColor);
            isGreyScale = true;
        }

        public void SetFullColor()
        {
            SetColor(Color.white);
            isGreyScale = false;
        }

        /// <summary>
        /// Passing true also tints sprites on inactive children, so a child that is enabled later
        /// already has the current tint; white restores each sprite's own colours, while the
        /// default grey of 0.5 halves every RGB channel.
        /// </summary>
        private void SetColor(Color color)
        {
            foreach (var renderer in GetComponentsInChildren<SpriteRenderer>(true))
            {
                renderer.color = color;
            }
        }

        public void SetDefaultSortingLayers()
        {
            MergeKingdomUtils.SetSpriteSortingLayer(transform, DEFAULT_SORTING_LAYER);
        }

        /// <summary>
        /// A null or empty name skips the lookup, and a name that Transform.Find cannot resolve
        /// among the children also falls back, e.g. an unknown name returns ContextAnchor.position.
        /// </summary>
        public Vector3 GetAnchorPointPosition(string anchorPoint)
        {
            Transform point = string.IsNullOrEmpty(anchorPoint) ? null : transform.Find(anchorPoint);
            return point != null ? point.position : ContextAnchor.position;
        }
    }
}
