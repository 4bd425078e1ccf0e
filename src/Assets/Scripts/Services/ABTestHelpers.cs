/*
 * Null-tolerant helpers around the A/B test service. Each helper fetches the service again from
 * MergeKingdomServices on every call and returns a fallback when the service is missing, not in a
 * test, or not loaded. Variant values come from the registered test's VariantData JSON. The data
 * directory value feeds the Resources path that game data is loaded from.
 */
using BrataRen.Framework.Services;
using BrataRen.Framework.Services.ABTest;
using Newtonsoft.Json.Linq;
using UnityEngine;

namespace BrataRen.MergeKingdom.Helpers
{
    /// <summary>
    /// Field names match the variant data keys, such as iap_tags and data_dir.
    /// </summary>
    public class ABTestVariantData
    {
        public string iap_tags;
        public string map_key;
        public string ui_config_file;
        public string data_dir;
    }

    public class ABTestHelpers
    {
        /// <summary>
        /// True only when the service exists, is in a test, and is still loading. With no service,
        /// it gives false.
        /// </summary>
        public static bool IsInABTestAndIsLoading()
        {
            IABTestService abTestService = MergeKingdomServices.GetABTestService();
            if (abTestService != null && abTestService.IsInABTest() && abTestService.IsABTestLoading())
            {
                return true;
            }

            return false;
        }

        public static bool IsABTestLoaded()
        {
            // A missing service counts as not loaded.
            IABTestService abTestService = MergeKingdomServices.GetABTestService();

            if (abTestService == null)
            {
                return false;
            }

            return abTestService.IsABTestLoaded();
        }

        public static bool IsABTestLoading()
        {
            IABTestService abTestService = MergeKingdomServices.GetABTestService();
            if (abTestService == null)
            {
                return false;
            }

            return abTestService.IsABTestLoading();
        }

        /// <summary>
        /// With the default data_dir of "default", this gives "Data/default/". A variant value of
        /// "v2" gives "Data/v2/". Only an empty key gives plain "Data/".
        /// </summary>
        public static string GetABTestResourcesDataPath()
        {
            string resourcePath = "Data/";
            string variantDataDirKey = GetABTestVariantDataKey();
            if (!string.IsNullOrEmpty(variantDataDirKey))
            {
                resourcePath += variantDataDirKey + "/";
            }

            return resourcePath;
        }

        /// <summary>
        /// Takes data_dir from the registered test's variant data when a loaded test is running.
        /// Otherwise, or when there is no registered test or no such key, it falls back to the
        /// PlayerPrefs "data_dir" entry. That entry itself defaults to "default".
        /// </summary>
        public static string GetABTestVariantDataKey()
        {
            if (MergeKingdomServices.GetABTestService() != null &&
                MergeKingdomServices.GetABTestService().IsInABTest() &&
                MergeKingdomServices.GetABTestService().IsABTestLoaded())
            {
                JObject variantData = MergeKingdomServices.GetABTestService().GetRegisteredTest() != null
                    ? MergeKingdomServices.GetABTestService().GetRegisteredTest().VariantData
                    : null;
                // The empty-string start value is overwritten by TryGetValue's out argument.
                JToken dirValueToken = string.Empty;
                if (variantData != null &&
                    variantData.TryGetValue(MergeKingdomConstants.DATA_DIR_KEY, out dirValueToken))
                {
                    return dirValueToken.ToString();
                }
            }

            return PlayerPrefs.GetString("data_dir", MergeKingdomConstants.DATA_DIR_DEFAULT);
        }

        /// <summary>
        /// Same lookup as GetABTestVariantDataKey, but for any key. On a miss, it returns the
        /// caller's default instead of a PlayerPrefs value.
        /// </summary>
        public static string GetABTestVariantDataByKey(string key, string defaultValue)
        {
            if (MergeKingdomServices.GetABTestService() != null &&
                MergeKingdomServices.GetABTestService().IsInABTest() &&
                MergeKingdomServices.GetABTestService().IsABTestLoaded())
            {
                JObject variantData = MergeKingdomServices.GetABTestService().GetRegisteredTest() != null
                    ? MergeKingdomServices.GetABTestService().GetRegisteredTest().VariantData
                    : null;
                JToken dirValueToken = string.Empty;
                if (variantData != null &&
                    variantData.TryGetValue(key, out dirValueToken))
                {
                    return dirValueToken.ToString();
                }
            }

            return defaultValue;
        }
        

        public static void ListABTestInfoInConsole()
        {
        }

        public static void SetABTestDataDirectoryInConsole()
        {
        }
    }
}
