/*
 * Drives the visuals of one grid cell: a tile sprite picked by a named state, an overlay sprite
 * and tint picked by highlight type, a shared sorting order and an unlock particle effect.
 * Highlights and states are looked up in inspector-filled lists, and lastType with currType lets
 * Reset bring back the previous highlight.
 */
using BrataRen.Framework.Logger;
using BrataRen.Framework.Services;
using BrataRen.MergeKingdom.Controllers.Grid;
using BrataRen.MergeKingdom.Data;
using System.Collections.Generic;
using UnityEngine;

namespace BrataRen.MergeKingdom.Rendering {
    [System.Serializable]
    public class CellState {
        public string cellStateId;
        public Sprite cellStateSprite;
    }

    public class CellController : MonoBehaviour {
        public SpriteRenderer tileSprite;

        [HideInInspector]
        public Cell ownerCell;

        public GridController gridController;

        public List<Highlight> availableHighlights;
        public List<CellState> cellStates;

        public SpriteRenderer highlightRenderer;

        public Animator Animator { get; private set; }

        /// <summary>
        /// lastType holds the highlight recorded before the latest RenderHighlights call and is
        /// what Reset redraws; currType is the last one drawn successfully.
        /// </summary>
        HighlightType lastType;
        HighlightType currType;

        ObjectFactory objectFactory;

        void Awake() {
            Animator = GetComponentInChildren<Animator>();
            DisableAllHighlights();
        }

        void Start() {
            objectFactory = ServiceLocator.Instance.GetService<ObjectFactory>();
        }

        public void SetSortingOrder(int sortingOrder) {
            tileSprite.sortingOrder = sortingOrder;
            highlightRenderer.sortingOrder = sortingOrder;
        }

        public void SetCellState(string stateName) {

            // Matching is by exact id; an unknown name logs a warning and leaves the current
            // sprite in place.
            var cellState = cellStates.Find(o => o.cellStateId == stateName);
            if (cellState == null) {
                GGLogger.GetLogWriter("Global").Warning($"Cell state: {stateName} not found.");
                return;
            }
            tileSprite.sprite = cellState.cellStateSprite;
        }

        public void Highlight(HighlightType type, FootprintDataVO footprint = null) {
            RenderHighlights(type);
        }

        /// <summary>
        /// Redraws lastType, which RenderHighlights overwrote with currType, so this returns to the
        /// highlight shown before the latest change, or hides the overlay if that was None.
        /// </summary>
        public void Reset() {
            RenderHighlights(lastType); 
        }

        public void SetActive(bool active) {
            tileSprite.gameObject.SetActive(active);
            DisableAllHighlights();
        }

        /// <summary>
        /// Remove any current effects from the cell.
        /// </summary>
        public void DisableAllHighlights() {
            highlightRenderer.gameObject.SetActive(false);
            lastType = HighlightType.None;
            highlightRenderer.sprite = null;
            highlightRenderer.color = Color.white;
        }

        /// <summary>
        /// currType is copied into lastType first, even when the request then changes nothing. None
        /// only hides the overlay and keeps currType; a type missing from availableHighlights
        /// leaves the overlay as it was.
        /// </summary>
        void RenderHighlights(HighlightType type) {
            lastType = currType;
            if (type == HighlightType.None) {
                highlightRenderer.gameObject.SetActive(false);
                return;
            }

            // Find highlight of type
            var highlight = availableHighlights.Find(o => o.type == type);
            if (highlight == null) {
                return;
            }
            
            // Assign sprite data
            highlightRenderer.gameObject.SetActive(true);
            highlightRenderer.sprite = highlight.sprite;
            highlightRenderer.color = highlight.color;
            currType = type;
        }

        /// <summary>
        /// Spawns the unlock effect at world origin through the factory fetched in Start, so it
        /// must not run before Start.
        /// </summary>
        void PlayCellIntroAnimFX() {
           objectFactory.CreateParticleFX("cellUnlockFx", Vector3.zero);
        }
    }

    public class CellRevealAnimData {
        public Cell cell;
        public int position;
    }
}
