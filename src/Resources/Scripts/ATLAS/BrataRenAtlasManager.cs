/*
 * Finds sprites by the file name of a path in the SpriteAtlas assets loaded from Resources
 * "Atlas", with static caches from path to atlas and from path to sprite. Init must run before the
 * first lookup, because GetAtlasForSprite scans allAtlas and only Init fills it; Context's
 * constructor calls Init. Misses are not cached, so an unknown path rescans every atlas on each
 * request.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.U2D;

namespace BrataRen.Framework.DataBinding.Core
{
    public static class BrataRenAtlasManager
    {
        private static Dictionary<string, SpriteAtlas> atlasCache = new Dictionary<string, SpriteAtlas>();
        private static Dictionary<string, Sprite> spriteCache = new Dictionary<string, Sprite>();
        private static Dictionary<SpriteAtlas, Sprite[]> allSpriteCache = new Dictionary<SpriteAtlas, Sprite[]>();
        private static List<SpriteAtlas> allAtlas;

        private static bool IsInited;

        public static void Init()
        {
            if (IsInited)
                return;

            LoadAllSpriteAtlas();
            // The flag is set only after loading, and later calls then skip the reload.
            IsInited = true;
        }

        private static string GetNameFromSpritePath(string path)
        {
            return Path.GetFileNameWithoutExtension(path);
        }

        private static void LoadAllSpriteAtlas()
        {
            allAtlas = new List<SpriteAtlas>(Resources.LoadAll<SpriteAtlas>("Atlas"));
        }

        private static void CacheAtlasForPath(string path, SpriteAtlas atlas)
        {
            if (atlasCache.ContainsKey(path))
                return;
            atlasCache.Add(path, atlas);
        }

        public static Sprite GetSpriteFromAtlas(string path)
        {
            SpriteAtlas spriteAtlas = GetAtlasForSprite(path);
            if (spriteAtlas != null)
            {
                string spriteName = GetNameFromSpritePath(path);
                if (!string.IsNullOrEmpty(spriteName))
                {
                    // The lookup uses the lowercased file name without extension, so
                    // "Icons/Coin.png" becomes "coin". Two paths that differ only in their folders
                    // resolve to the same sprite name.
                    Sprite sprite = spriteAtlas.GetSprite(spriteName.ToLower());
                    if (sprite != null)
                    {
                        // SpriteAtlas.GetSprite returns a clone on each call, so keeping the first
                        // result gives later requests for this path the same instance.
                        if (!spriteCache.ContainsKey(path))
                        {
                            spriteCache.Add(path, sprite);
                        }
                        return sprite;
                    }
                }
            }
            return null;
        }

        public static Sprite GetSpriteWithImageBindPath(string path)
        {
            // path must be non-empty. A leading '@' is dropped, so "@Icons/Coin" and "Icons/Coin"
            // give the same sprite.
            if (path[0] == '@')
            {
                return GetSprite(path.Remove(0, 1));
            }
            else
            {
                return GetSprite(path);
            }
        }

        public static Sprite GetSprite(string path)
        {
            if (spriteCache.ContainsKey(path))
            {
                return spriteCache[path];
            }
            return GetSpriteFromAtlas(path);
        }

        private static Sprite[] GetAllSpritesForAtlas(SpriteAtlas atlas)
        {
            if (atlas == null)
                return null;

            if (allSpriteCache.ContainsKey(atlas))
                return allSpriteCache[atlas];

            Sprite[] sprites = new Sprite[atlas.spriteCount];

            atlas.GetSprites(sprites);

            allSpriteCache.Add(atlas, sprites);

            return sprites;
        }

        public static SpriteAtlas GetAtlasForSprite(string path)
        {
            if (atlasCache.ContainsKey(path))
                return atlasCache[path];

            string spriteName = GetNameFromSpritePath(path);
            if (!string.IsNullOrEmpty(spriteName))
            {
                // Atlases are tried in load order, and the first one containing the name is cached
                // for this path.
                for (int i = 0; i < allAtlas.Count; i++)
                {
                    SpriteAtlas spriteAtlas = allAtlas[i];
                    if (spriteAtlas != null && spriteAtlas.GetSprite(spriteName.ToLower()))
                    {
                        CacheAtlasForPath(path, spriteAtlas);
                        return spriteAtlas;
                    }
                }
            }
            return null;
        }
    }

}
