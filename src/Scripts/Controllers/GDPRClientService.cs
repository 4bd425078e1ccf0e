/*
 * Opens the privacy settings dialog for the current user and stores the answer in PlayerPrefs as 1
 * or 0.
 */
using BrataRen.Framework.Logger;
using BrataRen.Framework.Services.User;
using GDPRConsent;
using UnityEngine;

namespace BrataRen.Framework.Services.GDPR
{
	public class GDPRClientService : IService, IGDPRClientService
	{
		private const string CONSENT_KEY = "gdpr_consent";

		private IUserService userService;

		public void Awake()
		{
		}

		public void Start()
		{
			// The user service is fetched in Start, so ShowPrivacyPolicySettings works only after
			// Start has run.
			userService = ServiceLocator.Instance.GetService<IUserService>();
		}

		public void Destroy()
		{
			userService = null;
		}

		public void ShowPrivacyPolicySettings()
		{
			ConsentService.ShowPrivacySettings(userService.GetUserID(), OnConsentAnswered);
		}

		private void OnConsentAnswered(bool consentGiven)
		{
			PlayerPrefs.SetInt(CONSENT_KEY, consentGiven ? 1 : 0);
			PlayerPrefs.Save();
			GGLogger.GetLogWriter("Global").Info("GDPR consent given: " + consentGiven);
		}
	}
}
