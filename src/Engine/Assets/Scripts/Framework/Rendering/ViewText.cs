/*
 * Unity component that forwards a string to its serialized TextMeshPro label for display.
 */
using TMPro;
using UnityEngine;

namespace BrataRen.MergeKingdom.Rendering
{
    public class ViewText : MonoBehaviour
    {
        [SerializeField]
        private TextMeshPro text;

        public void SetText(string text)
        {
            this.text.text = text;
        }

    }
}
