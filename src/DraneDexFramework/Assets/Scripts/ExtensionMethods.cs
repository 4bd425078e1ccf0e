/*
 * String-array helpers for panel id lists, plus a RectTransform width shortcut.
 */
using System.Collections.Generic;
using UnityEngine;

namespace BrataRen.Framework.GUI
{
    public static class ExtensionMethods
    {
        /// <summary>
        /// Linear scan with ordinal string.Equals; a null entry matches a null item.
        /// </summary>
        public static bool Contains(this string[] collection, string item)
        {
            foreach (string anItem in collection)
            {
                if (string.Equals(anItem, item))
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Keeps array order and duplicates: {"a","b","a"} filtered by ["a"] gives ["a","a"].
        /// </summary>
        public static List<string> Collect(this string[] collection, List<string> filter)
        {
            List<string> list = new List<string>();
            foreach (string anItem in collection)
            {
                if (filter.Contains(anItem))
                    list.Add(anItem);
            }
            return list;
        }

        /// <summary>
        /// Width of the local rect, not scaled to world space.
        /// </summary>
        public static float GetWidth(this RectTransform rectTransform)
        {
            return rectTransform.rect.width;
        }
    }
}
