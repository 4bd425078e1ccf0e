// Stand-in for the outside GDPR consent service (a server, not rebuilt): it keeps no consent records, shows no
// settings screen and answers every request with "no consent given". It holds no game logic.
using System;
using UnityEngine;

namespace GDPRConsent
{
    public static class ConsentService
    {
        public static void ShowPrivacySettings(string userId, Action<bool> onConsent)
        {
            Debug.Log("[Consent] privacy settings for " + userId + " -> no consent given");
            onConsent(false);
        }
    }
}
