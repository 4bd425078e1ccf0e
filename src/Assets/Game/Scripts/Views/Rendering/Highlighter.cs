/*
 * Serializable entry pairing a highlight type and footprint with the sprite and tint that
 * CellController draws for it.
 */
using UnityEngine;
using BrataRen.MergeKingdom.Data;
using BrataRen.MergeKingdom.Rendering;

namespace BrataRen.MergeKingdom.Rendering {
    [System.Serializable]
    public class Highlight {
        public Sprite sprite;
        public HighlightType type;
        public FootprintDataVO footprint;
        public Color color;
    }
}
