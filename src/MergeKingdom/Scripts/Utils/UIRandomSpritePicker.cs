using System;
using UnityEngine;
using UnityEngine.UI;
using Random = UnityEngine.Random;

namespace BrataRen.MergeKingdom
{
    /// <summary>
    /// Each time the object is enabled, shows a random sprite from sprites; Random.Range's integer
    /// max is exclusive, so every index can be picked.
    /// </summary>
    public class UIRandomSpritePicker : MonoBehaviour
    {
        public Sprite[] sprites;
        public Image image;

        private void OnEnable()
        {
            image.sprite = sprites[Random.Range(0, sprites.Length)];
        }
    }
}
