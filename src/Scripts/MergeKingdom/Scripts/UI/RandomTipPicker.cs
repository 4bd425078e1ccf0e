/*
 * Each time the object is enabled, shows the sprite and text of a random entry from tips. With an
 * empty array, Range(0, 0) returns 0 and the indexing throws.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class RandomTipPicker : MonoBehaviour
{
    public Image tipImage;
    public TextMeshProUGUI tipTextBox;
    public TipMap[] tips;
    [Serializable]
    public class TipMap
    {
        public string text;
        public Sprite sprite;
    }

    private void OnEnable()
    {
        var map = tips[UnityEngine.Random.Range(0, tips.Length)];
        tipImage.sprite = map.sprite;
        tipTextBox.text = map.text;
    }
}
