/*
 * Shows one icon out of a configured set on a fill bar, chosen by a state string. EnableIcon first
 * calls DisableAllIcons, which turns back on the objects the previously selected state had hidden
 * and hides every icon and text. It then shows the first entry whose state matches and hides that
 * entry's disable list. SetTextForSelectedIcon writes to the selected entry's text.
 */
using System;
using BrataRen.Framework.DataBinding;
using BrataRen.Framework.DataBinding.Core;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace BrataRen.MergeKingdom.UI.Context
{
    /// <summary>
    /// One selectable state: its icon, an optional label, and the objects kept inactive while this
    /// state is shown.
    /// </summary>
    [Serializable]
    public class IconStateData
    {
        public string state;
        public GameObject icon;
        public TextMeshProUGUI text;
        public GameObject[] disable;
    }

    public class IconFillBarContextUI : FillBarContextUI
    {
        public IconStateData[] icons;

        private IconStateData iconState;

        public void SetTextForSelectedIcon(string text)
        {
            if (iconState != null && iconState.text != null)
            {
                iconState.text.gameObject.SetActive(true);
                iconState.text.text = text;
            }
        }

        public void EnableIcon(string state)
        {
            DisableAllIcons();

            foreach (var icon in icons)
            {
                // Ordinal string comparison; the first matching entry wins and the loop stops, so
                // later duplicates are ignored; if none matches, every icon stays hidden.
                if (string.Equals(icon.state, state))
                {
                    iconState = icon;
                    iconState.icon.SetActive(true);
                    if (iconState.text != null)
                    {
                        iconState.text.gameObject.SetActive(true);
                    }
                    foreach (var obj in iconState.disable)
                    {
                        obj.SetActive(false);
                    }
                    break;
                }
            }
        }

        public void DisableAllIcons()
        {
            if (iconState != null)
            {
                foreach(var d in iconState.disable)
                {
                    d.SetActive(true);
                }
            }
            foreach(var icon in icons)
            {
                icon.icon.SetActive(false);
                if (icon.text != null)
                {
                    icon.text.gameObject.SetActive(false);
                }
            }
        }
    }
}
