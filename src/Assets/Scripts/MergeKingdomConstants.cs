/*
 * Holds app-wide feature switches, SDK identifiers and key names for configuration and A/B test
 * data. It also builds the path of the persistent config file.
 */
using System.IO;
using BrataRen.MergeKingdom.Data;
using UnityEngine;

namespace BrataRen.MergeKingdom
{
    public static class MergeKingdomAppConfig
    {
        //servogram build
        public const string APPLICATION_ID_SERVOGRAM = "YOUR_SERVOGRAM_APP_ID";

        /// <summary>
        /// Each switch is a property that returns a fixed true.
        /// </summary>
        public static bool PREMIUM_LAND_ENABLED
        {
            get { return true;
            }
        }

        public static bool STARTER_PACK_ENABLED
        {
            get { return true;
            }
        }

        public static bool LOCAL_NOTIFICATIONS_ENABLED
        {
            get { return true;
            }
        }

        public const string APPLICATION_TOKEN_ADJUST = "YOUR_ADJUST_APP_TOKEN";

    }
    
    public class MergeKingdomConstants
    {
        public const string TAG_FIELD_DEFAULT = "default";
        public const string IAP_AB_TEST_DATA_KEY = "iap_tags";
        public const string CONFIG_INI_FILE = "mk_config";
        public const string DATA_DIR_KEY = "data_dir";
        public const string DATA_DIR_DEFAULT = "default";

        public static string GetPersistentConfigPath()
        {
            // The file sits directly under Unity's persistentDataPath and is named mk_config, with
            // no extension. Path.Combine inserts the platform's separator.
            return Path.Combine(Application.persistentDataPath, CONFIG_INI_FILE);
        }

    }
}
