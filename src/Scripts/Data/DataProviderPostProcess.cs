/*
 * Builds prefab resource paths for object entries from their type and level, writes each one into
 * the entry's prefabPath and logs it. For level 3 the path is Prefab/Objects/, then the type name,
 * then /Level3/, then the type name followed by _3. The type name is the objectType enum name
 * passed through ToUpperFirstLetter. GameAppSettings, a single int field, is declared here too.
 */
using BrataRen.MergeKingdom.Data;
using UnityEngine;
using Game.Scripts.Utils;

namespace Game.Scripts.Data
{
    public class DataProviderPostProcess
    {
        public static string PREFAB_PATH_ROOT = "Prefab/Objects/";
        public static string PATH_BREAK = "/";

        public DataProviderPostProcess()
        {

        }

        /// <summary>
        /// Overwrites whatever prefabPath each entry brought from JSON, so a path set in the data
        /// is replaced.
        /// </summary>
        public void ResolveAllPrefabPaths(ObjectDataRoot objectData)
        {
            foreach (ObjectDataVO entry in objectData.root)
            {
                entry.prefabPath = ResolveObjectPrefabPath(entry);
            }
        }

        public string ResolveObjectPrefabPath(ObjectDataVO data)
        {
            // The type name appears twice, as folder and as file prefix, with the level in both
            // the folder and the file name.
            string path = PREFAB_PATH_ROOT + GetObjectTypePathName(data) + PATH_BREAK + GetLevelString(data) + PATH_BREAK + GetTypePrefabFilename(data);
            Debug.Log("This path: " + path);

            return path;
        }

        private string GetLevelString(ObjectDataVO data)
        {
            return "Level" + data.level;
        }

        private string GetObjectTypePathName(ObjectDataVO data)
        {
            return data.objectType.ToString().ToUpperFirstLetter();
        }

        private string GetTypePrefabFilename(ObjectDataVO data)
        {
            return GetObjectTypePathName(data) + "_" + data.level;
        }
    }

    public class GameAppSettings
    {
        public int hasSaveInstance;
    }

}
